/// <summary>A clan's details as GetClan (or MakeNewClan) returns them; rank is the viewing player's rank in it.</summary>
public class ClanInfo
{
    public int clanId;
    public string stringClanId;
    public string name;
    public string description;
    public int ico;
    public int ovhon;
    public int membCount;
    public bool isOpen;
    public int minHonor;
    public Ranks rank;
    public bool isDissolved;
}
