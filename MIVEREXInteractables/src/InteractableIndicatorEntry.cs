/*
 * One row of the prompt panel: name and context texts, plus a glyph view for the input action with
 * an optional hold-fill bar. Show and Hide set or fade the CanvasGroup alpha. Progress drives the
 * glyph fill either directly or through one tracked DOTween tweener, so a new progress value
 * replaces the previous animation instead of running alongside it.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MIVEREX.Interactables
{
    public class InteractableIndicatorEntry : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField] private CanvasGroup mainCanvasGroup;

        [SerializeField] private TMP_Text   interactionNameText;
        [SerializeField] private TMP_Text   interactionContextText;
        [SerializeField] private TMP_Text   interactionGlyphText;
        
        [SerializeField] private GlyphUIView glyph;
        #endregion

        #region Private Members

        /// <summary>
        /// Last progress tween, kept so SetProgress can stop it before setting a new value.
        /// </summary>
        private Tweener _progressTweener;

        #endregion

        public void Show(float animationDuration = 0f)
        {
            // The hold fill is emptied on every show, before the alpha changes.
            glyph.SetHoldFillAmount(0f);
            mainCanvasGroup.DOKill();
            if (animationDuration > 0)
            {
                mainCanvasGroup.DOFade(1, animationDuration);
            }
            else
            {
                mainCanvasGroup.alpha = 1;
            }
        }

        public void Hide(float animationDuration = 0f)
        {
            mainCanvasGroup.DOKill();
            if (animationDuration > 0)
            {
                mainCanvasGroup.DOFade(0, animationDuration);
            }
            else
            {
                mainCanvasGroup.alpha = 0;
            }
        }

        public void SetContent(InputAction inputAction, bool isOverTime, string interactionName,
                               string interactionContext)
        {
            interactionNameText.SetText(interactionName, true);
            interactionContextText.SetText(interactionContext, true);
            // Resetting progress here also stops any fill tween left from the row's previous
            // content.
            SetProgress(0f, 0f);
            
            glyph.SetHoldFillEnabled(isOverTime);
            glyph.SetInputAction(inputAction);
        }

        public void SetProgress(float progress, float animationDuration = 0f)
        {
            if (_progressTweener != null)
            {
                _progressTweener.Kill();
            }

            if (animationDuration > 0)
            {
                // The tween starts from the current fill, so going from 0.4 to 1 over 0.2 s
                // continues from 0.4 instead of jumping back to 0.
                float initialProgress = glyph.GetHoldFillAmount();
                _progressTweener = DOTween.To(glyph.SetHoldFillAmount, initialProgress, progress, animationDuration);
            }
            else
            {
                glyph.SetHoldFillAmount(progress);
            }
            
        }
    }
}
