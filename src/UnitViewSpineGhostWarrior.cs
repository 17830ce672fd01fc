/*
 * Drives a Spine unit with one body and a buff effect. Most overrides replace the swarm index with
 * -1 before calling the base view. A special attack places buffTrail at the first target's center
 * and arcs it back onto this unit, then activates buffExplosion. The Spine "Hit" event fires that
 * explosion at the unit's center only while it is active. Finishing a move-to deactivates it
 * again, so only one explosion plays per special attack.
 */
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

public class UnitViewSpineGhostWarrior : UnitViewSpine
{
	public GameObject bodySmoke;
	public GameObject buffTrail;
	public ParticleSystem buffExplosion;

	private const string _rightHandAttack = "Attack";
	private const string _leftHandAttack  = "Attack2";

	/// <summary>
	/// Half-unit x offset applied in MoveToTarget so the unit stops beside the target point; the
	/// sign follows facing.
	/// </summary>
	private float      _visualPositionCorrection = 0.5f;
	private Vector3    targetPosition;
	/// <summary>
	/// Z tilts for bodySmoke in each facing; the two values differ by exactly 180 degrees.
	/// </summary>
	private Vector3    defaultRotation = new Vector3(0.0f, 0.00f, -7.36f);
	private Vector3    flippedRotation = new Vector3(0.0f, 0.00f, 172.64f);
	/// <summary>
	/// DOJump settings for buffTrail: 1.4 jump height, one hop, 0.4 seconds.
	/// </summary>
	private float _effectJumpPower = 1.4f;
	private int _effectJumpNum = 1;
	private float _effectFlyDuration = 0.4f;

	public override void PlayAttackNormalAnimation(UnitView target, float duration, int swarmIndex)
	{
		// Hides a trail that a previous special attack may have left active.
		buffTrail.gameObject.SetActive(false);
		base.PlayAttackNormalAnimation(target, duration, swarmIndex);

		if (target != null)
		{
			activeTargets    = new UnitView[1];
			activeTargets[0] = target;
		}
		else
		{
			activeTargets = null;
		}

		// Index 2 plays the right-hand clip; any other value, including -1, plays the left-hand
		// one.
		if (swarmIndex == 2)
		{
			animator.state.SetAnimation(0, _rightHandAttack, false);
		}
		else
		{
			animator.state.SetAnimation(0, _leftHandAttack, false);
		}
	}

	public override void PlayIdleAnimation(int swarmIndex)
	{
		// The base always receives -1, whatever index the caller passed.
		swarmIndex = -1;
		base.PlayIdleAnimation(swarmIndex);
	}

	public override void PlayDeathAnimation(int swarmIndex)
	{
		swarmIndex = -1;
		base.PlayDeathAnimation(swarmIndex);
		idleParticles[0].Clear();
		idleParticles[1].Clear();
	}

	public override void MoveToTarget(int unitLineId, Vector3 targetPosition, int unitTargetLineId, string targetLayer, Transform[] unitsLines, PlayerSide side, int indexForSwarm)
	{
		indexForSwarm = -1;

		// Example: a target at x 3.0 gives 3.5 when flipped and 2.5 otherwise.
		var correctionTargetPosition = IsFlipped()
			? new Vector3(targetPosition.x + _visualPositionCorrection, targetPosition.y, targetPosition.z)
			: new Vector3(targetPosition.x - _visualPositionCorrection, targetPosition.y, targetPosition.z);

		base.MoveToTarget(unitLineId, correctionTargetPosition, unitTargetLineId, targetLayer, unitsLines, side, indexForSwarm);
	}

	public override void MoveFromTarget(Vector3 initialPosition, Transform[] unitsLines, int indexForSwarm)
	{
		// Index 1 skips the return move entirely; every other index moves back with -1.
		if (indexForSwarm == 1)
		{
			return;
		}

		indexForSwarm = -1;
		base.MoveFromTarget(initialPosition, unitsLines, indexForSwarm);
	}

	public override void FlipView()
	{
		base.FlipView();

		bodySmoke.transform.localRotation =
			!IsFlipped()
				? Quaternion.Euler(defaultRotation.x, defaultRotation.y, defaultRotation.z)
				: Quaternion.Euler(flippedRotation.x, flippedRotation.y, flippedRotation.z);
	}

	public override void PlayHitAnimation(int swarmIndex)
	{
		swarmIndex = -1;
		base.PlayHitAnimation(swarmIndex);
	}

	public override void PlayAttackSpecialAnimation(UnitView[] targets, float duration)
	{
		base.PlayAttackSpecialAnimation(targets, duration);

		// targets must hold at least one element, otherwise this throws.
		targetPosition = targets[0].GetPivot(UnitPivotType.Center).position;

		// Stops and clears the trail particles before it is moved, so none are left at the
		// previous position.
		ClearParticles();

		buffTrail.transform.position = targetPosition;
		buffTrail.transform.DOJump(GetPivot(UnitPivotType.CenterTop).position, _effectJumpPower, _effectJumpNum, _effectFlyDuration);
		
		buffTrail.gameObject.SetActive(true);
		buffExplosion.gameObject.SetActive(true);
	}

	protected override void HandleEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		// Reacts only to "Hit" events, and only between a special attack and the next
		// MoveToComplete.
		if (e.Data.Name != "Hit" || !buffExplosion.gameObject.activeSelf) return;

		buffExplosion.gameObject.transform.position = GetPivot(UnitPivotType.Center).position;
		buffExplosion.Play(true);
		activeTargets = null;
	}

	protected override void MoveToComplete(string targetLayer, int indexForSwarm, bool swarmUnit)
	{
		base.MoveToComplete(targetLayer, indexForSwarm, swarmUnit);
		// Deactivating here makes later Hit events do nothing until the next special attack.
		buffExplosion.gameObject.SetActive(false);
	}

	private void ClearParticles()
	{
		var particles = buffTrail.GetComponentsInChildren<ParticleSystem>();

		foreach (var particle in particles)
		{
			particle.Stop();
			particle.Clear();
		}
	}
}
