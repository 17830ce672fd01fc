// Stand-in for the IronSource ads SDK: no ad network is reached and no ad is ever available, so no reward is ever raised; calls are logged.
using System;

public class IronSource
{
    public static IronSource Agent { get; } = new IronSource();

    public bool paused;

    public void onApplicationPause(bool isPaused)
    {
        paused = isPaused;
        UnityEngine.Debug.Log("IronSource.onApplicationPause: " + isPaused);
    }

    public bool isRewardedVideoAvailable() => false;

    /// <summary>No ad is available: nothing is shown and no reward follows.</summary>
    public void showRewardedVideo() { UnityEngine.Debug.Log("IronSource.showRewardedVideo: no ad available"); }
}

/// <summary>The ad placement a reward comes from.</summary>
public class IronSourcePlacement { }

public static class IronSourceEvents
{
    /// <summary>Raised when a watched ad earns its reward; the stand-in has no ads, so it is never raised.</summary>
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
}
