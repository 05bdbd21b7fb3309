// Replacement for DOTween (DG.Tweening): Transform shortcuts that move, rotate, scale, punch and shake over frames.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static float OutQuad(float p) => 1f - (1f - p) * (1f - p);

        private static Tweener To(Transform target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end)
        {
            Vector3 start = default;
            return new Tweener(target, duration, () => start = get(), p => set(p >= 1f ? end : Vector3.LerpUnclamped(start, end, OutQuad(p))));
        }

        private static Tweener To(Transform target, float duration, Func<Quaternion> get, Action<Quaternion> set, Quaternion end)
        {
            Quaternion start = default;
            return new Tweener(target, duration, () => start = get(), p => set(p >= 1f ? end : Quaternion.SlerpUnclamped(start, end, OutQuad(p))));
        }

        private static Tweener Wobble(Transform target, float duration, Func<float, Vector3> offset)
        {
            Vector3 start = default;
            return new Tweener(target, duration, () => start = target.localScale, p => target.localScale = p >= 1f ? start : start + offset(p));
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () => target.position, v => target.position = v, endValue);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () => target.localPosition, v => target.localPosition = v, endValue);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            float start = 0f;
            return new Tweener(target, duration, () => start = target.localPosition.x, p =>
            {
                var position = target.localPosition;
                position.x = p >= 1f ? endValue : start + (endValue - start) * OutQuad(p);
                target.localPosition = position;
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () => target.localScale, v => target.localScale = v, endValue);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () => target.localRotation, q => target.localRotation = q, Quaternion.Euler(endValue));

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            To(target, duration, () => target.rotation, q => target.rotation = q, endValue);

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Wobble(target, duration, p =>
            {
                float wave = MathF.Sin(p * MathF.PI * (Math.Max(1, vibrato) + 1) * 0.5f) * (1f - p);
                return punch * (wave < 0f ? wave * Math.Clamp(elasticity, 0f, 1f) : wave);
            });

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            Wobble(target, duration, p =>
            {
                float amount = strength * (fadeOut ? 1f - p : 1f);
                return new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * amount;
            });

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
