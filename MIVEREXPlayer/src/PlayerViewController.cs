/*
 * Drives the player's animation state and turns input into movement, dashes, blocks, attacks,
 * pickups and interactions through PlayerController, PlayerCombatController and
 * PlayerInteractionController. Init must run first: it finds the scene's PlayerView, virtual
 * camera and CharacterStateController, builds the per-state animation table, registers the Main
 * and Building input-region handlers and subscribes to player and combat events. Every animation
 * change goes through TransitionToState, which ignores repeats unless forced. Static flags carry
 * over between frames: an attack blocks movement until a combat event clears it, a pickup blocks
 * input on a timer, and a failed block waits for a fresh button press.
 */
using ALVETRO;
using MIVEREX.Items;
using MIVEREX.Items.Tools;
using MIVEREX.Player.Combat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MIVEREX.Player
{
    using Debug = UnityEngine.Debug;
    using Time = UnityEngine.Time;
    public static class PlayerViewController
    {
        private static PlayerCombatSettings _combatSettings = null;
        private static PlayerVisualSettings _visualSettings = null;
        private static CharacterStateController _characterStateController = null;
        private static PlayerView _playerView = null;
        /// <summary>
        /// Set through SetExternalDependencies. HandleInput calls its isInteractionUnlocked, so it
        /// must be assigned before the first Main-region frame.
        /// </summary>
        private static ExternalDependencies _externalDependencies = null;

        /// <summary>
        /// Mutable copy of one serialized default, so OverrideAnimationClip can swap a clip at
        /// runtime without touching the settings data.
        /// </summary>
        class PlayerAnimationStateSettings
        {
            public PlayerState CorrespondingState;
            public AnimationClip Clip;
            public float SpeedMultiplier;
            public float TransitionDurationToThisState;
        }

        /// <summary>
        /// Keyed by PlayerState and filled in Init. Indexing a state with no configured entry
        /// throws KeyNotFoundException, so every state passed to TransitionToState or
        /// OverrideAnimationClip needs an entry in the settings.
        /// </summary>
        private static readonly Dictionary<PlayerState, PlayerAnimationStateSettings> _currentAnimationSettings = new(16);

        /// <summary>
        /// Set when an attack starts. It is cleared by OnAttackEnded, by OnAttackBlockEnded, by a
        /// dash, or by a move press during a cancellable attack. While it is set, HandleInput skips
        /// movement, pickup and interaction.
        /// </summary>
        private static bool _attackIsBlockingMovement = false;
        /// <summary>
        /// Seconds during which HandleInput ignores all Main-region input after a manual pickup.
        /// Update runs it down, and it may end slightly below zero.
        /// </summary>
        private static float _pickupMovementBlockTimeLeft = 0.0f;
        /// <summary>
        /// Latch set by CancelSprinting and cleared only by a new Run press, so holding Run after
        /// stamina ran out does not resume sprinting.
        /// </summary>
        private static bool _wasSprintCancelled = false;
        /// <summary>
        /// Attacks start only from a press made while the Main region was active. OnRegionExited
        /// clears this, so a button pressed elsewhere and still held does not attack here.
        /// </summary>
        private static bool _hasStartedAttackInCurrentRegion = false;
        /// <summary>
        /// Set when a hit gets through or breaks the block. While it is set, a held Block button
        /// does not restart blocking; a new press clears it.
        /// </summary>
        private static bool _isBlockReset = false;

        /// <summary>
        /// _latestAttackGUID identifies the current attack press, and _lastAttackGUID is the press
        /// that last produced an attack. A held button chaining attacks therefore turns toward the
        /// cursor only on its first swing, unless RotateOnEveryAttack is set. Movement resets
        /// _lastAttackGUID to Guid.Empty, so the next attack turns again.
        /// </summary>
        private static Guid _lastAttackGUID;
        private static Guid _latestAttackGUID;

        private static Cinemachine.CinemachineVirtualCamera _virtualCamera;

        public static PlayerState CurrentPlayerState => _currentPlayerState;

        private static PlayerState _currentPlayerState;

        private static float? _width;
        private static float? _height;
        private static Quaternion? _rotation;
        private static Vector2? _offset;

        /// <summary>
        /// Order matters: the camera follow target is read from PlayerController.PlayerTransform
        /// now, and the animation table must be filled before any handler or event can reach
        /// TransitionToState. _currentPlayerState starts as Idle without playing a clip, so a first
        /// TransitionToState(Idle) is skipped.
        /// </summary>
        public static void Init(PlayerCombatSettings combatSettings, PlayerVisualSettings visualSettings)
        {
            _combatSettings = combatSettings;
            _visualSettings = visualSettings;

            _playerView = GameObject.FindAnyObjectByType<PlayerView>();

            _currentPlayerState = PlayerState.Idle;

            _virtualCamera = GameObject.FindAnyObjectByType<Cinemachine.CinemachineVirtualCamera>();
            _virtualCamera.Follow = PlayerController.PlayerTransform;

            _playerView.SetMaterialPropertiesForDeath(_visualSettings.MaterialPropertiesToChangeOnDeath);

            _characterStateController = GameObject.FindFirstObjectByType<CharacterStateController>();

            // Cleared first so a repeated Init rebuilds the table instead of reporting every state
            // as a duplicate.
            _currentAnimationSettings.Clear();

            foreach (PlayerAnimationStateSettingsDefaults setting in _visualSettings.PlayerAnimationStateSettings)
            {
                // TryAdd keeps the first entry for a state and logs each later one, so a state
                // listed twice uses its first clip, speed and blend time.
                if (!_currentAnimationSettings.TryAdd(setting.CorrespondingState, new PlayerAnimationStateSettings()
                {
                    Clip = setting.Clip,
                    CorrespondingState = setting.CorrespondingState,
                    SpeedMultiplier = setting.SpeedMultiplier,
                    TransitionDurationToThisState = setting.TransitionDurationToThisState,
                }))
                {
                    Debug.LogError($"Animation settings for state {setting.CorrespondingState} are duplicated!");
                }
            }

            _characterStateController = GameObject.FindFirstObjectByType<CharacterStateController>();
            _characterStateController.Init();

            // Main-region frames all go through HandleInput. Leaving the region resets sprint,
            // attack and interaction state.
            MIVEREX.Input.RegisterRegionHandler(MIVEREX.Input.InputRegion.Main, new MIVEREX.InputRegionHandler {
                HandleInput = HandleInput,
                OnRegionEntered = OnRegionEntered,
                OnRegionExited = OnRegionExited
            });

            // While a building is being placed, the player can still walk. Each frame the
            // indicator is rebuilt with cancel and place prompts above CurrentlyPlacedBuilding,
            // which must be set while this region is active.
            MIVEREX.Input.RegisterRegionHandler(MIVEREX.Input.InputRegion.Building, new MIVEREX.InputRegionHandler
            {
                HandleInput = (actions) =>
                {
                    HandleMovementInput(actions);

                    MIVEREX.Interactables.InteractableIndicator.ClearEntries();
                    MIVEREX.Interactables.InteractableIndicator.AddEntry(MIVEREX.Input.ControlScheme.Default.Close, false, MIVEREX.Localization.LocalizationController.GetLocalizedString(MIVEREX.Building.BuildingBaseSettings.Settings.BuildCancelPromptKey));
                    MIVEREX.Interactables.InteractableIndicator.AddEntry(MIVEREX.Input.ControlScheme.Default.Interaction, false, MIVEREX.Localization.LocalizationController.GetLocalizedString(MIVEREX.Building.BuildingBaseSettings.Settings.BuildPlacePromptKey));
                    MIVEREX.Interactables.InteractableIndicator.SetPosition(MIVEREX.Building.BuildingController.CurrentlyPlacedBuilding.transform.position + MIVEREX.Interactables.InteractablesViewController.Settings.InteractionIndicatorOffset, false);
                    MIVEREX.Interactables.InteractableIndicator.Show();
                },
                OnRegionEntered = () =>
                {
                    MIVEREX.Items.DroppedItemsController.SelectItem(null);
                    MIVEREX.Interactables.InteractablesController.SelectInteractable(null);
                },
                OnRegionExited = () =>
                {
                    MIVEREX.Interactables.InteractableIndicator.Hide();
                }
            });

            MIVEREX.Player.Interaction.PlayerInteractionController.OnInteractionEnded.AddVoidListener(OnInteractionEnded);
            PlayerController.OnPlayerDied.AddVoidListener(OnPlayerDied);
            // Waking up runs as a coroutine, so the bed animations can play over several seconds
            // while the WakeUp region holds input.
            PlayerController.OnPlayerWakeUp.AddVoidListener(() => CoroutineUtility.StartRoutine(WakeUpRoutine()));
            PlayerController.OnPlayerLayDown.AddVoidListener(() => TransitionToState(PlayerState.LayingOnBed));

            MIVEREX.Player.Combat.PlayerCombatController.OnPlayerHit.AddListener(OnPlayerHit);
            MIVEREX.Player.Combat.PlayerCombatController.OnAttackBlockEnded.AddVoidListener(() => _attackIsBlockingMovement = false);
            MIVEREX.Player.Combat.PlayerCombatController.OnAttackEnded.AddVoidListener(() => _attackIsBlockingMovement = false);
            MIVEREX.Player.Combat.PlayerCombatController.OnHitBlocked.AddListener(OnHitBlocked);
        }

        public static void Deinit()
        {
            _attackIsBlockingMovement = false;
            _pickupMovementBlockTimeLeft = 0.0f;
            _isBlockReset = false;
            _characterStateController.SetIsDead(false);
            _characterStateController.SetIdle();
        }

        public static void SetExternalDependencies(ExternalDependencies externalDependencies)
        {
            _externalDependencies = externalDependencies;
        }

        public static void Update()
        {
            if (_pickupMovementBlockTimeLeft > 0.0f)
            {
                _pickupMovementBlockTimeLeft -= Time.deltaTime;
            }
        }

        /// <summary>
        /// A null clip is ignored. The new clip replaces the stored one for all later transitions.
        /// If the player is already in targetState, the state restarts at once so the new clip
        /// plays now; targetState must already have a table entry.
        /// </summary>
        public static void OverrideAnimationClip(PlayerState targetState, AnimationClip clip)
        {
            if (clip == null)
            {
                return;
            }

            _currentAnimationSettings[targetState].Clip = clip;

            if(_currentPlayerState == targetState)
            {
                TransitionToState(targetState, forceRestart:true);
            }
        }

        /// <summary>
        /// Casts down from one unit above the given foot, up to 100 units, against the Ground layer
        /// only. It spawns a footprint decal at the hit, and nothing spawns on a miss.
        /// </summary>
        public static void SpawnFootstepDecal(int footIndex)
        {
            if (Physics.Raycast(_playerView.GetFootTransform(footIndex).position + Vector3.up, Vector3.down, out RaycastHit hit, 100.0f, 1 << LayerMask.NameToLayer("Ground")))
            {
                var decal = UnityEngine.GameObject.Instantiate(_playerView.FootprintDecalView);
                // Lifted 0.01 units along the normal to sit just above the surface. The rotation
                // faces the decal into the surface, with the player's backward direction as up.
                decal.transform.position = hit.point + (hit.normal * 0.01f);
                decal.transform.rotation = Quaternion.LookRotation(-hit.normal, -_playerView.transform.forward);
                decal.Init();
                decal.Fade(_visualSettings.FootprintDisplayDuration, _visualSettings.FootprintFadeOutDuration);
            }
        }

        /// <summary>
        /// Per-frame Main-region handler. A pickup block swallows all input, and an ongoing dash
        /// just keeps moving along the facing. A dash press otherwise takes precedence. Without
        /// one, combat runs first, and movement, pickup and interaction follow only while no attack
        /// holds movement.
        /// </summary>
        private static void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            if(_pickupMovementBlockTimeLeft > 0.0f)
            {
                return;
            }

            if (PlayerController.IsDashing)
            {
                PlayerController.Move(_playerView.transform.forward);
                return;
            }

            bool dashPerformedThisFrame = actions.Dash.WasPerformedThisFrame();

            if (dashPerformedThisFrame)
            {
                // Both refusal checks come before any cancelling, so a refused dash leaves the
                // interaction, attack and block untouched.
                if (MIVEREX.Player.Combat.PlayerCombatController.IsAttacking)
                {
                    return;
                }

                if (!PlayerController.TrySetIsDashing(true))
                {
                    return;
                }

                if (MIVEREX.Player.Interaction.PlayerInteractionController.IsPerformingAnAction)
                {
                    MIVEREX.Player.Interaction.PlayerInteractionController.EndInteractionWithCurrentTarget();
                }

                if(_attackIsBlockingMovement)
                {
                    MIVEREX.Player.Combat.PlayerCombatController.CancelCurrentAttack();
                }
                
                if(MIVEREX.Player.Combat.PlayerCombatController.IsBlocking)
                {
                    MIVEREX.Player.Combat.PlayerCombatController.StopBlocking();
                }

                float dashDuration = PlayerController.Settings.DashDurationInSeconds;

                // The invincibility window is a fraction of the dash. With a 0.5 s dash and
                // DodgeInvincibilityRange (0.2, 0.8), dodging starts at 0.1 s and stops at 0.4 s.
                float startTime = dashDuration * MIVEREX.Player.Combat.PlayerCombatController.Settings.DodgeInvincibilityRange.x;
                float endTime = dashDuration * MIVEREX.Player.Combat.PlayerCombatController.Settings.DodgeInvincibilityRange.y;

                CoroutineUtility.InvokeAfterDelay(MIVEREX.Player.Combat.PlayerCombatController.StartDodging, startTime);
                CoroutineUtility.InvokeAfterDelay(MIVEREX.Player.Combat.PlayerCombatController.StopDodging, endTime);

                TransitionToState(PlayerState.Dash);

                Vector2 readValue = actions.Move.ReadValue<Vector2>();
                Vector3 inputAxis = new(readValue.x, 0, readValue.y);

                // Any non-zero input becomes a unit direction. Zero input stays zero and falls
                // back to the current facing.
                inputAxis.Normalize();

                if(inputAxis.magnitude == 0)
                {
                    inputAxis = _playerView.transform.forward;
                }

                PlayerController.Move(inputAxis);
                PlayerController.Rotate(inputAxis);

                MIVEREX.Sound.SoundController.PlayOneTimeSound(MIVEREX.Sound.SoundDatabase.PlayerRollSettings, PlayerController.PlayerTransform.position, 1.0f);
            }
            else
            {
                if (actions.Attack.WasPressedThisFrame())
                {
                    _latestAttackGUID = Guid.NewGuid();
                    _hasStartedAttackInCurrentRegion = true;
                }

                HandleCombatInput(actions, _latestAttackGUID, _hasStartedAttackInCurrentRegion);

                if (!_attackIsBlockingMovement)
                {
                    HandleMovementInput(actions);

                    // Items come first: interactables are scanned only when no pickupable item is
                    // in range and the external dependencies unlock interaction.
                    var itemInRange = PlayerController.ScanForPickupableItems();

                    MIVEREX.Items.DroppedItemsController.SelectItem(itemInRange);

                    bool hasPickedUpItem = false;

                    if (itemInRange != null)
                    {
                        hasPickedUpItem = HandleItemPickup(itemInRange, actions);
                    }

                    if (itemInRange == null && !hasPickedUpItem && _externalDependencies.isInteractionUnlocked())
                    {
                        var closestInteractable = MIVEREX.Player.Interaction.PlayerInteractionController.ScanForInteractableObjects();
                        MIVEREX.Interactables.InteractablesController.SelectInteractable(closestInteractable);
                        HandleObjectInteraction(actions, closestInteractable);
                    }
                }
                else if(actions.Move.WasPressedThisFrame())
                {
                    // A new move press can cut a movement-blocking attack short, but only when the
                    // combat controller reports it as cancellable.
                    if(MIVEREX.Player.Combat.PlayerCombatController.IsAttackCancellable())
                    {
                        MIVEREX.Player.Combat.PlayerCombatController.CancelCurrentAttack();
                        _attackIsBlockingMovement = false;
                    }
                }
            }
        }

        private static void OnRegionEntered()
        {
        }

        /// <summary>
        /// Drops the attack press, stops sprinting, returns to Idle and ends any interaction, so
        /// nothing started under Main continues under another region.
        /// </summary>
        private static void OnRegionExited()
        {
            _hasStartedAttackInCurrentRegion = false;
            PlayerController.SetIsSprinting(false);
            TransitionToState(PlayerState.Idle);
            MIVEREX.Player.Interaction.PlayerInteractionController.EndInteractionWithCurrentTarget();
        }

        private static void OnInteractionEnded()
        {
            TransitionToState(PlayerState.Idle);
        }

        private static void OnPlayerDied()
        {
            TransitionToState(PlayerState.Dead);
            _playerView.DesaturateCharacter();
        }

        /// <summary>
        /// A gamepad has no pointer, so UI never blocks it. With a mouse, a pointer over any
        /// EventSystem object suppresses block and attack input, so UI clicks don't swing.
        /// </summary>
        private static bool IsCursorBlockedByUI()
        {
            if(Input.CurrentInputState == Input.InputState.Gamepad)
            {
                return false;
            }
            
            return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
        }

        /// <summary>
        /// Handles block start, block release and attack in that order, each only when the pointer
        /// is not over UI. Returns true only when an attack started; HandleInput ignores the
        /// result.
        /// </summary>
        private static bool HandleCombatInput(ControlSchemeMain.DefaultActions actions, Guid newAttackGuid, bool hasStartedAttackInCorrectRegion)
        {
            if (!IsCursorBlockedByUI())
            {
                // Blocking
                if (actions.Block.WasPerformedThisFrame() || (!_isBlockReset && actions.Block.IsPressed()))
                {
                    // A block needs no wind-up, block or attack in progress. It also needs at
                    // least the smallest positive stamina (float.Epsilon) and
                    // PlayerController.CanBlock. A held button counts only when _isBlockReset is
                    // clear.
                    if (!MIVEREX.Player.Combat.PlayerCombatController.IsWindingUp && !MIVEREX.Player.Combat.PlayerCombatController.IsBlocking && !MIVEREX.Player.Combat.PlayerCombatController.IsAttacking && PlayerController.CheckStamina(float.Epsilon) && PlayerController.CanBlock())
                    {
                        _isBlockReset = false;
                        if (MIVEREX.Player.Interaction.PlayerInteractionController.IsPerformingAnAction)
                        {
                            MIVEREX.Player.Interaction.PlayerInteractionController.EndInteractionWithCurrentTarget();
                        }

                        PlayerController.SetIsSprinting(false);
                        // Any pending attack is cancelled and the player turns toward the cursor
                        // before the block begins. On a gamepad, the player keeps its facing.
                        MIVEREX.Player.Combat.PlayerCombatController.CancelCurrentAttack();
                        PlayerController.Rotate(CalculateLookDirection().look);
                        MIVEREX.Player.Combat.PlayerCombatController.StartBlocking();

                        TransitionToState(PlayerState.Blocking);

                        if(MIVEREX.Inventory.InventoryController.TryGetEquippedItemInSlot(MIVEREX.Items.ItemTargetSlot.Tool, out var item))
                        {
                            MIVEREX.Sound.SoundController.PlayOneTimeSound(MIVEREX.Sound.SoundDatabase.PlayerStartBlockingSettings, PlayerController.PlayerTransform.position, 1.0f);
                        }
                    }
                }
            }


            if (!IsCursorBlockedByUI())
            {
                // Release returns to Idle only if a block is still active. A block already stopped
                // by OnHitBlocked has gone to Idle there.
                if (actions.Block.WasReleasedThisFrame())
                {
                    if (MIVEREX.Player.Combat.PlayerCombatController.IsBlocking)
                    {
                        MIVEREX.Player.Combat.PlayerCombatController.StopBlocking();
                        TransitionToState(PlayerState.Idle);
                    }
                }
            }


            // A held button keeps attacking: once the previous attack releases movement, the next
            // frame can start another if CanPerformAnAttack allows.
            if (!IsCursorBlockedByUI() && !_attackIsBlockingMovement && actions.Attack.IsPressed() && hasStartedAttackInCorrectRegion)
            {
                if (MIVEREX.Player.Combat.PlayerCombatController.CanPerformAnAttack())
                {
                    if (MIVEREX.Player.Interaction.PlayerInteractionController.IsPerformingAnAction)
                    {
                        MIVEREX.Player.Interaction.PlayerInteractionController.EndInteractionWithCurrentTarget();
                    }

                    if (MIVEREX.Player.Combat.PlayerCombatController.IsBlocking)
                    {
                        MIVEREX.Player.Combat.PlayerCombatController.StopBlocking();
                    }

                    MIVEREX.Player.Combat.PlayerCombatController.PerformAnAttack();
                    PlayerController.SetIsSprinting(false);
                    _characterStateController.RandomizeAttackAnimation();

                    // An equipped tool uses its ToolSettings multiplier, or 1 if the database has
                    // none, and bare hands use UnarmedAttackSpeedMultiplier. This is multiplied by
                    // the global AttackSpeedMultiplier; for example, 1.2 × 0.8 gives 0.96.
                    // TransitionToState then multiplies that by the Attack state's own speed.
                    float toolAttackSpeedMultiplier = 1.0f;
                    if (MIVEREX.Inventory.InventoryController.TryGetEquippedItemInSlot(MIVEREX.Items.ItemTargetSlot.Tool, out var item))
                    {
                        if (MIVEREX.Items.Tools.ToolsDatabase.GetSettingsForItem(item.Definition) is MIVEREX.Items.Tools.ToolSettings toolSettings)
                        {
                            toolAttackSpeedMultiplier = toolSettings.AttackSpeedMultiplier;
                        }
                    }
                    else
                    {
                        toolAttackSpeedMultiplier = _combatSettings.UnarmedAttackSpeedMultiplier;
                    }

                    TransitionToState(PlayerState.Attack, speedMultiplier: _combatSettings.AttackSpeedMultiplier * toolAttackSpeedMultiplier, forceRestart:true);

                    if (!newAttackGuid.Equals(_lastAttackGUID) || _combatSettings.RotateOnEveryAttack)
                    {
                        PlayerController.Rotate(CalculateLookDirection().look);
                    }

                    _lastAttackGUID = newAttackGuid;

                    _attackIsBlockingMovement = true;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An Interaction press starts an interaction with the scanned object, and a release ends
        /// the current one. Failure hints, the tool-destroyed sound and animation changes apply
        /// only when the result is an InteractionResult.
        /// </summary>
        private static void HandleObjectInteraction(ControlSchemeMain.DefaultActions actions, MIVEREX.Interactables.InteractableObject closestInteractable)
        {
            if (actions.Interaction.WasPressedThisFrame())
            {
                var interactionResult = MIVEREX.Player.Interaction.PlayerInteractionController.StartInteractionWithObject(closestInteractable);
                if(interactionResult is MIVEREX.Interactables.InteractionResult interaction)
                {
                    if (!string.IsNullOrWhiteSpace(interaction.interactionFailureMessage))
                    {
                        MIVEREX.Hints.HintsViewController.ShowHint(interaction.interactionFailureMessage, MIVEREX.Hints.HintSource.Game);
                    }

                    // Play tool destroyed sound on the last use of the tool
                    if (MIVEREX.Inventory.InventoryController.TryGetEquippedItemInSlot(MIVEREX.Items.ItemTargetSlot.Tool, out var toolItem))
                    {
                        if (toolItem.Durability <= 0.0f)
                        {
                            MIVEREX.Sound.SoundController.PlayOneTimeSound(MIVEREX.Sound.SoundDatabase.DestroyToolSettings, _playerView.transform.position, 1.0f);
                        }
                    }

                    // Only PickupResources and SpecialAction change the animation; other
                    // interaction types keep the current state.
                    switch (interaction.interactionType)
                    {
                        case MIVEREX.Interactables.InteractionType.PickupResources:
                        case MIVEREX.Interactables.InteractionType.SpecialAction:
                            {
                                if (interaction.interactionAnimation != null)
                                {
                                    PlayerController.SetIsSprinting(false);
                                    // The clip goes to the CharacterStateController and also
                                    // overrides the SpecialAction clip for this one transition;
                                    // the table entry is unchanged.
                                    _characterStateController.OverrideInteractionAnimation(interaction.interactionAnimation);
                                    TransitionToState(PlayerState.SpecialAction, interaction.interactionAnimation);
                                }
                                else
                                {
                                    TransitionToState(PlayerState.Idle);
                                }
                            }
                            break;
                    }
                }
            }
            else if (actions.Interaction.WasReleasedThisFrame())
            {
                MIVEREX.Player.Interaction.PlayerInteractionController.EndInteractionWithCurrentTarget();
            }
        }

        /// <summary>
        /// Auto-pickable items are collected on contact, with no animation or input block. Other
        /// items need an Interaction press, which plays Pickup, blocks input for
        /// InputBlockDueToPickupDuration seconds and hides the prompt. Returns PickupDroppedItem's
        /// result, or false when nothing was attempted.
        /// </summary>
        private static bool HandleItemPickup(MIVEREX.Items.DroppedItem closestPickupable, ControlSchemeMain.DefaultActions actions)
        {
            if (closestPickupable.AutoPickable)
            {
                MIVEREX.Interactables.InteractablesController.SelectInteractable(null);
                return PlayerController.PickupDroppedItem(closestPickupable);
            }

            if (actions.Interaction.WasPressedThisFrame())
            {
                PlayerController.SetIsSprinting(false);

                TransitionToState(PlayerState.Pickup, speedMultiplier: 1.0f);
                _pickupMovementBlockTimeLeft = PlayerController.Settings.InputBlockDueToPickupDuration;

                MIVEREX.Interactables.InteractableIndicator.Hide();
                return PlayerController.PickupDroppedItem(closestPickupable);
            }

            return false;
        }

        private static void CancelSprinting()
        {
            PlayerController.SetIsSprinting(false);
            _wasSprintCancelled = true;
        }

        /// <summary>
        /// Shared by the Main and Building regions. Input is ignored while blocking, and during an
        /// interaction only a fresh move press ends it. Input above MinMovementInputMagnitude walks
        /// or sprints. Smaller input returns to Idle unless the player is interacting or attacking.
        /// </summary>
        private static void HandleMovementInput(ControlSchemeMain.DefaultActions actions)
        {
            Vector2 readValue = actions.Move.ReadValue<Vector2>();

            // Up is forward, but in world space Forward is +z(0,0,1) so remap the input to fit the world space
            Vector3 inputAxis = new (readValue.x, 0, readValue.y);
            // Analog values keep their length: (0.3, 0.4) stays 0.5 long. The keyboard diagonal
            // (1, 1) shrinks to about (0.71, 0.71).
            inputAxis = Vector3.ClampMagnitude(inputAxis, 1.0f);

            if (MIVEREX.Player.Interaction.PlayerInteractionController.IsPerformingAnAction)
            {
                // Movement doesn't end the current interaction if no movement input has been actually performed in this frame. This is the case
                // when accidental input is delivered by the framework.
                if(!actions.Move.WasPressedThisFrame())
                {
                    return;
                }
            }

            if(MIVEREX.Player.Combat.PlayerCombatController.IsBlocking)
            {
                return;
            }

            // Cancel sprinting when the corresponding button is released, needs to be cancelled
            // due to no needs when moving or was previously cancelled by something
            if (actions.Run.WasReleasedThisFrame() || (PlayerController.IsSprinting && !actions.Run.IsPressed()) || (PlayerController.CurrentStamina <= 0.0f))
            {
                CancelSprinting();
            }

            // This runs after the cancel check, so a Run press in the same frame still allows
            // sprinting when stamina remains.
            if(actions.Run.WasPressedThisFrame())
            {
                _wasSprintCancelled = false;
            }

            // Handle sprinting
            if (inputAxis.magnitude > _visualSettings.MinMovementInputMagnitude)
            {
                // Sprint starts automatically when pressing movement buttons and the corresponding button is pressed aswell.
                bool canSprint = !_wasSprintCancelled && actions.Run.IsPressed() && PlayerController.CurrentStamina > 0.0f && (PlayerController.NeedStates[(int)PlayerNeed.Energy].CurrentAmount > 0.0f);

                // Sprinting is only switched on here. A false canSprint alone does not stop it;
                // CancelSprinting or idling does.
                if (canSprint)
                {
                    PlayerController.SetIsSprinting(true);
                }

                MIVEREX.Player.Interaction.PlayerInteractionController.EndInteractionWithCurrentTarget();

                PlayerController.Move(inputAxis);
                PlayerController.Rotate(inputAxis);

                // forceRestart is false, so walking every frame keeps the clip running. The speed
                // is then rescaled: a Walking multiplier of 1 with a sprint multiplier of 1.5
                // plays at 1.5.
                TransitionToState(PlayerState.Walking, forceRestart:false);
                SetStateSpeedMultiplier(PlayerController.IsSprinting ? PlayerController.Settings.SprintMovementSpeedMultiplier : 1.0f);

                _lastAttackGUID = Guid.Empty;
            }
            else if(!MIVEREX.Player.Interaction.PlayerInteractionController.IsPerformingAnAction)
            {
                // Idle is skipped while an attack plays, so standing still does not cut the attack
                // animation short.
                if (!MIVEREX.Player.Combat.PlayerCombatController.IsAttacking)
                {
                    TransitionToState(PlayerState.Idle, forceRestart:false);
                    PlayerController.SetIsSprinting(false);
                }
            }
        }

        private static void OnPlayerHit(int damage)
        {
            _playerView.PlayHitEffect();
        }

        /// <summary>
        /// Turns the player toward the attacker on the horizontal plane, skipping this when both
        /// positions coincide. A successful block plays effect and sound. A failed block, or a tool
        /// breaking mid-block, stops blocking, returns to Idle and sets _isBlockReset.
        /// </summary>
        private static void OnHitBlocked(MIVEREX.Player.Combat.PlayerCombatController.OnHitBlockedInfo info)
        {
            Vector3 playerPosition = PlayerController.PlayerTransform.position;
            Vector3 attackerPosition = (info.AttackerTransform.position - playerPosition);

            if(attackerPosition.sqrMagnitude > 0.0f)
            {
                attackerPosition.y = 0.0f;
                attackerPosition.Normalize();

                PlayerController.Rotate(attackerPosition);
            }

            if (info.WasBlockSuccessful)
            {
                _playerView.PlayBlockEffect();
                MIVEREX.Sound.SoundController.PlayOneTimeSound(MIVEREX.Sound.SoundDatabase.PlayerBlockSettings, playerPosition, 1.0f);
            }

            if (!info.WasBlockSuccessful || (info.HasToolBroken && MIVEREX.Player.Combat.PlayerCombatController.IsBlocking))
            {
                _isBlockReset = true;
                MIVEREX.Player.Combat.PlayerCombatController.StopBlocking();
                TransitionToState(PlayerState.Idle);
            }
        }

        /// <summary>
        /// Gives the unit direction from the player to where the mouse ray meets the horizontal
        /// plane at the player's height, plus that point. A gamepad gets the current facing and a
        /// zero point. With no main camera, or a ray parallel to the plane, both vectors are zero.
        /// </summary>
        private static (Vector3 look, Vector3 lookTarget) CalculateLookDirection()
        {
            if(Input.CurrentInputState == Input.InputState.Gamepad)
            {
                return (PlayerController.PlayerTransform.forward, Vector3.zero);
            }

            Camera camera = Camera.main;

            if (camera == null)
            {
                return default;
            }

            var desiredWorldPosition = camera.ScreenToWorldPoint(UnityEngine.Input.mousePosition);
            Ray MouseRay = camera.ScreenPointToRay(UnityEngine.Input.mousePosition);

            // Second point on the mouse ray. Only its direction matters, because t rescales the
            // segment to reach the plane.
            var _MouseRayEndpoint = MouseRay.direction * 100.0f + desiredWorldPosition;

            var _A = desiredWorldPosition;
            var _BMinusA = _MouseRayEndpoint - _A;

            var _t_denominator = Vector3.Dot(Vector3.up, _BMinusA);

            if (Mathf.Abs(_t_denominator) <= 0.0f)
            {
                return default;
            }

            // t = -dot(up, A - P) / dot(up, B - A). With A at height 10, the player at 0 and B 50
            // units lower than A, t = -10 / -50 = 0.2, so the hit lies a fifth of the way to B.
            var _t_numerator = -Vector3.Dot(Vector3.up, _A - PlayerController.PlayerTransform.position);

            var _t = _t_numerator / _t_denominator;

            _BMinusA *= _t;

            var _rayIntersectionPos = _A + _BMinusA;

            var _playerToIntersection = _rayIntersectionPos - PlayerController.PlayerTransform.position;

            // The hit point shares the player's height, so the direction is horizontal. If the
            // point coincides with the player, the result is zero.
            return (_playerToIntersection.normalized, _rayIntersectionPos);
        }

        /// <summary>
        /// Plays the state's clip, or overrideAnimationClip when given, with the state's blend time
        /// and its speed multiplier times speedMultiplier, then records the state. Re-entering the
        /// current state is skipped unless forceRestart is set, and the override and speed are
        /// ignored then too.
        /// </summary>
        private static void TransitionToState(PlayerState state, AnimationClip overrideAnimationClip = null, float speedMultiplier = 1.0f, bool forceRestart = false)
        {
            if(_currentPlayerState == state && !forceRestart)
            {
                return;
            }

            Debug.Log($"[Player] Transitioning to {state}.");

            var currentAnimationState = _currentAnimationSettings[state];
            var animationToPlay = overrideAnimationClip != null ? overrideAnimationClip : currentAnimationState.Clip;

            _playerView.PlayAnimation(animationToPlay, currentAnimationState.TransitionDurationToThisState, currentAnimationState.SpeedMultiplier * speedMultiplier);

            _currentPlayerState = state;
        }

        /// <summary>
        /// Changes only the playback speed of the clip already playing, scaling the current state's
        /// configured multiplier; no transition happens.
        /// </summary>
        private static void SetStateSpeedMultiplier(float speedMultiplier)
        {
            var currentAnimationState = _currentAnimationSettings[_currentPlayerState];
            _playerView.SetAnimationSpeed(currentAnimationState.SpeedMultiplier * speedMultiplier);
        }

        /// <summary>
        /// The WakeUp region is pushed for the whole routine. LayingOnBed holds for 1 s and WakeUp
        /// plays for 1.5 s, then the region is removed. If the player already lies on the bed, the
        /// first transition is skipped.
        /// </summary>
        private static IEnumerator WakeUpRoutine()
        {
            MIVEREX.Input.PushRegion(MIVEREX.Input.InputRegion.WakeUp);

            TransitionToState(PlayerState.LayingOnBed);

            yield return new WaitForSeconds(1.0f);

            TransitionToState(PlayerState.WakeUp);

            yield return new WaitForSeconds(1.5f);

            MIVEREX.Input.RemoveRegion(MIVEREX.Input.InputRegion.WakeUp);
        }

        /// <summary>
        /// Draws a green ray along the look direction at attack range and blue and cyan edges of
        /// the attack cone. A red ray shows PlayerController's average movement delta. Init must
        /// have set _combatSettings.
        /// </summary>
        public static void OnDrawGizmos()
        {
            if (PlayerController.PlayerTransform == null)
            {
                return;
            }

            Gizmos.color = Color.red;

            var debugInfo = CalculateLookDirection();
            var _look = debugInfo.look;

            Gizmos.color = Color.green;
            Gizmos.DrawRay(PlayerController.PlayerTransform.position, _look * _combatSettings.AttackRange);

            Gizmos.color = Color.blue;
            // Rotating about world Y by half the angle: an AttackAngle of 90 puts the edges 45
            // degrees either side of the look ray.
            Vector3 direction1 = Quaternion.Euler(0, _combatSettings.AttackAngle / 2, 0) * (_look * _combatSettings.AttackRange);
            Gizmos.DrawRay(PlayerController.PlayerTransform.position, direction1);

            Gizmos.color = Color.cyan;
            Vector3 direction2 = Quaternion.Euler(0, -_combatSettings.AttackAngle / 2, 0) * (_look * _combatSettings.AttackRange);
            Gizmos.DrawRay(PlayerController.PlayerTransform.position, direction2);

            _width ??= UnityEngine.Random.Range(2.0f, 4.0f);
            _height ??= UnityEngine.Random.Range(2.0f, 4.0f);
            _rotation ??= Quaternion.Euler(new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(0.0f, 360.0f)));
            _offset ??= PlayerController.PlayerTransform.position.xz();

            Gizmos.color = Color.red;

            // Draw expected velocity accumulated from spatial tween
            Gizmos.DrawRay(PlayerController.PlayerTransform.position, (Vector3)PlayerController.GetAverageDeltaOverTime());
        }
    }
}
