/*
 * Animator state behaviour that raises the static OnCardsShown event when the "Appearance_Card"
 * state exits; exits from other states are ignored.
 */
using UnityEngine;

public class CardsAnimationSMB : StateMachineBehaviour 
{
	public delegate void Callback();
	public static event Callback OnCardsShown;

    int animCardsShown = Animator.StringToHash("Appearance_Card");

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (stateInfo.shortNameHash == animCardsShown)
		{
			if (OnCardsShown != null)
				OnCardsShown();
		}
	}
}
