/*
 * Shows a console window whose scrollback text is rebuilt by joining all
 * CommandController.Scrollback lines whenever OnLineWritten fires, and whose input line sends
 * submitted text to CommandController.Execute. Awake subscribes and OnDestroy unsubscribes the
 * same refresh method. Font size is shared by both texts and kept inside a range that
 * SetFontSettings supplies.
 */
using TMPro;
using UnityEngine;

namespace ALVETRO.DevTools.CommandLine
{
    /// <summary>
    /// The console window: a scrollback text that follows CommandController's buffer, and an input
    /// line whose submitted text goes to CommandController. Starts hidden.
    /// </summary>
    public class CommandLineView : MonoBehaviour
    {
        [SerializeField] private GameObject window;
        [SerializeField] private TextMeshProUGUI scrollbackText;
        [SerializeField] private TextMeshProUGUI inputText;

        private float _minFontSize;
        private float _maxFontSize;
        private float _fontSizeIncrement;

        public bool IsVisible { get; private set; }
        public float FontSize { get; private set; }

        /// <summary>
        /// What the scrollback shows: every line written so far.
        /// </summary>
        public string ScrollbackText => string.Join("\n", CommandController.Scrollback);

        private void Awake()
        {
            // IsVisible is still false here, so the window starts inactive until ToggleVisible
            // runs.
            if (window != null)
                window.SetActive(IsVisible);
            CommandController.OnLineWritten.AddVoidListener(RefreshScrollback);
            // Fills the scrollback with lines written before this view subscribed.
            RefreshScrollback();
        }

        private void OnDestroy()
        {
            CommandController.OnLineWritten.RemoveVoidListener(RefreshScrollback);
        }

        /// <summary>
        /// The input line's submit: runs the line and empties the input.
        /// </summary>
        public void Submit(string line)
        {
            CommandController.Execute(line);
            if (inputText != null)
                inputText.text = string.Empty;
        }

        public void ToggleVisible()
        {
            IsVisible = !IsVisible;
            if (window != null)
                window.SetActive(IsVisible);
        }

        public void SetFontSettings(float min, float max, float increment)
        {
            _minFontSize = min;
            _maxFontSize = max;
            _fontSizeIncrement = increment;
            // Reapplies the current size so it is clamped into the new range at once; for example,
            // size 30 with a max of 24 becomes 24.
            SetFontSize(FontSize);
        }

        public void IncreaseFontSize() => SetFontSize(FontSize + _fontSizeIncrement);

        public void DecreaseFontSize() => SetFontSize(FontSize - _fontSizeIncrement);

        private void SetFontSize(float size)
        {
            // Until SetFontSettings runs, min, max and increment are all zero, so every size
            // clamps to 0.
            FontSize = Mathf.Clamp(size, _minFontSize, _maxFontSize);
            if (scrollbackText != null)
                scrollbackText.fontSize = FontSize;
            if (inputText != null)
                inputText.fontSize = FontSize;
        }

        private void RefreshScrollback()
        {
            // The whole text is rebuilt from the buffer on each written line, not appended.
            if (scrollbackText != null)
                scrollbackText.text = ScrollbackText;
        }
    }
}
