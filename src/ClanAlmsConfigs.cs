/*
 * Reads clan alms settings from the first object of its JSON array: the restart interval plus gold
 * and experience bonuses for common, rare and epic quality.
 */
using SimpleJson;

public class ClanAlmsConfigs : BaseGameData
{
    /// <summary>
    /// Seconds, as the JSON key says, kept as a raw int rather than a TimeSpan.
    /// </summary>
    public int almsRestartTimeSecs;
    public int commonPlusGold;
    public int commonPlusExperience;
    public int rarePlusGold;
    public int rarePlusExperience;
    public int epicPlusGold;
    public int epicPlusExperience;

    public ClanAlmsConfigs() : base("clan_alms_configs")
    {
    }

    public override void Init(JsonArray json)
    {
        JsonObject data = (JsonObject)json[0];

        almsRestartTimeSecs= data.Get<int>("almsRestartTimeSecs");
        commonPlusGold = data.Get<int>("commonPlusGold");
        commonPlusExperience = data.Get<int>("commonPlusExperience");
        rarePlusGold = data.Get<int>("rarePlusGold");
        rarePlusExperience = data.Get<int>("rarePlusExperience");
        epicPlusGold = data.Get<int>("epicPlusGold");
        epicPlusExperience = data.Get<int>("epicPlusExperience");
    }
}
