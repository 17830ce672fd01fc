/*
 * Detects and plays card combos during a battle. RememberCard records each side's played card ids,
 * and RememberSpawnedUnit stores the activating unit. UsePassedCard matches the latest card of the
 * unit's side against every ComboInfo from BattleHelper and queues the matches in
 * model.combosToPlay. DoCombo plays only the first queued combo and GetDamage reads that same
 * entry, so both rely on the list already being filled.
 */
using System.Collections.Generic;
using System;
using System.Linq;

public static class ComboManager
{
    /// <summary>
    /// Caps how many earlier windows FindLastDifferentSchoolCombo looks back over.
    /// </summary>
    private const int MaxSequenceDepth = 3;
    private const int SameSchoolSequenceDepth = 5;

    /// <summary>
    /// Per-level bonus added to the stun chance in DoStunningCurseCombo.
    /// </summary>
    private const int StunLevelKoeff = 3;

    /// <summary>
    /// Cards are appended in play order. The last entry is what UsePassedCard and
    /// DoStunningCurseCombo treat as the card just played.
    /// </summary>
    public static void RememberCard(BattleModel model, int cardId, PlayerSide side)
    {
        if (side == PlayerSide.Player) {
            model.comboPlayerCards.Add(cardId);
        } else {
            model.comboEnemyCards.Add(cardId);
        }
    }

    public static void RememberSpawnedUnit(BattleModel model, UnitModel unit)
    {
        // Later combo steps use this unit as the activator and drop it from their participant
        // lists.
        model.comboActivatorUnit = unit;
    }

    // возвращает true если можно отыграть комбо
    public static bool UsePassedCard(BattleModel model, UnitModel unit)
    {
        int[] cards;
        if (unit.side == PlayerSide.Player) {
            cards = model.comboPlayerCards.ToArray();
        }
        else {
            cards = model.comboEnemyCards.ToArray();
        }

        ComboInfo[] combos = BattleHelper.GetAllCombos();
        // Only the most recently remembered card of this side is tested. Creatures and Sequence
        // combos also need it to be in essentialCards.
        BattleCardInfo cardInfo = BattleHelper.GetBattleCard(cards[cards.Length-1]);

        // цикл по комбо
        for (int i = 0; i < combos.Length; i++) {
            ComboInfo combo = combos[i];
            switch (combo.family) {
                // ищем сочетания по фракции
                case ComboFamily.Creatures: {
                    if (!BattleHelper.ListContains(combo.essentialCards, cardInfo.id)) {
                        break;
                    }

                    // With minAmount 3, three alive units on this side whose card ids are in
                    // combo.cards queue the combo. When sameCards is set, those ids must also
                    // equal the played card. Two units would not be enough.
                    List<UnitModel> units = GetCreaturesOnField(model, unit.side, combo, cardInfo.id);
                    if (units.Count >= combo.minAmount) {
                        model.combosToPlay.Add(combo);
                    }
                    break;
                };
                // ищем комбинации карт (например катапульта + баллиста)
                case ComboFamily.Sequence: {
                    bool isValid = true;

                    // The played card must be essential, and more than minAmount cards must have
                    // been played.
                    if (BattleHelper.ListContains(combo.essentialCards, cardInfo.id) && cards.Length > combo.minAmount) {
                        // Matching starts at the card before the last and walks backwards.
                        // combo.cards[0] must be the previous card, combo.cards[1] the one before
                        // it, and so on; any mismatch rejects the combo.
                        int cardIndex = cards.Length-2;
                        for (int j = 0; j < combo.cards.Count; j++) {
                            BattleCardInfo battleCard = BattleHelper.GetBattleCard(cards[cardIndex-j]);
                            if (combo.cards[j] != battleCard.id) {
                                isValid = false;
                            }
                        }
                    }
                    else {
                        isValid = false;
                    }

                    if (isValid) {
                        model.combosToPlay.Add(combo);
                    }
                    break;
                };
                case ComboFamily.DifferntShcools: {
                    if (cards.Length < combo.minAmount) {
                        break;
                    }
                    List<CardSchool> schools = new List<CardSchool>();
                    int lastIndex = cards.Length-1;
                    // Collects the distinct schools of the last minAmount cards; the combo needs
                    // all of them to differ.
                    for (int j = lastIndex; j > lastIndex - combo.minAmount; j--) {
                        BattleCardInfo battleCard = BattleHelper.GetBattleCard(cards[j]);
                        if (!BattleHelper.ListContains(schools, battleCard.cardSchool)) {
                            schools.Add(battleCard.cardSchool);
                        }
                    }
                    // Если последний раз уччитались, но комбо не было
                    if (schools.Count == combo.minAmount && FindLastDifferentSchoolCombo(cards, combo.minAmount, lastIndex)) {
                        model.combosToPlay.Add(combo);
                    }
                    break;
                }
            }
        }
        // True whenever combosToPlay holds anything, including entries added before this call,
        // because the list is not cleared here.
        return model.combosToPlay.Count > 0;
    }

    /// <summary>
    /// Returns true when exactly minAmount cards were played. Otherwise it returns true only if no
    /// window of minAmount cards, shifted back by 1 up to max positions, has all-different schools.
    /// For example, schools A, A, B, C with minAmount 3 give max 1; the window A, A, B has two
    /// schools, so the result is true. With A, B, C, D the window A, B, C differs fully, so the
    /// result is false.
    /// </summary>
    static bool FindLastDifferentSchoolCombo(int[] cards, int minAmount, int lastIndex) {
        if (cards.Length-minAmount == 0) {
            return true;
        }

        // Остаток не кратен количеству карт, проверим, что за карты написаны последними в результате сундчита последнего комбо для этой фракции
        int max = BattleHelper.Min(cards.Length-minAmount, MaxSequenceDepth);
        for (int i = 1; i <=  max; i++) {
            List<CardSchool> schools = new List<CardSchool>();
            for (int j = lastIndex-i; j > lastIndex - minAmount - i; j--) {
                BattleCardInfo battleCard = BattleHelper.GetBattleCard(cards[j]);
                if (!BattleHelper.ListContains(schools, battleCard.cardSchool)) {
                    schools.Add(battleCard.cardSchool);
                }
            }

            // В оставшихся картах что-то отыгрывается
            if (schools.Count == minAmount) {
                return false;
            }
        }

        return true;
    }

    public static void DoCombo(BattleModel model, UnitModel unit)
    {
        // Only the first queued combo is played, and it is not removed from the list here.
        ComboInfo combo = model.combosToPlay[0];

        BattleHelper.Log("Do combo: " + combo.name);

        switch (combo.type) {
            case ComboType.Caleidoscope:
                DoCaleidoscopeCombo(model, unit, combo);
                break;
            case ComboType.HellPack:
                DoHellPackCombo(model, unit, combo);
                break;
            case ComboType.HighElemental:
                DoHighElementalCombo(model, unit, combo);
                break;
            case ComboType.Sacrifice:
                DoSacrificeCombo(model, unit, combo);
                break;
            case ComboType.StunningCurse:
                DoStunningCurseCombo(model, unit, combo);
                break;
            case ComboType.TotemPower:
                DoTotemPowerCombo(model, unit, combo);
                break;
        }
    }

    static void DoCaleidoscopeCombo(BattleModel model, UnitModel unit, ComboInfo combo)
    {
        UnitModel character = Player.GetCharacter(model, unit.side);
        // Gives the combo side's own character combo.param mana.
        Unit.IncreaseMana(character, combo.param, true);
        SharedGameController.PlayComboEffect(null, new UnitModel[]{ character }, combo);
    }

    static void DoFireTotemCombo(BattleModel model, UnitModel unit, ComboInfo combo)
    {
        List<UnitModel> units = GetCreaturesOnField(model, unit.side, combo, model.comboActivatorUnit.creatureCardId);
    }

    static void DoHellPackCombo(BattleModel model, UnitModel unit, ComboInfo combo)
    {
        // Participants are matched on the activator's creature card id. The activator itself is
        // then dropped so it cannot be picked.
        List<UnitModel> units = GetCreaturesOnField(model, unit.side, combo, model.comboActivatorUnit.creatureCardId);
        RemoveActivatorUnit(model, units);

        UnitModel random = units[BattleHelper.RandomRange(model, 0, units.Count)];
        // A stunned pick has each stun effect's lifeTime set to 0 and is reset to Idle.
        if (random.isStunned) {
            for (int i = 0; i < random.effects.Count; i++) {
                EffectInfo effectinfo = BattleHelper.GetEffectInfo(random.effects[i].effectUID);
                if (effectinfo.type.Equals(EffectType.Stun)) {
                    random.effects[i].lifeTime = 0;
                    random.isStunned = false;
                    Unit.SetTurnState(model, random, UnitTurnState.Idle);
                }
            }
        }

        Unit.ClearUnitUsedEffects(random);
        // Inserting at index 0 puts the unit ahead of every other unit in sideRoundList.
        model.sideRoundList.Insert(0, random);

        SharedGameController.PlayComboEffect(new UnitModel[0], new UnitModel[]{ random }, combo);
    }

    static void DoHighElementalCombo(BattleModel model, UnitModel unit, ComboInfo combo)
    {
        List<UnitModel> units = GetCreaturesOnField(model, unit.side, combo, model.comboActivatorUnit.creatureCardId);
        RemoveActivatorUnit(model, units);

        // The first remaining participant is merged with the activator, and both are replaced by
        // the unit that Absorb spawns.
        UnitModel winner = Absorb(model, units[0], model.comboActivatorUnit);
        SharedGameController.PlayComboEffect(new UnitModel[]{ units[0] }, new UnitModel[]{ winner }, combo, "HighElemental_FX");
    }

    static void DoSacrificeCombo(BattleModel model, UnitModel unit, ComboInfo combo)
    {
        List<UnitModel> units = GetCreaturesOnField(model, unit.side, combo, model.comboActivatorUnit.creatureCardId);
        RemoveActivatorUnit(model, units);

        // play remove FX
        SharedGameController.PlayComboEffect(new UnitModel[]{ units[0] }, null, combo);

        // Same merge as the HighElemental combo, but the removal effect plays before Absorb and
        // the spawn effect after it, as two separate calls.
        UnitModel winner = Absorb(model, units[0], model.comboActivatorUnit);

        SharedGameController.PlayComboEffect(null, new UnitModel[]{ winner }, combo);
    }

    static void DoStunningCurseCombo(BattleModel model, UnitModel unit, ComboInfo combo)
    {
        // Targets are chosen from combo.target before the stun loop reads unit.targets.
        SetTarget(model, unit, combo);
        BattleActionInfo actionInfo = BattleHelper.GetSpecialActionInfo(unit.specialActionUID);

        EffectInfo stEffectInfo = new EffectInfo();
        EffectInfo emptyEffectInfo = new EffectInfo();

        // поиск эффекта нужного типа
        for (int i = 0; i < actionInfo.effects.Count; i++) {
            EffectInfo effectInfo = BattleHelper.GetEffectInfo(actionInfo.effects[i]);
            if (effectInfo.type == EffectType.Stun) {
                stEffectInfo = effectInfo;
            }
        }

        for (int i = 0; i < unit.targets.Length; i++) {
            int[] cards;
            if (unit.side == PlayerSide.Player) {
                cards = model.comboPlayerCards.ToArray();
            }
            else {
                cards = model.comboEnemyCards.ToArray();
            }
            BattleCardInfo cardInfo = BattleHelper.GetBattleCard(cards[cards.Length-1]);
            // Each target rolls separately. For example, combo.param 20 with the last card at
            // level 2 gives 20 + 2 * 3 = 26.
            double chance = combo.param + cardInfo.level * StunLevelKoeff;
            if (BattleHelper.CheckChance(model, chance) && stEffectInfo.type == EffectType.Stun) {
                Unit.AddEffect(model, unit, unit.targets[i], stEffectInfo.uid, emptyEffectInfo);
                // The stun FX plays only if the target ended up stunned and is still alive.
                if (unit.targets[i].isStunned && !unit.targets[i].isDead) {
                    Unit.PlayStunFx(model, unit.targets[i]);
                }
            }
        }
    }

    static void DoTotemPowerCombo(BattleModel model, UnitModel unit, ComboInfo combo)
    {
        List<UnitModel> units = GetCreaturesOnField(model, unit.side, combo, model.comboActivatorUnit.creatureCardId);
        RemoveActivatorUnit(model, units);

        // The other totems first charge the activator, then the activator shoots the enemy
        // character. The damage itself comes from GetDamage.
        SharedGameController.PlayComboEffect(units.ToArray(), new UnitModel[]{ model.comboActivatorUnit }, combo, "charge");

        PlayerSide side = Player.GetOppositeSide(unit.side);
        UnitModel character = Player.GetCharacter(model, side);
        SharedGameController.PlayComboEffect(new UnitModel[]{ model.comboActivatorUnit }, new UnitModel[]{ character }, combo, "shoot");

        SetTarget(model, unit, combo);
    }

    static UnitModel Absorb(BattleModel model, UnitModel removeUnit, UnitModel changeUnit)
    {
        BattleActionInfo summonInfo;
        // A positive specialActionUID selects the special action, otherwise the death action is
        // used; its creatureInfo defines the spawned unit.
        if (changeUnit.specialActionUID > 0) {
            summonInfo = BattleHelper.GetSpecialActionInfo(changeUnit.specialActionUID);
        }
        else {
            summonInfo = BattleHelper.GetSpecialActionInfo(changeUnit.deathActionUID);
        }

        // The new unit is spawned into changeUnit's side and slot while changeUnit still exists.
        // Both old units are then removed from the turn order, the model and the view.
        UnitModel winner = BattleController.SpawnUnit(model, changeUnit.side, summonInfo.creatureInfo, changeUnit.slotId, true);

        Player.RemoveUnitFromTurn(model, removeUnit);
        Player.RemoveUnit(model, removeUnit.side, removeUnit.instanceId);
        SharedGameController.RemoveUnit(removeUnit);

        Player.RemoveUnitFromTurn(model, changeUnit);
        Player.RemoveUnit(model, changeUnit.side, changeUnit.instanceId);
        SharedGameController.RemoveUnit(changeUnit);

        Unit.SetTurnState(model, winner, UnitTurnState.Unknown);
        SharedGameController.SpawnUnit(winner, summonInfo.creatureInfo.animationName);
        SharedGameController.EnableUnitView(winner, false);

        Unit.SetState(model, winner, UnitState.StartSpawn, false);

        BattleHelper.Log(string.Format("'{0}' (instanceId = {1}) was summonned by {2} (instanceId = {3}). creature card id = {4}", Unit.GetUnitDebugName(winner), winner.instanceId, Unit.GetUnitDebugName(changeUnit), changeUnit.instanceId, winner.creatureCardId));
        return winner;
    }

    public static double GetDamage(BattleModel model, UnitModel unit)
    {
        ComboInfo combo = model.combosToPlay[0];
        switch (combo.type) {
            case ComboType.TotemPower: {
                // Counts all matching units, including the activator, because this list is freshly
                // built. For example, param 5 with three totems gives 15.
                List<UnitModel> units = GetCreaturesOnField(model, unit.side, combo, model.comboActivatorUnit.creatureCardId);
                return combo.param * units.Count;
            }
        }
        BattleHelper.Log("Not implemented damage");
        return 0;
    }

    static void SetTarget(BattleModel model, UnitModel unit, ComboInfo combo)
    {
        // Character targets the opposing character and All targets every alive opposing unit; any
        // other target leaves targets null.
        switch (combo.target) {
            case ActionTarget.Character: {
                UnitModel targetUnit = Player.GetCharacter(model, Player.GetOppositeSide(unit.side));
                unit.targets = new UnitModel[]{ targetUnit };

                break;
            }
            case ActionTarget.All:
                unit.targets = Player.GetAliveUnits(model, Player.GetOppositeSide(unit.side)).ToArray();
                break;
            default:
                unit.targets = null;
                break;
        }
    }

    // Т.к. юниты могут повторяться, возвращается новый массив юнитов
    static List<UnitModel> GetCreaturesOnField(BattleModel model, PlayerSide side, ComboInfo comboInfo, int lastCardId)
    {
        // A unit qualifies when its creature card id is in combo.cards and, for sameCards combos,
        // also equals lastCardId.
        List<UnitModel> units = new List<UnitModel>();
        UnitModel[] sideUnits = Player.GetAliveUnits(model, side).ToArray();
        for (int j = 0; j < sideUnits.Length; j++) {
            if (BattleHelper.ListContains(comboInfo.cards, sideUnits[j].creatureCardId)) {
                if (!comboInfo.sameCards || sideUnits[j].creatureCardId == lastCardId) {
                    units.Add(sideUnits[j]);
                }
            }
        }

        return units;
    }

    static void RemoveActivatorUnit(BattleModel model, List<UnitModel> participants)
    {
        // Only the first unit with the activator's instanceId is removed.
        for (int i = 0; i < participants.Count; i++) {
            if (participants[i].instanceId == model.comboActivatorUnit.instanceId) {
                participants.RemoveAt(i);
                break;
            }
        }
    }
}
