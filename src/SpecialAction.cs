/*
 * Carries out a card's special action on the battle model: Apply picks a handler by action type,
 * and each handler reads the owner's chosen targets, changes units, player state or model fields,
 * and drives visuals through SharedGameController. The damage, heal and effect handlers share a
 * cursor, the owner's activeTargetIndex, so a queued action can be stepped one target per call.
 * Every handler sets the owner's targets to null once it has finished, which is how callers can
 * tell the action is spent. Card-school item bonuses from both sides are folded into effects and
 * summoned creature stats through two helpers with the same filtering rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/*
 * Container for specials actions(cards actions with Side = "SM")
 * Create 20.01.2016
 * */
public static class SpecialAction
{
    #region Const and Readonly

    /// <summary>
    /// Default slot passed to summoning when no slot is given; Apply never supplies one, so every
    /// summon from Apply uses this value.
    /// </summary>
    public const int UnknownSpecialId = -1;
    public const string FxChainLight = "fx_chain_light";

    #endregion

    /// <summary>
    /// Entry point for one special action. manaCost is used only by summons and cardInfo only by
    /// damage, effect, summon and buff-and-attack; action types not listed in the switch do
    /// nothing.
    /// </summary>
    public static void Apply( BattleModel model, UnitModel owner, BattleActionInfo action, BattleCardInfo cardInfo = null, double manaCost = 0 )
    {
        switch ( action.type )
        {
            case ActionType.Damage:
                // Damage, heal and effect walk the targets array and would fail without one, so
                // they are skipped when no targets are set; the other handlers are called
                // regardless.
                if ( owner.targets != null )
                {
                    ApplyDamage( model, owner, action, cardInfo );
                }
                break;

            case ActionType.Heal:
                if ( owner.targets != null )
                {
                    ApplyHeal( model, owner, action );
                }
                break;

            case ActionType.Effect:
                if ( owner.targets != null )
                {
                    ApplyEffect( model, owner, action, cardInfo );
                }
                break;

            case ActionType.Summon:
                UnitApplyActionSummon( model, owner, action, cardInfo, manaCost );
                break;

            case ActionType.InstantKill:
                ApplyInstanKill( model, owner, action );
                break;

            case ActionType.Polymorf:
                ApplyPolymorf( model, owner, action );
                break;

            case ActionType.Shield:
                ApplyShield( model, owner, action );
                break;

            case ActionType.BuffAndAttack:
                ApplyBuffAndAttack( model, owner, action, cardInfo );
                break;
        }
    }

    /// <summary>
    /// Hits each target from the owner's activeTargetIndex onward. A target is skipped if it has
    /// magic immunity or, for a different-side target without ignoreMiss, if the precision roll
    /// misses; otherwise damage, mana burn, crits, life steal and dispel or purge are applied.
    /// </summary>
    private static void ApplyDamage( BattleModel model, UnitModel actionOwner,BattleActionInfo actionInfo, BattleCardInfo card )
    {
        for ( int index = actionOwner.activeTargetIndex; index < actionOwner.targets.Length; index++ )
        {
            var target = actionOwner.targets[index];

            bool processAction = true;
            // Targets on the owner's own side are never missed, whatever the precision.
            bool ignoreMiss = actionInfo.ignoreMiss || actionOwner.side == target.side;
            if ( Unit.HasMagicImmunity( model, target, actionInfo, card ) )
            {
                BattleHelper.Log( Unit.GetUnitDebugName( actionOwner ) + " has immunity to spell!" );
                SharedGameController.DisplayUnitActionInfo( target, "specials/immunity" );
                processAction = false;

                // A blocked spell still calls UseRune with MagicImmunity for the owner's side
                // before moving on.
                SharedGameController.UseRune( model, actionOwner, ItemSpecialType.MagicImmunity );
            }
            else if ( !ignoreMiss && Unit.CheckMissed( model, actionOwner, target, actionInfo.precision ) )
            {
                BattleHelper.Log( Unit.GetUnitDebugName( actionOwner ) + " missed with ActionDamage!" );
                SharedGameController.DisplayUnitActionInfo( actionOwner, "actionInfoMiss" );
                processAction = false;
            }

            //#2519
            if ( processAction )
            {
                SharedGameController.DisplayUnitActionInfo( target, actionInfo.textLabel );

                double damage = 0;

                // Worked example: base damage 20 with effDamage 10 and bonusDamage 15 gives 20 +
                // 20 * 0.25 = 25. Zero or negative base damage leaves damage at 0, so only mana
                // burn can deal harm then.
                if ( actionInfo.damage > 0 )
                {
                    damage = actionInfo.damage + actionInfo.damage * ( ( actionOwner.effDamage + actionOwner.bonusDamage ) / 100.0 );
                }

                // With the flag false, the amount DecreaseMana returns is added to the damage when
                // positive, so burned mana also hurts the target.
                double manaBurn = Unit.DecreaseMana( target, actionInfo.manaBurn, false );
                
                if ( manaBurn > 0 )
                {
                    damage += manaBurn;
                }

                if ( damage > 0 )
                {
                    // Check owner crit chance
                    double critMultiplier = Unit.GetCritMultiplier( actionOwner );
                    double critChance = Unit.GetCritChance( actionOwner ); 
                    // Crit is rolled only when the owner has a positive crit multiplier; a
                    // multiplier of 50 turns 25 damage into 37.5 before rounding.
                    bool isCrit = critMultiplier > 0 && BattleHelper.CheckChance( model, critChance );

                    // Apply crit multiplier if needed
                    if ( isCrit )
                    {
                        damage = BattleHelper.RoundDouble( damage + damage * ( critMultiplier / 100.0f ) );
                        BattleHelper.Log( Unit.GetUnitDebugName( actionOwner ) + " have crit! " + ( 100 + critMultiplier ) + "% dmg: " + Unit.GetDamage( actionOwner ) + " --> " + damage );
                        SharedGameController.DisplayUnitActionInfo( actionOwner, "SPECIAL CRIT!" );
                    }

                    // Rounded again so the non-crit path is rounded too before SetDamage.
                    damage = BattleHelper.RoundDouble( damage );
                    DamageSource ds = null;

                    Unit.SetDamage( model, target, damage, true, isCrit, ds );
                }

                // Life steal is a flat heal of lifeSteal points to the owner, not a share of the
                // damage, and it applies even when the damage came to zero.
                if ( actionInfo.lifeSteal > 0 )
                {
                    Unit.AddHp( actionOwner, actionInfo.lifeSteal, false );
                }

                // Dispell takes priority; purge runs only when dispell is not set.
                if ( actionInfo.dispell )
                {
                    Unit.ApplyDispell( target );
                }
                else if ( actionInfo.purge )
                {
                    Unit.ApplyPurge( model, target );
                }
            }

            // The cursor moves past every target, including skipped ones. With useQueue and three
            // targets, the first two calls each handle one target and return; the third handles
            // the last, ends the loop and clears targets.
            actionOwner.activeTargetIndex++;
            if ( actionInfo.useQueue && actionOwner.activeTargetIndex != actionOwner.targets.Length )
            {
                return;
            }
        }

        // Reached only after the last target, so a queued action keeps its targets between calls.
        actionOwner.targets = null;
    }

    /// <summary>
    /// Heals each target from the cursor onward with no immunity or miss check; the crit is rolled
    /// per target, so healPoints 40 with a multiplier of 50 gives 60 on a crit. Queueing works as
    /// in ApplyDamage.
    /// </summary>
    private static void ApplyHeal( BattleModel model, UnitModel actionOwner,BattleActionInfo actionInfo )
    {
        for ( int index = actionOwner.activeTargetIndex; index < actionOwner.targets.Length; index++ )
        {
            var target = actionOwner.targets[index];

            // Check for bonus crit heal
            double healPoints = actionInfo.healPoints;   

            double critMultiplier = Unit.GetCritMultiplier( actionOwner );
            double critChance = Unit.GetCritChance( actionOwner );
            bool isCrit = critMultiplier > 0 && BattleHelper.CheckChance( model, critChance );
            if ( isCrit )
            {
                healPoints = BattleHelper.RoundDouble( healPoints + healPoints * ( critMultiplier / 100.0f ) );
                BattleHelper.Log( Unit.GetUnitDebugName( actionOwner ) + " has crit on Heal Action!" );
            }

            if ( healPoints > 0 )
            {
                Unit.AddHp( target, healPoints, isCrit );
            }

            actionOwner.activeTargetIndex++;
            if ( actionInfo.useQueue && actionOwner.activeTargetIndex != actionOwner.targets.Length )
            {
                return;
            }
        }

        actionOwner.targets = null;
    }

    private static void ApplyEffect( BattleModel model, UnitModel actionOwner, BattleActionInfo actionInfo, BattleCardInfo cardInfo)
    {
        for ( int index = actionOwner.activeTargetIndex; index < actionOwner.targets.Length; index++ )
        {
            var target = actionOwner.targets[index];

            // Same immunity and miss rules as ApplyDamage, so friendly buffs cannot miss.
            bool processAction = true;
            bool ignoreMiss = actionInfo.ignoreMiss || actionOwner.side == target.side;
            if ( Unit.HasMagicImmunity( model, target, actionInfo, cardInfo ) )
            {
                BattleHelper.Log( Unit.GetUnitDebugName( target ) + " has immunity to spell!" );
                SharedGameController.DisplayUnitActionInfo( target, "specials/immunity" );
                processAction = false;

                SharedGameController.UseRune( model, actionOwner, ItemSpecialType.MagicImmunity );
            }
            else if ( !ignoreMiss && Unit.CheckMissed( model, actionOwner, target, actionInfo.precision) )
            {
                BattleHelper.Log( Unit.GetUnitDebugName( actionOwner ) + " missed with ActionEffect!" );
                SharedGameController.DisplayUnitActionInfo( actionOwner, "actionInfoMiss" );
                processAction = false;
            }

            //#2519
            if ( processAction )
            {
                // With the flag true the burned amount is not returned into damage here, unlike
                // ApplyDamage.
                Unit.DecreaseMana( target, actionInfo.manaBurn, true );

                // Positive damage scales with the owner's damage bonuses and can crit; negative
                // damage is a percentage of the target's maximum hp and never crits.
                if ( actionInfo.damage != 0 )
                {
                    DamageSource ds = null;

                    double damage;
                    bool isCrit = false;
                    if ( actionInfo.damage > 0 )
                    {
                        // Rounded before the crit roll, unlike ApplyDamage, which rounds after
                        // adding mana burn.
                        damage = BattleHelper.RoundDouble( actionInfo.damage + actionInfo.damage * ( ( actionOwner.effDamage + actionOwner.bonusDamage ) / 100.0 ) );
                        if ( damage > 0 )
                        {
                            double critMultiplier = Unit.GetCritMultiplier( actionOwner );
                            double critChance = Unit.GetCritChance( actionOwner );
                            isCrit = critMultiplier > 0 && BattleHelper.CheckChance( model, critChance );
                            if ( isCrit )
                            {
                                damage = BattleHelper.RoundDouble( damage + damage * ( critMultiplier / 100.0f ) );
                                BattleHelper.Log( Unit.GetUnitDebugName( actionOwner ) + " have crit! " + ( 100 + critMultiplier ) + "% dmg: " + Unit.GetDamage( actionOwner ) + " --> " + damage );
                                SharedGameController.DisplayUnitActionInfo( actionOwner, "SPECIAL CRIT!" );
                            }
                        }
                    }
                    else
                    {
                        // Example: damage -30 on a target with hpMax 200 deals 200 * 0.30 = 60.
                        double procentPercent = -actionInfo.damage;
                        damage = BattleHelper.RoundDouble( target.hpMax * ( procentPercent / 100.0 ) );
                    }

                    Unit.SetDamage( model, target, damage, true, isCrit, ds );
                }

                if ( actionInfo.effects != null )
                {
                    for ( int index1 = 0; index1 < actionInfo.effects.Count; index1++ )
                    {
                        // Each listed effect is resolved and given its own bonus record, so school
                        // bonuses never carry over from one effect to the next.
                        var eff = BattleHelper.GetEffectInfo( actionInfo.effects[ index1 ] );

                        //#5174 Check for experiance card effect bonus to effect  
                        EffectInfo bonusEff = new EffectInfo();
                        if ( cardInfo != null ) 
                        {
                            // Bonuses held by the owner's side are filtered as Player bonuses and
                            // those held by the opposing side as Enemy bonuses; both add into the
                            // same bonusEff.
                            List<ItemEffectCardSchoolData> playerEffects= Player.GetSchoolEffectBonus( model, actionOwner.side, cardInfo.cardSchool );
                            List<ItemEffectCardSchoolData> enemyEffects = Player.GetSchoolEffectBonus( model, Player.GetOppositeSide( actionOwner.side ), cardInfo.cardSchool );
                            if ( playerEffects != null )
                            {
                                ApplySchoolEffectBonus( playerEffects, eff, bonusEff, TeamTarget.Player, cardInfo.cardSchool );
                            }
                            if ( enemyEffects != null )
                            {
                                ApplySchoolEffectBonus( enemyEffects, eff, bonusEff, TeamTarget.Enemy, cardInfo.cardSchool );
                            }
                        }

                        // Stun effects go through their own stunChance roll; a failed roll only
                        // logs and adds nothing.
                        if ( eff.type == EffectType.Stun )
                        {
                            //#3955 check for stun effect on target
                            if ( BattleHelper.CheckChance( model, eff.stunChance ) )
                            {
                                Unit.AddEffect( model, actionOwner, target, eff.uid, bonusEff );

                                //#2521 Visual for Stun effect
                                if ( target.isStunned && !target.isDead )
                                {
                                    // The stun visual plays only if the target really ended up
                                    // stunned and is still alive after AddEffect.
                                    Unit.PlayStunFx( model, target );
                                }
                            }
                            else
                            {
                                BattleHelper.Log( "apply Stun effect '" + eff.name + "' to '" + Unit.GetUnitDebugName( actionOwner ) + "' - NO CHANCE!" );
                            }
                        }
                        else
                        {
                            Unit.AddEffect( model, actionOwner, target, eff.uid, bonusEff );
                           
                            // These process visuals play only on living targets and only for
                            // revenge, fury and lifesteal effects.
                            if ( !target.isDead && eff.type.Equals( EffectType.Revenge ) )
                            {
                                SharedGameController.PlayFx( target, "fx_thorns_process" );
                            }

                            if ( !target.isDead && eff.type.Equals( EffectType.Fury ) )
                            {
                                SharedGameController.PlayFx( target, "fx_fury_process" );
                            }

                            if ( !target.isDead && eff.type.Equals( EffectType.Lifesteal ) )
                            {
                                SharedGameController.PlayFx( target, "fx_lifesteal_process" );
                            }
                        }
                    }
                }

                // This label shows the first effect's damage as extra text, so an action with this
                // label needs at least one effect listed.
                if ( actionInfo.textLabel == "specials/blacksmithBuff" )
                {
                    SharedGameController.DisplayUnitActionInfo( target, "specials/blacksmithBuff", BattleHelper.GetEffectInfo( actionInfo.effects[ 0 ] ).damage.ToString() );
                }
                else
                {
                    SharedGameController.DisplayUnitActionInfo( target, actionInfo.textLabel );
                }
            }

            // Cursor and queue handling match ApplyDamage.
            actionOwner.activeTargetIndex++;
            if ( actionInfo.useQueue && actionOwner.activeTargetIndex != actionOwner.targets.Length )
            {
                return;
            }
        }

        actionOwner.targets = null;
    }

    //#5174 Calculate chance for card school effect
    private static void ApplySchoolEffectBonus( List<ItemEffectCardSchoolData> itemEffects, EffectInfo defaultEffect, EffectInfo bonusEff, TeamTarget team, CardSchool school )
    {
        // Adds each matching item's change over the default effect into bonusEff; items must
        // target All or this team and match the school. Factor 120 on damage 10 adds 12 - 10 = 2,
        // and two such items add 4, since changes add up rather than compound. Factor 100 adds
        // nothing and factor 50 subtracts 5.
        for ( int a = 0; a < itemEffects.Count; a++ )
        {
            ItemEffectCardSchoolData itemEffect = itemEffects[ a ];
            if ( itemEffect.team != TeamTarget.All && itemEffect.team != team )
            {
                continue;
            }
            if ( itemEffect.school != school )
            {
                continue;
            }
            double f = itemEffect.factor / 100.0;
            bonusEff.damage += defaultEffect.damage * f - defaultEffect.damage;
            bonusEff.critChance += defaultEffect.critChance * f - defaultEffect.critChance;
            bonusEff.critMultiplier += defaultEffect.critMultiplier * f - defaultEffect.critMultiplier;
            bonusEff.avoidChance += defaultEffect.avoidChance * f - defaultEffect.avoidChance;
            bonusEff.healPoints += defaultEffect.healPoints * f - defaultEffect.healPoints;
        }
    }

    /// <summary>
    /// Spawns one creature on the summoner's side, sets its card id, school, spawn animation, mana
    /// cost and school-adjusted stats, then shows it in its spawn state. If SpawnUnit returns null
    /// nothing else happens.
    /// </summary>
    private static void UnitSummonCreature( BattleModel model, UnitModel unit, BattleUnitInfo creatureInfo, BattleCardInfo cardInfo, double manaCost, int targetSlot )
    {
        // The last argument is true whenever the summoner has a non-zero creatureCardId.
        UnitModel creature = BattleController.SpawnUnit( model, unit.side, creatureInfo, targetSlot, !( unit.creatureCardId == 0 ) );
        if ( creature != null )
        {
            // we pretend the character is a type of creature - except the animations.
            if ( Unit.IsCharacter( unit ) )
            {
                // A character summoner hands the creature the card its player is currently
                // playing, so the creature carries that card's id and school.
                int cardId = Player.GetCurrentCard( model, unit.side );
                BattleCardInfo summonCard = BattleHelper.GetBattleCard( cardId );

                creature.creatureCardId = summonCard.id;
                creature.school = summonCard.cardSchool;
            }
            else
            {
                // A creature summoner passes on its own card id and school.
                creature.creatureCardId = unit.creatureCardId;
                creature.school = unit.school;
            }             

            // The spawn animation name joins the summoner's and creature's animation names and is
            // kept only if its spawn_start clip has a positive duration; otherwise null.
            string animation = unit.animationName + "_" + creature.animationName;
            //check if animation exist in bundle
            if ( BattleHelper.GetAnimationDuration( animation + "_spawn_start" ) > 0 )
            {
                creature.spawnAnimation = animation;
            }
            else
            {
                creature.spawnAnimation = null;
            }

            creature.manaCost = manaCost;

            // Base stats are captured before any bonus so both sides' bonuses are computed from
            // the unmodified values, not from each other's result.
            double damage = creature.damage;
            double critChance = creature.critChance;
            double hpMax = creature.hpMax;
            if ( cardInfo != null ) 
            {
                List<ItemEffectCardSchoolData> playerEffects = Player.GetSchoolSummonBonus( model, unit.side, cardInfo.cardSchool );
                List<ItemEffectCardSchoolData> enemyEffects = Player.GetSchoolSummonBonus( model, Player.GetOppositeSide( unit.side ), cardInfo.cardSchool );
                if ( playerEffects != null )
                {
                    ApplySchoolSummonBonus( playerEffects, creature, TeamTarget.Player, cardInfo.cardSchool, damage, critChance, hpMax );
                }
                if ( enemyEffects != null )
                {
                    ApplySchoolSummonBonus( enemyEffects, creature, TeamTarget.Enemy, cardInfo.cardSchool, damage, critChance, hpMax );
                }
            }

            // Stats are final before the view is spawned, hidden and put into StartSpawn.
            Unit.SetTurnState( model, creature, UnitTurnState.Unknown );

            SharedGameController.SpawnUnit( creature, creatureInfo.animationName );

            ComboManager.RememberSpawnedUnit( model, creature );

            SharedGameController.EnableUnitView( creature, false );
            Unit.SetState( model, creature, UnitState.StartSpawn, false );
            BattleHelper.Log( string.Format( "'{0}' (instanceId = {1}) was summonned by {2} (instanceId = {3})", Unit.GetUnitDebugName( creature ), creature.instanceId, Unit.GetUnitDebugName( unit ), unit.instanceId ) );

            SharedGameController.UpdateAllCardsView();
        }
    }

    /// <summary>
    /// Summons creaturesAmount creatures one after another with the same info; zero or less summons
    /// nothing but still clears the targets.
    /// </summary>
    private static void UnitApplyActionSummon( BattleModel model, UnitModel actionOwner,BattleActionInfo actionInfo, BattleCardInfo cardInfo, double manaCost, int targetSlot = SpecialAction.UnknownSpecialId )
    {
        for ( int index = 0; index < actionInfo.creaturesAmount; index++ )
        {
            UnitSummonCreature( model, actionOwner, actionInfo.creatureInfo, cardInfo, manaCost,  targetSlot );
        }

        actionOwner.targets = null;
    }

    //#5174 Calculate chance for card school effect
    private static void ApplySchoolSummonBonus( List<ItemEffectCardSchoolData> itemEffects, UnitModel unit, TeamTarget team, CardSchool school, double defaultDmg, double defaultCritChance, double defaultHpMax )
    {
        // Adds up each matching item's change over the base stats, with the same filtering as
        // ApplySchoolEffectBonus. Example: base damage 10 with a Player item of factor 150 gives
        // +5, so damage becomes 15; an Enemy item of factor 80 then adds -2, giving 13.
        double chanceDmg = 0;
        double chanceCritChance = 0;
        double chanceHpMax = 0;

        for ( int a = 0; a < itemEffects.Count; a++ )
        {
            ItemEffectCardSchoolData itemEffect = itemEffects[ a ];
            if ( itemEffect.team != TeamTarget.All && itemEffect.team != team )
            {
                continue;
            }
            if ( itemEffect.school != school )
            {
                continue;
            }
            double f = itemEffect.factor / 100.0;
            chanceDmg += defaultDmg * f - defaultDmg;
            chanceCritChance += defaultCritChance * f - defaultCritChance;
            chanceHpMax += defaultHpMax * f - defaultHpMax;
        }
        // Damage and hpMax are clamped at 0 after rounding; critChance is not clamped.
        unit.damage = BattleHelper.RoundDouble( unit.damage + chanceDmg );
        if ( unit.damage < 0 )
        {
            unit.damage = 0;
        }
        unit.critChance = BattleHelper.RoundDouble( unit.critChance + chanceCritChance );
        unit.hpMax = BattleHelper.RoundDouble( unit.hpMax + chanceHpMax );
        if ( unit.hpMax < 0 )
        {
            unit.hpMax = 0;
        }
        // hp is reset to the new maximum, so the creature starts at full health after any hpMax
        // change.
        unit.hp = unit.hpMax;
    }

    /// <summary>
    /// Only records the action's chance on the model for the owner's side; no target is touched and
    /// the chance is used elsewhere.
    /// </summary>
    private static void ApplyInstanKill( BattleModel model, UnitModel actionOwner, BattleActionInfo actionInfo)
    {
        if ( actionOwner.side == PlayerSide.Enemy )
        {
            model.enemyInstaKillChance = actionInfo.chance;
        }
        else
        {
            model.playerInstaKillChance = actionInfo.chance;
        }

        actionOwner.targets = null;
    }
    
    //Polymorph (ActionPolymorf)
    //When the target is processed by this action, the target's creature card will be swapped with the target of this action(target "polymorph" = "the spell caster").
    //His effects will be removed. The new unit will behave exactly like a regular creature for the rest of the battle :
    //It will immediately get a turn to play and will get a new turn only when the cooldown will be reached.
    private static void ApplyPolymorf( BattleModel model, UnitModel actionOwner, BattleActionInfo actionInfo )
    {
        // Requires at least one target; only targets[0] is replaced. The new creature spawns on
        // the opposite side in that target's slot before the old unit is removed.
        UnitModel creature = BattleController.SpawnUnit( model, Player.GetOppositeSide( actionOwner.side ), actionInfo.creatureInfo, actionOwner.targets[ 0 ].slotId, true );
        if ( creature != null )
        {
            // Remove effects from original creature
            if ( actionOwner.targets[ 0 ].effects != null )
            {
                // Each effect's lifeTime is set to 0 before the list is dropped, so anything still
                // holding an effect sees it expired.
                for ( int index = 0; index < actionOwner.targets[ 0 ].effects.Count; index++ )
                {
                    actionOwner.targets[ 0 ].effects[ index ].lifeTime = 0;
                }

                actionOwner.targets[ 0 ].effects = null;

                SharedGameController.UpdateUnitVisualEffects( actionOwner.targets[ 0 ] );
            }

            // The old unit is removed from the player data first and then from the battlefield
            // view.
            Player.RemoveUnit( model, Player.GetOppositeSide( actionOwner.side ), actionOwner.targets[ 0 ].instanceId );

            // WOD-5739: Remove polymorphed Unit from the battlefield
            SharedGameController.RemoveUnit( actionOwner.targets[ 0 ] );

            // Set unit ready for new turn
            Unit.SetTurnState( model, creature, UnitTurnState.Unknown );

            // Spawn new unit
            SharedGameController.SpawnUnit( creature, actionInfo.creatureInfo.animationName );

            SharedGameController.EnableUnitView( creature, false );
            Unit.SetState( model, creature, UnitState.StartSpawn, false );
            BattleHelper.Log( string.Format( "'{0}' (instanceId = {1}) was summonned by {2} (instanceId = {3})", Unit.GetUnitDebugName( creature ), creature.instanceId, Unit.GetUnitDebugName( actionOwner ), actionOwner.instanceId ) );

            SharedGameController.UpdateAllCardsView();
        }

        actionOwner.targets = null;
    }

    /// <summary>
    /// Gives a shield to the first living target whose shieldHitPoints are zero or less; if every
    /// target is shielded or dead, nothing happens.
    /// </summary>
    private static void ApplyShield( BattleModel model, UnitModel actionOwner, BattleActionInfo actionInfo )
    {
        UnitModel shieldTarget = null;

        // find frontline without shield
        for ( int index = 0; index < actionOwner.targets.Length; index++ )
        {
            if ( actionOwner.targets[ index ].shieldHitPoints <= 0 && !actionOwner.targets[ index ].isDead )
            {
                shieldTarget = actionOwner.targets[ index ];
                break;
            }
        }

        if ( shieldTarget != null )
        {
            // The shield strength comes from the action's targetCount value.
            shieldTarget.shieldHitPoints = actionInfo.targetCount;
            Unit.PlayShieldFx( model, shieldTarget, false );
        }

        actionOwner.targets = null;
    }

    /// <summary>
    /// The damage bonus is kept on the owner and later raises ApplyDamage and ApplyEffect damage
    /// through bonusDamage. Effects go only to targets[0], with no school bonus and no immunity or
    /// miss check.
    /// </summary>
    private static void ApplyBuffAndAttack( BattleModel model, UnitModel actionOwner, BattleActionInfo actionInfo, BattleCardInfo card )
    {
        // Apply bonus damage
        actionOwner.bonusDamage += actionInfo.damage;

        // Apply effect
        if ( actionOwner.targets != null && actionInfo.effects != null )
        {
            for ( int counter = 0; counter < actionInfo.effects.Count; counter++ )
            {
                var eff = BattleHelper.GetEffectInfo( actionInfo.effects[ counter ] );
                EffectInfo bonusEff = new EffectInfo();

                Unit.AddEffect( model, actionOwner, actionOwner.targets[ 0 ], eff.uid, bonusEff );
            }
        }

        actionOwner.targets = null;
        // Unlike the other handlers, this one also resets the target cursor to 0.
        actionOwner.activeTargetIndex = 0;
    }
}
