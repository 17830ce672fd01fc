/*
 * Relays the moments a card is shown and hidden as static events, so any listener can react
 * without a reference to this component.
 */
using UnityEngine;

public class ChestCardAnimation : MonoBehaviour
{
    public delegate void CallbackVoid();
    public static event CallbackVoid CardShown;
    public static event CallbackVoid CardHidden;

    public void OnCardShown()
    {
        if(CardShown != null)
        {
            CardShown();
        }
    }

    public void OnCardHidden()
    {
        if(CardHidden != null)
        {
            CardHidden();
        }
    }
}
