using SimpleJson;
using TMPro;
using UnityEngine;

/// <summary>
/// One friend in the camp's friends row (name, level, honor, photo); a tap opens the friend's public
/// profile. Without data (the invite button) it does nothing.
/// </summary>
public class FriendListItem : MonoBehaviour
{
    public TMP_Text playerName;
    public TMP_Text level;
    public TMP_Text honor;
    public AvatarImage avatar;

    public string profileId;

    public void SetData(JsonObject friend)
    {
        profileId = friend.Get<string>("profileId");
        playerName.text = friend.Get<string>("name");
        level.text = friend.Get<int>("level").ToString();
        honor.text = friend.Get<int>("honor").ToString();
        avatar.LoadUserSocialPhoto(friend.Get<string>("socialId"));
    }

    public void OnClick()
    {
        if (!string.IsNullOrEmpty(profileId))
        {
            UIManagerCamp.Instance.playerPublicProfilePanel.Show(profileId);
        }
    }
}
