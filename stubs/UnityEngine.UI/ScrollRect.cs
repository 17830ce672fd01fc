// Stand-in for Unity's UnityEngine.UI.ScrollRect: holds the scroll position and velocity, and the event a user's scrolling raises.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        /// <summary>The normalized position after a scroll (raised by whoever scrolls: the user, or a test).</summary>
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public Vector2 velocity;
        float _vertical = 1f;
        /// <summary>1 is the top, 0 the bottom.</summary>
        public float verticalNormalizedPosition { get => _vertical; set => _vertical = Mathf.Clamp01(value); }

        public void StopMovement() { velocity = Vector2.zero; }
    }
}
