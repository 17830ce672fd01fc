using System;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// The player's account and character state, filled from the profile and character replies.
/// </summary>
public class PlayerProfile
{
    /// <summary>
    /// "No item/action" marker in ids and uids.
    /// </summary>
    public const int NO_ITEM = -1;

    public delegate void Callback();
    public delegate void LevelCallback(int level);

    public static event Callback OnExpChaged;
    public static event LevelCallback OnNewLevel;
    public static event Callback OnRunesPowerChanged;

    private static PlayerProfile instance;

    public static PlayerProfile Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new PlayerProfile();
            }
            return instance;
        }
    }

    public class CharacterInfo
    {
        /// <summary>
        /// The character (skin) id in the characters table.
        /// </summary>
        public int id;
        public string name;
        public int level;
        public DateTime creationTime;
    }

    /// <summary>
    /// Session token, sent as X-Unicorn.
    /// </summary>
    public string Unicorn { get; private set; }
    public int ProfileId { get; private set; }
    public string CharacterSysId { get; private set; }
    public int CharacterSysIdInt { get; private set; }

    public CharacterInfo characterInfo = new CharacterInfo();

    /// <summary>
    /// Experience gathered inside the current level.
    /// </summary>
    public int Experience { get; private set; }
    public int honor;
    /// <summary>
    /// The clan id, or -1 when not in a clan.
    /// </summary>
    public int inClan = -1;
    public int battlesNum;
    public int winsNum;
    public uint bobSeed;

    /// <summary>
    /// Tutorial groups the server has saved; 0 for a new player.
    /// </summary>
    public int tutorialStage;

    public int kingChestWins;
    public DateTime KingChestReloadingStart;
    public DateTime DailyChestReloadingStart;

    /// <summary>
    /// Purchases per shop slot id, for the slots' buy limits.
    /// </summary>
    public Dictionary<int, int> shopSlotPurchases = new Dictionary<int, int>();

    private DateTime? runesPowerTs;

    /// <summary>
    /// Start of the rune-power subscription; null or GameHelper.Epoch when there is none.
    /// </summary>
    public DateTime? RunesPowerTs
    {
        get { return runesPowerTs; }
        set
        {
            runesPowerTs = value;
            if (OnRunesPowerChanged != null)
                OnRunesPowerChanged();
        }
    }

    public int Level
    {
        get { return characterInfo.level; }
    }

    public bool HasCharacter
    {
        get { return !string.IsNullOrEmpty(CharacterSysId); }
    }

    private PlayerProfile()
    {
    }

    public void Reset()
    {
        instance = new PlayerProfile();
    }

    /// <summary>
    /// The GetProfile reply: {"unicorn", "profileId", "characterSysId" (null or absent: no character)}.
    /// </summary>
    public void LoadProfile(string json)
    {
        JsonObject data = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(json);
        Unicorn = data.Get<string>("unicorn");
        ProfileId = data.Get<int>("profileId");
        SetCharacterSysId(data.Get<string>("characterSysId"));
    }

    /// <summary>
    /// The GetUserCharacter / AddUserCharacter reply: {"sysid", "characterId", "characterName",
    /// "levelCounter", "experienceCounter", "honor", "battleCount", "numOfWins", "clanId",
    /// "creationTimestamp" (ms), "bobSeed", "runesPowerTs" (ms or null), "kingChestWins",
    /// "kingChestTs", "dailyChestTs" (ms), "shopPurchases" {slotId: count}, "tutorialStage", and
    /// the cards that MasterCard.Load reads}. Then the currencies and the master card are reloaded
    /// from the server; done runs once all of them have answered.
    /// </summary>
    public void LoadCharacter(JsonObject json, Action done = null)
    {
        SetCharacterSysId(json.Get<string>("sysid"));
        characterInfo = new CharacterInfo
        {
            id = json.Get<int>("characterId"),
            name = json.Get<string>("characterName"),
            level = json.Get<int>("levelCounter"),
            creationTime = GameHelper.ParseDateTime(json.Get<double>("creationTimestamp"))
        };
        Experience = json.Get<int>("experienceCounter");
        honor = json.Get<int>("honor");
        battlesNum = json.Get<int>("battleCount");
        winsNum = json.Get<int>("numOfWins");
        inClan = json.ContainsKey("clanId") && json["clanId"] != null ? json.Get<int>("clanId") : -1;
        bobSeed = json.Get<uint>("bobSeed");
        tutorialStage = json.Get<int>("tutorialStage");
        kingChestWins = json.Get<int>("kingChestWins");
        KingChestReloadingStart = GameHelper.ParseDateTime(json.Get<double>("kingChestTs"));
        DailyChestReloadingStart = GameHelper.ParseDateTime(json.Get<double>("dailyChestTs"));
        shopSlotPurchases.Clear();
        JsonObject purchases = json.Get<JsonObject>("shopPurchases");
        if (purchases != null)
            foreach (var pair in purchases)
                shopSlotPurchases[int.Parse(pair.Key)] = pair.Value.ParseInt();
        RunesPowerTs = GameHelper.ParseDateTimeOrNull(json.ContainsKey("runesPowerTs") ? json["runesPowerTs"] : null);

        MasterCard.Instance.Load(json);

        // Five replies to wait for; each counts down whether it succeeded or not.
        int pending = 5;
        Action<bool> answered = ok => { if (--pending == 0 && done != null) done(); };
        PlayerCurrencyManager.Instance.ReloadGoldMineInfo(answered);
        PlayerCurrencyManager.Instance.ReloadGoldSiloInfo(answered);
        PlayerCurrencyManager.Instance.ReloadDustInfo(answered);
        NetworkManager.Instance.GetCurrentSapphires((response, code) =>
        {
            JsonObject data = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            PlayerCurrencyManager.Instance.UpdateActualSapphires(data.Get<int>("sapphires"));
            answered(true);
        }, (response, code) => { answered(false); return false; });
        MasterCard.Instance.ReloadMasterCardInfo(answered);
    }

    void SetCharacterSysId(string sysId)
    {
        CharacterSysId = sysId;
        int id;
        CharacterSysIdInt = int.TryParse(sysId, out id) ? id : 0;
    }

    /// <summary>
    /// Adds experience inside the level; each time it reaches the level's experienceNeeded the
    /// rest carries into the next level and OnNewLevel is raised, up to the last level in the
    /// table.
    /// </summary>
    public void AddExperience(int amount)
    {
        Experience += amount;
        CharacterLevelData levelData = CharacterLevelsDataStorage.Instance.GetByLevel(Level);
        while (levelData != null && Experience >= levelData.experienceNeeded && CharacterLevelsDataStorage.Instance.GetByLevel(Level + 1) != null)
        {
            Experience -= levelData.experienceNeeded;
            characterInfo.level++;
            if (OnNewLevel != null)
                OnNewLevel(Level);
            levelData = CharacterLevelsDataStorage.Instance.GetByLevel(Level);
        }
        if (OnExpChaged != null)
            OnExpChaged();
    }

    /// <summary>
    /// A building's next level may not be above the player's level.
    /// </summary>
    public bool HasLevelForUpgradeBuilding(int buildingLevel)
    {
        return Level >= buildingLevel;
    }

    public int GetShopSlotPurchaseCount(int slotId)
    {
        int count;
        shopSlotPurchases.TryGetValue(slotId, out count);
        return count;
    }

    public void AddKingChestWin()
    {
        kingChestWins++;
    }

    public void ResetKingChestWins(DateTime now)
    {
        kingChestWins = 0;
        KingChestReloadingStart = now;
    }
}
