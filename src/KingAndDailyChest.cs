/*
 * Reads king and daily chest settings from the first JSON object and its nested king and daily
 * objects, converting every second count into a TimeSpan.
 */
using System;
using SimpleJson;

public class KingAndDailyChest : BaseGameData
{
    public KingAndDailyChest() : base("king_and_daily_chest") { }

    public int WinsToUnlockKing
    {
        get;
        private set;
    }

    public TimeSpan TimeReloadKing
    {
        get;
        private set;
    }

    public TimeSpan TimeReloadDaily
    {
        get;
        private set;
    }

    public TimeSpan AccelerationSeconds
    {
        get;
        private set;
    }

    public override void Init(JsonArray data)
    {
        JsonObject main = (JsonObject)data[0];
        // Whole seconds only, since the JSON value is read as an int; for example, 3600 becomes a
        // one-hour TimeSpan.
        AccelerationSeconds = TimeSpan.FromSeconds(main.Get<int>("accelerationSeconds"));

        JsonObject king = (JsonObject)main["king"];
        WinsToUnlockKing = king.Get<int>("winsToUnlock");
        TimeReloadKing = TimeSpan.FromSeconds(king.Get<int>("timeSecondsToReload"));

        JsonObject daily = (JsonObject)main["daily"];
        TimeReloadDaily = TimeSpan.FromSeconds(daily.Get<int>("timeSecondsToReload"));
    }
}
