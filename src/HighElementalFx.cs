using UnityEngine;

/// <summary>
/// High Elemental combo: the floor effect under the merged creature.
/// </summary>
public class HighElementalFx : BattleFX
{
    /// <summary>
    /// Places the effect at the given pivot position before it plays.
    /// </summary>
    public void Setup(Vector3 position)
    {
        transform.position = position;
    }
}
