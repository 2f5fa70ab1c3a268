/*
 * Tracks which interior volume the player is in and moves the player between paired entrance
 * points. Init scans the scene for InteriorEffect and InteriorEntrance components. It keys them by
 * interior ID, entrance Id and transform, and registers the entrances as one-time interactables
 * whose handlers lead to TeleportPlayerTo. Update, called each frame, compares the target position
 * from the injected ExternalFunctions against each effect's range and raises
 * PlayerInteriorStateChanged on entry and exit. SetExternalFunctions must be called before Update
 * or any teleport, because both call its delegates. All state is static and lasts until Deinit
 * clears it.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using Cysharp.Threading.Tasks;
using MIVEREX.Interactables;
using MIVEREX.VisualUtilities;
using UnityEngine;
using MIVEREX.Sound;

namespace MIVEREX.Interior
{
    using Debug = UnityEngine.Debug;
    /// <summary>
    /// Snapshot of one InteriorEntrance taken during Init; after that, the controller reads these
    /// values rather than the component.
    /// </summary>
    public class EntranceState
    {
        public Vector3 TeleportPosition;
        public int TeleportToID;
        public int ID;
        public bool IsInterior;
        public bool IsCabinEntrance;
        public float InteractionRange;
        /// <summary>
        /// CreateEntranceState sets neither this nor AmbientLightColor, so they keep their defaults
        /// of false and the default color.
        /// </summary>
        public bool OverrideAmbientLight;
        public Color AmbientLightColor;
        /// <summary>
        /// Localized once when the state is created, so a later language change does not update it.
        /// </summary>
        public string InteractionNameToDisplay;
        public InteriorGroundType GroundType;
        public Transform Transform;
    }

    public static class InteriorController
    {
        #region Private Fields

        /// <summary>
        /// Kept for the world-space entrance lookup in GetWorldPositionOfCurrentInterior.
        /// </summary>
        static InteriorSettings _settings;
        static ExternalFunctions _externalFunctions;
        static Dictionary<string, InteriorEffect> _interiorEffects = new(32);
        /// <summary>
        /// This map and _entrances hold the same EntranceState objects: this one is keyed by
        /// entrance transform for interaction callbacks, and _entrances by entrance Id for teleport
        /// targets.
        /// </summary>
        static Dictionary<Transform, EntranceState> _entrancesByTransform = new(32);
        static Dictionary<int, EntranceState> _entrances = new(32);
        static bool _isInsideInterior = false;
        static InteriorGroundType _currentGroundType;
        /// <summary>
        /// The effect whose range the target was last found inside, or null; it drives the enter
        /// and exit events and CurrentInteriorID.
        /// </summary>
        static InteriorEffect _currentInterior = null;

        #endregion

        #region Static Properties

        public static string CurrentInteriorID => _currentInterior != null ? _currentInterior.InteriorID : string.Empty;
        public static bool IsInsideInterior => _isInsideInterior;
        public static InteriorGroundType CurrentGroundType => _currentGroundType;

        #endregion

        #region Events

        public static Event<bool, InteriorEffect> PlayerInteriorStateChanged = new(false);
        public static Event<EntranceState> PlayerTeleportedToEntrance = new(false);
        public static Event<EntranceState> StartedTeleportingToEntrance = new(false);

        #endregion


        #region Initialization and Deinitialization

        /// <summary>
        /// Needs a unique InteriorID per effect and a unique Id per entrance, because
        /// Dictionary.Add throws on a duplicate; for the same reason, calling Init twice without
        /// Deinit throws.
        /// </summary>
        public static void Init(InteriorSettings settings)
        {
            _settings = settings;
            // Register the interaction handler for this controller.
            InteractionHandlerInitData initData = new()
            {
                interactionDistanceHandler = GetInteractionDistance,
                interactionStartHandler = StartInteractionWithObject,
                interactionPerformHandler = PerformInteractionWithObject,
                interactionEndHandler = EndInteractionWithObject,
                getInteractionName = GetInteractionName,
                getInteractionContext = _ => string.Empty,
                isOverTimeInteraction = _ => false
            };
            // CustomType4 routes every interaction with these entrances to the handlers above.
            InteractablesController.RegisterInteractionHandler(InteractableType.CustomType4, initData);

            // Add all the interior effects and entrances to the dictionaries.
            InteriorEntrance[] entrances = UnityEngine.Object.FindObjectsByType<InteriorEntrance>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            InteriorEffect[] effects = UnityEngine.Object.FindObjectsByType<InteriorEffect>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (InteriorEffect effect in effects)
            {
                _interiorEffects.Add(effect.InteriorID, effect);
            }

            // Add all the entrances.
            foreach (InteriorEntrance view in entrances)
            {
                EntranceState entranceState = CreateEntranceState(view, settings.EntranceInteractionRange);
                _entrancesByTransform.Add(view.transform, entranceState);
                _entrances.Add(view.Id, entranceState);
                // Entrances start out registered as interactables; SetEntranceEnabled can remove
                // them and add them back.
                InteractablesController.AddInteractable(view.transform, InteractableType.CustomType4, InteractionType.OneTime);
            }

            // Starts in the interior state on wood ground, whatever the target's actual position;
            // the first teleport overwrites both values.
            _isInsideInterior = true;
            _currentGroundType = InteriorGroundType.Wood;
        }

        public static EntranceState GetEntranceState(int id)
        {
            if (_entrances.TryGetValue(id, out EntranceState state))
            {
                return state;
            }

            return null;
        }

        /// <summary>
        /// Resets only the inside flag and ground type to the values Init sets; dictionaries and
        /// events are left as they are.
        /// </summary>
        public static void Reinitialize()
        {
            _isInsideInterior = true;
            _currentGroundType = InteriorGroundType.Wood;
        }

        #endregion

        #region External Functions
        /// <summary>
        /// Delegates supplied by the caller so the controller can read and move the player without
        /// referencing it; Update calls GetTargetPosition, and TeleportPlayerTo calls
        /// TeleportTargetTo.
        /// </summary>
        public struct ExternalFunctions
        {
            public Action<Vector3> TeleportTargetTo;
            public Func<Vector3> GetTargetPosition;
        }

        public static void SetExternalFunctions(ExternalFunctions externalFunctions)
        {
            _externalFunctions = externalFunctions;
        }

        #endregion

        #region Interaction Handling

        static string GetInteractionName(Transform transform)
        {
            _entrancesByTransform.TryGetValue(transform, out EntranceState state);
            // A transform that is not registered yields an empty name rather than throwing.
            if (state == null)
            {
                return "";
            }
            return state.InteractionNameToDisplay;
        }

        #endregion

        #region Update Logic

        /// <summary>
        /// Enter runs before exit. If the target moves from one effect's range straight into
        /// another, enter switches _currentInterior to the new effect, and exit then finds it in
        /// range. So no false event is raised for the old effect.
        /// </summary>
        public static void Update()
        {
            HandlePlayerEnterInterior();
            HandlePlayerExitInterior();
        }

        /// <summary>
        /// An inclusive test against every effect: with an effect at the origin and Range 10, the
        /// point (6, 8, 0) lies at distance 10 and counts as inside.
        /// </summary>
        public static bool IsPointInsideInterior(Vector3 worldPoint)
        {
            foreach ((string id, InteriorEffect effect) in _interiorEffects)
            {
                if (Vector3.Distance(effect.transform.position, worldPoint) <= effect.Range)
                {
                    return true;
                }
            }

            return false;
        }

        static void HandlePlayerEnterInterior()
        {
            foreach ((string id, InteriorEffect effect) in _interiorEffects)
            {
                // Raises the entry event for each in-range effect that is not already current and
                // makes it current; where ranges overlap, the last in-range effect iterated ends
                // up current.
                if (Vector3.Distance(_externalFunctions.GetTargetPosition(), effect.transform.position) <= effect.Range)
                {
                    if (_currentInterior == null || _currentInterior != effect)
                    {
                        PlayerInteriorStateChanged?.Invoke(true, effect);
                        _currentInterior = effect;
                    }
                }
            }
        }

        static void HandlePlayerExitInterior()
        {
            if (_currentInterior == null)
            {
                return;
            }

            // A strict comparison, the counterpart of the inclusive entry test, so a target
            // exactly at Range stays inside.
            if (Vector3.Distance(_externalFunctions.GetTargetPosition(), _currentInterior.transform.position) > _currentInterior.Range)
            {
                PlayerInteriorStateChanged?.Invoke(false, _currentInterior);
                _currentInterior = null;
            }
        }

        /// <summary>
        /// Creates a new EntranceState from an InteriorEntrance and interaction radius.
        /// </summary>
        static EntranceState CreateEntranceState(InteriorEntrance view, float interactionRange)
        {
            return new EntranceState
            {
                TeleportPosition = view.TeleportTransform.position,
                TeleportToID = view.TeleportToId,
                ID = view.Id,
                IsInterior = view.IsInterior,
                IsCabinEntrance = view.IsCabinEntrance,
                InteractionRange = interactionRange,
                InteractionNameToDisplay = view.InteractionNameToDisplay,
                GroundType = view.GroundType,
                Transform = view.transform,
            };
        }

        /// <summary>
        /// Returns Vector3.zero both when no interior is current and when the settings have no
        /// position for its ID, so zero also means "not found".
        /// </summary>
        public static Vector3 GetWorldPositionOfCurrentInterior()
        {
            if (_currentInterior == null)
            {
                return Vector3.zero;
            }

            Vector3? position = _settings.GetWorldSpaceEntrancePositionForInterior(CurrentInteriorID);
            return position == null ? Vector3.zero : (Vector3)position;
        }

        /// <summary>
        /// Finds the first effect containing the point, then the first entrance in dictionary order
        /// whose transform lies within that effect's range of its center. It returns the entrance
        /// that one teleports to, not the entrance itself. That TeleportToID must be a registered
        /// Id, since the indexer throws otherwise.
        /// </summary>
        public static EntranceState FindEntranceToInteriorAtPoint(Vector3 worldPoint)
        {
            InteriorEffect effect = GetEffectByPosition(worldPoint);
            if (effect)
            {
                Vector3 center = effect.transform.position;
    
                foreach ((Transform transform, EntranceState state) in _entrancesByTransform)
                {
                    if (Vector3.Distance(center, transform.position) <= effect.Range)
                    {
                        return _entrances[state.TeleportToID];
                    }
                }
            }

            return null;
        }

        static InteriorEffect GetEffectByPosition(Vector3 position)
        {
            foreach ((string id, InteriorEffect effect) in _interiorEffects)
            {
                if (Vector3.Distance(effect.transform.position, position) <= effect.Range)
                {
                    return effect;
                }
            }

            return null;
        }

        /// <summary>
        /// Declared async void, so callers do not wait for it; the fade, teleport and events run
        /// over later frames. An unknown id only logs an error.
        /// </summary>
        public static async void TeleportPlayerTo(int id)
        {
            if (!_entrances.ContainsKey(id))
            {
                Debug.LogError("Invalid Id.");
                return;
            }

            SoundController.PlayOneTimeSound2D(SoundDatabase.OpenDoorSettings);

            // Blocks input for the whole fade; the matching RemoveRegion runs after the fade-in.
            Input.PushRegion(Input.InputRegion.CutsceneScreenBlocker);
            EntranceState entranceState = _entrances[id];
            StartedTeleportingToEntrance?.Invoke(entranceState);

            await FadeViewController.FadeOut(1f);
            // The teleport happens while the screen is fully faded out, which hides the jump.
            _externalFunctions.TeleportTargetTo(entranceState.TeleportPosition);

            _isInsideInterior = entranceState.IsInterior;

            // Wind ambience stops indoors and loops outdoors, depending on the destination's
            // IsInterior.
            if (_isInsideInterior)
            {
                CoroutineUtility.StartRoutine(SoundController.StopSound(SoundDatabase.WindAmbientSettings, false));
            }
            else
            {
                SoundController.PlaySoundInLoop(SoundDatabase.WindAmbientSettings,false, default);
            }

            _currentGroundType = entranceState.GroundType;

            // Holds on black for half a second before fading back in.
            await UniTask.Delay(500);
            await FadeViewController.FadeIn(1f);

            Input.RemoveRegion(Input.InputRegion.CutsceneScreenBlocker);
            // Raised only after input is unblocked, so listeners see the player already at the
            // destination.
            PlayerTeleportedToEntrance?.Invoke(entranceState);
        }

        #endregion

        #region Interaction Wrapper

        /// <summary>
        /// The indexer throws for a transform that Init did not register.
        /// </summary>
        static float GetInteractionDistance(Transform targetTransform)
        {
            return _entrancesByTransform[targetTransform].InteractionRange;
        }

        static InteractionResult StartInteractionWithObject(InteractionContext interactionContext)
        {
            InteractionResult result = new InteractionResult();
            result.succeded = true;
            result.interactableType = InteractableType.CustomType4;
            result.interactionType = InteractionType.OneTime;
            result.interactionRange = _entrancesByTransform[interactionContext.target].InteractionRange;
            return result;
        }

        static InteractionResult PerformInteractionWithObject(InteractionContext interactionContext)
        {
            InteractionResult result = new InteractionResult();

            EntranceState entranceState = _entrancesByTransform[interactionContext.target];

            // The try covers only the synchronous start of TeleportPlayerTo; the work after its
            // first await runs later, outside this handler.
            try
            {
                TeleportPlayerTo(entranceState.TeleportToID);
                result.succeded = true;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                result.succeded = false;
            }

            result.shouldEnd = true;
            // Ends the interaction through InteractablesController five frames later rather than
            // at once.
            CoroutineUtility.InvokeAfterDelayInFrames(() => InteractablesController.EndInteractionWithObject(interactionContext), 5);

            return result;
        }

        /// <summary>
        /// Clears the lookups, the event listeners and the current interior; _isInsideInterior, the
        /// ground type and the settings keep their values. Init can run again afterwards.
        /// </summary>
        public static void Deinit()
        {
            _entrances.Clear();
            _interiorEffects.Clear();
            _entrancesByTransform.Clear();
            PlayerInteriorStateChanged.Clear();
            PlayerTeleportedToEntrance.Clear();
            StartedTeleportingToEntrance.Clear();
            _currentInterior = null;
        }

        /// <summary>
        /// Finds the transform whose state is the same object as _entrances[id] and adds or removes
        /// its interactable; an unknown id throws from the indexer.
        /// </summary>
        public static void SetEntranceEnabled(int id, bool enabled)
        {
            foreach ((Transform transform, EntranceState state) in _entrancesByTransform)
            {
                if (state == _entrances[id])
                {
                    if (enabled)
                    {
                        InteractablesController.AddInteractable(transform, InteractableType.CustomType4, InteractionType.OneTime);
                    }
                    else
                    {
                        InteractablesController.RemoveInteractable(transform);
                    }
                }
            }
        }

        static void EndInteractionWithObject(Transform transform)
        {
        }

        #endregion

    }
}
