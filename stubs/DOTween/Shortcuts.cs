// Stand-in for DOTween's Transform shortcuts (DG.Tweening.ShortcutExtensions): each sets its property every frame.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>Kills the running tweens whose target is this object (without completing them).</summary>
        public static int DOKill(this Component target) => TweenManager.KillByTarget(target);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            new ValueTweener<Vector3>(target, () => target.position, v => target.position = v, endValue, duration, Vector3.Lerp);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.localPosition.x, v => { Vector3 p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.localPosition.y, v => { Vector3 p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.localPosition.z, v => { Vector3 p = target.localPosition; p.z = v; target.localPosition = p; }, endValue, duration, Mathf.LerpUnclamped);

        /// <summary>RotateMode.Fast: the shortest way to the end rotation.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode) =>
            new ValueTweener<Quaternion>(target, () => target.localRotation, v => target.localRotation = v, Quaternion.Euler(endValue), duration, Quaternion.Slerp);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration, Vector3.Lerp);

        /// <summary>Harmonic shake of the local position around its start (vibrato half-waves, fading out if asked); ends where it began.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut, ShakeRandomnessMode randomnessMode) =>
            new ValueTweener<Vector3>(target, () => target.localPosition, v => target.localPosition = v, Vector3.zero, duration,
                (start, _, p) =>
                {
                    if (p >= 1f) return start;
                    // The randomness argument is not used here: every offset lies along strength
                    // as a sine of vibrato half-waves, scaled by 1 − p when fading out, whereas
                    // DOTween varies each shake's direction by up to randomness degrees. For
                    // example, vibrato 10 at p 0.05 gives sin(π/2) × 0.95, so 0.95 × strength.
                    Vector3 offset = strength * (Mathf.Sin(p * vibrato * Mathf.PI) * (fadeOut ? 1f - p : 1f));
                    if (snapping) offset = new Vector3(Mathf.Round(offset.x), Mathf.Round(offset.y), Mathf.Round(offset.z));
                    return start + offset;
                }, eased: false);
    }
}
