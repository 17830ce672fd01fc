/*
 * Central static store of client settings: fixed asset paths, timeouts and balance numbers as
 * constants or readonly fields, mutable feature flags that other code can change at runtime, and
 * two lazily built cache folders under Unity's persistent data path. Each folder property builds
 * its path and creates the directory on first access, then reuses the stored path. Load puts the
 * network, protection and tutorial flags back to their defaults.
 */
using System;
using System.IO;
using UnityEngine;

public static class GameConfig {
	public const string LocalAnimationsConfigPath = "Assets/ResourcesLocal/config_animations.json";
	public const string LocalBattleConfigPath = "Assets/ResourcesLocal/config.json";
	public const string LocalEquipmentConfigPath = "Assets/ResourcesLocal/config_equipment.json";
	public const string TutorialBattleConfigPath = "tutorial_battle";
	public const string MirrorFightConfigPath = "mirrorfight";
	public const string EquipmentSpritesPath = "Sprites/Items/";
	public const string FxPrefabsPath = "FX/Prefab_Battle/";
	public const string UnitsPrefabsPath = "Prefabs/Units/";
	public const string TextPrefabPath = "Prefabs/GUI/Battle/";
	public const string ItemIconsPath = "Sprites/ItemsIcons/";
	public const string BattleBackgroundSpritePath = "Textures/";
	public const string LocalVkAppId = "123abc";
	public const string LocalVkAppSecret = "456def";
	public const string WebVkBundleId = "webvk";
	public const string BotAvatarUrl = "https://api.adorable.io/avatars/100/cradle-of-magic-bot-{0}";
	public const float LiveUpdatesInterval = 28f;
	public const string CardsUpValueColor = "#00FA12FF";
	public const float BattleCardsAnimatorSpeed = 1.5f;
	public const float ReconnectTimeout = 30f;
	public const float RequestsTimeout = 10f;
	public const int SpeedhackErrorCode = -322;
	public const float BreakCoefficient = 0.2f;
	public const float UpgradeCoefficient = 1.11f;
	public const int MaxItemsAmount = 100;
	public const int DividerForInstantUpgradePrice = 240;
	public const int DividerForInstantUpgradeRunePrice = 12000;
	/// <summary>
	/// Stays null until BalanceCachePath is first read; that null check is what triggers building
	/// and creating the folder.
	/// </summary>
	private static string _balancePath = null;
	private static string _photoCachePath = null;

	// Declare public variables with default values.
	public static BalanceType OfflineBalanceType = BalanceType.dev;
	public static bool IsOfflineModeEnabled = false;
	public static bool ShowUnitDebugUI = false;
	public static bool UseLocalServer = false;
	public static bool UseVKProtection = true;
	public static bool IsTutorialEnabled = true;
	public static bool ShowNetworkResponses = false;
	public static float AFKTimerInSeconds = 600f; // 10 mins
	public static int[] RuneSlotUnlockLevel = new int[2] {3, 7};
	public static Color enoughCurrencyPriceLabelColor = Color.white;
	public static Color notEnoughCurrencyPriceLabelColor = Color.red;

	/// <summary>
	/// The clan and leaderboard limits below are readonly rather than const, so they are evaluated
	/// once when the class is initialised.
	/// </summary>
	public static readonly TimeSpan LeaderboardRefreshTime = TimeSpan.FromSeconds(30);
	public static readonly TimeSpan SearchClansRefreshTime = TimeSpan.FromSeconds(5);
	public static readonly int MaxClansPaginationSize = 100;
	public static readonly int PaginationLimit = 20;
	public static readonly int ExtendedPaginationLimit = 30;
	public static readonly int MaxClanPopulation = 30;
	public static readonly int CreateClanPrice = 1000;
	public static readonly int MinSearchTime = 1;
	public static readonly int InClanHeight = 490;
	public static readonly int NoClanHeight = 575;
	/// <summary>
	/// 22 seconds expressed in milliseconds, so the value is 22000.
	/// </summary>
	public static readonly int MaxSubscribeTime = (int)new TimeSpan(0, 0, 0, 22).TotalMilliseconds;
	public static readonly int MinClanLevel = 3;
	public static readonly int ClanNameLimit = 17;
	public static readonly int ChatMessageLimit = 140;
	public static readonly TimeSpan ClanRefreshTime = TimeSpan.FromSeconds(30);
	public static readonly float SendMessageRefreshTime = 2;

	public static string BalanceCachePath
	{
		get
		{
			if (_balancePath == null)
			{
				_balancePath = Path.Combine(Application.persistentDataPath, "balance");
				if (!Directory.Exists(_balancePath))
				{
					// Reads the property again, but _balancePath is already set at this point, so
					// the nested call returns at once and the same path is created.
					Directory.CreateDirectory(BalanceCachePath);
				}
			}
			return _balancePath;
		}
	}

	public static string PhotoCachePath
	{
		get
		{
			if (_photoCachePath == null)
			{
				// Same lazy pattern as the balance folder: the path is built once, and the
				// directory is created only if it is missing.
				_photoCachePath = Path.Combine(Application.persistentDataPath, "photo");
				if (!Directory.Exists(_photoCachePath))
				{
					Directory.CreateDirectory(_photoCachePath);
				}
			}
			return _photoCachePath;
		}
	}

	/// <summary>
	/// Overwrites IsOfflineModeEnabled, UseLocalServer, UseVKProtection and IsTutorialEnabled, so
	/// values set before the call are lost; other mutable fields such as ShowUnitDebugUI and
	/// OfflineBalanceType keep whatever they hold.
	/// </summary>
	public static void Load ()
	{
		IsOfflineModeEnabled = false;

		UseLocalServer = false;
		UseVKProtection = true;
		IsTutorialEnabled = true;
	}
}
