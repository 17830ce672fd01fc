using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The Battle scene's layout: GameController with what it reads that the engine's wiring cannot make up. Six
/// spawn points per side (each with the point an attacker of that slot stands on), the hand's four
/// cards under the target of the battle tutorial's steps, the live parent of unit views and texts,
/// the discard zone at the bottom of the screen, the combo name's effect, the battle-over chests' animation event, and the controls'
/// handlers: the end-turn button, each hand card's press and release, the replay's cancel, the battle-over dialog's buttons.
/// </summary>
public class BattleLayout : MonoBehaviour
{
    /// <summary>A hand card's press and release run GameController's handlers with the card's index, as its event trigger does.</summary>
    class HandCard : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        internal GameController gc;
        internal int index;
        public void OnPointerDown(PointerEventData eventData) { gc.OnPointerDown(index); }
        public void OnPointerUp(PointerEventData eventData) { gc.OnPointerUp(index); }
    }

    void Awake()
    {
        // GameController wakes once its scene objects are set (its Awake fills the text pool under prefabsParent)
        var root = new GameObject("GameController");
        root.SetActive(false);
        var gc = root.AddComponent<GameController>();
        gc.playerSpawnPoints = SpawnPoints("playerSpawnPoint", -1);
        gc.enemySpawnPoints = SpawnPoints("enemySpawnPoint", 1);
        gc.prefabsParent = new GameObject("prefabsParent");
        gc.prefabsParent.transform.SetParent(transform, false);

        var hand = new GameObject("hand").AddComponent<RectTransform>();
        hand.SetParent(transform, false);
        hand.gameObject.SetActive(false); // its tutorial target wakes with its steps set, as the scene holds them
        gc.playerCards = Enumerable.Range(0, 4).Select(i =>
        {
            var card = new GameObject("card" + i);
            card.transform.SetParent(hand, false);
            card.AddComponent<CanvasGroup>();
            var pointer = card.AddComponent<HandCard>();
            pointer.gc = gc;
            pointer.index = i;
            return card.AddComponent<GameCardControl>();
        }).ToArray();
        hand.gameObject.AddComponent<TutorialStepUI>().steps = new[] { TutorialStep.battleViperSummon, TutorialStep.battleOrfSummon, TutorialStep.battleDiscardTroll,
            TutorialStep.comboPickTotemH, TutorialStep.comboPickTotemV, TutorialStep.comboFinalPickTotemH }
            .Select(s => new TutorialStepObject { tutorialStep = s, arrowType = TutorialHintArrow.BotCenter }).ToArray();
        hand.gameObject.SetActive(true);

        var discardZone = new GameObject("discardZone") { tag = "DiscardZone" };
        var zone = discardZone.AddComponent<RectTransform>();
        zone.SetParent(transform, false);
        zone.pivot = Vector2.zero;
        zone.sizeDelta = new Vector2(Screen.width, Screen.height / 5f);
        discardZone.AddComponent<Image>();
        gc.tutorialButton.AddComponent<Button>().onClick.AddListener(gc.OnEndTurn); // the end-turn button, shown in the tutorial only
        // the combo name shown over the battle when a combo is played
        new GameObject("comboNameEffect", typeof(RectTransform)).AddComponent<ComboNameEffect>().transform.SetParent(transform, false);
        // the replay overlay's cancel button, shown by the replay button and hidden when the battle is over (in a live battle it would end the battle)
        var ui = FindObjectOfType<UIManager>();
        var cancel = ui.cancelReplayButton.AddComponent<Button>();
        cancel.onClick.AddListener(ui.OnBtnCancelReplay);
        // the battle-over chests' clips end in ChestAnimation.OnAnimationEnd (the tutorial's battleWin, the stash alert)
        var over = ui.battleOverDialog;
        foreach (var animator in new[] { over.chestCommonAnimator, over.chestMagicAnimator, over.battleChestsAnimator })
            animator.gameObject.AddComponent<ChestAnimation>();
        NewButton("toCampButton", over.transform).onClick.AddListener(over.ToCamp);
        var replay = NewButton("replayButton", over.transform);
        replay.onClick.AddListener(over.onBtnWatchReplay);
        replay.onClick.AddListener(() => cancel.gameObject.SetActive(true));
        // the "no free slot" alert holds its text
        var alertText = new GameObject("text", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI));
        alertText.transform.SetParent(over.chestAlert.transform, false);
        alertText.GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("alertNoFreeChestSlot");
        // the dialog and its "no free slot" alert are hidden until the battle is over, its chests (and their camera) until one plays;
        // the final sync's wait panel, the discard zone's highlight and the sudden death's animation until they are needed
        foreach (var hidden in new[] { over.chestAlert, over.chestCommonAnimation, over.chestMagicAnimation, over.battleChestObject, over.chestCamera.gameObject,
            ui.waitPanel, gc._discardHighlight, cancel.gameObject, ui.suddenDeathAnimation })
            hidden.SetActive(false);
        over.gameObject.SetActive(false);
        root.SetActive(true);
    }

    static Button NewButton(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.AddComponent<Button>();
    }

    /// <summary>A side's six spawn points, from the middle outwards; the first child is where an attacker stands.</summary>
    Transform[] SpawnPoints(string name, int side)
    {
        return Enumerable.Range(0, 6).Select(i =>
        {
            var point = new GameObject(name + i).transform;
            point.SetParent(transform, false);
            point.position = new Vector3(side * (2 + i), 0, 0);
            new GameObject("attackPoint").transform.SetParent(point, false);
            point.GetChild(0).localPosition = new Vector3(-side, 0, 0);
            return point;
        }).ToArray();
    }
}
