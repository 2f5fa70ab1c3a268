/*
 * Turns pointer events into a button's look and its clicks. Awake hands four handlers to the
 * required ButtonEventsHandler. Hover, press and exit swap the Image sprite, the text colors and
 * the hover-only objects. Depending on buttonEventType, a click fires on press, on release or
 * after a hold time. Each click goes first to the static ButtonTypeClicked and then to the
 * instance OnClick, and IsBlocked gates every handler as well as the click itself.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ALVETRO
{
    [RequireComponent(typeof(ButtonEventsHandler))]
    public class AlvetroButton : MonoBehaviour
    {
        public enum ButtonEventType
        {
            MouseUp,
            MouseDown,
            Hold
        }

        /// <summary>
        /// Being static, it hears every AlvetroButton, so listeners tell buttons apart only by the
        /// AlvetroButtonType they receive.
        /// </summary>
        public static Event<AlvetroButtonType> ButtonTypeClicked = new Event<AlvetroButtonType>();

        public Event OnClick = new Event();

        [SerializeField]
        private Sprite defaultSprite = null;
        [SerializeField]
        private Sprite hoverSprite = null;
        [SerializeField]
        private Sprite pressSprite = null;

        [SerializeField]
        private List<TextMeshProUGUI> buttonTexts = null;
        [SerializeField]
        private Color defaultColor = Color.white;
        [SerializeField]
        private Color hoverTextColor;
        [SerializeField]
        private Color pressTextColor;

        [SerializeField]
        private float holdTime;
        [SerializeField]
        private Color clickTextColor;

        [SerializeField]
        private AlvetroButtonType buttonType;
        [SerializeField]
        private ButtonEventType buttonEventType;

        [SerializeField]
        private List<GameObject> showOnMouseOverObjects = new List<GameObject>();

        private Image _image;
        private ButtonEventsHandler _buttonEventsHandler;
        private float _holdTimer;
        private Coroutine _holdCoroutine;

        private bool _isBlocked;
        /// <summary>
        /// Setting true forces the default look through MouseExit, which skips the IsBlocked check,
        /// so a button blocked while hovered or pressed does not stay highlighted. Setting false
        /// restores nothing until the next pointer event.
        /// </summary>
        public bool IsBlocked
        {
            get => _isBlocked;
            set
            {
                _isBlocked = value;

                if (_isBlocked)
                {
                    MouseExit();
                }
            }
        }

        private void Awake()
        {
            _image = GetComponent<Image>();
            _buttonEventsHandler = GetComponent<ButtonEventsHandler>();
            // Handlers are registered in down, up, enter, exit order, so OnMouseOver serves as the
            // pointer-enter callback.
            _buttonEventsHandler.Init(OnMouseDown, OnMouseUp, OnMouseOver, OnMouseExit);

            if (_image != null && defaultSprite == null)
            {
                _image.enabled = false;
            }

            foreach (var go in showOnMouseOverObjects)
            {
                go.SetActive(false);
            }
        }

        public void OnMouseOver()
        {
            if (IsBlocked)
            {
                return;
            }

            if (hoverSprite != null)
            {
                _image.enabled = true;
                _image.sprite = hoverSprite;
            }

            foreach (var buttonText in buttonTexts)
            {
                buttonText.color = hoverTextColor;
            }

            foreach (var go in showOnMouseOverObjects)
            {
                go.SetActive(true);
            }
        }

        public void OnMouseExit()
        {
            if (IsBlocked)
            {
                return;
            }

            MouseExit();
        }

        private void MouseExit() // Not public
        {
            if (defaultSprite != null)
            {
                // Fetched here as well because the IsBlocked setter can reach MouseExit before
                // Awake has cached the Image.
                if (_image is null)
                {
                    _image = GetComponent<Image>();
                }

                _image.enabled = true;
                _image.sprite = defaultSprite;
            }
            else if (_image != null)
            {
                _image.enabled = false;
            }

            foreach (var buttonText in buttonTexts)
            {
                buttonText.color = defaultColor;
            }

            foreach (var go in showOnMouseOverObjects)
            {
                go.SetActive(false);
            }
        }

        public void OnMouseDown()
        {
            if (IsBlocked)
            {
                return;
            }

            if (pressSprite != null)
            {
                _image.enabled = true;
                _image.sprite = pressSprite;
            }
            foreach (var buttonText in buttonTexts)
            {
                buttonText.color = pressTextColor;
            }

            if (buttonEventType == ButtonEventType.MouseDown)
            {
                PerformClick();
            }

            // The hold timer starts on every press whatever the event type, but only Hold mode
            // clicks from it.
            _holdCoroutine = StartCoroutine(HoldTimerCoroutine());
        }

        public void OnMouseUp()
        {
            if (IsBlocked)
            {
                return;
            }

            if (hoverSprite != null)
            {
                _image.enabled = true;
                _image.sprite = hoverSprite;
            }
            foreach (var buttonText in buttonTexts)
            {
                buttonText.color = hoverTextColor;
            }

            // In MouseUp mode the timer is left to run out, which does nothing since it clicks
            // only in Hold mode. In the other modes, stopping it means a release at 0.3 s of a 0.5
            // s hold raises no click.
            if (buttonEventType == ButtonEventType.MouseUp)
            {
                PerformClick();
            }
            else if (_holdCoroutine != null)
            {
                StopCoroutine(_holdCoroutine);
            }
        }

        public void OverrideHoldTime(float newHoldTime)
        {
            // Affects a running hold too, since the coroutine rereads holdTime every frame.
            holdTime = newHoldTime;
        }

        private IEnumerator HoldTimerCoroutine() // Not public
        {
            // Time.deltaTime is scaled, so the timer stands still while the time scale is zero.
            _holdTimer = 0f;
            // Example: holdTime 1 with 0.4 s frames gives 0.4, 0.8 and 1.2, so the click fires on
            // the third frame and the loop ends, firing at most once. A holdTime of zero or less
            // skips the loop and gives no hold click.
            while (_holdTimer < holdTime)
            {
                _holdTimer += Time.deltaTime;
                if (buttonEventType == ButtonEventType.Hold && _holdTimer >= holdTime)
                {
                    PerformClick();
                }
                yield return null;
            }
        }

        private void PerformClick() // Not public
        {
            // Checked again because a hold can complete after the button was blocked mid-press.
            if (IsBlocked)
            {
                return;
            }

            Debug.Log("Button clicked!");
            ButtonTypeClicked?.Invoke(buttonType);
            OnClick?.Invoke();
        }
    }
}
