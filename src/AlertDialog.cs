using System;

/// <summary>
/// An alert kept inside another dialog (the magic mirror's chest alert), always with OK and Cancel.
/// </summary>
public class AlertDialog : GameAlert
{
    public void ShowAlert(string text, Action callbackOk, Action callbackCancel)
    {
        ShowAlert(text, callbackOk, callbackCancel, ButtonsType.OkCancel);
    }
}
