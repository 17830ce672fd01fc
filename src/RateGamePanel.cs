using UnityEngine;

/// <summary>
/// Rate-the-game prompt: due once ChestsToAsk chests were opened since the last "later", until the
/// player rates or declines for good. Kept in PlayerPrefs; the cheats' profile drop resets it.
/// </summary>
public class RateGamePanel : BasePanel
{
    public const int ChestsToAsk = 3;
    private const string OpenedChestsKey = "RateGameOpenedChests";
    private const string DoneKey = "RateGameDone";

    public static bool NeedToRate
    {
        get { return PlayerPrefs.GetInt(DoneKey, 0) == 0 && PlayerPrefs.GetInt(OpenedChestsKey, 0) >= ChestsToAsk; }
    }

    public static void OnChestWasOpened()
    {
        PlayerPrefs.SetInt(OpenedChestsKey, PlayerPrefs.GetInt(OpenedChestsKey, 0) + 1);
    }

    public static void Reset()
    {
        PlayerPrefs.DeleteKey(OpenedChestsKey);
        PlayerPrefs.DeleteKey(DoneKey);
    }

    /// <summary>Opens the game's store page.</summary>
    public void OnButtonRate()
    {
        PlayerPrefs.SetInt(DoneKey, 1);
        Application.OpenURL("market://details?id=" + Singleton<PlatformPlugins>.Instance.platform.GetBundleId());
        Hide();
    }

    /// <summary>Asks again after another ChestsToAsk chests.</summary>
    public void OnButtonLater()
    {
        PlayerPrefs.SetInt(OpenedChestsKey, 0);
        Hide();
    }

    public void OnButtonNever()
    {
        PlayerPrefs.SetInt(DoneKey, 1);
        Hide();
    }
}
