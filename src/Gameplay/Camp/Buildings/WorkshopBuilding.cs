/*
 * Shows the workshop in the camp with two timers. One tracks the workshop's own upgrade through
 * Workshop events. The other tracks the item being upgraded there, through PlayerItem events and
 * PlayerItemsManager's active item. Each timer has its own coroutine handle, so the two countdowns
 * run and stop independently. The sprite and the smoke, fire and glow positions follow the
 * workshop level. A shop subscription event can move an active rune straight to its charged state
 * and show the item timer as done. All events are handled only while the object is enabled.
 */
namespace Gameplay.Camp.Buildings
{
	using DG.Tweening;
	using UnityEngine;
	using System.Collections;
	using Random = UnityEngine.Random;
	
	public class WorkshopBuilding : CampBuilding
	{
		public CampBuildingPanel dialog;
		public CampBuildingTimer upgradeTimer;
		public SpriteRenderer sprite;
		
		public CampBuildingTimer upgradeItemTimer;
		
	    public Transform smoke;
	    public Vector3 [] smokePositions;

	    public Transform fire;
	    public Vector3 [] firePositions;

	    public Transform glow;
	    public Vector3 [] glowPositions;
		
		Coroutine upgradeCoroutine;

		Coroutine upgradeItemCoroutine;
		
		AudioSource audioSource;

        protected override void OnTouchUp()
		{
			dialog.Show(Workshop.Instance.levelInfo);
		}
		
		protected override void OnStart()
		{
			// Offline mode skips all setup, including the item timer.
			if (GameConfig.IsOfflineModeEnabled) return;
			
			UpdateSprite();
			
			if (Workshop.Instance.IsOnUpgrade() || !Workshop.Instance.IsUpgraded())
			{
				ShowUpgradeTimer();
			}
			else
			{
				upgradeTimer.gameObject.SetActive(false);
			}
			
			// The item timer is restored on load whenever the workshop has an active item, whether
			// it is still running or already done.
			if (PlayerItemsManager.Instance.GetWorkShopActiveItem() != null)
			{
				ShowUpgradeItemTimer();
			}
			else
			{
				upgradeItemTimer.gameObject.SetActive(false);
			}
		}
		
		protected override void OnAwake() {
			base.OnAwake();

			audioSource = GetComponent<AudioSource>();
		}
		
		protected override void OnEnabled() {
			Workshop.OnStartUpgrade += OnUpgradeStarted;
			Workshop.OnEndUpgrade += OnUpgradeEnded;
			Workshop.OnFinishUpgrade += OnUpgradeFinished;
			
			PlayerItem.OnUpgradeStarted += ShowUpgradeItemTimer;
			PlayerItem.OnUpgradeFinished += OnItemUpgradeFinished;
			PlayerItem.OnUpgradeEnded += OnItemUpgradeEnded;
			PlayerItem.OnUpgradeCancelled += OnItemUpgradeCancelled;

			ShopLotPanel.OnSubscribe += UpdateRune;
		}
		
		protected override void OnDisabled() {
			Workshop.OnStartUpgrade -= OnUpgradeStarted;
			Workshop.OnEndUpgrade -= OnUpgradeEnded;
			Workshop.OnFinishUpgrade -= OnUpgradeFinished;
			
			PlayerItem.OnUpgradeStarted -= ShowUpgradeItemTimer;
			PlayerItem.OnUpgradeFinished -= OnItemUpgradeFinished;
			PlayerItem.OnUpgradeEnded -= OnItemUpgradeEnded;
			PlayerItem.OnUpgradeCancelled -= OnItemUpgradeCancelled;

			ShopLotPanel.OnSubscribe -= UpdateRune;
		}

		void UpdateSprite()
		{
			int level = Workshop.Instance.levelInfo.levelNum;
			string spriteName = GameHelper.GetPathWorkshopSprite(level);
			sprite.sprite = Resources.Load<Sprite>(spriteName);

        		// Each of the three position arrays needs one entry per level, indexed level - 1.
        		smoke.localPosition = smokePositions[level - 1];
        		fire.localPosition = firePositions[level - 1];
        	    	glow.localPosition = glowPositions[level - 1];
		}
		
		void ShowUpgradeTimer()
		{
			upgradeTimer.gameObject.SetActive(true);
			
			if (Workshop.Instance.IsOnUpgrade())
			{
				upgradeCoroutine = StartCoroutine(DoWorkshopUpgrade());
			}
			else
			{
				OnUpgradeEnded();
			}
		}
		
		/// <summary>
		/// Any running countdown is stopped before the timer is hidden, so the coroutine no longer
		/// writes to a hidden timer.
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

			CurrencyFx.ShowExpFx(transform.position, 
				Workshop.Instance.levelInfo.experienceReward);
		}
		
		void OnUpgradeStarted()
		{
			audioSource.clip = SoundsConfig.Instance.buildingUpgradeStarted;
			audioSource.Play();
			
			ShowUpgradeTimer();
		}
		
		void OnUpgradeEnded()
		{
			if (upgradeCoroutine != null)
			{
				StopCoroutine(upgradeCoroutine);
				upgradeCoroutine = null;
			}
                
			upgradeTimer.progressBar.UpdateValue(1);
			upgradeTimer.particles.SetActive(true);
			upgradeTimer.timerLabel.text = string.Empty;
			
			audioSource.clip = SoundsConfig.Instance.buildingUpgradeEnded;
			audioSource.Play();
		}
		
		IEnumerator DoWorkshopUpgrade()
		{
			upgradeTimer.progressBar.InitValues(1, 0);
			
			while (Workshop.Instance.IsOnUpgrade())
			{
				var dt = Workshop.Instance.GetTimeToUpgrade();
				upgradeTimer.timerLabel.text = GameHelper.TimeSpanToString(dt);
				upgradeTimer.progressBar.UpdateValue(1 - (dt.TotalMilliseconds / Workshop.Instance.levelInfo.upgradeTime.TotalMilliseconds));
				yield return new WaitForSecondsRealtime(1f);
			}
		}
		
		void ShowUpgradeItemTimer()
		{
			upgradeItemTimer.gameObject.SetActive(true);
			// An item with rune data takes its icon from the rune, otherwise from the item's data;
			// both paths sit under GameConfig.ItemIconsPath.
			bool isRune = PlayerItemsManager.Instance.GetWorkShopActiveItem().runeData != null;
			if(!isRune)
			{
				upgradeItemTimer.icon.overrideSprite =
					Resources.Load<Sprite>(GameConfig.ItemIconsPath
					                       + PlayerItemsManager.Instance.GetWorkShopActiveItem().data.Icon);
			}
			else
			{
				upgradeItemTimer.icon.overrideSprite =
					Resources.Load<Sprite>(GameConfig.ItemIconsPath
					                       + PlayerItemsManager.Instance.GetWorkShopActiveItem().runeData.icon);
			}

			// Only the OnUpgrade state starts a countdown; any other state of the active item is
			// shown as finished.
			if (PlayerItemsManager.Instance.GetWorkShopActiveItem().state == PlayerItemState.OnUpgrade)
			{
				upgradeItemCoroutine = StartCoroutine(DoItemUpgrade());
			}
			else
			{
				OnItemUpgradeEnded();
			}
		}
		
		void OnItemUpgradeEnded() {
			if (upgradeItemCoroutine != null) {
				StopCoroutine(upgradeItemCoroutine);
				upgradeItemCoroutine = null;
			}

			// Unlike the building timer, the item bar is filled with UpdateValues(1, 1), and no
			// sound plays.
			upgradeItemTimer.progressBar.UpdateValues(1, 1);
			upgradeItemTimer.timerLabel.text = string.Empty;
			upgradeItemTimer.particles.SetActive(true);
		}
		
		void OnItemUpgradeFinished(PlayerItem item) {
			if (upgradeItemCoroutine != null) {
				StopCoroutine(upgradeItemCoroutine);
				upgradeItemCoroutine = null;
			}
			
			upgradeItemTimer.gameObject.SetActive(false);
		}
	    /// <summary>
	    /// Cancelling reuses the finish path: the coroutine stops and the item timer hides.
	    /// </summary>
	    void OnItemUpgradeCancelled() {
	    	OnItemUpgradeFinished(null);
	    }
		
		IEnumerator DoItemUpgrade()
		{
			upgradeItemTimer.progressBar.InitValues(1, 0);
			
			PlayerItem item = PlayerItemsManager.Instance.GetWorkShopActiveItem();
			
			// The active item is fetched again after each wait, so the loop ends once the workshop
			// has no active item or that item leaves OnUpgrade.
			while (item != null && item.state == PlayerItemState.OnUpgrade)
			{
				var dt = item.GetTimeToUpgrade();
				upgradeItemTimer.timerLabel.text = GameHelper.TimeSpanToString(dt);
				// This is the same elapsed-share formula as the building timer: 15 minutes left of
				// 60 gives 0.75.
				upgradeItemTimer.progressBar.UpdateValue(1 - (dt.TotalMilliseconds / item.UpgradeTime.TotalMilliseconds));
				yield return new WaitForSecondsRealtime(1f);
				
				item = PlayerItemsManager.Instance.GetWorkShopActiveItem();
			}
		}

	    void UpdateRune()
	    {
		    // Only a rune in the workshop is affected: it is set to its upgraded charged state,
		    // and the item timer jumps to its finished look.
		    if (PlayerItemsManager.Instance.IsRune())
		    {
			    PlayerItemsManager.Instance.GetWorkShopActiveItem().SetUpgradedChargedState();
			    OnItemUpgradeEnded();
		    }
	    }
	}
}
