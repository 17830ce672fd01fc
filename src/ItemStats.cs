/// <summary>
/// Rolled, level-scaled stats of one equipped item, added to the character at spawn.
/// </summary>
public class ItemStats
{
    public double damage;
    public double hpMax;
    public double critChance;
    public double avoidChance;
    public double critMultoplayer;
    public double hpRegen;
    public double manaMax;
    public double manaRegen;
    public double manaValue;
}
