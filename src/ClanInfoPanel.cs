/*
 * Shows another clan's details and member list, and lets a player who has no clan join it or apply
 * to it. Show reuses the cached ClanInfo only when it is for the same clan and younger than
 * GameConfig.ClanRefreshTime; otherwise it clears the list, shows the loading label and asks Clans
 * for fresh info. SetClanInfo stores that info with the server time, fills the header and, unless
 * the clan is dissolved, asks for the members, which SetMembers puts in the list. Join checks
 * level and the rejoin wait before asking Clans to start a request; SendRequest joins an open clan
 * or applies to a closed one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UI.Clans;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClanInfoPanel : BasePanel
{
    [SerializeField] private MembersListView _membersListView;
    [SerializeField] private Image _blazonImage;
    [SerializeField] private TMP_Text _clanName;
    [SerializeField] private TMP_Text _description;
    [SerializeField] private TMP_Text _population;
    [SerializeField] private TMP_Text _ovHonor;
    [SerializeField] private TMP_Text _minHonor;
    [SerializeField] private TMP_Text _typeText;
    [SerializeField] private TMP_Text _buttonText;
    /// <summary>
    /// Shown while data loads; SetClanInfo also reuses it for the dissolved-clan message.
    /// </summary>
    [SerializeField] private TMP_Text _getDataLabel;
    [SerializeField] private Button _joinButton;
    [SerializeField] private Transform _cup;

    private ClanInfo _clanInfo;
    /// <summary>
    /// Server time at which _clanInfo was last set; Show compares its age with ClanRefreshTime to
    /// decide whether to fetch again.
    /// </summary>
    private DateTime _clanInfoTime;
    /// <summary>
    /// Seconds the join button stays locked after Join.
    /// </summary>
    private readonly float JoinWait = 1.0f;

    public void Show(string clanId)
    {
        Show();
        bool clanTimeValid = ServerTime.Instance.Now().Subtract(_clanInfoTime) < GameConfig.ClanRefreshTime;
        // A new fetch starts when nothing is cached, the clan id differs, or the data is stale;
        // until new info arrives, the cached info still drives the button below.
        if (_clanInfo == null || !clanId.Equals(_clanInfo.clanId.ToString()) || !clanTimeValid)
        {
            _getDataLabel.gameObject.SetActive(true);
            _membersListView.DataSource.Clear();
            Clans.Instance.GetClanInfo(clanId, ClanRequestType.OtherClan);
        }
        if (_clanInfo != null)
        {
            // The join rule used throughout: honor at least the clan minimum and population below
            // the cap, so a clan with 40 of a maximum 40 members disables the button.
            _joinButton.interactable = PlayerProfile.Instance.honor >= _clanInfo.minHonor && _clanInfo.membCount < GameConfig.MaxClanPopulation;
        }
        // The button is shown only while inClan is negative.
        _joinButton.gameObject.SetActive(PlayerProfile.Instance.inClan < 0);
        // A player who has no clan is taken out of a cached member list that still holds their own
        // entry, such as the one SendRequest adds after a successful join.
        var playerMember = _membersListView.DataSource.Find(member => member.stringId.Equals(PlayerProfile.Instance.CharacterSysId));
        if (PlayerProfile.Instance.inClan < 0 && playerMember != null)
        {
            _membersListView.Remove(playerMember);
        }
    }

    public void SetClanInfo(ClanInfo clanInfo)
    {
        // The time is stamped first, so the cache age in Show counts from when the info was
        // received.
        _clanInfoTime = ServerTime.Instance.Now();
        _clanInfo = clanInfo;
        _clanName.text = _clanInfo.name;

        // The cup is placed after the name by an estimated text width: name x 10, 8 characters,
        // CharWidth 20 and CupWidth 30 give x = 10 + 160 + 30 = 200.
        var nameX = _clanName.GetComponent<RectTransform>().localPosition.x
                    + _clanName.text.Length * ClansPanel.CharWidth + ClansPanel.CupWidth;
        _cup.localPosition = new Vector3(nameX, _cup.localPosition.y, _cup.localPosition.z);

        _description.text = _clanInfo.description;
        _ovHonor.text = _clanInfo.ovhon.ToString();
        // ico is passed one lower, so ico 1 selects blazon index 0.
        _blazonImage.sprite = SpritesConfig.Instance.GetBlazonIcon(_clanInfo.ico - 1);
        _population.text = string.Format("{0}/{1}",
            _clanInfo.membCount.ToString(), GameConfig.MaxClanPopulation);
        // Open clans offer a direct join and closed ones an application; SendRequest branches on
        // the same isOpen flag.
        _typeText.text = ScriptLocalization.Get(_clanInfo.isOpen ? "clan/openText" : "clan/closeText");
        _minHonor.text = _clanInfo.minHonor.ToString();
        _buttonText.text = ScriptLocalization.Get(_clanInfo.isOpen ? "clan/joinText" : "clan/applyRequestText");
        _joinButton.interactable =
            PlayerProfile.Instance.honor >= _clanInfo.minHonor && _clanInfo.membCount < GameConfig.MaxClanPopulation;
        // A dissolved clan gets no member request, so the loading label stays visible and shows
        // the dissolved message instead of a list.
        if (_clanInfo.isDissolved)
            _getDataLabel.text = ScriptLocalization.Get("clan/isDissolvedClan");
        else
            Clans.Instance.GetClanMembers(_clanInfo.stringClanId, ClanRequestType.OtherClan, true);
    }

    public void SetMembers(List<MemberEntry> data)
    {
        _getDataLabel.gameObject.SetActive(false);
        // Replaces the list's data source outright, dropping any entries added to the previous
        // one.
        _membersListView.DataSource = data.ToObservableList(true);
    }

    public void Join()
    {
        // The level is checked locally, before any request is made.
        if (PlayerProfile.Instance.Level < GameConfig.MinClanLevel)
        {
            UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/clanMinLevel"), null, null, ButtonsType.Ok);
            return;
        }
        // Within ClanRefreshTime of leaving a clan, joining an open clan is refused here, but
        // applying to a closed one still goes ahead.
        if (ServerTime.Instance.Now().Subtract(Clans.Instance.LeaveTime) < GameConfig.ClanRefreshTime)
        {
            if (_clanInfo.isOpen)
            { 
                UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/speedJoin"), null, null, ButtonsType.Ok);
                return;
            }
        }
        // The button is locked and ActiveJoinButton unlocks it after JoinWait, so repeated taps
        // within that second start no further requests.
        _joinButton.interactable = false;
        StartCoroutine(ActiveJoinButton());
        Clans.Instance.CheckRequst(RequestType.SendNewRequest);
    }

    private IEnumerator ActiveJoinButton()
    {
        yield return new WaitForSeconds(JoinWait);
        // Unlocking reapplies the honor and population rule, so a full clan or too little honor
        // keeps the button disabled.
        _joinButton.interactable = PlayerProfile.Instance.honor >= _clanInfo.minHonor && _clanInfo.membCount < GameConfig.MaxClanPopulation;
    }

    public void SendRequest()
    {
        if (_clanInfo.isOpen)
        {
            // Присоединиться к клану
            NetworkManager.Instance.JoinInClan(_clanInfo.clanId.ToString(), delegate (string response, int code)
            {
                // On a successful join, the player's clan is set to this one and the member count
                // is taken from the reply. The clans panel is updated, and the player is added to
                // this list as a Soldier with their current honor before the panel hides.
                Clans.Instance.SetPlayerClanInfo(_clanInfo);
                SimpleJson.JsonObject jsonObject = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);
                _clanInfo.membCount = jsonObject.Get<int>("membCount");
                _joinButton.gameObject.SetActive(PlayerProfile.Instance.inClan < 0);
                UIManagerCamp.Instance.clansPanel.SetAndUpdateClanInfo(_clanInfo, false);
                MemberEntry member = ClansHelper.CreateMember(int.Parse(PlayerProfile.Instance.CharacterSysId), PlayerProfile.Instance.characterInfo.name, Ranks.Soldier, PlayerProfile.Instance.honor);
                _membersListView.DataSource.BeginUpdate();
                _membersListView.DataSource.Add(member);
                _membersListView.DataSource.EndUpdate();
                Hide();
            }, delegate (string response, int code)
            {
                // Returns true only for the listed 400 codes, after their alert; any other status
                // or code returns false.
                if (code != 400)
                {
                    return false;
                }
                SimpleJson.JsonObject jsonObject = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);
                int value = jsonObject.Get<int>("code");
                ErrorTypes errorType = ClansHelper.GetErrorType(value);
                // The server's answer corrects the cached flag: a clan that has closed is
                // relabelled, so the next tap applies instead of joining.
                if (errorType == ErrorTypes.ClanIsNotOpen)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), null, null, ButtonsType.Ok);
                    _clanInfo.isOpen = false;
                    _typeText.text = ScriptLocalization.Get(_clanInfo.isOpen ? "clan/openText" : "clan/closeText");
                    _buttonText.text = ScriptLocalization.Get(_clanInfo.isOpen ? "clan/joinText" : "clan/applyRequestText");
                }
                else if (errorType == ErrorTypes.ClanIsFull)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), null, null, ButtonsType.Ok);
                    // A full clan is recorded as exactly at the cap, so the count reads max/max
                    // and the join rule disables the button.
                    _clanInfo.membCount = GameConfig.MaxClanPopulation;
                    _population.text = string.Format("{0}/{1}", _clanInfo.membCount.ToString(), GameConfig.MaxClanPopulation);
                    _joinButton.interactable = PlayerProfile.Instance.honor >= _clanInfo.minHonor && _clanInfo.membCount < GameConfig.MaxClanPopulation;
                }
                else if (errorType == ErrorTypes.ClanDissolvedOrNotFound)
                {
                    // For a dissolved or unknown clan, the panel hides once the alert is closed.
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), new Action(Hide), null, ButtonsType.Ok);
                }
                else if (errorType == ErrorTypes.AlreadyInClan)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), null, null, ButtonsType.Ok);
                    // If the player is already in a clan, the join button is hidden.
                    _joinButton.gameObject.SetActive(false);
                }
                else if (errorType == ErrorTypes.AlreadyRequested)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), null, null, ButtonsType.Ok);
                }
                else if (errorType == ErrorTypes.NotAllowedByLevel)
                {
                    // This error shows the same minimum-level text that Join checks locally.
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/clanMinLevel"), null, null, ButtonsType.Ok);
                }
                else if (errorType == ErrorTypes.UnknownClan)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), new Action(Hide), null, ButtonsType.Ok);
                }
                else if (errorType == ErrorTypes.NotEnoughHonor)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), null, null, ButtonsType.Ok);
                }
                else
                {
                    return false;
                }
                return true;
            });
        }
        else
        {
            // Отправить запрос в клан
            NetworkManager.Instance.ApplyRequest(_clanInfo.clanId.ToString(), delegate (string _, int __)
            {
                // A closed clan only confirms that the application was sent; nothing else on the
                // panel changes.
                UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/sendedRequest"), null, null, ButtonsType.Ok);
            }, delegate (string response, int code)
            {
                if (code != 400)
                {
                    return false;
                }
                SimpleJson.JsonObject jsonObject = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);
                int value = jsonObject.Get<int>("code");
                ErrorTypes errorType = ClansHelper.GetErrorType(value);
                // The opposite correction: a clan that has opened is relabelled, so the next tap
                // joins directly.
                if (errorType == ErrorTypes.ClanIsOpen)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), null, null, ButtonsType.Ok);
                    _clanInfo.isOpen = true;
                    _typeText.text = ScriptLocalization.Get(_clanInfo.isOpen ? "clan/openText" : "clan/closeText");
                    _buttonText.text = ScriptLocalization.Get(_clanInfo.isOpen ? "clan/joinText" : "clan/applyRequestText");
                }
                else if (errorType == ErrorTypes.ClanIsFull)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), null, null, ButtonsType.Ok);
                    _clanInfo.membCount = GameConfig.MaxClanPopulation;
                    _population.text = string.Format("{0}/{1}", _clanInfo.membCount.ToString(),
                        GameConfig.MaxClanPopulation);
                    _joinButton.interactable = PlayerProfile.Instance.honor >= _clanInfo.minHonor && _clanInfo.membCount < GameConfig.MaxClanPopulation;
                }
                else if (errorType == ErrorTypes.ClanDissolvedOrNotFound)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), new Action(Hide), null, ButtonsType.Ok);
                }
                else if (errorType == ErrorTypes.AlreadyInClan)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), null, null, ButtonsType.Ok);
                    _joinButton.gameObject.SetActive(false);
                }
                else if (errorType == ErrorTypes.AlreadyRequested)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), null, null, ButtonsType.Ok);
                }
                else if (errorType == ErrorTypes.NotAllowedByLevel)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/clanMinLevel"), null, null, ButtonsType.Ok);
                }
                else if (errorType == ErrorTypes.UnknownClan)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), new Action(Hide), null, ButtonsType.Ok);
                }
                else if (errorType == ErrorTypes.NotEnoughHonor)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), null, null, ButtonsType.Ok);
                }
                else
                {
                    return false;
                }
                return true;
            });
        }
    }
}
