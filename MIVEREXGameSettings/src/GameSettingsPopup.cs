/*
 * Runs the settings popup: Show fills the option rows, stores the apply and close callbacks and
 * pushes a SettingsWindow input region so HandleInput gets each frame's actions, and Hide undoes
 * that and reports the close. The row list is built by reflection over the private OptionView
 * fields, gathered once at load, then sorted by hierarchy position so up and down follow the
 * on-screen order. Navigation moves one highlighted row and passes left and right to it, throttled
 * by a real-time cooldown. Applying needs a click or a one-second hold of the apply action or
 * button, tracked in one progress value that drives both fill visuals.
 */
using System.Collections.Generic;
using System.Reflection;
using ALVETRO;
using MIVEREX;
using MIVEREX.GameSettings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.GameSettings
{
    using Time = UnityEngine.Time;
    public class GameSettingsPopup : MonoBehaviour
    {
        [SerializeField] Canvas canvas;
        [SerializeField] DiscreteOptionView languageView;
        [SerializeField] DiscreteOptionView resolutionView;
        [SerializeField] DiscreteOptionView vsyncView;
        [SerializeField] DiscreteOptionView frameLimiterView;
        [SerializeField] DiscreteOptionView screenModeView;
        [SerializeField] SliderOptionView masterVolumeView;
        [SerializeField] SliderOptionView musicVolumeView;
        [SerializeField] SliderOptionView sfxVolumeView;
        [SerializeField] Button backButton;
        [SerializeField] Button applyButton;
        [SerializeField] GlyphUIView applyGlyph;
        [SerializeField] ButtonEventsHandler applyButtonEventsHandler;
        [SerializeField] Image applyButtonFill;
        [SerializeField] TextMeshProUGUI applyButtonLabel;
        [SerializeField] GameObject applyDirtyMarker;
        [SerializeField] GameObject resolutionDirtyMarker;

        public bool IsOpen { get; private set; }


        /// <summary>
        /// Index into the sorted _optionViews list, not into the reflected field list.
        /// </summary>
        int _selectedViewIndex;
        /// <summary>
        /// Real time before which navigation input is ignored; realtimeSinceStartup keeps the menu
        /// responsive even when timeScale is zero.
        /// </summary>
        float _nextInputTime;

        const float DISCRETE_VIEW_INPUT_REPEAT_COOLDOWN = 0.2f;
        const float SLIDER_VIEW_INPUT_REPEAT_COOLDOWN = 0.05f;

        InputRegionHandler _inputHandler;
        static GameSettingsPopup _instance;

        readonly List<OptionView> _optionViews = new List<OptionView>();

        System.Action _onApply;
        System.Action _onClosed;

        /// <summary>
        /// Hold progress from 0 to 1, built from unscaled frame time, so a full hold takes about
        /// one real second.
        /// </summary>
        float _applyHoldProgress;
        /// <summary>
        /// False once a hold has fired apply, so keeping the input down does not fire again until a
        /// new press or pointer down rearms it.
        /// </summary>
        bool _canApply;
        
        private void Start()
        {
            // Created once and reused by every Show and Hide pair; entering and leaving the region
            // needs no work here.
            _inputHandler = new InputRegionHandler()
            {
                OnRegionEntered = () => {},
                OnRegionExited = () => {},
                HandleInput = HandleInput,
            };
            backButton.onClick.AddListener(Hide);

            // A plain click applies at once, separately from the hold path in HandleInput.
            applyButton.onClick.AddListener(() =>
            {
                _onApply?.Invoke();
            });

            // Both pointer down and pointer up rearm applying and reset the fill, so each pointer
            // press starts a fresh hold.
            applyButtonEventsHandler.Init(
                onPointerDownCallback: () =>
                {
                    _canApply = true;
                    SetApplyHoldProgress(0);
                },
                onPointerUpCallback: () =>
                {
                    _canApply = true;
                    SetApplyHoldProgress(0);
                },
                onPointerEnterCallback: null,
                onPointerExitCallback: null);
        }

        static readonly List<FieldInfo> _optionViewFields = new List<FieldInfo>();
        /// <summary>
        /// Static and read on each Show, so it can be set before the popup opens and affects every
        /// instance.
        /// </summary>
        static bool _isLanguageInteractable = true;

        public static void SetLanguageInteractable(bool interactable)
        {
            _isLanguageInteractable = interactable;
        }


        /// <summary>
        /// Runs once after assemblies load, before any scene object exists, so the list is ready by
        /// the first Show. Each private instance field typed OptionView or a subclass is captured,
        /// so every such field must be assigned, since Show calls MarkActive on each one.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        static void StaticInit()
        {
            foreach (var field in typeof(GameSettingsPopup).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (typeof(OptionView).IsAssignableFrom(field.FieldType))
                {
                    _optionViewFields.Add(field);
                }
            }
        }

        public void Show(SettingChoices settingChoices, System.Action<Option> onOptionSelected, System.Action onApply, System.Action onClosed)
        {
            // A second Show while open is ignored, so the first caller's callbacks stay in place.
            if (IsOpen)
                return;

            _onApply = onApply;
            _onClosed = onClosed;
            
            _canApply = true;
            Input.RegisterRegionHandler(Input.InputRegion.SettingsWindow, _inputHandler);
            Input.PushRegion(Input.InputRegion.SettingsWindow);
            // Setting the cooldown to now lets the first move act immediately.
            _nextInputTime = Time.realtimeSinceStartup;
            
            canvas.enabled = true;
            IsOpen = true;
            
            _optionViews.Clear();
            // Every row is marked inactive first, clearing any highlight left from an earlier
            // opening.
            foreach (var field in _optionViewFields)
            {
                var view = (OptionView)field.GetValue(this);
                view.MarkActive(false);
                _optionViews.Add(view);
            }
            
            // Starts on index 1 when language is locked, so that, with the language row sorting
            // first, the highlight does not begin on a row SelectOptionView would refuse.
            _selectedViewIndex = _isLanguageInteractable ? 0 : 1;
            
            // GetFields promises no order, so rows are sorted by sibling index to match the layout
            // before the highlight is set.
            _optionViews.Sort((a, b) => a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));
            _optionViews[_selectedViewIndex].MarkActive(true);
            languageView.Initialize(settingChoices.languageOptions, settingChoices.currentLanguage, onOptionSelected);
            languageView.SetInteractable(_isLanguageInteractable);
            resolutionView.Initialize(settingChoices.resolutionOptions, settingChoices.currentResolution, onOptionSelected);
            vsyncView.Initialize(settingChoices.vsyncOptions, settingChoices.currentVsync, onOptionSelected);
            frameLimiterView.Initialize(settingChoices.frameLimiterOptions, settingChoices.currentFrameLimiter, onOptionSelected);
            screenModeView.Initialize(settingChoices.screenModeOptions, settingChoices.currentScreenMode, onOptionSelected);
            // Slider rows take a one-element list whose option carries the current float value in
            // Payload.
            masterVolumeView.Initialize(new List<Option>{settingChoices.masterVolume}, settingChoices.masterVolume, onOptionSelected);
            musicVolumeView.Initialize(new List<Option>{settingChoices.musicVolume}, settingChoices.musicVolume, onOptionSelected);
            sfxVolumeView.Initialize(new List<Option>{settingChoices.sfxVolume}, settingChoices.sfxVolume, onOptionSelected);
        }

        void SelectOptionView(int index)
        {
            if (index < 0 || index >= _optionViews.Count)
                return;

            // A non-interactable target leaves the highlight where it is rather than skipping
            // past, so a locked top row just stops upward movement.
            if (!_optionViews[index].IsInteractable)
                return;
            _optionViews[_selectedViewIndex].MarkActive(false);
            _selectedViewIndex = index;
            _optionViews[_selectedViewIndex].MarkActive(true);
        }
        
        void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            // Hide runs at end of frame instead of inside this input callback, and the rest of
            // this frame's handling is skipped.
            if (actions.Close.WasPerformedThisFrame())
            {
                CoroutineUtility.InvokeAtEndOfFrame(Hide);
                return;
            }
            
            var value = actions.UIMove.ReadValue<Vector2>();
            var horizontalInput = value.x;
            var verticalInput = value.y;
            // Releasing the direction clears the cooldown, so a fresh tap always acts while a held
            // direction repeats at the cooldown rate.
            if (actions.UIMove.WasReleasedThisFrame())
                _nextInputTime = Time.realtimeSinceStartup;

            // Vertical wins over horizontal: a diagonal like (0.7, 0.8) only changes the row. The
            // 0.5 threshold ignores small stick drift.
            if (System.Math.Abs(verticalInput) > 0.5f)
            {
                if (Time.realtimeSinceStartup >= _nextInputTime)
                {
                    if (verticalInput > 0)
                        SelectOptionView(_selectedViewIndex - 1);
                    else if (verticalInput < 0)
                        SelectOptionView(_selectedViewIndex + 1);
                    
                    // Example: a move at t = 3.00 blocks row moves until 3.20, so holding down
                    // steps about five rows per second.
                    _nextInputTime = Time.realtimeSinceStartup + DISCRETE_VIEW_INPUT_REPEAT_COOLDOWN;
                }
            }
            else if (Mathf.Abs(horizontalInput) > 0.5f && Time.realtimeSinceStartup >= _nextInputTime)
            {
                var view = _optionViews[_selectedViewIndex];
                if (horizontalInput > 0)
                    view.SelectNext();
                else if (horizontalInput < 0)
                    view.SelectPrevious();
                
                // With the default slider step of 0.1 and a 0.05 s cooldown, holding right adds
                // about 2.0 per second to the slider value.
                if (view is DiscreteOptionView)
                    _nextInputTime = Time.realtimeSinceStartup + DISCRETE_VIEW_INPUT_REPEAT_COOLDOWN;
                else
                    _nextInputTime = Time.realtimeSinceStartup + SLIDER_VIEW_INPUT_REPEAT_COOLDOWN;
            }

            // Pressing the apply action rearms and restarts the hold; releasing drops an
            // unfinished hold back to zero.
            if (actions.UIApplySettings.WasPressedThisFrame())
            {
                SetApplyHoldProgress(0);
                _canApply = true;
                _isHolding = true;
            }
            else if (actions.UIApplySettings.WasReleasedThisFrame())
            {
                SetApplyHoldProgress(0);
                _isHolding = false;
            }

            // A held apply action and a held pointer on the button advance the same progress.
            if (_isHolding || applyButtonEventsHandler.IsHolding)
            {
                if (_applyHoldProgress < 1 && _canApply)
                {
                    var newProgress = _applyHoldProgress + Time.unscaledDeltaTime;
                    SetApplyHoldProgress(newProgress);

                    // Example: at 60 fps each frame adds about 0.0167, so apply fires after about
                    // 60 frames; progress then resets and _canApply blocks a repeat.
                    if (newProgress >= 1f)
                    {
                        _onApply?.Invoke();
                        _canApply = false;
                        SetApplyHoldProgress(0);
                    }
                }
            }

            // The button fill shows only for pointer holds; other holds show on the glyph alone.
            applyButtonFill.enabled = applyButtonEventsHandler.IsHolding && _canApply;
        }

        void SetApplyHoldProgress(float progress)
        {
            _applyHoldProgress = Mathf.Clamp01(progress);
            applyGlyph.SetHoldFillAmount(_applyHoldProgress);
            applyButtonFill.fillAmount = _applyHoldProgress;
        }

        public void Hide()
        {
            if (!IsOpen)
                return;

            // Undoes both steps taken in Show; the callbacks stay stored until the next Show
            // replaces them.
            Input.RemoveRegionHandler(Input.InputRegion.SettingsWindow, _inputHandler);
            Input.RemoveRegion(Input.InputRegion.SettingsWindow);
            canvas.enabled = false;
            IsOpen = false;
            _onClosed?.Invoke();
        }

        public void MarkApplyButtonDirty(bool dirty)
        {
            applyDirtyMarker.SetActive(dirty);
            resolutionDirtyMarker.SetActive(dirty);
        }
        
        /// <summary>
        /// True while the apply action is held; set and cleared only in HandleInput.
        /// </summary>
        bool _isHolding;
    }
}
