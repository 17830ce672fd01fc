/*
 * The panel shows one level-up at a time; levels reported while it is visible are queued. Closing
 * it grants the sapphire reward, hides the panel, and then shows the next queued level or, if none
 * remain and rating is needed, the rate-game panel.
 */
using UnityEngine;
using UnityEngine.UI;

using I2.Loc;
using TMPro;
using System.Collections.Generic;
using System.Collections;

public class LevelUpPanel : BasePanel
{
    public Text levelNum;
    public TMP_Text sapphiresReward;
    public Button buttonClose;
    
    public GameObject sapphireIcon;

    CharacterLevelData levelInfo;

    Queue<int> levelsToShow = new Queue<int>();

    public int QueueLength => levelsToShow.Count;

    protected override void OnShow()
    {
        base.OnShow();

        buttonClose.interactable = false;
    }

    public void ShowWithLevel(int level)
    {
        if(gameObject.activeSelf)
        {
            // While the panel is active the level waits in the queue, so the reward shown now is
            // not overwritten.
            levelsToShow.Enqueue(level);
        }
        else
        {
            levelNum.text = level.ToString();
            levelInfo = CharacterLevelsDataStorage.Instance.GetByLevel(level);
            // The "+#" format turns a reward of 50 into "+50".
            sapphiresReward.text = levelInfo.sapphiresReward.ToString("+#");

            Show();
        }
    }

    void OnAnimationEnd()
    {
        // This is the only place that re-enables the close button after OnShow disables it.
        buttonClose.interactable = true;
    }

    public void CloseDialog()
    {
        // The reward comes from levelInfo, which ShowWithLevel set for the level currently
        // displayed.
        PlayerCurrencyManager.Instance.AddSapphires(levelInfo.sapphiresReward);
        
        CurrencyFx.ShowSapphiresFx(sapphireIcon.transform.position, levelInfo.sapphiresReward);
        
        Hide();

        if(levelsToShow.Count > 0)
        {
            int nextLevel = levelsToShow.Dequeue();
            ShowWithLevel(nextLevel);
        }
        else if(RateGamePanel.NeedToRate)
        {
            UIManagerCamp.Instance.rateGamePanel.Show();
        }
    }
}
