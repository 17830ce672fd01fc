/*
 * Blood rage item effect adding rage damage, crit and avoid chances.
 */
using SimpleJson;

public class ItemEffectBloodRageData : ItemEffectData
{
	public double rageDamage;

	public double rageCritChance;

	public double rageAvoidChance;

	public ItemEffectBloodRageData()
	{
		specialType = ItemSpecialType.BloodRage;
	}
}
