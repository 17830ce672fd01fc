using UnityEngine;

/// <summary>What each scene with a UIManagerBase holds for its dialogs: the block and update panels, hidden until shown; their buttons restart the game.</summary>
public class BaseDialogsLayout : MonoBehaviour
{
    void Awake()
    {
        var ui = FindObjectOfType<UIManagerBase>();
        ui.blockGamePanel.buttonClose.button.onClick.AddListener(ui.blockGamePanel.OnButtonRestart);
        ui.updateClientPanel.button.button.onClick.AddListener(ui.updateClientPanel.OnButtonRestart);
        ui.blockGamePanel.gameObject.SetActive(false);
        ui.updateClientPanel.gameObject.SetActive(false);
    }
}
