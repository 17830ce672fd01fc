/*
 * Damage item effect: extends the base stats with life steal, mana burn, dispel and purge flags,
 * and a list of integer effect ids.
 */
using System.Collections.Generic;
using SimpleJson;

public class ItemEffectDamageData : ItemEffectData
{
	public double lifeSteal;

	public List<int> effects = new List<int>();

	public double effectDamage;

	public double manaBurn;

	public bool dispell;

	public bool purge;

	public double precision;

	public double effectsChance;

	public ItemEffectDamageData()
	{
		specialType = ItemSpecialType.Damage;
	}
}
