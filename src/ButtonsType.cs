/// <summary>
/// Which buttons a dialog offers: Ok alone, or Ok with Cancel.
/// </summary>
public enum ButtonsType { Ok, OkCancel }
