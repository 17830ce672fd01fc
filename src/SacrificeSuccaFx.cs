using UnityEngine;

/// <summary>
/// Sacrifice combo: the floor effect under the creature that absorbed it.
/// </summary>
public class SacrificeSuccaFx : BattleFX
{
    /// <summary>
    /// Places the effect at the given pivot position before it plays.
    /// </summary>
    public void Setup(Vector3 position)
    {
        transform.position = position;
    }
}
