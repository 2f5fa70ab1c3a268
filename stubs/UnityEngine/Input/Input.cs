// Stand-in for Unity's legacy input manager UnityEngine.Input: key, mouse-button and axis state set by the host or a test (StandIn* methods), advanced by the frames.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: <see cref="StandInSetKey"/>, <see cref="StandInSetMouseButton"/>, <see cref="StandInSetAxis"/>,
    /// <see cref="StandInSetMousePosition"/>. A key set down reads GetKeyDown for the next frame only (cleared after
    /// that frame's Update), GetKey until set up, then GetKeyUp for one frame. Engine.Reset clears everything.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new();
        private static readonly HashSet<KeyCode> s_Down = new();
        private static readonly HashSet<KeyCode> s_Up = new();
        private static readonly Dictionary<string, float> s_Axes = new();
        private static Vector3 s_MousePosition;

        static Input()
        {
            Engine.Ticked += () => { s_Down.Clear(); s_Up.Clear(); };
            Engine.Resetting += () => { s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Axes.Clear(); s_MousePosition = default; };
        }

        /// <summary>Named axes: 0 until set.</summary>
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => s_MousePosition;
        /// <summary>The connected gamepad's name, as a joystick; empty without one.</summary>
        public static string[] GetJoystickNames() => InputSystem.Gamepad.current != null ? new[] { InputSystem.Gamepad.current.name } : System.Array.Empty<string>();

        public static void StandInSetKey(KeyCode key, bool down)
        {
            if (down ? s_Held.Add(key) : s_Held.Remove(key))
                (down ? s_Down : s_Up).Add(key);
        }

        /// <summary>0 left, 1 right, 2 middle.</summary>
        public static void StandInSetMouseButton(int button, bool down) => StandInSetKey(KeyCode.Mouse0 + button, down);
        public static void StandInSetAxis(string axisName, float value) => s_Axes[axisName] = value;
        public static void StandInSetMousePosition(Vector3 position) => s_MousePosition = position;
    }
}
