/*
 * Shows a localized combo name, fires the Animator's play trigger and starts the Spine show
 * animation whenever the shared game controller raises its combo-name event.
 */
using Gameplay;
using Spine.Unity;
using TMPro;
using UnityEngine;

public class ComboNameEffect : Singleton<ComboNameEffect> {
	public Animator myAnimator;

	public SkeletonAnimation skeletonAnim;
	public TMP_Text comboNameText;

	void OnEnable() {
		SharedGameController.OnPlayComboNameEffect += Init;
	}

	void OnDisable() {
		SharedGameController.OnPlayComboNameEffect -= Init;
	}

	public void Init(string comboName) {
		// The lookup key wraps the given name, so "Fire" reads "combos/FireName".
		comboNameText.text = I2.Loc.ScriptLocalization.Get("combos/" + comboName + "Name");
		myAnimator.SetTrigger("play");
		skeletonAnim.AnimationName = "01_show";
	}

	public void ComboAnimStartHide() {
		skeletonAnim.AnimationName = "02_hide";
	}
}
