/// <summary>
/// Two modes for a tab item control: withIcon and withoutIcon.
/// </summary>
public enum TabItemControlMode { withIcon, withoutIcon }
