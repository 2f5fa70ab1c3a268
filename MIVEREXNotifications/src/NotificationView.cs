using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Notifications
{
    /// <summary>
    /// One pooled pop-up that the controller reuses for many messages.
    /// </summary>
    public class NotificationView : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup mainCanvasGroup;
        [SerializeField]
        private RectTransform mainRectTransform;
        [SerializeField]
        private Image mainIcon;
        [SerializeField]
        private TMP_Text notificationText, notificationIconText;
        
        private NotificationSettings _settings;
        
        /// <summary>
        /// Initializes the notification view with the provided settings.
        /// </summary>
        public void Init(NotificationSettings settings)
        {
            _settings = settings;
            // Starts fully transparent, so activating the view before Show does not flash old
            // content.
            mainCanvasGroup.alpha = 0.0f;
        }

        /// <summary>
        /// Shows the notification view with initial animation.
        /// </summary>
        public void Show(Sprite icon, string text, string iconText = "")
        {
            mainIcon.sprite = icon;
            mainIcon.enabled = icon != null;

            if (icon != null)
                mainIcon.transform.localScale = new Vector3(icon.rect.width / icon.rect.height, 1, 1);
            
            notificationText.SetText(text);
            notificationIconText.SetText(iconText);
            
            // Snaps Y back to 0 with zero duration, undoing the offset left by the previous Hide.
            mainRectTransform.DOAnchorPosY(0.0f, 0.0f, false);
            mainCanvasGroup.DOFade(1.0f, _settings.ShowAnimationDuration);
        }

        /// <summary>
        /// Hides the notification view with animation.
        /// </summary>
        public async UniTask Hide()
        {
            // Returns at once if the rect is gone, so the caller still goes on to return the view
            // to the pool.
            if (mainRectTransform == null)
                return;

            mainRectTransform.DOAnchorPosY(mainRectTransform.anchoredPosition.y + _settings.HideAnimationYOffset, _settings.HideAnimationDuration, false);
            // Only the fade is awaited. The move uses the same duration, so both finish together.
            await mainCanvasGroup.DOFade(0.0f, _settings.HideAnimationDuration).AsyncWaitForCompletion();
        }

        /// <summary>
        /// Resets the position of the notification view to the specified world position.
        /// </summary>
        public void SetPosition(Vector3 position)
        {
            mainRectTransform.position = position;
        }
    }
}
