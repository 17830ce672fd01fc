/*
 * Drives a unit with an Animator and sprites. Facing is the sign of viewRenderer's x scale:
 * FlipView negates it, IsFlipped tests for negative and ResetUnit restores the absolute value. On
 * awake it gathers sprite renderers under viewRenderer and particle renderers from both particle
 * systems. Visibility and sorting layer are applied to both sets, while the layer and order are
 * read back from the first sprite. When a bullet exists, an attack tweens it to the target's
 * center over the duration and then ends the attack.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class UnitViewSprite : UnitView
{
    /// <summary>
    /// Hashed once so that each Play call skips string hashing.
    /// </summary>
    private   static readonly int   AttackAnimName  = Animator.StringToHash("Attack");
    private   static readonly int   SpecialAnimName = Animator.StringToHash("Special");
    private   static readonly int   HitAnimName     = Animator.StringToHash("Hit");
    private   static readonly int   IdleAnimName    = Animator.StringToHash("Idle");

    public ParticleSystem attackParticles;
    public ParticleSystem unitParticles;

    public GameObject viewRenderer;

    protected Animator animator;

    /// <summary>
    /// Particle renderers kept in step with the sprites for visibility and sorting layer.
    /// </summary>
    protected ParticleSystemRenderer[] statesRenderers;

    protected SpriteRenderer[] _viewRenderers;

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

        statesRenderers = cache.ToArray();

        // OnAwake must run before the visibility, layer and order methods. viewRenderer needs at
        // least one SpriteRenderer, because GetSortingLayer and GetOrderInLayer index element 0.
        _viewRenderers = viewRenderer.GetComponentsInChildren<SpriteRenderer>();
    }

    public override void FlipView()
    {
        base.FlipView();

        // Negating x mirrors the view, and a second flip undoes it.
        viewRenderer.transform.localScale = new Vector3(viewRenderer.transform.localScale.x * -1,
            viewRenderer.transform.localScale.y, viewRenderer.transform.localScale.z);
    }

    public override void SetViewVisible(bool value)
    {
        base.SetViewVisible(value);

        for (int i = 0; i < _viewRenderers.Length; i++)
        {
            _viewRenderers[i].enabled = value;
        }

        for (int i = 0; i < statesRenderers.Length; i++)
        {
            statesRenderers[i].enabled = value;
        }
    }

    public override void SetRenderLayer(string layer, bool initial)
    {
        base.SetRenderLayer(layer, initial);

        for (int i = 0; i < _viewRenderers.Length; i++)
        {
            _viewRenderers[i].sortingLayerName = layer;
        }

        for (int i = 0; i < statesRenderers.Length; i++)
        {
            statesRenderers[i].sortingLayerName = layer;
        }
    }

    public override string GetSortingLayer()
    {
        return _viewRenderers[0].sortingLayerName;
    }

    public override void PlayAttackNormalAnimation(UnitView target, float duration, int indexForSwarm)
    {
        base.PlayAttackNormalAnimation(target, duration, indexForSwarm);

        if (animator != null)
        {
            // Layer -1 with normalized time 0 restarts the state from its first frame even when it
            // is already playing.
            animator.Play(AttackAnimName, -1, 0);
        }

        if (bullet != null && target != null)
        {
            bullet.gameObject.SetActive(true);
            bullet.transform.position = bulletSlot.transform.position;
            bullet.Play();
            // On arrival after duration seconds, the attack ends and "fx_" + PrefabName + "_shoot"
            // plays on the target. Without a bullet or a target, OnAttackEnd is not called here.
            bullet.transform.DOMove(target.GetPivot(UnitPivotType.Center).position, duration).OnComplete(() =>
            {
                OnAttackEnd();
                PlayFxOnTarget(target, "fx_" + PrefabName + "_shoot");
            });
        }
    }

    public override void PlayAttackSpecialAnimation(UnitView[] targets, float duration)
    {
        base.PlayAttackSpecialAnimation(targets, duration);

        if (animator != null)
        {
            animator.Play(SpecialAnimName, -1, 0);
        }

        if (bullet != null && targets != null && targets.Length > 0)
        {
            // Only the first target receives the bullet.
            var target = targets[0];

            bullet.gameObject.SetActive(true);
            bullet.transform.position = bulletSlot.transform.position;
            bullet.Play();
            bullet.transform.DOMove(target.GetPivot(UnitPivotType.Center).position, duration).OnComplete(() =>
            {
                OnAttackEnd();
                PlayFxOnTarget(target, "fx_" + PrefabName + "_shoot");
            });
        }
    }

    public override void PlayHitAnimation(int indexForSwarm = -1)
    {
        base.PlayHitAnimation(indexForSwarm);

        if (animator != null)
        {
            animator.Play(HitAnimName, -1, 0);
        }
    }

    public override void PlayIdleAnimation(int indexForSwarm = -1)
    {
        base.PlayIdleAnimation();

        // Units with no Idle state on layer 0 keep whatever they were playing.
        if (animator != null && animator.HasState(0, IdleAnimName))
        {
            animator.Play(IdleAnimName, -1, 0);
        }
    }

    public override void PlayDeathAnimation(int indexForSwarm = -1)
    {
        base.PlayDeathAnimation();

        if (attackParticles != null)
        {
            attackParticles.Stop();
        }
    }

    public override void ResetUnit()
    {
        base.ResetUnit();

        var tempScale = new Vector3();
        // The absolute value unflips the view however many flips came before.
        tempScale.x = Mathf.Abs(viewRenderer.transform.localScale.x);
        tempScale.y = viewRenderer.transform.localScale.y;
        tempScale.z = viewRenderer.transform.localScale.z;

        viewRenderer.transform.localScale = tempScale;
    }

    #region Animation events

    public void OnAttackStart()
    {
        if (attackParticles != null)
        {
            // Stopping first makes Play restart the effect from the beginning.
            attackParticles.Stop();
            attackParticles.Play();
        }
    }

    public void OnAttack()
    {
    }

    public override void OnAttackEnd()
    {
        // Stops the attack particles before the base end logic runs.
        if (attackParticles != null)
        {
            attackParticles.Stop();
        }

        base.OnAttackEnd();
    }

    #endregion

    public override int GetOrderInLayer()
    {
        return _viewRenderers[0].sortingOrder;
    }

    public override bool IsFlipped()
    {
        return viewRenderer.transform.localScale.x < 0;
    }
}
