/*
 * Raises the static OnChestOpened event each time the animator enters a state whose short name
 * hashes to "Chest Opened".
 */
using UnityEngine;

public class ChestsSMB : StateMachineBehaviour
{
    public delegate void CallbackVoid();
    public static event CallbackVoid OnChestOpened;

    private int animChestOpen = Animator.StringToHash("Chest Opened");

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.shortNameHash == animChestOpen)
        {
            if (OnChestOpened != null)
                OnChestOpened();
        }
    }
}
