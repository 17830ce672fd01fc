/*
 * One workshop upgrade level parsed from balance JSON, with the same fields read the same way as
 * the master card levels.
 */
using System;
using SimpleJson;

public class WorkshopLevelData : IDataStorageObject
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
		instantUpgradePrice = data.Get<int>("instantUpgradePrice");
		// Built from hours 0, the given minutes and seconds 0; 150 minutes becomes 2:30:00.
		upgradeTime = new TimeSpan(0, data.Get<int>("upgradeTimeMinutes"), 0);
		experienceReward = data.Get<int>("experienceReward");
		return true;
	}

	public int GetId()
	{
		return id;
	}
}
