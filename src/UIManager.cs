using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// Battle scene UI: the turn text and the sudden death animation, the wait overlay while the final
/// sync runs, and the battle-over dialog with the result (again after a replay). Its static events
/// carry the debug and replay controls to GameController and the unit views.
/// </summary>
public class UIManager : MonoBehaviour
{
    public delegate void BattleResultCallback(BattleResultInfo result);
    public delegate void Callback();
    public delegate void BoolCallback(bool value);

    public static event BattleResultCallback OnDebugStopBattle;
    public static event Callback OnCancelReplayWatching;
    public static event BoolCallback OnShowUnitDebugUI;

    public BattleOverDialog battleOverDialog;
    public GameObject waitPanel;
    public GameObject cancelReplayButton;
    public GameObject suddenDeathAnimation;
    public TMP_Text battleText;

    private void OnEnable()
    {
        GameController.OnWaitFinalSync += OnWaitFinalSync;
        GameController.OnBattleOverEvent += OnBattleOver;
        GameController.OnStopSuddenDeathAnimation += OnStopSuddenDeathAnimation;
        SharedGameController.OnShowTextEvent += ShowBattleText;
    }

    private void OnDisable()
    {
        GameController.OnWaitFinalSync -= OnWaitFinalSync;
        GameController.OnBattleOverEvent -= OnBattleOver;
        GameController.OnStopSuddenDeathAnimation -= OnStopSuddenDeathAnimation;
        SharedGameController.OnShowTextEvent -= ShowBattleText;
    }

    /// <summary>
    /// The rules send a term ("playerTurn", "enemyTurn"), or an empty text when a sudden death
    /// round starts; its animation runs until the next turn text.
    /// </summary>
    private void ShowBattleText(string text)
    {
        suddenDeathAnimation.SetActive(string.IsNullOrEmpty(text));
        if (!string.IsNullOrEmpty(text))
            battleText.text = ScriptLocalization.Get(text);
    }

    private void OnWaitFinalSync()
    {
        waitPanel.SetActive(true);
    }

    private void OnBattleOver(BattleResultInfo result)
    {
        waitPanel.SetActive(false);
        cancelReplayButton.SetActive(false);
        battleOverDialog.UpdateInfo(result);
        battleOverDialog.Show();
        battleOverDialog.ShowChest();
    }

    private void OnStopSuddenDeathAnimation()
    {
        suddenDeathAnimation.SetActive(false);
    }

    /// <summary>
    /// The replay overlay's cancel button.
    /// </summary>
    public void OnBtnCancelReplay()
    {
        if (OnCancelReplayWatching != null) OnCancelReplayWatching();
    }

    public static void DebugStopBattle(BattleResultInfo result)
    {
        if (OnDebugStopBattle != null) OnDebugStopBattle(result);
    }

    public static void ShowUnitDebugUI(bool value)
    {
        GameConfig.ShowUnitDebugUI = value;
        if (OnShowUnitDebugUI != null) OnShowUnitDebugUI(value);
    }
}
