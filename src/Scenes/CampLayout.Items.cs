using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The camp's items part: the workshop, the equipment screen (CharacterPanel, which no manager field
/// holds: the camp's character button shows it), the rune slot info and the shop lot's item stats.
/// </summary>
public partial class CampLayout
{
    partial void LayoutItems(UIManagerCamp ui)
    {
        // the nine stat rows (damage, dodge, crit chance, crit factor, max HP, HP regen, max mana, mana regen, start mana)
        ShopLotPanel.ItemStat[] StatRows(Transform panel) => Enumerable.Range(0, 9).Select(i =>
        {
            var row = Child(panel, "stat" + i);
            return new ShopLotPanel.ItemStat
            {
                itemStatObject = row,
                title = Child(row.transform, "title").AddComponent<TextMeshProUGUI>(),
                value = Child(row.transform, "value").AddComponent<TextMeshProUGUI>()
            };
        }).ToArray();

        InventorySlotControl Slot(Transform panel, ItemType type, int place)
        {
            var go = Child(panel, type + "Slot");
            go.transform.localPosition = new Vector3(-300 + 120 * place, -300, 0);
            var slot = go.AddComponent<InventorySlotControl>();
            slot.slotType = type;
            return slot;
        }

        // an inventory list's row: four slots
        void Rows(InventoryListVew list)
        {
            var row = Child(list.transform, "row").AddComponent<InventoryListViewComponent>();
            row.slots = Enumerable.Range(0, 4).Select(i => Child(row.transform, "slot" + i).AddComponent<InventorySlotControl>()).ToArray();
            row.gameObject.SetActive(false);
            list.DefaultItem = row;
        }

        // the workshop: stat rows of the selected item and of its next level, each with its name, preview and quality in its
        // group (the item's description, the next level's preview, which sits with the levels, the exp reward, the level lock,
        // the upgrade buttons and the timer in the upgrade info); its slot above the list; its close button
        var workshop = ui.workshopPanel;
        Bind(Child(ui.transform, "workshopButton").AddComponent<Button>(), workshop.Show, TutorialStep.openWorkshop);
        workshop.itemStats = StatRows(workshop.descriptionPanel.transform);
        Under(workshop.descriptionPanel, workshop.itemName, workshop.itemQualityName, workshop.itemPreview);
        workshop.itemUpStats = StatRows(workshop.itemUpInfo.transform);
        Under(workshop.itemUpInfo, workshop.itemUpName, workshop.itemUpPreview);
        Under(workshop.levelsPreview, workshop.upLevelCurr, workshop.upLevelNext);
        Under(workshop.expRewardGroup, workshop.upgradeExpReward);
        Under(workshop.upgradeInfo, workshop.btnUpgrade, workshop.btnCancel, workshop.btnDisenchant, workshop.timerLabel, workshop.levelLockLabel,
            workshop.itemUpInfo.transform, workshop.levelsPreview.transform, workshop.expRewardGroup.transform);
        Buttons(workshop.transform, workshop.Hide);
        Rows(workshop.listView);
        Tabs(workshop.GetComponent<TabsControl>(), 2); // items, runes
        workshop.upSlot.transform.localPosition = new Vector3(0, 300, 0);
        workshop.btnUpgrade.button.onClick.AddListener(workshop.OnButtonUpgrade);
        Target<TutorialStepUI>(workshop.btnUpgrade.gameObject, TutorialStep.instUpgradeItem); // the workshop completes it
        workshop.btnCancel.button.onClick.AddListener(workshop.OnButtonCancelUpgrade);
        workshop.btnDisenchant.button.onClick.AddListener(workshop.OnButtonDisenchant);

        ui.runeInfoPanel.actionButton.button.onClick.AddListener(ui.runeInfoPanel.OnButtonAction);
        ui.runeInfoPanel.nextButton.AddComponent<Button>().onClick.AddListener(ui.runeInfoPanel.OnButtonNext);
        Buttons(ui.runeInfoPanel.transform, ui.runeInfoPanel.Hide);

        ui.shopLotPanel.itemStats = StatRows(ui.shopLotPanel.transform);
        Buttons(ui.shopLotPanel.transform, ui.shopLotPanel.Hide);

        // the equipment screen, which the camp's character button shows: weapon, shield and armour slots, then the three rune slots with their locks, side by side
        // (the selected item's name, quality, preview and stat rows sit in its description, hidden until an item is selected); its close button
        var character = Child(ui.transform, "characterPanel").AddComponent<CharacterPanel>();
        Bind(Child(ui.transform, "characterButton").AddComponent<Button>(), character.Show);
        character.itemStats = StatRows(character.descriptionPanel.transform);
        Under(character.descriptionPanel, character.itemName, character.itemQualityName, character.itemPreview);
        character.descriptionPanel.SetActive(false);
        Buttons(character.transform, character.Hide);
        Rows(character.listView);
        Tabs(character.GetComponent<TabsControl>(), 2);
        character.equipSlots = new[] { ItemType.Weapon, ItemType.Shield, ItemType.Armor }.Select((type, i) => Slot(character.transform, type, i)).ToArray();
        character.runeSlots = Enumerable.Range(3, 3).Select(i => Slot(character.transform, ItemType.Rune, i)).ToArray();
        character.runeSlotLocks = character.runeSlots.Select(slot => Child(slot.transform, "lock")).ToArray();
    }
}
