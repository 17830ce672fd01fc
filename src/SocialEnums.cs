/// <summary>Leaderboard tabs, as the tab index.</summary>
public enum LeaderboardType
{
    All = 0,
    Friends = 1
}

/// <summary>Battle journal tabs, as the tab index.</summary>
public enum BattleJournalTabs
{
    Attack = 0,
    Defend = 1
}

/// <summary>Which group of LinkAccountPanel is shown.</summary>
public enum LinkAccountViewMode
{
    ShowInfo,
    ChoseLinkType,
    ChoseDevice,
    EnterCode,
    ViewCode
}
