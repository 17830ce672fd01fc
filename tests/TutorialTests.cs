using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.TestHost;

namespace Tests
{
    /// <summary>
    /// The tutorial groups in the camp and the battle: the first group (the deck steps in CardsPanel) with
    /// its hint and save, the hint's arrow, saving once, the shop and workshop groups, the gold mine group, the tutorial
    /// battles with the chest groups after them, and no tutorial while it is switched off. The character holds cards
    /// 101-106 in decks 0 and 1 and card 108 outside them.
    /// </summary>
    [Collection("Engine")]
    public class TutorialTests
    {
        static TutorialManager Tutor => TutorialManager.Instance;

        const string Cards = "[{\"cardId\":101,\"cardLevel\":0,\"consumables\":5,\"isInDeck\":[0,1]},"
            + "{\"cardId\":102,\"cardLevel\":0,\"consumables\":5,\"isInDeck\":[0,1]},{\"cardId\":103,\"cardLevel\":0,\"consumables\":1,\"isInDeck\":[0,1]},"
            + "{\"cardId\":104,\"cardLevel\":0,\"consumables\":1,\"isInDeck\":[0,1]},{\"cardId\":105,\"cardLevel\":0,\"consumables\":1,\"isInDeck\":[0,1]},"
            + "{\"cardId\":106,\"cardLevel\":0,\"consumables\":1,\"isInDeck\":[0,1]},{\"cardId\":108,\"cardLevel\":0,\"consumables\":1,\"isInDeck\":[]}]";

        /// <summary>Starts at the camp with the tutorial on and the given number of tutorial groups saved.</summary>
        static void Boot(int tutorialStage, bool enabled = true, string items = null)
        {
            string character = StartData["api/character"];
            int at = character.IndexOf("\"cards\":");
            StartData["api/character"] = character.Substring(0, at) + "\"tutorialStage\":" + tutorialStage + ",\"cards\":" + Cards + "}";
            GameConfig.IsTutorialEnabled = enabled;
            try { if (items == null) ItemsTests.Start(); else ItemsTests.Start(items); }
            finally { StartData["api/character"] = character; }
            foreach (var path in new[] { "character/tutorial", "cards/upgrade", "cards/swap", "cards/switch-deck", "gold-mine/move-to-silo" })
                Server.SetResponse("api/" + path, "{}");
        }

        /// <summary>The camp's button that is the target of the step.</summary>
        static GameObject TargetOf(TutorialStep step) =>
            UIManagerCamp.Instance.GetComponentsInChildren<TutorialStepUI>(true).First(t => t.steps.Any(s => s.tutorialStep == step)).gameObject;

        /// <summary>Whether the tile shows the card: its icon is the card's sprite.</summary>
        static bool Shows(CardControl tile, int cardId) =>
            tile.icon.overrideSprite == Resources.Load<Sprite>(CardsDataStorage.Instance.GetById(cardId).sprite);

        static void StepIs(TutorialStep step)
        {
            Assert.True(RunUntil(() => Tutor.activeTutorialStep == step), "step " + Tutor.activeTutorialStep + ", expected " + step);
            Assert.True(RunUntil(() => Tutor.hint.gameObject.activeSelf));
            Assert.Equal(I2.Loc.ScriptLocalization.Get("tutorial/" + step), Tutor.hint.label.text);
        }

        [Fact]
        public void NewPlayersFirstGroupRunsThroughTheDeckStepsAndIsSaved()
        {
            Boot(0);
            Assert.True(RunUntil(() => Tutor.activeTutorialGroup == TutorialGroup.masterCard));
            Assert.True(Tutor.IsTutorialActive());

            // the HUD button opening the deck panel points the hint at itself
            var panel = UIManagerCamp.Instance.masterCardPanel;
            StepIs(TutorialStep.masterCardIntro);
            Assert.True(Tutor.hint.arrows[(int)TutorialHintArrow.BotCenter].activeSelf);
            Click(TargetOf(TutorialStep.masterCardIntro));
            StepIs(TutorialStep.selectCard);
            Assert.False(panel.scrollView.enabled);

            CardControl Deck(int id) => panel.deckControls.First(c => Shows(c, id));
            CardControl Collection(int id) => UnityEngine.Object.FindObjectsOfType<CardControl>().First(c => !c.isDeckControl && Shows(c, id));
            Click(Deck(102).border.gameObject);
            StepIs(TutorialStep.showCardUpgrade);
            Click(Deck(102).buttons[0]); // opens the card's info
            Assert.True(UIManagerCamp.Instance.cardInfoPanel.gameObject.activeSelf);
            Tap(UIManagerCamp.Instance.cardInfoPanel, "Hide");
            StepIs(TutorialStep.selectCardSwap);
            Click(Collection(108).border.gameObject);
            StepIs(TutorialStep.showDeck);
            Click(Collection(108).buttons[0]);
            StepIs(TutorialStep.replaceCard);
            Click(Deck(101).buttons[0]);

            StepIs(TutorialStep.selectDeckOne);
            Click(TargetOf(TutorialStep.selectDeckOne));
            // saved with the card upgrade and swap the tutorial made locally
            Assert.True(RunUntil(() => Requests("/api/character/tutorial").Count == 1));
            Assert.Equal("?group=masterCard", Requests("/api/character/tutorial")[0].Query);
            Assert.True(RunUntil(() => Requests("/api/cards/upgrade").Count == 1 && Requests("/api/cards/swap").Count == 1));
            Assert.Equal(1, PlayerProfile.Instance.tutorialStage);
            Assert.True(RunUntil(() => Tutor.activeTutorialGroup == TutorialGroup.none && !Tutor.hint.gameObject.activeSelf));

            // the next group starts once no dialog is open
            Tap(panel, "Hide");
            Assert.True(RunUntil(() => Tutor.activeTutorialGroup == TutorialGroup.battle));
            Assert.Equal(TutorialStep.openPortal, Tutor.activeTutorialStep);
            Assert.True(Tutor.firstTutorBattle);
            Assert.Single(Requests("/api/character/tutorial"));
        }

        [Fact]
        public void HintArrowTipIsTakenFromTheResizedBox()
        {
            Boot(0);
            Assert.True(RunUntil(() => Tutor.activeTutorialGroup == TutorialGroup.masterCard));
            Tutor.hint.minHeight = 150; // the box grows from 100 when the text is set
            Click(TargetOf(TutorialStep.masterCardIntro));
            StepIs(TutorialStep.selectCard); // the deck's card, the hint below it
            var box = (RectTransform)Tutor.hint.transform;
            var tip = Tutor.hint.arrows[(int)TutorialHintArrow.TopCenter].transform.localPosition;
            Assert.True(box.sizeDelta.y >= 150);
            // the pivot sits on the arrow's tip of the box as sized for this text
            Assert.Equal(tip.y / box.sizeDelta.y, box.pivot.y, 3);
            Assert.Equal(tip.x / box.sizeDelta.x, box.pivot.x, 3);
        }

        [Fact]
        public void WithTheTutorialOffNoGroupStarts()
        {
            Boot(0, enabled: false);
            RunFor(0.3);
            Tutor.TryStartTutorial();
            Tutor.TryShowGoldMineTutor();
            RunFor(0.2);
            Assert.Equal(TutorialGroup.none, Tutor.activeTutorialGroup);
            Assert.False(Tutor.IsTutorialActive());
            Assert.False(Tutor.hint.gameObject.activeSelf);
            Assert.Empty(Requests("/api/character/tutorial"));
        }

        [Fact]
        public void GroupIsSavedOnceAndAnUnsavedGroupIsSavedWhenItEnds()
        {
            Boot(5);
            bool off = false;
            TutorialManager.Callback onOff = () => off = true;
            TutorialManager.OnTutorialOff += onOff;
            try
            {
                Assert.True(RunUntil(() => Tutor.activeTutorialGroup == TutorialGroup.shop));
                Assert.Equal(TutorialStep.openShop, Tutor.activeTutorialStep);
                // completing twice in one frame moves on by one step
                Tutor.MarkActiveStepAsCompleted();
                Tutor.MarkActiveStepAsCompleted();
                Assert.Equal(TutorialStep.openShop, Tutor.activeTutorialStep); // until the frame ends
                Assert.True(RunUntil(() => Tutor.activeTutorialStep == TutorialStep.clickShopSlot));
                Tutor.MarkActiveStepAsCompleted();
                Assert.True(RunUntil(() => off));

                Assert.True(RunUntil(() => Tutor.activeTutorialGroup == TutorialGroup.workshop));
                Tutor.SaveActiveTutorial();
                Tutor.SaveActiveTutorial();
                Assert.True(RunUntil(() => Requests("/api/character/tutorial").Count == 2));
                RunFor(0.3);
                Assert.Equal(2, Requests("/api/character/tutorial").Count);
                Assert.Equal(TutorialGroup.workshop, Tutor.activeTutorialGroup); // saving does not end the group
            }
            finally { TutorialManager.OnTutorialOff -= onOff; }
        }

        /// <summary>
        /// The shop and workshop groups on their targets, with a new player's items as the server stand-in's start holds them
        /// (the sword equipped, a spare sword, the shield): the robe is bought, the shield broken, the spare sword upgraded at once.
        /// </summary>
        [Fact]
        public void ShopAndWorkshopGroupsRunOnTheirTargets()
        {
            Boot(5, items: "{\"dbId\":1,\"itemId\":101,\"level\":0,\"slotNum\":0},{\"dbId\":3,\"itemId\":101,\"level\":0,\"slotNum\":-1},"
                + "{\"dbId\":2,\"itemId\":102,\"level\":0,\"slotNum\":-1}");
            Server.SetResponse("api/shop/buy-slot", "{\"items\":{\"4\":103}}");
            StepIs(TutorialStep.openShop);
            Click(TargetOf(TutorialStep.openShop));
            StepIs(TutorialStep.clickShopSlot);
            Click(TargetOf(TutorialStep.clickShopSlot).GetComponent<ShopSlotControl>().slotImage);
            var lot = UIManagerCamp.Instance.shopLotPanel;
            Click(lot.buyButton.button);
            Assert.True(RunUntil(() => Requests("/api/character/tutorial").Count == 1));
            Assert.Equal("?group=shop", Requests("/api/character/tutorial")[0].Query);
            Assert.True(RunUntil(() => !lot.gameObject.activeSelf));
            // the workshop group starts once the shop is closed: the shield is broken, the spare sword upgraded at once
            Tap(UIManagerCamp.Instance.shopPanel, "Hide");
            StepIs(TutorialStep.openWorkshop);
            Click(TargetOf(TutorialStep.openWorkshop));
            var workshop = UIManagerCamp.Instance.workshopPanel;
            StepIs(TutorialStep.pickShieldForDis);
            Drop(TargetOf(TutorialStep.pickShieldForDis).GetComponent<InventorySlotControl>(), workshop.upSlot);
            Assert.Equal(102, PlayerItemsManager.Instance.GetWorkshopWaitItem().itemId);
            Click(workshop.btnDisenchant.button);
            Assert.True(RunUntil(() => Requests("/api/items/break").Count == 1));
            Assert.Equal("?id=2", Requests("/api/items/break")[0].Query);
            StepIs(TutorialStep.pickItemForUpgrade);
            Drop(TargetOf(TutorialStep.pickItemForUpgrade).GetComponent<InventorySlotControl>(), workshop.upSlot);
            Assert.Equal(3, PlayerItemsManager.Instance.GetWorkshopWaitItem().dbId);
            StepIs(TutorialStep.instUpgradeItem);
            Click(workshop.btnUpgrade.button); // start, saved with the group
            Assert.True(RunUntil(() => Requests("/api/items/upgrade").Count == 1 && Requests("/api/character/tutorial").Count == 2));
            Assert.Equal("?group=workshop", Requests("/api/character/tutorial")[1].Query);
            Click(workshop.btnUpgrade.button); // speed up: the sword is taken at once, after the speed-up is sent
            Assert.True(RunUntil(() => Tutor.activeTutorialGroup == TutorialGroup.none && Requests("/api/items/take-upgraded").Count == 1));
            Assert.Equal(new[] { "/api/items/break", "/api/items/upgrade", "/api/items/upgrade-instantly", "/api/items/take-upgraded" },
                Server.Requests.Select(r => r.Path).Where(path => path.StartsWith("/api/items/")));
            Assert.Equal(7, PlayerProfile.Instance.tutorialStage);
            Assert.Equal(1, PlayerItemsManager.Instance.inventory.First(i => i.dbId == 3).level);
        }

        [Fact]
        public void GoldMineGroupStartsOnTheFirstCollectionOnlyAfterTheMainTutorial()
        {
            Boot(6);
            Assert.True(RunUntil(() => Tutor.activeTutorialGroup == TutorialGroup.workshop));
            Tutor.TryShowGoldMineTutor();
            Assert.Equal(TutorialGroup.workshop, Tutor.activeTutorialGroup);

            Boot(7);
            RunFor(0.2);
            Assert.Equal(TutorialGroup.none, Tutor.activeTutorialGroup); // the main tutorial is done
            Assert.False(Tutor.IsTutorGoldMineCompleted());
            var mine = UnityEngine.Object.FindObjectOfType<GoldMine>();
            double silo = PlayerCurrencyManager.Instance.siloGoldAmount;

            mine.OnPointerClick(null); // the first collection starts the gold mine group instead
            Assert.Equal(TutorialGroup.upgrading, Tutor.activeTutorialGroup);
            Assert.Equal(silo, PlayerCurrencyManager.Instance.siloGoldAmount);
            StepIs(TutorialStep.upgradeGoldMine);

            mine.OnPointerClick(null); // the tap on the target opens the mine's dialog
            Assert.True(mine.dialog.gameObject.activeSelf);
            Assert.True(RunUntil(() => Requests("/api/character/tutorial").Count == 1));
            Assert.Equal("?group=upgrading", Requests("/api/character/tutorial")[0].Query);
            Assert.True(Tutor.IsTutorGoldMineCompleted() && Tutor.IsAllTutorialsFinished());
            Assert.True(RunUntil(() => Tutor.activeTutorialGroup == TutorialGroup.none));

            Tap(mine.dialog, "Hide");
            mine.OnPointerClick(null); // now gold is collected
            Assert.True(PlayerCurrencyManager.Instance.siloGoldAmount > silo);
        }

        /// <summary>Plays (up) or discards (down onto the discard zone) the hand's card, as the player drags it.</summary>
        static void Drag(GameController gc, int index, bool discard)
        {
            Input.touches = new[] { new Touch { position = new Vector2(100, 300) } };
            Press(gc, index);
            Input.touches = new[] { new Touch { position = new Vector2(100, discard ? 100 : 320) } };
            Input.mousePosition = Input.touches[0].position;
            Release(gc, index);
        }

        /// <summary>
        /// A tutorial battle from the camp, each step done on its target, passing rounds with the end-turn button when
        /// short of mana: the first (stage 1) or the combo battle (stage 3), whose last totem makes the TotemPower combo.
        /// Then the chest group after it opens the won chest, and the group after that starts.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void TutorialBattleRunsItsScriptedDecksAndSavesTheWin(int stage)
        {
            bool first = stage == 1;
            Boot(stage);
            Server.SetResponse("api/character/tutorial", "{\"receivedHonor\":10,\"receivedGold\":25}");
            Assert.True(RunUntil(() => Tutor.activeTutorialStep == TutorialStep.openPortal));
            Assert.Equal(first, Tutor.firstTutorBattle);
            UnityEngine.Object.FindObjectOfType<Gameplay.Camp.PortalBuilding>().OnPointerClick(null); // the portal's target opens its menu
            Assert.True(RunUntil(() => Tutor.activeTutorialStep == TutorialStep.findEnemy));
            var results = new List<BattleResultInfo>();
            var combos = new List<string>();
            UnitModel hero = null;
            int turns = 0, round = 0;
            SharedGameController.NewRound onRound = r => round = r;
            GameController.BattleOver onOver = results.Add;
            SharedGameController.CallbackBool onCards = on => { if (on) turns++; };
            SharedGameController.SpawnNewUnit onSpawn = (u, prefab) => { if (u.slotId == 0 && u.side == PlayerSide.Player) hero = u; };
            SharedGameController.PlayComboEffectOnUnit onCombo = (from, to, combo, fx) => combos.Add(combo.name + " " + fx + " " + to[0].side + to[0].slotId);
            GameController.OnBattleOverEvent += onOver;
            SharedGameController.OnEnablePlayerCardEvent += onCards;
            SharedGameController.OnSpawnUnit += onSpawn;
            SharedGameController.OnPlayComboEffect += onCombo;
            SharedGameController.OnNewRoundEvent += onRound;
            try
            {
                Click(UIManagerCamp.Instance.magicMirror.searchButton); // the search button's target opens the in-battle panel
                Assert.True(RunUntil(() => ActiveScene == "Battle" && UnityEngine.Object.FindObjectOfType<GameController>() != null));
                var gc = UnityEngine.Object.FindObjectOfType<GameController>();
                gc.animCardPlayer.Play("Idle");
                Assert.Contains("random seed: 721549904", Debug.logged);
                var deck = first ? BattleController._tutorPlayerCards : BattleController._tutorSecondPlayerCards;
                var scripted = deck.Take(3).Select(uid => Resources.Load<Sprite>(CardsDataStorage.Instance.GetById(BattleHelper.GetBattleCard(uid).id).sprite));
                Assert.Equal(scripted, gc.playerCards.Take(3).Select(c => c.icon.overrideSprite));
                StepIs(first ? TutorialStep.battleViperSummon : TutorialStep.comboPickTotemH); // the hand's hint shows from the first step

                var done = new List<TutorialStep>();
                int handled = 0, wait = 0;
                Assert.True(RunUntil(() =>
                {
                    if (results.Count > 0) return true;
                    if (turns > handled && ++wait > 40)
                    {
                        wait = 0;
                        var step = Tutor.activeTutorialStep;
                        if (!done.Contains(step)) done.Add(step);
                        if (step == TutorialStep.battleDiscardTroll) { Drag(gc, 0, true); return false; }
                        handled = turns;
                        int i = step == TutorialStep.battleWin ? Enumerable.Range(0, 3).FirstOrDefault(k => gc.playerCards[k].Manacost <= hero.mp, -1) : 0;
                        if (i < 0 || gc.playerCards[i].Manacost > hero.mp) EndTurn(); else Drag(gc, i, false);
                    }
                    return false;
                }, 180), "at " + Tutor.activeTutorialStep);
                Assert.Equal(first ? new[] { TutorialStep.battleViperSummon, TutorialStep.battleOrfSummon, TutorialStep.battleDiscardTroll, TutorialStep.battleWin }
                    : new[] { TutorialStep.comboPickTotemH, TutorialStep.comboPickTotemV, TutorialStep.comboFinalPickTotemH, TutorialStep.battleWin }, done);
                // the last totem charges the other two and shoots the enemy hero; the battle is won before sudden death (after round 10)
                if (!first)
                {
                    Assert.Equal(new[] { "TotemPower charge Player3", "TotemPower shoot Enemy0" }, combos.Take(2));
                    Assert.Equal("Totem Power", ComboNameEffect.Instance.comboNameText.text);
                    Assert.InRange(round, 3, 10);
                }
                // the win is saved as the battle's group, its reply is the reward; no battle request
                var result = Assert.Single(results);
                Assert.True(result.playerWon);
                Assert.Equal(25, result.stolenGold);
                Assert.Equal(first ? "?group=battle" : "?group=comboBattle", Assert.Single(Requests("/api/character/tutorial")).Query);
                Assert.Equal(stage + 1, PlayerProfile.Instance.tutorialStage);
                Assert.Equal(10, PlayerProfile.Instance.honor);
                Assert.DoesNotContain(Server.Requests, r => r.Path.StartsWith("/api/battle"));
                // the chest's clip ends (battleWin); back in the camp the next group opens the won chest, step by step on its targets
                var dialog = UnityEngine.Object.FindObjectOfType<UIManager>().battleOverDialog;
                dialog.GetComponentInChildren<ChestAnimation>(true).OnAnimationEnd();
                RunFor(0.1);
                Server.SetResponse("api/chests/info", "{\"cardsChestListing\":[{\"id\":5,\"chestType\":\"comn\",\"beginDecryptTs\":null}]}");
                foreach (var path in new[] { "decrypt", "decrypt-instantly" })
                    Server.SetResponse("api/chests/" + path, "{}");
                Server.SetResponse("api/chests/open", "{\"cards\":{\"101\":2}}");
                Tap(dialog, "toCampButton");
                Assert.True(RunUntil(() => ActiveScene == "Camp" && Tutor.activeTutorialGroup == (TutorialGroup)(stage + 2)));
                StepIs(TutorialStep.openPortal);
                UnityEngine.Object.FindObjectOfType<Gameplay.Camp.PortalBuilding>().OnPointerClick(null);
                int copies = MasterCard.Instance.GetCardInfoById(101).count;
                foreach (var step in first ? new[] { TutorialStep.decryptChest, TutorialStep.decryptChestInstantly, TutorialStep.openChest }
                    : new[] { TutorialStep.decryptSecondChest, TutorialStep.decryptSecondChestInst, TutorialStep.secondChestOpen })
                {
                    StepIs(step);
                    Click(UIManagerCamp.Instance.magicMirror.chestsSlots[0].button);
                }
                Assert.True(RunUntil(() => MasterCard.Instance.GetCardInfoById(101).count == copies + 2)); // the opened chest's cards
                var chests = UIManagerCamp.Instance.shopChests;
                chests.commonChestObj.GetComponent<ChestListener>().OnChestOpened(); // the chest's clip
                StepIs(TutorialStep.watchCards);
                // the group was saved as the chest opened; the player taps through the cards to the summary and ends the reveal
                Assert.True(RunUntil(() => Requests("/api/character/tutorial").Count == 2));
                Assert.Equal(first ? "?group=chest" : "?group=secondChest", Requests("/api/character/tutorial")[1].Query);
                Assert.Equal(stage + 2, PlayerProfile.Instance.tutorialStage);
                for (int i = 0; i < 10 && !chests.summuryObj.activeSelf; i++)
                    Click(chests.skipCardButton);
                Assert.True(RunUntil(() => chests.skipCardButton.interactable)); // the summary's 2-second lock
                Click(chests.skipCardButton);
                chests.commonChestObj.GetComponent<ChestListener>().OnChestClosed(); // the closing clip; the portal menu comes back
                Assert.False(chests.gameObject.activeSelf);
                Click(UIManagerCamp.Instance.magicMirror.portalCloseButton);
                // the next group starts: the combo battle after the first chest, the shop after the second (its groups have their tests)
                Assert.True(RunUntil(() => Tutor.activeTutorialGroup == (TutorialGroup)(stage + 3)));
            }
            finally
            {
                GameController.OnBattleOverEvent -= onOver;
                SharedGameController.OnEnablePlayerCardEvent -= onCards;
                SharedGameController.OnSpawnUnit -= onSpawn;
                SharedGameController.OnPlayComboEffect -= onCombo;
                SharedGameController.OnNewRoundEvent -= onRound;
            }
        }
    }
}
