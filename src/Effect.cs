using System;

/// <summary>
/// Applies status effects. Apply runs when an effect is added and again for every active effect
/// when its unit prepares for a turn; each run uses up one turn of the effect's lifeTime, and
/// effects at 0 are dropped when the round ends.
/// </summary>
public static class Effect
{
    public static void Apply(BattleModel model, UnitModel unit, EffectObject effObj)
    {
        EffectInfo info = BattleHelper.GetEffectInfo(effObj.effectUID);
        if (info == null || unit.isDead || effObj.lifeTime <= 0) return;
        EffectInfo bonus = effObj.bonus ?? new EffectInfo();
        effObj.lifeTime--;
        switch (info.type)
        {
            case EffectType.DoT:
                Unit.SetDamage(model, unit, BattleHelper.RoundDouble(info.damage + bonus.damage), true, false, null);
                break;
            case EffectType.HoT:
                Unit.AddHp(unit, BattleHelper.RoundDouble(info.healPoints + bonus.healPoints), false);
                break;
            case EffectType.Buff:
            case EffectType.Debuff:
            case EffectType.Fury:
                ApplyDebuff(model, unit, effObj, info);
                break;
            case EffectType.Stun:
                unit.isStunned = true;
                break;
            case EffectType.ManaRegen:
                if (info.manaPoints >= 0) Unit.IncreaseMana(unit, info.manaPoints, true);
                else Unit.DecreaseMana(unit, info.manaPoints, true);
                break;
            case EffectType.ManaRegenChange:
                unit.effManaRegen = BattleHelper.RoundDouble(unit.effManaRegen + info.manaPoints);
                break;
        }
    }

    /// <summary>
    /// Adds a stat effect (Buff, Debuff, Fury) with its school bonus to the unit's effect stats:
    /// damage as a percent of the unit's damage, crit chance, crit multiplier and avoid chance in
    /// points. Does not use up lifeTime (Purge calls it to re-apply the remaining debuffs).
    /// </summary>
    public static void ApplyDebuff(BattleModel model, UnitModel unit, EffectObject effObj, EffectInfo info)
    {
        EffectInfo bonus = effObj.bonus ?? new EffectInfo();
        unit.effDamage = BattleHelper.RoundDouble(unit.effDamage + info.damage + bonus.damage);
        unit.effCritChance = BattleHelper.RoundDouble(unit.effCritChance + info.critChance + bonus.critChance);
        unit.effCritMultiplier = BattleHelper.RoundDouble(unit.effCritMultiplier + info.critMultiplier + bonus.critMultiplier);
        unit.effAvoidChance = BattleHelper.RoundDouble(unit.effAvoidChance + info.avoidChance + bonus.avoidChance);
    }

    /// <summary>
    /// Runs once per sudden death round for every unit: marks the unit with the sudden death effect
    /// (uid -100, kept by Dispell) and deals its damage, multiplied by suddenDeathMultiplier for
    /// each sudden death round after the first.
    /// </summary>
    public static void ApplySuddenDeath(BattleModel model, UnitModel unit, EffectInfo info)
    {
        if (info == null || unit.isDead) return;
        if (unit.effects == null || unit.effects.Find(e => e.effectUID == info.uid) == null)
        {
            Unit.AddEffect(model, null, unit, info.uid, null);
        }
        int round = model.roundCounter - model.suddenDeathRoundStart - 1;
        double multiplier = info.suddenDeathMultiplier > 0 ? info.suddenDeathMultiplier : 1;
        double damage = BattleHelper.RoundDouble(info.damage * Math.Pow(multiplier, Math.Max(0, round)));
        Unit.SetDamage(model, unit, damage, true, false, null);
    }
}
