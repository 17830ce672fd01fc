/*
 * Drives a battle unit through a tick-based loop built from three state machines. Update advances
 * UnitState, the animation-timed actions (spawn, attack, hit, death, death specials, instakill),
 * and UnitMoveState, the walk toward and back from a target. UpdateTurn advances UnitTurnState,
 * the turn sequence of choosing targets, placing cards, casting specials, requesting cards and
 * playing combos. Each state stores an end tick taken from clip durations, and a machine moves on
 * only when the current tick equals that stored value. Combat resolution (misses, crits, shields,
 * lifesteal, revenge, equipment runes, effects) and target selection change UnitModel and
 * BattleModel directly and push visual changes through SharedGameController.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Unit
{
    /// <summary>
    /// Death effect names. OnEnterState first joins them to animationName with an underscore to
    /// look for a unit-specific clip. When that clip has zero duration it falls back to these bare
    /// names.
    /// </summary>
    private const string FxDeathStart = "fx_death_start";
    private const string FxDeathEnd = "fx_death_end";

    /// <summary>
    /// Spawn clip names, used only when a unit has no spawnAnimation. With a spawnAnimation, that
    /// prefix plus "_spawn_start", "_spawn" and "_spawn_end" is used instead.
    /// </summary>
    public const string AnimSpawnStart = "spawn_start";
    private const string AnimSpawnEnd = "spawn_end";
    /// <summary>
    /// Effect played on the unit at the front of sideRoundList during an instakill. Its "_start"
    /// and "_end" clip durations time the InstakillStart and InstakillEnd states.
    /// </summary>
    private const string AnimInstakill = "fx_finger_apply";
    public const string FxSpawn = "spawn";
    public const string FxDeath = "death";
    public const string FxPowerIn = "_powerIn";
    public const string FxPowerOut = "_powerOut";

    /// <summary>
    /// The spores explosion plays on the dying unit and a cloud is requested toward each
    /// neighbouring target when a Spores effect is checked at the end of the Death state.
    /// </summary>
    public const string FxSporesExplosion = "fx_spores_explosion";
    public const string FxSporesCloud = "fx_spores_cloud";
	

    /// <summary>
    /// Suffixes appended to animationName. The special start and end clips replace the normal
    /// attack timings only when their duration is non-zero. A special-attacking unit can move only
    /// if its special move clip has a length.
    /// </summary>
    public const string AnimSpecialStart = "_special";
    public const string AnimSpecialEnd = "_special_end";
    public const string AnimSpecialMove = "_special_move";

    /// <summary>
    /// Keys passed to SharedGameController.DisplayUnitActionInfo. In this class the miss key is
    /// shown by AttackNormal and the magic echo key when a special repeats for free.
    /// </summary>
    public const string ActionImmunity = "specials/immunity";
    public const string ActionMagicEchoe = "specials/magicechoe";
    public const string ActionMissName = "actionInfoMiss";
    public const string ActionBlacksmithBf = "specials/blacksmithBuff";

    #region Stat getters
    public static double GetHpMax(UnitModel model) {
        return model.hpMax;
    }

    public static double GetMpMax(UnitModel model) {
        return model.mpMax;
    }

    /// <summary>
    /// Adds base and effect regeneration, rounds the sum and floors it at zero, so PrepareForTurn
    /// never drains mana through regeneration; for example, 3 base with -5 from effects gives 0.
    /// </summary>
    public static double GetManaRegen(UnitModel model) {
        double val = BattleHelper.RoundDouble(model.manaRegeneration + model.effManaRegen);
        //Do not return negative values for people.
        return val > 0 ? val : 0;
    }

    /// <summary>
    /// latestEffManaRegen is written by PrepareForTurn and ApplyPurge as the change in effect mana
    /// regeneration caused by resetting effect stats.
    /// </summary>
    public static double GetManaRegenChange(UnitModel model) {
        return BattleHelper.RoundDouble(model.latestEffManaRegen);
    }

    public static double GetHpRegen(UnitModel model) {
        return model.hpRegeneration;
    }

    /// <summary>
    /// Returns final value in % of unit's avoid chance
    /// </summary>
    public static double GetAvoidChance(UnitModel model) {
        return BattleHelper.RoundDouble(model.avoidChance + model.bonusAvoidChance + model.effAvoidChance);
    }

    /// <summary>
    /// Used only by CheckMissed, where it lowers the target's avoid chance before the roll.
    /// </summary>
    private static double GetPrecisionValue(UnitModel model) {
        return model.precisionValue;
    }

    /// <summary>
    /// Flat base and bonus damage are added first, then effDamage scales the sum as a percentage,
    /// with rounding after each step. For example, damage 20, bonusDamage 5 and effDamage 20 give
    /// 25 + 25*20/100 = 30.
    /// </summary>
    public static double GetDamage(UnitModel model) {
        double val = BattleHelper.RoundDouble(model.damage + model.bonusDamage);
        val = BattleHelper.RoundDouble(val + (val * model.effDamage) / 100);
        return val;
    }

    /// <summary>
    /// A percentage passed to BattleHelper.CheckChance by AttackNormal; bonusCritChance grows
    /// through ApplyRage.
    /// </summary>
    public static double GetCritChance(UnitModel model) {
        return BattleHelper.RoundDouble(model.critChance + model.bonusCritChance + model.effCritChance);
    }

    /// <summary>
    /// Extra damage in percent on a crit: 50 means the hit deals 150%. A value of 0 or less turns
    /// crits off in AttackNormal.
    /// </summary>
    public static double GetCritMultiplier(UnitModel model) {
        return BattleHelper.RoundDouble(model.critMultiplier + model.effCritMultiplier);
    }
    #endregion

    #region Update Methods
    /// <summary>
    /// Per-tick entry for the action and movement machines; the turn machine is advanced separately
    /// by UpdateTurn. The action state runs first, so a move state changed by an action transition
    /// is read by UpdateMoveState in the same call.
    /// </summary>
    public static void Update(BattleModel model, UnitModel unit, int tick) {
        UpdateState(model, unit, tick);
        UpdateMoveState(model, unit, tick);
    }

    /// <summary>
    /// Advances the unit's turn. Idle chooses between a special and a normal attack and fixes the
    /// targets. Timed states wait until tick equals stateTurnEndTick, while FinishAttack polls
    /// until the action machine is back in Idle. A turn ends in FinishedTurn, reached directly or
    /// after a card request and any queued combos.
    /// </summary>
    public static void UpdateTurn(BattleModel model, UnitModel unit, int tick) {
        UnitTurnState state = unit.turnState;
        switch (state) {
            case UnitTurnState.Idle:
                // Shield rune: HasShield rolls the summed chance once. On success every Shield
                // rule shields a random alive unit on its chosen side, so two rules can shield two
                // units or the same unit twice.
                if (IsCharacter(unit) && HasShield(model, unit)) {
                    List<int> rules = unit.equipmentEffects[ItemSpecialType.Shield];
                    for (int i = 0; i < rules.Count; i++) {
                        ItemEffectShieldData data = (ItemEffectShieldData)BattleHelper.GetItemEffectData(rules[i]);
                        PlayerSide side = data.targetEnemy ? Player.GetOppositeSide(unit.side) : unit.side;
                        List<UnitModel> units = Player.GetAliveUnits(model, side);
                        int unitSlot = BattleHelper.RandomRange(model, 0, units.Count);
                        UnitModel unitToShield = units[unitSlot];
                        // The value is set, not added, so a rune shield never absorbs more than
                        // one hit; SetDamage uses up one point per incoming hit.
                        unitToShield.shieldHitPoints = 1;
                        Unit.PlayShieldFx(model, unitToShield, true);
                        SharedGameController.UseRune(model, unit, ItemSpecialType.Shield);
                    }
                }

                // Targets for the whole turn are fixed here. A special uses its action's side,
                // count and selection rule, while a normal attack takes one enemy by the Default
                // rule.
                unit.isSpecialAttack = WillUseSpecial(model, unit);
                if (unit.isSpecialAttack) {
                    BattleActionInfo specialInfo = BattleHelper.GetSpecialActionInfo(unit.specialActionUID);
                    PlayerSide targetSide = specialInfo.targetEnemy ? Player.GetOppositeSide(unit.side) : unit.side;
                    unit.targets = FindTargets(model, unit, targetSide, specialInfo.targetType, specialInfo.targetCount, specialInfo.targetManaCost);
                } else {
                    unit.targets = FindTargets(model, unit, Player.GetOppositeSide(unit.side), ActionTarget.Default, 1, -1);
                }
                // activeTargetIndex is the cursor through targets used by the special and
                // death-special states when a special handles one target at a time.
                unit.activeTargetIndex = 0;

                // Only characters spend time placing a card before attacking; creatures with a
                // special go straight into the Attack action.
                if (unit.isSpecialAttack && IsCharacter(unit)) {
                    SetTurnState(model, unit, UnitTurnState.PlaceCard);
                } else {
                    SetTurnState(model, unit, UnitTurnState.Attack);
                    SetState(model, unit, UnitState.Attack);
                }
                break;
            case UnitTurnState.PlaceCard:
                // Waits out the card placement clip timed in SetTurnState, then starts the attack.
                if (tick == unit.stateTurnEndTick) {
                   SetTurnState(model, unit, UnitTurnState.Attack);
                   SetState(model, unit, UnitState.Attack);
                }
                break;
            case UnitTurnState.RequestCard:
                if (tick == unit.stateTurnEndTick) {
                    // After the request clip, ComboManager.UsePassedCard reports whether a combo
                    // was formed. If so, the first queued combo's name is shown and the combo
                    // states run; otherwise the turn ends.
                    if (ComboManager.UsePassedCard(model, unit)) {
                        SharedGameController.PlayComboNameEffect(model.combosToPlay[0].name);
                        SetTurnState(model, unit, UnitTurnState.ComboName);
                    } else {
                        SetTurnState(model, unit, UnitTurnState.FinishedTurn);
                    }
                }
                break;
            case UnitTurnState.CastSpecial:
                // Waits out the cast clip. Entering ApplySpecialStart then plays the special's
                // visual on the targets.
                if (tick == unit.stateTurnEndTick) {
                    SetTurnState(model, unit, UnitTurnState.ApplySpecialStart);
                }
                break;
            case UnitTurnState.ApplySpecialStart:
                if (tick == unit.stateTurnEndTick) {
                    // The state re-enters itself after each application as long as unit.targets is
                    // non-null, repeating visual and application, and moves to ApplySpecialEnd
                    // once targets is null. A caster that dies during the application makes no
                    // transition here.
                    AttackSpecial(model, unit);
                    if (!unit.isDead) {
                        if (unit.targets != null) {
                            SetTurnState(model, unit, UnitTurnState.ApplySpecialStart);
                        } else {
                            SetTurnState(model, unit, UnitTurnState.ApplySpecialEnd);
                        }
                    }
                }
                break;
            case UnitTurnState.ApplySpecialEnd:
                if (tick == unit.stateTurnEndTick) {
                    // For BuffAndAttack specials the unit picks a fresh enemy and starts a normal
                    // attack; the Attack state machine then ends the turn in FinishAttack.
                    unit.willAttackAfterSpecial = WillAttackAfterSpecial(unit) && Player.GetAliveUnits(model, Player.GetOppositeSide(unit.side)).Count > 0;
                    if (unit.willAttackAfterSpecial) {
                        unit.targets = FindTargets(model, unit, Player.GetOppositeSide(unit.side), ActionTarget.Default, 1, -1);
                        // Clearing isSpecialAttack makes the Attack state take the normal attack
                        // path and use the normal clip timings.
                        unit.isSpecialAttack = false;
                        SetState(model, unit, UnitState.Attack);
                    } else {
                        SetTurnState(model, unit, UnitTurnState.FinishAttack);
                    }
                }
                break;
            case UnitTurnState.FinishAttack:
                //Wait for attack to end
                if (unit.state != UnitState.Idle) {
                    return;
                }
                // targets is dropped before branching, so a repeated special, a card request or
                // the next turn never starts with old targets.
                unit.targets = null;
                // Magic echo: the turn loops back to Idle with isFreeSpecial set, so
                // WillUseSpecial passes its mana check and ChargeManaForSpecial charges nothing.
                // Clearing freeRepeatSpecial limits this to one repeat.
                if (unit.isSpecialAttack && unit.freeRepeatSpecial) {
                    unit.freeRepeatSpecial = false;
                    unit.isFreeSpecial = true;
                    BattleHelper.Log(Unit.GetUnitDebugName(unit) + " (instanceId = " + unit.instanceId + ") will repeat special for free.");
                    SharedGameController.DisplayUnitActionInfo(unit, Unit.ActionMagicEchoe);
                    SetTurnState(model, unit, UnitTurnState.Idle);
                    SharedGameController.UseRune(model, unit, ItemSpecialType.MagicEchoe);
                } else if (unit.isSpecialAttack && IsCharacter(unit)) {
                    // A character that used a special stores the card for combos and draws a new
                    // one. Only the player side refreshes its card views.
                    ComboManager.RememberCard(model, Player.GetCurrentCard(model, unit.side), unit.side);
                    Player.RequestNewCard(model, unit.side);
                    if (unit.side == PlayerSide.Player) {
                        SharedGameController.UpdateAllCardsView();
                        SharedGameController.UpdatePlayerCardInfo(model.playerCards[model.playerCardIndex], model.playerCardIndex);
                    }
                    SetTurnState(model, unit, UnitTurnState.RequestCard);
                } else {
                    SetTurnState(model, unit, UnitTurnState.FinishedTurn);
                }
                break;
            case UnitTurnState.ComboName:
                // ComboName and ComboStart are fixed waits of 60 and 100 ticks set in
                // SetTurnState; the combo is applied when the name display ends.
                if (tick == unit.stateTurnEndTick) {
                    ComboManager.DoCombo(model, unit);
                    SetTurnState(model, unit, UnitTurnState.ComboStart);
                }
                break;
            case UnitTurnState.ComboStart:
                if (tick == unit.stateTurnEndTick) {
                    SetTurnState(model, unit, UnitTurnState.ComboEnd);
                }
                break;
            case UnitTurnState.ComboEnd:
                if (tick == unit.stateTurnEndTick) {
                    // ComboEnd has no wait, so it runs inside SetTurnState. Each target takes the
                    // combo damage with a hit animation, then the finished combo is dequeued. The
                    // next queued combo, if any, starts again from ComboName.
                    for (int i = 0; unit.targets != null && i < unit.targets.Length; i++) {
                        SetDamage(model, unit.targets[i], ComboManager.GetDamage(model, unit), true, false, null);
                    }
                    model.combosToPlay.RemoveAt(0);
                    unit.targets = null;
                    if (model.combosToPlay.Count > 0) {
                        SharedGameController.PlayComboNameEffect(model.combosToPlay[0].name);
                        SetTurnState(model, unit, UnitTurnState.ComboName);
                    } else {
                        SetTurnState(model, unit, UnitTurnState.FinishedTurn);
                    }
                }
                break;
        }
    }
    #endregion
    #region State Setters
    /// <summary>
    /// Sets the turn state and its end tick. States not listed below keep -1, and UpdateTurn
    /// handles them without a timer. Timers are counted from model.roundTick.
    /// </summary>
    public static void SetTurnState(BattleModel model, UnitModel unit, UnitTurnState state) {
        unit.turnState = state;
        unit.stateTurnEndTick = -1;

        //Set AFK Ticks and check for tick update
        if (state == UnitTurnState.PlaceCard) {
            // Card clip names carry a side suffix. Both sides wait the clip's length, but only the
            // player side plays the unit animation.
            unit.stateTurnEndTick = model.roundTick + BattleHelper.GetAnimationDuration("card_place_" + (unit.side == PlayerSide.Player ? "p" : "e"));
            if (unit.side == PlayerSide.Player) {
                SharedGameController.PlayUnitStateAnimation(unit, UnitAnimationState.PlaceCard);
            }
        } else if (state == UnitTurnState.RequestCard) {
            unit.stateTurnEndTick = model.roundTick + BattleHelper.GetAnimationDuration("card_request_" + (unit.side == PlayerSide.Player ? "p" : "e"));
            if (unit.side == PlayerSide.Player) {
                SharedGameController.PlayUnitStateAnimation(unit, UnitAnimationState.RequestCard);
            }
        } else if (state == UnitTurnState.ApplySpecialStart) {
            // Plays the special's visual on targets from activeTargetIndex onward. With useQueue
            // only the current target gets it, so each pass handles one target. The wait is the
            // "_start" clip length, or zero when there is no visual or no targets.
            BattleActionInfo actionInfo = BattleHelper.GetSpecialActionInfo(unit.specialActionUID);
            int time = 0;
            if (actionInfo.vFx != null && unit.targets != null) {
                time = BattleHelper.GetAnimationDuration(actionInfo.vFx + "_start");
                for (int i = unit.activeTargetIndex; i < unit.targets.Length; i++) {
                    UnitModel target = unit.targets[i];
                    if (actionInfo.vFx == "fx_chain_light") {
                        // Chain lightning is drawn from the previous link to the current one: from
                        // the caster for the first target, otherwise from the preceding target.
                        UnitModel prevTarget = unit.activeTargetIndex == 0 ? unit : unit.targets[unit.activeTargetIndex - 1];
                        SharedGameController.PlayChainLightFx(prevTarget, unit.targets[unit.activeTargetIndex], actionInfo.vFx);
                    } else {
                        SharedGameController.PlayFx(target, actionInfo.vFx);
                    }
                    // wait for all fx + damage or play in queue
                    if (actionInfo.useQueue) {
                        break;
                    }
                }
            }
            unit.stateTurnEndTick = model.roundTick + time;
        } else if (state == UnitTurnState.ApplySpecialEnd) {
            BattleActionInfo actionInfo = BattleHelper.GetSpecialActionInfo(unit.specialActionUID);
            int time = 0;
            // End phase timed by the visual's "_end" clip; zero when the special has no visual.
            if (actionInfo.vFx != null) {
                time = BattleHelper.GetAnimationDuration(actionInfo.vFx + "_end");
            }
            unit.stateTurnEndTick = model.roundTick + time;
        } else if (state == UnitTurnState.CastSpecial) {
            BattleActionInfo actionInfo = BattleHelper.GetSpecialActionInfo(unit.specialActionUID);
            int time = 0;
            // The cast visual plays on the caster only when its "_cast_end" clip has a length, and
            // the state waits that length.
            if (actionInfo.vFx != null) {
                time = BattleHelper.GetAnimationDuration(actionInfo.vFx + "_cast_end");
                if (time > 0)SharedGameController.PlayFx(unit, actionInfo.vFx + "_cast");
            }
            unit.stateTurnEndTick = model.roundTick + time;
        } else if (state == UnitTurnState.ComboName) {
            unit.stateTurnEndTick = model.roundTick + 60;
        } else if (state == UnitTurnState.ComboStart) {
            unit.stateTurnEndTick = model.roundTick + 100;
        } else if (state == UnitTurnState.ComboEnd) {
            // No wait, so ComboEnd is processed inside this call.
            unit.stateTurnEndTick = model.roundTick;
        }

        // UpdateTurn acts only on an exact tick match, so a zero-length state is run now. For
        // example, roundTick 500 and a clip of length 0 give end tick 500, so UpdateTurn(…, 500)
        // runs at once. Because UpdateTurn can call SetTurnState again, zero-length states chain
        // within one tick.
        if (unit.stateTurnEndTick == model.roundTick) {
            UpdateTurn(model, unit, model.roundTick);
        }
    }

    /// <summary>
    /// Advances the action state when tick equals stateEndTick. Each case either enters the next
    /// animation-timed state or, at the end of an animation, resolves gameplay: spawn order,
    /// instakill, attacks or death specials.
    /// </summary>
    private static void UpdateState(BattleModel model, UnitModel unit, int tick) {
        UnitState state = unit.state;
        switch (state) {
            case UnitState.StartSpawn:
                if (unit.stateEndTick == tick) {
                    SetState(model, unit, UnitState.EndSpawn);
                }
                break;
            case UnitState.EndSpawn:
                if (unit.stateEndTick == tick) {
                    // When spawning ends, every unit except a frog is pushed to the front of
                    // sideRoundList. InstakillStart and its effect both read index 0, so the new
                    // unit is the one struck.
                    if (!unit.animationName.Equals("frog")) {
                        model.sideRoundList.Insert(0, unit);
                    }
                    SetState(model, unit, UnitState.Idle);
                    // After a spawn, a pending instakill chance on the opposite side makes that
                    // side's character strike the newly spawned unit at sideRoundList[0], which a
                    // frog never is.
                    if (unit.animationName.Equals("frog")) {
                        SetTurnState(model, unit, UnitTurnState.Idle);
                    } else if (unit.side == PlayerSide.Player && model.enemyInstaKillChance > 0) {
                        SetState(model, Player.GetCharacter(model, PlayerSide.Enemy), UnitState.InstakillStart);
                    } else if (unit.side == PlayerSide.Enemy && model.playerInstaKillChance > 0) {
                        SetState(model, Player.GetCharacter(model, PlayerSide.Player), UnitState.InstakillStart);
                    } else {
                        SetTurnState(model, unit, UnitTurnState.Idle);
                    }
                }        
                break;
            case UnitState.InstakillStart:
                if (unit.stateEndTick == tick) {
                    // The chance comes from the side of the character doing the instakill, which
                    // is the side opposite the spawned unit.
                    double totalChance = unit.side == PlayerSide.Enemy ? model.enemyInstaKillChance : model.playerInstaKillChance;
                    BattleHelper.Log("totalChance = " + totalChance);
                    UnitModel creature = model.sideRoundList[0];
                    // A chance of 100 or more kills without a roll and keeps the excess for later
                    // spawns: 130 kills and leaves 30. Only this branch removes the creature from
                    // sideRoundList.
                    if (totalChance >= 100) {
                        model.sideRoundList.RemoveAt(0);
                        Kill(model, creature);
                        totalChance -= 100;
                        if (unit.side == PlayerSide.Player) {
                            model.playerInstaKillChance = totalChance;
                        } else {
                            model.enemyInstaKillChance = totalChance;
                        }
                    } else {
                        // Below 100 the chance is rolled once and then reset to 0. A failed roll
                        // puts the creature back in Idle and still deals hp * chance / 100; for
                        // example, 40 hp at 25% takes 10.
                        bool success = BattleHelper.CheckChance(model, totalChance);
                        if (success) {
                            Kill(model, creature);
                        } else {
                            SetState(model, creature, UnitState.Idle);
                            SetTurnState(model, creature, UnitTurnState.Idle);

                            double dmg = BattleHelper.RoundDouble((creature.hp * totalChance) / 100);
                            SetDamage(model, creature, dmg, true, false, null);
                        }

                        if (unit.side == PlayerSide.Player) {
                            model.playerInstaKillChance = 0;
                        } else {
                            model.enemyInstaKillChance = 0;
                        }
                    }
                    // The character shows the end clip whether the kill succeeded or not.
                    SetState(model, unit, UnitState.InstakillEnd);
                }
                break;
            case UnitState.InstakillEnd:
                if (unit.stateEndTick == tick) {
                    SetState(model, unit, UnitState.Idle);
                }
                break;
            case UnitState.Attack:
                if (unit.stateEndTick == tick) {
                    // Mana is charged when the attack clip ends, before the special is cast (or
                    // HP, for a sacrifice special). A sacrifice can kill the unit, and the isDead
                    // check below covers that.
                    ChargeManaForSpecial(model, unit);
                    if (!unit.isDead) {
                        if (unit.isSpecialAttack) {
                            // A special with targets continues in the turn machine from
                            // CastSpecial. The action state goes to Idle instead of AttackEnd when
                            // willAttackAfterSpecial is set, as it stands at this moment. Without
                            // targets the attack simply ends.
                            if (unit.targets != null && unit.targets.Length > 0) {
                                SetTurnState(model, unit, UnitTurnState.CastSpecial);
                                if (!unit.isDead) SetState(model, unit, unit.willAttackAfterSpecial ? UnitState.Idle : UnitState.AttackEnd);
                            } else {
                                SetState(model, unit, UnitState.AttackEnd);
                                SetTurnState(model, unit, UnitTurnState.FinishAttack);
                            }
                        } else {
                            AttackNormal(model, unit);
                            // swarmCreaturesReady counts the strikes left this turn, and entering
                            // Idle resets it to swarmCreaturesAmount. With 3, the unit cycles
                            // Attack, WaitAttack, Attack until the count reaches 0 or its target
                            // dies.
                            unit.swarmCreaturesReady--;

                            if (!unit.isDead) {
                                if (unit.swarmCreaturesReady > 0) {
                                    // With attackTillTheEnd, a dead target that is not the enemy
                                    // character is replaced by a new Default target and striking
                                    // goes on. Otherwise a dead target ends the attack.
                                    if (unit.attackTillTheEnd && unit.targets[0].isDead && unit.targets[0] != Player.GetCharacter(model, Player.GetOppositeSide(unit.side))) {
                                        unit.targets = FindTargets(model, unit, Player.GetOppositeSide(unit.side), ActionTarget.Default, 1, -1);
                                        SetState(model, unit, UnitState.WaitAttack);
                                    } else if (!unit.targets[0].isDead) {
                                        SetState(model, unit, UnitState.WaitAttack);
                                    } else {
                                        SetState(model, unit, UnitState.AttackEnd);
                                        SetTurnState(model, unit, UnitTurnState.FinishAttack);
                                    }
                                } else {
                                    SetState(model, unit, UnitState.AttackEnd);
                                    SetTurnState(model, unit, UnitTurnState.FinishAttack);
                                }
                            }
                        }
                    }
                }
                break;
            case UnitState.WaitAttack:
                // WaitAttack pauses for the attack end clip between swarm strikes. A unit that
                // died meanwhile ends the attack instead.
                if (unit.stateEndTick == tick) {
                    if (!unit.isDead) {
                        SetState(model, unit, UnitState.Attack);
                    } else {
                        SetState(model, unit, UnitState.AttackEnd);
                        SetTurnState(model, unit, UnitTurnState.FinishAttack);
                    }
                }
                break;
            case UnitState.AttackEnd:
                if (unit.stateEndTick == tick) {
                    SetState(model, unit, UnitState.Idle);
                }
                break;
            case UnitState.Death:
                if (unit.stateEndTick == tick) {
                    // Spores are checked twice. At the end of Death, with state Death, only the
                    // explosion visuals play. At DeathFxEnd the spores action itself is applied.
                    CheckSporesOnUnit(model, unit, unit.state);
                    SetState(model, unit, UnitState.DeathFxStart);
                }
                break;
            case UnitState.DeathFxStart:
                if (unit.stateEndTick == tick) {
                    SetState(model, unit, UnitState.DeathFxEnd);
                }
                break;
            case UnitState.DeathFxEnd:
                if (unit.stateEndTick == tick) {
                    // Order matters here. The spores check reads unit.effects before ClearEffects
                    // nulls them, and a death action is resolved before the unit is removed from
                    // its side.
                    SharedGameController.RemoveUnit(unit);
                    CheckSporesOnUnit(model, unit, unit.state);
                    ClearEffects(unit);
                    // A death action aims its targets here and then runs the DeathSpecialStart/End
                    // loop. Without one, the unit is removed from its side at once.
                    if (unit.deathActionUID != -1) {
                        BattleActionInfo actionInfo = BattleHelper.GetSpecialActionInfo(unit.deathActionUID);
                        PlayerSide targetSide = actionInfo.targetEnemy ? Player.GetOppositeSide(unit.side) : unit.side;
                        unit.targets = FindTargets(model, unit, targetSide, actionInfo.targetType, actionInfo.targetCount, actionInfo.targetManaCost);
                        unit.activeTargetIndex = 0;
                        SetState(model, unit, UnitState.DeathSpecialStart);
                    } else {
                        Player.RemoveUnit(model, unit.side, unit.instanceId);
                    }
                }
                break;
            case UnitState.DeathSpecialEnd:
                if (unit.stateEndTick == tick) {
                    // Death specials alternate between DeathSpecialStart and DeathSpecialEnd while
                    // targets is non-null. Once it is null, the unit is removed and both machines
                    // are left in Unknown.
                    if (unit.targets == null) {
                        Player.RemoveUnit(model, unit.side, unit.instanceId);
                        SetState(model, unit, UnitState.Unknown);
                        SetTurnState(model, unit, UnitTurnState.Unknown);
                    } else {
                        SetState(model, unit, UnitState.DeathSpecialStart);
                    }
                }
                break;
            case UnitState.DeathSpecialStart:
                if (unit.stateEndTick == tick) {
                    ApplyDeathSpecial(model, unit);
                    SetState(model, unit, UnitState.DeathSpecialEnd);
                }
                break;
            case UnitState.TakeHit:
                if (unit.stateEndTick == tick) {
                    SetState(model, unit, UnitState.Idle);
                }
                break;
        }
    }

    public static void SetState(BattleModel model, UnitModel unit, UnitState state, bool swarmUnit = false) {
        // A hit animation starts only from Idle, so it never interrupts attacks, spawns or deaths.
        // Swarm hits pass swarmUnit to skip this check.
        if (state == UnitState.TakeHit && unit.state != UnitState.Idle && !swarmUnit) {
            return;
        }
        // OnExitState runs only when the old state ended on schedule this tick; a state cut short
        // skips its exit hook.
        if (unit.stateEndTick == model.roundTick) {
            OnExitState(model, unit);
        }
        unit.state = state;
        OnEnterState(model, unit);
        // Update compares ticks with ==, so a state entered with an end tick equal to the current
        // tick must be processed now; no later tick would match it.
        if (unit.stateEndTick == model.roundTick) {
            UpdateState(model, unit, model.roundTick);
        }
    }

    /// <summary>
    /// Starts the current state: plays its animation or effect through SharedGameController and
    /// sets stateEndTick from the clip length. Idle and unlisted states get -1, which no tick
    /// matches, so they hold until something calls SetState.
    /// </summary>
    private static void OnEnterState(BattleModel model, UnitModel unit) {
        switch (unit.state) {
            case UnitState.StartSpawn:
                int time = 0;
                // A custom spawnAnimation replaces both the spawn effect and the timing clips.
                if (unit.spawnAnimation != null) {
                    time = BattleHelper.GetAnimationDuration(unit.spawnAnimation + "_spawn_start");
                    SharedGameController.PlayFx(unit, unit.spawnAnimation + "_spawn");
                } else {
                    time = BattleHelper.GetAnimationDuration(Unit.AnimSpawnStart);
                    SharedGameController.PlayFx(unit, Unit.FxSpawn);
                }
                unit.stateEndTick = model.roundTick + time;
                break;
            case UnitState.EndSpawn:
                int time2 = 0;
                if (unit.spawnAnimation != null) {
                    time2 = BattleHelper.GetAnimationDuration(unit.spawnAnimation + "_spawn_end");
                } else {
                    time2 = BattleHelper.GetAnimationDuration(Unit.AnimSpawnEnd);
                }
                unit.stateEndTick = model.roundTick + time2;
                break;
            case UnitState.InstakillStart:
                // The instakill effect is shown on sideRoundList[0], the unit just spawned, not on
                // the character entering this state.
                SharedGameController.PlayFx(model.sideRoundList[0], Unit.AnimInstakill);
                unit.stateEndTick = model.roundTick + BattleHelper.GetAnimationDuration(Unit.AnimInstakill + "_start");
                break;
            case UnitState.InstakillEnd:
                unit.stateEndTick = model.roundTick + BattleHelper.GetAnimationDuration(Unit.AnimInstakill + "_end");
                break;
            case UnitState.Attack:
                // A normal attack always asks for a forward move; a special asks only when it has
                // targets. SetMoveState leaves the unit in place if it has no move clips.
                int time3 = GetAnimationActionDuration(unit, unit.state);
                if (unit.isSpecialAttack == false) {
                    SetMoveState(model, unit, UnitMoveState.Forward);
                    UnitModel target = unit.targets != null && unit.targets.Length > 0 ? unit.targets[0] : null;
                    if (time3 > 0) SharedGameController.PlayUnitAttackNormalAnimation(unit, target, time3, unit.swarmCreaturesReady);
                } else {
                    if (unit.targets != null && unit.targets.Length > 0) {
                        SetMoveState(model, unit, UnitMoveState.Forward);
                    }
                    if (time3 > 0) SharedGameController.PlayUnitAttackSpecialAnimation(unit, unit.targets, time3);
                }
                // A zero-length attack clip skips the attack animation call and resolves the
                // attack in this same tick.
                unit.stateEndTick = model.roundTick + time3;
                break;
            case UnitState.WaitAttack:
                // The pause between swarm strikes reuses the AttackEnd clip length.
                unit.stateEndTick = model.roundTick + GetAnimationActionDuration(unit, UnitState.AttackEnd);
                break;
            case UnitState.DeathFxStart:
                // The unit-specific death clip is used when its start clip has a length, otherwise
                // the generic one. DeathFxEnd repeats the same test, so start and end always come
                // from the same set.
                int time4 = BattleHelper.GetAnimationDuration(unit.animationName + "_" + FxDeathStart);
                if (time4 > 0) {
                    SharedGameController.PlayFx(unit, unit.animationName + "_" + FxDeath);
                } else {
                    time4 = BattleHelper.GetAnimationDuration(Unit.FxDeathStart);
                    SharedGameController.PlayFx(unit, Unit.FxDeath);
                }
                unit.stateEndTick = model.roundTick + time4;
                break;
            case UnitState.DeathFxEnd:
                int time5 = BattleHelper.GetAnimationDuration(unit.animationName + "_" + FxDeathStart);
                if (time5 > 0) {
                    unit.stateEndTick = model.roundTick + BattleHelper.GetAnimationDuration(unit.animationName + "_" + FxDeathEnd);
                } else {
                    unit.stateEndTick = model.roundTick + BattleHelper.GetAnimationDuration(Unit.FxDeathEnd);
                }
                // Hides the unit's view for the end of the death effect.
                SharedGameController.EnableUnitView(unit, false);
                break;
            case UnitState.AttackEnd:
                unit.stateEndTick = model.roundTick + GetAnimationActionDuration(unit, unit.state);
                break;
            case UnitState.Death:
                SharedGameController.PlayUnitStateAnimation(unit, UnitAnimationState.Death);
                unit.stateEndTick = model.roundTick + GetAnimationActionDuration(unit, unit.state);
                break;
            case UnitState.Idle:
                // Entering Idle refills the swarm strike counter for the next attack.
                unit.swarmCreaturesReady = unit.swarmCreaturesAmount;
                SharedGameController.PlayUnitStateAnimation(unit, UnitAnimationState.Idle);
                unit.stateEndTick = -1;
                break;
            case UnitState.TakeHit: {
                int time6 = GetAnimationActionDuration(unit, unit.state);
                // Without a hit clip no animation plays and the zero wait returns the unit to Idle
                // at once.
                if (time6 > 0) SharedGameController.PlayUnitStateAnimation(unit, UnitAnimationState.Hit);
                unit.stateEndTick = model.roundTick + time6;
            }
                break;
            case UnitState.DeathSpecialStart:
                // Works like ApplySpecialStart: the visual plays from activeTargetIndex, on one
                // target at a time with useQueue, timed by the "_start" clip, or zero with no
                // visual or no targets.
                BattleActionInfo actionInfo = BattleHelper.GetSpecialActionInfo(unit.deathActionUID);
                int time8 = 0;
                if (actionInfo.vFx != null && unit.targets != null) {
                    time8 = BattleHelper.GetAnimationDuration(actionInfo.vFx + "_start");
                    for (int i = unit.activeTargetIndex; i < unit.targets.Length; i++) {
                        UnitModel deathTarget = unit.targets[i];
                        SharedGameController.PlayFx(deathTarget, actionInfo.vFx);
                        if (actionInfo.useQueue) {
                            break;
                        }
                    }
                }
                unit.stateEndTick = model.roundTick + time8;
                break;
            case UnitState.DeathSpecialEnd:
                BattleActionInfo actionInfo2 = BattleHelper.GetSpecialActionInfo(unit.deathActionUID);
                if (actionInfo2.vFx != null) {
                    unit.stateEndTick = model.roundTick + BattleHelper.GetAnimationDuration(actionInfo2.vFx + "_end");
                } else {
                    // Without a visual the end state takes no time, so UpdateState runs below in
                    // this same call.
                    unit.stateEndTick = model.roundTick;
                }
                break;
            default:
                unit.stateEndTick = -1;
                break;
        }
        if (unit.stateEndTick == model.roundTick) {
            UpdateState(model, unit, model.roundTick);
        }
    }

    /// <summary>
    /// Only leaving StartSpawn on schedule has an exit action: the view is shown and set to idle as
    /// EndSpawn begins.
    /// </summary>
    private static void OnExitState(BattleModel model, UnitModel unit) {
        switch (unit.state) {
            case UnitState.StartSpawn:
                SharedGameController.EnableUnitView(unit, true);
                SharedGameController.PlayUnitStateAnimation(unit, UnitAnimationState.Idle);
                break;
        }
    }

    /// <summary>
    /// A move goes Forward, then Backward, then Unknown, each step timed by the unit's move clips.
    /// </summary>
    private static void UpdateMoveState(BattleModel model, UnitModel unit, int tick) {
        UnitMoveState state = unit.moveState;
        switch(state) {
            case UnitMoveState.Forward:
                if (unit.stateMoveEndTick == tick) {
                    SetMoveState(model, unit, UnitMoveState.Backward);
                }
                break;
            case UnitMoveState.Backward:
                if (unit.stateMoveEndTick == tick) {                    
                    SetMoveState(model, unit, UnitMoveState.Unknown);
                }
                break;
        }
    }

    /// <summary>
    /// Switches movement. A unit without usable move clips is forced to Unknown and no hooks run. A
    /// move that ended on schedule runs its exit hook, placing the view at or away from the target;
    /// a move cut short is stopped instead.
    /// </summary>
    private static void SetMoveState(BattleModel model, UnitModel unit, UnitMoveState state) {
        if (!CanMove(unit)) {
            unit.moveState = UnitMoveState.Unknown;
            return;
        }
        if (unit.stateMoveEndTick == model.roundTick) {
            OnExitMoveState(unit);
        } else {
            OnStopMoveState(unit);
        }
        unit.moveState = state;
        OnEnterMoveState(model, unit);
    }    

    private static void OnEnterMoveState(BattleModel model, UnitModel unit) {
        switch (unit.moveState) {
            case UnitMoveState.Forward:
            case UnitMoveState.Backward:         
                int time = GetAnimationMoveDuration(unit, unit.moveState);
                unit.stateMoveEndTick = model.roundTick + time;
                break;
            default:
                unit.stateMoveEndTick = -1;
                return;
        }
        // A zero-length move clip is advanced at once, as for action states; the default branch
        // returns before this check.
        if (unit.stateMoveEndTick == model.roundTick) {
            UpdateMoveState(model, unit, model.roundTick);
        }
    }

    /// <summary>
    /// A unit can move if it has a forward move clip; a special-attacking unit also needs a
    /// non-zero special move clip.
    /// </summary>
    private static bool CanMove(UnitModel unit) {
        int duration = GetAnimationMoveDuration(unit, UnitMoveState.Forward);
        if (unit.isSpecialAttack && duration > 0) {
            duration = BattleHelper.GetAnimationDuration(unit.animationName + Unit.AnimSpecialMove);
        }
        return duration > 0;
    }

    private static void OnExitMoveState(UnitModel unit) {
        switch (unit.moveState) {
            case UnitMoveState.Forward:      
                // Reads targets[0] when a forward move finishes on schedule.
                SharedGameController.MoveUnitToTarget(unit, unit.targets[0]);
                break;
            case UnitMoveState.Backward:
                SharedGameController.MoveUnitFromTarget(unit);
                break;
        }
    }

    private static void OnStopMoveState(UnitModel unit) {
        switch (unit.moveState) {
            case UnitMoveState.Forward:             
            case UnitMoveState.Backward:
                SharedGameController.StopUnitMovement(unit);
                break;
        }
    }
    #endregion

    #region Turn Logic
    /// <summary>
    /// Resolves one normal strike against targets[0]: a miss roll, damage with a possible crit,
    /// then on-hit equipment effects, revenge from the target, the attacker's lifesteal and the
    /// storm dispell rune. A miss skips all of these.
    /// </summary>
    private static void AttackNormal(BattleModel model, UnitModel unit) {
        if (!unit.hasNormalAttack) {
            return;
        }

        UnitModel target = unit.targets[0];

        BattleHelper.Log(Unit.GetUnitDebugName(unit) + " using normal attack.");
        //Hit?
        if (CheckMissed(model, unit, target, 0)) {
            BattleHelper.Log(Unit.GetUnitDebugName(unit) + " missed!");
            SharedGameController.DisplayUnitActionInfo(unit, Unit.ActionMissName);
            return;
        }

        double dmg = GetDamage(unit);

        double critMult = GetCritMultiplier(unit);
        double critChance = GetCritChance(unit);
        // Get final damage = DMG + CritDMG
        bool isCrit = critMult > 0 && BattleHelper.CheckChance(model, critChance);
        if (isCrit) {
            dmg = BattleHelper.RoundDouble(dmg + (dmg * (critMult / 100)));
            BattleHelper.Log(GetUnitDebugName(unit) + " have crit! " + (100 + critMult) + "% dmg: " + GetDamage(unit) + " --> " + dmg);
            SharedGameController.DisplayUnitActionInfo(unit, "CRIT!");
        }
        // Damage lands before the follow-up effects, so if the target dies, equipment damage,
        // revenge and lifesteal all see isDead and do nothing.
        SetDamage(model, target, dmg, true, isCrit, null);
        ApplyEquipmentEffectsDamage(model, unit, target);
        ApplyEquipmentEffectsRevenge(model, target, unit);
        ApplyEffectsRevenge(model, target, unit, dmg);
        ApplyLifesteal(model, unit, dmg, target);
        //Apply effects
        PlayerSide oppositeSide = Player.GetOppositeSide(unit.side);
        UnitModel[] allUnits = Player.GetAliveUnits(model, oppositeSide).ToArray();
        ApplyEquipmentEffectsDispell(model, unit, allUnits);
    }

    /// <summary>
    /// Applies the special to the current targets. Revenge and lifesteal apply only for a
    /// non-character unit hitting the other side, only with a damage special or one carrying a DoT
    /// effect, and only on the first target, so a queued special triggers them once. They use the
    /// action's listed damage, not the damage dealt.
    /// </summary>
    private static void AttackSpecial(BattleModel model, UnitModel unit) {
        BattleActionInfo specialInfo = BattleHelper.GetSpecialActionInfo(unit.specialActionUID);
        double manaCost = CalculateSpecialManacost(model ,unit, specialInfo);
        BattleCardInfo card = null;
        if (IsCharacter(unit)) {
            card = BattleHelper.GetBattleCard(Player.GetCurrentCard(model, unit.side));            
        }

        UnitModel target = unit.targets[0];
        //Apply equipment effect Revenge
        bool standartDamage = false;
        standartDamage = specialInfo.type == ActionType.Damage;
        if (!standartDamage && specialInfo.effects != null) {
            for (int i = 0; i < specialInfo.effects.Count; i++) {
                EffectInfo effData = BattleHelper.GetEffectInfo(specialInfo.effects[i]);
                if (effData.type != EffectType.DoT) continue;
                standartDamage = true;
                break;
            }
        }
        
        standartDamage = standartDamage && unit.activeTargetIndex == 0;
        if (target.side != unit.side && !IsCharacter(unit) && standartDamage) {
            ApplyEquipmentEffectsRevenge(model, target, unit);
            ApplyEffectsRevenge(model, target, unit, specialInfo.damage);
            ApplyLifesteal(model, unit, specialInfo.damage, target);
        }

        //Apply effects
        PlayerSide oppositeSide = Player.GetOppositeSide(unit.side);
        UnitModel[] allAliveEnemyUnits = Player.GetAliveUnits(model, oppositeSide).ToArray();
        // Storm dispell clears effects from all living enemies and water purge removes buffs from
        // all living allies, both before the spell is applied.
        ApplyEquipmentEffectsDispell(model, unit, allAliveEnemyUnits);

        PlayerSide side = unit.side;
        UnitModel[] allAliveFriendlyUnits = Player.GetAliveUnits(model, side).ToArray();
        ApplyEquipmentEffectsPurge(model, unit, allAliveFriendlyUnits);

        // apply spell
        SpecialAction.Apply(model, unit, specialInfo, card, manaCost);
    }

    /// <summary>
    /// Pays for the special when the attack clip ends; a free repeat from magic echo pays nothing.
    /// </summary>
    private static void ChargeManaForSpecial(BattleModel model, UnitModel unit) {
        if (unit.isSpecialAttack == false) {
            return;
        }

        BattleActionInfo specialInfo = BattleHelper.GetSpecialActionInfo(unit.specialActionUID);
        double manaCost = CalculateSpecialManacost(model, unit, specialInfo);

        BattleHelper.Log(GetUnitDebugName(unit) + " using special attack. Will use manaCost - " + (unit.isFreeSpecial ? "NO" : "YES"));
        BattleHelper.Log("Special manaCost: default = " + specialInfo.manaCost + " real = " + manaCost);

        // Charge mana if it is not a free special
        if (!unit.isFreeSpecial) {
            // A sacrifice special costs HP equal to the mana cost, taken without a hit animation;
            // this can kill the caster.
            if (specialInfo.isSacrifice) {
                BattleHelper.Log(GetUnitDebugName(unit) + " used sacrafice.");
                SetDamage(model, unit, manaCost, false, false, null);
            } else {
                DecreaseMana(unit, manaCost, false);
            }
        }
    }

    /// <summary>
    /// Applies the death action to the current targets. With a summon, the dying unit is first
    /// removed from its side.
    /// </summary>
    private static void ApplyDeathSpecial(BattleModel model, UnitModel unit) {
        if (unit.deathActionUID == -1 || unit.targets == null) {
            return;
        }
        BattleHelper.Log(GetUnitDebugName(unit) + " will apply death special uid = " + unit.deathActionUID);

        BattleActionInfo actionInfo = BattleHelper.GetSpecialActionInfo(unit.deathActionUID);

        if (actionInfo.type == ActionType.Summon) {
            Player.RemoveUnit(model, unit.side, unit.instanceId);
        }
        // apply spell
        SpecialAction.Apply(model, unit, actionInfo);
    }

    /// <summary>
    /// Starts a unit's turn. Mana and HP regenerate, except in the first round. All effect-derived
    /// stats are then rebuilt by zeroing them and re-applying each active effect, so they never
    /// pile up across rounds.
    /// </summary>
    public static void PrepareForTurn(BattleModel model, UnitModel unit) {
        unit.isFreeSpecial = false;

        // Calculate amount of mana to regenerate ( model is applicable for characters and creatures)
        if (model.roundCounter != 1) {
            IncreaseMana(unit, GetManaRegen(unit), false);
            AddHp(unit, GetHpRegen(unit), false);
        }

        SetTurnState(model, unit, UnitTurnState.PreparedForTurn);
        SharedGameController.UpdateUnitVisualEffects(unit);

        double prevManaRegen = GetManaRegen(unit);
        double prevEffManaRegen = unit.effManaRegen;
        ResetEffectStats(unit); // Revert back damage. Each round araguments will be counted again
        // With no effects list the method returns here, so isStunned and the mana regen display
        // are left as they were.
        if (unit.effects == null) return;
        // Computed right after the reset, while effManaRegen is 0, so it is the negative of the
        // previous value: a previous +2 gives -2.
        unit.latestEffManaRegen = unit.effManaRegen - prevEffManaRegen;
        unit.isStunned = false;
        // Effects are re-applied in list order, stopping at the first one that kills the unit.
        for (int i = 0; i < unit.effects.Count; i++) {
            Effect.Apply(model, unit, unit.effects[i]);
            if (unit.isDead) {
                break;
            }
        }

        // The regen display is refreshed only when the net regeneration actually changed.
        if (prevManaRegen != GetManaRegen(unit)) {
            SharedGameController.UpdateManaRegen(unit);
        }
    }

    /// <summary>
    /// A character's cost depends on its current card through Player.GetCharacterCardManacost; a
    /// creature pays the action's listed cost.
    /// </summary>
    private static double CalculateSpecialManacost(BattleModel model, UnitModel owner, BattleActionInfo specialInfo) {
        double manaCost;
        BattleCardInfo card = null;
        if (Unit.IsCharacter(owner)) {
            card = BattleHelper.GetBattleCard(Player.GetCurrentCard(model, owner.side));
            manaCost = Player.GetCharacterCardManacost(model, owner, specialInfo, card);
        } else {
            manaCost = specialInfo.manaCost;
        }
        return manaCost;
    }
    #endregion    

    /// <summary>
    /// Length of the action clip named animationName plus a suffix. Special attacks use their own
    /// start and end clips when those exist and fall back to the normal clips otherwise. Idle and
    /// Unknown have no clip.
    /// </summary>
    private static int GetAnimationActionDuration(UnitModel unit, UnitState state) {
        int time = 0;
        switch (state) {
            case UnitState.Idle:
            case UnitState.Unknown:
                return 0;
            case UnitState.Attack:
                if (unit.isSpecialAttack) {
                    time = BattleHelper.GetAnimationDuration(unit.animationName + Unit.AnimSpecialStart);
                    if (time != 0) {
                        return time;
                    }
                }
                break;
            case UnitState.AttackEnd:
                if (unit.isSpecialAttack) {
                    time = BattleHelper.GetAnimationDuration(unit.animationName + Unit.AnimSpecialEnd);
                    if (time != 0) {
                        return time;
                    }
                }
                break;
        }
        // AnimationsAction is indexed by the numeric UnitState value, so only states whose values
        // fall within that array can be looked up here.
        time = BattleHelper.GetAnimationDuration(unit.animationName + AnimationsAction[(int)state]);
        return time;
    }

    /// <summary>
    /// Move clip length from AnimationsMove, indexed by the move state's value; Unknown gives 0.
    /// </summary>
    private static int GetAnimationMoveDuration(UnitModel unit, UnitMoveState state) {
        int time = 0;
        if (state != UnitMoveState.Unknown) {
            time = BattleHelper.GetAnimationDuration(unit.animationName + AnimationsMove[(int)state]);
        }
        return time;
    }

    /// <summary>
    /// Sums all Damage rules on the attacker's equipment into one extra hit, one lifesteal heal and
    /// at most one dispell or purge. Each rule also rolls its own effectsChance to add its effects,
    /// stopping if they kill the target. Burned mana adds damage: effectDamage 5 and manaBurn 8
    /// against 3 mp burns 3 and deals 8.
    /// </summary>
    private static void ApplyEquipmentEffectsDamage(BattleModel model, UnitModel unit, UnitModel target) {
        if (target.isDead || unit.isDead) {
            return;
        }
        if (unit.equipmentEffects == null || !unit.equipmentEffects.ContainsKey(ItemSpecialType.Damage)) {
            return;
        }

        double effectDamage = 0;
        double manaBurn = 0;
        double lifeSteal = 0;
        bool dispell = false;
        bool purge = false;

        List<int> rules = unit.equipmentEffects[ItemSpecialType.Damage];
        for (int i = 0; i < rules.Count; i++) {
            ItemEffectDamageData data = (ItemEffectDamageData)BattleHelper.GetItemEffectData(rules[i]);
            effectDamage += data.effectDamage;
            manaBurn += data.manaBurn;
            lifeSteal += data.lifeSteal;
            if (dispell == false) {
                dispell = data.dispell;
            }
            if (purge == false) {
                purge = data.purge;
            }
            if (BattleHelper.CheckChance(model, data.effectsChance)) {
                for (int j = 0; j < data.effects.Count; j++) {
                    AddEffect(model, unit, target, data.effects[j], null);
                    if (target.isDead) return;
                }
            }
        }
        manaBurn = BattleHelper.RoundDouble(manaBurn);
        double manaBurned = DecreaseMana(target, manaBurn, false);
        if (manaBurned > 0) {
            effectDamage += manaBurned;
        }
        if (effectDamage > 0) {
            effectDamage = BattleHelper.RoundDouble(effectDamage);
            SetDamage(model, target, effectDamage, false, false, null);
        }
        if (lifeSteal > 0) {
            lifeSteal = BattleHelper.RoundDouble(lifeSteal);
            AddHp(unit, lifeSteal, false);
        }
        // Dispell takes precedence when both are set; purge is used only without dispell.
        if (dispell) {
            ApplyDispell(target);
        } else if (purge) {
            ApplyPurge(model, target);
        }
    }

    /// <summary>
    /// If any StormDispell rule has dispell set, each living unit in targets is dispelled once.
    /// </summary>
    private static void ApplyEquipmentEffectsDispell(BattleModel model, UnitModel unit, UnitModel[] targets) {
        if (unit.isDead) {
            return;
        }
        if (unit.equipmentEffects == null || !unit.equipmentEffects.ContainsKey(ItemSpecialType.StormDispell)) {
            return;
        }

        bool dispell = false;
        List<int> rules = unit.equipmentEffects[ItemSpecialType.StormDispell];
        for (int i = 0; i < rules.Count; i++) {
            ItemEffectStormDispellData data = (ItemEffectStormDispellData)BattleHelper.GetItemEffectData(rules[i]);
            if (dispell == false) {
                dispell = data.dispell; 
            }
        }
        if (dispell) {
            BattleHelper.Log("Equipment Effects Dispell was applied to " + targets.Length + " targets");
            for (int i = 0; i < targets.Length; i++) {
                if (!targets[i].isDead) {
                    ApplyDispell(targets[i]);
                }
            }
        }
    }

    /// <summary>
    /// If any WaterPurge rule has purge set, each living unit in targets is purged once.
    /// </summary>
    private static void ApplyEquipmentEffectsPurge(BattleModel model, UnitModel unit, UnitModel[] targets) {
        if (unit.isDead) {
            return;
        }
        if (unit.equipmentEffects == null || !unit.equipmentEffects.ContainsKey(ItemSpecialType.WaterPurge)) {
            return;
        }

        bool purge = false;
        List<int> rules = unit.equipmentEffects[ItemSpecialType.WaterPurge];
        for (int i = 0; i < rules.Count; i++) {
            ItemEffectWaterPurgeData data = (ItemEffectWaterPurgeData)BattleHelper.GetItemEffectData(rules[i]);
            if (purge == false) {
                purge = data.purge;
            }
        }
        if (purge) {
            BattleHelper.Log("Equipment Effects Purge was applied to " + targets.Length + " targets");
            for (int i = 0; i < targets.Length; i++) {
                if (!targets[i].isDead) {
                    ApplyPurge(model, targets[i]);
                }
            }
        }
    }

    /// <summary>
    /// Heals the attacker by the summed Lifesteal effect percentages of the damage: 40 damage with
    /// 25% heals 10. Nothing happens if the damaged unit is dead or still shielded.
    /// </summary>
    private static void ApplyLifesteal(BattleModel model, UnitModel unit, double damage, UnitModel damagedUnit) {
        if (unit.isDead) {
            return;
        }
        if (damagedUnit.isDead || damagedUnit.shieldHitPoints > 0) {
            return;
        }
        double lifesteal = 0;
        if (unit.effects != null) {
            foreach (EffectObject effObj in unit.effects) {
                EffectInfo eff = BattleHelper.GetEffectInfo(effObj.effectUID);
                if (eff.type.Equals(EffectType.Lifesteal)) {
                    lifesteal += eff.damage;
                }
            }
        }
        double heal = BattleHelper.RoundDouble((damage * lifesteal) / 100);
        AddHp(unit, heal, false);
    }

    /// <summary>
    /// Here unit is the one that was hit and target is the attacker. The hit unit's Revenge effects
    /// send a percentage of the damage back: 40 damage with 25% revenge reflects 10. A dead or
    /// shielded hit unit reflects nothing.
    /// </summary>
    private static void ApplyEffectsRevenge(BattleModel model, UnitModel unit, UnitModel target, double damage) {
        if (target.isDead) {
            return;
        }
        if (unit.isDead || unit.shieldHitPoints > 0) {
            return;
        }
        double revenge = 0;
        if (unit.effects != null) {
            foreach (EffectObject effObj in unit.effects) {
                EffectInfo eff = BattleHelper.GetEffectInfo(effObj.effectUID);
                if (eff.type.Equals(EffectType.Revenge)) {
                    revenge += eff.damage;
                }
            }
        }
        if (revenge > 0) {
            revenge = BattleHelper.RoundDouble(revenge);
            double reflected = BattleHelper.RoundDouble((damage * revenge) / 100);
            SetDamage(model, target, reflected, false, false, null);
        }
    }

    /// <summary>
    /// Flat revenge from the hit unit's equipment: all Revenge rules are summed and dealt to the
    /// attacker without animation, whatever damage was taken.
    /// </summary>
    private static void ApplyEquipmentEffectsRevenge(BattleModel model, UnitModel unit, UnitModel target) {
        if (target.isDead) {
            return;
        }

        if (unit.equipmentEffects == null || !unit.equipmentEffects.ContainsKey(ItemSpecialType.Revenge)) {
            return;
        }

        BattleHelper.Log(Unit.GetUnitDebugName(unit) + " apply revenge effects to " + Unit.GetUnitDebugName(target));

        double revengeDamage = 0;
        List<int> rules = unit.equipmentEffects[ItemSpecialType.Revenge];
        for (int i = 0; i < rules.Count; i++) {
            ItemEffectRevengeData data = (ItemEffectRevengeData)BattleHelper.GetItemEffectData(rules[i]);
            revengeDamage += data.revengeDamage;
        }
        if (revengeDamage > 0) {
            revengeDamage = BattleHelper.RoundDouble(revengeDamage);
            SetDamage(model, target, revengeDamage, false, false, null);
        }
    }

    /// <summary>
    /// Applies one hit. A shield absorbs the whole hit and loses one point, whatever dmg is.
    /// Otherwise hp drops, clamped to 0..max; at 0 the unit is killed, else it can play a hit
    /// animation and gains rage. Dead units and zero or negative damage are ignored.
    /// </summary>
    public static void SetDamage(BattleModel model, UnitModel unit, double dmg, bool animate, bool isCrit, DamageSource dmgSource) {
        // A unit with creatureCardId 129 takes the isSwarm path below.
        bool isSwarm = unit.creatureCardId == 129;
        if (!unit.isDead && dmg > 0 && unit.shieldHitPoints <= 0) {
            if (!isSwarm) {
                double value = BattleHelper.RoundDouble(unit.hp - dmg);
                unit.hp = BattleHelper.Clamp(value, 0, GetHpMax(unit));
            } else {
                // Swarm units lose exactly one hp and one creature per hit whatever dmg is. When
                // they survive they enter TakeHit, skipping the Idle check in SetState.
                unit.hp--;
                unit.swarmCreaturesAmount--;
            }

            BattleHelper.Log(string.Format("{0}: -{1}hp ({2} hp left) (MAX HP: {3})", GetUnitDebugName(unit), dmg, unit.hp, unit.hpMax));

            SharedGameController.UnitReceivedDamage(unit, dmg, isCrit);
            if (unit.hp <= 0) {
                Kill(model, unit);
            } else {
                if (animate || isSwarm) {
                    SetState(model, unit, UnitState.TakeHit, isSwarm);
                }
                ApplyRage(unit);
            }
        } else if (!unit.isDead && dmg > 0 && unit.shieldHitPoints > 0) {
            // Once the last shield point is used up, the unit's visuals are refreshed to drop the
            // shield.
            unit.shieldHitPoints--;           
            if (unit.shieldHitPoints <= 0) {
                SharedGameController.UpdateUnitVisualEffects(unit);
            }
        }
    }

    /// <summary>
    /// Each survived hit adds percentages of the base stats to the bonus stats, and these add up.
    /// Damage 20 with rageDamage 10 adds 2 to bonusDamage per hit, so three hits add 6.
    /// </summary>
    private static void ApplyRage(UnitModel unit) { 
        if (unit.equipmentEffects == null || !unit.equipmentEffects.ContainsKey(ItemSpecialType.BloodRage)) {
            return;
        }
        List<int> rules = unit.equipmentEffects[ItemSpecialType.BloodRage];
        for (int i = 0; i < rules.Count; i++) {
            ItemEffectBloodRageData data = (ItemEffectBloodRageData)BattleHelper.GetItemEffectData(rules[i]);
            double mult = data.rageDamage / 100;
            unit.bonusDamage += unit.damage * mult;

            mult = data.rageCritChance / 100;
            unit.bonusCritChance += unit.critChance * mult;

            mult = data.rageAvoidChance / 100;
            unit.bonusAvoidChance += unit.avoidChance * mult;
        }
        SharedGameController.PlayRageAnimation(unit);
    }

    /// <summary>
    /// Removes every effect except the first SuddenDeath effect found, and strips any shield.
    /// Effect-derived stats are not reset here.
    /// </summary>
    public static void ApplyDispell(UnitModel unit) {
        if (unit.isDead || !HasEffects(unit)) {
            return;
        }
        BattleHelper.Log(GetUnitDebugName(unit) + " was dispelled!");

        List<EffectObject> leftEffects = new List<EffectObject>();
        for (int i = 0; i < unit.effects.Count; i++) {
            EffectInfo data = BattleHelper.GetEffectInfo(unit.effects[i].effectUID);
            if (data.type == EffectType.SuddenDeath) {
                leftEffects.Add(unit.effects[i]);
                break;
            }
        }
        unit.effects = leftEffects;
        unit.shieldHitPoints = 0;
        SharedGameController.UpdateUnitVisualEffects(unit);
    }

    /// <summary>
    /// Removes buffs. Effect-derived stats are zeroed, Buff entries are dropped and all other
    /// entries kept, and each Debuff is re-applied so its stat changes return. Kept entries of
    /// other types add nothing to the stats until PrepareForTurn re-applies all effects.
    /// </summary>
    public static void ApplyPurge(BattleModel model, UnitModel unit) {
        if (unit.isDead || !HasEffects(unit)) {
            return;
        }
        BattleHelper.Log(GetUnitDebugName(unit) + " was purged!");
        //removing buffs and all debuffs applying

        double prevManaRegen = GetManaRegen(unit);
        double prevEffManaRegen = unit.effManaRegen;

        ResetEffectStats(unit); // Revert back damage. Each round araguments will be counted again

        unit.latestEffManaRegen = unit.effManaRegen - prevEffManaRegen;

        List<EffectObject> leftEffects = new List<EffectObject>();
        for (int i = 0; i < unit.effects.Count; i++) {
            EffectObject effObj = unit.effects[i];
            EffectInfo data = BattleHelper.GetEffectInfo(unit.effects[i].effectUID);
            if (data.type != EffectType.Buff) {
                leftEffects.Add(effObj);
            }
            if (data.type == EffectType.Debuff) {
                Effect.ApplyDebuff(model, unit, effObj, data);
            }
        }
        unit.effects = leftEffects;
        if (prevManaRegen != GetManaRegen(unit)) {
            SharedGameController.UpdateManaRegen(unit);
        }
        SharedGameController.UpdateUnitVisualEffects(unit);
    }

    /// <summary>
    /// Adds an effect from owner to unit and applies it at once. An existing effect with the same
    /// name matches if it has the same owner, or if the new type is Buff, Debuff, Revenge, Fury or
    /// Lifesteal. A match with a shorter lifetime is set to 0 when the new lifetime is under 100,
    /// so ClearUnitUsedEffects drops it. A new entry is appended either way.
    /// </summary>
    public static void AddEffect(BattleModel model, UnitModel owner, UnitModel unit, int effId, EffectInfo bonusEff) {
        if (unit.isDead) {
            return;
        }
        if (unit.effects == null) {
            unit.effects = new List<EffectObject>();
        }

        // Effects without an owner are stored with ownerId -1.
        int ownerId = owner != null ? owner.instanceId : -1;

        EffectObject effObj = null;
        EffectInfo effInfo = BattleHelper.GetEffectInfo(effId);
        for (int i = 0; i < unit.effects.Count; i++) {
            EffectInfo trgInfo = BattleHelper.GetEffectInfo(unit.effects[i].effectUID);
            if (trgInfo.name == effInfo.name) {
                //Replace effects with same name and type
                if (unit.effects[i].ownerId == ownerId || 
                    (effInfo.type == EffectType.Buff || effInfo.type == EffectType.Debuff ||
                        effInfo.type == EffectType.Revenge || effInfo.type == EffectType.Fury || effInfo.type == EffectType.Lifesteal)) {
                    effObj = unit.effects[i];
                    break;
                }
            }
        }
        if (effObj != null && effObj.lifeTime < effInfo.lifeTime) {
            if (effInfo.lifeTime < 100) {
                effObj.lifeTime = 0;
            }
        }
        effObj = new EffectObject();
        effObj.ownerId = ownerId;
        effObj.effectUID = effInfo.uid;
        effObj.lifeTime = effInfo.lifeTime;
        // Stuns on player-side units get one extra lifetime step.
        if (effInfo.type.Equals(EffectType.Stun) && unit.side.Equals(PlayerSide.Player)) {
            ++effObj.lifeTime;
        }
        effObj.bonus = bonusEff;
        unit.effects.Add(effObj);

        Effect.Apply(model, unit, effObj);
        SharedGameController.UpdateUnitVisualEffects(unit);
    }

    private static void ResetEffectStats(UnitModel unit) {
        unit.effAvoidChance = 0;
        unit.effCritChance = 0;
        unit.effCritMultiplier = 0;
        unit.effDamage = 0;
        unit.effManaRegen = 0;
    }

    /// <summary>
    /// The target's avoid chance is lowered by the precision argument and the attacker's precision
    /// value before the roll; avoid 30 with precision value 10 gives a 20% miss chance. True means
    /// the attack missed.
    /// </summary>
    public static bool CheckMissed(BattleModel model, UnitModel unit, UnitModel target, double precision) {
        double avoidChance =  GetAvoidChance(target);
        BattleHelper.Log("Avoid chance: " + target.avoidChance + " Bonus avoid chance " + target.bonusAvoidChance + " Eff avoid chance: " + target.effAvoidChance + " Result: " + avoidChance);

        avoidChance = BattleHelper.RoundDouble(avoidChance - precision - GetPrecisionValue(unit));

        return BattleHelper.CheckChance(model, avoidChance);
    }

    /// <summary>
    /// Only spell cards can be resisted. The chances of all MagicImmunity rules matching the card's
    /// school are summed and rolled once.
    /// </summary>
    public static bool HasMagicImmunity(BattleModel model, UnitModel unit, BattleActionInfo actionInfo, BattleCardInfo card) {
        if (card == null || card.cardType != CardType.Spell || !HasEquipmentEffects(unit, ItemSpecialType.MagicImmunity)) {
            return false;
        }
        List<int> rules = unit.equipmentEffects[ItemSpecialType.MagicImmunity];

        double immunityChance = 0;
        for (int i = 0; i < rules.Count; i++) {
            ItemEffectMagicImmunityData data = (ItemEffectMagicImmunityData)BattleHelper.GetItemEffectData(rules[i]);
            if (card.cardSchool != data.cardSchool) {
                continue;
            }
            immunityChance += data.immunitychance;
        }
        immunityChance = BattleHelper.RoundDouble(immunityChance);
        return BattleHelper.CheckChance(model, immunityChance);
    }

    /// <summary>
    /// Sums the chances of all Shield rules and rolls once; UpdateTurn then applies every rule on
    /// success.
    /// </summary>
    public static bool HasShield(BattleModel model, UnitModel unit) {
        if (!HasEquipmentEffects(unit, ItemSpecialType.Shield)) {
            return false;
        }
        List<int> rules = unit.equipmentEffects[ItemSpecialType.Shield];

        double shieldChance = 0;
        for (int i = 0; i < rules.Count; i++) {
            ItemEffectShieldData data = (ItemEffectShieldData)BattleHelper.GetItemEffectData(rules[i]);
            shieldChance += data.shieldChance;
        }
        shieldChance = BattleHelper.RoundDouble(shieldChance);
        return BattleHelper.CheckChance(model, shieldChance);
    }

    /// <summary>
    /// Adds the echo chance of each rule whose card filter accepts the current card (All, or a
    /// matching Creature or Spell type), then rolls once.
    /// </summary>
    public static bool CanCharacterRepeatCard(BattleModel model, UnitModel unit) {
        if (!IsCharacter(unit) || !HasEquipmentEffects(unit, ItemSpecialType.MagicEchoe)) {
            return false;
        }

        double echoeChance = 0;
        List<int> rules = unit.equipmentEffects[ItemSpecialType.MagicEchoe];
        for (int i = 0; i < rules.Count; i++) {
            ItemEffectMagicEchoeData data = (ItemEffectMagicEchoeData)BattleHelper.GetItemEffectData(rules[i]);

            bool canReecho = true;

            if (data.cardTarget != CardTypeTarget.All) {
                BattleCardInfo card = BattleHelper.GetBattleCard(Player.GetCurrentCard(model, unit.side));
                if (data.cardTarget == CardTypeTarget.Creature && card.cardType != CardType.Creature) {
                    canReecho = false;
                }
                if (data.cardTarget == CardTypeTarget.Spell && card.cardType != CardType.Spell) {
                    canReecho = false;
                }
            }
            if (canReecho) {
                echoeChance += data.echoeChance;
            }            
        }
        echoeChance = BattleHelper.RoundDouble(echoeChance);

        return BattleHelper.CheckChance(model, echoeChance);
    }

    /// <summary>
    /// Decides whether the unit uses its special this turn. It returns false while that side's
    /// discard is pending, when a Creatures-targeted action finds nobody, when a character's summon
    /// has no free spawn point, or when a shield action finds no unshielded target. Otherwise mana
    /// decides, unless this is a free repeat.
    /// </summary>
    private static bool WillUseSpecial(BattleModel model, UnitModel unit) {
        if ((IsCharacter(unit) && unit.side == PlayerSide.Player && model.playerDiscardTick != -1) ||
            (IsCharacter(unit) && unit.side == PlayerSide.Enemy && model.enemyDiscardTick != -1)) {
            return false;
        }

        // The player's character takes its special from the current card, overwriting
        // specialActionUID; other units keep the one already set.
        if (IsCharacter(unit) && unit.side == PlayerSide.Player && model.playerCardIndex >= 0) {
            BattleCardInfo card = BattleHelper.GetBattleCard(Player.GetCurrentCard(model, unit.side));
            unit.specialActionUID = card.actionUID;
        }

        BattleActionInfo actionInfo = null;
        if (unit.specialActionUID != -1) {
            actionInfo = BattleHelper.GetSpecialActionInfo(unit.specialActionUID);
        }

        if (actionInfo != null && actionInfo.targetType == ActionTarget.Creatures) {
            PlayerSide targetSide = actionInfo.targetEnemy ? Player.GetOppositeSide(unit.side) : unit.side;
            UnitModel[] targets = FindTargets(model, unit, targetSide, actionInfo.targetType, actionInfo.targetCount, actionInfo.targetManaCost);
            if (targets.Length == 0) {
                return false;
            }
        }
        
        if (actionInfo != null && actionInfo.type == ActionType.Summon && !Player.HasEmptySpawnPoints(model, unit.side) && IsCharacter(unit)) {
            return false;
        }
        if (actionInfo != null && actionInfo.type == ActionType.Shield) {
            bool allTargetsHaveShield = true;
            PlayerSide targetSide1 = actionInfo.targetEnemy ? Player.GetOppositeSide(unit.side) : unit.side;
            UnitModel[] targets = FindTargets(model, unit, targetSide1, actionInfo.targetType, actionInfo.targetCount, actionInfo.targetManaCost);
            if (targets.Length == 0) {
                return false;
            }
            for (int i = 0; i < targets.Length; i ++) {
                if (targets[i].shieldHitPoints <= 0) {
                    allTargetsHaveShield = false;
                    break;
                }
            }
            if (allTargetsHaveShield) {
                return false;
            }
        }

        if (actionInfo != null) {
            double manacost = CalculateSpecialManacost(model, unit, actionInfo);
            return unit.isFreeSpecial || manacost <= unit.mp;
        }
        
        return false;
    }

    /// <summary>
    /// Only BuffAndAttack specials are followed by a normal attack.
    /// </summary>
    private static bool WillAttackAfterSpecial(UnitModel unit) {
        if (unit.specialActionUID == -1) {
            return false;
        }
        BattleActionInfo actionInfo = BattleHelper.GetSpecialActionInfo(unit.specialActionUID);
        return actionInfo != null && actionInfo.type == ActionType.BuffAndAttack;
    }

    public static bool HasEffects(UnitModel unit) {
        return unit.effects != null && unit.effects.Count > 0;
    }

    public static bool HasEquipmentEffects(UnitModel unit, ItemSpecialType type) {
        return unit.equipmentEffects != null && unit.equipmentEffects.ContainsKey(type);
    }
    
    /// <summary>
    /// Marks the unit dead once, strips its shield, starts the death animation, stops movement and
    /// ends its turn; a second call does nothing. The battle's active unit is cleared if it is this
    /// one.
    /// </summary>
    public static void Kill(BattleModel model, UnitModel unit) {
        if (unit.isDead) {
            return;
        }
        BattleHelper.Log(GetUnitDebugName(unit) + " (instanceId = " + unit.instanceId + ") was killed.");
        unit.isDead = true;
        unit.shieldHitPoints = 0;
        SharedGameController.UpdateUnitVisualEffects(unit);
        SetState(model, unit, UnitState.Death);
        SetMoveState(model, unit, UnitMoveState.Unknown);
        SetTurnState(model, unit, UnitTurnState.Unknown);
        if (model.activeUnit != null && model.activeUnit.instanceId == unit.instanceId) {
            model.activeUnit = null;
        }
        SharedGameController.UpdateAllCardsView();
    }

    /// <summary>
    /// Only the first Spores effect on the unit is used.
    /// </summary>
    private static void CheckSporesOnUnit(BattleModel model, UnitModel unit, UnitState state) {
        if (unit.effects == null) {
            return;
        }
        for (int i = 0; i < unit.effects.Count; i++) {
            EffectInfo data = BattleHelper.GetEffectInfo(unit.effects[i].effectUID);
            if (data.name == "Spores") {
                ApplySporesLogic(model, unit, i, state);
                break;
            }
        }
    }

    /// <summary>
    /// isDead is cleared only around GetAliveUnitInSlots and then set back, and the unit's own
    /// index in that list picks the units just before and after it. Outside DeathFxEnd only the
    /// visuals play; at DeathFxEnd the action is applied at zero cost and its visual shown on each
    /// neighbour.
    /// </summary>
    private static void ApplySporesLogic(BattleModel model, UnitModel unit, int effectIndex, UnitState state) {
        unit.isDead = false;
        List<UnitModel> aliveUnitInSlots = Player.GetAliveUnitInSlots(model, unit.side);
        unit.isDead = true;

        List<UnitModel> targets = new List<UnitModel>();
        if (aliveUnitInSlots.Count > 0) {
            int dyingUnitIndex = aliveUnitInSlots.IndexOf(unit);
            if (dyingUnitIndex > 0 && aliveUnitInSlots[dyingUnitIndex - 1] != null) {
                targets.Add(aliveUnitInSlots[dyingUnitIndex - 1]);
            }
            if (dyingUnitIndex < aliveUnitInSlots.Count - 1 && aliveUnitInSlots[dyingUnitIndex + 1] != null) {
                targets.Add(aliveUnitInSlots[dyingUnitIndex + 1]);
            }
        }

        BattleActionInfo actionInfo = BattleHelper.GetSpecialActionInfo(unit.effects[effectIndex].effectUID);
        BattleCardInfo card = BattleHelper.GetBattleCard(unit.effects[effectIndex].effectUID);
        unit.targets = targets.ToArray();
        unit.activeTargetIndex = 0;
        if (state != UnitState.DeathFxEnd) {
            SharedGameController.PlayFx(unit, Unit.FxSporesExplosion);
            for (int i = 0; i < targets.Count; i++) {
                SharedGameController.GetFx(unit, Unit.FxSporesCloud, targets[i]);
            }
        } else {
            SpecialAction.Apply(model, unit, actionInfo, card, 0);
            for (int i = 0; i < targets.Count; i++) {
                SharedGameController.PlayFx(targets[i], actionInfo.vFx);
            }
        }
    }

    /// <summary>
    /// Starts a hit to time the stun stars. If the unit is busy and does not enter TakeHit, the
    /// stars get a zero duration.
    /// </summary>
    public static void PlayStunFx(BattleModel model, UnitModel unit) {
        SetState(model, unit, UnitState.TakeHit);
        int time = 0;
        if (unit.state == UnitState.TakeHit) {
            time = unit.stateEndTick - model.roundTick;
        }
        SharedGameController.PlayStunFx(unit, "fx_stun_stars", time);
    }

    /// <summary>
    /// The shield visual lasts for the rest of the current hit animation, or zero if the unit is
    /// not taking a hit.
    /// </summary>
    public static void PlayShieldFx(BattleModel model, UnitModel unit, bool isRune = false) {
        int time = 0;
        if (unit.state == UnitState.TakeHit) {
            time = unit.stateEndTick - model.roundTick;
        }
        SharedGameController.PlayShieldFx(unit, isRune ? "fx_rune_shield" : "fx_pixy_shield", time);
    }

    /// <summary>
    /// Picks targets on targetSide by targetType. A targetCount of 0 returns null, which the
    /// special states treat as having no targets. Sorted selections take the first targetCount
    /// units, Random and HasNormalAttack draw distinct units at random, and several types ignore
    /// targetCount.
    /// </summary>
    public static UnitModel[] FindTargets(BattleModel model, UnitModel owner, PlayerSide targetSide, ActionTarget targetType, int targetCount, double targetManaCost) {

        if (targetCount == 0) {
            return null;
        }
        List<UnitModel> aliveUnits = Player.GetAliveUnits(model, targetSide);
        switch (targetType) {
            case ActionTarget.Default:
            case ActionTarget.MinHP:
            case ActionTarget.MaxHP:
            case ActionTarget.Creatures:
                // MinHP drops swarm units for heals and friendly effects, prefers units below max
                // hp when any exist, then sorts the rest by hp.
                if (targetType == ActionTarget.MinHP) {
                    BattleActionInfo actionInfo = BattleHelper.GetSpecialActionInfo(owner.specialActionUID);
                    aliveUnits = RemoveSwarmUnits(aliveUnits, actionInfo);
                    List<UnitModel> damagedUnits = new List<UnitModel>();
                    for (int i = 0; i < aliveUnits.Count; i++) {
                        if (aliveUnits[i].hp < GetHpMax(aliveUnits[i])) {
                            damagedUnits.Add(aliveUnits[i]);
                        }
                    }
                    if (damagedUnits.Count > 0) {
                        aliveUnits = damagedUnits;
                    }
                    aliveUnits = BattleHelper.SortUnitsByHp(aliveUnits, true);
                } else if (targetType == ActionTarget.MaxHP) {
                    aliveUnits = BattleHelper.SortUnitsByHp(aliveUnits);
                } else if (targetType == ActionTarget.Creatures) {
                    aliveUnits = BattleHelper.SortUnitsByPriority(aliveUnits);
                    // Characters and frogs are removed one at a time, last match first, until none
                    // remain.
                    bool complete = false;
                    while (complete == false) {
                        int index = -1;
                        for (int i = 0; i < aliveUnits.Count; i++) {
                            if (Unit.IsCharacter(aliveUnits[i]) || aliveUnits[i].animationName.Equals("frog")) {
                                index = i;
                            }
                        }
                        if (index >= 0 && index < aliveUnits.Count) {
                            aliveUnits.RemoveAt(index);
                        } else {
                            complete = true;
                        }
                    }
                } else {
                    aliveUnits = BattleHelper.SortUnitsByPriority(aliveUnits);
                }
                // Taking the smaller of targetCount and the list size means a short list yields
                // fewer targets, never an index past its end.
                int count = BattleHelper.Min(targetCount, aliveUnits.Count);
                UnitModel[] targets = new UnitModel[count];
                for (int i = 0; i < count; i++) {
                    targets[i] = aliveUnits[i];
                }
                return targets;
            case ActionTarget.Character:
                return new UnitModel[] { aliveUnits[0]};
            case ActionTarget.Random:
                // Returns everyone when there are no more units than requested; otherwise it keeps
                // drawing until targetCount distinct units are picked.
                if (aliveUnits.Count <= targetCount) {
                    return aliveUnits.ToArray();
                } else {
                    List<UnitModel> targetsList = new List<UnitModel>();
                    while (targetsList.Count < targetCount) {
                        UnitModel target = aliveUnits[BattleHelper.RandomRange(model, 0, aliveUnits.Count)];
                        if (targetsList.IndexOf(target) < 0) {
                            targetsList.Add(target);
                        }
                    }
                    return targetsList.ToArray();
                }
            case ActionTarget.Pair:
            case ActionTarget.Neighbours:
                UnitModel main = null;
                int mainPriority = Int32.MaxValue;
                // Both types centre on the unit with the lowest priority value. Pair adds one
                // other unit at random; Neighbours adds the units just before and after it in list
                // order.
                foreach (UnitModel unit in aliveUnits) {
                    if (unit.priority < mainPriority) {
                        mainPriority = unit.priority;
                        main = unit;
                    }
                }
                List<UnitModel> targetsList1 = new List<UnitModel>();
                targetsList1.Add(main);
                if (aliveUnits.Count > 1) {
                    if (targetType == ActionTarget.Pair) {
                        UnitModel secondTarget = null;
                        do {
                            secondTarget = aliveUnits[BattleHelper.RandomRange(model, 0, aliveUnits.Count)];
                        } while (secondTarget == main);
                        targetsList1.Add(secondTarget);
                    } else if (targetType == ActionTarget.Neighbours) {
                        int index = aliveUnits.IndexOf(main);
                        if (index > 0) {
                            targetsList1.Add(aliveUnits[index - 1]);
                        }
                        if (index < aliveUnits.Count - 1) {
                            targetsList1.Add(aliveUnits[index + 1]);
                        }
                    }
                }
                return targetsList1.ToArray();
            case ActionTarget.Self:
                return new UnitModel[] { owner };
            case ActionTarget.ManaCost:
            case ActionTarget.ManaCostLess:
            case ActionTarget.ManaCostMore:
                List<UnitModel> targetByManaCostList = new List<UnitModel>();
                // Each unit's manaCost is compared with targetManaCost: equal, lower but positive,
                // or higher. A targetManaCost of 0 or less matches nobody.
                if (targetManaCost > 0) {
                    for (int i = 0; i < aliveUnits.Count; i++) {
                        UnitModel unit = aliveUnits[i];
                        if (targetType == ActionTarget.ManaCost) {
                            if (unit.manaCost == targetManaCost) {
                                targetByManaCostList.Add(unit);
                            }
                        } else if (targetType == ActionTarget.ManaCostLess) {
                            if (unit.manaCost > 0 && unit.manaCost < targetManaCost) {
                                targetByManaCostList.Add(unit);
                            }
                        } else if (targetType == ActionTarget.ManaCostMore) {
                            if (unit.manaCost > targetManaCost) {
                                targetByManaCostList.Add(unit);
                            }
                        } 
                        
                    }
                }
                int count3 = BattleHelper.Min(targetCount, targetByManaCostList.Count);
                UnitModel[] targets3 = new UnitModel[count3];
                for (int i = 0; i < count3; i++) {
                    targets3[i] = targetByManaCostList[i];
                }
                return targets3;
            case ActionTarget.All:
                // Returns the targetSide units first, followed by the opposite side.
                List<UnitModel> aliveUnitsEnemy = Player.GetAliveUnits(model, Player.GetOppositeSide(targetSide));
                for (int i = 0; i < aliveUnitsEnemy.Count; i++) {
                    aliveUnits.Add(aliveUnitsEnemy[i]);
                }
                return aliveUnits.ToArray();
            case ActionTarget.School:
                // Keeps units whose school matches the current card of targetSide.
                BattleCardInfo cardInfo = BattleHelper.GetBattleCard(Player.GetCurrentCard(model, targetSide));
                for (int i = aliveUnits.Count - 1; i >= 0; i--) {
                    if (aliveUnits[i].school != cardInfo.cardSchool) {
                        aliveUnits.RemoveAt(i);
                    }
                }
                return aliveUnits.ToArray();
            case ActionTarget.HasNormalAttack:
                // Drops units with zero damage, then picks the same way as Random.
                for (int i = 0; i < aliveUnits.Count; i++) {
                    if (aliveUnits[i].damage == 0) {
                        aliveUnits.RemoveAt(i);
                        i--;
                    }
                }
                List<UnitModel> targetsByDamage = aliveUnits;
                if (targetsByDamage.Count <= targetCount) {
                    return targetsByDamage.ToArray();
                }
                List<UnitModel> targetsList2 = new List<UnitModel>();
                while (targetsList2.Count < targetCount) {
                    UnitModel target = targetsByDamage[BattleHelper.RandomRange(model, 0, targetsByDamage.Count)];
                    if (targetsList2.IndexOf(target) < 0) {
                        targetsList2.Add(target);
                    }
                }
                return targetsList2.ToArray();
        }
        return null;
    }

    /// <summary>
    /// Adds the absolute value, rounded and clamped to 0..mpMax. The popup shows the requested
    /// amount even when clamping reduced it.
    /// </summary>
    public static void IncreaseMana(UnitModel unit, double value, bool showInfo) {
        if (unit.isDead) {
            return;
        }

        value = BattleHelper.Abs(value);
        double mana_c = BattleHelper.RoundDouble(unit.mp + value);
        unit.mp = BattleHelper.Clamp(mana_c, 0, GetMpMax(unit));
        SharedGameController.UpdateUnitMana(unit);

        if (showInfo && value > 0) {
            SharedGameController.UnitReceivedManaInc(unit, value);
        }
    }

    /// <summary>
    /// Removes at most the unit's current mana and returns the amount actually taken: mp 3 and
    /// value 8 leaves 0 and returns 3. ApplyEquipmentEffectsDamage turns that return into extra
    /// damage.
    /// </summary>
    public static double DecreaseMana(UnitModel unit, double value, bool showInfo) {
        if (unit.isDead) {
            return 0;
        }

        value = BattleHelper.Abs(value);
        double result = unit.mp > value ? value : unit.mp;
        unit.mp = BattleHelper.RoundDouble(unit.mp - result);
        SharedGameController.UpdateUnitMana(unit);

        if (showInfo && value > 0 ) {
            SharedGameController.UnitReceivedManaDec(unit, value);
        }
        return result;
    }

    /// <summary>
    /// Heals by a positive amount clamped to hpMax; dead units and amounts of 0 or less are
    /// ignored.
    /// </summary>
    public static void AddHp(UnitModel unit, double value, bool isCrit) {
        if (unit.isDead || value <= 0) {
            return;
        }

        value = BattleHelper.Abs(value);
        double hp_c = BattleHelper.RoundDouble(unit.hp + value);
        unit.hp = BattleHelper.Clamp(hp_c, 0, GetHpMax(unit));
        SharedGameController.UnitReceivedHeal(unit, value, isCrit);
    }

    /// <summary>
    /// Keeps only effects whose lifeTime is still above 0 and refreshes the visuals.
    /// </summary>
    public static void ClearUnitUsedEffects(UnitModel unit) {
        List<EffectObject> leftEffects = new List<EffectObject>();
        if (unit.effects == null || unit.effects.Count == 0) {
            return;
        }
        for (int i = 0; i < unit.effects.Count; i++) {
            EffectObject effObj = unit.effects[i];
            if (effObj.lifeTime > 0) {
                leftEffects.Add(effObj);
            }
        }
        unit.effects = leftEffects;
        SharedGameController.UpdateUnitVisualEffects(unit);
    }

    /// <summary>
    /// A unit counts as a character only by sitting in BattleController.CharacterSlotIndex.
    /// </summary>
    public static bool IsCharacter(UnitModel unit) {
        return unit.slotId == BattleController.CharacterSlotIndex;
    }

    public static string GetUnitDebugName(UnitModel unit) {
        return unit.side.ToString() + " "  + unit.animationName;
    }

    private static void ClearEffects(UnitModel unit) {
        unit.effects = null;
    }

    /// <summary>
    /// Removes swarm units from the given list in place, but only when the action is a heal or an
    /// effect on the unit's own side.
    /// </summary>
    private static List<UnitModel> RemoveSwarmUnits(List<UnitModel> units, BattleActionInfo info) {
        for (int count = units.Count, i = 0; i < count; i++) {
            if (units[i].creatureCardId == 129 && (info.type == ActionType.Heal || (info.type == ActionType.Effect && !info.targetEnemy))) {
                units.RemoveAt(i);
                count--;
                i--;
            }
        }
        return units;
    }

    /// <summary>
    /// Suffix tables indexed by (int)UnitMoveState and (int)UnitState in the duration helpers, so
    /// their order must match those enums' numeric values.
    /// </summary>
    public static readonly string[] AnimationsMove = new string[] { "_moveF", "_moveB" };
    public static readonly string[] AnimationsAction = new string[] { "_attack", "_attack_end", "_death", "_takehit" };

}
