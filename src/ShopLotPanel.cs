/*
 * Displays one lot of four possible kinds and buys it when the buy button is pressed. Each Show
 * overload records its lot through SetLot, which clears the other three, so OnButtonBuy can choose
 * the purchase route from whichever field is set. Shop slots spend currency locally, then
 * reconcile gold, sapphires, dust, inventory and the purchase count from the server reply. Chest
 * lots spend locally and hand over to the chest panel. In-app lots go to the platform payment and
 * are finished by the success event, which the panel listens to only while it is shown.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using NativePlugins;
using SimpleJson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one shop lot and buys it: a shop slot through BuyShopSlot (currencies synced from the
/// reply), an in-app lot through IPayment.BuyInapp, a chest or epic chest lot through
/// ShopChestsPanel. The in-app lot whose itemId is the rune-power subscription's is the
/// subscription: once paid, RunesPowerTs is read back from the server and OnSubscribe raised.
/// </summary>
public class ShopLotPanel : BasePanel
{
    [Serializable]
    public class ItemStat
    {
        public TMP_Text title;
        public TMP_Text value;
        public GameObject itemStatObject;
    }

    public delegate void Callback();
    public static event Callback OnShopSlotPurchased;
    public static event Callback OnSubscribe;

    public TMP_Text lotName;
    public TMP_Text lotDescription;
    public Image lotIcon;
    public UIButton buyButton;
    /// <summary>
    /// Stat rows matched by index to statTerms and to the values array in ShowItemStats; rows past
    /// the ninth never show.
    /// </summary>
    public ItemStat[] itemStats = new ItemStat[0];

    /// <summary>
    /// SetLot sets exactly one of these four for the lot on show, and OnButtonBuy tests them in
    /// this order.
    /// </summary>
    private ShopSlotData shopSlot;
    private InAppLots.Lot inAppLot;
    private ChestShopLots.Lot chestLot;
    private EpicChestShopLots.Lot epicLot;

    /// <summary>
    /// Localization terms in the same order as the values array in ShowItemStats.
    /// </summary>
    private static readonly string[] statTerms = { "levelDataDamage", "levelDataDodgeChance", "levelDataCritChance",
        "levelDataCritFactor", "levelDataMaxHP", "levelDataRegenHP", "levelDataMaxMana", "levelDataRegenMana", "levelDataStartMana" };

    public void Show(ShopSlotData data)
    {
        SetLot(data, null, null, null);
        // Item name, icon and stats are used only when the slot holds exactly one lot, that lot is
        // an item and the storage finds it. Otherwise the slot's own name, description and icon
        // are shown.
        ItemNewData item = data.lots.Count == 1 && data.lots[0].lotType == ShopLotType.Item
            ? ItemsNewDataStorage.Instance.GetById(data.lots[0].itemId) : null;
        ShowInfo(item != null ? item.Name : data.name, item != null ? item.Description : data.description,
            item != null ? GameConfig.ItemIconsPath + item.Icon : data.icon);
        ShowItemStats(item);
        ShowPrice(data.priceGold, data.priceSapphires);
        Show();
    }

    public void Show(InAppLots.Lot data)
    {
        SetLot(null, data, null, null);
        ShowInfo(data.name, data.description, data.icon);
        buyButton.SetMode(UIButtonMode.Label);
        // Shows the store's localized price when it exists, else the raw price number.
        buyButton.SetLabelText(data.LocalizedPrice ?? data.price.ToString());
        Show();
    }

    public void Show(ChestShopLots.Lot data)
    {
        SetLot(null, null, data, null);
        ShowInfo(data.Name, null, data.Icon);
        // Set after ShowInfo, which had left the description empty for a null term.
        lotDescription.text = data.GetDescription();
        ShowPrice(data.PriceGold, data.PriceGems);
        Show();
    }

    /// <summary>epic is the flag UIManagerCamp passes for the epic chest lot.</summary>
    public void Show(EpicChestShopLots.Lot data, bool epic)
    {
        SetLot(null, null, null, data);
        ShowInfo(data.Name, null, data.Icon);
        CardData card = data.cachedCardData;
        // Without cached card data the description stays empty.
        lotDescription.text = card != null ? data.GetEpicDescription(ScriptLocalization.Get(card.name), card.quality) : string.Empty;
        ShowPrice(data.PriceGold, data.PriceGems);
        Show();
    }

    private bool IsSubscriptionLot(InAppLots.Lot lot)
    {
        // The subscription lot is recognised by comparing itemId with GameData's subscription lot.
        // A null lot is never the subscription.
        return lot != null && lot.itemId == GameData.Instance.subscribeLots.itemId;
    }

    protected override void OnShow()
    {
        base.OnShow();
        // The success handler is attached only while the panel is shown, so a purchase that
        // completes after Hide is not handled here.
        PaymentBase.OnBuyInAppSuccess += OnInAppPurchased;
    }

    protected override void OnHide()
    {
        base.OnHide();
        PaymentBase.OnBuyInAppSuccess -= OnInAppPurchased;
    }

    public void OnButtonBuy()
    {
        if (shopSlot != null)
        {
            BuyShopSlot(shopSlot);
        }
        else if (inAppLot != null)
        {
            // Hands the purchase to the platform payment; the panel stays open until
            // OnInAppPurchased runs.
            Singleton<PlatformPlugins>.Instance.payment.BuyInapp(inAppLot);
        }
        else if (chestLot != null && SpendPrice(chestLot.PriceGold, chestLot.PriceGems))
        {
            // Reached only after SpendPrice took the price; if the chest cannot be afforded, the
            // panel stays open and nothing is bought.
            Hide();
            UIManagerCamp.Instance.shopChests.BuyInstantChest(chestLot);
        }
        else if (epicLot != null && SpendPrice(epicLot.PriceGold, epicLot.PriceGems))
        {
            Hide();
            UIManagerCamp.Instance.shopChests.BuyInstantEpicChest(epicLot);
        }
    }

    /// <summary>
    /// Gold is spent locally and synced from the reply's snapshots; "actualSapphires" and "dust"
    /// are the new totals; "items" maps new inventory db ids to item ids.
    /// </summary>
    private void BuyShopSlot(ShopSlotData slot)
    {
        PlayerCurrencyManager currency = PlayerCurrencyManager.Instance;
        // Both currencies are checked before either is spent, so a player short of sapphires keeps
        // their gold.
        if (!currency.CanSpendCurrency(slot.priceGold, CurrencyType.Gold) || !currency.CanSpendCurrency(slot.priceSapphires, CurrencyType.Sapphires))
        {
            return;
        }
        // The snapshot from the spend, or the current one when the slot costs no gold, is later
        // given to SyncGold together with the reply.
        GoldSnapshot snapshot = slot.priceGold > 0 ? currency.SpendGold(slot.priceGold) : currency.GetGoldSnapshot();
        if (slot.priceSapphires > 0)
        {
            currency.SpendSapphires(slot.priceSapphires);
        }

        // The wait indicator is turned off in the success callback when the reply arrives.
        UIManagerCamp.ShowWait(true);
        NetworkManager.Instance.BuyShopSlot(slot.GetId(), (response, code) =>
        {
            UIManagerCamp.ShowWait(false);
            // A null parse result becomes an empty object, so the checks below find no keys and
            // change nothing but gold.
            JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response) ?? new JsonObject();
            currency.SyncGold(json, snapshot);
            if (json.ContainsKey("actualSapphires"))
            {
                currency.UpdateActualSapphires(json.Get<int>("actualSapphires"));
            }
            if (json.ContainsKey("dust"))
            {
                // Dust is applied as a difference: with 120 held and a reply of 150, AddDust(30)
                // brings the total to 150. The cast drops any fraction.
                currency.AddDust((int)(json.Get<double>("dust") - currency.Dust));
            }
            JsonObject items = json.Get<JsonObject>("items");
            if (items != null)
            {
                foreach (KeyValuePair<string, object> item in items)
                {
                    // Each key is parsed as the new inventory db id and its value as the item id;
                    // int.Parse throws on a key that is not numeric.
                    PlayerItemsManager.Instance.AddItemToInventory(item.Value.ParseInt(), int.Parse(item.Key), 0);
                }
            }

            Dictionary<int, int> purchases = PlayerProfile.Instance.shopSlotPurchases;
            int count;
            // TryGetValue leaves count at 0 for a slot never bought, so the first purchase stores
            // 1.
            purchases.TryGetValue(slot.GetId(), out count);
            purchases[slot.GetId()] = count + 1;

            // Hides only if the panel still shows this same slot, since another lot may have been
            // opened while the request ran.
            if (shopSlot == slot)
            {
                Hide();
            }
            if (OnShopSlotPurchased != null)
            {
                OnShopSlotPurchased();
            }
        });
    }

    private void OnInAppPurchased()
    {
        // Any other in-app purchase simply closes the panel; this also covers a panel that shows a
        // non-in-app lot.
        if (!IsSubscriptionLot(inAppLot))
        {
            Hide();
            return;
        }
        // For the subscription the panel stays open until runesPowerTs comes back. On error the
        // handler returns false and the panel is not hidden.
        NetworkManager.Instance.GetRunesPowerTs((response, code) =>
        {
            JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response) ?? new JsonObject();
            // The raw value is read as an object and converted by GameHelper.ParseDateTimeOrNull
            // before it is stored on the profile.
            PlayerProfile.Instance.RunesPowerTs = GameHelper.ParseDateTimeOrNull(json.Get<object>("runesPowerTs"));
            Hide();
            if (OnSubscribe != null)
            {
                OnSubscribe();
            }
        }, (data, code) => false);
    }

    /// <summary>
    /// Uses the same all-or-nothing check as BuyShopSlot, but spends without keeping a snapshot and
    /// sends no request; the chest panel makes the purchase.
    /// </summary>
    private static bool SpendPrice(int gold, int sapphires)
    {
        PlayerCurrencyManager currency = PlayerCurrencyManager.Instance;
        if (!currency.CanSpendCurrency(gold, CurrencyType.Gold) || !currency.CanSpendCurrency(sapphires, CurrencyType.Sapphires))
        {
            return false;
        }
        if (gold > 0) currency.SpendGold(gold);
        if (sapphires > 0) currency.SpendSapphires(sapphires);
        return true;
    }

    private void SetLot(ShopSlotData slot, InAppLots.Lot inApp, ChestShopLots.Lot chest, EpicChestShopLots.Lot epic)
    {
        shopSlot = slot;
        inAppLot = inApp;
        chestLot = chest;
        epicLot = epic;
        // Clears every stat row, so a lot without item stats shows none left over from a previous
        // lot.
        ShowItemStats(null);
    }

    private void ShowInfo(string name, string description, string icon)
    {
        lotName.text = ScriptLocalization.Get(name);
        // A null term gives an empty description instead of a localization lookup.
        lotDescription.text = description != null ? ScriptLocalization.Get(description) : string.Empty;
        lotIcon.overrideSprite = Resources.Load<Sprite>(icon);
    }

    /// <summary>Gold first, as the shop row shows it.</summary>
    private void ShowPrice(int gold, int sapphires)
    {
        buyButton.SetMode(UIButtonMode.LabelPrice);
        buyButton.SetLabelText(ScriptLocalization.Get("buttonBuy"));
        // Only one price is shown: gold whenever it is above zero, else sapphires. A lot costing
        // 100 gold and 5 sapphires therefore shows 100 gold.
        if (gold > 0)
            buyButton.SetPrice(gold, CurrencyType.Gold, true);
        else
            buyButton.SetPrice(sapphires, CurrencyType.Sapphires, true);
    }

    private void ShowItemStats(ItemNewData item)
    {
        foreach (ItemStat stat in itemStats)
            stat.itemStatObject.SetActive(false);
        // The item's base stats, rolled as for an owned item, so an item the player does not own shows them too.
        if (item != null)
            BattleDataParser.SetItemStat(item.ItemDataUid, 0, item.StatData, PlayerProfile.Instance.bobSeed, true);
        // Read after SetItemStat has run for the same ItemDataUid; with no item it stays null and
        // the rows stay hidden.
        ItemEffectData e = item != null ? BattleHelper.GetItemEffectData(item.ItemDataUid, false) : null;
        if (e == null)
        {
            return;
        }
        double[] values = { e.damage, e.avoidChance, e.critChance, e.critMultiplier, e.hpMax, e.hpRegen, e.manaMax, e.manaRegen, e.manaValue };
        // Bounded by both arrays, so if there are fewer rows than values, the extra stats are
        // simply not shown.
        for (int i = 0; i < values.Length && i < itemStats.Length; i++)
        {
            // Zero stats are skipped; a shown value has at most one decimal, so 7 reads "7" and
            // 12.5 reads "12.5".
            if (values[i] == 0) continue;
            itemStats[i].title.text = ScriptLocalization.Get(statTerms[i]);
            itemStats[i].value.text = string.Format("{0:0.#}", values[i]);
            itemStats[i].itemStatObject.SetActive(true);
        }
    }
}
