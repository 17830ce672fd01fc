/*
 * Shield item effect: a chance value and whether it targets enemies.
 */
using SimpleJson;

public class ItemEffectShieldData : ItemEffectData
{
	public double shieldChance;

	public bool targetEnemy;

	public ItemEffectShieldData()
	{
		specialType = ItemSpecialType.Shield;
	}
}
