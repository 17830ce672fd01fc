using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Stands in for the Battle scene's wiring that the engine stand-in cannot make up: the six spawn
    /// points per side (each with its attack point child) and the hand's card views.
    /// </summary>
    public class BattleSceneWiring : MonoBehaviour
    {
        void Awake()
        {
            var gc = FindObjectOfType<GameController>();
            gc.playerSpawnPoints = Points("P");
            gc.enemySpawnPoints = Points("E");
            // The scene's parent of unit views and texts (the stand-in takes a "...prefab..." field for an asset).
            gc.prefabsParent = new GameObject("prefabsParent");
            gc.playerCards = Enumerable.Range(0, 4).Select(i => { var go = new GameObject("card" + i); go.AddComponent<CanvasGroup>(); return go.AddComponent<GameCardControl>(); }).ToArray();
        }

        static Transform[] Points(string side)
        {
            return Enumerable.Range(0, 6).Select(i => { var t = new GameObject(side + i).transform; t.position = new Vector3(side == "P" ? -i : i, 0, 0); new GameObject("attack").transform.SetParent(t, false); return t; }).ToArray();
        }
    }

    [Collection("Engine")]
    public class BattleSceneTests
    {
        const string Opp = "{\"sysid\":2002,\"character\":{\"id\":0,\"equipment\":[]},\"cards\":[{\"id\":101,\"level\":0},{\"id\":102,\"level\":0},{\"id\":103,\"level\":0},{\"id\":104,\"level\":0},{\"id\":105,\"level\":1},{\"id\":106,\"level\":0},{\"id\":109,\"level\":0},{\"id\":102,\"level\":1}]}";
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
            var live = BattleRig.Play(BattleRig.Info(777, Opponent(0, 1, deck), Opponent(1, 2, deck)), BattleRig.Affordable);
            Assert.True(live.model.isGameOver);
            var replay = BattleRig.Play(BattleRig.Info(777, Opponent(0, 1, deck), Opponent(1, 2, deck)), null, live);
            Assert.Equal(live.Sync, replay.Sync);
            Assert.True(live.model.comboPlayerCards.Count > 0);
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
            SceneManager.RegisterScene(SceneType.Battle.ToString(), typeof(GameController), typeof(UIManager), typeof(BattleSceneWiring));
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
            menu.Show();
            TestHost.RunFor(0.1);
            return menu;
        }

        static GameController Gc { get { return UnityEngine.Object.FindObjectOfType<GameController>(); } }

        /// <summary>
        /// Follows a battle through the public events of the rules and the scene: the units spawned
        /// per side and slot, the player's turns (cards enabled) and the battle-over results.
        /// </summary>
        class Watch : IDisposable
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
            Menu().OnBtnSearch();
            Assert.True(TestHost.RunUntil(() => TestHost.ActiveScene == "Battle" && Gc != null), string.Join("\n", Debug.logged.Take(60)));
            var gc = Gc;
            gc.animCardPlayer.Play("Idle");
            return gc;
        }

        /// <summary>
        /// Plays to the end as a player would: some frames after the cards are enabled, taps the first
        /// card the character can pay for, or ends the turn.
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
                    if (i < 0) { gc.OnEndTurn(); return false; }
                    Input.touches = new[] { new Touch { position = new Vector2(100, 0) } };
                    gc.OnPointerDown(i);
                    Input.touches = new[] { new Touch { position = new Vector2(100, 20) } };
                    gc.OnPointerUp(i);
                }
                return false;
            }, 60), string.Join("\n", Debug.logged.Where(l => l.Contains("xception")).Take(20)));
        }

        [Fact]
        public void FindAnOpponentStartAndPlayABattleWithTheServer()
        {
            Boot();
            using (var watch = new Watch())
            {
                var gc = EnterBattle();
                Assert.Single(TestHost.Requests("/api/battle/find"));
                Assert.Single(TestHost.Requests("/api/battle/start"));
                Assert.NotNull(watch.playerCharacter);
                Assert.Equal(300, watch.enemyCharacter.hpMax);
                PlayToTheEnd(gc, watch);
                TestHost.RunFor(0.3);
                // Every finished round is sent (and the last one again at the end), every fifth is
                // also synced; the end goes to final-sync.
                int rounds = TestHost.Requests("/api/battle/round").Count - 1;
                Assert.True(rounds >= 5);
                Assert.Equal(rounds / 5, TestHost.Requests("/api/battle/sync").Count);
                var final = Assert.Single(TestHost.Requests("/api/battle/final-sync"));
                var body = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(final.Body);
                Assert.Equal(6, ((JsonArray)body["playerSpawnPoints"]).Count);
                Assert.Equal(!watch.playerCharacter.isDead && watch.enemyCharacter.isDead, (bool)body["playerWon"]);
            }
        }

        [Fact]
        public void FinishShowsTheResultAndGoesBackToCamp()
        {
            Boot();
            using (var watch = new Watch())
            {
                PlayToTheEnd(EnterBattle(), watch);
                TestHost.RunFor(0.3);
                var result = Assert.Single(watch.results);
                Assert.True(result.playerWon);
                Assert.Equal(12, result.honorValueChange);
                Assert.Equal(30, result.stolenGold);
                Assert.Equal(5, result.bonusGold);
                Assert.Equal("comn", result.chestType);
            }
            var dialog = UnityEngine.Object.FindObjectOfType<UIManager>().battleOverDialog;
            Assert.True(dialog.gameObject.activeSelf);
            Assert.Equal("+12", dialog.honor.text);
            Assert.Equal("+30", dialog.gold.text);
            Assert.Equal(12, PlayerProfile.Instance.honor);
            dialog.ToCamp();
            Assert.True(TestHost.RunUntil(() => TestHost.ActiveScene == "Camp"));
        }

        [Fact]
        public void ReplayEndsTheSameWithNoRequest()
        {
            Boot();
            using (var watch = new Watch())
            {
                var gc = EnterBattle();
                PlayToTheEnd(gc, watch);
                TestHost.RunFor(0.3);
                string liveEnd = watch.State;
                int requests = TestHost.Server.Requests.Count(r => r.Path.StartsWith("/api/battle"));
                UnityEngine.Object.FindObjectOfType<UIManager>().battleOverDialog.onBtnWatchReplay();
                gc.animCardPlayer.Play("Idle");
                Assert.True(TestHost.RunUntil(() => watch.results.Count > 1, 60));
                TestHost.RunFor(0.3);
                Assert.Equal(2, watch.results.Count);
                Assert.Same(watch.results[0], watch.results[1]);
                Assert.Equal(liveEnd, watch.State);
                Assert.Equal(requests, TestHost.Server.Requests.Count(r => r.Path.StartsWith("/api/battle")));
            }
        }

        // Fault 7: cancelling a replay raises the battle-over events once, not again on the next tick.
        [Fact]
        public void CancelledReplayEndsOnce()
        {
            Boot();
            using (var watch = new Watch())
            {
                var gc = EnterBattle();
                PlayToTheEnd(gc, watch);
                TestHost.RunFor(0.3);
                var ui = UnityEngine.Object.FindObjectOfType<UIManager>();
                ui.battleOverDialog.onBtnWatchReplay();
                gc.animCardPlayer.Play("Idle");
                TestHost.RunFor(0.2);
                ui.OnBtnCancelReplay();
                TestHost.RunFor(0.3);
                Assert.Equal(2, watch.results.Count);
            }
        }

        [Fact]
        public void SearchWithNoOpponentShowsItsLabel()
        {
            var server = Boot();
            server.SetResponse("api/battle/find", "{\"code\":-1}", 404);
            var menu = Menu();
            menu.OnBtnSearch();
            Assert.True(TestHost.RunUntil(() => menu.status.text == I2.Loc.ScriptLocalization.Get("labelNoEnemy")));
            Assert.True(menu.searchButton.interactable);
            Assert.Equal("Camp", TestHost.ActiveScene);
            Assert.Empty(TestHost.Requests("/api/battle/start"));
            menu.Hide();
        }

        // Fault 8: a card dragged down and released over nothing goes back to the hand.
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
            var card = gc.playerCards[0].transform;
            var home = card.position = new Vector3(3, -2, 0);
            Input.touches = new[] { new Touch { position = new Vector2(100, 300) } };
            gc.OnPointerDown(0);
            TestHost.RunFor(0.05);
            Input.touches = new[] { new Touch { position = new Vector2(100, 100) } };
            Input.mousePosition = new Vector3(5000, 5000, 0);
            gc.OnPointerUp(0);
            Assert.Null(gc.CardTransform);
            Assert.Equal(home, card.position);
        }

        // Fault 9: a text made when the pool is full is claimed, so the next one is another text.
        [Fact]
        public void FullTextPoolGrowsByDistinctTexts()
        {
            EngineLoop.Reset();
            var pool = new GameObject("pool").AddComponent<PrefabsPool>();
            pool.LoadTextPool(pool.transform);
            var texts = Enumerable.Range(0, 7).Select(i => pool.GetText(i.ToString(), Color.white, pool.transform)).ToList();
            Assert.Equal(7, texts.Distinct().Count());
        }

        // Fault 10: the projectile flies for the Hit-StartBullet time scaled by timeScale, like the moves.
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

        // Fault 26: the equipment tool's status starts transparent and then fades in.
        [Fact]
        public void EquipmentToolStatusFadesIn()
        {
            EngineLoop.Reset();
            var tool = new GameObject("tool").AddComponent<Tools.EquipmentParser>();
            tool.DumpPositions();
            Assert.Equal("error", tool.statusLabel.text);
            Assert.Equal(0f, tool.statusLabel.alpha);
            EngineLoop.Step(20);
            Assert.True(tool.statusLabel.alpha > 0.5f);
        }

        [Fact]
        public void MirrorFightUsesTheOwnDeckWithNoServer()
        {
            Boot();
            Cheats.IsMirrorFight = true;
            try
            {
                using (var watch = new Watch())
                {
                    new GameObject("inBattle").AddComponent<InBattlePanel>().Show();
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
