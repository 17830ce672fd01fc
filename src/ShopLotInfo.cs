/*
 * One lot inside a shop slot, holding either an item id or a currency amount, chosen by lotType.
 */
using SimpleJson;

public class ShopLotInfo
{
	public ShopLotType lotType { get; private set; }

	public int itemId { get; private set; }

	public CurrencyType currencyType { get; private set; }

	public double currencyAmount { get; private set; }

	public bool Init(JsonObject data)
	{
		lotType = GameHelper.ParseEnum(data.Get<string>("lotType"), ShopLotType.Unknown, true);
		switch (lotType)
		{
		case ShopLotType.Item:
			itemId = data.Get<int>("itemId");
			break;
		case ShopLotType.Currency:
			currencyType = GameHelper.ParseEnum(data.Get<string>("currencyType"), CurrencyType.Gold, true);
			currencyAmount = data.Get<double>("currencyAmount");
			break;
		default:
			// Any other lot type, including the Unknown default, makes Init fail, which in turn
			// rejects the whole slot.
			return false;
		}
		return true;
	}
}
