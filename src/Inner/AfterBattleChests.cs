/*
 * Stores timing settings for after-battle chests by chest code. Init sorts each JSON entry into
 * the common, big or magic slot by its codeName, and GetData returns the slot for a code.
 */
using Inner;
using SimpleJson;

public class AfterBattleChests : BaseGameData
{
    /// <summary>
    /// Short chest codes that Init matches against codeName and that callers pass to GetData;
    /// Legacy is not among the handled cases.
    /// </summary>
    public const string Legacy = "lgcy";
    public const string Common = "comn";
    public const string Big = "big";
    public const string Magic = "magc";

    public const int CommonPrefabId = -1;
    public const int BigPrefabId = -2;
    public const int MagicPrefabId = 1;

    public AfterBattleChests() : base("after_battle_chests") { }

    private BattleChestConfig _commonData;
    private BattleChestConfig _bigData;
    private BattleChestConfig _magicData;

    public override void Init(JsonArray data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            JsonObject dataItem = (JsonObject) data[i];
            BattleChestConfig cData = new BattleChestConfig
            {
                T0 = dataItem.Get<int>("T0"),
                Cd = dataItem.Get<int>("Cd"),
                Kt = dataItem.Get<int>("Kt"),
                AnalyticsKey = (string)dataItem["analyticsKey"]
            };
            // Entries with any other codeName are built and then discarded. A repeated code
            // overwrites the earlier config.
            switch ((string) dataItem["codeName"])
            {
                case Common:
                    _commonData = cData;
                    break;
                case Big:
                    _bigData = cData;
                    break;
                case Magic:
                    _magicData = cData;
                    break;
            }
        }
    }

    public BattleChestConfig GetData(string key)
    {
        switch (key)
        {
            case Common:
                return _commonData;
            case Big:
                return _bigData;
            case Magic:
                return _magicData;
            default:
                // Unknown keys return null, and so does a handled code whose entry never appeared
                // in the JSON, so callers need to check.
                return null;
        }
    }
}

namespace Inner
{
    public class BattleChestConfig
    {
        public int T0;
        public int Kt;
        public int Cd;
        public string AnalyticsKey;
    }
}
