/// <summary>
/// Sync snapshot sent to the server: hp and mp per slot (null for an empty slot) and the winner flags.
/// </summary>
public class BattleVO
{
    public UnitVO[] playerSpawnPoints;
    public UnitVO[] enemySpawnPoints;
    public bool playerWon;
    public bool noWinner;
}
