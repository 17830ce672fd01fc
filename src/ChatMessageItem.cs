/*
 * Fills one row of the clan chat list from a ChatMessageEntry and handles the donate action on
 * card-request rows. SetData turns on the prefab whose position matches the entry type's integer
 * value. It then picks slot 0 for other players' messages or slot 1 for the player's own, and
 * fills that slot's fields through SetAlm or SetRegular, or the single system layout through
 * SetSystem. OnClick works on the stored entry: it checks that the player owns the requested card,
 * sends the donation, and on the reply updates the entry, experience, the card collection and the
 * clans panel.
 */
using I2.Loc;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChatMessageItem : UIWidgets.ListViewItem
{
    /// <summary>
    /// Slot indexes into the paired arrays below: OtherMessage keeps its default of 0 and MyMessage
    /// is 1, so each array holds the other-player variant first and the own-message variant second.
    /// </summary>
    private readonly int OtherMessage;
    private readonly int MyMessage = 1;

    [SerializeField] private GameObject[] _messages;                            // префабы для отображения альм - обычноего сообщения- системного.
    [Space]
    [Header("Регулярное сообщение")]
    [SerializeField] private TMP_Text[] _regularName;                           // ник игрока 
    [SerializeField] private TMP_Text[] _regularRank;
    [SerializeField] private TMP_Text[] _regularTime;                           // время отправки сообщения
    [SerializeField] private TMP_Text[] _regularMessage;                        // текст сообщения
    [Space]
    [Header("Системное сообщение")]
    [SerializeField] private TMP_Text _systemTime;
    [SerializeField] private TMP_Text _systemMessage;
    [SerializeField] private TMP_Text _systemName;                              // ник игрока которому доступно системное сообщения
    [Space]
    [Header("Подаяние")]
    [SerializeField] private LittleCardControl[] _littleCardControl;            // карта альмы
    [SerializeField] private ProgressBar[] _progressBar;                        // шкала набраной суммы альм
    [SerializeField] private TMP_Text[] _almTime;
    [SerializeField] private TMP_Text[] _almName;
    [SerializeField] private TMP_Text[] _almRank;
    [SerializeField] private GameObject[] _sendButton;                          // кнопка подаяния альмы 

    private ChatMessageEntry _data;
    private RectTransform _rectTransform;
    /// <summary>
    /// Slot chosen by the last SetData; OnClick and its replies reuse it to reach the same card,
    /// button and progress bar.
    /// </summary>
    private int _index;

    public void SetData(ChatMessageEntry data)
    {
        _data = data;
        _rectTransform = GetComponent<RectTransform>();
        // Only the prefab at the index equal to the type's integer value stays active, so the
        // order of _messages must follow the ChatMessageType values.
        for (int i = 0; i < _messages.Length; i++)
            _messages[i].SetActive((int)_data.type == i);
        // Alm and Regular use slot 0, MyAlm and MyRegular use slot 1; System leaves _index as it
        // was, because the system layout has single fields.
        switch (_data.type)
        {
            case ChatMessageType.Alm:
                _index = OtherMessage;
                SetAlm();
                break;
            case ChatMessageType.Regular:
                _index = OtherMessage;
                SetRegular();
                break;
            case ChatMessageType.System:
                SetSystem();
                break;
            case ChatMessageType.MyAlm:
                _index = MyMessage;
                SetAlm();
                break;
            case ChatMessageType.MyRegular:
                _index = MyMessage;
                SetRegular();
                break;
        }
    }

    private void SetAlm()
    {
        CardData data = CardsDataStorage.Instance.GetById(_data.cardId);
        _progressBar[_index].UpdateValues(_data.goal, _data.progress);
        // The hour is not padded and the minutes always have two digits, so 9 hours 5 minutes
        // shows as 9:05.
        _almTime[_index].text = string.Format("{0}:{1:00}", _data.time.Hour, _data.time.Minute);
        _almName[_index].text = string.Format(ScriptLocalization.Get("clan/requestMessageText"), _data.name);
        _littleCardControl[_index].InitVisualCard(data.quality, data.sprite);
        // The donate button shows only when the request comes from another player who has not yet
        // been given to, so the player's own request or an entry with isGave set hides it.
        _sendButton[_index].SetActive(!_data.stringId.Equals(PlayerProfile.Instance.CharacterSysId) && !_data.isGave);
        _almRank[_index].text = ScriptLocalization.Get("clan/" + _data.rank);
    }

    private void SetRegular()
    {
        _regularName[_index].text = _data.name;
        _regularTime[_index].text = string.Format("{0}:{1:00}", _data.time.Hour, _data.time.Minute);
        _regularMessage[_index].text = _data.bodyMessage;
        _regularRank[_index].text = ScriptLocalization.Get("clan/" + _data.rank);
    }

    private void SetSystem()
    {
        if (_data.systemType == SystemType.GiveCards) 
        { 
            return; 
        }
        _systemName.text = _data.name;
        // Only ChangeRole fills a placeholder, with the localized name of the new rank; other
        // system types show their localized text as it is.
        if (_data.systemType != SystemType.ChangeRole)
        {
            _systemMessage.text = string.Format(ScriptLocalization.Get("clan/" + _data.systemType));
        }
        else
        {
            _systemMessage.text = string.Format(ScriptLocalization.Get("clan/" + _data.systemType), ScriptLocalization.Get("clan/" + _data.newRank));
        }
        _systemTime.text = string.Format("{0}:{1:00}", _data.time.Hour, _data.time.Minute);
    }

    public void OnClick()
    {
        if (_data != null)
        {
            // The card must be in the collection and its count must be above zero; otherwise the
            // no-card alert shows and no request is sent.
            Card card = MasterCard.Instance.collection.Find((Card c) =>
            {
                return c.data.GetId() == _data.cardId;
            });
            if (card == null)
            {
                UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/noCardText"), null, null, ButtonsType.Ok);
                return;
            }
            if (card.count == 0)
            {
                UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/noCardText"), null, null, ButtonsType.Ok);
                return;
            }
            // The amount given is the smallest of the configured count for this level and quality,
            // what the request still needs, and what the player owns: config 5, goal 20 with
            // progress 18 and owning 1 give min(5, 2) = 2, then min(1, 2) = 1.
            int amount = Mathf.Min(GameData.Instance.clanAlmsCardsConfigsData.GetCardCount(PlayerProfile.Instance.Level, _littleCardControl[_index].Quality, true), _data.goal - _data.progress);
            amount = Mathf.Min(card.count, amount);
            // The replies act on the entry tapped, which this row may no longer show by then.
            ChatMessageEntry data = _data;
            NetworkManager.Instance.GiveAlms(data.stringId, delegate (string response, int code)
            {
                // On success the button is hidden (if this row still shows the entry) and the
                // entry flagged first, so a redrawn row does not offer the donation again.
                if (_data == data) _sendButton[_index].SetActive(false);
                data.isGave = true;
                SimpleJson.JsonObject jsonObject = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);
                // When clsd is true in the reply, the request is closed and is taken off the clans
                // panel.
                bool closed = jsonObject.Get<bool>("clsd");
                if (closed)
                {
                    UIManagerCamp.Instance.clansPanel.RemoveAlm(data);
                }
                // Experience is earned per card given, and the same amount is then removed from
                // the collection.
                int experienceReward = GetExperienceReward(card.data.quality, amount);
                PlayerProfile.Instance.AddExperience(experienceReward);
                CurrencyFx.ShowExpFx(_sendButton[_index].transform.position, experienceReward, null);
                MasterCard.Instance.RemoveCard(data.cardId, amount);
            }, delegate (string response, int code)
            {
                // Returns true only for the 400 codes handled below, after showing their alert;
                // any other status or code returns false.
                if (code != 400)
                {
                    return false;
                }
                SimpleJson.JsonObject jsonObject = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);
                int value = jsonObject.Get<int>("code");
                ErrorTypes errorType = ClansHelper.GetErrorType(value);
                // Clan-membership errors run the clans panel's LeaveClanResult when the alert
                // closes; a missing member or request removes the entry from the panel; a repeated
                // gift hides the button if this row still shows the entry.
                if (errorType == ErrorTypes.WhichClan)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), UIManagerCamp.Instance.clansPanel.LeaveClanResult, null, ButtonsType.Ok);
                }
                else if (errorType == ErrorTypes.ClanDissolvedOrNotFound)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), UIManagerCamp.Instance.clansPanel.LeaveClanResult, null, ButtonsType.Ok);
                }
                else if (errorType == ErrorTypes.NoMemberOrAlm)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), delegate
                    {
                        UIManagerCamp.Instance.clansPanel.RemoveAlm(data);
                    }, null, ButtonsType.Ok);
                }
                else if (errorType == ErrorTypes.AlreadyGaveHim)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{errorType}"), delegate
                    {
                        if (_data == data) _sendButton[_index].SetActive(false);
                    }, null, ButtonsType.Ok);
                }
                else
                {
                    return false;
                }
                return true;
            });
        }
    }

    /// <summary>
    /// Experience per card comes from the chest configs by quality and is multiplied by the count,
    /// so Rare with expForRare 10 and amount 3 gives 30. Any other quality gives 0.
    /// </summary>
    private int GetExperienceReward(CardQuality dataQuality, int amount)
    {
        switch (dataQuality)
        {
            case CardQuality.Common:
                return GameData.Instance.chestConfigs.expForCommon * amount;
            case CardQuality.Rare:
                return GameData.Instance.chestConfigs.expForRare * amount;
            case CardQuality.Epic:
                return GameData.Instance.chestConfigs.expForEpic * amount;
        }
        return 0;
    }


}
