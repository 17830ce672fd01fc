using System;

/// <summary>One clan chat entry: a message, a system notice or an alm (card request; id is then the requester's id).</summary>
public class ChatMessageEntry
{
    public ChatMessageType type;
    public SystemType systemType;
    public int id;
    public string stringId;
    public DateTime time;
    public string name;
    public string bodyMessage;
    public Ranks rank;
    public Ranks newRank;
    public int cardId;
    public int goal;
    public int progress;
    public bool isGave;
}
