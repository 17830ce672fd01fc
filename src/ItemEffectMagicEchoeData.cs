/*
 * MagicEchoe item effect: an echo chance plus a card type target.
 */
using SimpleJson;

public class ItemEffectMagicEchoeData : ItemEffectData
{
	public double echoeChance;

	public CardTypeTarget cardTarget;

	public ItemEffectMagicEchoeData()
	{
		specialType = ItemSpecialType.MagicEchoe;
	}
}
