/*
 * Static input hub: it owns one ControlSchemeMain, tracks whether keyboard/mouse, gamepad or touch
 * was used last, and routes the Default action map to the handlers of the input region on top of a
 * region stack. Init must run first; it stores settings, clears state, hooks device changes and
 * registers no-op handlers for the blocking regions. DispatchInputToRegions updates the input
 * state, raising OnInputStateChanged when it or the gamepad changes, then calls the top region's
 * handlers. PushRegion and RemoveRegion keep each region at most once on the stack and fire enter
 * and exit callbacks when the top changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using ALVETRO.EditorGUI;
using MIVEREX.VirtualCursor;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MIVEREX {
    public static class Input {
        /// <summary>
        /// Created and enabled in the static constructor, so it is live before Init runs.
        /// </summary>
        private static readonly ControlSchemeMain _controlScheme;

        /// <summary>
        /// Ordered bottom to top; the last entry is the active region and no region appears twice.
        /// </summary>
        private static readonly List<InputRegion> _regionStack = new(16);
        /// <summary>
        /// PushRegion, top-of-stack RemoveRegion and dispatch index this map directly, so a region
        /// needs a handler registered before it becomes the top, or a KeyNotFoundException is
        /// thrown.
        /// </summary>
        private static readonly Dictionary<InputRegion, List<InputRegionHandler>> _regionHandlerMap = new(32);

        private static InputSettings      _settings;
        private static InputState         _currentInputState = InputState.KeyboardMouse;
        private static GamepadType        _currentGamepadType = GamepadType.Other;
        /// <summary>
        /// The visibility a caller last asked for, restored when input switches back to gamepad.
        /// </summary>
        private static bool               _latestRequestedVirtualCursorState = false;
        /// <summary>
        /// Set when gamepad activity is detected; a change of this reference triggers a new gamepad
        /// type check.
        /// </summary>
        private static Gamepad            _lastUsedGamepad = null;
        
        public static InputState         CurrentInputState         => _currentInputState;
        public static GamepadType        CurrentGamepadType        => _currentGamepadType;
        public static ControlSchemeMain  ControlScheme             => _controlScheme;

        /// <summary>
        /// Raised only from CheckForInputStateChange, by dispatch or a device change.
        /// </summary>
        public static readonly Event<InputStateChangedData> OnInputStateChanged = new(false);
        
        public enum InputRegion {
            MainMenu,
            Main,
            Cutscene,
            EquipmentPopup,
            EscapeMenu,
            VantagePointPopup,
            LootContainer,
            Building,
            CookingPopup,
            TiersPopup,
            CraftingTablePopup,
            DeliveryPointPopup,
            QuestDeliveryPointPopup,
            DifficultySelector,
            CharacterSelector,
            MapPopup,
            DeathScreen,
            StartScreen,
            DEMO,
            NotesPopup,
            NoteViewPopup,
            PhotoViewPopup,
            PhotosPopup,
            QuestBoardPopup,
            QuestViewPopup,
            DialogueWindow,
            SleepingTimeView,
            EngamePopup,
            CloseGamePopup,
            CombatTutorialPopup,
            StartGamePopup,
            SettingsPopup,
            ConfirmationPopup,
            CreditsPopup,
            DEBUG,
            BLOCK_INPUT,
            // Input blocks, each its own entry on the stack, with a no-op handler like BLOCK_INPUT's.
            CutsceneScreenBlocker,
            Generic_Loading,
            SLEEPING,
            SceneSequence,
            SequenceLock,
            WakeUp,
            // Other names the callers use for the regions above.
            DynamicSystems = Main,
            Journal = Main,
            MainRegion = Main,
            MainScreenHUD = Main,
            Playing = Main,
            World = Main,
            CombatTutorial = CombatTutorialPopup,
            CommandLineWindow = DEBUG,
            CookingMenu = CookingPopup,
            Credits = CreditsPopup,
            Dialogue = DialogueWindow,
            Equipment = EquipmentPopup,
            NotePopup = NoteViewPopup,
            PhotoPopup = PhotoViewPopup,
            SecondaryGui = PhotoViewPopup,
            MainGui = PhotosPopup,
            PopupLootTree = LootContainer,
            SettingsWindow = SettingsPopup,
            SLEEPING_VIEW = SleepingTimeView,
        }
        
        /// <summary>
        /// Controller and MouseAndKeyboard equal Gamepad and KeyboardMouse, so comparisons and
        /// switch cases treat them alike.
        /// </summary>
        public enum InputState {
            KeyboardMouse,
            Touch,
            Gamepad,
            Controller = Gamepad,
            MouseAndKeyboard = KeyboardMouse
        }

        static Input() {
            _controlScheme = new ControlSchemeMain();
            _controlScheme.Enable();
        }
        
        /// <summary>
        /// Must run before SetVirtualCursorVisible, which reads _settings; regions and handlers
        /// from an earlier session are dropped and the block handlers re-added.
        /// </summary>
        public static void Init(InputSettings inputSettings) {
            _settings = inputSettings;
            _regionHandlerMap.Clear();
            _regionStack.Clear();

            // Device connections and removals rerun state detection between dispatches.
            InputSystem.onDeviceChange += OnInputSystemDeviceChange;
            
            EnsureBlockInputExists();
        }

        
        public static void Deinit() {
            _regionHandlerMap.Clear();
            _regionStack.Clear();
            
            OnInputStateChanged.Clear();
            
            InputSystem.onDeviceChange -= OnInputSystemDeviceChange;
        }

        /// <summary>
        /// BLOCK_INPUT and the other input blocks get a no-op handler, so pushing one swallows input
        /// meant for regions below it. It also guarantees the map has an entry for each.
        /// </summary>
        private static void EnsureBlockInputExists() {
            foreach (InputRegion blockRegion in new[] { InputRegion.BLOCK_INPUT, InputRegion.CutsceneScreenBlocker, InputRegion.Generic_Loading, InputRegion.SLEEPING, InputRegion.SceneSequence, InputRegion.SequenceLock, InputRegion.WakeUp }) {
                RegisterRegionHandler(blockRegion, new InputRegionHandler() {
                    HandleInput = _ => { }
                });
            }
        }
                
        public static void LateUpdate() {
        }

        public static bool IsRegionOnStack(InputRegion region) {
            return _regionStack.Contains(region);
        }
        
        /// <summary>
        /// Creates the region's list on first use; adding the same handler object twice has no
        /// effect, though a different object with identical callbacks is added.
        /// </summary>
        public static void RegisterRegionHandler(InputRegion region, InputRegionHandler handler) {
            if (!_regionHandlerMap.ContainsKey(region)) {
                _regionHandlerMap.Add(region, new List<InputRegionHandler>());
            }

            if (!_regionHandlerMap[region].Contains(handler)) {
                _regionHandlerMap[region].Add(handler);
            }
        }

        /// <summary>
        /// Does nothing for a region with no list; an emptied list is kept, so the region still has
        /// a map entry when pushed later.
        /// </summary>
        public static void RemoveRegionHandler(InputRegion region, InputRegionHandler inputHandler) {
            if (_regionHandlerMap.ContainsKey(region)) {
                _regionHandlerMap[region].Remove(inputHandler);
            }
        }
        
        /// <summary>
        /// Moves region to the top, removing it from any lower position first; pushing the region
        /// already on top does nothing. With [Main, MapPopup], pushing Main gives [MapPopup, Main],
        /// then MapPopup's exit and Main's enter callbacks run.
        /// </summary>
        public static void PushRegion(InputRegion region) {
            if (_regionStack.Count > 0 && _regionStack[^1] == region) {
                return;
            }
            
            _regionStack.Remove(region);
            _regionStack.Add(region);

            if (_regionStack.Count > 1) {
                UnityEngine.Debug.Log($"Exiting region {_regionStack[^2]}, entering {_regionStack[^1]}");

                foreach (InputRegionHandler handler in _regionHandlerMap[_regionStack[^2]]) {
                    handler.OnRegionExited?.Invoke();
                }
            }
            else {
                UnityEngine.Debug.Log($"Entering region {_regionStack[^1]}");
            }
            
            foreach (InputRegionHandler handler in _regionHandlerMap[region]) {
                handler.OnRegionEntered?.Invoke();
            }
        }

        /// <summary>
        /// Only removing the top region fires callbacks: its exit handlers, then the enter handlers
        /// of the region now on top. A lower region is dropped silently, and one not on the stack
        /// is ignored.
        /// </summary>
        public static void RemoveRegion(InputRegion region) {
            if (_regionStack.Count == 0) {
                return;
            }

            if (_regionStack[^1] == region) {
                _regionStack.Remove(region);

                foreach (InputRegionHandler handler in _regionHandlerMap[region]) {
                    handler.OnRegionExited?.Invoke();
                }

                if (_regionStack.Count > 0) {
                    InputRegion enteringRegion = _regionStack[^1];
                    
                    UnityEngine.Debug.Log($"Exiting region {region}, entering {enteringRegion}");

                    foreach (InputRegionHandler handler in _regionHandlerMap[enteringRegion]) {
                        handler.OnRegionEntered?.Invoke();
                    }
                }
            }
            else {
                _regionStack.Remove(region);
            }
        }

        /// <summary>
        /// The input-state switch passes recordValue false so its forced values don't overwrite the
        /// caller's request. The cursor shows only if requested, enabled in settings and in Gamepad
        /// state: asking for it on keyboard hides it now, and it reappears on the next switch to
        /// gamepad.
        /// </summary>
        public static void SetVirtualCursorVisible(bool visible, bool recordValue = true) {
            if (recordValue) {
                _latestRequestedVirtualCursorState = visible;
            }
            
            visible &= _settings.UseVirtualCursor;
            visible &= _currentInputState == InputState.Gamepad;
            
            VirtualCursorViewController.SetCursorVisible(visible);
        }

        /// <summary>
        /// Only handlers of the top region receive the Default action map; lower regions get
        /// nothing until they are on top again.
        /// </summary>
        public static void DispatchInputToRegions() {
            CheckForInputStateChange();

            if (_regionStack.Count > 0) {
                InputRegion stackedRegion = _regionStack[^1];
                
                foreach (InputRegionHandler handler in _regionHandlerMap[stackedRegion]) {
                    // A handler may push or remove regions; once the top has changed, the old
                    // region's remaining handlers are skipped for this dispatch.
                    if (_regionStack.Count == 0 || _regionStack[^1] != stackedRegion) {
                        break;
                    }
                    
                    handler.HandleInput?.Invoke(_controlScheme.Default);
                }    
            }

            // The hardware cursor shows only for keyboard and mouse, so touch and gamepad both
            // hide it.
            Cursor.visible = _currentInputState == InputState.KeyboardMouse;
        }

        /// <summary>
        /// Compares against snapshots taken before detection. A switch to gamepad that also sees a
        /// different gamepad object raises OnInputStateChanged twice in one call, once per check.
        /// </summary>
        private static void CheckForInputStateChange() {
            InputState lastInputState = _currentInputState;
            Gamepad lastUsedGamepad = _lastUsedGamepad;
            
            // When no device was used this frame, the state is left as it was.
            if (DetectCurrentInputState(out InputState currentInputState)) {
                _currentInputState = currentInputState;
            }

            if (lastInputState != _currentInputState) {
                UnityEngine.Debug.Log($"[INPUT] Input state changed from {lastInputState} to {_currentInputState}");

                // Touch has no case, so the virtual cursor keeps its current visibility.
                switch (_currentInputState) {
                    case InputState.KeyboardMouse:
                        SetVirtualCursorVisible(false, false);
                        break;
                    
                    case InputState.Gamepad:
                        SetVirtualCursorVisible(_latestRequestedVirtualCursorState, false);
                        break;
                }
                
                if (_currentInputState == InputState.Gamepad) {
                    _currentGamepadType = DetectCurrentGamepadType();
                    UnityEngine.Debug.Log($"[INPUT] Detected gamepad: {_currentGamepadType}");
                }

                OnInputStateChanged.Invoke(new InputStateChangedData() {
                    CurrentInputState = _currentInputState,
                    LastInputState = lastInputState,
                    CurrentGamepadType = _currentGamepadType
                });
            }

            // Covers a different pad being used while already in gamepad state, where the state
            // check above does not fire.
            if (lastUsedGamepad != _lastUsedGamepad) {
                _currentGamepadType = DetectCurrentGamepadType();
                UnityEngine.Debug.Log($"[INPUT] Detected gamepad: {_currentGamepadType}");
                
                OnInputStateChanged.Invoke(new InputStateChangedData() {
                    CurrentInputState = _currentInputState,
                    LastInputState = lastInputState,
                    CurrentGamepadType = _currentGamepadType
                });
            }
        }

        /// <summary>
        /// An event raised only because the gamepad changed carries the same value in both state
        /// fields.
        /// </summary>
        public struct InputStateChangedData {
            public InputState LastInputState;
            public InputState CurrentInputState;
            public GamepadType CurrentGamepadType;
        }

        public static void OnGUI() {
            GUILayout.Label($"Current input state: {_currentInputState}", DebugGUIResources.WhiteTextDarkBackground40);
            
            GUILayout.Label("Region stack:", DebugGUIResources.WhiteTextDarkBackground40);
            // Lists regions bottom to top, the active region last.
            foreach (InputRegion inputRegion in _regionStack) {
                GUILayout.Label($"- {inputRegion}", DebugGUIResources.WhiteTextDarkBackground40);
            }
        }

        /// <summary>
        /// Re-registers the block handlers so the blocking regions can still be pushed after the
        /// clear.
        /// </summary>
        public static void ClearHandlers() {
            _regionHandlerMap.Clear();
            
            EnsureBlockInputExists();
        }

        /// <summary>
        /// Empties the stack without firing exit callbacks for the regions removed.
        /// </summary>
        public static void ClearRegionStack() {
            _regionStack.Clear();
        }
        
        /// <summary>
        /// Returns the first binding, in the action's binding order, whose effective path contains
        /// the generic layout tag for the state; Touch and unmatched actions return false with a
        /// default binding.
        /// </summary>
        public static bool FindInputBindingForState(out InputBinding outInputBinding, InputAction inputAction, InputState inputState) {
            bool foundBinding = false;
            outInputBinding = default;

            switch (inputState) {
                case InputState.KeyboardMouse:
                    foreach (InputBinding binding in inputAction.bindings) {
                        if (binding.effectivePath.Contains("<Keyboard>") || binding.effectivePath.Contains("<Mouse>")) {
                            outInputBinding = binding;
                            foundBinding = true;
                            break;
                        }   
                    }
                    break;
                
                case InputState.Gamepad:
                    foreach (InputBinding binding in inputAction.bindings) {
                        if (binding.effectivePath.Contains("<Gamepad>")) {
                            outInputBinding = binding;
                            foundBinding = true;
                            break;
                        }   
                    }
                    break;
            }

            return foundBinding;
        }

        /// <summary>
        /// Unknown gamepad types fall back to the Xbox prefix, and touch gets no prefix.
        /// </summary>
        public static string FindBindingGlyphPrefix(InputState inputState, GamepadType gamepadType = GamepadType.Other) {
            string glyphPrefix = inputState switch {
                InputState.Touch => string.Empty,
                InputState.KeyboardMouse => "Key_",
                InputState.Gamepad => gamepadType switch {
                    GamepadType.Xbox => "Xbox_",
                    GamepadType.PlayStation => "PS_",
                    GamepadType.Switch => "Switch_",
                    _ => "Xbox_"
                },
                _ => string.Empty
            };

            return glyphPrefix;
        }
        
        /// <summary>
        /// Checks gamepad, then keyboard/mouse, then touch. A gamepad counts when a stick or any
        /// control is actuated past 0.1, so a held button keeps it active; keyboard needs a key
        /// pressed this frame; mouse needs movement over 0.1 from a device other than the virtual
        /// cursor's, so gamepad-driven cursor movement does not switch state.
        /// </summary>
        private static bool DetectCurrentInputState(out InputState outInputState) {
            bool inputStateChanged = false;
            outInputState = InputState.KeyboardMouse;
            
            if (Gamepad.current != null && (Gamepad.current.leftStick.magnitude > 0.1f || Gamepad.current.rightStick.magnitude > 0.1f || Gamepad.current.allControls.Any(control => control.IsActuated(0.1f)))) {
                outInputState = InputState.Gamepad;
                inputStateChanged = true;
                _lastUsedGamepad = Gamepad.current;
            }
            else if (Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame || (Mouse.current != null && Mouse.current.deviceId != VirtualCursorViewController.GetVirtualMouseID() && Mouse.current.delta.magnitude > 0.1f)) {
                InputState newState;
                outInputState = newState = InputState.KeyboardMouse;
                // Also writes the state directly; CheckForInputStateChange compares against its
                // own earlier snapshot, so the change is still reported.
                _currentInputState = newState;
                inputStateChanged = true;
            }
            else if (Touchscreen.current != null) {
                if (Touchscreen.current.touches.Any(touch => touch.isInProgress)) {
                    outInputState = InputState.Touch;
                    inputStateChanged = true;
                }
            }

            return inputStateChanged;
        }

        private static GamepadType DetectCurrentGamepadType() {
            GamepadType gamepadType = GamepadType.Other;
            
            // Matches lower-cased substrings of the device name: a name such as
            // XInputControllerWindows contains xinput and gives Xbox, and a name with none of the
            // words gives Other.
            string deviceName = Gamepad.current.name.ToLower();
            
            if (deviceName.Contains("xbox") || deviceName.Contains("xinput")) {
                gamepadType = GamepadType.Xbox;
            }
            else if (deviceName.Contains("playstation") || deviceName.Contains("dualshock") || deviceName.Contains("dualsense")) {
                gamepadType = GamepadType.PlayStation;
            }
            else if (deviceName.Contains("switch") || deviceName.Contains("joy-con") || deviceName.Contains("pro controller")) {
                gamepadType = GamepadType.Switch;
            }

            return gamepadType;
        }

        /// <summary>
        /// Any device change reruns detection, which may raise OnInputStateChanged outside
        /// dispatch.
        /// </summary>
        private static void OnInputSystemDeviceChange(InputDevice device, InputDeviceChange change) {
            CheckForInputStateChange();
        }
    }
}
