/*
 * Raises static events when an animator leaves a deck's shown or hidden state, so listeners can
 * react when a deck animation finishes. Leaving any of the three "_C" states fires OnDeckShown,
 * leaving any of the three "_Forward" states fires OnDeckHidden, and other states fire nothing.
 */
using UnityEngine;

public class CardsPanelDeckSMB : StateMachineBehaviour
{
    public delegate void DeckShown();

    public delegate void DeckHidden();

    public static event DeckShown OnDeckShown;

    public static event DeckHidden OnDeckHidden;

    /// <summary>
    /// Hashes of the state short names, compared against stateInfo.shortNameHash.
    /// </summary>
    private int animDeck1Shown = Animator.StringToHash("1Deck_C");
    private int animDeck2Shown = Animator.StringToHash("2Deck_C");
    private int animDeck3Shown = Animator.StringToHash("3Deck_C");

    private int animDeck1Hide = Animator.StringToHash("1Deck_Forward");
    private int animDeck2Hide = Animator.StringToHash("2Deck_Forward");
    private int animDeck3Hide = Animator.StringToHash("3Deck_Forward");

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.shortNameHash == animDeck1Shown || stateInfo.shortNameHash == animDeck2Shown ||
            stateInfo.shortNameHash == animDeck3Shown)
        {
            OnDeckShown?.Invoke();
        }
        else if (stateInfo.shortNameHash == animDeck1Hide || stateInfo.shortNameHash == animDeck2Hide ||
                 stateInfo.shortNameHash == animDeck3Hide)
        {
            OnDeckHidden?.Invoke();
        }
    }
}
