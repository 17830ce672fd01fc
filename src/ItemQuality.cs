/// <summary>
/// The number is the index of the border and name colour and of the "itemQuality_{n}" term.
/// </summary>
public enum ItemQuality { Undefined, Common, Rare, Epic }
