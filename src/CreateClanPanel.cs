/*
 * Collects a new clan's name, description, minimum honor, open flag and blazon, then creates the
 * clan in two server steps: a name availability check, then the creation call. Gold is spent
 * locally between the two steps. It is later synced from the creation response against a snapshot,
 * or reloaded from the server if creation fails with a 400. On success the clan info is stored
 * through Clans and passed to the clans panel with addToRaiting true, and this panel hides.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SimpleJson;
using I2.Loc;

public class CreateClanPanel : BasePanel
{
    [SerializeField] private InputField _name;
    [SerializeField] private InputField _description;
    [SerializeField] private TMP_InputField _minimalHonor;
    [SerializeField] private TMP_Text _clanType;
    [SerializeField] private TMP_Text _clanTypeDescription;
    [SerializeField] private Image _blazonImage;
    [SerializeField] private UIButton _createButton;

    private bool _isOpen;
    private int _blazonIndex;

    /// <summary>
    /// Every opening starts from defaults: an open clan, the first blazon, empty texts, honor 0,
    /// and the create button priced at GameConfig.CreateClanPrice gold.
    /// </summary>
    public override void Show()
    {
        base.Show();

        _isOpen = true;
        _blazonIndex = 0;

        SetBlazon(_blazonIndex);

        _createButton.SetPrice(GameConfig.CreateClanPrice, CurrencyType.Gold, true);
        _createButton.SetMode(UIButtonMode.LabelPrice);
        _createButton.SetLabelText(ScriptLocalization.Get("clan/createText"));

        _name.text = string.Empty;
        _description.text = string.Empty;
        _minimalHonor.text = 0.ToString();
        _clanType.text = ScriptLocalization.Get(_isOpen ? "clan/openText" : "clan/closeText");
        _clanTypeDescription.text = ScriptLocalization.Get(_isOpen ? "clan/openClanDescription" : "clan/closeClanDescription");
    }

    /// <summary>
    /// index is zero-based; the creation packet sends it as index plus one.
    /// </summary>
    public void SetBlazon(int index)
    {
        _blazonIndex = index;
        _blazonImage.sprite = SpritesConfig.Instance.GetBlazonIcon(_blazonIndex);
    }

    /// <summary>
    /// Flips between open and closed and refreshes both the type label and its description.
    /// </summary>
    public void ChangeClanType()
    {
        _isOpen = !_isOpen;
        _clanType.text = ScriptLocalization.Get(_isOpen ? "clan/openText" : "clan/closeText");
        _clanTypeDescription.text = ScriptLocalization.Get(_isOpen ? "clan/openClanDescription" : "clan/closeClanDescription");
    }

    /// <summary>
    /// Names shorter than 3 characters are cleared and an alert is shown. If CanSpendCurrency
    /// refuses the price, nothing further happens here.
    /// </summary>
    public void CreateClan()
    {
        if (string.IsNullOrEmpty(_name.text) || _name.text.Length < 3)
        {
            _name.text = string.Empty;
            UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/nameNotCorrect"));
            return;
        }

        if (!PlayerCurrencyManager.Instance.CanSpendCurrency(GameConfig.CreateClanPrice,CurrencyType.Gold, true))
        {
            return;
        }

        CreateClanRequest();
    }

    public void CreateClanRequest()
    {
        var minimalHonorInt = 0;

        // An empty or non-numeric field fails the parse, so the flow stops before any network
        // call.
        if (!int.TryParse(_minimalHonor.text, out minimalHonorInt))
        {
            UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/honorNotCorrect"));
            return;
        }

        NetworkManager.Instance.CheckClanName(_name.text, (responseName, codeName) =>
        {
            var nameCheck = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(responseName);

            // The name check answers with a free flag, and a taken name stops the flow before any
            // gold is spent.
            var isAvailable = nameCheck.Get<bool>("free");

            if (!isAvailable)
            {
                UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/badNameText"));
                return;
            }

            // The returned snapshot is handed to SyncGold together with the creation response.
            var snapshot = PlayerCurrencyManager.Instance.SpendGold(GameConfig.CreateClanPrice);

            // ico is the blazon index plus one; ClansPanel subtracts one when it shows the icon.
            var packet = new SimpleJson.JsonObject
            {
                { "name", _name.text },
                { "desc", _description.text},
                { "ico", _blazonIndex + 1},
                { "isOpen", _isOpen},
                { "honmin", minimalHonorInt}
            };

            NetworkManager.Instance.MakeNewClan(packet.ToString(), (responseNewClan, codeNewClan) =>
            {
                var result = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(responseNewClan);
                // The typed description is passed along with the response to build the player's
                // clan info.
                var newClan = Clans.Instance.SetPlayerClanInfo(result, false, _description.text);

                PlayerCurrencyManager.Instance.SyncGold(result, snapshot);
                UIManagerCamp.Instance.clansPanel.SetAndUpdateClanInfo(newClan, true);
                Hide();
            }, (response, code) =>
            {
                if (code != 400)
                {
                    return false;
                }

                // The clan was not made, so the gold spent above is read again from the server.
                PlayerCurrencyManager.Instance.ReloadGoldMineInfo(null);
                PlayerCurrencyManager.Instance.ReloadGoldSiloInfo(null);

                var result = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response);

                var err = result.Get<int>("code");
                var serverCode = ClansHelper.GetErrorType(err);

                // Level, membership, money and name errors each show an alert and return true; any
                // other code returns false.
                if (serverCode == ErrorTypes.NotAllowedByLevel)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/clanMinLevel"));
                }
                else if (serverCode == ErrorTypes.AlreadyInClan)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get(string.Format("clan/{0}", serverCode)));
                }
                else if (serverCode == ErrorTypes.NotEnoughMoney)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get(string.Format("clan/{0}", serverCode)));
                }
                else if (serverCode == ErrorTypes.NameIsbusy)
                {
                    UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/badNameText"));
                }
                else
                {
                    return false;
                }

                return true;
            });
        },
        (response, code) =>
        {
            // A 400 from the name check is taken as an invalid name, so the field is cleared
            // before the alert.
            if (code != 400)
            {
                return false;
            }

            _name.text = string.Empty;
            UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/nameNotCorrect"));

            return true;
        });
    }

    /// <summary>
    /// Strips one minus sign per change, so typing "-5" leaves "5".
    /// </summary>
    public void OnValueHonorChange(string value)
    {
        if (value.Contains("-"))
        {
            var index = value.IndexOf("-");
            _minimalHonor.text = _minimalHonor.text.Remove(index, 1);
        }
    }

    /// <summary>
    /// Truncates to GameConfig.ClanNameLimit, the same limit the clan search field uses.
    /// </summary>
    public void OnValueNameChanged(string value)
    {
        if(value.Length > GameConfig.ClanNameLimit)
        {
            _name.text = value.Remove(GameConfig.ClanNameLimit);
        }
    }

    /// <summary>
    /// The description uses the chat message length limit, GameConfig.ChatMessageLimit.
    /// </summary>
    public void OnValueDescriptinoChanged(string value)
    {
        if (value.Length > GameConfig.ChatMessageLimit)
        {
           _description.text = value.Remove(GameConfig.ChatMessageLimit);
        }
    }
}
