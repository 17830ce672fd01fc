/*
 * Shows the platform's update alert, or opens the panel with a restart button that restarts the
 * game.
 */
using TMPro;

public class UpdateClientPanel : BasePanel
{
    public TMP_Text label;
    public UIButton button;

    public void ShowUpdate()
    {
        // Shows only the platform alert and does not open this panel.
        Singleton<PlatformPlugins>.Instance.platform.ShowUpdateAlert();
    }

    public void ShowRestart()
    {
        Show();
        button.gameObject.SetActive(true);
        label.text = I2.Loc.ScriptLocalization.Get("RestartClient");
    }

    public void OnButtonRestart()
    {
        SceneLoader.RestartGame();
    }
}
