/*
 * WaterPurge item effect: a purge flag and the team it targets.
 */
using SimpleJson;

public class ItemEffectWaterPurgeData : ItemEffectData
{
	public bool purge;

	public TeamTarget team;

	public ItemEffectWaterPurgeData()
	{
		specialType = ItemSpecialType.WaterPurge;
	}
}
