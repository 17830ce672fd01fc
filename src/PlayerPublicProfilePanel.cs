/*
 * Shows another player's public profile. Show(profileId) remembers the id, shows the panel with a
 * loading label and requests the profile. A reply is applied by SetData only if its id is still
 * the one last requested, so an earlier, slower reply cannot overwrite a newer profile. SetData
 * fills the texts and shows the clan group only when the reply has a clan, keeping the clan id for
 * OnClanClick.
 */
using SimpleJson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Another player's public profile (from a leaderboard row): name, level, honor, battles and wins,
/// clan and avatar, read from GetPublicProfile.
/// </summary>
public class PlayerPublicProfilePanel : BasePanel
{
    /// <summary>Suffix of the public profile's entries in the equipment config.</summary>
    public const string ConfigKey = "PlayerPublicProfilePanel";

    public TMP_Text playerName;
    public TMP_Text level;
    public TMP_Text honor;
    public TMP_Text battles;
    public TMP_Text wins;
    public TMP_Text clanName;
    public Image clanImage;
    public GameObject clanGroup;
    public AvatarImage avatar;
    public GameObject getDataLabel;
    public GameObject info;

    private string _profileId;
    /// <summary>
    /// -1 means no clan, and OnClanClick then does nothing.
    /// </summary>
    private int _clanId = -1;

    /// <summary>Placement of an item sprite on the public profile's character; null when the config has none.</summary>
    public static ItemVisualInfo GetItemVisualInfo(string sprite)
    {
        // Entries are keyed by the sprite name plus "_PlayerPublicProfilePanel"; for example,
        // sprite "x" looks up "x_PlayerPublicProfilePanel".
        return GameController.equipmentConfig != null ? GameController.GetItemVisualInfo(sprite + "_" + ConfigKey) : null;
    }

    public void Show(string profileId)
    {
        _profileId = profileId;
        Show();
        getDataLabel.SetActive(true);
        info.SetActive(false);
        NetworkManager.Instance.GetPublicProfile(profileId, (response, code) =>
        {
            if (_profileId == profileId)
            {
                SetData(SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response));
            }
        }, (response, code) =>
        {
            // Only the loading label is hidden; info stays inactive, so after a failure the panel
            // shows neither.
            getDataLabel.SetActive(false);
            return false;
        });
    }

    private void SetData(JsonObject json)
    {
        getDataLabel.SetActive(false);
        info.SetActive(true);
        playerName.text = json.Get<string>("characterName");
        level.text = json.Get<int>("levelCounter").ToString();
        honor.text = json.Get<int>("honor").ToString();
        battles.text = json.Get<int>("battleCount").ToString();
        wins.text = json.Get<int>("numOfWins").ToString();
        // A missing "clanId" and a null one both count as no clan.
        _clanId = json.ContainsKey("clanId") && json["clanId"] != null ? json.Get<int>("clanId") : -1;
        clanGroup.SetActive(_clanId >= 0);
        if (_clanId >= 0)
        {
            clanName.text = json.Get<string>("clanNm");
            // The icon number from the reply is lowered by one before the lookup; for example,
            // "clanIc" 3 asks GetBlazonIcon for 2.
            clanImage.overrideSprite = SpritesConfig.Instance.GetBlazonIcon(json.Get<int>("clanIc") - 1);
        }
        avatar.SetDefaultAvatar(json.Get<int>("characterId"));
    }

    public void OnClanClick()
    {
        if (_clanId >= 0)
        {
            UIManagerCamp.Instance.clanInfoPanel.Show(_clanId.ToString());
        }
    }
}
