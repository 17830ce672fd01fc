/// <summary>
/// Item slot categories. Unknown is the zero value.
/// </summary>
public enum ItemType { Unknown, Weapon, Shield, Armor, Rune }
