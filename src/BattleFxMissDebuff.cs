/*
 * Flip mirrors only the particles' local x position, and Reset flips once more if x ended up
 * positive, leaving it on the non-positive side.
 */
using UnityEngine;

public class BattleFxMissDebuff : BattleFX
{
    public override void Flip()
    {
        particles.transform.localPosition = new Vector3(
            particles.transform.localPosition.x * -1.0f,
            particles.transform.localPosition.y,
            particles.transform.localPosition.z);
    }

    public override void Reset()
    {
        base.Reset();
        if (particles.transform.localPosition.x > 0)
            Flip();
    }
}
