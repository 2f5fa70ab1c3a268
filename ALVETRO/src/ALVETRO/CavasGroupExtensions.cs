/*
 * Shows or hides a CanvasGroup in one call, setting alpha, raycast blocking and interactability
 * together.
 */
using UnityEngine;

namespace ALVETRO
{
    public static class CavasGroupExtensions
    {
        public static void SetVisible(this CanvasGroup canvasGroup, bool visible)
        {
            canvasGroup.alpha = visible ? 1f : 0f;
            canvasGroup.blocksRaycasts = visible;
            canvasGroup.interactable = visible;
        }
    }
}
