/// <summary>
/// The three currencies. Gold is the zero value of an unset field.
/// </summary>
public enum CurrencyType { Gold, Sapphires, Dust }
