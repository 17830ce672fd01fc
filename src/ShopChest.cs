/*
 * Shows one chosen chest and sets the animator's playback speed; the opened and closed handlers
 * raise static events shared by every instance.
 */
using UnityEngine;

public class ShopChest : MonoBehaviour
{
    public GameObject[] chests;
    private Animator _animator;
    public static event Callback OnChestOpenEvent;
    public static event Callback OnChestCloseEvent;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    public void OnChestOpened()
    {
        // Freezes the animation on its open pose until CloseChest sets a nonzero speed.
        _animator.speed = 0f;
        if (OnChestOpenEvent != null)
        {
            OnChestOpenEvent();
            return;
        }
    }

    public void OnChestClosed()
    {
        if (OnChestCloseEvent != null)
        {
            OnChestCloseEvent();
        }
    }

    public void ShowChest(int index)
    {
        for (int i = 0; i < chests.Length; i++)
        {
            // An index outside the array hides every chest.
            chests[i].SetActive(i == index);
        }
        gameObject.SetActive(true);
        _animator.speed = 1f;
    }

    public void CloseChest()
    {
        _animator.speed = 5f;
    }

    public delegate void Callback();
}
