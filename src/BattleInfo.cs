/// <summary>
/// Everything a battle is built from: both sides, the seeds and the config. A replay rebuilds the
/// model from the same BattleInfo.
/// </summary>
public class BattleInfo
{
    public BattleUserInfo playerInfo;
    public BattleUserInfo enemyInfo;
    public uint randomSeed;
    public uint enemySeed;
    public int maxRounds;
    public int maxSpawnPoints;
}
