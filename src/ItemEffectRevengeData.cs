/*
 * Revenge item effect carrying a single revenge damage value.
 */
using SimpleJson;

public class ItemEffectRevengeData : ItemEffectData
{
	public double revengeDamage;

	public ItemEffectRevengeData()
	{
		specialType = ItemSpecialType.Revenge;
	}
}
