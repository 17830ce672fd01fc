/// <summary>
/// Pairs a card id with a card level, both set by the constructor.
/// </summary>
public class BattleJournalEntryCardInfo
{
	public BattleJournalEntryCardInfo(int theCardId, int theCardLevel)
	{
		cardId = theCardId;
		cardLevel = theCardLevel;
	}

	public int cardId;
	public int cardLevel;
}
