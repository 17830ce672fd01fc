using System;

namespace NativePlugins
{
    /// <summary>
    /// The device platform layer: bundle id, cloud-kept login, native alerts and connectivity.
    /// </summary>
    public interface IPlatform
    {
        string GetBundleId();
        void LoadCloudSettings(Action<bool> callback);
        string GetClientId();
        void SetClientId(string value);
        string GetClientSecret();
        void SetClientSecret(string value);
        void ShowAlert(string text, string title, string btnOk, string btnCancel, NativeAlertCode okCode, NativeAlertCode cancelCode);
        void ShowUpdateAlert();
        bool HasInternetAccess();
        /// <summary>Saves pending setting writes; called once a frame.</summary>
        void LateUpdate();
    }
}
