public class BattleUserInfo
{
    public BattleUnitInfo characterInfo;
    /// <summary>
    /// Card level uids.
    /// </summary>
    public int[] deck;
    public int sysId;
}
