using System.Collections.Generic;
using SimpleJson;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The camp's row of friends who play: when first shown (UIManagerCamp hides the row at start) it asks
/// GetListFriends for the game data of the social network's friends and shows one FriendListItem per
/// friend the server knows. A failed request leaves the row empty.
/// </summary>
public class FriendsList : MonoBehaviour
{
    public Transform content;

    public readonly List<FriendListItem> items = new List<FriendListItem>();

    void Start()
    {
        Load();
    }

    public void Load()
    {
        var ids = SocialInterface.Instance.GetAppFriendsIds();
        if (ids.Count == 0)
        {
            SetFriends(new JsonArray());
            return;
        }
        NetworkManager.Instance.GetListFriends(string.Join(",", ids.ToArray()), (response, code) =>
        {
            SetFriends(SimpleJson.SimpleJson.DeserializeObject<JsonArray>(response));
        }, (response, code) => true);
    }

    /// <summary>Reply entries: {"socialId", "profileId", "name", "level", "honor"}.</summary>
    private void SetFriends(JsonArray friends)
    {
        if (this == null)
        {
            return;
        }
        while (items.Count < friends.Count)
        {
            var go = new GameObject("FriendListItem");
            go.transform.SetParent(content, false);
            var item = go.AddComponent<FriendListItem>();
            go.AddComponent<Button>().onClick.AddListener(item.OnClick);
            items.Add(item);
        }
        for (int i = 0; i < items.Count; i++)
        {
            items[i].gameObject.SetActive(i < friends.Count);
            if (i < friends.Count)
            {
                items[i].SetData((JsonObject)friends[i]);
            }
        }
    }
}
