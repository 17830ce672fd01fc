using System;
using System.Linq;
using System.Reflection;
using Gameplay.Camp;
using UnityEngine;
using Xunit;
using static Tests.TestHost;

namespace Tests
{
    /// <summary>
    /// The camp's jobs from their UI handlers through the requests to the server stand-in
    /// (gold mine, building upgrades, decks, card upgrade and sale, chests), and faults 14, 19-22.
    /// The character holds cards 101-106 in deck 0, 102-107 in deck 1 (108 and 109 are not owned);
    /// card 101 has enough copies to upgrade; the tutorial is done. Two chest slots are bought, one is for sale.
    /// </summary>
    [Collection("Engine")]
    public class CampTests : IDisposable
    {
        /// <summary>
        /// Closes the dialogs a test left shown through their close buttons, as a player would, so their static
        /// event handlers do not outlive the scene into the next test; one with none (the chest panel's reveal,
        /// the block screen) goes with its scene.
        /// </summary>
        public void Dispose() => HideShownPanels();

        static void HideShownPanels()
        {
            foreach (var panel in UnityEngine.Object.FindObjectsOfType<BasePanel>())
                if (panel is MagicMirrorMenu portal)
                    Click(portal.portalCloseButton);
                else if (panel.transform.Find("Hide") != null)
                    TestHost.Tap(panel, "Hide");
        }

        static PlayerCurrencyManager Money => PlayerCurrencyManager.Instance;
        static MasterCard Master => MasterCard.Instance;
        static UIManagerCamp Camp => UIManagerCamp.Instance;
        /// <summary>Gold is spent from the mine first, then from the silo.</summary>
        static double Gold => Money.GetGoldMineGoldAmount() + Money.siloGoldAmount;

        /// <summary>The mine keeps producing (a coin a minute) while a test runs.</summary>
        static void GoldIs(double expected) => Assert.InRange(Gold, expected, expected + 1);

        /// <summary>Any of the chest reveal's parts shown: the card, the item, their names, the gold label, the skip, the summary.</summary>
        internal static bool RevealShown(ShopChestsPanel p) => new Component[] { p.chestCardItem, p.chestCardName, p.chestItem, p.chestItemName,
            p.chestItemQuality, p.chestGoldLabel, p.skipCardButton, p.summuryObj.transform }.Any(c => c.gameObject.activeInHierarchy);

        const string Cards = "[{\"cardId\":101,\"cardLevel\":0,\"consumables\":5,\"isInDeck\":[0]},"
            + "{\"cardId\":102,\"cardLevel\":0,\"consumables\":1,\"isInDeck\":[0,1]},{\"cardId\":103,\"cardLevel\":0,\"consumables\":1,\"isInDeck\":[0,1]},"
            + "{\"cardId\":104,\"cardLevel\":0,\"consumables\":1,\"isInDeck\":[0,1]},{\"cardId\":105,\"cardLevel\":0,\"consumables\":1,\"isInDeck\":[0,1]},"
            + "{\"cardId\":106,\"cardLevel\":0,\"consumables\":1,\"isInDeck\":[0,1]},{\"cardId\":107,\"cardLevel\":0,\"consumables\":1,\"isInDeck\":[1]}]";

        static string Chest(int id, string type = "comn", long? begin = null) =>
            "{\"id\":" + id + ",\"chestType\":\"" + type + "\",\"beginDecryptTs\":" + (begin.HasValue ? begin.ToString() : "null") + "}";

        /// <summary>Starts at the camp with the camp's character, slots and chests, and plain replies for the camp requests.</summary>
        static void Boot(params string[] chests)
        {
            string character = StartData["api/character"], info = StartData["api/master-card/info"], listing = StartData["api/chests/info"];
            int at = character.IndexOf("\"cards\":");
            StartData["api/character"] = character.Substring(0, at) + "\"tutorialStage\":" + (int)TutorialGroup.upgrading + ",\"cards\":" + Cards + "}";
            StartData["api/master-card/info"] = "{\"levelCounter\":1,\"upgradeStartTimestamp\":null,\"chestsCapacity\":2}";
            StartData["api/chests/info"] = "{\"cardsChestListing\":[" + string.Join(",", chests) + "]}";
            HideShownPanels();
            try { ItemsTests.Start(); }
            finally
            {
                StartData["api/character"] = character;
                StartData["api/master-card/info"] = info;
                StartData["api/chests/info"] = listing;
            }
            string upgraded = "{\"upgradeStartTimestamp\":" + ServerNow + "}";
            foreach (var b in new[] { "gold-mine", "gold-silo", "master-card", "workshop" })
            {
                Server.SetResponse("api/" + b + "/upgrade", upgraded);
                Server.SetResponse("api/" + b + "/upgrade-instantly", "{}");
                Server.SetResponse("api/" + b + "/finish-upgrade", "{}");
            }
            foreach (var p in new[] { "gold-mine/move-to-silo", "cards/switch-deck", "cards/swap", "cards/upgrade", "cards/buy",
                "chests/buy-slot", "chests/decrypt-instantly" })
                Server.SetResponse("api/" + p, "{}");
            Server.SetResponse("api/chests/decrypt", "{\"cardsChestData\":" + Chest(1, "comn", ServerNow) + "}");
        }

        /// <summary>Taps the camp's building.</summary>
        static T Tap<T>() where T : CampBuilding
        {
            var building = UnityEngine.Object.FindObjectOfType<T>();
            building.OnPointerClick(null);
            return building;
        }

        /// <summary>The magic mirror's chest slot, as the portal shows it.</summary>
        static ChestSlotControl SlotControl(int slot)
        {
            if (!Camp.magicMirror.gameObject.activeSelf)
                Tap<PortalBuilding>();
            return Camp.magicMirror.chestsSlots[slot];
        }

        static bool Sent(string path, string query = null) =>
            RunUntil(() => Requests(path).Any(r => query == null || r.Query == query));

        [Fact]
        public void GoldMineTapMovesMineGoldToSilo()
        {
            Boot();
            Server.SetResponse("api/gold-mine/move-to-silo", "{\"goldSiloSnapshot\":{\"goldAmount\":250,\"aboveGold\":0}}");
            double silo = Money.siloGoldAmount, mine = Money.GetGoldMineGoldAmount();
            Assert.True(mine > 0);

            UnityEngine.Object.FindObjectOfType<GoldMine>().OnPointerClick(null);

            Assert.Equal(silo + mine, Money.siloGoldAmount);
            Assert.True(Sent("/api/gold-mine/move-to-silo"));
            // the server's silo (250) against the snapshot taken after the local move
            Assert.True(RunUntil(() => Money.siloGoldAmount == 250));
        }

        [Theory]
        [InlineData(BuildingUIType.GoldMine, "gold-mine")]
        [InlineData(BuildingUIType.GoldSilo, "gold-silo")]
        [InlineData(BuildingUIType.MasterCard, "master-card")]
        [InlineData(BuildingUIType.Workshop, "workshop")]
        public void BuildingUpgradeStartSpeedUpFinish(BuildingUIType type, string path)
        {
            Boot();
            CampBuildingPanel panel = null;
            Func<int> level = null;
            Func<bool> onUpgrade = null, upgraded = null;
            switch (type)
            {
                case BuildingUIType.GoldMine:
                    Tap<GoldMine>(); // a tap collects the mine's gold; the emptied mine's tap opens its dialog
                    panel = Tap<GoldMine>().dialog;
                    Assert.False(panel.goldsiloFullText.gameObject.activeSelf); // the silo has room
                    level = () => Money.goldMine.levelNum; onUpgrade = Money.IsGoldMineOnUpgrade; upgraded = Money.IsGoldMineUpgraded;
                    break;
                case BuildingUIType.GoldSilo:
                    panel = Tap<Gameplay.Camp.Buildings.GoldSilo>().dialog;
                    level = () => Money.goldSilo.levelNum; onUpgrade = Money.IsGoldSiloOnUpgrade; upgraded = Money.IsGoldSiloUpgraded;
                    break;
                case BuildingUIType.MasterCard:
                    panel = Tap<Gameplay.Camp.Buildings.MasterCardBuilding>().dialog;
                    level = () => Master.levelInfo.levelNum; onUpgrade = Master.IsOnUpgrade; upgraded = Master.IsUpgraded;
                    break;
                default:
                    panel = Tap<Gameplay.Camp.Buildings.WorkshopBuilding>().dialog;
                    level = () => Workshop.Instance.levelInfo.levelNum; onUpgrade = Workshop.Instance.IsOnUpgrade; upgraded = Workshop.Instance.IsUpgraded;
                    break;
            }
            Money.UpdateActualSapphires(100);
            double gold = Gold;
            int exp = PlayerProfile.Instance.Experience;

            Click(panel.button.button);   // start: 100 gold, 1 minute; the dialog closes, a tap on the building opens it again
            panel.GetComponentInParent<CampBuilding>().OnPointerClick(null);
            Assert.True(onUpgrade());
            GoldIs(gold - 100);
            Assert.True(Sent("/api/" + path + "/upgrade"));

            Click(panel.button.button);   // speed up: 10 sapphires for the whole minute
            Assert.False(onUpgrade());
            Assert.False(upgraded());
            Assert.Equal(90, Money.sapphiresAmount);
            Assert.True(Sent("/api/" + path + "/upgrade-instantly"));

            Click(panel.button.button);   // collect
            Assert.True(upgraded());
            Assert.Equal(2, level());
            Assert.Equal(exp + 20, PlayerProfile.Instance.Experience);
            Assert.True(Sent("/api/" + path + "/finish-upgrade"));
        }

        [Fact]
        public void WorkshopUpgradeEndsByItsTimerAndLoadsFromTheServer()
        {
            Boot();
            var ws = Workshop.Instance;
            Assert.Equal(1, ws.levelInfo.levelNum);
            bool ended = false;
            Workshop.CallbackVoid onEnd = () => ended = true;
            Workshop.OnEndUpgrade += onEnd;
            try
            {
                Assert.True(ws.StartUpgrade());
                Assert.False(ws.StartUpgrade());
                // the server started it a minute ago: the timer ends as soon as the reply is in
                Server.SetResponse("api/workshop/info", "{\"levelCounter\":1,\"upgradeStartTimestamp\":" + (ServerNow - 3600000) + "}");
                ws.Load();
                Assert.True(RunUntil(() => ended));
            }
            finally { Workshop.OnEndUpgrade -= onEnd; }
            Assert.False(ws.IsOnUpgrade());
            Assert.False(ws.IsUpgraded());
            Assert.Equal(TimeSpan.Zero, ws.GetTimeToUpgrade());
        }

        static CardsPanel DeckPanel()
        {
            TapHud("cardsButton");
            return Camp.masterCardPanel;
        }

        /// <summary>Selects a deck tile and taps its info button.</summary>
        static void ShowInfo(CardControl tile)
        {
            Click(tile.border.gameObject);
            Click(tile.buttons[0]);
        }

        static Card CardOf(CardControl c) =>
            (Card)typeof(CardControl).GetField("slotCard", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);

        static CardControl Tile(int cardId) =>
            UnityEngine.Object.FindObjectsOfType<CardControl>().First(c => !c.isDeckControl && CardOf(c) != null && CardOf(c).GetId() == cardId);

        [Fact]
        public void DecksSwitchAndSwapACollectionCardIn()
        {
            Boot();
            var panel = DeckPanel();
            Assert.Equal(101, CardOf(panel.deckControls[0]).GetId());

            // swap: select collection card 107, "into deck", then replace deck card 101
            var tile = Tile(107);
            Click(tile.border.gameObject);
            Assert.Equal(CardControlViewState.Collection, tile.viewState);
            Click(tile.buttons[0]);
            Assert.Equal(CardControlViewState.Exchange, panel.deckControls[0].viewState);
            Click(panel.deckControls[0].buttons[0]);
            Assert.Equal(107, Master.GetActiveDeck()[0].GetId());
            Assert.Equal(107, CardOf(panel.deckControls[0]).GetId());
            Assert.True(Sent("/api/cards/swap", "?deckCard=101&collectionCard=107"));

            // switch to deck 1; the switch is sent when the panel closes
            Click(panel.deckButtons[1].gameObject);
            Assert.Equal(1, Master.activeDeckIndex);
            Assert.Equal(102, CardOf(panel.deckControls[0]).GetId());
            Assert.Empty(Requests("/api/cards/switch-deck"));
            TestHost.Tap(panel, "Hide");
            Assert.True(Sent("/api/cards/switch-deck", "?deck=1"));
        }

        /// <summary>The master-card intro's tutorial listeners do not stack up over repeated shows.</summary>
        [Fact]
        public void IntroTutorialListenersDoNotStackOverShows()
        {
            Boot();
            TutorialManager.Instance.activeTutorialStep = TutorialStep.masterCardIntro;
            try
            {
                var panel = DeckPanel();
                TestHost.Tap(panel, "Hide");
                TapHud("cardsButton");
                var border = panel.deckControls.First(c => CardOf(c).GetId() == 102).border.GetComponent<UnityEngine.UI.Button>();
                Assert.Equal(2, border.onClick.GetListenerCount()); // its own handler and the tutorial's
                TestHost.Tap(panel, "Hide");
                Assert.Equal(1, border.onClick.GetListenerCount());
            }
            finally { TutorialManager.Instance.activeTutorialStep = TutorialStep.unknown; }
        }

        [Fact]
        public void CardInfoUpgradesTheCard()
        {
            Boot();
            var card = Master.GetCardInfoById(101);
            double gold = Gold;
            int exp = PlayerProfile.Instance.Experience;
            ShowInfo(DeckPanel().deckControls[0]);
            Assert.Same(card, CardOf(Camp.cardInfoPanel.cardPreview));

            Click(Camp.cardInfoPanel.btnUpgrade.button);

            Assert.Equal(1, card.level);
            Assert.Equal(1, card.count);
            GoldIs(gold - 50);
            Assert.True(PlayerProfile.Instance.Experience > exp);
            Assert.True(Sent("/api/cards/upgrade", "?id=101"));
        }

        /// <summary>A deck tile refreshed after its card's upgrade stays a deck tile.</summary>
        [Fact]
        public void DeckTileStaysADeckTileAfterItsCardIsUpgraded()
        {
            Boot();
            var panel = DeckPanel();
            var tile = panel.deckControls[0];
            ShowInfo(tile);
            Click(Camp.cardInfoPanel.btnUpgrade.button);
            Assert.Equal(1, CardOf(tile).level);

            Assert.True(tile.isDeckControl);
            Click(tile.border.gameObject);
            Assert.Equal(CardControlViewState.Deck, tile.viewState);
        }

        [Fact]
        public void BuyCardOnSale()
        {
            Boot();
            Server.SetResponse("api/cards/assortment", "{\"assortmentIds\":[103,104,105],\"yourNs\":[1,0,0],\"_auctionEndTs\":" + (ServerNow + 3600000) + "}");
            bool reloaded = false;
            MasterCard.CallbackVoid onReload = () => reloaded = true;
            MasterCard.OnCardsAssortmentReloaded += onReload;
            try
            {
                Master.ReloadCardsAssortment();
                Assert.True(RunUntil(() => reloaded));
            }
            finally { MasterCard.OnCardsAssortmentReloaded -= onReload; }
            ShopTests.OpenCategory(3);
            var tile = Camp.shopPanel.cardsForSale.Single(c => CardOf(c).GetId() == 103);
            var card = CardOf(tile);
            Assert.Equal(CardControlViewState.OnSale, tile.viewState);
            double gold = Gold;
            int copies = card.count;

            // a common card bought once in this sale costs 1 * 1 * 2, the next one 1 * 2 * 3
            Click(tile.btnBuy.button);
            Click(tile.btnBuy.button);

            GoldIs(gold - 2 - 6);
            Assert.Equal(copies + 2, card.count);
            Assert.Equal(1 * 3 * 4, Master.CalculateCardSalePrice(card));
            Assert.Empty(Requests("/api/cards/buy"));
            Master.FlushCardsToBuy();
            Assert.True(Sent("/api/cards/buy", "?id=103&n=2"));
        }

        /// <summary>A failed assortment request does not stop the card sale from reloading after a restart.</summary>
        [Fact]
        public void CardSaleReloadsAfterAFailedRequestAndARestart()
        {
            Boot();
            Server.SetResponse("api/cards/assortment", "{\"code\":-1}", 400);
            Master.ReloadCardsAssortment();
            Assert.True(Sent("/api/cards/assortment"));
            RunFor(0.2);

            Boot();
            Server.SetResponse("api/cards/assortment", "{\"assortmentIds\":[108],\"yourNs\":[0],\"_auctionEndTs\":" + (ServerNow + 3600000) + "}");
            Master.ReloadCardsAssortment();
            Assert.True(Sent("/api/cards/assortment"));
            Assert.True(RunUntil(() => Master.GetCardsOnSale().Length == 1));
        }

        [Fact]
        public void BattleChestsBuySlotDecryptSpeedUpAndOpen()
        {
            Boot(Chest(1), Chest(2, "big"));
            Assert.Equal(ChestSlotStatus.ForSale, Master.chestsSlots[2].status);
            Money.UpdateActualSapphires(200);
            Server.SetResponse("api/chests/open", "{\"cards\":{\"101\":2,\"109\":1},\"gotGold\":30,\"newDust\":5,\"items\":{\"50\":101}}");

            // buy the slot for sale: 100 sapphires
            Click(SlotControl(2).button);
            Assert.Equal(ChestSlotStatus.Empty, Master.chestsSlots[2].status);
            Assert.Equal(100, Money.sapphiresAmount);
            Assert.True(Sent("/api/chests/buy-slot"));

            // decrypt chest 1 for 50 gold; chest 2 must wait
            var first = SlotControl(0);
            double held = Money.siloGoldAmount + Money.GetGoldMineGoldAmount();
            Click(first.button);
            var chest = Master.chestsSlots[0].chest;
            Assert.Equal(ChestStatus.Decrypting, chest.GetStatus());
            Assert.Equal(held - 50, Money.siloGoldAmount + Money.GetGoldMineGoldAmount());
            Assert.True(Sent("/api/chests/decrypt", "?id=1"));
            Assert.True(RunUntil(() => chest.beginDecryptTs == GameHelper.ParseDateTime(ServerNow)));
            Click(SlotControl(1).button);
            Assert.Equal(ChestStatus.Encrypted, Master.chestsSlots[1].chest.GetStatus());
            Assert.DoesNotContain(Requests("/api/chests/decrypt"), r => r.Query == "?id=2");

            // speed up: a common chest costs 2 sapphires an hour
            Click(first.button);
            Assert.Equal(ChestStatus.Decrypted, chest.GetStatus());
            Assert.Equal(98, Money.sapphiresAmount);
            Assert.True(Sent("/api/chests/decrypt-instantly", "?id=1"));

            // open and reveal: cards, the item, gold, exp, summary, close
            double gold = Money.siloGoldAmount, dust = Money.Dust;
            int exp = PlayerProfile.Instance.Experience, copies = Master.GetCardInfoById(101).count;
            Click(first.button);
            Assert.Equal(ChestSlotStatus.Empty, Master.chestsSlots[0].status);
            var panel = Camp.shopChests;
            Assert.True(Sent("/api/chests/open", "?id=1"));
            Assert.True(RunUntil(() => Master.IsCardInCollectionNow(109)));
            Assert.Equal(copies + 2, Master.GetCardInfoById(101).count);
            Assert.Equal(gold + 30, Money.siloGoldAmount);
            Assert.Equal(dust + 5, Money.Dust);
            Assert.Contains(PlayerItemsManager.Instance.inventory, i => i.dbId == 50);

            // the first chest after the start shows only its own model; the summary shows its cards and item
            Assert.False(panel.shopChest.gameObject.activeSelf || panel.wildChestObj.activeSelf);
            Assert.False(RevealShown(panel)); // the reveal waits for the chest to open
            var listener = panel.commonChestObj.GetComponent<ChestListener>();
            listener.OnChestOpened();
            for (int i = 0; i < 10 && !panel.summuryObj.activeSelf; i++)
                Click(panel.skipCardButton);
            Assert.True(panel.summuryObj.activeSelf);
            Assert.Equal(2, panel.sumCards.Count(v => v.gameObject.activeSelf));
            Assert.Single(panel.sumItems, v => v.gameObject.activeSelf);
            listener.OnChestClosed();
            Assert.Equal(exp + 2 * 1 + 1, PlayerProfile.Instance.Experience);
            Assert.False(panel.gameObject.activeSelf);
        }

        /// <summary>The chest-open event carries the opened chest, not the emptied slot's.</summary>
        [Fact]
        public void ChestOpenEventCarriesTheOpenedChest()
        {
            Boot(Chest(1, "comn", ServerNow - 7200000));
            Server.SetResponse("api/chests/open", "{\"cards\":{}}");
            var chest = Master.chestsSlots[0].chest;
            Assert.Equal(ChestStatus.Decrypted, chest.GetStatus());
            ChestInfo opened = null;
            ChestSlotControl.ChestStatusCallback onOpen = c => opened = c;
            ChestSlotControl.OnChestOpen += onOpen;
            try { Click(SlotControl(0).button); }
            finally { ChestSlotControl.OnChestOpen -= onOpen; }
            Assert.Same(chest, opened);
        }

        [Fact]
        public void DailyAndKingChests()
        {
            Boot();
            Server.SetResponse("api/chests/open-daily", "{\"cards\":{\"102\":3},\"gotSapphires\":4,\"gotGold\":10,\"goldSiloSnapshot\":{\"goldAmount\":210},\"now\":" + ServerNow + "}");
            Server.SetResponse("api/chests/open-king", "{\"cards\":{\"108\":1},\"gotSapphires\":0,\"gotGold\":0,\"goldSiloSnapshot\":{\"goldAmount\":220},\"now\":" + (ServerNow + 1000) + "}");
            var panel = Camp.shopChests;
            double sapphires = Money.sapphiresAmount;
            int copies = Master.GetCardInfoById(102).count, exp = PlayerProfile.Instance.Experience;

            TapHud("dailyChestButton");
            Assert.True(Sent("/api/chests/open-daily"));
            Assert.True(RunUntil(() => Money.siloGoldAmount == 210));
            Assert.Equal(sapphires + 4, Money.sapphiresAmount);
            Assert.Equal(copies + 3, Master.GetCardInfoById(102).count);
            Assert.Equal(GameHelper.ParseDateTime(ServerNow), PlayerProfile.Instance.DailyChestReloadingStart);
            Assert.False(RevealShown(panel));
            var listener = panel.commonChestObj.GetComponent<ChestListener>();
            listener.OnChestOpened();
            for (int i = 0; i < 10 && !panel.summuryObj.activeSelf; i++)
                Click(panel.skipCardButton);
            listener.OnChestClosed();
            Assert.Equal(exp + 3, PlayerProfile.Instance.Experience);
            Assert.False(panel.gameObject.activeSelf);

            TapHud("kingChestButton");
            Assert.True(Sent("/api/chests/open-king"));
            Assert.True(RunUntil(() => Master.IsCardInCollectionNow(108)));
            Assert.Equal(220, Money.siloGoldAmount);
            Assert.Equal(GameHelper.ParseDateTime(ServerNow + 1000), PlayerProfile.Instance.KingChestReloadingStart);
            Assert.False(RevealShown(panel)); // not the daily chest's card
            panel.shopChest.OnChestOpened();
            for (int i = 0; i < 10 && !panel.summuryObj.activeSelf; i++)
                Click(panel.skipCardButton);
            Assert.True(RunUntil(() => panel.skipCardButton.interactable)); // the summary's 2-second lock
            Click(panel.skipCardButton);
            panel.shopChest.OnChestClosed();
            Assert.Equal(exp + 3 + 20, PlayerProfile.Instance.Experience);
        }

        [Fact]
        public void StashedChestGoesIntoTheBoughtSlot()
        {
            Boot(Chest(1), Chest(2));
            Server.SetResponse("api/chests/unstash", Chest(9));
            // a battle won with no free slot stashed its chest; back in the camp the portal tells of it
            Master.PutChestInStash(new ChestInfo("comn"));
            SceneLoader.LoadScene(SceneType.Camp);
            Assert.True(RunUntil(() => UIManagerCamp.Instance != null && Camp.magicMirror.gameObject.activeSelf));
            bool unstashed = false;
            MasterCard.CallbackVoid onUnstash = () => unstashed = true;
            MasterCard.OnChestUnstash += onUnstash;
            try
            {
                Money.UpdateActualSapphires(100);
                Click(SlotControl(2).button);
                Assert.True(Sent("/api/chests/unstash"));
                Assert.True(RunUntil(() => unstashed));
            }
            finally { MasterCard.OnChestUnstash -= onUnstash; }
            Assert.Null(Master.chestInStash);
            Assert.Equal(ChestSlotStatus.Occupied, Master.chestsSlots[2].status);
            Assert.Equal(9, Master.chestsSlots[2].chest.dbId);

            // closing the portal throws away a stashed chest
            Master.PutChestInStash(new ChestInfo("comn"));
            Click(Camp.magicMirror.portalCloseButton);
            Assert.Null(Master.chestInStash);
        }

        /// <summary>
        /// ChestStatus.Ready: the portal follows the decrypting chest, not the waiting one
        /// before it; when the next chest starts as the first one's time runs out, the first loop
        /// is stopped and does not end the second chest's countdown.
        /// </summary>
        [Fact]
        public void PortalTimerFollowsTheChestThatStartedLast()
        {
            Boot(Chest(2), Chest(1, "comn", ServerNow));
            var portal = UnityEngine.Object.FindObjectOfType<PortalBuilding>();
            RunFor(0.1);
            var first = Master.chestsSlots[1].chest;
            Assert.NotEqual(string.Empty, portal.chestTimer.timerLabel.text);

            // the first chest's time runs out, and before its loop sees it the next chest starts
            first.beginDecryptTs = ServerTime.Instance.Now().Subtract(first.decryptETA);
            Server.SetResponse("api/chests/decrypt", "{\"cardsChestData\":" + Chest(2, "comn", (long)GameHelper.DateTimeToTimestamp(ServerTime.Instance.Now())) + "}");
            Click(SlotControl(0).button);
            Assert.Equal(ChestStatus.Decrypting, Master.chestsSlots[0].chest.GetStatus());
            RunFor(1.5);
            Assert.NotEqual(string.Empty, portal.chestTimer.timerLabel.text);
        }

        /// <summary>Cards the player does not own are drawn in grayscale in the collection.</summary>
        [Fact]
        public void LockedCardTileIsGray()
        {
            Boot();
            DeckPanel();
            Assert.Same(Tile(108).grayscale, Tile(108).icon.material);
            Assert.Null(Tile(107).icon.material);
        }
    }
}
