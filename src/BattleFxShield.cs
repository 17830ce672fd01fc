/*
 * Shield effect that Init centres on a unit and sizes, keeping its sparks hidden until MakeSparks.
 * Its start plays only the sound and does not replay the Animator state. TurnOff sets the
 * "turnOff" trigger, and FinalizeTurnOffEffect completes the effect, which raises the completion
 * event.
 */
using UnityEngine;
using System.Collections;

public class BattleFxShield : BattleFX
{
    public ParticleSystem sparks;

    public void Init(UnitView unit, Vector3 size, Vector3 center)
    {
        transform.position = center;
        particles.transform.localScale = size;
        sparks.gameObject.SetActive(false);
    }

    protected override IEnumerator StartPlayFx(float delay)
    {
        yield return new WaitForSeconds(delay);

        startTask = null;
        if (fxSound != null)
            fxSound.Play();
    }

    public void MakeSparks()
    {
        sparks.gameObject.SetActive(true);
        sparks.Play();
    }

    public void TurnOff()
    {
        anim.SetTrigger("turnOff");
    }

    public void FinalizeTurnOffEffect()
    {
        CompleteEffect();
    }
}
