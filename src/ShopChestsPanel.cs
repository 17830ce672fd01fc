/*
 * Runs the chest-opening screen for daily, king, bought, epic and after-battle chests. Each entry
 * point shows the panel and starts a chest animation, then asks the server to open the chest. The
 * reply credits cards and currencies, and the parsed content goes to OnGotChestContent. The reveal
 * starts only once both the opening event (OnChestOpened) and the content have arrived, in either
 * order, and a wait indicator covers the gap. TryShowContent then shows one step per call: cards,
 * items, gold, sapphires, exp, then the summary. Closing the chest credits experience, may offer
 * sharing and hides the panel.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using SimpleJson;
using UnityEngine;
using UnityEngine.UI;

public class ShopChestsPanel : BasePanel
{
    public delegate void Callback();

    /// <summary>
    /// Raised after a daily chest reply has been credited and handed to the reveal.
    /// </summary>
    public static event Callback OnGotDailyChest;
    /// <summary>
    /// Raised after a king chest reply has been credited and handed to the reveal.
    /// </summary>
    public static event Callback OnGotKingChest;

    public ShopChest shopChest;

    public Camera chestCamera;
    public CardControl chestCardItem;
    public ChestItemView chestItem;
    public Animator chestCardAnimator;
    public Animator chestItemAnimator;
    public UnityEngine.UI.Button skipCardButton;
    public GameObject chestCardsCanvas;
    public Camera chestCardCamera;
    public TMPro.TMP_Text chestCardName;
    public TMPro.TMP_Text chestItemName;
    public TMPro.TMP_Text chestItemQuality;
    public TMPro.TMP_Text chestGoldLabel;

    public Animator commonChestAnimator;
    public GameObject commonChestObj;

    public Animator wildChestAnimator;
    public GameObject wildChestObj;

    public GameObject summuryObj;
    public ChestCardView[] sumCards;
    public ChestItemView[] sumItems;
    public TMPro.TMP_Text sumGold;
    public TMPro.TMP_Text sumSapphires;
    public TMPro.TMP_Text sumExp;
    public TMPro.TMP_Text sumDust;

    /// <summary>
    /// Null until the server reply arrives. TryShowContent dequeues its queues and zeroes its
    /// currency fields, so its contents are used up as the reveal advances.
    /// </summary>
    private ShopChestContent _chest;
    /// <summary>
    /// Set only by BattleChest. On hide it shows the magic mirror once and is then cleared.
    /// </summary>
    private bool _openPortalOnHide;
    /// <summary>
    /// Lets OnGotChestContent start the reveal itself when the opening animation finished before
    /// the reply came back.
    /// </summary>
    private bool _chestIsOpened;
    /// <summary>
    /// Experience is credited to the profile only in OnChestClosed, not when the reply arrives. It
    /// is kept apart from _chest.exp because the reveal zeroes that field.
    /// </summary>
    private int _expToAdd;
    /// <summary>
    /// Holds the id of a dropped card that was not in the collection before this chest, or -1 when
    /// there is none. Only a positive id makes OnChestClosed offer the sharing panel.
    /// </summary>
    private int _lastNewCard;

    private readonly Vector3 cameraChestDefaultPosition = new Vector3(84.5f, 1, 113.9f);
    /// <summary>
    /// Same as the default position but 0.8 higher. The camera moves here once the chest reports it
    /// has opened.
    /// </summary>
    private readonly Vector3 cameraChestSummaryPosition = new Vector3(84.5f, 1.8f, 113.9f);

    public int LastNewCard
    {
        get { return _lastNewCard; }
        set { _lastNewCard = value; }
    }

    /// <summary>
    /// Resets per-opening state and subscribes the same handlers to both ShopChest and
    /// ChestListener events, so either chest source drives the reveal. Each subscription here is
    /// removed in OnHide.
    /// </summary>
    protected override void OnShow()
    {
        UIManagerCamp.Instance.HideAllDialogs();
        base.OnShow();
        _chestIsOpened = false;
        // Cleared so that OnChestOpened shows the wait indicator until this opening's reply
        // arrives.
        _chest = null;
        _lastNewCard = -1;
        ShopChest.OnChestOpenEvent += OnChestOpened;
        ShopChest.OnChestCloseEvent += OnChestClosed;
        ChestCardAnimation.CardShown += OnChestCardShown;
        // When a card's hide animation ends, the reveal advances to the next step, the same as a
        // manual skip.
        ChestCardAnimation.CardHidden += TryShowContent;
        ChestListener.OnOpenChest += OnChestOpened;
        ChestListener.OnCloseChest += OnChestClosed;

        skipCardButton.interactable = true;
        chestGoldLabel.gameObject.SetActive(false);
        summuryObj.SetActive(false);

        chestCamera.gameObject.SetActive(true);
        chestCamera.transform.position = cameraChestDefaultPosition;
    }

    protected override void OnHide()
    {
        if (_openPortalOnHide)
        {
            UIManagerCamp.Instance.magicMirror.Show();
        }
        _openPortalOnHide = false;
        base.OnHide();
        ShopChest.OnChestOpenEvent -= OnChestOpened;
        ShopChest.OnChestCloseEvent -= OnChestClosed;
        ChestCardAnimation.CardShown -= OnChestCardShown;
        ChestCardAnimation.CardHidden -= TryShowContent;
        ChestListener.OnOpenChest -= OnChestOpened;
        ChestListener.OnCloseChest -= OnChestClosed;
    }

    /// <summary>
    /// Plays the common chest animation instead of a shopChest model. The animation and the request
    /// run in parallel.
    /// </summary>
    public void OpenDailyChest()
    {
        Show();
        commonChestObj.SetActive(true);
        commonChestAnimator.speed = 1;
        commonChestAnimator.Play("Open Common Chest", -1, 0);

        // The reply holds "cards" (card id string to count), "gotSapphires", "gotGold",
        // "goldSiloSnapshot" and "now".
        NetworkManager.Instance.OpenDailyChest((string response, int code) => {
            
            Analytics.TrackChestOpen("Daily");

            // Items stay null, so TryShowContent skips the item step for this chest.
            ShopChestContent chest = new ShopChestContent {
                chestId = -1,
                cards = new Queue<KeyValuePair<int, int>>(),
            };
            JsonObject rv = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            SendInfoAboutOpenedChest(rv, "DailyChest");
            // Exp is the per-quality config value times the count. For example, 3 rare cards with
            // expForRare 10 give 30. Qualities other than Common, Rare and Epic add nothing.
            int exp = 0;
            if (rv["cards"] != null)
            {
                JsonObject cards = (JsonObject)rv["cards"];
                foreach(var c in cards)
                {
                    int cardId = int.Parse(c.Key);
                    int count = c.Value.ParseInt();
                    Debug.Log("add cards from king chest: " + cardId + " - " + count);

                    // Must run before AddCard, because after adding, the card would already count
                    // as in the collection.
                    CheckCard(cardId);

                    var card = MasterCard.Instance.AddCard(cardId, count);
                    var kv = new KeyValuePair<int, int>(cardId, count);
                    chest.cards.Enqueue(kv);

                    switch (card.data.quality)
                    {
                        case CardQuality.Common:
                            exp += GameData.Instance.chestConfigs.expForCommon * count;
                            break;
                        case CardQuality.Rare:
                            exp += GameData.Instance.chestConfigs.expForRare * count;
                            break;
                        case CardQuality.Epic:
                            exp += GameData.Instance.chestConfigs.expForEpic * count;
                            break;
                    }
                }
            }
            int gotSapphires = rv.Get<int>("gotSapphires");
            Analytics.TrackSapphiresIncomeChest(gotSapphires);
            // Sapphires are added directly. Gold is not added from gotGold; the balance comes from
            // the silo snapshot, and gotGold is used only for display.
            PlayerCurrencyManager.Instance.AddSapphires(gotSapphires);
            int gotGold = rv.Get<int>("gotGold");
            PlayerCurrencyManager.Instance.UpdateSilo((JsonObject)rv["goldSiloSnapshot"]);

            // The server's "now" becomes the start of the daily chest's reload period.
            PlayerProfile.Instance.DailyChestReloadingStart = GameHelper.ParseDateTime(rv["now"].ToString());

            chest.sapphires = gotSapphires;
            chest.exp = exp;
            chest.gold = gotGold;
            OnGotChestContent(chest, false);

            if (OnGotDailyChest != null)
            {
                OnGotDailyChest();
            }
        });
    }

    public void OpenKingChest()
    {
        Show();
        // Shows shop chest model 4 and uses the same chestId.
        shopChest.ShowChest(4);

        NetworkManager.Instance.OpenKingChest((string response, int code) => {
            
            Analytics.TrackChestOpen("King");

            ShopChestContent chest = new ShopChestContent {
                chestId = 4,
                cards = new Queue<KeyValuePair<int, int>>(),
            };
            JsonObject rv = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            SendInfoAboutOpenedChest(rv, "King");
            
            int exp = 0;

            if (rv["cards"] != null)
            {
                JsonObject cards = (JsonObject)rv["cards"];
                foreach(var c in cards)
                {
                    int cardId = int.Parse(c.Key);
                    int count = c.Value.ParseInt();
                    Debug.Log("add cards from king chest: " + cardId + " - " + count);

                    CheckCard(cardId);

                    var card = MasterCard.Instance.AddCard(cardId, count);
                    var kv = new KeyValuePair<int, int>(cardId, count);
                    chest.cards.Enqueue(kv);

                    switch (card.data.quality)
                    {
                        case CardQuality.Common:
                            exp += GameData.Instance.chestConfigs.expForCommon * count;
                            break;
                        case CardQuality.Rare:
                            exp += GameData.Instance.chestConfigs.expForRare * count;
                            break;
                        case CardQuality.Epic:
                            exp += GameData.Instance.chestConfigs.expForEpic * count;
                            break;
                    }
                }
            }
            int gotSapphires = rv.Get<int>("gotSapphires");
            
            PlayerCurrencyManager.Instance.AddSapphires(gotSapphires);
            int gotGold = rv.Get<int>("gotGold");
            PlayerCurrencyManager.Instance.UpdateSilo((JsonObject)rv["goldSiloSnapshot"]);

            // Resets king chest wins, stamped with the server's time.
            PlayerProfile.Instance.ResetKingChestWins(GameHelper.ParseDateTime(rv["now"].ToString()));

            chest.sapphires = gotSapphires;
            chest.exp = exp;
            chest.gold = gotGold;
            OnGotChestContent(chest, false);

            if (OnGotKingChest != null)
            {
                OnGotKingChest();
            }
        });
    }

    public void BuyInstantChest(ChestShopLots.Lot chestLot)
    {
        Show();
        // The model index is the lot Id minus one, so lot Id 3 shows chest model 2.
        shopChest.ShowChest(chestLot.Id - 1);

        // The reply is parsed exactly like the daily and king chests, without touching any reload
        // timers.
        NetworkManager.Instance.BuyInstantChest(chestLot.Id, (string response, int code) => {
            
            Analytics.TrackChestPurchase(chestLot);
            Analytics.TrackChestOpen(chestLot.AnalyticsKey);

            ShopChestContent chest = new ShopChestContent {
                cards = new Queue<KeyValuePair<int, int>>(),
            };
            JsonObject rv = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            SendInfoAboutOpenedChest(rv, " CHEST FROM SHOP_ID: " + chestLot.Id.ToString());
            int exp = 0;

            if (rv["cards"] != null)
            {
                JsonObject cards = (JsonObject)rv["cards"];
                foreach(var c in cards)
                {
                    int cardId = int.Parse(c.Key);
                    int count = c.Value.ParseInt();
                    Debug.Log("add cards from chest: " + cardId + " - " + count);

                    CheckCard(cardId);

                    var card = MasterCard.Instance.AddCard(cardId, count);
                    var kv = new KeyValuePair<int, int>(cardId, count);
                    chest.cards.Enqueue(kv);

                    switch (card.data.quality)
                    {
                        case CardQuality.Common:
                            exp += GameData.Instance.chestConfigs.expForCommon * count;
                            break;
                        case CardQuality.Rare:
                            exp += GameData.Instance.chestConfigs.expForRare * count;
                            break;
                        case CardQuality.Epic:
                            exp += GameData.Instance.chestConfigs.expForEpic * count;
                            break;
                    }
                }
            }
            int gotSapphires = rv.Get<int>("gotSapphires");
            PlayerCurrencyManager.Instance.AddSapphires(gotSapphires);
            int gotGold = rv.Get<int>("gotGold");
            PlayerCurrencyManager.Instance.UpdateSilo((JsonObject)rv["goldSiloSnapshot"]);

            chest.sapphires = gotSapphires;
            chest.exp = exp;
            chest.gold = gotGold;
            OnGotChestContent(chest, false);
        });
    }

    /// <summary>
    /// When several new cards drop in one chest, the last one processed wins.
    /// </summary>
    private void CheckCard(int cardId)
    {
        if (!MasterCard.Instance.IsCardInCollectionNow(cardId))
        {
            _lastNewCard = cardId;
        }
    }

    /// <summary>
    /// Shows model 5 and sends a fixed argument of 1 rather than the lot id. CheckCard is not
    /// called here, so this path never sets _lastNewCard. Passing isEpic true makes
    /// OnGotChestContent refresh the epic lot.
    /// </summary>
    public void BuyInstantEpicChest(EpicChestShopLots.Lot epicChestLot)
    {
        Show();
        shopChest.ShowChest(5);

        NetworkManager.Instance.BuyDailyEpicChest(1, (string response, int code) => {
            Analytics.TrackChestPurchase(epicChestLot);
            Analytics.TrackChestOpen(epicChestLot.AnalyticsKey);

            ShopChestContent chest = new ShopChestContent {
                cards = new Queue<KeyValuePair<int, int>>(),
            };
            JsonObject rv = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            SendInfoAboutOpenedChest(rv, "DailyEpicChest");
            int exp = 0;
            if (rv["cards"] != null)
            {
                JsonObject cards = (JsonObject)rv["cards"];
                foreach (var c in cards)
                {
                    int cardId = int.Parse(c.Key);
                    int count = c.Value.ParseInt();
                    Debug.Log("add cards from chest: " + cardId + " - " + count);

                    var card = MasterCard.Instance.AddCard(cardId, count);
                    var kv = new KeyValuePair<int, int>(cardId, count);
                    chest.cards.Enqueue(kv);

                    switch (card.data.quality)
                    {
                        case CardQuality.Common:
                            exp += GameData.Instance.chestConfigs.expForCommon * count;
                            break;
                        case CardQuality.Rare:
                            exp += GameData.Instance.chestConfigs.expForRare * count;
                            break;
                        case CardQuality.Epic:
                            exp += GameData.Instance.chestConfigs.expForEpic * count;
                            break;
                    }
                }
            }
            int gotSapphires = rv.Get<int>("gotSapphires");
            PlayerCurrencyManager.Instance.AddSapphires(gotSapphires);
            int gotGold = rv.Get<int>("gotGold");
            PlayerCurrencyManager.Instance.UpdateSilo((JsonObject)rv["goldSiloSnapshot"]);

            chest.sapphires = gotSapphires;
            chest.exp = exp;
            chest.gold = gotGold;
            OnGotChestContent(chest, true);
        });
    }

    /// <summary>
    /// The animation is chosen by prefab id: common and big prefabs use the scene chests, and any
    /// other id uses shopChest model 0. Unlike the shop paths, gold goes through AddGold, and the
    /// reply may also carry items, dust and wild bonus cards.
    /// </summary>
    public void BattleChest(ChestInfo chestInfo)
    {
        Show();
        _openPortalOnHide = true;

        int prefabId = chestInfo.GetAnimationPrefabId();
        if (prefabId == AfterBattleChests.CommonPrefabId)
        {
            commonChestObj.SetActive(true);
            commonChestAnimator.speed = 1;
            commonChestAnimator.Play("Open Common Chest", -1, 0);
        }
        else if (prefabId == AfterBattleChests.BigPrefabId)
        {
            wildChestObj.SetActive(true);
            wildChestAnimator.speed = 1;
            wildChestAnimator.Play("Open Magic Chest", -1, 0);
        }
        else
        {
            shopChest.ShowChest(0);
        }

        NetworkManager.Instance.OpenChest(chestInfo.dbId, (string response, int code) => {
            Analytics.TrackChestOpen(chestInfo.GetAnalyticsKey());

            JsonObject rv = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            SendInfoAboutOpenedChest(rv, chestInfo.chestType);

            ShopChestContent chest = new ShopChestContent {
                cards = new Queue<KeyValuePair<int, int>>(),
                items = new Queue<KeyValuePair<int, int>>(),
            };

            // These are optional bonus cards, each worth one copy. -1 means no bonus.
            int rareCardId = -1;
            if (rv.ContainsKey("wildRareCardId"))
            {
                rareCardId = rv.Get<int>("wildRareCardId");
            }
            int epicCardId = -1;
            if (rv.ContainsKey("wildEpicCardId"))
            {
                epicCardId = rv.Get<int>("wildEpicCardId");
            }

            // Cast without a null check, so this path expects the reply to always include "cards".
            IDictionary<string, object> cards = (IDictionary<string, object>)rv["cards"];
            int exp = 0;

            foreach (KeyValuePair<string, object> pair in cards)
            {  
                int dbId = int.Parse(pair.Key);
                int count = pair.Value.ParseInt();

                // Looked up before AddCard, to read the quality for exp and to pass to analytics.
                var card = MasterCard.Instance.GetCardInfoById(dbId);

                // For legacy wild chests, exp counts only count divided by the multiplier, using
                // integer division. For example, 7 cards with multiplier 3 count as 2.
                int expIncomeCount = chestInfo.IsLegacyWild
                    ? count / GameData.Instance.configsPlayerData.wildMagicCardsMultiplier
                    : count;

                switch (card.data.quality)
                {
                    case CardQuality.Common:
                        exp += GameData.Instance.chestConfigs.expForCommon * expIncomeCount;
                        break;
                    case CardQuality.Rare:
                        exp += GameData.Instance.chestConfigs.expForRare * expIncomeCount;
                        break;
                    case CardQuality.Epic:
                        exp += GameData.Instance.chestConfigs.expForEpic * expIncomeCount;
                        break;
                }

                // A bonus card already in the drop is merged into that entry as +1, and its id is
                // cleared so it is not added again below. Exp was computed before the merge, so
                // the bonus copy earns none.
                if (rareCardId == dbId)
                {
                    rareCardId = -1;
                    count += 1;
                }
                if (epicCardId == dbId)
                {
                    epicCardId = -1;
                    count += 1;
                }

                MasterCard.Instance.AddCard(dbId, count);
                Analytics.TrackCardFromChest(card, count);

                var kv = new KeyValuePair<int, int>(dbId, count);
                chest.cards.Enqueue(kv);
            }

            // A bonus card missing from the drop gets its own entry with count 1. It is queued
            // after the regular cards.
            if (rareCardId != -1)
            {
                var kv = new KeyValuePair<int, int>(rareCardId, 1);
                chest.cards.Enqueue(kv);

                var card = MasterCard.Instance.AddCard(rareCardId, 1);
                Analytics.TrackCardFromChest(card, 1);
            }
            if (epicCardId != -1)
            {
                var kv = new KeyValuePair<int, int>(epicCardId, 1);
                chest.cards.Enqueue(kv);

                var card = MasterCard.Instance.AddCard(epicCardId, 1);
                Analytics.TrackCardFromChest(card, 1);
            }

            if (chestInfo.IsLegacyWild)
            {
                // Legacy wild chests then scale the whole exp total, after the per-card division
                // above.
                exp *= GameData.Instance.configsPlayerData.wildMagicExpRewardMultiplier;
            }

            int gotGold = rv.Get<int>("gotGold");
            if (gotGold > 0)
            {
                Analytics.TrackGoldIncome("chest", gotGold);
            }

            PlayerCurrencyManager.Instance.AddGold(gotGold);
                     
            // Battle chests give no sapphires, so that reveal step is skipped.
            chest.sapphires = 0;
            chest.exp = exp;
            chest.gold = gotGold;

            // Items are accepted only when "items" is present and the inventory is below
            // MaxItemsAmount. The limit is checked once, before the loop. Each key is the
            // inventory db id and each value is the item id, queued with count 1.
            if (rv.ContainsKey("items") && PlayerItemsManager.Instance.GetAmountOfItemsInInventory() < GameConfig.MaxItemsAmount)
            {
                IDictionary<string, object> items = (IDictionary<string, object>)rv["items"];

                foreach(var c in items)
                {
                    int dbId = int.Parse(c.Key);
                    int itemtId = c.Value.ParseInt();
                    PlayerItemsManager.Instance.AddItemToInventory(itemtId, dbId, 0);
                    var kv = new KeyValuePair<int, int>(itemtId, 1);
                    chest.items.Enqueue(kv);
                }
            }

            // "newDust" is credited and then shown in the summary.
            int dust = rv.Get<int>("newDust");
            PlayerCurrencyManager.Instance.AddDust(dust);
            chest.dust = dust;

            OnGotChestContent(chest, false);
        });
    }

    /// <summary>
    /// Asks whether the epic chest lot is available and for its guaranteed card, which the lot's
    /// description names (the reply: "cardId" and the "endTimestamp" it holds until). The start asks,
    /// and so does a bought epic chest's content.
    /// </summary>
    public static void ReloadEpicChestLot()
    {
        // Availability is asked for only after the stored reload end has passed. The new end is
        // reloadingStart plus the first lot's AvailabilityReloadingMs. For example, a start T with
        // 86,400,000 ms gives T plus 24 hours. The lot is available once that end is before the
        // server's "now". The failure callbacks return false.
        if (GameData.Instance.epicChestShopLotData.endReloading.CompareTo(ServerTime.Instance.Now()) < 0)
        {
            NetworkManager.Instance.getDailyEpicChestIsAvailable((string response, int code) => {
                JsonObject rv = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
                var now = rv.Get<double>("now");
                var start = rv.Get<double>("reloadingStart");
                var now_date = GameHelper.ParseDateTime(now.ToString());
                GameData.Instance.epicChestShopLotData.endReloading = GameHelper.ParseDateTime(start)
                    .AddMilliseconds(GameData.Instance.epicChestShopLotData.epicLots[0].AvailabilityReloadingMs);
                GameData.Instance.epicChestShopLotData.IsAvailable =
                    GameData.Instance.epicChestShopLotData.endReloading.CompareTo(now_date) < 0;
            }, (string response, int code) => {
                return false;
            });
        }
        // Only the first epic lot is used. Its guaranteed card is requested on every call,
        // whatever the availability check decided.
        EpicChestShopLots.Lot lot = GameData.Instance.epicChestShopLotData.epicLots[0];
        NetworkManager.Instance.GetDailyEpicChestGuaranteedCard(lot.Id, (string response, int code) => {
            JsonObject rv = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            lot.SetCardAndTime(GameHelper.ParseDateTime(rv.Get<double>("endTimestamp")), CardsDataStorage.Instance.GetById(rv.Get<int>("cardId")));
        }, (string response, int code) => {
            return false;
        });
    }

    /// <summary>
    /// Stores the content and fills the summary's currency labels. The "+#" format turns 150 into
    /// "+150", and zero values are hidden. It also hides every card and item slot, which
    /// TryShowContent then fills one by one.
    /// </summary>
    private void OnGotChestContent(ShopChestContent chest, bool isEpic)
    {
        if (isEpic)
        {
            ReloadEpicChestLot();
        }
        
        _chest = chest;


        if (_chest.gold > 0)
        {
            sumGold.gameObject.SetActive(true);
            sumGold.text = _chest.gold.ToString("+#");
        }
        else
        {
            sumGold.gameObject.SetActive(false);
        }
        if (_chest.sapphires > 0)
        {
            sumSapphires.gameObject.SetActive(true);
            sumSapphires.text = _chest.sapphires.ToString("+#");
        }
        else
        {
            sumSapphires.gameObject.SetActive(false);
        }
        if (_chest.exp > 0)
        {
            sumExp.gameObject.SetActive(true);
            sumExp.text = _chest.exp.ToString("+#");
            // Captured now because the reveal zeroes _chest.exp before OnChestClosed credits it.
            _expToAdd = _chest.exp;
        }
        else
        {
            sumExp.gameObject.SetActive(false);
            _expToAdd = 0;
        }
        if (_chest.dust > 0)
        {
            sumDust.gameObject.SetActive(true);
            sumDust.text = _chest.dust.ToString("+#");
        }
        else
        {
            sumDust.gameObject.SetActive(false);
        }
        for (int i = 0; i < sumCards.Length; ++i)
        {
            sumCards[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < sumItems.Length; ++i)
        {
            sumItems[i].gameObject.SetActive(false);
        }

        // If the chest already reported opening, nothing else would start the reveal, so it begins
        // here and the wait indicator is dropped.
        if (_chestIsOpened)
        {
            UIManagerCamp.ShowWait(false);
            TryShowContent();
        }
    }

    /// <summary>
    /// Switches on the card view and raises the camera. The reveal starts only if the content has
    /// already arrived.
    /// </summary>
    private void OnChestOpened()
    {
        chestCardsCanvas.SetActive(true);
        chestCardCamera.gameObject.SetActive(true);
        chestCamera.transform.position = cameraChestSummaryPosition;
        _chestIsOpened = true;

        if (_chest == null)
        {
            UIManagerCamp.ShowWait(true);
        }
        else
        {
            TryShowContent();
        }
    }

    /// <summary>
    /// Tears down every chest view, whichever one was used. It then credits the deferred exp,
    /// offers a "new_card" plus id share post for a new card, and unstashes the chest in
    /// MasterCard. Hide then runs OnHide, which unsubscribes the handlers.
    /// </summary>
    private void OnChestClosed()
    {
        shopChest.gameObject.SetActive(false);
        chestCamera.gameObject.SetActive(false);
        chestCardCamera.gameObject.SetActive(false);
        chestCardsCanvas.gameObject.SetActive(false);
        commonChestObj.SetActive(false);
        wildChestObj.SetActive(false);

        if (_expToAdd > 0)
        {
            PlayerProfile.Instance.AddExperience(_expToAdd);
        }

        if (_lastNewCard > 0)
        {
            var data = GameData.Instance.SocialSharing.GetPostData("new_card" + _lastNewCard);
            UIManagerCamp.Instance.sharingPanel.Show(data, true);
            _lastNewCard = -1;
        }

        _expToAdd = 0;
        MasterCard.Instance.UnstashChest();

        Hide();
    }

    /// <summary>
    /// Each call performs exactly one reveal step. Cards come first, then items, then gold,
    /// sapphires and exp, each zeroed after it is shown so the next call moves on. After that the
    /// summary opens, and the call after the summary finishes the chest animation.
    /// </summary>
    public void TryShowContent()
    {
        if (_chest.cards.Count > 0)
        {
            var c = _chest.cards.Dequeue();
            Card card = MasterCard.Instance.GetCardInfoById (c.Key);
            chestCardName.text = ScriptLocalization.Get (card.data.name) + " x" + c.Value;
            chestCardItem.UpdateCardInfo (card, CardControlStatus.Collection);
            chestCardItem.gameObject.SetActive(true);
            chestCardAnimator.Play("card_start", -1, 0);

            // The slot index is the count left after dequeuing, so slots fill from the back. With
            // 3 cards and 3 slots, the first card goes to slot 2 and the last to slot 0. With more
            // cards than slots, the earliest ones are shown in the reveal only.
            if (_chest.cards.Count < sumCards.Length)
            {
                sumCards[_chest.cards.Count].UpdateInfo(card, c.Value);
                sumCards[_chest.cards.Count].gameObject.SetActive(true);
            }
        }
        else if (_chest.items != null && _chest.items.Count > 0)
        {
            var i = _chest.items.Dequeue();
            ItemNewData itemData = ItemsNewDataStorage.Instance.GetById(i.Key);

            chestItemName.text = ScriptLocalization.Get(itemData.Name);
            chestItemName.color = SpritesConfig.Instance.GetProperColorForItemName(((int)itemData.Quality));
            chestItemQuality.color = chestItemName.color;
            chestItemQuality.text = ScriptLocalization.Get("itemQuality_" + ((int)itemData.Quality));
            chestItem.UpdateInfo(itemData);
            chestItem.gameObject.SetActive(true);
            chestItemAnimator.Play("item_start", -1, 0);

            // Item slots follow the same back-to-front rule as card slots.
            if (_chest.items.Count < sumItems.Length)
            {
                sumItems[_chest.items.Count].UpdateInfo(itemData);
                sumItems[_chest.items.Count].gameObject.SetActive(true);
            }
        }
        else
        {
            // The currency effects start from whichever chest model is active, falling back to the
            // wild chest.
            Transform chest;
            if (shopChest.gameObject.activeSelf)
            {
                chest = shopChest.transform;
            }
            else if (commonChestObj.activeSelf)
            {
                chest = commonChestObj.transform;
            }
            else
            {
                chest = wildChestObj.transform;
            }

            if (_chest.gold > 0)
            {
                int gold = _chest.gold;
                _chest.gold = 0;

                chestGoldLabel.gameObject.SetActive(true);
                chestGoldLabel.text = string.Format(ScriptLocalization.Get("chestGoldLabel"), gold);
                // Subtracting (0, -1.8) places the effect 1.8 units above the chest.
                CurrencyFx.ShowGoldFx(chest.position - new Vector3(0, -1.8f), gold);
            }
            else if (_chest.sapphires > 0)
            {
                int sapphires = _chest.sapphires;
                _chest.sapphires = 0;

                chestGoldLabel.gameObject.SetActive(true);
                chestGoldLabel.text = string.Format(ScriptLocalization.Get("chestSapphiresLabel"), sapphires);
                CurrencyFx.ShowSapphiresFx(chest.position - new Vector3(0, -1.8f), sapphires);
            }
            else if (_chest.exp > 0)
            {
                chestGoldLabel.gameObject.SetActive(true);

                int exp = _chest.exp;
                _chest.exp = 0;

                chestGoldLabel.text = string.Format(ScriptLocalization.Get("chestExpLabel"), exp);
                CurrencyFx.ShowExpFx(chest.position - new Vector3(0, -1.8f), exp);
            }
            else
            {                
                // The first call with nothing left opens the summary and locks skipping. The next
                // call closes the chest.
                if (!summuryObj.activeSelf)
                {
                    chestGoldLabel.gameObject.SetActive(false);
                    skipCardButton.interactable = false;
                    summuryObj.SetActive(true);
                    StartCoroutine(UnlockSummurySkip());
                }
                else
                {
                    FinishChestOpenAnimation();
                }
            }
        }
    }

    /// <summary>
    /// Re-enables skipping two seconds after the summary appears, so a quick repeated tap cannot
    /// dismiss it at once.
    /// </summary>
    private IEnumerator UnlockSummurySkip()
    {
        yield return new WaitForSeconds(2.0f);
        skipCardButton.interactable = true;
    }

    private void OnChestCardShown()
    {
        skipCardButton.interactable = true;
    }

    /// <summary>
    /// With the summary open, this closes the chest. Before the reply arrives it does nothing. Once
    /// a queue is empty, the matching card or item view is put back to idle so it leaves the screen
    /// before the next step.
    /// </summary>
    public void HideChestCard()
    {
        if (summuryObj.activeSelf)
        {
            FinishChestOpenAnimation();
            skipCardButton.interactable = false;
        }
        else
        {
            if (_chest == null)
            {
                return;
            }
            if (_chest.cards.Count == 0)
            {
                chestCardAnimator.Play("card_idle", -1, 0);
            }
            if (_chest.items != null && _chest.items.Count == 0)
            {
                chestItemAnimator.Play("item_idle", -1, 0);
            }
            TryShowContent();
        }
    }

    /// <summary>
    /// A shop chest is closed through ShopChest. The common and wild animators are sped up fivefold
    /// to run out their animation. Completing the watchCards tutorial step is recorded here as
    /// well.
    /// </summary>
    private void FinishChestOpenAnimation()
    {
        chestGoldLabel.gameObject.SetActive(false);

        if (shopChest.gameObject.activeSelf)
        {
            shopChest.CloseChest();
        }
        else if (commonChestObj.activeSelf)
        {
            commonChestAnimator.speed = 5;
        }
        else if (wildChestObj.activeSelf)
        {
            wildChestAnimator.speed = 5;
        }

        if (TutorialManager.Instance.activeTutorialStep == TutorialStep.watchCards)
        {
            skipCardButton.GetComponent<TutorialStepUI>().MarkAsCompleted();
        }
    }

    /// <summary>
    /// Sends the raw server reply to the event log, together with the character name, the profile
    /// and character ids, and the label for the chest type.
    /// </summary>
    private void SendInfoAboutOpenedChest(JsonObject chestDrop, string chestType)
    {
        JsonObject postData = new JsonObject
        {
            { "####CHARACTER#####", PlayerProfile.Instance.characterInfo.name },
            { "ProfileID_CharDataID ", PlayerProfile.Instance.ProfileId + "-" + PlayerProfile.Instance.CharacterSysIdInt},
            { "OPENED CHEST", chestType },
            { "CHEST DROP ", chestDrop },
        };

        NetworkManager.Instance.LogEvent(postData);
    }


}
