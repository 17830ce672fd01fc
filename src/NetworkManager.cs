/*
 * Singleton client for the game server's HTTP API, built on BestHTTP. Almost every public method
 * builds a GameRequest from a URL given by HttpRequestsHelper, plus optional callbacks and a POST
 * body, and hands it to SendGameRequest. That method queues it, and ProcessRequestQueue lets only
 * one queued request be in flight at a time. PerformGameRequest signs each request with a running
 * sequence number and a hash, and its callback decides what happens next: deliver the result,
 * schedule a busy retry for Update, start Reconnect after a read timeout, or raise error events.
 * Only then does it move the queue on. Chat long-polls, server-time queries, pings and LogEvent go
 * around the queue, but LogEvent still uses the shared sequence number.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using BestHTTP.Decompression.Crc;
using Semver;
using SimpleJson;
using UnityEngine;

public class NetworkManager
{
  /// <summary>
  /// Balance version the client holds. CheckNeedRestart compares it with the server's
  /// X-Balance-Version header, and LogEvent reports it.
  /// </summary>
  public int ResourcesVersionClient;
  /// <summary>
  /// Last X-Balance-Version value parsed by CheckNeedRestart outside a battle. LogEvent reports it.
  /// </summary>
  public int ResourcesVersionServer;

  /// <summary>
  /// Next sequence number to send in X-Req-Seq, which is also mixed into the signature. It goes up
  /// by one for every queued non-long-poll request and every LogEvent, and down by one on some 400
  /// and 503 codes. Reconnect rewinds it, and Reset sets it to 0. requestSeq - 1 is therefore the
  /// last number sent.
  /// </summary>
  public int requestSeq;
  /// <summary>
  /// API version taken from the first response's X-API-Version header. It is null until then and
  /// after Reset.
  /// </summary>
  private SemVersion _apiVersion;

  /// <summary>
  /// The single queued request now in flight. While it is non-null, ProcessRequestQueue starts
  /// nothing. The response callback clears it, except after a read timeout, where it stays set
  /// until Reconnect clears it.
  /// </summary>
  private HTTPRequest _activeRequest;
  /// <summary>
  /// The chat long-poll now running. It never blocks the queue and is cleared only when a poll
  /// finishes with 200.
  /// </summary>
  private HTTPRequest _chatRequest;
  /// <summary>
  /// Request whose read timed out and that waits for Reconnect's ping result. While it is set, the
  /// queue is stopped and later Reconnect calls return at once.
  /// </summary>
  private GameRequest _requestOnHold;
  /// <summary>
  /// Request the server answered as busy. It waits here until Update resends it, and the queue
  /// stays stopped meanwhile.
  /// </summary>
  private GameRequest _requestToRepeat;

  /// <summary>
  /// Set by Block and cleared only by Reset. While it is set, Update does nothing and
  /// PerformGameRequest drops every request it is given.
  /// </summary>
  private bool _isBlocked;

  /// <summary>
  /// First-in, first-out list of GameRequests waiting for the single in-flight slot.
  /// </summary>
  private Queue<GameRequest> _requestsQueue = new Queue<GameRequest>();

  /// <summary>
  /// Private so that the only instance is the one Instance creates.
  /// </summary>
  private NetworkManager()
  {
  }

  /// <summary>
  /// Creates the manager on first access and returns that same object on every later access.
  /// </summary>
  public static NetworkManager Instance
  {
    get { return _instance = _instance ?? (new NetworkManager()); }
  }

  public SemVersion ApiVersion
  {
    get { return _apiVersion; }
    // Private setter. CheckNeedRestart also writes the backing field directly through an out
    // parameter.
    private set { _apiVersion = value; }
  }

  public delegate void Callback();

  public delegate void ReconnectCallback(bool inProgress);

  /// <summary>
  /// data is the response text or "connection timeout". statusCode and errorCode are -1 when there
  /// is no response or no readable "code" field.
  /// </summary>
  public delegate void ServerError(string data, int statusCode, int errorCode);

  /// <summary>
  /// Raised for failures no error callback handled, for the lockdown code, and when Reconnect
  /// cannot recover a timed-out request.
  /// </summary>
  public static event ServerError OnServerError;
  /// <summary>
  /// Raised by CheckNeedRestart when the balance version or the API major.minor version no longer
  /// matches.
  /// </summary>
  public static event Callback OnNeedRestart;
  /// <summary>
  /// Raised on a 400 answer whose code is WRSC_GAME_VERSION_OUT_OF_DATE, and only if there is a
  /// subscriber.
  /// </summary>
  public static event Callback OnNeedUpdate;
  /// <summary>
  /// Raised with true when Reconnect sends its ping and with false when the ping answers, whatever
  /// the result.
  /// </summary>
  public static event ReconnectCallback OnReconnectCallback;

  /// <summary>
  /// Returns the manager to its starting state: empty queue, no in-flight, held or repeating
  /// request, sequence number 0, no API version and not blocked. _chatRequest is left alone;
  /// AbortChatRequest handles it.
  /// </summary>
  public void Reset()
  {
    _requestsQueue.Clear();

    // Only a request that has not reached Finished is aborted. Its callback then takes the Aborted
    // branch, which raises no error.
    if (_activeRequest != null && _activeRequest.State < HTTPRequestStates.Finished)
    {
      _activeRequest.Abort();
    }
    // Clearing the version makes the next response's X-API-Version header the new reference in
    // CheckNeedRestart.
    ApiVersion = null;
    _activeRequest = null;
    _requestOnHold = null;
    _requestToRepeat = null;
    requestSeq = 0;
    _isBlocked = false;
  }

  private static NetworkManager _instance = null;

  /// <summary>
  /// Reset runs first, so nothing is in flight when the flag goes up. Later requests are still
  /// queued, but PerformGameRequest dequeues and drops each one without sending it or calling its
  /// callbacks.
  /// </summary>
  public void Block()
  {
    Reset();
    _isBlocked = true;
  }

  /// <summary>
  /// Must be called regularly, for example each frame, for busy retries to happen. repeatTime is
  /// measured on ServerTime, not on the device clock.
  /// </summary>
  public void Update()
  {
    if (_requestToRepeat == null || _isBlocked)
    {
      return;
    }
    if (_requestToRepeat.repeatTime < ServerTime.Instance.Now())
    {
      var req = _requestToRepeat;
      // The field is cleared before resending because ProcessRequestQueue refuses to start
      // anything while it is set. The resent request joins the back of the queue, so requests
      // queued during the wait go first.
      _requestToRepeat = null;
      SendGameRequest(req);
    }
  }

  /// <summary>
  /// Success callback. It receives the response text and the status code, which is 200 on every
  /// path that calls it.
  /// </summary>
  public delegate void RequestCallback(string response, int code);

  /// <summary>
  /// Error callback. Returning true means the caller handled the failure. Returning false, or
  /// giving no callback, sends the failure to the generic report and OnServerError.
  /// </summary>
  public delegate bool RequestCallbackError(string response, int code);

  /// <summary>
  /// Like most methods below, this one sets only the URL and callbacks, so GameRequest's default
  /// method and retry delay apply. A request without an error callback reports every failure
  /// through OnServerError.
  /// </summary>
  public void GetCurrentSapphires(RequestCallback callback, RequestCallbackError callbackError)
  {
      var req = new GameRequest
      {
          url = HttpRequestsHelper.GetApiPathGetCurrentSapphires(),
          callback = callback,
          callbackError = callbackError
      };

      SendGameRequest(req);
  }

    public void GetCurrentDust(RequestCallback callback, RequestCallbackError callbackError)
    {
        var req = new GameRequest
        {
            url = HttpRequestsHelper.GetApiPathGetCurrentDust(),
            callback = callback,
            callbackError = callbackError
        };

        SendGameRequest(req);
    }

    public void GetProfile(RequestCallback callback, RequestCallbackError callbackError)
  {
    string apiPath = null;

    // The Android profile path is used on every platform this code runs on.
    apiPath = HttpRequestsHelper.GetApiPathGetProfileAndroid();

    var req = new GameRequest
    {
      url = apiPath,
      callback = callback,
      callbackError = callbackError,
    };

    SendGameRequest(req);
  }

  public void GetPublicProfile(string targetProfileId, RequestCallback callback, RequestCallbackError callbackError)
  {
    var apiPath = HttpRequestsHelper.GetApiPathGetPublicProfile(targetProfileId);

    var req = new GameRequest()
    {
      url = apiPath,
      callback = callback,
      callbackError = callbackError
    };

    SendGameRequest(req);
  }

  public void GetListFriends(string ids, RequestCallback callback, RequestCallbackError callbackError)
  {
    var apiPath = HttpRequestsHelper.GetApiPathListFriends(ids);

    var req = new GameRequest()
    {
      url = apiPath,
      callback = callback,
      callbackError = callbackError
    };

    SendGameRequest(req);
  }

  public void GetLeaderboardAll(int skip, int limit, RequestCallback callback, RequestCallbackError callbackError)
  {
    var apiPath = HttpRequestsHelper.GetApiPathLeaderboardAll(skip, limit);

    var req = new GameRequest
    {
      url = apiPath,
      callback = callback,
      callbackError = callbackError
    };

    SendGameRequest(req);
  }

  /// <summary>
  /// With useCrc the server gets a checksum of the friend list instead of the list itself.
  /// Otherwise it gets the comma-joined ids.
  /// </summary>
  public void GetLeaderboardFriends(int skip, int limit, bool useCrc, RequestCallback callback, RequestCallbackError callbackError)
  {
    string apiPath;
    var ids = SocialInterface.Instance.GetAppFriendsIds();
    // Sorting first makes the same set of friends give the same string and checksum whatever order
    // the social layer returns them in. For example, ids b and a both join to "a,b".
    ids.Sort();
    var joinedIds = String.Join(",", ids.ToArray());

    if (useCrc)
    {
      var crc = new CRC32();
      var bytes = System.Text.Encoding.UTF8.GetBytes(joinedIds);
      // The checksum is CRC32 over the UTF-8 bytes of the joined, sorted id string.
      crc.SlurpBlock(bytes, 0, bytes.Length);

      apiPath = HttpRequestsHelper.GetApiPathLeaderboardFriends(skip, limit, crc.Crc32Result);
    }
    else

    {
      apiPath = HttpRequestsHelper.GetApiPathLeaderboardFriends(skip, limit, joinedIds);
    }

    var req = new GameRequest
    {
      url = apiPath,
      callback = callback,
      callbackError = callbackError
    };

    SendGameRequest(req);
  }

  public void GetUnseenBattlesCount(RequestCallback callback, RequestCallbackError callbackError)
  {
    var apiPath = HttpRequestsHelper.GetApiPathCountUnseen();

    var req = new GameRequest
    {
      url = apiPath,
      callback = callback,
      callbackError = callbackError
    };

    SendGameRequest(req);
  }

  public void GetBattleJournalList(RequestCallback callback, RequestCallbackError callbackError)
  {
    var apiPath = HttpRequestsHelper.GetApiPathBattleJournalList();

    var req = new GameRequest
    {
      url = apiPath,
      callback = callback,
      callbackError = callbackError
    };

    SendGameRequest(req);
  }

  /// <summary>
  /// Requests with no callbacks, like this one, ignore their success response. Any failure is
  /// reported only through OnServerError.
  /// </summary>
  public void ChangeActiveDeck(int deckId)
  {
    string apiPath = HttpRequestsHelper.GetApiPathSwitchDeck(deckId);

    GameRequest req = new GameRequest()
    {
      url = apiPath,
    };

    SendGameRequest(req);
  }

  public void SwapCards(int deckCardId, int collectionCardId)
  {
    string apiPath = HttpRequestsHelper.GetApiPathSwapDeckCards(deckCardId, collectionCardId);

    GameRequest req = new GameRequest()
    {
      url = apiPath,
    };

    SendGameRequest(req);
  }

    /// <summary>
    /// Card upgrades give only a success callback. A refusal from the server goes to the generic
    /// error handling.
    /// </summary>
    public void UpgradeCard(int cardId, RequestCallback callback)
    {
        var apiPath = HttpRequestsHelper.GetApiPathUpgradeCard(cardId);

        var req = new GameRequest()
        {
            url = apiPath,
            callback = callback
        };

        SendGameRequest(req);
    }

    /// <summary>
    /// Master-card upgrade flow: start, finish at once, finish after waiting, or read its state.
    /// </summary>
    public void UpgradeMasterCard(RequestCallback callback)
    {
        var apiPath = HttpRequestsHelper.GetApiPathUpgradeMasterCard();

        var req = new GameRequest()
        {
            url = apiPath,
            callback = callback
        };

        SendGameRequest(req);
    }

    public void UpgradeMasterCardInstantly(RequestCallback callback)
    {
        var apiPath = HttpRequestsHelper.GetApiPathUpgradeMasterCardInstantly();

        var req = new GameRequest()
        {
            url = apiPath,
            callback = callback
        };

        SendGameRequest(req);
    }

    public void GetMasterCardInfo(RequestCallback callback, RequestCallbackError callbackError )
    {
        var apiPath = HttpRequestsHelper.GetApiPathMasterCardInfo();

        var req = new GameRequest()
        {
            url = apiPath,
            callback = callback,
            callbackError = callbackError
        };

        SendGameRequest(req);
    }

    public void GetChestsInfo(RequestCallback callback, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathChestsInfo();

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError 
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Chest actions from here on take only success callbacks, except the info query.
    /// </summary>
    public void BuyChestSlot()
    {
      string apiPath = HttpRequestsHelper.GetApiPathBuyChestSlot();

      GameRequest req = new GameRequest()
      {
        url = apiPath,
      };

      SendGameRequest(req);
    }

    public void DecryptChest(int chestId, RequestCallback callbackSuccess)
    {
      string apiPath = HttpRequestsHelper.GetApiPathDecryptChest(chestId);

      GameRequest req = new GameRequest()
      {
        url = apiPath,
        callback = callbackSuccess,
      };

      SendGameRequest(req);
    }

    public void DecryptChestInstantly(int chestId, RequestCallback callbackSuccess)
    {
      string apiPath = HttpRequestsHelper.GetApiPathDecryptInstantlyChest(chestId);

      GameRequest req = new GameRequest()
      {
        url = apiPath,
        callback = callbackSuccess,
      };

      SendGameRequest(req);
    }

    public void OpenChest(int chestId, RequestCallback callbackSuccess)
    {
      var apiPath = HttpRequestsHelper.GetApiPathOpenChest(chestId);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
      };

      SendGameRequest(req);
    }

    public void FinishUpgradeMasterCard()
    {
      string apiPath = HttpRequestsHelper.GetApiPathFinishUpgradeMasterCard();

      GameRequest req = new GameRequest()
      {
        url = apiPath,
      };

      SendGameRequest(req);
    }

    public void UnstashChest(RequestCallback callback)
    {
      string apiPath = HttpRequestsHelper.GetApiPathUnstashChest();

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callback
      };

      SendGameRequest(req);
    }



    /// <summary>
    /// Daily and king chests, and the acceleration data, are fetched with one GET each, and the
    /// answer goes to the callback.
    /// </summary>
    public void OpenDailyChest(RequestCallback callback)
    {
      string apiPath = HttpRequestsHelper.GetApiPathOpenDailyChest();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callback,
      };

      SendGameRequest(req);
    }

    public void AccelerationData( RequestCallback callback)
    {
        string apiPath = HttpRequestsHelper.GetApiPathDailyAcceleration();

        var req = new GameRequest
        {
            url = apiPath,
            callback = callback,
        };

        SendGameRequest(req);
    }

    public void OpenKingChest( RequestCallback callback)
    {
      string apiPath = HttpRequestsHelper.GetApiPathOpenKingChest();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callback,
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Gold mine, silo and workshop each have the same set of calls: info with both callbacks,
    /// upgrade, instant upgrade and finish upgrade.
    /// </summary>
    public void GetGoldMineInfo(RequestCallback callback, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathGoldMineInfo();

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void MoveMineGoldToSilo(RequestCallback callbackSuccess)
    {
      string apiPath = HttpRequestsHelper.GetApiPathMoveMineGoldToSilo();

      GameRequest req = new GameRequest()
      {
        url = apiPath,
        callback = callbackSuccess,
      };

        SendGameRequest(req);
    }

    public void UpgradeGoldMine(RequestCallback callbackSuccess)
    {
        var apiPath = HttpRequestsHelper.GetApiPathUpgradeGoldMine();

        var req = new GameRequest()
        {
            url = apiPath,
            callback = callbackSuccess
        };

        SendGameRequest(req);
    }

    public void UpgradeGoldMineInstantly(RequestCallback callback)
    {
        var apiPath = HttpRequestsHelper.GetApiPathUpgradeGoldMineInstantly();

        var req = new GameRequest()
        {
            url = apiPath,
            callback = callback
        };

        SendGameRequest(req);
    }


    public void FinishUpgradeGoldMine(RequestCallback callback)
    {
        var apiPath = HttpRequestsHelper.GetApiPathFinishUpgradeGoldMine();

        var req = new GameRequest()
        {
            url = apiPath,
            callback = callback
        };

        SendGameRequest(req);
    }

    public void GetGoldSiloInfo(RequestCallback callback, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathGoldSiloInfo();

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void UpgradeGoldSilo(RequestCallback callback)
    {
      var apiPath = HttpRequestsHelper.GetApiPathUpgradeGoldSilo();

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callback
      };

      SendGameRequest(req);
    }

    public void UpgradeGoldSiloInstantly(RequestCallback callback)
    {
      var apiPath = HttpRequestsHelper.GetApiPathUpgradeGoldSiloInstantly();

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callback
      };

      SendGameRequest(req);
    }

    public void FinishUpgradeGoldSilo()
    {
      string apiPath = HttpRequestsHelper.GetApiPathFinishUpgradeGoldSilo();

      GameRequest req = new GameRequest()
      {
        url = apiPath,
      };

        SendGameRequest(req);
    }

    public void GetWorkshopInfo( RequestCallback callback, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathWorkshopInfo();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void UpgradeWorkshop(RequestCallback callback)
    {
      var apiPath = HttpRequestsHelper.GetApiPathUpgradeWorkshop();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callback
      };

      SendGameRequest(req);
    }

    public void UpgradeWorkshopInstantly(RequestCallback callback)
    {
      var apiPath = HttpRequestsHelper.GetApiPathUpgradeWorkshopInstantly();

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callback
      };

      SendGameRequest(req);
    }

    public void FinishUpgradeWorkshop(RequestCallback callbackSuccess)
    {
      var apiPath = HttpRequestsHelper.GetApiPathFinishUpgradeWorkshop();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Item calls: swap two items by database id, upgrade, finish instantly, cancel, collect the
    /// upgraded item, and break.
    /// </summary>
    public void EquipItem(int currItemDbId, int newItemDbId)
    {
      var apiPath = HttpRequestsHelper.GetApiPathSwapItems(currItemDbId, newItemDbId);

      var req = new GameRequest()
      {
        url = apiPath
      };

      SendGameRequest(req);
    }

    public void UpgradeItem(int itemDbId, RequestCallback callbackSuccess)
    {
      var apiPath = HttpRequestsHelper.GetApiPathUpgradeItem(itemDbId);

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callbackSuccess
      };

        SendGameRequest(req);
    }

    public void UpgradeItemInstantly(RequestCallback callback)
    {
      string apiPath = HttpRequestsHelper.GetApiPathUpgradeItemInstantly();

      GameRequest req = new GameRequest()
      {
        url = apiPath,
        callback = callback
      };

      SendGameRequest(req);
    }

    public void CancelUpgradeItem()
    {
      var apiPath = HttpRequestsHelper.GetApiPathCancelItemUpgrade();

      var req = new GameRequest()
      {
        url = apiPath
      };

      SendGameRequest(req);
    }

    public void MoveUpgradedItemToInventory()
    {
      var apiPath = HttpRequestsHelper.GetApiPathMoveUpgradedItemToInventory();

      var req = new GameRequest()
      {
        url = apiPath
      };

      SendGameRequest(req);
    }

    public void BreakItem(int itemDbId, RequestCallback callbackSuccess)
    {
        string apiPath = HttpRequestsHelper.GetApiPathBreakItem(itemDbId);

        var req = new GameRequest()
        {
            url = apiPath,
            callback = callbackSuccess
        };

        SendGameRequest(req);
    }

    /// <summary>
    /// Rune calls follow the item pattern, with slot numbers added for equipping, unequipping,
    /// swapping and buying slots.
    /// </summary>
    public void GetRunesList( RequestCallback callback, RequestCallbackError callbackError)
    {
      string apiPath = HttpRequestsHelper.GetApiPathRunesList();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void EquipRune(int runeDbId, int runeSlotNum, RequestCallback callbackSucess)
    {
      var apiPath = HttpRequestsHelper.GetApiPathPutRuneInSlot(runeDbId, runeSlotNum);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSucess
      };

      SendGameRequest(req);
    }

    public void UnequipRune(int runeSlotNum)
    {
      string apiPath = HttpRequestsHelper.GetApiPathUnequipRune( runeSlotNum);

      GameRequest req = new GameRequest()
      {
        url = apiPath
      };

      SendGameRequest(req);
    }

    public void SwapRunesEquipment( int newRuneDbId, int targetSlotNum, RequestCallback callbackSuccess)
    {
      string apiPath = HttpRequestsHelper.GetApiPathSwapRunes( newRuneDbId, targetSlotNum);

      GameRequest req = new GameRequest()
      {
        url = apiPath,
        callback = callbackSuccess
      };

      SendGameRequest(req);
    }

    public void ChargeRune( int runeDbId, RequestCallback callbackSuccess)
    {
      string apiPath = HttpRequestsHelper.GetApiPathChargeRune(runeDbId);

      GameRequest req = new GameRequest()
      {
        url = apiPath,
        callback = callbackSuccess
      };

      SendGameRequest(req);
    }

    public void ChargeRuneInstantly(RequestCallback callback)
    {
      var apiPath = HttpRequestsHelper.GetApiPathChargeRuneInstantly();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callback
      };

      SendGameRequest(req);
    }

    public void MoveChargedRuneToInventory()
    {
      var apiPath = HttpRequestsHelper.GetApiPathMoveChargedRuneToInventory();

      var req = new GameRequest
      {
        url = apiPath
      };

      SendGameRequest(req);
    }

    public void CancelRuneCharge()
    {
      var apiPath = HttpRequestsHelper.GetApiPathCancelRuneCharge();

      var req = new GameRequest
      {
        url = apiPath
      };

      SendGameRequest(req);
    }

    public void GetRunesSlotsInfo( RequestCallback callback, RequestCallbackError callbackError)
    {
      string apiPath = HttpRequestsHelper.GetApiPathRunesSlotsInfo();

      GameRequest req = new GameRequest()
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void BuyRuneSlot(int runeSlotNum)
    {
      string apiPath = HttpRequestsHelper.GetApiPathBuyRuneSlot(runeSlotNum);

      GameRequest req = new GameRequest()
      {
        url = apiPath,
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Shop and card-assortment queries, plus purchases of a shop slot or of nCards copies of a
    /// card.
    /// </summary>
    public void GetShopInfo(RequestCallback callback, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathShopInfo();

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void BuyShopSlot(int slotId, RequestCallback callback)
    {
      var apiPath = HttpRequestsHelper.GetApiPathBuyShopSlot(slotId);

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callback
      };

      SendGameRequest(req);
    }

    public void GetCardsAssortment(RequestCallback callback, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathCardsAssortment();

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void BuyCard(int cardId, int nCards, RequestCallback callbackSuccess)
    {
      var apiPath = HttpRequestsHelper.GetApiPathBuyCard(cardId, nCards);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
      };

      SendGameRequest(req);
    }


    /// <summary>
    /// A purchase receipt and its signature are posted as a JSON object. Because the method is
    /// POST, this body becomes part of the request signature in PerformGameRequest.
    /// </summary>
    public void MakeMePurchase(string receipt, string signature, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathMakeMePurchase();

      var bodyData = new JsonObject()
      {
        {"receipt", receipt},
        {"signature", signature},
      };

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError,
        method = HTTPMethods.Post,
        bodyData = bodyData.ToString() 
      };

      SendGameRequest(req);
    }

    public void BuyInstantChest(int chestId, RequestCallback callbackSuccess)
    {
      string apiPath = HttpRequestsHelper.GetApiPathBuyInstantChest(chestId);

      GameRequest req = new GameRequest()
      {
        url = apiPath,
        callback = callbackSuccess
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Daily epic chest calls: read the guaranteed card, check availability, and buy.
    /// </summary>
    public void GetDailyEpicChestGuaranteedCard(int chestId, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      string apiPath = HttpRequestsHelper.GetApiPathGetDailyEpicChestGuaranteedCard(chestId);

      GameRequest req = new GameRequest{
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void getDailyEpicChestIsAvailable(RequestCallback callback, RequestCallbackError callbackError)
    {
      string apiPath = HttpRequestsHelper.GetApiPathGetDailyEpicChestIsAvailable();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void BuyDailyEpicChest(int chestId, RequestCallback callbackSuccess)
    {
      string apiPath = HttpRequestsHelper.GetApiPathBuyDailyEpicChest(chestId);

      GameRequest req = new GameRequest{
        url = apiPath,
        callback = callbackSuccess
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Fire-and-forget GET with no callbacks. Only a failure shows, through OnServerError.
    /// </summary>
    public void GetLiveUpdates()
    {
      var apiPath = HttpRequestsHelper.GetApiPathLiveUpdates();

      var req = new GameRequest
      {
        url = apiPath
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Sent directly, not through the queue. It carries no sequence number or signature and does
    /// not move requestSeq. The callback runs only on a finished 200 answer; any other outcome is
    /// only logged.
    /// </summary>
    public void GetServerTime(RequestCallback callback)
    {
      DateTime timeSendRequest = DateTime.UtcNow;
      var uri = new Uri(HttpRequestsHelper.GetApiPathServerTime());
      var req = new HTTPRequest(uri, (request, response) =>
      {
        Debug.Log(string.Format("<~~ {0} - {1} ms", request.Uri, DateTime.UtcNow.Subtract(timeSendRequest).TotalMilliseconds));

        if (request.State == HTTPRequestStates.Finished && response.StatusCode == 200)
        {
          callback(response.DataAsText, 200);
        }
      });

      req.Send();
      Debug.Log("~~> " + req.Uri);
    }

    /// <summary>
    /// Sent at once outside the queue, but signed like a queued request and using the shared
    /// requestSeq. A LogEvent between queued requests therefore moves the numbers the server
    /// expects. The response is ignored.
    /// </summary>
    public void LogEvent(JsonObject json)
    {
      var apiPath = HttpRequestsHelper.GetApiPathLogEvent();

      var uri = new Uri(apiPath);
      var req = new HTTPRequest(uri, HTTPMethods.Post);
      req.SetHeader("Content-Type", "application/json; charset=UTF-8");
      // These keys are written into the caller's own JsonObject before it is turned into text.
      json["api_ver"] = ApiVersion == null ? "unknown" : ApiVersion.ToString();
      json["res_ver_client"] = ResourcesVersionClient;
      json["res_ver_server"] = ResourcesVersionServer;

      var body = json.ToString();
      req.RawData = System.Text.Encoding.UTF8.GetBytes(body);

      // Signature input order: path with query, body, sequence number, the Unicorn value if set,
      // then the key from BuildConfig. The header carries the hash of that string from
      // GameHelper.sha256_hash.
      var sbSign = new System.Text.StringBuilder();
      sbSign.Append(req.Uri.PathAndQuery);
      sbSign.Append(body);

      req.SetHeader("X-Req-Seq", requestSeq.ToString());
      sbSign.Append(requestSeq);
      requestSeq++;

      if (!string.IsNullOrEmpty(PlayerProfile.Instance.Unicorn))
      {
        req.SetHeader("X-Unicorn", PlayerProfile.Instance.Unicorn);
        sbSign.Append(PlayerProfile.Instance.Unicorn);
      }

      sbSign.Append(BuildConfig.Instance.GetHmacKey());

      req.SetHeader("X-Request-Sign", GameHelper.sha256_hash(sbSign.ToString()));
      req.SetHeader("X-Platform-Version", BuildConfig.Instance.GetPlatformVersion());
      req.Send();
      // The logged number is read back from the header, because requestSeq has already been
      // incremented.
      Debug.Log("~~> " + apiPath + " : #" + req.GetFirstHeaderValue("X-Req-Seq"));
    }

    /// <summary>
    /// Server-side test switches. Each sends its flag or amount in the URL, mostly without
    /// callbacks, so only failures reach the caller, through OnServerError.
    /// </summary>
    public void CheatDisableContentLockdown(bool disable)
    {
        var apiPath = HttpRequestsHelper.GetApiPathCheatContentLockdown(disable);

        var req = new GameRequest
        {
            url = apiPath,
        };

        SendGameRequest(req);
    }

  public void CheatDisableExpReward(bool disable)
  {
    var apiPath = HttpRequestsHelper.GetApiPathCheatExpReward(disable);

    var req = new GameRequest
    {
      url = apiPath,
    };

    SendGameRequest(req);
  }

  public void CheatEnableWildMagicAlways(bool enable)
    {
        var apiPath = HttpRequestsHelper.GetApiPathCheatAlwaysWildMagic(enable);

        var req = new GameRequest
        {
            url = apiPath,
        };

        SendGameRequest(req);
    }

    public void CheatDisableWildMagic(bool disable)
    {
        var apiPath = HttpRequestsHelper.GetApiPathCheatNeverWildMagic(disable);

        var req = new GameRequest
        {
            url = apiPath,
        };

        SendGameRequest(req);
    }

    public void CheatAlwaysWin(bool enable)
    {
        var apiPath = HttpRequestsHelper.GetApiPathCheatAlwaysWin(enable);

        var req = new GameRequest
        {
            url = apiPath,
        };

        SendGameRequest(req);
    }

    public void CheatUnlockRunesSlots(bool unlock)
    {
      string apiPath = HttpRequestsHelper.GetApiPathCheatUnlockRunesSlots(unlock);

      GameRequest req = new GameRequest()
      {
        url = apiPath,
      };

      SendGameRequest(req);
    }

    public void CheatInfinityCards(bool enable)
    {
        var apiPath = HttpRequestsHelper.GetApiPathCheatInfCards(enable);

        var req = new GameRequest
        {
            url = apiPath,
        };

        SendGameRequest(req);
    }

    public void CheatInfinityDust(bool enable)
    {
        var apiPath = HttpRequestsHelper.GetApiPathCheatInfDust(enable);

        var req = new GameRequest
        {
            url = apiPath,
        };

        SendGameRequest(req);
    }

    public void CheatInfinityGold(bool enable)
    {
        var apiPath = HttpRequestsHelper.GetApiPathCheatInfGold(enable);

        var req = new GameRequest
        {
            url = apiPath,
        };

        SendGameRequest(req);
    }

    public void CheatInfinitySapphires(bool enable)
    {
        var apiPath = HttpRequestsHelper.GetApiPathCheatInfSapphires(enable);

        var req = new GameRequest
        {
            url = apiPath,
        };

        SendGameRequest(req);
    }

    public void CheatDropProfile(RequestCallback callbackSuccess)
    {
        var apiPath = HttpRequestsHelper.GetApiPathCheatDropProfile();

        var req = new GameRequest
        {
            url = apiPath,
            callback = callbackSuccess,
        };

        SendGameRequest(req);
    }

    public void CheatAddDust(int dust)
    {
      string apiPath = HttpRequestsHelper.GetApiPathCheatDust( dust);

      GameRequest req = new GameRequest()
      {
        url = apiPath,
      };

      SendGameRequest(req);
    }

    public void CheatAddGold(int gold, RequestCallback callbackSuccess)
    {
        var apiPath = HttpRequestsHelper.GetApiPathCheatGold(gold);

        var req = new GameRequest
        {
            url = apiPath,
            callback = callbackSuccess,
        };

        SendGameRequest(req);
    }

    public void CheatAddSapphires(double sapphires)
    {
      var apiPath = HttpRequestsHelper.GetApiPathCheatSapphires( sapphires);

      var req = new GameRequest
      {
        url = apiPath,
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// The caller's data string is posted unchanged and signed as the request body.
    /// </summary>
    public void CheatAddCards(string data, RequestCallback callbackSuccess)
    {
      var apiPath = HttpRequestsHelper.GetApiPathCheatAddCards();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        method = HTTPMethods.Post,
        bodyData = data,
      };

      SendGameRequest(req);
    }

    public void CheatDropTutorial(RequestCallback callbackSuccess)
    {
      string apiPath = HttpRequestsHelper.GetApiPathCheatDropTutorial();

      GameRequest req = new GameRequest()
      {
        url = apiPath,
        callback = callbackSuccess
      };

      SendGameRequest(req);
    }

    public void CheatDeactivateAllBots(RequestCallback callbackSuccess)
    {
        var apiPath = HttpRequestsHelper.GetApiPathCheatDeactivateBots();

        var req = new GameRequest
        {
            url = apiPath,
            callback = callbackSuccess,
        };

        SendGameRequest(req);
    }

    public void CheatAddBot(string data, RequestCallback callbackSuccess)
    {
      var apiPath = HttpRequestsHelper.GetApiPathCheatProduceBots();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        method = HTTPMethods.Post,
        bodyData = data,
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Moves the server-side tutorial progress of the given group on by one step.
    /// </summary>
    public void TutorialIncr(TutorialGroup tutorGroup, RequestCallback callbackSuccess)
    {
      var apiPath = HttpRequestsHelper.GetApiPathTutorialIncr(tutorGroup);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Posts the caller's character data as the body, with both callbacks.
    /// </summary>
    public void AddCharacter(string data, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathAddUserCharacter();

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError,
        method = HTTPMethods.Post,
        bodyData = data
      };

      SendGameRequest(req);
    }

    public void GetCharacter(RequestCallback callback, RequestCallbackError callbackError)
    {
      string apiPath = HttpRequestsHelper.GetApiPathGetUserCharacter();

      GameRequest req = new GameRequest()
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void GetRunesPowerTs(RequestCallback callback, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathGetRunesPowerTs();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// If the server answers busy, this request is resent 2500 ms of server time later through
    /// Update. Requests without repeatDt use GameRequest's default delay.
    /// </summary>
    public void FindBattle(RequestCallback callback, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathFindBattle();
      var req = new GameRequest
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError,
        repeatDt = TimeSpan.FromMilliseconds(2500)
      };

      SendGameRequest(req);
    }

    public void StartBattle(RequestCallback callback, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathStartBattle();
      var req = new GameRequest
      {
        url = apiPath,
        callback = callback,
        callbackError = callbackError,
        repeatDt = TimeSpan.FromMilliseconds(2500)
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Round results are not delivered here: there is no success callback, only an error callback.
    /// </summary>
    public void PlayBattleRound(int playerDiscardTick, int playerCardIndex, int playerCardTick, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathPlayRound( playerDiscardTick, playerCardIndex, playerCardTick);
      var req = new GameRequest
      {
        url = apiPath,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Posts the caller's round data, and only failures are reported back.
    /// </summary>
    public void SyncBattleRound(string data, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathBattleSync();
      var req = new GameRequest
      {
        url = apiPath,
        method = HTTPMethods.Post,
        bodyData = data,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Posts the final battle data. Its success callback gets the server's answer.
    /// </summary>
    public void FinishBattle(string data, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathBattleFinalSync();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        method = HTTPMethods.Post,
        bodyData = data,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }


    /// <summary>
    /// Account-link calls: read link data, generate a code, link with a code, and unlink the
    /// current account.
    /// </summary>
    public void GetAccountLinkData(RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathGetAccountLinkData();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }

    public void GenerateAccountLinkCode(RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathGenerateAccountLinkCode();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }

    public void LinkAccount(string code, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathAccountLink(code);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }

    public void UnlinkCurrentAccount(RequestCallback callbackSuccess)
    {
      var apiPath = HttpRequestsHelper.GetApiPathAccountUnlink();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Clan calls. Creation and modification post caller JSON; the rest are GETs with ids, paging
    /// or search text in the URL.
    /// </summary>
    public void MakeNewClan(string data, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathMakeNewClan();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError,
        method = HTTPMethods.Post,
        bodyData = data
      };

      SendGameRequest(req);
    }

    public void ModifyClan(string data, string clid, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathModifyClan( clid);

      var req = new GameRequest()
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError,
        method = HTTPMethods.Post,
        bodyData = data
      };

      SendGameRequest(req);
    }

    public void GetClan(string clanId, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathGetClan( clanId);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void JoinInClan(string clanId, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathJoinInClan(clanId);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void ApplyRequest(string clanId, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathApplyRequest(clanId);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void GetCurrentRequest(RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathGetCurrentRequest();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void WithdrawRequest(RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathWithdrawRequest();

      var req = new GameRequest
      {
        url = apiPath,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }

    public void GetListRequests(int skip, int limit, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathListRequests(skip, limit);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void GetListMembers(string clid, int skip, int limit, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathListMembers( clid, skip, limit);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void DeclineRequest( string cid, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathDeclineRequest( cid);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }

    public void AcceptRequest(string cid, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathAcceptRequest( cid);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }

    public void LeaveClan(RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathLeaveClan();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void KickMember(string cid, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathKickMember(cid);

      var req = new GameRequest
      {
        url = apiPath,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }

    public void ImpoveMember(string cid, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathImproveMember(cid);

      var req = new GameRequest
      {
        url = apiPath,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }

    public void LowerMember(string cid, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathLowerMember(cid);

      var req = new GameRequest
      {
        url = apiPath,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }

    public void DissolveClan(RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathDissolveClan();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void GetClansList(int skip, int limit, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathListClans( skip, limit);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void GetSearchForClansList(string searchReq, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathSearchForClansList(searchReq);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    public void CheckClanName(string clanName, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathCheckClanName(clanName);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Alms calls: request a card by id, page through requests, give to a member by cid, and read
    /// statistics.
    /// </summary>
    public void MakeAlms(string cardId, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathMakeAlms( cardId);

      var req = new GameRequest
      {
        url = apiPath,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }

    public void ListAlms( int skip, int limit, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      string apiPath = HttpRequestsHelper.GetApiPathListAlms( skip, limit);

      GameRequest req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }

    public void GiveAlms(string cid, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathGiveAlms( cid);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError,
      };

      SendGameRequest(req);
    }

    public void GetAlmStat(RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathAlmsStats();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Subscribing goes through the normal queue. Only FetchMessagesLP uses the long-poll path.
    /// </summary>
    public void FetchMessagesSubscribe(RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathFetchMessagesSubscribe();

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// isLPRequest makes PerformGameRequest skip the sequence number and the X-Request-Sign header.
    /// It keeps the poll in _chatRequest instead of the in-flight slot and sends it again when it
    /// times out.
    /// </summary>
    public void FetchMessagesLP(RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathFetchMessagesLP();

      var req = new GameRequest
      {
        url = apiPath,
        isLPRequest = true,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// fromcat is passed on as a double next to skip and limit for paging the message list.
    /// </summary>
    public void GetListMessages(double fromcat, int skip, int limit, RequestCallback callbackSuccess, RequestCallbackError callbackError)
    {
      var apiPath = HttpRequestsHelper.GetApiPathListMessages( fromcat, skip, limit);

      var req = new GameRequest
      {
        url = apiPath,
        callback = callbackSuccess,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Posts a chat message. Only failures come back, through the error callback.
    /// </summary>
    public void PostMessage(string data, RequestCallbackError callbackError)
    {
      string apiPath = HttpRequestsHelper.GetApiPathPostMessage();

      GameRequest req = new GameRequest
      {
        url = apiPath,
        method = HTTPMethods.Post,
        bodyData = data,
        callbackError = callbackError
      };

      SendGameRequest(req);
    }

    /// <summary>
    /// Called after a read timeout to learn whether the server received the timed-out request. It
    /// pings the server and compares the returned xrs with requestSeq - 1, the last sequence number
    /// sent. While the ping runs, the request is held, the queue is stopped and Time.timeScale is
    /// 0.
    /// </summary>
    public void Reconnect(GameRequest gameRequest)
    {
      // Only one request is held at a time, so a second timeout during a ping is ignored.
      if (_requestOnHold != null)
      {
        return;
      }
      _requestOnHold = gameRequest;
      if (OnReconnectCallback != null)
      {
        OnReconnectCallback(true);
      }

      // Game time pauses while the connection is checked. It is set back to 1 only when the ping
      // answers 200.
      Time.timeScale = 0;
      var apiPath = HttpRequestsHelper.GetApiPathPing();

      // The ping is unqueued and carries no sequence number or signature, only the platform
      // version and Unicorn headers.
      var req = new HTTPRequest(new Uri(apiPath), (request, response) =>
      {        
        if (OnReconnectCallback != null)
        {
          OnReconnectCallback(false);
        }
        if (request.State == HTTPRequestStates.Finished && response.StatusCode == 200)
        {
          Debug.Log(response.DataAsText);
          var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response.DataAsText);
          int xrs = json.Get<int>("xrs");
          Time.timeScale = 1;
          // Example: with requestSeq 8, s is 7. xrs 7 means the server got the held request. xrs 6
          // means it did not, and the request is resent with number 7.
          int s = requestSeq - 1;
          if (s == xrs)
          {
            // The server got the request, but its response was lost. With no success callback,
            // nothing is missing: the hold is dropped and the queue moves on. With a success
            // callback, the result cannot be rebuilt, so an error is raised instead.
            if (_requestOnHold.callback == null)
            {
              _requestOnHold = null;
              _activeRequest = null;
              ProcessRequestQueue();
            }
            else
            {
              if (OnServerError != null)
              {
                OnServerError("connection timeout", -1, -1);
              }
            }
            return;
          }
          else if (xrs < s)
          {
            // Rewinding to xrs + 1 makes the resent request reuse the number the server never saw.
            // The request is queued behind any requests added while the ping was running.
            _activeRequest = null;
            requestSeq = xrs + 1;
            var req1 = _requestOnHold;
            _requestOnHold = null;
            SendGameRequest(req1);
            return;
          }
        }

        // Reached when the ping fails, answers other than 200, or returns an xrs above s, and also
        // after the error on the matched-with-callback path. The hold and _activeRequest stay set
        // on every error path, so the queue stays stopped until Reset.
        if (OnServerError != null)
        {
          OnServerError("connection timeout", -1, -1);
        }
      });
      // The ping gets 30 seconds both to connect and to finish.
      req.ConnectTimeout = TimeSpan.FromSeconds(30);
      req.Timeout = TimeSpan.FromSeconds(30);
      req.SetHeader("X-Platform-Version", BuildConfig.Instance.GetPlatformVersion());
      req.SetHeader("X-Unicorn", PlayerProfile.Instance.Unicorn);
      req.Send();
    }

    /// <summary>
    /// Starts the request at the head of the queue only when nothing is in flight, held for
    /// Reconnect or waiting for a busy retry. Every path that frees one of these slots calls back
    /// here or through SendGameRequest.
    /// </summary>
    private void ProcessRequestQueue()
    {
      if (_activeRequest != null || _requestsQueue.Count == 0 || _requestOnHold != null || _requestToRepeat != null)
      {
        return;
      }
      var gameRequest = _requestsQueue.Dequeue();
      PerformGameRequest(gameRequest);
    }

    /// <summary>
    /// Every queued API call enters here. A request that arrives while the queue is idle starts at
    /// once; otherwise it waits its turn.
    /// </summary>
    private void SendGameRequest(GameRequest gameRequest)
    {
      _requestsQueue.Enqueue(gameRequest);
      ProcessRequestQueue();
    }

    /// <summary>
    /// Turns a GameRequest into a signed BestHTTP request, attaches the response handler and sends
    /// it. For non-long-poll requests it also takes the single in-flight slot.
    /// </summary>
    private void PerformGameRequest(GameRequest gameRequest)
    {
      if (_isBlocked)
      {
        // The request has already left the queue, so it is dropped, not delayed.
        return;
      }
      
      var request = gameRequest.CreateRequest();

      // Same signature layout as LogEvent. Example: a POST to /a?b=1 with body {} and requestSeq 5
      // signs "/a?b=1{}5", followed by the Unicorn value if set and then the key.
      var sbSign = new System.Text.StringBuilder();
      sbSign.Append(request.Uri.PathAndQuery);
      if (request.MethodType == HTTPMethods.Post)
      {
        // Only POST bodies are signed, so a GET's signature covers just the path, the sequence
        // number, the Unicorn value and the key.
        sbSign.Append(gameRequest.bodyData);
      }
      // Long-polls take no sequence number, so they can run alongside queued requests without
      // moving the count the server checks.
      if (!gameRequest.isLPRequest)
      {
        request.SetHeader("X-Req-Seq", requestSeq.ToString());
        sbSign.Append(requestSeq);
        requestSeq++;
      }

      if (!string.IsNullOrEmpty(PlayerProfile.Instance.Unicorn))
      {
        request.SetHeader("X-Unicorn", PlayerProfile.Instance.Unicorn);
        sbSign.Append(PlayerProfile.Instance.Unicorn);
      }

      sbSign.Append(BuildConfig.Instance.GetHmacKey());
      // The string is built for long-polls too, but they are sent without the X-Request-Sign
      // header.
      if (!gameRequest.isLPRequest)
      {
        request.SetHeader("X-Request-Sign", GameHelper.sha256_hash(sbSign.ToString()));
      }
      request.SetHeader("X-Platform-Version", BuildConfig.Instance.GetPlatformVersion());

      // The time the request was sent, captured by the callback so the log can show the round-trip
      // time in milliseconds.
      DateTime timeSendRequest = DateTime.UtcNow;
      request.Callback += (request1, response) =>
      {
        Debug.Log(string.Format("<~~ {0} - {1} ms", request1.Uri, DateTime.UtcNow.Subtract(timeSendRequest).TotalMilliseconds));

        // Set by every outcome that needs the error handling below. Aborted requests and 200
        // answers leave it false.
        bool failed = false;
        switch (request1.State)
        {
          case (HTTPRequestStates.Finished):
            // A finished request counts as success only with status 200. Any other status,
            // including other 2xx codes, is treated as a failure.
            if (response.StatusCode == 200)
            {
              if (gameRequest.isLPRequest)
              {
                // Only a poll that finished with 200 clears _chatRequest. Failed or aborted polls
                // leave it pointing at the old request.
                _chatRequest = null;
              }

              if (gameRequest.callback != null)
              {
                gameRequest.callback(response.DataAsText, response.StatusCode);
              }
            }
            else
            {
              failed = true;
            }
            break;
          // An abort is silent: no callback and no error. It still frees the slot and moves the
          // queue on below.
          case (HTTPRequestStates.Aborted):
            break;
          case (HTTPRequestStates.ConnectionTimedOut):
            failed = true;
            break;
          case (HTTPRequestStates.TimedOut):
            // A read timeout leaves _activeRequest set and returns before the queue is processed.
            // That keeps the queue stopped until Reconnect decides what happens to this request. A
            // connection timeout is treated as an ordinary failure instead. A timed-out long poll
            // holds no sequence number to recover and had no new messages: it is sent again.
            if (gameRequest.isLPRequest)
            {
              SendGameRequest(gameRequest);
              return;
            }
            Reconnect(gameRequest);
            return;
          // Every other final state, such as a connection error, is handled as a failure.
          default:
            failed = true;
            break;
        }

        if (!gameRequest.isLPRequest)
        {
          // Long-polls never owned the in-flight slot, so clearing it here would wrongly release a
          // queued request that is still running.
          _activeRequest = null;
        }
        if (failed)
        {
          // With no response, a 500 or a 401, the error callback is skipped and the failure always
          // goes to the generic report and OnServerError.
          bool serverError = response == null || response.StatusCode == 500 || response.StatusCode == 401;
          Debug.LogWarning("GameRequest Failed!");
          Debug.LogWarning("url: " + request.Uri + " : " + (response != null ? response.StatusCode : -1));
          Debug.Log("response: " + (response != null ? response.DataAsText : "null"));

          var responseText = response != null ? response.DataAsText : null;
          // 400 answers are checked for a numeric "code" field first. An unreadable body gives -1
          // and matches neither case.
          if (responseText != null && response.StatusCode == 400)
          {
            var code = -1;
            try
            {
              var jsonObject = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(responseText);
              code = jsonObject.Get<int>("code");
            }
            catch
            {
              code = -1;
            }
            if (code == (int)EResposeCode.WRSC_GAME_VERSION_OUT_OF_DATE && OnNeedUpdate != null)
            {
              // The queue is not moved on, so no further queued request starts after this point.
              OnNeedUpdate();

              return;
            }
            else if (code == (int)EResposeCode.WRSC_API_VERSION_REQ_SEQ_MISMATCH)
            {
              // The server rejected this request's number, so it is given back and the next
              // request is sent with it again.
              requestSeq--;
            }
          }

          if (responseText != null && response.StatusCode == 503)
          {
            var code = -1;
            try
            {
              var jsonObject = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(responseText);
              code = jsonObject.Get<int>("code");
            }
            catch
            {
              code = -1;
            }
            // A busy answer parks the request for Update and returns before CheckNeedRestart and
            // before the queue moves on. The queue restarts only after the retry is sent.
            if (code == (int)EResposeCode.WRSC_SERVICE_IS_BUSY)
            {
              _requestToRepeat = gameRequest;
              _requestToRepeat.repeatTime = ServerTime.Instance.Now().Add(_requestToRepeat.repeatDt);
              return;
            }
            else if (code == (int)EResposeCode.WRSC_API_LOCKDOWN)
            {
              // The server did not count this request's number either. The failure still goes on
              // to the generic report below, where the lockdown code raises OnServerError.
              requestSeq--;
            }
          }

          // The generic report runs when the failure is a server error, has no error callback, or
          // the callback returns false. response is non-null whenever the callback is reached,
          // because serverError covers the null case.
          if (serverError || gameRequest.callbackError == null || !gameRequest.callbackError(responseText, response.StatusCode))
          {
            var status = response != null ? response.StatusCode : -1;
            int code = -1;
            if (responseText != null)
            {
              try
              {
                var jsonObject = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(responseText);
                code = jsonObject.Get<int>("code");
              }
              catch
              {
                code = -1;
              }

              // Lockdown goes to OnServerError at once, with no error log sent. Without a
              // subscriber it falls through to the logging below.
              if (code == (int)EResposeCode.WRSC_API_LOCKDOWN && OnServerError != null)
              {
                OnServerError(responseText, status, code);
                return;
              }
            }

            Debug.LogError("request state: " + request1.State);
            Debug.LogError("request exception: " + (request1.Exception != null ? request1.Exception.ToString() : "null"));

            // Failure details are sent to the server through LogEvent. That uses one sequence
            // number outside the queue.
            if (responseText != null || request1.Exception != null)
            {
              JsonObject jsonLog = new JsonObject();
              if (responseText != null)
              {
                jsonLog["error"] = responseText;
              }
              if (request1.Exception != null)
              {
                jsonLog["exception"] = request1.Exception.ToString();
              }
              LogEvent(jsonLog);
            }
            if (OnServerError != null)
            {
              OnServerError(responseText, status, code);
            }
            // _activeRequest is already null here, but the queue is not moved on. The next
            // SendGameRequest call restarts it.
            return;
          }
        }

        // Runs for successes, aborts and handled errors alike. Restart checks therefore see every
        // response header that reaches this point.
        if (response != null)
        {
          CheckNeedRestart(response);
        }

        ProcessRequestQueue();
      };

      if (!gameRequest.isLPRequest)
      {
        // The slot is taken before Send, so requests queued from inside Send's call stack wait
        // their turn.
        _activeRequest = request;
        _activeRequest.Send();
        Debug.Log("~~> " + _activeRequest.Uri + " : #" + request.GetFirstHeaderValue("X-Req-Seq"));
      }
      else
      {
        _chatRequest = request;
        // Chat long-polls are cut off after 20 s. A timed-out poll is sent again and does not
        // pass through Reconnect.
        _chatRequest.Timeout = TimeSpan.FromSeconds(20);
        _chatRequest.Send();
        Debug.Log("~~> " + _chatRequest.Uri + " : #" + "CHAT REQUEST");
        // The poll holds no slot, so the requests queued behind it go on.
        ProcessRequestQueue();
      }
    }

    /// <summary>
    /// Reads version headers from a response and raises OnNeedRestart when the client no longer
    /// matches. The balance version is checked only outside a battle, and the API version is
    /// compared only on major and minor.
    /// </summary>
    public void CheckNeedRestart(HTTPResponse resp)
    {
      int balance;
      bool needReconnect = false;
      // During a battle the balance header is ignored and ResourcesVersionServer keeps its old
      // value.
      if (!GameController.IsBattleActive && int.TryParse(resp.GetFirstHeaderValue("X-Balance-Version"), out balance))
      {
        ResourcesVersionServer = balance;
        needReconnect = (ResourcesVersionServer != ResourcesVersionClient);
      }

      if (ApiVersion == null)
      {
        // The first response after start or Reset sets the reference version, writing the field
        // directly. Nothing is compared on that response.
        SemVersion.TryParse(resp.GetFirstHeaderValue("X-API-Version"), out _apiVersion, false);
        Debug.Log("api version: " + resp.GetFirstHeaderValue("X-API-Version"));
      }
      else
      {
        SemVersion sem;
        if (SemVersion.TryParse(resp.GetFirstHeaderValue("X-API-Version"), out sem, false) && sem != ApiVersion)
        {
          // Patch and prerelease differences do not force a restart. For example, 1.4.2 against
          // 1.4.3 passes, while 1.5.0 against 1.4.x sets needReconnect.
          needReconnect = needReconnect || (sem.Major != ApiVersion.Major || sem.Minor != ApiVersion.Minor);
        }
      }

      if (needReconnect && OnNeedRestart != null )
      {
        OnNeedRestart();
      }
    }

    /// <summary>
    /// Stops the current chat long-poll unless it is already aborted. The aborted poll's callback
    /// takes the Aborted branch, so it is not sent again.
    /// </summary>
    public void AbortChatRequest()
    {
      if (_chatRequest != null && _chatRequest.State != HTTPRequestStates.Aborted)
      {
        _chatRequest.Abort();
      }
    }
  }
