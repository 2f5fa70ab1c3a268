/*
 * Collects every MainSceneCanvas in the scene, inactive ones included, then shows or hides the
 * tagged ones by setting their CanvasGroup alpha, either at once or with a fade. Init must run
 * before SetCanvasesVisible.
 */
using System.Collections;
using ALVETRO;
using UnityEngine;

#nullable enable

namespace MIVEREX.UI {
    using Time = UnityEngine.Time;
    public static class UIController {
        static MainSceneCanvas[] mainSceneCanvases;
        
        public static void Init() {
            mainSceneCanvases = Object.FindObjectsByType<MainSceneCanvas>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        }

        public static void SetCanvasesVisible(bool visible, string tag, bool animated, float animationDuration = 1f) {
            foreach (MainSceneCanvas canvas in mainSceneCanvases) {
                if (canvas.HasTag(tag)) {
                    // The fade starts from fully hidden or fully shown, not from the group's
                    // current alpha.
                    float from = visible ? 0 : 1;
                    float to = visible ? 1 : 0;
                    
                    if (animated) {
                        CoroutineUtility.StartRoutine(FadeCanvas(canvas.CanvasGroup, from, to, animationDuration));
                    }
                    else {
                        canvas.CanvasGroup.alpha = to;
                    }
                }
            }
        }

        static IEnumerator FadeCanvas(CanvasGroup targetCanvasGroup, float from, float to, float duration) {
            float progress = 0;

            while (progress < 1) {
                // With duration 1 and 0.02 s frames the fade ends after 50 frames; Lerp clamps, so
                // the last step lands on the target.
                progress += Time.deltaTime / duration;
                targetCanvasGroup.alpha = Mathf.Lerp(from, to, progress);
                yield return null;
            }
        }
    }
}
