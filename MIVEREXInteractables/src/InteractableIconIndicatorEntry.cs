/*
 * Pooled UI marker holding one icon and the ID it was issued under. Visibility is driven only
 * through its CanvasGroup alpha, either set at once or faded with a DOTween tween.
 */
using ALVETRO.Pooling;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Interactables
{
    public class InteractableIconIndicatorEntry : MonoBehaviour, IPoolElement
    {
        #region Serialized Fields

        [SerializeField] private CanvasGroup mainCanvasGroup;
        [SerializeField] private Image       iconImage;

        #endregion

        #region Public Properties

        public string ID => _id;

        #endregion

        #region Public Methods

        public void Show(float animationDuration = 0f)
        {
            // The running fade is killed in both branches so an older tween cannot overwrite the
            // new alpha; a duration of zero or less sets the alpha immediately.
            if (animationDuration > 0)
            {
                mainCanvasGroup.DOKill();
                mainCanvasGroup.DOFade(1, animationDuration);
            }
            else
            {
                mainCanvasGroup.DOKill();
                mainCanvasGroup.alpha = 1;
            }
        }

        public void Hide(float animationDuration = 0f)
        {
            if (animationDuration > 0)
            {
                mainCanvasGroup.DOKill();
                mainCanvasGroup.DOFade(0, animationDuration);
            }
            else
            {
                mainCanvasGroup.DOKill();
                mainCanvasGroup.alpha = 0;
            }
        }

        public void SetContent(string id, Sprite icon)
        {
            _id = id;
            iconImage.sprite = icon;
        }

        /// <summary>
        /// Clears the ID along with the sprite and alpha, so the entry carries nothing from its
        /// last use.
        /// </summary>
        public void Reset()
        {
            mainCanvasGroup.alpha = 0;
            iconImage.sprite      = null;
            _id                   = null;
        }

        #endregion

        private string _id;
    }
}
