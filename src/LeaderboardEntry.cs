/// <summary>One leaderboard row.</summary>
public class LeaderboardEntry
{
    /// <summary>
    /// A row exactly as parsed from the leaderboard reply.
    /// </summary>
    public int position;
    public string name;
    public int level;
    public int honor;
    public int dynamics;
    public string profileId;
    public int clid;
    public int clanIc;
    public string clanNm;
}
