/*
 * Reads rune power settings from the first JSON object: its id, the source subscription lot id,
 * and the daily chest reload time converted from seconds to a TimeSpan.
 */
using System;
using SimpleJson;

public class RunesPower : BaseGameData
{
    public RunesPower() : base("runes_power") { }

    public int id {
        get;
        private set;
    }

    public int subscriptionLotId
    {
        get;
        private set;
    }

    public TimeSpan chestReloadingSeconds
    {
        get;
        private set;
    }

    public override void Init(JsonArray json)
    {
        JsonObject data = (JsonObject)json[0];
        this.id = data.Get<int>("id");
        subscriptionLotId = data.Get<int>("sourceSubscriptionLotId");
        chestReloadingSeconds = TimeSpan.FromSeconds(data.Get<int>("newDailyChestReloadingSeconds"));
    }
}
