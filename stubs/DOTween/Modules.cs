// Stand-in for DOTween's UI and sprite modules (DG.Tweening.DOTweenModuleUI, DOTweenModuleSprite): each shortcut sets its property every frame.
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.alpha, v => target.alpha = v, endValue, duration, Mathf.LerpUnclamped);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping) =>
            new ValueTweener<float>(target, () => target.anchoredPosition.y,
                v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, snapping ? Mathf.Round(v) : v), endValue, duration, Mathf.LerpUnclamped);
    }

    public static class DOTweenModuleSprite
    {
        /// <summary>Times the fade like DOTween does; the sprite's alpha is not kept here (nothing is drawn).</summary>
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => endValue, _ => { }, endValue, duration, Mathf.LerpUnclamped);
    }
}
