/*
 * Runs a two-side card battle as a tick-driven state machine over a shared BattleModel.
 * CreateBattleModel builds the model: it seeds the random generator, spawns both characters into
 * slot 0 of their spawn arrays and sorts and shuffles both decks. After that, UpdateRound is
 * called once per tick. Each tick it advances the card-discard sub-states, runs one step of the
 * round state machine, updates every unit, and commits a pending state only once all units are
 * idle and any delay has passed. SetCardIndex, DiscardPlayerCard and CheckDiscardEnemyCard feed
 * card choices into the same model by setting tick markers that UpdateRound compares against
 * exactly.
 */
using System.Collections.Generic;
using UnityEngine;

public static class BattleController
{
    const int CharacterPriority = 100; //маркер персонажа для пересчета бонусов справа-налевов

    public const int CharacterSlotIndex = 0;

    const string animDiscardCard = "card_discard";
    public const string animRequestCard = "card_request_";
    public const string animPlaceCard = "card_place_";

    /// <summary>
    /// Effect uid that ApplyRoundSuddenDeath looks up for every unit. The animation length of
    /// FxSuddenDeath sets how long SuddenDeathStart holds back the next state through
    /// roundStateEndTick.
    /// </summary>
    const int SuddenDeathEffectUID = -100;
    const string FxSuddenDeath = "fx_sudden_death_end";
    /// <summary>
    /// WaitPlayerTurn stops waiting for the player once roundTick exceeds this value: 500 ticks,
    /// which is ten TicksInSecond periods. In tutorial mode there is no such timeout.
    /// </summary>
    public const int MaxRoundTime = 500;
    public const int TicksInSecond = 50;
    
    public static readonly int[] _tutorPlayerCards = new[] {1090, 1050, 1020, 1040, 1030, 1010};
    public static readonly int[] _tutorSecondPlayerCards = new[] { 1080, 1050, 1040, 1090, 1080, 1010 };
    public static readonly int[] _tutorEnemyCards = new[] {1020, 1020, 1080, 1020, 1040, 1020};



    /// <summary>
    /// Builds a fresh model from BattleInfo. Per-side fields that mean "not set yet" start at -1,
    /// and the round counter starts at 1. The returned model already holds both characters and both
    /// shuffled decks.
    /// </summary>
    public static BattleModel CreateBattleModel(BattleInfo info)
    {
        var model = new BattleModel();

        model.unitInstanceIdCounter = 0;
        model.sideRoundList = new List<UnitModel>();
        model.roundState = RoundState.Start;
        model.nextRoundState = RoundState.Unknown;
        model.sideTurnState = SideTurnState.Unknown;
        model.isGameOver = false;
        model.activeUnit = null;
        model.randomSeed = info.randomSeed;
        model.enemySeed = info.enemySeed;
        model.enemySysId = info.enemyInfo.sysId;
        model.playerSysId = info.playerInfo.sysId;
        model.randomCounter = 0;
        model.roundCounter = 1;
        // Rounds numbered above maxRounds enter sudden death. For example, with maxRounds 10,
        // round 11 and every later round pass through SuddenDeathStart before the player prepares.
        model.suddenDeathRoundStart = info.maxRounds;        
        model.playerInstaKillChance = 0;
        model.enemyInstaKillChance = 0;
        // A value of -1 means no discard is scheduled. The discard update methods compare these
        // values with the current tick, and a real tick should not match -1.
        model.playerDiscardTick = -1;
        model.enemyDiscardTick = -1;
        model.lastCheckedCard = -1;
        model.playerDiscardState = CardDiscardState.Idle;
        model.playerDiscardStateTick = -1;
        model.roundStateEndTick = 0;
        model.pForce = info.enemyInfo.characterInfo.pForce;
        model.mForce = info.enemyInfo.characterInfo.mForce;
        model.comboPlayerCards = new List<int>();
        model.comboEnemyCards = new List<int>();
        model.combosToPlay = new List<ComboInfo>();
        model.playerCardIndex = -1;
        model.enemyCardIndex = -1;
        model._tutorEnemyCardIndex = 0;
        model._tutorPlayerCardIndex = 2;
        // The generator is seeded before any spawning or shuffling, so the shuffles below draw
        // from the state seeded here.
        BattleHelper.InitRandom(model.randomSeed);
        
        // playerSpawnPoints must be assigned before SpawnUnit runs, because SpawnUnit fetches the
        // side's array through Player.GetSpawnPoints.
        model.playerSpawnPoints = CreateSpawnPoints(info.maxSpawnPoints); //массив с 0 по 4 слоты для юнитов
        // The array is still empty, so SpawnUnit picks slot 0 as the first free slot. Because the
        // slot is CharacterSlotIndex, it gives the unit card id 0.
        var character = SpawnUnit(model, PlayerSide.Player, info.playerInfo.characterInfo, CharacterSlotIndex);
        // SpawnUnit gives a lone non-tank unit priority 0. Overwriting it with CharacterPriority
        // sets the character apart from the summoned units, whose priorities count up from 0.
        character.priority = CharacterPriority;
        SharedGameController.SpawnUnit(character, info.playerInfo.characterInfo.animationName);
        Unit.SetState(model, character, UnitState.Idle, false);
        
        model.playerCards = info.playerInfo.deck; //карты в деке;
        BattleHelper.SortBattleCards(model.playerCards, true);
        model.enemySpawnPoints = CreateSpawnPoints(info.maxSpawnPoints);
        character = SpawnUnit(model, PlayerSide.Enemy, info.enemyInfo.characterInfo, CharacterSlotIndex);
        character.priority = CharacterPriority;
        SharedGameController.SpawnUnit(character, info.enemyInfo.characterInfo.animationName);
        Unit.SetState(model, character, UnitState.Idle, false);
        model.enemyCards = info.enemyInfo.deck;
        BattleHelper.SortBattleCards(model.enemyCards, true);

        // Both decks are shuffled only after they have been sorted, so the shuffle starts from a
        // known order.
        Player.ShuffleCardsDeck(model, PlayerSide.Player);
        Player.ShuffleCardsDeck(model, PlayerSide.Enemy);

        return model;
    }

    /// <summary>
    /// Called once per tick. Most states do their work and then call SetNextRoundState, which parks
    /// roundState in Idle; Idle has no case, so nothing runs until the commit block at the bottom
    /// promotes nextRoundState. RoundEnded also has no case, so nothing in this method moves on
    /// from it.
    /// </summary>
    public static void UpdateRound(BattleModel model, int tick)
    {
        model.roundTick = tick;

        // Discards are advanced before the game-over check, so a discard already in progress
        // finishes its sub-states even after the game ends.
        UpdatePlayerDiscard(model, tick);
        UpdateEnemyDiscard(model, tick);
        
        if (!model.isGameOver)
        {
            switch (model.roundState)
            {
                case RoundState.Start:
                    BattleHelper.Log(string.Format("\n=================== round - {0} ===================\n", model.roundCounter));
                    model.activeUnit = null;
                    model.sideTurnState = SideTurnState.Idle;
                    model.roundStateEndTick = 0;
                    SharedGameController.NewRoundStarted(model.roundCounter); //анимация начала раунда
                    // roundCounter is incremented in UpdateRoundEnded, so this check sees the
                    // number of the round that is just starting.
                    if (model.roundCounter > model.suddenDeathRoundStart)
                    {
                        SetNextRoundState(model, RoundState.SuddenDeathStart);
                    }
                    else
                    {
                        SetNextRoundState(model, RoundState.PlayerPrepareTurn);
                    }
                    break;

                case RoundState.SuddenDeathStart:
                    SharedGameController.ShowBattleText(string.Empty);
                    // The commit block will not leave this state before this tick, so
                    // SuddenDeathEnd applies the effect only after the animation has finished.
                    model.roundStateEndTick = tick + BattleHelper.GetAnimationDuration(FxSuddenDeath);
                    SetNextRoundState(model, RoundState.SuddenDeathEnd);
                    break;
                
                case RoundState.SuddenDeathEnd:
                    ApplyRoundSuddenDeath(model);
                    SetNextRoundState(model, RoundState.PlayerPrepareTurn);
                    break;

                case RoundState.PlayerPrepareTurn:
                    Player.PrepareForTurn(model, model.playerSpawnPoints); //Начинаем подготовку для атаки игрока
                    SetNextRoundState(model, RoundState.EnemyPrepareTurn);
                    break;

                case RoundState.EnemyPrepareTurn:                    
                    SharedGameController.ShowBattleText("playerTurn"); //анимация хода игрока
                    SharedGameController.EnablePlayerCard(true); //включаем выбор карт у игрока
                    CheckDiscardEnemyCard(model);
                    Player.PrepareForTurn(model, model.enemySpawnPoints); //Начинаем подготовку для атаки врага
                    SetNextRoundState(model, RoundState.WaitPlayerTurn);
                    break;

                case RoundState.PlayerStartTurn:
                    Player.StartTurn(model, model.playerSpawnPoints, tick);
                    SetNextRoundState(model, RoundState.PlayerUpdateTurn);
                    break;

                case RoundState.PlayerUpdateTurn:
                    // sideRoundList holds the units still due to act this side-turn. The state
                    // alternates between UpdateTurn and UpdateUnitTurn until the list is empty, so
                    // one unit can strike several times in a round.
                    if (model.sideRoundList.Count > 0) //есть такие как Ассасин которые стоят максимально справа. Может быть 3 удара поочередно за раунд
                    {
                        Player.UpdateTurn(model, tick);
                        // This is assigned directly rather than through SetNextRoundState, so
                        // UpdateUnitTurn runs on the very next tick without waiting for idle
                        // units.
                        model.roundState = RoundState.PlayerUpdateUnitTurn;
                    }
                    else
                    {
                        SetNextRoundState(model, RoundState.EnemyStartTurn);
                    }
                    break;

                case RoundState.PlayerUpdateUnitTurn:
                    // UpdateUnitTurn returning true means the current unit's action is finished.
                    // Until then, this state repeats each tick.
                    if (Player.UpdateUnitTurn(model, tick))
                    {
                        SetNextRoundState(model, RoundState.PlayerUpdateTurn); //еще есть атаки в раунде после атаки отдельного юнита
                    }
                    break;

                case RoundState.EnemyStartTurn:
                    SharedGameController.ShowBattleText("enemyTurn");
                    Player.StartTurn(model, model.enemySpawnPoints, tick);
                    SetNextRoundState(model, RoundState.EnemyUpdateTurn);
                    break;

                case RoundState.EnemyUpdateTurn:
                    if (model.sideRoundList.Count > 0)
                    {
                        Player.UpdateTurn(model, tick);
                        model.roundState = RoundState.EnemyUpdateUnitTurn;
                    }
                    else
                    {
                        SetNextRoundState(model, RoundState.End);
                    }
                    break;

                case RoundState.EnemyUpdateUnitTurn:
                    if (Player.UpdateUnitTurn(model, tick))
                    {
                        SetNextRoundState(model, RoundState.EnemyUpdateTurn);
                    }
                    break;

                case RoundState.End:
                    // Clears the used effects for both sides and moves the round counter on, then
                    // the state machine settles in RoundEnded.
                    UpdateRoundEnded(model);
                    SetNextRoundState(model, RoundState.RoundEnded);
                    break;

                case RoundState.WaitPlayerTurn:
                    // In the tutorial, only a card choice made through SetCardIndex or
                    // DiscardPlayerCard ends the wait. Those methods set playerCardTick to the
                    // tick after the call.
                    if (TutorialManager.Instance.IsTutorialActive())
                    {
                        if (model.playerCardTick == tick)
                        {
                            SharedGameController.EnablePlayerCard(false);
                            SetNextRoundState(model, RoundState.PlayerStartTurn);
                        }
                    }
                    else
                    {
                        // This needs the exact tick, so UpdateRound must be called for every
                        // consecutive tick or the choice can be missed.
                        if (model.roundTick > MaxRoundTime || model.playerCardTick == tick)
                        {
                            SharedGameController.EnablePlayerCard(false);
                            SetNextRoundState(model, RoundState.PlayerStartTurn);
                        }
                        else if (model.roundTick % TicksInSecond == 0)
                        {
                            // This reports whole elapsed periods. For example, at roundTick 150
                            // the timer receives 3, and ticks between multiples of 50 send
                            // nothing.
                            SharedGameController.UpdateTurnTimer(model.roundTick / TicksInSecond);
                        }
                    }
                    break;
            }
        }

        // Units are updated every tick, even while a state is pending or the game is over, so
        // their attack animations can play to the end.
        UpdateUnits(model, model.playerSpawnPoints, tick);
        UpdateUnits(model, model.enemySpawnPoints, tick);

        int activeUnits = GetActiveUnits(model); //если юниты скастовали атаку и идут анимации
        // A pending state is committed only when no unit is busy, meaning every occupied slot is
        // Idle or Unknown.
        if (activeUnits == 0 && model.nextRoundState != RoundState.Unknown) //ждем пока все юниты закончат анимации атаки
        {
            // Entering RoundEnded also waits for the player's discard to return to Idle. Any
            // pending state waits until roundStateEndTick has passed.
            if (model.nextRoundState == RoundState.RoundEnded && model.playerDiscardState != CardDiscardState.Idle) //если запустили замену карты
            {
                return;
            }
            else if (model.roundStateEndTick > tick)
            {
                return;
            }
            else
            {
                // Game over is checked only when a state is committed, so isGameOver can flip only
                // between states. Once it is true, the switch above stops running.
                model.isGameOver = IsGameOver(model);
                model.roundState = model.nextRoundState;
                model.nextRoundState = RoundState.Unknown;

                if (model.isGameOver)
                {
                    BattleHelper.Log("======== Game Over ========");
                }
                else
                {
                    BattleHelper.Log("\n*********** " + model.roundState + " ***********\n");
                }
            }
        }
    }

    /// <summary>
    /// Records the player's card choice. Setting playerCardTick to the next tick makes
    /// WaitPlayerTurn move on one tick later. If the player is not currently waiting, or the index
    /// is negative, the turn starts at once without the index being stored.
    /// </summary>
    public static void SetCardIndex(BattleModel model, int index)
    {
        model.playerCardTick = model.roundTick + 1;
        if (model.roundState == RoundState.WaitPlayerTurn && index >= 0)
        {
            model.playerCardIndex = index;
        }
        else
        {
            SharedGameController.EnablePlayerCard(false);
            SetNextRoundState(model, RoundState.PlayerStartTurn);
        }
    }

    /// <summary>
    /// Player discard sequence: at playerDiscardTick the character plays a ReplaceCard animation.
    /// When that animation ends, a new card is drawn and the RequestCard animation plays. When that
    /// ends, the state returns to Idle. Each step fires only on its exact tick.
    /// </summary>
    private static void UpdatePlayerDiscard(BattleModel model, int tick)
    {
        if (tick == model.playerDiscardTick) //замена карты после того как выбраная карта игрока уже провела спец действае
        {
            model.playerDiscardState = CardDiscardState.Start;
            // If the animation lasts 0 ticks, the Start case below matches in this same call and
            // the new card is requested immediately.
            model.playerDiscardStateTick = tick + BattleHelper.GetAnimationDuration(animDiscardCard); //задержка до анимации замены карты
            SharedGameController.PlayUnitStateAnimation(Player.GetCharacter(model, PlayerSide.Player), UnitAnimationState.ReplaceCard);
        }
        switch (model.playerDiscardState)
        {
            case CardDiscardState.Start:
                if (model.playerDiscardStateTick == tick)
                {
                    Player.RequestNewCard(model, PlayerSide.Player); //здесь идет поиск и назначение новой карты из деки
                    
                    var currentCard = Player.GetCurrentCard(model, PlayerSide.Player);
                    var cardInfo = BattleHelper.GetBattleCard(currentCard);
                    var character = Player.GetCharacter(model, PlayerSide.Player);
                    // The character's special action is repointed to the newly drawn card's
                    // action, so the next attack uses the replacement card.
                    character.specialActionUID = cardInfo.actionUID;

                    // The UI is refreshed from playerCards at playerCardIndex, which
                    // DiscardPlayerCard set to the discarded slot.
                    SharedGameController.UpdatePlayerCardInfo(model.playerCards[model.playerCardIndex], model.playerCardIndex);
                    model.playerDiscardStateTick = tick + BattleHelper.GetAnimationDuration(animRequestCard + "p");
                    model.playerDiscardState = CardDiscardState.End;
                     SharedGameController.PlayUnitStateAnimation(Player.GetCharacter(model, PlayerSide.Player), UnitAnimationState.RequestCard);
                }
                break;

            case CardDiscardState.End:
                if (model.playerDiscardStateTick == tick)
                {
                    model.playerDiscardState = CardDiscardState.Idle;
                }
                break;
        }
    }

    /// <summary>
    /// The enemy runs the same sequence without animations. For example, with enemyDiscardTick 40,
    /// the card is requested at tick 40, the state goes to End with a target of 41, and it becomes
    /// Idle at tick 41.
    /// </summary>
    private static void UpdateEnemyDiscard(BattleModel model, int tick)
    {
        if (tick == model.enemyDiscardTick)
        {
            model.enemyDiscardState = CardDiscardState.Start;
            model.enemyDiscardStateTick = tick;
        }
        switch (model.enemyDiscardState)
        {
            case CardDiscardState.Start:
                if (model.enemyDiscardStateTick == tick)
                {
                    Player.RequestNewCard(model, PlayerSide.Enemy);

                    var currentCard = Player.GetCurrentCard(model, PlayerSide.Enemy);
                    var cardInfo = BattleHelper.GetBattleCard(currentCard);
                    var character = Player.GetCharacter(model, PlayerSide.Enemy);
                    character.specialActionUID = cardInfo.actionUID;

                    model.enemyDiscardStateTick = tick + 1;
                    model.enemyDiscardState = CardDiscardState.End;
                }
                break;

            case CardDiscardState.End:
                if (model.enemyDiscardStateTick == tick)
                {
                    model.enemyDiscardState = CardDiscardState.Idle;
                }
                break;
        }
    }

    /// <summary>
    /// Parking in Idle stops the switch from running the current case again while UpdateRound waits
    /// to commit the pending state.
    /// </summary>
    static void SetNextRoundState(BattleModel model, RoundState state)
    {
        model.roundState = RoundState.Idle;
        model.nextRoundState = state;
    }

    /// <summary>
    /// While a discard tick is set (not -1) or the game is over, requests are ignored. Setting both
    /// ticks to the next tick starts the discard and also ends a WaitPlayerTurn wait on that same
    /// tick.
    /// </summary>
    public static void DiscardPlayerCard(BattleModel model, int cardIndex)
    {
        if (model.isGameOver || model.playerDiscardTick != -1) return;
        model.playerCardIndex = cardIndex;
        model.playerDiscardTick = model.roundTick + 1;
        model.playerCardTick = model.roundTick + 1;
    }

    /// <summary>
    /// Picks the enemy card index from 0 to 2. If the enemy cannot afford that card and has not
    /// already checked it, it may schedule a swap.
    /// </summary>
    public static void CheckDiscardEnemyCard(BattleModel model)
    {
        model.enemyCardIndex = BattleHelper.RandomRange(model, 0, 3);
        var character = Player.GetCharacter(model, PlayerSide.Enemy);
        var currentCard = Player.GetCurrentCard(model, PlayerSide.Enemy);
        var cardInfo = BattleHelper.GetBattleCard(currentCard);
        // The chosen card's action becomes the enemy character's special action whether or not a
        // swap follows.
        character.specialActionUID = cardInfo.actionUID;
        var spAction = BattleHelper.GetSpecialActionInfo(character.specialActionUID);
        var manaCost = Player.GetCharacterCardManacost(model, character, spAction, cardInfo);
        // The swap roll happens only when the enemy lacks mana for the card and this card id
        // differs from the last one checked, so the same card is not rolled twice in a row.
        if (currentCard != model.lastCheckedCard && character.mp < manaCost)
        {
            model.lastCheckedCard = currentCard;
            var chance = 0f;
            // The chance grows with the gap between the two forces. For example, with pForce 30
            // and mForce 10, (30 - 10) / 30 / 3 = 0.222, which is passed as 22.2 percent. The
            // largest possible value is just under a third.
            if (model.pForce > model.mForce)
            {
                chance = (float)(model.pForce - model.mForce) / (float)model.pForce / 3f;
            }
            else if (model.pForce < model.mForce)
            {
                chance = (float)(model.mForce - model.pForce) / (float)model.mForce / 3f;
            }
            else
            {
                // Equal forces give 50 percent. This branch also covers both forces being 0, which
                // avoids a division by zero.
                chance = 0.5f;
            }
            if (BattleHelper.CheckChance(model, chance * 100) && !model.isGameOver)
            {
                // Schedules the swap ten ticks from now.
                model.enemyDiscardTick = model.roundTick + 10;
            }
        }
    }

    static void UpdateRoundEnded(BattleModel model)
    {
        Player.ClearUnitsUsedEffects(model, PlayerSide.Player);
        Player.ClearUnitsUsedEffects(model, PlayerSide.Enemy);
        model.roundCounter++;
    }

    static void ApplyRoundSuddenDeath(BattleModel model)
    {
        // Both arrays are walked with one index based on the player array's length. This relies on
        // both arrays being created with the same maxSpawnPoints, as CreateBattleModel does.
        var info = BattleHelper.GetEffectInfo(SuddenDeathEffectUID);
        for (int i = 0; i < model.playerSpawnPoints.Length; i++)
        {
            var unit = model.playerSpawnPoints[i];
            if (unit != null)
            {
                Effect.ApplySuddenDeath(model, unit, info);
            }
            unit = model.enemySpawnPoints[i];
            if (unit != null)
            {
                Effect.ApplySuddenDeath(model, unit, info);
            }
        }
    }

    static void UpdateUnits(BattleModel model, UnitModel[] units, int tick)
    {
        for (int i = 0; i < units.Length; i++)
        {
            UnitModel unit = units[i];
            if (unit != null)
            {
                Unit.Update(model, unit, tick);
            }
        }
    }

    static int GetActiveUnits(BattleModel model)
    {
        int count = 0;
        for (int i = 0; i < model.playerSpawnPoints.Length; i++)
        {
            UnitModel unit = model.playerSpawnPoints[i];
            if (unit != null && unit.state != UnitState.Idle && unit.state != UnitState.Unknown)
            {
                count++;
            }
            unit = model.enemySpawnPoints[i];
            if (unit != null && unit.state != UnitState.Idle && unit.state != UnitState.Unknown)
            {
                count++;
            }
        }
        return count;
    }

    static UnitModel[] CreateSpawnPoints(int capacity)
    {
        // Every slot starts empty (null). Slot 0 is taken by the character in CreateBattleModel.
        var spawn = new UnitModel[capacity];
        for (int i = 0; i < spawn.Length; ++i)
        {
            spawn[i] = null;
        }
        return spawn;
    }

    /// <summary>
    /// Creates a unit from an info template and stores it in the side's spawn array. Returns null
    /// when there is no free slot and targetSlot is not an occupied slot. Priority orders the
    /// summoned units: tanks go to the lowest value, and others go one above the current highest.
    /// </summary>
    public static UnitModel SpawnUnit(BattleModel model, PlayerSide side, BattleUnitInfo info, int targetSlot, bool unknownCard = false)
    {
        int highestPriority = -1;
        int lowestPriority = 0;
        int spawnSlot = -1;
        int spawnCardId = -1;
        CardSchool spawnSchool = CardSchool.Unknown;
        
        var spawn = Player.GetSpawnPoints(model, side);
        for (int i = 0; i < spawn.Length; ++i)
        {
            var unit = spawn[i];
            if (unit == null)
            {
                if (spawnSlot < 0) //находим первый пустой слот для юнита
                {
                    spawnSlot = i;
                }
            }
            else if(i != CharacterSlotIndex)
            {
                // Because this is else-if, a unit that raises highestPriority is not tested
                // against lowestPriority. lowestPriority starts at 0, so it only moves for
                // negative priorities. For example, with summoned priorities 0 and 1, highest
                // becomes 1 and lowest stays 0.
                if (unit.priority > highestPriority) // тут находим старший приоритет юнита
                {
                    highestPriority = unit.priority;
                }
                else if (unit.priority < lowestPriority)
                {
                    lowestPriority = unit.priority;
                }
            }
        }

        // An occupied target slot wins over the first free slot. The new creature then takes that
        // slot's place in the array, replacing the unit that was there.
        if (targetSlot != -1 && spawn[targetSlot] != null)
        {
            spawnSlot = targetSlot;// место для юнита если таргетом нашего существа является наш персонаж.
        }
        if (spawnSlot < 0)//пытаемся призвать существо ,но нет подходящего слота. true - есть слот для призыва
        {
            return null; //нет слотов для спавна юнита
        }
       

        if (spawnSlot != CharacterSlotIndex) //если призванный юнит это НЕ наш игровой персонаж
        {
            // A summoned unit takes the id and school of the side's current card only after a card
            // index has been chosen. Otherwise it keeps id -1 and school Unknown.
            if ((side == PlayerSide.Player ? model.playerCardIndex : model.enemyCardIndex) != -1)
            {
                var currentCard = Player.GetCurrentCard(model, side);
                var cardInfo = BattleHelper.GetBattleCard(currentCard);
                spawnCardId = cardInfo.id; //корректируем ID карты
                spawnSchool = cardInfo.cardSchool;
            }
            // When unknownCard is set, the creature has no card id (-1) and is always given the
            // Forest school.
            if (unknownCard) // призыв существа Вомбата с обратной стороны
            {
                spawnCardId = -1;
                if(info.animationName.Equals("frog"))
                {
                }
                spawnSchool = CardSchool.Forest;
            }
        }
        else //если призванный юнит это наш игровой персонаж
        {
            // Card id 0 marks the unit placed in the character slot.
            spawnCardId = 0; //корректируем ID карты
        }

        var creature = new UnitModel();
        spawn[spawnSlot] = creature;
        creature.hasNormalAttack = info.hasNormalAttack;
        creature.damage = info.damage;
        creature.critChance = info.critChance;
        creature.critMultiplier = info.critMultiplier;
        creature.avoidChance = info.avoidChance; //уклонение
        creature.hpMax = info.hpMax;
        creature.hpRegeneration = info.hpRegeneration;
        creature.mpMax = info.manaMax;
        creature.manaRegeneration = info.manaRegeneration;
        creature.mp = info.manaValue; //мана
        // This first hp value is computed again after the equipment bonuses below have raised
        // hpMax.
        creature.hp = Unit.GetHpMax(creature);
        creature.creatureCardId = spawnCardId;
        creature.school = spawnSchool;
        creature.bonusDamage = 0;
        creature.bonusCritChance = 0;
        creature.bonusAvoidChance = 0;
        creature.effDamage = 0;
        creature.effCritChance = 0;
        creature.effCritMultiplier = 0;
        creature.effAvoidChance = 0;
        creature.instanceId = GenerateUnitInstanceId(model);
        creature.isTank = info.isTank;
        creature.slotId = spawnSlot;
        creature.side = side;

        // Every summoned unit, including the new creature itself, is moved up by one, and then the
        // tank takes lowestPriority. For example, units at 1 and 2 become 2 and 3, and the tank
        // gets 0. Priority is assigned after the loop so the loop's increment does not stick to
        // the tank.
        if (creature.isTank)
        {
            for (int i = 0; i < spawn.Length; ++i)
            {
                var unit = spawn[i];
                if (unit != null && i != CharacterSlotIndex)
                {
                    unit.priority++;
                }
            }
            creature.priority = lowestPriority; // если тянка то кладет в максимально правый слот
        }
        else
        {
            // With no other summoned units, highestPriority is still -1, so the first non-tank
            // unit gets 0.
            creature.priority = highestPriority + 1; // меняем приоритет для наших существ нашей стороны
        }
        creature.precisionValue = 0;
        if (info.equipmentEffects != null) //итемы из ид-шников тоест таблицы DigitalItemEffects
        {
            creature.equipmentEffects = new Dictionary<ItemSpecialType, List<int>>();
            for (int i = 0; i < info.equipmentEffects.Count; i++)
            {
                // Entries for which BattleHelper.IsNotEquip returns false are skipped. The rest
                // add their stat deltas directly to the creature.
                if (!BattleHelper.IsNotEquip(info.equipmentEffects[i]))
                    continue;

                ItemEffectData effect = BattleHelper.GetItemEffectData(info.equipmentEffects[i], false);
                creature.critMultiplier += effect.critMultiplier;
                creature.critChance += effect.critChance;
                creature.damage += effect.damage;
                creature.hpMax += effect.hpMax;
                creature.mpMax += effect.manaMax;
                creature.manaRegeneration += effect.manaRegen;
                creature.hpRegeneration += effect.hpRegen;
                creature.mp += effect.manaValue;
                if (effect.specialType != ItemSpecialType.None)// Если эффект это спец-эффект.ID из таблицы DigitalItemEffect вытаскиваем по типу степ-эффекта.Дамаг,Механика и тд
                {
                    // Special effects are grouped by type, and each type keeps a list of effect
                    // uids. Only Damage effects also add to precisionValue, through the
                    // ItemEffectDamageData cast.
                    if(!creature.equipmentEffects.ContainsKey(effect.specialType))
                    {
                        creature.equipmentEffects.Add(effect.specialType, new List<int>());
                    }
                    creature.equipmentEffects[effect.specialType].Add(effect.uid);
                    if(effect.specialType == ItemSpecialType.Damage)
                    {
                        creature.precisionValue += ((ItemEffectDamageData)effect).precision;
                    }
                }
            }
        }

        //этот блок отвечает за итемы из OssibleItems
        if (Unit.IsCharacter(creature) && info.equipment != null)//если это наш главный персонаж
        {
            foreach(var equipItem in info.equipment)//перебираем доступные итемы(надетые) из итема персонажа PossibleItems
            {
                // For the enemy, the id passed to GetItemStat is the enemy seed cast to int, not a
                // system id.
                int idPlayer = side == PlayerSide.Player ? model.playerSysId : (int)model.enemySeed;//если мы или враг

                // Keys below 99 are skipped and never looked up.
                if (equipItem.Key < 99)
                {
                    continue;
                }
                ItemStats itemStat = BattleHelper.GetItemStat(idPlayer, equipItem.Key, equipItem.Value, creature.side == PlayerSide.Player);
                if (itemStat == null)//редкие итемы из OssibleItems без редкости. Просто пропускаем
                {
                    continue;
                }
                BattleHelper.Log("Id: " + idPlayer + " Damage: " + itemStat.damage);//лог урона, что даем бонусом
                
                creature.damage += itemStat.damage;
                creature.hpMax += itemStat.hpMax;
                creature.critChance += itemStat.critChance;
                creature.avoidChance += itemStat.avoidChance;
                creature.critMultiplier += itemStat.critMultoplayer;
                creature.hpRegeneration += itemStat.hpRegen;
                creature.mpMax += itemStat.manaMax;
                creature.manaRegeneration += itemStat.manaRegen;
                creature.mp += itemStat.manaValue;
            }
        }

        // This recomputes hp so the creature starts at full health including the equipment bonuses
        // to hpMax.
        creature.hp = Unit.GetHpMax(creature);
        // precisionValue is rounded once, after all Damage effects have been summed.
        creature.precisionValue = BattleHelper.RoundDouble(creature.precisionValue);
        creature.specialActionUID = info.specialActionUID;
        creature.deathActionUID = info.deathActionUID;
        creature.animationName = info.animationName;
        
        creature.turnState = UnitTurnState.Unknown;
        creature.state = UnitState.Unknown;
        creature.moveState = UnitMoveState.Unknown;
        creature.stateEndTick = -1;
        creature.isDead = false;
        
        creature.manaCost = -1;
        creature.targets = null;
        creature.isStunned = false;
        creature.shieldHitPoints = 0;
        creature.isFreeSpecial = false;
        creature.isSpecialAttack = false;
        creature.willAttackAfterSpecial = false;
        creature.freeRepeatSpecial = false;
        
        creature.stateTurnEndTick = -1;
        creature.stateMoveEndTick = -1;
        creature.activeTargetIndex = 0;
        
        // These defaults capture stats after all equipment bonuses, so they include item bonuses
        // rather than only the base info values.
        creature.hpDefault = creature.hpMax;
        creature.damageDefault = creature.damage;
        creature.swarmCreaturesAmount = info.swarmCreaturesAmount;
        // Every swarm member starts ready.
        creature.swarmCreaturesReady = creature.swarmCreaturesAmount;
        creature.attackTillTheEnd = false;

        if (creature.animationName == "ghostWarrior")
            creature.attackTillTheEnd = true;

        return creature;
    }

    /// <summary>
    /// Post-increment, so ids start at 0. In CreateBattleModel the player character gets 0 and the
    /// enemy character gets 1.
    /// </summary>
    static int GenerateUnitInstanceId(BattleModel model)
    {
        int id = model.unitInstanceIdCounter;
        model.unitInstanceIdCounter++;
        return id;
    }

    /// <summary>
    /// True only after game over, when the result is not a draw and the player's character exists
    /// and is alive.
    /// </summary>
    public static bool IsPlayerWon(BattleModel model)
    {
        if (!model.isGameOver || IsNoWinner(model)) return false;
        var character = Player.GetCharacter(model, PlayerSide.Player);
        return character != null && !character.isDead;
    }

    /// <summary>
    /// A draw means both characters are missing or dead once the game is over.
    /// </summary>
    public static bool IsNoWinner(BattleModel model)
    {
        if (!model.isGameOver) return false;
        var playerCharacter = Player.GetCharacter(model, PlayerSide.Player);
        var enemyCharacter = Player.GetCharacter(model, PlayerSide.Enemy);
        return (playerCharacter == null || playerCharacter.isDead) && (enemyCharacter == null || enemyCharacter.isDead);
    }

    /// <summary>
    /// The game ends as soon as either character is missing or dead. UpdateRound calls this only
    /// when committing a state.
    /// </summary>
    static bool IsGameOver(BattleModel model)
    {
        var playerCharacter = Player.GetCharacter(model, PlayerSide.Player);
        var enemyCharacter = Player.GetCharacter(model, PlayerSide.Enemy);
        if (playerCharacter == null || playerCharacter.isDead) return true;
        if (enemyCharacter == null || enemyCharacter.isDead) return true;
        return false;
    }

}
