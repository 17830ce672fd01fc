using UnityEngine;

/// <summary>
/// Hell Pack combo: the flames under the creature that gets another turn.
/// </summary>
public class HellPackFx : BattleFX
{
    /// <summary>
    /// Places the effect at the given pivot position before it plays.
    /// </summary>
    public void Setup(Vector3 position)
    {
        transform.position = position;
    }
}
