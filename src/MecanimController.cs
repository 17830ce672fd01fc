/*
 * Drives an Animator through Idle, Attack and Hit triggers, hashing each name once in Awake so
 * that every call passes an int id.
 */
using UnityEngine;

public class MecanimController : MonoBehaviour
{
	private Animator animator;
	private int attackId;
	private int hitId;
	private int idleId;
	public float animatorSpeed = 1f;


	private void Awake()
	{
		animator = GetComponent<Animator>();
		// Speed is copied only here, so later changes to animatorSpeed do not reach the Animator.
		animator.speed = animatorSpeed;
		idleId = Animator.StringToHash("Idle");
		attackId = Animator.StringToHash("Attack");
		hitId = Animator.StringToHash("Hit");
	}

	public void Attack()
	{
		animator.SetTrigger(attackId);
	}

	public void TakeHit()
	{
		animator.SetTrigger(hitId);
	}

	public void Idle()
	{
		animator.SetTrigger(idleId);
	}
}
