/// <summary>
/// Kinds of shop entries, lot contents and in-app purchase types.
/// </summary>
public enum ShopItemType { ShopSlotData, InAppLot, ChestLot, EpicChestLot }

public enum ShopLotType { Unknown, Item, Currency }

public enum InappType { Unknown, Consumable, NonConsumable }
