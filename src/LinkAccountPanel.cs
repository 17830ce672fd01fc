/*
 * The panel lets the player link accounts, either by generating a code here or by entering one
 * from another device. The code, its expiry time and the linked flag are static, so they outlast a
 * single showing. A still-valid code is displayed again without a request, and a known link skips
 * the server query. SetViewMode shows exactly one group at a time and stops all coroutines, which
 * ends any running countdown. Error callbacks turn 400 responses into messages chosen by the
 * body's op code and 503 into an unavailable notice; other codes return false.
 */
using System.Collections;
using SimpleJson;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class LinkAccountPanel : BasePanel
{
    public GameObject groupChoseLinkType;
    public TMP_Text infoLabel;

    [Header("View Code")]
    public GameObject groupViewCode;
    public TMP_Text viewCodeLabel;
    public TMP_Text viewCodeTimerLabel;
    
    [Header("Chose Device")]
    public GameObject groupChoseDevice;
    public TMP_Text labelDeviceType;

    [Header("Enter Code")]
    public GameObject groupEnterCode;
    public Button btnLinkCode;
    public TMP_InputField enterCodeLabel;

    /// <summary>
    /// These static fields are shared by every instance and keep their values while the process
    /// runs.
    /// </summary>
    static string _code;
    static System.DateTime _codeExpireTime;
    static bool _isAlreadyLinked = false;

    protected override void OnShow()
    {
        base.OnShow();

        // The difference is computed even when _code is null; the null check decides whether a
        // previous code is reused.
        var dt = _codeExpireTime.Subtract(ServerTime.Instance.Now());
        if(_code != null && dt > System.TimeSpan.Zero)
        {
            DisplayGeneratedCode();
            return;
        }

        if (_isAlreadyLinked)
        {
            SetViewMode(LinkAccountViewMode.ShowInfo);
            infoLabel.text = ScriptLocalization.Get("accountLinked");
            return;
        }

        SetViewMode(LinkAccountViewMode.ShowInfo);
        infoLabel.text = ScriptLocalization.Get("getDataLabel");
        NetworkManager.Instance.GetAccountLinkData((resp, code) =>
            {
                var data = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(resp);
                // The presence of the linkedCid key is what marks the account as linked; its value
                // is not read.
                if (data.ContainsKey("linkedCid"))
                {
                    infoLabel.text = ScriptLocalization.Get("accountLinked");
                    _isAlreadyLinked = true;
                }
                else
                {
                    SetViewMode(LinkAccountViewMode.ChoseLinkType);
                }
            },
            (resp, code) =>
            {
                if (code != 503)
                {
                    return false;
                }

                infoLabel.text = ScriptLocalization.Get("gameFeatureUnavailable");
                return true;
            }
        );
    }

    void SetViewMode(LinkAccountViewMode mode)
    {
        // Stopping coroutines here ensures at most one countdown runs, and none runs outside the
        // code view.
        StopAllCoroutines();
        groupChoseLinkType.SetActive(mode == LinkAccountViewMode.ChoseLinkType);
        groupChoseDevice.SetActive(mode == LinkAccountViewMode.ChoseDevice);
        groupEnterCode.SetActive(mode == LinkAccountViewMode.EnterCode);
        groupViewCode.SetActive(mode == LinkAccountViewMode.ViewCode);
        infoLabel.gameObject.SetActive(mode == LinkAccountViewMode.ShowInfo);
    }

    public void OnBtnOldDevice()
    {
        SetViewMode(LinkAccountViewMode.ChoseDevice);
        // The Android name is inserted into the localized button text.
        labelDeviceType.text = string.Format(ScriptLocalization.Buttons.LinkDeviceTyped, "Android");
    }

    public void OnBtnLinkTypedDevice()
    {
        SetViewMode(LinkAccountViewMode.ShowInfo);
        infoLabel.text = ScriptLocalization.Get("accountLinkAndroidWarning");
    }

    public void GenerateLinkCode()
    {
        SetViewMode(LinkAccountViewMode.ShowInfo);
        infoLabel.text = ScriptLocalization.Get("getDataLabel");
        NetworkManager.Instance.GenerateAccountLinkCode((resp, code) =>
        {
            var obj = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(resp);
            // The code is upper-cased for display, and OnBtnEnterCode lower-cases entered text
            // before sending, so the case the player types does not matter.
            _code = ((string)obj["theCode"]).ToUpper();
            _codeExpireTime = GameHelper.ParseDateTimeFromSeconds(obj["until"].ToString());

            DisplayGeneratedCode();
        }, (resp, code) =>
        {
            // For a 400 response the body's "code" field picks the message; an unparsable body
            // yields -1, which shows the generic error.
            if (code == 400)
            {
                int opCode;
                try
                {
                    var obj = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(resp);
                    opCode = obj.Get<int>("code");
                }
                catch
                {
                    opCode = -1;
                }

                // Op code 234 is treated the same as an existing link and sets the static flag.
                if (opCode == 234)
                {
                    infoLabel.text = ScriptLocalization.Get("accountLinked");
                    _isAlreadyLinked = true;
                }
                else
                {
                    infoLabel.text = ScriptLocalization.Get("accountLinkError");
                }
                
                return true;
            }

            if (code == 503)
            {
                infoLabel.text = ScriptLocalization.Get("gameFeatureUnavailable");
                return true;
            }

            return false;
        });
    }

    void DisplayGeneratedCode()
    {
        SetViewMode(LinkAccountViewMode.ViewCode);
        viewCodeLabel.text = _code;
        
        // Each display starts a fresh countdown; SetViewMode has just stopped any earlier one.
        StartCoroutine(DoShowCodeTimer());
    }

    private IEnumerator DoShowCodeTimer()
    {
        while (true)
        {
            var dt = _codeExpireTime.Subtract(ServerTime.Instance.Now());
            // Once the code expires the panel hides itself, and the next OnShow falls through to
            // the link check.
            if (dt < System.TimeSpan.Zero)
            {
                Hide();
                yield break;
            }
            
            viewCodeTimerLabel.text = GameHelper.TimeSpanToString(dt);
            // A realtime wait keeps the countdown ticking even if Time.timeScale is changed.
            yield return new WaitForSecondsRealtime(1);
        }
    }

    public void DisplayEnterCode()
    {
        SetViewMode(LinkAccountViewMode.EnterCode);
        enterCodeLabel.text = string.Empty;
        btnLinkCode.interactable = false;
    }

    public void CheckEnterCode(string text)
    {
        // The button enables only for more than two characters; the field is read directly and the
        // text parameter is ignored.
        btnLinkCode.interactable = enterCodeLabel.text.Length > 2;
    }

    public void OnBtnEnterCode()
    {
        // Empty input is rejected even though the button should already be disabled for it.
        if (enterCodeLabel.text.Length == 0)
        {
            return;
        }
    
        // Each handled failure hides the wait indicator, and success hides it before restarting
        // the game.
        UIManagerCamp.ShowWait(true);

        NetworkManager.Instance.LinkAccount(enterCodeLabel.text.ToLower(), (resp, code) =>
        {
            UIManagerCamp.ShowWait(false);
            SceneLoader.RestartGame();
        }, (resp, code) =>
        {
            if (code == 400)
            {
                UIManagerCamp.ShowWait(false);
                SetViewMode(LinkAccountViewMode.ShowInfo);
                    
                int opCode;
                try
                {
                    var obj = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(resp);
                    opCode = obj.Get<int>("code");
                }
                catch
                {
                    opCode = -1;
                }

                // Op codes 708, 968 and 983 each select their own message, and every other value
                // selects the generic link error.
                if (opCode == 708)
                {
                    infoLabel.text = ScriptLocalization.Get("accountLinked");
                    _isAlreadyLinked = true;
                }
                else if (opCode == 968)
                {
                    infoLabel.text = ScriptLocalization.Get("accountLinkErrorYourself");
                }
                else if (opCode == 983)
                {
                    infoLabel.text = ScriptLocalization.Get("accountLinkErrorSamePlatform");
                }
                else
                {
                    infoLabel.text = ScriptLocalization.Get("accountLinkError");
                }

                return true;
            }

            if (code == 503)
            {
                UIManagerCamp.ShowWait(false);
                SetViewMode(LinkAccountViewMode.ShowInfo);

                infoLabel.text = ScriptLocalization.Get("gameFeatureUnavailable");
                return true;
            }

            // For unhandled codes the wait indicator is not hidden here.
            return false;
        }
        );
    }
}
