/*
 * Keeps two string settings, the client id and client secret, in PlayerPrefs and, once signed in
 * to Google Play Games, also in a saved-game file holding a JSON dictionary. LoadCloudSettings
 * signs in, opens the save and reads it into settings; from then on gameSave being non-null makes
 * reads come from that dictionary instead of PlayerPrefs. Setters write to PlayerPrefs, mirror
 * into the dictionary when a save is open and raise needSync. LateUpdate flushes PlayerPrefs and
 * commits the dictionary back to the save. The remaining methods are thin calls into static
 * methods of a native Java class.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using I2.Loc;
using NativePlugins;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace AndroidPlugins
{
    public class Platform : PlatformBase, IPlatform
    {
        /// <summary>
        /// Java class whose static ShowAlert, ShowUpdateAlert and IsOnline methods are reached
        /// through a new AndroidJavaClass on each call.
        /// </summary>
        private const string NativeClass = "com.zenvavik.nativeplugins.Platform";

        #region cloud save data
        /// <summary>
        /// Saved-game slot name, used both when loading and when reopening the save to commit.
        /// </summary>
        public const string SaveFileName = "settings";

        /// <summary>
        /// Set when opening the save succeeds and reset to null when opening or reading fails;
        /// whether it is null decides whether settings or PlayerPrefs is used.
        /// </summary>
        private ISavedGameMetadata gameSave = null;
        /// <summary>
        /// Parsed from the save's JSON on load and serialized whole on every commit.
        /// </summary>
        private IDictionary<string, object> settings = null;
        /// <summary>
        /// Raised by every SetCloudSetting call and cleared by LateUpdate after it flushes, so
        /// several changes in one frame produce one commit.
        /// </summary>
        private bool needSync = false;
        #endregion

        public Platform()
        {

        }

        public string GetBundleId()
        {
            return Application.identifier;
        }

        #region Cloud save/load Server authentification
        /// <summary>
        /// The callback gets true only when sign-in, opening and reading all succeed; a failure at
        /// any of the three steps reports false.
        /// </summary>
        public void LoadCloudSettings(Action<bool> callback)
        {
            Social.localUser.Authenticate(res =>
            {
                if (res)
                {
                    LoadOpenSave(callback);
                }
                else
                {
                    callback(false);
                }
            });
        }

        public string GetClientId()
        {
            // Null comes back when the key is in neither the active dictionary nor PlayerPrefs.
            return GetCloudSetting(KeyClientId, null);
        }

        public void SetClientId(string value)
        {
            SetCloudSetting(KeyClientId, value);
        }

        public string GetClientSecret()
        {
            return GetCloudSetting(KeyClientSecret, null);
        }

        public void SetClientSecret(string value)
        {
            SetCloudSetting(KeyClientSecret, value);
        }
        #endregion


        public void ShowAlert(string text, string title, string btnOk, string btnCancel, NativeAlertCode okCode, NativeAlertCode cancelCode)
        {
            using (AndroidJavaClass helper = new AndroidJavaClass(NativeClass))
            {
                helper.CallStatic("ShowAlert", text, title, btnOk, btnCancel, okCode.ToString(), cancelCode.ToString());
            }
        }

        #region settings functions

        /// <summary>
        /// The cast assumes every stored value is a string, which holds for values written through
        /// SetCloudSetting.
        /// </summary>
        private string GetCloudSetting(string key, string defaultValue)
        {
            if (gameSave != null)
            {
                object value;

                if (settings.TryGetValue(key, out value))
                {
                    return (string)value;
                }

                return defaultValue;
            }

            return PlayerPrefs.GetString(key, defaultValue);
        }

        private void SetCloudSetting(string key, string value)
        {
            needSync = true;

            // PlayerPrefs is written even with a cloud save open, so the value is still there if a
            // later load falls back to local storage.
            PlayerPrefs.SetString(key, value);

            if (gameSave != null)
            {
                if (settings.ContainsKey(key))
                {
                    settings[key] = value;
                }
                else
                {
                    settings.Add(key, value);
                }
            }
        }

        #endregion

        #region cloud sync functions

        /// <summary>
        /// Conflicting copies are settled by keeping the one with the longest playtime; the read is
        /// served from cache when possible, else from the network.
        /// </summary>
        private void LoadOpenSave(Action<bool> callback)
        {
            PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
                SaveFileName, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime,
                new Action<SavedGameRequestStatus, ISavedGameMetadata>((status, data) => {
                    if (status == SavedGameRequestStatus.Success)
                    {
                        gameSave = data;

                        LoadReadSave(callback);
                    }
                    else
                    {
                        gameSave = null;
                        callback(false);
                    }
                }));
        }

        private void LoadReadSave(Action<bool> callback)
        {
            PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(
                gameSave, (status, data) =>
                {
                    if (status == SavedGameRequestStatus.Success)
                    {
                        if (data != null)
                        {
                            try
                            {
                                // Malformed JSON or a root that is not an object throws inside the
                                // try and leaves an empty dictionary instead.
                                settings = (IDictionary<string, object>)SimpleJson.SimpleJson.DeserializeObject(Encoding.Default.GetString(data));
                            }
                            catch
                            {
                                settings = new Dictionary<string, object>();
                            }
                        }
                        else
                        {
                            settings = new Dictionary<string, object>();
                        }

                        // An empty cloud dictionary is seeded from PlayerPrefs, but only when both
                        // values exist locally; the setters raise needSync, so the next LateUpdate
                        // uploads them.
                        if (settings.Count == 0)
                        {
                            string clientId = PlayerPrefs.GetString(KeyClientId, null);
                            string clientSecret = PlayerPrefs.GetString(KeyClientSecret, null);

                            if (clientId != null && clientSecret != null)
                            {
                                SetClientId(clientId);
                                SetClientSecret(clientSecret);
                            }
                        }

                        // Success is reported even when the data was unreadable and replaced by an
                        // empty dictionary.
                        callback(true);
                    }
                    else
                    {
                        gameSave = null;
                        callback(false);
                    }
                });
        }

        /// <summary>
        /// Example: setting both id and secret in the same frame leads to one PlayerPrefs.Save and
        /// one commit here.
        /// </summary>
        public void LateUpdate()
        {
            if (needSync)
            {
                PlayerPrefs.Save();

                SaveToCloud();

                needSync = false;
            }
        }

        /// <summary>
        /// Without a save handle nothing is sent; a closed handle is reopened first, and if
        /// reopening fails this sync is dropped while needSync is still cleared.
        /// </summary>
        private void SaveToCloud()
        {
            if (gameSave != null)
            {
                if (!gameSave.IsOpen)
                {
                    PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
                        SaveFileName, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime,
                        new Action<SavedGameRequestStatus, ISavedGameMetadata>((status, data) => {
                            if (status == SavedGameRequestStatus.Success)
                            {
                                ProcessCloudSave(data);
                            }
                        }));
                }
                else
                {
                    ProcessCloudSave(gameSave);
                }
            }
        }

        private void ProcessCloudSave(ISavedGameMetadata gameData)
        {
            SavedGameMetadataUpdate updatedMetadata = new SavedGameMetadataUpdate.Builder()
                .WithUpdatedDescription("Game save at " + DateTime.Now)
                .Build();

            // The whole dictionary is serialized, replacing the save's previous content rather
            // than merging into it.
            byte[] bytes = Encoding.Default.GetBytes(SimpleJson.SimpleJson.SerializeObject(settings));

            PlayGamesPlatform.Instance.SavedGame.CommitUpdate(
                gameData, updatedMetadata, bytes,
                (status, data) =>
                {
                    Debug.Log("On GPG cloud save, status = " + status);
                });
        }

        #endregion

        #region Native alert

        public void ShowUpdateAlert()
        {
            using (AndroidJavaClass helper = new AndroidJavaClass(NativeClass))
            {
                // The title, button and message are localized before being passed to Java.
                helper.CallStatic("ShowUpdateAlert", ScriptLocalization.Get("titleUpdate"), ScriptLocalization.Buttons.Update, ScriptLocalization.Get("UpdateMobileClient"));
            }
        }

        #endregion

        public bool HasInternetAccess()
        {
            using (AndroidJavaClass helper = new AndroidJavaClass(NativeClass))
            {
                // The online state is decided entirely by the Java method.
                return helper.CallStatic<bool>("IsOnline");
            }
        }
    }
}
