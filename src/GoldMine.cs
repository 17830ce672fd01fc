/*
 * Shows the gold mine building in the camp: the fill bar of mined gold, the upgrade timer and the
 * sprite for each level. It reads state from PlayerCurrencyManager.Instance and listens to its
 * static gold mine events while enabled. A realtime coroutine refreshes the bar once per second
 * until the bar is full, and amount-change events restart it. A second coroutine ticks the upgrade
 * countdown while an upgrade runs. Clicks collect gold into the silo, open the building panel or
 * start the gold mine tutorial.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GoldMine : CampBuilding
{
	public ProgressBar bar;
	public CampBuildingPanel dialog;
    public CampBuildingTimer upgradeTimer;
    public SpriteRenderer sprite;
	private AudioSource audioSource;

	private Coroutine upgradeCoroutine;
	private Coroutine mineCoroutine;

	public delegate void GoldAmountChanged ();
	public static event GoldAmountChanged OnGoldAmountChangedEvent;

    protected override void OnAwake()
    {
		base.OnAwake ();
		audioSource = GetComponent<AudioSource>();
    }

    /// <summary>
    /// In offline mode all setup is skipped. The bar spans 0 to the current level's capacity. The
    /// timer is shown while an upgrade runs, and also when IsGoldMineUpgraded is false; in that
    /// case ShowUpgradeTimer shows the finished state at once.
    /// </summary>
    protected override void OnStart()
	{
        if (GameConfig.IsOfflineModeEnabled)
        {
            return;
        }

		GoldMineLevelData data = PlayerCurrencyManager.Instance.goldMine;
		bar.InitValues (data.capacity, 0);
        UpdateSprite();
		mineCoroutine = StartCoroutine (DoMineUpdate ());
		if(PlayerCurrencyManager.Instance.IsGoldMineOnUpgrade() || !PlayerCurrencyManager.Instance.IsGoldMineUpgraded())
		{
			ShowUpgradeTimer();
		}
		else
		{
			upgradeTimer.gameObject.SetActive (false);
		}

		ShowFlag ();
	}

	protected override void OnEnabled()
	{
		// Each subscription is undone in OnDisabled, so a disabled mine receives no static events.
		PlayerCurrencyManager.OnGoldMineAmountChanged += OnGoldMineAmountChanged;
		PlayerCurrencyManager.OnGoldMineStartUpgrade += OnUpgradeStarted;
		PlayerCurrencyManager.OnGoldMineEndUpgrade += OnUpgradeEnded;
        PlayerCurrencyManager.OnGoldMineFinishUpgrade += OnUpgradeFinished;
	}

	protected override void OnDisabled()
	{
		PlayerCurrencyManager.OnGoldMineAmountChanged -= OnGoldMineAmountChanged;
		PlayerCurrencyManager.OnGoldMineStartUpgrade -= OnUpgradeStarted;
		PlayerCurrencyManager.OnGoldMineEndUpgrade -= OnUpgradeEnded;
        PlayerCurrencyManager.OnGoldMineFinishUpgrade -= OnUpgradeFinished;
    }

	protected override void OnTouchUp()
	{
		double value = PlayerCurrencyManager.Instance.GetGoldMineGoldAmount();
		bool freeSpace = PlayerCurrencyManager.Instance.HasSiloFreeSpace();
        // In the upgrading tutorial group a click always opens the dialog. Otherwise gold is
        // collected only if there is gold and the silo has space. Even then, a pending gold mine
        // tutorial is shown instead of collecting. An empty mine or a full silo opens the dialog,
        // and a full silo also shows the silo-full text.
        if (TutorialManager.Instance.activeTutorialGroup == TutorialGroup.upgrading)
        {
            dialog.Show(PlayerCurrencyManager.Instance.goldMine);
        }
        else
        if (value > 0 && freeSpace)
        {
            if (GameConfig.IsTutorialEnabled && !TutorialManager.Instance.IsTutorialActive()
                && !TutorialManager.Instance.IsTutorGoldMineCompleted())
            {
                TutorialManager.Instance.TryShowGoldMineTutor();
            }
            else
            {
                PlayerCurrencyManager.Instance.MoveMineGoldToSilo(gameObject.transform.position);
            }
        }
        else
		{
			dialog.Show(PlayerCurrencyManager.Instance.goldMine);
			if (!freeSpace) {
                dialog.MoveGoldsiloFullText();
			}
		}
	}

	IEnumerator DoMineUpdate()
	{
		while (true) {
			UpdateGoldMine ();
			// Stops polling once the bar is full. Clearing mineCoroutine lets
			// OnGoldMineAmountChanged start a new loop.
			if (bar.Value == bar.MaxValue) {
				mineCoroutine = null;
				yield break;
			}
			yield return new WaitForSecondsRealtime (1);
		}
	}

	private void UpdateGoldMine()
	{
		double value = PlayerCurrencyManager.Instance.GetGoldMineGoldAmount();
		// The bar is hidden when there is no gold. The event is raised on every refresh, even when
		// the amount is unchanged.
		if (value > 0) {
			bar.gameObject.SetActive (true);
			bar.UpdateValue (value);
		} else {
			bar.gameObject.SetActive (false);
			bar.UpdateValue (0);
		}

		if (OnGoldAmountChangedEvent != null) {
			OnGoldAmountChangedEvent ();
		}
	}

	private void OnGoldMineAmountChanged()
	{
		// Starts a loop only if none is running; otherwise it refreshes right away, so two loops
		// never run at once.
		if (mineCoroutine == null) {
			mineCoroutine = StartCoroutine (DoMineUpdate ());
		} else {
			UpdateGoldMine ();
		}
	}

	private void ShowUpgradeTimer()
	{
        upgradeTimer.gameObject.SetActive(true);
        // With no upgrade running, the timer goes straight to the finished state.
        if (PlayerCurrencyManager.Instance.IsGoldMineOnUpgrade()) {
			upgradeCoroutine = StartCoroutine (DoMineUpgrade ());
		} else {
			OnUpgradeEnded ();
		}
	}

	private void OnUpgradeStarted()
	{
        audioSource.clip = SoundsConfig.Instance.buildingUpgradeStarted;
        audioSource.Play();

        ShowUpgradeTimer ();
	}

	/// <summary>
	/// Stops the countdown and shows the finished state: full bar, particles, an empty label and
	/// the end sound.
	/// </summary>
	private void OnUpgradeEnded()
	{
		if (upgradeCoroutine != null) {
			StopCoroutine (upgradeCoroutine);
			upgradeCoroutine = null;
		}
		upgradeTimer.progressBar.UpdateValue (1);
        upgradeTimer.particles.SetActive(true);
		upgradeTimer.timerLabel.text = string.Empty;
		audioSource.clip = SoundsConfig.Instance.buildingUpgradeEnded;
		audioSource.Play ();
    }

    /// <summary>
    /// Runs on OnGoldMineFinishUpgrade, and base raises OnBuildingUpgraded first. The level data is
    /// then read again: new sprite, experience reward effect and the bar maximum raised to the new
    /// capacity.
    /// </summary>
    protected override void OnUpgradeFinished()
    {
        base.OnUpgradeFinished();
        if (upgradeCoroutine != null)
        {
            StopCoroutine(upgradeCoroutine);
            upgradeCoroutine = null;
        }

        UpdateSprite();

        upgradeTimer.gameObject.SetActive(false);
        GoldMineLevelData data = PlayerCurrencyManager.Instance.goldMine;
        CurrencyFx.ShowExpFx(transform.position, data.experienceReward);
        bar.UpdateMaxValue(data.capacity);
        UpdateGoldMine();
    }

    IEnumerator DoMineUpgrade()
	{
		upgradeTimer.progressBar.InitValues (1, 0);
		while (PlayerCurrencyManager.Instance.IsGoldMineOnUpgrade()) {
			var dt = PlayerCurrencyManager.Instance.GetTimeToUpgradeGoldMine();
			upgradeTimer.timerLabel.text = GameHelper.TimeSpanToString (dt, ":");
			// Progress is the elapsed fraction: with a 10-minute upgradeTime and 4 minutes left, 1
			// - 4/10 = 0.6. The loop ends by itself once the manager reports no upgrade.
			upgradeTimer.progressBar.UpdateValue (1 - dt.TotalMilliseconds / PlayerCurrencyManager.Instance.goldMine.upgradeTime.TotalMilliseconds);
			yield return new WaitForSecondsRealtime (1);
		}
	}

	private void UpdateSprite()
	{
		int index = PlayerCurrencyManager.Instance.goldMine.levelNum;
		string path = GameHelper.GetPathMineSprite(index);
		sprite.sprite = Resources.Load<Sprite>(path);
		// levelNum is 1-based here: level 1 uses flagPositions[0].
		flag.localPosition = flagPositions[index - 1];
	}
}
