using SimpleJson;
using System;

/// <summary>
/// The workshop building: its level and upgrade, run like MasterCard's. The upgrade has three
/// states: running (job set), ended but not finished (job null, start time kept), and idle (both
/// null). The workshop level caps the level items can be upgraded to.
/// </summary>
public class Workshop
{
	public delegate void CallbackVoid();

	public static event CallbackVoid OnStartUpgrade;
	public static event CallbackVoid OnEndUpgrade;
	public static event CallbackVoid OnFinishUpgrade;

	private static Workshop instance;

	private DateTime? upgradeStartTs;

	public TimerJob upgradeJob { get; private set; }

	public WorkshopLevelData levelInfo { get; private set; }

	public static Workshop Instance
	{
		get
		{
			if (instance == null)
				instance = new Workshop();
			return instance;
		}
	}

	public void Reset()
	{
		if (upgradeJob != null)
			upgradeJob.Cancel();
		upgradeJob = null;
		upgradeStartTs = null;
		levelInfo = null;
	}

	/// <summary>
	/// Loads the level and the running upgrade from the WorkshopInfo reply
	/// ({"levelCounter", "upgradeStartTimestamp" (ms or null)}); callback(false) on an error reply.
	/// </summary>
	public void Load(Action<bool> callback = null)
	{
		NetworkManager.Instance.GetWorkshopInfo(delegate (string response, int code) {
			JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
			levelInfo = WorkshopDataStorage.Instance.GetInfoByLevel(json.Get<int>("levelCounter"));
			upgradeStartTs = GameHelper.ParseDateTimeOrNull(json.Get<object>("upgradeStartTimestamp"));

			if (upgradeStartTs != null)
			{
				DateTime upgradeFinishTime = upgradeStartTs.Value.Add(levelInfo.upgradeTime);
				// A running job is retimed rather than replaced, so only one timer runs.
				if (upgradeJob == null)
					StartJob(upgradeFinishTime);
				else
					upgradeJob.UpdateFinishTime(upgradeFinishTime);
			}
			else if (upgradeJob != null)
			{
				// the upgrade was completed on the server
				upgradeJob.Cancel();
				upgradeJob = null;
			}

			if (callback != null)
				callback(true);
		},
		delegate (string data, int code) {
			if (callback != null)
				callback(false);
			return false;
		});
	}

	private void StartJob(DateTime finishTime)
	{
		upgradeJob = new TimerJob(finishTime);
		upgradeJob.OnFinished += delegate { EndUpgrade(); };
		GameUpdater.Instance.AddTimer(upgradeJob);
	}

	public bool IsOnUpgrade()
	{
		return upgradeJob != null;
	}

	public bool IsUpgraded()
	{
		return !upgradeStartTs.HasValue && !IsOnUpgrade();
	}

	/// <summary>Time left of the running upgrade, never below zero.</summary>
	public TimeSpan GetTimeToUpgrade()
	{
		if (!IsOnUpgrade())
			return TimeSpan.Zero;

		TimeSpan left = upgradeJob.finishTime.Subtract(ServerTime.Instance.Now());
		return left > TimeSpan.Zero ? left : TimeSpan.Zero;
	}

	/// <summary>
	/// Spends the gold and starts the timer at once; the server's start time then shifts the timer
	/// and its gold snapshot settles the gold.
	/// </summary>
	public bool StartUpgrade()
	{
		if (IsOnUpgrade())
			return false;

		if (!PlayerCurrencyManager.Instance.CanSpendCurrency(levelInfo.upgradePrice, CurrencyType.Gold))
			return false;

		var snapshot = PlayerCurrencyManager.Instance.SpendGold(levelInfo.upgradePrice);

		upgradeStartTs = ServerTime.Instance.Now();
		StartJob(upgradeStartTs.Value.Add(levelInfo.upgradeTime));

		if (OnStartUpgrade != null)
			OnStartUpgrade();

		int price = levelInfo.upgradePrice;
		NetworkManager.Instance.UpgradeWorkshop(delegate (string response, int code) {
			Analytics.TrackUpgradeBuilding("Workshop", price);

			var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
			if (upgradeStartTs != null && upgradeJob != null)
			{
				DateTime serverUpgradeStartTs = GameHelper.ParseDateTime(json["upgradeStartTimestamp"].ToString());
				upgradeJob.Add(serverUpgradeStartTs.Subtract(upgradeStartTs.Value));
			}

			PlayerCurrencyManager.Instance.SyncGold(json, snapshot);
		});

		return true;
	}

	/// <summary>
	/// Pays ceil(instantUpgradePrice x remaining / total) sapphires and ends the upgrade; it still
	/// waits for FinishUpgrade.
	/// </summary>
	public void UpgradeInstantly()
	{
		if (!IsOnUpgrade())
			return;

		TimeSpan total = levelInfo.upgradeTime;
		DateTime start = upgradeJob.finishTime.Subtract(total);
		int price = (int)PlayerCurrencyManager.CalculateInstantUpgradePrice(total, start, levelInfo.instantUpgradePrice);

		if (!PlayerCurrencyManager.Instance.CanSpendCurrency(price, CurrencyType.Sapphires))
			return;

		NetworkManager.Instance.UpgradeWorkshopInstantly(delegate (string response, int code) {
			Analytics.TrackInstantUpgradeBuilding(price);
		});
		PlayerCurrencyManager.Instance.SpendSapphires(price);

		upgradeJob.Cancel();
		EndUpgrade();
	}

	private void EndUpgrade()
	{
		if (!IsOnUpgrade())
			return;

		upgradeJob = null;

		if (OnEndUpgrade != null)
			OnEndUpgrade();
	}

	/// <summary>Collects an ended upgrade: the next level, then its experience reward.</summary>
	public void FinishUpgrade()
	{
		if (IsUpgraded())
			return;

		NetworkManager.Instance.FinishUpgradeWorkshop(null);
		upgradeStartTs = null;

		levelInfo = WorkshopDataStorage.Instance.GetInfoByLevel(levelInfo.levelNum + 1);

		if (OnFinishUpgrade != null)
			OnFinishUpgrade();

		PlayerProfile.Instance.AddExperience(levelInfo.experienceReward);
	}
}
