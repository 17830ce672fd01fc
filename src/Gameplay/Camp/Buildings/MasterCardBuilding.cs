/*
 * Shows the master card building in the camp. Its sprite and flag follow MasterCard's level, and
 * an upgrade timer follows MasterCard's upgrade events, which are handled only while the object is
 * enabled. During an upgrade a coroutine refreshes the countdown and bar once per real-time
 * second. Ending an upgrade stops the coroutine, fills the bar and plays a sound. Finishing one
 * hides the timer, updates the sprite and shows an experience effect.
 */
namespace Gameplay.Camp.Buildings
{
	using System;
	using System.Collections;
	using DG.Tweening;
	using UnityEngine;
	using Random = UnityEngine.Random;

	public class MasterCardBuilding : CampBuilding
	{
		public CampBuildingPanel dialog;
		public CampBuildingTimer upgradeTimer;
		public SpriteRenderer sprite;
		
		AudioSource audioSource;
		
		Coroutine upgradeCoroutine;

        protected override void OnTouchUp()
        {
			dialog.Show(MasterCard.Instance.levelInfo);
		}
		
		protected override void OnAwake() {
			base.OnAwake();

			audioSource = GetComponent<AudioSource>();
		}
		
		protected override void OnStart()
		{
			if (GameConfig.IsOfflineModeEnabled) return;
			
			UpdateSprite();
			
			// A timer is needed during an upgrade and whenever MasterCard does not report itself
			// upgraded; otherwise it starts hidden.
			if (MasterCard.Instance.IsOnUpgrade() || !MasterCard.Instance.IsUpgraded())
			{
				ShowUpgradeTimer();
			}
			else
			{
				upgradeTimer.gameObject.SetActive(false);
			}
		}
		
		
		protected override void OnEnabled() {
			MasterCard.OnStartUpgrade += OnUpgradeStarted;
			MasterCard.OnEndUpgrade += OnUpgradeEnded;
			MasterCard.OnFinishUpgrade += OnUpgradeFinished;
		}
		
		protected override void OnDisabled() {
			MasterCard.OnStartUpgrade -= OnUpgradeStarted;
			MasterCard.OnEndUpgrade -= OnUpgradeEnded;
			MasterCard.OnFinishUpgrade -= OnUpgradeFinished;
			
		}

		void ShowUpgradeTimer()
		{
			upgradeTimer.gameObject.SetActive(true);
			
			if (MasterCard.Instance.IsOnUpgrade())
			{
				upgradeCoroutine = StartCoroutine(DoMasterCardUpgrade());
			}
			else
			{
				// A shown timer with no running upgrade means the upgrade is over, so it goes
				// straight to the finished look, which also plays the end sound.
				OnUpgradeEnded();
			}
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
				MasterCard.Instance.levelInfo.experienceReward);
		}
		
		IEnumerator DoMasterCardUpgrade()
		{
			upgradeTimer.progressBar.InitValues(1, 0);
			
			// The loop exits once MasterCard stops reporting an upgrade; the full bar comes from
			// OnUpgradeEnded, not from here.
			while (MasterCard.Instance.IsOnUpgrade())
			{
				var dt = MasterCard.Instance.GetTimeToUpgrade();
				upgradeTimer.timerLabel.text = GameHelper.TimeSpanToString(dt);
				upgradeTimer.progressBar.UpdateValue(1 - (dt.TotalMilliseconds / MasterCard.Instance.levelInfo.upgradeTime.TotalMilliseconds));
				yield return new WaitForSecondsRealtime(1f);
			}
		}
		
		void UpdateSprite()
		{
			int level = MasterCard.Instance.levelInfo.levelNum;
			string spriteName = GameHelper.GetPathMasterCardSprite(level);
			sprite.sprite = Resources.Load<Sprite>(spriteName);
			
			// Levels 1 to 4 show the flag at flagPositions[level - 1]; level 5 and above hide it.
			int flagLevel = level - 1;
			
			if (flagLevel < 4)
			{
				ShowFlag();
				flag.localPosition = flagPositions[flagLevel];
			}
			else
			{
				HideFlag();
			}
		}
	}
}
