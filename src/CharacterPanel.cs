using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The equipment screen: gear slots (one per item type) and the rune slots, with the inventory
/// list below. Gear or a rune dragged onto its slot is equipped; a tap on a rune slot opens its
/// RuneInfoPanel (through InventorySlotControl.OnShowRuneSlotInfo).
/// </summary>
public class CharacterPanel : InventoryScreen
{
    /// <summary>Suffix of the character panel's entries in the equipment config.</summary>
    public const string ConfigKey = "CharacterPanel";

    [Header("CharacterPanel")]
    public InventorySlotControl[] equipSlots = new InventorySlotControl[0];
    public InventorySlotControl[] runeSlots = new InventorySlotControl[0];
    public GameObject[] runeSlotLocks = new GameObject[0];
    public UnitView characterView;

    /// <summary>Placement of an item sprite on the panel's character; null when the config has none.</summary>
    public static ItemVisualInfo GetItemVisualInfo(string sprite)
    {
        return GameController.equipmentConfig != null ? GameController.GetItemVisualInfo(sprite + "_" + ConfigKey) : null;
    }

    protected override void OnShow()
    {
        base.OnShow();
        PlayerItemsManager.OnEquipmentChanged += OnEquipmentChanged;
        UpdateEquipment();
    }

    protected override void OnHide()
    {
        base.OnHide();
        PlayerItemsManager.OnEquipmentChanged -= OnEquipmentChanged;
    }

    /// <summary>Clears the selection and its description on every tab selection (the show's too), because list slots belong to the old tab.</summary>
    public override void OnTabSelected(int tabIndex)
    {
        descriptionPanel.SetActive(false);
        if (prevSelectedSlot != null)
        {
            prevSelectedSlot.glowImg.gameObject.SetActive(false);
        }
        prevSelectedSlot = null;
        base.OnTabSelected(tabIndex);
    }

    /// <summary>The reload reuses the list's slots, so the selection is cleared for a press on one to show its new item.</summary>
    private void OnEquipmentChanged()
    {
        prevSelectedSlot = null;
        ReloadItemsTab();
        ReloadRunesTab();
        UpdateEquipment();
    }

    public void UpdateEquipment()
    {
        PlayerItemsManager manager = PlayerItemsManager.Instance;
        var visual = new Dictionary<ItemType, string>();
        foreach (InventorySlotControl slot in equipSlots)
        {
            PlayerItem item = manager.equipmentItems.Find(i => i.GetItemType() == slot.slotType);
            slot.screenPanel = this;
            slot.canInteract = false;
            slot.UpdateInfo(item);
            if (item != null) visual[item.data.Type] = item.data.Sprite;
        }
        for (int i = 0; i < runeSlots.Length; i++)
        {
            PlayerItem rune = manager.GetRuneInSlot(i);
            runeSlots[i].runeSlot = i;
            runeSlots[i].canInteract = false;
            runeSlots[i].UpdateInfo(rune);
            if (i < runeSlotLocks.Length) runeSlotLocks[i].SetActive(!manager.IsRuneSlotOpened(i));
            if (rune != null) visual[rune.runeData.type] = rune.runeData.sprite;
        }
        if (characterView != null)
        {
            characterView.AddEquipment(visual, true);
        }
    }

    /// <summary>Accepts gear on the slot of its type and a rune on an opened rune slot; a locked one opens its info.</summary>
    public override bool DropItemOnSlot(InventorySlotControl item, Vector2 position)
    {
        PlayerItem dropped = item.playerItem;
        if (dropped == null)
        {
            return false;
        }
        PlayerItemsManager manager = PlayerItemsManager.Instance;
        foreach (InventorySlotControl slot in equipSlots)
        {
            if (slot.slotType == dropped.GetItemType() && RectTransformUtility.RectangleContainsScreenPoint(slot.rectTransform, position))
            {
                manager.EquipItem(dropped);
                return true;
            }
        }
        for (int i = 0; i < runeSlots.Length; i++)
        {
            if (dropped.runeData == null || !RectTransformUtility.RectangleContainsScreenPoint(runeSlots[i].rectTransform, position))
            {
                continue;
            }
            if (!manager.IsRuneSlotOpened(i))
            {
                UIManagerCamp.Instance.runeInfoPanel.Show(i);
                return false;
            }
            return manager.EquipRune(dropped, i);
        }
        return false;
    }
}
