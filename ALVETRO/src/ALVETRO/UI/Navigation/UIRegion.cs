using System;
using ALVETRO.GameController;

namespace ALVETRO.UI.Navigation
{
    /// <summary>
    /// A focus region of the GamepadController stack: its callbacks run when it gains or loses
    /// focus and when input arrives while it is on top. A region without an input handler does
    /// not take the input.
    /// </summary>
    public class UIRegion
    {
        private Action _onEnter;
        private Action _onExit;
        private Func<InputActionResult> _onInput;

        public Region Type { get; private set; }

        public void Initialize(Region type, Action onEnter, Action onExit, Func<InputActionResult> onInput)
        {
            Type = type;
            _onEnter = onEnter;
            _onExit = onExit;
            _onInput = onInput;
        }

        public void OnEnter() => _onEnter?.Invoke();

        public void OnExit() => _onExit?.Invoke();

        public InputActionResult InputReceived() => _onInput != null ? _onInput() : default;
    }
}
