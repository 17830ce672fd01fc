/*
 * MagicImmunity item effect: an immunity chance for one card school.
 */
using SimpleJson;

public class ItemEffectMagicImmunityData : ItemEffectData
{
	public double immunitychance;

	public CardSchool cardSchool;

	public ItemEffectMagicImmunityData()
	{
		specialType = ItemSpecialType.MagicImmunity;
	}
}
