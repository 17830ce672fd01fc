// Engine stand-in for Unity's UnityEngine.SocialPlatforms and the static UnityEngine.Social: plain, the local user is not
// signed in and Authenticate answers false on the next frame.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    public class Local : ISocialPlatform
    {
        class User : ILocalUser
        {
            public string userName => "Lerpz";
            public string id => "0";
            public bool authenticated => false;
            public void Authenticate(Action<bool> callback) { Debug.Log("Social: sign-in unavailable"); EngineLoop.Post(() => callback?.Invoke(false)); }
        }
        public ILocalUser localUser { get; } = new User();
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static SocialPlatforms.ISocialPlatform Active { get; set; } = new SocialPlatforms.Local();
        public static SocialPlatforms.ILocalUser localUser => Active.localUser;
    }
}
