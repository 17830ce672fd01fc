/*
 * Flip toggles the active particle system between the left and right variants instead of mirroring
 * the scale, and Reset returns to the right one after the base reset.
 */
using UnityEngine;

public class BattleFxFinger : BattleFX
{
    public ParticleSystem particlesLeft;
    public ParticleSystem particlesRight;

    bool flipped = false;

    public override void Flip()
    {
        flipped = !flipped;
        particles = flipped ? particlesLeft : particlesRight;
    }

    public override void Reset()
    {
        base.Reset();
        flipped = false;
        particles = particlesRight;
    }
}
