/// <summary>
/// Inventory list of rows of four slots; each row component gets its entry through SetData.
/// </summary>
public class InventoryListVew : UIWidgets.ListViewCustom<InventoryListViewComponent, InventoryEntry>
{
    protected override void SetData(InventoryListViewComponent component, InventoryEntry item)
    {
        component.SetData(item);
    }
}
