// Stand-in for Unity's UnityEngine.EventSystems: the current EventSystem, pointer data, raycast results and the pointer handler interfaces.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class PointerEventData
    {
        public EventSystem eventSystem;
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public bool isValid => gameObject != null;
    }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem _current;
        /// <summary>The scene's event system; made on first use, as every scene of the game has one.</summary>
        public static EventSystem current
        {
            get { if (_current == null) _current = new GameObject("EventSystem").AddComponent<EventSystem>(); return _current; }
            set { _current = value; }
        }

        public int pixelDragThreshold = 10;

        /// <summary>Lists the active raycast-target graphics whose rect holds the pointer, topmost (last made) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            var graphics = FindObjectsOfType<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                var g = graphics[i];
                if (g.raycastTarget && g.isActiveAndEnabled && g.rectTransform != null
                    && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position))
                    raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }
    }
}
