/*
 * Runs the sleeping interface, where a slider picks whole hours up to the configured maximum. Each
 * change updates the hours label, the day-night sleep indicator and the need-change preview
 * through SleepingSpotsController. The Sleep and Cancel buttons, or gamepad input routed through
 * the SLEEPING_VIEW region, forward the choice to the actions passed to Init. Game time may be
 * paused while the view is shown and is resumed when it hides.
 */
using System;
using ALVETRO;
using MIVEREX.Localization;
using MIVEREX.Time;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.DayNightCycle.SleepingSpots {
    public class SleepingTimeView : MonoBehaviour {
        [SerializeField] private Slider sleepTimeSlider;
        [SerializeField] private TextMeshProUGUI sleepTimeText;
        [SerializeField] private NeedChangeView energyChangeView;
        [SerializeField] private NeedChangeView healthChangeView;
        [SerializeField] private NeedChangeView hungerChangeView;
        [SerializeField] private NeedChangeView temperatureChangeView;
        [SerializeField] private AlvetroButton cancelButton;
        [SerializeField] private AlvetroButton sleepButton;

        private ALVETRO.Event _onCancelSleep = new(false);
        private Event<int> _onSleep = new(false);

        /// <summary>
        /// Latch for gamepad stepping: each stick push moves one hour, and the latch re-arms only
        /// once the stick returns near centre.
        /// </summary>
        private bool canMoveLeftRight = true;

        private void Awake() {
            sleepTimeSlider.onValueChanged.AddListener(OnSleepTimeChanged);
        }

        public void Init(Action onCancelSleepAction, Action<int> onSleepAction, int maxSleepHours) {
            _onCancelSleep.AddVoidListener(onCancelSleepAction);
            _onSleep.AddListener(onSleepAction);

            cancelButton.OnClick.AddVoidListener(Cancel);
            sleepButton.OnClick.AddVoidListener(OnSleepButtonClicked);

            Input.RegisterRegionHandler(Input.InputRegion.SLEEPING_VIEW, new InputRegionHandler {
                HandleInput = HandleGamepadInput
            });

            sleepTimeSlider.maxValue = maxSleepHours;
            Hide();
        }

        public void Deinit() {
            _onCancelSleep.Clear();
            _onSleep.Clear();

            cancelButton.OnClick.Clear();
            sleepButton.OnClick.Clear();
        }

        /// <summary>
        /// Setting the value to 0 fires no change event when it is already 0, so the label and
        /// preview are refreshed explicitly.
        /// </summary>
        public void Show() {
            gameObject.SetActive(true);

            sleepTimeSlider.value = 0;
            OnSleepTimeChanged(0);

            if (SleepingSpotsBaseSettings.Settings.PauseTimeOnOpenView)
                GameTimeController.PauseGame();
        }

        public void Hide() {
            gameObject.SetActive(false);

            if (SleepingSpotsBaseSettings.Settings.PauseTimeOnOpenView)
                GameTimeController.ResumeGame();
            DayNightCycleViewController.HideSleepIndicator();
        }

        /// <summary>
        /// Slider values round to whole hours; for example, 7.6 gives 8. Exactly 1 uses the
        /// singular key, and 0 uses the plural.
        /// </summary>
        private void OnSleepTimeChanged(float value) {
            int hours = Mathf.RoundToInt(value);

            var sleepingSettings = SleepingSpotsBaseSettings.Settings;
            sleepTimeText.text =
                hours == 1
                    ? $"1 {LocalizationController.GetLocalizedString(sleepingSettings.SleepHourKey)}"
                    : $"{hours} {LocalizationController.GetLocalizedString(sleepingSettings.SleepHoursKey)}";

            DayNightCycleViewController.ShowSleepIndicator(hours);
            SleepingSpotsController.UpdatePotentialNeedsChanges(hours);
        }

        public void UpdateNeedChanges(float energyChange, float healthChange, float hungerChange,
            float temperatureChange) {
            energyChangeView.SetNeedChange(energyChange);
            healthChangeView.SetNeedChange(healthChange);
            hungerChangeView.SetNeedChange(hungerChange);
            temperatureChangeView.SetNeedChange(temperatureChange);
        }

        private void OnSleepButtonClicked() {
            // Rounded the same way as the label, so the hours slept match what was shown; 0 hours
            // closes the interface without sleeping.
            var hours = Mathf.RoundToInt(sleepTimeSlider.value);
            _onSleep?.Invoke(hours);
        }

        /// <summary>
        /// The cancel listener in SleepingSpotsViewController also closes the interface, so Hide
        /// runs again there.
        /// </summary>
        private void Cancel() {
            Hide();
            _onCancelSleep?.Invoke();
        }

        /// <summary>
        /// A push past 0.5 steps one hour within the slider's range. Between 0.1 and 0.5 the stick
        /// neither steps nor re-arms, so holding right at 0.8 moves only once.
        /// </summary>
        private void HandleGamepadInput(ControlSchemeMain.DefaultActions actions) {
            var uiMove = actions.UIMove.ReadValue<Vector2>();
            if (canMoveLeftRight) {
                if (uiMove.x > 0.5f) {
                    sleepTimeSlider.value = Mathf.Min(sleepTimeSlider.value + 1, sleepTimeSlider.maxValue);
                    canMoveLeftRight = false;
                }
                else if (uiMove.x < -0.5f) {
                    sleepTimeSlider.value = Mathf.Max(sleepTimeSlider.value - 1, sleepTimeSlider.minValue);
                    canMoveLeftRight = false;
                }
            }

            if (uiMove.x < 0.1f && uiMove.x > -0.1f)
                canMoveLeftRight = true;

            // Sleep takes priority: returning here means Close is ignored in the same frame.
            if (actions.Interaction.WasPressedThisFrame()) {
                OnSleepButtonClicked();
                return;
            }

            if (actions.Close.WasPerformedThisFrame()) Cancel();
        }
    }
}
