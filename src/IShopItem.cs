/// <summary>
/// An entry the shop lists: its kind and its place in the list.
/// </summary>
public interface IShopItem
{
    ShopItemType GetItemType();

    int GetDisplayOrder();
}
