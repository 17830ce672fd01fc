/*
 * Blocking error panel. It picks its message and whether the close button appears from the error
 * context, then shows itself; the restart button reloads the game through SceneLoader.
 */
using TMPro;
using UnityEngine.SceneManagement;
using I2.Loc;

public class BlockGamePanel : BasePanel
{
	public UIButton buttonClose;
	public TMP_Text labelInfo;
	public TMP_Text debugLabelInfo;
	
	protected override void InitDialog()
	{
		base.InitDialog();
        this.debugLabelInfo.gameObject.SetActive(false);
		
	}

	public void ShowAFK()
	{
		this.labelInfo.text = ScriptLocalization.Get("gameErrorAfk");
		this.buttonClose.gameObject.SetActive(true);
		this.Show();
	}

    public void Show(string data, int statusCode, int errorCode)
    {
        // Lockdown shows downtime text, and the close button is hidden only in the loader scene.
        // Other errors during battle show battle text with close. Elsewhere, close is hidden for
        // the speedhack code, and status 401 shows either a dedicated text for error 619 or the
        // generic 401 text.
        if (errorCode == (int)EResposeCode.WRSC_API_LOCKDOWN)
        {
            this.labelInfo.text = ScriptLocalization.Get("downtimeInfo");
            this.buttonClose.gameObject.SetActive(SceneManager.GetActiveScene().name != SceneType.SceneLoader.ToString());
        }
        else if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals(SceneType.Battle.ToString()))
        {
	        this.buttonClose.gameObject.SetActive(true);
            this.labelInfo.text = ScriptLocalization.Get("gameErrorBattle");
        }
        else
        {
	        this.buttonClose.gameObject.SetActive(errorCode != GameConfig.SpeedhackErrorCode);

	        if (statusCode == 401)
	        {
		        this.labelInfo.text = ScriptLocalization.Get(errorCode == 619 ? "unknownUnicornError" : "gameError401");
	        }
	        else
	        {
		        this.labelInfo.text = ScriptLocalization.Get("gameError");
	        }
        }
        this.Show();
    }

	public void OnButtonRestart()
	{
		SceneLoader.RestartGame();
	}

}
