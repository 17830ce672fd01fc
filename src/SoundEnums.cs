/// <summary>
/// The value names are the clip names under Resources/Sounds (with "item" or "rune" before SoundInventory).
/// </summary>
public enum SoundButton { ButtonClick1 }

public enum SoundInventory { Drop }
