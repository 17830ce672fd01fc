/*
 * Base behaviour for clickable camp buildings. It forwards Unity lifecycle calls to empty virtual
 * hooks that subclasses override, and routes pointer clicks to OnTouchUp. While a tutorial is
 * active, a click passes only if this object's TutorialStepScene step is active and accepts
 * completion. It also shows or hides an animated flag and raises a static event when an upgrade
 * finishes.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

public class CampBuilding : MonoBehaviour, IPointerClickHandler
{
	public Transform flag;
	public Vector3[] flagPositions;

	protected int flagAnimationId = Animator.StringToHash ("StartFlag");
	private Animator flagAnimator;
    private TutorialStepScene tutorStep;

    public delegate void BuildingUpgraded (GameObject building);
	public static event BuildingUpgraded OnBuildingUpgraded;

	public void OnPointerClick(PointerEventData eventData)
	{
        // During a tutorial, a building with no step, or with an inactive step, ignores clicks.
        // Outside a tutorial every click reaches OnTouchUp.
        if (TutorialManager.Instance.IsTutorialActive())
        {
            if (tutorStep == null || !tutorStep.IsStepActive())
                return;

            if (!tutorStep.TryMarkAsCompleted())
                return;
        }

		OnTouchUp ();
    }
	
	/// <summary>
	/// Caches the flag animator and tutorial step before calling OnAwake, so subclass hooks can
	/// already use them.
	/// </summary>
	private void Awake()
	{
		if (flag != null) {
			flagAnimator = flag.gameObject.GetComponent<Animator> ();
		}

        tutorStep = GetComponent<TutorialStepScene>();
        OnAwake();
	}

	private void Start()
	{
		OnStart ();
	}

	private void OnEnable()
	{
		OnEnabled ();
	}

	private void OnDisable()
	{
		OnDisabled ();
	}

	protected virtual void OnAwake()
	{
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnEnabled()
	{
	}

	protected virtual void OnDisabled()
	{
	}

	protected virtual void OnTouchUp()
	{
	}

	protected void ShowFlag()
	{
		// Starts the animation only when the flag is inactive, so repeated calls don't restart it.
		// The random normalized start time keeps flags on different buildings out of step.
		if (flag != null && !flag.gameObject.activeSelf) {
			flag.gameObject.SetActive (true);
			flagAnimator.Play (flagAnimationId, -1, UnityEngine.Random.value);
		}
	}

	protected void HideFlag()
	{
		if (flag != null)
		{
			flag.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Overrides should call base so that static OnBuildingUpgraded listeners receive this
	/// building's GameObject.
	/// </summary>
	protected virtual void OnUpgradeFinished ()
	{
		if (OnBuildingUpgraded != null) {
			OnBuildingUpgraded (gameObject);
		}
	}
}
