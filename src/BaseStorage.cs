/*
 * Six singleton stores, each created on first access, pass a data-set key to BaseDataStorage and
 * add lookups over its data dictionary. Two of them build a second index as objects come in: runes
 * grouped by workshop level, and shop slots grouped by category and then sorted in InitCompleted.
 * Both indexes are cleared in Reset before the base reset runs, so a reload rebuilds them from
 * scratch. The other stores answer queries by scanning or probing the base data directly.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ItemsDataStorage : BaseDataStorage<ItemData>
{
    private static ItemsDataStorage instance = null;

    /// <summary>
    /// Holds rune items only, keyed by workshopLevel. Each list keeps the order in which its
    /// objects arrived.
    /// </summary>
    private Dictionary<int, List<ItemData>> workshopRunes = new Dictionary<int, List<ItemData>>();

    public static ItemsDataStorage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ItemsDataStorage();
            }

            return instance;
        }
    }

    private ItemsDataStorage() : base("items_data")
    {

    }

    /// <summary>
    /// Non-rune items are ignored here. The first rune seen for a level creates that level's list,
    /// and later runes for the same level are appended to it.
    /// </summary>
    protected override void DataObjectReaded(ItemData obj)
    {
        if (obj.type != ItemType.Rune)
            return;

        List<ItemData> items;
        if(!workshopRunes.TryGetValue(obj.workshopLevel, out items))
        {
            items = new List<ItemData>();
            workshopRunes.Add(obj.workshopLevel, items);
        }

        items.Add(obj);
    }

    /// <summary>
    /// Returns the stored list itself, not a copy, so a caller that adds or removes items changes
    /// the index. Returns null when no rune has that level.
    /// </summary>
    public List<ItemData> GetRunesForWorkshopLevel(int level)
    {
        List<ItemData> items;
        if(workshopRunes.TryGetValue(level, out items))
        {
            return items;
        }

        return null;
    }

    public override void Reset()
    {
        // Emptied here so a reload does not list every rune twice.
        workshopRunes.Clear();

        base.Reset();
    }
}

public class ItemsNewDataStorage : BaseDataStorage<ItemNewData>
{
    private static ItemsNewDataStorage instance = null;

    public static ItemsNewDataStorage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ItemsNewDataStorage();
            }

            return instance;
        }
    }

    private ItemsNewDataStorage() : base("items_new")
    {

    }
}

public class MasterCardDataStorage : BaseDataStorage<MasterCardLevelData>
{
    private static MasterCardDataStorage instance = null;

    public static MasterCardDataStorage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new MasterCardDataStorage();
            }

            return instance;
        }
    }

    private MasterCardDataStorage() : base("cards_master_levels")
    {

    }


    /// <summary>
    /// Scans every entry in turn. If several entries share a levelNum, the first in dictionary
    /// enumeration order wins, and a missing level returns default.
    /// </summary>
    public MasterCardLevelData GetInfoByLevel(int level)
    {
        return data.Values.Where(v => v.levelNum == level).FirstOrDefault();
    }
}

public class ShopCategoriesStorage : BaseDataStorage<ShopCategoryData>
{
    public const int ItemsCategoryNum = 0;
    public const int CurrencyCategoryNum = 1;
    public const int CardsCategoryNum = 3;
    public const int ChestsCategoryNum = 4;


    private static ShopCategoriesStorage instance = null;

    public static ShopCategoriesStorage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ShopCategoriesStorage();
            }

            return instance;
        }
    }

    private ShopCategoriesStorage() : base("shop_categories")
    {

    }

    public bool HasCategory(int id)
    {
        return data.ContainsKey(id);
    }
}

public class ShopSlotsDataStorage : BaseDataStorage<ShopSlotData>
{
    private static ShopSlotsDataStorage instance = null;

    public static ShopSlotsDataStorage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ShopSlotsDataStorage();
            }

            return instance;
        }
    }

    private ShopSlotsDataStorage() : base("shop_slots")
    {

    }

    /// <summary>
    /// Slots keyed by category. Each list is ordered by categoryOrder once InitCompleted has run.
    /// </summary>
    private Dictionary<int, List<ShopSlotData>> lots = new Dictionary<int, List<ShopSlotData>>();

    protected override void DataObjectReaded(ShopSlotData obj)
    {
        if (!lots.ContainsKey(obj.category))
        {
            lots.Add(obj.category, new List<ShopSlotData>());
        }

        lots[obj.category].Add(obj);
    }

    /// <summary>
    /// Sorts in place by clearing and refilling the same list, because assigning a new list to the
    /// dictionary while enumerating it would throw. OrderBy is stable, so slots with equal
    /// categoryOrder keep their read order.
    /// </summary>
    protected override void InitCompleted()
    {
        foreach (var pair in lots)
        {
            var sorted = pair.Value.OrderBy(lot => lot.categoryOrder).ToList();
            pair.Value.Clear();
            pair.Value.AddRange(sorted);
        }
    }

    /// <summary>
    /// Returns null for a category with no slots, and otherwise the live sorted list.
    /// </summary>
    public List<ShopSlotData> GetLotsByCategory(int categoryId)
    {
        List<ShopSlotData> lotsOnSlot = null;

        lots.TryGetValue(categoryId, out lotsOnSlot);

        return lotsOnSlot;
    }

   /// <summary>
   /// Largest list size across all categories, or 0 when nothing is loaded. For example, categories
   /// holding 3 and 5 slots give 5.
   /// </summary>
   public int GetMaxLotsInCategory()
    {
        int maxCount = 0;

        foreach(var pair in lots)
        {
            if (pair.Value.Count > maxCount)
                maxCount = pair.Value.Count;
        }

        return maxCount;
    }

    public override void Reset()
    {
        lots.Clear();

        base.Reset();
    }
}

public class WorkshopDataStorage : BaseDataStorage<WorkshopLevelData>
{
    private static WorkshopDataStorage instance = null;

    public static WorkshopDataStorage Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new WorkshopDataStorage();
            }

            return instance;
        }
    }

    private WorkshopDataStorage() : base("workshop_levels")
    {

    }

    public WorkshopLevelData GetInfoByLevel(int level)
    {
        return data.Values.Where(v => v.levelNum == level).FirstOrDefault();
    }

    /// <summary>
    /// Counts stored entries, whatever their levelNum values are.
    /// </summary>
    public int GetLevelsCount()
    {
        return data.Count;
    }

}
