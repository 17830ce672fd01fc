/*
 * Runs the end-of-battle dialog. It shows honor, gold and bonus gold from a BattleResultInfo,
 * plays the chest reveal that matches the result's chest type, and sends the player back to camp
 * or into a replay. Other systems listen through static events for music volume, replay start and
 * camera shake. Showing the dialog mutes music and subscribes to chest-animation-end and AFK
 * events; hiding it unsubscribes. UpdateInfo must run before ShowChest or OnChestAnimationEnded,
 * since both read the stored result.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BattleOverDialog : BasePanel
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public delegate void ShakeGameCamera();

	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public delegate void StartReplay();

	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public delegate void WatchReplay();

	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public delegate void MusicCallback(float volumeLinear);

	public TMP_Text gold;
	public TMP_Text honor;
	public Animator chestCommonAnimator;
	public GameObject chestCommonAnimation;
	public Animator chestMagicAnimator;
	public GameObject chestMagicAnimation;
	public Camera chestCamera;
	public TMP_Text bonusGoldLabel;
	public GameObject bonusGold;
	public GameObject chestAlert;
	
	[Header("New Magic Chest")]
	public Animator battleChestsAnimator;
	public GameObject battleChestObject;

	private BattleResultInfo resultInfo;

	[Header("Camera Shake Params")]
	public Vector3 punch = Vector3.forward;
	public int vibrato = 10;
	public float elasticity = 1;

	/// <summary>
	/// Hashes are computed once. The "Show Chest" state is played for all three chest kinds, and
	/// the IsMagic bool tells common from wild on the two chest animators.
	/// </summary>
	private int animShowCommonChest = Animator.StringToHash("Show Chest");
	private int animChestType = Animator.StringToHash("IsMagic");

	public static event ShakeGameCamera OnShakeGameCamera;
	public static event WatchReplay OnWatchReplayEvent;
	public static event StartReplay OnStartReplayEvent;
	public static event MusicCallback OnSetMusicVolume;

	protected override void OnShow()
	{
		base.OnShow();

		if (OnSetMusicVolume != null)
		{
			OnSetMusicVolume(0);
		}

		ChestAnimation.OnAnimationEnded += OnChestAnimationEnded;
		GameUpdater.OnAFKEvent += DisableChestCamera;
	}

	protected override void OnHide()
	{
		base.OnHide();
		ChestAnimation.OnAnimationEnded -= OnChestAnimationEnded;
		GameUpdater.OnAFKEvent -= DisableChestCamera;
	}
	
	public void OnChestAnimationEnded()
	{
		ChestInfo stashChestInfo = MasterCard.Instance.chestInStash;
		// The stash alert appears only for a common chest result while MasterCard already holds a
		// chest in the stash.
		if (this.resultInfo.chestType == "comn" && stashChestInfo != null)
		{
			this.chestAlert.SetActive(true);
		}
	}

	public void UpdateInfo(BattleResultInfo info)
	{
		this.resultInfo = info;
		if (honor != null)
			honor.text = info.honorValueChange.ToString("+#;-#;0");
		if (gold != null)
			gold.text = info.stolenGold.ToString("+#;-#;0");

		if (this.bonusGold != null)
		{
			// Bonus gold shows only when positive, for example 40 → "+40".
			if (this.resultInfo.bonusGold > 0)
			{
				this.bonusGold.SetActive(true);
				this.bonusGoldLabel.text = this.resultInfo.bonusGold.ToString("+#");
			}
			else
			{
				this.bonusGold.SetActive(false);
			}
		}
	}

	public void ToCamp()
	{
		if (OnSetMusicVolume != null)
		{
			// Restores the saved MusicVolume preference after OnShow muted music to 0; PlayerPrefs
			// returns 0 if nothing is saved.
			OnSetMusicVolume(PlayerPrefs.GetFloat("MusicVolume"));
		}

		ChestInfo chestInfo = MasterCard.Instance.chestInStash;
		// A common chest left in the stash is cleared before loading camp; other chest types stay
		// in the stash.
		if (chestInfo != null && chestInfo.chestType == "comn")
		{
			MasterCard.Instance.ClearStash();
		}
		
		SceneLoader.LoadScene(SceneType.Camp);
	}

	public void onBtnWatchReplay()
	{
		if (this.chestAlert != null)
		{
			this.chestAlert.SetActive(false);
		}
		// The replay path hides the dialog and turns off the alert and chest camera. It then
		// restores music and fires the watch and start replay events, in that order.
		this.Hide();
		if (this.chestCamera != null)
		{
			this.chestCamera.gameObject.SetActive(false);
		}
		if (OnSetMusicVolume != null)
		{
			OnSetMusicVolume(PlayerPrefs.GetFloat("MusicVolume"));
		}
		if (OnWatchReplayEvent != null)
		{
			OnWatchReplayEvent();
		}
		if (OnStartReplayEvent != null) {
			OnStartReplayEvent();
		}
	}

	public void ShakeCamera(float duration)
	{
		if (OnShakeGameCamera != null)
		{
			OnShakeGameCamera();
		}
	}

	public void ShowChest()
	{
		// "comn" plays the common chest, "big" plays the wild chest on the magic animator with
		// IsMagic set, and "magc" plays the battle chest; any other type shows nothing.
		switch (this.resultInfo.chestType)
		{
			case "comn":
				StartCoroutine(PlayCommonChestAnimation());
				break;
	        case "big":
	            StartCoroutine(PlayWildChestAnimation());
	            break;
			case "magc":
				StartCoroutine(PlayMagicChestAnimation());
				break;
		}
	}

	public void DisableChestCamera()
	{
		this.chestCamera.gameObject.SetActive(false);
	}

	private IEnumerator PlayCommonChestAnimation()
	{
		// Each animation waits for the end of the current frame before it enables the chest camera
		// and object and plays the show state.
		yield return new WaitForEndOfFrame();
		this.chestCamera.gameObject.SetActive(true);
		this.chestCommonAnimation.SetActive(true);
		this.chestCommonAnimator.SetBool(this.animChestType, false);
		this.chestCommonAnimator.Play(this.animShowCommonChest);
	}

	private IEnumerator PlayWildChestAnimation()
	{
        yield return new WaitForEndOfFrame();
        this.chestCamera.gameObject.SetActive(true);
        this.chestMagicAnimation.SetActive(true);
        this.chestMagicAnimator.SetBool(this.animChestType, true);
        this.chestMagicAnimator.Play(this.animShowCommonChest);
	}
	
	private IEnumerator PlayMagicChestAnimation()
	{
		yield return new WaitForEndOfFrame();
		this.chestCamera.gameObject.SetActive(true);
		this.battleChestObject.SetActive(true);
		this.battleChestsAnimator.Play(this.animShowCommonChest);
	}
}
