/// <summary>
/// A card the player has (or can get): its balance data, level (0-based) and number of copies.
/// </summary>
public class Card
{
    public CardData data;
    public int level;
    public int count;
    public bool unlocked;

    public Card(CardData data)
    {
        this.data = data;
    }

    public int GetId()
    {
        return data.GetId();
    }

    public CardLevelData GetLevelInfo()
    {
        return data.GetInfoByLevel(level);
    }

    /// <summary>
    /// Null at the last level.
    /// </summary>
    public CardLevelData GetNextLevelInfo()
    {
        return data.GetInfoByLevel(level + 1);
    }

    /// <summary>
    /// An owned card below its last level, with enough copies, whose next level the master card
    /// level allows. Gold is checked by the caller.
    /// </summary>
    public bool CanUpgrade()
    {
        CardLevelData next = GetNextLevelInfo();
        MasterCardLevelData master = MasterCard.Instance.levelInfo;
        return unlocked && next != null && master != null && level + 1 <= master.levelNum && count >= next.upgradeCardsAmount;
    }

    /// <summary>
    /// Spends the copies the next level needs and raises the level.
    /// </summary>
    public void Upgrade()
    {
        count -= GetNextLevelInfo().upgradeCardsAmount;
        level++;
    }
}
