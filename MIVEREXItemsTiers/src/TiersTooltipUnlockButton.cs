/*
 * A hold-to-confirm button. Init stores three callbacks. Pointer down starts a coroutine that
 * fills the image over UnlockTierItemButtonHoldTime seconds of unscaled time and reports the
 * progress each frame. Releasing early stops the coroutine, empties the fill and calls the cancel
 * callback. Completing deactivates the button, calls the filled callback and plays a sound.
 * Presses are ignored while the button is inactive.
 */
using System;
using System.Collections;
using MIVEREX.Sound;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MIVEREX.Items.Tiers
{
    public class TiersTooltipUnlockButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private TMP_Text buttonText;

        [SerializeField]
        private Image holdFillImage;

        private Action _onFilled;
        private Action<float> _onFillChanged;
        private Action _onCancel;
        private Coroutine _buttonHoldCoroutine;
        /// <summary>
        /// Mirrors the button's GameObject active state, and the pointer handlers check it.
        /// </summary>
        private bool _isActive;

        public void Init(Action onFilled, Action<float> onFillChanged, Action onCancel)
        {
            _onFilled = onFilled;
            _onFillChanged = onFillChanged;
            _onCancel = onCancel;

            SetProgress(0);
            holdFillImage.gameObject.SetActive(false);
        }

        public void SetActive(bool isActive)
        {
            _isActive = isActive;

            gameObject.SetActive(_isActive);

            if (_isActive)
            {
                buttonText.gameObject.SetActive(true);
                holdFillImage.gameObject.SetActive(false);
            }
        }

        public void SetProgress(float progress)
        {
            holdFillImage.fillAmount = Mathf.Clamp(progress, 0, 1);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!_isActive)
            {
                return;
            }

            // Each pointer down starts a new coroutine and overwrites the stored handle.
            _buttonHoldCoroutine = StartCoroutine(ButtonHoldCoroutine());
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_isActive)
            {
                return;
            }

            // The coroutine nulls this handle when it completes, so a release after a full fill
            // does not call cancel.
            if (_buttonHoldCoroutine != null)
            {
                StopCoroutine(_buttonHoldCoroutine);
                SetProgress(0);

                buttonText.gameObject.SetActive(true);
                holdFillImage.gameObject.SetActive(false);

                _onCancel();
            }
        }

        private IEnumerator ButtonHoldCoroutine()
        {
            buttonText.gameObject.SetActive(false);
            holdFillImage.gameObject.SetActive(true);

            var timeHeld = 0f;

            // Unscaled time lets the fill advance while the game is paused. With a hold time of
            // 1.5 s at 60 fps, it takes about 90 frames at roughly 0.011 per frame.
            while (timeHeld < ItemsController.Settings.UnlockTierItemButtonHoldTime)
            {
                timeHeld += UnityEngine.Time.unscaledDeltaTime;
                var progress = timeHeld / ItemsController.Settings.UnlockTierItemButtonHoldTime;

                SetProgress(progress);
                // The last loop step can pass a value slightly above 1 to the callback, such as
                // 1.51 / 1.5 ≈ 1.007, while the image itself is clamped.
                _onFillChanged(progress);

                yield return null;
            }

            // After the loop, the fill and the callback are set to exactly 1.
            SetProgress(1);
            _onFillChanged(1);
            _buttonHoldCoroutine = null;
            // The button deactivates before the unlock callback runs, so later presses and
            // releases are ignored.
            SetActive(false);

            _onFilled?.Invoke();

            SoundController.PlayOneTimeSound2D(SoundDatabase.TierUnlockSettings);
        }
    }
}
