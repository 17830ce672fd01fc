/*
 * Drives a Spine-skeleton unit in battle: it plays attack, special, idle, hit and death
 * animations, moves the unit to and from its target with DOTween, and keeps every renderer on the
 * right sorting layer and order. OnAwake collects the mesh and particle renderers, and OnStart
 * reads the attack animation's event times to size the tween durations. Attack calls store the
 * targets in activeTargets, and the Spine event callback later reads them to fire the bullet and
 * the hit effects, then clears them. While a move tween runs, each update compares the unit's
 * height with the battle lines to change its sorting layer. The return trip restores the default
 * layer and order. Subclasses change the hammer, particle and position handling for particular
 * units.
 */
using DG.Tweening;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AnimationState = Spine.AnimationState;
using Event = Spine.Event;

/// <summary>
/// Spine-based unit view; Spine's own SkeletonAnimation and an optional Unity Animator may both be
/// driven by the same calls.
/// </summary>
public class UnitViewSpine : UnitView
{
    public SpriteRenderer spriteWeapon;
    public SpriteRenderer spriteShield;
    public ParticleSystem attackParticles;
    public ParticleSystem[] idleParticles;
    /// <summary>
    /// One transform per swarm member, chosen by indexForSwarm; if the inspector leaves it empty,
    /// OnAwake fills it with the root transform alone, so non-swarm moves use index 0.
    /// </summary>
    public Transform[] _transforms;

    private Animator animatorUnity;
    internal SkeletonAnimation animator;
    /// <summary>
    /// Either the single MeshRenderer or every part renderer of a SkeletonRenderSeparator; element
    /// 0 is the reference for reading the current sorting layer and order.
    /// </summary>
    protected MeshRenderer[] viewRenderers;
    protected float moveForwardDuration;
    protected float moveBackwardDuration;
    protected float bulletMoveDuration;
    private bool hasSpecialAttack;
    /// <summary>
    /// Non-null while the rage coroutine runs, so a second rage request is ignored until it
    /// finishes.
    /// </summary>
    private Coroutine rageAnimation;
    /// <summary>
    /// Instance ID of the target's line, saved by MoveToTarget so MoveFromTarget can start its
    /// layer tracking from that line.
    /// </summary>
    protected int targetMoveLineId;
    /// <summary>
    /// Targets of the attack in progress; set by the attack calls and cleared by HandleEvent on the
    /// Hit event.
    /// </summary>
    protected UnitView[] activeTargets;
    /// <summary>
    /// Renderers of the attack and idle particle systems, kept so layer and order changes reach the
    /// particles as well.
    /// </summary>
    protected List<ParticleSystemRenderer> particlesRenders = new List<ParticleSystemRenderer>();

    public const string moveForwardEventName = "MoveForward";
    public const string moveForwardEndEventName = "MoveForwardEnd";
    public const string moveBackwardEventName = "MoveBackward";
    public const string moveBackwardEndEventName = "MoveBackwardEnd";
    public const string hitEventName = "Hit";
    public const string startBulletEventName = "StartBullet";
    public const string deathAnimationName = "Death";
    public const string hitAnimationName = "Hit";
    public const string idleAnimationName = "Idle";
    public const string attackAnimationName = "Attack";
    public const string specialAnimationName = "Special";

    protected override void OnAwake()
    {
        // An empty transform list would break every indexed move, so it falls back to the unit's
        // own transform.
        if (_transforms.Length == 0)
        {
            _transforms = new Transform[] { GetComponent<Transform>() };
        }
        animator = GetComponent<SkeletonAnimation>();
        animatorUnity = GetComponent<Animator>();
        SkeletonRenderSeparator meshRendererSeparator = GetComponent<SkeletonRenderSeparator>();
        // Without a separator the skeleton draws through one MeshRenderer; with one, each part
        // renderer must be enabled, layered and ordered separately.
        if (meshRendererSeparator == null)
        {
            viewRenderers = new MeshRenderer[1];
            viewRenderers[0] = GetComponent<MeshRenderer>();
        }
        else
        {
            viewRenderers = new MeshRenderer[meshRendererSeparator.partsRenderers.Count];
            for (int i = 0; i < meshRendererSeparator.partsRenderers.Count; i++)
            {
                viewRenderers[i] = meshRendererSeparator.partsRenderers[i].MeshRenderer;
            }            
        }

        if (attackParticles != null)
        {
            // GetComponentsInChildren includes the particle system's own object, so nested
            // emitters are layered together with it.
            particlesRenders.AddRange(attackParticles.GetComponentsInChildren<ParticleSystemRenderer>());
        }

        if (idleParticles != null)
        {
            for (int i = 0; i < idleParticles.Length; i++)
            {
                particlesRenders.AddRange(idleParticles[i].GetComponentsInChildren<ParticleSystemRenderer>());
            }
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        var moveForwardStartTime = 0f;
        var moveForwardEndTime = 0f;
        var moveBackwardStartTime = 0f;
        var moveBackwardEndTime = 0f;
        var hitMaxTime = 0f;
        var startBulletTime = 0f;

        // Event times come from the Attack animation's event timelines, so these durations match
        // the artwork without manual tuning.
        var animations = animator.state.Data.SkeletonData.Animations;
        // Find returns the first animation named exactly "Attack"; the name match is
        // case-sensitive.
        var attackAnimation = animations.Find(a => a.Name.Equals(attackAnimationName));

        foreach (var timeLine in attackAnimation.Timelines)
        {
            var eventTimeLine = timeLine as EventTimeline;
            if (eventTimeLine != null)
            {
                for (int j = 0; j < eventTimeLine.Events.Length; j++)
                {
                    var eventName = eventTimeLine.Events[j].Data.Name;
                    var time = eventTimeLine.Events[j].Time;

                    // Only the listed event names are recorded; if one name appears more than
                    // once, its last occurrence in timeline order is kept, and an event that never
                    // appears leaves its time at 0.
                    if (eventName.Equals(moveForwardEventName))
                    {
                        moveForwardStartTime = time;
                    }
                    else if (eventName.Equals(moveForwardEndEventName))
                    {
                        moveForwardEndTime = time;
                    }
                    else if (eventName.Equals(moveBackwardEventName))
                    {
                        moveBackwardStartTime = time;
                    }
                    else if (eventName.Equals(moveBackwardEndEventName))
                    {
                        moveBackwardEndTime = time;
                    }
                    else if (eventName.Equals(hitEventName))
                    {
                        hitMaxTime = time;
                    }
                    else if (eventName.Equals(startBulletEventName))
                    {
                        startBulletTime = time;
                    }
                }
            }
        }

        hasSpecialAttack = animations.Exists(a => a.Name.Equals(specialAnimationName));
        // Event times are in animation seconds, so dividing by timeScale gives real seconds; e.g.
        // MoveForward at 0.2 and MoveForwardEnd at 0.6 with timeScale 2 give (0.6 - 0.2) / 2 = 0.2
        // s.
        moveForwardDuration = (moveForwardEndTime - moveForwardStartTime) / animator.timeScale;
        moveBackwardDuration = (moveBackwardEndTime - moveBackwardStartTime) / animator.timeScale;
        // The bullet flight runs from StartBullet to Hit, so the projectile reaches the target
        // just as the Hit event fires.
        bulletMoveDuration = (hitMaxTime - startBulletTime) / animator.timeScale;

        // The handler is attached after the durations are set, so events never see uninitialized
        // timing values.
        animator.state.Event += new AnimationState.EventDelegate(HandleEvent);
    }

    protected virtual void HandleEvent(AnimationState state, int trackIndex, Event e)
    {
        if (e.Data.Name == startBulletEventName)
        {
            // A bullet is only fired at exactly one target; multi-target attacks skip the
            // projectile and rely on the Hit effects alone.
            if (bullet != null && activeTargets != null && activeTargets.Length == 1)
            {
                bullet.gameObject.SetActive(true);
                // The bullet starts from the bullet slot's current world position on every shot,
                // so moves and flips between shots do not matter.
                bullet.transform.position = bulletSlot.transform.position;
                bullet.Play();

                bullet.transform.DOMove(
                    activeTargets[0].GetPivot(UnitPivotType.Center).position,
                    bulletMoveDuration).OnComplete(() =>
                    {
                        OnAttackEnd();
                    });
            }
        }
        else if (e.Data.Name == hitEventName)
        {
            if (activeTargets != null)
            {
                for (int i = 0; i < activeTargets.Length; i++)
                {
                    // Effect names are built from the prefab name, e.g. a prefab named "archer"
                    // plays "fx_archer_shoot" on each target.
                    PlayFxOnTarget(activeTargets[i], "fx_" + PrefabName + "_shoot");
                }
            }

            // Clearing the targets stops any further Hit event in the same animation from
            // replaying the effects.
            activeTargets = null;
        }
    }

    public override void FlipView()
    {
        base.FlipView();

        // Flipping toggles the skeleton's horizontal mirror, so two flips return the unit to its
        // original facing.
        animator.skeleton.FlipX = !animator.skeleton.FlipX;
    }

    public override void PlayAttackNormalAnimation(UnitView target, float duration, int indexForSwarm = -1)
    {
        base.PlayAttackNormalAnimation(target, duration, indexForSwarm);

        // Swarm members (index 0 or above) only get the base behaviour; the shared skeleton
        // animation is played only for non-swarm calls.
        if (indexForSwarm < 0)
        {
            if (target != null)
            {
                activeTargets = new UnitView[1];
                activeTargets[0] = target;
            }
            else
            {
                activeTargets = null;
            }

            if (animatorUnity != null)
            {
                animatorUnity.Play(attackAnimationName);
            }

            // Track 0 is replaced without looping, so the attack plays once and any idle on that
            // track is interrupted.
            animator.state.SetAnimation(0, attackAnimationName, false);
        }
    }

    public override void PlayAttackSpecialAnimation(UnitView[] targets, float duration)
    {
        base.PlayAttackSpecialAnimation(targets, duration);

        activeTargets = targets;

        if (animatorUnity != null)
        {
            animatorUnity.Play(specialAnimationName);
        }

        // Units whose skeleton has no "Special" animation play the normal attack instead, but
        // still keep the whole target list.
        if (hasSpecialAttack)
        {
            animator.state.SetAnimation(0, specialAnimationName, false);
        }
        else
        {
            animator.state.SetAnimation(0, attackAnimationName, false);
        }        
    }

    public override void PlayIdleAnimation(int indexForSwarm = -1)
    {
        if (indexForSwarm < 0)
        {
            var current = animator.state.GetCurrent(0);
            // Idle is only set when track 0 is empty or holds another animation, so a running idle
            // loop is not restarted from its first frame.
            if (current == null || !current.Animation.Name.Equals(idleAnimationName))
            {
                animator.state.SetAnimation(0, idleAnimationName, true);
            }
        }
    }

    public override void PlayDeathAnimation(int indexForSwarm = -1)
    {
        // The base is called with the default index, whatever index this call received.
        base.PlayDeathAnimation();

        if (attackParticles != null)
        {
            // Particles are stopped before the death animation so attack and idle effects do not
            // keep playing on a dead unit.
            attackParticles.Stop();
        }

        if (idleParticles != null)
        {
            for (int i = 0; i < idleParticles.Length; i++)
            {
                idleParticles[i].Stop();
            }
        }

        if (indexForSwarm < 0)
        {
            if (animatorUnity != null)
            {
                // The Unity Animator, if present, returns to its Idle state while the skeleton
                // plays Death once on track 0.
                animatorUnity.Play(idleAnimationName);
            }

            animator.state.SetAnimation(0, deathAnimationName, false);
        }
    }

    public override void PlayHitAnimation(int indexForSwarm = -1)
    {
        base.PlayHitAnimation();

        if (indexForSwarm < 0)
        {
            animator.state.SetAnimation(0, hitAnimationName, false);
        }
    }

    public override void PlayRageAnimation()
    {
        if (rageAnimation != null)
        {
            return;
        }

        // The skeleton turns red at once; the coroutine then starts its own fade from white.
        animator.skeleton.SetColor(Color.red);
        rageAnimation = StartCoroutine(AnimateRage());
    }

    /// <summary>
    /// Tints the skeleton white to red over 0.5 s, holds 0.5 s, fades back to white over 0.5 s,
    /// then clears rageAnimation so rage can run again.
    /// </summary>
    private IEnumerator AnimateRage()
    {
        const float duration = 0.5f;

        float ellapsedTime = 0f;
        while (ellapsedTime < duration)
        {
            // Elapsed time grows by the frame delta, so the lerp factor goes from 0 towards 1;
            // e.g. after 0.25 s it is 0.5, a mid tint.
            animator.skeleton.SetColor(Color.Lerp(Color.white, Color.red, ellapsedTime/ duration));

            ellapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(duration);

        ellapsedTime = 0f;
        while (ellapsedTime < duration)
        {
            animator.skeleton.SetColor(Color.Lerp(Color.red, Color.white, ellapsedTime / duration));

            ellapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // The loop stops just short of factor 1, so white is set explicitly at the end.
        animator.skeleton.SetColor(Color.white);
        rageAnimation = null;
    }

    public override void MoveToTarget(int unitLineId, Vector3 targetPosition, int unitTargetLineId, string targetLayer, Transform[] unitsLines, PlayerSide side, int indexForSwarm)
    {
        int currMoveSlot = 0;
        // A negative index marks a non-swarm unit, which then uses transform index 0.
        var swarmUnit = indexForSwarm > -1;
        
        if (!swarmUnit)
        {
            indexForSwarm = 0;
        }

        // Finds which line the unit stands on by instance ID; if no line matches, tracking starts
        // from slot 0, and if several match, the last one wins.
        for (int i = 0; i < unitsLines.Length; i++)
        {
            if (unitLineId == unitsLines[i].GetInstanceID())
            {
                currMoveSlot = i;
            }
        }

        // Order 0 is set for the move; MoveFromComplete restores the default order afterwards.
        SetOrderInLayer(0);

        targetMoveLineId = unitTargetLineId;

        // Direction is decided once from the root transform's height, not from the swarm member's
        // transform.
        var moveUp = targetPosition.y > transform.position.y;

        _transforms[indexForSwarm].DOMove(targetPosition, moveForwardDuration).OnUpdate(() =>
        {
            // The lambda passes the slot found at the start, and MoveToUpdate receives it by
            // value, so each frame searches again from that original slot.
            MoveToUpdate(indexForSwarm, currMoveSlot, unitsLines, moveUp, swarmUnit);
        }).OnComplete(() =>
        {
            MoveToComplete(targetLayer, indexForSwarm, swarmUnit);
        });

    }

    private void MoveToUpdate(int indexForSwarm, int currMoveSlot, Transform[] unitsLines, bool moveUp, bool swarmUnit)
    {
        // The guard covers an empty line array, where slot 0 would be out of range.
        if (currMoveSlot >= 0 && currMoveSlot < unitsLines.Length)
        {
            var changeRenderLayer = false;

            if (moveUp)
            {
                while (_transforms[indexForSwarm].position.y >= unitsLines[currMoveSlot].position.y)
                {
                    changeRenderLayer = true;
                    currMoveSlot--;
                    if (currMoveSlot < 0)
                    {
                        // The index is clamped at the first line so the loop can never read below
                        // index 0.
                        currMoveSlot = 0;
                        break;
                    }
                }
            }
            else if (!moveUp)
            {
                while (_transforms[indexForSwarm].transform.position.y <= unitsLines[currMoveSlot].position.y)
                {
                    changeRenderLayer = true;
                    currMoveSlot++;
                    if (currMoveSlot == unitsLines.Length)
                    {
                        // The index is clamped at the last line so the loop can never read past
                        // the array.
                        currMoveSlot = unitsLines.Length - 1;
                        break;
                    }
                }
            }

            // The layer is only touched after at least one line was crossed; a frame that crosses
            // none keeps the current layer.
            if (changeRenderLayer)
            {
                if (!swarmUnit)
                {
                    SetRenderLayer(unitsLines[currMoveSlot].gameObject.tag, false);
                }
                else
                {
                    SetRenderLayerForSwarm(indexForSwarm, unitsLines[currMoveSlot].gameObject.tag);
                }
            }
        }
    }

    /// <summary>
    /// At arrival the layer snaps to the layer supplied by the caller, regardless of which lines
    /// were crossed.
    /// </summary>
    protected virtual void MoveToComplete(string targetLayer, int indexForSwarm, bool swarmUnit)
    {
        if (!swarmUnit)
        {
            SetRenderLayer(targetLayer, false);
        }
        else
        {
            SetRenderLayerForSwarm(indexForSwarm, targetLayer);
        }
    }

    public override void MoveFromTarget(Vector3 initialPosition, Transform[] unitsLines, int indexForSwarm)
    {
        int currMoveSlot = 0;
        var swarmUnit = indexForSwarm > -1;

        if (!swarmUnit)
        {
            indexForSwarm = 0;
        }

        // The return trip starts tracking from the target line saved by MoveToTarget; if nothing
        // matches, it starts from slot 0.
        for (int i = 0; i < unitsLines.Length; i++)
        {
            if (targetMoveLineId == unitsLines[i].GetInstanceID())
            {
                currMoveSlot = i;
            }
        }

        // The direction uses the root transform's height against the starting position.
        var moveUp = initialPosition.y > transform.position.y;

        _transforms[indexForSwarm].DOMove(initialPosition, moveBackwardDuration).OnUpdate(() =>
        {
            MoveFromUpdate(indexForSwarm, currMoveSlot, unitsLines, moveUp, swarmUnit);
        }).OnComplete(() =>
        {
            MoveFromComplete(indexForSwarm);
        });
    }

    /// <summary>
    /// Same line crossing as MoveToUpdate for the return trip, but without the empty-array guard,
    /// so unitsLines must hold at least one line.
    /// </summary>
    private void MoveFromUpdate(int indexForSwarm, int currMoveSlot, Transform[] unitsLines, bool moveUp, bool swarmUnit)
    {
        var changeRenderLayer = false;

        if (moveUp)
        {
            while (_transforms[indexForSwarm].position.y >= unitsLines[currMoveSlot].position.y)
            {
                changeRenderLayer = true;
                currMoveSlot--;
                if (currMoveSlot < 0)
                {
                    currMoveSlot = 0;
                    break;
                }
            }
        }
        else if (!moveUp)
        {
            while (_transforms[indexForSwarm].position.y <= unitsLines[currMoveSlot].position.y)
            {
                changeRenderLayer = true;
                currMoveSlot++;
                if (currMoveSlot == unitsLines.Length)
                {
                    currMoveSlot = unitsLines.Length - 1;
                    break;
                }
            }
        }

        if (changeRenderLayer)
        {
            if (!swarmUnit)
            {
                SetRenderLayer(unitsLines[currMoveSlot].gameObject.tag, false);
            }
            else
            {
                SetRenderLayerForSwarm(indexForSwarm, unitsLines[currMoveSlot].gameObject.tag);
            }
        }
    }

    /// <summary>
    /// Restores the default order and sorting layer after the return tween finishes, for any swarm
    /// index.
    /// </summary>
    public virtual void MoveFromComplete(int indexForSwarm)
    {
        SetOrderInLayer(DefaultOrderInLayer);
        SetRenderLayer(DefaultSortingLayer, false);
    }

    public override void AddEquipment(Dictionary<ItemType, string> equipment, bool forCharacterPanel = false, bool forPublic = false)
    {
        // Each equipment entry changes one visual; item types other than weapon, shield and armor
        // are ignored.
        foreach (var item in equipment)
        {
            Sprite sprite = null;
            SpriteRenderer spriteRender = null;
            switch (item.Key)
            {
                case ItemType.Weapon:
                    spriteRender = spriteWeapon;
                    // Sprites are loaded from Resources by path; a missing asset yields null,
                    // which clears the weapon sprite.
                    sprite = Resources.Load<Sprite>(GameConfig.EquipmentSpritesPath + item.Value);
                    break;
                case ItemType.Shield:
                    spriteRender = spriteShield;
                    sprite = Resources.Load<Sprite>(GameConfig.EquipmentSpritesPath + item.Value);
                    break;
                case ItemType.Armor:
                    try
                    {
                        // Armor is a skin change: setting the setup pose and reapplying the
                        // animation state makes the new attachments show in the current pose.
                        animator.skeleton.SetSkin(item.Value);
                        animator.skeleton.SetToSetupPose();
                        animator.state.Apply(animator.skeleton);
                    }
                    catch
                    {
                        Debug.LogError("Unknown unit skin: " + item.Value);
                    }
                    break;
                default:
                    break;

            }

            // Only weapon and shield entries get a sprite renderer; armor entries skip the
            // placement step.
            if (spriteRender != null)
            {
                spriteRender.sprite = sprite;
                ItemVisualInfo itemVisualInfo;
                // The character panel lookup takes precedence over the public profile lookup when
                // both flags are set.
                if (forCharacterPanel)
                {
                    itemVisualInfo = CharacterPanel.GetItemVisualInfo(item.Value);
                }
                else if (forPublic)
                {
                    itemVisualInfo = PlayerPublicProfilePanel.GetItemVisualInfo(item.Value);
                }
                else
                {
                    // In battle the placement is looked up per item and prefab, e.g. item "sword"
                    // on prefab "knight" uses key "sword_knight".
                    itemVisualInfo = GameController.GetItemVisualInfo(item.Value + "_" + PrefabName);
                }

                // When no placement is found, the sprite keeps its current local transform.
                if (itemVisualInfo != null)
                {
                    spriteRender.transform.localPosition = itemVisualInfo.localPosition;
                    spriteRender.transform.localRotation = Quaternion.Euler(itemVisualInfo.localEuler);
                    spriteRender.transform.localScale = itemVisualInfo.localScale;
                }
            }
        }
    }

    public override void SetViewVisible(bool value)
    {
        base.SetViewVisible(value);
        for (int i = 0; i < viewRenderers.Length; i++)
        {
            viewRenderers[i].enabled = value;
        }
        if (spriteWeapon != null)
        {
            spriteWeapon.enabled = value;
        }
        if (spriteShield != null)
        {
            spriteShield.enabled = value;
        }
    }

    public override void SetRenderLayer(string layer, bool initial)
    {
        base.SetRenderLayer(layer, initial);

        // The layer is compared with the first renderer; if it already matches, nothing is changed
        // after the base call.
        if (layer.Equals(GetSortingLayer()))
        {
            return;
        }

        for (int i = 0; i < viewRenderers.Length; i++)
        {
            viewRenderers[i].sortingLayerName = layer;
        }

        if (spriteWeapon != null)
        {
            spriteWeapon.sortingLayerName = layer;
        }
        if (spriteShield != null)
        {
            spriteShield.sortingLayerName = layer;
        }

        // Particles follow the unit's layer so effects stay drawn with the body.
        for (int i = 0; i < particlesRenders.Count; i++)
        {
            particlesRenders[i].sortingLayerName = layer;
        }
    }

    /// <summary>
    /// Moves only the swarm member's own renderer and the particle renderer with the same index,
    /// leaving the other members on their layers.
    /// </summary>
    protected virtual void SetRenderLayerForSwarm(int indexForSwarm, string layer)
    {
        viewRenderers[indexForSwarm].sortingLayerName = layer;
        particlesRenders[indexForSwarm].sortingLayerName = layer;
    }

    public override string GetSortingLayer()
    {
        return viewRenderers[0].sortingLayerName;
    }

    /// <summary>
    /// Clears the pending targets, unflips the skeleton, resets its pose and loops idle so a reused
    /// unit starts clean.
    /// </summary>
    public override void ResetUnit()
    {
        base.ResetUnit();

        activeTargets = null;
        animator.skeleton.FlipX = false;
        animator.skeleton.SetToSetupPose();
        animator.state.SetAnimation(0, idleAnimationName, true);
    }

    public override int GetOrderInLayer()
    {
        return viewRenderers[0].sortingOrder;
    }

    public override bool IsFlipped()
    {
        return animator.skeleton.FlipX;
    }

    /// <summary>
    /// Kills tweens whose target is the root transform, which DOMove in the move methods uses
    /// whenever _transforms[index] is that root.
    /// </summary>
    public override void StopMovement()
    {
        transform.DOKill();
    }

    /// <summary>
    /// Shifts every renderer by the same difference so their stacking relative to each other is
    /// kept; e.g. body parts at 5 and 7 set to order 0 get -5 and end at 0 and 2, and the weapon,
    /// shield and particles move by -5 too.
    /// </summary>
    protected override void SetOrderInLayer(int order)
    {
        base.SetOrderInLayer(order);

        var orderDiff = order - viewRenderers[0].sortingOrder;
        for (int i = 0; i < viewRenderers.Length; i++)
        {
            viewRenderers[i].sortingOrder += orderDiff;
        }

        if (spriteWeapon != null)
        {
            spriteWeapon.sortingOrder += orderDiff;
        }
        if (spriteShield != null)
        {
            spriteShield.sortingOrder += orderDiff;
        }

        for (int i = 0; i < particlesRenders.Count; i++)
        {
            particlesRenders[i].sortingOrder += orderDiff;
        }
    }

    /// <summary>
    /// Starts the attack particles if any are assigned.
    /// </summary>
    void OnShootStart()
    {
        if (attackParticles != null)
        {
            attackParticles.Play();
        }
    }

    /// <summary>
    /// Stops the attack particles if any are assigned.
    /// </summary>
    void OnShootEnd()
    {
        if (attackParticles != null)
        {
            attackParticles.Stop();
        }
    }
}

/// <summary>
/// Blacksmith unit with a separate hammer mesh that is shown during the approach and hidden after
/// the return, and whose sorting layer is handled apart from the body's.
/// </summary>
public class UnitViewSpineArcaneBlacksmith : UnitViewSpine
{
    public GameObject hammer;

    private RectTransform _hammerRectTransform;
    /// <summary>
    /// Defaults that ResetUnit restores after flips and scaling changed the hammer.
    /// </summary>
    private Vector3 _hammerDefaultLocalScale = new Vector3(0.35f, 0.35f, 0.35f);
    private Vector3 _hammerDefaultRectPosition = new Vector3(1.1f, 2.05f, 0f);

    /// <summary>
    /// Does not call the base, so particle renderers and the Unity Animator are not collected for
    /// this unit; the transform list gets the base's default entry here.
    /// </summary>
    protected override void OnAwake()
    {
        if (_transforms.Length == 0)
        {
            _transforms = new Transform[] { GetComponent<Transform>() };
        }
        animator = GetComponent<SkeletonAnimation>();
        _hammerRectTransform = hammer.GetComponentInChildren<RectTransform>();
        // The array holds exactly two renderers, body at 0 and hammer at 1, and the layer and
        // order overrides below index them directly.
        viewRenderers = new MeshRenderer[2];
        viewRenderers[0] = GetComponent<MeshRenderer>();
        viewRenderers[1] = hammer.GetComponent<MeshRenderer>();
        hammer.gameObject.SetActive(false);
    }

    public override void MoveToTarget(int unitLineId, Vector3 targetPosition, int unitTargetLineId, string targetLayer, Transform[] unitsLines, PlayerSide side, int indexForSwarm)
    {
        hammer.gameObject.SetActive(true);

        // The stopping point is offset by the hammer's x so the hammer lands on the target; e.g.
        // target x=5 unflipped gives 5 - 1.1 = 3.9, flipped gives 6.1, and y is always lowered by
        // 0.5.
        targetPosition = IsFlipped() ?
                    new Vector3(targetPosition.x + _hammerDefaultRectPosition.x, targetPosition.y - 0.5f, targetPosition.z) :
                    new Vector3(targetPosition.x - _hammerDefaultRectPosition.x, targetPosition.y - 0.5f, targetPosition.z);

        base.MoveToTarget(unitLineId, targetPosition, unitTargetLineId, targetLayer, unitsLines, side, indexForSwarm);
    }

    public override void MoveFromComplete(int indexForSwarm)
    {
        base.MoveFromComplete(indexForSwarm);

        hammer.gameObject.SetActive(false);
    }

    protected override void HandleEvent(AnimationState state, int trackIndex, Event e)
    {
        // Replaces the base handler completely: no bullet is fired, and only a Hit during the
        // Special animation plays the buff effect on the first target.
        if (e.Data.Name == hitEventName && activeTargets != null && animator.AnimationName == specialAnimationName)
        {
            PlayFxOnTarget(activeTargets[0], "fx_blacksmith_buff");
            activeTargets = null;
        }
    }

    public override void FlipView()
    {
        base.FlipView();

        // The hammer's anchored x is mirrored with the skeleton so it stays on the weapon side.
        _hammerRectTransform.anchoredPosition = new Vector3(_hammerRectTransform.anchoredPosition.x * -1, _hammerRectTransform.anchoredPosition.y);
    }

    public override void ResetUnit()
    {
        base.ResetUnit();

        hammer.transform.localScale = _hammerDefaultLocalScale;
        // Resetting to the default anchor matches the unflipped state that the base ResetUnit
        // restores.
        _hammerRectTransform.anchoredPosition = _hammerDefaultRectPosition;
    }

    /// <summary>
    /// Does not call the base: the body stays on the default layer and only the hammer follows the
    /// requested layer, so it can be drawn over other rows during the attack.
    /// </summary>
    public override void SetRenderLayer(string layer, bool initial)
    {
        if (initial)
        {
            // The first call with initial set records the default layer that the body returns to.
            DefaultSortingLayer = layer;
        }
        if (canvas != null)
        {
            canvas.overrideSorting = true;
            canvas.sortingLayerName = layer;
            // The canvas sorts just above the unit's current order by CanvasOrderDelta.
            canvas.sortingOrder = GetOrderInLayer() + CanvasOrderDelta;
        }

        // GetSortingLayer reads the hammer, so this check compares against the hammer's layer.
        if (layer.Equals(GetSortingLayer()))
        {
            return;
        }

        if (viewRenderers[0].sortingLayerName != DefaultSortingLayer)
        {
            viewRenderers[0].sortingLayerName = DefaultSortingLayer;
        }
        viewRenderers[1].sortingLayerName = layer;
    }

    /// <summary>
    /// Reports the hammer's layer, because only the hammer changes layer during moves.
    /// </summary>
    public override string GetSortingLayer()
    {
        return viewRenderers[1].sortingLayerName;
    }

    protected override void SetOrderInLayer(int order)
    {
        base.SetOrderInLayer(order);

        // The difference is taken after the base call, against the body renderer the base has
        // already updated.
        var orderDiff = order - viewRenderers[0].sortingOrder;
        viewRenderers[1].sortingOrder += orderDiff;
    }
}

/// <summary>
/// Unit whose attack particles are turned and mirrored to follow the unit's facing.
/// </summary>
public class UnitViewSpineElemA : UnitViewSpine
{
    const string fxShoot = "fx_elemA_shoot";

    public override void FlipView()
    {
        base.FlipView();

        // Each flip turns the particles 180 degrees about Y and mirrors their local x, so two
        // flips restore them.
        attackParticles.transform.Rotate(new Vector3(0f, 180f, 0f));
        attackParticles.transform.localPosition = new Vector3(attackParticles.transform.localPosition.x * -1, attackParticles.transform.localPosition.y, attackParticles.transform.localPosition.z);
    }

    public override void ResetUnit()
    {
        base.ResetUnit();

        // Reset sets an absolute rotation and a positive x rather than undoing flips, which
        // matches the unflipped skeleton after the base reset.
        attackParticles.transform.rotation = Quaternion.Euler(new Vector3(0f, -90f, 0f));
        attackParticles.transform.localPosition = new Vector3(Mathf.Abs(attackParticles.transform.localPosition.x), attackParticles.transform.localPosition.y, attackParticles.transform.localPosition.z);
    }
}

/// <summary>
/// Unit with separate left and right particle sets, only one of which is shown for the current
/// facing.
/// </summary>
public class UnitViewSpineElemF : UnitViewSpine
{
    public ParticleSystem[] leftParticles;
    public ParticleSystem[] rightParticles;

    /// <summary>
    /// Horizontal gap in world units kept between this unit and its target when it moves in.
    /// </summary>
    private float visualPositionCorrection = 2.2f;

    protected override void OnAwake()
    {
        base.OnAwake();

        // The side particles' renderers join particlesRenders so layer and order changes also
        // reach them.
        for (int i = 0; i < leftParticles.Length; i++)
        {
            particlesRenders.AddRange(leftParticles[i].GetComponentsInChildren<ParticleSystemRenderer>());
        }
        for (int i = 0; i < rightParticles.Length; i++)
        {
            particlesRenders.AddRange(rightParticles[i].GetComponentsInChildren<ParticleSystemRenderer>());
        }

        // Starts facing unflipped: left particles on, right particles off.
        ResetParticles();
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    public override void ResetUnit()
    {
        base.ResetUnit();

        ResetParticles();
    }

    public override void FlipView()
    {
        base.FlipView();

        for (int i = 0; i < leftParticles.Length; i++)
        {
            // With FlipX off only the left set is active, with FlipX on only the right set.
            leftParticles[i].gameObject.SetActive(!animator.skeleton.FlipX);
        }
        for (int i = 0; i < rightParticles.Length; i++)
        {
            rightParticles[i].gameObject.SetActive(animator.skeleton.FlipX);
        }
    }

    private void ResetParticles()
    {
        for (int i = 0; i < leftParticles.Length; i++)
        {
            leftParticles[i].gameObject.SetActive(true);
        }
        for (int i = 0; i < rightParticles.Length; i++)
        {
            rightParticles[i].gameObject.SetActive(false);
        }
    }

    public override void MoveToTarget(int unitLineId, Vector3 targetPosition, int unitTargetLineId, string targetLayer, Transform[] unitsLines, PlayerSide side, int indexForSwarm)
    {
        Vector3 finalResult;

        // Player units stop 2.2 units short on the lower-x side of the target, enemy units on the
        // higher-x side; e.g. target x=10 gives 7.8 or 12.2.
        if (side == PlayerSide.Player)
        {
            finalResult = new Vector3(targetPosition.x - visualPositionCorrection, targetPosition.y, targetPosition.z);
        }
        else
        {
            finalResult = new Vector3(targetPosition.x + visualPositionCorrection, targetPosition.y, targetPosition.z);
        }

        base.MoveToTarget(unitLineId, finalResult, unitTargetLineId, targetLayer, unitsLines, side, indexForSwarm);
    }

    protected override void HandleEvent(AnimationState state, int trackIndex, Event e)
    {
        // The base runs first so the bullet and hit handling stay the same; the particles then run
        // from MoveForwardEnd until MoveBackward.
        base.HandleEvent(state, trackIndex, e);

        if (e.Data.Name == moveForwardEndEventName)
        {
            attackParticles.Play();
        }
        else if (e.Data.Name == moveBackwardEventName)
        {
            attackParticles.Stop();
        }
    }
}

public class UnitViewSpineFrog : UnitViewSpine
{
    /// <summary>
    /// Behaves exactly like the base; this override declares no default for indexForSwarm, so calls
    /// made through this class's type must pass it.
    /// </summary>
    public override void PlayAttackNormalAnimation(UnitView target, float duration, int indexForSwarm)
    {
        base.PlayAttackNormalAnimation(target, duration, indexForSwarm);
    }
}
