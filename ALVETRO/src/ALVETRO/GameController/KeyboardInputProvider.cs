/*
 * Converts legacy Unity Input state into the down and up bit masks, stick vectors and mouse
 * position that GamepadController.Update pulls once a frame through PollAllInputs. Each button's
 * press and release come from Input.GetKeyDown and GetKeyUp, where a keyboard key and a joystick
 * button share one ScanCode bit. The d-pad and trigger axes are turned into edges by comparing
 * them with the values kept from the previous poll. Initialize stores the connection callbacks,
 * which PollAllInputs raises when the connected flag flips, and Deinitialize drops them.
 */
using SRDebugger.Services;
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ALVETRO.GameController
{
    /// <summary>
    /// Reads keyboard keys, joystick buttons and named legacy axes and turns edges into down and up
    /// masks.
    /// </summary>
    public class KeyboardInputProvider : IInputProvider
    {
        /// <summary>
        /// Previous frame's d-pad, kept so analog d-pad axes can be turned into press and release
        /// edges.
        /// </summary>
        public Vector2 oldDpad = Vector2.zero;
        /// <summary>
        /// Connection callbacks supplied by Initialize; they are null before it runs and after
        /// Deinitialize, so polling then raises no connection events.
        /// </summary>
        private Action onConnected;
        private Action onDisconnected;
        /// <summary>
        /// Set by left-stick movement or any button press, and cleared once no joystick reports a
        /// name; it makes each callback fire only when the state changes.
        /// </summary>
        private bool wasControllerConnected;
        /// <summary>
        /// Legacy mouse position saved at the end of each poll and used by the next one when the
        /// Input System has no mouse, so that fallback is one poll old and starts at zero.
        /// </summary>
        private Vector3 lastMousePos;
        /// <summary>
        /// Trigger axis values from the previous poll, compared against this poll's values to find
        /// edges.
        /// </summary>
        private float oldLt;
        private float oldRt;

        public void PollAllInputs(out uint downInputsThisFrame, out uint upInputsThisFrame, out Vector2 leftStick, out Vector2 rightStick, out Vector2 mousePos)
        {
            // Both masks start empty on every poll, so a bit appears only on the frame its edge
            // happens; GamepadController keeps the held state itself.
            downInputsThisFrame = 0;
            upInputsThisFrame = 0;
            // Mouse position comes from the Input System while the rest uses legacy Input;
            // Mouse.current is null without a mouse.
            mousePos = Mouse.current != null ? Mouse.current.position.value : (Vector2)lastMousePos;

            leftStick = new Vector2(Input.GetAxis("LS Horizontal"), Input.GetAxis("LS Vertical"));
            // Vertical right stick is negated relative to the left stick.
            rightStick = new Vector2(Input.GetAxis("RS Horizontal"), -Input.GetAxis("RS Vertical"));
            Vector2 dpad = new Vector2(Input.GetAxis("DPAD Horizontal"), Input.GetAxis("DPAD Vertical"));
            float lt = Input.GetAxis("LT");
            float rt = Input.GetAxis("RT");
            // Any left-stick movement counts as a controller appearing.
            if(leftStick != Vector2.zero && !wasControllerConnected)
            {
                onConnected?.Invoke();
                wasControllerConnected = true;
            }
            // TrueForAll returns true on an empty array, so having no joysticks at all also counts
            // as disconnected; with only a keyboard, a key press marks the controller connected
            // and the next poll clears it again.
            if (wasControllerConnected && Array.TrueForAll(Input.GetJoystickNames(), string.IsNullOrEmpty))
            {
                wasControllerConnected = false;
                onDisconnected?.Invoke();
            }
            // Triggers: left trigger turning negative means pressed and turning positive released,
            // right trigger the reverse.
            if (lt < 0 && oldLt >= 0)
            {
                // Example: lt going from 0 to -0.3 sets LeftBumper down, and a later move from
                // -0.3 to 0.2 sets it up; staying at -0.3 sets neither.
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.LeftBumper;
            }
            else if (lt > 0 && oldLt <= 0)
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.LeftBumper;
            }
            // For the right trigger, 0 to 0.4 is a press and 0.4 to -0.1 is a release.
            if (rt > 0 && oldRt <= 0)
            {
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.RightBumper;
            }
            else if (rt < 0 && oldRt >= 0)
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.RightBumper;
            }
            // For each button a down and an up in the same frame yields only the down.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.JoystickButton0))
            {
                // KeyCode.JoystickButton0 to JoystickButton3 match that button on any joystick,
                // whereas the Joystick1Button codes further down match only the first joystick.
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.A;
            }
            else if(Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.JoystickButton0))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.A;
            }

            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.JoystickButton1))
            {
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.Back;
            }
            else if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.JoystickButton1))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.Back;
            }

            if (Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.JoystickButton2))
            {
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.X;
            }
            else if (Input.GetKeyUp(KeyCode.E) || Input.GetKeyUp(KeyCode.JoystickButton2))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.X;
            }

            if (Input.GetKeyDown(KeyCode.F) || Input.GetKeyDown(KeyCode.JoystickButton3))
            {
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.B;
            }
            else if (Input.GetKeyUp(KeyCode.F) || Input.GetKeyUp(KeyCode.JoystickButton3))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.B;
            }

            // A d-pad press fires only on the frame the axis leaves zero or the other side;
            // release only when it returns exactly to zero.
            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W) || (dpad.y > 0 && oldDpad.y <= 0))
            {
                // Example: dpad.y going from 0 to 1 sets Up down, and from 1 to 0 sets Up up;
                // going straight from 1 to -1 sets Down down but no Up release, since that needs
                // dpad.y to be exactly 0.
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.Up;
            }
            else if (Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.W) || (dpad.y == 0 && oldDpad.y > 0))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.Up;
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A) || (dpad.x < 0 && oldDpad.x >= 0))
            {
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.Left;
            }
            else if (Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.A) || (dpad.x == 0 && oldDpad.x < 0))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.Left;
            }

            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D) || (dpad.x > 0 && oldDpad.x <= 0))
            {
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.Right;
            }
            else if (Input.GetKeyUp(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.D) || (dpad.x == 0 && oldDpad.x > 0))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.Right;
            }

            if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S) || (dpad.y < 0 && oldDpad.y >= 0))
            {
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.Down;
            }
            else if (Input.GetKeyUp(KeyCode.DownArrow) || Input.GetKeyUp(KeyCode.S) || (dpad.y == 0 && oldDpad.y < 0))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.Down;
            }

            if (Input.GetKeyDown(KeyCode.V) || Input.GetKeyDown(KeyCode.Joystick1Button4))
            {
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.LS_Click;
            }
            else if (Input.GetKeyUp(KeyCode.V) || Input.GetKeyUp(KeyCode.Joystick1Button4))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.LS_Click;
            }

            if (Input.GetKeyDown(KeyCode.B) || Input.GetKeyDown(KeyCode.Joystick1Button5))
            {
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.RS_Click;
            }
            else if (Input.GetKeyUp(KeyCode.B) || Input.GetKeyUp(KeyCode.Joystick1Button5))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.RS_Click;
            }

            if (Input.GetKeyDown(KeyCode.M) || Input.GetKeyDown(KeyCode.Joystick1Button7))
            {
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.Select;
            }
            else if (Input.GetKeyUp(KeyCode.M) || Input.GetKeyUp(KeyCode.Joystick1Button7))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.Select;
            }

            if (Input.GetKeyDown(KeyCode.O) || Input.GetKeyDown(KeyCode.Joystick1Button6))
            {
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.Start;
            }
            else if (Input.GetKeyUp(KeyCode.O) || Input.GetKeyUp(KeyCode.Joystick1Button6))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.Start;
            }

            if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.Joystick1Button8))
            {
                // LeftTrigger and RightTrigger come from the Shift keys and buttons 8 and 9,
                // separately from the LT and RT axes that drive LeftBumper and RightBumper above.
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.LeftTrigger;
            }
            else if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.Joystick1Button8))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.LeftTrigger;
            }

            if (Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.Joystick1Button9))
            {
                downInputsThisFrame = downInputsThisFrame | (uint)ScanCode.RightTrigger;
            }
            else if (Input.GetKeyUp(KeyCode.RightShift) || Input.GetKeyUp(KeyCode.Joystick1Button9))
            {
                upInputsThisFrame = upInputsThisFrame | (uint)ScanCode.RightTrigger;
            }

            // Any button press marks the controller connected and raises the callback once until
            // it is cleared again.
            if(downInputsThisFrame != 0 && !wasControllerConnected)
            {
                wasControllerConnected = true;
                onConnected?.Invoke();
            }

            // Saving this poll's axes last is what lets the next poll detect edges; edges are
            // measured against the previous poll, not against a fixed rest value.
            oldDpad = dpad;
            oldLt = lt;
            oldRt = rt;
            // Stored as the legacy Vector3 and narrowed to Vector2 when used as the fallback at
            // the top of the next poll.
            lastMousePos = Input.mousePosition;
        }

        public void Initialize(Action onConnected, Action onDisconnected, Action<ControllerType> controllerTypeCallback)
        {
            // Replaces any earlier callbacks; only one listener pair is kept.
            this.onConnected = onConnected;
            this.onDisconnected = onDisconnected;

            // Always reports an Xbox layout, so glyph lookups use the Xbox icons whenever
            // connected.
            controllerTypeCallback?.Invoke(ControllerType.XBOX);
        }

        public void Deinitialize()
        {
            // Leaves wasControllerConnected and the saved axis values untouched, so a later
            // Initialize resumes from that state.
            onConnected = null;
            onDisconnected = null;
        }
        /// <summary>
        /// These IInputProvider members have no effect here; GamepadController still calls
        /// PollControllers on resume and SetAllowExitToHome in Awake.
        /// </summary>
        public void PollControllers() { }
        public void SetAllowExitToHome(bool isAllowed) { }

        /// <summary>
        /// Called every frame from GamepadController.OnGUI; this provider draws nothing.
        /// </summary>
        public void OnGUI() { }
    }
}
