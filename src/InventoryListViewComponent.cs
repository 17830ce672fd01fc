using UIWidgets;

/// <summary>
/// Row of InventoryListVew: slot i shows entry item i, the rest are empty.
/// </summary>
public class InventoryListViewComponent : ListViewItem
{
    public InventorySlotControl[] slots;

    public void SetData(InventoryEntry entry)
    {
        for (int i = 0; i < slots.Length; i++)
        {
            slots[i].canInteract = true;
            slots[i].UpdateInfo(i < entry.items.Count ? entry.items[i] : null);
        }
    }
}
