/*
 * When OnAnimationEnd runs, it completes the tutorial's active step if that step is battleWin,
 * then raises the static OnAnimationEnded event for subscribers.
 */
using UnityEngine;

public class ChestAnimation : MonoBehaviour
{
    public static event AnimationEnded OnAnimationEnded;

    public delegate void AnimationEnded();

    public void OnAnimationEnd()
    {
        if (TutorialManager.Instance.activeTutorialStep == TutorialStep.battleWin)
        {
            TutorialManager.Instance.MarkActiveStepAsCompleted();
        }

        if (OnAnimationEnded != null)
        {
            OnAnimationEnded();
        }
    }
}
