using System.Collections.Generic;

/// <summary>
/// One inventory list row: up to four items (an empty row pads the list).
/// </summary>
public class InventoryEntry
{
    public List<PlayerItem> items = new List<PlayerItem>();

    public void UpdateInfo(List<PlayerItem> rowItems)
    {
        items = new List<PlayerItem>(rowItems);
    }
}
