/*
 * Drives the battle-search panel, which shows the portal and the chest slots. A search calls
 * FindBattle, and on success calls StartBattle and then loads the Battle scene; offline mode loads
 * the scene after one second instead. DisableInteraction locks the buttons while a search runs.
 * The failure handlers unlock them and set a status message for codes 404, 400 and 503.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MagicMirrorMenu : BasePanel
{
    [Header("Magic Mirror")]
    public Button searchButton;
    public TextMeshProUGUI searchButtonText;
    public GameObject portal;
    public Button portalCloseButton;
    public TextMeshProUGUI portalCloseButtonText;
    public TextMeshProUGUI status;
    public GameObject portalParticles;

    [Header("Chests")]
    public ChestSlotControl[] chestsSlots;
    public AlertDialog chestAlert;

    private static NetworkManager.RequestCallback avc;

    /// <summary>
    /// Handlers are added before base.OnShow, and OnHide removes the same three, so repeated show
    /// and hide cycles do not stack subscriptions.
    /// </summary>
    protected override void OnShow()
    {
        MasterCard.OnChestUnstash += UpdateChestsPanel;
        OnDialogHide += OnUIDialogHidden;
        OnDialogShow += OnUIDialogShown;
        
        base.OnShow();

        status.text = string.Empty;
        DisableInteraction(false);

        portal.SetActive(true);

        searchButtonText.text = ScriptLocalization.Get("buttonFindEnemy");
        portalCloseButtonText.text = ScriptLocalization.Buttons.ToCamp;

        // In offline mode the chest slots are not refreshed from MasterCard and keep their
        // previous view.
        if (!GameConfig.IsOfflineModeEnabled)
            UpdateChestsPanel();
    }

    protected override void OnHide()
    {
        base.OnHide();

        MasterCard.OnChestUnstash -= UpdateChestsPanel;
        OnDialogHide -= OnUIDialogHidden;
        OnDialogShow -= OnUIDialogShown;
    }

    public void OnCloseBtn()
    {
        MasterCard.Instance.ClearStash();
        Hide();

        if (RateGamePanel.NeedToRate)
            UIManagerCamp.Instance.rateGamePanel.Show();
    }

    private void OnUIDialogShown(BasePanel panel)
    {
        // The portal particles are visible only while exactly one dialog is counted as shown. This
        // handler and the one for hidden dialogs apply the same rule.
        portalParticles.SetActive(UIManagerCamp.Instance.shownDialogCount == 1);
    }

    private void OnUIDialogHidden(BasePanel panel)
    {
        portalParticles.SetActive(UIManagerCamp.Instance.shownDialogCount == 1);
    }

    /// <summary>
    /// After the panel opens, an alert is shown. Its callback clears the stash and hides the panel
    /// again.
    /// </summary>
    public void ShowWithChestAlert()
    {
        Show();

        chestAlert.ShowAlert(ScriptLocalization.Get("alertNoFreeChestSlot"), null,() =>
        {
            MasterCard.Instance.ClearStash();
            Hide();
        });
    }

    private void UpdateChestsPanel()
    {
        // The slots pair by index, so MasterCard.chestsSlots needs at least as many entries as
        // this array.
        for (int j = 0; j < chestsSlots.Length; j++)
        {
            ChestSlotControl slotControl = chestsSlots[j];
            slotControl.UpdateInfo(MasterCard.Instance.chestsSlots[j]);
        }
    }

    public void OnBtnSearch()
    {
        MasterCard.Instance.ClearStash();

        if (GameConfig.IsOfflineModeEnabled)
        {
            StartCoroutine(SearchOfflineOpponent());
        }
        else
        {
            // The opponent info from the FindBattle reply must be stored before StartBattle, which
            // requests the battle itself.
            NetworkManager.Instance.FindBattle(
                (string response, int code) =>
                {
                    Debug.Log(response);
                    var resp = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);
                    GameController.FillOpponentInfo(resp);
                    StartBattle();
                },
                (string data, int code) =>
                {
                    Debug.Log("Search opponent failed!");
                    // For 404, 400 and 503, the handler shows a message, unlocks the buttons and
                    // returns true. For any other code it returns false and leaves the buttons
                    // locked.
                    if (code == 404)
                    {
                        status.text = ScriptLocalization.Get("labelNoEnemy");
                        DisableInteraction(false);
                        return true;
                    }

                    if (code == 400 || code == 503)
                    {
                        status.text = ScriptLocalization.Get("battleUnavailable");
                        DisableInteraction(false);
                        return true;
                    }

                    return false;
                });
        }

        // The buttons are locked and "searching" is shown right after the request is issued. The
        // offline coroutine path is locked the same way.
        DisableInteraction(true);
        status.text = ScriptLocalization.Get("labelSeach");
    }

    private void StartBattle()
    {
        NetworkManager.Instance.StartBattle(
            (string response, int code) =>
            {
                Debug.Log(response);
                var resp = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);
                GameController.opponentBattleInfo = resp;
                Hide();
                SceneLoader.LoadScene(SceneType.Battle);
            },
            (string data, int code) =>
            {
                Debug.Log("Battle start failed!");
                if (code == 404)
                {
                    status.text = ScriptLocalization.Get("labelNoEnemy");
                    DisableInteraction(false);
                    return true;
                }

                if (code == 400 || code == 503)
                {
                    status.text = ScriptLocalization.Get("battleUnavailable");
                    DisableInteraction(false);
                    return true;
                }

                return false;
            });
    }

    private void DisableInteraction(bool disable)
    {
        // The same flag covers the close button, the search button and every chest slot button.
        portalCloseButton.interactable = searchButton.interactable = !disable;

        for (int i = 0; i < chestsSlots.Length; i++)
        {
            chestsSlots[i].button.interactable = !disable;
        }
    }

    System.Collections.IEnumerator SearchOfflineOpponent()
    {
        // WaitForSeconds uses scaled time, unlike the realtime wait in the chest timer.
        yield return new WaitForSeconds(1f);

        SceneLoader.LoadScene(SceneType.Battle);
    }
}
