using System;
using System.Collections;
using SimpleJson;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The boot scene's component and the game's first class. Its Start runs the start-up: the
/// settings once per process, the platform plugins, server time, the balance, the profile and
/// character with the player's state, then the Camp scene (or character creation when the profile
/// has no character). RestartGame resets the managers and runs the start again. The boot scene
/// also holds a UIManagerBase, whose panels show the errors raised during the start.
/// </summary>
public class SceneLoader : MonoBehaviour
{
	/// <summary>Seconds between GetServerTime tries; the request is silent when it fails.</summary>
	public const float ServerTimeRetrySeconds = 5f;

	private static bool configLoaded;
	private static Coroutine liveUpdates;

	/// <summary>
	/// Back from a battle, the chest listing is asked for again: a chest the battle won is in the
	/// server's listing only. The camp asks for the journal's unseen battles each time it opens.
	/// </summary>
	public static void LoadScene(SceneType scene)
	{
		if (scene == SceneType.Camp && SceneManager.GetActiveScene().name == SceneType.Battle.ToString())
			MasterCard.Instance.GetChestsInfo();
		if (scene == SceneType.Camp)
			BattleJournal.Instance.GetUnseenBattlesCount(null);
		SceneManager.LoadScene(scene.ToString());
	}

	/// <summary>
	/// Drops the session (requests, timers, live updates, player state, balance) and loads the
	/// boot scene, whose SceneLoader starts the game again.
	/// </summary>
	public static void RestartGame()
	{
		Debug.Log("Restart game");
		ResetSession();
		LoadScene(SceneType.SceneLoader);
	}

	/// <summary>Drops the session's requests, timers, live updates, player state and balance.</summary>
	public static void ResetSession()
	{
		NetworkManager.Instance.Reset();
		StopLiveUpdates();
		if (GameUpdater.IsCreated)
		{
			GameUpdater.Instance.ResetTimers();
		}
		if (TutorialManager.IsCreated)
		{
			TutorialManager.Instance.Reset();
		}
		MasterCard.Instance.Reset();
		PlayerCurrencyManager.Instance.Reset();
		PlayerProfile.Instance.Reset();
		PlayerItemsManager.Instance.Reset();
		Workshop.Instance.Reset();
		PicturesManager.Instance.Reset();
		Clans.Instance.Reset();
		Leaderboards.Instance.Reset();
		BattleJournal.Instance.Reset();
		Time.timeScale = 1;
	}

	/// <summary>Sends GetLiveUpdates every GameConfig.LiveUpdatesInterval seconds (real time).</summary>
	public static void StartLiveUpdates()
	{
		StopLiveUpdates();
		liveUpdates = GameUpdater.Instance.StartCoroutine(LiveUpdates());
	}

	private static void StopLiveUpdates()
	{
		if (liveUpdates != null && GameUpdater.IsCreated)
		{
			GameUpdater.Instance.StopCoroutine(liveUpdates);
		}
		liveUpdates = null;
	}

	private static IEnumerator LiveUpdates()
	{
		while (true)
		{
			yield return new WaitForSecondsRealtime(GameConfig.LiveUpdatesInterval);
			NetworkManager.Instance.GetLiveUpdates();
		}
	}

	private void Start()
	{
		if (!configLoaded)
		{
			GameConfig.Load();
			configLoaded = true;
		}
		Time.timeScale = 1;
		// Both live across scenes; the updater sends parked requests and runs the timers.
		var plugins = Singleton<PlatformPlugins>.Instance;
		Singleton<GameUpdater>.Instance.Pause(false);
		plugins.platform.LoadCloudSettings(signedIn =>
		{
			Debug.Log("Cloud settings: " + (signedIn ? "cloud save" : "local"));
			NetworkManager.Instance.Reset();
			StartCoroutine(SyncServerTime());
		});
	}

	private IEnumerator SyncServerTime()
	{
		bool synced = false;
		while (!synced)
		{
			NetworkManager.Instance.GetServerTime((response, code) =>
			{
				// A late reply to an earlier try, or to a boot scene already left, is dropped.
				if (synced || this == null)
				{
					return;
				}
				synced = true;
				var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
				ServerTime.Instance.Sync(json.Get<double>("timestamp"));
				LoadBalance();
			});
			yield return new WaitForSecondsRealtime(ServerTimeRetrySeconds);
		}
	}

	private void LoadBalance()
	{
		BalanceLoader.Load();
		NetworkManager.Instance.GetProfile(OnProfile, null);
	}

	private void OnProfile(string response, int code)
	{
		var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
		// A new account gets its device credentials with the profile.
		if (json.ContainsKey("clientId") && json.ContainsKey("clientSecret"))
		{
			var platform = PlatformPlugins.Instance.platform;
			platform.SetClientId(json.Get<string>("clientId"));
			platform.SetClientSecret(json.Get<string>("clientSecret"));
		}
		PlayerProfile.Instance.LoadProfile(response);

		if (!PlayerProfile.Instance.HasCharacter)
		{
			LoadScene(SceneType.CreateCharacter);
			return;
		}
		NetworkManager.Instance.GetCharacter(OnCharacter, null);
	}

	/// <summary>
	/// The character brings the cards, gold, dust, sapphires and master card; the items and the
	/// store follow. Camp opens after the last reply. The start and character creation (with the
	/// AddCharacter reply) both go on from here.
	/// </summary>
	public static void OnCharacter(string response, int code)
	{
		var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
		PlayerProfile.Instance.LoadCharacter(json, () =>
		{
			PlatformPlugins.Instance.payment.LoadStore();
			ShopChestsPanel.ReloadEpicChestLot();
			// An item on upgrade needs the workshop's level. A failed request has already raised
			// OnServerError, which shows the blocking panel.
			Workshop.Instance.Load(workshopOk =>
			{
				if (workshopOk)
				{
					PlayerItemsManager.Instance.Load(ok =>
					{
						if (ok)
						{
							StartLiveUpdates();
							LoadScene(SceneType.Camp);
						}
					});
				}
			});
		});
	}
}
