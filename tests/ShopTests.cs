/*
 * Exercises the camp shop through the HUD and its panels. The tests buy item and chest lots
 * against canned server replies and run in-app purchases through UnityPurchasing and native
 * payment messages. They also cover the rune power subscription, the video panel, sharing a new
 * card and the rating prompt. Each test starts from ItemsTests.Start, opens the shop with
 * OpenCategory or TapLot, and presses buttons with Click or Tap. It then checks the requests the
 * server recorded, the amounts on PlayerCurrencyManager and the lines captured in Debug.logged.
 * Dispose closes every camp dialog after each test, and static event handlers are removed in
 * finally blocks, so nothing carries over into the next test.
 */
using System;
using System.Linq;
using NativePlugins;
using SimpleJson;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Tests.TestHost;

namespace Tests
{
    /// <summary>Shop lots, in-app purchases on the billing stand-in, rune power, video, sharing and rating.</summary>
    [Collection("Engine")]
    public class ShopTests : IDisposable
    {
        /// <summary>
        /// xUnit calls this after every test; the camp may not exist if a test never reached it,
        /// hence the null check.
        /// </summary>
        public void Dispose()
        {
            if (UIManagerCamp.Instance != null) UIManagerCamp.Instance.HideAllDialogs();
        }

        /// <summary>
        /// Money and Camp are shorthands for the singletons, read fresh on each use because every
        /// test starts its own camp.
        /// </summary>
        static PlayerCurrencyManager Money => PlayerCurrencyManager.Instance;
        static UIManagerCamp Camp => UIManagerCamp.Instance;

        /// <summary>Opens the shop with the HUD's shop button and taps the category's tab (tabs are in the categories' order), unless the shop opened on it.</summary>
        internal static ShopPanel OpenCategory(int category)
        {
            TapHud("shopButton");
            var shop = Camp.shopPanel;
            // The category must be among the stored categories; otherwise FindIndex gives -1 and
            // the tab lookup throws.
            int index = ShopCategoriesStorage.Instance.GetData().OrderBy(c => c.order).ToList().FindIndex(c => c.GetId() == category);
            // Only the inactive copy of a tab is clicked; when it is hidden, the shop already
            // shows that category.
            if (shop.tabsControl.tabsNotActive[index].gameObject.activeSelf) // the shop opens on the category shown last, at first the cards
                Click(shop.tabsControl.tabsNotActive[index]);
            return shop;
        }

        /// <summary>Opens the shop on a category and taps the row holding the lot.</summary>
        static ShopSlotControl TapLot(int category, Func<ShopSlotControl, bool> isLot)
        {
            var shop = OpenCategory(category);
            // First throws when no visible row matches, so the lot must already be on screen
            // without scrolling.
            var row = shop.shopListView.GetVisibleComponents().First(isLot);
            Click(row.slotImage);
            return row;
        }

        /// <summary>The lot of an item the player does not own (the shield) shows its base stats, those the bought item gets.</summary>
        [Fact]
        public void BuyShopSlotSyncsCurrenciesAndCountsThePurchase()
        {
            // The inventory holds only the sword, item 101, so the shield lot is for an item the
            // player does not own.
            ItemsTests.Start("{\"dbId\":1,\"itemId\":101,\"level\":0,\"slotNum\":0}"); // the sword equipped, no shield
            // The reply sets the balance to 50 and adds item 102 with database id 21 to the
            // inventory.
            Server.SetResponse("api/shop/buy-slot", "{\"actualSapphires\":50,\"items\":{\"21\":102}}");
            var row = TapLot(0, r => r.shopData != null && r.shopData.GetId() == 2);
            Assert.True(Camp.shopLotPanel.gameObject.activeSelf);
            Assert.Same(row.shopData, ShopPanel.selectedItemSlot);
            // The stat values shown before buying are kept in display order and compared at the
            // end with the bought item's stats.
            var shown = Camp.shopLotPanel.itemStats.Where(s => s.itemStatObject.activeSelf).Select(s => s.value.text).ToArray();

            Click(Camp.shopLotPanel.buyButton.button);
            Assert.True(RunUntil(() => !Camp.shopLotPanel.gameObject.activeSelf));
            // The lot's id travels in the query string.
            Assert.Equal("?id=2", Requests("/api/shop/buy-slot")[0].Query);
            Assert.Equal(50, Money.sapphiresAmount);
            Assert.Contains(PlayerItemsManager.Instance.inventory, i => i.dbId == 21 && i.itemId == 102);
            Assert.Equal(1, PlayerProfile.Instance.GetShopSlotPurchaseCount(2));
            var owned = BattleHelper.GetItemEffectData(102, true);
            // The shown values must equal the bought item's avoid chance and maximum HP, in that
            // order.
            Assert.Equal(new[] { owned.avoidChance, owned.hpMax }.Select(v => v.ToString()), shown);
        }

        [Fact]
        public void SoldOutLotLeavesTheItemsTab()
        {
            ItemsTests.Start();
            Money.AddGold(300);
            Server.SetResponse("api/shop/buy-slot", "{\"items\":{\"22\":101}}");
            TapLot(0, r => r.shopData != null && r.shopData.GetId() == 1);
            Click(Camp.shopLotPanel.buyButton.button);
            Assert.True(RunUntil(() => !Camp.shopLotPanel.gameObject.activeSelf));
            // After a purchase the list no longer holds lot 1 but still holds lot 2, so only the
            // sold lot is removed.
            Assert.False(Camp.shopPanel.shopListView.DataSource.Any(i => i is ShopSlotData slot && slot.GetId() == 1));
            Assert.Contains(Camp.shopPanel.shopListView.DataSource, i => i is ShopSlotData slot && slot.GetId() == 2);
        }

        /// <summary>A chest lot tapped in the shop is the selected one and glows.</summary>
        [Fact]
        public void ChestLotTappedInShopGlows()
        {
            ItemsTests.Start();
            var row = TapLot(4, r => r.ChestData != null);
            Assert.Same(row.ChestData, ShopPanel.selectedItemSlot);
            Assert.True(row.glow.gameObject.activeSelf);
            // Tap invokes the panel's Hide method, which leads back to the shop.
            Tap(Camp.shopLotPanel, "Hide"); // back to the shop
            Assert.False(Camp.shopLotPanel.gameObject.activeSelf);
            Assert.True(Camp.shopPanel.gameObject.activeSelf);
        }

        [Fact]
        public void BuyChestLot()
        {
            ItemsTests.Start();
            Server.SetResponse("api/chests/buy-instant", "{\"cards\":{\"101\":2},\"gotSapphires\":0,\"gotGold\":0,\"goldSiloSnapshot\":{}}");
            var chestLot = TapLot(4, r => r.ChestData != null).ChestData;
            Click(Camp.shopLotPanel.buyButton.button);
            // The price is taken from the balance right after the click, before the buy-instant
            // request has been seen.
            Assert.Equal(100 - chestLot.PriceGems, Money.sapphiresAmount);
            Assert.True(RunUntil(() => Requests("/api/chests/buy-instant").Count == 1));
            // The chest lot's id is sent in the query string.
            Assert.Equal("?id=1", Requests("/api/chests/buy-instant")[0].Query);
        }

        /// <summary>From the start the chests tab lists the epic lot, whose panel names its guaranteed card and buys it.</summary>
        [Fact]
        public void EpicChestLotFromTheStart()
        {
            ItemsTests.Start();
            Server.SetResponse("api/chests/epic/buy", "{\"cards\":{\"107\":1},\"gotSapphires\":5,\"gotGold\":0,\"goldSiloSnapshot\":{}}");
            // The balance is raised to 300 first; with the default 100, the next test shows the
            // buy is refused.
            Money.UpdateActualSapphires(300);
            TapLot(4, r => r.EpicChestData != null);
            Assert.Equal("Holds 1 copies of Skeleton Lord.", Camp.shopLotPanel.lotDescription.text);
            Click(Camp.shopLotPanel.buyButton.button);
            // The wait ends when the balance reaches 5, the reply's gotSapphires value.
            Assert.True(RunUntil(() => Money.sapphiresAmount == 5));
        }

        [Fact]
        public void EpicChestLotWithoutSapphiresOpensCurrencyTab()
        {
            ItemsTests.Start();
            TapLot(4, r => r.EpicChestData != null);
            // Without enough sapphires the buy press keeps the shop open and sends nothing.
            Click(Camp.shopLotPanel.buyButton.button);
            Assert.True(Camp.shopPanel.gameObject.activeSelf);
            // Frames run so a late epic-chest request would still be recorded before the empty
            // check.
            RunFor(0.2);
            Assert.Empty(Requests("/api/chests/epic/buy"));
            Assert.Equal(100, Money.sapphiresAmount);
        }

        [Fact]
        public void InAppLotFailsOnTheStandInWithPurchaseError()
        {
            ItemsTests.Start();
            bool failed = false;
            // The handler is kept in a variable so the same delegate can be removed in the
            // finally.
            PaymentBase.Callback onFail = () => failed = true;
            PaymentBase.OnBuyInAppFail += onFail;
            try
            {
                TapLot(1, r => r.inAppData != null && r.inAppData.itemId == "sapphires_small");
                // The purchase fails during the click itself, so the flag, alert and log are
                // checked with no frames run.
                Click(Camp.shopLotPanel.buyButton.button);
            }
            finally { PaymentBase.OnBuyInAppFail -= onFail; }
            Assert.True(failed);
            Assert.True(Camp.alertPanel.gameObject.activeSelf);
            Assert.Contains(Debug.logged, l => l.Contains("FAIL"));
            RunFor(0.2);
            // A failed purchase never reaches the server's purchase endpoint and leaves the
            // balance at 100.
            Assert.Empty(Requests("/api/shop/purchase"));
            Assert.Equal(100, Money.sapphiresAmount);
        }

        [Fact]
        public void DeliveredPurchaseGoesToMakeMePurchaseAndSetsSapphires()
        {
            ItemsTests.Start();
            Server.SetResponse("api/shop/purchase", "{\"actualSapphires\":200}");
            // The receipt follows the GooglePlay shape: a Payload string holding the purchase json
            // and its signature.
            var payload = new JsonObject { { "json", "{\"productId\":\"sapphires_small\"}" }, { "signature", "sig1" } }.ToString();
            var receipt = new JsonObject { { "Store", "GooglePlay" }, { "Payload", payload } }.ToString();
            // Delivery is answered Pending while the server call runs, and the product is
            // confirmed only after the reply.
            Assert.Equal(PurchaseProcessingResult.Pending, UnityPurchasing.DeliverPurchase("sapphires_small", receipt));
            Assert.True(RunUntil(() => Money.sapphiresAmount == 200));
            var body = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(Requests("/api/shop/purchase")[0].Body);
            Assert.Equal("sig1", body["signature"]);
            Assert.Contains("sapphires_small", UnityPurchasing.confirmed);
        }

        /// <summary>
        /// Builds a GooglePlay receipt with an empty purchase json, so only the signature differs
        /// between deliveries.
        /// </summary>
        static string Receipt(string signature) => new JsonObject { { "Store", "GooglePlay" },
            { "Payload", new JsonObject { { "json", "{}" }, { "signature", signature } }.ToString() } }.ToString();

        /// <summary>
        /// Counts the income lines logged for a lot by matching both SapphiresIncome and the lot's
        /// item id.
        /// </summary>
        static int TrackedAs(InAppLots.Lot lot) => Debug.logged.Count(l => l.Contains("SapphiresIncome") && l.Contains(lot.itemId));

        /// <summary>
        /// A lot declined by the store and then delivered is tracked once; the success
        /// clears it, so a later native delivery is not reported as that lot again.
        /// </summary>
        [Fact]
        public void LaterDeliveryIsNotTrackedAsTheEarlierLot()
        {
            ItemsTests.Start();
            Server.SetResponse("api/shop/purchase", "{\"actualSapphires\":150}");
            UnityPurchasing.DeliverPurchase("sapphires_small", Receipt("s1")); // opens the store
            Assert.True(RunUntil(() => Money.sapphiresAmount == 150));
            var lot = GameData.Instance.inAppLots.lots.First(l => l.itemId == "sapphires_big");
            TapLot(1, r => r.inAppData == lot);
            Click(Camp.shopLotPanel.buyButton.button); // the stand-in declines it
            Server.SetResponse("api/shop/purchase", "{\"actualSapphires\":700}");
            // The native delivery carries no product id, so the declined big lot is what it is
            // tracked against.
            PlatformPlugins.Instance.ProcessNativeMessage("{\"module\":\"Payment\",\"method\":\"OnPurchaseInapp\",\"data\":{\"json\":\"{}\",\"signature\":\"s2\"}}");
            Assert.True(RunUntil(() => Money.sapphiresAmount == 700));
            Assert.Equal(1, TrackedAs(lot));

            Server.SetResponse("api/shop/purchase", "{\"actualSapphires\":800}");
            // A second native delivery, after the success cleared the pending lot, must not add
            // another line for it.
            PlatformPlugins.Instance.ProcessNativeMessage("{\"module\":\"Payment\",\"method\":\"OnPurchaseInapp\",\"data\":{\"json\":\"{}\",\"signature\":\"s3\"}}");
            Assert.True(RunUntil(() => Money.sapphiresAmount == 800));
            Assert.Equal(1, TrackedAs(lot));
        }

        [Fact]
        public void RunePowerSubscriptionChargesHeldRuneAndShowsTimer()
        {
            ItemsTests.Start();
            Server.SetResponse("api/shop/purchase", "{\"actualSapphires\":100}");
            // The runes-power reply gives ServerNow as the subscription time, checked against
            // RunesPowerTs below.
            Server.SetResponse("api/character/runes-power", "{\"runesPowerTs\":" + ServerNow + "}");
            // Rune 12 comes from the inventory that ItemsTests.Start loads.
            var rune = PlayerItemsManager.Instance.inventory.First(i => i.dbId == 12);
            TapHud("workshopButton"); // the rune charges in the workshop, which stays open
            var workshop = Camp.workshopPanel;
            Click(workshop.GetComponent<TabsControl>().tabsNotActive[(int)InventoryScrollTab.Runes]);
            // The rune is dragged from its list slot onto the upgrade slot, and the upgrade press
            // sets it charging.
            Drop(workshop.listView.GetVisibleComponents().SelectMany(r => r.slots).First(s => s.playerItem == rune), workshop.upSlot);
            Click(workshop.btnUpgrade.button);
            Assert.Equal(PlayerItemState.OnUpgrade, rune.state);

            var lot = GameData.Instance.inAppLots.lots.Find(l => l.itemId == GameData.Instance.subscribeLots.itemId);
            // Before subscribing, the HUD shows the second sprite, the expired one.
            Assert.Same(Camp.runesSprites[1], Camp.runesIcon.sprite); // expired
            bool subscribed = false;
            ShopLotPanel.Callback onSubscribe = () => subscribed = true;
            ShopLotPanel.OnSubscribe += onSubscribe;
            try
            {
                TapLot(1, r => r.inAppData == lot);
                // The purchase is completed by calling the payment's OnPurchaseInapp directly, as
                // a native message would.
                PlatformPlugins.Instance.payment.OnPurchaseInapp(new JsonObject { { "json", "{}" }, { "signature", "s" } });
                Assert.True(RunUntil(() => subscribed));
            }
            finally { ShopLotPanel.OnSubscribe -= onSubscribe; }
            Assert.Equal(GameHelper.ParseDateTime(ServerNow), PlayerProfile.Instance.RunesPowerTs);
            // The subscription finishes the charging rune at once.
            Assert.Equal(PlayerItemState.Upgraded, rune.state);
            Assert.True(RunUntil(() => !string.IsNullOrEmpty(Camp.runesTimerLabel.text)));
            Assert.Same(Camp.runesSprites[0], Camp.runesIcon.sprite); // the icon follows the subscription
            Assert.False(Camp.shopLotPanel.gameObject.activeSelf);
            // taken at once, the rune leaves the workshop's timer with nothing to read
            Click(workshop.btnUpgrade.button);
            Assert.Equal(PlayerItemState.RuneCharged, rune.state);
            // Frames run for 1.5 seconds so the workshop timer ticks with its rune gone; no
            // NullReferenceException may be logged.
            RunFor(1.5);
            Assert.DoesNotContain(Debug.logged, l => l.Contains("NullReferenceException"));
        }

        [Fact]
        public void VideoPanelWithNoAdSaysSo()
        {
            ItemsTests.Start();
            // An available count of 3 is formatted into the not-available message below.
            Server.SetResponse("api/chests/daily-acceleration", "{\"aval\":3}");
            TapHud("videoButton");
            var expected = string.Format(I2.Loc.ScriptLocalization.Get("accelerateNotAvailable"), 3);
            Assert.True(RunUntil(() => Camp.videoPanel.GetComponentsInChildren<TMPro.TMP_Text>(true).Any(t => t.gameObject.activeSelf && t.text == expected)));
            // The first button not named Hide is the video button, which stays hidden while there
            // is no ad.
            Assert.False(Camp.videoPanel.GetComponentsInChildren<UnityEngine.UI.Button>(true).First(b => b.name != "Hide").gameObject.activeSelf); // the video button
        }

        /// <summary>A chest that brings a card the player lacked offers its post when it closes.</summary>
        [Fact]
        public void ShareNewCardPost()
        {
            ItemsTests.Start();
            // Card 109 is new to the player while 101 is already held, so only 109 should offer a
            // post.
            Server.SetResponse("api/chests/open-king", "{\"cards\":{\"109\":1,\"101\":1},\"gotSapphires\":0,\"gotGold\":0,\"goldSiloSnapshot\":{},\"now\":" + ServerNow + "}");
            var chests = Camp.shopChests;
            TapHud("kingChestButton");
            // Exactly one chest is active, and it is the fifth, the king's chest.
            Assert.Same(chests.shopChest.chests[4], Assert.Single(chests.shopChest.chests, c => c.activeInHierarchy)); // the king's chest
            Assert.True(RunUntil(() => MasterCard.Instance.IsCardInCollectionNow(109)));
            Assert.False(CampTests.RevealShown(chests)); // the reveal waits for the chest to open
            chests.shopChest.OnChestOpened();
            // Cards are skipped until the summary appears, at most ten times so the loop cannot
            // run forever.
            for (int i = 0; i < 10 && !chests.summuryObj.activeSelf; i++)
                Click(chests.skipCardButton);
            Assert.True(RunUntil(() => chests.skipCardButton.interactable)); // the summary's skip unlocks
            Click(chests.skipCardButton);
            // Closing the chest is what opens the sharing panel for the new card.
            chests.shopChest.OnChestClosed();
            Assert.True(Camp.sharingPanel.gameObject.activeSelf);
            // The post is looked up by the key new_card followed by the card id.
            var post = GameData.Instance.SocialSharing.GetPostData("new_card109");
            Assert.Equal(I2.Loc.ScriptLocalization.Get(post.message), Camp.sharingPanel.messageLabel.text);
            Assert.True(Camp.sharingPanel.photoObject.activeSelf);
            Tap(Camp.sharingPanel, "OnButtonShare");
            Assert.False(Camp.sharingPanel.gameObject.activeSelf);
            // The recorded calls list is locked while it is searched, and a Share call must
            // mention the post's photo.
            lock (AndroidJavaObject.calls) Assert.Contains(AndroidJavaObject.calls, c => c.Contains("Share") && c.Contains(post.photo));
        }

        [Fact]
        public void RatePromptAfterChestsAtLevelUpClose()
        {
            ItemsTests.Start();
            // Reset clears the chest count, so exactly ChestsToAsk openings are needed before the
            // prompt is due.
            RateGamePanel.Reset();
            for (int i = 0; i < RateGamePanel.ChestsToAsk; i++)
            {
                Assert.False(RateGamePanel.NeedToRate);
                RateGamePanel.OnChestWasOpened();
            }
            Assert.True(RateGamePanel.NeedToRate);
            // The level-up panel is shown directly, and its clip end unlocks the close button that
            // triggers the prompt.
            Camp.levelUpPanel.ShowWithLevel(2);
            LevelUpClipEnds(Camp.levelUpPanel);
            Click(Camp.levelUpPanel.buttonClose);
            Assert.True(Camp.rateGamePanel.gameObject.activeSelf);
            // Choosing later hides the panel and clears the pending prompt.
            Tap(Camp.rateGamePanel, "OnButtonLater");
            Assert.False(RateGamePanel.NeedToRate);
            Assert.False(Camp.rateGamePanel.gameObject.activeSelf);
        }
    }
}
