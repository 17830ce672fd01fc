/*
 * Item effect of type FreeCard with a single chance value.
 */
using SimpleJson;

public class ItemEffectFreeCardData : ItemEffectData
{
	public double freeCardChance;

	public ItemEffectFreeCardData()
	{
		specialType = ItemSpecialType.FreeCard;
	}
}
