/// <summary>Clan member ranks, lowest first (President - 1 is the rank below it). The names are also clan/{rank} terms.</summary>
public enum Ranks
{
    Soldier,
    Officer,
    President
}

/// <summary>Whose clan a request is for: the player's own (ClansPanel) or another one (ClanInfoPanel).</summary>
public enum ClanRequestType
{
    PlayerClan,
    OtherClan
}

/// <summary>What Clans.CheckRequst goes on with once the player's pending application is known.</summary>
public enum RequestType
{
    Check,
    CreateClan,
    SendNewRequest
}

/// <summary>Clan error codes of the server's 400 replies ("code"); the names are also clan/{name} terms.</summary>
public enum ErrorTypes
{
    Undefined = -1,
    NoError = 0,
    UnknownClan = 1,
    SetNewClanLeader = 2,
    ClanIsNotOpen = 3,
    ClanIsOpen = 4,
    ClanIsFull = 5,
    ClanDissolvedOrNotFound = 6,
    AlreadyInClan = 7,
    AlreadyRequested = 8,
    NotAllowedByLevel = 9,
    NotEnoughHonor = 10,
    NotEnoughMoney = 11,
    NameIsbusy = 12,
    NotMatureEnough = 13,
    WhichClan = 14,
    NoMemberOrAlm = 15,
    AlreadyGaveHim = 16
}

/// <summary>Chat row kinds; each value is the index of its prefab in ChatMessageItem._messages.</summary>
public enum ChatMessageType
{
    Alm = 0,
    Regular = 1,
    System = 2,
    MyAlm = 3,
    MyRegular = 4
}

/// <summary>Kind of a clan chat entry as the server sends it ("type"); system kinds are also clan/{name} terms.</summary>
public enum SystemType
{
    Message,
    Alm,
    GiveCards,
    ChangeRole,
    Join,
    Leave,
    Kick
}
