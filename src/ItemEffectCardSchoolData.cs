/*
 * Item effect applying a factor to one card school, action type and team.
 */
using SimpleJson;

public class ItemEffectCardSchoolData : ItemEffectData
{
	public double factor;

	public CardSchool school;

	public ActionType actionType;

	public TeamTarget team;

	public ItemEffectCardSchoolData()
	{
		specialType = ItemSpecialType.CardSchool;
	}
}
