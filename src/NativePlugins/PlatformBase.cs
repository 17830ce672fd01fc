/*
 * Preference keys used by platform implementations for client id and secret.
 */
namespace NativePlugins
{
    public abstract class PlatformBase
    {
        protected const string KeyClientId = "ClientId";
        protected const string KeyClientSecret = "ClientSecret";
    }
}
