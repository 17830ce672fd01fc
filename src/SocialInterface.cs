using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

/// <summary>
/// The social network the player signed in with. Here it is the local sign-in's plain form: the
/// player and the friends who also play, read from Resources/social.json
/// ({"player": profile, "friends": [profile]}, profile = {id, firstName, lastName, sex, photo}).
/// </summary>
public class SocialInterface
{
    public delegate void GotSocialProfile(SocialProfile profile);
    public static event GotSocialProfile OnGotSocialProfile;

    private static SocialInterface instance;

    public static SocialInterface Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new SocialInterface();
            }
            return instance;
        }
    }

    public SocialProfile playerProfile { get; private set; }

    private List<SocialProfile> friends = new List<SocialProfile>();

    private SocialInterface()
    {
        JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(Resources.Load<TextAsset>("social").text);
        playerProfile = ParseProfile(json.Get<JsonObject>("player"));
        JsonArray list = json.Get<JsonArray>("friends");
        for (int i = 0; list != null && i < list.Count; i++)
        {
            friends.Add(ParseProfile((JsonObject)list[i]));
        }
    }

    static SocialProfile ParseProfile(JsonObject json)
    {
        return new SocialProfile
        {
            id = json.Get<string>("id"),
            firstName = json.Get<string>("firstName"),
            lastName = json.Get<string>("lastName"),
            sex = GameHelper.ParseEnum(json.Get<string>("sex"), UserSex.Male),
            photo = json.Get<string>("photo")
        };
    }

    /// <summary>
    /// A new list of the ids of the friends who play the game.
    /// </summary>
    public List<string> GetAppFriendsIds()
    {
        return friends.ConvertAll(f => f.id);
    }

    /// <summary>
    /// Answers through OnGotSocialProfile. An unknown user comes back with the id alone (no photo).
    /// </summary>
    public void GetUserProfile(string id)
    {
        SocialProfile profile = id == playerProfile.id ? playerProfile : friends.Find(f => f.id == id);
        if (OnGotSocialProfile != null)
            OnGotSocialProfile(profile ?? new SocialProfile { id = id, photo = string.Empty });
    }
}
