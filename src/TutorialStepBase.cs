using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tutorial target: the hint points at it while one of its steps is the active step. Enabled
/// targets are listed for TutorialManager, which looks the active step's target up whenever the
/// step, the pause or the targets change.
/// </summary>
public abstract class TutorialStepBase : MonoBehaviour
{
    public TutorialStepObject[] steps = new TutorialStepObject[0];

    internal static readonly List<TutorialStepBase> enabledTargets = new List<TutorialStepBase>();

    internal TutorialStepObject GetStep(TutorialStep step)
    {
        return steps == null ? null : Array.Find(steps, s => s != null && s.tutorialStep == step);
    }

    protected bool HasActiveStep()
    {
        var manager = TutorialManager.Instance;
        return manager.IsTutorialActive() && GetStep(manager.activeTutorialStep) != null;
    }

    protected virtual void OnEnable()
    {
        enabledTargets.Add(this);
        TutorialManager.Instance.ShowHint();
    }

    protected virtual void OnDisable()
    {
        enabledTargets.Remove(this);
        if (TutorialManager.IsCreated)
            TutorialManager.Instance.ShowHint();
    }

    public virtual Vector3 GetTargetPosition(TutorialStepObject step)
    {
        return transform.position;
    }

    /// <summary>
    /// Half the target's size: the hint is moved this far from the target's centre.
    /// </summary>
    public abstract Vector3 GetHintOffset(TutorialStepObject step);
}
