/*
 * Fills one level preview of the building panel: it loads the sprite by resource path and toggles
 * which labels are visible.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CampBuildingPreview : MonoBehaviour
{
	public Image image;

	public RectTransform imageRect;

	public TMP_Text levelLabel;

	public TMP_Text statsNames;

	public TMP_Text statsValues;

	public TMP_Text statsBonuses;

	public TMP_Text infoLabel;

	public void UpdateImage(string path)
	{
		image.overrideSprite = Resources.Load<Sprite>(path);
	}

	/// <summary>
	/// onlyInfo shows just infoLabel; otherwise the stats columns are shown, with bonuses only when
	/// bonusInfo is set.
	/// </summary>
	public void ShowStatsLabels(bool onlyInfo, bool bonusInfo)
	{
		statsNames.gameObject.SetActive(!onlyInfo);
		statsValues.gameObject.SetActive(!onlyInfo);
		statsBonuses.gameObject.SetActive(bonusInfo && !onlyInfo);
		infoLabel.gameObject.SetActive(onlyInfo);
	}
}
