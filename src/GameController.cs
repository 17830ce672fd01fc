/*
 * Runs the client side of one battle. Awake and Start build a BattleInfo from the static opponent
 * payload set before the scene loads, preload every unit and effect prefab, create the battle
 * model and fill the panels and hand. FixedUpdate then steps the model once per tick through
 * BattleController, and the shared simulation raises events that these handlers turn into unit
 * views, bars, floating texts, effects and card animations. The player's card choices are written
 * into the model, recorded per round for replay and, outside offline, tutorial and mirror fights,
 * sent to the server. At game over the result is built locally or from the final sync response and
 * broadcast.
 */
using System.Collections;
using SimpleJson;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Purchasing;
using DG.Tweening;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Tag that at least one raycast hit must carry for a card released after a downward drag to be
    /// discarded in OnPointerUp.
    /// </summary>
    private const string DiscardZoneTag = "DiscardZone";
    private const float ReturnCardTime = 0f;

    //jsonObject, переданный при входе на арену
    internal static JsonObject opponentBattleInfo;
    /// <summary>
    /// Opponent fields copied from the matchmaking payload by FillOpponentInfo; Start reads them
    /// into the enemy stats panel whenever the tutorial is not active.
    /// </summary>
    internal static int enemyHonor;
    internal static int enemyLevel;
    internal static string enemySocialID;
    internal static string enemyCharacterName;
    /// <summary>
    /// Chooses how Start gets the enemy avatar: a real player's profile is requested by
    /// enemySocialID, a bot's photo URL is formatted from _enemyProfileId.
    /// </summary>
    internal static bool isEnemyBot;
    internal static string _enemyProfileId;
    //ГРАФИКА
    public SpriteRenderer backgroundSprite;
    /// <summary>
    /// UpdateBackgroundSprite picks one of these at random and loads it from Resources under
    /// "Textures/".
    /// </summary>
    private static readonly string[] backgroundSpritesNames = new string[] { "scene_brightfield", "scene_cemetery", "scene_steppe" };
    public GameObject gameScene;
    public PlayerStatsUI playerStatsUI;
    public PlayerStatsUI enemyStatsUI;
    //точки спавна для сторонников магов
    public Transform[] playerSpawnPoints;
    /// <summary>
    /// Both spawn point arrays are indexed by slot id. Each transform is where that slot's unit
    /// stands, its tag names the unit's render layer, and its first child is the spot an attacker
    /// moves to when fighting that unit. Start reads the first maxSpawnPoints entries of each
    /// array.
    /// </summary>
    public Transform[] enemySpawnPoints;

    /// <summary>
    /// Plays the deck animations; StartBattle waits until its base layer reaches the Idle state
    /// before the battle loop is unpaused.
    /// </summary>
    public Animator animCardPlayer;

    /// <summary>
    /// Hand card views, indexed like battleModel.playerCards. OnUpdateCardView also copies every
    /// updated card into the last entry, and OnEnablePlayerCard changes the alpha of every entry
    /// except the last two.
    /// </summary>
    public GameCardControl[] playerCards;

    public GameObject tutorialButton;

    /// <summary>
    /// Source of pooled unit views, effects and floating texts; Awake loads into it every name this
    /// battle can ask for, so later lookups by name find a prefab.
    /// </summary>
    public PrefabsPool prefabsPool;
    public GameObject prefabsParent;
    public GameObject vFxParent;

    /// <summary>
    /// Subtracted from the touch point in world space while dragging, so the dragged card sits 0.75
    /// units left of and 1.5 units above the finger.
    /// </summary>
    private readonly Vector3 CardOffset = new Vector3(0.75f, -1.5f, 0);
    /// <summary>
    /// Distance and duration of the upward tween used by both floating text paths.
    /// </summary>
    public float textMoveDist = 1.0f;
    public float textMoveTime = 0.5f;
    public float textCritScaleTime = 0.2f;
    /// <summary>
    /// Delay before the rise starts, used only by AnimateInfoText; hp texts are delayed by
    /// _fixedTextAppearingDelay instead.
    /// </summary>
    public float textSpecialActionDelay;
    /// <summary>
    /// Per text already under a unit, a new hp text waits this long: with three texts there, the
    /// next one appears after 0.6 seconds.
    /// </summary>
    private readonly float _fixedTextAppearingDelay = 0.2f;

    public Color colorRed;
    public Color colorGreen;
    public Color colorBlue;
    public Color colorYellow;
    public Color colorWhite;

    /// <summary>
    /// Multiplied componentwise with a crit text's scale for the first half of its pulse.
    /// </summary>
    public Vector3 textCritScale = new Vector3(2, 2, 2);


    /// <summary>
    /// Discard highlight: OnMouseEnter shows it only while a card is being dragged, OnMouseExit
    /// hides it, and every pointer release hides it.
    /// </summary>
    public GameObject _discardHighlight;

    /// <summary>
    /// Awake loads each combo effect into the pool under the effect object's name.
    /// </summary>
    [Space(1)]
    [Header("Combos FXs")]
    public BattleFX[] comboFX;

    [Space(1)]
    [Header("Crit Camera Shaking")]
    public AnimationCurve critShakeAmplitude;
    /// <summary>
    /// ShakeTimer moves the scene by dir * curve(t) * force: with force 0.8 and a curve value of
    /// 0.5 the scene is displaced by 0.4 units.
    /// </summary>
    public float critShakeForce = 0.8f;
    public float critShakeDuration = 0.25f;
    /// <summary>
    /// Running shake coroutine or null; ShakeCameraPosition uses it to stop an earlier shake and
    /// restore the scene before starting a new one.
    /// </summary>
    private IEnumerator shakingCor;
    /// <summary>
    /// Scene position before the current shake; its x and y are written back when the shake ends or
    /// is interrupted.
    /// </summary>
    private Vector3 savedShakePos;
   

    [Space(1)]
    [Header("Battle Runes")]
    public BattleRune battleRuneInst;
    /// <summary>
    /// Parents for the rune icons Awake creates for each side.
    /// </summary>
    public Transform playerBattleRunesHolder;
    public Transform enemyBattleRunesHolder;
    /// <summary>
    /// Indexed like the item lists they were built from, so the slot of any skipped item stays
    /// null.
    /// </summary>
    private BattleRune[] playerBattleRunes;
    private BattleRune[] enemyBattleRunes;

    #region BATTLE OVER SCREEN

    [Space(1)]
    [Header("Battle Over Objects")]
    [SerializeField]
    private GameObject _victoryObject;
    /// <summary>
    /// ShakeCamera shakes only one of these two objects, picked by battleResult.playerWon.
    /// </summary>
    [SerializeField]
    private GameObject _defeatObject;

    /// <summary>
    /// Arguments for DOTween's DOShakePosition in ShakeCamera: duration in seconds, strength,
    /// vibrato and randomness in degrees.
    /// </summary>
    private const float _battleOverShakeDuration = 0.4f;
    private const float _battleOverShakeStrength = 13f;
    private const int _battleOverShakeVibration = 10;
    private const float _battleOverShakeRandomness = 60f; 

    #endregion
    
    /// <summary>
    /// Simulation state created from battleInfo in Start; WatchReplay replaces it with a fresh
    /// model built from the same info.
    /// </summary>
    private BattleModel battleModel;

    //для быстрого доступа, какой айтем содержит какой спривайт
    private Dictionary<ItemType, string> playerEquipmentVisual;
    /// <summary>
    /// Item type to sprite maps passed to AddEquipment when a character unit spawns; Start falls
    /// back to an empty enemy map when none was sent.
    /// </summary>
    private Dictionary<ItemType, string> enemyEquipmentVisual;

    /// <summary>
    /// First child of each slot's spawn point, used as the position an attacker moves to when that
    /// slot's unit is the target.
    /// </summary>
    private Transform[] playerOpponentSpawnPoins;
    private Transform[] enemyOpponentSpawnPoins;
    private UnitView[] playerUnits;
    private UnitView[] enemyUnits;
    /// <summary>
    /// Player and enemy spawn points interleaved and then sorted by tag in Start; every unit view
    /// receives this array when it moves.
    /// </summary>
    private Transform[] unitsLines;

    /// <summary>
    /// While true FixedUpdate does nothing. It starts true and only ResumeBattle clears it;
    /// AbortBattle, StopReplay and DebugStopBattle set it again.
    /// </summary>
    private bool pauseUpdate = true;
    /// <summary>
    /// Makes ProcessGameOver run only once per battle or replay; WatchReplay clears it.
    /// </summary>
    private bool gameOver;
    /// <summary>
    /// Ticks since the current round started, passed to BattleController.UpdateRound and reset to 0
    /// at each round end.
    /// </summary>
    private int roundTicks;
    /// <summary>
    /// Rounds finished so far; the index into the recorded choices during replay and the counter
    /// behind the every-fifth-round sync.
    /// </summary>
    private int roundsCompleted;
    /// <summary>
    /// Three parallel lists with one entry per round: the player's discard tick, played card index
    /// and card tick. They are appended during a live battle and read back by round number in a
    /// replay.
    /// </summary>
    private List<int> discardTicks = new List<int>();
    private List<int> playedCards = new List<int>();
    private List<int> playedCardTick = new List<int>();


    /// <summary>
    /// Built once in Awake; Start and WatchReplay both create battle models from it, so a replay
    /// uses the same seeds and decks.
    /// </summary>
    private BattleInfo battleInfo;
    /// <summary>
    /// Set by ProcessGameOver or the final sync callback; a finished replay and StopReplay announce
    /// it again, and ShakeCamera reads playerWon from it.
    /// </summary>
    private BattleResultInfo battleResult;
    private int cardsShown;

    //комманда сервера для полной синхронизации
    private const int battleSyncRound = 5;

    /// <summary>
    /// Static. While true the pointer handlers ignore input and FixedUpdate feeds recorded choices
    /// instead of sending requests; Start resets it to false.
    /// </summary>
    internal static bool isReplay = false;

    /// <summary>
    /// Filled once by LoadEquipmentConfig and shared by all instances; GetItemVisualInfo looks
    /// items up in it.
    /// </summary>
    internal static Dictionary<string, ItemVisualInfo> equipmentConfig;
    /// <summary>
    /// True from OnEnable to OnDisable of this controller.
    /// </summary>
    internal static bool IsBattleActive = false;
    public delegate void BattleOver(BattleResultInfo result);
    /// <summary>
    /// These static events are invoked without a null check, so each needs at least one subscriber
    /// by the time it is raised.
    /// </summary>
    public static event BattleOver OnBattleOverEvent;
    public delegate void Callback();
    public static event Callback OnWaitFinalSync;
    public static event Callback OnStopSuddenDeathAnimation;

    /// <summary>
    /// Touch position at press, compared with the release position to tell a play from a downward
    /// drag toward the discard zone.
    /// </summary>
    private Vector2 _downPosition;
    /// <summary>
    /// World position of the pressed card, restored by ClearCardData; Vector3.zero is read as
    /// nothing to restore.
    /// </summary>
    private Vector3 _cardPosition;
    /// <summary>
    /// Card being dragged; while set, Update moves it with the touch and OnMouseEnter and
    /// OnMouseExit toggle the discard highlight.
    /// </summary>
    private Transform _cardTransform;

    public Transform CardTransform { get { return _cardTransform; } }

    /// <summary>
    /// Set only through the OnEnablePlayerCard event; while false presses are ignored and releases
    /// just put the card back.
    /// </summary>
    private bool _cardsIsEnabled;

    private Camera _camera;

    /// <summary>
    /// Shared message text for the too many units and low mana notices, shown above the player's
    /// character.
    /// </summary>
    public TMP_Text mainInfoText;

    [Space(1)]
    [Header("Audio clips")]
    public AudioClip missSound;
    public AudioClip critSound;

    /// <summary>
    /// Animator state hashes. The three arrays are indexed by battleModel.playerCardIndex in
    /// PlayUnitStateAnimation, so that index must be 0 to 2 whenever a card animation state
    /// arrives.
    /// </summary>
    private int animStartDeckId = Animator.StringToHash("Start_Deck");
    private int[] animReplaceCardId = new int[] { Animator.StringToHash("Replace_Card"), Animator.StringToHash("Replace_Card_1"), Animator.StringToHash("Replace_Card_2") };
    private int[] animTableCardId = new int[] { Animator.StringToHash("Table_Card"), Animator.StringToHash("Table_Card_Right_1"), Animator.StringToHash("Table_Card_Right_2") };
    private int[] newCardAnimId = new int[] { Animator.StringToHash("New_Card"), Animator.StringToHash("New_Card_1"), Animator.StringToHash("New_Card_2") };

    /// <summary>
    /// Anchored position mainInfoText is reset to before each notice, because its tween moves the
    /// text upward.
    /// </summary>
    private Vector3 _mainInfoDefaultPosition = new Vector3(0, -200, 0);

    #region getters setters
    
    /// <summary>
    /// Attaches every handler this controller serves to the static simulation, UI and network
    /// events. OnDisable removes the same list; a handler left attached would keep a disabled
    /// controller receiving static events.
    /// </summary>
    private void OnEnable()
    {
        SharedGameController.OnPlayUnitAnimation += PlayUnitStateAnimation;

        SharedGameController.OnUpdateUnitHp += UpdateUnitHp;
        SharedGameController.OnUpdateUnitMana += UpdateUnitMana;
        SharedGameController.OnUpdateUnitManaregen += UpdateUnitManaregen;
        SharedGameController.OnUnitReceivedHeal += UnitReceivedHeal;
        SharedGameController.OnUnitReceivedDamage += UnitReceivedDamage;
        SharedGameController.OnUnitReceivedMana += UnitReceivedMana;
        SharedGameController.OnMoveUnitToTarget += MoveUnitToTarget;
        SharedGameController.OnMoveUnitFromTarget += MoveUnitFromTarget;
        SharedGameController.OnDisplayUnitMessage += DisplayUnitActionInfo;

        SharedGameController.OnUpdateUnitVisualEffects += UpdateUnitVisualEffects;

        SharedGameController.OnSpawnUnit += SpawnUnit;
        SharedGameController.OnEnablePlayerCardEvent += OnEnablePlayerCard;
        SharedGameController.OnUpdateCardViewEvent += OnUpdateCardView;
        SharedGameController.OnUpdateAllDeckViewEvent += OnUpdateAllCardsView;
        SharedGameController.OnRemoveUnit += RemoveUnit;
        SharedGameController.OnShowUnitView += EnableUnitView;
        SharedGameController.OnPlayFxOnUnit += PlayFxOnUnit;
        SharedGameController.OnGetFxOnUnit += GetFxOnUnit;
        UnitView.OnPlayFxOnUnit += PlayFxOnUnit;

        SharedGameController.OnUnitAnimationAttackNormal += PlayUnitAttackNormalAnimation;
        SharedGameController.OnUnitAnimationAttackSpecial += PlayUnitAttackSpecialAnimation;
        SharedGameController.OnStopUnitMovement += StopUnitMovement;

        SharedGameController.OnPlayChainLightFxOnUnit += PlayChainLightFxOnUnit;
        SharedGameController.OnPlayStunFxOnUnit += PlayStunFxOnUnit;
        SharedGameController.OnPlayShieldFxOnUnit += PlayShieldFxOnUnit;

        SharedGameController.OnPlayRageAnimation += PlayRageAnimation;

        // The battle over dialog and the end of the chest animation both trigger the result object
        // shake.
        BattleOverDialog.OnShakeGameCamera += ShakeCamera;
        ChestAnimation.OnAnimationEnded += ShakeCamera;
        UIManager.OnDebugStopBattle += DebugStopBattle;
        BattleOverDialog.OnStartReplayEvent += WatchReplay;
        UIManager.OnCancelReplayWatching += StopReplay;
        SocialInterface.OnGotSocialProfile += OnGotEnemyProfile;
        NetworkManager.OnServerError += OnServerError;
        NetworkManager.OnNeedRestart += AbortBattle;

        SharedGameController.OnPlayComboEffect += PlayComboEffect;

        // Marks a battle scene as running for code that reads this static flag.
        IsBattleActive = true;
    }
    /// <summary>
    /// Detaches exactly the handlers added in OnEnable and clears IsBattleActive.
    /// </summary>
    private void OnDisable()
    {
        SharedGameController.OnPlayUnitAnimation -= PlayUnitStateAnimation;

        SharedGameController.OnUpdateUnitHp -= UpdateUnitHp;
        SharedGameController.OnUpdateUnitMana -= UpdateUnitMana;
        SharedGameController.OnUpdateUnitManaregen -= UpdateUnitManaregen;
        SharedGameController.OnUnitReceivedHeal -= UnitReceivedHeal;
        SharedGameController.OnUnitReceivedDamage -= UnitReceivedDamage;
        SharedGameController.OnUnitReceivedMana -= UnitReceivedMana;
        SharedGameController.OnMoveUnitToTarget -= MoveUnitToTarget;
        SharedGameController.OnMoveUnitFromTarget -= MoveUnitFromTarget;
        SharedGameController.OnDisplayUnitMessage -= DisplayUnitActionInfo;


        SharedGameController.OnUpdateUnitVisualEffects -= UpdateUnitVisualEffects;

        SharedGameController.OnSpawnUnit -= SpawnUnit;
        SharedGameController.OnEnablePlayerCardEvent -= OnEnablePlayerCard;
        SharedGameController.OnUpdateCardViewEvent -= OnUpdateCardView;
        SharedGameController.OnUpdateAllDeckViewEvent -= OnUpdateAllCardsView;
        SharedGameController.OnRemoveUnit -= RemoveUnit;
        SharedGameController.OnShowUnitView -= EnableUnitView;
        SharedGameController.OnPlayFxOnUnit -= PlayFxOnUnit;
        SharedGameController.OnGetFxOnUnit -= GetFxOnUnit;
        UnitView.OnPlayFxOnUnit -= PlayFxOnUnit;

        SharedGameController.OnUnitAnimationAttackNormal -= PlayUnitAttackNormalAnimation;
        SharedGameController.OnUnitAnimationAttackSpecial -= PlayUnitAttackSpecialAnimation;
        SharedGameController.OnStopUnitMovement -= StopUnitMovement;

        SharedGameController.OnPlayChainLightFxOnUnit -= PlayChainLightFxOnUnit;
        SharedGameController.OnPlayStunFxOnUnit -= PlayStunFxOnUnit;
        SharedGameController.OnPlayShieldFxOnUnit -= PlayShieldFxOnUnit;
        SharedGameController.OnPlayRageAnimation -= PlayRageAnimation;

        BattleOverDialog.OnShakeGameCamera -= ShakeCamera;
        ChestAnimation.OnAnimationEnded -= ShakeCamera;
        UIManager.OnDebugStopBattle -= DebugStopBattle;
        BattleOverDialog.OnStartReplayEvent -= WatchReplay;
        UIManager.OnCancelReplayWatching -= StopReplay;
        SocialInterface.OnGotSocialProfile -= OnGotEnemyProfile;
        NetworkManager.OnServerError -= OnServerError;
        NetworkManager.OnNeedRestart -= AbortBattle;

        SharedGameController.OnPlayComboEffect -= PlayComboEffect;

        IsBattleActive = false;
    }

    /// <summary>
    /// Drops the static opponent payload; the next battle needs it set again before its Awake runs
    /// LoadBattleInfo.
    /// </summary>
    private void OnDestroy()
    {
        opponentBattleInfo = null;
    }

    #endregion

    /// <summary>
    /// Builds battleInfo and preloads into the pool every prefab this battle can use: both
    /// characters, each deck card's effects and the creatures its action summons (followed
    /// recursively), rune and item effects of both sides, the shared death and spawn effects and
    /// the combo effects. It also creates the rune icons for both sides.
    /// </summary>
    private void Awake()
    {
        List<string> unitsPrefabs = new List<string>();
        List<string> vFxPrefabs = new List<string>();
        // Has to come first: every later step here and in Start reads battleInfo.
        battleInfo = LoadBattleInfo();
        //парсим объекты боя
        ParseBattlePrefabs(battleInfo.playerInfo, unitsPrefabs, vFxPrefabs);
        ParseBattlePrefabs(battleInfo.enemyInfo, unitsPrefabs, vFxPrefabs);

        //добавляем вфх эффекиы рун
        List<PlayerItem> playerRunes = PlayerItemsManager.Instance.equipmentRunes;
        // Effects of the player's equipped runes; the enemy loop below takes every item id it was
        // sent, whatever its type.
        for (int i = 0; i < playerRunes.Count; i++)
        {
            ItemData itemData = ItemsDataStorage.Instance.GetById(playerRunes[i].itemId);
            //skip nonexisting items (just in case)
            if (itemData == null)
            {
                continue;
            }
            if (itemData.vFxCache != null)
                vFxPrefabs.AddRange(itemData.vFxCache);
        }
        // An enemy sent without item ids gets no item effects and, outside mirror fights, no rune
        // array at all.
        if (battleInfo.enemyInfo.characterInfo.itemsId != null)
        {
            for (int i = 0; i < battleInfo.enemyInfo.characterInfo.itemsId.Count; i++)
            {
                ItemData itemData = ItemsDataStorage.Instance.GetById(battleInfo.enemyInfo.characterInfo.itemsId[i]);
                //skip nonexisting items (just in case)
                if (itemData == null)
                {
                    continue;
                }
                if (itemData.vFxCache != null)
                    vFxPrefabs.AddRange(itemData.vFxCache);
            }
        }


        //инициализация рун
        var playerRunesEnumerator = PlayerItemsManager.Instance.equipmentRunes;
        // Sized to the full rune list; a slot stays null when its item is unknown, has no level 0
        // data, is not a rune or is not available in this battle.
        playerBattleRunes = new BattleRune[playerRunesEnumerator.Count];
        // In a mirror fight the enemy receives a copy of each player rune at the same index, and
        // the enemy's own item ids are not used for runes.
        if (Cheats.IsMirrorFight)
            enemyBattleRunes = new BattleRune[playerRunesEnumerator.Count];
        for (int i = 0; i < playerRunesEnumerator.Count; i++)
        {
            ItemData itemData = ItemsDataStorage.Instance.GetById(playerRunesEnumerator[i].itemId);
            //skip nonexisting items (just in case)
            if (itemData == null)
            {
                continue;
            }
            // Level 0 data supplies the item effect id whose specialType initialises the rune
            // icon.
            ItemLevelData levelData = itemData.GetInfoByLevel(0);
            if (itemData != null && itemData.type.Equals(ItemType.Rune) && levelData != null)
            {
                // Runes that IsAvailableInBattle rejects get no icon on either side.
                if (playerRunesEnumerator[i].IsAvailableInBattle())
                {
                    BattleRune rune = Instantiate(battleRuneInst, Vector3.zero, Quaternion.identity);
                    rune.transform.SetParent(playerBattleRunesHolder, false);
                    ItemEffectData effectData = BattleHelper.GetItemEffectData(levelData.itemDataId);
                    rune.Init(playerRunesEnumerator[i].itemId, PlayerSide.Player, effectData.specialType);

                    playerBattleRunes[i] = rune;
                    if (Cheats.IsMirrorFight)
                    {
                        BattleRune enemyRune = Instantiate(battleRuneInst, Vector3.zero, Quaternion.identity);
                        enemyRune.transform.SetParent(enemyBattleRunesHolder, false);
                        enemyRune.Init(playerRunesEnumerator[i].itemId, PlayerSide.Enemy, effectData.specialType);
                        enemyBattleRunes[i] = enemyRune;
                    }
                }
            }
        }
        // Outside mirror fights enemy runes come from its item ids; unknown items, items without
        // level 0 data and non-rune items are skipped and leave a null slot.
        if (!Cheats.IsMirrorFight && battleInfo.enemyInfo.characterInfo.itemsId != null)
        {
            enemyBattleRunes = new BattleRune[battleInfo.enemyInfo.characterInfo.itemsId.Count];

            for (int i = 0; i < battleInfo.enemyInfo.characterInfo.itemsId.Count; i++)
            {
                ItemData itemData = ItemsDataStorage.Instance.GetById(battleInfo.enemyInfo.characterInfo.itemsId[i]);
                //skip nonexisting items (just in case)
                if (itemData == null)
                {
                    continue;
                }
                ItemLevelData levelData = itemData.GetInfoByLevel(0);
                //skip nonexisting items (just in case)
                if (levelData == null)
                {
                    continue;
                }
                if (!itemData.type.Equals(ItemType.Rune))
                    continue;

                BattleRune rune = Instantiate(battleRuneInst, Vector3.zero, Quaternion.identity);
                rune.transform.SetParent(enemyBattleRunesHolder, false);
                ItemEffectData effectData = BattleHelper.GetItemEffectData(levelData.itemDataId);
                rune.Init(battleInfo.enemyInfo.characterInfo.itemsId[i], PlayerSide.Enemy, effectData.specialType);

                enemyBattleRunes[i] = rune;
            }
        }
        //грузим префабы
        for (int i = 0; i < unitsPrefabs.Count; i++)
            prefabsPool.LoadUnit(unitsPrefabs[i]);
        // The death and spawn effects are loaded for every battle, whatever the decks contain.
        prefabsPool.LoadFx("death");
        prefabsPool.LoadFx("spawn");
        // Floating texts are pooled under prefabsParent and are parented back there after each
        // animation.
        prefabsPool.LoadTextPool(prefabsParent.transform);
        //грузим визуальные эффекты
        for (int i = 0; i < vFxPrefabs.Count; i++)
            prefabsPool.LoadFx(vFxPrefabs[i]);
        // Combo effects are loaded by the effect object's name, the same names PlayComboEffect
        // later asks the pool for.
        for (int i = 0; i < comboFX.Length; i++)
        {
            Debug.Log("NAME FX: " + comboFX[i].name);
            prefabsPool.LoadFx(comboFX[i].name);
        }
    }

    /// <summary>
    /// Finishes setup once Awake has built battleInfo: background, spawn point tables, equipment
    /// maps, battle model, stats panels and the initial hand. It then restarts the deck start
    /// animation and launches StartBattle, which unpauses the loop once that animation reaches
    /// Idle.
    /// </summary>
    private void Start()
    {
        _camera = Camera.main;
        _cardPosition = Vector3.zero;
        // Card animations run at one and a half times their authored speed.
        animCardPlayer.speed = 1.5f;
        #region load view and data
        //configure background image 
        UpdateBackgroundSprite();
        //schedule battle spawn points data

        //инициализируем спавн поинты для юнитов
        playerOpponentSpawnPoins = new Transform[battleInfo.maxSpawnPoints];
        // Opponent spots and unit views are sized by maxSpawnPoints from the battle config, so
        // each side has that many slots.
        enemyOpponentSpawnPoins = new Transform[battleInfo.maxSpawnPoints];
        // Holds both sides, hence twice the slot count.
        unitsLines = new Transform[battleInfo.maxSpawnPoints * 2];

        // Interleaves the sides: with maxSpawnPoints 3 the array is P0, E0, P1, E1, P2, E2 before
        // sorting. Each spawn point array needs at least maxSpawnPoints entries, each with a
        // child.
        for (int i = 0, e = 0; i < battleInfo.maxSpawnPoints; i++, e += 2)
        {
            Transform player = playerSpawnPoints[i];
            unitsLines[e] = player;

            Transform enemy = enemySpawnPoints[i];
            unitsLines[e + 1] = enemy;

            playerOpponentSpawnPoins[i] = player.GetChild(0);
            enemyOpponentSpawnPoins[i] = enemy.GetChild(0);
        }

        // Sorting by tag groups the lines by their render layer tag; Array.Sort is not stable, so
        // lines sharing a tag may end up in any order.
        Array.Sort(unitsLines, (a, b) => a.gameObject.tag.CompareTo(b.gameObject.tag));

        //schedule enemy equipment
        playerEquipmentVisual = battleInfo.playerInfo.characterInfo.equipmentVisual;
        // An empty map is used when the enemy arrived without equipment visuals.
        enemyEquipmentVisual = battleInfo.enemyInfo.characterInfo.equipmentVisual ?? new Dictionary<ItemType, string>();

        // Unit views by slot id; SpawnUnit fills a slot and RemoveUnit empties it.
        playerUnits = new UnitView[battleInfo.maxSpawnPoints];
        enemyUnits = new UnitView[battleInfo.maxSpawnPoints];

        //schedule Model of Battle-Logic
        battleModel = BattleController.CreateBattleModel(battleInfo);

        //schedule PlayerStats

        playerStatsUI.UpdateLevel(PlayerProfile.Instance.characterInfo.level);
        playerStatsUI.UpdateHonor(PlayerProfile.Instance.honor);
        playerStatsUI.SetDefaultAvatar(PlayerProfile.Instance.characterInfo.id);
        playerStatsUI.LoadPhoto(SocialInterface.Instance.playerProfile.photo);
        playerStatsUI.UpdateCharacterName(PlayerProfile.Instance.characterInfo.name);


        //schedule EnemyStats
        if (TutorialManager.Instance.IsTutorialActive())
        {
            // The tutorial opponent always shows level 1, honor 0 and a localized name.
            enemyStatsUI.UpdateLevel(1);
            enemyStatsUI.UpdateHonor(0);
            enemyStatsUI.UpdateCharacterName(I2.Loc.ScriptLocalization.Get("tutorOpponentName"));
        }
        else
        {
            // Values come from FillOpponentInfo or, in a mirror fight, from what LoadBattleInfo
            // wrote during Awake.
            enemyStatsUI.UpdateLevel(enemyLevel);
            enemyStatsUI.UpdateHonor(enemyHonor);
            enemyStatsUI.UpdateCharacterName(enemyCharacterName);
            if (!isEnemyBot)
            {
                // The photo arrives later through OnGotEnemyProfile, which checks that the profile
                // id matches enemySocialID.
                SocialInterface.Instance.GetUserProfile(enemySocialID);
            }
            else
            {
                // GameConfig.BotAvatarUrl is a format string filled with the bot's profile id.
                enemyStatsUI.LoadPhoto(string.Format(GameConfig.BotAvatarUrl, _enemyProfileId));
            }
        }
        // The battle loop stays paused until StartBattle sees the deck animation reach Idle.
        pauseUpdate = true;
        // isReplay is static, so a value left over from an earlier battle is reset here.
        isReplay = false;

        //schedule Cards
        cardsShown = 0;
        // One view per hand slot, reading battleModel.playerCards at the same index, so the
        // model's hand must be at least as long as playerCards.
        for (int i = 0; i < playerCards.Length; i++)
        {
            OnUpdateCardView(battleModel.playerCards[i], i);
        }


        bool isTutorialPlayed = TutorialManager.Instance.IsTutorialActive();
        tutorialButton.SetActive(isTutorialPlayed);
        #endregion
        animCardPlayer.gameObject.SetActive(true);
        // Layer -1 and normalized time 0 restart the start deck state from its beginning.
        animCardPlayer.Play(animStartDeckId, -1, 0);
        StartCoroutine(StartBattle());
    }

    /// <summary>
    /// Advances the simulation one tick per physics step, so battle speed follows
    /// Time.fixedDeltaTime, the same value used to turn tick counts into seconds elsewhere. At a
    /// round end it records or feeds the player's choices, clears per round fields and sets the
    /// round state back to Start.
    /// </summary>
    private void FixedUpdate()
    {
        if (!pauseUpdate)
        {
            // Incremented before UpdateRound, so the first tick of a round is 1.
            roundTicks++;
            BattleController.UpdateRound(battleModel, roundTicks);
            // Game over is checked before round end; on the final tick the round end branch does
            // not run, and ProcessGameOver records that round instead.
            if (battleModel.isGameOver)
            { 
                ProcessGameOver();
            }
            else if (battleModel.roundState == RoundState.RoundEnded)
            {
                // Counted before the choices are stored or read, so it is already the number of
                // the round just finished.
                roundsCompleted++;
                if (!isReplay)
                {
                    // Appends only while the lists are shorter than the round count, so each
                    // finished round adds one entry: after round 1 the lists hold index 0.
                    if (discardTicks.Count < roundsCompleted)
                    {
                        discardTicks.Add(battleModel.playerDiscardTick);
                        playedCards.Add(battleModel.playerCardIndex);
                        playedCardTick.Add(battleModel.playerCardTick);
                    }
                    // Both requests read the round's choices from the model, so they are sent
                    // before those fields are reset below.
                    SendPlayRoundRequest(battleModel);
                    SendRoundSyncRequest(battleModel);
                    // -1 means no discard and no card; the next round starts with no choice until
                    // the player acts.
                    battleModel.playerDiscardTick = -1;
                    battleModel.playerCardIndex = -1;
                    battleModel.playerCardTick = 0;
                }
                else
                {
                    // In a replay, entry roundsCompleted holds the choices for the round about to
                    // start, since WatchReplay loaded entry 0 for the first round: after round 1
                    // ends, entry 1 is loaded for round 2.
                    battleModel.playerDiscardTick = discardTicks[roundsCompleted];
                    battleModel.playerCardIndex = playedCards[roundsCompleted];
                    battleModel.playerCardTick = playedCardTick[roundsCompleted];
                }
                // Enemy choices are cleared every round and are not recorded here.
                battleModel.enemyDiscardTick = -1;
                battleModel.enemyCardIndex = -1;
                if (TutorialManager.Instance.IsTutorialActive())
                {
                    TutorialManager.Instance.UnpauseTutorial();
                }
                // Resetting the tick counter and state makes the next UpdateRound start a new
                // round.
                roundTicks = 0;
                battleModel.roundState = RoundState.Start;
            }
        }
    }

    /// <summary>
    /// Records the press point and the card's position for a possible drag. It reads
    /// Input.touches[0], so an active touch is expected, and it is ignored while cards are disabled
    /// or during a replay.
    /// </summary>
    public void OnPointerDown(int index)
    {
        if (!_cardsIsEnabled || isReplay) return;

        _downPosition = Input.touches[0].position;
        _cardTransform = playerCards[index].transform;
        _cardPosition = _cardTransform.position;
    }

    /// <summary>
    /// Decides between play and discard from the drag direction. Releasing at or above the press
    /// point, or within EventSystem's pixelDragThreshold, plays the card; a larger downward drag
    /// discards only when released over the discard zone. With a press at y 300 and a threshold of
    /// 10, a release at y 295 plays and a release at y 250 checks for the discard zone.
    /// </summary>
    public void OnPointerUp(int index)
    {
        if (isReplay) return;

        // The discard highlight is hidden on every release, whatever happens next.
        _discardHighlight.SetActive(false);

        // With cards disabled the card is put back at its press position and nothing else happens.
        if (!_cardsIsEnabled)
        {
            ClearCardData();
            return;
        }

        if (Input.touches[0].position.y > _downPosition.y || Mathf.Abs(Input.touches[0].position.y - _downPosition.y) < EventSystem.current.pixelDragThreshold)
        {
            UnitModel mainUnit = Player.GetCharacter(battleModel, PlayerSide.Player);
            // Six or more living player units block any card that is not a spell; spells can still
            // be played.
            if (Player.GetAliveUnits(battleModel, PlayerSide.Player).Count >= 6 && BattleHelper.GetBattleCard(battleModel.playerCards[index]).cardType != CardType.Spell)
            {
                // The notice is placed at the default position and animated without being parented
                // to the character (unitInfo false).
                mainInfoText.text = I2.Loc.ScriptLocalization.Get("tooManyUnits");
                mainInfoText.GetComponent<RectTransform>().anchoredPosition = _mainInfoDefaultPosition;
                AnimateInfoText(playerUnits[BattleController.CharacterSlotIndex], mainInfoText.gameObject, false);
                // -1 clears any choice already stored for this round.
                battleModel.playerCardIndex = -1;
            }
            else if (playerCards[index].Manacost <= mainUnit.mp)
            {
                // Equal cost is enough: a card costing 3 is accepted when the character has
                // exactly 3 mana. SetCardIndex stores the choice in the model for the simulation
                // to act on.
                BattleController.SetCardIndex(battleModel, index);
            }
            else
            {
                mainInfoText.text = I2.Loc.ScriptLocalization.Get("lowMana");
                mainInfoText.GetComponent<RectTransform>().anchoredPosition = _mainInfoDefaultPosition;
                AnimateInfoText(playerUnits[BattleController.CharacterSlotIndex], mainInfoText.gameObject, false);
                battleModel.playerCardIndex = -1;
            }
            // Runs after every play attempt, accepted or rejected, so the card always returns to
            // its slot.
            ClearCardData(); 

            // During these tutorial steps any release that reaches here completes the step,
            // whether or not the card was accepted.
            if (TutorialManager.Instance.IsTutorialActive() &&
            TutorialManager.Instance.activeTutorialStep == TutorialStep.battleViperSummon ||
            TutorialManager.Instance.IsTutorialActive() &&
            TutorialManager.Instance.activeTutorialStep == TutorialStep.battleOrfSummon ||
            TutorialManager.Instance.IsTutorialActive() &&
            TutorialManager.Instance.activeTutorialStep == TutorialStep.comboPickTotemH ||
            TutorialManager.Instance.IsTutorialActive() &&
            TutorialManager.Instance.activeTutorialStep == TutorialStep.comboPickTotemV ||
            TutorialManager.Instance.IsTutorialActive() &&
            TutorialManager.Instance.activeTutorialStep == TutorialStep.comboFinalPickTotemH)
            {
                // The step UI is found on the parents of the first card view.
                TutorialStepUI tutorialStep = playerCards[0].GetComponentInParent<TutorialStepUI>();
                tutorialStep.MarkAsCompleted();
            }
        }
        else
        {
            // Raycasts every event system target at Input.mousePosition and checks the hits for
            // the discard zone tag.
            PointerEventData cursor = new PointerEventData(EventSystem.current);
            cursor.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(cursor, results);
            if (results.Count>0)
            {
                // The card is discarded only when released over an object tagged DiscardZone.
                if (results.Find(r => r.gameObject.CompareTag(DiscardZoneTag)).isValid)
                {
                    // Hands the discard to BattleController with the slot index; the battle
                    // discard tutorial step is completed right after.
                    BattleController.DiscardPlayerCard(battleModel, index);
                    if (TutorialManager.Instance.IsTutorialActive() && TutorialManager.Instance.activeTutorialStep == TutorialStep.battleDiscardTroll)
                    {
                        TutorialStepUI tutorialStep = playerCards[0].GetComponentInParent<TutorialStepUI>();
                        tutorialStep.MarkAsCompleted();
                    }
                }
            }
            ClearCardData();
            results.Clear();
        }
        _cardPosition = Vector3.zero;
    }

    /// <summary>
    /// Puts the dragged card back at its press position and forgets the drag. A saved position of
    /// Vector3.zero counts as none, so a card pressed exactly at the world origin is left where it
    /// is.
    /// </summary>
    private void ClearCardData()
    {
        if (_cardTransform != null && _cardPosition != Vector3.zero)
            _cardTransform.position = _cardPosition;

        _cardTransform = null;
        _cardPosition = Vector3.zero;
    }

    /// <summary>
    /// While a card is dragged, places it at the touch point projected 1 unit in front of the main
    /// camera, minus CardOffset.
    /// </summary>
    void Update()
    {
        if (_cardTransform != null)
        {
            _cardTransform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, 1))
                                      - CardOffset;
        }
    }

    #region card logic

    /// <summary>
    /// -1 passes no card for this turn to the model.
    /// </summary>
    public void OnEndTurn()
    {
        BattleController.SetCardIndex(battleModel, -1);
    }

    /// <summary>
    /// Pointer enter and exit over the discard area toggle its highlight only while a card is being
    /// dragged.
    /// </summary>
    public void OnMouseEnter()
    {
        if (_cardTransform!=null)
        {
            _discardHighlight.SetActive(true);
        }
    }

    public void OnMouseExit()
    {
        if (_cardTransform != null)
        {
            _discardHighlight.SetActive(false);
        }
    }

    #endregion

    /// <summary>
    /// Copies opponent fields from the matchmaking payload into the statics that Start reads.
    /// "_profileId" is read through the indexer and ToString, so the payload must contain it.
    /// </summary>
    public static void FillOpponentInfo(JsonObject data)
    {
        enemyHonor = data.Get<int>("opponentHonorAmount");
        enemyLevel = data.Get<int>("opponentCharacterLevel");
        enemyCharacterName = data.Get<string>("opponentName");
        enemySocialID = data.Get<string>("opponentVkId");
        _enemyProfileId = data["_profileId"].ToString();
        isEnemyBot = data.Get<bool>("isBot");
    }
    #region Initialization Functions

    /// <summary>
    /// Battle info for a fight with no server: the tutorial's scripted opponent, or for a mirror
    /// fight the player's own character as the opponent (its deck and items come from local data
    /// in LoadBattleInfo), each with the battle config shipped for it.
    /// </summary>
    public static JsonObject LoadLocalBattleInfo()
    {
        // The config asset is picked by whether the tutorial is active; every other caller gets
        // the mirror fight config.
        bool tutorial = TutorialManager.Instance.IsTutorialActive();
        JsonObject info = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(Resources.Load<TextAsset>(tutorial ? GameConfig.TutorialBattleConfigPath : GameConfig.MirrorFightConfigPath).text);
        // Outside the tutorial the opponent is replaced by an object holding only the player's own
        // character id, which LoadBattleInfo reads for the enemy avatar.
        if (!tutorial)
            info["opponent"] = new JsonObject { { "character", new JsonObject { { "id", PlayerProfile.Instance.characterInfo.id } } } };
        return info;
    }

    /// <summary>
    /// Picks player info and seed by mode: offline parses "player" from the payload with a random
    /// seed, the tutorial uses local data and a fixed seed, and otherwise local data is built for
    /// the battle start time with the server seed (random in a mirror fight). Enemy info comes from
    /// the payload, or from local data again in a mirror fight, followed by the round limit, slot
    /// count and sudden death effect from "config".
    /// </summary>
    private BattleInfo LoadBattleInfo()
    {
        BattleInfo info = new BattleInfo();
        if (GameConfig.IsOfflineModeEnabled)
        {
            // use mocked data
            info.playerInfo = BattleDataParser.ParseUserInfo((JsonObject)opponentBattleInfo["player"]);
            // Random.Range with int bounds excludes the maximum, so the seed is 0 to 2147483646.
            info.randomSeed = (uint)UnityEngine.Random.Range(0, int.MaxValue);

            Debug.Log("random seed: " + info.randomSeed);
        }
        else if (TutorialManager.Instance.IsTutorialActive())
        {
            // DateTime.MinValue is passed as the battle time for the tutorial.
            info.playerInfo = BattleDataParser.GetPlayerBattleInfo(DateTime.MinValue);

            // Every tutorial battle gets this same seed.
            info.randomSeed = 721549904;
            
            Debug.Log("random seed: " + info.randomSeed);
        }
        else
        {
            //get player info
            DateTime startTime = Cheats.IsMirrorFight ? DateTime.Now : GameHelper.ParseDateTime(opponentBattleInfo["startTs"].ToString());
            // The battle start time is startTs from the payload, or now in a mirror fight;
            // LogBattleError checks rune availability against the same startTs.
            info.playerInfo = BattleDataParser.GetPlayerBattleInfo(startTime);
            info.playerInfo.sysId = PlayerProfile.Instance.CharacterSysIdInt;
            
            // A randomSeed that does not parse as uint, such as "-5", leaves the seed at 0.
            if (!Cheats.IsMirrorFight && !uint.TryParse(opponentBattleInfo["randomSeed"].ToString(), out info.randomSeed))
            {
                info.randomSeed = 0; 
            }
            
            // In a mirror fight any server seed is ignored and a random one is used.
            if (Cheats.IsMirrorFight)
            {
                info.randomSeed = (uint)UnityEngine.Random.Range(0, int.MaxValue);
            }
            
        }

        //get enemy info
        JsonObject receivedMetchesDataEnemy = (JsonObject)opponentBattleInfo["opponent"];
        
        // In a mirror fight the enemy is the player's own local data again, with name and level
        // from the player's profile and the enemy seed derived from the player's profile id.
        if (Cheats.IsMirrorFight)
        {
            DateTime enemyTime = DateTime.Now;
            info.enemyInfo = BattleDataParser.GetPlayerBattleInfo(enemyTime);
            enemyCharacterName = PlayerProfile.Instance.characterInfo.name;
            // This runs from Awake, so the enemy panel is filled here first; Start writes the same
            // name and level again from these statics.
            enemyStatsUI.UpdateCharacterName(enemyCharacterName);
            enemyLevel = PlayerProfile.Instance.Level;
            enemyStatsUI.UpdateLevel(enemyLevel);
            info.enemySeed = BattleHelper.GetSeedByCharacterId(PlayerProfile.Instance.ProfileId);
        }
        else
        {
            // The enemy is parsed from the payload's "opponent" object.
            info.enemyInfo = BattleDataParser.ParseUserInfo(receivedMetchesDataEnemy);

            // The enemy seed is read from "bobSeed"; a value that does not parse as uint gives 0.
            if (!uint.TryParse(opponentBattleInfo["bobSeed"].ToString(), out info.enemySeed))
            {
                info.enemySeed = 0;
            }
        }

        //get config
        JsonObject config = (JsonObject)opponentBattleInfo["config"];
        // The config must contain both keys; maxSpawnPoints sizes every slot array created in
        // Start.
        info.maxRounds = config.Get<int>("maxRounds");
        info.maxSpawnPoints = config.Get<int>("maxSpawnPoints");

        //parse effects
        EffectInfo suddenDeath = BattleDataParser.ParseEffectInfo((JsonObject)config["sudden_death"]);
        // The sudden death effect is stored in the shared effect table under its uid, replacing
        // any entry with that uid.
        BattleHelper.battleData.effects[suddenDeath.uid] = suddenDeath;

        // Default enemy avatar from the opponent's character id; local payloads carry it through
        // LoadLocalBattleInfo.
        enemyStatsUI.SetDefaultAvatar(((JsonObject)receivedMetchesDataEnemy["character"]).Get<int>("id"));

        return info;
    }

    /// <summary>
    /// Adds the side's character animation, each deck card's cached effects and, through
    /// ParseActionPrefabs, whatever each card's action shows or summons. The lists can end up with
    /// repeated names.
    /// </summary>
    private void ParseBattlePrefabs(BattleUserInfo info, List<string> unitsPrefabs, List<string> vFxPrefabs)
    {
        //сторонник
        unitsPrefabs.Add(info.characterInfo.animationName);

        //карты и вфх
        for (int i = 0; i < info.deck.Length; i++)
        {
            BattleCardInfo card = BattleHelper.GetBattleCard(info.deck[i]);
            if (card.vFxCache != null)
                vFxPrefabs.AddRange(card.vFxCache);

            // Each card's action is handed on as returned; ParseActionPrefabs reads its effect and
            // creature fields.
            BattleActionInfo spellAction = BattleHelper.GetSpecialActionInfo(card.actionUID);
            ParseActionPrefabs(spellAction, unitsPrefabs, vFxPrefabs);
        }
    }

    //функция для парсинга призываемых объектов
    private void ParseActionPrefabs(BattleActionInfo action, List<string> unitsPrefabs, List<string> vFxPrefabs)
    {
        //vFx
        if (action.vFx != null)
            vFxPrefabs.Add(action.vFx);

        //creature
        if (action.creatureInfo != null)
            ParseCreaturePrefabs(action.creatureInfo, unitsPrefabs, vFxPrefabs);
    }

    //функция для парсинга объекта призываемого существа
    private void ParseCreaturePrefabs(BattleUnitInfo creature, List<string> unitsPrefabs, List<string> vFxPrefabs)
    {
        //creature
        unitsPrefabs.Add(creature.animationName);

        // -1 marks a creature with no special action; otherwise that action's effect and any
        // creature it summons are added too.
        if (creature.specialActionUID != -1)
        {
            BattleActionInfo special = BattleHelper.GetSpecialActionInfo(creature.specialActionUID);
            ParseActionPrefabs(special, unitsPrefabs, vFxPrefabs);
        }

        // The death action is followed the same way, with -1 meaning none.
        if (creature.deathActionUID != -1)
        {
            BattleActionInfo death = BattleHelper.GetSpecialActionInfo(creature.deathActionUID);
            ParseActionPrefabs(death, unitsPrefabs, vFxPrefabs);
        }
    }
    #endregion

    #region Battle Actions
    /// <summary>
    /// Runs once per battle or replay, guarded by gameOver, and raises OnWaitFinalSync first. In a
    /// live battle it records the final round's choices and gets a result in one of three ways:
    /// built locally for offline and mirror fights, from the tutorial save response, or from the
    /// server's final sync. In a replay it announces the result stored from the live battle.
    /// </summary>
    private void ProcessGameOver()
    {
        if (gameOver)
            return;
        Debug.Log("process game over...");
        gameOver = true;
        OnWaitFinalSync();
        //финальная ситуация в бою. 

        if (!isReplay)
        {

            //обрабатываем карты (последний раунд не обработан)
            discardTicks.Add(battleModel.playerDiscardTick);
            // The round ended by game over never reaches FixedUpdate's round end branch, so its
            // choices are appended here to keep the lists one entry per round.
            playedCards.Add(battleModel.playerCardIndex);
            playedCardTick.Add(battleModel.playerCardTick);



            // Local result: winner decided by the model, honor change 0, no chest; other fields
            // keep their defaults.
            if (GameConfig.IsOfflineModeEnabled || Cheats.IsMirrorFight)
            {
                battleResult = new BattleResultInfo();
                battleResult.playerWon = BattleController.IsPlayerWon(battleModel);
                battleResult.honorValueChange = 0;
                battleResult.chestType = null;
                OnBattleOverEvent(battleResult);
            }
            else if (TutorialManager.Instance.activeTutorialStep == TutorialStep.battleWin)
            {
                // For the tutorial win step the result comes from the save response: the player
                // always wins, the chest type is fixed and the received honor is added to the
                // profile.
                TutorialManager.Instance.SaveActiveTutorial(delegate(JsonObject data)
                {
                    battleResult = new BattleResultInfo();
                    battleResult.playerWon = true;
                    battleResult.honorValueChange = data.Get<int>("receivedHonor");
                    battleResult.stolenGold = data.Get<int>("receivedGold");
                    battleResult.chestType = "comn";
                    OnBattleOverEvent(battleResult);

                    Analytics.TrackGoldIncome("Loot", battleResult.stolenGold);

                    PlayerProfile.Instance.honor += battleResult.honorValueChange;
                });
            }
            //при обычном бое
            else
            {
                //посылаем запрос на сервер
                SendPlayRoundRequest(battleModel);
                // The final round's choices are sent first; the battle over event is raised from
                // the final sync success callback.
                SendFinalSyncRequest(battleModel);
            }
        }
        else
        {
            // Replay: battleResult still holds the result of the live battle.
            OnBattleOverEvent(battleResult);
        }
    }

    /// <summary>
    /// Ends a replay early: pauses the loop, marks the battle and model as over and announces the
    /// stored result.
    /// </summary>
    private void StopReplay()
    {
        pauseUpdate = true;
        gameOver = true;
        battleModel.isGameOver = true;
        OnWaitFinalSync();
        OnBattleOverEvent(battleResult);
    }

    /// <summary>
    /// Only clears pauseUpdate; StartBattle calls it once the deck animation is idle.
    /// </summary>
    public void ResumeBattle()
    {
        pauseUpdate = false;
    }
    #endregion

    #region Equipment
    //загружаем конфигурацию эквипа:
    //айтем,точка,поворот,размер
    //_1323 : [x,y,rz,sx,sy,sz]
    //_15 : [x,y,rz,sx,sy,sz]
    public static void LoadEquipmentConfig(string data)
    {
        // Loads only once per process; later calls keep the first config whatever data they pass.
        if (equipmentConfig != null)
            return;

        // Keys are the top level keys of the JSON object; each value holds one item's placement.
        equipmentConfig = new Dictionary<string, ItemVisualInfo>();

        IDictionary<string, object> dictionary = (IDictionary<string, object>)SimpleJson.SimpleJson.DeserializeObject(data);
        foreach (KeyValuePair<string, object> entry in dictionary)
        {
            // Each entry has p_x and p_y for local position (z 0), r_z for rotation about z, and
            // s_x, s_y, s_z for scale.
            ItemVisualInfo info = new ItemVisualInfo();
            JsonObject itemInfo = (JsonObject)entry.Value;
            info.localPosition = new Vector3(itemInfo.Get<float>("p_x"), itemInfo.Get<float>("p_y"), 0);
            info.localEuler = new Vector3(0, 0, itemInfo.Get<float>("r_z"));
            info.localScale = new Vector3(itemInfo.Get<float>("s_x"), itemInfo.Get<float>("s_y"), itemInfo.Get<float>("s_z"));
            equipmentConfig.Add(entry.Key, info);
        }
    }

    /// <summary>
    /// Returns null for an unknown key; LoadEquipmentConfig must have run first, since
    /// equipmentConfig starts null.
    /// </summary>
    public static ItemVisualInfo GetItemVisualInfo(string key)
    {
        ItemVisualInfo info;
        if (equipmentConfig.TryGetValue(key, out info))
        {
            return info;
        }

        return null;
    }

    #endregion

    #region Place Units On Battle Field

    private List<Transform> GetSpawnPoints(string name)
    {
        List<Transform> spawns = new List<Transform>();
        Transform tr = GameObject.Find(name).transform;
        for (int i = 0; i < tr.childCount; i++)
        {
            spawns.Add(tr.GetChild(i));
        }
        spawns.OrderBy((spawn) => spawn.name);
        return spawns;
    }

    //revmove slot from model
    private void RemoveUnit(UnitModel unit)
    {
        // Looks up the view by side and slot, so the slot must hold a view. Effects attached to it
        // are stopped before it goes back to the pool, and the slot is then set to null so GetUnit
        // returns null for it.
        UnitView[] units = unit.side == PlayerSide.Player ? playerUnits : enemyUnits;
        int slotId = unit.slotId;
        UnitView unitView = units[slotId];
        //stop unit fx if there are
        unitView.RemoveAllFx();


        // Also stops effect objects parented under the view, such as those GetFx attaches.
        BattleFX[] allFx = unitView.GetComponentsInChildren<BattleFX>();
        for (int i = allFx.Length - 1; i >= 0; i--)
            allFx[i].StopFx(true);

        //return unit slot to prefab pool
        prefabsPool.ReturnToPool(units[slotId]);
        // Clearing the slot lets SpawnUnit later place a new view there.
        units[slotId] = null;
    }

    /// <summary>
    /// Shows or hides a unit's view without removing it from its slot.
    /// </summary>
    private void EnableUnitView(UnitModel unit, bool value)
    {
        UnitView unitView = GetUnit(unit.side, unit.slotId);
        unitView.SetViewVisible(value);
    }


    #endregion

    /// <summary>
    /// Takes the named effect from the pool, parents it to the unit and positions it. Effects with
    /// a pivot are placed at that pivot and take the unit's sorting layer; effects without one go
    /// to the world origin. Effects on flipped views are flipped too. A null unit or a name the
    /// pool cannot supply gives null.
    /// </summary>
    private BattleFX GetFx(UnitView unit, string fxName)
    {
        if (unit == null)
        {
            return null;
        }

        BattleFX fx = prefabsPool.GetFx(fxName);
        if (fx != null)
        {
            fx.transform.SetParent(unit.transform);
            if (fx.pivot == UnitPivotType.None)
            {
                fx.transform.position = Vector3.zero;
            }
            else
            {
                fx.transform.position = unit.GetPivot(fx.pivot).position;
                fx.SetRenderLayer(unit.GetSortingLayer());
            }
            if (unit.IsFlipped())
            {
                fx.Flip();
            }
        }

        return fx;
    }

    /// <summary>
    /// Three process effects are also stored on the view's matching field; the field is assigned
    /// even when the pool returned null.
    /// </summary>
    private void PlayFxOnUnit(UnitModel unitModel, string fxName)
    {
        UnitView uv = GetUnit(unitModel.side, unitModel.slotId);
        BattleFX fx = GetFx(uv, fxName);

        if (fxName.Equals("fx_fury_process"))
        {
            uv.fxFury = fx;
        }
        else if (fxName.Equals("fx_thorns_process"))
        {
            uv.fxThorns = fx;
        }
        else if (fxName.Equals("fx_lifesteal_process"))
        {
            uv.fxLifesteal = fx;
        }

        if (fx != null)
        {
            fx.PlayFX();
        }
    }

    /// <summary>
    /// Only an effect with a BattleFxSporesCloud component is activated here: it gets the target
    /// unit's view and moves toward it, so targetForFx must be given for that effect.
    /// </summary>
    private void GetFxOnUnit(UnitModel unitModel, string fxName, UnitModel targetForFx = null)
    {
        UnitView uv = GetUnit(unitModel.side, unitModel.slotId);
        BattleFX fx = GetFx(uv, fxName);
        if (fx == null)
        {
            return;
        }
        if (fx.GetComponent<BattleFxSporesCloud>() != null)
        {
            BattleFxSporesCloud cloudFx = fx.GetComponent<BattleFxSporesCloud>();
            cloudFx.cloudTarget = GetUnit(targetForFx.side, targetForFx.slotId);
            fx.gameObject.SetActive(true);
            cloudFx.MoveToTarget();
        }
    }

    /// <summary>
    /// View based overload, for effects UnitView asks for directly.
    /// </summary>
    private void PlayFxOnUnit(UnitView unit, string fxName)
    {
        BattleFX fx = GetFx(unit, fxName);
        if (fx != null)
        {
            fx.PlayFX();
        }
    }

    /// <summary>
    /// The chain light runs between the same pivot of two units and is not parented to either of
    /// them, unlike effects from GetFx.
    /// </summary>
    private void PlayChainLightFxOnUnit(UnitModel prevUnitModel, UnitModel currUnitModel, string fxName)
    {
        BattleFxChainLight chainLight = prefabsPool.GetFx(fxName) as BattleFxChainLight;
        if (chainLight != null)
        {
            UnitView prevUnitView = GetUnit(prevUnitModel.side, prevUnitModel.slotId);
            UnitView currUnitView = GetUnit(currUnitModel.side, currUnitModel.slotId);

            chainLight.Setup(prevUnitView.GetPivot(chainLight.pivot).position, currUnitView.GetPivot(chainLight.pivot).position);
            chainLight.PlayFX();
        }
    }

    //GET FXs for COMBOS
    private void PlayComboEffect(UnitModel[] fromUnits, UnitModel[] toUnits, ComboInfo combo, string fxName)
    {
        // Routes a combo to its effect by type. Most cases use only the first element of the
        // arrays they index, so those arrays need at least one unit; Sacrifice, TotemPower,
        // BlessOfNature and StunningCurse receive whole arrays. Combo types without a case here do
        // nothing.
        switch (combo.type)
        {
            case ComboType.Caleidoscope:
                PlayCaleidoscopeCombo(toUnits[0], combo);
                break;
            case ComboType.FireTotem:
                PlayFireTotemCombo(fromUnits[0], toUnits[0], combo);
                break;
            case ComboType.HellPack:
                PlayHellPackCombo(toUnits[0], combo);
                break;
            case ComboType.HighElemental:
                PlayHighElementalCombo(fromUnits[0], toUnits[0], combo, fxName);
                break;
            case ComboType.Sacrifice:
                PlaySacrificeCombo(fromUnits, toUnits, combo);
                break;
            case ComboType.StunningCurse:
                PlayStunningCurseCombo(fromUnits[0], toUnits, combo);
                break;
            case ComboType.TotemPower:
                PlayTotemPowerCombo(fromUnits, toUnits[0], combo, fxName);
                break;
            case ComboType.BlessOfNature:
                PlayBlessOfNatureCombo(toUnits, combo);
                break;
            case ComboType.PitFlame:
                PlayPitFlameCombo(toUnits, combo);
                break;
            case ComboType.BreathOfDeath:
                PlayBreathOfDeathCombo(toUnits, fromUnits, combo);
                break;
        }
    }

    //Totem Power Combo
    private void PlayTotemPowerCombo(UnitModel[] fromUnits, UnitModel toUnit, ComboInfo combo, string fxName)
    {
        // fxName selects the phase: "charge" plays from every totem to the target, "shoot" plays
        // from the first totem only, and any other name is only logged as an error.
        if (fxName.Equals("charge"))
        {
            PlayTotemPowerChargeOnUnit(fromUnits, toUnit, combo);
        }
        else if (fxName.Equals("shoot"))
        {
            PlayTotemPowerShootOnUnit(fromUnits[0], toUnit, combo);
        }
        else
        {
            Debug.LogError("Error: Don't know what fxName (" + fxName + ") means, homie");
        }
    }

    private void PlayTotemPowerChargeOnUnit(UnitModel[] fromUnits, UnitModel toUnit, ComboInfo combo)
    {
        // One charge effect per source unit, each running from the source's center to the target's
        // center and drawn on the source's sorting layer.
        UnitView toUnitView = GetUnit(toUnit.side, toUnit.slotId);
        foreach (UnitModel fromUnit in fromUnits)
        {

            UnitView fromUnitView = GetUnit(fromUnit.side, fromUnit.slotId);
            // Debug line between the two units, shown for 10 seconds in the editor.
            Debug.DrawLine(fromUnitView.transform.position, toUnitView.transform.position, Color.red, 10);

            TotemPowerChargeFx totemPowerCharge = prefabsPool.GetFx("TotemPowerCharge_FX") as TotemPowerChargeFx;
            if (totemPowerCharge != null)
            {
                totemPowerCharge.Setup(fromUnitView.GetPivot(UnitPivotType.Center).position, toUnitView.GetPivot(UnitPivotType.Center).position);
                totemPowerCharge.SetRenderLayer(fromUnitView.GetSortingLayer());
                totemPowerCharge.PlayFX();
            }
        }
    }

    private void PlayTotemPowerShootOnUnit(UnitModel fromTotem, UnitModel toUnit, ComboInfo combo)
    {
        // The shoot effect runs from the totem's center to the target's center on the totem's
        // sorting layer.
        UnitView fromTotemView = GetUnit(fromTotem.side, fromTotem.slotId);
        UnitView toUnitView = GetUnit(toUnit.side, toUnit.slotId);
        Debug.DrawLine(fromTotemView.transform.position, toUnitView.transform.position, Color.blue, 10);

        TotemPowerShootFx totemPowerCharge = prefabsPool.GetFx("TotemPowerShoot_FX") as TotemPowerShootFx;
        if (totemPowerCharge != null)
        {
            totemPowerCharge.Setup(fromTotemView.GetPivot(UnitPivotType.Center).position, toUnitView.GetPivot(UnitPivotType.Center).position);
            totemPowerCharge.SetRenderLayer(fromTotemView.GetSortingLayer());
            totemPowerCharge.PlayFX();
        }
    }

    //Caleidoscope Combo
    private void PlayCaleidoscopeCombo(UnitModel toUnit, ComboInfo combo)
    {
        // The kaleidoscope effect plays at the target's center on the target's sorting layer; it
        // is taken from the pool and not parented to the unit.
        UnitView toUnitView = GetUnit(toUnit.side, toUnit.slotId);
        CaleidoscopeFX caleidoscopeFx = prefabsPool.GetFx("Caleidoscope_FX") as CaleidoscopeFX;
        if (caleidoscopeFx != null)
        {
            caleidoscopeFx.Setup(toUnitView.GetPivot(UnitPivotType.Center).position);
            caleidoscopeFx.SetRenderLayer(toUnitView.GetSortingLayer());
            caleidoscopeFx.PlayFX();
        }
    }

    //Bless Of Nature Combo
    private void PlayBlessOfNatureCombo(UnitModel[] toUnit, ComboInfo combo)
    {
        // One effect per target, each placed at that unit's center and drawn on its sorting layer.
        foreach (UnitModel unit in toUnit)
        {
            UnitView toUnitView = GetUnit(unit.side, unit.slotId);
            DrainLifeReaperFx drainLifeReaperFx = prefabsPool.GetFx("DrainLife_Reaper_FX") as DrainLifeReaperFx;
            if (drainLifeReaperFx != null)
            {
                drainLifeReaperFx.Setup(toUnitView.GetPivot(UnitPivotType.Center).position);
                drainLifeReaperFx.SetRenderLayer(toUnitView.GetSortingLayer());
                drainLifeReaperFx.PlayFX();
            }
        }
    }

    private void PlayPitFlameCombo(UnitModel[] toUnit, ComboInfo combo)
    {
    }

    private void PlayBreathOfDeathCombo(UnitModel[] toUnit, UnitModel[] fromUnit, ComboInfo combo)
    {
    }



    //Fire Totem Combo
    private void PlayFireTotemCombo(UnitModel fromTotem, UnitModel toUnit, ComboInfo combo)
    {
    }

    //Hell Pack Combo
    private void PlayHellPackCombo(UnitModel toUnit, ComboInfo combo)
    {
        // Placed at the target's bottom center, on the target's sorting layer.
        UnitView toUnitView = GetUnit(toUnit.side, toUnit.slotId);
        HellPackFx hellPackFx = prefabsPool.GetFx("HellPack_FX") as HellPackFx;
        if (hellPackFx != null)
        {
            hellPackFx.Setup(toUnitView.GetPivot(UnitPivotType.CenterBottom).position);
            hellPackFx.SetRenderLayer(toUnitView.GetSortingLayer());
            hellPackFx.PlayFX();
        }
    }

    //High Elemental Combo
    private void PlayHighElementalCombo(UnitModel removedUnit, UnitModel unitToChange, ComboInfo combo, string fxName)
    {
        // The effect name comes with the event; the effect is parented to the unit through GetFx
        // and kept as the view's floorFx.
        UnitView unitToChangeView = GetUnit(unitToChange.side, unitToChange.slotId);

        HighElementalFx highElementalFx = GetFx(unitToChangeView, fxName) as HighElementalFx;
        if (highElementalFx != null)
        {
            highElementalFx.Setup(unitToChangeView.GetPivot(UnitPivotType.CenterBottom).position);
            highElementalFx.SetRenderLayer(unitToChangeView.GetSortingLayer());
            highElementalFx.PlayFX();
            unitToChangeView.floorFx = highElementalFx;
        }
    }

    //Sacrifice Combo
    private void PlaySacrificeCombo(UnitModel[] fromUnits, UnitModel[] toUnits, ComboInfo combo)
    {
        // The source and target parts each play only when their array holds exactly one unit. The
        // source effect comes straight from the pool, while the target effect is parented through
        // GetFx; both become the unit's floorFx.
        if (fromUnits != null && fromUnits.Length == 1)
        {
            UnitView fromUnitView = GetUnit(fromUnits[0].side, fromUnits[0].slotId);
            SacrificeImpFx sacrificeImpFx = prefabsPool.GetFx("Sacrifice_Imp_FX") as SacrificeImpFx;
            if (sacrificeImpFx != null)
            {
                sacrificeImpFx.Setup(fromUnitView.GetPivot(UnitPivotType.CenterBottom).position);
                sacrificeImpFx.SetRenderLayer(fromUnitView.GetSortingLayer());
                sacrificeImpFx.PlayFX();
                fromUnitView.floorFx = sacrificeImpFx;
            }
        }

        if (toUnits != null && toUnits.Length == 1)
        {
            UnitView toUnitView = GetUnit(toUnits[0].side, toUnits[0].slotId);
            SacrificeSuccaFx sacrificeSuccaFx = GetFx(toUnitView, "Sacrifice_Succa_FX") as SacrificeSuccaFx;
            if (sacrificeSuccaFx != null)
            {
                sacrificeSuccaFx.Setup(toUnitView.GetPivot(UnitPivotType.CenterBottom).position);
                sacrificeSuccaFx.SetRenderLayer(toUnitView.GetSortingLayer());
                sacrificeSuccaFx.PlayFX();
                toUnitView.floorFx = sacrificeSuccaFx;
            }
        }
    }

    //Stunning Curse Combo
    private void PlayStunningCurseCombo(UnitModel fromTotem, UnitModel[] toUnit, ComboInfo combo)
    {
    }




    //EFFECTS FOR ALL OTHER UNITS
    private void PlayStunFxOnUnit(UnitModel unitModel, string fxName, int delayInTicks)
    {
        // A view holds at most one stun effect: while fxStun is set a new request does nothing.
        UnitView unitView = GetUnit(unitModel.side, unitModel.slotId);

        if (unitView.fxStun != null)
            return;

        BattleFX fxStun = GetFx(unitView, fxName);

        if (fxStun != null)
        {
            // Ticks become seconds through the fixed step: 25 ticks at a step of 0.02 give a 0.5
            // second delay.
            float delay = delayInTicks * Time.fixedDeltaTime;
            fxStun.PlayFX(delay);
            unitView.fxStun = fxStun;
        }
    }

    private void PlayShieldFxOnUnit(UnitModel unitModel, string fxName, int delayInTicks)
    {
        // Same one per view rule for shields, using fxShield.
        UnitView unitView = GetUnit(unitModel.side, unitModel.slotId);
        if (unitView.fxShield != null)
            return;
        BattleFxShield shield = GetFx(unitView, fxName) as BattleFxShield;
        if (shield != null)
        {
            float delay = delayInTicks * Time.fixedDeltaTime;
            // The shield is sized and positioned from the view before it plays with the converted
            // delay.
            shield.Init(unitView, unitView.GetViewSize(), unitView.GetViewPos());
            shield.PlayFX(delay);
            unitView.fxShield = shield;
        }
    }

    private void PlayRageAnimation(UnitModel unitModel)
    {
        UnitView unitView = GetUnit(unitModel.side, unitModel.slotId);
        unitView.PlayRageAnimation();
    }

    /// <summary>
    /// Takes a view from the pool, stores it in the side's slot array and applies the model's hp
    /// and mana, then takes render layer, position and scale from the slot's spawn point. The view
    /// must be stored before ApplyUnitModelToView, which finds it through GetUnit.
    /// </summary>
    private void SpawnUnit(UnitModel unitModel, string prefabName)
    {
        UnitView unitview = prefabsPool.GetUnit(prefabName);
        unitview.gameObject.SetActive(true);
        unitview.gameObject.transform.SetParent(prefabsParent.transform);
        int slotId = unitModel.slotId;
        unitview.unitSlotNum = slotId;
        PlayerSide side = unitModel.side;

        // Only the character slot gets equipment sprites, from the map of its side.
        if (Unit.IsCharacter(unitModel))
        {
            unitview.AddEquipment(unitModel.side == PlayerSide.Player ? playerEquipmentVisual : enemyEquipmentVisual, forCharacterPanel: false, forPublic: false);
        }

        Transform tr;

        // Enemy views are also flipped horizontally right after being stored.
        if (side == PlayerSide.Player)
        {
            tr = playerSpawnPoints[slotId];
            playerUnits[slotId] = unitview;
        }
        else
        {
            tr = enemySpawnPoints[slotId];
            enemyUnits[slotId] = unitview;
            //меняем горизонтальную ориентацию вьюхи для врага
            unitview.FlipView();
        }

        ApplyUnitModelToView(unitModel);

        // The spawn point's tag names the sorting layer the unit is drawn on.
        unitview.SetRenderLayer(tr.gameObject.tag, true);

        unitview.transform.position = tr.position;
        // The view's scale is multiplied by the spawn point's; x uses the absolute value, so a
        // mirrored spawn point does not flip the view again. A view at (1, 1, 1) on a point scaled
        // (-0.8, 0.8, 1) ends at (0.8, 0.8, 1).
        Vector3 scale = unitview.transform.localScale;
        scale.x *= Mathf.Abs(tr.localScale.x);
        scale.y *= tr.localScale.y;
        scale.z *= tr.localScale.z;
        unitview.transform.localScale = scale;
        unitview.DebugAttachModel(unitModel);

        // Stops every effect found under the view at spawn time.
        BattleFX[] allFx = unitview.GetComponentsInChildren<BattleFX>();
        for (int i = allFx.Length - 1; i >= 0; i--)
            allFx[i].StopFx(true);
    }

    //ставим нужное значение в юнит
    private void ApplyUnitModelToView(UnitModel unitModel)
    {
        // Sets the bars with initial true for a newly spawned unit; for the character slot the
        // stats panel shows mana regen with a change of 0.
        SetUnitMana(unitModel, true);
        SetUnitHp(unitModel, true);
        //в случае с игроками еще надо обновить статлист
        if (unitModel.slotId == BattleController.CharacterSlotIndex)
        {
            PlayerStatsUI status = unitModel.side == PlayerSide.Player ? playerStatsUI : enemyStatsUI;
            status.UpdateManaRegen(Unit.GetManaRegen(unitModel), 0);
        }
    }

    //манозапас и хп меняются постоянно
    //его нужно перманентно фиксировать в баре
    private void UpdateUnitMana(UnitModel unitModel)
    {
        // Mana and hp change constantly, so every change is written to the bars with initial
        // false.
        SetUnitMana(unitModel, false);
    }

    /// <summary>
    /// Updates the unit's own bar; for the character slot it also updates that side's stats panel,
    /// and on the player side every card's mana icon is refreshed with the current mana.
    /// </summary>
    private void SetUnitMana(UnitModel unitModel, bool initial)
    {
        UnitView uv = GetUnit(unitModel.side, unitModel.slotId);
        double manaMax = Unit.GetMpMax(unitModel);
        uv.UpdateMp(unitModel.mp, manaMax);

        //обновляем иконки на картах
        if (unitModel.slotId == BattleController.CharacterSlotIndex)
        {
            if (unitModel.side == PlayerSide.Enemy)
            {
                enemyStatsUI.UpdateMana(unitModel.mp, manaMax, initial);
            }
            else
            {
                playerStatsUI.UpdateMana(unitModel.mp, manaMax, initial);
                for (int i = 0; i < playerCards.Length; i++)
                {
                    playerCards[i].UpdateCardManaIcon(unitModel.mp, true);
                }
            }
        }
    }

    private void UpdateUnitHp(UnitModel unitModel)
    {
        SetUnitHp(unitModel, false);
    }

    private void UpdateUnitManaregen(UnitModel unitModel)
    {
        // Only characters have a mana regen display; the change value shown comes from
        // Unit.GetManaRegenChange.
        if (!Unit.IsCharacter(unitModel))
            return;
        PlayerStatsUI status = unitModel.side == PlayerSide.Player ? playerStatsUI : enemyStatsUI;
        status.UpdateManaRegen(Unit.GetManaRegen(unitModel), Unit.GetManaRegenChange(unitModel));
    }

    /// <summary>
    /// Updates the unit's hp bar and, for the character slot, the side's stats panel with the same
    /// values.
    /// </summary>
    private void SetUnitHp(UnitModel unitModel, bool initial)
    {
        UnitView unitview = GetUnit(unitModel.side, unitModel.slotId);
        double hpMax = Unit.GetHpMax(unitModel);
        unitview.UpdateHp(unitModel.hp, hpMax, initial);
        if (unitModel.slotId == BattleController.CharacterSlotIndex)
        {
            PlayerStatsUI status = unitModel.side == PlayerSide.Player ? playerStatsUI : enemyStatsUI;
            status.UpdateHp(unitModel.hp, hpMax, initial);
        }
    }

    //мы обработали написанное в модели
    private void UnitReceivedDamage(UnitModel model, double dmg, bool crit)
    {
        // The bar is updated before the text appears. The text uses the double's default
        // formatting, so 12.5 damage reads "-12.5". A crit gets red text, the crit sound, a larger
        // pulsing text and an upward scene shake.
        UpdateUnitHp(model);
        UnitView unitview = GetUnit(model.side, model.slotId);
        var color = crit ? colorRed : colorWhite;
        var audio = crit ? critSound : null;
        GameObject hpText = prefabsPool.GetText("-" + dmg, color, prefabsParent.transform, audio);
        AnimateHpText(unitview, hpText, crit);
        if (crit)
        {
            ShakeCameraPosition(critShakeForce, critShakeDuration, Vector3.up);
        }
    }

    /// <summary>
    /// Heals show green text without sound; crit only changes the text's pulse and size.
    /// </summary>
    private void UnitReceivedHeal(UnitModel model, double value, bool crit)
    {
        UnitView unitview = GetUnit(model.side, model.slotId);
        UpdateUnitHp(model);
        GameObject hpText = prefabsPool.GetText("+" + value, colorGreen, prefabsParent.transform, null);
        AnimateHpText(unitview, hpText, crit);
    }

    /// <summary>
    /// A "+" is added only for values of zero or more, so 3 reads "+3" while -2 keeps its own minus
    /// as "-2". The mana icon is switched on and the text rises at once through AnimateInfoText,
    /// without the hp text queue.
    /// </summary>
    private void UnitReceivedMana(UnitModel model, double value, bool crit)
    {
        UpdateUnitMana(model);
        UnitView unitview = GetUnit(model.side, model.slotId);
        GameObject manaText = prefabsPool.GetText((value >= 0 ? "+" : String.Empty) + value.ToString(), colorBlue, prefabsParent.transform, null);
        manaText.GetComponent<InfoTextImg>().showManaIcon();
        AnimateInfoText(unitview, manaText);
    }

    #region unit info text

    /// <summary>
    /// With unitInfo true the text is parented to the unit and, when the rise completes, marked
    /// free and parented back to the pool. With false, used for mainInfoText, running tweens on the
    /// text are killed so a new notice restarts the rise, and the text is only hidden at the end.
    /// </summary>
    private void AnimateInfoText(UnitView unit, GameObject text, bool unitInfo = true)
    {
        text.SetActive(true);
        if (unitInfo)
            unit.AddChildText(text);
        else
            text.transform.DOKill(false);
        text.transform.DOMoveY(text.transform.position.y + textMoveDist, textMoveTime).SetDelay(textSpecialActionDelay).OnComplete(() =>
        {
            text.SetActive(false);
            if (unitInfo)
            {
                text.GetComponent<InfoTextImg>().inUse = false;
                text.transform.SetParent(prefabsParent.transform);
            }
        });
    }

    /// <summary>
    /// Staggers hp texts on one unit: texts already under it, inactive ones included, are counted
    /// before the new one is added, and the delay is 0.2 seconds per text.
    /// </summary>
    private void AnimateHpText(UnitView unit, GameObject text, bool isCrit)
    {
        InfoTextImg[] texts = unit.GetComponentsInChildren<InfoTextImg>(true);
        float delay = _fixedTextAppearingDelay * texts.Length;
        unit.AddChildText(text);
        StartCoroutine(TextMovingActions(unit, text, isCrit, delay));
    }

    /// <summary>
    /// After the delay the text becomes visible; a crit text gets 2 points more font size and a
    /// scale pulse up to textCritScale and back, each half lasting half of textCritScaleTime,
    /// before the rise. On completion it is hidden, marked free and parented back under
    /// prefabsParent.
    /// </summary>
    private IEnumerator TextMovingActions(UnitView unit, GameObject text, bool isCrit, float delay)
    {
        yield return new WaitForSeconds(delay);
        text.SetActive(true);

        var seq = DOTween.Sequence();
        if (isCrit)
        {
            var textComp = text.GetComponentInChildren<TMP_Text>();
            textComp.fontSize += 2;
            var scale = text.transform.localScale;
            seq.Append(text.transform.DOScale(Vector3.Scale(scale, textCritScale), textCritScaleTime / 2));
            seq.Append(text.transform.DOScale(scale, textCritScaleTime / 2));
        }
        seq.Append(text.transform.DOMoveY(text.transform.position.y + textMoveDist, textMoveTime));
        seq.OnComplete(() =>
        {
            text.SetActive(false);
            text.GetComponent<InfoTextImg>().inUse = false;
            text.transform.SetParent(prefabsParent.transform);
        });
    }
    #endregion

    #region movement and attack

    private void MoveUnitToTarget(UnitModel unitModel, UnitModel targetModel)
    {
        // A null target means no move.
        if (targetModel != null)
        {
            UnitView unitView = GetUnit(unitModel.side, unitModel.slotId);
            Transform tr = GetSpawnPoint(unitModel.side, unitModel.slotId);
            Transform endTr = GetSpawnPoint(targetModel.side, targetModel.slotId);
            Transform trFight = GetUnitOpponentSlot(targetModel.side, targetModel.slotId);
            UnitView enemyUnitView = GetUnit(targetModel.side, targetModel.slotId);
            // The view gets the instance ids of its own and the target's spawn points, the
            // target's opponent spot as the destination, the target's default sorting layer, all
            // lines and the swarm count.
            unitView.MoveToTarget(tr.GetInstanceID(), trFight.position, endTr.GetInstanceID(), enemyUnitView.DefaultSortingLayer, unitsLines, unitModel.side, unitModel.swarmCreaturesReady);
        }
    }

    private void MoveUnitFromTarget(UnitModel unitModel, UnitModel targetModel)
    {

        // The unit returns to its own spawn point's position.
        Transform tr = GetSpawnPoint(unitModel.side, unitModel.slotId);
        UnitView unitView = GetUnit(unitModel.side, unitModel.slotId);
        unitView.MoveFromTarget(tr.position, unitsLines, unitModel.swarmCreaturesReady);
    }

    private void StopUnitMovement(UnitModel unit)
    {
        UnitView unitView = GetUnit(unit.side, unit.slotId);
        unitView.StopMovement();
    }

    /// <summary>
    /// Opponent spot of a slot: the first child of its spawn point, cached in Start.
    /// </summary>
    private Transform GetUnitOpponentSlot(PlayerSide side, int slotId)
    {
        return side == PlayerSide.Player ? playerOpponentSpawnPoins[slotId] : enemyOpponentSpawnPoins[slotId];
    }

    private Transform GetSpawnPoint(PlayerSide side, int slotId)
    {
        return side == PlayerSide.Player ? playerSpawnPoints[slotId] : enemySpawnPoints[slotId];
    }

    /// <summary>
    /// Shows a localized label above a unit, with additionalText inserted through string.Format
    /// when given. The miss label plays the miss sound, and a label that localizes to empty shows
    /// nothing.
    /// </summary>
    private void DisplayUnitActionInfo(UnitModel unitModel, string textLabel, string additionalText)
    {
        UnitView unitView = GetUnit(unitModel.side, unitModel.slotId);
        var text = string.IsNullOrEmpty(additionalText) ? I2.Loc.ScriptLocalization.Get(textLabel) : string.Format(I2.Loc.ScriptLocalization.Get(textLabel), additionalText);
        var clip = textLabel == "actionInfoMiss" ? missSound : null;
        if (string.IsNullOrEmpty(text))
            return;
        GameObject actionText = prefabsPool.GetText(text, colorYellow, prefabsParent.transform, clip);
        AnimateInfoText(unitView, actionText);
    }

    #endregion


    /// <summary>
    /// Lets the view redraw its effect icons from the model.
    /// </summary>
    private void UpdateUnitVisualEffects(UnitModel unit)
    {
        UnitView unitView = GetUnit(unit.side, unit.slotId);
        unitView.UpdateEffectsUI(unit);
    }

    #region player card functions

    /// <summary>
    /// Stores whether cards accept input and sets alpha 1 or 0.7 on the CanvasGroup above each
    /// card; with 5 card views only entries 0 to 2 change.
    /// </summary>
    private void OnEnablePlayerCard(bool value)
    {
        _cardsIsEnabled = value;
        for (int i = 0; i < playerCards.Length - 2; i++)
        {
            playerCards[i].GetComponentInParent<CanvasGroup>().alpha = _cardsIsEnabled ? 1.0f : 0.7f;
        }

    }

    /// <summary>
    /// The card's cost starts as its action's base manaCost and is replaced by the character
    /// adjusted cost once the player character exists. The cost is cast to int, so 2.9 shows as 2.
    /// The mana icon is compared with the player panel's current bar value, and the same card is
    /// copied into the last card view.
    /// </summary>
    private void OnUpdateCardView(int cardUid, int index)
    {
        var cardInfo = BattleHelper.GetBattleCard(cardUid);
        var actionInfo = BattleHelper.GetSpecialActionInfo(cardInfo.actionUID);
        double cardManacost = actionInfo.manaCost;
        UnitModel unit = Player.GetCharacter(battleModel, PlayerSide.Player);
        if (unit != null)
        {
            cardManacost = Player.GetCharacterCardManacost(battleModel, unit, actionInfo, cardInfo);
        }
        playerCards[index].UpdateCardInfo(cardInfo, (int)cardManacost);
        playerCards[index].UpdateCardManaIcon(playerStatsUI.manaBar.Value, false);
        playerCards[playerCards.Length - 1].UpdateCardInfo(cardInfo, (int)cardManacost);
        playerCards[playerCards.Length - 1].UpdateCardManaIcon(playerStatsUI.manaBar.Value, false);
    }

    private void OnUpdateAllCardsView()
    {
        // Walks every card view, the last one included, reading battleModel.playerCards at the
        // same index; mana icons are refreshed only when the player character exists.
        for (int i = playerCards.Length - 1; i >= 0; i--)
        {
            var cardInfo = BattleHelper.GetBattleCard(battleModel.playerCards[i]);
            var actionInfo = BattleHelper.GetSpecialActionInfo(cardInfo.actionUID);
            double cardManacost = actionInfo.manaCost;
            UnitModel unit = Player.GetCharacter(battleModel, PlayerSide.Player);
            if (unit != null)
            {
                cardManacost = Player.GetCharacterCardManacost(battleModel, unit, actionInfo, cardInfo);
            }
            playerCards[i].UpdateCardInfo(cardInfo, (int)cardManacost);
            if (unit != null)
            {
                playerCards[i].UpdateCardManaIcon(unit.mp, true);
            }
        }
    }

    #endregion

    /// <summary>
    /// Unit states go to the unit's view. Card states play the deck animator variant picked by
    /// battleModel.playerCardIndex, whichever unit raised them, and the unit's view is still looked
    /// up first.
    /// </summary>
    private void PlayUnitStateAnimation(UnitModel unitModel, UnitAnimationState state)
    {
        UnitView unitView = GetUnit(unitModel.side, unitModel.slotId);
        switch (state)
        {
            case UnitAnimationState.Idle:
                unitView.PlayIdleAnimation(unitModel.swarmCreaturesAmount);
                break;
            case UnitAnimationState.Death:
                unitView.PlayDeathAnimation(unitModel.swarmCreaturesReady);
                break;
            case UnitAnimationState.Hit:
                unitView.PlayHitAnimation(unitModel.swarmCreaturesReady);
                break;
            case UnitAnimationState.PlaceCard:
                animCardPlayer.Play(animTableCardId[battleModel.playerCardIndex]);
                break;
            case UnitAnimationState.RequestCard:
                animCardPlayer.Play(newCardAnimId[battleModel.playerCardIndex]);
                break;
            case UnitAnimationState.ReplaceCard:
                animCardPlayer.Play(animReplaceCardId[battleModel.playerCardIndex]);
                break;
        }


    }

    private void PlayUnitAttackNormalAnimation(UnitModel unitModel, UnitModel targetModel, int durationInTicks, int indexForSwarm = -1)
    {
        UnitView unitView = GetUnit(unitModel.side, unitModel.slotId);
        UnitView targetView = targetModel != null ? GetUnit(targetModel.side, targetModel.slotId) : null;
        // Tick durations become seconds through the fixed step; indexForSwarm -1 is the default
        // when no swarm member is named.
        float durationInSeconds = durationInTicks * Time.fixedDeltaTime;
        unitView.PlayAttackNormalAnimation(targetView, durationInSeconds, indexForSwarm);
    }

    /// <summary>
    /// Target views are built only for a non-empty target list; otherwise null is passed to the
    /// view.
    /// </summary>
    private void PlayUnitAttackSpecialAnimation(UnitModel unitModel, UnitModel[] targetsModels, int durationInTicks)
    {
        UnitView[] targetsViews = null;
        //там ниже может быть null
        if (targetsModels != null && targetsModels.Length > 0)
        {
            targetsViews = new UnitView[targetsModels.Length];
            for (int i = 0; i < targetsModels.Length; i++)
            {
                targetsViews[i] = GetUnit(targetsModels[i].side, targetsModels[i].slotId);
            }
        }

        UnitView unitView = GetUnit(unitModel.side, unitModel.slotId);

        float durationInSeconds = durationInTicks * Time.fixedDeltaTime;
        unitView.PlayAttackSpecialAnimation(targetsViews, durationInSeconds);
    }

    /// <summary>
    /// Returns null for an empty slot; slotId must be below maxSpawnPoints.
    /// </summary>
    private UnitView GetUnit(PlayerSide side, int slotId)
    {
        return side == PlayerSide.Player ? playerUnits[slotId] : enemyUnits[slotId];
    }

    #region Camera Effects

    /// <summary>
    /// Shakes the victory or defeat object rather than the camera, chosen from battleResult, which
    /// must be set by then.
    /// </summary>
    public void ShakeCamera()
    {
        if (battleResult.playerWon)
        {
            _victoryObject.transform.DOShakePosition(_battleOverShakeDuration, _battleOverShakeStrength, _battleOverShakeVibration,
                _battleOverShakeRandomness, false, true);
        }
        else
        {
            _defeatObject.transform.DOShakePosition(_battleOverShakeDuration, _battleOverShakeStrength, _battleOverShakeVibration,
                _battleOverShakeRandomness, false, true);
        }

    }

    public void ShakeCameraPosition(float force, float duration, Vector3 dir)
    {
        
        // An interrupted shake is stopped and the scene put back first, so the position saved
        // below is the resting one and not a displaced one.
        if (shakingCor != null)
        {
            StopCoroutine(shakingCor);
            gameScene.transform.position = new Vector3(savedShakePos.x, savedShakePos.y, gameScene.transform.position.z);
            
        }
        
        savedShakePos = gameScene.transform.position;
        shakingCor = ShakeTimer(force, duration, dir);
        StartCoroutine(shakingCor);
    }

    /// <summary>
    /// Each frame evaluates the curve at elapsed time over duration, clamped to 0..1, and offsets
    /// the scene from the saved position along dir. At the end x and y are restored, z keeps its
    /// current value, and shakingCor is cleared.
    /// </summary>
    private IEnumerator ShakeTimer(float force, float duration, Vector3 dir)
    {
        var t = 0f;
        while (t < duration)
        {
            var tt = Mathf.Clamp01(t/duration);

            var shakePos = gameScene.transform.position;
            shakePos = savedShakePos + dir*critShakeAmplitude.Evaluate(tt)*force;
            gameScene.transform.position = shakePos;

            t += Time.deltaTime;
            yield return null;
        }
        gameScene.transform.position = new Vector3(savedShakePos.x, savedShakePos.y, gameScene.transform.position.z);
        shakingCor = null;

    }

    #endregion

    #region Cheat Events

    /// <summary>
    /// Cheat stop, honored only in offline mode: pauses the loop, marks the model over and raises
    /// the battle over events with the given result.
    /// </summary>
    private void DebugStopBattle(BattleResultInfo result)
    {
        if (GameConfig.IsOfflineModeEnabled)
        {
            pauseUpdate = true;
            battleModel.isGameOver = true;
            OnWaitFinalSync();
            OnBattleOverEvent(result);
            OnStopSuddenDeathAnimation();
        }
    }

    /// <summary>
    /// Sends a diagnostic record to the server: equipped items with levels, runes split by
    /// availability at the battle's startTs, each with its discharge start timestamp or -1, the
    /// active deck with levels, the battle payload, the recorded discard ticks and the server
    /// response.
    /// </summary>
    private void LogBattleError(string response)
    {
        JsonObject log = new JsonObject();
        List<PlayerItem> equipItems = PlayerItemsManager.Instance.equipmentItems;
        List<PlayerItem> runeItems = PlayerItemsManager.Instance.equipmentRunes;
        JsonArray items = new JsonArray();
        foreach (PlayerItem item in equipItems)
        {
            items.Add(new JsonObject {{"id", item.itemId}, {"level", item.level}});
        }
        log["items"] = items;

        JsonArray runes_in_battle = new JsonArray();
        JsonArray runes_not_in_battle = new JsonArray();
        // Reads startTs from the payload, which a server battle's payload carries since
        // LoadBattleInfo read it too.
        DateTime opponentBattleTime =
            GameHelper.ParseDateTime(opponentBattleInfo["startTs"].ToString());
        foreach (PlayerItem item in runeItems)
        {
            if (item.IsAvailableForBattle(opponentBattleTime))
            {
                runes_in_battle.Add(new JsonObject
                {
                    {"id", item.itemId},
                    {"decayStart", item.runeDischargeStartTS != null? GameHelper.DateTimeToTimestamp((DateTime) item.runeDischargeStartTS): -1 }
                });
            }
            else
            {
                runes_not_in_battle.Add(new JsonObject
                {
                    {"id", item.itemId},
                    {"decayStart", item.runeDischargeStartTS != null ? GameHelper.DateTimeToTimestamp((DateTime) item.runeDischargeStartTS) : -1}
                });
            }
        }
        log["runes_in_battle"] = runes_in_battle;
        log["runes_not_in_battle"] = runes_not_in_battle;

        JsonArray cards = new JsonArray();
        List<Card> activeDeck = MasterCard.Instance.GetActiveDeck();
        for (int i = 0; i < activeDeck.Count; i++)
        {
            Card card = activeDeck[i];
            cards.Add(new JsonObject {{"id", card.GetId()}, {"level", card.level}});
        }
        log["cards"] = cards;
            
        JsonObject data = new JsonObject{{"battleInfo", opponentBattleInfo}, {"myInfo", log}, {"ticks", discardTicks}, {"error", response}};
        NetworkManager.Instance.LogEvent(data);
    }
    #endregion
    #region Handling Back End Requests

    /// <summary>
    /// Sends the finished round's discard tick, card index and card tick; offline, tutorial and
    /// mirror fights send nothing. The error callback only logs the response.
    /// </summary>
    private void SendPlayRoundRequest(BattleModel model)
    {
        if (GameConfig.IsOfflineModeEnabled || TutorialManager.Instance.IsTutorialActive() ||
            Cheats.IsMirrorFight)
            return;

        NetworkManager.Instance.PlayBattleRound(model.playerDiscardTick, model.playerCardIndex, model.playerCardTick,
            delegate(string response, int code)
            {
                LogBattleError(response);
                return false;
            }
        );
    }

    private void SendRoundSyncRequest(BattleModel model)
    {
        // Same skip rule as the round request; after it only every fifth round is synced, so
        // rounds 5, 10 and 15 send and rounds 1 to 4 do not.
        if (GameConfig.IsOfflineModeEnabled || TutorialManager.Instance.IsTutorialActive() ||
            Cheats.IsMirrorFight)
            return;

        //слишком много таких запросов и они вообще малоинтересные.
        //скорее нужно слать запрос, что все досмотрел, каждые 5 раундов
        if (roundsCompleted % battleSyncRound == 0)
            NetworkManager.Instance.SyncBattleRound(
                GetSyncDataJson(model).ToString(),
                delegate(string response, int code)
                {
                    LogBattleError(response);
                    return false;
                }
            );
    }

    /// <summary>
    /// Sends the final state and builds the result from the response: winner, honor change, stolen
    /// and bonus gold, chest and stash. The profile is updated before the battle over event is
    /// raised.
    /// </summary>
    private void SendFinalSyncRequest(BattleModel model)
    {
        if (GameConfig.IsOfflineModeEnabled || TutorialManager.Instance.IsTutorialActive() || Cheats.IsMirrorFight)
            return;

        NetworkManager.Instance.FinishBattle(
            GetSyncDataJson(model).ToString(),
            delegate(string response, int code)
            {
                Debug.Log("finalsync completed! gratz!");
                Debug.Log(response);
                JsonObject data = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
                battleResult = new BattleResultInfo();
                bool noWinner = data.Get<bool>("noWinner");
                // The player wins only when isAttackingWon is true and noWinner is false.
                battleResult.playerWon = data.Get<bool>("isAttackingWon") && !noWinner;
                if (data.ContainsKey("receivedHonor"))
                {
                    // Honor comes from receivedHonor, or from lostHonor negated: lostHonor 12
                    // gives -12.
                    battleResult.honorValueChange = data.Get<int>("receivedHonor");
                }
                else if(data.ContainsKey("lostHonor"))
                {
                    battleResult.honorValueChange = data.Get<int>("lostHonor") * -1;
                }
                if (noWinner)
                {
                    // A draw always changes honor by 0, whatever the honor keys say.
                    battleResult.honorValueChange = 0;
                }
                battleResult.stolenGold = data.Get<int>("stolenGold");

                //сундуки сундуки сундуки
                if (data.ContainsKey("gotChest"))
                {
                    battleResult.chestType = (string) data["gotChest"];
                }
                else
                {
                    battleResult.chestType = null;
                }

                // bonus gold
                if (data.ContainsKey("stolenGoldB"))
                {
                    // bonusGold is set only when stolenGoldB is present.
                    battleResult.bonusGold = data.Get<int>("stolenGoldB");
                }
                // A positive "stashed" value puts a chest of the received type into the stash; the
                // type is null when gotChest was missing.
                int stashedChest = data.Get<int>("stashed");
                //если в стэш положили сундучок,
                //то нужно его там и разместить
                if (stashedChest > 0)
                {
                    ChestInfo chest = new ChestInfo(battleResult.chestType);
                    MasterCard.Instance.PutChestInStash(chest);
                }

                // Honor, battle count and, on a win, win count and the king chest win are applied
                // to the profile here.
                PlayerProfile.Instance.honor += battleResult.honorValueChange;
                PlayerProfile.Instance.battlesNum++;
                if (battleResult.playerWon)
                {
                    PlayerProfile.Instance.winsNum++;
                    PlayerProfile.Instance.AddKingChestWin();
                }

                Analytics.TrackGoldIncome("Loot", battleResult.stolenGold);
                
                OnBattleOverEvent(battleResult);
            },
            delegate(string response, int code)
            {
                LogBattleError(response);
                return false;
            }
        );
    }

    /// <summary>
    /// Payload for round and final syncs: hp and mp for every slot of both sides plus the win and
    /// draw flags from the shared controller's sync body.
    /// </summary>
    private JsonObject GetSyncDataJson(BattleModel model)
    {
        BattleVO vo = SharedGameController.GetSyncBody(model);
        JsonObject syncObj = new JsonObject{
            {"playerSpawnPoints", ParseVOPoints(vo.playerSpawnPoints)},
            {"enemySpawnPoints", ParseVOPoints(vo.enemySpawnPoints)},
            {"playerWon", vo.playerWon},
            {"noWinner", vo.noWinner}
        };

        return syncObj;
    }

    /// <summary>
    /// Keeps one entry per slot, with null for an empty slot, so array positions match slot ids.
    /// </summary>
    private JsonArray ParseVOPoints(UnitVO[] spawnPoints)
    {
        JsonArray points = new JsonArray(spawnPoints.Length);
        for (int i = 0; i < spawnPoints.Length; i++)
        {
            UnitVO unit = spawnPoints[i];
            JsonObject unitObj = null;
            if (unit != null)
            {
                unitObj = new JsonObject();
                unitObj.Add("hp", unit.hp);
                unitObj.Add("mp", unit.mp);
            }

            points.Add(unitObj);
        }
        return points;
    }

    /// <summary>
    /// Only pauses the battle loop; nothing else is undone.
    /// </summary>
    private void AbortBattle()
    {
        pauseUpdate = true;
    }

    /// <summary>
    /// Any server error stops the battle loop.
    /// </summary>
    private void OnServerError(string data, int statusCode, int errorCode)
    {
        AbortBattle();
    }
    #endregion

    #region replay functions
    private void UpdateBackgroundSprite()
    {
        // Random.Range with int bounds excludes the maximum, so with three names the index is 0 to
        // 2.
        int randIndex = UnityEngine.Random.Range(0, backgroundSpritesNames.Length);
        string texturePath = "Textures/" + backgroundSpritesNames[randIndex];
        backgroundSprite.sprite = Resources.Load<Sprite>(texturePath);
    }

    /// <summary>
    /// Replays the finished battle: resets counters and flags, stops all effects, removes every
    /// unit view and rebuilds the model from the same battleInfo. It then loads round 0's recorded
    /// choices, disables card input, refreshes the hand and restarts the deck animation and
    /// StartBattle.
    /// </summary>
    public void WatchReplay()
    {
        roundsCompleted = 0;
        roundTicks = 0;
        isReplay = true;
        gameOver = false;
        // The sudden death animation is stopped before the scene is cleared.
        OnStopSuddenDeathAnimation();

        int children = vFxParent.transform.childCount;
        for (int i = 0; i < children; i++)
        {
            BattleFX effect = vFxParent.transform.GetChild(0).GetComponent<BattleFX>();
            effect.StopFx(true);
        }

        // Stops every effect still under the pool object.
        BattleFX[] allFx = prefabsPool.GetComponentsInChildren<BattleFX>();
        Debug.Log("ACTIVE FX: " + allFx.Count());
        for (int i = 0; i < allFx.Length; i++)
            allFx[i].StopFx(true);

        // Units come from the old model's slots; their attached effects are stopped and their
        // views returned to the pool before the model is replaced.
        foreach (UnitModel attackingSpot in battleModel.playerSpawnPoints)
        {
            if (attackingSpot != null)
            {
                UnitView unit = GetUnit(attackingSpot.side, attackingSpot.slotId);
                BattleFX[] allFx2 = unit.GetComponentsInChildren<BattleFX>();
                for (int i = allFx2.Length - 1; i >= 0; i--)
                    allFx2[i].StopFx(true);
                RemoveUnit(attackingSpot);
            }
        }
        foreach (UnitModel attackingSpot in battleModel.enemySpawnPoints)
        {
            if (attackingSpot != null)
            {
                UnitView unit = GetUnit(attackingSpot.side, attackingSpot.slotId);
                BattleFX[] allFx2 = unit.GetComponentsInChildren<BattleFX>();
                for (int i = allFx2.Length - 1; i >= 0; i--)
                    allFx2[i].StopFx(true);
                RemoveUnit(attackingSpot);
            }
        }

        //пересоздаем модели
        battleModel = BattleController.CreateBattleModel(battleInfo);
        
        // Round 0's recorded choices are loaded here; FixedUpdate loads each later round's at the
        // previous round's end. At least one entry always exists, because ProcessGameOver appends
        // the final round.
        battleModel.playerDiscardTick = discardTicks[0];
        battleModel.playerCardIndex = playedCards[0];
        battleModel.playerCardTick = playedCardTick[0];

        // Card input stays off for the whole replay.
        SharedGameController.EnablePlayerCard(false);
        for (int i = 0; i < playerCards.Length; i++)
        {
            OnUpdateCardView(battleModel.playerCards[i], i);
        }

        // The loop stays paused until the restarted start animation reaches Idle.
        pauseUpdate = true;
        cardsShown = 0;

        animCardPlayer.Play(animStartDeckId, -1, 0);
        StartCoroutine(StartBattle());
    }

    /// <summary>
    /// Polls once per frame until the deck animator's base layer is in a state named Idle, then
    /// unpauses the battle; until that happens the battle stays paused.
    /// </summary>
    private IEnumerator StartBattle()
    {
        while (true)
        {
            if (animCardPlayer.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                break;
            else
                yield return null;
        }
        ResumeBattle();
    }

    #endregion

    #region Social Pics
    //load teh_enemy_pic
    private void OnGotEnemyProfile(SocialProfile info)
    {
        // Profiles for any other user are ignored.
        if (info != null && info.id == enemySocialID)
        {
            enemyStatsUI.LoadPhoto(info.photo);
        }
    }
    #endregion
    #region called on events
    /// <summary>
    /// On quit, and whenever the app goes to the background, RunAllNotifications is called;
    /// StopAllNotifications is called when it comes back.
    /// </summary>
    private void OnApplicationQuit()
    {
        LocalNotification.RunAllNotifications();
        
    }
    
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            LocalNotification.RunAllNotifications();
        }
        else
        {
            LocalNotification.StopAllNotifications();
        }
        // The pause state is forwarded to IronSource.Agent in both directions.
        IronSource.Agent.onApplicationPause(pauseStatus);
    }
    #endregion
}
