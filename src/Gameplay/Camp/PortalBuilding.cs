/*
 * Shows a chest-decrypt timer over the portal. On start it picks the first occupied MasterCard
 * chest slot whose chest is not Ready. Chest-slot events then start the countdown, switch the
 * timer to its done look, or hide it once a chest is opened. Only one countdown runs at a time,
 * held in chestTask.
 */
namespace Gameplay.Camp
{
	using System;
	using System.Collections.Generic;
	using Gameplay.Camp.Buildings;
	using UnityEngine;
	using System.Collections;
	using Random = UnityEngine.Random;
	
	public class PortalBuilding : CampBuilding
	{
		public BasePanel dialog;
		public CampBuildingTimer chestTimer;
		
		Coroutine chestTask;

        protected override void OnTouchUp()
		{
			if (dialog != null) dialog.Show();
		}
		
		protected override void OnStart()
		{
			List<ChestSlot> slots = MasterCard.Instance.chestsSlots;
			ChestInfo chestInfo = null;
			
			for (int i = 0; i < slots.Count; i++)
			{
				ChestSlot slot = slots[i];
				
				if (slot.status != ChestSlotStatus.Occupied) continue;
				// Ready chests are skipped, so when no other slot is occupied the timer starts
				// hidden.
				if (slot.chest.GetStatus() == ChestStatus.Ready) continue;
				
				chestInfo = slot.chest;
				break;
			}
			
			if (chestInfo != null)
			{
				ShowChestTimer(chestInfo);
			}
			else
			{
				chestTimer.gameObject.SetActive(false);
			}
		}
		
		
		protected override void OnEnabled() {
			ChestSlotControl.OnChestStartDecrypt += ShowChestTimer;
			ChestSlotControl.OnChestEndDecrypt += OnChestDecrypted;
			ChestSlotControl.OnChestOpen += OnChestOpened;
		}
		
		protected override void OnDisabled() {
			ChestSlotControl.OnChestStartDecrypt -= ShowChestTimer;
			ChestSlotControl.OnChestEndDecrypt -= OnChestDecrypted;
			ChestSlotControl.OnChestOpen -= OnChestOpened;
		}
		
		void ShowChestTimer(ChestInfo chest)
		{
			chestTimer.gameObject.SetActive(true);

			chestTimer.icon.overrideSprite = SpritesConfig.Instance.GetChestIcon(chest);
			
			if (chest.GetStatus() == ChestStatus.Decrypting)
			{
				// Any earlier countdown is stopped first, so a new decrypt replaces it instead of
				// two coroutines writing to one timer.
				if (chestTask != null) StopCoroutine(chestTask);
				chestTask = StartCoroutine(DoChestDecrtypting(chest));
			}
			else
			{
				OnChestDecrypted(chest);
			}
		}
		
		void OnChestDecrypted(ChestInfo chest)
		{
			if (chestTask != null)
			{
				StopCoroutine(chestTask);
				chestTask = null;
			}
			
			chestTimer.gameObject.SetActive(true);
			
			chestTimer.icon.overrideSprite = SpritesConfig.Instance.GetChestIcon(chest);
			
			chestTimer.particles.SetActive(true);
			chestTimer.progressBar.InitValues(1,1);
			chestTimer.timerLabel.text = string.Empty;
		}
		
		void OnChestOpened(ChestInfo chest)
		{
			chestTimer.gameObject.SetActive(false);
		}
		
		IEnumerator DoChestDecrtypting(ChestInfo chest)
		{
			// The bar counts elapsed seconds against decryptETA: with an ETA of 3600 s and 900 s
			// left, it shows 2700 of 3600.
			chestTimer.progressBar.InitValues(chest.decryptETA.TotalSeconds, 0);
			
			while (true)
			{
				var time = chest.GetTimeToDecrypt();
				chestTimer.timerLabel.text = GameHelper.TimeSpanToString(time);
				chestTimer.progressBar.UpdateValue(chest.decryptETA.TotalSeconds - time.TotalSeconds);
				
				// The label and bar are written before this check, so the zero reading is shown
				// before OnChestDecrypted switches to the done look.
				if (time.Equals(TimeSpan.Zero)) break;
				
				yield return new WaitForSecondsRealtime(1f);
			}
			
			OnChestDecrypted(chest);
		}
	}
}
