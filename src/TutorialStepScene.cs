using UnityEngine;

/// <summary>
/// A tutorial target in the scene (a camp building). Its position is taken to the screen through
/// the main camera, and a tap completes its active step.
/// </summary>
public class TutorialStepScene : TutorialStepBase
{
    public bool IsStepActive()
    {
        return HasActiveStep();
    }

    /// <summary>
    /// True when the tap completed this target's active step.
    /// </summary>
    public bool TryMarkAsCompleted()
    {
        if (!HasActiveStep())
            return false;

        TutorialManager.Instance.MarkActiveStepAsCompleted();
        return true;
    }

    public override Vector3 GetTargetPosition(TutorialStepObject step)
    {
        return Camera.main.WorldToScreenPoint(transform.position);
    }

    /// <summary>
    /// Half the tap area (its 2D collider) on the screen.
    /// </summary>
    public override Vector3 GetHintOffset(TutorialStepObject step)
    {
        var area = GetComponent<Collider2D>().bounds;
        var camera = Camera.main;
        return camera.WorldToScreenPoint(area.center + area.extents) - camera.WorldToScreenPoint(area.center);
    }
}
