/*
 * Loads social wall posts keyed by string, each with message text and a picture, and returns one
 * by key.
 */
using System.Collections.Generic;
using SimpleJson;

public class SocialSharing : BaseGameData
{
    public class WallPost
    {
        public string message;
        public string photo;
    }

    private Dictionary<string, WallPost> _data;

    public SocialSharing() : base("social_sharing") { }

    public override void Init(JsonArray data)
    {
        _data = new Dictionary<string, WallPost>();
        for (int i = 0; i < data.Count; i++)
        {
            JsonObject item = (JsonObject)data[i];
            WallPost wPost = new WallPost
            {
                message = (string) item["text"],
                photo = (string) item["picture"]
            };
            // Add throws on a repeated key, so keys must be unique in the JSON.
            _data.Add((string)item["key"], wPost);
        }
    }

    public WallPost GetPostData(string key)
    {
        WallPost result;
        if (_data.TryGetValue(key, out result))
        {
            return result;
        }
        // A missing key returns null rather than throwing.
        return null;
    }
}
