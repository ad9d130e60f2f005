// Stand-in for DG.Tweening.ShortcutExtensions: the DO* shortcuts the game calls on Transform and Material.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// DOTween's DOMove and DOMoveY also take an optional snapping flag that rounds the values
        /// to whole numbers; these stub versions take none and always write unrounded values.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            return TweenManager.Add(new DelegateTweener(target, duration,
                () => start = target.position,
                e => target.position = start + (endValue - start) * e));
        }

        // Only y is written; x and z are read back each update, so other tweens on them still work.
        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            float start = 0f;
            return TweenManager.Add(new DelegateTweener(target, duration,
                () => start = target.position.y,
                e =>
                {
                    Vector3 p = target.position;
                    p.y = start + (endValue - start) * e;
                    target.position = p;
                }));
        }

        // DOTween's default "fast" rotation: each Euler angle turns the short way (at most 180 degrees).
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            // DOTween's DORotate also takes a RotateMode argument; this stub takes none and always
            // rotates as in Fast.
            Vector3 start = Vector3.zero;
            Vector3 change = Vector3.zero;
            return TweenManager.Add(new DelegateTweener(target, duration,
                () =>
                {
                    start = target.rotation.eulerAngles;
                    change = new Vector3(ShortAngle(endValue.x - start.x), ShortAngle(endValue.y - start.y), ShortAngle(endValue.z - start.z));
                },
                e => target.rotation = Quaternion.Euler(start.x + change.x * e, start.y + change.y * e, start.z + change.z * e)));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            return TweenManager.Add(new DelegateTweener(target, duration,
                () => start = target.localScale,
                e => target.localScale = start + (endValue - start) * e));
        }

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
        {
            Color start = Color.white;
            return TweenManager.Add(new DelegateTweener(target, duration,
                () => start = target.GetColor(property),
                e => target.SetColor(property, new Color(
                    start.r + (endValue.r - start.r) * e,
                    start.g + (endValue.g - start.g) * e,
                    start.b + (endValue.b - start.b) * e,
                    start.a + (endValue.a - start.a) * e))));
        }

        private static float ShortAngle(float delta)
        {
            delta %= 360f;
            if (delta > 180f)
            {
                delta -= 360f;
            }
            else if (delta < -180f)
            {
                delta += 360f;
            }
            return delta;
        }
    }
}
