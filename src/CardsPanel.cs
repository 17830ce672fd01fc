/*
 * Shows the active card deck in fixed slots and the rest of the card catalog in a scrolling grid,
 * and lets the player switch decks and swap cards between deck and collection. InitDialog builds
 * the grid cells once. OnShow subscribes to card, unlock, upgrade and scroll events and fills the
 * slots and grid from MasterCard, and OnHide removes those subscriptions, so the two calls must
 * alternate. A swap takes two calls of ReplaceCardInDeck: the first marks the chosen card and the
 * second performs the swap. Deck and swap changes go to the server through NetworkManager, apart
 * from the tutorial branches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class CardsPanel : BasePanel
{
    public TMP_Text cardsCounterLabel;
    /// <summary>
    /// Instantiated once per grid cell; it must carry a CardControl component.
    /// </summary>
    public GameObject controlPrefab;
    public ScrollRect scrollView;
    public RectTransform content;
    public RectTransform contentHeader;
    public RectTransform contentCards;
    /// <summary>
    /// Slots for the active deck; ShowDeck fills slot i from card i of GetActiveDeck, so that deck
    /// needs at least this many cards.
    /// </summary>
    public CardControl[] deckControls;
    public Image[] deckButtons;
    public RectOffset scrollPadding;
    public Vector2 scrollCellSize;
    public Vector2 scrollSpacing;

    /// <summary>
    /// The highlighted control, reset to Default when another control is selected and cleared on
    /// hide.
    /// </summary>
    private CardControl prevControl;
    /// <summary>
    /// The control passed to the first ReplaceCardInDeck call; the confirming call reads its card,
    /// so the confirming call must not come first.
    /// </summary>
    private CardControl swapControl;
    private List<CardControl> cardControls;

    /// <summary>
    /// Catalog cards that get no grid cell: InitDialog makes one cell per catalog card minus this
    /// many.
    /// </summary>
    private const int deckSize = 6;

    /// <summary>
    /// Active deck index taken on show and updated when ReplaceCardInDeck sends a deck change;
    /// OnHide sends the deck again only if the current index differs from it.
    /// </summary>
    private int _cachedDeckIndex;

    /// <summary>Removes the tutorial listeners of the last show; run on hide.</summary>
    private readonly List<Action> removeTutorialListeners = new List<Action>();

    /// <summary>
    /// Cells per grid row. Only InitDialog reads it, so changing it later does not re-lay the grid.
    /// </summary>
    public int cellInRow = 5;

    protected override void InitDialog()
    {
        base.InitDialog();

        // Zero-based index of the row that receives the next cell.
        int counterRows = 0;
        var defPos = new Vector3(scrollPadding.left, -scrollPadding.top, 0);
        var position = defPos;
        cardControls = new List<CardControl>();
        var cards = CardsDataStorage.Instance.GetData();
        int size = cards.Count - deckSize;
        for (var i = 0; i < size; i++)
        {
            // Starts a new row after every cellInRow cells: with 5 per row, cells 5, 10 and 15
            // each drop one cell height plus spacing and go back to the left padding.
            if (i > 0 && i % cellInRow == 0)
            {
                counterRows += 1;
                position = new Vector3(scrollPadding.left,
                    -scrollPadding.top - (counterRows * (scrollSpacing.y + scrollCellSize.y)), 0);
            }
            var control = Instantiate(controlPrefab, position, Quaternion.identity);
            control.transform.SetParent(contentCards, false);
            cardControls.Add(control.GetComponent<CardControl>());
            position += new Vector3(scrollCellSize.x + scrollSpacing.x, 0f, 0f);
        }
        // Turns the last row index into a row count plus one extra row: 20 cells at 5 per row end
        // on row 3, giving 5 rows, so the height is 5 cell heights, 4 spacings and both paddings.
        // With no cells it still reserves 2 rows.
        counterRows += 2;
        var scrollHeight = counterRows * scrollCellSize.y + (counterRows - 1) * scrollSpacing.y +
                           scrollPadding.top + scrollPadding.bottom;

        contentCards.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, scrollHeight);
        // The content spans both the header and the grid, so the grid height must be set before
        // this line.
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentCards.rect.height + contentHeader.rect.height);
    }

    protected override void OnShow()
    {
        base.OnShow();
        // Remembered so that OnHide can tell whether the deck was changed while the panel was
        // open.
        _cachedDeckIndex = MasterCard.Instance.activeDeckIndex;
        // Each subscription here is matched by an unsubscribe in OnHide; showing twice without
        // hiding would handle every event twice.
        CardControl.OnSelectCardControl += OnSelectCardControl;
        CardControl.OnPutCardInDeck += ReplaceCardInDeck;
        MasterCard.OnNewCardUnlocked += OnNewCardUnlocked;
        CardInfoPanel.OnUpgradeCard += OnCardUpgrade;
        CardsScrollRect.OnScrollBeginDrag += DeselectActiveControl;

        // A zero-length tween moves the list back to the top on each show.
        content.DOLocalMoveY(0, 0f);
        ShowDeck();
        // A full reload also fills the unavailable cards and the counter, which deck switches and
        // swaps skip.
        ReloadCardScroll(true);

        var tutorialActiveStep = TutorialManager.Instance.activeTutorialStep;
        if (tutorialActiveStep == TutorialStep.masterCardIntro)
        {
            // Scrolling is off during the intro and is turned back on at the next show outside
            // this step.
            scrollView.enabled = false;
            for (var i = 0; i < deckControls.Length; i++)
            {
                var deckControl = deckControls[i];
                // The slot holding card 102 gets two hints: one for selecting it and one on its
                // first button for the upgrade step.
                if (deckControl.slotCard.GetId() == 102)
                {
                    var step1 = deckControl.border.GetComponent<TutorialStepUI>();
                    step1.steps = new TutorialStepObject[1];
                    step1.steps[0] = new TutorialStepObject
                    {
                        arrowType = TutorialHintArrow.TopCenter,
                        tutorialStep = TutorialStep.selectCard
                    };
                    AddTutorialListener(deckControl.border.GetComponent<Button>(), step1);
                    var step2 = deckControl.buttons[0].GetComponent<TutorialStepUI>();
                    step2.steps = new TutorialStepObject[1];
                    step2.steps[0] = new TutorialStepObject
                    {
                        arrowType = TutorialHintArrow.TopCenter,
                        tutorialStep = TutorialStep.showCardUpgrade
                    };
                    AddTutorialListener(deckControl.buttons[0].GetComponent<Button>(), step2);
                }
                else if (deckControl.slotCard.GetId() == 101)
                {
                    // The slot holding card 101 gets a single hint on its first button, for the
                    // replace step.
                    var step = deckControl.buttons[0].GetComponent<TutorialStepUI>();
                    step.steps = new TutorialStepObject[1];
                    step.steps[0] = new TutorialStepObject
                    {
                        arrowType = TutorialHintArrow.TopCenter,
                        tutorialStep = TutorialStep.replaceCard
                    };
                    AddTutorialListener(deckControl.buttons[0].GetComponent<Button>(), step);
                }
            }

            // Only the first grid control holding card 108 gets hints, one for selecting it and
            // one on its first button.
            foreach (var control in cardControls)
            {
                if (control.slotCard.GetId() == 108)
                {
                    var step1 = control.border.GetComponent<TutorialStepUI>();
                    step1.steps = new TutorialStepObject[1];
                    step1.steps[0] = new TutorialStepObject
                    {
                        arrowType = TutorialHintArrow.BotCenter,
                        tutorialStep = TutorialStep.selectCardSwap
                    };
                    AddTutorialListener(control.border.GetComponent<Button>(), step1);
                    var step2 = control.buttons[0].GetComponent<TutorialStepUI>();
                    step2.steps = new TutorialStepObject[1];
                    step2.steps[0] = new TutorialStepObject
                    {
                        arrowType = TutorialHintArrow.BotCenter,
                        tutorialStep = TutorialStep.showDeck
                    };
                    AddTutorialListener(control.buttons[0].GetComponent<Button>(), step2);
                    break;
                }
            }
        }
        else
        {
            scrollView.enabled = true;
        }
    }

    private void AddTutorialListener(Button button, TutorialStepUI step)
    {
        // Stored in a variable so the removal closure detaches this same delegate.
        UnityEngine.Events.UnityAction action = step.MarkAsCompleted;
        button.onClick.AddListener(action);
        // The removals run and are cleared in OnHide, so hints added during one show do not stay
        // on the buttons in later shows.
        removeTutorialListeners.Add(() => button.onClick.RemoveListener(action));
    }

    protected override void OnHide()
    {
        base.OnHide();
        CardControl.OnSelectCardControl -= OnSelectCardControl;
        CardControl.OnPutCardInDeck -= ReplaceCardInDeck;
        MasterCard.OnNewCardUnlocked -= OnNewCardUnlocked;
        CardInfoPanel.OnUpgradeCard -= OnCardUpgrade;
        CardsScrollRect.OnScrollBeginDrag -= DeselectActiveControl;
        prevControl = null;
        removeTutorialListeners.ForEach(remove => remove());
        removeTutorialListeners.Clear();

        // Sends nothing when the index matches the value cached at show or at the last swap, so
        // opening and closing without a change makes no request.
        if (_cachedDeckIndex != MasterCard.Instance.activeDeckIndex)
        {
            NetworkManager.Instance.ChangeActiveDeck(MasterCard.Instance.activeDeckIndex);
        }
    }

    public void SelectDeck(int deckId)
    {
        // Choosing the deck that is already active does nothing, and the tutorial step below is
        // skipped as well.
        if (deckId == MasterCard.Instance.activeDeckIndex)
        {
            return;
        }

        var cachedDeckIndex = MasterCard.Instance.activeDeckIndex;
        // Only the old button is reset here; ShowDeck marks the new one as selected.
        deckButtons[cachedDeckIndex].overrideSprite = SpritesConfig.Instance.masterCardDeckButtons.deselected;
        deckButtons[cachedDeckIndex].SetNativeSize();
        MasterCard.Instance.ChangeActiveDeck(deckId);
        ShowDeck();
        // Only the collection part is refilled; the unavailable cards do not depend on the active
        // deck.
        ReloadCardScroll(false);
        DeselectActiveControl();

        // In this tutorial step the saved tutorial is set to null, and the server gets an upgrade
        // of card 102 and a swap of 101 and 108 directly; the local deck is not changed here.
        if (TutorialManager.Instance.activeTutorialStep == TutorialStep.selectDeckOne)
        {
            TutorialManager.Instance.SaveActiveTutorial(null);
            // Gold is read before the request and passed with the response to SyncGold.
            var goldSnapshot = PlayerCurrencyManager.Instance.GetGoldSnapshot();
            NetworkManager.Instance.UpgradeCard(102, (response, code) =>
            {
                var jsonObject = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);
                PlayerCurrencyManager.Instance.SyncGold(jsonObject, goldSnapshot);
            });
            NetworkManager.Instance.SwapCards(101, 108);
        }
    }

    public void ScrollToCard(int cardId)
    {
        // An id with no grid control leaves the scroll position unchanged.
        var control = cardControls.Find(c => c.slotCard.GetId() == cardId);
        if (control == null)
        {
            return;
        }

        // Stops inertia so that it does not move the content while the tween runs.
        scrollView.StopMovement();
        var controlPosition = control.GetComponent<RectTransform>().anchoredPosition;
        // Converts the cell's anchored position into the space of the content's parent, the same
        // space as content.localPosition.
        Vector3 worldPoint = control.transform.parent.TransformPoint(new Vector3(controlPosition.x, controlPosition.y, 0f));
        Vector3 point = content.parent.InverseTransformPoint(worldPoint);
        var scrollRect = scrollView.GetComponent<RectTransform>();
        var delta = content.sizeDelta.y - scrollRect.sizeDelta.y;
        // Moves the content up by the cell's distance below the top. For example, content at 0 and
        // a cell at -800 give 800, which is clamped to the range 0..delta; with content 1400 tall
        // and the view 800 tall, it stops at 600.
        var targetY = content.localPosition.y - point.y;
        targetY = Mathf.Clamp(targetY, 0, delta);
        content.DOLocalMoveY(targetY, 0.5f);
    }

    public void DeselectActiveControl()
    {
        // Passing null resets the previous highlight and selects nothing.
        OnSelectCardControl(null);
    }

    private void ShowDeck()
    {
        var deckIndex = MasterCard.Instance.activeDeckIndex;
        // Marks the active deck's button; SelectDeck resets the old button before calling this.
        deckButtons[deckIndex].overrideSprite = SpritesConfig.Instance.masterCardDeckButtons.selected;
        deckButtons[deckIndex].SetNativeSize();
        var activeDeck = MasterCard.Instance.GetActiveDeck();
        for (var i = 0; i < deckControls.Length; i++)
        {
            
            deckControls[i].UpdateCardInfo(activeDeck[i],CardControlStatus.Deck, true);
            deckControls[i].UpdateView(CardControlViewState.Default);
        }
    }

    private void OnSelectCardControl(CardControl control)
    {
        if (prevControl != null)
        {
            prevControl.UpdateView(CardControlViewState.Default);
        }

        // A null control, or one already in the Exchange state, only clears the old highlight;
        // prevControl still refers to that old control.
        if (control == null || control.viewState == CardControlViewState.Exchange) return;

        prevControl = control;
        if (control.isDeckControl)
        {
            control.UpdateView(CardControlViewState.Deck);
        }
        else
        {
            // Moving the cell last among its siblings makes its expanded view draw above the
            // neighbouring cells.
            control.transform.SetAsLastSibling();
            control.UpdateView(CardControlViewState.Collection);
            // If a swap was pending, picking another collection card cancels it by returning every
            // slot to Default. The first slot stands for all of them because ReplaceCardInDeck
            // switches them together.
            if (deckControls[0].viewState == CardControlViewState.Exchange)
            {
                for (var i = 0; i < deckControls.Length; i++)
                {
                    deckControls[i].UpdateView(CardControlViewState.Default);
                }
            }
        }
    }

    private void OnNewCardUnlocked()
    {
        ReloadCardScroll(true);
    }

    /// <summary>
    /// Writes cards into the grid controls in order: collection cards not in the active deck,
    /// sorted by collectionOrder, then the unavailable cards sorted the same way when reloadAll is
    /// set. The grid needs at least as many controls as these cards. A partial reload leaves the
    /// controls after the collection cards as they were.
    /// </summary>
    private void ReloadCardScroll(bool reloadAll)
    {
        var index = 0;
        var collection = new List<Card>();
        collection.AddRange(MasterCard.Instance.collection);
        collection.Sort((a, b) => a.data.collectionOrder.CompareTo(b.data.collectionOrder));
        for (var i = 0; i < collection.Count; i++)
        {
            if (MasterCard.Instance.ActiveDeckHasCard(collection[i]))
            {
                continue;
            }
            cardControls[index].UpdateCardInfo(collection[i],CardControlStatus.Collection, false);
            cardControls[index].UpdateView(CardControlViewState.Default);
            index++;
        }

        if (reloadAll)
        {
            collection.Clear();
            collection.AddRange(MasterCard.Instance.unavailable);
            collection.Sort((a, b) => a.data.collectionOrder.CompareTo(b.data.collectionOrder));

            for (var i = 0; i < collection.Count; i++)
            {
                cardControls[index].UpdateCardInfo(collection[i],CardControlStatus.Unavailable, false);
                cardControls[index].UpdateView(CardControlViewState.Default);
                index++;
            }

            // Shows the owned count over the catalog size, for example 14/26.
            cardsCounterLabel.text = $"{MasterCard.Instance.collection.Count}/{CardsDataStorage.Instance.GetData().Count}";
        }
    }

    /// <summary>
    /// The first call (confirm false) remembers the control and puts all deck slots into Exchange.
    /// The second call (confirm true) swaps the card of the control it receives with the card
    /// remembered from the first call.
    /// </summary>
    private void ReplaceCardInDeck(CardControl control, bool confirm)
    {
        if (!confirm)
        {
            control.UpdateView(CardControlViewState.Default);
            swapControl = control;
            // Input stays locked while the list scrolls to the top over 0.25 s and is unlocked
            // when the tween completes.
            UIManagerBase.LockScreen(true);
            content.DOLocalMoveY(0, 0.25f).OnComplete(() => { UIManagerBase.LockScreen(false); });
            for (var i = 0; i < deckControls.Length; i++)
            {
                deckControls[i].UpdateView(CardControlViewState.Exchange);
            }
        }
        else
        {
            var newCard = control.slotCard;
            // During the tutorial only the local data is swapped, and the server is not told.
            if (!TutorialManager.Instance.IsTutorialActive())
            {
                // A pending deck change is sent before the swap, and the cache is updated so that
                // OnHide does not send it again.
                if (_cachedDeckIndex != MasterCard.Instance.activeDeckIndex)
                {
                    _cachedDeckIndex = MasterCard.Instance.activeDeckIndex;
                    NetworkManager.Instance.ChangeActiveDeck(MasterCard.Instance.activeDeckIndex);
                }
                NetworkManager.Instance.SwapCards(newCard.GetId(), swapControl.slotCard.GetId());
            }

            MasterCard.Instance.SwapCards(newCard, swapControl.slotCard);
            ShowDeck();
            DeselectActiveControl();
            // Clears the Exchange state from every slot; deselecting alone only resets the
            // previous highlight.
            for (var i = 0; i < deckControls.Length; i++)
            {
                deckControls[i].UpdateView(CardControlViewState.Default);
            }

            ReloadCardScroll(false);
        }
    }

    /// <summary>
    /// Refreshes the first deck slot and the first grid control that show the upgraded card; either
    /// one may be absent.
    /// </summary>
    private void OnCardUpgrade(Card card)
    {
        for (var i = 0; i < deckControls.Length; i++)
        {
            if (deckControls[i].slotCard.GetId() == card.GetId())
            {
                deckControls[i].RefreshView();
                break;
            }
        }

        for (var i = 0; i < cardControls.Count; i++)
        {
            if (cardControls[i].slotCard.GetId() == card.GetId())
            {
                cardControls[i].RefreshView();
                break;
            }
        }
    }
}
