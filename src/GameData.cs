/// <summary>
/// Holds one shared set of game configuration objects, reached through the static Instance
/// property. The first read of Instance builds the object, and the constructor creates every config
/// member with its parameterless constructor, so callers never see a null member. Later reads
/// return that same object. Because the setters are private, the members stay fixed to the objects
/// made at construction.
/// </summary>
public class GameData
{
    private static GameData instance;

    public static GameData Instance
    {
        get
        {
            // Nothing is built until the first read; from then on the stored reference is returned
            // unchanged.
            if (instance == null)
            {
                instance = new GameData();
            }

            return instance;
        }
    }


    /// <summary>
    /// Private setters let only this class replace these references, and the constructor is the
    /// only place that does.
    /// </summary>
    public CardsStealingData cardsStealingData { get; private set; }
    public ConfigsPlayerData configsPlayerData { get; private set; }
    public ConfigsCoefficients configsCoefficients { get; private set; }
    public SlotsUnlockPrices slotsUnlockPrices { get; private set; }
    public InAppLots inAppLots { get; private set; }
    public ChestConfigs chestConfigs { get; private set; }
    public ChestShopLots ChestShopLotsData { get; private set; }
    public KingAndDailyChest KingAndDailyChest { get; private set; }
    public AfterBattleChests AfterBattleChests { get; private set; }
    public SocialSharing SocialSharing { get; private set; }
    public SubscribeLots subscribeLots { get; private set; }
    public RunesPower runesPower { get; private set; }
    public EpicChestShopLots epicChestShopLotData { get; private set; }
    public ComboAttacksConfig comboAttacksConfig { get; private set; }
    public ClanAlmsConfigs clanAlmsConfigsData { get; private set; }
    public ClanAlmsCardsConfigs clanAlmsCardsConfigsData { get; private set; }

    /// <summary>
    /// With no access modifier this constructor is private, so Instance is the only way to get an
    /// object.
    /// </summary>
    GameData()
    {
        cardsStealingData = new CardsStealingData();
        configsPlayerData = new ConfigsPlayerData();
        configsCoefficients = new ConfigsCoefficients();
        slotsUnlockPrices = new SlotsUnlockPrices();
        inAppLots = new InAppLots();
        chestConfigs = new ChestConfigs();
        ChestShopLotsData = new ChestShopLots();
        KingAndDailyChest = new KingAndDailyChest();
        AfterBattleChests = new AfterBattleChests();
        SocialSharing = new SocialSharing();
        subscribeLots = new SubscribeLots();
        runesPower = new RunesPower();
        epicChestShopLotData = new EpicChestShopLots();
        comboAttacksConfig = new ComboAttacksConfig();
        clanAlmsConfigsData = new ClanAlmsConfigs();
        clanAlmsCardsConfigsData = new ClanAlmsCardsConfigs();
    }
}
