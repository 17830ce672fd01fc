/*
 * These tests build a small card-battle data set and drive BattleController tick by tick to check
 * a battle's outcome and its replay, as well as summons, spells, effects, stuns, combos and
 * several single rules. BattleRig.Data puts a new BattleData into the static
 * BattleHelper.battleData, and the test constructor calls it together with EngineLoop.Reset. Each
 * test therefore starts from the same global state, and the class sits in the "Engine" collection
 * so that it runs serially with the other tests sharing that state. Some tests register extra
 * cards and actions straight into that data. BattleRig.Play runs a battle, asks the pick delegate
 * once per player turn, and records or feeds the per-round inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A small battle data set registered straight into BattleHelper.battleData, and a driver that
    /// runs BattleController tick by tick as GameController.FixedUpdate does.
    /// </summary>
    public static class BattleRig
    {
        /// <summary>
        /// Card ids. Card registers each card's action under id * 10, so Bolt 1002 uses action
        /// 10020; the extra cards in later tests follow the same scheme (2001 uses 20010).
        /// </summary>
        public const int Summon = 1001, Bolt = 1002, Heal = 1003, Poison = 1004, Stun = 1005, Rage = 1006, Frost = 1007, Spark = 1008;
        public const int PoisonEffect = 901, StunEffect = 902;

        /// <summary>
        /// Replaces the shared data object on every call, so cards that a previous test added are
        /// gone afterwards.
        /// </summary>
        public static void Data()
        {
            var d = BattleHelper.battleData = new BattleData();
            d.AddEffectInfo(new EffectInfo { uid = PoisonEffect, name = "Poison", type = EffectType.DoT, lifeTime = 2, damage = 5 });
            d.AddEffectInfo(new EffectInfo { uid = StunEffect, name = "Stun", type = EffectType.Stun, lifeTime = 1, stun = true, stunChance = 100 });
            d.AddEffectInfo(new EffectInfo { uid = -100, name = "SuddenDeath", type = EffectType.SuddenDeath, lifeTime = int.MaxValue, damage = 10, suddenDeathMultiplier = 2 });
            var wolf = new BattleUnitInfo { animationName = "wolf", hasNormalAttack = true, hpMax = 20, damage = 4, manaMax = 5, specialActionUID = -1, deathActionUID = -1 };
            Card(d, Summon, CardType.Creature, CardSchool.Forest, new BattleActionInfo { type = ActionType.Summon, manaCost = 1, targetType = ActionTarget.Self, targetCount = 1, creatureInfo = wolf, creaturesAmount = 1 });
            Card(d, Bolt, CardType.Spell, CardSchool.Fire, new BattleActionInfo { type = ActionType.Damage, manaCost = 1, targetType = ActionTarget.Character, targetEnemy = true, targetCount = 1, damage = 12, ignoreMiss = true });
            Card(d, Heal, CardType.Spell, CardSchool.Water, new BattleActionInfo { type = ActionType.Heal, manaCost = 1, targetType = ActionTarget.MinHP, targetCount = 1, healPoints = 8 });
            Card(d, Poison, CardType.Spell, CardSchool.Death, new BattleActionInfo { type = ActionType.Effect, manaCost = 1, targetType = ActionTarget.Character, targetEnemy = true, targetCount = 1, ignoreMiss = true, effects = new List<int> { PoisonEffect } });
            Card(d, Stun, CardType.Spell, CardSchool.Storm, new BattleActionInfo { type = ActionType.Effect, manaCost = 1, targetType = ActionTarget.Character, targetEnemy = true, targetCount = 1, ignoreMiss = true, effects = new List<int> { StunEffect } });
            Card(d, Rage, CardType.Spell, CardSchool.Fire, new BattleActionInfo { type = ActionType.BuffAndAttack, manaCost = 1, targetType = ActionTarget.Self, targetCount = 1, damage = 6 });
            // Frost and Spark differ from each other only in school (Water and Storm), which lets
            // the combo test play three different schools with the same damage.
            Card(d, Frost, CardType.Spell, CardSchool.Water, new BattleActionInfo { type = ActionType.Damage, manaCost = 1, targetType = ActionTarget.Character, targetEnemy = true, targetCount = 1, damage = 3, ignoreMiss = true });
            Card(d, Spark, CardType.Spell, CardSchool.Storm, new BattleActionInfo { type = ActionType.Damage, manaCost = 1, targetType = ActionTarget.Character, targetEnemy = true, targetCount = 1, damage = 3, ignoreMiss = true });
            // Three cards of three schools in a row: +5 mana.
            d.AddComboInfo(new ComboInfo { uid = 1, name = "Caleidoscope", type = ComboType.Caleidoscope, family = ComboFamily.DifferntShcools, minAmount = 3, param = 5, cards = new List<int>(), essentialCards = new List<int>() });
        }

        /// <summary>
        /// Overwrites the uid of the action it is given before registering it, so an action object
        /// must not be shared between cards.
        /// </summary>
        static void Card(BattleData d, int id, CardType type, CardSchool school, BattleActionInfo action)
        {
            action.uid = id * 10;
            d.AddSpecialActionInfo(action);
            d.AddBattleCardInfo(new BattleCardInfo { uid = id, id = id, actionUID = action.uid, cardType = type, cardSchool = school });
        }

        /// <summary>
        /// The hero has 60 hp, 10 max mana and gains 1 mana a round. The deck array is stored as
        /// given, so callers that reuse the shared Deck array pass a clone.
        /// </summary>
        public static BattleUserInfo User(int sysId, double damage, params int[] deck)
        {
            var character = new BattleUnitInfo { animationName = "hero", hasNormalAttack = true, hpMax = 60, damage = damage, manaMax = 10, manaRegeneration = 1, specialActionUID = -1, deathActionUID = -1, equipment = new Dictionary<int, int>(), equipmentEffects = new List<int>(), pForce = 10, mForce = 20 };
            return new BattleUserInfo { characterInfo = character, deck = deck, sysId = sysId };
        }

        public static BattleInfo Info(uint seed, BattleUserInfo player, BattleUserInfo enemy, int maxRounds = 10)
        {
            // maxRounds here is the battle's own round limit, separate from Play's driver cap. The
            // enemy gets seed + 1, so both sides draw from different streams.
            return new BattleInfo { playerInfo = player, enemyInfo = enemy, randomSeed = seed, enemySeed = seed + 1, maxRounds = maxRounds, maxSpawnPoints = 6 };
        }

        /// <summary>
        /// What a battle left: the sync body, the rounds played and the recorded player inputs.
        /// </summary>
        public class Run
        {
            public BattleModel model;
            public int rounds;
            /// <summary>
            /// Parallel lists of player inputs, one entry per ended round plus one final entry, so
            /// index r holds the inputs for round r.
            /// </summary>
            public List<int> discardTicks = new List<int>(), playedCards = new List<int>(), playedCardTick = new List<int>();
            /// <summary>
            /// Joins "hp/mp" for every player spawn point and then every enemy spawn point, with
            /// "-" for an empty slot, and appends playerWon and noWinner. Two battles with equal
            /// strings ended in the same state.
            /// </summary>
            public string Sync { get { var vo = SharedGameController.GetSyncBody(model); return string.Join(";", vo.playerSpawnPoints.Concat(vo.enemySpawnPoints).Select(u => u == null ? "-" : u.hp + "/" + u.mp)) + vo.playerWon + vo.noWinner; } }
        }

        /// <summary>
        /// Runs a battle as GameController.FixedUpdate does. Live: on the player's wait, pick(model)
        /// gives the card index (-1 ends the turn) and the inputs are recorded. Replay: the recorded
        /// inputs of a previous run are fed in at each round start, as WatchReplay does.
        /// </summary>
        public static Run Play(BattleInfo info, Func<BattleModel, int> pick, Run replayOf = null, int maxRounds = 60, Action<BattleModel, int> onTick = null)
        {
            var run = new Run { model = BattleController.CreateBattleModel(info) };
            var m = run.model;
            // A replay presets the first round's inputs before the first tick.
            if (replayOf != null) { m.playerDiscardTick = replayOf.discardTicks[0]; m.playerCardIndex = replayOf.playedCards[0]; m.playerCardTick = replayOf.playedCardTick[0]; }
            // tick counts ticks within the current round and goes back to 0 at each round end.
            // picked keeps pick to one call per round.
            int tick = 0; bool picked = false;
            // The total-tick cap (3000 a round, so 3000 for maxRounds 1) ends a stalled round
            // instead of looping forever.
            for (int total = 0; total < maxRounds * 3000 && !m.isGameOver; total++)
            {
                tick++;
                BattleController.UpdateRound(m, tick);
                // onTick sees the model right after UpdateRound, including the RoundEnded tick,
                // before the driver resets the round below.
                if (onTick != null) onTick(m, tick);
                if (m.isGameOver) break;
                if (replayOf == null && !picked && m.roundState == RoundState.WaitPlayerTurn)
                {
                    picked = true;
                    // A pick of -1 ends the turn. pick is never called in replay mode, which is
                    // why a replay may pass null for it.
                    BattleController.SetCardIndex(m, pick(m));
                }
                if (m.roundState == RoundState.RoundEnded)
                {
                    run.rounds++;
                    if (replayOf == null)
                    {
                        run.discardTicks.Add(m.playerDiscardTick); run.playedCards.Add(m.playerCardIndex); run.playedCardTick.Add(m.playerCardTick);
                        // Clears the player's inputs so the next round starts with no card chosen
                        // and no discard.
                        m.playerDiscardTick = -1; m.playerCardIndex = -1; m.playerCardTick = 0;
                    }
                    else
                    {
                        // run.rounds has already been incremented, so this loads the inputs of the
                        // round about to start. Example: after the live run's third round, index 3
                        // is read.
                        m.playerDiscardTick = replayOf.discardTicks[run.rounds]; m.playerCardIndex = replayOf.playedCards[run.rounds]; m.playerCardTick = replayOf.playedCardTick[run.rounds];
                    }
                    // The enemy's choices are cleared in both modes, so the enemy picks again from
                    // the seeded model every round.
                    m.enemyDiscardTick = -1; m.enemyCardIndex = -1;
                    tick = 0; picked = false;
                    // Restarting at Start with tick 0 means the next UpdateRound sees tick 1 of
                    // the new round.
                    m.roundState = RoundState.Start;
                    if (run.rounds >= maxRounds) break;
                }
            }
            // Live mode appends the last round's inputs, which can be unfinished or already reset.
            // A live run of 3 rounds therefore leaves 4 entries, and a replay can read index 3 at
            // its third round end.
            if (replayOf == null) { run.discardTicks.Add(m.playerDiscardTick); run.playedCards.Add(m.playerCardIndex); run.playedCardTick.Add(m.playerCardTick); }
            return run;
        }

        /// <summary>
        /// The first card in the hand the player's character can pay for, else -1.
        /// </summary>
        public static int Affordable(BattleModel m)
        {
            var c = Player.GetCharacter(m, PlayerSide.Player);
            // Checks only hand slots 0 to 2, comparing the cost that
            // Player.GetCharacterCardManacost gives for each card with the character's current mp.
            for (int i = 0; i < 3; i++)
            {
                var card = BattleHelper.GetBattleCard(m.playerCards[i]);
                if (Player.GetCharacterCardManacost(m, c, BattleHelper.GetSpecialActionInfo(card.actionUID), card) <= c.mp) return i;
            }
            return -1;
        }

    }

    [Collection("Engine")]
    public class BattleTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this reset and data rebuild run before
        /// each one.
        /// </summary>
        public BattleTests() { UnityEngine.EngineLoop.Reset(); BattleRig.Data(); }

        static readonly int[] Deck = { BattleRig.Summon, BattleRig.Bolt, BattleRig.Heal, BattleRig.Poison, BattleRig.Summon, BattleRig.Bolt, BattleRig.Heal, BattleRig.Poison };

        static BattleUserInfo Fighter(int sysId, double damage)
        {
            // The deck is cloned so that the two sides never hold the same array.
            var u = BattleRig.User(sysId, damage, (int[])Deck.Clone());
            // Nonzero crit and avoid chances make the outcome depend on random draws, which the
            // replay must reproduce exactly.
            u.characterInfo.critChance = 20; u.characterInfo.critMultiplier = 50; u.characterInfo.avoidChance = 10;
            return u;
        }

        [Fact]
        public void BattleRunsToAWinnerAndReplaysTheSame()
        {
            var info = BattleRig.Info(12345, Fighter(7, 6), Fighter(8, 5));
            var live = BattleRig.Play(info, BattleRig.Affordable);
            Assert.True(live.model.isGameOver);
            var pc = Player.GetCharacter(live.model, PlayerSide.Player); var ec = Player.GetCharacter(live.model, PlayerSide.Enemy);
            // A missing character counts as down.
            bool playerDown = pc == null || pc.isDead, enemyDown = ec == null || ec.isDead;
            Assert.True(playerDown || enemyDown);
            // IsPlayerWon must be true exactly when the player's character is still standing.
            Assert.Equal(!playerDown, BattleController.IsPlayerWon(live.model));

            // A fresh BattleInfo with the same seed and stats, so the replay starts from the same
            // inputs as the live run.
            var info2 = BattleRig.Info(12345, Fighter(7, 6), Fighter(8, 5));
            var replay = BattleRig.Play(info2, null, live);
            Assert.Equal(live.rounds, replay.rounds);
            Assert.Equal(live.Sync, replay.Sync);
            // An equal randomCounter shows that the replay made the same number of random draws,
            // not just that it ended in the same state.
            Assert.Equal(live.model.randomCounter, replay.model.randomCounter);
        }

        [Fact]
        public void CreatureCardSummonsAUnit()
        {
            var info = BattleRig.Info(1, BattleRig.User(7, 0, BattleRig.Summon, BattleRig.Summon, BattleRig.Summon, BattleRig.Summon), BattleRig.User(8, 0, BattleRig.Heal, BattleRig.Heal, BattleRig.Heal, BattleRig.Heal));
            // With a deck of only Summon cards, slot 0 is always a Summon.
            var run = BattleRig.Play(info, m => 0, maxRounds: 1);
            // The first summon lands in spawn point 1.
            var wolf = run.model.playerSpawnPoints[1];
            Assert.NotNull(wolf);
            Assert.Equal("wolf", wolf.animationName);
            Assert.Equal(BattleRig.Summon, wolf.creatureCardId);
            Assert.Equal(CardSchool.Forest, wolf.school);
            // Paying the 1-mana Summon leaves 0 mana.
            Assert.Equal(0, Player.GetCharacter(run.model, PlayerSide.Player).mp);
        }

        [Fact]
        public void SpellDealsDamageAndHeals()
        {
            var info = BattleRig.Info(2, BattleRig.User(7, 0, BattleRig.Bolt, BattleRig.Bolt, BattleRig.Bolt, BattleRig.Bolt), BattleRig.User(8, 0, BattleRig.Heal, BattleRig.Heal, BattleRig.Heal, BattleRig.Heal));
            // The enemy's deck is all Heal, so its one card heals back part of the Bolt's damage.
            var run = BattleRig.Play(info, m => 0, maxRounds: 1);
            var enemy = Player.GetCharacter(run.model, PlayerSide.Enemy);
            // 12 damage, then the enemy's heal of 8 (it starts with the 1 mana it needs).
            Assert.Equal(56, enemy.hp);
        }

        [Fact]
        public void EffectTicksAndExpires()
        {
            var info = BattleRig.Info(3, BattleRig.User(7, 0, BattleRig.Poison, BattleRig.Poison, BattleRig.Poison, BattleRig.Poison), BattleRig.User(8, 0, BattleRig.Frost, BattleRig.Frost, BattleRig.Frost, BattleRig.Frost));
            var hp = new List<double>();
            // Poison is cast only in round 1, and the player passes after that. The enemy's hp is
            // recorded once per round, on the RoundEnded tick, because the driver leaves that
            // state at once.
            BattleRig.Play(info, m => m.roundCounter == 1 ? 0 : -1, maxRounds: 3, onTick: (m, t) => { if (m.roundState == RoundState.RoundEnded) hp.Add(Player.GetCharacter(m, PlayerSide.Enemy).hp); });
            // Poison (5 a turn, 2 turns): on cast, at the next turn, then gone.
            Assert.Equal(new double[] { 55, 50, 50 }, hp);
        }

        [Fact]
        public void StunnedUnitSkipsItsTurn()
        {
            var info = BattleRig.Info(4, BattleRig.User(7, 0, BattleRig.Stun, BattleRig.Stun, BattleRig.Stun, BattleRig.Stun), BattleRig.User(8, 0, BattleRig.Frost, BattleRig.Frost, BattleRig.Frost, BattleRig.Frost));
            // Stun always lands here: stunChance is 100 and the card ignores misses.
            var run = BattleRig.Play(info, m => 0, maxRounds: 1);
            // The enemy's Frost would take 3 hp from the player, so 60 hp means the stunned enemy
            // did not act.
            Assert.Equal(60, Player.GetCharacter(run.model, PlayerSide.Player).hp);
            // The 1-turn stun has already expired by the end of the round.
            Assert.Empty(Player.GetCharacter(run.model, PlayerSide.Enemy).effects);
        }

        [Fact]
        public void ThreeSchoolsInARowFireTheCaleidoscopeCombo()
        {
            var info = BattleRig.Info(5, BattleRig.User(7, 0, BattleRig.Bolt, BattleRig.Frost, BattleRig.Spark, BattleRig.Poison), BattleRig.User(8, 0, BattleRig.Heal, BattleRig.Heal, BattleRig.Heal, BattleRig.Heal));
            // With no mana gain and exactly 3 mana for three 1-mana cards, the final mp comes only
            // from the combo.
            info.playerInfo.characterInfo.manaRegeneration = 0;
            info.playerInfo.characterInfo.manaValue = 3;
            var played = new List<CardSchool>();
            int comboStartTicks = 0, fired = 0;
            // Each round a card of a school not played yet (the four cards have four schools).
            Func<BattleModel, int> pick = m =>
            {
                for (int i = 0; i < 3; i++)
                {
                    var school = BattleHelper.GetBattleCard(m.playerCards[i]).cardSchool;
                    if (!played.Contains(school)) { played.Add(school); return i; }
                }
                return -1;
            };
            var run = BattleRig.Play(info, pick, maxRounds: 3, onTick: (m, t) =>
            {
                var c = Player.GetCharacter(m, PlayerSide.Player);
                if (c.turnState == UnitTurnState.ComboStart) comboStartTicks++;
                // fired stays 1 once combosToPlay has held a combo on any tick.
                if (m.combosToPlay.Count > 0) fired = 1;
            });
            Assert.Equal(1, fired);
            // 3 mana spent, 5 back from the combo.
            Assert.Equal(5, Player.GetCharacter(run.model, PlayerSide.Player).mp);
            // ComboStart waits its 100 ticks before ComboEnd.
            Assert.True(comboStartTicks >= 99, "ComboStart lasted " + comboStartTicks + " ticks");
        }

        // A BuffAndAttack special ends in the normal attack; before, the round stalled.
        [Fact]
        public void BuffAndAttackSpecialAttacksAndEndsTheTurn()
        {
            var info = BattleRig.Info(6, BattleRig.User(7, 4, BattleRig.Rage, BattleRig.Rage, BattleRig.Rage, BattleRig.Rage), BattleRig.User(8, 0, BattleRig.Heal, BattleRig.Heal, BattleRig.Heal, BattleRig.Heal));
            // Rules out crits and misses, so the hit is exactly 4 + 6.
            info.playerInfo.characterInfo.critChance = 0; info.enemyInfo.characterInfo.avoidChance = 0;
            var run = BattleRig.Play(info, m => m.roundCounter == 1 ? 0 : -1, maxRounds: 1);
            // One completed round shows that the turn ended. A stalled round would run into the
            // 3000-tick cap and leave 0 rounds.
            Assert.Equal(1, run.rounds);
            // 4 damage + 6 bonus; the enemy heals 8 of it back in its turn.
            Assert.Equal(58, Player.GetCharacter(run.model, PlayerSide.Enemy).hp);
        }

        // HasNormalAttack targets with fewer such units than targetCount returns them all.
        [Fact]
        public void HasNormalAttackTargetsWithFewUnitsReturns()
        {
            var m = BattleController.CreateBattleModel(BattleRig.Info(7, BattleRig.User(7, 5, Deck), BattleRig.User(8, 5, (int[])Deck.Clone())));
            // Runs on a Task with a 3-second wait, so a search that never returns fails the test
            // instead of hanging the run.
            var task = Task.Run(() => Unit.FindTargets(m, Player.GetCharacter(m, PlayerSide.Player), PlayerSide.Enemy, ActionTarget.HasNormalAttack, 3, -1));
            Assert.True(task.Wait(3000), "FindTargets never returned");
            // Three targets are asked for, but without summons only the enemy character has a
            // normal attack, so exactly one comes back.
            Assert.Single(task.Result);
        }

        // The Sacrifice combo absorbs another imp, never the activator itself.
        [Fact]
        public void SacrificeComboAbsorbsAnotherCreature()
        {
            var m = BattleController.CreateBattleModel(BattleRig.Info(8, BattleRig.User(7, 5, Deck), BattleRig.User(8, 5, (int[])Deck.Clone())));
            var succa = new BattleUnitInfo { animationName = "succa", hpMax = 30, damage = 6, specialActionUID = -1, deathActionUID = -1 };
            BattleHelper.battleData.AddSpecialActionInfo(new BattleActionInfo { uid = 777, type = ActionType.Summon, creatureInfo = succa, creaturesAmount = 1 });
            var imp = new BattleUnitInfo { animationName = "imp", hpMax = 10, damage = 2, specialActionUID = 777, deathActionUID = -1 };
            // Both imps carry special action 777, which summons the succa.
            var activator = BattleController.SpawnUnit(m, PlayerSide.Player, imp, -1);
            var other = BattleController.SpawnUnit(m, PlayerSide.Player, imp, -1);
            // Both imps get card id 55, which the Sacrifice combo below lists as its card.
            activator.creatureCardId = other.creatureCardId = 55;
            m.comboActivatorUnit = activator;
            m.combosToPlay.Add(new ComboInfo { name = "Sacrifice", type = ComboType.Sacrifice, family = ComboFamily.Creatures, cards = new List<int> { 55 }, essentialCards = new List<int> { 55 }, minAmount = 2 });
            // Runs the combo directly, without playing any rounds.
            ComboManager.DoCombo(m, Player.GetCharacter(m, PlayerSide.Player));
            Assert.DoesNotContain(other, m.playerSpawnPoints);
            Assert.Equal("succa", m.playerSpawnPoints[activator.slotId].animationName);
        }

        // An enemy that cannot pay for its card may swap it in a sudden-death round too, whose turns start after tick 10.
        [Fact]
        public void EnemySwapsAnUnaffordableCardInSuddenDeath()
        {
            // The battle's limit is 1 round, so every round after the first is a sudden-death
            // round, while Play allows up to 6.
            var info = BattleRig.Info(14, BattleRig.User(7, 0, Deck), BattleRig.User(8, 0, (int[])Deck.Clone()), maxRounds: 1);
            info.enemyInfo.characterInfo.manaRegeneration = 0; // after the first round it never has the 1 mana a card costs
            info.enemyInfo.characterInfo.mForce = info.enemyInfo.characterInfo.pForce; // a swap chance of 50%
            var swaps = new List<int>();
            // The player always passes. Any tick on which the enemy's discard state has left Idle
            // records the round number.
            BattleRig.Play(info, m => -1, maxRounds: 6, onTick: (m, t) => { if (m.enemyDiscardState != CardDiscardState.Idle) swaps.Add(m.roundCounter); });
            // At least one swap must happen after round 1, that is, in sudden death.
            Assert.Contains(swaps, r => r > 1);
        }

        // A frog (a polymorphed enemy) passes by its caster's pending instakill, which strikes units that join the round.
        [Fact]
        public void PolymorphedFrogPassesByAPendingInstakill()
        {
            // An instakill card (2001, action 20010) with a 100 chance.
            BattleHelper.battleData.AddSpecialActionInfo(new BattleActionInfo { uid = 20010, type = ActionType.InstantKill, manaCost = 1, targetType = ActionTarget.Self, targetCount = 1, chance = 100 });
            BattleHelper.battleData.AddBattleCardInfo(new BattleCardInfo { uid = 2001, id = 2001, actionUID = 20010, cardType = CardType.Spell, cardSchool = CardSchool.Death });
            var frog = new BattleUnitInfo { animationName = "frog", hpMax = 5, specialActionUID = -1, deathActionUID = -1 };
            // A polymorph card (2002, action 20020) aimed at one enemy creature, which it turns
            // into the frog.
            BattleHelper.battleData.AddSpecialActionInfo(new BattleActionInfo { uid = 20020, type = ActionType.Polymorf, manaCost = 1, targetType = ActionTarget.Creatures, targetEnemy = true, targetCount = 1, ignoreMiss = true, creatureInfo = frog });
            BattleHelper.battleData.AddBattleCardInfo(new BattleCardInfo { uid = 2002, id = 2002, actionUID = 20020, cardType = CardType.Spell, cardSchool = CardSchool.Forest });
            var info = BattleRig.Info(11, BattleRig.User(7, 0, BattleRig.Summon, 2001, 2002, 2001), BattleRig.User(8, 0, BattleRig.Summon, BattleRig.Summon, BattleRig.Summon, BattleRig.Summon));
            info.enemyInfo.characterInfo.manaRegeneration = 0; info.enemyInfo.characterInfo.manaValue = 1; // one wolf, in the first round
            int[] plays = { BattleRig.Summon, 2001, 2002 }; // a wolf, the instakill, then the enemy wolf polymorphed
            // In rounds 1 to 3 the player plays the hand slot holding plays[round - 1], and passes
            // after that. FindIndex gives -1, a pass, if that card is not among the first three.
            var run = BattleRig.Play(info, m => m.roundCounter > 3 ? -1 : Array.FindIndex(m.playerCards, 0, 3, c => BattleHelper.GetBattleCard(c).id == plays[m.roundCounter - 1]), maxRounds: 3);
            Assert.Equal(3, run.rounds);
            // Spawn point 1 holds the player's own round-1 wolf, which the instakill must not hit.
            var wolf = run.model.playerSpawnPoints[1];
            Assert.False(wolf == null || wolf.isDead, "the player's own wolf was struck");
            Assert.Contains(run.model.enemySpawnPoints, u => u != null && u.animationName == "frog");
            Assert.Equal(100, run.model.playerInstaKillChance); // it waits for the enemy's next summon
        }

        // A skeleton with two SkeletonPower skills and another skeleton on the field keeps both skills' bonus (10% each a skeleton).
        [Fact]
        public void SkeletonWithTwoPowerSkillsKeepsItsBonus()
        {
            foreach (int uid in new[] { 3001, 3002 })
            {
                // Two SkeletonPower effects, each adding 10 to the hp and damage factors.
                var power = new ItemEffectSkeletonPowerData { uid = uid, hpFactor = 10, damageFactor = 10 };
                BattleHelper.battleData.AddItemEffectData(power, power);
            }
            var skeleton = new BattleUnitInfo { animationName = "skeleton", hasNormalAttack = true, hpMax = 50, damage = 10, specialActionUID = -1, deathActionUID = -1, equipmentEffects = new List<int> { 3001, 3002 } };
            BattleHelper.battleData.AddSpecialActionInfo(new BattleActionInfo { uid = 30030, type = ActionType.Summon, manaCost = 1, targetType = ActionTarget.Self, targetCount = 1, creatureInfo = skeleton, creaturesAmount = 1 });
            BattleHelper.battleData.AddBattleCardInfo(new BattleCardInfo { uid = 3003, id = 3003, actionUID = 30030, cardType = CardType.Creature, cardSchool = CardSchool.Death });
            var info = BattleRig.Info(12, BattleRig.User(7, 0, 3003, 3003, 3003, 3003), BattleRig.User(8, 0, BattleRig.Heal, BattleRig.Heal, BattleRig.Heal, BattleRig.Heal));
            var stats = new HashSet<string>();
            // Summons a skeleton in rounds 1 and 2, then records the first skeleton's stats on
            // every tick from round 3 on.
            BattleRig.Play(info, m => m.roundCounter <= 2 ? 0 : -1, maxRounds: 4, onTick: (m, t) => { if (m.roundCounter > 2) stats.Add(m.playerSpawnPoints[1].hpMax + "/" + m.playerSpawnPoints[1].damage); });
            // A set of exactly one string shows the value never changes. 50 hp and 10 damage
            // raised by 20% (10% from each of the two skills) give 60 and 12.
            Assert.Equal(new[] { "60/12" }, stats); // on every tick of rounds 3 and 4
        }

        // An enemy summon in a replay (player card preset, enemy card not yet picked).
        [Fact]
        public void EnemySpawnReadsTheEnemyCardIndex()
        {
            var m = BattleController.CreateBattleModel(BattleRig.Info(9, BattleRig.User(7, 5, Deck), BattleRig.User(8, 5, (int[])Deck.Clone())));
            // The player's card index is set while the enemy's is still -1.
            m.playerCardIndex = 0; m.enemyCardIndex = -1;
            var wolf = BattleController.SpawnUnit(m, PlayerSide.Enemy, new BattleUnitInfo { animationName = "wolf", hpMax = 5, specialActionUID = -1, deathActionUID = -1 }, -1);
            // The enemy's unit takes the enemy's -1 and not the player's 0.
            Assert.Equal(-1, wolf.creatureCardId);
        }
    }
}
