/*
 * Holds the parts of a building's upgrade timer: progress bar, icon and label. It turns the
 * particle object off whenever the timer is enabled or disabled, so the particles start hidden
 * each time the timer is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CampBuildingTimer : MonoBehaviour
{
	public ProgressBar progressBar;
	public Image icon;
	public TMP_Text timerLabel;
    public GameObject particles;

    private void OnEnable()
    {
        if (particles != null)
        {
            particles.SetActive(false);
        }
    }

    private void OnDisable ()
	{
        if (particles != null)
        {
            particles.SetActive(false);
        }
    }
}
