using System;

/// <summary>A clan member or a prospect (a player whose application waits). Sorted: members by rank then honor, prospects last.</summary>
public class MemberEntry : IComparable<MemberEntry>
{
    public int id;
    public string stringId;
    public string name;
    public int honor;
    public Ranks rank;
    public bool isProspect;

    public int CompareTo(MemberEntry other)
    {
        if (isProspect != other.isProspect) return isProspect ? 1 : -1;
        if (rank != other.rank) return other.rank.CompareTo(rank);
        return other.honor.CompareTo(honor);
    }
}
