/// <summary>
/// Holds a single tooltip orientation value, Unknown, and no other.
/// </summary>
public enum TooltipOrientation { Unknown }
