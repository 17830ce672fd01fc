using UnityEngine;

/// <summary>
/// Bless of Nature combo: the drain on each unit it touches.
/// </summary>
public class DrainLifeReaperFx : BattleFX
{
    /// <summary>
    /// Places the effect at the given pivot position before it plays.
    /// </summary>
    public void Setup(Vector3 position)
    {
        transform.position = position;
    }
}
