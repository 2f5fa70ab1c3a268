using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ALVETRO;
namespace MIVEREX.VisualUtilities{
    using Time = UnityEngine.Time;
    /// <summary>
    /// 동적인 씬 전환 연출을 위해 만들어진 FadeViewController. 현재 뷰 포트 위에 씌운 CanvasGroup의 알파 값을 조정하여 전환 효과를 만들어냅니다.
    /// </summary>
    public class FadeViewController : MonoSingleton<FadeViewController>
    {
        CanvasGroup _canvasGroup;

        /// <summary>
        /// Must run before SetFade, FadeIn or FadeOut; they read _canvasGroup and need a
        /// CanvasGroup on this object.
        /// </summary>
        public static void Init()
        {
            instance._canvasGroup = instance.GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// 일정 비율로 알파 값을 변경하는 연출을 진행합니다.
        /// </summary>
        /// <param name="startAlpha">초기 알파 값</param>
        /// <param name="endAlpha">마지막 알파 값</param>
        /// <param name="duration">연출 시간</param>
        /// <param name="applyAlphaAction">알파 값을 변경할 함수</param>
        /// <param name="callback">완료 후 실행할 함수</param>
        /// <returns>연출 프로세스</returns>
        private static IEnumerator FadeRoutine(float startAlpha, float endAlpha, float duration, Action<float> applyAlphaAction, Action callback = null)
        {
            // Frame-based: progress advances by Time.deltaTime, so the fade pauses while timeScale
            // is 0. A duration of zero or less skips the loop and jumps straight to endAlpha.
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                // Example: t = 0.25, duration 0.5 gives progress 0.5, halfway between startAlpha
                // and endAlpha.
                float progress = t / duration;
                float alpha = Mathf.Lerp(startAlpha, endAlpha, progress);
                applyAlphaAction(alpha);
                yield return null;
            }
            // The loop exits before progress reaches 1, so endAlpha is set explicitly; e.g. with
            // duration 1 the last lerp may stop at progress 0.98.
            applyAlphaAction(endAlpha);
            // One extra frame lets the final alpha render before the callback runs.
            yield return null;
            callback?.Invoke();
        }
        /// <summary>
        /// 전환할 알파 값을 설정합니다.
        /// </summary>
        /// <param name="fadePercent">0 투명 1 불투명</param>
        public static void SetFade(float fadePercent)
        {
            // Values outside 0 to 1 are clamped, e.g. 1.5 becomes 1.
            fadePercent = Mathf.Clamp01(fadePercent);
            instance._canvasGroup.alpha = fadePercent;
        }

        /// <summary>
        /// 이미지에 대해 일정 비율의 페이드 인 연출을 진행합니다.
        /// 알파 값을 1로 지정합니다.
        /// </summary>
        /// <param name="image">연출 대상 이미지</param>
        /// <param name="duration">연출 시간</param>
        public static IEnumerator FadeImageIn(Image image, float duration = 1, Action callback = null)
        {
            // The object must be active before the fade starts, or the change would not be seen.
            image.gameObject.SetActive(true);
            // Starts from the image's current alpha, so a fade already partway through continues
            // from there rather than jumping. Only alpha changes; RGB is kept.
            return FadeRoutine(image.color.a, 1f, duration, delegate (float newAlpha)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, newAlpha);
            },
            callback);
        }

        /// <summary>
        /// 전체 뷰포트에 대한 페이드 아웃 연출을 진행합니다.
        /// 알파 값을 1로 지정합니다.
        /// </summary>
        /// <remarks>
        /// 씬 전환이나 동적인 연출에 사용됩니다.
        /// </remarks>
        /// <param name="duration">연출 시간</param>
        public static IEnumerator FadeOut(float duration = 1, Action callback = null)
        {
            // Alpha 1 makes the overlay opaque, so here "out" covers the view and FadeIn clears
            // it.
            return FadeRoutine(instance._canvasGroup.alpha, 1f, duration, delegate (float newAlpha)
            {
                instance._canvasGroup.alpha = newAlpha;
            },
            callback);
        }

        /// <summary>
        /// 이미지에 대해 일정 비율의 페이드 아웃 연출을 진행합니다.
        /// 알파 값을 0으로 지정합니다.
        /// </summary>
        /// <param name="image">연출 대상 이미지</param>
        /// <param name="duration">연출 시간</param>
        public static IEnumerator FadeImageOut(Image image, float duration = 1, Action callback = null)
        {
            image.gameObject.SetActive(true);
            return FadeRoutine(image.color.a, 0f, duration, delegate (float newAlpha)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, newAlpha);
            },
            callback);
        }

        /// <summary>
        /// 전체 뷰포트에 대한 페이드 인 연출을 진행합니다.
        /// 알파 값을 0으로 지정합니다.
        /// </summary>
        /// <remarks>
        /// 씬 전환이나 동적인 연출에 사용됩니다.
        /// </remarks>
        /// <param name="duration">연출 시간</param>
        public static IEnumerator FadeIn(float duration = 1, Action callback = null)
        {
            return FadeRoutine(instance._canvasGroup.alpha, 0f, duration, delegate (float newAlpha)
            {
                instance._canvasGroup.alpha = newAlpha;
            },
            callback);
        }
    }
}
