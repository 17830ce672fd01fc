using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One card of the player's hand in battle: the card picture, its mana cost after the character's
/// modifiers, and whether the character has the mana to play it.
/// </summary>
public class GameCardControl : MonoBehaviour
{
    public Image icon;
    public TMP_Text manacostText;
    public Image manaIcon;
    public Animator manaAnimator;
    public Color colorAvailable = Color.white;
    public Color colorUnavailable = Color.red;

    public int Manacost { get; private set; }

    private bool isAvailable;

    public void UpdateCardInfo(BattleCardInfo cardInfo, int cost)
    {
        Manacost = cost;
        manacostText.text = cost.ToString();
        CardData data = CardsDataStorage.Instance.GetById(cardInfo.id);
        if (data != null)
            icon.overrideSprite = Resources.Load<Sprite>(data.sprite);
    }

    /// <summary>
    /// Colours the mana icon by whether mp covers the cost; with animate, a change of state also
    /// plays the icon's "Available"/"Unavailable" trigger.
    /// </summary>
    public void UpdateCardManaIcon(double mp, bool animate)
    {
        bool available = mp >= Manacost;
        if (animate && available != isAvailable && manaAnimator != null)
            manaAnimator.SetTrigger(available ? "Available" : "Unavailable");
        isAvailable = available;
        manaIcon.color = available ? colorAvailable : colorUnavailable;
    }
}
