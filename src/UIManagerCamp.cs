/*
 * Drives the camp screen's UI. It fills the player header and HUD bars from profile and currency
 * data, and routes game events to the matching panels. Handlers are attached in OnManagerEnabled
 * and detached in OnManagerDisabled, so events only reach an enabled instance. The static ShowWait
 * and ShowAlert calls go through private static events, which lets other code reach the instance
 * without a reference; while no instance is subscribed they do nothing. Tutorial starts are
 * deferred to the end of a frame and only go ahead when no dialog is shown.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;


public class UIManagerCamp : UIManagerBase
{
    /// <summary>
    /// Private static event, so only this class can raise it; OnShowWait joins it on enable and
    /// leaves on disable.
    /// </summary>
    private delegate void ShowWaitPanel(bool show);
    private static event ShowWaitPanel OnShowWaitPanel;

    private delegate void ShowAlertPanel(string text, System.Action callbackOk, System.Action callbackCancel, ButtonsType btnsType);
    private static event ShowAlertPanel OnShowAlert;

    [Header("Panels")] public PlayerPublicProfilePanel playerPublicProfilePanel;
    public ShopPanel shopPanel;
    public CardInfoPanel cardInfoPanel;
    public ShopLotPanel shopLotPanel;
    public RuneInfoPanel runeInfoPanel;
    public CardsPanel masterCardPanel;
    public WorkShopPanel workshopPanel;
    public LevelUpPanel levelUpPanel;
    public GameAlert alertPanel;
    public GameObject waitPanel;
    public GameObject cheatsButtonWeb;
    public GameObject cheatsButtonAndroid;
    public GameObject mirrorFightButtonWeb;
    public GameObject mirrorFightButtonAndroid;
    public MagicMirrorMenu magicMirror;
    public FriendsList friendList;
    public FriendListItem inviteButton;
    public ShopChestsPanel shopChests;
    public SharingPanel sharingPanel;
    public ClanInfoPanel clanInfoPanel;
    public ClansPanel clansPanel;
    public CreateClanPanel createClanPanel;
    public ModifyClanPanel modifyClanPanel;
    public RateGamePanel rateGamePanel;
    public VideoPanel videoPanel;

    [Space(20f)]
    public TMP_Text playerName;
    public TMP_Text playerRating;
    public AvatarImage playerAvatar;
    public ProgressBar goldBar;
    public TMP_Text sapphiresLabel;
    public TMP_Text runesTimerLabel;
    public ProgressBar runesBar;
    public Image runesIcon;
    public Sprite[] runesSprites;
    public GameObject runesButton;
    public TMP_Text characterLevel;
    public ProgressBar characterExpBar;
    public Color buyEnoughCurrencyColor;
    public Color buyNotEnoughCurrencyColor;

    [Space(20f)]
    public GameObject _clanPanel;
    public Image _clanImage;
    public TMP_Text _clanName;
    /// <summary>The battle journal button's count of unseen battles.</summary>
    public TMP_Text unseenBattlesLabel;

    [Header("Debug")]
    public TMP_Text debugStats;

    /// <summary>
    /// Set in OnAwake before base.OnAwake runs, and cleared in OnManagerDestroyed.
    /// </summary>
    public static UIManagerCamp Instance;

    /// <summary>
    /// Counts ShowWait(true) calls not yet matched by ShowWait(false); it never goes below zero.
    /// </summary>
    private int waitPanelCounter;
    private Coroutine runesUpdateTask = null;
    /// <summary>
    /// Value currently shown on the sapphire label; during an animation it lags behind the real
    /// amount.
    /// </summary>
    private double sapphires;
    private Coroutine sapphiresAnimation;

    protected override void OnStart()
    {
        base.OnStart();

        UpdateDebugStats();
        Cheats.ResetMirrorFight();

        // Copies the inspector colours into GameConfig statics, where price labels elsewhere read
        // them.
        GameConfig.enoughCurrencyPriceLabelColor = buyEnoughCurrencyColor;
        GameConfig.notEnoughCurrencyPriceLabelColor = buyNotEnoughCurrencyColor;

        GameUpdater.Instance.Pause(false);
        GameUpdater.Instance.PauseAFKTimer(false);

        // In offline mode the name, rating, avatar, clan panel and HUD bars keep their scene
        // values and sapphires stays at 0.
        if (!GameConfig.IsOfflineModeEnabled)
        {
            playerName.text = PlayerProfile.Instance.characterInfo.name; 
            playerRating.text = PlayerProfile.Instance.honor.ToString();

            playerAvatar.SetDefaultAvatar(PlayerProfile.Instance.characterInfo.id);
            playerAvatar.LoadPhoto(SocialInterface.Instance.playerProfile.photo);

            UpdateClanInfo();
            InitHudBars();
        }

        // A chest in the stash takes priority; in that case no tutorial attempt is made from here.
        if (MasterCard.Instance.chestInStash != null)
            magicMirror.ShowWithChestAlert();
        else
            TryShowTutor();

        // The runes button stays hidden; UpdateRunes only swaps the icon sprite.
        runesButton.SetActive(false);
        UpdateRunes();
        UpdateUnseenBattles();
    }

    protected override void OnManagerEnabled()
    {
        base.OnManagerEnabled();

        // Each subscription here is removed in OnManagerDisabled; keep the two lists paired, or a
        // re-enable would attach a handler twice and it would fire twice.
        PlayerCurrencyManager.OnGoldSiloAmountChanged += UpdateGoldBarValue;
        PlayerCurrencyManager.OnGoldSiloFinishUpgrade += ReloadGoldBar;
        PlayerCurrencyManager.OnSapphiresAmountChanged += UpdateSapphiresValue;

        PlayerCurrencyManager.OnNeedAddCurrency += NotEnoughCurrencyShopRedirect;

        OnShowAlert += OnShowAlertPanel;

        PlayerProfile.OnExpChaged += UpdateExpBar;
        PlayerProfile.OnNewLevel += OnCharacterLevelUp;
        PlayerProfile.OnRunesPowerChanged += UpdateRunesPowerBar;

        CardControl.OnShowInfoPopUp += ShowCardInfoPanel;

        // Four shop events share the handler name; the compiler picks the ShowShopLotPanel
        // overload that matches each event's delegate type.
        ShopSlotControl.OnShowShopSlotInfo += ShowShopLotPanel;
        ShopSlotControl.OnShowChestLotInfo += ShowShopLotPanel;
        ShopSlotControl.OnShowEpicChestLotInfo += ShowShopLotPanel;
        InventorySlotControl.OnShowRuneSlotInfo += ShowRuneInfoPanel;
        ShopSlotControl.OnShowInAppLotInfo += ShowShopLotPanel;

        OnShowWaitPanel += OnShowWait;

        TutorialManager.OnTutorialOff += OnTutorialOff;

        BattleJournal.OnUnseenBattlesCountChanged += UpdateUnseenBattles;
    }

    protected override void OnManagerDisabled()
    {
        base.OnManagerDisabled();

        PlayerCurrencyManager.OnGoldSiloAmountChanged -= UpdateGoldBarValue;
        PlayerCurrencyManager.OnGoldSiloFinishUpgrade -= ReloadGoldBar;
        PlayerCurrencyManager.OnSapphiresAmountChanged -= UpdateSapphiresValue;

        PlayerCurrencyManager.OnNeedAddCurrency -= NotEnoughCurrencyShopRedirect;

        OnShowAlert -= OnShowAlertPanel;

        PlayerProfile.OnExpChaged -= UpdateExpBar;
        PlayerProfile.OnNewLevel -= OnCharacterLevelUp;
        PlayerProfile.OnRunesPowerChanged -= UpdateRunesPowerBar;

        CardControl.OnShowInfoPopUp -= ShowCardInfoPanel;

        ShopSlotControl.OnShowShopSlotInfo -= ShowShopLotPanel;
        ShopSlotControl.OnShowChestLotInfo -= ShowShopLotPanel;
        ShopSlotControl.OnShowEpicChestLotInfo -= ShowShopLotPanel;
        InventorySlotControl.OnShowRuneSlotInfo -= ShowRuneInfoPanel;
        ShopSlotControl.OnShowInAppLotInfo -= ShowShopLotPanel;

        OnShowWaitPanel -= OnShowWait;

        TutorialManager.OnTutorialOff -= OnTutorialOff;

        BattleJournal.OnUnseenBattlesCountChanged -= UpdateUnseenBattles;

        // Deactivation stops the pending tutorial check; its handle goes so later tries can start one.
        _tutorCoroutine = null;
    }

    protected override void BlockGame(string data, int statusCode, int errorCode)
    {
        // Resetting the counter keeps later ShowWait(true) calls starting from zero. The panels
        // are hidden before base.BlockGame takes over.
        waitPanelCounter = 0;
        waitPanel.SetActive(false);
        screenLockPanel.SetActive(false);
        base.BlockGame(data, statusCode, errorCode);
    }

    protected override void OnUIDialogHidden(BasePanel dialog)
    {
        // Each closed dialog retries the tutorial; TutorCoroutine still requires that no other
        // dialog is open.
        base.OnUIDialogHidden(dialog);
        TryShowTutor();
    }

    protected override void OnAwake()
    {
        Instance = this;

        base.OnAwake();

        // The friend list's parent object starts hidden.
        friendList.transform.parent.gameObject.SetActive(false);
    }

    protected override void OnManagerDestroyed()
    {
        Instance = null;
        base.OnManagerDestroyed();
    }

    #region UI

    public void UpdateDebugStats()
    {
        // Every cheat, mirror-fight and debug control is switched off each time this runs.
        cheatsButtonWeb.SetActive(false);
        cheatsButtonAndroid.SetActive(false);
        mirrorFightButtonWeb.SetActive(false);
        mirrorFightButtonAndroid.SetActive(false);
        debugStats.gameObject.SetActive(false);
    }

    public void UpdateClanInfo()
    {
        // The panel shows when inClan is 0 or more, but the icon and name are written either way.
        // The blazon index is ClanIcon - 1, so ClanIcon 1 maps to blazon 0.
        _clanPanel.SetActive(PlayerProfile.Instance.inClan >= 0);
        _clanImage.overrideSprite = SpritesConfig.Instance.GetBlazonIcon(Clans.Instance.ClanIcon - 1);
        _clanName.text = Clans.Instance.ClanName;
    }

    private void UpdateUnseenBattles()
    {
        unseenBattlesLabel.text = BattleJournal.Instance.unseenBattlesCount.ToString();
    }

    #endregion

    #region Tutorial

    /// <summary>
    /// Non-null while a tutorial check is pending; TryShowTutor uses it so only one check runs at a
    /// time.
    /// </summary>
    private Coroutine _tutorCoroutine = null;

    public void TryShowTutor()
    {
        // Also skipped while the object is inactive, because Unity can't start a coroutine on an
        // inactive object.
        if (_tutorCoroutine != null || !gameObject.activeSelf)
            return;

        _tutorCoroutine = StartCoroutine(TutorCoroutine());
    }

    IEnumerator TutorCoroutine()
    {
        // Waiting until the end of the frame lets dialogs opened in the same frame count toward
        // shownDialogCount first.
        yield return new WaitForEndOfFrame();

        if (shownDialogCount == 0)
            TutorialManager.Instance.TryStartTutorial();

        _tutorCoroutine = null;
    }

    private void OnTutorialOff()
    {
        TryShowTutor();
    }

    #endregion

    #region HudBars


    void InitHudBars()
    {
        // Animation is off while the first values go in, so the bars jump straight to them; it is
        // switched back on for later updates.
        goldBar.animateProgress = false;
        characterExpBar.animateProgress = false;

        ReloadGoldBar();

        // Seeds the displayed value so the first sapphire animation starts from the real amount.
        sapphires = PlayerCurrencyManager.Instance.sapphiresAmount;
        sapphiresLabel.text = sapphires.ToString("F0");

        UpdateExpBar();
        characterLevel.text = PlayerProfile.Instance.Level.ToString();

        UpdateRunesPowerBar();

        goldBar.animateProgress = true;
        characterExpBar.animateProgress = true;
    }

    void UpdateGoldBarValue()
    {
        goldBar.UpdateValue(PlayerCurrencyManager.Instance.siloGoldAmount);
    }

    void UpdateSapphiresValue()
    {
        // A running animation is stopped, and the new one starts from whatever value is currently
        // shown.
        if (sapphiresAnimation != null)
            StopCoroutine(sapphiresAnimation);

        // The amount is cast to int, so any fraction is dropped before animating.
        sapphiresAnimation = StartCoroutine(AnimateSapphires((int)PlayerCurrencyManager.Instance.sapphiresAmount));
    }

    /// <summary>
    /// Each frame lerps from the current shown value, not the start value, so the count eases out.
    /// Example: shown 100, target 200, t 0.5 gives 150; the next frame lerps from 150. After 0.5
    /// seconds the exact target is written.
    /// </summary>
    IEnumerator AnimateSapphires(double newValue)
    {
        float ellapsedTime = 0f;
        float animationTime = 0.5f;
        while (ellapsedTime < animationTime)
        {
            float t = ellapsedTime / animationTime;
            float lerped = Mathf.Lerp((float)sapphires, (float) newValue, t);
            sapphires = Mathf.Round(lerped);
            sapphiresLabel.text = sapphires.ToString("F0");
            ellapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        sapphiresAnimation = null;
        sapphires = newValue;
        sapphiresLabel.text = sapphires.ToString("F0");
    }

    void OnCharacterLevelUp(int newLevel)
    {
        // On a new level the exp bar is re-initialised without animation, using the new level's
        // experienceNeeded as its maximum.
        characterLevel.text = PlayerProfile.Instance.Level.ToString();
        levelUpPanel.ShowWithLevel(newLevel);
        var characterExpLevel = CharacterLevelsDataStorage.Instance.GetByLevel(newLevel);
        characterExpBar.InitValues(characterExpLevel.experienceNeeded, PlayerProfile.Instance.Experience);   
    }

    void UpdateExpBar()
    {
        var expData = CharacterLevelsDataStorage.Instance.GetByLevel(PlayerProfile.Instance.Level);
        characterExpBar.UpdateValues(expData.experienceNeeded, PlayerProfile.Instance.Experience);
    }

    void UpdateRunesPowerBar()
    {
        // Restarts the countdown so a changed subscription timestamp takes effect at once.
        if (runesUpdateTask != null)
        {
            StopCoroutine(runesUpdateTask);
            runesUpdateTask = null;
        }

        runesUpdateTask = StartCoroutine(UpdateRunesTimer());
        // The icon follows the subscription too.
        UpdateRunes();
    }

    IEnumerator UpdateRunesTimer()
    {
        // The bar stays full while the subscription runs and is set to empty when it expires.
        runesBar.InitValues(1, 1);

        while (true)
        {
            var timeLeft = TimeSpan.Zero;
            
            if (PlayerProfile.Instance.RunesPowerTs != null)
            {
                var period = GameData.Instance.subscribeLots.period;
                // Expiry is RunesPowerTs plus period days. With period 30 it is the timestamp plus
                // 30 days, minus the server's current time.
                timeLeft = PlayerProfile.Instance.RunesPowerTs.Value.AddDays(period).Subtract(ServerTime.Instance.Now());
            }

            if (timeLeft.CompareTo(TimeSpan.Zero) > 0)
            {
                runesTimerLabel.text = GameHelper.TimeSpanToString(timeLeft, ":");
                // Ticks once a second in real time, so Time.timeScale doesn't slow it.
                yield return new WaitForSecondsRealtime(1f);
            }
            else
            {
                runesTimerLabel.text = string.Empty;
                // The handle is cleared before the coroutine ends, so UpdateRunesPowerBar won't
                // stop a finished coroutine.
                runesUpdateTask = null;

                runesBar.InitValues(1, 0);
                UpdateRunes();

                yield break;
            }
        }
    }

    /// <summary>
    /// Uses the same expiry rule as the timer. Sprite 0 means time is left; sprite 1 means none is
    /// left or no timestamp is set. runesSprites needs at least two entries.
    /// </summary>
    public void UpdateRunes()
    {
        var timeLeft = TimeSpan.Zero;
        var period = GameData.Instance.subscribeLots.period;
        if (PlayerProfile.Instance.RunesPowerTs != null)
        {
            timeLeft = PlayerProfile.Instance.RunesPowerTs.Value.AddDays(period).Subtract(ServerTime.Instance.Now());
        }

        if (timeLeft.TotalSeconds > 0)
        {
            runesIcon.sprite = runesSprites[0];
        }
        else
        {
            runesIcon.sprite = runesSprites[1];
        }
    }

    void ReloadGoldBar()
    {
        // Uses InitValues rather than UpdateValue because a silo upgrade changes the capacity,
        // which is the bar's maximum.
        goldBar.InitValues(PlayerCurrencyManager.Instance.goldSilo.capacity, PlayerCurrencyManager.Instance.siloGoldAmount);
    }

    #endregion

    #region ShowPanels

    void ShowCardInfoPanel(Card card)
    {
        cardInfoPanel.Show(card);
    }

    void NotEnoughCurrencyShopRedirect()
    {
        // Running short of currency opens the shop's currency category.
        shopPanel.ShowCategory(ShopCategoriesStorage.CurrencyCategoryNum);
    }

    void ShowShopLotPanel(ShopSlotData data)
    {
        shopLotPanel.Show(data);
    }

    private void ShowShopLotPanel(InAppLots.Lot data)
    {
        shopLotPanel.Show(data);
    }

    void ShowShopLotPanel(ChestShopLots.Lot data)
    {
        shopLotPanel.Show(data);
    }

    void ShowShopLotPanel(EpicChestShopLots.Lot data)
    {
        // Only the epic chest lot passes true as the second argument to Show.
        shopLotPanel.Show(data, true);
    }

    void ShowRuneInfoPanel(int runeSlot)
    {
        runeInfoPanel.Show(runeSlot);
    }

    void OnShowWait(bool show)
    {
        // Example: two ShowWait(true) calls and one ShowWait(false) leave the counter at 1, so the
        // panel stays visible. An extra false is clamped to 0.
        waitPanelCounter += show ? 1 : -1;
        waitPanelCounter = waitPanelCounter < 0 ? 0 : waitPanelCounter;
        waitPanel.SetActive(waitPanelCounter > 0);
    }

    void OnShowAlertPanel(string text, Action callbackOk, Action callbackCancel, ButtonsType btnsType)
    {
        alertPanel.ShowAlert(text, callbackOk, callbackCancel, btnsType);
    }

    #endregion

    #region Static methods

    /// <summary>
    /// While no enabled instance has subscribed, the request is dropped.
    /// </summary>
    public static void ShowWait(bool show)
    {
        if (OnShowWaitPanel != null)
            OnShowWaitPanel(show);
    }

    /// <summary>
    /// By default there are no callbacks and a single Ok button.
    /// </summary>
    public static void ShowAlert(string text, Action callbackOk = null, Action callbackCancel = null, ButtonsType btnsType = ButtonsType.Ok)
    {
        if (OnShowAlert != null)
            OnShowAlert(text, callbackOk, callbackCancel, btnsType);
    }

    #endregion

    void OnApplicationQuit()
    {
        // Runs all local notifications when the app quits.
        LocalNotification.RunAllNotifications();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Going to the background runs all local notifications, and coming back stops them.
        if (pauseStatus)
        {
            LocalNotification.RunAllNotifications();
        }
        else
        {
            LocalNotification.StopAllNotifications();
        }
        
        // IronSource is told about every pause change, in both directions.
        IronSource.Agent.onApplicationPause(pauseStatus);
    }
}
