/*
 * Item effect changing mana cost by a factor for a card school, card type and team.
 */
using SimpleJson;

public class ItemEffectChangeManacostData : ItemEffectData
{
	public CardSchool cardSchool;

	public CardTypeTarget cardTypeTarget;

	public TeamTarget teamTarget;

	public double factor;

	public ItemEffectChangeManacostData()
	{
		specialType = ItemSpecialType.ChangeManacost;
	}
}
