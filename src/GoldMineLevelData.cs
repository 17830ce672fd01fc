/*
 * Holds one gold mine level's upgrade prices, upgrade time, experience reward, capacity and hourly
 * gold output, filled from flat JSON fields by Init.
 */
using System;

public class GoldMineLevelData : IDataStorageObject
{
	private int id;
	public int levelNum;
	public int upgradePrice;
	public int instantUpgradePrice;
	public TimeSpan upgradeTime;
	public int experienceReward;
	public double capacity;
	public double goldPerHour;

	public GoldMineLevelData ()
	{
	}

	#region IDataStorageObject implementation

	public bool Init (SimpleJson.JsonObject data)
	{
		id = data.Get<int> ("id");
		levelNum = data.Get<int> ("levelNum");
		upgradePrice = data.Get<int> ("upgradePrice");
		instantUpgradePrice = data.Get<int> ("instantUpgradePrice");
		// The JSON value is in whole minutes; for example, 90 becomes a TimeSpan of 1 hour 30
		// minutes.
		upgradeTime = new TimeSpan (0, data.Get<int> ("upgradeTimeMinutes"), 0);
		experienceReward = data.Get<int> ("experienceReward");
		capacity = data.Get<double> ("capacity");
		goldPerHour = data.Get<double> ("goldPerHour");
		return true;
	}

	public int GetId ()
	{
		return id;
	}

	#endregion
}
