/*
 * Forwards chest open and close moments to static events that any class can subscribe to, and can
 * freeze the chest's Animator.
 */
using UnityEngine;

public class ChestListener : MonoBehaviour
{
    public delegate void Callback();
    public static event Callback OnOpenChest, OnCloseChest;
    private Animator mAnimator;

    void Awake()
    {
        mAnimator = GetComponent<Animator>();
    }

    public void OnPauseChest()
    {
        // Zero speed holds the animation on its current frame.
        mAnimator.speed = 0f;
    }

    public void OnChestOpened()
    {
        // Null means no subscribers, and invoking it would throw.
        if (OnOpenChest != null)
        {
            OnOpenChest();
        }
    }

    public void OnChestClosed()
    {
        if (OnCloseChest != null)
        {
            OnCloseChest();
        }
    }
}
