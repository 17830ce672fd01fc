using UnityEngine;

/// <summary>
/// Caleidoscope combo: the burst on the character that gains the mana.
/// </summary>
public class CaleidoscopeFX : BattleFX
{
    /// <summary>
    /// Places the effect at the given pivot position before it plays.
    /// </summary>
    public void Setup(Vector3 position)
    {
        transform.position = position;
    }
}
