/*
 * Holds one gold silo level's upgrade price, instant price, upgrade time, experience reward and
 * capacity, filled from flat JSON fields by Init.
 */
using System;

public class GoldSiloLevelData : IDataStorageObject
{
    private int id;
    public int levelNum;
    public int upgradePrice;
    public int instantUpgradePrice;
    public TimeSpan upgradeTime;
    public int experienceReward;
    public double capacity;

    public GoldSiloLevelData()
    {
    }

    public bool Init(SimpleJson.JsonObject data)
    {
        id = data.Get<int>("id");
        levelNum = data.Get<int>("levelNum");
        upgradePrice = data.Get<int>("upgradePrice");
        instantUpgradePrice = data.Get<int>("instantUpgradePrice");
        // Minutes become a TimeSpan; for example, 45 gives 00:45:00.
        upgradeTime = new TimeSpan(0, data.Get<int>("upgradeTimeMinutes"), 0);
        experienceReward = data.Get<int>("experienceReward");
        // Capacity is read as an int and widened into the double field.
        capacity = data.Get<int>("capacity");
        return true;
    }

    public int GetId()
    {
        return id;
    }
}
