// Stand-in for DOTween (DG.Tweening): the shortcut tweens on Transform, CanvasGroup, Graphic and AudioSource.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The snapping argument is ignored here, so positions are never rounded, unlike DOTween,
        /// which snaps values to whole numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            new Tweener(t, duration, () =>
            {
                var from = t.position;
                return (f => t.position = Vector3.Lerp(from, endValue, f), Vector3.Distance(from, endValue));
            });

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) =>
            new Tweener(t, duration, () =>
            {
                var from = t.localPosition;
                return (f => t.localPosition = Vector3.Lerp(from, endValue, f), Vector3.Distance(from, endValue));
            });

        /// <summary>Fast turns the shortest way; FastBeyond360 turns each Euler angle the whole way to its end value.</summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            new Tweener(t, duration, () =>
            {
                if (mode == RotateMode.FastBeyond360)
                {
                    var fromEuler = t.eulerAngles;
                    return (f => t.eulerAngles = Vector3.Lerp(fromEuler, endValue, f), Vector3.Distance(fromEuler, endValue));
                }
                var from = t.rotation;
                var to = Quaternion.Euler(endValue);
                return (f => t.rotation = Quaternion.Slerp(from, to, f), Quaternion.Angle(from, to));
            });

        /// <summary>Turns the transform to face the point.</summary>
        public static Tweener DOLookAt(this Transform t, Vector3 towards, float duration) =>
            new Tweener(t, duration, () =>
            {
                var from = t.rotation;
                var direction = towards - t.position;
                var to = direction == Vector3.zero ? from : Quaternion.LookRotation(direction);
                return (f => t.rotation = Quaternion.Slerp(from, to, f), Quaternion.Angle(from, to));
            });

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            new Tweener(t, duration, () =>
            {
                var from = t.localScale;
                return (f => t.localScale = Vector3.Lerp(from, endValue, f), Vector3.Distance(from, endValue));
            });

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(Vector3.one * endValue, duration);

        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            new Tweener(t, duration, () =>
            {
                var from = t.localScale;
                return (f => t.localScale = from + punch * Punch(f, vibrato, elasticity), 0f);
            }).SetEase(Ease.Linear);

        /// <summary>
        /// As in DOMove, snapping is ignored here, whereas DOTween rounds the positions when it is
        /// true.
        /// </summary>
        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false) =>
            new Tweener(t, duration, () =>
            {
                var from = t.localPosition;
                return (f => t.localPosition = from + punch * Punch(f, vibrato, elasticity), 0f);
            }).SetEase(Ease.Linear);

        /// <summary>Vibrato swings towards the punch that shrink to nothing; the swings back
        /// past the start are scaled by elasticity (0..1).</summary>
        private static float Punch(float f, int vibrato, float elasticity)
        {
            float swing = Mathf.Sin(f * vibrato * 2 * Mathf.PI);
            if (swing < 0) swing *= elasticity;
            return swing * (1 - f);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                float from = target.alpha;
                return (f => target.alpha = Mathf.Lerp(from, endValue, f), Mathf.Abs(endValue - from));
            });

        /// <summary>Fades the colour's alpha (Image, Text and the other graphics).</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                float from = target.color.a;
                return (f =>
                {
                    var color = target.color;
                    color.a = Mathf.Lerp(from, endValue, f);
                    target.color = color;
                }, Mathf.Abs(endValue - from));
            });

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            new Tweener(target, duration, () =>
            {
                float from = target.volume;
                return (f => target.volume = Mathf.Lerp(from, endValue, f), Mathf.Abs(endValue - from));
            });
    }
}
