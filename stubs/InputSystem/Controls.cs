// Stand-in for Unity's Input System devices and controls (UnityEngine.InputSystem: InputSystem, InputDevice, Keyboard, Mouse, Pointer, Gamepad, Touchscreen; .Controls; .LowLevel.InputState; .Utilities.ReadOnlyArray): control values set through InputState.Change, "this frame" edges last one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] m_Array;

        public ReadOnlyArray(TValue[] array) { m_Array = array; }

        public int Count => m_Array?.Length ?? 0;
        public TValue this[int index] => m_Array[index];

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(m_Array ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected, Enabled, Disabled, UsageChanged, ConfigurationChanged, SoftReset, HardReset }

    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }

    public abstract class InputControl
    {
        internal InputControl(string name, InputDevice device)
        {
            this.name = name;
            this.device = device ?? this as InputDevice;
        }

        public string name { get; internal set; }
        public InputDevice device { get; }

        /// <summary>How far the control is moved from rest (button value, stick length ...).</summary>
        public virtual float magnitude => 0f;

        public bool IsActuated(float threshold = 0f) => threshold <= 0f ? magnitude > 0f : magnitude >= threshold;

        internal abstract void SetBoxed(object state);
        internal virtual void EndFrame() { }
        internal virtual void Clear() { }
    }

    public abstract class InputControl<TValue> : InputControl
    {
        private TValue m_Value;

        internal InputControl(string name, InputDevice device) : base(name, device) { }

        public TValue value => m_Value;

        public TValue ReadValue() => m_Value;

        internal virtual void Set(TValue v) => m_Value = v;

        internal override void SetBoxed(object state)
        {
            if (state is TValue v) Set(v);
            else Set((TValue)Convert.ChangeType(state, typeof(TValue)));
        }

        internal override void Clear() => m_Value = default;
    }

    /// <summary>
    /// A device's controls are set through <see cref="InputState.Change{TState}"/>. Keyboard and Mouse exist from the
    /// start; add a Gamepad or Touchscreen with <see cref="InputSystem.AddDevice{TDevice}"/>.
    /// </summary>
    public class InputDevice : InputControl
    {
        private static int s_NextId;
        private InputControl[] m_Controls = Array.Empty<InputControl>();

        public InputDevice() : base(null, null)
        {
            name = GetType().Name;
            deviceId = ++s_NextId;
        }

        public int deviceId { get; }
        public ReadOnlyArray<InputControl> allControls => new ReadOnlyArray<InputControl>(m_Controls);

        protected T Add<T>(T control) where T : InputControl
        {
            Array.Resize(ref m_Controls, m_Controls.Length + 1);
            m_Controls[^1] = control;
            return control;
        }

        public virtual void MakeCurrent() { }

        /// <summary>
        /// A whole-device state passed to InputState.Change is ignored here. Unity writes it into
        /// the device's controls.
        /// </summary>
        internal override void SetBoxed(object state) { }
        internal override void EndFrame() { foreach (InputControl c in m_Controls) c.EndFrame(); }
        internal override void Clear() { foreach (InputControl c in m_Controls) c.Clear(); }
    }

    public class Keyboard : InputDevice
    {
        private static Keyboard s_Current;

        /// <summary>
        /// This keyboard has only anyKey, which is set directly like any button. Unity's Keyboard
        /// has a control per key and derives anyKey from them.
        /// </summary>
        public Keyboard() { anyKey = Add(new AnyKeyControl("anyKey", this)); }

        public static Keyboard current { get { InputSystem.Ensure(); return s_Current; } }

        public AnyKeyControl anyKey { get; }

        public override void MakeCurrent() => s_Current = this;
        internal static void Drop(InputDevice d) { if (s_Current == d) s_Current = null; }
    }

    public class Pointer : InputDevice
    {
        public Pointer()
        {
            position = Add(new Vector2Control("position", this));
            delta = Add(new Vector2Control("delta", this) { ClearsEachFrame = true });
            // Here delta follows changes of position made through InputState.Change. In Unity,
            // position and delta are separate controls, and changing position leaves delta as it
            // is.
            position.Changed = (from, to) => delta.Set(delta.value + (to - from));
        }

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
    }

    public class Mouse : Pointer
    {
        private static Mouse s_Current;

        /// <summary>
        /// Only leftButton is added; Unity's Mouse also has rightButton, middleButton and scroll.
        /// </summary>
        public Mouse() { leftButton = Add(new ButtonControl("leftButton", this)); }

        public static Mouse current { get { InputSystem.Ensure(); return s_Current; } }

        public ButtonControl leftButton { get; }

        public override void MakeCurrent() => s_Current = this;
        internal static void Drop(InputDevice d) { if (s_Current == d) s_Current = null; }
    }

    public class Gamepad : InputDevice
    {
        private static Gamepad s_Current;

        public Gamepad()
        {
            // This gamepad has two sticks and no buttons or triggers, unlike Unity's Gamepad.
            leftStick = Add(new StickControl("leftStick", this));
            rightStick = Add(new StickControl("rightStick", this));
        }

        public static Gamepad current { get { InputSystem.Ensure(); return s_Current; } }

        public StickControl leftStick { get; }
        public StickControl rightStick { get; }

        public override void MakeCurrent() => s_Current = this;
        internal static void Drop(InputDevice d) { if (s_Current == d) s_Current = null; }
    }

    public class Touchscreen : Pointer
    {
        private static Touchscreen s_Current;
        private readonly TouchControl[] m_Touches;

        public Touchscreen()
        {
            // There is no primaryTouch, and changing a touch moves neither position nor delta.
            // Unity's Touchscreen position follows the primary touch.
            m_Touches = new TouchControl[10];
            for (int i = 0; i < m_Touches.Length; i++) m_Touches[i] = Add(new TouchControl("touch" + i, this));
        }

        public static Touchscreen current { get { InputSystem.Ensure(); return s_Current; } }

        public ReadOnlyArray<TouchControl> touches => new ReadOnlyArray<TouchControl>(m_Touches);

        public override void MakeCurrent() => s_Current = this;
        internal static void Drop(InputDevice d) { if (s_Current == d) s_Current = null; }
    }

    /// <summary>
    /// Devices, onDeviceChange and the frame edges of controls and actions. Edges (pressed/released this frame, pointer
    /// delta) are cleared after each frame's Update; Engine.Reset removes added devices, zeroes every control and
    /// resets every action (enabled state kept).
    /// </summary>
    public static class InputSystem
    {
        private static readonly List<InputDevice> s_Devices = new();
        private static readonly List<InputAction> s_Actions = new();
        private static bool s_Ready;

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static ReadOnlyArray<InputDevice> devices { get { Ensure(); return new ReadOnlyArray<InputDevice>(s_Devices.ToArray()); } }

        /// <summary>Adds a device, makes it current and raises onDeviceChange(Added).</summary>
        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            Ensure();
            var device = new TDevice();
            if (name != null) device.name = name;
            Register(device);
            device.MakeCurrent();
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }

        /// <summary>Removes a device (current becomes null for its type) and raises onDeviceChange(Removed).</summary>
        public static void RemoveDevice(InputDevice device)
        {
            if (!s_Devices.Remove(device)) return;
            Drop(device);
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        internal static void Ensure()
        {
            if (s_Ready) return;
            s_Ready = true;
            Engine.Ticked += EndFrame;
            Engine.Resetting += Reset;
            AddDefaults();
        }

        internal static void Register(InputDevice device) => s_Devices.Add(device);

        internal static void Track(InputAction action) => s_Actions.Add(action);

        private static void AddDefaults()
        {
            var keyboard = new Keyboard();
            Register(keyboard);
            keyboard.MakeCurrent();
            var mouse = new Mouse();
            Register(mouse);
            mouse.MakeCurrent();
        }

        private static void Drop(InputDevice device)
        {
            Keyboard.Drop(device);
            Mouse.Drop(device);
            Gamepad.Drop(device);
            Touchscreen.Drop(device);
        }

        private static void EndFrame()
        {
            foreach (InputDevice device in s_Devices) device.EndFrame();
            foreach (InputAction action in s_Actions) action.EndFrame();
        }

        private static void Reset()
        {
            foreach (InputDevice device in s_Devices.ToArray())
            {
                device.Clear();
                if (device == Keyboard.current || device == Mouse.current) continue;
                s_Devices.Remove(device);
                Drop(device);
            }
            foreach (InputAction action in s_Actions) action.StandInReset();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        private bool m_PressedThisFrame;
        private bool m_ReleasedThisFrame;

        internal ButtonControl(string name, InputDevice device) : base(name, device) { }

        /// <summary>Pressed at 0.5 and above.</summary>
        public bool isPressed => value >= 0.5f;
        public bool wasPressedThisFrame => m_PressedThisFrame;
        public bool wasReleasedThisFrame => m_ReleasedThisFrame;
        public override float magnitude => Mathf.Abs(value);

        internal override void Set(float v)
        {
            bool was = isPressed;
            base.Set(v);
            if (!was && isPressed) m_PressedThisFrame = true;
            if (was && !isPressed) m_ReleasedThisFrame = true;
        }

        internal override void SetBoxed(object state) => Set(state is bool b ? (b ? 1f : 0f) : Convert.ToSingle(state));
        internal override void EndFrame() { m_PressedThisFrame = false; m_ReleasedThisFrame = false; }
        internal override void Clear() { base.Clear(); EndFrame(); }
    }

    public class AnyKeyControl : ButtonControl
    {
        internal AnyKeyControl(string name, InputDevice device) : base(name, device) { }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control(string name, InputDevice device) : base(name, device) { }

        internal bool ClearsEachFrame;
        internal Action<Vector2, Vector2> Changed;

        public override float magnitude => value.magnitude;

        internal override void Set(Vector2 v)
        {
            Vector2 old = value;
            base.Set(v);
            Changed?.Invoke(old, v);
        }

        internal override void EndFrame() { if (ClearsEachFrame) base.Set(Vector2.zero); }
    }

    public class StickControl : Vector2Control
    {
        /// <summary>
        /// No deadzone is applied, so a stick reads exactly the value that was set. Unity's
        /// StickControl runs a stick deadzone processor by default.
        /// </summary>
        internal StickControl(string name, InputDevice device) : base(name, device) { }
    }

    public class TouchControl : InputControl<TouchState>
    {
        internal TouchControl(string name, InputDevice device) : base(name, device) { }

        public bool isInProgress => value.phase == TouchPhase.Began || value.phase == TouchPhase.Moved || value.phase == TouchPhase.Stationary;
        public override float magnitude => isInProgress ? 1f : 0f;
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public struct TouchState
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class InputState
    {
        /// <summary>Sets a control's value (a float or bool for buttons, a Vector2 for sticks and positions, a TouchState for touches).</summary>
        public static void Change<TState>(InputControl control, TState state) => control.SetBoxed(state);
    }
}
