/*
 * Runs the base special attack, which plays its sound, and then also plays the hand particle
 * effect.
 */
using UnityEngine;

public class UnitViewSpineSucca : UnitViewSpine 
{
    [SerializeField] public ParticleSystem handSpecialParticles;

    public override void PlayAttackSpecialAnimation(UnitView[] targets, float duration)
    {
        base.PlayAttackSpecialAnimation(targets, duration);
        handSpecialParticles.Play();
    }
}
