/*
 * Shows an image of the control bound to one input action, swapping the sprite and resizing it
 * when Input reports a new input state or gamepad type. It hides the image in states missing from
 * inputStatesToShow unless alwaysVisible is set. Each refresh stops the previous refresh coroutine
 * and starts one that waits for end of frame before applying the sprite. Setters for an optional
 * hold-fill image let callers drive a fill amount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace MIVEREX {
    public class GlyphUIView : MonoBehaviour {
        [SerializeField] private GameObject              mainGameObject;
        [SerializeField] private GameObject              glyphObject;
        [FormerlySerializedAs("inputAction")]
        [SerializeField] private InputActionReference    inputActionRef;
        [SerializeField] private Image                   glyphImage;

        [Header("Hold fill")]
        
        [SerializeField] private bool                    holdFillEnabled;
        [SerializeField] private GameObject              holdFillParent;
        [SerializeField] private Image                   holdFillImage;

        [SerializeField] private bool                    alwaysVisible;
        /// <summary>
        /// States in which the glyph is shown; in any other state it is hidden unless alwaysVisible
        /// is set.
        /// </summary>
        [SerializeField] private List<Input.InputState>  inputStatesToShow = new() { Input.InputState.Gamepad };

        public InputAction InputAction => _inputAction;


        private InputAction _inputAction = null;
        private Coroutine   _refreshGlyphCoroutine = null;
        /// <summary>
        /// Width of mainGameObject's rect at Start; stays fixed while the height follows each
        /// sprite's aspect ratio.
        /// </summary>
        private float       _rectTransformWidth;

        #region Lifecycle

        private void Start() {
            Input.OnInputStateChanged.AddListener(OnInputStateChanged);

            if (inputActionRef != null) {
                _inputAction = inputActionRef.action;
            }
            
            // One refresh right away so the glyph matches the input state already in effect.
            OnInputStateChanged(new Input.InputStateChangedData() {
                CurrentInputState = Input.CurrentInputState,
                LastInputState = Input.CurrentInputState,
                CurrentGamepadType = Input.CurrentGamepadType
            });

            if (mainGameObject.transform is RectTransform rectTransform) {
                _rectTransformWidth = rectTransform.rect.width;
            }
        }

        private void OnDestroy() {
            Input.OnInputStateChanged.RemoveListener(OnInputStateChanged);
        }

        /// <summary>
        /// In the editor, turns the fill parent on or off to match holdFillEnabled, but only when a
        /// fill image is assigned.
        /// </summary>
        private void OnValidate() {
            if (holdFillImage != null) {
                holdFillParent.SetActive(holdFillEnabled);
            }
        }

        #endregion

        #region UI Action

        public void SetEnabled(bool value) {
            mainGameObject.SetActive(value);
        }

        public void SetHoldFillEnabled(bool enabled) {
            holdFillParent.SetActive(enabled);
        }

        public float GetHoldFillAmount() {
            return holdFillImage.fillAmount;
        }

        public void SetHoldFillAmount(float fillAmount) {
            holdFillImage.fillAmount = fillAmount;
        }

        /// <summary>
        /// Replaces the action read from inputActionRef and refreshes the glyph for the current
        /// state at once.
        /// </summary>
        public void SetInputAction(InputAction inputAction) {
            _inputAction = inputAction;
            
            OnInputStateChanged(new Input.InputStateChangedData() {
                CurrentInputState = Input.CurrentInputState,
                LastInputState = Input.CurrentInputState,
                CurrentGamepadType = Input.CurrentGamepadType
            });
        }        
        
        #endregion

        private void OnInputStateChanged(Input.InputStateChangedData inputStateChangedData) {
            // With alwaysVisible the glyph is shown immediately and refreshed whatever the state.
            if (alwaysVisible) {
                Show();

                // Stopping the running refresh keeps an older routine from applying a stale sprite
                // after a newer one.
                if (_refreshGlyphCoroutine != null) CoroutineUtility.StopRoutine(_refreshGlyphCoroutine);    
                _refreshGlyphCoroutine = CoroutineUtility.StartRoutine(RefreshGlyphRoutine(inputStateChangedData));
                return;
            }
            
            if (!inputStatesToShow.Contains(inputStateChangedData.CurrentInputState)) {
                Hide();
                return;
            }

            if (_refreshGlyphCoroutine != null) CoroutineUtility.StopRoutine(_refreshGlyphCoroutine);    
            _refreshGlyphCoroutine = CoroutineUtility.StartRoutine(RefreshGlyphRoutine(inputStateChangedData));
        }

        private IEnumerator RefreshGlyphRoutine(Input.InputStateChangedData inputStateChangedData) {
            // With alwaysVisible set and no binding for the state, nothing changes, so the
            // previous sprite stays shown.
            if (_inputAction != null && Input.FindInputBindingForState(out InputBinding binding, _inputAction, inputStateChangedData.CurrentInputState)) {
                Sprite glyphSprite = InputGlyphDatabase.FindGlyphForInputBinding(binding, inputStateChangedData.CurrentGamepadType);

                // Height over width of the sprite rect: a 64 by 32 sprite gives 0.5, so a stored
                // width of 100 makes the view 100 by 50.
                float glyphSpriteRatio = glyphSprite.rect.height / glyphSprite.rect.width;

                // The width cached in Start is read only after this wait.
                yield return new WaitForEndOfFrame();
                
                glyphImage.sprite = glyphSprite;

                if (mainGameObject.transform is RectTransform rectTransform) {
                    rectTransform.sizeDelta = new Vector2(_rectTransformWidth, _rectTransformWidth * glyphSpriteRatio);
                }
                
                Show();
            }
            else if (!alwaysVisible) {
                Hide();
            }
        }

        private void Show() {
            glyphObject.SetActive(true);
        }

        private void Hide() {
            glyphObject.SetActive(false);
        }
    }
}
