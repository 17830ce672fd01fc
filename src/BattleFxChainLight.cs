/*
 * Stretches a chain effect between two points flattened to z = 0. The main particles sit at the
 * source and the hit particles sit at the target, and OnCastFX adds the hit burst to the base
 * cast.
 */
using UnityEngine;

public class BattleFxChainLight : BattleFX
{
    public ParticleSystem hitParticles;
    public ParticleSystemRenderer chainRenderer;

    public void Setup(Vector3 fromPos, Vector3 toPos)
    {
        fromPos.z = 0;
        toPos.z = 0;

        particles.transform.position = fromPos;
        hitParticles.transform.position = toPos;

        float distance = Vector3.Distance(toPos, fromPos);
        // The length is measured in particle start sizes, so a 4-unit gap with a start size of 2
        // gives 2.
        chainRenderer.lengthScale = distance / particles.main.startSizeMultiplier;

        Vector3 vectorToTarget = toPos - fromPos;
        float angle = Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg;
        // This maps the atan2 angle to an X rotation of 180 minus the signed angle: 30° becomes
        // 150° and -30° becomes 210°.
        if (angle >= 0)
        {
            angle = 180.0f - angle;
        }
        else
        {
            angle = 180.0f + Mathf.Abs(angle);
        }
        particles.transform.rotation = Quaternion.Euler(new Vector3(angle, 90, 0));
    }

    public override void OnCastFX()
    {
        base.OnCastFX();
        hitParticles.Play();
    }
}
