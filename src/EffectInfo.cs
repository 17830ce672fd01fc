/// <summary>
/// A status effect from the balance. Also used as a zeroed accumulator for school bonuses.
/// </summary>
public class EffectInfo
{
    public int uid;
    public string name;
    public EffectType type;
    /// <summary>
    /// Turns the effect lasts; int.MaxValue for a permanent one.
    /// </summary>
    public int lifeTime;
    /// <summary>
    /// Flat damage for DoT and SuddenDeath, percent for Revenge, Lifesteal, Buff, Debuff and Fury.
    /// </summary>
    public double damage;
    public double critChance;
    public double critMultiplier;
    public double avoidChance;
    public double healPoints;
    public double manaPoints;
    public double stunChance;
    public double suddenDeathMultiplier;
    public bool stun;
}
