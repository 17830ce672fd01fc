using UnityEngine;

/// <summary>
/// A UI target of tutorial steps (a button, a card, a list slot). The control's own handler calls
/// MarkAsCompleted; steps set after the component was added are shown by ForceTryToShow.
/// </summary>
public class TutorialStepUI : TutorialStepBase
{
    /// <summary>
    /// Completes the active step if it is one of this target's.
    /// </summary>
    public void MarkAsCompleted()
    {
        if (HasActiveStep())
            TutorialManager.Instance.MarkActiveStepAsCompleted();
    }

    public void ForceTryToShow()
    {
        TutorialManager.Instance.ShowHint();
    }

    public override Vector3 GetHintOffset(TutorialStepObject step)
    {
        var rect = ((RectTransform)transform).rect;
        return new Vector3(rect.width / 2f, rect.height / 2f, 0f);
    }
}
