/*
 * Drives one card slot in the card UI. UpdateCardInfo draws the card's art, level, border, upgrade
 * counter and grayscale state, and UpdateView then chooses which buttons appear for a view state.
 * The click handlers branch on the stored viewState and either raise one of three static events or
 * buy the card through MasterCard. UpdateCardInfo has to run before UpdateView or the click
 * handlers, because they read slotCard. RefreshView replays both calls with the stored card,
 * status, deck flag and view state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using I2.Loc;

public class CardControl : MonoBehaviour
{
    public delegate void SelectCardControl(CardControl control);
    public delegate void ShowInfoPopUp(Card card);
    public delegate void PutCardInDeck(CardControl fromControl, bool confirmed);
    /// <summary>
    /// The events are static, so one subscriber hears clicks from every CardControl, and each call
    /// passes the sender control or its card.
    /// </summary>
    public static event SelectCardControl OnSelectCardControl;
    public static event ShowInfoPopUp OnShowInfoPopUp;
    public static event PutCardInDeck OnPutCardInDeck;

    public Image border;
    public Image icon;
    public RectTransform buttonsBackground;
    public UIButton btnBuy;
    public Image manacostIcon;
    public TMP_Text manacostLabel;
    public TMP_Text levelLabel;
    //player progress
    public ProgressBar counter;
    public Image counterFilling;
    public GameObject upgradeArrow;
    //card states
    public Material grayscale;
    public GameObject[] buttons;
    public Image[] buttonsImages;
    public TMP_Text[] buttonsText;
    public Sprite barBlue;
    public Sprite barGreen;
    /// <summary>
    /// Sizes for buttonsBackground.sizeDelta when one or two action buttons are shown.
    /// </summary>
    public Vector2 oneBtnBackRect, twoBtnBackRect;
    
    /// <summary>
    /// Only UpdateCardInfo sets this, and OnButtonClick and RefreshView pass it back into
    /// UpdateCardInfo.
    /// </summary>
    public bool isDeckControl { get; private set; }
    public CardControlViewState viewState { get; private set; }
    internal Card slotCard;
    private CardControlStatus cardStatus;

    public void UpdateCardInfo(Card card, CardControlStatus status, bool isDeck = false)
    {
        // The sprite is loaded from Resources only when a different card arrives. On the first
        // call slotCard is still unset, so the sprite always loads then.
        if (slotCard != card)
        {
            icon.overrideSprite = Resources.Load<Sprite>(card.data.sprite);
        }

        slotCard = card;
        cardStatus = status;
        isDeckControl = isDeck;
        CardLevelData levelInfo = card.GetLevelInfo();
        CardLevelData upgradeInfo = card.GetNextLevelInfo();

        manacostLabel.text = levelInfo.manaCost.ToString();
        // Level is zero-based in data and one-based on screen: level 0 shows "1".
        levelLabel.text = (card.level + 1).ToString();

        // Any other quality leaves the border sprite that an earlier card set.
        switch (card.data.quality)
        {
            case CardQuality.Common:
                border.overrideSprite = SpritesConfig.Instance.cardsBorders.common;
                break;
            case CardQuality.Rare:
                border.overrideSprite = SpritesConfig.Instance.cardsBorders.rare;
                break;
            case CardQuality.Epic:
                border.overrideSprite = SpritesConfig.Instance.cardsBorders.epic;
                break;
        }

        // Locked cards, and cards whose GetNextLevelInfo returns null, hide both the progress
        // counter and the upgrade arrow.
        if (!card.unlocked || upgradeInfo == null)
        {
            counter.gameObject.SetActive(false);
            upgradeArrow.SetActive(false);
        }
        else
        {
            counter.gameObject.SetActive(true);

            counter.InitValues(upgradeInfo.upgradeCardsAmount, card.count);

            // If the next level needs 10 cards and 12 are owned, the bar turns green and the arrow
            // shows. With 7 owned, the bar is blue and the arrow is hidden.
            if (card.count >= upgradeInfo.upgradeCardsAmount)
            {
                counterFilling.overrideSprite = barGreen;
                upgradeArrow.SetActive(true);
            }
            else
            {
                counterFilling.overrideSprite = barBlue;
                upgradeArrow.SetActive(false);
            }
        }

        // Only NotOwned gets the grayscale material. Assigning null puts back the Image's default
        // material, so reusing a slot for an owned card clears the gray.
        Material mat = (status == CardControlStatus.NotOwned) ? grayscale : null;
        border.material = mat;
        icon.material = mat;
        manacostIcon.material = mat;
    }


    /// <summary>
    /// Every button and the background are hidden first, so switching states leaves nothing behind.
    /// Default and any state not listed end with no buttons.
    /// </summary>
    public void UpdateView(CardControlViewState state)
    {
        viewState = state;

        buttons[0].SetActive(false);
        buttons[1].SetActive(false);
        btnBuy.gameObject.SetActive(false);
        buttonsBackground.gameObject.SetActive(false);

        switch (state)
        {
            case CardControlViewState.OnSale:
                btnBuy.gameObject.SetActive(true);

                btnBuy.SetLabelText(ScriptLocalization.Get("buttonBuy"));
                // The same sale price is computed again at click time in OnButtonClick.
                btnBuy.SetPrice(MasterCard.Instance.CalculateCardSalePrice(slotCard), CurrencyType.Gold, true);
                break;

            case CardControlViewState.Collection:
                // A card in the active deck gets one button. Any other card gets two: button 0
                // puts it into the deck, and button 1 is upgrade or description. OnButtonClick
                // relies on this index layout.
                if (MasterCard.Instance.ActiveDeckHasCard(slotCard))
                {
                    if (slotCard.CanUpgrade())
                    {
                        // Even with the upgrade label, clicking this button in Collection or Deck
                        // view only raises OnShowInfoPopUp. No upgrade happens here.
                        buttonsText[0].text = ScriptLocalization.Get("buttonUpgrade");
                        buttonsImages[0].overrideSprite = SpritesConfig.Instance.uiButtons.green;
                    }
                    else
                    {
                        buttonsText[0].text = ScriptLocalization.Get("buttonDescription");
                        buttonsImages[0].overrideSprite = SpritesConfig.Instance.uiButtons.gray;
                    }

                    buttons[0].SetActive(true);
                    buttonsBackground.sizeDelta = oneBtnBackRect;
                    buttonsBackground.gameObject.SetActive(true);
                }
                else
                {
                    if (slotCard.CanUpgrade())
                    {
                        buttonsText[1].text = ScriptLocalization.Get("buttonUpgrade");
                        buttonsImages[1].overrideSprite = SpritesConfig.Instance.uiButtons.green;
                    }
                    else
                    {
                        buttonsText[1].text = ScriptLocalization.Get("buttonDescription");
                        buttonsImages[1].overrideSprite = SpritesConfig.Instance.uiButtons.gray;
                    }

                    buttonsText[0].text = ScriptLocalization.Get("buttonIntoDeck");
                    buttonsImages[0].overrideSprite = SpritesConfig.Instance.uiButtons.green;

                    buttons[0].SetActive(true);
                    buttons[1].SetActive(true);
                    buttonsBackground.sizeDelta = twoBtnBackRect;
                    buttonsBackground.gameObject.SetActive(true);
                }
                break;

            case CardControlViewState.Deck:
                if (slotCard.CanUpgrade())
                {
                    buttonsText[0].text = ScriptLocalization.Get("buttonUpgrade");
                    buttonsImages[0].overrideSprite = SpritesConfig.Instance.uiButtons.green;
                }
                else
                {
                    buttonsText[0].text = ScriptLocalization.Get("buttonDescription");
                    buttonsImages[0].overrideSprite = SpritesConfig.Instance.uiButtons.gray;
                }

                buttons[0].SetActive(true);
                buttonsBackground.sizeDelta = oneBtnBackRect;
                buttonsBackground.gameObject.SetActive(true);
                break;

            case CardControlViewState.Exchange:
                buttonsText[0].text = ScriptLocalization.Get("buttonReplace");
                buttonsImages[0].overrideSprite = SpritesConfig.Instance.uiButtons.green;

                buttons[0].SetActive(true);
                buttonsBackground.sizeDelta = oneBtnBackRect;
                buttonsBackground.gameObject.SetActive(true);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// buttonIndex is the position in the buttons array, matching the layout UpdateView built.
    /// </summary>
    public void OnButtonClick(int buttonIndex)
    {
        switch (viewState)
        {
            case CardControlViewState.Collection:
                if (buttonIndex == 0)
                {
                    // Deck membership is read again at click time, not stored. The branch matches
                    // the shown buttons only if the deck hasn't changed since UpdateView.
                    if (MasterCard.Instance.ActiveDeckHasCard(slotCard))
                    {
                        if (OnShowInfoPopUp!= null) 
                            OnShowInfoPopUp(slotCard);
                    }
                    else
                    {
                        // Collection view passes confirmed as false, while Exchange view passes
                        // true.
                        if (OnPutCardInDeck != null)
                            OnPutCardInDeck(this, false);
                    }
                }
                else
                {
                    if (OnShowInfoPopUp != null)
                        OnShowInfoPopUp(slotCard);
                }
                break;

            case CardControlViewState.Deck:
                if (OnShowInfoPopUp != null) 
                    OnShowInfoPopUp(slotCard);
                break;

            case CardControlViewState.Exchange:
                if (OnPutCardInDeck != null) 
                    OnPutCardInDeck(this, true);
                break;

            case CardControlViewState.OnSale:
                double price = MasterCard.Instance.CalculateCardSalePrice(slotCard);
                
                // If the gold check fails, MasterCard's pending purchases are flushed and the view
                // stays as it is.
                if (!PlayerCurrencyManager.Instance.CanSpendCurrency(price, CurrencyType.Gold, true))
                {
                    MasterCard.Instance.FlushCardsToBuy();
                    return;
                }

                MasterCard.Instance.BuyCardOnSale(slotCard);
                // After buying, both updates rerun with the stored status, flag and state, so the
                // counter, arrow and price show the new card data.
                UpdateCardInfo(slotCard, cardStatus, isDeckControl);
                UpdateView(viewState);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Handles a click on the card body itself, separate from the action buttons.
    /// </summary>
    public void OnControlClick()
    {
        switch (viewState)
        {
            case CardControlViewState.Exchange:
                OnPutCardInDeck(this, true);
                break;

            case CardControlViewState.OnSale:
                if (OnShowInfoPopUp != null)
                    OnShowInfoPopUp(slotCard);
                break;

            default:
                // An unlocked card is selected. A locked card sends null to clear any selection,
                // then opens the info popup.
                if (slotCard.unlocked)
                { 
                    if (OnSelectCardControl != null)
                        OnSelectCardControl(this);
                }
                else
                {
                    if (OnSelectCardControl != null)
                        OnSelectCardControl(null);

                    if (OnShowInfoPopUp != null)
                        OnShowInfoPopUp(slotCard);
                }
                break;
        }
    }

    /// <summary>
    /// This needs an earlier UpdateCardInfo, since it reuses slotCard and the other stored values.
    /// </summary>
    public void RefreshView()
    {
        UpdateCardInfo(slotCard, cardStatus, isDeckControl);
        UpdateView(viewState);
    }
}
