// Stand-in for Unity's UnityEngine.UI.ScrollRect: holds the scroll position and velocity.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        public Vector2 velocity;
        float _vertical = 1f;
        /// <summary>1 is the top, 0 the bottom.</summary>
        public float verticalNormalizedPosition { get => _vertical; set => _vertical = Mathf.Clamp01(value); }

        public void StopMovement() { velocity = Vector2.zero; }
    }
}
