using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The alert dialog: a text with OK, or with OK and Cancel. A button hides the alert, then runs
/// its callback, if any.
/// </summary>
public class GameAlert : BasePanel
{
    public TMP_Text label;
    public GameObject buttonCancel;

    private Action callbackOk;
    private Action callbackCancel;

    public void ShowAlert(string text, Action callbackOk, Action callbackCancel, ButtonsType btnsType)
    {
        label.text = text;
        this.callbackOk = callbackOk;
        this.callbackCancel = callbackCancel;
        buttonCancel.SetActive(btnsType == ButtonsType.OkCancel);
        Show();
    }

    public void OnButtonOk()
    {
        Close(callbackOk);
    }

    public void OnButtonCancel()
    {
        Close(callbackCancel);
    }

    private void Close(Action callback)
    {
        callbackOk = callbackCancel = null;
        Hide();
        if (callback != null)
            callback();
    }
}
