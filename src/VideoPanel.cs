/*
 * Fetches the number of available accelerations from the server when shown and displays it,
 * showing the rewarded-video button only when ads are available and the count is above zero.
 */
using SimpleJson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VideoPanel : BasePanel
{
    [SerializeField] private Button _videoButton;
    [SerializeField] private GameObject _getDataLabel;
    [SerializeField] private TMP_Text _accelerateData;
    
    private int available;

    protected override void OnShow()
    {
        base.OnShow();
        _getDataLabel.SetActive(true);
        _accelerateData.gameObject.SetActive(false);
        // A loading label stays on until the response arrives; then the count is read from the
        // "aval" field.
        NetworkManager.Instance.AccelerationData((response, code) =>
        {
            var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            available = SimpleJson.SimpleJsonExtensions.Get<int>(json, "aval");
            UpdateAccelerateData(false);
            _getDataLabel.SetActive(false);
        });
    }

    public void ShowRewardedVideo()
    {
        Singleton<AdsManager>.Instance.ShowRewardedVideo();
    }

    public void UpdateAccelerateData(bool isDecrement)
    {
        // A decrement lowers the local count by one without asking the server again.
        if (isDecrement)
        {
            available -= 1;
        }
        _accelerateData.gameObject.SetActive(true);
        // Without ads the button is hidden whatever the count; otherwise it appears only when the
        // count is at least one.
        if (!Singleton<AdsManager>.Instance.IsAvailable)
        {
            // The count is passed into the localized text as its first format argument.
            _accelerateData.text = string.Format(I2.Loc.ScriptLocalization.Get("accelerateNotAvailable"), available);
            _videoButton.gameObject.SetActive(false);
        }
        else
        {
            _accelerateData.text = string.Format(I2.Loc.ScriptLocalization.Get("accelerateData"), available);
            _videoButton.gameObject.SetActive(available > 0);
        }
    }
}
