/*
 * Drives the camp's social screens end to end: each test boots the camp through Start, taps HUD
 * buttons or panel methods, lets the test server answer with JSON set through Server.SetResponse,
 * and then checks both what the client sent (Requests, Sent) and what the panels show. The
 * singletons Leaderboards, BattleJournal and Clans, the ServerTime offset and the cheat flags
 * outlive a single test in the "Engine" collection. So Start clears the leaderboard and journal
 * caches, Dispose resets Clans, and tests that change static flags or StartData put them back in
 * finally blocks. The last test exports bot configs into a temporary folder and reads the written
 * JSON back.
 */
using System;
using System.IO;
using System.Linq;
using SimpleJson;
using UnityEngine;
using Xunit;
using static Tests.ClansTests;
using static Tests.TestHost;

namespace Tests
{
    /// <summary>
    /// Leaderboards, public profile, friends, battle journal, account link and cheats from their
    /// handlers through the requests to the server stand-in; the dumped bot's cards coefficient.
    /// </summary>
    [Collection("Engine")]
    public class SocialTests : IDisposable
    {
        static UIManagerCamp Camp => UIManagerCamp.Instance;
        /// <summary>
        /// Looks a term up in the localization tables, so assertions compare against the same text
        /// the panels display.
        /// </summary>
        static string T(string term) => I2.Loc.ScriptLocalization.Get(term);

        /// <summary>
        /// Runs after every test, so clan state a test leaves in the Clans singleton never reaches
        /// the next test in the shared collection.
        /// </summary>
        public void Dispose() => Clans.Instance.Reset();

        /// <summary>
        /// Clears the leaderboard and journal caches before booting, so the first tap in each test
        /// makes its own request instead of reading a cache filled by an earlier test.
        /// </summary>
        static void Start()
        {
            Leaderboards.Instance.Reset();
            BattleJournal.Instance.Reset();
            ClansTests.Boot();
        }

        /// <summary>A dialog the camp holds and no UIManagerCamp field does, as a camp button reaches it.</summary>
        static P Panel<P>() where P : BasePanel => Camp.GetComponentInChildren<P>(true);

        /// <summary>
        /// Builds one leaderboard row: honor falls as the position rises, and dynamics cycles
        /// through -1, 0 and 1 by position mod 3. For example, position 4 gives honor 996 and
        /// dynamics 0; the name is "p" followed by the id.
        /// </summary>
        static string Row(int pos, string id, int clid = 0) =>
            $"{{\"position\":{pos},\"name\":\"p{id}\",\"level\":3,\"honor\":{1000 - pos},\"dynamics\":{pos % 3 - 1},\"profileId\":\"{id}\",\"clid\":{clid},\"clanIc\":2,\"clanNm\":\"Wolves\"}}";
        /// <summary>
        /// A page of n rows from position from, with profile id 2000 + position, where only
        /// position 1 is in clan 5. For example, Rows(1, 20) gives ids 2001 to 2020, and row 2001
        /// belongs to clan 5.
        /// </summary>
        static string Rows(int from, int n) => "[" + string.Join(",", Enumerable.Range(from, n).Select(i => Row(i, (2000 + i).ToString(), i == 1 ? 5 : 0))) + "]";

        [Fact]
        public void LeaderboardsAllAndFriendsPageAndRowsOpenProfileAndClan()
        {
            Start();
            var panel = Panel<LeaderboardsPanel>();
            Server.SetResponse("api/leaderboard/all", Rows(1, 20));
            TapHud("leaderboardsButton");
            // Twenty rows fill the page size that was asked for (limit=20), so the panel treats
            // the board as having more pages.
            Assert.True(RunUntil(() => panel.listView.DataSource.Count == 20));
            Assert.False(panel.getDataLabel.gameObject.activeSelf);
            // The scroll below asks for the page from skip 20, and this reply holds only three
            // rows.
            Server.SetResponse("api/leaderboard/all", Rows(21, 3));
            panel.listView.ScrollRect.onValueChanged.Invoke(Vector2.zero);
            Assert.True(RunUntil(() => panel.listView.DataSource.Count == 23));
            Assert.Equal(new[] { "?skip=0&limit=20", "?skip=20&limit=20" }, Requests("/api/leaderboard/all").Select(r => r.Query));
            panel.listView.ScrollRect.onValueChanged.Invoke(Vector2.zero); // the short page was the last
            // Gives any request the second scroll might have sent time to reach the server before
            // the count is checked.
            RunFor(0.2);
            Assert.Equal(2, Requests("/api/leaderboard/all").Count);
            Assert.False(panel.getDataLabel.gameObject.activeSelf);

            // The friends board is queried with the friend ids 101 and 102 joined by a comma,
            // which is URL-encoded as %2C.
            Server.SetResponse("api/leaderboard/friends", "[" + Row(1, "2101") + "," + Row(2, "2102") + "]");
            Click(panel.tabsControl.tabsNotActive[1].gameObject);
            Assert.True(RunUntil(() => panel.listView.DataSource.Count == 2));
            Assert.Equal("?skip=0&limit=20&ids=101%2C102", Requests("/api/leaderboard/friends")[0].Query);
            Assert.DoesNotContain(panel.listView.GetVisibleComponents()[0].GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text == "p2001" || t.text == "Wolves"); // none of the all tab's first row, nor a clan
            Click(panel.tabsControl.tabsNotActive[0].gameObject); // fresh: from the cache
            Assert.True(RunUntil(() => panel.listView.DataSource.Count == 23));
            // The all tab's request count is unchanged, because switching back within the refresh
            // time reuses the 23 cached rows.
            Assert.Equal(2, Requests("/api/leaderboard/all").Count);

            // The clanId of 5 makes the profile show its clan group. The first visible row is
            // p2001, so the profile is asked for with id=2001.
            Server.SetResponse("api/profile/public", "{\"characterName\":\"Ann\",\"levelCounter\":7,\"honor\":999,\"battleCount\":9,\"numOfWins\":4,\"characterId\":2,\"clanId\":5,\"clanNm\":\"Wolves\",\"clanIc\":2}");
            var profile = Camp.playerPublicProfilePanel;
            var first = panel.listView.GetVisibleComponents()[0];
            Click(first.gameObject);
            Assert.True(RunUntil(() => profile.playerName.text == "Ann"));
            Assert.Equal("?id=2001", Requests("/api/profile/public")[0].Query);
            Assert.Equal("7", profile.level.text);
            Assert.True(profile.clanGroup.activeSelf);
            Server.SetResponse("api/clans/get", "{\"clid\":5,\"name\":\"Wolves\",\"ico\":2,\"membCount\":3,\"isOpen\":true}");
            // The row's clan icon uses the clan id 5 that Row(1, ...) carries, sending clans/get
            // for that clan and opening the clan info panel.
            Click(first._clanImage.gameObject);
            Assert.True(Sent("clans/get", "clid=5"));
            Assert.True(Camp.clanInfoPanel.gameObject.activeSelf);
        }

        [Fact]
        public void LeaderboardsReopenedAfterTheirCacheLoadAgain()
        {
            Start();
            var panel = Panel<LeaderboardsPanel>();
            Server.SetResponse("api/leaderboard/all", Rows(1, 2));
            TapHud("leaderboardsButton");
            Assert.True(RunUntil(() => panel.listView.DataSource.Count == 2));
            // Hiding first means the next HUD tap reopens the panel, and that reopening is what
            // checks the age of the cache.
            Tap(panel, "Hide");
            ServerTime.Instance.offset += GameConfig.LeaderboardRefreshTime; // the 30 s cache runs out
            Server.SetResponse("api/leaderboard/all", Rows(1, 3));
            TapHud("leaderboardsButton");
            Assert.True(RunUntil(() => panel.listView.DataSource.Count == 3));
            // There are two requests in all: the reopened panel fetched again once the shifted
            // clock put the cache past GameConfig.LeaderboardRefreshTime.
            Assert.Equal(2, Requests("/api/leaderboard/all").Count);
        }

        [Fact]
        public void FriendsRowShowsTheFriendsWhoPlay()
        {
            Start();
            // The client sends the social ids 101 and 102, the same ones the friends leaderboard
            // used, and gets back one friend who plays.
            Server.SetResponse("api/profile/friends", "[{\"socialId\":\"101\",\"profileId\":\"2101\",\"name\":\"Mira\",\"level\":4,\"honor\":50}]");
            TapHud("friendsButton");
            Assert.True(RunUntil(() => Camp.friendList.items.Count == 1));
            Assert.Equal("?ids=101%2C102", Requests("/api/profile/friends")[0].Query);
            Assert.Equal("Mira", Camp.friendList.items[0].playerName.text);
            Server.SetResponse("api/profile/public", "{\"characterName\":\"Mira\",\"levelCounter\":4,\"clanId\":-1}");
            // Clicking the friend row opens the public profile by the friend's profileId (2101),
            // not by the socialId.
            Click(Camp.friendList.items[0]);
            Assert.True(Sent("profile/public", "id=2101"));
        }

        /// <summary>
        /// Builds one journal entry dated ago milliseconds before server time, with unixWhen in
        /// seconds. Every entry records 20 honor received and 50 lost, and only the defender's side
        /// carries a clan (5).
        /// </summary>
        static string Battle(string attacker, string defender, int attackerWon, long ago) =>
            $"{{\"attackingId\":\"{attacker}\",\"defendingId\":\"{defender}\",\"unixWhen\":{(ServerNow - ago) / 1000},\"goldStolen\":15,\"receivedHonor\":20,\"lostHonor\":50,\"isAttackingWon\":{attackerWon},\"isBot\":false,"
            + "\"attackingLevelAtm\":3,\"attackingHonorAtm\":30,\"attackingCards\":{\"101\":0,\"102\":1},\"attackingCharName\":\"a\",\"attackingVk\":\"101\",\"attackingCharacterId\":1,"
            + "\"defendingLevelAtm\":4,\"defendingHonorAtm\":80,\"defendingCards\":{\"103\":0},\"defendingCharName\":\"d\",\"defendingVk\":\"102\",\"defendingCharacterId\":2,\"defendingClid\":5}";

        [Fact]
        public void BattleJournalUnseenCountListsNewDefencesAnd404IsEmpty()
        {
            // StartData is shared by every test, so the original unseen reply is put back even if
            // booting throws.
            var unseen = StartData["api/journal/unseen"];
            StartData["api/journal/unseen"] = "{\"unseen\":2}"; // the camp asks for it when it opens
            try { Start(); } finally { StartData["api/journal/unseen"] = unseen; }
            Assert.True(RunUntil(() => Camp.unseenBattlesLabel.text == "2")); // on the journal's button

            // Seen from character 1001, this is one attack and three defences. Attackers 7 and 9
            // won and 8 lost, so the defences give -50, +20 and -50. With unseen at 2, only the
            // two newest defences are flagged new.
            Server.SetResponse("api/journal/list", "[" + Battle("1001", "7", 1, 60000) + "," + Battle("7", "1001", 1, 120000) + ","
                + Battle("8", "1001", 0, 180000) + "," + Battle("9", "1001", 1, 240000) + "]");
            var panel = Panel<BattleJournalPanel>();
            TapHud("journalButton");
            Assert.True(RunUntil(() => panel.info.activeSelf));
            var attacks = BattleJournal.Instance.journalAttack;
            var defences = BattleJournal.Instance.journalDefend;
            Assert.Single(attacks);
            Assert.Equal(new[] { true, true, false }, defences.Select(e => e.isNew));
            Assert.Equal(new[] { -50, 20, -50 }, defences.Select(e => e.honorChange)); // a defence lost gives up at most the honor held
            Assert.Equal(1, panel.listView.DataSource.Count); // the attack tab
            Click(panel.tabsControl.tabsNotActive[1].gameObject);
            Assert.Equal(3, panel.listView.DataSource.Count);
            var row = panel.listView.GetVisibleComponents()[0];
            Assert.True(row.ribbonNew.activeSelf);
            Assert.False(row.rightClanImage.gameObject.activeInHierarchy || row.rightClanName.gameObject.activeInHierarchy); // the attacker has no clan
            // Hiding the journal marks every defence as seen and sets the button's unseen count to
            // 0.
            Tap(panel, "Hide");
            Assert.Equal("0", Camp.unseenBattlesLabel.text);
            Assert.DoesNotContain(defences, e => e.isNew);

            // After a reset, a 404 from the list counts as an empty journal: the empty-journal
            // label shows, and the block panel stays closed.
            BattleJournal.Instance.Reset();
            Server.SetResponse("api/journal/list", "{\"code\":-1}", 404);
            TapHud("journalButton");
            Assert.True(RunUntil(() => panel.gettingInfoLabel.text == T("labelGettingJournalInfoEmpty")));
            Assert.Empty(BattleJournal.Instance.journalDefend);
            Assert.False(Camp.blockGamePanel.gameObject.activeSelf);
        }

        [Fact]
        public void LinkAccountCodeCountdownEnterCodeErrorsAndUnlink()
        {
            Start();
            var panel = Panel<LinkAccountPanel>();
            Server.SetResponse("api/account/link-data", "{}");
            // the options' link button opens the panel on the choice of link type
            LinkAccountPanel Open()
            {
                TapHud("optionsButton");
                Click(Panel<OptionsPanel>().btnLinkAccount);
                var link = Panel<LinkAccountPanel>();
                Assert.True(RunUntil(() => link.groupChoseLinkType.activeSelf));
                return link;
            }
            // Each case pairs an HTTP status and a reply code with the localized term the info
            // label must show afterwards.
            foreach (var (status, code, term) in new[] { (400, 968, "accountLinkErrorYourself"), (400, 983, "accountLinkErrorSamePlatform"),
                (400, 1, "accountLinkError"), (503, 0, "gameFeatureUnavailable") })
            {
                Server.SetResponse("api/account/link", "{\"code\":" + code + "}", status);
                Tap(Open().groupChoseLinkType.transform, "DisplayEnterCode");
                panel.enterCodeLabel.text = "Xy9Z";
                Click(panel.btnLinkCode);
                Assert.True(RunUntil(() => panel.infoLabel.gameObject.activeSelf && panel.infoLabel.text == T(term)), term);
                Tap(panel, "Hide");
            }
            // The typed code is lower-cased before it is sent, so Xy9Z goes out as code=xy9z.
            Assert.Equal("?code=xy9z", Requests("/api/account/link")[0].Query);
            // A successful link logs a restart and reloads the Camp scene, so the panels found
            // before it are replaced.
            Server.SetResponse("api/account/link", "{}");
            Tap(Open().groupChoseLinkType.transform, "DisplayEnterCode");
            panel.enterCodeLabel.text = "Xy9Z";
            Click(panel.btnLinkCode);
            Assert.True(RunUntil(() => UnityEngine.Debug.logged.Contains("Restart game")));
            Assert.True(RunUntil(() => ActiveScene == "Camp" && UIManagerCamp.Instance != null));

            // The panel is looked up again through Open because the restart built a new camp.
            panel = Open();
            // The expiry is 120 s past server time, in Unix seconds. The label shows the code
            // upper-cased, and the timer reads 120 s or up to two seconds less, depending on how
            // long the reply took.
            Server.SetResponse("api/account/link-code", "{\"theCode\":\"ab12c\",\"until\":" + (ServerNow / 1000 + 120) + "}");
            Tap(panel.groupChoseLinkType.transform, "GenerateLinkCode");
            Assert.True(RunUntil(() => panel.groupViewCode.activeSelf));
            Assert.Equal("AB12C", panel.viewCodeLabel.text);
            Assert.Contains(panel.viewCodeTimerLabel.text, new[] { 120, 119, 118 }.Select(t => GameHelper.TimeSpanToString(TimeSpan.FromSeconds(t))));
            ServerTime.Instance.offset += TimeSpan.FromMinutes(3); // the code runs out: its countdown closes the panel
            Assert.True(RunUntil(() => !panel.gameObject.activeSelf));
            // A 400 with code 234 on code generation is shown as accountLinked.
            Server.SetResponse("api/account/link-code", "{\"code\":234}", 400);
            Tap(Open().groupChoseLinkType.transform, "GenerateLinkCode");
            Assert.True(RunUntil(() => panel.infoLabel.text == T("accountLinked")));
            Assert.False(panel.btnLinkCode.isActiveAndEnabled); // already linked: no code to enter

            Server.SetResponse("api/account/unlink", "{}");
            // Clearing the log ensures the restart line checked below comes from the unlink and
            // not from the earlier link.
            UnityEngine.Debug.logged.Clear();
            Tap(Panel<CheatsPanel>(), "UnlinkDevice", cheat: true);
            Assert.True(Sent("account/unlink"));
            Assert.True(RunUntil(() => UnityEngine.Debug.logged.Contains("Restart game")));
        }

        [Fact]
        public void CheatsAddCurrenciesAndCardsSwitchesDropProfileAndBots()
        {
            Start();
            // Each switch is written as endpoint?parameter: the endpoint part gets a reply here,
            // and later that parameter must be sent as true.
            var switches = new[] { "inf-gold?enable", "inf-sapphires?enable", "inf-dust?enable", "inf-cards?enable", "exp-reward?disable", "content-lockdown?disable",
                "unlock-rune-slots?unlock", "always-win?enable", "always-wild-magic?enable", "never-wild-magic?disable" };
            foreach (var p in switches.Select(s => s.Split('?')[0]).Concat(new[] { "gold", "dust", "sapphires", "add-cards", "deactivate-bots", "drop-profile", "drop-tutorial" }))
                Server.SetResponse("api/cheats/" + p, "{}");
            var cheats = Panel<CheatsPanel>();
            // Set first, so the test can see that opening the cheats panel clears it.
            Cheats.IsMirrorFight = true;
            Click(Camp.cheatsButtonWeb, cheat: true);
            Assert.False(cheats.gameObject.activeSelf); // closes itself on show
            // There is only one CheatsPanel in the camp: opening it through the web cheats button
            // adds no second instance.
            Assert.Single(Camp.GetComponentsInChildren<CheatsPanel>(true));
            Assert.False(Cheats.IsMirrorFight);

            var money = PlayerCurrencyManager.Instance;
            money.SpendGold(500); // room in the silo
            double silo = money.siloGoldAmount, dust = money.Dust, sapphires = money.sapphiresAmount;
            cheats.goldValue.text = "100";
            Tap(cheats, "AddGold", cheat: true);
            Assert.Equal(0f, cheats.status.alpha); // its status fades in
            cheats.dustValue.text = "7";
            Tap(cheats, "AddDust", cheat: true);
            cheats.sapphiresValue.text = "5";
            Tap(cheats, "AddSapphires", cheat: true);
            Assert.True(Sent("cheats/sapphires", "amount=5"));
            Assert.Equal("?amount=100", Requests("/api/cheats/gold")[0].Query);
            Assert.Equal("?amount=7", Requests("/api/cheats/dust")[0].Query);
            // Each amount is both sent as a query and added to the local balance at once.
            Assert.Equal(silo + 100, money.siloGoldAmount);
            Assert.Equal(dust + 7, money.Dust);
            Assert.Equal(sapphires + 5, money.sapphiresAmount);

            // Picks the combobox entry whose text starts with card id 103. The add-cards body maps
            // that id to the typed count, giving {"103":2}.
            cheats.combobox.ListView.Select(cheats.combobox.ListView.DataSource.FindIndex(card => card.StartsWith("103 ")));
            cheats.inputFieldCardCount.text = "2";
            Tap(cheats, "AddCards", cheat: true);
            Assert.True(RunUntil(() => cheats.status.text == "> cards added!"));
            Assert.Equal("{\"103\":2}", Requests("/api/cheats/add-cards")[0].Body);
            Assert.Contains(MasterCard.Instance.collection, c => c.GetId() == 103);

            Tap(cheats.botsButtonsGroup.transform, "DeactivateAllBots", cheat: true);
            Assert.True(RunUntil(() => cheats.status.text == "> bots deactivated"));
            Tap(cheats.botsButtonsGroup.transform, "AddBotsFromFiles", cheat: true);
            Assert.Equal("> Error: not implemented", cheats.status.text);

            // Each setter must send its switch with parameter=true. The currency flags are cleared
            // in finally so infinite currencies don't reach later tests.
            Cheats.EnableInfinityGold(true);
            Cheats.EnableInfinitySapphires(true);
            Cheats.EnableInfinityDust(true);
            Cheats.EnableInfinityCards(true);
            Cheats.DisableExpReward(true);
            Cheats.DisableContentLockdown(true);
            Cheats.UnlockRunesSlots(true);
            Cheats.EnableAlwaysWin(true);
            Cheats.EnableWildMagicAlways(true);
            Cheats.DisableWildMagic(true);
            try
            {
                foreach (var p in switches)
                    Assert.True(Sent("cheats/" + p.Split('?')[0], p.Split('?')[1] + "=true"), p);
                // Silo and mine gold are summed, and the range allows a rise of at most 1 but no
                // drop after spending 500.
                double gold = money.siloGoldAmount + money.GetGoldMineGoldAmount();
                money.SpendGold(500);
                Assert.InRange(money.siloGoldAmount + money.GetGoldMineGoldAmount(), gold, gold + 1); // infinite gold
            }
            finally { Cheats.IsInfGold = Cheats.IsInfSapphires = Cheats.IsInfDust = Cheats.IsInfCards = false; }

            // With the tutorial disabled, the reset still sends drop-tutorial once, along with
            // drop-profile, and then restarts.
            GameConfig.IsTutorialEnabled = false;
            UnityEngine.Debug.logged.Clear();
            Tap(cheats, "ResetProfile", cheat: true);
            Assert.True(RunUntil(() => UnityEngine.Debug.logged.Contains("Restart game")));
            Assert.Single(Requests("/api/cheats/drop-profile"));
            Assert.Single(Requests("/api/cheats/drop-tutorial"));
        }

        /// <summary>The bot form's highest levels (1-10) are in the mine, silo and card tables; the dump takes them.</summary>
        [Fact]
        public void BotDumpWritesEachConfigWithItsOwnDecksCoefficient()
        {
            Start();
            var bots = Panel<CheatsPanelAddBot>();
            Tap(Panel<CheatsPanel>().botsButtonsGroup.transform, "addBotButton", cheat: true);
            // Collects the controls of the equipment page and of the deck page, so each page's
            // visibility can be checked as a whole.
            var equipment = bots.equipmentBox.Concat<Component>(bots.equipmentLevelInputs).Concat(bots.runesBox).ToArray();
            var deck = bots.cardBox.Concat<Component>(bots.cardLevelInputs).ToArray();
            Assert.True(equipment.All(c => c.gameObject.activeInHierarchy) && deck.All(c => !c.gameObject.activeInHierarchy)); // the switch starts off, on the equipment page
            // the tool's own lists: one weapon, shield and armour each
            foreach (var box in bots.equipmentBox)
                box.ListView.Select(0);
            bots.switchEquipDeck.IsOn = true; // the deck page: a card picked (the dump draws its own deck) and the first card's level
            Assert.True(deck.All(c => c.gameObject.activeInHierarchy) && equipment.All(c => !c.gameObject.activeInHierarchy));
            bots.cardBox[0].ListView.Select(0);
            // onEndEdit is raised by hand because assigning text to the input field alone doesn't
            // raise it. Level 10 with three bots should produce three files under Level_10.
            foreach (var (input, value) in new[] { (bots.levelInput, "10"), (bots.howMuchBotsInput, "3"), (bots.goldMineLevelInput, "10"), (bots.goldSiloLevelInput, "12"),
                (bots.cardLevelInputs[0], "10") })
            {
                input.text = value; // the silo's 12 is clamped to 10
                input.onEndEdit.Invoke(value);
            }
            var dir = Dump(bots);
            Assert.Equal("> bot config dump success", bots.cheatsPanel.status.text);
            var files = Directory.GetFiles(Path.Combine(dir, "ExportedBotsConfigs", "Level_10")).OrderBy(f => f).ToArray();
            Assert.Equal(3, files.Length);
            foreach (var file in files)
            {
                var bot = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(File.ReadAllText(file));
                var cards = bot.Get<JsonArray>("cards").Cast<JsonObject>().ToList();
                Assert.Equal(6, cards.Count);
                // This is the integer average of each card's levelWeight at its dumped level. For
                // example, weights 10, 12, 12, 14, 15 and 16 sum to 79, which gives 13.
                int average = cards.Sum(c => CardsDataStorage.Instance.GetById(c.Get<int>("cardId")).GetInfoByLevel(c.Get<int>("cardLevel")).levelWeight) / cards.Count;
                Assert.Equal(average, bot.Get<int>("cardsCoefficient")); // this deck's, not the previous one
                Assert.Equal(10, bot.Get<int>("levelCounter"));
                var camp = bot.Get<JsonObject>("base");
                Assert.Equal(new[] { 10, 153600, 10, 1152000 }, new[] { "goldMineLevel", "goldMineGold", "goldSiloLevel", "goldSiloGold" }.Select(k => camp.Get<int>(k)));
                // a level-10 bot's cards are drawn from their upper levels (5-9 by quality), up to the last (9, shown as 10)
                Assert.All(cards, c => Assert.InRange(c.Get<int>("cardLevel"), 5, 9));
            }
            // A second dump at level 1 goes into a fresh temporary folder, so only Level_1 files
            // are read.
            bots.levelInput.text = "1";
            bots.levelInput.onEndEdit.Invoke("1");
            foreach (var file in Directory.GetFiles(Path.Combine(Dump(bots), "ExportedBotsConfigs", "Level_1"))) // a level-1 bot's cards are at their first level (its cap)
                Assert.All(SimpleJson.SimpleJson.DeserializeObject<JsonObject>(File.ReadAllText(file)).Get<JsonArray>("cards").Cast<JsonObject>(), c => Assert.Equal(0, c.Get<int>("cardLevel")));
        }

        /// <summary>Taps the bot form's dump button in a folder standing for the Unity project; the folder the dump went to.</summary>
        static string Dump(CheatsPanelAddBot bots)
        {
            // Makes a unique temporary folder with a/Assets inside it and points the working
            // directory at a for the tap, restoring it in finally. The export is expected in dir,
            // the parent of that working directory.
            var dir = Path.Combine(Path.GetTempPath(), "botdump-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "a", "Assets"));
            var cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.Combine(dir, "a");
            try { Tap(bots, "DumpBotInfo"); }
            finally { Environment.CurrentDirectory = cwd; }
            return dir;
        }
    }
}
