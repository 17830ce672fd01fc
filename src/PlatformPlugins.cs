/*
 * Unity singleton that creates the Android platform and payment implementations and dispatches
 * JSON messages coming from native code. A message carries module, method and data; the module
 * string is parsed into an enum and then the method name picks a handler. An unknown module or
 * method is ignored. Alert results are handed to the static OnAlertCallback event, except update
 * results, which reopen the update alert.
 */
using I2.Loc;
using NativePlugins;
using SimpleJson;
using System.Collections.Generic;
using UnityEngine;

public class PlatformPlugins : Singleton<PlatformPlugins>
{
    #region Platform
    public IPayment payment { get; private set; }
    public IPlatform platform { get; private set; }
    #endregion

    public delegate void AlertCallback(NativeAlertCode code);

    public static event AlertCallback OnAlertCallback;

    public PlatformPlugins()
    {
        platform = new AndroidPlugins.Platform();
        payment = new MobilePlugins.Payment();
    }

    private void Start()
    {
        // Gives the object a fixed name at startup.
        name = "PlatformPlugins";
    }

    #region Native messages
    public void ProcessNativeMessage(string data)
    {
        // Example: {"module":"Platform","method":"OnAlertResult","data":{"code":"..."}} reaches
        // OnAlertResult; a module string that does not parse becomes Unknown and the message is
        // dropped.
        JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(data);
        string method = json.Get<string>("method");

        JsonObject jsonData = json.Get<JsonObject>("data");

        NativeModule module = GameHelper.ParseEnum(json.Get<string>("module"), NativeModule.Unknown);

        switch (module)
        {
            case NativeModule.Payment:

                if (method == "OnPurchaseInapp")
                {
                    payment.OnPurchaseInapp(jsonData);
                }
                break;
            case NativeModule.Platform:
                if (method == "CheckAppAfk")
                {
                    OnCheckAppAfk(jsonData);
                }
                else if (method == "OnAlertResult")
                {
                    OnAlertResult(jsonData);
                }
                break;
        }
    }

    /// <summary>
    /// Builds a Java String[] of the list's length through java.lang.reflect.Array; each element's
    /// local reference is disposed once stored, while the returned array is left for the caller to
    /// dispose.
    /// </summary>
    public static AndroidJavaObject ListToJavaArray(List<string> data)
    {
        using AndroidJavaClass arrayClass = new AndroidJavaClass("java.lang.reflect.Array");
        using AndroidJavaClass stringClass = new AndroidJavaClass("java.lang.String");
        AndroidJavaObject array = arrayClass.CallStatic<AndroidJavaObject>("newInstance", stringClass, data.Count);
        for (int i = 0; i < data.Count; ++i)
        {
            using AndroidJavaObject item = new AndroidJavaObject("java.lang.String", data[i]);
            arrayClass.CallStatic("set", array, i, item);
        }

        return array;
    }

    private void OnCheckAppAfk(JsonObject json)
    {
        // The cast assumes the JSON parser produced a long for this number.
        long timeInAfk = (long)json["seconds"];

        // Example: 27 seconds keeps the game running, while 28 or a negative value restarts it.
        if (timeInAfk < 0 || timeInAfk >= 28f)
        {
            SceneLoader.RestartGame();
        }
    }

    private void OnAlertResult(JsonObject json)
    {
        // A code that does not parse becomes Undefined and is still passed to listeners.
        NativeAlertCode code = GameHelper.ParseEnum(json["code"].ToString(), NativeAlertCode.Undefined);

        if (code == NativeAlertCode.UpdateGame)
        {
            platform.ShowUpdateAlert();
        }
        else
        {
            if (OnAlertCallback != null)
            {
                OnAlertCallback.Invoke(code);
            }
        }
    }
    #endregion
}
