using SimpleJson;
using UnityEngine;

/// <summary>
/// Game events for the analytics service. Each Track* call hands one named event, with the values
/// the caller passes, to the service; the service itself is not part of the client (its stand-in
/// here logs the event).
/// </summary>
public static class Analytics
{
	public static void TrackBattleChestInstantOpen(string chestKey, double price)
	{
		LogEvent("BattleChestInstantOpen", new JsonObject { { "chest", chestKey }, { "sapphires", price } });
	}

	public static void TrackChestOpen(string chestKey)
	{
		LogEvent("ChestOpen", new JsonObject { { "chest", chestKey } });
	}

	public static void TrackChestPurchase(ChestShopLots.Lot lot)
	{
		LogEvent("ChestPurchase", new JsonObject { { "chest", lot.AnalyticsKey }, { "sapphires", lot.PriceGems }, { "gold", lot.PriceGold } });
	}

	public static void TrackChestPurchase(EpicChestShopLots.Lot lot)
	{
		LogEvent("ChestPurchase", new JsonObject { { "chest", lot.AnalyticsKey }, { "sapphires", lot.PriceGems }, { "gold", lot.PriceGold } });
	}

	public static void TrackSapphiresIncomeChest(int sapphires)
	{
		LogEvent("SapphiresIncome", new JsonObject { { "source", "chest" }, { "sapphires", sapphires } });
	}

	public static void TrackSapphiresIncomeShop(InAppLots.Lot lot)
	{
		LogEvent("SapphiresIncome", new JsonObject { { "source", "shop" }, { "lot", lot.itemId }, { "price", lot.price } });
	}

	public static void TrackCardFromChest(Card card, int count)
	{
		LogEvent("CardFromChest", new JsonObject { { "card", card.GetId() }, { "count", count } });
	}

	public static void TrackGoldIncome(string source, int gold)
	{
		LogEvent("GoldIncome", new JsonObject { { "source", source }, { "gold", gold } });
	}

	public static void TrackPurchaseCard(Card card, int gold)
	{
		LogEvent("PurchaseCard", new JsonObject { { "card", card.GetId() }, { "gold", gold } });
	}

	public static void TrackUpgradeBuilding(string building, int gold)
	{
		LogEvent("UpgradeBuilding", new JsonObject { { "building", building }, { "gold", gold } });
	}

	public static void TrackInstantUpgradeBuilding(double sapphires)
	{
		LogEvent("InstantUpgradeBuilding", new JsonObject { { "sapphires", sapphires } });
	}

	public static void TrackUpgradeCard(Card card, int gold)
	{
		LogEvent("UpgradeCard", new JsonObject { { "card", card.GetId() }, { "level", card.level }, { "gold", gold } });
	}

	/// <summary>The analytics service's stand-in: the event is logged.</summary>
	private static void LogEvent(string name, JsonObject values)
	{
		Debug.Log("[analytics] " + name + " " + values);
	}
}
