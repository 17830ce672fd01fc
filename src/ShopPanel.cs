/*
 * Builds and drives the shop dialog, which has one tab per shop category, a list view for item,
 * currency and chest lots, and a separate group for cards on sale with a countdown. InitDialog
 * creates the tab buttons once, and OnShow rebuilds the three lot lists, selects the remembered
 * tab and subscribes to purchase, card and selection events, which OnHide unsubscribes.
 * OnTabSelected hides every container and then shows the one for the chosen category. The cards
 * tab is refreshed by ShowCardsForSale, which starts a timer coroutine that calls it again when
 * the sale ends. The selected lot is kept in a static property that slot controls read to draw
 * their glow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

public class ShopPanel : BasePanel
{
    public TabsControl tabsControl;
    public GameObject tabActivePrefab;
    public GameObject tabNotActivePrefab;
    public Transform activeTabs;
    public Transform notActiveTabs;
    public ShopListView shopListView;
    public GameObject cardsTab;
    public GameObject cardsGroup;
    public CardControl[] cardsForSale;
    public TMP_Text cardsSaleTimer;
    public TMP_Text cardsSaleInfo;

    /// <summary>
    /// Sorted by each category's order value; tab index i always refers to categories[i], so the
    /// tab lists and this list must stay in step.
    /// </summary>
    private List<ShopCategoryData> categories;
    /// <summary>
    /// Handle of the running countdown coroutine, or null when none is running; it is stopped when
    /// another tab is chosen or a new countdown starts.
    /// </summary>
    private Coroutine cardsTimerTask;
    /// <summary>
    /// Not reset on hide, so reopening the panel returns to the last tab; ShowCategory also writes
    /// it before Show so that OnShow selects that tab.
    /// </summary>
    private int activeTabId = ShopCategoriesStorage.CardsCategoryNum;
    
    /// <summary>
    /// Static so that every ShopSlotControl can compare its own lot against it in UpdateGlow; it is
    /// set in OnSlotSelect and cleared in OnHide.
    /// </summary>
    public static IShopItem selectedItemSlot { get; private set; }
    /// <summary>
    /// Slot that last had the glow, kept so its glow can be switched off when another slot is
    /// selected.
    /// </summary>
    private ShopSlotControl prevSlot;

    public delegate void ShopCallback();

    public delegate void ShopChestOpen();
    
    public static event ShopCallback OnSlotPurchased;
    public static event ShopChestOpen OnShopChestOpen;
    
    protected override void InitDialog()
    {
        base.InitDialog();

        // Both lists are refilled below, so clearing them keeps a second InitDialog from leaving
        // stale tabs.
        tabsControl.tabsActive.Clear();
        tabsControl.tabsNotActive.Clear();

        categories = ShopCategoriesStorage.Instance.GetData().OrderBy(cat => cat.order).ToList();

        Vector3 pos = Vector3.zero;

        for (int i = 0; i < categories.Count; i++)
        {
            // The parent is set with worldPositionStays false, so pos ends up as the tab's local
            // position inside its row.
            GameObject obj = Instantiate(tabActivePrefab, pos, Quaternion.identity);
            obj.transform.SetParent(activeTabs, false);
            TabItemControl tabControl = obj.GetComponent<TabItemControl>();
            tabControl.SetText(ScriptLocalization.Get(categories[i].name));
            tabsControl.tabsActive.Add(tabControl);

            Vector2 size = tabControl.tabRectTransform.sizeDelta;

            // Only the first tab shows its icon; the same mode goes to both copies so that their
            // widths match.
            TabItemControlMode mode = i == 0
                ? TabItemControlMode.withIcon
                : TabItemControlMode.withoutIcon;

            tabControl.SetMode(mode);

            obj = Instantiate(tabNotActivePrefab, pos, Quaternion.identity);
            obj.transform.SetParent(notActiveTabs, false);
            tabControl = obj.GetComponent<TabItemControl>();
            tabControl.SetMode(mode);
            // The inactive copy takes the active copy's size, so the two rows line up tab for tab.
            tabControl.tabRectTransform.sizeDelta = size;
            tabsControl.tabsNotActive.Add(tabControl);

            // Tabs are placed side by side: with widths 200 and 150 the tabs start at x = 0, 200
            // and 350.
            pos = new Vector3(pos.x + tabControl.tabRectTransform.rect.width, 0);
        }

        tabsControl.Reset(true);

        prevSlot = null;
        
        SetTitleLabel(ScriptLocalization.Get("titleShop"));

        // Lots in the list view are shown ascending by GetDisplayOrder, whatever order each list
        // was built in.
        shopListView.SortFunc = (list) => list.OrderBy(item => item.GetDisplayOrder());
    }

    private UIWidgets.ObservableList<IShopItem> itemsList;
    private UIWidgets.ObservableList<IShopItem> currencyList;
    private UIWidgets.ObservableList<IShopItem> _chests;

    protected override void OnShow()
    {
        base.OnShow();

        // All three lists are rebuilt on every show, so availability and the epic chest flag are
        // read fresh each time.
        itemsList = new UIWidgets.ObservableList<IShopItem>();
        
        var itemLots = ShopSlotsDataStorage.Instance.GetLotsByCategory(ShopCategoriesStorage.ItemsCategoryNum);
        foreach (var lot in itemLots)
        {
            if (lot.IsAvailableForPurchase())
            {
                itemsList.Add(lot);
            }
        }

        currencyList = new UIWidgets.ObservableList<IShopItem>();
        // In-app lots come first, then the currency category's shop slots are appended.
        currencyList.AddRange(GameData.Instance.inAppLots.lots.ToArray());
        
        var currencyLots = ShopSlotsDataStorage.Instance.GetLotsByCategory(ShopCategoriesStorage.CurrencyCategoryNum);
        foreach (var lot in currencyLots)
        {
            currencyList.Add(lot);
        }

        // Epic chest lots are added only while the epic offer reports itself available.
        _chests = new UIWidgets.ObservableList<IShopItem>(GameData.Instance.ChestShopLotsData.lots);
        if (GameData.Instance.epicChestShopLotData.IsAvailable)
        {
            _chests.AddRange(GameData.Instance.epicChestShopLotData.epicLots);
        }

        // During the tutorial the items tab is forced and a one-step tutorial hint is attached to
        // a specific lot in it.
        if (TutorialManager.Instance.IsTutorialActive())
        {
            activeTabId = ShopCategoriesStorage.ItemsCategoryNum;
                
            ShopCategoryData cat = ShopCategoriesStorage.Instance.GetById(activeTabId);
            int index = categories.IndexOf(cat);
            tabsControl.SelectTab(index,true);
                
            // The index is looked up in itemsList, and the list view is scrolled to it so that its
            // component is among the visible ones searched next.
            int slotIndex = itemsList
                .FindIndex(item => ((ShopSlotData)item).GetId() == 140);
            shopListView.ScrollTo(slotIndex);

            ShopSlotControl lot =
                shopListView.GetVisibleComponents().Find(comp => comp.Index == slotIndex);
            // The tutorial step is added at runtime together with a CanvasGroup on the same
            // object.
            lot.gameObject.AddComponent<CanvasGroup>();
            TutorialStepUI step = lot.gameObject.AddComponent<TutorialStepUI>();
            step.steps = new TutorialStepObject[1];
            TutorialStepObject slotLotStep = new TutorialStepObject();
            slotLotStep.tutorialStep = TutorialStep.clickShopSlot;
            slotLotStep.arrowType = TutorialHintArrow.TopLeft;
            step.steps[0] = slotLotStep;
            // Clicking the slot image completes the tutorial step.
            lot.slotImage.GetComponent<Button>().onClick.AddListener(() => {step.MarkAsCompleted();});
            step.ForceTryToShow();
        }
        else
        {
            ShopCategoryData cat = ShopCategoriesStorage.Instance.GetById(activeTabId);
            int index = categories.IndexOf(cat);
            tabsControl.SelectTab(index,true);
        }

        // Every subscription here has a matching unsubscribe in OnHide.
        ShopLotPanel.OnShopSlotPurchased += OnShopSlotPurchased;

        MasterCard.OnCardsAssortmentReloaded += ShowCardsForSale;
        MasterCard.OnGetCardsAssortmentFailed += GetCardsAssortmentFailed;

        ShopSlotControl.OnSlotSelected += OnSlotSelect;

        CardInfoPanel.OnUpgradeCard += OnCardUpgrade;

        OnDialogShow += OnUIDialogShown;
    }

    public void ScrollTo(int index)
    {
        shopListView.ScrollTo(index);
    }

    protected override void OnHide()
    {
        base.OnHide();
        
        // Clearing the static selection ensures that no slot keeps its glow the next time the
        // panel opens.
        selectedItemSlot = null;
        prevSlot = null;

        ShopLotPanel.OnShopSlotPurchased -= OnShopSlotPurchased;

        MasterCard.OnCardsAssortmentReloaded -= ShowCardsForSale;
        MasterCard.OnGetCardsAssortmentFailed -= GetCardsAssortmentFailed;

        ShopSlotControl.OnSlotSelected -= OnSlotSelect;

        CardInfoPanel.OnUpgradeCard -= OnCardUpgrade;

        // Cards picked for purchase are flushed on hide, on tab change and whenever OnDialogShow
        // fires.
        MasterCard.Instance.FlushCardsToBuy();

        OnDialogShow -= OnUIDialogShown;
    }

    private void OnUIDialogShown(BasePanel dialog)
    {
        MasterCard.Instance.FlushCardsToBuy();
    }

    public void ShowCategory(int category)
    {
        // Unknown category ids are ignored.
        if (!ShopCategoriesStorage.Instance.HasCategory(category))
        {
            return;
        }

        ShopCategoryData cat = ShopCategoriesStorage.Instance.GetById(category);

        // If the panel is open, the tab is switched directly; otherwise the id is stored so that
        // OnShow selects it.
        if (gameObject.activeSelf)
        {
            int index = categories.IndexOf(cat);
            tabsControl.SelectTab(index);
        }
        else
        {
            activeTabId = category;
            Show();
        }
    }

    public void OnTabSelected(int tabIndex)
    {
        MasterCard.Instance.FlushCardsToBuy();
        
        // The tab index is mapped to a category id through the sorted categories list.
        activeTabId = categories[tabIndex].GetId();

        // The countdown only matters on the cards tab, so it is stopped when any other tab is
        // chosen.
        if (activeTabId != ShopCategoriesStorage.CardsCategoryNum && (cardsTimerTask != null))
        {
            StopCoroutine(cardsTimerTask);
            cardsTimerTask = null;
        }
        
        // All containers are hidden first, and the switch then shows only the one the category
        // needs.
        shopListView.gameObject.SetActive(false);
        cardsTab.SetActive(false);
        cardsGroup.SetActive(false);
        
        switch (activeTabId)
        {
            case ShopCategoriesStorage.CardsCategoryNum:
                cardsGroup.SetActive(true);
                ShowCardsForSale();
                break;
            case ShopCategoriesStorage.CurrencyCategoryNum:
                shopListView.DataSource = currencyList;
                shopListView.gameObject.SetActive(true);
                break;

            case ShopCategoriesStorage.ChestsCategoryNum:
                // Opening the chests tab marks the epic offer as seen and raises OnShopChestOpen
                // before the list is shown.
                GameData.Instance.epicChestShopLotData.SetIsSaw();
                OnShopChestOpen?.Invoke();
                shopListView.DataSource = _chests;
                shopListView.gameObject.SetActive(true);
                break;
            // Any category without its own case, including the items category, shows itemsList.
            default:
                shopListView.DataSource = itemsList;
                shopListView.gameObject.SetActive(true);
                break;
        }
    }

    private void OnSlotSelect(ShopSlotControl slot)
    {
        if (slot == null)
        {
            return;
        }
        
        // Only one of the four data properties is non-null on a slot, so this picks the lot it
        // holds.
        selectedItemSlot = (IShopItem)slot.shopData ?? (IShopItem)slot.inAppData ?? (IShopItem)slot.ChestData ?? slot.EpicChestData;

        // The selection is set before both glow updates, so the old slot turns its glow off and
        // the new one turns it on.
        if (prevSlot != null)
        {
            prevSlot.UpdateGlow();
        }

        prevSlot = slot;
        slot.UpdateGlow();
    }

    private void ReloadItemsTab()
    {
        // Lots that are no longer available after a purchase are dropped from the list.
        itemsList.RemoveAll(item => !((ShopSlotData)item).IsAvailableForPurchase());
    }

    private void OnShopSlotPurchased()
    {
        ReloadItemsTab();
        OnSlotPurchased?.Invoke();
    }


    #region ShopCards

    private void ShowCardsForSale()
    {
        // Both the reload event and the timer can call this, so it does nothing unless the cards
        // tab is active.
        if (activeTabId != ShopCategoriesStorage.CardsCategoryNum)
        {
            return;
        }
        // When the sale has ended, a reload is requested; OnCardsAssortmentReloaded calls this
        // method again while the panel is shown.
        if (MasterCard.Instance.GetTimeToSaleEnd().Equals(TimeSpan.Zero))
        {
            cardsSaleInfo.text = ScriptLocalization.Get("labelCardsSaleUpdating");
            MasterCard.Instance.ReloadCardsAssortment();
            return;
        }

        Card[] assortment = MasterCard.Instance.GetCardsOnSale();
        // If the assortment count differs from the number of card controls, nothing is shown and
        // the cards tab stays hidden.
        if (assortment.Length != cardsForSale.Length)
        {
            return;
        }

        cardsTab.SetActive(true);

        // Rare cards sort before all others, and every other pair compares equal; Array.Sort is
        // not stable, so order among equals can change.
        Array.Sort(assortment, (a, b) =>
        {
            if (a.data.quality == b.data.quality)
            {
                return 0;
            }

            if (a.data.quality == CardQuality.Rare)
            {
                return -1;
            }

            return b.data.quality == CardQuality.Rare ? 1 : 0;
        });

        for (int i = 0; i < assortment.Length; i++)
        {
            cardsForSale[i].gameObject.SetActive(true);
            cardsForSale[i].UpdateCardInfo(assortment[i], CardControlStatus.Collection);
            cardsForSale[i].UpdateView(CardControlViewState.OnSale);
        }

        // Any earlier countdown is stopped so that only one coroutine updates the timer label.
        if (cardsTimerTask != null)
        {
            StopCoroutine(cardsTimerTask);
        }
        cardsSaleInfo.text = ScriptLocalization.Get("labelCardsSaleUpdate");

        cardsSaleTimer.gameObject.SetActive(true);
        cardsTimerTask = StartCoroutine(UpdateCardsTimer());
    }

    IEnumerator UpdateCardsTimer()
    {
        // The label is refreshed once per real-time second, unaffected by timeScale, until the
        // remaining time reaches zero.
        while (true)
        {
            TimeSpan time = MasterCard.Instance.GetTimeToSaleEnd();
            if (time.Equals(TimeSpan.Zero))
            {
                break;
            }

            cardsSaleTimer.text = GameHelper.TimeSpanToString(time);
            yield return new WaitForSecondsRealtime(1);
        }

        // At zero this calls ShowCardsForSale, which then requests the new assortment.
        ShowCardsForSale();
    }

    public void GetCardsAssortmentFailed()
    {
        // A failure reported while another tab is active leaves the UI unchanged.
        if (activeTabId != ShopCategoriesStorage.CardsCategoryNum)
        {
            return;
        }
        cardsTab.gameObject.SetActive(false);
        cardsSaleInfo.text = ScriptLocalization.Get("labelCardsSaleNotAvailable");
    }
    
    private void OnCardUpgrade(Card card)
    {
        // Only the first card control whose card id matches is refreshed.
        for (int i = 0; i < cardsForSale.Length; i++)
        {
            if (cardsForSale[i].slotCard.GetId() != card.GetId())
            {
                continue;
            }

            cardsForSale[i].RefreshView();
            break;
        }
    }

    public void BuyChest(int index)
    {
       
    }

    #endregion
}
