/// <summary>
/// Tile view that hands each shop item to its slot control for display.
/// </summary>
public class ShopListView : UIWidgets.TileView<ShopSlotControl, IShopItem>
{
    protected override void SetData(ShopSlotControl component, IShopItem data)
    {
        component.SetData(data);
    }
}
