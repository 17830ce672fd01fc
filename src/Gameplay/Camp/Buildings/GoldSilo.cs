/*
 * Keeps the gold silo's camp view in step with PlayerCurrencyManager. Sprite, flag, sparce marker
 * and per-level collider follow the silo's level and stored gold, and an upgrade timer follows the
 * upgrade state. Manager events handled while enabled start, end and finish the timer, and OnStart
 * restores it on load. A coroutine refreshes the label and bar once per real-time second while an
 * upgrade runs. Ending an upgrade stops the coroutine and fills the bar; finishing one hides the
 * timer and refreshes the visuals.
 */
namespace Gameplay.Camp.Buildings
{
    using DG.Tweening;
    using UnityEngine;
    using System.Collections;

    public class GoldSilo : CampBuilding
    {
        public CampBuildingPanel dialog;
        public CampBuildingTimer upgradeTimer;
        public SpriteRenderer sprite;
        public BoxCollider2D[] colliders;
        public Transform sparce;
        public Vector3[] sparcePositions;

        Coroutine upgradeCoroutine;

        AudioSource audioSource;

        protected override void OnTouchUp()
        {
            dialog.Show(PlayerCurrencyManager.Instance.goldSilo);
        }

        protected override void OnAwake() {
            base.OnAwake();

            audioSource = GetComponent<AudioSource>();
        }

        protected override void OnStart()
		{
			// In offline mode nothing is set up, so sprite, collider and timer keep their scene
			// state.
			if (GameConfig.IsOfflineModeEnabled) return;
			
            UpdateSprite();
            UpdateCollider();

			// The timer is shown while an upgrade runs and whenever the manager does not report
			// the silo as upgraded; ShowUpgradeTimer then picks the running or finished look.
			if (PlayerCurrencyManager.Instance.IsGoldSiloOnUpgrade() || !PlayerCurrencyManager.Instance.IsGoldSiloUpgraded())
			{
				ShowUpgradeTimer();
			}
			else
			{
				upgradeTimer.gameObject.SetActive(false);
			}
		}
		
		protected override void OnEnabled() {
			PlayerCurrencyManager.OnGoldSiloStartUpgrade += OnUpgradeStarted;
			PlayerCurrencyManager.OnGoldSiloEndUpgrade += OnUpgradeEnded;
			PlayerCurrencyManager.OnGoldSiloFinishUpgrade += OnUpgradeFinished;
			PlayerCurrencyManager.OnGoldSiloAmountChanged += UpdateSprite;
		}
		
		protected override void OnDisabled() {
			PlayerCurrencyManager.OnGoldSiloStartUpgrade -= OnUpgradeStarted;
			PlayerCurrencyManager.OnGoldSiloEndUpgrade -= OnUpgradeEnded;
			PlayerCurrencyManager.OnGoldSiloFinishUpgrade -= OnUpgradeFinished;
			PlayerCurrencyManager.OnGoldSiloAmountChanged -= UpdateSprite;
		}

		void ShowUpgradeTimer()
		{
			upgradeTimer.gameObject.SetActive(true);
			
			if (PlayerCurrencyManager.Instance.IsGoldSiloOnUpgrade())
			{
				upgradeCoroutine = StartCoroutine(DoSiloUpgrade());
			}
			else
			{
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
			// The handle is cleared after stopping, so a later end or finish event skips the stop.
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
            UpdateCollider(); 

            upgradeTimer.gameObject.SetActive(false);

            CurrencyFx.ShowExpFx(transform.position, PlayerCurrencyManager.Instance.goldSilo.experienceReward);
		}

		private IEnumerator DoSiloUpgrade()
		{
			upgradeTimer.progressBar.InitValues(1, 0);
			
			while (PlayerCurrencyManager.Instance.IsGoldSiloOnUpgrade())
			{
				var dt = PlayerCurrencyManager.Instance.GetTimeToUpgradeGoldSilo();
				upgradeTimer.timerLabel.text = GameHelper.TimeSpanToString(dt);
				// Progress is the elapsed share: with 30 minutes left of a 2-hour upgrade, 1 -
				// 30/120 = 0.75.
				upgradeTimer.progressBar.UpdateValue(1 - (dt.TotalMilliseconds / PlayerCurrencyManager.Instance.goldSilo.upgradeTime.TotalMilliseconds));
				yield return new WaitForSecondsRealtime(1f);
			}
		}
		
		void UpdateSprite()
		{
			// Any stored gold above zero counts as full; this is not a capacity check.
			bool isFull = PlayerCurrencyManager.Instance.siloGoldAmount > 0;
			int level = PlayerCurrencyManager.Instance.goldSilo.levelNum;
			string spriteName = GameHelper.GetPathSiloSprite(level, isFull);
            
			sprite.sprite = Resources.Load<Sprite>(spriteName);
			
			// Flag positions are indexed from level 8, so level 8 uses flagPositions[0] and level
			// 10 uses flagPositions[2].
			if (level >= 8)
			{
				ShowFlag();
				flag.localPosition = flagPositions[level - 8];
			}
			else
			{
				HideFlag();
			}

			sparce.gameObject.SetActive(isFull);
			// sparcePositions needs one entry per level, indexed level - 1, and the marker is
			// moved even while hidden.
			sparce.localPosition = sparcePositions[level - 1];
		}

        void UpdateCollider()
        {
            // Only the collider at index level - 1 stays enabled, so level 3 enables colliders[2];
            // null slots are skipped.
            var index = PlayerCurrencyManager.Instance.goldSilo.levelNum - 1;

            for(var i=0; i<colliders.Length; i++)
            {
                BoxCollider2D currentCollider = colliders[i];
                if (currentCollider != null) {
                    currentCollider.enabled = (index == i);
                }
            }
        }
	}
}
