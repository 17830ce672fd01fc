/*
 * Adds an optional particle system to a Spine unit. A special attack starts it, and a normal
 * attack, idle or death stops it. Its renderers join particlesRenders on awake. Every use checks
 * it for null, so the unit works without it.
 */
using UnityEngine;

public class UnitViewSpineTiger : UnitViewSpine
{
    public ParticleSystem attackSpecialParticles;

    #region Event Handlers
	protected override void OnAwake()
	{
		base.OnAwake();

        if (attackSpecialParticles != null)
        {
            particlesRenders.AddRange(attackSpecialParticles.GetComponentsInChildren<ParticleSystemRenderer>());
        }
    }

    #endregion

    public override void PlayDeathAnimation(int indexForSwarm = -1)
    {
        // Base receives its default index; the argument is ignored.
        base.PlayDeathAnimation();

        if (attackSpecialParticles != null)
        {
            attackSpecialParticles.Stop();
        }
    }

    public override void PlayAttackSpecialAnimation(UnitView[] targets, float duration)
    {
        base.PlayAttackSpecialAnimation(targets, duration);

        if (attackSpecialParticles != null)
        {
            attackSpecialParticles.Play();
        }

    }

    public override void PlayAttackNormalAnimation(UnitView target, float duration, int indexForSwarm)
    {
        // Always passes -1, whatever index was given.
        base.PlayAttackNormalAnimation(target, duration, -1);

        if (attackSpecialParticles != null)
        {
            attackSpecialParticles.Stop();
        }
    }

    public override void PlayIdleAnimation(int indexForSwarm = -1)
    {
        base.PlayIdleAnimation();

        if (attackSpecialParticles != null)
        {
            attackSpecialParticles.Stop();
        }
    }
}
