/*
 * Shop slot parsed from balance JSON: prices are folded into gold and sapphire totals, and each
 * lot is parsed through ShopLotInfo. A slot is accepted only if every lot parses and at least one
 * exists. As a shop item it reports its type, display order and availability, checking the
 * player's purchase count against buyLimit.
 */
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public class ShopSlotData : IDataStorageObject, IShopItem
{
	private int id;

	public int itemId { get; private set; }

	public int category { get; private set; }

	public int categoryOrder { get; private set; }

	public string name { get; private set; }

	public string description { get; private set; }

	public string icon { get; private set; }

	public int priceGold { get; private set; }

	public int priceSapphires { get; private set; }

	public int buyLimit { get; private set; }

	public string AnalyticsKey { get; private set; }

	public List<ShopLotInfo> lots { get; private set; }

	public bool Init(JsonObject data)
	{
		id = data.Get<int>("id");
		AnalyticsKey = data.Get<string>("analyticsKey");
		category = data.Get<int>("category");
		categoryOrder = data.Get<int>("order");
		name = data.Get<string>("name");
		description = data.Get<string>("description");
		icon = data.Get<string>("icon");
		buyLimit = data.Get<int>("buyLimit");
		JsonArray priceArray = (JsonArray)data["price"];
		for (int i = 0; i < priceArray.Count; i++)
		{
			JsonObject jsonObject = (JsonObject)priceArray[i];
			// Gold entries add to priceGold and every other currency adds to priceSapphires; gold
			// 50, gold 20 and sapphires 5 give 70 and 5.
			switch (GameHelper.ParseEnum(jsonObject.Get<string>("currency"), CurrencyType.Gold, true))
			{
			case CurrencyType.Gold:
				priceGold += jsonObject.Get<int>("amount");
				break;
			default:
				priceSapphires += jsonObject.Get<int>("amount");
				break;
			}
		}
		lots = new List<ShopLotInfo>();
		JsonArray lotArray = (JsonArray)data["lots"];
		for (int j = 0; j < lotArray.Count; j++)
		{
			ShopLotInfo shopLotInfo = new ShopLotInfo();
			if (!shopLotInfo.Init((JsonObject)lotArray[j]))
			{
				// One bad lot rejects the slot, leaving lots holding only the lots parsed before
				// it.
				return false;
			}
			lots.Add(shopLotInfo);
		}
		// An empty lots array also rejects the slot.
		return lots.Count > 0;
	}

	public int GetId()
	{
		return id;
	}

	public bool IsAvailableForPurchase()
	{
		bool result = true;
		// A buyLimit of zero or less means no limit; with a limit of 3 and 3 purchases the slot is
		// unavailable.
		if (buyLimit > 0)
		{
			result = PlayerProfile.Instance.GetShopSlotPurchaseCount(GetId()) < buyLimit;
		}
		return result;
	}

	public ShopItemType GetItemType()
	{
		return ShopItemType.ShopSlotData;
	}

	public int GetDisplayOrder()
	{
		return categoryOrder;
	}
}
