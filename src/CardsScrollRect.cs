/*
 * A ScrollRect that raises a static event on every pointer press, before any drag begins.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardsScrollRect : ScrollRect, IPointerDownHandler
{
    public delegate void Callback();

    public static event Callback OnScrollBeginDrag;

    public void OnPointerDown(PointerEventData eventData)
    {
        OnScrollBeginDrag?.Invoke();
    }
}
