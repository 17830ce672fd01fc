/// <summary>One row of the clan ranking or of a clan search.</summary>
public class ClanEntry
{
    public string id;
    public string name;
    public int ico;
    public int honor;
}
