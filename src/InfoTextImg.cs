/*
 * Reusable floating text element with an optional mana icon. Whatever clip sits in audioClip plays
 * once each time the object is enabled. Reset restores the icon, font size, scale and clip before
 * reuse.
 */
using TMPro;
using UnityEngine;

public class InfoTextImg : MonoBehaviour
{

    #region Fields

    public TMP_Text msg;
    public Transform manaIconTr;
    private const int _defaultFontSize = 36;
    public AudioClip audioClip;
    public AudioSource audioSource;

    #endregion

    #region Properties

    /// <summary>
    /// Flag for callers to mark the element as taken; nothing in this class reads it.
    /// </summary>
    public bool inUse { get; set; }

    #endregion

    #region Functions

    public void showManaIcon()
    {
        manaIconTr.gameObject.SetActive(true);
    }

    public void Reset()
    {
        manaIconTr.gameObject.SetActive(false);
        msg.fontSize = _defaultFontSize;
        transform.localScale = Vector3.one;
        audioClip = null;
    }

    #endregion

    private void OnEnable()
    {
        if (audioClip != null)
        {
            audioSource.PlayOneShot(audioClip);
        }
    }
}
