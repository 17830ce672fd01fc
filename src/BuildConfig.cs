using System;
using SimpleJson;
using UnityEngine;

/// <summary>
/// Build settings read from Resources/build_config.json: client version, platform version, the
/// request-signing key and the server's base URL. The environment variable GAME_SERVER_URL, when
/// set, replaces the file's server URL.
/// </summary>
public class BuildConfig
{
	public const string ConfigPath = "build_config";
	public const string ServerUrlVariable = "GAME_SERVER_URL";

	private static BuildConfig _instance;
	public static BuildConfig Instance
	{
		get { return _instance = _instance ?? new BuildConfig(); }
	}

	public string version;
	public string platformVersion;
	public string hmacKey;
	/// <summary>Base URL of the game server, ending with "/".</summary>
	public string serverUrl;

	private BuildConfig()
	{
		var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(Resources.Load<TextAsset>(ConfigPath).text);
		version = (string)json["version"];
		platformVersion = (string)json["platformVersion"];
		hmacKey = (string)json["hmacKey"];
		SetServerUrl(Environment.GetEnvironmentVariable(ServerUrlVariable) ?? (string)json["serverUrl"]);
	}

	public void SetServerUrl(string url)
	{
		serverUrl = url.EndsWith("/") ? url : url + "/";
	}

	public string GetVersion()
	{
		return version;
	}

	public string GetPlatformVersion()
	{
		return platformVersion;
	}

	public string GetHmacKey()
	{
		return hmacKey;
	}

	public string GetServerUrl()
	{
		return serverUrl;
	}
}
