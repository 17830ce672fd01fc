using DG.Tweening;
using UnityEngine;

/// <summary>
/// Totem Power combo: the charge that flies from each totem to the activator.
/// </summary>
public class TotemPowerChargeFx : BattleFX
{
    public float flyTime = 0.5f;
    private Vector3 target;

    /// <summary>
    /// Starts the effect at fromPos; PlayFX then moves it to toPos over flyTime.
    /// </summary>
    public void Setup(Vector3 fromPos, Vector3 toPos)
    {
        transform.position = fromPos;
        target = toPos;
    }

    public override void PlayFX(float delay = 0)
    {
        base.PlayFX(delay);
        transform.DOMove(target, flyTime).SetDelay(delay);
    }
}
