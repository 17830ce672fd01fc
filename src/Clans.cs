using System;
using System.Collections.Generic;
using I2.Loc;
using SimpleJson;

/// <summary>
/// Fetches, caches and changes the clan data and hands each result to the clan panels' hooks
/// (ClansPanel for the ranking and the player's own clan, ClanInfoPanel for another clan).
/// Replies (all keys as the server sends them):
/// clan entry {"id","name","ico","honor"}; clan {"clid","name","desc","ico","ovhon","membCount","isOpen",
/// "honmin","rank" (the viewer's),"isDissolved"}; member / prospect {"cid","name","rank","honor"};
/// chat entry {"cid","name","rank","type" (SystemType),"text","cat" (ms),"cardId","goal","progress","newRank","gave"}
/// (for GiveCards "cid" is the requester and "progress" the cards given); the long poll answers an array of them;
/// current request {"clid" (pending application or null),"memberOf" (clan id or -1)}; alm stats {"lastAskTs" (ms or null)}.
/// </summary>
public class Clans
{
    private static Clans instance;

    public static Clans Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Clans();
            }
            return instance;
        }
    }

    /// <summary>The ranking loaded so far (pages of GameConfig.PaginationLimit, up to MaxClansPaginationSize).</summary>
    public List<ClanEntry> clans = new List<ClanEntry>();
    /// <summary>The open card requests of the player's clan.</summary>
    public List<ChatMessageEntry> alms = new List<ChatMessageEntry>();
    public ClanInfo playerClanInfo;
    public DateTime LeaveTime;

    private DateTime _clansTime;
    private bool _clansLoading;
    private bool _clansComplete;
    private string _lastSearch;
    private DateTime _lastSearchTime;
    private List<ClanEntry> _lastSearchResult;
    private DateTime _playerClanTime;
    private bool _playerClanLoading;
    private int _chatGeneration;
    /// <summary>The members of the player's clan as the panel lists them, so notices from the chat change only what is there.</summary>
    private HashSet<int> _memberIds = new HashSet<int>();
    private double _oldestMessageTs;

    public Ranks CurrentRank { get { return playerClanInfo != null ? playerClanInfo.rank : Ranks.Soldier; } }

    /// <summary>The player's clan name; the first read while in a clan whose details are not loaded yet fetches them.</summary>
    public string ClanName
    {
        get
        {
            if (playerClanInfo == null && PlayerProfile.Instance.inClan >= 0 && !_playerClanLoading)
            {
                GetClanInfo(PlayerProfile.Instance.inClan.ToString(), ClanRequestType.PlayerClan);
            }
            return playerClanInfo != null ? playerClanInfo.name : string.Empty;
        }
    }

    /// <summary>1-based blazon of the player's clan (0 when none).</summary>
    public int ClanIcon { get { return playerClanInfo != null ? playerClanInfo.ico : 0; } }

    /// <summary>A new session: the caches go and the chat's long poll is cut.</summary>
    public void Reset()
    {
        NetworkManager.Instance.AbortChatRequest();
        instance = new Clans();
    }

    private static ClansPanel Panel { get { return UIManagerCamp.Instance != null ? UIManagerCamp.Instance.clansPanel : null; } }

    private static DateTime Now { get { return ServerTime.Instance.Now(); } }

    #region Ranking and search

    public void GetClansRaiting()
    {
        if (clans.Count > 0 && Now.Subtract(_clansTime) < GameConfig.ClanRefreshTime)
        {
            Panel.SetClansRaiting(new List<ClanEntry>(clans), false);
            return;
        }
        clans = new List<ClanEntry>();
        _clansComplete = false;
        LoadClansPage(false);
    }

    /// <summary>Loads the next page; with nothing more to load only the loading label is hidden.</summary>
    public void UpdateClansRaiting()
    {
        if (_clansLoading)
        {
            return;
        }
        if (_clansComplete || clans.Count >= GameConfig.MaxClansPaginationSize)
        {
            Panel.DisabeleGetData();
            return;
        }
        LoadClansPage(true);
    }

    private void LoadClansPage(bool isUpdate)
    {
        _clansLoading = true;
        var limit = Math.Min(GameConfig.PaginationLimit, GameConfig.MaxClansPaginationSize - clans.Count);
        NetworkManager.Instance.GetClansList(clans.Count, limit, (response, code) =>
        {
            _clansLoading = false;
            var page = ParseList(response, ParseClanEntry);
            _clansComplete = page.Count < limit;
            _clansTime = Now;
            clans.AddRange(page);
            Panel.SetClansRaiting(page, isUpdate);
        }, (response, code) =>
        {
            _clansLoading = false;
            Panel.SetClansRaiting(null, isUpdate);
            return false;
        });
    }

    /// <summary>
    /// A name shorter than 3 characters or longer than GameConfig.ClanNameLimit, or one the server
    /// rejects (400), is reported as invalid (null); the same search within
    /// GameConfig.SearchClansRefreshTime reuses its last result.
    /// </summary>
    public void SearchClans(string name)
    {
        name = (name ?? string.Empty).Trim();
        if (name.Length < 3 || name.Length > GameConfig.ClanNameLimit)
        {
            Panel.SetFindClans(null);
            return;
        }
        if (name == _lastSearch && _lastSearchResult != null && Now.Subtract(_lastSearchTime) < GameConfig.SearchClansRefreshTime)
        {
            Panel.SetFindClans(_lastSearchResult);
            return;
        }
        NetworkManager.Instance.GetSearchForClansList(name, (response, code) =>
        {
            _lastSearch = name;
            _lastSearchTime = Now;
            _lastSearchResult = ParseList(response, ParseClanEntry);
            Panel.SetFindClans(_lastSearchResult);
        }, (response, code) =>
        {
            if (code != 400)
            {
                Panel.DisabeleGetData();
                return false;
            }
            Panel.SetFindClans(null);
            return true;
        });
    }

    #endregion

    #region Clan details and members

    public void GetClanInfo(string clanId, ClanRequestType type)
    {
        if (type == ClanRequestType.PlayerClan)
        {
            _playerClanLoading = true;
        }
        NetworkManager.Instance.GetClan(clanId, (response, code) =>
        {
            var info = ParseClanInfo(SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response));
            if (type == ClanRequestType.OtherClan)
            {
                UIManagerCamp.Instance.clanInfoPanel.SetClanInfo(info);
                return;
            }
            _playerClanLoading = false;
            if (PlayerProfile.Instance.inClan != info.clanId)
            {
                return;
            }
            _playerClanTime = Now;
            playerClanInfo = info;
            if (UIManagerCamp.Instance == null)
            {
                return;
            }
            UIManagerCamp.Instance.UpdateClanInfo();
            if (Panel.gameObject.activeSelf)
            {
                Panel.SetClanInfo(info);
            }
        }, (response, code) =>
        {
            _playerClanLoading = false;
            var err = ReadError(response, code);
            if (err != ErrorTypes.UnknownClan && err != ErrorTypes.ClanDissolvedOrNotFound)
            {
                return false;
            }
            if (type == ClanRequestType.OtherClan)
            {
                UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{err}"), UIManagerCamp.Instance.clanInfoPanel.Hide);
            }
            else
            {
                Panel.LeaveClanResult();
            }
            return true;
        });
    }

    /// <summary>Reloads the player's clan details when they are older than GameConfig.ClanRefreshTime.</summary>
    public void UpdateClanInfo()
    {
        if (PlayerProfile.Instance.inClan >= 0 && (playerClanInfo == null || Now.Subtract(_playerClanTime) >= GameConfig.ClanRefreshTime))
        {
            GetClanInfo(PlayerProfile.Instance.inClan.ToString(), ClanRequestType.PlayerClan);
        }
    }

    /// <summary>
    /// Loads all members: with singlePage in one request of GameConfig.ExtendedPaginationLimit (a
    /// whole clan), else page by page (GameConfig.PaginationLimit) until a short page.
    /// </summary>
    public void GetClanMembers(string clanId, ClanRequestType type, bool singlePage)
    {
        LoadMembers(clanId, type, singlePage ? GameConfig.ExtendedPaginationLimit : GameConfig.PaginationLimit, singlePage, new List<MemberEntry>());
    }

    private void LoadMembers(string clanId, ClanRequestType type, int limit, bool singlePage, List<MemberEntry> members)
    {
        NetworkManager.Instance.GetListMembers(clanId, members.Count, limit, (response, code) =>
        {
            var page = ParseList(response, json => ParseMember(json, false));
            members.AddRange(page);
            if (!singlePage && page.Count == limit)
            {
                LoadMembers(clanId, type, limit, false, members);
            }
            else if (type == ClanRequestType.OtherClan)
            {
                UIManagerCamp.Instance.clanInfoPanel.SetMembers(members);
            }
            else
            {
                _memberIds = new HashSet<int>(members.ConvertAll(member => member.id));
                Panel.SetMembers(members);
            }
        }, (response, code) => false);
    }

    /// <summary>The applications to the president's clan, shown among the members.</summary>
    public void GetProspects()
    {
        NetworkManager.Instance.GetListRequests(0, GameConfig.ExtendedPaginationLimit, (response, code) =>
        {
            foreach (var prospect in ParseList(response, json => ParseMember(json, true)))
            {
                Panel.AddMember(prospect);
            }
        }, (response, code) => false);
    }

    #endregion

    #region Membership

    /// <summary>
    /// Asks for the player's pending application and membership, then goes on: Check brings a
    /// membership that changed since (accepted, kicked) into the panels; CreateClan and
    /// SendNewRequest first offer to withdraw an application to another clan.
    /// </summary>
    public void CheckRequst(RequestType type)
    {
        NetworkManager.Instance.GetCurrentRequest((response, code) =>
        {
            var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            var pending = json.ContainsKey("clid") && json["clid"] != null ? json["clid"].ToString() : null;
            if (type == RequestType.Check && json.ContainsKey("memberOf"))
            {
                CheckMembership(json.Get<int>("memberOf"));
            }
            OnRequestChecked(type, pending);
        }, (response, code) =>
        {
            if (code != 404)
            {
                return false;
            }
            OnRequestChecked(type, null);
            return true;
        });
    }

    private void CheckMembership(int memberOf)
    {
        if (memberOf == PlayerProfile.Instance.inClan)
        {
            return;
        }
        if (memberOf < 0)
        {
            Panel.LeaveClanResult();
            return;
        }
        PlayerProfile.Instance.inClan = memberOf;
        playerClanInfo = null;
        Panel.UpdateClansPanel();
        GetClanInfo(memberOf.ToString(), ClanRequestType.PlayerClan);
        GetMessages(false);
    }

    private void OnRequestChecked(RequestType type, string pendingClanId)
    {
        Action next;
        if (type == RequestType.CreateClan)
        {
            next = UIManagerCamp.Instance.createClanPanel.Show;
        }
        else if (type == RequestType.SendNewRequest)
        {
            next = UIManagerCamp.Instance.clanInfoPanel.SendRequest;
        }
        else
        {
            return;
        }
        if (pendingClanId == null)
        {
            next();
            return;
        }
        UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/withdrawRequestText"), () =>
        {
            NetworkManager.Instance.WithdrawRequest((response, code) => false);
            next();
        }, null, ButtonsType.OkCancel);
    }

    /// <summary>Joining a clan: the player becomes its soldier.</summary>
    public void SetPlayerClanInfo(ClanInfo info)
    {
        info.rank = Ranks.Soldier;
        ApplyPlayerClan(info);
    }

    /// <summary>
    /// The player's clan from a reply. Without isExisting it is the clan just created (MakeNewClan):
    /// the player is its president and the description is the one sent.
    /// </summary>
    public ClanInfo SetPlayerClanInfo(JsonObject json, bool isExisting, string description)
    {
        var info = ParseClanInfo(json);
        if (!isExisting)
        {
            info.rank = Ranks.President;
            info.description = description;
            info.membCount = Math.Max(1, info.membCount);
        }
        ApplyPlayerClan(info);
        return info;
    }

    private void ApplyPlayerClan(ClanInfo info)
    {
        playerClanInfo = info;
        _playerClanTime = Now;
        PlayerProfile.Instance.inClan = info.clanId;
        alms.Clear();
        UIManagerCamp.Instance.UpdateClanInfo();
    }

    /// <summary>The player left (or lost) the clan: its data and chat go; a dissolved clan's ranking entry goes too.</summary>
    public void RemoveClanData(ClanEntry clanEntry)
    {
        if (clanEntry != null)
        {
            clans.RemoveAll(clan => clan.id == clanEntry.id);
        }
        playerClanInfo = null;
        alms.Clear();
        LeaveTime = Now;
        _chatGeneration++;
    }

    public void AcceptRequest(MemberEntry prospect)
    {
        NetworkManager.Instance.AcceptRequest(prospect.stringId, (response, code) =>
        {
            Panel.RemoveMember(prospect.id);
            _memberIds.Add(prospect.id);
            Panel.EnterMember(ClansHelper.CreateMember(prospect.id, prospect.name, Ranks.Soldier, prospect.honor));
            var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response);
            Panel.UpdateClanPopulation(json != null && json.ContainsKey("membCount") ? json.Get<int>("membCount") : playerClanInfo.membCount);
        }, (response, code) => OnMemberError(response, code, prospect, true));
    }

    public void DeclineRequest(MemberEntry prospect)
    {
        NetworkManager.Instance.DeclineRequest(prospect.stringId, (response, code) => Panel.RemoveMember(prospect.id),
            (response, code) => OnMemberError(response, code, prospect, true));
    }

    public void KickMember(MemberEntry member)
    {
        _memberIds.Remove(member.id);
        Panel.RemoveMember(member.id);
        Panel.RemoveNotMemberAlms(member.id);
        alms.RemoveAll(alm => alm.id == member.id);
        NetworkManager.Instance.KickMember(member.stringId, (response, code) => OnMemberError(response, code, member, false));
    }

    /// <summary>One rank up; promoting to President hands the presidency over, so the player becomes the rank below.</summary>
    public void PromoteMember(MemberEntry member)
    {
        if (member.rank == Ranks.President)
        {
            return;
        }
        var newRank = member.rank + 1;
        Panel.ChangeRank(member.id, newRank);
        if (newRank == Ranks.President)
        {
            Panel.ChangeRank(PlayerProfile.Instance.CharacterSysIdInt, Ranks.President - 1);
        }
        NetworkManager.Instance.ImpoveMember(member.stringId, (response, code) => OnMemberError(response, code, member, false));
    }

    public void DemoteMember(MemberEntry member)
    {
        if (member.rank == Ranks.Soldier || member.rank == Ranks.President)
        {
            return;
        }
        Panel.ChangeRank(member.id, member.rank - 1);
        NetworkManager.Instance.LowerMember(member.stringId, (response, code) => OnMemberError(response, code, member, false));
    }

    /// <summary>A refused member action shows its error and reloads the clan (members and prospects) as the server has it.</summary>
    private bool OnMemberError(string response, int code, MemberEntry member, bool isProspect)
    {
        if (code != 400)
        {
            return false;
        }
        var err = ReadError(response, code);
        UIManagerCamp.ShowAlert(ScriptLocalization.Get(err == ErrorTypes.Undefined ? "clan/actionFailed" : $"clan/{err}"));
        if (err == ErrorTypes.ClanDissolvedOrNotFound || err == ErrorTypes.WhichClan)
        {
            Panel.LeaveClanResult();
        }
        else if (isProspect && err != ErrorTypes.ClanIsFull)
        {
            Panel.RemoveMember(member.id);
        }
        else if (!isProspect && playerClanInfo != null)
        {
            Panel.SetClanInfo(playerClanInfo);
        }
        return true;
    }

    #endregion

    #region Chat

    /// <summary>
    /// Without loadOlder: reloads the chat (the last GameConfig.PaginationLimit messages, the open
    /// alms, the player's last alm time) and starts the long poll. With loadOlder: the page before
    /// the oldest message shown is put on top.
    /// </summary>
    public void GetMessages(bool loadOlder)
    {
        if (PlayerProfile.Instance.inClan < 0)
        {
            return;
        }
        if (loadOlder)
        {
            NetworkManager.Instance.GetListMessages(_oldestMessageTs, 0, GameConfig.PaginationLimit, (response, code) => AddHistory(response, false), (response, code) => false);
            return;
        }
        var generation = ++_chatGeneration;
        NetworkManager.Instance.AbortChatRequest();
        _oldestMessageTs = GameHelper.DateTimeToTimestamp(Now);
        var reloaded = false;
        NetworkManager.Instance.GetListMessages(_oldestMessageTs, 0, GameConfig.PaginationLimit, (response, code) => reloaded = AddHistory(response, true), (response, code) => false);
        NetworkManager.Instance.ListAlms(0, GameConfig.PaginationLimit, (response, code) =>
        {
            alms = ParseList(response, ParseMessage);
            alms.RemoveAll(alm => GetTimeForRequest(alm.time).Equals(TimeSpan.Zero) || alm.progress >= alm.goal);
            foreach (var alm in alms)
            {
                Panel.AddMessages(alm, true, !reloaded);
                reloaded = true;
            }
        }, (response, code) => false);
        NetworkManager.Instance.GetAlmStat((response, code) =>
        {
            var last = GameHelper.ParseDateTimeOrNull(SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response).Get<object>("lastAskTs"));
            if (last.HasValue && !GetTimeForRequest(last.Value).Equals(TimeSpan.Zero))
            {
                Panel.StartRequestCoroutine(last.Value);
            }
        }, (response, code) => false);
        NetworkManager.Instance.FetchMessagesSubscribe((response, code) => Poll(generation), (response, code) => false);
    }

    /// <summary>History comes newest first; each is inserted on top. Alms and gifts come through ListAlms instead.</summary>
    private bool AddHistory(string response, bool reload)
    {
        var added = false;
        foreach (var message in ParseList(response, ParseMessage))
        {
            _oldestMessageTs = Math.Min(_oldestMessageTs, GameHelper.DateTimeToTimestamp(message.time));
            if (message.systemType == SystemType.Alm || message.systemType == SystemType.GiveCards)
            {
                continue;
            }
            Panel.AddMessages(message, false, reload && !added);
            added = true;
        }
        return added;
    }

    private void Poll(int generation)
    {
        if (generation != _chatGeneration || PlayerProfile.Instance.inClan < 0 || Panel == null || !Panel.gameObject.activeSelf)
        {
            return;
        }
        NetworkManager.Instance.FetchMessagesLP((response, code) =>
        {
            if (generation != _chatGeneration || Panel == null)
            {
                return;
            }
            foreach (var message in ParseList(response, ParseMessage))
            {
                OnNewMessage(message);
            }
            Poll(generation);
        }, (response, code) => false);
    }

    /// <summary>A message from the long poll; the player's own messages and alms are already shown.</summary>
    private void OnNewMessage(ChatMessageEntry message)
    {
        var isMine = message.stringId == PlayerProfile.Instance.CharacterSysId;
        switch (message.systemType)
        {
            case SystemType.Message:
                if (isMine) return;
                break;
            case SystemType.Alm:
                if (isMine) return;
                alms.Add(message);
                break;
            case SystemType.GiveCards:
                Panel.UpdateAlm(message);
                return;
            case SystemType.Join:
                if (_memberIds.Add(message.id))
                {
                    Panel.EnterMember(ClansHelper.CreateMember(message.id, message.name, Ranks.Soldier, 0));
                }
                break;
            case SystemType.Leave:
            case SystemType.Kick:
                if (isMine)
                {
                    Panel.LeaveClanResult();
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/" + message.systemType));
                    return;
                }
                alms.RemoveAll(alm => alm.id == message.id);
                Panel.RemoveNotMemberAlms(message.id);
                if (_memberIds.Remove(message.id))
                {
                    Panel.RemoveMember(message.id);
                }
                break;
            case SystemType.ChangeRole:
                if (_memberIds.Contains(message.id))
                {
                    Panel.ChangeRank(message.id, message.newRank);
                }
                break;
        }
        Panel.AddMessages(message, true, false);
    }

    /// <summary>Sends a chat message (at most GameConfig.ChatMessageLimit characters) and shows it at once.</summary>
    public void SendChatMessage(string text)
    {
        text = text.Trim();
        if (text.Length == 0)
        {
            return;
        }
        if (text.Length > GameConfig.ChatMessageLimit)
        {
            text = text.Remove(GameConfig.ChatMessageLimit);
        }
        NetworkManager.Instance.PostMessage(new JsonObject { { "text", text } }.ToString(), (response, code) =>
        {
            if (code != 400)
            {
                return false;
            }
            var err = ReadError(response, code);
            UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{err}"), err == ErrorTypes.WhichClan ? Panel.LeaveClanResult : (Action)null);
            return true;
        });
        var entry = PlayerEntry(ChatMessageType.MyRegular, SystemType.Message);
        entry.bodyMessage = text;
        Panel.AddMessages(entry, true, false);
    }

    #endregion

    #region Alms

    /// <summary>
    /// Time left before the player may ask for cards again after an alm made at time
    /// (ClanAlmsConfigs.almsRestartTimeSecs); exactly TimeSpan.Zero once it is over.
    /// </summary>
    public TimeSpan GetTimeForRequest(DateTime time)
    {
        var left = time.AddSeconds(GameData.Instance.clanAlmsConfigsData.almsRestartTimeSecs).Subtract(Now);
        return left > TimeSpan.Zero ? left : TimeSpan.Zero;
    }

    /// <summary>
    /// Asks the clan for cards of cardId: the goal is the alms config's take count for the player's
    /// level and the card's quality. Refused while a previous alm is still running.
    /// </summary>
    public void MakeAlms(int cardId)
    {
        var running = alms.Find(alm => alm.type == ChatMessageType.MyAlm && !GetTimeForRequest(alm.time).Equals(TimeSpan.Zero));
        var card = CardsDataStorage.Instance.GetById(cardId);
        if (running != null || card == null)
        {
            return;
        }
        var entry = PlayerEntry(ChatMessageType.MyAlm, SystemType.Alm);
        entry.cardId = cardId;
        entry.goal = GameData.Instance.clanAlmsCardsConfigsData.GetCardCount(PlayerProfile.Instance.Level, card.quality, false);
        alms.Add(entry);
        NetworkManager.Instance.MakeAlms(cardId.ToString(), (response, code) =>
        {
            if (code != 400)
            {
                return false;
            }
            alms.Remove(entry);
            Panel.RemoveAlm(entry);
            Panel.StopRequestTimer(); // refused: the player may ask again
            UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{ReadError(response, code)}"));
            return true;
        });
        Panel.AddMessages(entry, true, false);
    }

    #endregion

    #region Parsing

    private ChatMessageEntry PlayerEntry(ChatMessageType type, SystemType systemType)
    {
        return new ChatMessageEntry
        {
            type = type,
            systemType = systemType,
            id = PlayerProfile.Instance.CharacterSysIdInt,
            stringId = PlayerProfile.Instance.CharacterSysId,
            name = PlayerProfile.Instance.characterInfo.name,
            rank = CurrentRank,
            time = Now
        };
    }

    private static ErrorTypes ReadError(string response, int code)
    {
        if (code != 400 && code != 404)
        {
            return ErrorTypes.Undefined;
        }
        try
        {
            return ClansHelper.GetErrorType(SimpleJson.SimpleJson.DeserializeObject<JsonObject>(response).Get<int>("code"));
        }
        catch
        {
            return ErrorTypes.Undefined;
        }
    }

    private static List<T> ParseList<T>(string response, Func<JsonObject, T> parse)
    {
        var list = new List<T>();
        var array = string.IsNullOrEmpty(response) ? null : SimpleJson.SimpleJson.DeserializeObject<JsonArray>(response);
        for (int i = 0; array != null && i < array.Count; i++)
        {
            list.Add(parse((JsonObject)array[i]));
        }
        return list;
    }

    private static Ranks ParseRank(JsonObject json, string key)
    {
        return GameHelper.ParseEnum(json.Get<string>(key) ?? string.Empty, Ranks.Soldier);
    }

    private static ClanEntry ParseClanEntry(JsonObject json)
    {
        return new ClanEntry { id = json.Get<string>("id"), name = json.Get<string>("name"), ico = json.Get<int>("ico"), honor = json.Get<int>("honor") };
    }

    private static ClanInfo ParseClanInfo(JsonObject json)
    {
        return new ClanInfo
        {
            clanId = json.Get<int>("clid"),
            stringClanId = json.Get<string>("clid"),
            name = json.Get<string>("name"),
            description = json.Get<string>("desc"),
            ico = json.Get<int>("ico"),
            ovhon = json.Get<int>("ovhon"),
            membCount = json.Get<int>("membCount"),
            isOpen = json.Get<bool>("isOpen"),
            minHonor = json.Get<int>("honmin"),
            rank = ParseRank(json, "rank"),
            isDissolved = json.Get<bool>("isDissolved")
        };
    }

    private static MemberEntry ParseMember(JsonObject json, bool isProspect)
    {
        var member = ClansHelper.CreateMember(json.Get<int>("cid"), json.Get<string>("name"), ParseRank(json, "rank"), json.Get<int>("honor"));
        member.isProspect = isProspect;
        return member;
    }

    private static ChatMessageEntry ParseMessage(JsonObject json)
    {
        var systemType = GameHelper.ParseEnum(json.Get<string>("type") ?? string.Empty, SystemType.Message);
        var stringId = json.Get<string>("cid");
        var isMine = stringId == PlayerProfile.Instance.CharacterSysId;
        var type = systemType == SystemType.Message ? (isMine ? ChatMessageType.MyRegular : ChatMessageType.Regular)
            : systemType == SystemType.Alm ? (isMine ? ChatMessageType.MyAlm : ChatMessageType.Alm) : ChatMessageType.System;
        return new ChatMessageEntry
        {
            type = type,
            systemType = systemType,
            id = json.Get<int>("cid"),
            stringId = stringId,
            name = json.Get<string>("name"),
            rank = ParseRank(json, "rank"),
            newRank = ParseRank(json, "newRank"),
            bodyMessage = json.Get<string>("text"),
            time = GameHelper.ParseDateTime(json.Get<double>("cat")),
            cardId = json.Get<int>("cardId"),
            goal = json.Get<int>("goal"),
            progress = json.Get<int>("progress"),
            isGave = json.Get<bool>("gave")
        };
    }

    #endregion
}
