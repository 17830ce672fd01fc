/*
 * Camp building that shows its flag, and an optional red flag, at a random animation point on
 * start. It opens the assigned panel on each click that the base class lets through.
 */
using System;
using UnityEngine;

public class CastleBuilding : CampBuilding
{
	public BasePanel targetDialog;
	public GameObject redFlag;

    protected override void OnStart()
	{
		base.OnStart ();
		ShowFlag ();

		if (redFlag != null) {
			redFlag.SetActive (true);
			redFlag.GetComponent<Animator>().Play (flagAnimationId, -1, UnityEngine.Random.value);
		}
	}

	protected override void OnTouchUp()
	{
		targetDialog.Show ();
	}
}
