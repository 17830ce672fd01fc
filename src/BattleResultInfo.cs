public class BattleResultInfo
{
    public bool playerWon;
    public int honorValueChange;
    public int stolenGold;
    public int bonusGold;
    /// <summary>
    /// "comn", "big", "magc" or null when no chest was won.
    /// </summary>
    public string chestType;
}
