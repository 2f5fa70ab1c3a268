// Stand-in for Unity's Input System actions (UnityEngine.InputSystem: InputAction, InputActionMap, InputActionAsset with FromJson of the .inputactions JSON, InputActionReference, InputBinding, phases): action state is set by the host or a test through the StandIn* methods.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    /// <summary>A binding as plain data: effectivePath is the override path if any, else path (e.g. "&lt;Keyboard&gt;/e").</summary>
    public struct InputBinding
    {
        public string name { get; set; }
        public string id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;
    }

    /// <summary>
    /// Stand-in only: <see cref="StandInPress"/>, <see cref="StandInRelease"/>, <see cref="StandInSetValue"/>. The value's
    /// actuation (a float's size, a Vector2's length, a bool as 0/1) at 0.5 or more counts as pressed. Pressing gives
    /// WasPressedThisFrame (and for a Button action WasPerformedThisFrame) until the end of the next frame's Update;
    /// IsPressed and IsInProgress hold until released. A Value action is started and performed when it leaves rest,
    /// performed again on each change, canceled back at rest. Callbacks run at the call; a disabled action reads as
    /// idle and raises nothing.
    /// </summary>
    public sealed class InputAction
    {
        private readonly List<InputBinding> m_Bindings = new();
        private object m_Value;
        private bool m_Pressed;
        private bool m_PressedThisFrame;
        private bool m_ReleasedThisFrame;
        private bool m_PerformedThisFrame;
        private InputActionPhase m_Phase = InputActionPhase.Waiting;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
            id = Guid.NewGuid();
            if (binding != null) AddBinding(new InputBinding { path = binding, action = name });
            InputSystem.Ensure();
            InputSystem.Track(this);
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; internal set; }
        public string expectedControlType { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings.ToArray());
        public InputActionPhase phase => enabled ? m_Phase : InputActionPhase.Disabled;
        public bool triggered => WasPerformedThisFrame();

        public void Enable() => enabled = true;

        public void Disable()
        {
            if (enabled && (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed))
                canceled?.Invoke(new CallbackContext(this, InputActionPhase.Canceled));
            StandInReset();
            enabled = false;
        }

        /// <summary>Cancels the action: released, at rest, no edges this frame; it must be pressed again to act.</summary>
        public void Reset() => StandInReset();

        public bool IsPressed() => enabled && m_Pressed;
        public bool IsInProgress() => enabled && (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed);
        public bool WasPressedThisFrame() => enabled && m_PressedThisFrame;
        public bool WasReleasedThisFrame() => enabled && m_ReleasedThisFrame;
        public bool WasPerformedThisFrame() => enabled && m_PerformedThisFrame;

        public TValue ReadValue<TValue>() where TValue : struct => enabled ? Convert<TValue>(m_Value) : default;

        public object ReadValueAsObject() => enabled ? m_Value : null;

        public void StandInPress() => StandInSetValue(1f);

        public void StandInRelease() => StandInSetValue(m_Value is Vector2 ? Vector2.zero : 0f);

        /// <summary>Sets the control value driving the action: a float or bool for buttons, a Vector2 for sticks/WASD.</summary>
        public void StandInSetValue(object value)
        {
            float oldMagnitude = Magnitude(m_Value), newMagnitude = Magnitude(value);
            bool wasPressed = m_Pressed;
            m_Value = value;
            m_Pressed = newMagnitude >= 0.5f;
            if (!wasPressed && m_Pressed) m_PressedThisFrame = true;
            if (wasPressed && !m_Pressed) m_ReleasedThisFrame = true;

            if (type == InputActionType.Button)
            {
                if (!wasPressed && m_Pressed)
                {
                    m_Phase = InputActionPhase.Started;
                    Raise(started, InputActionPhase.Started);
                    m_Phase = InputActionPhase.Performed;
                    m_PerformedThisFrame = true;
                    Raise(performed, InputActionPhase.Performed);
                }
                else if (wasPressed && !m_Pressed)
                {
                    m_Phase = InputActionPhase.Waiting;
                    Raise(canceled, InputActionPhase.Canceled);
                }
                return;
            }

            // A PassThrough action also takes this Value path here, so it is started when it
            // leaves rest and canceled when it returns to rest. In Unity, a PassThrough action is
            // never started and is performed on every change, including the change back to rest.
            if (oldMagnitude == 0f && newMagnitude > 0f)
            {
                m_Phase = InputActionPhase.Started;
                Raise(started, InputActionPhase.Started);
            }
            if (newMagnitude > 0f)
            {
                m_Phase = InputActionPhase.Performed;
                m_PerformedThisFrame = true;
                Raise(performed, InputActionPhase.Performed);
            }
            else if (oldMagnitude > 0f)
            {
                m_Phase = InputActionPhase.Waiting;
                Raise(canceled, InputActionPhase.Canceled);
            }
        }

        internal void AddBinding(InputBinding binding) => m_Bindings.Add(binding);

        internal void EndFrame()
        {
            m_PressedThisFrame = false;
            m_ReleasedThisFrame = false;
            m_PerformedThisFrame = false;
        }

        internal void StandInReset()
        {
            m_Value = null;
            m_Pressed = false;
            m_Phase = InputActionPhase.Waiting;
            EndFrame();
        }

        private void Raise(Action<CallbackContext> callback, InputActionPhase at)
        {
            if (enabled) callback?.Invoke(new CallbackContext(this, at));
        }

        private static float Magnitude(object value) => value switch
        {
            null => 0f,
            bool b => b ? 1f : 0f,
            Vector2 v => v.magnitude,
            Vector3 v => v.magnitude,
            IConvertible c => Mathf.Abs(System.Convert.ToSingle(c)),
            _ => 1f,
        };

        /// <summary>
        /// A value of another type is converted here rather than refused. ReadValue&lt;float&gt; of
        /// a Vector2 gives its length, ReadValue&lt;bool&gt; gives actuation at 0.5 or more, and
        /// ReadValue&lt;Vector2&gt; of a number gives (0, n). Unity throws an
        /// InvalidOperationException when the requested type does not match the control's value
        /// type.
        /// </summary>
        private static TValue Convert<TValue>(object value) where TValue : struct
        {
            switch (value)
            {
                case null: return default;
                case TValue v: return v;
            }
            object result = typeof(TValue) == typeof(float) ? Magnitude(value)
                : typeof(TValue) == typeof(bool) ? Magnitude(value) >= 0.5f
                : typeof(TValue) == typeof(Vector2) && value is IConvertible c ? new Vector2(0f, System.Convert.ToSingle(c))
                : null;
            return result is TValue t ? t : default;
        }

        public override string ToString() => actionMap != null ? $"{actionMap.name}/{name}" : name;

        public readonly struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputActionPhase phase)
            {
                this.action = action;
                this.phase = phase;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
            public bool ReadValueAsButton() => action.ReadValue<bool>();
        }
    }

    public sealed class InputActionMap : IEnumerable<InputAction>
    {
        private readonly List<InputAction> m_Actions = new();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions.ToArray());
        /// <summary>
        /// Bindings come grouped action by action, in the map's action order. Unity keeps them in
        /// the order the asset lists them.
        /// </summary>
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Actions.SelectMany(a => a.bindings).ToArray());
        public bool enabled => m_Actions.Count > 0 && m_Actions.All(a => a.enabled);

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null, string expectedControlType = null)
        {
            var action = new InputAction(name, type, binding, expectedControlType) { actionMap = this };
            m_Actions.Add(action);
            return action;
        }

        /// <summary>By name (case-insensitive) or id; null, or an ArgumentException with throwIfNotFound, when there is none.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // A null actionNameOrId throws NullReferenceException in Trim as soon as a name fails
            // to match, or gives null when the map has no actions. Unity throws
            // ArgumentNullException instead.
            InputAction found = m_Actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)
                                                              || string.Equals(a.id.ToString(), actionNameOrId.Trim('{', '}'), StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            return found;
        }

        public void Enable() { foreach (InputAction a in m_Actions) a.Enable(); }
        public void Disable() { foreach (InputAction a in m_Actions) a.Disable(); }

        public IEnumerator<InputAction> GetEnumerator() => m_Actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        private readonly List<InputActionMap> m_Maps = new();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_Maps.ToArray());
        public IEnumerable<InputBinding> bindings => m_Maps.SelectMany(m => m.bindings);
        /// <summary>
        /// Setting bindingMask or devices only stores the value. In Unity they restrict which
        /// bindings and which devices the asset's actions resolve to.
        /// </summary>
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public bool enabled => m_Maps.Count > 0 && m_Maps.All(m => m.enabled);

        /// <summary>
        /// Reads Unity's .inputactions JSON: {"name", "maps": [{"name", "id", "actions": [{"name", "type", "id",
        /// "expectedControlType"}], "bindings": [{"name", "id", "path", "groups", "action", "isComposite",
        /// "isPartOfComposite"}]}]}; a binding joins the action of its map named (or with the id) in "action".
        /// </summary>
        public static InputActionAsset FromJson(string json)
        {
            JObject root = JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"] ?? "";
            foreach (JToken m in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)m["name"]) { asset = asset };
                if (Guid.TryParse((string)m["id"], out Guid mapId)) map.id = mapId;
                foreach (JToken a in m["actions"] ?? new JArray())
                {
                    Enum.TryParse((string)a["type"], true, out InputActionType type);
                    InputAction action = map.AddAction((string)a["name"], type, null, (string)a["expectedControlType"]);
                    if (Guid.TryParse((string)a["id"], out Guid actionId)) action.id = actionId;
                }
                foreach (JToken b in m["bindings"] ?? new JArray())
                {
                    // Only these fields are read. A binding's "interactions" and "processors" and
                    // the asset's "controlSchemes" are ignored, so a Hold interaction or a scale
                    // processor has no effect here, unlike in Unity.
                    var binding = new InputBinding
                    {
                        name = (string)b["name"] ?? "",
                        id = (string)b["id"],
                        path = (string)b["path"] ?? "",
                        groups = (string)b["groups"] ?? "",
                        action = (string)b["action"] ?? "",
                        isComposite = (bool?)b["isComposite"] ?? false,
                        isPartOfComposite = (bool?)b["isPartOfComposite"] ?? false,
                    };
                    // A binding whose "action" matches no action of this map is dropped and
                    // appears in no bindings list. Unity keeps such a binding in the map's
                    // bindings.
                    map.FindAction(binding.action)?.AddBinding(binding);
                }
                asset.m_Maps.Add(map);
            }
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap found = m_Maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase)
                                                              || string.Equals(m.id.ToString(), nameOrId.Trim('{', '}'), StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'", nameof(nameOrId));
            return found;
        }

        /// <summary>"Map/Action", or an action name or id searched in every map.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            int slash = actionNameOrId.IndexOf('/');
            if (slash > 0)
                found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else
                foreach (InputActionMap map in m_Maps)
                    if ((found = map.FindAction(actionNameOrId)) != null) break;
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'", nameof(actionNameOrId));
            return found;
        }

        public bool Contains(InputAction action) => action?.actionMap != null && m_Maps.Contains(action.actionMap);

        public void Enable() { foreach (InputActionMap m in m_Maps) m.Enable(); }
        public void Disable() { foreach (InputActionMap m in m_Maps) m.Disable(); }

        public IEnumerator<InputAction> GetEnumerator() => m_Maps.SelectMany(m => m).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Points at one action; <see cref="Set"/>/<see cref="Create"/> wire it (a scene placeholder points at none).</summary>
    public class InputActionReference : ScriptableObject
    {
        private InputAction m_Action;

        public InputAction action => m_Action;

        public void Set(InputAction action) => m_Action = action;

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            reference.name = action?.ToString() ?? "";
            return reference;
        }
    }
}
