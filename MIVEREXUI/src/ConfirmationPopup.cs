/*
 * A modal popup confirms an action only after it is held. Pressing the confirm button or the apply
 * input sets a shared flag, and while the flag is set LateUpdate fills the hint glyph over real
 * time. Once the glyph is full, the popup runs the confirm callback and hides. Show and Hide are
 * static and go through the one instance stored in Awake. Showing claims an input region whose
 * handler routes close, menu and apply input, and hiding releases that region and clears both
 * callbacks.
 */
using System;
using ALVETRO;
using TMPro;
using UnityEngine;

#nullable enable

namespace MIVEREX.UI {
    using Time = UnityEngine.Time;
    /// <summary>
    /// Context for the <see cref="ConfirmationPopup"/>.
    /// </summary>
    public struct ConfirmationPopupContext {
        /// <summary>
        /// Action to execute when the confirm button is performed.
        /// </summary>
        public Action? onConfirmed;

        /// <summary>
        /// Action to execute when the cancel button is clicked.
        /// </summary>
        public Action? onCanceled;

        /// <summary>
        /// Header text of the popup.
        /// </summary>
        public string headerText;

        /// <summary>
        /// Main content text of the popup.
        /// </summary>
        public string contentText;

        /// <summary>
        /// Hint text to show the action the user needs to perform for the confirm action.
        /// </summary>
        public string hintText;
    }

    public class ConfirmationPopup : MonoBehaviour {
        #region Serialized
        [SerializeField] NavigationGraphGenerator? navigationGraphGenerator;
        [SerializeField] Canvas? canvas;
        [SerializeField] AlvetroButton? confirmButton;
        [SerializeField] ButtonEventsHandler? confirmButtonEvents;
        [SerializeField] AlvetroButton? cancelButton;

        [SerializeField] TextMeshProUGUI? headerLabel;
        [SerializeField] TextMeshProUGUI? contentLabel;
        [SerializeField] TextMeshProUGUI? hintLabel;
        [SerializeField] GlyphUIView? glyphView;
        #endregion
        
        Action? _onConfirmed;
        Action? _onCanceled;
        InputRegionHandler? _inputHandler;
        AlvetroButton[]? _buttons;

        /// <summary>
        /// Set by the last instance to run Awake; calling Show or Hide before any Awake throws a
        /// NullReferenceException.
        /// </summary>
        static ConfirmationPopup _instance;
        
        /// <summary>
        /// True while the confirm action is held, by pointer or by the apply input; LateUpdate
        /// advances the fill only while it is set.
        /// </summary>
        bool _isApplying;
        
        void Awake() {
            _instance = this;
            
            _inputHandler = new InputRegionHandler() {
                HandleInput = HandleInput
            };

            // Pointer down starts the hold and pointer up goes through StopApplying, which also
            // empties the fill, so releasing early loses all progress.
            confirmButtonEvents.Init(onPointerDownCallback: () => {
                _isApplying = true;
            }, onPointerUpCallback: StopApplying);

            cancelButton.OnClick.AddVoidListener(() => {
                // Invoked before HideImpl, because HideImpl nulls the stored callback.
                _onCanceled?.Invoke();
                HideImpl();
            });

            // The array order sets the indexes OnNodeSelected uses: 0 is cancel and 1 is confirm.
            _buttons = new AlvetroButton[] {
                cancelButton,
                confirmButton
            };

            Input.OnInputStateChanged.AddListener(OnInputDeviceChanged);
        }

        void OnDestroy() {
            Input.OnInputStateChanged.RemoveListener(OnInputDeviceChanged);
        }

        /// <summary>
        /// Shows this popup with the given parameters.
        /// </summary>
        /// <param name="context">The popup context.</param>
        public static void Show(in ConfirmationPopupContext context) {
            _instance.ShowImpl(in context);
        }

        /// <summary>
        /// Hides this popup.
        /// </summary>
        public static void Hide() {
            _instance.HideImpl();
        }
        
        void ShowImpl(in ConfirmationPopupContext context) {
            // Each show registers the handler and pushes the popup's region, and HideImpl removes
            // that region again.
            Input.RegisterRegionHandler(Input.InputRegion.ConfirmationPopup, _inputHandler);
            Input.PushRegion(Input.InputRegion.ConfirmationPopup);
            
            // Drops any hold left from a previous showing, so the fill starts at zero.
            StopApplying();
            
            canvas.enabled = true;

            headerLabel.text = context.headerText;
            contentLabel.text = context.contentText;
            hintLabel.text = context.hintText;

            // These replace the callbacks of any earlier Show; either may be null, and the
            // null-conditional calls then do nothing.
            _onConfirmed = context.onConfirmed;
            _onCanceled = context.onCanceled;
        }

        [ContextMenu("Show")]
        void DebugShow() {
            Show(new ConfirmationPopupContext() {
                contentText = "content lorem",
                headerText = "header lorem",
                hintText = "hint lorem",
                onCanceled = Hide
            });
        }

        void HideImpl() {
            _onConfirmed = null;
            _onCanceled = null;
            
            canvas.enabled = false;
            
            Input.RemoveRegion(Input.InputRegion.ConfirmationPopup);
        }

        void OnNodeSelected(int index) {
            foreach (AlvetroButton button in _buttons) button.OnMouseExit();
            _buttons[index].OnMouseOver();
        }

        void HandleInput(ControlSchemeMain.DefaultActions actions) {
            // Close and menu are checked first, so cancelling beats an apply press in the same
            // frame, and the early returns let at most one branch run per frame.
            if (actions.Close.WasPerformedThisFrame() || actions.Menu.WasPressedThisFrame()) {
                _onCanceled?.Invoke();
                HideImpl();
                return;
            }

            if (actions.UIApplySettings.WasPressedThisFrame()) {
                _isApplying = true;
                return;
            }

            if (actions.UIApplySettings.WasReleasedThisFrame()) {
                StopApplying();
            }
        }

        void LateUpdate() {
            if (_isApplying) {
                float holdFillAmount = glyphView.GetHoldFillAmount();

                if (holdFillAmount < 1f) {
                    // The fill grows by unscaled frame time, so a full hold takes about one real
                    // second whatever Time.timeScale is; at 0.02 s per frame it fills after 50
                    // frames, and Clamp01 caps the overshoot at 1.
                    float holdFillTarget = Mathf.Clamp01(holdFillAmount + Time.unscaledDeltaTime);
                    glyphView.SetHoldFillAmount(holdFillTarget);

                    if (holdFillTarget >= 1f) {
                        // Confirm runs before HideImpl clears it, and StopApplying then resets the
                        // flag and the fill.
                        _onConfirmed?.Invoke();
                        HideImpl();
                        StopApplying();
                    }
                }
            }
        }
        
        void StopApplying() {
            _isApplying = false;
            glyphView.SetHoldFillAmount(0);
        }
        
        void OnInputDeviceChanged(Input.InputStateChangedData stateChangeData) {
        }
    }
}
