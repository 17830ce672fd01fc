using System;
using System.Collections;
using SimpleJson;
using UnityEngine;

/// <summary>
/// Runs the tutorial: the groups of TutorialGroup in order, each a list of steps (Steps). The
/// profile's tutorialStage counts the groups the server has saved; TryStartTutorial starts the next
/// one, except the gold mine group, which TryShowGoldMineTutor starts. A step is completed by its
/// target (TutorialStepUI, TutorialStepScene) or by the code that sees it done; the next step
/// becomes active at the end of that frame, so every handler of the same tap still sees the step
/// it completed. In battle the next hint waits for UnpauseTutorial (the round's end).
/// SaveActiveTutorial sends TutorialIncr for the active group (a group ending unsaved is saved
/// then). Nothing starts while GameConfig.IsTutorialEnabled is off.
/// </summary>
public class TutorialManager : Singleton<TutorialManager>
{
    public delegate void Callback();
    public static event Callback OnTutorialOff;

    private static readonly TutorialStep[][] Steps =
    {
        new TutorialStep[0],
        new[] { TutorialStep.masterCardIntro, TutorialStep.selectCard, TutorialStep.showCardUpgrade, TutorialStep.selectCardSwap, TutorialStep.showDeck, TutorialStep.replaceCard, TutorialStep.selectDeckOne },
        new[] { TutorialStep.openPortal, TutorialStep.findEnemy, TutorialStep.battleViperSummon, TutorialStep.battleOrfSummon, TutorialStep.battleDiscardTroll, TutorialStep.battleWin },
        new[] { TutorialStep.openPortal, TutorialStep.decryptChest, TutorialStep.decryptChestInstantly, TutorialStep.openChest, TutorialStep.watchCards },
        new[] { TutorialStep.openPortal, TutorialStep.findEnemy, TutorialStep.comboPickTotemH, TutorialStep.comboPickTotemV, TutorialStep.comboFinalPickTotemH, TutorialStep.battleWin },
        new[] { TutorialStep.openPortal, TutorialStep.decryptSecondChest, TutorialStep.decryptSecondChestInst, TutorialStep.secondChestOpen, TutorialStep.watchCards },
        new[] { TutorialStep.openShop, TutorialStep.clickShopSlot },
        new[] { TutorialStep.openWorkshop, TutorialStep.pickShieldForDis, TutorialStep.pickItemForUpgrade, TutorialStep.instUpgradeItem },
        new[] { TutorialStep.upgradeGoldMine },
    };

    public TutorialHintUI hint;
    public float hintFadeTime = 0.3f;

    public TutorialStep activeTutorialStep = TutorialStep.unknown;
    public TutorialGroup activeTutorialGroup = TutorialGroup.none;
    /// <summary>
    /// Which scripted deck the tutorial battle deals: the first battle's or the combo battle's.
    /// </summary>
    public bool firstTutorBattle;

    private int stepIndex;
    private bool paused;
    private bool saved;
    private bool completing;
    private Coroutine fadeTask;

    private void Awake()
    {
        hint.gameObject.SetActive(false);
    }

    public bool IsTutorialActive()
    {
        return GameConfig.IsTutorialEnabled && activeTutorialGroup != TutorialGroup.none;
    }

    public bool IsAllTutorialsFinished()
    {
        return PlayerProfile.Instance.tutorialStage >= (int)TutorialGroup.upgrading;
    }

    public bool IsTutorGoldMineCompleted()
    {
        return PlayerProfile.Instance.tutorialStage >= (int)TutorialGroup.upgrading;
    }

    /// <summary>
    /// Shows the active step's hint again, or starts the next group of the main tutorial.
    /// </summary>
    public void TryStartTutorial()
    {
        if (!GameConfig.IsTutorialEnabled)
            return;

        if (activeTutorialGroup != TutorialGroup.none)
            ShowHint();
        else if (PlayerProfile.Instance.tutorialStage + 1 < (int)TutorialGroup.upgrading)
            StartGroup((TutorialGroup)(PlayerProfile.Instance.tutorialStage + 1));
    }

    /// <summary>
    /// Starts the gold mine group once the main tutorial is saved.
    /// </summary>
    public void TryShowGoldMineTutor()
    {
        if (GameConfig.IsTutorialEnabled && activeTutorialGroup == TutorialGroup.none
            && PlayerProfile.Instance.tutorialStage + 1 == (int)TutorialGroup.upgrading)
            StartGroup(TutorialGroup.upgrading);
    }

    public void MarkActiveStepAsCompleted()
    {
        if (!IsTutorialActive() || completing)
            return;

        completing = true;
        hint.gameObject.SetActive(false);
        StartCoroutine(NextStep());
    }

    /// <summary>
    /// Saves the active group on the server once; the callback gets the reply (a battle group's
    /// reply holds the battle reward).
    /// </summary>
    public void SaveActiveTutorial(Action<JsonObject> callback = null)
    {
        if (!IsTutorialActive() || saved)
            return;

        saved = true;
        PlayerProfile.Instance.tutorialStage = (int)activeTutorialGroup;
        NetworkManager.Instance.TutorialIncr(activeTutorialGroup, (response, code) =>
        {
            if (callback != null)
                callback(SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response));
        });
    }

    public void UnpauseTutorial()
    {
        paused = false;
        ShowHint();
    }

    /// <summary>
    /// Skips the rest of the tutorial on the server, then runs the callback.
    /// </summary>
    public void DropTutorial(Action callback)
    {
        NetworkManager.Instance.CheatDropTutorial((response, code) =>
        {
            Reset();
            PlayerProfile.Instance.tutorialStage = (int)TutorialGroup.upgrading;
            if (callback != null)
                callback();
        });
    }

    /// <summary>
    /// Stops the active group, for a restart of the game.
    /// </summary>
    public void Reset()
    {
        StopAllCoroutines();
        activeTutorialGroup = TutorialGroup.none;
        activeTutorialStep = TutorialStep.unknown;
        paused = saved = completing = false;
        hint.gameObject.SetActive(false);
    }

    /// <summary>
    /// Points the hint at the enabled target of the active step; hides it when there is none, while
    /// paused or while a step is completing.
    /// </summary>
    internal void ShowHint()
    {
        if (IsTutorialActive() && !paused && !completing)
        {
            foreach (var target in TutorialStepBase.enabledTargets)
            {
                var step = target.GetStep(activeTutorialStep);
                if (step != null && target.gameObject.activeInHierarchy)
                {
                    hint.Show(target, step);
                    if (fadeTask != null)
                        StopCoroutine(fadeTask);
                    fadeTask = StartCoroutine(FadeInHint());
                    return;
                }
            }
        }
        hint.gameObject.SetActive(false);
    }

    private void StartGroup(TutorialGroup group)
    {
        activeTutorialGroup = group;
        stepIndex = 0;
        activeTutorialStep = Steps[(int)group][0];
        paused = saved = completing = false;
        if (group == TutorialGroup.battle || group == TutorialGroup.comboBattle)
        {
            // The tutorial battles are fought against the scripted opponent of the tutorial config.
            firstTutorBattle = group == TutorialGroup.battle;
            GameController.opponentBattleInfo = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(
                Resources.Load<TextAsset>(GameConfig.TutorialBattleConfigPath).text);
        }
        ShowHint();
    }

    private IEnumerator NextStep()
    {
        yield return new WaitForEndOfFrame();

        completing = false;
        var steps = Steps[(int)activeTutorialGroup];
        if (++stepIndex < steps.Length)
        {
            activeTutorialStep = steps[stepIndex];
            paused = GameController.IsBattleActive;
            ShowHint();
            yield break;
        }

        SaveActiveTutorial();
        activeTutorialGroup = TutorialGroup.none;
        activeTutorialStep = TutorialStep.unknown;
        if (OnTutorialOff != null)
            OnTutorialOff();
    }

    private IEnumerator FadeInHint()
    {
        var canvasGroup = hint.GetComponent<CanvasGroup>();
        for (float t = 0f; t < hintFadeTime; t += Time.deltaTime)
        {
            canvasGroup.alpha = t / hintFadeTime;
            yield return null;
        }
        canvasGroup.alpha = 1f;
        fadeTask = null;
    }
}
