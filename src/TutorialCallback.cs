/*
 * Exposes TutorialManager.Instance.UnpauseTutorial() as a component method for UI callbacks.
 */
using UnityEngine;

public class TutorialCallback : MonoBehaviour 
{
    public void UnpauseTutorial()
    {
        TutorialManager.Instance.UnpauseTutorial();
    }
}
