// Replacement for DOTween's shortcut extensions (DG.Tweening: transform, UI, sprite and TextMesh Pro tweens) as the game calls them.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// snapping is ignored here and in the other shortcuts, while DOTween rounds the tweened
        /// values to whole numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            new Tweener(target, duration, () => { var s = target.position; return k => target.position = Vector3.Lerp(s, endValue, k); });

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            new Tweener(target, duration, () => { float s = target.position.y; return k => { var p = target.position; p.y = Mathf.Lerp(s, endValue, k); target.position = p; }; });

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            new Tweener(target, duration, () => { float s = target.localPosition.y; return k => { var p = target.localPosition; p.y = Mathf.Lerp(s, endValue, k); target.localPosition = p; }; });

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, duration, () => { var s = target.localScale; return k => target.localScale = Vector3.Lerp(s, endValue, k); });

        /// <summary>Moves to endValue along numJumps arcs of height jumpPower.</summary>
        public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) =>
            new Tweener(target, duration, () => { var s = target.position; return k => target.position = Vector3.Lerp(s, endValue, k) + Vector3.up * (jumpPower * Mathf.Abs(Mathf.Sin(k * Mathf.PI * numJumps))); })
                .SetEase(Ease.Linear);

        /// <summary>Shakes around the start position by up to strength (shrinking to none if fadeOut), then puts it back.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            new Tweener(target, duration, () =>
            {
                // vibrato and randomness are ignored, since every update picks a fresh random
                // offset, and this moves position, whereas DOTween shakes localPosition.
                var s = target.position;
                return k =>
                {
                    float power = k >= 1f ? 0f : strength * (fadeOut ? 1f - k : 1f);
                    target.position = s + new Vector3(Random.Range(-power, power), Random.Range(-power, power), 0f);
                };
            }).SetEase(Ease.Linear);

        /// <summary>Kills the tweens of this target (completing them first if complete); returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.KillTarget(target, complete);

        /// <summary>Sends the tweens of this target to their end (their OnComplete runs); returns how many.</summary>
        public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.CompleteTarget(target);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            new Tweener(target, duration, () => { float s = target.anchoredPosition.y; return k => { var p = target.anchoredPosition; p.y = Mathf.Lerp(s, endValue, k); target.anchoredPosition = p; }; });

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false) =>
            new Tweener(target, duration, () => { float s = target.verticalNormalizedPosition; return k => target.verticalNormalizedPosition = Mathf.Lerp(s, endValue, k); });

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            new Tweener(target, duration, () => { float s = target.color.a; return k => { var c = target.color; c.a = Mathf.Lerp(s, endValue, k); target.color = c; }; });

        public static Tweener DOFade(this TMP_Text target, float endValue, float duration) =>
            new Tweener(target, duration, () => { float s = target.alpha; return k => target.alpha = Mathf.Lerp(s, endValue, k); });
    }
}
