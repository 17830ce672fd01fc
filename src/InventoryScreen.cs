/*
 * This is the abstract base for panels that list equipment and runes in a tabbed list view,
 * packing items into rows of four per entry. On show, both row lists are rebuilt and tab 0 is
 * selected. The screen also subscribes to the static slot-selection event, and OnHide removes that
 * handler. OnTabSelected switches the list view's data source between the two prebuilt lists
 * rather than rebuilding them. Selecting a slot fills the description panel with the item's name,
 * quality and level-scaled stats. Subclasses decide what dropping a dragged slot at a position
 * does.
 */
using System.Collections.Generic;
using I2.Loc;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The values match the tab indices cast in OnTabSelected: Items is 0 and Runes is 1.
/// </summary>
public enum InventoryScrollTab
{
    Items,
    Runes
}

/// <summary>
/// This guarantees that the GetComponent&lt;TabsControl&gt; call in InitDialog finds a component.
/// </summary>
[RequireComponent(typeof(TabsControl))]
public abstract class InventoryScreen : BasePanel
{

    [Header("InventoryScreen")]

    public InventorySlotControl itemPreview;
    public GameObject descriptionPanel;

    public RectTransform scrollDropRect;
    public TMP_Text itemName;
    public TMP_Text itemQualityName;

    public InventoryListVew listView;

    /// <summary>
    /// OnSlotSelected addresses this array by fixed positions 0 to 8, so it needs at least nine
    /// entries in this order: damage, dodge, crit chance, crit factor, max HP, HP regen, max mana,
    /// mana regen, start mana.
    /// </summary>
    public ShopLotPanel.ItemStat[] itemStats;

    public Color defaultItemNameColor;

    internal RectTransform dialogRect;

    protected List<InventorySlotControl> scrollCells = new List<InventorySlotControl>();
    private ObservableList<InventoryEntry> itemsList = new ObservableList<InventoryEntry>();
    private ObservableList<InventoryEntry> runesList = new ObservableList<InventoryEntry>();

    /// <summary>
    /// This is the minimum number of rows in each tab; shorter lists are padded with empty entries
    /// up to this count.
    /// </summary>
    public int rowsLimit = 1;
    
    protected InventoryScrollTab currentTab;
    protected Vector2 scrollStartPos;

    /// <summary>
    /// This holds the last selected slot; reselecting it is ignored, and its glow is switched off
    /// when another slot is chosen.
    /// </summary>
    protected InventorySlotControl prevSelectedSlot;
    protected TabsControl tabsControl;

    public abstract bool DropItemOnSlot(InventorySlotControl item, Vector2 position);

    protected override void InitDialog()
    {
        base.InitDialog();
        tabsControl = GetComponent<TabsControl>();
        dialogRect = GetComponent<RectTransform>();
    }

    protected override void OnShow()
    {
        base.OnShow();

        ReloadItemsTab();
        ReloadRunesTab();

        SelectTab(0);

        // The handler is added on every show and removed in OnHide, so a hidden screen does not
        // react to slot selection.
        InventorySlotControl.OnSlotSelected += OnSlotSelected;
    }

    protected override void OnHide()
    {
        base.OnHide();

        InventorySlotControl.OnSlotSelected -= OnSlotSelected;
    }

    public void SelectTab(int tabIndex)
    {
		tabsControl.SelectTab(tabIndex);
    }

	public void ReloadItemsTab()
    {
        // Clearing first keeps repeated reloads from appending duplicate rows.
        itemsList.Clear();

        List<PlayerItem> items = PlayerItemsManager.Instance.GetInventoryItemsEquipment(true);

        InventoryEntry entry;
        List<PlayerItem> newSlots = new List<PlayerItem>();
        // For example, 9 items flush rows at i=3, i=7 and i=8 (the last index), giving rows of 4,
        // 4 and 1. With no items the index is -1 and the loop never runs.
        int lastElementIndex = items.Count - 1;
        for (int i = 0; i < items.Count; i++)
        {
            newSlots.Add(items[i]);
            if (newSlots.Count == 4 || i == lastElementIndex)
            {
                entry = new InventoryEntry();
                entry.UpdateInfo(newSlots);
                newSlots = new List<PlayerItem>();
                itemsList.Add(entry);
            }
        }
        
        // After the loop newSlots is always a fresh empty list, so padding rows carry no items.
        // With 0 items and rowsLimit 1, exactly one empty row is added.
        if(itemsList.Count < rowsLimit)
        {
            int delta = rowsLimit - itemsList.Count;
            for(int i = 0; i < delta; i++)
            {
                entry = new InventoryEntry();
                entry.UpdateInfo(newSlots);
                newSlots = new List<PlayerItem>();
                itemsList.Add(entry);
            }
        }
    }

    public void ReloadRunesTab()
    {
        runesList.Clear();

        List<PlayerItem> runeItems = PlayerItemsManager.Instance.GetInventoryItems(ItemType.Rune);
        List<PlayerItem> tempList = new List<PlayerItem>();

        // Runes are sorted by runeData.order before chunking, while equipment keeps the order the
        // manager returns.
        runeItems.Sort((a, b) => a.runeData.order.CompareTo(b.runeData.order));

        InventoryEntry newEntry;
        int lastElementIndex = runeItems.Count - 1;
        for (int i = 0; i < runeItems.Count; i++)
        {
            tempList.Add(runeItems[i]);
            if (tempList.Count == 4 || i == lastElementIndex)
            {
                newEntry = new InventoryEntry();
                newEntry.UpdateInfo(tempList);
                tempList = new List<PlayerItem>();
                runesList.Add(newEntry);
            }
        }

        if (runesList.Count < rowsLimit)
        {
            int delta = rowsLimit - runesList.Count;
            for (int i = 0; i < delta; i++)
            {
                newEntry = new InventoryEntry();
                newEntry.UpdateInfo(tempList);
                tempList = new List<PlayerItem>();
                runesList.Add(newEntry);
            }
        }
    }

    public virtual void OnTabSelected(int tabIndex)
    {
        // The index is cast without a check; a value other than 0 or 1 matches no case and leaves
        // the data source unchanged.
        currentTab = (InventoryScrollTab)tabIndex;

        switch (currentTab)
        {
            case InventoryScrollTab.Items:
                listView.DataSource = itemsList;
                break;
            case InventoryScrollTab.Runes:
                listView.DataSource = runesList;
                break;
        }
    }

    public virtual void OnSlotSelected(InventorySlotControl slot)
    {
        // Reselecting the same slot returns before any UI change, so the panel keeps its current
        // content.
        if(prevSelectedSlot == slot)
        {
            return;
        }
        // The selected slot receives a reference to this screen.
        slot.screenPanel = this;
        descriptionPanel.SetActive(true);

        if (prevSelectedSlot != null)
        {
            prevSelectedSlot.glowImg.gameObject.SetActive(false);
        }

        // Every stat row is hidden first, and only the nonzero stats of this item are shown again
        // below.
        foreach (ShopLotPanel.ItemStat stat in itemStats)
            stat.itemStatObject.SetActive(false);

        prevSelectedSlot = slot;
        itemPreview.itemIcon.gameObject.SetActive(true);
        itemPreview.itemIcon.overrideSprite = slot.itemIcon.overrideSprite;
        itemPreview.borderImg.overrideSprite = slot.borderImg.overrideSprite;
        if(slot.slotType == ItemType.Rune)
        {
            itemName.text = ScriptLocalization.Get(slot.playerItem.runeData.name);
            itemName.color = defaultItemNameColor;
            if(itemQualityName != null)
            {
                itemQualityName.gameObject.SetActive(false);
            }
        }
        else
        {
            // The displayed level is the stored level plus one, so an item at level 0 shows as 1.
            itemName.text = string.Format(ScriptLocalization.Get("nameWithLevel"), ScriptLocalization.Get(slot.playerItem.data.Name), slot.playerItem.level + 1);
            // The name color is chosen by quality, and the quality label copies the same color.
            itemName.color = SpritesConfig.Instance.GetProperColorForItemName((int)slot.playerItem.data.Quality);
            if(itemQualityName != null)
            {
                itemQualityName.gameObject.SetActive(true);
                itemQualityName.text = ScriptLocalization.Get("itemQuality_" + (int)slot.playerItem.data.Quality);
                itemQualityName.color = itemName.color;
            }
        }

        // When no effect data is found, the stat rows stay hidden from the reset above.
        ItemEffectData itemEffectData = BattleHelper.GetItemEffectData(slot.playerItem.GetItemUid(), false);

        if (itemEffectData != null)
        {
            // Each stat row appears only when its value is nonzero.
            if (itemEffectData.damage != 0)
            {
                itemStats[0].title.text = ScriptLocalization.Get("levelDataDamage");
                itemStats[0].value.text = CalculateStatValue(itemEffectData.damage, slot.playerItem.level).ToString();
                itemStats[0].itemStatObject.SetActive(true);
            }
            if (itemEffectData.avoidChance != 0)
            {
                itemStats[1].title.text = ScriptLocalization.Get("levelDataDodgeChance");
                // The "0.#" format shows at most one decimal, so 12.34 becomes "12.3" and 5
                // becomes "5".
                itemStats[1].value.text = string.Format("{0:0.#}", CalculateStatValue(itemEffectData.avoidChance, slot.playerItem.level));
                itemStats[1].itemStatObject.SetActive(true);
            }

            if (itemEffectData.critChance != 0)
            {
                itemStats[2].title.text = ScriptLocalization.Get("levelDataCritChance");
                itemStats[2].value.text = string.Format("{0:0.#}", CalculateStatValue(itemEffectData.critChance, slot.playerItem.level));
                itemStats[2].itemStatObject.SetActive(true);
            }

            if (itemEffectData.critMultiplier != 0)
            {
                itemStats[3].title.text = ScriptLocalization.Get("levelDataCritFactor");
                // The crit multiplier and the HP/mana regen, max mana and start mana values below
                // are shown as stored, without level scaling.
                itemStats[3].value.text = string.Format("{0:0.#}", itemEffectData.critMultiplier);
                itemStats[3].itemStatObject.SetActive(true);
            }


            if (itemEffectData.hpMax != 0)
            {
                itemStats[4].title.text = ScriptLocalization.Get("levelDataMaxHP");
                itemStats[4].value.text = CalculateStatValue(itemEffectData.hpMax, slot.playerItem.level).ToString();
                itemStats[4].itemStatObject.SetActive(true);
            }

            if (itemEffectData.hpRegen != 0)
            {
                itemStats[5].title.text = ScriptLocalization.Get("levelDataRegenHP");
                itemStats[5].value.text = itemEffectData.hpRegen.ToString();
                itemStats[5].itemStatObject.SetActive(true);
            }

            if (itemEffectData.manaMax != 0)
            {
                itemStats[6].title.text = ScriptLocalization.Get("levelDataMaxMana");
                itemStats[6].value.text = itemEffectData.manaMax.ToString();
                itemStats[6].itemStatObject.SetActive(true);
            }

            if (itemEffectData.manaRegen != 0)
            {
                itemStats[7].title.text = ScriptLocalization.Get("levelDataRegenMana");
                itemStats[7].value.text = itemEffectData.manaRegen.ToString();
                itemStats[7].itemStatObject.SetActive(true);
            }

            if (itemEffectData.manaValue != 0)
            {
                itemStats[8].title.text = ScriptLocalization.Get("levelDataStartMana");
                itemStats[8].value.text = itemEffectData.manaValue.ToString();
                itemStats[8].itemStatObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The value is multiplied by UpgradeCoefficient once per level and then rounded up. For
    /// example, value 10 at level 2 with a coefficient of 1.5 gives 10 × 1.5 × 1.5 = 22.5, which
    /// becomes 23. Level 0 or below returns the value rounded up.
    /// </summary>
    protected float CalculateStatValue(double value, int level)
    {
        int levelTemp = 0;
        float statsValue = (float)value;
        while (levelTemp < level)
        {
            statsValue *= GameConfig.UpgradeCoefficient;
            levelTemp++;
        }

        // Rounding happens once, after all multiplications, and the whole-number result is
        // returned as a float.
        return Mathf.CeilToInt(statsValue);
    }
}
