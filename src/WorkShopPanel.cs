/*
 * Inventory screen variant for the workshop, where one item is upgraded or disenchanted, or one
 * rune charged, through the single upgrade slot upSlot. Dropping an item on upSlot holds it in
 * PlayerItemsManager and reloads the tabs; dragging it back to the list releases it.
 * UpdateUpgradeView redraws buttons, prices, timer and stats from the held item's state. While an
 * upgrade runs, a coroutine refreshes the countdown and sapphire price once per second. OnShow
 * subscribes to upgrade, disenchant and dust events and OnHide removes them. Tutorial steps attach
 * hint components to list slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class WorkShopPanel : InventoryScreen
{
	[Header("WorkShopPanel")]
	public GameObject upgradeInfo;
	public TMP_Text upItemName;
	public TMP_Text upLevelCurr;
	public TMP_Text upLevelNext;
	public UIButton btnUpgrade;
	public UIButton btnCancel;
	public UIButton btnDisenchant;
	public InventorySlotControl upSlot;
	public GameObject itemUpInfo;
	public TMP_Text itemUpName;
	public ShopLotPanel.ItemStat[] itemUpStats;
	public InventorySlotControl itemUpPreview;
	public TMP_Text timerLabel;
	public GameObject levelsPreview;
	public TMP_Text levelLockLabel;
	public TMP_Text helpLabel;
	public TMP_Text selectItemLabel;
	public TMP_Text upgradeExpReward;
	public GameObject expRewardGroup;
	public TMP_Text dustLabel;

	/// <summary>
	/// The running DoShowUpgradeTimer, or null. Every path that redraws or finishes stops it first,
	/// so only one timer writes the labels.
	/// </summary>
	private Coroutine upgradeCoroutine;

	/// <summary>
	/// Returns true when the drop was consumed. A drop inside upSlot is refused while a workshop
	/// item is active or when the item cannot be upgraded or charged. Otherwise the item is shown
	/// in the slot, made the selected slot and held by the manager, and both tabs reload.
	/// </summary>
	public override bool DropItemOnSlot(InventorySlotControl item, Vector2 position)
	{
		Debug.Log("DROP ITEM TO SLOT!");
		if (RectTransformUtility.RectangleContainsScreenPoint(upSlot.rectTransform, position))
		{
			//if we have active upgrade or disench - return false;
			if (PlayerItemsManager.Instance.GetWorkShopActiveItem() != null)
				return false;
			
			if (!item.playerItem.CanUpgradeOrCharge())
				return false;

			upSlot.canInteract = true;
			var playerItem = item.playerItem;
			upSlot.UpdateInfo(playerItem);
			// Simulates a click with no event data so upSlot becomes the selected slot.
			upSlot.OnPointerDown(null);
			PlayerItemsManager.Instance.HoldItemForUpgradeOrCharge(playerItem);
			
			if(TutorialManager.Instance.IsTutorialActive())
			{
				item.gameObject.GetComponent<TutorialStepUI>().MarkAsCompleted();
			}
			
			ReloadRunesTab();
			ReloadItemsTab();
			return true;
		}

		// Any drop outside upSlot plays the drop sound for its kind, rune or item, before the
		// check for a return to the list.
		if(item.slotType == ItemType.Rune)
		{
			Singleton<SoundsController>.Instance.PlayRuneSound(SoundInventory.Drop);
		}
		else
		{
			Singleton<SoundsController>.Instance.PlayItemSound(SoundInventory.Drop);
		}
		
		//Drop upgrading item(s) to scroll list
		if (item == upSlot)
		{
			if (RectTransformUtility.RectangleContainsScreenPoint(scrollDropRect, position))
			{
				PlayerItemsManager.Instance.HoldItemForUpgradeOrCharge(null);
				var playerItem = item.playerItem;
				item.UpdateInfo(null);
				if (playerItem.runeData != null)
					ReloadRunesTab();
				else
					ReloadItemsTab();
				OnSlotSelected(null);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// With no active workshop item, the slot is open and the prompts show. With one, the slot is
	/// locked, filled and selected, and the view is drawn for its state.
	/// </summary>
	protected override void OnShow()
	{
		PlayerItem.OnUpgradeStarted += UpdateUpgradeView;
		PlayerItem.OnUpgradeFinished += OnItemUpgradeFinished;
		PlayerItem.OnUpgradeCancelled += UpdateUpgradeView;
		PlayerItem.OnUpgradeEnded += UpdateUpgradeView;
		PlayerItemsManager.OnDisenchantFinished += DisenchantFinished;
		PlayerCurrencyManager.OnDustChanged += OnDustChanged;
		
		base.OnShow();

		var selectedItem = PlayerItemsManager.Instance.GetWorkShopActiveItem();

		helpLabel.text = ScriptLocalization.Get("labelItemUpgradeHelp");
		dustLabel.text = PlayerCurrencyManager.Instance.Dust.ToString();
		
		if (selectedItem == null)
		{
			upSlot.canInteract = true;
			upgradeInfo.SetActive(false);
			descriptionPanel.SetActive(false);
			upItemName.text = ScriptLocalization.Get("labelItemUpgrade");
			upItemName.color = defaultItemNameColor;
			itemUpName.color = defaultItemNameColor;
			helpLabel.gameObject.SetActive(true);
			selectItemLabel.gameObject.SetActive(true);
		}
		else
		{
			upSlot.canInteract = false;
			upSlot.UpdateInfo(selectedItem);
			upSlot.OnPointerDown(null);
			helpLabel.gameObject.SetActive(false);
			selectItemLabel.gameObject.SetActive(false);
			UpdateUpgradeView();
		}
		
		if(TutorialManager.Instance.IsTutorialActive())
		{
			// In the tutorial, the second slot of the first visible row gets a pickShieldForDis
			// hint step with a top-centre arrow. The step is forced to show at once.
			var itemComp = listView.GetVisibleComponents().Find((comp) => comp.Index == 0);
			itemComp.slots[1].gameObject.AddComponent<CanvasGroup>();
			var tutStep = itemComp.slots[1].gameObject.AddComponent<TutorialStepUI>();
			tutStep.steps = new TutorialStepObject[1];
			var step = new TutorialStepObject();
			step.tutorialStep = TutorialStep.pickShieldForDis;
			step.arrowType = TutorialHintArrow.TopCenter;
			tutStep.steps[0] = step;
			
			tutStep.ForceTryToShow();
		}
	}

	/// <summary>
	/// Removes every handler OnShow added, empties the slot, releases the held item and forgets the
	/// timer handle.
	/// </summary>
	protected override void OnHide()
	{
		base.OnHide();

		PlayerItem.OnUpgradeStarted -= UpdateUpgradeView;
		PlayerItem.OnUpgradeFinished -= OnItemUpgradeFinished;
		PlayerItem.OnUpgradeCancelled -= UpdateUpgradeView;
		PlayerItem.OnUpgradeEnded -= UpdateUpgradeView;
		PlayerItemsManager.OnDisenchantFinished -= DisenchantFinished;
		PlayerCurrencyManager.OnDustChanged -= OnDustChanged;
		
		upSlot.UpdateInfo(null);
		PlayerItemsManager.Instance.HoldItemForUpgradeOrCharge(null);
		upgradeCoroutine = null;
	}

	void OnDustChanged()
	{
		dustLabel.text = PlayerCurrencyManager.Instance.Dust.ToString();
	}
	
	protected override void InitDialog()
	{
		base.InitDialog();

		// Links upSlot to this panel as its owner screen.
		upSlot.screenPanel = this;
		btnCancel.SetLabelText(ScriptLocalization.Get("buttonCancel"));
		btnDisenchant.SetLabelText(ScriptLocalization.Get("buttonDisenchant"));
		selectItemLabel.text = ScriptLocalization.Get("labelSelectItem");
	}

	/// <summary>
	/// Re-selecting the same non-null slot is ignored. Null resets the right side to the prompt
	/// state, titled for runes or items by the current tab. Otherwise the base draws the
	/// description, and the upgrade box shows when upSlot is picked or already holds an item. The
	/// help text shows only while that box is hidden.
	/// </summary>
	public override void OnSlotSelected(InventorySlotControl slot)
	{
		if (prevSelectedSlot == slot && slot != null)
			return;

		itemUpName.color = itemName.color;

		if (slot == null)
		{
			selectItemLabel.gameObject.SetActive(true);
			descriptionPanel.SetActive(false);
			upgradeInfo.SetActive(false);
			helpLabel.gameObject.SetActive(true);
			if(currentTab == InventoryScrollTab.Runes)
			{
				upItemName.text = ScriptLocalization.Get("labelChargeRune");
			}
			else
			{
				upItemName.text = ScriptLocalization.Get("labelItemUpgrade");
			}
			upItemName.color = defaultItemNameColor;
			return;
		}

		base.OnSlotSelected(slot);

		// Titles take the colour the base just set on itemName. The upSlot title changes only when
		// the picked slot holds the same item.
		if (upSlot.playerItem != null)
		{
			if (upSlot.playerItem == slot.playerItem)
				upItemName.color = itemName.color;
			itemUpName.color = itemName.color;
		}

		selectItemLabel.gameObject.SetActive(false);
		var selectedSlot = slot == upSlot;
		itemUpInfo.SetActive(selectedSlot);
		upgradeInfo.SetActive(selectedSlot || (upSlot.playerItem != null));
		helpLabel.gameObject.SetActive(!upgradeInfo.activeSelf);

		// The preview copies the picked slot's icon and border sprites before the view is redrawn.
		if (selectedSlot)
		{
			itemUpPreview.itemIcon.gameObject.SetActive(true);
			itemUpPreview.itemIcon.overrideSprite = slot.itemIcon.overrideSprite;
			itemUpPreview.borderImg.overrideSprite = slot.borderImg.overrideSprite;
			UpdateUpgradeView();
		}
	}

	/// <summary>
	/// Expects upSlot to hold an item and redraws from its state. Upgraded shows a Take button and
	/// a zero timer. OnUpgrade shows an Accelerate button priced in sapphires, plus a live timer.
	/// Any other state shows Upgrade or Charge when allowed (runes always are) and a level
	/// requirement when not.
	/// </summary>
	private void UpdateUpgradeView()
	{
		// Stopped first because this runs on several upgrade events, and the OnUpgrade branch
		// starts a new timer each time.
		if (upgradeCoroutine != null)
		{
			StopCoroutine(upgradeCoroutine);
			upgradeCoroutine = null;
		}

		var selectedItem = upSlot.playerItem;
		bool isRuneUpgrading = selectedItem.runeData != null;
		foreach (var stat in itemUpStats) stat.itemStatObject.SetActive(false);

		levelLockLabel.gameObject.SetActive(false);

		btnUpgrade.gameObject.SetActive(true);
		btnCancel.gameObject.SetActive(true);
		
		// Experience reward is shown for items only, never for runes.
		expRewardGroup.SetActive(!isRuneUpgrading);

		switch (selectedItem.state)
		{
			case PlayerItemState.Upgraded:
				btnUpgrade.SetMode(UIButtonMode.Label);
				btnUpgrade.SetLabelText(ScriptLocalization.Get("buttonTake"));
				btnCancel.gameObject.SetActive(false);
				btnDisenchant.gameObject.SetActive(false);
				timerLabel.gameObject.SetActive(true);
				timerLabel.text = GameHelper.TimeSpanToString(TimeSpan.Zero, ":");
				upSlot.canInteract = false;
				
				// During the instUpgradeItem tutorial step the finished item is collected at once:
				// the step completes, the item moves to inventory and its experience is granted,
				// as Take would do.
				if(TutorialManager.Instance.IsTutorialActive() && TutorialManager.Instance.activeTutorialStep == TutorialStep.instUpgradeItem)
				{
					TutorialManager.Instance.MarkActiveStepAsCompleted();
					PlayerItemsManager.Instance.MoveWorkshopItemToInventory();
					ReloadItemsTab();
					PlayerProfile.Instance.AddExperience(selectedItem.UpgradeExp);
					CurrencyFx.ShowExpFx(upSlot.transform.position, selectedItem.UpgradeExp, null);
				}
				break;

			case PlayerItemState.OnUpgrade:
				btnUpgrade.SetMode(UIButtonMode.LabelPrice);
				btnUpgrade.SetLabelText(ScriptLocalization.Get("buttonAccelerate"));
				// The starting accelerate price is the full upgrade time in seconds divided by a
				// config divider; for example, 600 s with a divider of 10 gives 60 sapphires.
				// Runes use their level 0 time and their own divider. DoShowUpgradeTimer replaces
				// this price each second.
				if (!isRuneUpgrading)
					btnUpgrade.SetPrice(upSlot.playerItem.UpgradeTime.TotalSeconds / GameConfig.DividerForInstantUpgradePrice, CurrencyType.Sapphires, true);
				else
					btnUpgrade.SetPrice(upSlot.playerItem.runeData.GetInfoByLevel(0).upgradeTime.TotalSeconds / GameConfig.DividerForInstantUpgradeRunePrice, CurrencyType.Sapphires, true);
				btnCancel.gameObject.SetActive(true);
				btnDisenchant.gameObject.SetActive(false);
				timerLabel.gameObject.SetActive(true);
				upgradeCoroutine = StartCoroutine(DoShowUpgradeTimer());
				upSlot.canInteract = false;
				break;

			default:
				if (isRuneUpgrading || selectedItem.CanUpgradeOrCharge())
				{
					btnUpgrade.SetMode(UIButtonMode.LabelPrice);
					btnUpgrade.SetLabelText(isRuneUpgrading ? ScriptLocalization.Get("buttonCharge") : ScriptLocalization.Get("buttonUpgrade"));
					// Items need dust on top of gold; with too little dust the button stays
					// visible but cannot be pressed.
					if (!isRuneUpgrading && PlayerCurrencyManager.Instance.Dust < selectedItem.UpgradeDust)
					{
						btnUpgrade.interactable = false;
					}
					else
					{
						btnUpgrade.interactable = true;
					}
					btnCancel.gameObject.SetActive(false);
					if (!isRuneUpgrading)
					{
						btnUpgrade.SetPrice(selectedItem.UpgradePrice, CurrencyType.Gold, true);
						btnUpgrade.SetSecondPrice(selectedItem.UpgradeDust, CurrencyType.Dust, true);
						btnDisenchant.gameObject.SetActive(true);
						// Disenchant shows UpgradeDust times BreakCoefficient rounded up; for
						// example, 45 dust with 0.5 gives 22.5, shown as 23.
						btnDisenchant.SetPrice(Mathf.CeilToInt(selectedItem.UpgradeDust * GameConfig.BreakCoefficient), CurrencyType.Dust, false);
						timerLabel.text = GameHelper.TimeSpanToString(selectedItem.UpgradeTime, ":");
					}
					else
					{
						btnDisenchant.gameObject.SetActive(false);
						timerLabel.text = GameHelper.TimeSpanToString(selectedItem.runeData.GetInfoByLevel(0).upgradeTime, ":");
						btnUpgrade.SetPrice(selectedItem.runeData.GetInfoByLevel(0).upgradePrice, CurrencyType.Gold, true);
					}
					timerLabel.gameObject.SetActive(true);
				}
				else
				{
					expRewardGroup.SetActive(false);
					levelLockLabel.gameObject.SetActive(true);
					// Asks for one level above the player's current level.
					levelLockLabel.text = string.Format(ScriptLocalization.Get("needLevel_Player"), PlayerProfile.Instance.Level + 1);
					
					btnCancel.gameObject.SetActive(false);
					btnUpgrade.gameObject.SetActive(false);
					btnDisenchant.gameObject.SetActive(false);
					timerLabel.gameObject.SetActive(false);
				}
				// In both branches of this state the slot stays interactive, so the item can still
				// be dragged back to the list.
				upSlot.canInteract = true;
				break;
		}

		upgradeExpReward.text = selectedItem.UpgradeExp.ToString();

		// Shown levels are one-based: stored level 0 reads as level 1 now and level 2 next. The
		// slot title moves to the next level once the state is Upgraded.
		itemUpInfo.gameObject.SetActive(!isRuneUpgrading);
		levelsPreview.SetActive(!isRuneUpgrading);
		if (!isRuneUpgrading)
		{
			itemUpName.text = string.Format(ScriptLocalization.Get("nameWithLevel"),
					ScriptLocalization.Get(selectedItem.data.Name), selectedItem.level + 2);
			upLevelCurr.text = string.Format(ScriptLocalization.Get("labelLevel"), selectedItem.level + 1);
			upLevelNext.text = string.Format(ScriptLocalization.Get("labelLevel"), selectedItem.level + 2);
			upItemName.text = string.Format(ScriptLocalization.Get("nameWithLevel"),
					ScriptLocalization.Get(selectedItem.data.Name), selectedItem.level + (selectedItem.state == PlayerItemState.Upgraded ? 2 : 1));

			// Stats are drawn for level + 1, and only when effect data exists, since every row was
			// hidden above.
			var effectItemData = BattleHelper.GetItemEffectData(selectedItem.data.ItemDataUid, false);
			if (effectItemData != null)
				ShowItemStats(itemUpStats, effectItemData, selectedItem.level + 1);
		}
		else
		{
			upItemName.text = ScriptLocalization.Get(selectedItem.runeData.name);
		}
	}

	/// <summary>
	/// Loops while the slot item stays OnUpgrade, waking each real second, so timeScale changes
	/// don't slow it. Each tick writes the countdown and the remaining sapphire price. The start
	/// time is rebuilt as finish time minus full duration and passed, with the duration and the
	/// full-time price, to CalculateInstantUpgradePrice.
	/// </summary>
	IEnumerator DoShowUpgradeTimer()
	{
		while (upSlot.playerItem.state == PlayerItemState.OnUpgrade)
		{
			if (upSlot.playerItem.runeData == null)
			{
				timerLabel.text = GameHelper.TimeSpanToString(upSlot.playerItem.GetTimeToUpgrade(), ":");
				var initUpgradeTime = upSlot.playerItem.UpgradeTime;
				var startTime = upSlot.playerItem.upgradeJob.finishTime.Subtract(initUpgradeTime);
				var price = PlayerCurrencyManager.CalculateInstantUpgradePrice(initUpgradeTime, startTime, upSlot.playerItem.UpgradeTime.TotalSeconds / GameConfig.DividerForInstantUpgradePrice);
				btnUpgrade.SetPrice(price, CurrencyType.Sapphires, true);
			}
			else
			{
				timerLabel.text = GameHelper.TimeSpanToString(upSlot.playerItem.GetTimeToUpgrade(), ":");
				var initUpgradeTime = upSlot.playerItem.runeData.GetInfoByLevel(0).upgradeTime;
				var startTime = upSlot.playerItem.upgradeJob.finishTime.Subtract(initUpgradeTime);
				var price = PlayerCurrencyManager.CalculateInstantUpgradePrice(initUpgradeTime, startTime, upSlot.playerItem.runeData.GetInfoByLevel(0).upgradeTime.TotalSeconds / GameConfig.DividerForInstantUpgradeRunePrice);
				btnUpgrade.SetPrice(price, CurrencyType.Sapphires, true);
			}
			yield return new WaitForSecondsRealtime(1);
		}
	}

	/// <summary>
	/// The selection survives a tab switch only when upSlot is selected. Any other selected slot
	/// loses its glow and the description closes. After the base switches tabs, the help text and
	/// the empty-slot title follow the new tab.
	/// </summary>
	public override void OnTabSelected(int tabIndex)
	{
		if (prevSelectedSlot != upSlot)
		{
			descriptionPanel.SetActive(false);
			if (prevSelectedSlot != null)
			{
				prevSelectedSlot.glowImg.gameObject.SetActive(false);
			}
			prevSelectedSlot = null;
			selectItemLabel.gameObject.SetActive(true);
		}
		else
		{
			selectItemLabel.gameObject.SetActive(false);
		}

		base.OnTabSelected(tabIndex);

		if(currentTab == InventoryScrollTab.Runes)
		{
			helpLabel.text = ScriptLocalization.Get("labelChargeRuneHelp");
			if (upSlot.playerItem == null)
			{
				upItemName.text = ScriptLocalization.Get("labelChargeRune");
			}
		}
		else
		{
			helpLabel.text = ScriptLocalization.Get("labelItemUpgradeHelp");
			if (upSlot.playerItem == null)
			{
				upItemName.text = ScriptLocalization.Get("labelItemUpgrade");
			}
		}
	}


	/// <summary>
	/// One button for three cases. A waiting item starts its upgrade or charge. An active item
	/// still on upgrade finishes instantly. An Upgraded one goes to inventory, its tab reloads, and
	/// experience is granted only when it is an item.
	/// </summary>
	public void OnButtonUpgrade()
	{
		if (PlayerItemsManager.Instance.GetWorkshopWaitItem() != null)
		{
			PlayerItemsManager.Instance.StartUpgradeOrChargeCurrentItem();
			if(TutorialManager.Instance.IsTutorialActive())
			{
				TutorialManager.Instance.SaveActiveTutorial(null);
			}
			return;
		}

		var selectedItem = PlayerItemsManager.Instance.GetWorkShopActiveItem();
		if (selectedItem != null)
		{
			if(selectedItem.state == PlayerItemState.OnUpgrade)
			{
				PlayerItemsManager.Instance.UpgradeOrChargeCurrentItemInstantly();
			}
			else if (selectedItem.state == PlayerItemState.Upgraded)
			{
				if (selectedItem.runeData == null)
				{
					PlayerProfile.Instance.AddExperience(selectedItem.UpgradeExp);
					CurrencyFx.ShowExpFx(upSlot.transform.position, selectedItem.UpgradeExp, null);
				}
				PlayerItemsManager.Instance.MoveWorkshopItemToInventory();
				if (selectedItem.runeData != null)
					ReloadRunesTab();
				else
					ReloadItemsTab();
			}
		}
	}

	/// <summary>
	/// Empties the slot and selection. The list is then rebuilt only when the finished kind matches
	/// the current tab; a tab other than Items or Runes always rebuilds.
	/// </summary>
	private void OnItemUpgradeFinished(PlayerItem item)
	{
		// A rune charged by the subscription skips OnUpgradeEnded, so its timer may still run here.
		if (upgradeCoroutine != null)
		{
			StopCoroutine(upgradeCoroutine);
			upgradeCoroutine = null;
		}
		upSlot.UpdateInfo(null);
		OnSlotSelected(null);

		bool isRuneUpgrading = item.runeData != null;

		switch (currentTab)
		{
			case InventoryScrollTab.Items:
				if (isRuneUpgrading)
					return;
				break;
			case InventoryScrollTab.Runes:
				if (!isRuneUpgrading)
					return;
				break;
		}
		tabsControl.SelectTab((int)currentTab, true);
	}
	
	/// <summary>
	/// Empties the slot and selection. In the tutorial, the first slot of the first visible row
	/// then gets a pickItemForUpgrade hint.
	/// </summary>
	private void DisenchantFinished()
	{
		upSlot.UpdateInfo(null);
		OnSlotSelected(null);
		
		if(TutorialManager.Instance.IsTutorialActive())
		{
			var itemComp = listView.GetVisibleComponents().Find((comp) => comp.Index == 0);
			itemComp.slots[0].gameObject.AddComponent<CanvasGroup>();
			var tutStep = itemComp.slots[0].gameObject.AddComponent<TutorialStepUI>();
			tutStep.steps = new TutorialStepObject[1];
			var step = new TutorialStepObject();
			step.tutorialStep = TutorialStep.pickItemForUpgrade;
			step.arrowType = TutorialHintArrow.TopCenter;
			tutStep.steps[0] = step;
			
			tutStep.ForceTryToShow();
		}
	}

	/// <summary>
	/// The current upgrade or charge is cancelled only after the player confirms with OK; Cancel
	/// closes the alert with no action.
	/// </summary>
	public void OnButtonCancelUpgrade()
	{
		UIManagerCamp.ShowAlert(ScriptLocalization.Get("cancelUpgradeOrCharge"), () =>
			{
				PlayerItemsManager.Instance.CancelUpgradeOrChargeCurrentItem();
			},
			null, ButtonsType.OkCancel);
	}

	/// <summary>
	/// Disenchant only starts for an item waiting in the slot, not for one already upgrading.
	/// </summary>
	public void OnButtonDisenchant()
	{
		if(PlayerItemsManager.Instance.itemOnWaitUpgrade != null)
		{
			PlayerItemsManager.Instance.StartDisenchant();
		}
	}

	/// <summary>
	/// Fills fixed rows by index, from 0 for damage through 8 for start mana, so stats needs at
	/// least nine entries. Only nonzero values are shown. Damage, dodge, crit chance and max HP
	/// scale with level; the rest are shown as stored.
	/// </summary>
	private void ShowItemStats(ShopLotPanel.ItemStat[] stats, ItemEffectData itemEffectData, int level)
	{
		if (itemEffectData.damage != 0)
		{
			stats[0].title.text = ScriptLocalization.Get("levelDataDamage");
			stats[0].value.text = CalculateStatValue(itemEffectData.damage, level).ToString();
			stats[0].itemStatObject.SetActive(true);
		}
		if (itemEffectData.avoidChance != 0)
		{
			stats[1].title.text = ScriptLocalization.Get("levelDataDodgeChance");
			// "{0:0.#}" shows at most one decimal, so 7.46 reads as 7.5 and 12 as 12.
			stats[1].value.text = string.Format("{0:0.#}", CalculateStatValue(itemEffectData.avoidChance, level));
			stats[1].itemStatObject.SetActive(true);
		}
		if (itemEffectData.critChance != 0)
		{
			stats[2].title.text = ScriptLocalization.Get("levelDataCritChance");
			stats[2].value.text = string.Format("{0:0.#}", CalculateStatValue(itemEffectData.critChance, level));
			stats[2].itemStatObject.SetActive(true);
		}
		if (itemEffectData.critMultiplier != 0)
		{
			stats[3].title.text = ScriptLocalization.Get("levelDataCritFactor");
			stats[3].value.text = string.Format("{0:0.#}", itemEffectData.critMultiplier);
			stats[3].itemStatObject.SetActive(true);
		}
		if (itemEffectData.hpMax != 0)
		{
			stats[4].title.text = ScriptLocalization.Get("levelDataMaxHP");
			stats[4].value.text = CalculateStatValue(itemEffectData.hpMax, level).ToString();
			stats[4].itemStatObject.SetActive(true);
		}
		if (itemEffectData.hpRegen != 0)
		{
			stats[5].title.text = ScriptLocalization.Get("levelDataRegenHP");
			stats[5].value.text = itemEffectData.hpRegen.ToString();
			stats[5].itemStatObject.SetActive(true);
		}
		if (itemEffectData.manaMax != 0)
		{
			stats[6].title.text = ScriptLocalization.Get("levelDataMaxMana");
			stats[6].value.text = itemEffectData.manaMax.ToString();
			stats[6].itemStatObject.SetActive(true);
		}
		if (itemEffectData.manaRegen != 0)
		{
			stats[7].title.text = ScriptLocalization.Get("levelDataRegenMana");
			stats[7].value.text = itemEffectData.manaRegen.ToString();
			stats[7].itemStatObject.SetActive(true);
		}
		if (itemEffectData.manaValue != 0)
		{
			stats[8].title.text = ScriptLocalization.Get("levelDataStartMana");
			stats[8].value.text = itemEffectData.manaValue.ToString();
			stats[8].itemStatObject.SetActive(true);
		}
	}

	/// <summary>
	/// Multiplies the base by UpgradeCoefficient once per level, then rounds up. For example, base
	/// 10 with coefficient 1.1 at level 2 goes 10, 11, 12.1 and gives 13; level 0 gives the base
	/// rounded up.
	/// </summary>
	private float CalculateStatValue(double value, int level)
	{
		int i = 0;
		float result = (float)value;
		for (; i < level; i++) result *= GameConfig.UpgradeCoefficient;

		return Mathf.CeilToInt(result);
	}
}
