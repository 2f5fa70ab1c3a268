/*
 * Turns raw input from a pluggable provider into per-frame bitmasks of pressed, released and held
 * scan codes, then forwards them to the UI region at the top of a stack. Each Update polls the
 * provider and applies the block mask. It then folds presses and releases into the held mask,
 * turns left-stick tilt into repeated direction presses, and calls InputReceived on the current
 * region. A region type must be registered with RegisterRegion before PushRegion or RemoveRegion
 * can name it. Pushing exits the old top and enters the new one. All state is static, so callers
 * can query input without an instance reference.
 */
using ALVETRO.UI.Navigation;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace ALVETRO.GameController
{
    public class GamepadController : MonoSingleton<GamepadController>
    {
        /// <summary>
        /// Bitmasks of ScanCode flags: keys pressed this frame, keys released this frame, and keys
        /// held across frames.
        /// </summary>
        private static uint downInputsThisFrame = 0;
        private static uint upInputsThisFrame = 0;
        private static uint downInputs = 0;

        public struct Edge
        {
            public Region from;
            public Region to;

            public ScanCode triggerKey;
        }

        private static Vector2 leftStick = Vector2.zero;
        private static Vector2 rightStick = Vector2.zero;
        private static Vector2 mousePos;

        /// <summary>
        /// registeredRegions keeps every registration, duplicates included. typeRegions maps each
        /// Region type to its most recently registered instance, and that instance is what the
        /// stack holds.
        /// </summary>
        private static List<UIRegion> registeredRegions = new List<UIRegion>(32);
        private static Dictionary<Region, UIRegion> typeRegions = new Dictionary<Region, UIRegion>(6);

        private static UIRegionPool regionPool = new UIRegionPool(32);

        private static IInputProvider inputProvider = new KeyboardInputProvider(); 

        private static ControllerType currentControllerType = ControllerType.None;
        private static bool isConnected;

        public static bool IsConnected => isConnected;

        public static void SetConnected(bool value)
        {
            isConnected = value;
        }

        /// <summary>
        /// Region stack with the bottom first; the last entry is the active region.
        /// </summary>
        private static List<UIRegion> currentRegionState = new List<UIRegion>(8);
        /// <summary>
        /// Awake initializes this as Region.None. CurrentRegion returns it while the stack is
        /// empty, so callers never get null.
        /// </summary>
        private static UIRegion emptyRegion = new UIRegion();

        private static ScanCode allowedInputMask = ScanCode.EVERYTHING;

        public static Vector2 LeftStick => leftStick;
        public static Vector2 RightStick => rightStick;
        public static Vector2 MousePos => mousePos;

        public static event Action onConnected;
        public static event Action onDisconnected;
        public static event Action onRegionStackEmpty;
        public static event Action onRegionChanged;

        public static UIRegion CurrentRegion
        {
            get
            {
                if (currentRegionState.Count == 0) {
                    return emptyRegion;
                }
                return currentRegionState[^1]; 
            }
        }

        public static bool GetInputDown(ScanCode scanCode) => (downInputsThisFrame & (uint)scanCode) != 0;
        public static bool GetInputUp(ScanCode scanCode) => (upInputsThisFrame & (uint)scanCode) != 0;

        public static bool GetAnyInputDown()
        {
            return downInputsThisFrame != 0;
        }

        public static bool GetInput(ScanCode scanCode) => (downInputs & (uint)scanCode) != 0;

        public static UIRegion GetUIRegion()
        {
            return regionPool.GetItemFromPool();
        }
        
        public static bool HasRegion(Region region) => typeRegions.ContainsKey(region);

        /// <summary>
        /// Reports None while disconnected, even if the provider reported a type earlier.
        /// </summary>
        public static ControllerType GetCurrentControllerType()
        {
            return IsConnected ? currentControllerType : ControllerType.None;
        }

        public const float THRESHOLD = 0.5f;
        /// <summary>
        /// Stick-to-direction repeat: a tilt beyond THRESHOLD injects at most one direction press
        /// every moveDelay seconds.
        /// </summary>
        private float lastMoveTimeStamp = 0f;
        private const float moveDelay = 0.2f;

        private void OnApplicationPause(bool pauseStatus)
        {
            // Re-polls controllers only when the app resumes, that is, when pauseStatus is false.
            if (!pauseStatus) {
                inputProvider.PollControllers();
            }
        }
        protected override void Awake()
        {
            base.Awake();
            emptyRegion.Initialize(Region.None, null, null, null);
            inputProvider.SetAllowExitToHome(true);
        }
        private void Start()
        {
            // The third callback stores the controller type the provider reports;
            // GetCurrentControllerType reads it.
            inputProvider.Initialize(OnConnected, OnDisconnected, (type)=>currentControllerType = type);
        }

        private void OnDestroy()
        {
            inputProvider.Deinitialize();
        }

        private void Update()
        {
            inputProvider.PollAllInputs(out downInputsThisFrame, out upInputsThisFrame, out leftStick, out rightStick, out mousePos);
            // Blocked scan codes are dropped before the held mask is updated, so they never count
            // as pressed or released.
            downInputsThisFrame &= (uint)allowedInputMask;
            upInputsThisFrame &= (uint)allowedInputMask;
            // Blocking either direction of an axis zeroes that whole stick axis.
            if ((allowedInputMask & ScanCode.Left) == 0 || (allowedInputMask & ScanCode.Right) == 0) {
                leftStick.x = 0;
            }
            if ((allowedInputMask & ScanCode.Up) == 0 || (allowedInputMask & ScanCode.Down) == 0) {
                leftStick.y = 0;
            }
            // Held = (held | pressed) & ~released. A key that is pressed and released in the same
            // frame ends up not held.
            downInputs |= downInputsThisFrame;
            downInputs &= ~upInputsThisFrame;

            // Directions have strict priority: right, then left, then up, then down, so only one
            // is injected per interval. With x held at 0.8, Right is injected at t=1.0, then
            // nothing until Time.time passes 1.2, then Right again. Injected presses go only into
            // this frame's mask, because the held mask was already updated above.
            if(Time.time - lastMoveTimeStamp > moveDelay) {
                if (leftStick.x > THRESHOLD)
                {
                    lastMoveTimeStamp = Time.time;
                    downInputsThisFrame |= (uint)ScanCode.Right;
                }
                else if (leftStick.x < -THRESHOLD)
                {
                    lastMoveTimeStamp = Time.time;
                    downInputsThisFrame |= (uint)ScanCode.Left;
                }
                else if (leftStick.y > THRESHOLD)
                {
                    lastMoveTimeStamp = Time.time;
                    downInputsThisFrame |= (uint)ScanCode.Up;
                }
                else if (leftStick.y < -THRESHOLD)
                {
                    lastMoveTimeStamp = Time.time;
                    downInputsThisFrame |= (uint)ScanCode.Down;
                }
                // Held digital directions force the stick to full deflection, but only on frames
                // where the repeat interval has elapsed.
                if ((downInputs & (uint)ScanCode.Right) > 0)
                {
                    leftStick.x = 1;
                }
                else if ((downInputs & (uint)ScanCode.Left) > 0)
                {
                    leftStick.x = -1;
                }
                if ((downInputs & (uint)ScanCode.Up) > 0)
                {
                    leftStick.y = 1;
                }
                else if ((downInputs & (uint)ScanCode.Down) > 0)
                {
                    leftStick.y = -1;
                }
            }

            // The region is called on every frame that anything is held, not only on frames with
            // new presses or releases.
            if (downInputsThisFrame != 0 || upInputsThisFrame != 0 || downInputs != 0)
            {
                InputActionResult result = CurrentRegion.InputReceived();
                if (!result.result)
                {
                    HandleFailedInput(result.scanCode);
                }
            }
        }

        public void SetMousePos(Vector2 pos)
        {
            mousePos = pos;
        }

        /// <summary>
        /// Both overrides replace this frame's masks; the next PollAllInputs in Update overwrites
        /// them again.
        /// </summary>
        public void OverrideInputsDown(uint inputs)
        {
            downInputsThisFrame = inputs;
            upInputsThisFrame = 0;
        }

        public void OverrideInputsUp(uint inputs)
        {
            downInputsThisFrame = 0;
            upInputsThisFrame = inputs;
        }

        private void OnConnected()
        {
            isConnected = true;
            onConnected?.Invoke();
        }
        private void OnDisconnected()
        {
            isConnected = false;
            onDisconnected?.Invoke();
        }

        private void HandleFailedInput(ScanCode scanCode)
        {
        }

        /// <summary>
        /// Replaces the top region with the registered region for region.Type, not with the
        /// argument itself. Does nothing when the stack is empty.
        /// </summary>
        private static void TransitionToRegion(UIRegion region)
        {
            if(currentRegionState.Count > 0)
            {
                currentRegionState[^1].OnExit();
                currentRegionState.RemoveAt(currentRegionState.Count - 1);
                PushRegion(region.Type);
                CurrentRegion.OnEnter();
            }
        }

        /// <summary>
        /// Clears only this frame's presses; held keys and releases stay as they are.
        /// </summary>
        private static void ClearInput()
        {
            downInputsThisFrame = 0;
        }

        public static void RegisterRegion(UIRegion region)
        {
            registeredRegions.Add(region);
            if (!typeRegions.ContainsKey(region.Type))
            {
                typeRegions.Add(region.Type, region);
            }
            else
            {
                typeRegions[region.Type] = region;
            }
        }

        /// <summary>
        /// Calls OnExit on every stacked region, bottom first, then empties the stack. Raises
        /// neither onRegionStackEmpty nor onRegionChanged.
        /// </summary>
        public static void ClearRegionStack()
        {
            foreach (var z in currentRegionState)
            {
                z.OnExit();
            }
            currentRegionState.Clear();
        }

        public static void PushRegion(Region type)
        {
            // Pushing the type already on top does nothing. typeRegions[type] throws
            // KeyNotFoundException for a type that was never registered.
            if (currentRegionState.Count > 0 && CurrentRegion.Type == type) return;

            // A region already lower in the stack moves to the top. With a stack of [A, B, C],
            // pushing A first removes A to give [B, C], then exits C and enters A, leaving [B, C,
            // A].
            if (currentRegionState.Contains(typeRegions[type]))
            {
                RemoveRegion(type);
            }
            ClearInput();
            UIRegion lastRegion = null;
            if (currentRegionState.Count > 0)
            {
                lastRegion = currentRegionState[^1];
                lastRegion.OnExit();
            }
            currentRegionState.Add(typeRegions[type]);
            // All masks and sticks are cleared before OnEnter, so input from before the switch
            // never reaches the region being entered.
            ResetInputs();
            typeRegions[type].OnEnter();

            onRegionChanged?.Invoke();

            Debug.Log($"Exiting {(lastRegion != null ? lastRegion.Type : Region.None)}, entering {type}");
        }

        public static void ResetInputs()
        {
            downInputs = 0;
            upInputsThisFrame = 0;
            downInputsThisFrame = 0;

            leftStick = Vector2.zero;
            rightStick = Vector2.zero;
        }

        /// <summary>
        /// OnExit runs only if the removed region is on top, and OnEnter runs on the new top only
        /// if the top changed. Removing a region that is not on the stack still resets input when
        /// the stack is non-empty, and raises onRegionStackEmpty when it is empty. Never raises
        /// onRegionChanged.
        /// </summary>
        public static void RemoveRegion(Region type)
        {
            ClearInput();
            var targetRegion = typeRegions[type];
            UIRegion oldTop = CurrentRegion;
            if(currentRegionState.Count > 0)
            {
                if (currentRegionState[^1].Type == targetRegion.Type)
                {
                    targetRegion.OnExit();
                }
            }
            currentRegionState.Remove(targetRegion);
            UIRegion newRegion = null;
           
            if( currentRegionState.Count > 0 )
            {
                newRegion = currentRegionState[^1];
                ResetInputs();
                if (newRegion != oldTop) newRegion.OnEnter();
            }
            else
            {
                onRegionStackEmpty?.Invoke();
            }

            Debug.Log($"Exiting {targetRegion.Type}, entering {(newRegion!=null? newRegion.Type : Region.None)}");
        }

        StringBuilder sb = new StringBuilder(1024);
        GUIStyle style = new GUIStyle();

        public static bool DebugGUIEnabled = false;
        private void OnGUI()
        {
            // Draws the stack at the top right, one 100-pixel row per entry, with the top of the
            // stack in green. The shared style is reset to white on each call, so the green does
            // not carry over to the next frame.
            if (DebugGUIEnabled || Application.platform == RuntimePlatform.tvOS) 
            {
                Rect labelRect = new Rect();
                labelRect.width = 300;
                labelRect.x = Screen.width - labelRect.width;
                labelRect.y = 30;
                labelRect.height = 100;
                style.fontSize = 72;
                style.normal.textColor = Color.white;
                style.alignment = TextAnchor.UpperRight;
                GUI.Label(labelRect, $"Region stack:", style);
                labelRect.y += labelRect.height;
                int i = 0;
                foreach (var region in currentRegionState)
                {
                    if (i == currentRegionState.Count - 1)
                    {
                        style.normal.textColor = Color.green;
                    }
                    GUI.Label(labelRect, $"{region.Type}", style);
                    labelRect.y += labelRect.height;
                    i++;
                }
            }
            // The provider's own GUI is drawn on every call, whatever the debug flag says.
            inputProvider?.OnGUI();
        }

        /// <summary>
        /// Bits cleared in the mask are filtered out in Update. The initial ScanCode.EVERYTHING
        /// lets all input through.
        /// </summary>
        public static void SetInputBlockMask(ScanCode mask)
        {
            allowedInputMask = mask;
        }
    }
}
