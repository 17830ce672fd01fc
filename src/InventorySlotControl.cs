using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One inventory, equipment or workshop slot. A tap selects the item (OnSlotSelected) or, on a
/// character rune slot, asks for the rune slot info; a drag ends in the screen's DropItemOnSlot.
/// </summary>
public class InventorySlotControl : MonoBehaviour, IPointerDownHandler, IDragHandler, IEndDragHandler
{
    public delegate void SlotSelected(InventorySlotControl slot);
    public static event SlotSelected OnSlotSelected;

    public delegate void ShowRuneSlotInfo(int runeSlot);
    public static event ShowRuneSlotInfo OnShowRuneSlotInfo;

    public PlayerItem playerItem;
    public ItemType slotType;
    public bool canInteract = true;
    /// <summary>Rune slot number on the character panel; -1 for every other slot.</summary>
    public int runeSlot = -1;

    public Image itemIcon;
    public Image borderImg;
    public Image glowImg;
    public RectTransform rectTransform;
    public Sprite[] runeBorders = new Sprite[0];

    /// <summary>The screen the drop goes to; taken from the parents when not set.</summary>
    public InventoryScreen screenPanel { get; set; }

    public void UpdateInfo(PlayerItem item)
    {
        playerItem = item;
        glowImg.gameObject.SetActive(false);
        if (item == null)
        {
            itemIcon.gameObject.SetActive(false);
            borderImg.overrideSprite = null;
            return;
        }

        slotType = item.GetItemType();
        itemIcon.gameObject.SetActive(true);
        itemIcon.overrideSprite = Resources.Load<Sprite>(GameConfig.ItemIconsPath + item.GetIcon());
        if (item.data != null)
            borderImg.overrideSprite = SpritesConfig.Instance.GetSlotBorder((int)item.data.Quality);
        else
            borderImg.overrideSprite = runeBorders.Length > 0 ? item.GetBorder(runeBorders) : null;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (runeSlot >= 0)
        {
            if (OnShowRuneSlotInfo != null)
                OnShowRuneSlotInfo(runeSlot);
            return;
        }
        if (playerItem == null)
        {
            return;
        }
        glowImg.gameObject.SetActive(true);
        if (OnSlotSelected != null)
            OnSlotSelected(this);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (canInteract && playerItem != null)
        {
            itemIcon.transform.position = new Vector3(eventData.position.x, eventData.position.y, 0);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!canInteract || playerItem == null)
        {
            return;
        }
        itemIcon.transform.localPosition = Vector3.zero;
        InventoryScreen screen = screenPanel != null ? screenPanel : GetComponentInParent<InventoryScreen>();
        if (screen != null)
        {
            screen.DropItemOnSlot(this, eventData.position);
        }
    }
}
