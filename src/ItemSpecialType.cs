/// <summary>
/// The special behaviours an item can carry. None is the zero value.
/// </summary>
public enum ItemSpecialType { None, FreeCard, Damage, Revenge, CardSchool, ChangeManacost, MagicImmunity, MagicEchoe, Shield, BloodRage, SkeletonPower, WaterPurge, StormDispell }
