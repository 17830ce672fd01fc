/*
 * Tracks the player's sapphires, dust and gold, where gold is split between a mine that accrues it
 * over time and a capped silo holding a base amount plus a separate "above" amount. Most spends,
 * gains and upgrades change local state first and raise the static change events from the property
 * setters. The server request is sent afterwards with a GoldSnapshot, and SyncGold applies only
 * the server's difference from that snapshot, so local changes made meanwhile are kept. Mine and
 * silo upgrades are tracked by a TimerJob registered with GameUpdater together with an upgrade
 * start timestamp. The level data the gold methods read is set by the reload methods, so those
 * should complete first.
 */
using System;
using SimpleJson;

public class PlayerCurrencyManager {
    public delegate void Callback();

    /// <summary>
    /// Created lazily on first access to Instance, with no locking.
    /// </summary>
    private static PlayerCurrencyManager instance;
    public static PlayerCurrencyManager Instance {
        get {
            if (instance == null) {
                instance = new PlayerCurrencyManager();
            }
            return instance;
        }
    }

    private PlayerCurrencyManager() {
    }

    /// <summary>
    /// The mine accrues gold in whole one-minute ticks, so 60 ticks make an hour of goldPerHour.
    /// </summary>
    private const double TICK_TIME_MS = 60 * 1000;
    private const double hour_in_ms = 60 * 60 * 1000;
    /// <summary>
    /// Sapphire price of a full-length instant upgrade, used by the two-argument
    /// CalculateInstantUpgradePrice.
    /// </summary>
    private const int instantUpgradePrice = 10;

    /// <summary>
    /// The events are static, while the setters that raise them belong to the singleton instance.
    /// </summary>
    public static event Callback OnGoldSiloAmountChanged;
    public static event Callback OnDustChanged;
    public static event Callback OnGoldSiloStartUpgrade;
    public static event Callback OnGoldSiloEndUpgrade;
    public static event Callback OnGoldSiloFinishUpgrade;
    public static event Callback OnGoldMineAmountChanged;
    public static event Callback OnGoldMineStartUpgrade;
    public static event Callback OnGoldMineEndUpgrade;
    public static event Callback OnGoldMineFinishUpgrade;
    public static event Callback OnSapphiresAmountChanged;
    public delegate void NeedAddCurrency();
    /// <summary>
    /// Raised by CanSpendCurrency when the player is short and redirectToShop is true.
    /// </summary>
    public static event NeedAddCurrency OnNeedAddCurrency;

    #region Attributes (private)

    private double _sapphiresAmount;
    /// <summary>
    /// Mine gold as of mineSnapshotTimeStamp; GetGoldMineGoldAmount adds the ticks accrued since
    /// that moment.
    /// </summary>
    private double _mineSnapshotAmount;
    private DateTime mineSnapshotTimeStamp;
    /// <summary>
    /// Origin of the tick grid, set to the character's creation time when mine info is reloaded.
    /// </summary>
    private DateTime mineStartTimeStamp;
    /// <summary>
    /// Set from the start of an upgrade until FinishGoldMineUpgrade, so it stays set after the
    /// timer ends.
    /// </summary>
    private DateTime? mineUpgradeStartTs;

    private double _siloGoldAmount;
    private DateTime? siloUpgradeStartTs;
    /// <summary>
    /// Counted into siloGoldAmount by its getter, but stored and synced on its own.
    /// </summary>
    private double _siloGoldAbove;
    private double _dust;

    #endregion

    #region Properties (public)

    public GoldMineLevelData goldMine { get; private set; }
    public GoldSiloLevelData goldSilo { get; private set; }
    public double sapphiresAmount { get { return _sapphiresAmount; }
        private set {
            _sapphiresAmount = value;
            if (OnSapphiresAmountChanged != null) {
                OnSapphiresAmountChanged();
            }
        }
    }

    private double mineSnapshotAmount { get { return _mineSnapshotAmount; }
        set {
            _mineSnapshotAmount = value;
            if (OnGoldMineAmountChanged != null) {
                OnGoldMineAmountChanged();
            }
        }
    }

    public TimerJob mineUpgradeJob { get; private set; }
    /// <summary>
    /// The getter returns base plus above gold, but the setter writes only the base. Updates
    /// therefore start from _siloGoldAmount: with base 100 and above 20 the getter gives 120, and
    /// assigning that 120 back would make the total 140.
    /// </summary>
    public double siloGoldAmount {
        get {
            return _siloGoldAmount+SiloGoldAbove;
        }
        private set {
            _siloGoldAmount = value;
            if (OnGoldSiloAmountChanged != null) {
                OnGoldSiloAmountChanged();
            }
        }
    }

    public TimerJob siloUpgradeJob { get; private set; }
    public double SiloGoldAbove {
        get { return _siloGoldAbove; }
        private set {
            _siloGoldAbove = value;
            if (OnGoldSiloAmountChanged != null) {
                OnGoldSiloAmountChanged();
            }
        }
    }

    public double Dust {
        get { return _dust; }
        private set {
            _dust = value;
            if (OnDustChanged != null) {
                OnDustChanged();
            }
        }
    }

    #endregion

    #region Methods (public)

    public static double CalculateInstantUpgradePrice(TimeSpan upgradeEta, DateTime upgradeStart) {
        return CalculateInstantUpgradePrice(upgradeEta, upgradeStart, instantUpgradePrice);
    }

    /// <summary>
    /// Charges the share of price that matches the share of the upgrade still left, rounded up. For
    /// example, price 10 with a duration of 3,600,000 ms started 900,000 ms ago leaves 2,700,000
    /// ms, so 10 * 2,700,000 / 3,600,000 = 7.5, which rounds up to 8. Past the finish time the
    /// result is zero or below.
    /// </summary>
    public static double CalculateInstantUpgradePrice(TimeSpan upgradeEta, DateTime upgradeStart, double price) {
        double now = GameHelper.DateTimeToTimestamp(ServerTime.Instance.Now());
        double upgradeDur = Math.Round(upgradeEta.TotalMilliseconds);
        double upgradeStartMS = GameHelper.DateTimeToTimestamp(upgradeStart);
        return Math.Ceiling((price * (upgradeDur - now + upgradeStartMS))/upgradeDur);
    }

    /// <summary>
    /// Makes IsGoldMineOnUpgrade and IsGoldSiloOnUpgrade false; the upgrade start timestamps are
    /// left as they are.
    /// </summary>
    public void Reset() {
        mineUpgradeJob = null;
        siloUpgradeJob = null;
    }

    // returns true if have enough currency
    public bool CanSpendCurrency(double amount, CurrencyType currency, bool redirectToShop = true) {
        // An amount of zero or less passes without raising any event. A cheat flag skips its
        // currency's check, and any other currency type passes. Gold counts silo base, above gold
        // and the mine's accrued gold.
        bool res = true;
        if (amount > 0) {
            if (currency == CurrencyType.Sapphires && !Cheats.IsInfSapphires) {
                res = sapphiresAmount >= amount;
            } else if (currency == CurrencyType.Gold && !Cheats.IsInfGold) {
                double goldAmount = this.siloGoldAmount + GetGoldMineGoldAmount();
                res = goldAmount >= amount;
            } else if (currency == CurrencyType.Dust && !Cheats.IsInfDust) {
                res = this._dust >= amount;
            }

            if (!res && OnNeedAddCurrency!=null && redirectToShop) {
                OnNeedAddCurrency();
            }
        }

        return res;
    }

    /// <summary>
    /// SyncGold later diffs server values against these fields; siloAmount already includes
    /// siloGoldAbove.
    /// </summary>
    public GoldSnapshot GetGoldSnapshot() {
        return new GoldSnapshot {
            mineTs = this.mineSnapshotTimeStamp,
            mineAmount = this.mineSnapshotAmount,
            siloAmount = this.siloGoldAmount,
            siloGoldAbove = this.SiloGoldAbove
        };
    }

    /// <summary>
    /// Takes gold from the mine first, then from above gold, then from the silo base. For example,
    /// with mine 30, above 20, base 100 and a spend of 60: the mine drops to 0 leaving 30; above 20
    /// - 30 clamps to 0, leaving 10 taken from base, which becomes 90. Nothing here stops the base
    /// going negative, so callers check CanSpendCurrency first. The sound plays even with infinite
    /// gold.
    /// </summary>
    public GoldSnapshot SpendGold(double howMuch) {
        if (!Cheats.IsInfGold) {
            DateTime currentTimestamp = ServerTime.Instance.Now();
            double mineGoldAmount = GetGoldMineGoldAmount();
            if (mineGoldAmount >= howMuch) {
                this.mineSnapshotAmount = mineGoldAmount  - howMuch;
            } else {
                howMuch -= mineGoldAmount;
                double afterSpend = Math.Max(0, this.SiloGoldAbove - howMuch);
                this.mineSnapshotAmount = 0;

                if (afterSpend == 0) {
                    howMuch -= this.SiloGoldAbove;
                    this.SiloGoldAbove = 0;
                    this.siloGoldAmount -= howMuch;
                } else {
                    this.SiloGoldAbove = afterSpend;
                }

            }
            // mineSnapshotAmount now holds the gold accrued up to now, so the timestamp moves too,
            // or those ticks would be counted again.
            this.mineSnapshotTimeStamp = currentTimestamp;
        }
        Singleton<SoundsController>.Instance.PlaySpendGold();
        return GetGoldSnapshot();
    }

    public void AddDust(int howMuch) {
        Dust = this._dust + howMuch;
    }

    /// <summary>
    /// There is no floor check, so dust can go below zero.
    /// </summary>
    public void SpendDust(int howMuch) {
        if (!Cheats.IsInfDust) {
            Dust = this._dust -  howMuch;
        }
    }

    public GoldSnapshot AddGold(int howMuch) {
        // Free space counts above gold, and the int cast drops any fraction. For example, capacity
        // 1000 with base 900 and above 50 leaves 50 free, so adding 80 adds 50 and the base
        // becomes 950.
        double freeSpace = this.goldSilo.capacity - this.siloGoldAmount;
        howMuch = Math.Min((int)freeSpace, howMuch);
        this.siloGoldAmount = this._siloGoldAmount + howMuch;
        return GetGoldSnapshot();
    }

    /// <summary>
    /// Adds only the difference between the server's values and the snapshot sent with the request,
    /// so local changes since then survive. For example, a snapshot mine amount of 40, a server
    /// amount of 35 and a current local amount of 50 give 45. The mine timestamp is shifted the
    /// same way.
    /// </summary>
    public void SyncGold(JsonObject data, GoldSnapshot snapshot) {
        if (data == null || snapshot == null) {
            return;
        }
        JsonObject mineSnapshot = data.Get<JsonObject>("goldMineSnapshot");
        if (mineSnapshot != null && mineSnapshot.ContainsKey("goldAmount")) {
            // Whenever goldAmount is present, a timestamp is expected beside it.
            DateTime time = GameHelper.ParseDateTime(mineSnapshot["timestamp"].ToString());
            double amount = mineSnapshot.Get<double>("goldAmount");
            this.mineSnapshotTimeStamp = this.mineSnapshotTimeStamp.Add(time.Subtract(snapshot.mineTs));
            this.mineSnapshotAmount += amount - snapshot.mineAmount;

        }

        JsonObject siloSnapshot = data.Get<JsonObject>("goldSiloSnapshot");
        if (siloSnapshot != null && siloSnapshot.ContainsKey("goldAmount")) {
            double amount = siloSnapshot.Get<double>("goldAmount");
            // The backing field takes the base change: the getter and the snapshot's siloAmount
            // both count above gold, which is synced on its own below.
            this.siloGoldAmount = this._siloGoldAmount + amount - (snapshot.siloAmount - snapshot.siloGoldAbove);
            double aboveGold = siloSnapshot.Get<double>("aboveGold");
            SiloGoldAbove += aboveGold - snapshot.siloGoldAbove;
        }
    }

    public void AddSapphires(int amount) {
        this.sapphiresAmount += amount;
    }

    public void SpendSapphires(int amount) {
        if (!Cheats.IsInfSapphires) {
            sapphiresAmount -= amount;
        }

        Singleton<SoundsController>.Instance.PlaySpendSapphires();
    }

    /// <summary>
    /// Overwrites rather than adds, taking the given amount as the actual balance.
    /// </summary>
    public void UpdateActualSapphires(int amount) {
        this.sapphiresAmount = amount;
    }

    /// <summary>
    /// On success this sets the level data, anchors the tick grid to character creation, and
    /// creates, retimes or cancels the upgrade job to match the server. It then overwrites the mine
    /// snapshot and reports true. On failure it reports false and the error handler returns false.
    /// </summary>
    public void ReloadGoldMineInfo(Action<bool> callbackResult) {
        NetworkManager.Instance.GetGoldMineInfo((response, code) => {
            JsonObject data = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            int levelNum = data.Get<int>("levelCounter");
            this.goldMine = GoldMineDataStorage.Instance.GetInfoByLevel(levelNum);

            mineStartTimeStamp = PlayerProfile.Instance.characterInfo.creationTime;

            this.mineUpgradeStartTs = GameHelper.ParseDateTimeOrNull(data["upgradeStartTimestamp"]);
            if (this.mineUpgradeStartTs != null) {
                DateTime ts = this.mineUpgradeStartTs.Value.Add(this.goldMine.upgradeTime);
                // An existing job is retimed rather than replaced, so its handlers and GameUpdater
                // registration carry over.
                if (mineUpgradeJob == null) {
                    mineUpgradeJob = new TimerJob(ts);
                    mineUpgradeJob.OnFinished += () => { EndGoldMineUpgrade();};
                    Singleton<GameUpdater>.Instance.AddTimer(mineUpgradeJob);
                } else {
                    mineUpgradeJob.UpdateFinishTime(ts);
                }
            } else if (mineUpgradeJob != null) {
                mineUpgradeJob.Cancel();
                mineUpgradeJob = null;
            }

            this.UpdateMine(data.Get<double>("goldSnapshotAmount"), GameHelper.ParseDateTime(data["goldSnapshotTimestamp"].ToString()));

            if (callbackResult != null) callbackResult(true);
        }, (data, code) => {
            if (callbackResult != null) callbackResult(false);
            return false;
        });
    }

    public void ReloadDustInfo(Action<bool> callbackResult) {
        NetworkManager.Instance.GetCurrentDust((response, code) => {
            var data = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);
            Dust = data.Get<double>("dust");

            if (callbackResult != null) callbackResult(true);
        }, (data, code) => {
            if (callbackResult != null) callbackResult(false);
            return false;
        });
    }

    /// <summary>
    /// Counts whole ticks between the snapshot and now on the grid anchored at mineStartTimeStamp,
    /// pays goldPerHour / 60 per tick floored, and caps the result at the mine's capacity. For
    /// example, with goldPerHour 90 and a snapshot of 10 taken 2.5 minutes after the origin (tick
    /// 2), reading at 7.2 minutes (tick 7) gives 5 * 1.5 = 7.5, floored to 7, for 17.
    /// </summary>
    public double GetGoldMineGoldAmount() {
        TimeSpan deltaMs = ServerTime.Instance.Now().Subtract(this.mineStartTimeStamp);
        double startTicks =  Math.Floor(this.mineSnapshotTimeStamp.Subtract(this.mineStartTimeStamp).TotalMilliseconds/ TICK_TIME_MS);
        double endTicks = Math.Floor(deltaMs.TotalMilliseconds / TICK_TIME_MS);
        double deltaTicks = endTicks - startTicks;
        return Math.Min(this.goldMine.capacity, this.mineSnapshotAmount + Math.Floor((deltaTicks) * (this.goldMine.goldPerHour / 60.0)));
    }

    /// <summary>
    /// Moves as much mine gold as the silo has room for, updating local state and showing the
    /// effect before the server replies. The snapshot is taken after the local move, so SyncGold
    /// applies only the server's correction.
    /// </summary>
    public void MoveMineGoldToSilo(UnityEngine.Vector3 fxPos) {
        double mineGold = GetGoldMineGoldAmount();
        double freeSpace = this.goldSilo.capacity - this.siloGoldAmount;
        if (mineGold > 0 && freeSpace > 0) {
            double moveAmount = Math.Min(mineGold, freeSpace);
            this.mineSnapshotAmount = mineGold - moveAmount;
            this.mineSnapshotTimeStamp = ServerTime.Instance.Now();
            AddGold((int)moveAmount);
            CurrencyFx.ShowGoldFx(fxPos, (int)moveAmount, null, null);
            GoldSnapshot snapshot = GetGoldSnapshot();
            NetworkManager.Instance.MoveMineGoldToSilo((response, code) => {
                Analytics.TrackGoldIncome("GoldMine", Convert.ToInt32(moveAmount));
                var data = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);
                SyncGold(data, snapshot);
            });
        }
    }

    /// <summary>
    /// Returns false if an upgrade is running or gold is short; the second check may raise
    /// OnNeedAddCurrency. Otherwise it spends the price and starts the timer from local time.
    /// </summary>
    public bool StartUpgradeGoldMine() {
        if (IsGoldMineOnUpgrade()) {
            return false;
        }
        if (!this.CanSpendCurrency(this.goldMine.upgradePrice, CurrencyType.Gold, true)) {
            return false;
        }
        GoldSnapshot snapshot = SpendGold(this.goldMine.upgradePrice);
        this.mineUpgradeStartTs = ServerTime.Instance.Now();
        DateTime finish = this.mineUpgradeStartTs.Value.Add(this.goldMine.upgradeTime);
        this.mineUpgradeJob = new TimerJob(finish);
        this.mineUpgradeJob.OnFinished += this.EndGoldMineUpgrade;
        if (OnGoldMineStartUpgrade != null) {
            OnGoldMineStartUpgrade();
        }
        Singleton<GameUpdater>.Instance.AddTimer(mineUpgradeJob);
        NetworkManager.Instance.UpgradeGoldMine((response, code) => {
            Analytics.TrackUpgradeBuilding("GoldMine", goldMine.upgradePrice);
            JsonObject data = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);

            // Shifts the job by the gap between the server's start time and the local one. For
            // example, a server start 3 s after the local start moves the finish 3 s later.
            if (this.mineUpgradeStartTs != null) {
                DateTime newStart = GameHelper.ParseDateTime(data["upgradeStartTimestamp"].ToString());
                TimeSpan delta = newStart.Subtract(this.mineUpgradeStartTs.Value);
                if (this.mineUpgradeJob != null) {
                    this.mineUpgradeJob.Add(delta);
                }
            }

            SyncGold(data, snapshot);
        });
        return true;
    }

    public void UpgradeGoldMineInstantly() {
        if (!IsGoldMineOnUpgrade()) {
            return;
        }
        TimeSpan upgradeEta = this.goldMine.upgradeTime;
        // The start is derived back from the job's finish, so any server shift applied in
        // StartUpgradeGoldMine counts toward the price.
        DateTime upgradeStart = this.mineUpgradeJob.finishTime.Subtract(upgradeEta);

        var price = CalculateInstantUpgradePrice(upgradeEta, upgradeStart,goldMine.instantUpgradePrice);
        if (!this.CanSpendCurrency(price, CurrencyType.Sapphires, true)) {
            return;
        }
        // The response is used only for analytics; the local state changes below regardless.
        NetworkManager.Instance.UpgradeGoldMineInstantly((response, code) => {
            Analytics.TrackInstantUpgradeBuilding(price);
        });
        if (this.mineUpgradeJob != null) {
            this.mineUpgradeJob.Cancel();
            this.mineUpgradeJob = null;
        }
        // The price is already rounded up by CalculateInstantUpgradePrice before this cast.
        SpendSapphires((int)price);
        // mineUpgradeStartTs stays set, so FinishGoldMineUpgrade is still needed to raise the
        // level.
        if (OnGoldMineEndUpgrade != null) {
            OnGoldMineEndUpgrade();
        }
    }

    public TimeSpan GetTimeToUpgradeGoldMine() {
        if (this.mineUpgradeJob == null) {
            return TimeSpan.Zero;
        }

        TimeSpan res;
        DateTime upgradeFinish = this.mineUpgradeJob.finishTime;
        // Clamps to zero once the finish time has passed, while the job is still set.
        if (upgradeFinish.CompareTo(ServerTime.Instance.Now()) > 0) {
            res = upgradeFinish.Subtract(ServerTime.Instance.Now());
        } else {
            res = TimeSpan.Zero;
        }

        return res;
    }

    public bool IsGoldMineOnUpgrade() {
        return this.mineUpgradeJob != null;
    }

    public bool IsGoldMineUpgraded() {
        // After the timer ends but before FinishGoldMineUpgrade, the start timestamp is still set,
        // so this stays false.
        return  this.mineUpgradeStartTs == null && !this.IsGoldMineOnUpgrade();
    }

    /// <summary>
    /// Called by the timer; returns early if the job was already cleared by an instant upgrade or
    /// Reset.
    /// </summary>
    private void EndGoldMineUpgrade() {
        if (!IsGoldMineOnUpgrade()) {
            return;
        }
        this.mineUpgradeJob = null;
        if (OnGoldMineEndUpgrade != null) {
            OnGoldMineEndUpgrade();
        }
    }

    /// <summary>
    /// Goes ahead whenever a start timestamp or job exists.
    /// </summary>
    public void FinishGoldMineUpgrade() {
        if (IsGoldMineUpgraded()) {
            return;
        }

        // Freezes the gold accrued at the old level's rate and capacity before the level changes;
        // otherwise past ticks would be recounted with the new level's values.
        this.UpdateMine(this.GetGoldMineGoldAmount(), ServerTime.Instance.Now());

        this.goldMine = GoldMineDataStorage.Instance.GetInfoByLevel(this.goldMine.levelNum + 1);
        this.mineUpgradeStartTs = null;

        GoldSnapshot snapshot = GetGoldSnapshot();
        NetworkManager.Instance.FinishUpgradeGoldMine((response, code) => {
            var data = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);
            SyncGold(data, snapshot);
        });
        if (OnGoldMineFinishUpgrade != null) {
            OnGoldMineFinishUpgrade();
        }

        // Reads goldMine after the level increment, so the reward comes from the new level's data.
        PlayerProfile.Instance.AddExperience(this.goldMine.experienceReward);
    }

    private void UpdateMine(double amount, DateTime timestamp) {
        this.mineSnapshotAmount = amount;
        this.mineSnapshotTimeStamp = timestamp;
    }

    /// <summary>
    /// Mirrors ReloadGoldMineInfo for the silo, then overwrites base and above gold from the
    /// server. Each setter raises OnGoldSiloAmountChanged, so two events fire.
    /// </summary>
    public void ReloadGoldSiloInfo(Action<bool> callbackResult) {
        NetworkManager.Instance.GetGoldSiloInfo((response, code) => {
            JsonObject data = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            int levelNum = data.Get<int>("levelCounter");
            this.goldSilo = GoldSiloDataStorage.Instance.GetInfoByLevel(levelNum);

            this.siloUpgradeStartTs = GameHelper.ParseDateTimeOrNull(data["upgradeStartTimestamp"]);
            if (this.siloUpgradeStartTs != null) {
                DateTime ts = this.siloUpgradeStartTs.Value.Add(goldSilo.upgradeTime);
                if (siloUpgradeJob == null) {
                    siloUpgradeJob = new TimerJob(ts);
                    siloUpgradeJob.OnFinished += () => {
                        EndGoldSiloUpgrade();
                    };
                    Singleton<GameUpdater>.Instance.AddTimer(siloUpgradeJob);
                } else {
                    siloUpgradeJob.UpdateFinishTime(ts);
                }
            } else if (siloUpgradeJob != null) {
                siloUpgradeJob.Cancel();
                siloUpgradeJob = null;
            }

            this.siloGoldAmount = data.Get<double>("goldSnapshotAmount");
            this.SiloGoldAbove = data.Get<double>("aboveGold");

            if (callbackResult != null) callbackResult(true);
        }, (data, code) => {
            if (callbackResult != null) callbackResult(false);
            return false;
        });
    }

    public bool HasSiloFreeSpace() {
        // Counts above gold as occupying space.
        return this.goldSilo.capacity > this.siloGoldAmount;
    }

    /// <summary>
    /// Same flow as StartUpgradeGoldMine, including the shift of the job to the server's start
    /// time.
    /// </summary>
    public bool StartUpgradeGoldSilo() {
        if (IsGoldSiloOnUpgrade()) {
            return false;
        }
        if (!this.CanSpendCurrency(this.goldSilo.upgradePrice, CurrencyType.Gold, true)) {
            return false;
        }
        GoldSnapshot snapshot = SpendGold(this.goldSilo.upgradePrice);
        this.siloUpgradeStartTs = ServerTime.Instance.Now();
        DateTime finish = this.siloUpgradeStartTs.Value.Add(this.goldSilo.upgradeTime);
        this.siloUpgradeJob = new TimerJob(finish);
        this.siloUpgradeJob.OnFinished += () => {
            EndGoldSiloUpgrade();
        };
        if (OnGoldSiloStartUpgrade != null) {
            OnGoldSiloStartUpgrade();
        }
        Singleton<GameUpdater>.Instance.AddTimer(siloUpgradeJob);
        NetworkManager.Instance.UpgradeGoldSilo((response, code) => {
            Analytics.TrackUpgradeBuilding("GoldSilo", goldSilo.upgradePrice);
            JsonObject data = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);

            if (this.siloUpgradeStartTs != null) {
                DateTime newStart = GameHelper.ParseDateTime(data["upgradeStartTimestamp"].ToString());
                TimeSpan delta = newStart.Subtract(this.siloUpgradeStartTs.Value);
                if (this.siloUpgradeJob != null) {
                    this.siloUpgradeJob.Add(delta);
                }
            }

            SyncGold(data, snapshot);
        });
        return true;
    }

    public TimeSpan GetTimeToUpgradeGoldSilo() {
        if (!IsGoldSiloOnUpgrade()) {
            return TimeSpan.Zero;
        }
        TimeSpan res;
        DateTime upgradeFinish = this.siloUpgradeJob.finishTime;
        if (upgradeFinish.CompareTo(ServerTime.Instance.Now()) > 0) {
            res = upgradeFinish.Subtract(ServerTime.Instance.Now());
        } else {
            res = TimeSpan.Zero;
        }
        return res;
    }

    public bool IsGoldSiloOnUpgrade() {
        return this.siloUpgradeJob != null;
    }

    public bool IsGoldSiloUpgraded() {
        // False between the timer ending and FinishGoldSiloUpgrade, since the start timestamp is
        // still set.
        return  this.siloUpgradeStartTs == null && this.siloUpgradeJob == null;
    }

    private void EndGoldSiloUpgrade() {
        if (!IsGoldSiloOnUpgrade()) {
            return;
        }
        this.siloUpgradeJob = null;
        if (OnGoldSiloEndUpgrade != null) {
            OnGoldSiloEndUpgrade();
        }
    }

    /// <summary>
    /// Unlike the mine, the server call takes no callback here, so no SyncGold follows. The
    /// experience reward comes from the new level's data.
    /// </summary>
    public void FinishGoldSiloUpgrade() {
        if (IsGoldSiloUpgraded()) {
            return;
        }
        NetworkManager.Instance.FinishUpgradeGoldSilo();
        this.goldSilo = GoldSiloDataStorage.Instance.GetInfoByLevel(this.goldSilo.levelNum + 1);
        this.siloUpgradeStartTs = null;
        if (OnGoldSiloFinishUpgrade != null) {
            OnGoldSiloFinishUpgrade();
        }

        PlayerProfile.Instance.AddExperience(this.goldSilo.experienceReward);
    }

    public void UpgradeGoldSiloInstantly() {
        if (!IsGoldSiloOnUpgrade()) {
            return;
        }
        TimeSpan upgradeEta = this.goldSilo.upgradeTime;
        // Derived from the job's finish, as in UpgradeGoldMineInstantly.
        DateTime upgradeStart = this.siloUpgradeJob.finishTime.Subtract(upgradeEta);
        var price = CalculateInstantUpgradePrice(upgradeEta, upgradeStart, goldSilo.instantUpgradePrice);
        if (!this.CanSpendCurrency(price, CurrencyType.Sapphires, true)) {
            return;
        }
        NetworkManager.Instance.UpgradeGoldSiloInstantly((response, code) => {
            Analytics.TrackInstantUpgradeBuilding(price);
        });
        if (this.siloUpgradeJob != null) {
            this.siloUpgradeJob.Cancel();
            this.siloUpgradeJob = null;
        }
        SpendSapphires((int)price);
        if (OnGoldSiloEndUpgrade != null) {
            OnGoldSiloEndUpgrade();
        }
    }

    /// <summary>
    /// Overwrites from a server payload, and keys that are absent or null leave their value as it
    /// is. The siloGoldAmount setter writes only the base.
    /// </summary>
    public void UpdateSilo(JsonObject data) {
        if (data == null) {
            return;
        }
        if (data.ContainsKey("goldAmount") && data["goldAmount"] != null) {
            this.siloGoldAmount = data.Get<double>("goldAmount");
        }
        if (data.ContainsKey("aboveGold") && data["aboveGold"] != null) {
            this.SiloGoldAbove = data.Get<double>("aboveGold");
        }
    }

    /// <summary>
    /// Whenever goldAmount is present, a timestamp key is expected beside it.
    /// </summary>
    public void UpdateMine(JsonObject data) {
        if (data == null) {
            return;
        }
        if (data.ContainsKey("goldAmount") && data["goldAmount"] != null) {
            this.UpdateMine(data.Get<double>("goldAmount"), GameHelper.ParseDateTime(data["timestamp"].ToString()));
        }
    }

    #endregion
}
