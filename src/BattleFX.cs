/*
 * Base class for pooled battle effects. PlayFX activates the object and starts a coroutine that,
 * after an optional delay, replays the Animator's "FX" state from the start and plays the sound.
 * OnStopFX ends the effect through StopFx unless the particle system loops. Ending goes through
 * CompleteEffect, which stops the particles, disables the Animator and raises the static
 * OnEffectCompleted event, which PrefabsPool handles to reclaim the instance. Reset clears the
 * flip and drops pending coroutines before the instance is reused.
 */
using UnityEngine;
using System.Collections;

public class BattleFX : MonoBehaviour
{
    public delegate void EffectCompleted(BattleFX fx);

    public ParticleSystem particles;
    public Animator anim;
    public AudioSource fxSound;
    public UnitPivotType pivot;
    public bool allowFlip = true;
    public string PrefabName { get; set; }

    /// <summary>
    /// Because the event is static, one handler hears every instance finish.
    /// </summary>
    public static event EffectCompleted OnEffectCompleted;

    /// <summary>
    /// Holds the delayed start while it is pending and is null once it has run or been cancelled,
    /// so StopFx knows whether anything is left to stop.
    /// </summary>
    protected Coroutine startTask;

    ParticleSystemRenderer[] renderers;
    int animationId = Animator.StringToHash("FX");

    private void Awake()
    {
        renderers = GetComponentsInChildren<ParticleSystemRenderer>();
    }

    public virtual void PlayFX(float delay = 0)
    {
        if (anim != null)
            anim.enabled = true;

        gameObject.SetActive(true);

        if (anim != null)
            anim.enabled = true;

        // This must come after SetActive(true), because Unity will not start a coroutine on an
        // inactive object.
        startTask = StartCoroutine(StartPlayFx(delay));
    }

    protected virtual IEnumerator StartPlayFx(float delay)
    {
        yield return new WaitForSeconds(delay);

        startTask = null;
        if (anim != null)
            anim.Play(animationId, -1, 0.0f);
        if (fxSound != null)
            fxSound.Play();
    }

    public virtual void StopFx(bool completeImmidiatelly = true)
    {
        if (startTask != null)
        {
            StopCoroutine(startTask);
            startTask = null;
        }

        // Passing false only cancels the pending start and leaves particles, Animator and the
        // completion event to a later CompleteEffect, which is the path the shield's turn-off
        // takes.
        if (completeImmidiatelly)
            CompleteEffect();
    }

    protected void CompleteEffect()
    {
        if (particles != null)
            particles.Stop();

        if (anim != null)
            anim.enabled = false;

        if (OnEffectCompleted != null)
            OnEffectCompleted(this);
    }

    public void OnStartFX()
    {
        particles.Play();
    }

    public void OnStopFX()
    {
        if (GetComponent<Spine.Unity.SkeletonAnimation>())
        {
            var spineAnim = GetComponent<Spine.Unity.SkeletonAnimation>();
            spineAnim.state.SetAnimation(0, "Special", false);
        }
        
        // A missing or non-looping particle system finishes the effect here; a looping one keeps
        // running until StopFx(true) is called directly.
        if (particles == null || !particles.main.loop)
            StopFx(true);
    }

    public virtual void OnCastFX()
    {

    }

    public void SetRenderLayer(string layer)
    {
        // The renderers are gathered once in Awake, so children added after that keep their own
        // layer.
        for (int i = 0; i < renderers.Length; i++)
            renderers[i].sortingLayerName = layer;
        if (GetComponent<Spine.Unity.SkeletonAnimation>())
        {
            var animObj = GetComponent<Spine.Unity.SkeletonAnimation>();
            animObj.gameObject.GetComponent<MeshRenderer>().sortingLayerName = layer;
        }
    }

    public virtual void Flip()
    {
        // This mirrors the effect by negating its x scale; Reset restores the positive value, so
        // any number of flips is undone.
        if (pivot != UnitPivotType.None && allowFlip)
            transform.localScale = new Vector3(transform.localScale.x * -1.0f, transform.localScale.y, transform.localScale.z);
    }

    public virtual void Reset()
    {
        if (pivot != UnitPivotType.None && allowFlip)
            transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
        // Dropping pending starts keeps a reused instance from playing a leftover sound or
        // animation.
        StopAllCoroutines();
        startTask = null;
    }
}
