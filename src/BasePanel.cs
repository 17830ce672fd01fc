using UnityEngine;
using TMPro;

/// <summary>
/// Base of every dialog. Show activates the panel, builds it the first time (InitDialog), then runs
/// OnShow, the open sound and OnDialogShow. Hide runs OnHide and OnDialogHide and deactivates the
/// panel at once, so gameObject.activeSelf tells whether the dialog is shown.
/// </summary>
public class BasePanel : MonoBehaviour
{
    public delegate void DialogCallback(BasePanel dialog);
    public static event DialogCallback OnDialogShow;
    public static event DialogCallback OnDialogHide;

    public TMP_Text titleLabel;
    [SerializeField] protected AudioSource audioSource;

    private bool initialized;
    private bool shown;

    public virtual void Show()
    {
        gameObject.SetActive(true);
        if (!initialized)
        {
            initialized = true;
            if (audioSource == null)
                audioSource = GetComponent<AudioSource>();
            InitDialog();
        }

        OnShow();
        // A panel that hid itself while showing is not reported as shown.
        if (!gameObject.activeSelf)
            return;

        shown = true;
        PlayOpenSound();
        if (OnDialogShow != null)
            OnDialogShow(this);
    }

    /// <summary>
    /// Does nothing for a panel that is not shown.
    /// </summary>
    public void Hide()
    {
        if (!gameObject.activeSelf)
            return;

        shown = false;
        OnHide();
        if (OnDialogHide != null)
            OnDialogHide(this);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A dialog destroyed while shown (a scene change) runs OnHide, so the handlers its OnShow
    /// added to static events go with it.
    /// </summary>
    private void OnDestroy()
    {
        if (shown)
        {
            shown = false;
            OnHide();
        }
    }

    protected virtual void InitDialog()
    {
    }

    protected virtual void OnShow()
    {
    }

    protected virtual void OnHide()
    {
    }

    protected virtual void PlayOpenSound()
    {
        if (audioSource != null)
            audioSource.PlayOneShot(SoundsConfig.Instance.uiOpenDialog);
    }

    protected void SetTitleLabel(string text)
    {
        titleLabel.text = text;
    }
}
