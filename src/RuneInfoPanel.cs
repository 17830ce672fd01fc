/*
 * Drives one rune slot's dialog from PlayerItemsManager state. Every Show, Next or action press
 * rebuilds the view in Refresh instead of keeping its own copy of the items. Refresh takes the
 * locked branch with a sapphire price, or builds a choice list of the equipped rune followed by
 * the equippable inventory runes and shows the one at choiceIndex. OnButtonAction acts on the rune
 * Refresh last showed and then resets to the first choice.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// One rune slot of the character: a locked slot offers its sapphire price (only the next slot
/// can be bought); an opened one shows its rune (unequip) or, going through the inventory runes
/// that can be equipped, one to put in.
/// </summary>
public class RuneInfoPanel : BasePanel
{
    public TMP_Text runeName;
    public TMP_Text runeDescription;
    public TMP_Text runeTimer;
    public InventorySlotControl runePreview;
    public UIButton actionButton;
    public GameObject nextButton;

    public int runeSlot { get; private set; }
    public PlayerItem shownRune { get; private set; }

    private List<PlayerItem> choices = new List<PlayerItem>();
    /// <summary>
    /// Grows by one on each Next press and is never reduced there; Refresh wraps it by modulo.
    /// </summary>
    private int choiceIndex;

    public void Show(int runeSlot)
    {
        this.runeSlot = runeSlot;
        // Each opening starts at the first choice, which is the equipped rune when the slot has
        // one.
        choiceIndex = 0;
        Refresh();
        Show();
    }

    public void OnButtonNext()
    {
        choiceIndex++;
        Refresh();
    }

    /// <summary>
    /// Acts on what Refresh last showed: it buys a locked slot, unequips when the shown rune is the
    /// one in the slot, and otherwise equips the shown rune. In an open slot with nothing shown it
    /// does nothing.
    /// </summary>
    public void OnButtonAction()
    {
        PlayerItemsManager manager = PlayerItemsManager.Instance;
        if (!manager.IsRuneSlotOpened(runeSlot))
        {
            manager.BuyRuneSlot(runeSlot);
        }
        else if (shownRune != null && shownRune == manager.GetRuneInSlot(runeSlot))
        {
            manager.UnequipRune(runeSlot);
        }
        else if (shownRune != null)
        {
            manager.EquipRune(shownRune, runeSlot);
        }
        // Back to the first choice, so the panel shows the slot's new state rather than an old
        // position in the list.
        choiceIndex = 0;
        Refresh();
    }

    private void Refresh()
    {
        PlayerItemsManager manager = PlayerItemsManager.Instance;
        // These resets run before either branch, so nothing from the previous view carries over.
        runePreview.runeSlot = -1;
        runePreview.canInteract = false;
        actionButton.gameObject.SetActive(true);
        runeTimer.text = string.Empty;

        if (!manager.IsRuneSlotOpened(runeSlot))
        {
            shownRune = null;
            runePreview.UpdateInfo(null);
            nextButton.SetActive(false);
            runeName.text = ScriptLocalization.Get("labelRuneSlotLocked");
            runeDescription.text = string.Empty;
            actionButton.SetMode(UIButtonMode.LabelPrice);
            actionButton.SetLabelText(ScriptLocalization.Get("buttonBuy"));
            actionButton.SetPrice(manager.GetRuneSlotPrice(runeSlot), CurrencyType.Sapphires, true);
            // Only the next slot in order can be bought: with openedRuneSlots at 2, only runeSlot
            // 2 enables the button.
            actionButton.interactable = runeSlot == manager.openedRuneSlots;
            return;
        }

        PlayerItem equipped = manager.GetRuneInSlot(runeSlot);
        // Inventory runes that pass IsAvailableForEquip, ordered by runeData.order. The equipped
        // rune is placed ahead of them below.
        List<PlayerItem> runes = manager.GetInventoryItems(ItemType.Rune).FindAll(r => r.IsAvailableForEquip());
        runes.Sort((a, b) => a.runeData.order.CompareTo(b.runeData.order));
        choices = new List<PlayerItem>();
        if (equipped != null) choices.Add(equipped);
        choices.AddRange(runes);

        // Modulo wraps the index: with 3 choices, a choiceIndex of 4 shows choices[1].
        shownRune = choices.Count > 0 ? choices[choiceIndex % choices.Count] : null;
        nextButton.SetActive(choices.Count > 1);
        runePreview.UpdateInfo(shownRune);
        actionButton.interactable = true;
        actionButton.SetMode(UIButtonMode.Label);
        if (shownRune == null)
        {
            runeName.text = ScriptLocalization.Get("labelNoRunes");
            runeDescription.text = string.Empty;
            // With no rune to show, the action button is hidden and the Next button was already
            // turned off.
            actionButton.gameObject.SetActive(false);
            return;
        }

        runeName.text = ScriptLocalization.Get(shownRune.runeData.name);
        runeDescription.text = ScriptLocalization.Get(shownRune.GetDescription());
        // The discharge timer appears for any state other than RuneCharged; otherwise it stays
        // empty from the reset at the top.
        if (shownRune.state != PlayerItemState.RuneCharged)
            runeTimer.text = GameHelper.TimeSpanToString(shownRune.GetRuneTimeToDischarge(), ":");
        // The shown rune equals the equipped one only when the index wraps to 0 while a rune is
        // equipped.
        actionButton.SetLabelText(ScriptLocalization.Get(shownRune == equipped ? "buttonUnequip" : "buttonEquip"));
    }
}
