public enum CardType { Unknown, Creature, Spell }

public enum CardSchool { Unknown, None, Forest, Water, Fire, Storm, Death }

/// <summary>
/// The number indexes the per-quality arrays (ClanAlmsCardsConfigs).
/// </summary>
public enum CardQuality { Common = 0, Rare = 1, Epic = 2 }

public enum TeamTarget { None, All, Enemy, Player }

public enum CardTypeTarget { None, All, Creature, Spell }
