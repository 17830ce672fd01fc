/*
 * Sets a localized tutorial text and sizes its background to fit.
 */
using UnityEngine;
using TMPro;

public class TutorialHint : MonoBehaviour
{
	public TMP_Text tutorLabel;
	public RectTransform bgRect;
	public TutorialStep step = TutorialStep.unknown;
	
	public float offsetBgY = 20f;
	public float minBgHeight = 145f;
	
	private void Start () 
	{
		tutorLabel.text = I2.Loc.ScriptLocalization.Get("tutorial/" + step.ToString());
		tutorLabel.ForceMeshUpdate();
		// For example, a 100 rendered height plus 2 × 20 padding gives 140, raised to the 145
		// minimum.
		float h = tutorLabel.renderedHeight + offsetBgY * 2f;
        if (h < minBgHeight)
            h = minBgHeight;
        this.bgRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
	}
}
