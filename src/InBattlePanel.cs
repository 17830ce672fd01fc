/*
 * When shown, the panel displays a searching status and then either loads the battle scene after a
 * one-second pause or asks the server for an opponent. Offline mode, an active tutorial and mirror
 * fights take the pause path. On the server path two requests run in sequence: finding a battle
 * fills the opponent info, then starting the battle stores its response as opponentBattleInfo and
 * loads the battle scene. Both error callbacks handle 404 and 400/503 the same way, showing a
 * localized message and the close button and returning true. Every other code returns false.
 */
using System.Collections;
using I2.Loc;
using TMPro;
using SimpleJson;

using UnityEngine;

// ReSharper disable once CheckNamespace
public class InBattlePanel : BasePanel
{
    public GameObject closeButton;

    public TMP_Text statusLabel;

    protected override void OnShow()
    {
        base.OnShow();

        // The close button stays hidden during the search and is revealed only by a handled
        // failure.
        closeButton.SetActive(false);
        statusLabel.text = ScriptLocalization.Get("labelSeach");

        // Offline mode, an active tutorial and mirror fights skip the server search; the tutorial
        // and mirror fights take their opponent info from the shipped configs.
        if (GameConfig.IsOfflineModeEnabled || TutorialManager.Instance.IsTutorialActive() || Cheats.IsMirrorFight)
        {
            // In offline mode opponentBattleInfo is left as it already is, because only the
            // non-offline cases load local info.
            if (!GameConfig.IsOfflineModeEnabled) GameController.opponentBattleInfo = GameController.LoadLocalBattleInfo();
            StartCoroutine(SearchOfflineOpponent());
            return;
        }

        // The battle start request is issued only from this success callback, so a failed search
        // never starts a battle.
        NetworkManager.Instance.FindBattle((response, code) =>
            {
                Debug.Log(response);
                var opponentInfo = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
                GameController.FillOpponentInfo(opponentInfo);
                StartBattle();
            },
            (data, code) =>
            {
                Debug.Log("Search opponent failed!");

                if (code == 404)
                {
                    statusLabel.text = ScriptLocalization.Get("labelNoEnemy");
                    closeButton.SetActive(true);
                    return true;
                }

                if (code == 400 || code == 503)
                {
                    statusLabel.text = ScriptLocalization.Get("battleUnavailable");
                    closeButton.SetActive(true);
                    return true;
                }

                return false;
            });
    }

    void StartBattle()
    {
        NetworkManager.Instance.StartBattle((response, code) =>
        {
            Debug.Log(response);
            var battleInfo = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            // The start response replaces whatever FillOpponentInfo wrote into opponentBattleInfo
            // before the scene loads.
            GameController.opponentBattleInfo = battleInfo;
            SceneLoader.LoadScene(SceneType.Battle);
        }, (data, code) =>
        {
            Debug.Log("Battle start failed!");

            if (code == 404)
            {
                statusLabel.text = ScriptLocalization.Get("labelNoEnemy");
                closeButton.SetActive(true);
                return true;
            }

            if (code == 400 || code == 503)
            {
                statusLabel.text = ScriptLocalization.Get("battleUnavailable");
                closeButton.SetActive(true);
                return true;
            }

            return false;
        });
    }

    IEnumerator SearchOfflineOpponent()
    {
        // The search label stays on screen for one second before the scene switch.
        yield return new WaitForSeconds(1);
        SceneLoader.LoadScene(SceneType.Battle);
    }
}
