/// <summary>
/// The name is the bundled balance's file name in Resources.
/// </summary>
public enum BalanceType { dev }
