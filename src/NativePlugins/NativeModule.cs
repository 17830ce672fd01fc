namespace NativePlugins
{
    /// <summary>The "module" a native message is addressed to.</summary>
    public enum NativeModule
    {
        Unknown,
        Payment,
        Platform
    }

    /// <summary>The code a native alert sends back for the button pressed.</summary>
    public enum NativeAlertCode
    {
        Undefined,
        UpdateGame
    }
}
