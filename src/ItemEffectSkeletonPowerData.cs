/*
 * SkeletonPower item effect with separate damage and hp factors.
 */
using SimpleJson;

public class ItemEffectSkeletonPowerData : ItemEffectData
{
	public double damageFactor;

	public double hpFactor;

	public ItemEffectSkeletonPowerData()
	{
		specialType = ItemSpecialType.SkeletonPower;
	}
}
