using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

/// <summary>
/// The player's items and runes: the inventory, what is equipped, the rune slots and the one
/// workshop place. Every change is made locally first and sent through its NetworkManager request.
/// Replies read at the start (Load):
/// RunesList {"runes":[{"dbId","itemId","slotNum" (-1 = inventory),"decayLastSnapshotTs","decayLastSnapshotValue"}]},
/// RunesSlotsInfo {"openedSlots": n (usable rune slots, 1..3)},
/// WorkshopInfo {"items":[{"dbId","itemId","level","slotNum" (-1 = inventory, 0 = equipped)}],
/// "workshopItem": {"dbId","upgradeStartTimestamp" (ms)} or null}.
/// </summary>
public class PlayerItemsManager
{
    public delegate void Callback();

    public static event Callback OnDisenchantFinished;
    public static event Callback OnEquipmentChanged;

    private static PlayerItemsManager instance;
    public static PlayerItemsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new PlayerItemsManager();
            }
            return instance;
        }
    }

    public const int RuneSlotsCount = 3;

    /// <summary>Items and runes that are not equipped (the workshop's ones included).</summary>
    public List<PlayerItem> inventory = new List<PlayerItem>();
    public List<PlayerItem> equipmentItems = new List<PlayerItem>();
    public List<PlayerItem> equipmentRunes = new List<PlayerItem>();
    public int openedRuneSlots = 1;

    /// <summary>Held in the workshop slot and not started yet.</summary>
    public PlayerItem itemOnWaitUpgrade { get; private set; }
    /// <summary>Upgrading or charging, or finished and waiting to be taken.</summary>
    private PlayerItem workshopItem;

    public void Reset()
    {
        inventory.Clear();
        equipmentItems.Clear();
        equipmentRunes.Clear();
        openedRuneSlots = 1;
        itemOnWaitUpgrade = null;
        workshopItem = null;
    }

    /// <summary>
    /// Loads runes, rune slots and then the items with the workshop place; done(false) on the first
    /// failed reply. Needs the balance and Workshop.Instance.levelInfo (an item on upgrade is
    /// restarted through PlayerItem.StartUpgradeOrCharge).
    /// </summary>
    public void Load(Action<bool> done)
    {
        Reset();
        NetworkManager.Instance.GetRunesList((response, code) =>
        {
            JsonArray runes = Parse(response).Get<JsonArray>("runes");
            if (runes != null)
            {
                foreach (JsonObject r in runes)
                {
                    PlayerItem rune = new PlayerItem(r.Get<int>("dbId"), r.Get<int>("itemId"), 0);
                    if (r.ContainsKey("decayLastSnapshotTs"))
                        rune.UpdateRuneDecay(r);
                    Place(rune, r.ContainsKey("slotNum") ? r.Get<int>("slotNum") : -1);
                }
            }
            NetworkManager.Instance.GetRunesSlotsInfo((slotsResponse, slotsCode) =>
            {
                openedRuneSlots = Mathf.Clamp(Parse(slotsResponse).Get<int>("openedSlots"), 1, RuneSlotsCount);
                NetworkManager.Instance.GetWorkshopInfo((workshopResponse, workshopCode) =>
                {
                    LoadItems(Parse(workshopResponse));
                    if (done != null) done(true);
                }, (data, c) => Failed(done));
            }, (data, c) => Failed(done));
        }, (data, c) => Failed(done));
    }

    private static bool Failed(Action<bool> done)
    {
        if (done != null) done(false);
        return false;
    }

    private static JsonObject Parse(string response)
    {
        return SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response) ?? new JsonObject();
    }

    private void LoadItems(JsonObject json)
    {
        JsonArray items = json.Get<JsonArray>("items");
        if (items != null)
        {
            foreach (JsonObject i in items)
            {
                PlayerItem item = CreateItem(i.Get<int>("itemId"), i.Get<int>("dbId"), i.Get<int>("level"));
                Place(item, i.ContainsKey("slotNum") ? i.Get<int>("slotNum") : -1);
            }
        }

        JsonObject inWorkshop = json.Get<JsonObject>("workshopItem");
        if (inWorkshop == null)
        {
            return;
        }
        PlayerItem held = inventory.Find(it => it.dbId == inWorkshop.Get<int>("dbId"));
        if (held == null)
        {
            return;
        }
        workshopItem = held;
        DateTime? start = GameHelper.ParseDateTimeOrNull(inWorkshop.Get<object>("upgradeStartTimestamp"));
        held.StartUpgradeOrCharge(start ?? ServerTime.Instance.Now());
        // A job whose time has already passed is finished at once, not one frame later.
        if (held.GetTimeToUpgrade() == TimeSpan.Zero)
        {
            held.UpgradeOrCharge();
        }
    }

    private static PlayerItem CreateItem(int itemId, int dbId, int level)
    {
        PlayerItem item = new PlayerItem(dbId, itemId, level);
        if (item.data != null)
        {
            item.SetStats();
        }
        return item;
    }

    private void Place(PlayerItem item, int slot)
    {
        item.slotId = slot;
        if (slot < 0)
            inventory.Add(item);
        else if (item.GetItemType() == ItemType.Rune)
            equipmentRunes.Add(item);
        else
            equipmentItems.Add(item);
    }

    #region Inventory

    /// <summary>Gear (not runes) in the inventory; with excludeWorkshop the item in the workshop slot is left out.</summary>
    public List<PlayerItem> GetInventoryItemsEquipment(bool excludeWorkshop)
    {
        return inventory.FindAll(i => i.GetItemType() != ItemType.Rune && (!excludeWorkshop || !IsInWorkshop(i)));
    }

    /// <summary>Inventory items of one type, without the one in the workshop slot.</summary>
    public List<PlayerItem> GetInventoryItems(ItemType type)
    {
        return inventory.FindAll(i => i.GetItemType() == type && !IsInWorkshop(i));
    }

    public int GetAmountOfItemsInInventory()
    {
        return inventory.FindAll(i => i.GetItemType() != ItemType.Rune).Count;
    }

    public void AddItemToInventory(int itemId, int dbId, int level)
    {
        inventory.Add(CreateItem(itemId, dbId, level));
    }

    private bool IsInWorkshop(PlayerItem item)
    {
        return item == itemOnWaitUpgrade || item == workshopItem;
    }

    #endregion

    #region Workshop

    /// <summary>null releases the hold; an item already running in the workshop stays there.</summary>
    public void HoldItemForUpgradeOrCharge(PlayerItem item)
    {
        itemOnWaitUpgrade = item;
    }

    public PlayerItem GetWorkshopWaitItem()
    {
        return itemOnWaitUpgrade;
    }

    public PlayerItem GetWorkShopActiveItem()
    {
        return workshopItem;
    }

    public bool IsRune()
    {
        return workshopItem != null && workshopItem.runeData != null;
    }

    /// <summary>
    /// Gear costs gold and dust, a rune gold; the gold is synced from the reply against the snapshot
    /// and the start time from its "upgradeStartTimestamp".
    /// </summary>
    public void StartUpgradeOrChargeCurrentItem()
    {
        PlayerItem item = itemOnWaitUpgrade;
        if (item == null || workshopItem != null || !item.CanUpgradeOrCharge())
        {
            return;
        }
        bool isRune = item.runeData != null;
        double gold = isRune ? item.runeData.GetInfoByLevel(0).upgradePrice : item.UpgradePrice;
        PlayerCurrencyManager currency = PlayerCurrencyManager.Instance;
        if (!currency.CanSpendCurrency(gold, CurrencyType.Gold) || (!isRune && !currency.CanSpendCurrency(item.UpgradeDust, CurrencyType.Dust)))
        {
            return;
        }
        GoldSnapshot snapshot = currency.SpendGold(gold);
        if (!isRune)
        {
            currency.SpendDust(item.UpgradeDust);
        }

        itemOnWaitUpgrade = null;
        workshopItem = item;
        item.StartUpgradeOrCharge(ServerTime.Instance.Now());

        NetworkManager.RequestCallback callback = (response, code) =>
        {
            JsonObject json = Parse(response);
            currency.SyncGold(json, snapshot);
            if (json.ContainsKey("upgradeStartTimestamp") && json["upgradeStartTimestamp"] != null)
            {
                item.UpdateUpgradeOrChargeTime(GameHelper.ParseDateTime(json["upgradeStartTimestamp"].ToString()));
            }
        };
        if (isRune)
            NetworkManager.Instance.ChargeRune(item.dbId, callback);
        else
            NetworkManager.Instance.UpgradeItem(item.dbId, callback);
    }

    /// <summary>Sapphires for the time left: full price UpgradeTime/240 s for gear, rune time/12000 s.</summary>
    public void UpgradeOrChargeCurrentItemInstantly()
    {
        PlayerItem item = workshopItem;
        if (item == null || item.state != PlayerItemState.OnUpgrade)
        {
            return;
        }
        bool isRune = item.runeData != null;
        TimeSpan duration = isRune ? item.runeData.GetInfoByLevel(0).upgradeTime : item.UpgradeTime;
        double price = PlayerCurrencyManager.CalculateInstantUpgradePrice(duration,
            item.upgradeJob.finishTime.Subtract(duration), duration.TotalSeconds / (isRune ? GameConfig.DividerForInstantUpgradeRunePrice : GameConfig.DividerForInstantUpgradePrice));
        price = Math.Max(0, price);
        if (!PlayerCurrencyManager.Instance.CanSpendCurrency(price, CurrencyType.Sapphires))
        {
            return;
        }
        PlayerCurrencyManager.Instance.SpendSapphires((int)price);

        NetworkManager.RequestCallback callback = (response, code) =>
        {
            JsonObject json = Parse(response);
            if (json.ContainsKey("actualSapphires"))
            {
                PlayerCurrencyManager.Instance.UpdateActualSapphires(json.Get<int>("actualSapphires"));
            }
        };
        if (isRune)
            NetworkManager.Instance.ChargeRuneInstantly(callback);
        else
            NetworkManager.Instance.UpgradeItemInstantly(callback);
        // After the request: the upgrade's end can send the take (the tutorial's instUpgradeItem step).
        item.UpgradeOrCharge();
    }

    /// <summary>The item goes back to waiting in the slot; nothing is refunded locally.</summary>
    public void CancelUpgradeOrChargeCurrentItem()
    {
        PlayerItem item = workshopItem;
        if (item == null || item.state != PlayerItemState.OnUpgrade)
        {
            return;
        }
        workshopItem = null;
        itemOnWaitUpgrade = item;
        item.CancelUpgradeOrCharge();
        if (item.runeData != null)
            NetworkManager.Instance.CancelRuneCharge();
        else
            NetworkManager.Instance.CancelUpgradeItem();
    }

    /// <summary>Takes a finished item: gear gains its level, a rune becomes charged.</summary>
    public void MoveWorkshopItemToInventory()
    {
        PlayerItem item = workshopItem;
        if (item == null || item.state != PlayerItemState.Upgraded)
        {
            return;
        }
        workshopItem = null;
        if (item.runeData != null)
            NetworkManager.Instance.MoveChargedRuneToInventory();
        else
            NetworkManager.Instance.MoveUpgradedItemToInventory();
        item.FinishUpgradeOrCharge();
    }

    /// <summary>
    /// Breaks the waiting gear for ceil(0.2 × UpgradeDust) dust; the reply's "dust", when present,
    /// is the new total.
    /// </summary>
    public void StartDisenchant()
    {
        PlayerItem item = itemOnWaitUpgrade;
        if (item == null || item.runeData != null)
        {
            return;
        }
        int dust = Mathf.CeilToInt(item.UpgradeDust * GameConfig.BreakCoefficient);
        NetworkManager.Instance.BreakItem(item.dbId, (response, code) =>
        {
            if (itemOnWaitUpgrade == item)
            {
                itemOnWaitUpgrade = null;
            }
            inventory.Remove(item);
            JsonObject json = Parse(response);
            PlayerCurrencyManager currency = PlayerCurrencyManager.Instance;
            currency.AddDust(json.ContainsKey("dust") ? (int)(json.Get<double>("dust") - currency.Dust) : dust);
            if (OnDisenchantFinished != null)
            {
                OnDisenchantFinished();
            }
        });
    }

    #endregion

    #region Equipment

    public PlayerItem GetRuneInSlot(int slot)
    {
        return equipmentRunes.Find(r => r.slotId == slot);
    }

    public bool IsRuneSlotOpened(int slot)
    {
        return slot >= 0 && slot < openedRuneSlots;
    }

    /// <summary>Sapphire price of a locked rune slot (the second or the third).</summary>
    public int GetRuneSlotPrice(int slot)
    {
        return slot == 1 ? GameData.Instance.slotsUnlockPrices.runeSecondSlot : GameData.Instance.slotsUnlockPrices.runeThirdSlot;
    }

    /// <summary>Puts gear from the inventory on; the gear of the same type goes back to the inventory.</summary>
    public void EquipItem(PlayerItem item)
    {
        if (item == null || item.runeData != null || !inventory.Contains(item) || IsInWorkshop(item))
        {
            return;
        }
        PlayerItem current = equipmentItems.Find(e => e.GetItemType() == item.GetItemType());
        if (current != null)
        {
            equipmentItems.Remove(current);
            Place(current, -1);
        }
        inventory.Remove(item);
        Place(item, 0);
        NetworkManager.Instance.EquipItem(current != null ? current.dbId : 0, item.dbId);
        RaiseEquipmentChanged();
    }

    /// <summary>
    /// Puts a rune that can be equipped into an opened slot (swapping out the one there). A charged
    /// rune starts to decay; the reply's decay snapshot, when present, is applied. A rune of an item
    /// already equipped in another slot is refused: the battle keys equipment by item id.
    /// </summary>
    public bool EquipRune(PlayerItem rune, int slot)
    {
        if (rune == null || rune.runeData == null || !IsRuneSlotOpened(slot) || !inventory.Contains(rune)
            || IsInWorkshop(rune) || !rune.IsAvailableForEquip()
            || equipmentRunes.Exists(r => r.itemId == rune.itemId && r.slotId != slot))
        {
            return false;
        }
        PlayerItem current = GetRuneInSlot(slot);
        if (current != null)
        {
            equipmentRunes.Remove(current);
            Place(current, -1);
        }
        inventory.Remove(rune);
        Place(rune, slot);
        rune.TryStartRuneDecay();

        NetworkManager.RequestCallback callback = (response, code) =>
        {
            JsonObject json = Parse(response);
            if (json.ContainsKey("decayLastSnapshotTs"))
            {
                rune.UpdateRuneDecay(json);
            }
        };
        if (current != null)
            NetworkManager.Instance.SwapRunesEquipment(rune.dbId, slot, callback);
        else
            NetworkManager.Instance.EquipRune(rune.dbId, slot, callback);
        RaiseEquipmentChanged();
        return true;
    }

    public void UnequipRune(int slot)
    {
        PlayerItem rune = GetRuneInSlot(slot);
        if (rune == null)
        {
            return;
        }
        equipmentRunes.Remove(rune);
        Place(rune, -1);
        NetworkManager.Instance.UnequipRune(slot);
        RaiseEquipmentChanged();
    }

    /// <summary>Opens the next locked rune slot for sapphires; false when locked otherwise or unaffordable.</summary>
    public bool BuyRuneSlot(int slot)
    {
        if (slot != openedRuneSlots || slot >= RuneSlotsCount)
        {
            return false;
        }
        int price = GetRuneSlotPrice(slot);
        if (!PlayerCurrencyManager.Instance.CanSpendCurrency(price, CurrencyType.Sapphires))
        {
            return false;
        }
        PlayerCurrencyManager.Instance.SpendSapphires(price);
        openedRuneSlots = slot + 1;
        NetworkManager.Instance.BuyRuneSlot(slot);
        RaiseEquipmentChanged();
        return true;
    }

    private static void RaiseEquipmentChanged()
    {
        if (OnEquipmentChanged != null)
        {
            OnEquipmentChanged();
        }
    }

    #endregion
}
