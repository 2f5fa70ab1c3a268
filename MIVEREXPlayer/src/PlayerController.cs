/*
 * Runs the player's survival and movement state as one static controller: health, stamina, three
 * needs, sprinting and dashing, spawn-point choice, turning, movement sampling and item pickup.
 * Preinit registers a save module, and Init finds the scene objects, subscribes to sleeping-spot
 * and interior events, and builds a fresh _playerState. Init then calls Reinitialize to respawn
 * and refill stats, and only after that applies saved needs and health. Update drives per-frame
 * need decay, stamina, health loss and death, then rotation, movement sampling and combat.
 * SetExternalFunctions must run before Init with a fresh save and before Update, because both
 * invoke its delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using ALVETRO.Collections;
using MIVEREX.DayNightCycle.SleepingSpots;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Player.Combat;
using MIVEREX.Player.Interaction;
using MIVEREX.SaveLoading;
using MIVEREX.Sound;
using MIVEREX.Time;
using Unity.Profiling;
using UnityEngine;

namespace MIVEREX.Player
{
    using Event = ALVETRO.Event;
    using Debug = UnityEngine.Debug;
    public static class PlayerController
    {
        /// <summary>
        /// Spawn point flagged IsDefault, chosen in Init; it is the fallback whenever the last
        /// visited ID matches no spawn point in the scene.
        /// </summary>
        private static PlayerSpawnPoint _defaultSpawnPoint = null;
        /// <summary>
        /// Refilled on every Init from the active PlayerSpawnPoint objects in the scene; it is
        /// searched both by ID and by distance.
        /// </summary>
        private static List<PlayerSpawnPoint> _playerSpawnPoints = new List<PlayerSpawnPoint>();
        
        private static PlayerSettings _generalSettings;
        private static Transform _playerTransform;
        private static BoxCollider _playerCombatCollider;
        private static WalkManifold.ManifoldCharacterController _manifoldController;
        private static ExternalFunctions _externalFunctions;
        private static PlayerState _playerState;
        /// <summary>
        /// Rotation the player eases toward in UpdateRotation; Rotate changes it, and Init starts
        /// it at the default spawn point's rotation.
        /// </summary>
        private static Quaternion _targetRotation = Quaternion.identity;
        
        /// <summary>
        /// One SaveData instance is reused across saves; PerformSave creates it lazily and
        /// overwrites its fields each time.
        /// </summary>
        private static PlayerController.SaveData _saveData;

        /// <summary>
        /// Handle to the low-stamina sound, kept so a new copy starts only after the previous one
        /// has finished.
        /// </summary>
        private static SoundController.PlayingSoundState _lowStaminaSoundState;

        public static readonly Event OnInteractionEnded = new Event();
        public static readonly Event OnReinitialized = new Event();
        public static readonly Event OnPlayerDied = new Event();
        public static readonly Event<PlayerNeed, float> PlayerNeedStateChanged = new Event<PlayerNeed, float>();
        public static readonly Event OnPlayerWakeUp = new Event();
        public static readonly Event OnPlayerLayDown = new Event();
        public static readonly Event OnDashEnded = new Event();
        public static readonly Event OnInsufficientStamina = new Event();

        public static PlayerSettings Settings => _generalSettings;
        public static Transform PlayerTransform => _playerTransform;
        public static IReadOnlyList<PlayerNeedState> NeedStates => _playerState.NeedStates;

        public static float CurrentHealth => _playerState.CurrentHealth;
        public static float CurrentStamina => _playerState.CurrentStamina;
        /// <summary>
        /// A non-null debug override takes precedence over the configured speed.
        /// </summary>
        public static float MovementSpeed => _playerState.OverridenMovementSpeed ?? _generalSettings.MovementSpeed;
        public static float LatestHealthChangeRatePerSecond => _playerState.LatestHealthChangeRatePerSecond;

        public static bool IsGodModeOn
        {
            get => _playerState.GodModeOn;
            set => _playerState.GodModeOn = value;
        }

        /// <summary>
        /// Gate that DepleteHealth checks; it is switched off while teleporting to an interior
        /// entrance and back on when the teleport completes.
        /// </summary>
        public static bool CanTakeDamage { get; set; }
        public static bool IsDashing => _playerState.IsDashing;
        public static bool IsSprinting => _playerState.IsSprinting;
        public static BoxCollider CombatCollider => _playerCombatCollider;

        /// <summary>
        /// The registered PerformSave reads _playerState, so a save only succeeds after Init has
        /// created that state. Only needs, health and the last visited spawn point are saved;
        /// stamina and movement flags are rebuilt on load.
        /// </summary>
        public static void Preinit()
        {
            SaveLoadingController.RegisterModule(
                typeof(PlayerController),
                new SaveLoadingModule
                {
                    PerformSave = () =>
                    {
                        // Only the initial capacity; the list grows if more need states are added.
                        const byte LIST_CAPACITY = 4;

                        if (_saveData == null)
                            _saveData = new SaveData();

                        _saveData.NeedStates ??= new List<SaveData.PersistentNeedState>(LIST_CAPACITY);
                        // The same list is reused between saves, so it is cleared first to stop
                        // the entries of earlier saves from piling up.
                        _saveData.NeedStates.Clear();
                        
                        foreach (var needState in _playerState.NeedStates)
                        {
                            _saveData.NeedStates.Add(new SaveData.PersistentNeedState
                            {
                                CurrentAmount = needState.CurrentAmount,
                                NeedType = needState.NeedType
                            });
                        }

                        _saveData.CurrentHealth = _playerState.CurrentHealth;
                        _saveData.LastVisitedSpawnPoint = _playerState.LastVisitedSpawnPoint;

                        return _saveData;
                    },
                    SaveDataType = typeof(SaveData)
                });
        }

        /// <summary>
        /// Records a spawn point only when the sleeping spot tied to it is activated. It takes the
        /// spawn point nearest to sourcePosition, then the unplaced sleeping spot nearest to that
        /// spawn point at any distance. If that spot is activated, the spawn point's ID becomes the
        /// last visited one and all modules are saved at once.
        /// </summary>
        public static void SetVisitedSpawnPointToNearestActive(Vector3 sourcePosition)
        {
            var nearestSpawnPoint = FindNearestSpawnPoint(sourcePosition);
            var targetPosition = nearestSpawnPoint.transform.position;

            // Search for the corresponding sleeping spot state and ensure the bed is active and not placed
            Transform spotTransform = null;
            SleepingSpotState spotState = null;

            float minDistance = float.MaxValue;

            foreach (var (transform, state) in SleepingSpotsController.ActiveSleepingSpots)
            {
                // Spots with IsPlaced set are never candidates here.
                if (state.IsPlaced)
                    continue;

                float dist = Vector3.Distance(transform.position, targetPosition);
                if (dist < minDistance)
                {
                    minDistance = dist;
                    spotTransform = transform;
                    spotState = state;
                }
            }

            // The transform test uses Unity's object truthiness, so a missing or destroyed spot
            // fails it. When no candidate was found, spotState stays null, and the &&
            // short-circuits before reading it.
            if (spotTransform && spotState.IsActivated)
            {
                _playerState.LastVisitedSpawnPoint = nearestSpawnPoint.ID;
                SaveLoadingController.SaveAllModules();
            }
        }

        public static void Init(PlayerSettings generalSettings, PlayerCombatSettings combatSettings,
            SaveData saveData, bool freshSave)
        {
            // Drops any handle left from an earlier session so the low-stamina check starts clean.
            _lowStaminaSoundState = null;
            
            // Ensure that CanTakeDamage is true on initialization
            CanTakeDamage = true;

            // A repaired spot makes its nearest spawn point the last visited one, unless the
            // spot's hierarchy path contains "Starting Hut". The save is deferred to the end of
            // the frame.
            SleepingSpotsController.OnSleepingSpotRepaired.AddListener((spotTransform, _) =>
            {
                if (spotTransform.GetHierarchyPath().Contains("Starting Hut"))
                    return;

                AssignNearestSpawnPointAsLastVisited(spotTransform);
                CoroutineUtility.InvokeAtEndOfFrame(SaveLoadingController.SaveAllModules);
            });
            
            SleepingSpotsController.OnSleepingSpotInteracted.AddListener(spotTransform =>
            {
                // The property pattern fails for a null state as well as for a placed spot, so
                // only known, unplaced spots update the spawn point, and they save immediately.
                if (SleepingSpotsController.GetSpotStateByTransform(spotTransform) is { IsPlaced: false })
                {
                    AssignNearestSpawnPointAsLastVisited(spotTransform);
                    SaveLoadingController.SaveAllModules();
                }
            });
            
            Interior.InteriorController.StartedTeleportingToEntrance.AddVoidListener(() => CanTakeDamage = false );
            // Damage is allowed again on arrival. For cabin entrances the interior-side state is
            // used: the arrived state itself if it is interior, otherwise the entrance that it
            // teleports to. Its TeleportPosition then seeds the spawn-point search.
            Interior.InteriorController.PlayerTeleportedToEntrance.AddListener(state =>
            {
                CanTakeDamage = true;

                if (!state.IsCabinEntrance) return;
                
                var sourceEntrance = state.IsInterior ? state : MIVEREX.Interior.InteriorController.GetEntranceState(state.TeleportToID);

                if (sourceEntrance != null)
                {
                    SetVisitedSpawnPointToNearestActive(sourceEntrance.TeleportPosition);
                }
            });
            
            _generalSettings = generalSettings;
            _playerState = new PlayerState();
            
            // Each need's array index is its PlayerNeed value cast to int. Code throughout reads
            // NeedStates[(int)need], so the enum values must run 0 to 2 in step with this loop.
            const int NEED_TYPES_COUNT = 3;
            _playerState.NeedStates = new PlayerNeedState[NEED_TYPES_COUNT];

            for (int i = 0; i < NEED_TYPES_COUNT; i++)
            {
                _playerState.NeedStates[i] = new PlayerNeedState
                {
                    NeedType = (PlayerNeed) i
                };
            }

            // Bounded stack of recent XZ displacement records, sized from settings and read by
            // GetAverageDeltaOverTime.
            _playerState.MovementDeltasOverTime = new DropOutStack<Vector2>(generalSettings.MovementDeltaRecordsMaxCount);

            // The scene's PlayerView supplies the transform that rotation and sampling use, and
            // the combat collider.
            var target = UnityEngine.Object.FindAnyObjectByType<PlayerView>();
            _playerTransform = target.transform;
            _playerCombatCollider = target.CombatCollider;

            _playerSpawnPoints.Clear();
            _playerSpawnPoints.AddRange(UnityEngine.Object.FindObjectsByType<PlayerSpawnPoint>(
                FindObjectsInactive.Exclude, FindObjectsSortMode.None));
            // The default is the first spawn point in the list with IsDefault set; the list order
            // comes from FindObjectsByType with no sorting.
            _defaultSpawnPoint = _playerSpawnPoints.Find(sp => sp.IsDefault);

            _manifoldController = UnityEngine.Object.FindAnyObjectByType<WalkManifold.ManifoldCharacterController>();
            _targetRotation = _defaultSpawnPoint.transform.rotation;

            // A fresh save grants the starting loadout through the storage delegate, which is why
            // SetExternalFunctions has to come before Init.
            if (freshSave)
            {
                foreach (var itemStack in _generalSettings.PlayerInitialLoadout)
                {
                    var settings = ItemDatabase.GetItemSettings(itemStack.item);
                    var item = new Item(itemStack.item, settings.MaxDurability);

                    // Ignore count for equippable items and treat it as a single stack
                    if (settings.TargetEquipmentSlot != ItemTargetSlot.None)
                        _externalFunctions.AddItemsToStorageOrDrop(item, 1);
                    else
                        _externalFunctions.AddItemsToStorageOrDrop(item, itemStack.count);
                }
            }

            // The saved spawn point is restored before Reinitialize so that the respawn teleports
            // there rather than to the default.
            if (saveData is not null)
            {
                _playerState.LastVisitedSpawnPoint = saveData.LastVisitedSpawnPoint;
            }

            // If at this point spawn point runtime ID is invalid - reset it to default
            if (!_playerState.LastVisitedSpawnPoint.IsValid)
            {
                _playerState.LastVisitedSpawnPoint = _defaultSpawnPoint.ID;
            }

            // Reinitialize fills every need to its maximum and sets health to its initial amount.
            // The saved values below overwrite that, so this call must come first.
            Reinitialize();

            if (saveData is not null)
            {
                foreach (var serializedNeedState in saveData.NeedStates)
                {
                    var needState = _generalSettings.GetSettingsForNeed(serializedNeedState.NeedType);
                    
                    // Saved needs get a floor: with MaxAmount 100 and MinPercentOnGameLoad 0.25
                    // the minimum is 25, so a saved 10 loads as 25 and a saved 60 stays 60.
                    var minimalAmount = needState.MaxAmount * needState.MinPercentOnGameLoad;
                    var loadedAmount = Mathf.Max(minimalAmount, serializedNeedState.CurrentAmount);

                    _playerState.NeedStates[(int)serializedNeedState.NeedType].CurrentAmount = loadedAmount;
                }
                
                // Health gets the same kind of floor: MaxHealth 100 with
                // MinHealthPercentOnGameLoad 0.3 turns a saved 5 into 30, and there is no upper
                // clamp here.
                var minimalHealth = _generalSettings.MaxHealth * _generalSettings.MinHealthPercentOnGameLoad;
                var loadedHealth = Mathf.Max(minimalHealth, saveData.CurrentHealth);
                _playerState.CurrentHealth = loadedHealth;
            }

            // Subsystems start only after state exists. The debug options receive getters and
            // setters for the speed override and god mode, along with the state object.
            PlayerInteractionController.Init(_generalSettings);
            PlayerCombatController.Init(combatSettings);
            PlayerDebugOptions.Init(() => MovementSpeed, v => _playerState.OverridenMovementSpeed = v, () => IsGodModeOn,
                v => IsGodModeOn = v, _playerState);
        }

        /// <summary>
        /// Revives and respawns the player. It clears the death flag, teleports to the last visited
        /// or default spawn point and faces its rotation. It refills needs and stamina to maximum,
        /// sets health to InitialHealthAmount rather than MaxHealth, resets combat, and fires
        /// OnReinitialized last.
        /// </summary>
        public static void Reinitialize()
        {
            _playerState.IsDead = false;

            var spawnPoint = GetLastVisitedOrDefaultSpawnPoint();

            TeleportTo(spawnPoint.transform.position);
            // This sets the controller's rotation directly and leaves _targetRotation unchanged.
            _manifoldController.transform.rotation = spawnPoint.transform.rotation;

            for (int i = 0; i < _playerState.NeedStates.Length; i++)
            {
                var needSettings = _generalSettings.GetSettingsForNeed((PlayerNeed) i);
                _playerState.NeedStates[i].CurrentAmount = needSettings.MaxAmount;
            }

            _playerState.CurrentHealth = _generalSettings.InitialHealthAmount;
            _playerState.CurrentStamina = _generalSettings.MaxStamina;
            PlayerCombatController.Reinitialize();
            OnReinitialized.Invoke();
        }

        /// <summary>
        /// Looks the spawn point up by ID. Inactive spawn points are excluded when the list is
        /// built, so a saved ID can miss, and the default is then returned.
        /// </summary>
        private static PlayerSpawnPoint GetLastVisitedOrDefaultSpawnPoint()
        {
            var lastVisitedSpawnPoint =
                _playerSpawnPoints.Find(sp => sp.ID == _playerState.LastVisitedSpawnPoint);
            // The comparison uses Unity's overloaded equality, so a destroyed spawn point also
            // counts as missing.
            return lastVisitedSpawnPoint != null ? lastVisitedSpawnPoint : _defaultSpawnPoint;
        }

        /// <summary>
        /// Unlike Init's Find, First throws InvalidOperationException when no spawn point is marked
        /// default. Nothing is saved here.
        /// </summary>
        public static void ResetLastVisitedSpawnPointToDefault()
        {
            var defaultSpawnPoint = _playerSpawnPoints.First(sp => sp.IsDefault);
            _playerState.LastVisitedSpawnPoint = defaultSpawnPoint.ID;
        }

        private static PlayerSpawnPoint FindNearestSpawnPoint(Transform target)
        {
            return FindNearestSpawnPoint(target.position);
        }
        
        /// <summary>
        /// A linear scan by straight-line distance that returns null for an empty list. Because the
        /// comparison is strict, the earlier list entry wins a tie.
        /// </summary>
        private static PlayerSpawnPoint FindNearestSpawnPoint(Vector3 targetPosition)
        {
            PlayerSpawnPoint nearestSpawnPoint = null;
            var minDistance = float.MaxValue;

            foreach (var spawnPoint in _playerSpawnPoints)
            {
                var distance = Vector3.Distance(targetPosition, spawnPoint.transform.position);
                
                if (distance < minDistance)
                {
                    nearestSpawnPoint = spawnPoint;
                    minDistance = distance;
                }
            }
            
            return nearestSpawnPoint;
        }

        /// <summary>
        /// Shared by both sleeping-spot listeners in Init; it only updates state, and the callers
        /// decide when to save.
        /// </summary>
        private static void AssignNearestSpawnPointAsLastVisited(Transform transform)
        {
            var bedSpawnPoint = FindNearestSpawnPoint(transform);
            _playerState.LastVisitedSpawnPoint = bedSpawnPoint.ID;

            Debug.LogWarning($"Setting last visited spawn point to {bedSpawnPoint} {bedSpawnPoint.ID}");
        }

        /// <summary>
        /// Shuts down the debug and interaction subsystems and removes the listeners from these
        /// events, so that a following Init starts with new subscribers for them.
        /// </summary>
        public static void Deinit()
        {
            PlayerDebugOptions.Deinit();
            PlayerInteractionController.Deinit();

            OnReinitialized.Clear();
            OnPlayerDied.Clear();
            OnPlayerLayDown.Clear();
            OnPlayerWakeUp.Clear();
            OnInteractionEnded.Clear();
            OnInsufficientStamina.Clear();
        }

        /// <summary>
        /// ExternalFunctions is a struct of delegates, so the caller's set is stored as given.
        /// Later changes to the caller's copy are not seen here.
        /// </summary>
        public static void SetExternalFunctions(ExternalFunctions externalFunctions)
        {
            _externalFunctions = externalFunctions;
        }

        /// <summary>
        /// Stats run first and may kill the player, and UpdateRotation then skips a dead player.
        /// Movement sampling and the combat update follow.
        /// </summary>
        public static void Update()
        {
            UpdateStats();
            UpdateRotation();

            // Samples once per MovementDeltaRecordInterval of Unity's Time.time, not game time.
            // With an interval of 0.5, at most one record is pushed every half second, holding the
            // XZ displacement since the previous record.
            if (UnityEngine.Time.time > _playerState.LatestMovementDeltaRecordTime +
                _generalSettings.MovementDeltaRecordInterval)
            {
                var recordDelta = _playerTransform.position.xz() - _playerState.LatestWorldPositionRecordXZ;
                _playerState.MovementDeltasOverTime.Push(recordDelta);
                _playerState.LatestWorldPositionRecordXZ = _playerTransform.position.xz();
                _playerState.LatestMovementDeltaRecordTime = UnityEngine.Time.time;
            }

            PlayerCombatController.Update();
        }

        /// <summary>
        /// Eases toward _targetRotation unless the player is on a bed, dead or waking up. Slerp
        /// with t = speed × delta covers a fixed fraction of the remaining angle per frame:
        /// RotationSpeed 10 at a delta of 0.02 gives t 0.2, or 20% of the gap. Sprinting multiplies
        /// the speed.
        /// </summary>
        private static void UpdateRotation()
        {
            // Fully qualified because inside this class the name PlayerState means the nested
            // state class, not the view's player-state enum.
            var notLyingOnBed = PlayerViewController.CurrentPlayerState != MIVEREX.Player.PlayerState.LayingOnBed;
            var isAlive = !_playerState.IsDead;
            var notWakingUp = PlayerViewController.CurrentPlayerState != MIVEREX.Player.PlayerState.WakeUp;
            var needsRotation = _playerTransform.rotation != _targetRotation;
            
            if (notLyingOnBed && isAlive && notWakingUp && needsRotation)
            {
                var rotationSpeed = _generalSettings.RotationSpeed;

                if (_playerState.IsSprinting)
                    rotationSpeed *= _generalSettings.SprintRotationSpeedMultiplier;

                _playerTransform.rotation =
                    Quaternion.Slerp(_playerTransform.rotation, _targetRotation, rotationSpeed * GameTimeController.DeltaTime);
            }
        }

        /// <summary>
        /// Updates hunger, energy and temperature, then stamina, then health and death. The whole
        /// method is skipped while needs are blocked or while CanDepleteNeeds returns false, so
        /// stamina and health freeze too.
        /// </summary>
        private static void UpdateStats()
        {
            // The rate for one need is its base rate, plus its own AdditionalChangeRate, plus the
            // depletion entries of every other need that sits at exactly zero and targets it. For
            // example, an empty hunger with an entry of -0.5/s on Energy and an energy base of
            // -0.1/s gives -0.6/s, which at a delta of 0.1 is -0.06.
            PlayerNeedState UpdateNeedState(PlayerNeed needType, float changeRatePerSecond, float maxAmount)
            {
                var additionalChangeRate = 0f;

                for (int i = 0; i < _playerState.NeedStates.Length; i++)
                {
                    if (needType == (PlayerNeed) i)
                        continue;

                    var currentNeedState = _playerState.NeedStates[i];
                    var currentNeedSettings = _generalSettings.GetSettingsForNeed((PlayerNeed) i);

                    if (currentNeedState.CurrentAmount == 0)
                    {
                        foreach (var additionalChangeRateData in
                                 currentNeedSettings.AdditionalChangeRatesWhenDepleted)
                        {
                            if (additionalChangeRateData.TargetNeed == needType)
                                additionalChangeRate += additionalChangeRateData.AmountPerSecond;
                        }
                    }
                }

                changeRatePerSecond += _playerState.NeedStates[(int) needType].AdditionalChangeRate;
                changeRatePerSecond += additionalChangeRate;
                
                var delta = changeRatePerSecond * GameTimeController.DeltaTime;

                var needState = _playerState.NeedStates[(int) needType];
                var previousValue = needState.CurrentAmount;
                // LastDelta keeps the clamped change actually applied, which is smaller than delta
                // at the bounds; LastDeltaPerSecond keeps the unclamped rate.
                needState.CurrentAmount = Mathf.Clamp(needState.CurrentAmount + delta, 0, maxAmount);
                var actualDelta = needState.CurrentAmount - previousValue;

                needState.LastDelta = actualDelta;
                needState.LastDeltaPerSecond = changeRatePerSecond;

                // Listeners receive a 0 to 1 fill ratio rather than the raw amount.
                PlayerNeedStateChanged?.Invoke(needType, needState.CurrentAmount / maxAmount);
                return needState;
            }

            if (_playerState.NeedsUpdateBlocked)
                return;

            if (!_externalFunctions.CanDepleteNeeds())
                return;

            // Temperature is read once per frame and feeds each need's growth function.
            var currentTemperature = _externalFunctions.GetCurrentTemperature();

            var hungerSettings = _generalSettings.GetSettingsForNeed(PlayerNeed.Hunger);
            var hungerChangeRate = hungerSettings.DefaultChangeRatePerSecond;
            hungerChangeRate += _generalSettings.CalculateChangeRateViaGrowthFunc(hungerSettings.NeedType, currentTemperature);
            UpdateNeedState(PlayerNeed.Hunger, hungerChangeRate, hungerSettings.MaxAmount);

            var energySettings = _generalSettings.GetSettingsForNeed(PlayerNeed.Energy);
            var energyChangeRate = energySettings.DefaultChangeRatePerSecond;
            // Sprinting adds its energy cost on top of the base rate and the temperature term.
            energyChangeRate += _playerState.IsSprinting ? _generalSettings.SprintAdditionalEnergyChangeRatePerSecond : 0f;
            energyChangeRate += _generalSettings.CalculateChangeRateViaGrowthFunc(energySettings.NeedType, currentTemperature);
            var energyState = UpdateNeedState(PlayerNeed.Energy, energyChangeRate, energySettings.MaxAmount);

            // Empty energy ends sprinting. SetIsSprinting also raises the insufficient-stamina
            // event if stamina is at zero.
            if (energyState.CurrentAmount == 0)
            {
                SetIsSprinting(false);
            }

            var temperatureSettings = _generalSettings.GetSettingsForNeed(PlayerNeed.Temperature);
            // The temperature need has no base rate; only the growth function moves it.
            var temperatureChangeRate = _generalSettings.CalculateChangeRateViaGrowthFunc(temperatureSettings.NeedType, currentTemperature);
            UpdateNeedState(PlayerNeed.Temperature, temperatureChangeRate, temperatureSettings.MaxAmount);

            // Sprinting without dashing uses the sprint rate and scales it by the burn bonus
            // percent; every other case uses the regen bonus. A rate of 5 with a bonus of 20
            // becomes 5 + 5 × 0.2 = 6.
            var staminaRegenRatePerSecond = (_playerState.IsSprinting && !_playerState.IsDashing)
                ? _generalSettings.SprintingStaminaRegenerationRatePerSecond
                : _generalSettings.NonSprintingStaminaRegenerationRatePerSecond;
            staminaRegenRatePerSecond += ((_playerState.IsSprinting && !_playerState.IsDashing)
                ? staminaRegenRatePerSecond * (_externalFunctions.CalcSprintStaminaBurnBonus() / 100f)
                : staminaRegenRatePerSecond * (_externalFunctions.CalcSprintStaminaRegenBonus() / 100f)
            );

            var previousStamina = _playerState.CurrentStamina;
            // With ActionsPauseStaminaRegen set, stamina does not change while blocking or
            // dashing; otherwise the rate always applies.
            if (!Combat.PlayerCombatController.Settings.ActionsPauseStaminaRegen ||
                (!Combat.PlayerCombatController.IsBlocking && !_playerState.IsDashing))
            {
                _playerState.CurrentStamina += staminaRegenRatePerSecond * GameTimeController.DeltaTime;
            }

            // Clamped every frame to the range 0 to MaxStamina, even when no rate was applied.
            _playerState.CurrentStamina = Mathf.Clamp(_playerState.CurrentStamina, 0, _generalSettings.MaxStamina);

            // previousStamina is read inside this frame, so only this frame's rate can trigger the
            // sound. Drops from DepleteStamina or a dash cost between frames do not count.
            if (_playerState.CurrentStamina < previousStamina &&
                _playerState.CurrentStamina < _generalSettings.LowStaminaThreshold)
            {
                // Only when it has reached the low threshold and was logically enough stamina for a previous frame
                if (_lowStaminaSoundState == null || _lowStaminaSoundState.finished)
                {
                    _lowStaminaSoundState =
                        SoundController.PlayOneTimeSound2DManaged(SoundDatabase.LowStaminaSettings);
                }    
            }

            if (_externalFunctions.CanDepleteNeeds())
            {
                var healthChangeRate = 0f;

                // Health rate is the sum of HealthChangeRatePerSecondIfDepleted over needs at
                // exactly zero. Empty hunger at -1 and empty temperature at -2 give -3/s, which is
                // stored for LatestHealthChangeRatePerSecond even when it is zero.
                foreach (var needState in _playerState.NeedStates)
                {
                    if (needState.CurrentAmount == 0)
                    {
                        healthChangeRate += _generalSettings.GetSettingsForNeed(needState.NeedType)
                            .HealthChangeRatePerSecondIfDepleted;
                    }
                }

                _playerState.LatestHealthChangeRatePerSecond = healthChangeRate;

                // A non-negative rate is added directly, bypassing CanTakeDamage. A negative rate
                // goes through DepleteHealth, so the damage gate and its death check apply.
                if (healthChangeRate >= 0)
                {
                    _playerState.CurrentHealth += healthChangeRate * GameTimeController.DeltaTime;
                }
                else
                {
                    DepleteHealth(Mathf.Abs(healthChangeRate * GameTimeController.DeltaTime));
                }

                _playerState.CurrentHealth = Mathf.Clamp(_playerState.CurrentHealth, 0, _generalSettings.MaxHealth);

                // Die is guarded by god mode and by IsDead, so reaching zero again on later frames
                // does nothing more.
                if (_playerState.CurrentHealth <= 0)
                {
                    Die();
                }
            }
        }

        /// <summary>
        /// Gives the direction of recent travel regardless of speed: records (1,0) and (0,1)
        /// average to (0.5,0.5), which normalizes to about (0.707,0.707).
        /// </summary>
        public static Vector2 GetAverageDeltaOverTime()
        {
            var average = Vector2.zero;

            foreach (var delta in _playerState.MovementDeltasOverTime.Items)
            {
                average += delta;
            }

            average /= _playerState.MovementDeltasOverTime.Count;

            return average.normalized;
        }

        /// <summary>
        /// Public damage entry point: it clamps health to the range 0 to MaxHealth and kills the
        /// player on reaching zero. Nothing changes while CanTakeDamage is false.
        /// </summary>
        public static void DepleteHealth(float amount)
        {
            // Do not apply damage when zoning
            if (!CanTakeDamage)
                return;
            
            _playerState.CurrentHealth = Mathf.Clamp(_playerState.CurrentHealth - amount, 0, _generalSettings.MaxHealth);

            if (_playerState.CurrentHealth <= 0)
            {
                Die();
            }
        }

        /// <summary>
        /// Only tests stamina and never spends it; callers deduct with DepleteStamina. A failure
        /// also raises OnInsufficientStamina.
        /// </summary>
        public static bool CheckStamina(float amount)
        {
            var result = _playerState.CurrentStamina >= amount;
            if (!result)
            {
                OnInsufficientStamina.Invoke();
            }
            return result;
        }

        /// <summary>
        /// The first tool-slot entry that holds an item with tool settings decides the result. An
        /// empty tool slot, an item without tool settings or no tool slot at all leaves blocking
        /// allowed.
        /// </summary>
        public static bool CanBlock()
        {
            foreach (var currentEquipment in InventoryController.EquipmentSlotStates)
            {
                if (currentEquipment.ExpectedTargetSlot == ItemTargetSlot.Tool)
                {
                    if (currentEquipment.Item.HasValue)
                    {
                        if (ItemDatabase.ToolsDatabase.GetItemSettings(currentEquipment.Item.Value.Definition,
                                out var settings))
                        {
                            return settings.CanBlock;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Can take stamina down to zero but not below; it triggers no event and no sound.
        /// </summary>
        public static void DepleteStamina(float amount)
        {
            _playerState.CurrentStamina = Mathf.Clamp(_playerState.CurrentStamina - amount, 0, _generalSettings.MaxStamina);
        }

        /// <summary>
        /// Adds amount and clamps to the range 0 to the need's maximum, so a negative amount drains
        /// the need instead.
        /// </summary>
        public static void AddNeedAmount(PlayerNeed targetNeed, float amount)
        {
            var needState = _generalSettings.GetSettingsForNeed(targetNeed);
            
            NeedStates[(int) targetNeed].CurrentAmount =
                Mathf.Clamp(NeedStates[(int) targetNeed].CurrentAmount + amount, 0, needState.MaxAmount);
        }

        /// <summary>
        /// A dash forces the speed to DashDistanceInMeters / DashDurationInSeconds: 4 m over 0.2 s
        /// is 20 m/s, which with a MovementSpeed of 5 means a multiplier of 4. This uses Unity's
        /// Time.deltaTime, and the returned positions come from the controller after it has applied
        /// its own constraints.
        /// </summary>
        public static MovementResult Move(Vector3 direction)
        {
            var previousPosition = _manifoldController.transform.position;

            var movementSpeedMultiplier = 1f;
            if (_playerState.IsDashing)
                movementSpeedMultiplier =
                    _generalSettings.DashDistanceInMeters / _generalSettings.DashDurationInSeconds /
                    MovementSpeed;
            else if (_playerState.IsSprinting)
                movementSpeedMultiplier = _generalSettings.SprintMovementSpeedMultiplier;
            
            var movementSpeedValue = MovementSpeed * movementSpeedMultiplier;

            var adjustedDisplacement = direction * (movementSpeedValue * UnityEngine.Time.deltaTime);
            _manifoldController.Move(adjustedDisplacement);

            var newPosition = _manifoldController.transform.position;
            
            return new MovementResult
            {
                MovementSpeed = movementSpeedValue,
                PreviousPosition = previousPosition,
                NewPosition = newPosition
            };
        }

        /// <summary>
        /// A zero direction keeps the previous target, so the player keeps facing the last input;
        /// the turning happens in UpdateRotation.
        /// </summary>
        public static void Rotate(Vector3 direction)
        {
            if (direction.sqrMagnitude > 0)
                _targetRotation = Quaternion.LookRotation(direction.normalized);
        }

        /// <summary>
        /// Resets the controller's position history and current floor so that its tracking starts
        /// from the new position rather than from the old one.
        /// </summary>
        public static void TeleportTo(Vector3 targetPosition)
        {
            _manifoldController.transform.position = targetPosition;
            _manifoldController.ResetPositionHistory();
            _manifoldController.ResetCurrentFloor();
        }

        public static void LayDown()
        {
            OnPlayerLayDown.Invoke();
        }

        public static void WakeUp()
        {
            OnPlayerWakeUp.Invoke();
        }
        
        /// <summary>
        /// Sets the flag even with no stamina left and only notifies listeners; the stamina drain
        /// then stays at zero.
        /// </summary>
        public static void SetIsSprinting(bool value)
        {
            _playerState.IsSprinting = value;
            if (_playerState.CurrentStamina <= 0)
            {
                OnInsufficientStamina.Invoke();
            }
        }

        /// <summary>
        /// Starts a dash only when stamina covers DashStaminaCost, deducts the cost once and
        /// schedules TrySetIsDashing(false) after DashDurationInSeconds. With stamina 15 and a cost
        /// of 20 the dash fails and the event fires. Passing false ends the dash without a refund.
        /// </summary>
        public static bool TrySetIsDashing(bool value)
        {
            bool enoughStamina = _playerState.CurrentStamina >= _generalSettings.DashStaminaCost;
            _playerState.IsDashing = value && enoughStamina;
            
            if (value && !enoughStamina)
            {
                OnInsufficientStamina.Invoke();
            }
            if (_playerState.IsDashing)
            {
                _playerState.CurrentStamina = Mathf.Clamp(_playerState.CurrentStamina - _generalSettings.DashStaminaCost, 0, _generalSettings.MaxStamina);
                CoroutineUtility.InvokeAfterDelay(() =>
                {
                    TrySetIsDashing(false);
                }, _generalSettings.DashDurationInSeconds);
            }
            return _playerState.IsDashing;
        }

        /// <summary>
        /// Adds restoredAmount and clamps to the range 0 to the need's maximum.
        /// </summary>
        public static void RestoreNeedAmount(PlayerNeed need, float restoredAmount)
        {
            var needSettings = _generalSettings.GetSettingsForNeed(need);
            _playerState.NeedStates[(int) need].CurrentAmount = Mathf.Clamp(
                _playerState.NeedStates[(int) need].CurrentAmount + restoredAmount, 0, needSettings.MaxAmount);
        }

        /// <summary>
        /// Whole-number heal, clamped to MaxHealth; it ignores CanTakeDamage and IsDead.
        /// </summary>
        public static void RestoreHealth(int amount)
        {
            _playerState.CurrentHealth = Mathf.Clamp(_playerState.CurrentHealth + amount, 0, _generalSettings.MaxHealth);
        }
        
        /// <summary>
        /// Reused buffer, cleared on each scan, so scanning does not allocate a new list every
        /// call.
        /// </summary>
        private static readonly List<DroppedItem> _allAutoPickupableItems = new List<DroppedItem>(32);

        /// <summary>
        /// First collects every auto-pickupable item and adds each one as a single item. It then
        /// returns the closest pickupable item within ItemPickupRange of the player, or whatever
        /// that lookup gives when nothing is near.
        /// </summary>
        public static DroppedItem ScanForPickupableItems()
        {
            DroppedItem result = null;

            // The profiler scope closes when the method returns, so it covers both the auto-pickup
            // loop and the closest-item search.
            using var marker = new ProfilerMarker("Finding closest pickupable").Auto();
            
            _allAutoPickupableItems.Clear();
            DroppedItemsController.GetAllAutopickupableItems(_allAutoPickupableItems);
            
            foreach (var autoPickupableItem in _allAutoPickupableItems)
            {
                var item = autoPickupableItem.Item;

                Debug.Log($"Auto picking up an item {item.Definition}");
                var addedCount = _externalFunctions.AddItemsToStorageOrDrop(item, 1);
                // The flag is cleared before PickUpDroppedItem so the item is not collected again
                // on a later scan. The last argument is true when the add delegate returned zero,
                // the same value PickupDroppedItem treats as success.
                autoPickupableItem.AutoPickable = false;
                DroppedItemsController.PickUpDroppedItem(autoPickupableItem, true, addedCount == 0);
            }

            result = DroppedItemsController.GetClosestPickupableItem(_playerTransform.transform.position, DroppedItemsController.Settings.ItemPickupRange);

            return result;
        }

        /// <summary>
        /// Succeeds only when the storage delegate returns zero for one item; otherwise the dropped
        /// item is left in place and false is returned.
        /// </summary>
        public static bool PickupDroppedItem(DroppedItem droppedItem)
        {
            var item = droppedItem.Item;

            if (_externalFunctions.TryAddItemsToStorage(item, 1) == 0)
            {
                DroppedItemsController.PickUpDroppedItem(droppedItem, false, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the override that the MovementSpeed property prefers over settings.
        /// </summary>
        public static void SetMovementSpeed(float value)
        {
            _playerState.OverridenMovementSpeed = value;
        }

        /// <summary>
        /// While true, UpdateStats returns at once, freezing needs, stamina and health.
        /// </summary>
        public static void SetNeedsUpdateBlock(bool value)
        {
            _playerState.NeedsUpdateBlocked = value;
        }
 
        /// <summary>
        /// God mode returns before the player is marked dead, so health can sit at zero without a
        /// death. Otherwise the order runs: cancel the attack, leave combat, run the external death
        /// sequence, raise OnPlayerDied, then play the death sound.
        /// </summary>
        private static void Die()
        {
            if (_playerState.GodModeOn)
                return;

            // Do not debug log and invoke event if already dead
            if (_playerState.IsDead)
                return;

            // Set before any callback runs, so a callback that damages or kills again returns
            // early instead of repeating the sequence.
            _playerState.IsDead = true;

            // Disable changes to health, limbs e.t.c until player is revived
            Combat.PlayerCombatController.CancelCurrentAttack(); // Stop attacking
            Combat.PlayerCombatController.DeregisterPlayerFromCombat(); // Stop being hit while looping the Death animation
            _externalFunctions.DeathSequence(); // Perform custom death behavior - showing messages, banning input, e.t.c's
            OnPlayerDied.Invoke(); // Disable controls in related systems

            SoundController.PlayOneTimeSound2D(SoundDatabase.PlayerDeathSettings, 1f);
        }

        /// <summary>
        /// Persisted snapshot that PerformSave fills and Init reads back; need entries carry their
        /// type, so their order in the list does not matter on load.
        /// </summary>
        [Serializable]
        public class SaveData : ISaveData
        {
            public float CurrentHealth;
            public List<PersistentNeedState> NeedStates; 
            public GUID LastVisitedSpawnPoint;
            
            [Serializable]
            public struct PersistentNeedState
            {
                public PlayerNeed NeedType;
                public float CurrentAmount;
            }
        }

        /// <summary>
        /// Runtime state shared by every method above. ToString reuses one static builder, clearing
        /// it on each call, and returns a new string built from it.
        /// </summary>
        public class PlayerState : ModuleState
        {
            private static readonly System.Text.StringBuilder _sb = new System.Text.StringBuilder(512);

            public float CurrentHealth;
            public float CurrentStamina;
            public bool IsSprinting;
            public bool IsDashing;
            public PlayerNeedState[] NeedStates;
            public float? OverridenMovementSpeed;
            public bool IsDead;
            public float LatestMovementDeltaRecordTime;
            public DropOutStack<Vector2> MovementDeltasOverTime;
            public Vector2 LatestWorldPositionRecordXZ;
            public float LatestHealthChangeRatePerSecond;
            public bool GodModeOn;
            public bool NeedsUpdateBlocked;
            public GUID LastVisitedSpawnPoint;

            public override string ToString()
            {
                _sb.Clear();
                
                _sb.AppendLine($"Current health: {CurrentHealth:0.00}");
                _sb.AppendLine($"Current stamina: {CurrentStamina:0.00}");
                _sb.AppendLine($"Is sprinting: {IsSprinting}");
                _sb.AppendLine($"Is dashing: {IsDashing}");
                _sb.AppendLine($"Movement speed: {PlayerController.MovementSpeed:0.00}");
                _sb.AppendLine($"LastVisitedSpawnPoint {LastVisitedSpawnPoint}");

                for (int i = 0; i < NeedStates.Length; i++)
                {
                    var needState = NeedStates[i];
                    _sb.AppendLine($"{(PlayerNeed) i}");
                    _sb.AppendLine($"\tCurrent amount: {needState.CurrentAmount:0.00}");
                    _sb.AppendLine($"\tLast delta: {needState.LastDelta:0.00}");
                    _sb.AppendLine($"\tAdditional change rate: {needState.AdditionalChangeRate:0.00}");
                }

                return _sb.ToString();
            }
        }

        /// <summary>
        /// Delegates supplied from outside: temperature, storage adds, the death sequence, stamina
        /// bonus percents and the need-depletion gate. Each is invoked without a null check, so
        /// each one that is used must be set.
        /// </summary>
        public struct ExternalFunctions
        {
            public Func<float> GetCurrentTemperature;
            public Func<Item, bool> EquipItemIfSlotEmpty;
            /// <summary>
            /// For both storage delegates, callers treat a return of zero as full success.
            /// </summary>
            public Func<Item, int, int> AddItemsToStorageOrDrop;
            public Func<Item, int, int> TryAddItemsToStorage;
            public Action DeathSequence;
            public Func<float> CalcSprintStaminaBurnBonus;
            public Func<float> CalcSprintStaminaRegenBonus;
            public Func<bool> CanDepleteNeeds;
        }
    }
}
