/*
 * For each building upgrade event, spawns a copy of the status label at the building, moves it up
 * by textMoveDist over textMoveTime seconds, then destroys it.
 */
using Gameplay.Camp;
using UnityEngine;
using DG.Tweening;

public class WorldCanvasManager : MonoBehaviour {
	public GameObject buildingStatusLabel;

	public float textMoveDist = 1f;
	public float textMoveTime = 0.5f;

	void OnEnable() {
		CampBuilding.OnBuildingUpgraded += OnBuildingUpgraded;
	}

	void OnDisable() {
		CampBuilding.OnBuildingUpgraded -= OnBuildingUpgraded;
	}

	void OnBuildingUpgraded(GameObject building) {
		// Copies are parented to this canvas.
		GameObject text = Instantiate(buildingStatusLabel, transform);
		text.SetActive(true);
		text.transform.position = building.transform.position;

		text.transform.DOMoveY(text.transform.position.y + textMoveDist, textMoveTime).OnComplete(() => {
			Destroy(text);
		});
	}
}
