/*
 * Shows the upgrade dialog for one of four camp buildings: gold mine, gold silo, master card or
 * workshop. Which Show overload is called decides the building, and it is stored in type, which
 * the button handler, the timer coroutine, the open sound and the reload handlers all branch on.
 * Each Update method looks up the next level in that building's data storage, picks either the
 * two-level layout or the max-level layout, and sets the button to upgrade, accelerate or
 * complete. While an upgrade runs, a coroutine refreshes the countdown and the sapphire price
 * every second, and events subscribed only while the panel is shown re-run the matching Update.
 */
using System;
using System.Collections;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CampBuildingPanel : BasePanel
{
	public TMP_Text upgradeTimeLabel;

	public CampBuildingPreview currentLevel;

	public CampBuildingPreview nextLevel;

	public CampBuildingPreview maxLevel;

	/// <summary>
	/// Holds the current and next level previews side by side; it is shown only while a next level
	/// exists.
	/// </summary>
	public GameObject twoLevelsGroup;

	/// <summary>
	/// Holds the single maxLevel preview, shown in place of twoLevelsGroup once no next level
	/// exists.
	/// </summary>
	public GameObject maxLevelGroup;

	public UIButton button;

	public GameObject timerInfo;

	/// <summary>
	/// Shown in place of the button, timer and reward when the player's level is too low to start
	/// the next upgrade.
	/// </summary>
	public TMP_Text levelLockLabel;

	public GameObject upgradeExpRewardGroup;

	public TMP_Text upgradeExpReward;

	public AudioClip goldmineSound;

	public AudioClip goldsiloSound;

	public TMP_Text goldsiloFullText;

	/// <summary>
	/// Local position that OnHide puts the storage-full text back to, so that it starts from the
	/// same spot when the panel is next opened.
	/// </summary>
	private Vector3 _goldsiloFullTextPosition = new Vector3(0f, 125f, 0f);

	/// <summary>
	/// Built once in Awake and kept alive, so MoveGoldsiloFullText can restart it any number of
	/// times.
	/// </summary>
	private Sequence _textMoveAnimation;

	/// <summary>
	/// How far up the storage-full text rises and over how many seconds.
	/// </summary>
	private const float _textMoveDistance = 220f;

	private const float _textMoveDuration = 1.5f;

	/// <summary>
	/// Building the panel currently shows; set by the Show overloads before anything else reads it.
	/// </summary>
	private BuildingUIType type;

	/// <summary>
	/// Handle of the running countdown coroutine, if any; every Update method stops it first, so at
	/// most one countdown writes to the labels.
	/// </summary>
	private Coroutine upgradeCoroutine;

	/// <summary>
	/// Switches between the two-level and max-level layouts; the action button is visible only in
	/// the two-level mode.
	/// </summary>
	private void ShowBase(PanelMode mode)
	{
		twoLevelsGroup.SetActive(mode == PanelMode.TwoLevels);
		maxLevelGroup.SetActive(mode == PanelMode.MaxLevel);
		button.gameObject.SetActive(mode == PanelMode.TwoLevels);
	}

	/// <summary>
	/// Picks the clip from type, so the building-specific sound plays only if type was assigned
	/// before this runs; any other building gets the generic dialog sound.
	/// </summary>
	protected override void PlayOpenSound()
	{
		if (audioSource != null)
		{
			if (type == BuildingUIType.GoldMine)
			{
				audioSource.clip = goldmineSound;
			}
			else if (type == BuildingUIType.GoldSilo)
			{
				audioSource.clip = goldsiloSound;
			}
			else
			{
				audioSource.clip = SoundsConfig.Instance.uiOpenDialog;
			}
			audioSource.Play();
		}
	}

	/// <summary>
	/// The rise target is the text's anchored Y at Awake plus _textMoveDistance, fixed once; e.g. a
	/// starting Y of 125 rises to 345 over 1.5 seconds. The text hides itself when the sequence
	/// completes.
	/// </summary>
	private void Awake()
	{
		_textMoveAnimation = DOTween.Sequence();
		_textMoveAnimation.Append(goldsiloFullText.rectTransform.DOAnchorPosY(goldsiloFullText.rectTransform.anchoredPosition.y + _textMoveDistance, _textMoveDuration));
		_textMoveAnimation.SetAutoKill(false);
		_textMoveAnimation.OnComplete(delegate
		{
			goldsiloFullText.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Each subscription here has a matching removal in OnHide; the pairing keeps a hidden panel
	/// from redrawing on later events and keeps repeated shows from adding the same handler twice.
	/// </summary>
	protected override void OnShow()
	{
		base.OnShow();
		PlayerCurrencyManager.OnGoldMineEndUpgrade += ReloadGoldMineInfo;
		PlayerCurrencyManager.OnGoldSiloEndUpgrade += ReloadGoldSiloInfo;
		MasterCard.OnEndUpgrade += ReloadMasterCardInfo;
		Workshop.OnEndUpgrade += ReloadWorkshopInfo;
		PlayerProfile.OnNewLevel += OnNewPlayerLevel;
	}

	/// <summary>
	/// Besides unsubscribing, this hides the storage-full text and resets its position, so a
	/// message that was cut off mid-rise does not show up on the next open.
	/// </summary>
	protected override void OnHide()
	{
		base.OnHide();
		PlayerCurrencyManager.OnGoldMineEndUpgrade -= ReloadGoldMineInfo;
		PlayerCurrencyManager.OnGoldSiloEndUpgrade -= ReloadGoldSiloInfo;
		MasterCard.OnEndUpgrade -= ReloadMasterCardInfo;
		Workshop.OnEndUpgrade -= ReloadWorkshopInfo;
		PlayerProfile.OnNewLevel -= OnNewPlayerLevel;
		goldsiloFullText.transform.localPosition = _goldsiloFullTextPosition;
		goldsiloFullText.gameObject.SetActive(false);
	}

	/// <summary>
	/// Each building goes through the same three states. During an upgrade the click pays to finish
	/// it at once and the panel stays open. If the building is ready to upgrade, the click starts
	/// the upgrade and closes the panel only if StartUpgrade returns true. Otherwise the finished
	/// upgrade is collected and the panel closes.
	/// </summary>
	public void OnButtonClick()
	{
		switch (type)
		{
		case BuildingUIType.GoldMine:
			if (PlayerCurrencyManager.Instance.IsGoldMineOnUpgrade())
			{
				PlayerCurrencyManager.Instance.UpgradeGoldMineInstantly();
			}
			else if (PlayerCurrencyManager.Instance.IsGoldMineUpgraded())
			{
				if (PlayerCurrencyManager.Instance.StartUpgradeGoldMine())
				{
					// Only the gold mine path clears the active tutorial, and only when the
					// upgrading tutorial group is the one running.
					if (TutorialManager.Instance.activeTutorialGroup == TutorialGroup.upgrading)
					{
						TutorialManager.Instance.SaveActiveTutorial(null);
					}
					Hide();
				}
			}
			else
			{
				PlayerCurrencyManager.Instance.FinishGoldMineUpgrade();
				Hide();
			}
			break;
		case BuildingUIType.GoldSilo:
			if (PlayerCurrencyManager.Instance.IsGoldSiloOnUpgrade())
			{
				PlayerCurrencyManager.Instance.UpgradeGoldSiloInstantly();
			}
			else if (PlayerCurrencyManager.Instance.IsGoldSiloUpgraded())
			{
				if (PlayerCurrencyManager.Instance.StartUpgradeGoldSilo())
				{
					Hide();
				}
			}
			else
			{
				PlayerCurrencyManager.Instance.FinishGoldSiloUpgrade();
				Hide();
			}
			break;
		case BuildingUIType.MasterCard:
			if (MasterCard.Instance.IsOnUpgrade())
			{
				MasterCard.Instance.UpgradeInstantly();
			}
			else if (MasterCard.Instance.IsUpgraded())
			{
				if (MasterCard.Instance.StartUpgrade())
				{
					Hide();
				}
			}
			else
			{
				MasterCard.Instance.FinishUpgrade();
				Hide();
			}
			break;
		case BuildingUIType.Workshop:
			if (Workshop.Instance.IsOnUpgrade())
			{
				Workshop.Instance.UpgradeInstantly();
			}
			else if (Workshop.Instance.IsUpgraded())
			{
				if (Workshop.Instance.StartUpgrade())
				{
					Hide();
				}
			}
			else
			{
				Workshop.Instance.FinishUpgrade();
				Hide();
			}
			break;
		}
	}

	/// <summary>
	/// Ticks once per real-time second (WaitForSecondsRealtime ignores Time.timeScale) until the
	/// building stops upgrading, then ends by itself. On each tick it rewrites the remaining time
	/// and recomputes the instant-finish price in sapphires.
	/// </summary>
	private IEnumerator DoShowUpgradeTimer()
	{
		switch (type)
		{
		case BuildingUIType.GoldMine:
			while (PlayerCurrencyManager.Instance.IsGoldMineOnUpgrade())
			{
				TimeSpan dt = PlayerCurrencyManager.Instance.GetTimeToUpgradeGoldMine();
				upgradeTimeLabel.text = GameHelper.TimeSpanToString(dt, ":");
				GoldMineLevelData levelInfo = PlayerCurrencyManager.Instance.goldMine;
				TimeSpan eta = levelInfo.upgradeTime;
				// The upgrade's start is worked back from the finish time: a job finishing at
				// 18:00 with a 2-hour upgradeTime is taken to have started at 16:00, and that
				// start feeds the price calculation.
				DateTime start = PlayerCurrencyManager.Instance.mineUpgradeJob.finishTime.Subtract(eta);
				double price = PlayerCurrencyManager.CalculateInstantUpgradePrice(eta, start, levelInfo.instantUpgradePrice);
				button.SetPrice(price, CurrencyType.Sapphires, true);
				yield return new WaitForSecondsRealtime(1f);
			}
			break;
		case BuildingUIType.GoldSilo:
			while (PlayerCurrencyManager.Instance.IsGoldSiloOnUpgrade())
			{
				TimeSpan dt = PlayerCurrencyManager.Instance.GetTimeToUpgradeGoldSilo();
				upgradeTimeLabel.text = GameHelper.TimeSpanToString(dt, ":");
				GoldSiloLevelData levelInfo = PlayerCurrencyManager.Instance.goldSilo;
				TimeSpan eta = levelInfo.upgradeTime;
				DateTime start = PlayerCurrencyManager.Instance.siloUpgradeJob.finishTime.Subtract(eta);
				double price = PlayerCurrencyManager.CalculateInstantUpgradePrice(eta, start, levelInfo.instantUpgradePrice);
				button.SetPrice(price, CurrencyType.Sapphires, true);
				yield return new WaitForSecondsRealtime(1f);
			}
			break;
		case BuildingUIType.MasterCard:
			while (MasterCard.Instance.IsOnUpgrade())
			{
				TimeSpan dt = MasterCard.Instance.GetTimeToUpgrade();
				upgradeTimeLabel.text = GameHelper.TimeSpanToString(dt, ":");
				MasterCardLevelData levelInfo = MasterCard.Instance.levelInfo;
				TimeSpan eta = levelInfo.upgradeTime;
				DateTime start = MasterCard.Instance.upgradeJob.finishTime.Subtract(eta);
				double price = PlayerCurrencyManager.CalculateInstantUpgradePrice(eta, start, levelInfo.instantUpgradePrice);
				button.SetPrice(price, CurrencyType.Sapphires, true);
				yield return new WaitForSecondsRealtime(1f);
			}
			break;
		case BuildingUIType.Workshop:
			while (Workshop.Instance.IsOnUpgrade())
			{
				TimeSpan dt = Workshop.Instance.GetTimeToUpgrade();
				upgradeTimeLabel.text = GameHelper.TimeSpanToString(dt, ":");
				WorkshopLevelData levelInfo = Workshop.Instance.levelInfo;
				TimeSpan eta = levelInfo.upgradeTime;
				DateTime start = Workshop.Instance.upgradeJob.finishTime.Subtract(eta);
				double price = PlayerCurrencyManager.CalculateInstantUpgradePrice(eta, start, levelInfo.instantUpgradePrice);
				button.SetPrice(price, CurrencyType.Sapphires, true);
				yield return new WaitForSecondsRealtime(1f);
			}
			break;
		}
	}

	/// <summary>
	/// Calls all four reloads, but each one checks type, so only the shown building is redrawn, for
	/// example to lift the level lock after the player levels up.
	/// </summary>
	private void OnNewPlayerLevel(int level)
	{
		ReloadGoldMineInfo();
		ReloadGoldSiloInfo();
		ReloadMasterCardInfo();
		ReloadWorkshopInfo();
	}

	/// <summary>
	/// type is set before Show() so that the open sound and the reload handlers see this building.
	/// The storage-full text gets its localized string here, before MoveGoldsiloFullText can
	/// display it.
	/// </summary>
	public void Show(GoldMineLevelData data)
	{
		type = BuildingUIType.GoldMine;
		Show();
		SetTitleLabel(ScriptLocalization.Get("titleGoldMine"));
		goldsiloFullText.text = ScriptLocalization.Get("goldSiloFull");
		UpdateGoldMineInfo(data);
	}

	/// <summary>
	/// Makes the text visible and plays the rise again from its start; the sequence's OnComplete
	/// hides it again.
	/// </summary>
	public void MoveGoldsiloFullText()
	{
		goldsiloFullText.gameObject.SetActive(true);
		_textMoveAnimation.Restart(includeDelay: true);
	}

	/// <summary>
	/// Handler for the gold mine upgrade-end event and for player level-ups; it rereads the live
	/// gold mine data rather than the data first passed to Show.
	/// </summary>
	public void ReloadGoldMineInfo()
	{
		if (type == BuildingUIType.GoldMine)
		{
			UpdateGoldMineInfo(PlayerCurrencyManager.Instance.goldMine);
		}
	}

	/// <summary>
	/// A null lookup for levelNum + 1 means the mine is at its top level and gets the max-level
	/// layout. Otherwise both levels are filled in and the button state comes from the upgrade
	/// status. For example, current 100 gold per hour and 500 capacity against next 150 and 800
	/// shows bonuses of +50 and +300; the F0 format drops any decimals.
	/// </summary>
	private void UpdateGoldMineInfo(GoldMineLevelData data)
	{
		if (upgradeCoroutine != null)
		{
			StopCoroutine(upgradeCoroutine);
			upgradeCoroutine = null;
		}
		GoldMineLevelData infoByLevel = GoldMineDataStorage.Instance.GetInfoByLevel(data.levelNum + 1);
		if (infoByLevel != null)
		{
			ShowBase(PanelMode.TwoLevels);
			currentLevel.ShowStatsLabels(onlyInfo: false, bonusInfo: false);
			nextLevel.ShowStatsLabels(onlyInfo: false, bonusInfo: true);
			currentLevel.levelLabel.text = string.Format(ScriptLocalization.Get("labelLevel"), data.levelNum);
			currentLevel.statsNames.text = $"{ScriptLocalization.Get("labelGoldPerHour")}\n{ScriptLocalization.Get("labelCapacity")}";
			currentLevel.statsValues.text = $"{data.goldPerHour:F0}\n{data.capacity:F0}";
			currentLevel.UpdateImage(GameHelper.GetPathMineSprite(data.levelNum));
			nextLevel.levelLabel.text = string.Format(ScriptLocalization.Get("labelLevel"), infoByLevel.levelNum);
			nextLevel.statsNames.text = $"{ScriptLocalization.Get("labelGoldPerHour")}\n{ScriptLocalization.Get("labelCapacity")}";
			nextLevel.statsValues.text = $"{infoByLevel.goldPerHour:F0}\n{infoByLevel.capacity:F0}";
			nextLevel.statsBonuses.text = $"+{infoByLevel.goldPerHour - data.goldPerHour:F0}\n+{infoByLevel.capacity - data.capacity:F0}";
			nextLevel.UpdateImage(GameHelper.GetPathMineSprite(infoByLevel.levelNum));
			upgradeExpRewardGroup.SetActive(value: true);
			upgradeExpReward.text = infoByLevel.experienceReward.ToString();
			timerInfo.SetActive(value: true);
			levelLockLabel.gameObject.SetActive(value: false);
			button.SetMode(UIButtonMode.LabelPrice);
			if (PlayerCurrencyManager.Instance.IsGoldMineOnUpgrade())
			{
				upgradeCoroutine = StartCoroutine(DoShowUpgradeTimer());
				button.SetLabelText(ScriptLocalization.Get("buttonAccelerate"));
			}
			else if (PlayerCurrencyManager.Instance.IsGoldMineUpgraded())
			{
				// If the player's level does not allow the next upgrade, the button, timer and
				// reward are hidden, and the lock label names the player level one above the
				// current one.
				if (PlayerProfile.Instance.HasLevelForUpgradeBuilding(data.levelNum))
				{
					upgradeTimeLabel.text = GameHelper.TimeSpanToString(data.upgradeTime, ":");
					button.SetLabelText(ScriptLocalization.Get("buttonUpgrade"));
					button.SetPrice(data.upgradePrice, CurrencyType.Gold, true);
				}
				else
				{
					button.gameObject.SetActive(value: false);
					timerInfo.SetActive(value: false);
					upgradeExpRewardGroup.SetActive(value: false);
					levelLockLabel.gameObject.SetActive(value: true);
					levelLockLabel.text = string.Format(ScriptLocalization.Get("needLevel_Player"), PlayerProfile.Instance.Level + 1);
				}
			}
			else
			{
				// Neither upgrading nor ready to upgrade is treated as a finished upgrade waiting
				// to be collected: the button shows only a label with no price, and the timer
				// reads zero.
				button.SetMode(UIButtonMode.Label);
				button.SetLabelText(ScriptLocalization.Get("buttonComplete"));
				upgradeTimeLabel.text = GameHelper.TimeSpanToString(TimeSpan.Zero, ":");
			}
		}
		else
		{
			ShowBase(PanelMode.MaxLevel);
			maxLevel.ShowStatsLabels(onlyInfo: false, bonusInfo: false);
			maxLevel.levelLabel.text = ScriptLocalization.Get("maxLevelLabel");
			maxLevel.statsNames.text = $"{ScriptLocalization.Get("labelGoldPerHour")}\n{ScriptLocalization.Get("labelCapacity")}";
			maxLevel.statsValues.text = $"{data.goldPerHour:F0}\n{data.capacity:F0}";
			maxLevel.UpdateImage(GameHelper.GetPathMineSprite(data.levelNum));
			upgradeExpRewardGroup.SetActive(value: false);
		}
	}

	public void Show(GoldSiloLevelData data)
	{
		type = BuildingUIType.GoldSilo;
		Show();
		SetTitleLabel(ScriptLocalization.Get("titleGoldSilo"));
		UpdateGoldSiloInfo(data);
	}

	/// <summary>
	/// Same flow as UpdateGoldMineInfo, but the silo shows only capacity and always uses the full
	/// silo sprite.
	/// </summary>
	private void UpdateGoldSiloInfo(GoldSiloLevelData data)
	{
		if (upgradeCoroutine != null)
		{
			StopCoroutine(upgradeCoroutine);
			upgradeCoroutine = null;
		}
		GoldSiloLevelData infoByLevel = GoldSiloDataStorage.Instance.GetInfoByLevel(data.levelNum + 1);
		bool hasNextLevel = infoByLevel != null;
		twoLevelsGroup.SetActive(hasNextLevel);
		maxLevelGroup.SetActive(!hasNextLevel);
		button.gameObject.SetActive(hasNextLevel);
		button.SetMode(UIButtonMode.LabelPrice);
		if (hasNextLevel)
		{
			ShowBase(PanelMode.TwoLevels);
			currentLevel.ShowStatsLabels(onlyInfo: false, bonusInfo: false);
			nextLevel.ShowStatsLabels(onlyInfo: false, bonusInfo: true);
			currentLevel.levelLabel.text = string.Format(ScriptLocalization.Get("labelLevel"), data.levelNum);
			currentLevel.statsNames.text = ScriptLocalization.Get("labelCapacity");
			currentLevel.statsValues.text = data.capacity.ToString("F0");
			currentLevel.UpdateImage(GameHelper.GetPathSiloSprite(data.levelNum, full: true));
			nextLevel.levelLabel.text = string.Format(ScriptLocalization.Get("labelLevel"), infoByLevel.levelNum);
			nextLevel.statsNames.text = ScriptLocalization.Get("labelCapacity");
			nextLevel.statsValues.text = infoByLevel.capacity.ToString("F0");
			nextLevel.statsBonuses.text = $"+{infoByLevel.capacity - data.capacity:F0}";
			nextLevel.UpdateImage(GameHelper.GetPathSiloSprite(infoByLevel.levelNum, full: true));
			upgradeTimeLabel.text = GameHelper.TimeSpanToString(data.upgradeTime, ":");
			upgradeExpRewardGroup.SetActive(value: true);
			upgradeExpReward.text = infoByLevel.experienceReward.ToString();
			timerInfo.SetActive(value: true);
			levelLockLabel.gameObject.SetActive(value: false);
			if (PlayerCurrencyManager.Instance.IsGoldSiloOnUpgrade())
			{
				upgradeCoroutine = StartCoroutine(DoShowUpgradeTimer());
				button.SetLabelText(ScriptLocalization.Get("buttonAccelerate"));
			}
			else if (PlayerCurrencyManager.Instance.IsGoldSiloUpgraded())
			{
				if (PlayerProfile.Instance.HasLevelForUpgradeBuilding(data.levelNum))
				{
					upgradeTimeLabel.text = GameHelper.TimeSpanToString(data.upgradeTime, ":");
					button.SetLabelText(ScriptLocalization.Get("buttonUpgrade"));
					button.SetPrice(data.upgradePrice, CurrencyType.Gold, true);
				}
				else
				{
					button.gameObject.SetActive(value: false);
					timerInfo.SetActive(value: false);
					upgradeExpRewardGroup.SetActive(value: false);
					levelLockLabel.gameObject.SetActive(value: true);
					levelLockLabel.text = string.Format(ScriptLocalization.Get("needLevel_Player"), PlayerProfile.Instance.Level + 1);
				}
			}
			else
			{
				button.SetMode(UIButtonMode.Label);
				button.SetLabelText(ScriptLocalization.Get("buttonComplete"));
				upgradeTimeLabel.text = GameHelper.TimeSpanToString(TimeSpan.Zero, ":");
			}
		}
		else
		{
			ShowBase(PanelMode.MaxLevel);
			maxLevel.ShowStatsLabels(onlyInfo: false, bonusInfo: false);
			maxLevel.levelLabel.text = ScriptLocalization.Get("maxLevelLabel");
			maxLevel.statsNames.text = ScriptLocalization.Get("labelCapacity");
			maxLevel.statsValues.text = data.capacity.ToString("F0");
			maxLevel.UpdateImage(GameHelper.GetPathSiloSprite(data.levelNum, full: true));
			upgradeExpRewardGroup.SetActive(value: false);
		}
	}

	/// <summary>
	/// Handler for the silo upgrade-end event; it does nothing unless the panel currently shows the
	/// silo.
	/// </summary>
	public void ReloadGoldSiloInfo()
	{
		if (type == BuildingUIType.GoldSilo)
		{
			UpdateGoldSiloInfo(PlayerCurrencyManager.Instance.goldSilo);
		}
	}

	public void Show(MasterCardLevelData data)
	{
		type = BuildingUIType.MasterCard;
		Show();
		SetTitleLabel(ScriptLocalization.Get("titleMasterCard"));
		UpdateMasterCardInfo(data);
	}

	private void ReloadMasterCardInfo()
	{
		if (type == BuildingUIType.MasterCard)
		{
			UpdateMasterCardInfo(MasterCard.Instance.levelInfo);
		}
	}

	/// <summary>
	/// The master card shows a single info line instead of stat columns (onlyInfo: true). The
	/// next-level line adds a green +1, since the shown count rises by one per level.
	/// </summary>
	private void UpdateMasterCardInfo(MasterCardLevelData data)
	{
		if (upgradeCoroutine != null)
		{
			StopCoroutine(upgradeCoroutine);
			upgradeCoroutine = null;
		}
		MasterCardLevelData infoByLevel = MasterCardDataStorage.Instance.GetInfoByLevel(data.levelNum + 1);
		bool hasNextLevel = infoByLevel != null;
		twoLevelsGroup.SetActive(hasNextLevel);
		maxLevelGroup.SetActive(!hasNextLevel);
		button.gameObject.SetActive(hasNextLevel);
		button.SetMode(UIButtonMode.LabelPrice);
		if (hasNextLevel)
		{
			ShowBase(PanelMode.TwoLevels);
			currentLevel.ShowStatsLabels(onlyInfo: true, bonusInfo: false);
			nextLevel.ShowStatsLabels(onlyInfo: true, bonusInfo: false);
			currentLevel.levelLabel.text = string.Format(ScriptLocalization.Get("labelLevel"), data.levelNum);
			// The shown count is the level plus one, e.g. level 3 allows 4 cards.
			currentLevel.infoLabel.text = $"{ScriptLocalization.Get("labelCardsForLevel")}   <color=#ffffff>{data.levelNum + 1}</color>";
			currentLevel.UpdateImage(GameHelper.GetPathMasterCardSprite(data.levelNum));
			nextLevel.levelLabel.text = string.Format(ScriptLocalization.Get("labelLevel"), infoByLevel.levelNum);
			nextLevel.infoLabel.text = $"{ScriptLocalization.Get("labelCardsForLevel")}   <color=#ffffff>{infoByLevel.levelNum + 1}</color>  <color=#78DD54FF>+1</color>";
			nextLevel.UpdateImage(GameHelper.GetPathMasterCardSprite(infoByLevel.levelNum));
			upgradeTimeLabel.text = GameHelper.TimeSpanToString(data.upgradeTime, ":");
			upgradeExpRewardGroup.SetActive(value: true);
			upgradeExpReward.text = infoByLevel.experienceReward.ToString();
			timerInfo.SetActive(value: true);
			levelLockLabel.gameObject.SetActive(value: false);
			if (MasterCard.Instance.IsOnUpgrade())
			{
				upgradeCoroutine = StartCoroutine(DoShowUpgradeTimer());
				button.SetLabelText(ScriptLocalization.Get("buttonAccelerate"));
			}
			else if (MasterCard.Instance.IsUpgraded())
			{
				if (PlayerProfile.Instance.HasLevelForUpgradeBuilding(data.levelNum))
				{
					upgradeTimeLabel.text = GameHelper.TimeSpanToString(data.upgradeTime, ":");
					button.SetLabelText(ScriptLocalization.Get("buttonUpgrade"));
					button.SetPrice(data.upgradePrice, CurrencyType.Gold, true);
				}
				else
				{
					button.gameObject.SetActive(value: false);
					timerInfo.SetActive(value: false);
					upgradeExpRewardGroup.SetActive(value: false);
					levelLockLabel.gameObject.SetActive(value: true);
					levelLockLabel.text = string.Format(ScriptLocalization.Get("needLevel_Player"), PlayerProfile.Instance.Level + 1);
				}
			}
			else
			{
				button.SetMode(UIButtonMode.Label);
				button.SetLabelText(ScriptLocalization.Get("buttonComplete"));
				upgradeTimeLabel.text = GameHelper.TimeSpanToString(TimeSpan.Zero, ":");
			}
		}
		else
		{
			ShowBase(PanelMode.MaxLevel);
			maxLevel.ShowStatsLabels(onlyInfo: true, bonusInfo: false);
			maxLevel.levelLabel.text = ScriptLocalization.Get("maxLevelLabel");
			// At max level the count is shown without the colour tags used in the two-level
			// layout.
			maxLevel.infoLabel.text = $"{ScriptLocalization.Get("labelCardsForLevel")}   {data.levelNum + 1}";
			maxLevel.UpdateImage(GameHelper.GetPathMasterCardSprite(data.levelNum));
			upgradeExpRewardGroup.SetActive(value: false);
		}
	}

	public void Show(WorkshopLevelData data)
	{
		type = BuildingUIType.Workshop;
		Show();
		SetTitleLabel(ScriptLocalization.Get("titleWorkShop"));
		UpdateWorkshopInfo(data);
	}

	private void ReloadWorkshopInfo()
	{
		if (type == BuildingUIType.Workshop)
		{
			UpdateWorkshopInfo(Workshop.Instance.levelInfo);
		}
	}

	/// <summary>
	/// Same flow as UpdateMasterCardInfo, with an item count in place of a card count and workshop
	/// sprites.
	/// </summary>
	private void UpdateWorkshopInfo(WorkshopLevelData data)
	{
		if (upgradeCoroutine != null)
		{
			StopCoroutine(upgradeCoroutine);
			upgradeCoroutine = null;
		}
		WorkshopLevelData infoByLevel = WorkshopDataStorage.Instance.GetInfoByLevel(data.levelNum + 1);
		bool hasNextLevel = infoByLevel != null;
		twoLevelsGroup.SetActive(hasNextLevel);
		maxLevelGroup.SetActive(!hasNextLevel);
		button.gameObject.SetActive(hasNextLevel);
		button.SetMode(UIButtonMode.LabelPrice);
		if (hasNextLevel)
		{
			ShowBase(PanelMode.TwoLevels);
			currentLevel.ShowStatsLabels(onlyInfo: true, bonusInfo: false);
			nextLevel.ShowStatsLabels(onlyInfo: true, bonusInfo: false);
			currentLevel.levelLabel.text = string.Format(ScriptLocalization.Get("labelLevel"), data.levelNum);
			currentLevel.infoLabel.text = $"{ScriptLocalization.Get("labelItemsForLevel")}   <color=#ffffff>{data.levelNum + 1}</color>";
			currentLevel.UpdateImage(GameHelper.GetPathWorkshopSprite(data.levelNum));
			nextLevel.levelLabel.text = string.Format(ScriptLocalization.Get("labelLevel"), infoByLevel.levelNum);
			nextLevel.infoLabel.text = $"{ScriptLocalization.Get("labelItemsForLevel")}   <color=#ffffff>{infoByLevel.levelNum + 1}</color>  <color=#78DD54FF>+1</color>";
			nextLevel.UpdateImage(GameHelper.GetPathWorkshopSprite(infoByLevel.levelNum));
			upgradeTimeLabel.text = GameHelper.TimeSpanToString(data.upgradeTime, ":");
			upgradeExpRewardGroup.SetActive(value: true);
			upgradeExpReward.text = infoByLevel.experienceReward.ToString();
			timerInfo.SetActive(value: true);
			levelLockLabel.gameObject.SetActive(value: false);
			if (Workshop.Instance.IsOnUpgrade())
			{
				upgradeCoroutine = StartCoroutine(DoShowUpgradeTimer());
				button.SetLabelText(ScriptLocalization.Get("buttonAccelerate"));
			}
			else if (Workshop.Instance.IsUpgraded())
			{
				if (PlayerProfile.Instance.HasLevelForUpgradeBuilding(data.levelNum))
				{
					upgradeTimeLabel.text = GameHelper.TimeSpanToString(data.upgradeTime, ":");
					button.SetLabelText(ScriptLocalization.Get("buttonUpgrade"));
					button.SetPrice(data.upgradePrice, CurrencyType.Gold, true);
				}
				else
				{
					button.gameObject.SetActive(value: false);
					timerInfo.SetActive(value: false);
					upgradeExpRewardGroup.SetActive(value: false);
					levelLockLabel.gameObject.SetActive(value: true);
					levelLockLabel.text = string.Format(ScriptLocalization.Get("needLevel_Player"), PlayerProfile.Instance.Level + 1);
				}
			}
			else
			{
				button.SetMode(UIButtonMode.Label);
				button.SetLabelText(ScriptLocalization.Get("buttonComplete"));
				upgradeTimeLabel.text = GameHelper.TimeSpanToString(TimeSpan.Zero, ":");
			}
		}
		else
		{
			ShowBase(PanelMode.MaxLevel);
			maxLevel.ShowStatsLabels(onlyInfo: true, bonusInfo: false);
			maxLevel.levelLabel.text = ScriptLocalization.Get("maxLevelLabel");
			maxLevel.infoLabel.text = $"{ScriptLocalization.Get("labelItemsForLevel")}   {data.levelNum + 1}";
			maxLevel.UpdateImage(GameHelper.GetPathWorkshopSprite(data.levelNum));
			upgradeExpRewardGroup.SetActive(value: false);
		}
	}
}
