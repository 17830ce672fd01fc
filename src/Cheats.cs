/// <summary>
/// Developer switches. The infinity flags make PlayerCurrencyManager skip local spending; the mirror
/// fight (a battle against one's own copy) is a client-only mode. Every other switch only tells the
/// server through its NetworkManager cheat request.
/// </summary>
public static class Cheats
{
    /// <summary>
    /// Each Enable method sets its flag before it calls NetworkManager, so the local flag already
    /// holds the new value while that call runs.
    /// </summary>
    public static bool IsInfGold;
    public static bool IsInfSapphires;
    public static bool IsInfDust;
    public static bool IsInfCards;
    /// <summary>
    /// EnableMirrorFight and ResetMirrorFight change this flag without any server call.
    /// </summary>
    public static bool IsMirrorFight;

    public static void EnableInfinityGold(bool enable)
    {
        IsInfGold = enable;
        NetworkManager.Instance.CheatInfinityGold(enable);
    }

    public static void EnableInfinitySapphires(bool enable)
    {
        IsInfSapphires = enable;
        NetworkManager.Instance.CheatInfinitySapphires(enable);
    }

    public static void EnableInfinityCards(bool enable)
    {
        IsInfCards = enable;
        NetworkManager.Instance.CheatInfinityCards(enable);
    }

    public static void EnableInfinityDust(bool enable)
    {
        IsInfDust = enable;
        NetworkManager.Instance.CheatInfinityDust(enable);
    }

    /// <summary>
    /// Unlike the Enable methods above, these server-side switches keep no local flag, so the
    /// client cannot read back their state.
    /// </summary>
    public static void DisableExpReward(bool disable)
    {
        NetworkManager.Instance.CheatDisableExpReward(disable);
    }

    public static void DisableContentLockdown(bool disable)
    {
        NetworkManager.Instance.CheatDisableContentLockdown(disable);
    }

    public static void UnlockRunesSlots(bool unlock)
    {
        NetworkManager.Instance.CheatUnlockRunesSlots(unlock);
    }

    public static void EnableAlwaysWin(bool enable)
    {
        NetworkManager.Instance.CheatAlwaysWin(enable);
    }

    public static void EnableWildMagicAlways(bool enable)
    {
        NetworkManager.Instance.CheatEnableWildMagicAlways(enable);
    }

    public static void DisableWildMagic(bool disable)
    {
        NetworkManager.Instance.CheatDisableWildMagic(disable);
    }

    public static void EnableMirrorFight(bool enable)
    {
        IsMirrorFight = enable;
    }

    /// <summary>
    /// Has the same effect as EnableMirrorFight(false).
    /// </summary>
    public static void ResetMirrorFight()
    {
        IsMirrorFight = false;
    }
}
