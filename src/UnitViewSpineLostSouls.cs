/*
 * Animates a unit made of separate skulls, each with its own SkeletonAnimation, while the root
 * renderer stays hidden. Animation methods take a 1-based skull index, so 1 means
 * skullsObjects[0]. Idle and death walk from that index down to 1 and skip skulls already in the
 * death clip. MoveToTarget converts the index to zero-based, and MoveFromTarget and
 * MoveFromComplete use that zero-based form. When a skull returns, or the object is enabled, it is
 * put back at its anchored offset.
 */
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

public class UnitViewSpineLostSouls : UnitViewSpine
{
	public SkeletonAnimation[] skullsObjects;

	/// <summary>
	/// Anchored offset per skull; entry i belongs to skullsObjects[i].
	/// </summary>
	private Vector3[] skullPositionCorrection = new[]
	{
		new Vector3(0.17f, 0.56f, 0),
		new Vector3(-2.8f, -0.90f, 0),
		new Vector3(2.6f, -1.93f, 0)
	};

	protected override void OnAwake()
	{
		animator                    = GetComponent<SkeletonAnimation>();
		// Hides the root mesh so that only the skull meshes are drawn.
		GetComponent<MeshRenderer>().enabled = false;

		viewRenderers = new MeshRenderer[skullsObjects.Length];
		_transforms = new Transform[3];

		for (int i = 0; i < skullsObjects.Length; i++)
		{
			viewRenderers[i] = skullsObjects[i].GetComponent<MeshRenderer>();
			// idleParticles needs an entry for every skull.
			particlesRenders.AddRange(idleParticles[i].GetComponentsInChildren<ParticleSystemRenderer>());
			_transforms[i] = skullsObjects[i].transform;
		}
	}

	private void OnEnable()
	{
		ResetSkullsPosition();
	}

	private void ResetSkullsPosition()
	{
		for (int i = 0; i < skullsObjects.Length; i++)
		{
			skullsObjects[i].GetComponent<RectTransform>().anchoredPosition = skullPositionCorrection[i];
		}
	}

	public override void PlayAttackNormalAnimation(UnitView target, float duration, int skullIndex)
	{
		base.PlayAttackNormalAnimation(target, duration, skullIndex);

		if (target != null)
		{
			activeTargets    = new UnitView[1];
			activeTargets[0] = target;
		}
		else
		{
			activeTargets = null;
		}

		// Converts the 1-based index: skullIndex 1 animates skullsObjects[0].
		skullsObjects[skullIndex - 1].state.SetAnimation(0, attackAnimationName, false);
	}

	public override void PlayIdleAnimation(int skullIndex)
	{
		// Example: skullIndex 2 visits skulls 2 then 1. A playing idle is not restarted.
		for (int i = skullIndex; i > 0; i--)
		{
			var trackEntry = skullsObjects[i - 1].state.GetCurrent(0);

			if (trackEntry != null)
			{
				if (trackEntry.Animation.Name.Equals(deathAnimationName))
				{
					continue;
				}
			}

			// Example: i = 3 builds "03_idle".
			var animName = "0" + i + "_" + "idle";

			if (trackEntry == null || !trackEntry.Animation.Name.Equals(animName))
			{
				skullsObjects[i - 1].state.SetAnimation(0, animName, true);
			}
		}
	}

	private void PlayIdleForCurrentSkull(int skullIndex)
	{
		var animName = "0" + skullIndex + "_" + "idle";
		skullsObjects[skullIndex - 1].state.SetAnimation(0, animName, true);
	}

	public override void PlayDeathAnimation(int skullIndex)
	{
		base.PlayDeathAnimation(skullIndex);

		// Same downward walk as idle; skulls already playing the death clip are left alone.
		for (int i = skullIndex; i > 0; i--)
		{
			var trackEntry = skullsObjects[i - 1].state.GetCurrent(0);

			if (trackEntry != null)
			{
				if (trackEntry.Animation.Name.Equals(deathAnimationName))
				{
					continue;
				}
			}

			skullsObjects[i - 1].state.SetAnimation(0, deathAnimationName, false);
		}
	}

	public override void MoveToTarget(int unitLineId, Vector3 targetPosition, int unitTargetLineId, string targetLayer, Transform[] unitsLines, PlayerSide side, int indexForSwarm)
	{
		// Converts the 1-based index to zero-based before the base sees it.
		indexForSwarm--;
		base.MoveToTarget(unitLineId, targetPosition, unitTargetLineId, targetLayer, unitsLines, side, indexForSwarm);
	}

	public override void MoveFromTarget(Vector3 initialPosition, Transform[] unitsLines, int indexForSwarm)
	{
		// Zero-based index here; a skull in the death clip stays where it is.
		var trackEntry = skullsObjects[indexForSwarm].state.GetCurrent(0);

		if (trackEntry.Animation.Name.Equals(deathAnimationName))
		{
			return;
		}

		base.MoveFromTarget(initialPosition, unitsLines, indexForSwarm);
	}

	public override void MoveFromComplete(int indexForSwarm)
	{
		SetOrderInLayer(DefaultOrderInLayer);
		SetRenderLayerForSwarm(indexForSwarm, DefaultSortingLayer);
		// Restores the skull's offset, then passes idle a 1-based index.
		skullsObjects[indexForSwarm].GetComponent<RectTransform>().anchoredPosition = skullPositionCorrection[indexForSwarm];
		PlayIdleForCurrentSkull(indexForSwarm + 1);
	}

	public override void PlayHitAnimation(int skullIndex)
	{
		base.PlayHitAnimation(skullIndex);
		// A hit plays the death clip on that skull alone and stops its idle particles.
		skullsObjects[skullIndex - 1].state.SetAnimation(0, deathAnimationName, false);

		idleParticles[skullIndex - 1].Stop();
	}

	public override void FlipView()
	{
		base.FlipView();

		for (int i = 0; i < skullsObjects.Length; i++)
		{
			// Toggles each skull's flip; ResetUnit forces every skull back to unflipped.
			skullsObjects[i].skeleton.FlipX = !skullsObjects[i].skeleton.FlipX;
		}
	}

	public override void ResetUnit()
	{
		base.ResetUnit();

		for (int i = 0; i < skullsObjects.Length; i++)
		{
			skullsObjects[i].skeleton.FlipX = false;
		}
	}
}
