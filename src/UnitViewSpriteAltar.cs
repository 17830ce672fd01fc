/*
 * Adds a two-part special effect to the sprite view. A special attack records the first target's
 * center, clears the red and blue effects, and places red at the target and blue on this unit.
 * OnAttackStart arcs red onto this unit, OnAttack arcs blue onto the stored target, and
 * AttackParticlesOff stops the knife and light and hides both effects. The knife and light are
 * mirrored with the view and reset to a positive x scale.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class UnitViewSpriteAltar : UnitViewSprite
{
    public GameObject     redParticleEffect;
    public GameObject     blueParticleEffect;
    public ParticleSystem fxKnife;
    public ParticleSystem fxLight;

    private Vector3 targetPosition;
    private float   _altarVisualCorrectionX    = 0.65f;
    private float _effectJumpPower = 1.4f;
    private int _effectJumpNum = 1;
    private float _effectFlyDuration = 0.35f;

    /// <summary>
    /// Repeats the base setup without calling it and also collects fxLight renderers. fxLight must
    /// therefore be assigned.
    /// </summary>
    protected override void OnAwake()
    {
        animator = GetComponent<Animator>();

        var cache = new List<ParticleSystemRenderer>();

        if (attackParticles != null)
        {
            cache.AddRange(attackParticles.GetComponentsInChildren<ParticleSystemRenderer>());
        }

        if (unitParticles != null)
        {
            cache.AddRange(unitParticles.GetComponentsInChildren<ParticleSystemRenderer>());
        }

        cache.AddRange(fxLight.GetComponentsInChildren<ParticleSystemRenderer>());
        statesRenderers = cache.ToArray();
        _viewRenderers  = viewRenderer.GetComponentsInChildren<SpriteRenderer>();
    }

    public override void PlayAttackSpecialAnimation(UnitView[] targets, float duration)
    {
        base.PlayAttackSpecialAnimation(targets, duration);

        // targets must be non-empty; the position is kept for OnAttack.
        targetPosition = targets[0].GetPivot(UnitPivotType.Center).position;

        // Clears before moving the effects, so no particles remain at the old spots.
        ClearParticles();

        redParticleEffect.transform.position = targetPosition;
        blueParticleEffect.transform.position = GetPivot(UnitPivotType.Center).position;
    }

    public void OnAttackStart()
    {
        fxKnife.Play();

        redParticleEffect.SetActive(true);
        var red = redParticleEffect.GetComponentInChildren<ParticleSystem>();
        // Play(true) also starts child systems.
        red.Play(true);
        redParticleEffect.transform.DOJump(GetPivot(UnitPivotType.Center).position, _effectJumpPower, _effectJumpNum,
            _effectFlyDuration);
    }

    public void OnAttack()
    {
        fxLight.Play(true);

        blueParticleEffect.SetActive(true);
        var blue = blueParticleEffect.GetComponentInChildren<ParticleSystem>();
        blue.Play(true);
        // Flies to the position stored by the last special attack.
        blueParticleEffect.transform.DOJump(targetPosition, _effectJumpPower, _effectJumpNum, _effectFlyDuration);
    }

    private void ClearParticles()
    {
        // Passing true finds the systems even while their objects are inactive, as they are after
        // AttackParticlesOff.
        var red  = redParticleEffect.GetComponentInChildren<ParticleSystem>(true);
        var blue = blueParticleEffect.GetComponentInChildren<ParticleSystem>(true);

        red.Stop(true);
        red.Clear(true);

        blue.Stop(true);
        blue.Clear(true);
    }

    public void AttackParticlesOff()
    {
        fxKnife.Stop();
        fxLight.Stop(true);

        blueParticleEffect.SetActive(false);
        redParticleEffect.SetActive(false);
    }

    public override void PlayDeathAnimation(int indexForSwarm = -1)
    {
        base.PlayDeathAnimation(indexForSwarm);
        fxLight.Stop(true);
    }


    public override void FlipView()
    {
        base.FlipView();

        // Mirrors the knife and light together with the sprite, so effects face the same way.
        fxKnife.transform.localScale = new Vector3(fxKnife.transform.localScale.x * -1,
            fxKnife.transform.localScale.y, fxKnife.transform.localScale.z);

        fxLight.transform.localScale = new Vector3(fxLight.transform.localScale.x * -1,
            fxLight.transform.localScale.y, fxLight.transform.localScale.z);
    }

    public override void ResetUnit()
    {
        base.ResetUnit();

        fxKnife.transform.localScale = new Vector3(Mathf.Abs(fxKnife.transform.localScale.x),
            fxKnife.transform.localScale.y, fxKnife.transform.localScale.z);

        fxLight.transform.localScale = new Vector3(Mathf.Abs(fxLight.transform.localScale.x),
            fxLight.transform.localScale.y, fxLight.transform.localScale.z);
    }
}
