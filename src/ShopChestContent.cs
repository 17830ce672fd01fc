using System.Collections.Generic;

/// <summary>
/// What an opened chest gave, revealed step by step by ShopChestsPanel: cards and items as
/// (id, count) in reveal order, then the gold, sapphires and exp, plus the dust in the summary.
/// </summary>
public class ShopChestContent
{
	public int chestId;
	public int gold;
	public int sapphires;
	public int exp;
	public int dust;
	public Queue<KeyValuePair<int, int>> cards;
	public Queue<KeyValuePair<int, int>> items;
}
