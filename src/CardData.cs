/// <summary>
/// Parses card definitions from JSON. CardData.Init reads the card's own fields and builds one
/// CardLevelData per entry in its levels array. For each level it also registers a BattleCardInfo
/// with BattleHelper.battleData. CardLevelData takes the upgrade cost and the linked battle action
/// from its level object, and builds its localized description lazily the first time it is asked
/// for.
/// </summary>
public class CardLevelData
{
    public CardLevelData(SimpleJson.JsonObject info)
    {
        levelWeight = info.Get<int>("levelWeight");

        SimpleJson.JsonObject upgrade = info.Get<SimpleJson.JsonObject>("upgrade");
        // A level without an upgrade object gets a price and card amount of 0.
        if (upgrade != null) {
            upgradePrice = upgrade.Get<int>("price");
            upgradeCardsAmount = upgrade.Get<int>("amount");
        }
        else {
            upgradePrice = 0;
            upgradeCardsAmount = 0;
        }

        SimpleJson.JsonObject action = info.Get<SimpleJson.JsonObject>("action");
        BattleActionInfo actionInfo = BattleDataParser.ParseActionInfo(action);
        actionInfoId = actionInfo.uid;
        // The action's mana cost is truncated to int.
        manaCost = (int)actionInfo.manaCost;

        // The description format comes from the action object, not the level object, and
        // GetDescription passes it to ScriptLocalization.Get.
        DescriptionFmt = action.Get<string>("description");
        uid = info.Get<int>("uid");
    }

    string _description = null;

    public int upgradePrice {
        private set;
        get;
    }

    public int upgradeCardsAmount {
        private set;
        get;
    }

    public int manaCost {
        private set;
        get;
    }

    public int actionInfoId {
        private set;
        get;
    }

    public int uid {
        private set;
        get;
    }

    public int levelWeight {
        private set;
        get;
    }

    public string DescriptionFmt {
        private set;
        get;
    }

    public string GetDescription()
    {
        // The formatted text is cached after the first call, so later calls return the same string
        // without rebuilding it.
        if (_description != null) {
            return _description;
        }

        _description = GameHelper.CreateCardDescription(BattleHelper.GetSpecialActionInfo(actionInfoId), I2.Loc.ScriptLocalization.Get(DescriptionFmt));

        return _description;
    }
}

public class CardData : IDataStorageObject 
{
    CardLevelData[] levels;
    int id;

    public CardData ()
    {
    }

    public string name {
        private set;
        get;
    }

    public CardQuality quality {
        private set;
        get;
    }

    public CardSchool school {
        private set;
        get;
    }

    public CardType type {
        private set;
        get;
    }

    public string sprite {
        private set;
        get;
    }

    public string description {
        private set;
        get;
    }

    public int collectionOrder {
        private set;
        get;
    }

    public string AnalyticsKey {
        private set;
        get;
    }

    public int MinCharLevel {
        private set;
        get;
    }

    public bool Init(SimpleJson.JsonObject info)
    {
        id = info.Get<int>("id");
        AnalyticsKey = info.Get<string>("analyticsKey");
        name = info.Get<string>("name");
        sprite = info.Get<string>("sprite");
        collectionOrder = info.Get<int>("collectionOrder");
        description = info.Get<string>("description");
        MinCharLevel = info.Get<int>("minCharLevel");

        // Each enum is parsed with its own fallback: Common for quality, Unknown for school and
        // type.
        quality = GameHelper.ParseEnum(info.Get<string>("quality"), CardQuality.Common);
        school = GameHelper.ParseEnum(info.Get<string>("school"), CardSchool.Unknown);
        type = GameHelper.ParseEnum(info.Get<string>("type"), CardType.Unknown);

        SimpleJson.JsonArray levelInfo = (SimpleJson.JsonArray)info["levels"];
        levels = new CardLevelData[levelInfo.Count];
        for (int i = 0; i < levelInfo.Count; i++) {
            CardLevelData levelData = new CardLevelData((SimpleJson.JsonObject)levelInfo[i]);
            levels[i] = levelData;

            BattleCardInfo battleCard = new BattleCardInfo();
            battleCard.uid = levelData.uid;
            battleCard.id = id;
            // Level is the zero-based array index, so the first level object becomes level 0, the
            // same index GetInfoByLevel uses.
            battleCard.level = i;
            battleCard.actionUID = levelData.actionInfoId;
            battleCard.cardSchool = school;
            battleCard.cardType = type;

            // vFxCache is read from the card object, not the level, so every level's
            // BattleCardInfo gets its own array holding the same strings. Without the key the
            // array stays null.
            if (info.ContainsKey("vFxCache")) {
                SimpleJson.JsonArray vFxCache = (SimpleJson.JsonArray)info["vFxCache"];
                battleCard.vFxCache = new string[vFxCache.Count];
                for (int j = 0; j < vFxCache.Count; j++) {
                    battleCard.vFxCache[j] = vFxCache[j].ParseString();
                }
            }
            else {
                battleCard.vFxCache = null;
            }

            BattleHelper.battleData.AddBattleCardInfo(battleCard);
        }

        // Always true, so BaseDataStorage keeps every card.
        return true;
    }

    public int GetId()
    {
        return id;
    }

    public CardLevelData GetInfoByLevel(int level)
    {
        // Out-of-range levels, such as 3 on a card with three levels, return null instead of
        // throwing.
        if (level >= 0 && level < levels.Length) {
            return levels[level];
        }

        return null;
    }

    public int GetLevelsCount()
    {
        return levels.Length;
    }
}
