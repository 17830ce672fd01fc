/// <summary>
/// Rewarded videos over IronSource. The reward itself is the server's (daily acceleration); a
/// watched video only lowers the count the video panel shows.
/// </summary>
public class AdsManager : Singleton<AdsManager>
{
    public bool IsAvailable
    {
        get { return IronSource.Agent.isRewardedVideoAvailable(); }
    }

    private void OnEnable()
    {
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnVideoRewarded;
    }

    private void OnDisable()
    {
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnVideoRewarded;
    }

    /// <summary>Does nothing when no video is available.</summary>
    public void ShowRewardedVideo()
    {
        if (IsAvailable)
        {
            IronSource.Agent.showRewardedVideo();
        }
    }

    private void OnVideoRewarded(IronSourcePlacement placement)
    {
        if (UIManagerCamp.Instance != null && UIManagerCamp.Instance.videoPanel.gameObject.activeSelf)
        {
            UIManagerCamp.Instance.videoPanel.UpdateAccelerateData(true);
        }
    }
}
