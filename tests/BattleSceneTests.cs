using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using static Tests.TestHost;

namespace Tests
{
    [Collection("Engine")]
    public class BattleSceneTests
    {
        // The opponent's character comes with no item list ("equipment" absent), which the parser allows.
        const string Opp = "{\"sysid\":2002,\"character\":{\"id\":0},\"cards\":[{\"id\":101,\"level\":0},{\"id\":102,\"level\":0},{\"id\":103,\"level\":0},{\"id\":104,\"level\":0},{\"id\":105,\"level\":1},{\"id\":106,\"level\":0},{\"id\":109,\"level\":0},{\"id\":102,\"level\":1}]}";
        const string Config = "{\"maxRounds\":3,\"maxSpawnPoints\":6,\"sudden_death\":{\"name\":\"SuddenDeath\",\"uid\":-100,\"lifetime\":-1,\"type\":\"SuddenDeath\",\"damage\":40,\"damageMultiplier\":2}}";
        const string Final = "{\"isAttackingWon\":true,\"noWinner\":false,\"receivedHonor\":12,\"stolenGold\":30,\"stolenGoldB\":5,\"gotChest\":\"comn\",\"stashed\":0}";

        static BattleUserInfo Opponent(int characterId, int sysId, params int[] cardIds)
        {
            var cards = new JsonArray();
            foreach (int id in cardIds) cards.Add(new JsonObject { { "id", id }, { "level", 0 } });
            var json = new JsonObject { { "sysid", sysId }, { "cards", cards }, { "character", new JsonObject { { "id", characterId }, { "equipment", new JsonArray() } } } };
            return BattleDataParser.ParseUserInfo(json);
        }

        [Fact]
        public void RulesRunABattleOnTheShippedBalance()
        {
            EngineLoop.Reset();
            BalanceLoader.Load();
            int[] deck = { 101, 102, 103, 104, 105, 106, 107, 108, 109 };
            // Each cast of the area spells (heal 103, poison 105): how many of its targets
            // stood on the caster's side and on the other, and the change of their hp once it acted.
            var casts = new List<(int card, int own, int other, double hp)>();
            var aimed = new Dictionary<UnitModel, (UnitModel[] targets, double hp)>();
            Action<BattleModel, int> onTick = (m, tick) =>
            {
                foreach (var c in new[] { Player.GetCharacter(m, PlayerSide.Player), Player.GetCharacter(m, PlayerSide.Enemy) }.Where(c => c != null))
                {
                    int card = c.specialActionUID / 100;
                    (UnitModel[] targets, double hp) aim;
                    if (c.isSpecialAttack && c.targets != null && (card == 103 || card == 105) && !aimed.ContainsKey(c))
                        aimed[c] = (c.targets, c.targets.Sum(t => t.hp));
                    else if (c.targets == null && aimed.TryGetValue(c, out aim))
                    {
                        int own = aim.targets.Count(t => t.side == c.side);
                        casts.Add((card, own, aim.targets.Length - own, aim.targets.Sum(t => t.hp) - aim.hp));
                        aimed.Remove(c);
                    }
                }
            };
            var combos = new List<string>();
            SharedGameController.PlayComboEffectOnUnit onCombo = (from, to, combo, fx) => combos.Add(combo.name);
            SharedGameController.OnPlayComboEffect += onCombo;
            BattleRig.Run live;
            try { live = BattleRig.Play(BattleRig.Info(2, Opponent(0, 1, deck), Opponent(1, 2, deck)), BattleRig.Affordable, null, 60, onTick); }
            finally { SharedGameController.OnPlayComboEffect -= onCombo; }
            Assert.True(live.model.isGameOver);
            var replay = BattleRig.Play(BattleRig.Info(2, Opponent(0, 1, deck), Opponent(1, 2, deck)), null, live);
            Assert.Equal(live.Sync, replay.Sync);
            Assert.True(live.model.comboPlayerCards.Count > 0);
            // every listed combo acts; the heal raises hp on its own side, the poison lowers it on the other
            Assert.Equal(BattleHelper.GetAllCombos().Select(c => c.name).OrderBy(n => n), combos.Distinct().OrderBy(n => n));
            Assert.All(casts, c => Assert.Equal(0, c.card == 103 ? c.other : c.own));
            Assert.Contains(casts, c => c.card == 103 && c.hp > 0);
            Assert.Contains(casts, c => c.card == 105 && c.hp < 0);
        }

        // ---- the Battle scene on the engine and server stand-ins ----

        static GameServer.StubServer Boot()
        {
            // A character past the tutorial whose active deck holds eight cards (a battle draws from index 3 on).
            string character = TestHost.StartData["api/character"];
            var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(character);
            var cards = new JsonArray();
            foreach (int id in new[] { 101, 102, 103, 104, 105, 106, 108, 109 })
                cards.Add(new JsonObject { { "cardId", id }, { "cardLevel", 0 }, { "consumables", 2 }, { "isInDeck", new JsonArray { 0L, 1L, 2L } } });
            json["cards"] = cards;
            json["tutorialStage"] = 8L; // all tutorials done
            GameServer.StubServer server;
            TestHost.StartData["api/character"] = json.ToString();
            var added = new Dictionary<string, string> { ["api/workshop/info"] = "{\"levelCounter\":1,\"upgradeStartTimestamp\":null,\"items\":[]}", ["api/runes/list"] = "{\"runes\":[]}", ["api/runes/slots"] = "{\"openedSlots\":1}" }
                .Where(kv => !TestHost.StartData.ContainsKey(kv.Key)).ToList();
            foreach (var kv in added) TestHost.StartData[kv.Key] = kv.Value;
            try { server = TestHost.Start(); }
            finally { TestHost.StartData["api/character"] = character; foreach (var kv in added) TestHost.StartData.Remove(kv.Key); }
            server.SetResponse("api/battle/find", "{\"opponentHonorAmount\":40,\"opponentCharacterLevel\":3,\"opponentName\":\"Bob\",\"opponentVkId\":\"vk2\",\"_profileId\":\"p2\",\"isBot\":true}");
            server.SetResponse("api/battle/start", "{\"startTs\":" + TestHost.ServerNow + ",\"randomSeed\":4242,\"bobSeed\":99,\"opponent\":" + Opp + ",\"config\":" + Config + "}");
            server.SetResponse("api/battle/round", "{}");
            server.SetResponse("api/battle/sync", "{}");
            server.SetResponse("api/battle/final-sync", Final);
            return server;
        }

        /// <summary>The portal menu of the camp, shown.</summary>
        static MagicMirrorMenu Menu()
        {
            var menu = UIManagerCamp.Instance.magicMirror;
            UnityEngine.Object.FindObjectOfType<Gameplay.Camp.PortalBuilding>().OnPointerClick(null);
            TestHost.RunFor(0.1);
            return menu;
        }

        static GameController Gc { get { return UnityEngine.Object.FindObjectOfType<GameController>(); } }

        /// <summary>
        /// Follows a battle through the public events of the rules and the scene: the units spawned
        /// per side and slot, the player's turns (cards enabled) and the battle-over results.
        /// </summary>
        public class Watch : IDisposable
        {
            public readonly Dictionary<(PlayerSide, int), UnitModel> units = new Dictionary<(PlayerSide, int), UnitModel>();
            public readonly List<BattleResultInfo> results = new List<BattleResultInfo>();
            public UnitModel playerCharacter, enemyCharacter;
            public int turns;

            public Watch()
            {
                SharedGameController.OnSpawnUnit += Spawn;
                SharedGameController.OnRemoveUnit += Remove;
                SharedGameController.OnEnablePlayerCardEvent += Enable;
                GameController.OnBattleOverEvent += results.Add;
            }

            public void Dispose()
            {
                SharedGameController.OnSpawnUnit -= Spawn;
                SharedGameController.OnRemoveUnit -= Remove;
                SharedGameController.OnEnablePlayerCardEvent -= Enable;
                GameController.OnBattleOverEvent -= results.Add;
            }

            void Spawn(UnitModel u, string prefab)
            {
                units[(u.side, u.slotId)] = u;
                if (u.slotId == 0) { if (u.side == PlayerSide.Player) playerCharacter = u; else enemyCharacter = u; }
            }

            void Remove(UnitModel u) { UnitModel x; if (units.TryGetValue((u.side, u.slotId), out x) && x == u) units.Remove((u.side, u.slotId)); }

            void Enable(bool on) { if (on) turns++; }

            /// <summary>hp/mp of every unit on the field and of both characters.</summary>
            public string State { get { return string.Join(";", units.OrderBy(k => k.Key).Select(kv => kv.Key + ":" + kv.Value.hp + "/" + kv.Value.mp)) + "|" + playerCharacter.hp + "|" + enemyCharacter.hp; } }
        }

        /// <summary>Search from the portal menu and wait for the Battle scene; then let the deck intro end.</summary>
        static GameController EnterBattle()
        {
            Click(Menu().searchButton);
            Assert.True(TestHost.RunUntil(() => TestHost.ActiveScene == "Battle" && Gc != null), string.Join("\n", Debug.logged.Take(60)));
            var gc = Gc;
            var ui = UnityEngine.Object.FindObjectOfType<UIManager>();
            Assert.False(ui.battleOverDialog.gameObject.activeSelf || ui.waitPanel.activeSelf || gc._discardHighlight.activeSelf
                || ui.cancelReplayButton.activeSelf || ui.suddenDeathAnimation.activeSelf); // hidden until needed
            gc.animCardPlayer.Play("Idle");
            return gc;
        }

        /// <summary>
        /// Plays to the end as a player would: some frames after the cards are enabled, taps the first
        /// card the character can pay for, or lets the round's timeout end the turn.
        /// </summary>
        static void PlayToTheEnd(GameController gc, Watch watch)
        {
            int handled = 0, wait = 0;
            Assert.True(TestHost.RunUntil(() =>
            {
                if (watch.results.Count > 0) return true;
                if (watch.turns > handled && ++wait > 40)
                {
                    handled = watch.turns; wait = 0;
                    int i = Enumerable.Range(0, 3).FirstOrDefault(k => gc.playerCards[k].Manacost <= watch.playerCharacter.mp, -1);
                    if (i < 0) return false; // the round's timeout passes the turn
                    Input.touches = new[] { new Touch { position = new Vector2(100, 0) } };
                    Press(gc, i);
                    Input.touches = new[] { new Touch { position = new Vector2(100, 20) } };
                    Release(gc, i);
                }
                return false;
            }, 180), string.Join("\n", Debug.logged.Where(l => l.Contains("xception")).Take(20)));
        }

        /// <summary>
        /// One battle searched from the portal menu and played to its end, shared by the tests that
        /// need a finished battle: a replay ends as it did, with the same result and no request.
        /// </summary>
        public class FinishedBattle : IDisposable
        {
            public readonly GameController gc;
            public readonly Watch watch;
            /// <summary>What the live battle ended with: the results raised, the field, the winner.</summary>
            public readonly List<BattleResultInfo> liveResults;
            public readonly string liveEnd;
            public readonly bool playerWon;

            public FinishedBattle()
            {
                Boot();
                watch = new Watch();
                gc = EnterBattle();
                PlayToTheEnd(gc, watch);
                TestHost.RunFor(0.3);
                liveResults = watch.results.ToList();
                liveEnd = watch.State;
                playerWon = !watch.playerCharacter.isDead && watch.enemyCharacter.isDead;
            }

            public void Dispose() { watch.Dispose(); }
        }

        /// <summary>Runs the test that leaves the shared battle for the camp last.</summary>
        public class LeavingLast : ITestCaseOrderer
        {
            public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
            {
                return testCases.OrderBy(t => t.TestMethod.Method.Name == nameof(OnFinishedBattle.FinishShowsTheResultAndGoesBackToCamp));
            }
        }

        [Collection("Engine")]
        [TestCaseOrderer("Tests.BattleSceneTests+LeavingLast", "Tests")]
        public class OnFinishedBattle : IClassFixture<FinishedBattle>
        {
            readonly FinishedBattle battle;

            public OnFinishedBattle(FinishedBattle battle) { this.battle = battle; }

            [Fact]
            public void FindAnOpponentStartAndPlayABattleWithTheServer()
            {
                Assert.Single(TestHost.Requests("/api/battle/find"));
                Assert.Single(TestHost.Requests("/api/battle/start"));
                Assert.Equal(300, battle.watch.enemyCharacter.hpMax);
                // Every finished round is sent (and the last one again at the end), every fifth is
                // also synced; the end goes to final-sync.
                int rounds = TestHost.Requests("/api/battle/round").Count - 1;
                Assert.True(rounds >= 5);
                Assert.Equal(rounds / 5, TestHost.Requests("/api/battle/sync").Count);
                var final = Assert.Single(TestHost.Requests("/api/battle/final-sync"));
                var body = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(final.Body);
                Assert.Equal(6, ((JsonArray)body["playerSpawnPoints"]).Count);
                Assert.Equal(battle.playerWon, (bool)body["playerWon"]);
            }

            [Fact]
            public void FinishShowsTheResultAndGoesBackToCamp()
            {
                var result = Assert.Single(battle.liveResults);
                Assert.True(result.playerWon);
                Assert.Equal(12, result.honorValueChange);
                Assert.Equal(30, result.stolenGold);
                Assert.Equal(5, result.bonusGold);
                Assert.Equal("comn", result.chestType);
                var dialog = UnityEngine.Object.FindObjectOfType<UIManager>().battleOverDialog;
                Assert.True(dialog.gameObject.activeSelf);
                Assert.Equal("+12", dialog.honor.text);
                Assert.Equal("+30", dialog.gold.text);
                Assert.False(dialog.chestAlert.activeSelf); // no chest waits in the stash
                Assert.Equal(I2.Loc.ScriptLocalization.Get("alertNoFreeChestSlot"), dialog.chestAlert.GetComponentInChildren<TMPro.TMP_Text>(true)?.text); // the alert holds its text for when one does
                Assert.False(dialog.chestMagicAnimation.activeSelf || dialog.battleChestObject.activeSelf); // only the common chest shows
                Assert.Equal(12, PlayerProfile.Instance.honor);
                TestHost.Server.SetResponse("api/chests/info", "{\"cardsChestListing\":[{\"id\":5,\"chestType\":\"comn\",\"beginDecryptTs\":null}]}");
                TestHost.Tap(dialog, "toCampButton");
                Assert.True(TestHost.RunUntil(() => TestHost.ActiveScene == "Camp"));
                Assert.True(TestHost.RunUntil(() => MasterCard.Instance.chestsSlots[0].chest?.chestType == "comn")); // the won chest, from the listing
            }

            [Fact]
            public void ReplayEndsTheSameWithNoRequest()
            {
                var watch = battle.watch;
                int seen = watch.results.Count;
                int requests = TestHost.Server.Requests.Count(r => r.Path.StartsWith("/api/battle"));
                watch.units.Clear(); // the replay spawns its own units
                TestHost.Tap(UnityEngine.Object.FindObjectOfType<UIManager>().battleOverDialog, "replayButton");
                battle.gc.animCardPlayer.Play("Idle");
                Assert.True(TestHost.RunUntil(() => watch.results.Count > seen, 60));
                TestHost.RunFor(0.3);
                Assert.False(UnityEngine.Object.FindObjectOfType<UIManager>().cancelReplayButton.activeSelf); // a replay that ended by itself has nothing to cancel
                Assert.Equal(seen + 1, watch.results.Count);
                Assert.Same(battle.liveResults[0], watch.results[seen]);
                Assert.Equal(battle.liveEnd, watch.State);
                Assert.Equal(requests, TestHost.Server.Requests.Count(r => r.Path.StartsWith("/api/battle")));
            }

            // Cancelling a replay raises the battle-over events once, not again on the next tick.
            [Fact]
            public void CancelledReplayEndsOnce()
            {
                int seen = battle.watch.results.Count;
                var ui = UnityEngine.Object.FindObjectOfType<UIManager>();
                TestHost.Tap(ui.battleOverDialog, "replayButton");
                battle.gc.animCardPlayer.Play("Idle");
                EngineLoop.Step(10);
                Click(ui.cancelReplayButton);
                TestHost.RunFor(0.3);
                Assert.Equal(seen + 1, battle.watch.results.Count);
            }
        }

        [Fact]
        public void SearchWithNoOpponentShowsItsLabel()
        {
            var server = Boot();
            server.SetResponse("api/battle/find", "{\"code\":-1}", 404);
            var menu = Menu();
            MasterCard.Instance.PutChestInStash(new ChestInfo("comn"));
            Click(menu.searchButton);
            Assert.Null(MasterCard.Instance.chestInStash); // searching throws away any stashed chest
            var panel = UIManagerCamp.Instance.GetComponentInChildren<InBattlePanel>();
            Assert.True(TestHost.RunUntil(() => panel.statusLabel.text == I2.Loc.ScriptLocalization.Get("labelNoEnemy")));
            Assert.Equal("Camp", TestHost.ActiveScene);
            Assert.Empty(TestHost.Requests("/api/battle/start"));
            Click(panel.closeButton); // the player leaves the panel
            Assert.False(panel.gameObject.activeSelf);
            Click(menu.portalCloseButton);
        }

        // A card dragged down and released over nothing goes back to the hand. The round then passes by its timeout;
        // a server error on its request blocks the battle behind the battle's text and its restart.
        [Fact]
        public void CardReleasedOverNothingIsPutBack()
        {
            Boot();
            GameController gc;
            using (var watch = new Watch())
            {
                gc = EnterBattle();
                Assert.True(TestHost.RunUntil(() => watch.turns > 0, 20));
            }
            Assert.Equal("Your turn", UnityEngine.Object.FindObjectOfType<UIManager>().battleText.text);
            Assert.False(gc.tutorialButton.activeInHierarchy); // outside the tutorial no button ends the turn: the round's timeout does
            var card = gc.playerCards[0].transform;
            var home = card.position = new Vector3(3, -2, 0);
            Input.touches = new[] { new Touch { position = new Vector2(100, 300) } };
            Press(gc, 0);
            TestHost.RunFor(0.05);
            Input.touches = new[] { new Touch { position = new Vector2(100, 100) } };
            Input.mousePosition = new Vector3(5000, 5000, 0);
            Release(gc, 0);
            Assert.Null(gc.CardTransform);
            Assert.Equal(home, card.position);
            TestHost.Server.SetResponse("api/battle/round", "{}", 500);
            var block = UnityEngine.Object.FindObjectOfType<UIManagerBase>().blockGamePanel;
            Assert.True(TestHost.RunUntil(() => block.gameObject.activeSelf, 30));
            Assert.Equal(I2.Loc.ScriptLocalization.Get("gameErrorBattle"), block.labelInfo.text);
            Click(block.buttonClose.button);
            Assert.True(TestHost.RunUntil(() => TestHost.ActiveScene == SceneType.SceneLoader.ToString()));
        }

        // A text made when the pool is full is claimed, so the next one is another text.
        [Fact]
        public void FullTextPoolGrowsByDistinctTexts()
        {
            EngineLoop.Reset();
            var pool = new GameObject("pool").AddComponent<PrefabsPool>();
            pool.LoadTextPool(pool.transform);
            var texts = Enumerable.Range(0, 7).Select(i => pool.GetText(i.ToString(), Color.white, pool.transform)).ToList();
            Assert.Equal(7, texts.Distinct().Count());
        }

        // The projectile flies for the Hit-StartBullet time scaled by timeScale, like the moves.
        [Fact]
        public void BulletFlightFollowsTheAnimationSpeed()
        {
            EngineLoop.Reset();
            var go = new GameObject("archer");
            var skeleton = go.AddComponent<Spine.Unity.SkeletonAnimation>();
            skeleton.skeletonJSON = new TextAsset("{\"animations\":{\"Attack\":{\"events\":[{\"time\":0.2,\"name\":\"StartBullet\"},{\"time\":0.8,\"name\":\"Hit\"}]}}}");
            skeleton.timeScale = 2f;
            var view = go.AddComponent<ArcherView>();
            EngineLoop.Step();
            Assert.Equal(0.3f, view.BulletFlight, 3);
        }

        [Fact]
        public void MirrorFightUsesTheOwnDeckWithNoServer()
        {
            Boot();
            UIManagerCamp.Instance.mirrorFightButtonWeb.GetComponent<UIWidgets.Switch>().IsOn = true; // the cheats' switch
            try
            {
                using (var watch = new Watch())
                {
                    Click(Menu().searchButton);
                    Assert.True(TestHost.RunUntil(() => TestHost.ActiveScene == "Battle" && Gc != null, 20));
                    var gc = Gc;
                    gc.animCardPlayer.Play("Idle");
                    Assert.Equal(watch.playerCharacter.animationName, watch.enemyCharacter.animationName);
                    Assert.Equal(watch.playerCharacter.hpMax, watch.enemyCharacter.hpMax);
                    PlayToTheEnd(gc, watch);
                    TestHost.RunFor(0.2);
                    Assert.Empty(TestHost.Server.Requests.Where(r => r.Path.StartsWith("/api/battle")));
                    var result = Assert.Single(watch.results);
                    Assert.Equal(!watch.playerCharacter.isDead && watch.enemyCharacter.isDead, result.playerWon);
                    Assert.Null(result.chestType);
                }
            }
            finally { Cheats.IsMirrorFight = false; }
        }
    }

    /// <summary>A unit view that shows its projectile flight time.</summary>
    public class ArcherView : UnitViewSpine
    {
        public float BulletFlight { get { return bulletMoveDuration; } }
    }
}
