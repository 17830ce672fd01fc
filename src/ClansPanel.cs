/*
 * Drives the clan screen. When shown, it asks the Clans singleton for the rating, and for a player
 * in a clan also for clan info and chat messages. It then fills three list views (clans, members,
 * chat) through public setters that either replace a list's data source or append to it between
 * BeginUpdate and EndUpdate. Membership is read from PlayerProfile.Instance.inClan, where a
 * non-negative value means the player is in a clan. UpdateClansPanel turns that value into the
 * visible tab, the rating panel height and the buttons, and leaving or dissolving sets it to -1
 * and reruns it. A coroutine held in _requestTimerTask counts down the player's card request, and
 * StartRequestCoroutine's guard keeps it to one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UI.Clans;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using SimpleJson;

public class ClansPanel : BasePanel
{
    [SerializeField] private TabsControl _tabsControl;

    [Header("Рейтинг кланов")]
    [SerializeField] private GameObject[] _tabsPanels;
    [SerializeField] private ClansListView _clansListView;
    [SerializeField] private MembersListView _membersListView;
    [SerializeField] private ChatListView _chatListView;
    [SerializeField] private InputField _searchClanName;
    [SerializeField] private GameObject _paperBackground;
    [SerializeField] private GameObject _tabs;
    [SerializeField] private GameObject _getDataLabel;
    [SerializeField] private GameObject _craeteButton;
    [SerializeField] private GameObject _resetButton;
    [SerializeField] private Button _findButton;
    [SerializeField] private RectTransform _raitingPanel;
    [SerializeField] private RectTransform _cup;
    /// <summary>
    /// Horizontal pixel gap between the end of the clan name and the cup; SetClanInfo uses it
    /// together with CharWidth.
    /// </summary>
    public static readonly int CupWidth = 40;
    /// <summary>
    /// Estimated width of one name character in pixels. The cup's x is the name's x, plus the name
    /// length times this value, plus CupWidth.
    /// </summary>
    public static readonly int CharWidth = 20;

    [Space]
    [Header("Информация по клану")]
    [SerializeField] private TMP_Text _nameText;
    [SerializeField] private TMP_Text _ovHonor;
    [SerializeField] private TMP_Text _population;
    [SerializeField] private TMP_Text _typeText;
    [SerializeField] private TMP_Text _minHonor;
    [SerializeField] private TMP_Text _description;
    [SerializeField] private GameObject _presidentPanel;
    [SerializeField] private GameObject _soldierPanel;
    [SerializeField] private Image _blazonImage;
    [SerializeField] private GameObject _clanDissolvedText;

    [Space]
    [Header("Информация по чатам")]
    [SerializeField] private TMP_Text _timerLabel;
    [SerializeField] private Button _requestButton;
    [SerializeField] private ListView _requestCardsList;
    [SerializeField] private InputField _messageInputField;
    [SerializeField] private ScrollRect _chatScrollRect;
    [SerializeField] private Button _sendButton;

    /// <summary>
    /// Index into _tabsPanels of the visible tab. UpdateClansPanel resets it to 2 for a player in a
    /// clan and to 0 otherwise.
    /// </summary>
    private int _lastOpenedTab;

    /// <summary>
    /// Set from the clan rank; it decides whether the president panel or the soldier panel is
    /// shown.
    /// </summary>
    private bool _isPresident;

    /// <summary>
    /// Non-null while the card request countdown runs. StartRequestCoroutine and CheckAlm check it
    /// so a second countdown is never started.
    /// </summary>
    private Coroutine _requestTimerTask;
    /// <summary>
    /// Handle of the delay that re-enables the find button, kept so ResetSearch can stop it.
    /// </summary>
    private Coroutine _disableSearchCoroutine;

    private bool _clanIsDissolved;
    private List<MemberEntry> _prospects;
    /// <summary>
    /// Cards listed by RequestCards, in the same order as the names in _requestCardsList, so a
    /// selected index maps back to its card.
    /// </summary>
    private List<Card> _requestCards;

    /// <summary>
    /// Resets the panel to its default state, then asks Clans for the rating. For a player in a
    /// clan it also asks for the clan info and messages and checks the request timer. The find
    /// button starts disabled because the search field is emptied here.
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();

        Clans.Instance.CheckRequst(RequestType.Check);
        
        _requestButton.gameObject.SetActive(true);
        _getDataLabel.SetActive(true);

        var inClan = UpdateClansPanel();

        _raitingPanel.sizeDelta = new Vector2(_raitingPanel.sizeDelta.x, inClan ? GameConfig.InClanHeight : GameConfig.NoClanHeight);

        _craeteButton.SetActive(!inClan);
        _resetButton.SetActive(false);
        _searchClanName.text = string.Empty;
        _findButton.interactable = false;
        _sendButton.interactable = true;

        Clans.Instance.GetClansRaiting();

        if (inClan)
        {
            Clans.Instance.GetClanInfo(PlayerProfile.Instance.inClan.ToString(), ClanRequestType.PlayerClan);
            Clans.Instance.GetMessages(false);
            // AddMessages also calls CheckAlm, so a request message that is added to the chat
            // later still starts the timer.
            CheckAlm();
        }
    }

    /// <summary>
    /// Aborts any pending chat request, hides the card picker and stops the countdown. The request
    /// button and timer label are left as they are, and CheckAlm in OnShow can restart the
    /// countdown from the chat list.
    /// </summary>
    protected override void OnHide()
    {
        base.OnHide();
        NetworkManager.Instance.AbortChatRequest();
        _requestCardsList.gameObject.SetActive(false);

        if (_requestTimerTask != null)
        {
            StopCoroutine(_requestTimerTask);
            _requestTimerTask = null;
        }
    }

    /// <summary>
    /// Shows only the panel at tabIndex. Index 2 also scrolls the chat to its bottom (normalized
    /// position 0), and index 1 asks Clans to refresh the clan info.
    /// </summary>
    public void OnTabSelected(int tabIndex)
    {
        for (var i = 0; i < _tabsPanels.Length; i++)
        {
            _tabsPanels[i].SetActive(i == tabIndex);
        }

        _lastOpenedTab = tabIndex;

        if (tabIndex == 2)
        {
            _chatScrollRect.verticalNormalizedPosition = 0f;
        }
        
        if (tabIndex == 1)
        {
            Clans.Instance.UpdateClanInfo();
        }
    }

    /// <summary>
    /// Applies membership to the layout. A player in a clan gets tab 2 with the tabs visible; a
    /// player outside a clan gets tab 0 on the paper background with the create button. Returns the
    /// membership flag so callers can reuse the check.
    /// </summary>
    public bool UpdateClansPanel()
    {
        var inClan = PlayerProfile.Instance.inClan >= 0;
        _lastOpenedTab = inClan ? 2 : 0;

        for (var i = 0; i < _tabsPanels.Length; i++)
        {
            _tabsPanels[i].SetActive(false);
        }
        _tabsPanels[_lastOpenedTab].SetActive(true);

        _tabsControl.UpdateTabs(_lastOpenedTab);

        _raitingPanel.sizeDelta = new Vector2(_raitingPanel.sizeDelta.x, inClan ? GameConfig.InClanHeight : GameConfig.NoClanHeight);

        _craeteButton.SetActive(!inClan);

        _tabs.SetActive(inClan);
        _paperBackground.SetActive(!inClan);

        return inClan;
    }

    /// <summary>
    /// Looks in the chat for a MyAlm message whose stringId equals the player's CharacterSysId.
    /// When one exists and no countdown is running, it starts a countdown from that message's time.
    /// </summary>
    public void CheckAlm()
    {
        var almNotif = _chatListView.DataSource.Find(entry => entry.type == ChatMessageType.MyAlm && entry.stringId.Equals(PlayerProfile.Instance.CharacterSysId));

        if (almNotif != null && _requestTimerTask == null)
        {
            StartRequestCoroutine(almNotif.time);
        }
    }

    /// <summary>
    /// Builds a one-item rating entry from the clan info and fills the info tab. It appends the
    /// entry to the rating list when asked, then redoes the layout and reloads messages.
    /// CreateClanPanel calls this with addToRaiting true after a new clan is made.
    /// </summary>
    public void SetAndUpdateClanInfo(ClanInfo clanInfo, bool addToRaiting)
    {
        var clans = new List<ClanEntry>();

        var newClan = new ClanEntry
        {
            id = clanInfo.clanId.ToString(),
            name = clanInfo.name,
            ico = clanInfo.ico,
            honor = clanInfo.ovhon,
        };

        clans.Add(newClan);

        SetClanInfo(clanInfo);

        if (addToRaiting)
        {
            SetClansRaiting(clans, true);
        }

        UpdateClansPanel();

        Clans.Instance.GetMessages(false);
    }

    public void SetClanInfo(ClanInfo clanInfo)
    {
        _nameText.text = clanInfo.name;
        // Places the cup just after the name by estimating the name's width. For example, with the
        // name at x 0, a 6-letter name puts the cup at 0 + 6*20 + 40 = 160.
        var cupPos = _nameText.GetComponent<RectTransform>().localPosition.x + _nameText.text.Length * CharWidth + CupWidth;

        _cup.localPosition = new Vector3(cupPos, _cup.localPosition.y, _cup.localPosition.z);

        _description.text = clanInfo.description;

        // The stored icon number is one above the sprite index, because CreateClanPanel sends its
        // zero-based index plus one.
        _blazonImage.sprite = SpritesConfig.Instance.GetBlazonIcon(clanInfo.ico - 1);
        _ovHonor.text = clanInfo.ovhon.ToString();
        _population.text = string.Format("{0}/{1}", clanInfo.membCount, GameConfig.MaxClanPopulation);
        _typeText.text = clanInfo.isOpen ? ScriptLocalization.Get("clan/openText") : ScriptLocalization.Get("clan/closeText");
        _minHonor.text = clanInfo.minHonor.ToString();

        _isPresident = clanInfo.rank == Ranks.President;
        _presidentPanel.SetActive(_isPresident);
        _soldierPanel.SetActive(!_isPresident);

        // Members are always reloaded here; prospects are reloaded only for a president.
        Clans.Instance.GetClanMembers(clanInfo.clanId.ToString(), ClanRequestType.PlayerClan, false);

        if(_isPresident)
        {
            Clans.Instance.GetProspects();
        }
    }

    /// <summary>
    /// Null data only hides the loading label. With isUpdate, scroll momentum is halted and the
    /// entries are appended between BeginUpdate and EndUpdate, so the view refreshes once.
    /// Otherwise the whole source is replaced.
    /// </summary>
    public void SetClansRaiting(List<ClanEntry> data, bool isUpdate)
    {
        _getDataLabel.gameObject.SetActive(false);

        if (data == null)
        {
            return;
        }

        if (isUpdate)
        {
            _clansListView.ScrollRect.StopMovement();
            _clansListView.DataSource.BeginUpdate();
            foreach (var entry in data)
            {
                _clansListView.DataSource.Add(entry);
            }
            _clansListView.DataSource.EndUpdate();
        }
        else
        {
            _clansListView.DataSource = data.ToObservableList();
        }
    }

    /// <summary>
    /// Three outcomes. Null data (the name was rejected) clears and resets the search and shows an
    /// alert. An empty list restores the cached Clans.Instance.clans and shows the not-found alert.
    /// Any other list replaces the shown clans.
    /// </summary>
    public void SetFindClans(List<ClanEntry> data)
    {
        _getDataLabel.gameObject.SetActive(false);

        if (data == null)
        {
            _searchClanName.text = string.Empty;
            ResetSearch();
            UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/nameNotCorrect"), null);
            return;
        }
        if (data.Count == 0)
        {
            _clansListView.DataSource = Clans.Instance.clans.ToObservableList();
            UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/clanNotFoundText"), null);
            return;
        }


        _clansListView.DataSource = data.ToObservableList();
    }

    /// <summary>
    /// For a dissolved clan the president panel stays hidden even for the president, while the
    /// soldier panel depends only on rank. The list is sorted after it is replaced.
    /// </summary>
    public void SetMembers(List<MemberEntry> data)
    {
        _getDataLabel.gameObject.SetActive(false);
        _clanDissolvedText.SetActive(Clans.Instance.playerClanInfo.isDissolved);

        _presidentPanel.SetActive(!Clans.Instance.playerClanInfo.isDissolved && _isPresident);
        _soldierPanel.SetActive(!_isPresident);

        if (data == null)
        {
            return;
        }

        _membersListView.DataSource = data.ToObservableList();

        _membersListView.DataSource.Sort();
    }

    /// <summary>
    /// Null members are ignored. The new member is appended in one update and the list is then
    /// resorted.
    /// </summary>
    public void AddMember(MemberEntry member)
    {
        if (member == null)
        {
            return;
        }

        _membersListView.ScrollRect.StopMovement();
        _membersListView.DataSource.BeginUpdate();
        _membersListView.DataSource.Add(member);
        _membersListView.DataSource.EndUpdate();
        _membersListView.DataSource.Sort();
    }

    /// <summary>
    /// Disables the find button for GameConfig.MinSearchTime seconds of scaled game time, so
    /// searches cannot be repeated faster than that.
    /// </summary>
    public void SearchClan()
    {
        _getDataLabel.gameObject.SetActive(true);
        Clans.Instance.SearchClans(_searchClanName.text);

        _findButton.interactable = false;
        _disableSearchCoroutine = StartCoroutine(EnableSearchButton());
    }

    private IEnumerator EnableSearchButton()
    {
        yield return new WaitForSeconds(GameConfig.MinSearchTime);
        _findButton.interactable = true;
    }

    /// <summary>
    /// The level check is done locally. At or above GameConfig.MinClanLevel, the request goes to
    /// Clans as a CreateClan check.
    /// </summary>
    public void CreateClan(CreateClanPanel createClanPanel)
    {
        if (PlayerProfile.Instance.Level < GameConfig.MinClanLevel)
        {
            UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/clanMinLevel"), null);
        }
        else
        {
            Clans.Instance.CheckRequst(RequestType.CreateClan);
        }
    }

    public void ModifyClan()
    {
        UIManagerCamp.Instance.modifyClanPanel.Show(Clans.Instance.playerClanInfo);
    }

    /// <summary>
    /// Copies the new settings into Clans.Instance.playerClanInfo and the labels. Making the clan
    /// open drops every member flagged isProspect from the list.
    /// </summary>
    public void UpdateClan(bool isOpen, int minHonor)
    {
        Clans.Instance.playerClanInfo.isOpen = isOpen;
        Clans.Instance.playerClanInfo.minHonor = minHonor;
        _typeText.text = isOpen ? ScriptLocalization.Get("clan/openText") : ScriptLocalization.Get("clan/closeText");
        _minHonor.text = minHonor.ToString();

        if (isOpen)
        {
            _membersListView.DataSource.RemoveAll(member => member.isProspect);
        }
    }
    
    /// <summary>
    /// Asks for confirmation first. On OK, the pending chat request is aborted and the leave call
    /// is made, and a successful response goes to LeaveClanResult.
    /// </summary>
    public void LeaveClan()
    {
        UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/areYouShure"), () =>
        {
            NetworkManager.Instance.AbortChatRequest();

            NetworkManager.Instance.LeaveClan((response, code) => 
            {
                LeaveClanResult();
                return;
            },
            (response, code) =>
            {
                // Returns true only for a 400 response whose code it handles; any other status or
                // code returns false. NoError and UnknownClan are treated as having left the clan.
                // SetNewClanLeader shows the clan/stayOtherPresident alert.
                if (code != 400)
                {
                    return false;
                }

                var result = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);

                var err = result.Get<int>("code");
                var serverCode = ClansHelper.GetErrorType(err);

                if (serverCode == ErrorTypes.NoError)
                {
                    LeaveClanResult();
                }
                else if (serverCode == ErrorTypes.UnknownClan)
                {
                    LeaveClanResult();
                }
                else if (serverCode == ErrorTypes.SetNewClanLeader)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/stayOtherPresident"));
                }
                else
                {
                    return false;
                }

                return true;
            });
        }, null, ButtonsType.OkCancel);
    }

    /// <summary>
    /// Resets local state to having no clan: inClan becomes -1, the tab becomes 0, and the clan
    /// data is cleared with no rating entry. UpdateClansPanel then shows tab 0 and the create
    /// button.
    /// </summary>
    public void LeaveClanResult()
    {
        PlayerProfile.Instance.inClan = -1;
        _lastOpenedTab = 0;
        ClearClanData(null);
        UIManagerCamp.Instance.UpdateClanInfo();
        UpdateClansPanel();
    }

    /// <summary>
    /// Passes the entry to Clans.RemoveClanData (null when leaving), empties the chat and member
    /// lists, and stops the countdown.
    /// </summary>
    public void ClearClanData(ClanEntry clanEntry)
    {
        Clans.Instance.RemoveClanData(clanEntry);
        _chatListView.DataSource.Clear();
        _membersListView.DataSource.Clear();
        StopRequestTimer();
    }

    /// <summary>Stops the help request's timer and frees the request button.</summary>
    public void StopRequestTimer()
    {
        _requestButton.interactable = true;
        _timerLabel.gameObject.SetActive(false);
        if (_requestTimerTask != null)
        {
            StopCoroutine(_requestTimerTask);
            _requestTimerTask = null;
        }
    }

    /// <summary>
    /// A vertical position of 0 is the bottom of a Unity ScrollRect. At the bottom, Clans is asked
    /// for more rating entries and the loading label is shown.
    /// </summary>
    public void OnScrollClansRectValueChanged(Vector2 vec)
    {
        if (vec.y > 0)
        {
            return;
        }
        _getDataLabel.gameObject.SetActive(true);
        Clans.Instance.UpdateClansRaiting();
    }

    public void OnScrollAlmsRectValueChanged(Vector2 vec)
    {
    }

    /// <summary>
    /// Stores the count in playerClanInfo, shows it as count/max, and resorts the members.
    /// </summary>
    public void UpdateClanPopulation(int newMembCount)
    {
        Clans.Instance.playerClanInfo.membCount = newMembCount;
        _population.text = string.Format("{0}/{1}", Clans.Instance.playerClanInfo.membCount, GameConfig.MaxClanPopulation);

        _membersListView.DataSource.Sort();
    }

    /// <summary>
    /// Prospects are not counted, so only removing a real member lowers the population. The prefix
    /// decrement stores the new count before it is shown, so 8 becomes 7.
    /// </summary>
    public void RemoveMember(int id)
    {
        var member = _membersListView.DataSource.Find(memb => memb.id == id);
        _membersListView.Remove(member);
        if(!member.isProspect)
        {
            _population.text = string.Format("{0}/{1}", --Clans.Instance.playerClanInfo.membCount, GameConfig.MaxClanPopulation);
        }
    }

    /// <summary>
    /// The prefix increment stores the new count before it is shown, so 7 becomes 8.
    /// </summary>
    public void EnterMember(MemberEntry newMember)
    {
        _membersListView.DataSource.Add(newMember);
        _population.text = string.Format("{0}/{1}", ++Clans.Instance.playerClanInfo.membCount, GameConfig.MaxClanPopulation);
    }

    /// <summary>
    /// A reload clears the chat first. New messages go to the end, and the view animates to the
    /// bottom over 0.2 s; older messages are inserted at the top. CheckAlm then starts the
    /// countdown if the player's own request is now listed.
    /// </summary>
    public void AddMessages(ChatMessageEntry messageEntry, bool isNewMessage, bool isReloadChat)
    {
        if(isReloadChat)
        {
            _chatListView.Clear();
        }
        _getDataLabel.gameObject.SetActive(false);

        _chatListView.ScrollRect.StopMovement();
        _chatListView.DataSource.BeginUpdate();

        if (isNewMessage)
        {
            _chatListView.DataSource.Add(messageEntry);
        }
        else
        {
            _chatListView.DataSource.Insert(0, messageEntry);
        }
        
        _chatListView.DataSource.EndUpdate();

        if (isNewMessage)
        {
            _chatScrollRect.DOVerticalNormalizedPos(0f, 0.2f);
        }

        CheckAlm();
    }

    /// <summary>
    /// Finds the listed request with the same id and adds the given progress. Reaching the goal
    /// removes the request: progress 3 plus 2, with a goal of 5, reaches 5 and is removed.
    /// Otherwise the items are redrawn to show the new progress.
    /// </summary>
    public void UpdateAlm(ChatMessageEntry giveCard)
    {
        var alm = _chatListView.DataSource.Find(message => message.systemType == SystemType.Alm && giveCard.id == message.id);

        if (alm != null)
        {
            alm.progress += giveCard.progress;

            if (alm.progress >= alm.goal)
            {
                RemoveAlm(alm);
            }
            else
            {
                _chatListView.UpdateItems();
            }
        }
    }

    public void DisabeleGetData()
    {
        _getDataLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes the request from both Clans.Instance.alms and the chat list so the two stay in step.
    /// </summary>
    public void RemoveAlm(ChatMessageEntry alm)
    {
        Clans.Instance.alms.Remove(alm);
        _chatListView.Remove(alm);
    }

    /// <summary>
    /// The request button: lists by name the player's cards the alms config lets the player ask
    /// for at this level; the one picked in the list is asked for (OnRequestCardSelected).
    /// </summary>
    public void RequestCards()
    {
        // Keeps only cards whose quality the alms config allows at the player's level, meaning a
        // count above zero.
        _requestCards = MasterCard.Instance.collection.FindAll(card => GameData.Instance.clanAlmsCardsConfigsData.GetCardCount(PlayerProfile.Instance.Level, card.data.quality, false) > 0);
        _requestCardsList.DataSource = _requestCards.ConvertAll(card => ScriptLocalization.Get(card.data.name)).ToObservableList();
        _requestCardsList.gameObject.SetActive(true);
    }

    /// <summary>
    /// The card list's selection: asks the clan for the picked card.
    /// </summary>
    public void OnRequestCardSelected(int index, string cardName)
    {
        _requestCardsList.gameObject.SetActive(false);
        Clans.Instance.MakeAlms(_requestCards[index].GetId());
    }

    /// <summary>
    /// Returns at once if a countdown is already running. Otherwise it locks the request button and
    /// shows the timer label until the countdown ends.
    /// </summary>
    public void StartRequestCoroutine(DateTime createTime)
    {
        if(_requestTimerTask != null)
        {
            return;
        }
        _requestButton.interactable = false;
        _timerLabel.gameObject.SetActive(true);
        _requestTimerTask = StartCoroutine(UpdateRequestTimer(createTime));
    }

    /// <summary>
    /// Once per real-time second, regardless of Time.timeScale, shows the time left from
    /// Clans.GetTimeForRequest. The loop ends only when that value equals TimeSpan.Zero. Then the
    /// button is freed, and every request whose own time is also zero is purged from Clans.alms and
    /// the chat. The handle is cleared last so a later request can start a new countdown.
    /// </summary>
    private IEnumerator UpdateRequestTimer(DateTime createTime)
    {
        while(true)
        {
            var time = Clans.Instance.GetTimeForRequest(createTime);
            if (time.Equals(TimeSpan.Zero))
            {
                _requestButton.interactable = true;
                _timerLabel.gameObject.SetActive(false);
                Clans.Instance.alms.RemoveAll(alm => Clans.Instance.GetTimeForRequest(alm.time).Equals(TimeSpan.Zero));
                _chatListView.DataSource.RemoveAll(message => message.systemType == SystemType.Alm && Clans.Instance.GetTimeForRequest(message.time).Equals(TimeSpan.Zero));
                _requestTimerTask = null;
                break;
            }

            _timerLabel.text = string.Format("{0} {1}", ScriptLocalization.Get("clan/askCardsText"), GameHelper.TimeSpanToString(time, " "));

            yield return new WaitForSecondsRealtime(1f);
        }
    }

    /// <summary>
    /// Promoting someone to president first lowers the current president's rank by one enum step,
    /// so the two do not both hold President. If the changed member is the player, the player's
    /// stored rank and panels follow. The list is then resorted by the new ranks.
    /// </summary>
    public void ChangeRank(int id, Ranks newRank)
    {
        if(newRank == Ranks.President)
        {
            var oldValue = _membersListView.DataSource.Find(member => member.rank == Ranks.President);
            oldValue.rank--;
        }
        _membersListView.DataSource.Find(member => member.id == id).rank = newRank;

        // Member ids are compared with the player's CharacterSysId as strings.
        if (PlayerProfile.Instance.CharacterSysId.Equals(id.ToString()))
        {
            Clans.Instance.playerClanInfo.rank = newRank;
            _isPresident = Clans.Instance.CurrentRank == Ranks.President;
            _presidentPanel.SetActive(_isPresident);
            _soldierPanel.SetActive(!_isPresident);
        }

        _membersListView.DataSource.Sort();
    }
    
    /// <summary>
    /// Restores the full cached clan list and empties the search field. The create button comes
    /// back only for a player who is not in a clan.
    /// </summary>
    private void ResetSearch()
    {
        _resetButton.SetActive(false);
        _craeteButton.SetActive(PlayerProfile.Instance.inClan < 0);

        if (_disableSearchCoroutine != null)
        {
            StopCoroutine(_disableSearchCoroutine);
        }

        _searchClanName.text = string.Empty;
        _clansListView.DataSource = Clans.Instance.clans.ToObservableList();
    }

    /// <summary>
    /// Empty text is ignored. After sending, the field is cleared and the send button is disabled
    /// for GameConfig.SendMessageRefreshTime real-time seconds, which also blocks the Enter
    /// shortcut in Update.
    /// </summary>
    public void SendChatMessage()
    {
        if (string.IsNullOrEmpty(_messageInputField.text))
        {
            return;
        }
        Clans.Instance.SendChatMessage(_messageInputField.text);
        _messageInputField.text = string.Empty;
        _sendButton.interactable = false;
        StartCoroutine(EnableSendButton());
    }

    private IEnumerator EnableSendButton()
    {
        yield return new WaitForSecondsRealtime(GameConfig.SendMessageRefreshTime);
        _sendButton.interactable = true;
    }

    public void Update()
    {
        if (_messageInputField.text.Length > 0)
        {
            // Enter sends the message only when the input is not empty and the send button is not
            // throttled.
            if (Input.GetKeyDown(KeyCode.Return) && _sendButton.interactable)
            {
                SendChatMessage();
            }
        }
    }
    
    /// <summary>
    /// Removes both kinds of request message, the player's own and those of others, whose id equals
    /// id.
    /// </summary>
    public void RemoveNotMemberAlms(int id)
    {
        _chatListView.DataSource.RemoveAll(message => (message.type == ChatMessageType.Alm || message.type == ChatMessageType.MyAlm) && message.id == id);
    }

    /// <summary>
    /// Only a clan with at most one member can be dissolved; with more members, the
    /// clan/stayOtherPresident alert is shown instead.
    /// </summary>
    public void DissolveClan()
    {
        if(Clans.Instance.playerClanInfo.membCount > 1)
        {
            UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/stayOtherPresident"));
        }
        else
        {
            var areYouShure = string.Format(ScriptLocalization.Get("clan/areYouShureDissolve"), Clans.Instance.ClanName);
            UIManagerCamp.ShowAlert(areYouShure, () =>
            {
                NetworkManager.Instance.AbortChatRequest();

                // On success the clan is removed from the rating list and local state is reset as
                // in LeaveClanResult, except that ClearClanData receives the clan's rating entry.
                NetworkManager.Instance.DissolveClan((response, code) =>
                {
                    var clanEntry = _clansListView.DataSource.Find(clan => clan.id == Clans.Instance.playerClanInfo.clanId.ToString());
                    _clansListView.Remove(clanEntry);
                    ClearClanData(clanEntry);
                    PlayerProfile.Instance.inClan = -1;
                    UIManagerCamp.Instance.UpdateClanInfo();
                    _lastOpenedTab = 0;
                    UpdateClansPanel();
                    return;
                },
                (response, code) =>
               {
                   // Same contract as in LeaveClan: true only for a handled 400. NoError and
                   // ClanDissolvedOrNotFound count as the clan being gone. NotMatureEnough shows
                   // the alert keyed by the enum's name, such as clan/NotMatureEnough.
                   if (code != 400)
                   {
                       return false;
                   }

                   var result = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);

                   var err = result.Get<int>("code");
                   var serverCode = ClansHelper.GetErrorType(err);

                   if (serverCode == ErrorTypes.NoError)
                   {
                       LeaveClanResult();
                   }
                   else if (serverCode == ErrorTypes.ClanDissolvedOrNotFound)
                   {
                       LeaveClanResult();
                   }
                   else if(serverCode == ErrorTypes.NotMatureEnough)
                   {
                       UIManagerCamp.ShowAlert(ScriptLocalization.Get(string.Format("clan/{0}", serverCode)));
                   }
                   else
                   {
                       return false;
                   }
                   

                   return true;
               });
            }, null, ButtonsType.OkCancel);
        }
    }

    /// <summary>
    /// Truncates the text to GameConfig.ClanNameLimit. An empty value disables find and resets the
    /// search to the full list. Any text enables find and swaps the create button for the reset
    /// button.
    /// </summary>
    public void OnValueSearchChanged(string value)
    {
        if(value.Length > GameConfig.ClanNameLimit)
        {
            _searchClanName.text = value.Remove(GameConfig.ClanNameLimit);
        }

        _findButton.interactable = !string.IsNullOrEmpty(value);
        if (string.IsNullOrEmpty(value))
        {
            ResetSearch();
        }
        else
        {
            _resetButton.SetActive(true);
            _craeteButton.SetActive(false);
        }
    }

    /// <summary>
    /// Remove(limit) keeps the first limit characters, so an over-long paste is cut to
    /// GameConfig.ChatMessageLimit.
    /// </summary>
    public void OnValueChatChaged(string value)
    {
        if (value.Length > GameConfig.ChatMessageLimit)
        {
            _messageInputField.text = value.Remove(GameConfig.ChatMessageLimit);
        }
    }
}
