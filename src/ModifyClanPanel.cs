/*
 * Edits the own clan's open or closed state and its minimum honor. Show copies the clan's values
 * into the form, ChangeClanType flips a local flag and relabels it, and Save validates the honor
 * text before sending both values. Only a successful reply updates the clans panel and closes the
 * form.
 */
using I2.Loc;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// The president's form for the own clan: open or closed, and the minimum honor to join. Save sends
/// ModifyClan and hands the new values to ClansPanel.UpdateClan.
/// </summary>
public class ModifyClanPanel : BasePanel
{
    public TMP_Text clanType;
    public TMP_Text clanTypeDescription;
    public TMP_InputField minimalHonor;

    private ClanInfo _clanInfo;
    /// <summary>
    /// Working copy of isOpen; the ClanInfo passed in is not changed by this panel.
    /// </summary>
    private bool _isOpen;

    public void Show(ClanInfo clanInfo)
    {
        _clanInfo = clanInfo;
        _isOpen = clanInfo.isOpen;
        Show();
        minimalHonor.text = clanInfo.minHonor.ToString();
        UpdateType();
    }

    public void ChangeClanType()
    {
        _isOpen = !_isOpen;
        UpdateType();
    }

    private void UpdateType()
    {
        clanType.text = ScriptLocalization.Get(_isOpen ? "clan/openText" : "clan/closeText");
        clanTypeDescription.text = ScriptLocalization.Get(_isOpen ? "clan/openClanDescription" : "clan/closeClanDescription");
    }

    public void Save()
    {
        int minHonor;
        // Rejects text that is not a whole number or is negative, such as "12a" or "-5"; "0" is
        // accepted.
        if (!int.TryParse(minimalHonor.text, out minHonor) || minHonor < 0)
        {
            UIManagerCamp.ShowAlert(ScriptLocalization.Get("clan/honorNotCorrect"));
            return;
        }
        // Copied into locals so the reply callback reports the values that were sent, even if the
        // toggle changes before the reply arrives.
        var isOpen = _isOpen;
        var packet = new SimpleJson.JsonObject { { "isOpen", isOpen }, { "honmin", minHonor } };
        NetworkManager.Instance.ModifyClan(packet.ToString(), _clanInfo.clanId.ToString(), (response, code) =>
        {
            UIManagerCamp.Instance.clansPanel.UpdateClan(isOpen, minHonor);
            Hide();
        }, (response, code) =>
        {
            // Only 400 replies are handled here: the body's numeric code is mapped to a localized
            // clan/<error> term. Other codes return false.
            if (code != 400)
            {
                return false;
            }
            var err = ClansHelper.GetErrorType(SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(response).Get<int>("code"));
            UIManagerCamp.ShowAlert(ScriptLocalization.Get($"clan/{err}"));
            return true;
        });
    }
}
