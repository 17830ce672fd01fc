/// <summary>
/// Enumerations shared by the battle code: the round's phases, a unit's action, move and turn
/// states, and the kinds of actions, targets, effects, combos and pivots. The zero member of each
/// enum is what an unset field holds. For UnitState that is Attack, not Idle or Unknown, because
/// its first members keep array order.
/// </summary>
public enum RoundState { Unknown, Idle, Start, SuddenDeathStart, SuddenDeathEnd, PlayerPrepareTurn, EnemyPrepareTurn, WaitPlayerTurn, PlayerStartTurn, PlayerUpdateTurn, PlayerUpdateUnitTurn, EnemyStartTurn, EnemyUpdateTurn, EnemyUpdateUnitTurn, End, RoundEnded }

/// <summary>
/// Attack, AttackEnd, Death and TakeHit come first in this order: they index Unit.AnimationsAction.
/// </summary>
public enum UnitState { Attack, AttackEnd, Death, TakeHit, Idle, Unknown, WaitAttack, StartSpawn, EndSpawn, InstakillStart, InstakillEnd, DeathFxStart, DeathFxEnd, DeathSpecialStart, DeathSpecialEnd }

/// <summary>
/// Forward and Backward come first: they index Unit.AnimationsMove.
/// </summary>
public enum UnitMoveState { Forward, Backward, Unknown }

/// <summary>
/// A unit's steps within one turn. Unknown is the zero value, so a new or defaulted field reads as
/// Unknown.
/// </summary>
public enum UnitTurnState { Unknown, Idle, PreparedForTurn, PlaceCard, Attack, CastSpecial, ApplySpecialStart, ApplySpecialEnd, FinishAttack, RequestCard, ComboName, ComboStart, ComboEnd, FinishedTurn }

public enum ActionType { Unknown, Damage, Heal, Effect, Summon, InstantKill, Polymorf, Shield, BuffAndAttack }

public enum ActionTarget { None, Default, MinHP, MaxHP, Creatures, Character, Random, Pair, Neighbours, Self, ManaCost, ManaCostLess, ManaCostMore, All, School, HasNormalAttack }

/// <summary>
/// There are only two sides, and Player is the zero value, so an unset side reads as Player.
/// </summary>
public enum PlayerSide { Player, Enemy }

public enum UnitAnimationState { Idle, Death, Hit, PlaceCard, RequestCard, ReplaceCard }

public enum SideTurnState { Unknown, Idle }

public enum CardDiscardState { Idle, Start, End }

/// <summary>
/// Unknown, the zero member, is what an unset effect type holds.
/// </summary>
public enum EffectType { Unknown, DoT, HoT, Buff, Debuff, Fury, Revenge, Lifesteal, Stun, SuddenDeath, ManaRegen, ManaRegenChange }

public enum ComboType { None, Caleidoscope, FireTotem, HellPack, HighElemental, Sacrifice, StunningCurse, TotemPower, BlessOfNature, PitFlame, BreathOfDeath }

public enum ComboFamily { None, Creatures, Sequence, DifferntShcools }

public enum UnitPivotType { None, Center, CenterTop, CenterBottom }
