/*
 * Keeps the player's card state in one lazily created instance: owned and not-yet-owned cards,
 * three decks, the sale assortment, the master card upgrade and the chest slots and stash. Load
 * rebuilds collection and decks from a server JSON, and later calls to AddCard, RemoveCard and
 * purchases change that state locally. Sale purchases spend gold and add cards at once, but go to
 * the server in batches through FlushCardsToBuy. An upgrade moves through three states:
 * StartUpgrade starts a TimerJob, the timer or UpgradeInstantly calls EndUpgrade, and
 * FinishUpgrade advances the level. ReloadMasterCardInfo rebuilds the chest slots and then chains
 * into GetChestsInfo, and static events tell listeners about each change.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;
using System;

public class MasterCard
{
	public static event CallbackVoid OnStartUpgrade;
	public static event CallbackVoid OnEndUpgrade;
	public static event CallbackVoid OnFinishUpgrade;

	public static event CallbackVoid OnCardsAssortmentReloaded;
	public static event CallbackVoid OnNewCardUnlocked;

	public delegate void CallbackVoid();

	public static event CallbackVoid OnGetCardsAssortmentFailed;

	public List<ChestSlot> chestsSlots = new List<ChestSlot>();
	public ChestInfo chestInStash { get; private set; }
	public static event CallbackVoid OnChestUnstash;

	/// <summary>
	/// Created on first access to Instance; Reset clears this same object instead of replacing it.
	/// </summary>
	private static MasterCard instance;

	/// <summary>
	/// Together with upgradeJob this gives the upgrade state: a job means the timer is running, no
	/// job with a timestamp means the timer ended but FinishUpgrade has not run yet, and both empty
	/// means IsUpgraded is true.
	/// </summary>
	private DateTime? upgradeStartTs;
	/// <summary>
	/// Upgrade Timer
	/// </summary>
	public TimerJob upgradeJob { get; private set; }

	public MasterCardLevelData levelInfo { get; private set; }

	//Collection
	public List<Card> collection = new List<Card>();
	/// <summary>
	/// Holds every card from CardsDataStorage that the player does not own; Load and AddCard move
	/// cards from here into collection.
	/// </summary>
	public List<Card> unavailable = new List<Card>();

	//Decks
	private List<Card>[] decks = new List<Card>[3];
	/// <summary>
	/// Used directly as an index into decks by GetActiveDeck, so a value outside 0 to 2 throws
	/// there.
	/// </summary>
	public int activeDeckIndex { get; set; }

	/// <summary>
	/// Maps a card id to its sale count q, which CalculateCardSalePrice prices from and
	/// BuyCardOnSale raises by one per purchase.
	/// </summary>
	private Dictionary<int, int> cardsOnSale = new Dictionary<int, int>();
	private DateTime cardsSaleEndTime;
	private bool hasActiveReloadAssortmentRequest;

	/// <summary>
	/// Pending purchase batch: one card id plus an amount; -1 means no batch is open.
	/// </summary>
	private int _cardIdToBuy = -1;
	private int _cardToBuyAmount;

	public static MasterCard Instance
	{
		get
		{
			if (instance == null)
				instance = new MasterCard();
			return instance;
		}
	}

	/// <summary>
	/// The three deck lists are created only here; Load clears them instead of replacing them, so a
	/// list returned by GetActiveDeck remains the live deck.
	/// </summary>
	private MasterCard()
	{
		for (int i = 0; i < decks.Length; i++)
			decks[i] = new List<Card>();

		hasActiveReloadAssortmentRequest = false;
	}

	public void Reset()
	{
		chestsSlots.Clear();
		collection.Clear();
		unavailable.Clear();
		cardsOnSale.Clear();
		upgradeJob = null;
		cardsSaleEndTime = DateTime.MinValue;
		chestInStash = null;
		hasActiveReloadAssortmentRequest = false;
		_cardIdToBuy = -1;
		_cardToBuyAmount = 0;
	}

	/// <summary>
	/// Every stored card starts as unavailable, and each server entry is then moved into collection
	/// with its level and count; an id that is not in CardsDataStorage makes FindCardById return
	/// null, and setting its level then throws a NullReferenceException.
	/// </summary>
	public void Load(JsonObject json)
	{
		//collection
		JsonArray cards = (JsonArray)json["cards"];

		//clear decks
		for (int i = 0; i < decks.Length; i++)
			decks[i].Clear();
		collection.Clear();
		unavailable.Clear();

		List<CardData> cardsData = CardsDataStorage.Instance.GetData();
		for (int i = 0; i < cardsData.Count; i++)
		{
			Card card = new Card(cardsData[i]);
			unavailable.Add(card);
		}

		for (int i = 0; i < cards.Count; i++)
		{
			JsonObject card = (JsonObject)cards[i];

			//collection
			int id = card.Get<int>("cardId");
			Card newCard = FindCardById(unavailable, id);
			unavailable.Remove(newCard);
			newCard.level = card.Get<int>("cardLevel");
			newCard.count = card.Get<int>("consumables");
			newCard.unlocked = true;

			//decks
			JsonArray decksJ = card.Get<JsonArray>("isInDeck");
			if (decksJ != null)
				for (int j = 0; j < decksJ.Count; j++)
				{
					if (decksJ[j] != null)
					{
						// Each value is a deck index from 0 to 2, and one card may be listed in
						// several decks.
						int deckId = decksJ[j].ParseInt();
						decks[deckId].Add(newCard);
					}
				}
			collection.Add(newCard);
		}

		//active deck
		activeDeckIndex = json.Get<int>("activeDeckNum");
	}

	//Decks

	public List<Card> GetActiveDeck()
	{
		// Returns the live list, so SwapCards and callers change the deck itself.
		return decks[activeDeckIndex];
	}

	public bool ActiveDeckHasCard(Card card)
	{
		Card cardInfoById = FindCardById(GetActiveDeck(), card.data.GetId());
		return cardInfoById != null;
	}

	public bool ActiveDeckHasCard(int cardId)
	{
		Card cardInfoById = FindCardById(GetActiveDeck(), cardId);
		return cardInfoById != null;
	}

	private Card FindCardById(List<Card> list, int id)
	{
		// List.Find returns null when no card has this id, and each caller checks for that.
		return list.Find(delegate(Card card) {
			return card.data.GetId() == id;
		});
	}

	public void SwapCards(Card fromDeck, Card toDeck)
	{
		List<Card> deck = GetActiveDeck();
		// The replacement keeps the old card's position: for [A,B,C], swapping B for D gives index
		// 1, then [A,C], then [A,D,C]. If fromDeck is not in the deck, IndexOf gives -1 and Insert
		// throws.
		int index = deck.IndexOf(fromDeck);
		deck.Remove(fromDeck);
		deck.Insert(index, toDeck);
	}

	public void ChangeActiveDeck(int deckId)
	{
		activeDeckIndex = deckId;
	}

	/// <summary>
	/// An owned card only gains count; otherwise the card moves from unavailable to collection at
	/// level 0 and OnNewCardUnlocked fires.
	/// </summary>
	public Card AddCard(int id, int amount)
	{
		Card cardInCollection = FindCardById(collection, id);
		if (cardInCollection != null)
		{
			cardInCollection.count += amount;
			return cardInCollection;
		}

		Card cardInUnavailable = FindCardById(unavailable, id);
		unavailable.Remove(cardInUnavailable);
		collection.Add(cardInUnavailable);
		cardInUnavailable.level = 0;
		cardInUnavailable.count = amount;
		cardInUnavailable.unlocked = true;

		if (OnNewCardUnlocked != null)
			OnNewCardUnlocked();

		return cardInUnavailable;
	}

	/// <summary>
	/// Only lowers the count; the card stays in collection whatever the result.
	/// </summary>
	public void RemoveCard(int id, int amount)
	{
		Card cardInCollection = FindCardById(collection, id);
		if (cardInCollection != null)
		{
			cardInCollection.count -= amount;
		}
	}

	public Card GetCardInfoById(int id)
	{
		Card card = FindCardById(collection, id);
		if (card == null)
		{
			// Falls back to unavailable, so cards the player does not own also resolve.
			card = FindCardById(unavailable, id);
		}
		return card;
	}

	public bool IsCardInCollectionNow(int id)
	{
		Card cardInCollection = FindCardById(collection, id);
		return cardInCollection != null;
	}

	public void ReloadCardsAssortment()
	{
		// Only one assortment request runs at a time. The flag is cleared when the request ends,
		// whether it succeeded or failed.
		if (hasActiveReloadAssortmentRequest)
			return;

		hasActiveReloadAssortmentRequest = true;

		NetworkManager.Instance.GetCardsAssortment(delegate (string response, int code) {
			// Cleared first, so a reply that fails to parse does not block later reloads.
			hasActiveReloadAssortmentRequest = false;
			JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);

			cardsOnSale.Clear();
			JsonArray ids = (JsonArray)json["assortmentIds"];
			JsonArray counts = (JsonArray)json["yourNs"];

			// ids and counts are parallel arrays; a repeated id makes Dictionary.Add throw.
			for (int i = 0; i < ids.Count; i++)
				cardsOnSale.Add(ids[i].ParseInt(), counts[i].ParseInt());

			cardsSaleEndTime = GameHelper.ParseDateTime(json["_auctionEndTs"].ToString());

			if (OnCardsAssortmentReloaded != null)
				OnCardsAssortmentReloaded();

		}, delegate(string data, int code) { 
			hasActiveReloadAssortmentRequest = false;
			// Only status 503 raises OnGetCardsAssortmentFailed and returns true; every other
			// failure returns false.
			if (code == 503) 
			{

				if (OnGetCardsAssortmentFailed != null)
					OnGetCardsAssortmentFailed();

				return true;
			}

			return false; 
		});
	}

	public Card[] GetCardsOnSale()
	{
		// Follows the dictionary's enumeration order; an id found in neither list gives a null
		// entry.
		Card[] cards = new Card[cardsOnSale.Count];
		int i = 0;
		foreach (KeyValuePair<int, int> pair in cardsOnSale)
		{
			cards[i] = GetCardInfoById(pair.Key);
			i++;
		}
		return cards;
	}

	public void InvalidateCardsSaleTimer()
	{
		// With MinValue, GetTimeToSaleEnd returns zero until the next assortment reload.
		cardsSaleEndTime = DateTime.MinValue;
	}

	public TimeSpan GetTimeToSaleEnd()
	{
		int result = cardsSaleEndTime.CompareTo(ServerTime.Instance.Now());
		return result > 0 ? cardsSaleEndTime.Subtract(ServerTime.Instance.Now()) : TimeSpan.Zero;
	}

	/// <summary>
	/// The price is mod * q * (q + 1), with mod 1, 10 for Rare or 1000 for Epic. For example, a
	/// Rare card with q = 3 costs 10 * 3 * 4 = 120. A card that is not on sale costs 0.
	/// </summary>
	public int CalculateCardSalePrice(Card card)
	{
		int cost = 0;
		if (cardsOnSale.ContainsKey(card.GetId()))
		{
			int q = cardsOnSale[card.GetId()];
			int mod = 1;
			if (card.data.quality == CardQuality.Rare)
			{
				mod = 10;
			}
			else
				if (card.data.quality == CardQuality.Epic)
				{
					mod = 1000;
				}
			cost = mod * q * (q + 1);
		}
		return cost;
	}

	/// <summary>
	/// Gold and the card are applied locally at once, and the server call waits in a batch. Buying
	/// another card id first flushes the previous batch. Each purchase raises q, so a Rare card at
	/// q = 3 costs 120 and the next one costs 10 * 4 * 5 = 200.
	/// </summary>
	public void BuyCardOnSale(Card card)
	{
		// flush all cards to buy from another card type
		if (card.GetId() != _cardIdToBuy)
		{
			FlushCardsToBuy();

			_cardIdToBuy = card.GetId();
		}

		var cost = CalculateCardSalePrice(card);

		Analytics.TrackPurchaseCard(card, cost);

		PlayerCurrencyManager.Instance.SpendGold(cost);

		cardsOnSale[card.GetId()]++;
		AddCard(card.GetId(), 1);

		_cardToBuyAmount++;
	}

	public void FlushCardsToBuy()
	{
		if (_cardIdToBuy == -1 || _cardToBuyAmount == 0)
			return;

		// The snapshot is taken before the request so SyncGold can reconcile the server's gold
		// with purchases made since.
		var snapshot = PlayerCurrencyManager.Instance.GetGoldSnapshot();

		NetworkManager.Instance.BuyCard(_cardIdToBuy, _cardToBuyAmount, delegate (string response, int code) {
			var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
			PlayerCurrencyManager.Instance.SyncGold(json, snapshot);
		});

		// Counters are reset right away, not in the callback, so later purchases open a new batch
		// while this request is still in flight.
		_cardIdToBuy = -1;
		_cardToBuyAmount = 0;
	}

	//Upgrade
	public bool IsOnUpgrade()
	{
		return upgradeJob != null;
	}

	public bool IsUpgraded()
	{
		return !upgradeStartTs.HasValue && !IsOnUpgrade();
	}

	public TimeSpan GetTimeToUpgrade()
	{
		if (!IsOnUpgrade())
			return TimeSpan.Zero;

		TimeSpan result;
		DateTime endTime = upgradeJob.finishTime;

		if (endTime.CompareTo(ServerTime.Instance.Now()) > 0)
			result = endTime.Subtract(ServerTime.Instance.Now());
		else
			result = TimeSpan.Zero;

		return result;
	}

	/// <summary>
	/// Gold is spent and the local timer started before the server replies; the response only
	/// corrects the timing and the gold.
	/// </summary>
	public bool StartUpgrade()
	{
		if (IsOnUpgrade())
			return false;

		if (!PlayerCurrencyManager.Instance.CanSpendCurrency(levelInfo.upgradePrice, CurrencyType.Gold))
			return false;

		var snapshot = PlayerCurrencyManager.Instance.SpendGold(levelInfo.upgradePrice);

		upgradeStartTs = ServerTime.Instance.Now();
		DateTime finishTime = upgradeStartTs.Value.Add(levelInfo.upgradeTime);

		upgradeJob = new TimerJob(finishTime);
		upgradeJob.OnFinished += delegate { EndUpgrade(); };
		GameUpdater.Instance.AddTimer(upgradeJob);

		if (OnStartUpgrade != null)
			OnStartUpgrade();

		NetworkManager.Instance.UpgradeMasterCard(delegate (string response, int code) {
			Analytics.TrackUpgradeBuilding("MasterCard", levelInfo.upgradePrice);

			var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);

			//if we dont receive 'onEndUpgrade' event, fix upgradeStartTime
			if (upgradeStartTs != null)
			{
				DateTime serverUpgradeStartTs = GameHelper.ParseDateTime(json["upgradeStartTimestamp"].ToString());
				// Moves the local timer by the gap between the server's start and the local one: a
				// server start 5 s later than local pushes the finish 5 s later.
				TimeSpan deltaStartTime = serverUpgradeStartTs.Subtract(upgradeStartTs.Value);
				DateTime newStartTime = upgradeStartTs.Value.Add(deltaStartTime);

				// upgradeJob may already be null here
				if (upgradeJob != null)
				{
					upgradeJob.Add(deltaStartTime);
				}
			}

			PlayerCurrencyManager.Instance.SyncGold(json, snapshot);
		});

		return true;
	}

	public void FinishUpgrade()
	{
		if (IsUpgraded())
			return;

		NetworkManager.Instance.FinishUpgradeMasterCard();
		upgradeStartTs = null;

		// Reads the next level's data, so the experience reward below comes from the level just
		// reached.
		levelInfo = MasterCardDataStorage.Instance.GetInfoByLevel(levelInfo.levelNum + 1);

		if (OnFinishUpgrade != null)
			OnFinishUpgrade();

		PlayerProfile.Instance.AddExperience(levelInfo.experienceReward);
	}

	/// <summary>
	/// Clears the job but leaves upgradeStartTs set, so IsUpgraded stays false until FinishUpgrade
	/// runs.
	/// </summary>
	private void EndUpgrade()
	{
		if (!IsOnUpgrade())
			return;

		upgradeJob = null;
		
		if (OnEndUpgrade != null)
			OnEndUpgrade();

	}

	public void UpgradeInstantly()
	{
		if (!IsOnUpgrade())
			return;

		TimeSpan totalUnlockLenth = levelInfo.upgradeTime;
		// Rebuilds the start time from the finish time, so the price depends on how much time is
		// left.
		DateTime upgradeStart = upgradeJob.finishTime.Subtract(totalUnlockLenth);
		int price = (int)PlayerCurrencyManager.CalculateInstantUpgradePrice(totalUnlockLenth, upgradeStart, levelInfo.instantUpgradePrice);

		if (!PlayerCurrencyManager.Instance.CanSpendCurrency(price, CurrencyType.Sapphires))
			return;

		NetworkManager.Instance.UpgradeMasterCardInstantly(delegate (string response, int code) {
			Analytics.TrackInstantUpgradeBuilding(price);
		});
		PlayerCurrencyManager.Instance.SpendSapphires(price);

		// Cancelling first stops the timer from calling EndUpgrade again; EndUpgrade's own guard
		// also makes a second call do nothing.
		if (upgradeJob != null)
			upgradeJob.Cancel();

		EndUpgrade();
	}

	/// <summary>
	/// Rebuilds level, upgrade timer and chest slots, then hands the callback on to GetChestsInfo,
	/// so callback(true) comes only after both requests succeed.
	/// </summary>
	public void ReloadMasterCardInfo(Action<bool> callback = null)
	{
		NetworkManager.Instance.GetMasterCardInfo(delegate (string response, int code) {
			JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);

			int levelNumber = json.Get<int>("levelCounter");
			levelInfo = MasterCardDataStorage.Instance.GetInfoByLevel(levelNumber);

			upgradeStartTs = GameHelper.ParseDateTimeOrNull(json["upgradeStartTimestamp"]);

			if (upgradeStartTs != null)
			{
				DateTime upgradeFinishTime = upgradeStartTs.Value.Add(levelInfo.upgradeTime);

				// An existing job is updated instead of replaced, so only one timer runs.
				if (upgradeJob == null)
				{
					upgradeJob = new TimerJob(upgradeFinishTime);
					upgradeJob.OnFinished += delegate { EndUpgrade(); };
					GameUpdater.Instance.AddTimer(upgradeJob);
				}
				else
				{
					upgradeJob.UpdateFinishTime(upgradeFinishTime);
				}
			}
			else if (upgradeJob != null)
			{
				// stop upgrade job if upgrade was completed on a server
				upgradeJob.Cancel();
				upgradeJob = null;
			}

			int maxSlots = json.Get<int>("chestsCapacity");
			chestsSlots.Clear();
			for (int i = 0; i < maxSlots; i++)
			{
				chestsSlots.Add(new ChestSlot(ChestSlotStatus.Empty));
			}
			// One ForSale slot is added only when the capacity equals the starting capacity: with
			// a start capacity of 4 and a server value of 4 there are 5 slots, and the last one is
			// ForSale.
			if (chestsSlots.Count == GameData.Instance.configsCoefficients.chestsSlotsStartCapacity)
			{
				var forSaleSlot = new ChestSlot(ChestSlotStatus.ForSale);
				chestsSlots.Add(forSaleSlot);
			}

			GetChestsInfo(callback);
		},
		delegate (string data, int code) {
			if (callback != null)
				callback(false);
			return false;
		});
	}

	public void GetChestsInfo(Action<bool> callback = null)
	{
		NetworkManager.Instance.GetChestsInfo(delegate (string response, int code) {
			JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
			JsonArray chestArray = (JsonArray)json["cardsChestListing"];

			// Chests fill the slots in order, and slots past the end of the server list get null.
			for (int i = 0; i < chestsSlots.Count; i++)
			{
				if (i >= chestArray.Count)
				{
					chestsSlots[i].PlaceChest(null);
				}
				else
				{
					ChestInfo chestInfo = new ChestInfo();
					chestInfo.Init((JsonObject)chestArray[i]);
					chestsSlots[i].PlaceChest(chestInfo);
				}
			}

			if (callback != null)
				callback(true);
		},
		delegate (string data, int code) {
			if (callback != null)
				callback(false);

			return false;
		});
	}

	/// <summary>
	/// Returns false if any occupied slot is decrypting, which allows one decryption at a time.
	/// </summary>
	public bool CanDecryptChest()
	{
		for (int i = 0; i < chestsSlots.Count; i++)
		{
			var slot = chestsSlots[i];

			if (slot.status == ChestSlotStatus.Occupied && slot.chest.GetStatus() == ChestStatus.Decrypting)
			{
				return false;
			}
		}

		return true;
	}

	public void PutChestInStash(ChestInfo chest)
	{
		chestInStash = chest;
	}

	public void ClearStash()
	{
		chestInStash = null;
	}

	/// <summary>
	/// Needs an Empty slot before sending the request, then searches again for the first Empty slot
	/// when the reply arrives.
	/// </summary>
	public void UnstashChest()
	{
		if (chestInStash == null)
			return;

		//check for free slot
		bool free = false;
		for (int i = 0; i < chestsSlots.Count; i++)
		{
			if (chestsSlots[i].status == ChestSlotStatus.Empty)
			{
				free = true;
				break;
			}
		}
		if (!free) return;

		UIManagerCamp.ShowWait(true);

		NetworkManager.Instance.UnstashChest(delegate (string response, int code) {
			var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
			UIManagerCamp.ShowWait(false);

			// The stashed chest is re-initialised from the server response before it is placed.
			chestInStash.Init(json);
			for (int i = 0; i < chestsSlots.Count; i++)
			{
				if (chestsSlots[i].status == ChestSlotStatus.Empty)
				{
					chestsSlots[i].PlaceChest(chestInStash);
					break;
				}
			}

			chestInStash = null;

			if (OnChestUnstash != null)
				OnChestUnstash();


		});
	}
}
