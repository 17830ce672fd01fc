/*
 * Base record for item effects; each subclass constructor sets specialType to tag its kind.
 */
using SimpleJson;

public class ItemEffectData
{
	public int uid;

	public ItemSpecialType specialType;

	public double hpMax;

	public double hpRegen;

	public double manaMax;

	public double manaRegen;

	public double manaValue;

	public double damage;

	public double critChance;

	public double critMultiplier;

	public double avoidChance;

	public string description;

	/// <summary>
	/// Copies only the fields declared here, and the result is always a plain ItemEffectData;
	/// fields declared in subclasses are not carried over.
	/// </summary>
	public ItemEffectData Clone()
	{
		return new ItemEffectData
		{
			uid = uid,
			specialType = specialType,
			hpMax = hpMax,
			hpRegen = hpRegen,
			manaMax = manaMax,
			manaRegen = manaRegen,
			manaValue = manaValue,
			damage = damage,
			critChance = critChance,
			critMultiplier = critMultiplier,
			avoidChance = avoidChance,
			description = description
		};
	}
}
