/*
 * One master card upgrade level read from balance JSON: price, instant price, duration and
 * experience reward.
 */
using System;
using SimpleJson;

public class MasterCardLevelData : IDataStorageObject
{
	private int id;

	public int levelNum;

	public int upgradePrice;

	public int instantUpgradePrice;

	public TimeSpan upgradeTime;

	public int experienceReward;

	public bool Init(JsonObject data)
	{
		id = data.Get<int>("id");
		levelNum = data.Get<int>("levelNum");
		upgradePrice = data.Get<int>("upgradePrice");
		// Minutes go into the minutes slot and TimeSpan normalises them, so 90 gives 1 hour 30
		// minutes.
		upgradeTime = new TimeSpan(0, data.Get<int>("upgradeTimeMinutes"), 0);
		experienceReward = data.Get<int>("experienceReward");
		instantUpgradePrice = data.Get<int>("instantUpgradePrice");
		return true;
	}

	public int GetId()
	{
		return id;
	}
}
