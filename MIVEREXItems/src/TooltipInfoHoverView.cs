/*
 * A single tooltip shared across the scene that shows one line of text and places itself above a
 * given RectTransform. Callers first pick the text with one of the SetContent overloads (an item's
 * display name, a bonus type's name, or free text) and then call Show. Show fades the tooltip in
 * with DOTween and positions it at the end of the frame. Hide fades it out and deactivates it. The
 * static methods all act on the singleton instance, so that instance must exist before any of them
 * is called.
 */
using ALVETRO;
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Items
{
    public class TooltipInfoHoverView : MonoSingleton<TooltipInfoHoverView>
    {
        /// <summary>
        /// Optional area that keeps the tooltip on screen; when it is null, no clamping is applied.
        /// </summary>
        [SerializeField] private RectTransform infoRectBounds = null;
        [SerializeField] private GameObject mainGameObject = null;
        [SerializeField] private CanvasGroup mainCanvasGroup = null;
        [SerializeField] private RectTransform infoRect = null;
        [SerializeField] private TMP_Text itemNameText = null;
        /// <summary>
        /// Zero or a negative value makes Show and Hide switch instantly instead of fading.
        /// </summary>
        [SerializeField] private float animationDuration;

        private void Start()
        {
            StartCoroutine(C_Init());
        }

        private IEnumerator C_Init()
        {
            // Waits one frame, then starts the tooltip hidden: alpha 0 and the object deactivated.
            yield return null;

            instance.mainCanvasGroup.alpha = 0f;
            instance.SetActive(false);
        }

        public static void SetContent(ItemDefinition itemDefinition)
        {
            ItemSettings itemSettings = ItemDatabase.GetItemSettings(itemDefinition);

            instance.itemNameText.SetText(itemSettings.DisplayName);

            // The rebuild updates infoRect's size for the new text at once, because
            // PositionOverTarget reads that height and width.
            LayoutRebuilder.ForceRebuildLayoutImmediate(instance.infoRect);
        }

        public static void SetContent(ItemBonusType bonusType)
        {
            instance.itemNameText.SetText(ItemsController.Settings.GetItemBonusDisplayName((int)bonusType));

            LayoutRebuilder.ForceRebuildLayoutImmediate(instance.infoRect);
        }

        public static void SetContent(string customText)
        {
            instance.itemNameText.SetText(customText);

            LayoutRebuilder.ForceRebuildLayoutImmediate(instance.infoRect);
        }

        public static void Show(RectTransform target)
        {
            // Stops any running fade. This keeps an unfinished Hide from calling its OnComplete
            // and deactivating the tooltip after it has been shown again.
            instance.mainCanvasGroup.DOKill();
            instance.SetActive(true);

            if (instance.animationDuration > 0f)
            {
                instance.mainCanvasGroup.DOFade(1f, instance.animationDuration);
            }
            else
            {
                instance.mainCanvasGroup.alpha = 1f;
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(instance.infoRect);

            // Positioning waits until the end of the frame, after the layout has been rebuilt for
            // this frame.
            instance.StartCoroutine(instance.C_EndFramePositionOverTarget(target));
        }

        public static void Hide()
        {
            instance.mainCanvasGroup.DOKill();

            if (instance.animationDuration > 0f)
            {
                // The object is deactivated only once the fade reaches 0; a later Show's DOKill
                // cancels this callback.
                instance.mainCanvasGroup.DOFade(0f, instance.animationDuration).OnComplete(() =>
                {
                    instance.SetActive(false);
                });
            }
            else
            {
                instance.mainCanvasGroup.alpha = 0f;
                instance.SetActive(false);
            }
        }

        private void SetActive(bool isActive)
        {
            mainGameObject.SetActive(isActive);
        }

        private IEnumerator C_EndFramePositionOverTarget(RectTransform target)
        {
            yield return new WaitForEndOfFrame();

            PositionOverTarget(target);
        }

        private void PositionOverTarget(RectTransform target)
        {
            // Moves up from the target's pivot by half the target's height plus half the tooltip's
            // height. For example, heights of 40 and 30 give an offset of 35, so with centred
            // pivots the tooltip sits right on top of the target.
            Vector3 targetPosition = target.TransformPoint(new Vector3(0f, target.rect.height / 2f + infoRect.rect.height / 2f, 0f));

            // A null camera maps world space straight to screen pixels, as a Screen Space Overlay
            // canvas does.
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(null, targetPosition);

            if (infoRectBounds != null)
            {
                // Bounds in world space. Min is the left edge and the bottom edge raised by half
                // the tooltip's height; max is the right edge pulled in by half the tooltip's
                // width, and the top edge.
                Vector3 minPosition = infoRectBounds.TransformPoint(new Vector3(-infoRectBounds.rect.width / 2f, -infoRectBounds.rect.height / 2f + infoRect.rect.height / 2f, 0f));
                Vector3 maxPosition = infoRectBounds.TransformPoint(new Vector3(infoRectBounds.rect.width / 2f - infoRect.rect.width / 2f, infoRectBounds.rect.height / 2f, 0f));

                screenPoint = new Vector2(
                    Mathf.Clamp(screenPoint.x, minPosition.x, maxPosition.x),
                    Mathf.Clamp(screenPoint.y, minPosition.y, maxPosition.y)
                );
            }

            Vector3 localInfoPosition;
            // Turns the clamped screen point back into a world position on the parent's plane; the
            // current z is kept below.
            RectTransformUtility.ScreenPointToWorldPointInRectangle(infoRect.parent as RectTransform, screenPoint, null, out localInfoPosition);

            instance.infoRect.transform.position = new Vector3(localInfoPosition.x, localInfoPosition.y, infoRect.transform.position.z);
        }
    }
}
