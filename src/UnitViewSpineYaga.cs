/*
 * Shortens bulletMoveDuration to 0.4 after base start and plays specialStartParticles when a
 * special attack begins.
 */
using UnityEngine;

public class UnitViewSpineYaga : UnitViewSpine
{
    public ParticleSystem specialStartParticles;

    protected override void OnStart()
    {
        base.OnStart();
        bulletMoveDuration = 0.4f;
    }

    public override void PlayAttackSpecialAnimation(UnitView[] targets, float duration)
    {
        base.PlayAttackSpecialAnimation(targets, duration);
        specialStartParticles.Play();
    }
}
