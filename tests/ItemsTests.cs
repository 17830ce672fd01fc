/*
 * Drives the camp's workshop, rune slots and character screen through their buttons and drag
 * handlers, against the stub server from TestHost. Each test checks the client state (item state,
 * currency, inventory, slots) and the requests the server recorded. Start swaps this class's
 * replies into TestHost.StartData only for the boot, puts the shared values back, then gives every
 * item and rune request an empty reply. An action changes local state at once. RunUntil then waits
 * for the matching request, counted by path, and tests check its query string. Dispose hides the
 * dialogs after each test.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.TestHost;

namespace Tests
{
    /// <summary>
    /// Workshop upgrade, rune charge, disenchant, rune slots and the equipment loaded at the
    /// start (replies: TestHost.StartData — item 101 equipped, item 102 in the inventory, rune 11
    /// charged in slot 0, rune 12 discharged in the inventory, one opened rune slot).
    /// </summary>
    [Collection("Engine")]
    public class ItemsTests : IDisposable
    {
        /// <summary>Hides what a test showed, so no hidden-away panel keeps static handlers.</summary>
        public void Dispose()
        {
            // The null check covers a test whose start threw before the camp existed.
            if (UIManagerCamp.Instance != null) UIManagerCamp.Instance.HideAllDialogs();
        }

        /// <summary>
        /// These expression-bodied properties read the singletons at each access, so they follow
        /// the instances created by each test's fresh start.
        /// </summary>
        static PlayerItemsManager Items => PlayerItemsManager.Instance;
        static PlayerCurrencyManager Money => PlayerCurrencyManager.Instance;

        /// <summary>
        /// Searches the inventory, the equipped gear and the equipped runes by server id. First
        /// throws if nothing matches, so a missing item fails the test. For example, ById(11) finds
        /// the rune in slot 0 and ById(2) finds the shield in the inventory.
        /// </summary>
        static PlayerItem ById(int dbId) =>
            Items.inventory.Concat(Items.equipmentItems).Concat(Items.equipmentRunes).First(i => i.dbId == dbId);

        static WorkShopPanel OpenWorkshop()
        {
            // TapHud asserts the button is shown and interactable, so this fails while the HUD
            // button is hidden.
            TapHud("workshopButton");
            return UIManagerCamp.Instance.workshopPanel;
        }

        /// <summary>The slot of the screen's list that shows the item.</summary>
        static InventorySlotControl ListSlot(InventoryScreen panel, PlayerItem item) =>
            panel.listView.GetVisibleComponents().SelectMany(r => r.slots).First(s => s.playerItem == item);

        /// <summary>Drags the list slot holding the item onto the workshop slot.</summary>
        static void DropInWorkshop(WorkShopPanel panel, PlayerItem item)
        {
            // The assert confirms the dropped item became the workshop's waiting item, which the
            // upgrade and disenchant buttons act on.
            Drop(ListSlot(panel, item), panel.upSlot);
            Assert.Same(item, Items.GetWorkshopWaitItem());
        }

        /// <summary>The workshop with nothing held shows no item's name, stat row, upgrade button or timer.</summary>
        static void ShowsNothingHeld(WorkShopPanel panel) =>
            Assert.DoesNotContain(panel.itemStats.Concat(panel.itemUpStats).Select(s => s.itemStatObject).Concat(new Component[] { panel.itemName,
                panel.itemQualityName, panel.itemUpName, panel.upLevelCurr, panel.upgradeExpReward, panel.btnUpgrade, panel.btnCancel, panel.btnDisenchant,
                panel.timerLabel }.Select(c => c.gameObject)), go => go.activeInHierarchy);

        /// <summary>The equipment screen, shown by the camp's character button.</summary>
        static CharacterPanel CharacterScreen()
        {
            TapHud("characterButton");
            // GetComponentInChildren finds only active objects by default, so the panel must first
            // be shown by the tap.
            return UIManagerCamp.Instance.GetComponentInChildren<CharacterPanel>();
        }

        /// <summary>
        /// Counts recorded requests for an exact path. Callers pass the path with a leading slash,
        /// unlike the keys given to SetResponse.
        /// </summary>
        static int Sent(string path) => Requests(path).Count;

        /// <summary>
        /// The start with this class's items (by default item 101 equipped, 102 in the inventory; rune 11
        /// charged in slot 0, rune 12 discharged, one opened rune slot), tutorials done, plain replies for
        /// the item requests.
        /// </summary>
        internal static void Start(string items = "{\"dbId\":1,\"itemId\":101,\"level\":0,\"slotNum\":0},{\"dbId\":2,\"itemId\":102,\"level\":0,\"slotNum\":-1}")
        {
            // The workshop reply embeds the items argument, so a test can start with other gear.
            // The character reply takes the shared character JSON, cuts its opening brace with
            // Substring(1) and prepends a tutorialStage field. So "{\"sysid\":1001,…" becomes
            // "{\"tutorialStage\":<TutorialGroup.upgrading as int>,\"sysid\":1001,…".
            var replies = new System.Collections.Generic.Dictionary<string, string>
            {
                ["api/runes/list"] = "{\"runes\":[{\"dbId\":11,\"itemId\":1,\"slotNum\":0,\"decayLastSnapshotTs\":0,\"decayLastSnapshotValue\":-1},"
                    + "{\"dbId\":12,\"itemId\":2,\"slotNum\":-1,\"decayLastSnapshotTs\":1,\"decayLastSnapshotValue\":-1}]}",
                ["api/runes/slots"] = "{\"openedSlots\":1}",
                ["api/workshop/info"] = "{\"levelCounter\":1,\"upgradeStartTimestamp\":null,\"items\":[" + items + "],\"workshopItem\":null}",
                ["api/character"] = "{\"tutorialStage\":" + (int)TutorialGroup.upgrading + "," + StartData["api/character"].Substring(1),
            };
            // Keeps each overridden key's previous value, or null when the key was absent. The
            // shared StartData is then restored even if the start throws.
            var saved = new System.Collections.Generic.Dictionary<string, string>();
            foreach (var kv in replies)
            {
                saved[kv.Key] = StartData.TryGetValue(kv.Key, out var v) ? v : null;
                StartData[kv.Key] = kv.Value;
            }
            // TestHost.Start seeds its new server from StartData, so the overrides need to be in
            // place only during this call.
            try { TestHost.Start(); }
            finally
            {
                // A null saved value means this method added the key, so the key is removed rather
                // than set to null.
                foreach (var kv in saved)
                    if (kv.Value == null) StartData.Remove(kv.Key); else StartData[kv.Key] = kv.Value;
            }
            // These replies are set after the start because TestHost.Start creates a new server.
            // Each workshop and rune action then gets an empty JSON object back.
            foreach (var p in new[] { "items/upgrade", "items/upgrade-instantly", "items/cancel-upgrade", "items/take-upgraded", "items/break",
                "items/swap", "runes/charge", "runes/charge-instantly", "runes/take-charged", "runes/cancel-charge", "runes/equip", "runes/unequip",
                "runes/swap", "runes/buy-slot" })
                Server.SetResponse("api/" + p, "{}");
        }

        [Fact]
        public void UpgradeItemStartSpeedUpTake()
        {
            Start();
            var panel = OpenWorkshop();
            ShowsNothingHeld(panel);
            var item = ById(2);
            // Both balances are read before the drop, so the costs of starting and speeding up can
            // be checked against them.
            double dust = Money.Dust, sapphires = Money.sapphiresAmount;
            DropInWorkshop(panel, item);
            Assert.DoesNotContain(item, Items.GetInventoryItemsEquipment(true));

            // The same button does three steps in turn: start the upgrade, speed it up for
            // sapphires, take the item. Each click is checked by the item's state before the next
            // one.
            Click(panel.btnUpgrade.button);
            Assert.Equal(PlayerItemState.OnUpgrade, item.state);
            // Dust is charged locally on the click, before the server has answered.
            Assert.Equal(dust - item.UpgradeDust, Money.Dust);
            Assert.True(RunUntil(() => Sent("/api/items/upgrade") == 1));
            // The request names the item by its dbId, 2.
            Assert.Equal("?id=2", Requests("/api/items/upgrade")[0].Query);

            Click(panel.btnUpgrade.button);
            Assert.Equal(PlayerItemState.Upgraded, item.state);
            Assert.True(Money.sapphiresAmount < sapphires);
            Assert.True(RunUntil(() => Sent("/api/items/upgrade-instantly") == 1));

            int exp = PlayerProfile.Instance.Experience;
            Click(panel.btnUpgrade.button);
            Assert.Equal(1, item.level);
            Assert.Equal(PlayerItemState.Default, item.state);
            Assert.Null(Items.GetWorkShopActiveItem());
            // The reward may raise the level and restart the experience counter, hence the
            // either-or check.
            Assert.True(PlayerProfile.Instance.Experience > exp || PlayerProfile.Instance.Level > 1);
            Assert.True(RunUntil(() => Sent("/api/items/take-upgraded") == 1));
            Assert.Contains(item, Items.GetInventoryItemsEquipment(true));
            ShowsNothingHeld(panel);
        }

        [Fact]
        public void CancelUpgradeLeavesTheItemWaiting()
        {
            Start();
            var panel = OpenWorkshop();
            var item = ById(2);
            DropInWorkshop(panel, item);
            Click(panel.btnUpgrade.button);
            Assert.Equal(PlayerItemState.OnUpgrade, item.state);

            // Cancel asks for confirmation, and the alert panel's OK button confirms it.
            Click(panel.btnCancel.button);
            Tap(UIManagerCamp.Instance.alertPanel, "OnButtonOk");
            Assert.Equal(PlayerItemState.Default, item.state);
            Assert.Null(Items.GetWorkShopActiveItem());
            // After a cancel the item is no longer active but stays as the waiting item in the
            // workshop slot.
            Assert.Same(item, Items.GetWorkshopWaitItem());
            Assert.True(RunUntil(() => Sent("/api/items/cancel-upgrade") == 1));
            Tap(panel, "Hide"); // closing the workshop puts the waiting item back
            Assert.Null(Items.GetWorkshopWaitItem());
        }

        [Fact]
        public void ChargeRuneAndTakeIt()
        {
            Start();
            var panel = OpenWorkshop();
            // Runes have their own tab, and the tab must be switched before ListSlot can find the
            // rune.
            Click(panel.GetComponent<TabsControl>().tabsNotActive[(int)InventoryScrollTab.Runes]);
            var rune = ById(12);
            // Rune 12 is the start's discharged rune, which is why it can be charged.
            Assert.True(rune.CanUpgradeOrCharge());
            DropInWorkshop(panel, rune);

            // The same three clicks as an item upgrade, but the requests go to the runes paths.
            Click(panel.btnUpgrade.button);
            Assert.Equal(PlayerItemState.OnUpgrade, rune.state);
            Assert.True(Items.IsRune());
            Assert.True(RunUntil(() => Sent("/api/runes/charge") == 1));
            Click(panel.btnUpgrade.button);
            Assert.True(RunUntil(() => Sent("/api/runes/charge-instantly") == 1));
            Click(panel.btnUpgrade.button);
            Assert.Equal(PlayerItemState.RuneCharged, rune.state);
            Assert.True(RunUntil(() => Sent("/api/runes/take-charged") == 1));
            Assert.Contains(rune, Items.GetInventoryItems(ItemType.Rune));
        }

        [Fact]
        public void DisenchantBreaksTheWaitingItemForDust()
        {
            Start();
            var panel = OpenWorkshop();
            var item = ById(2);
            double dust = Money.Dust;
            // The expected gain is a fifth of the upgrade dust, rounded up: UpgradeDust 12 gives
            // ceil(2.4) = 3. It is read before the drop.
            int gain = Mathf.CeilToInt(item.UpgradeDust * 0.2f);
            DropInWorkshop(panel, item);

            Click(panel.btnDisenchant.button);
            // Waits until the item has left the inventory, then checks that the break request
            // named id 2.
            Assert.True(RunUntil(() => !Items.inventory.Contains(item)));
            Assert.Equal("?id=2", Requests("/api/items/break")[0].Query);
            Assert.Equal(dust + gain, Money.Dust);
            Assert.Null(Items.GetWorkshopWaitItem());
            Assert.Null(panel.upSlot.playerItem);
            ShowsNothingHeld(panel);
        }

        [Fact]
        public void RuneSlotsShowEquipAndBuy()
        {
            Start();
            // Taps on the character screen's rune slots show this info panel, so it is held for
            // the checks.
            var info = UIManagerCamp.Instance.runeInfoPanel;
            var character = CharacterScreen();
            character.runeSlots[0].OnPointerDown(null); // a tap on the character's rune slot 0
            Assert.True(info.gameObject.activeSelf);
            Assert.Equal(0, info.runeSlot);
            Assert.Same(ById(11), info.shownRune);

            Click(info.actionButton.button); // unequip
            // The unequip happens locally at once; the request follows through RunUntil.
            Assert.Null(Items.GetRuneInSlot(0));
            Assert.True(RunUntil(() => Sent("/api/runes/unequip") == 1));

            character.runeSlots[1].OnPointerDown(null); // locked: price of the second slot
            Assert.Null(info.shownRune);
            double sapphires = Money.sapphiresAmount;
            Click(info.actionButton.button);
            // The second slot opens locally, and its price slotsUnlockPrices.runeSecondSlot comes
            // out of the sapphires.
            Assert.True(Items.IsRuneSlotOpened(1));
            Assert.Equal(sapphires - GameData.Instance.slotsUnlockPrices.runeSecondSlot, Money.sapphiresAmount);
            Assert.True(RunUntil(() => Sent("/api/runes/buy-slot") == 1));

            // now opened and empty: the charged rune 11 is offered (the discharged 12 is not)
            Assert.Same(ById(11), info.shownRune);
            // With slot 1 open and empty, the action button equips the offered rune, so the query
            // names rune 11 and slot 1.
            Click(info.actionButton.button);
            Assert.Same(ById(11), Items.GetRuneInSlot(1));
            Assert.True(RunUntil(() => Sent("/api/runes/equip") == 1));
            Assert.Equal("?id=11&slot=1", Requests("/api/runes/equip")[0].Query);

            Tap(info, "Hide"); // back to the equipment screen
            Assert.False(info.gameObject.activeSelf);
            Tap(character, "Hide");
            Assert.False(character.gameObject.activeSelf);
        }

        [Fact]
        public void LockedThirdSlotCannotBeBoughtBeforeTheSecond()
        {
            Start();
            // The start opens only one slot, so index 2, the third slot, is refused before the
            // second. BuyRuneSlot returns false and sends no request.
            Assert.False(Items.BuyRuneSlot(2));
            Assert.False(Items.IsRuneSlotOpened(2));
            Assert.Empty(Requests("/api/runes/buy-slot"));
        }

        [Fact]
        public void EquipmentLoadedAtStartGoesIntoTheBattle()
        {
            Start();
            // The start equips item 101 (dbId 1) and the rune with itemId 1 (dbId 11), both in
            // slot 0.
            Assert.Equal(101, Items.equipmentItems.Single().itemId);
            Assert.Equal(1, Items.equipmentRunes.Single().itemId);
            Assert.Equal(PlayerItemState.RuneCharged, Items.equipmentRunes[0].state);
            // The battle info keys equipment by itemId: 101 for the gear and 1 for the rune.
            var info = BattleDataParser.GetPlayerBattleInfo(ServerTime.Instance.Now());
            Assert.True(info.characterInfo.equipment.ContainsKey(101));
            Assert.True(info.characterInfo.equipment.ContainsKey(1));
        }

        /// <summary>A fully charged rune goes into the battle, so it must get its rune view too.</summary>
        [Fact]
        public void ChargedRuneInTheBattleIsAvailableForItsView()
        {
            Start();
            var rune = Items.equipmentRunes[0];
            // A charged rune must pass both checks, at the current server time and inside the
            // battle.
            Assert.True(rune.IsAvailableForBattle(ServerTime.Instance.Now()));
            Assert.True(rune.IsAvailableInBattle());
        }

        [Fact]
        public void EquipItemSwapsTheGearOfThatType()
        {
            Start();
            var sword = ById(1);
            // Adds item 104 as dbId 30 at level 0; ById(30) finds it afterwards.
            Items.AddItemToInventory(104, 30, 0); // a second weapon
            var other = ById(30);
            // Equipping a second weapon swaps it with the equipped one. The sword returns to the
            // inventory, and one swap request names current 1 and new 30.
            Items.EquipItem(other);
            Assert.Contains(other, Items.equipmentItems);
            Assert.Contains(sword, Items.inventory);
            Assert.True(RunUntil(() => Requests("/api/items/swap").Count == 1));
            Assert.Equal("?current=1&new=30", Requests("/api/items/swap")[0].Query);
        }

        [Fact]
        public void CharacterPanelEquipsGearDroppedOnItsSlot()
        {
            Start();
            Items.AddItemToInventory(104, 30, 0);
            var panel = CharacterScreen();
            // Single asserts there is exactly one weapon slot.
            var weaponSlot = panel.equipSlots.Single(slot => slot.slotType == ItemType.Weapon);
            Assert.Same(ById(1), weaponSlot.playerItem);
            Assert.Same(ById(11), panel.runeSlots[0].playerItem);
            Assert.Equal(0, panel.runeSlots[0].runeSlot);
            // With one opened rune slot, only the first lock is hidden.
            Assert.Equal(new[] { false, true, true }, panel.runeSlotLocks.Select(l => l.activeSelf));

            // Dropping the new weapon on the weapon slot equips it, and the old one goes back to
            // the equipment list.
            Drop(ListSlot(panel, ById(30)), weaponSlot);
            Assert.Same(ById(30), weaponSlot.playerItem);
            Assert.Contains(ById(1), Items.GetInventoryItemsEquipment(true));
        }

        /// <summary>A rune of an item already equipped (rune 11, item 1, in slot 0) is refused in another slot.</summary>
        [Fact]
        public void RuneOfAnEquippedItemIsRefusedInAnotherSlot()
        {
            Start();
            // Opens the second slot so the drop target is unlocked. Rune 13 is a second rune of
            // item 1, whose rune 11 already sits in slot 0.
            Items.BuyRuneSlot(1);
            Items.AddItemToInventory(1, 13, 0);
            var panel = CharacterScreen();
            Click(panel.GetComponent<TabsControl>().tabsNotActive[(int)InventoryScrollTab.Runes]);
            Drop(ListSlot(panel, ById(13)), panel.runeSlots[1]);
            // The drop is refused: slot 1 stays empty, and the battle info still holds the rune's
            // item key 1.
            Assert.Null(Items.GetRuneInSlot(1));
            Assert.True(BattleDataParser.GetPlayerBattleInfo(ServerTime.Instance.Now()).characterInfo.equipment.ContainsKey(1)); // the rune's item, once
        }

        /// <summary>
        /// After an equip, the list slot that now holds another item shows it when pressed; a tab switch and
        /// a close and reopen clear the description, and a rune pressed on the runes tab shows.
        /// </summary>
        [Fact]
        public void PressAfterAnEquipShowsTheSlotsNewItem()
        {
            Start();
            // Adds item 103 as dbId 30, which lists after the shield.
            Items.AddItemToInventory(103, 30, 0); // a robe after the shield
            var panel = CharacterScreen();
            void ShowsNoItem() => Assert.DoesNotContain(panel.itemStats.Select(s => s.itemStatObject).Append(panel.itemName.gameObject).Append(panel.itemQualityName.gameObject), go => go.activeInHierarchy);
            ShowsNoItem();
            var slot = ListSlot(panel, ById(2));
            slot.OnPointerDown(null);
            Assert.Contains("Oak Shield", panel.itemName.text);
            Assert.True(panel.itemName.gameObject.activeInHierarchy);
            // After the shield is equipped, the same list slot holds item 30. Pressing it again
            // must describe the robe, not the shield.
            Drop(slot, panel.equipSlots.Single(s => s.slotType == ItemType.Shield));
            Assert.Same(ById(30), slot.playerItem);
            slot.OnPointerDown(null);
            Assert.Contains("Robe", panel.itemName.text);
            // Switching tabs clears the description that was shown.
            Click(panel.GetComponent<TabsControl>().tabsNotActive[(int)InventoryScrollTab.Runes]);
            ShowsNoItem();
            ListSlot(panel, ById(12)).OnPointerDown(null);
            // A rune's shown name is its localized runeData.name.
            Assert.Equal(I2.Loc.ScriptLocalization.Get(ById(12).runeData.name), panel.itemName.text);
            Tap(panel, "Hide");
            // Reopening gives the same panel instance, and the earlier description is gone.
            Assert.Same(panel, CharacterScreen());
            ShowsNoItem();
        }
    }
}
