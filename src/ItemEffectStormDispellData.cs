/*
 * StormDispell item effect: a dispel flag and the team it targets.
 */
using SimpleJson;

public class ItemEffectStormDispellData : ItemEffectData
{
	public bool dispell;

	public TeamTarget team;

	public ItemEffectStormDispellData()
	{
		specialType = ItemSpecialType.StormDispell;
	}
}
