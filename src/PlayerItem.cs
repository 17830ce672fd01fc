/*
 * Tracks one owned item or rune and drives its upgrade or charge cycle and, for runes, the
 * discharge countdown. Both ItemsNewDataStorage and ItemsDataStorage are looked up by itemId, and
 * a missing new-style entry marks the item as a rune. CanUpgradeOrCharge gates
 * StartUpgradeOrCharge, which sets OnUpgrade and registers a TimerJob whose completion calls
 * UpgradeOrCharge to reach Upgraded. FinishUpgradeOrCharge then raises the level or recharges the
 * rune, while CancelUpgradeOrCharge returns to Default. Rune timing depends on
 * runeDischargeStartTS and decayLastSnapshotValue, set by UpdateRuneDecay or TryStartRuneDecay,
 * and on the profile's RunesPowerTs subscription time.
 */
using System;


using SimpleJson;

using UnityEngine;

using I2.Loc;




public class PlayerItem

{

	public delegate void Callback ();

	public delegate void UpgradeFinished (PlayerItem item);




	/// <summary>
	/// These events are static, so subscribers hear from every PlayerItem; only OnUpgradeFinished
	/// passes the item that changed.
	/// </summary>
	public static event Callback OnUpgradeStarted;

	public static event Callback OnUpgradeEnded;

	public static event Callback OnUpgradeCancelled;

	public static event UpgradeFinished OnUpgradeFinished;




	public int dbId { get; private set; }

	public int itemId { get; private set; }

	public int level { get; private set; }

	public int slotId;


	public ItemNewData data { get; private set; }

	public ItemData runeData { get; private set; }

	public PlayerItemState state { get; private set; }

	public TimerJob upgradeJob { get; private set; }

	/// <summary>
	/// For a rune in Default state this is when discharge began; GetRuneTimeToDischarge and
	/// GetDischardEndTime read its Value without a null check.
	/// </summary>
	public DateTime? runeDischargeStartTS;

	/// <summary>
	/// Remaining rune life in milliseconds at the last snapshot, used in place of
	/// runeData.runeLifeTime when it has a value.
	/// </summary>
	public int? decayLastSnapshotValue = null;



	/// <summary>
	/// These four are derived by SetStats from the current level and stay zero until SetStats runs.
	/// </summary>
	public TimeSpan UpgradeTime { get; private set; }	

	public int UpgradePrice { get; private set; }	

	public int UpgradeDust { get; private set; }	

	public int UpgradeExp { get; private set; }





	public PlayerItem (int dbId, int itemId, int level)

	{

		this.itemId = itemId;

		this.dbId = dbId;

		this.level = level;

		data = ItemsNewDataStorage.Instance.GetById (itemId);

		runeData = ItemsDataStorage.Instance.GetById (itemId);

		slotId = -1;

		if (data == null) { //if its rune

			state = PlayerItemState.RuneCharged;

		} else {

			state = PlayerItemState.Default;

		}

	}




	/// <summary>
	/// Timer completion handler: moves OnUpgrade to Upgraded and fires OnUpgradeEnded, while any
	/// other state is left untouched, so a job firing after a cancel changes nothing.
	/// </summary>
	public void UpgradeOrCharge ()

	{

		if (state != PlayerItemState.OnUpgrade) {

			return;

		}


		if (upgradeJob != null) {

			upgradeJob.Cancel ();

			upgradeJob = null;

		}

		state = PlayerItemState.Upgraded;

		if (OnUpgradeEnded != null) {

			OnUpgradeEnded ();

		}

	}


	public void StartUpgradeOrCharge (DateTime timestampStart)

	{

		if (!CanUpgradeOrCharge ()) {

			return;

		}



		state = PlayerItemState.OnUpgrade;

		// When runeData is null the UpgradeTime from SetStats is used; otherwise the level-0
		// upgradeTime of runeData sets the duration.
		DateTime toFinish = runeData == null ? timestampStart.Add (UpgradeTime) : timestampStart.Add (runeData.GetInfoByLevel (0).upgradeTime);

		upgradeJob = new TimerJob (toFinish);

		upgradeJob.OnFinished += delegate {

			UpgradeOrCharge ();

		};

		GameUpdater.Instance.AddTimer (upgradeJob);

		if (OnUpgradeStarted != null) {

			OnUpgradeStarted ();

		}

	}

	

	/// <summary>
	/// Moves the running timer's finish to a new start time using the same duration rule as
	/// StartUpgradeOrCharge, and does nothing unless a job is running.
	/// </summary>
	public void UpdateUpgradeOrChargeTime (DateTime timestampStart)

	{

		if (state != PlayerItemState.OnUpgrade || upgradeJob == null) {

			return;

		}

		DateTime toFinish = runeData == null ? timestampStart.Add (UpgradeTime) : timestampStart.Add (runeData.GetInfoByLevel (0).upgradeTime);

		upgradeJob.UpdateFinishTime (toFinish);



	}


	public TimeSpan GetTimeToUpgrade ()

	{

		if (state != PlayerItemState.OnUpgrade) {

			return TimeSpan.Zero;

		}



		TimeSpan timeToUpgrade;

		var finishTime = upgradeJob.finishTime;

		// Clamps at zero so an overdue timer never yields a negative span; this reads upgradeJob,
		// which must be set whenever state is OnUpgrade.
		if (finishTime.CompareTo (ServerTime.Instance.Now ()) > 0) {

			timeToUpgrade = finishTime.Subtract (ServerTime.Instance.Now ());

		} else {

			timeToUpgrade = TimeSpan.Zero;

		}



		return timeToUpgrade;

	}


	/// <summary>
	/// Only Default items qualify. Runes may charge only once fully discharged. Other items need
	/// the workshop level to reach their next level, e.g. level 3 with workshop level 3 fails
	/// because 4 &gt; 3, and that failure shows an alert as a side effect.
	/// </summary>
	public bool CanUpgradeOrCharge ()

	{

		if (state != PlayerItemState.Default) {

			return false;

		}


		if (GetItemType () == ItemType.Rune) {

			return GetRuneTimeToDischarge ().Equals (TimeSpan.Zero);

		}




		Debug.Log (string.Concat (new object[]{

			"level: ",

			level,

			" WORKSHOP LEVEL: ",

			Workshop.Instance.levelInfo.levelNum

		}));


		if (level + 1 > Workshop.Instance.levelInfo.levelNum) {

			// At the final workshop level the alert says the item is maxed; otherwise it asks for
			// a workshop upgrade.
			bool isLastLvl = Workshop.Instance.levelInfo.levelNum == WorkshopDataStorage.Instance.GetLevelsCount ();

			UIManagerCamp.ShowAlert (ScriptLocalization.Get (isLastLvl ? "itemMaxLevelWarning" : "updateWorkshop"), null, null, ButtonsType.Ok);

			return false;

		}

		

		return true;

	}


	public void CancelUpgradeOrCharge ()

	{

		if (state != PlayerItemState.OnUpgrade || upgradeJob == null) {

			return;

		}

		upgradeJob.Cancel ();

		upgradeJob = null;

		state = PlayerItemState.Default;

		if (OnUpgradeCancelled != null) {

			OnUpgradeCancelled ();

		}

	}


	/// <summary>
	/// Must follow UpgradeOrCharge or SetUpgradedChargedState. Runes become RuneCharged; other
	/// items gain a level and SetStats(true) recomputes costs for it before OnUpgradeFinished
	/// fires.
	/// </summary>
	public void FinishUpgradeOrCharge ()

	{

		if (state != PlayerItemState.Upgraded) {

			return;

		}



		if (GetItemType () == ItemType.Rune) {

			state = PlayerItemState.RuneCharged;

		} else {

			level++;

			SetStats (true);

			state = PlayerItemState.Default;

		}



		if (OnUpgradeFinished != null) {

			OnUpgradeFinished (this);

		}

	}


	/// <summary>
	/// Forces Upgraded from any state and drops the timer without raising any event, leaving
	/// FinishUpgradeOrCharge to complete the step.
	/// </summary>
	public void SetUpgradedChargedState ()

	{

		if (upgradeJob != null) {

			upgradeJob.Cancel ();

			upgradeJob = null;

		}

		

		state = PlayerItemState.Upgraded;

	}



	/// <summary>
	/// Applies server decay fields to a rune. A positive decayLastSnapshotTs starts or keeps
	/// discharge from that time; zero or negative means fully charged; a missing field sets Default
	/// with Epoch as start, so the end is Epoch plus the lifetime. The zero and missing cases
	/// overwrite any state, OnUpgrade included.
	/// </summary>
	public void UpdateRuneDecay (JsonObject info)

	{

		if (runeData == null) { //its not rune

			return;

		}


	 	

		if (info ["decayLastSnapshotTs"] != null) {

			double décayLastSnapTimeStamp = info.Get<double> ("decayLastSnapshotTs");

			if (décayLastSnapTimeStamp > 0) {

				if (state == PlayerItemState.RuneCharged) { //if was RuneCharged but was discharged by battle then no we set state to

					state = PlayerItemState.Default;

				}

				runeDischargeStartTS = GameHelper.ParseDateTime (décayLastSnapTimeStamp);

			} else { //set state to RuneCharged

				state = PlayerItemState.RuneCharged;

				runeDischargeStartTS = null;

			}

		} else {

			state = PlayerItemState.Default;

			runeDischargeStartTS = GameHelper.Epoch;

		}


		

		// A negative snapshot clears the stored value, and a missing field leaves the previous
		// value in place.
		if (info ["decayLastSnapshotValue"] != null) {

			int décayTime = info.Get<int> ("decayLastSnapshotValue");

			if (décayTime >= 0) {

				decayLastSnapshotValue = décayTime;

			} else {

				decayLastSnapshotValue = null;

			}

		}

	}



	/// <summary>
	/// Begins discharge at the current server time, and only from RuneCharged.
	/// </summary>
	public void TryStartRuneDecay ()

	{

		if (GetItemType () == ItemType.Rune && state == PlayerItemState.RuneCharged) {

			state = PlayerItemState.Default;

			runeDischargeStartTS = ServerTime.Instance.Now ();

		}

	}



	/// <summary>
	/// Returns zero for any state but Default. With no subscription record, or a RunesPowerTs equal
	/// to Epoch, the result is EndTS minus now, clamped at zero.
	/// </summary>
	public TimeSpan GetRuneTimeToDischarge ()

	{

		if (state != PlayerItemState.Default) {

			return TimeSpan.Zero;

		}



		TimeSpan timeToDischarge;



		DateTime EndTS = runeDischargeStartTS.Value.AddMilliseconds (decayLastSnapshotValue.HasValue ? decayLastSnapshotValue.Value : runeData.runeLifeTime.TotalMilliseconds);



		if (PlayerProfile.Instance.RunesPowerTs != null) {



			if (!PlayerProfile.Instance.RunesPowerTs.Value.Equals (GameHelper.Epoch)) {



				int subscriptionPeriod = GameData.Instance.subscribeLots.period;

			

				DateTime subscriptionEndTS = PlayerProfile.Instance.RunesPowerTs.Value.AddDays (subscriptionPeriod);



				// While the subscription lasts, the rune holds its charge until the subscription
				// ends.
				if (subscriptionEndTS.CompareTo (ServerTime.Instance.Now ()) > 0) { //its more than current GMT time so

					timeToDischarge = subscriptionEndTS.Subtract (ServerTime.Instance.Now ());

				} else if (subscriptionEndTS.CompareTo (runeDischargeStartTS.Value) > 0) { //we compute dt as timeToEnd + timeBuyAfter + timeSub from saved

					

					// Subscription expired after discharge began: the snapshot is reduced by the
					// time before purchase and the time since expiry. Example: snapshot 600000 ms,
					// bought 2 min after start, now 3 min past expiry gives 600000 - 120000 -
					// 180000 = 300000 ms, five minutes.
					TimeSpan deltaTimeBuySubscriptionEnd = TimeSpan.Zero;

					TimeSpan deltaTimeSubscriptionEndLiveTimeEnd = TimeSpan.Zero;



					if (PlayerProfile.Instance.RunesPowerTs != null && PlayerProfile.Instance.RunesPowerTs > runeDischargeStartTS) {

						deltaTimeBuySubscriptionEnd = PlayerProfile.Instance.RunesPowerTs.Value.Subtract (runeDischargeStartTS.Value);

					}



					if (ServerTime.Instance.Now ().CompareTo (subscriptionEndTS) > 0) { //we need to compute delta only if current date more that end of subs

						deltaTimeSubscriptionEndLiveTimeEnd = ServerTime.Instance.Now ().Subtract (subscriptionEndTS);

					}



					if (decayLastSnapshotValue != null && decayLastSnapshotValue.Value - deltaTimeBuySubscriptionEnd.TotalMilliseconds - deltaTimeSubscriptionEndLiveTimeEnd.TotalMilliseconds > 0) { //we have recovered time left

						timeToDischarge = TimeSpan.FromMilliseconds (decayLastSnapshotValue.Value - deltaTimeBuySubscriptionEnd.TotalMilliseconds - deltaTimeSubscriptionEndLiveTimeEnd.TotalMilliseconds);

					} else if (decayLastSnapshotValue == null && subscriptionEndTS.CompareTo (ServerTime.Instance.Now ()) > 0) {//if we dont have recovered time (first time you buy subscription in life) then left time as subEnd - CurTime = subRemained

						timeToDischarge = subscriptionEndTS.Subtract (ServerTime.Instance.Now ());

					} else {

						timeToDischarge = TimeSpan.Zero; // no sub and no recovered time or self;

					}

				} else {

					// Subscription ended before discharge began, so only the rune's own end
					// counts.
					if (EndTS.CompareTo (ServerTime.Instance.Now ()) > 0) {

						timeToDischarge = EndTS.Subtract (ServerTime.Instance.Now ());

					} else {

						timeToDischarge = TimeSpan.Zero;

					}

				}

				return timeToDischarge;

			}

		}

	

		if (EndTS.CompareTo (ServerTime.Instance.Now ()) > 0) {				

			timeToDischarge = EndTS.Subtract (ServerTime.Instance.Now ());

		} else {

			timeToDischarge = TimeSpan.Zero;

		}

	

		return timeToDischarge;

	}


	/// <summary>
	/// A rune in upgrade gets zero from GetRuneTimeToDischarge, so it can be equipped only when
	/// RuneCharged or discharging with time left.
	/// </summary>
	public bool IsAvailableForEquip ()

	{

		if (GetItemType () == ItemType.Rune) {

			return  state == PlayerItemState.RuneCharged || !GetRuneTimeToDischarge ().Equals (TimeSpan.Zero);

		}

		return true;

	}

	

	public bool IsAvailableForBattle (DateTime battleStartTs)

	{

		if (GetItemType () == ItemType.Rune) {

			switch (state) {

				case PlayerItemState.RuneCharged:

					return true;

				case PlayerItemState.Default:

					// A discharging rune qualifies if its charge outlasts the battle start.
					return GetDischardEndTime ().CompareTo (battleStartTs) > 0;

				default:

					return false;

			}

		}

		return true;

	}



	/// <summary>
	/// Latest moment a Default rune still has charge: the later of its own end and the subscription
	/// end. Unlike GetRuneTimeToDischarge it gives an Epoch RunesPowerTs no special treatment.
	/// </summary>
	DateTime GetDischardEndTime ()

	{



		DateTime EndTS = runeDischargeStartTS.Value.AddMilliseconds (decayLastSnapshotValue.HasValue ? decayLastSnapshotValue.Value : runeData.runeLifeTime.TotalMilliseconds);



		if (PlayerProfile.Instance.RunesPowerTs != null) {



			int subscriptionPeriod = GameData.Instance.subscribeLots.period;



			DateTime subscriptionEndTS = PlayerProfile.Instance.RunesPowerTs.Value.AddDays (subscriptionPeriod);



			return subscriptionEndTS.CompareTo (EndTS) > 0 ? subscriptionEndTS : EndTS;

		}



		return EndTS;

	}


	public bool IsAvailableInBattle ()

	{

		if (GetItemType () == ItemType.Rune) {

			// A fully charged rune is usable, as is one whose discharge has started and not run
			// out; BattleDataParser puts both in the battle.
			if (state == PlayerItemState.RuneCharged) {

				return true;

			} 

			// Any other state, or a discharge that has run out, excludes the rune.
			if (state != PlayerItemState.Default || GetRuneTimeToDischarge ().Equals (TimeSpan.Zero)) {

				return false;

			} 

		}

		return true;

	}


	/// <summary>
	/// Requires data, so it applies to non-rune items. Each level multiplies every cost by
	/// GameConfig.UpgradeCoefficient and rounds up at every step; e.g. price 100 with coefficient
	/// 1.5 at level 2 becomes 150 then 225, and 7 with 1.3 rounds 9.1 up to 10.
	/// </summary>
	public void SetStats (bool onlyDefault = false)

	{

		UpgradeTime = TimeSpan.FromSeconds (data.BaseUpgradeTime);

		UpgradePrice = data.BaseUpgradePrice;

		UpgradeDust = data.BaseUpgradeDust;

		UpgradeExp = data.BaseUpgradeExp;

		for (int i = 0; i < level; i++) {

			UpgradeTime = TimeSpan.FromSeconds (Mathf.CeilToInt ((float)UpgradeTime.TotalSeconds * GameConfig.UpgradeCoefficient));

			UpgradePrice = Mathf.CeilToInt (UpgradePrice * GameConfig.UpgradeCoefficient);

			UpgradeDust = Mathf.CeilToInt (UpgradeDust * GameConfig.UpgradeCoefficient);

			UpgradeExp = Mathf.CeilToInt (UpgradeExp * GameConfig.UpgradeCoefficient);

		}



		// Stats for this level go to BattleDataParser with the profile's bobSeed, and onlyDefault
		// is passed through unchanged.
		BattleDataParser.SetItemStat (this.itemId, this.level, data.StatData, PlayerProfile.Instance.bobSeed, onlyDefault);

	}


	/// <summary>
	/// This and the getters below read runeData when data is null and data otherwise.
	/// </summary>
	public string GetIcon ()

	{

		return data == null ? runeData.icon : data.Icon;	

	}


	public ItemType GetItemType ()

	{

		return data == null ? runeData.type : data.Type;

	}



	public Sprite GetBorder (Sprite[] borderSprites)

	{

		// borderSprites must be non-empty because the modulo runs for every item. Example:
		// description length 20, itemId 5, name length 6 over 4 sprites gives 31 % 4 = 3; only
		// runes use the index, others take their quality border.
		int spriteIndex = (ScriptLocalization.Get (data == null ? runeData.description : data.Description).Length + itemId + (data == null ? runeData.name.Length : data.Name.Length)) % borderSprites.Length;

		return data == null ? borderSprites [spriteIndex] : SpritesConfig.Instance.GetSlotBorder ((int)data.Quality);

	}



	public int GetItemUid ()

	{

		return data == null ? runeData.GetInfoByLevel (0).itemDataId : data.ItemDataUid;

	}



	public string GetDescription ()

	{

		return data == null ? runeData.description : data.Description;

	}



}
