/*
 * Runs scene sequences, which are ordered lists of SequenceState assets, as coroutines, and
 * remembers which ones have finished so they are skipped later. Init builds one runtime state for
 * each SequenceAreaTriggerView found in the scene and initialises every sequence's trigger and
 * states. It then restores saved completions and fired single-use triggers, and replays the states
 * flagged to execute on loading. StartSequence or an area trigger starts RunSequence, which runs
 * each state through RunState and records the sequence as completed at the end. Update must be
 * called every frame after SetPlayerTransform so that area triggers can detect the player entering
 * their range.
 */
using ALVETRO;
using MIVEREX.SaveLoading;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    /// <summary>
    /// A designer asset describing one sequence: its id, the states run in list order, and an
    /// optional trigger that is initialised with the id.
    /// </summary>
    [CreateAssetMenu(fileName = "NewSceneSequence", menuName = "Modules/Scene Sequence/Sequence/Scene Sequence")]
    public class SceneSequence : ScriptableObject
    {
        [SerializeField]
        private string id;

        [SerializeField]
        private List<SequenceState> sequenceStates;

        [SerializeField]
        private SequenceTrigger sequenceTrigger;

        public string Id => id;

        public List<SequenceState> SequenceStates => sequenceStates;

        public SequenceTrigger SequenceTrigger => sequenceTrigger;
    }

    /// <summary>
    /// Holds what the save module writes: the IDs of finished sequences and of single-use area
    /// triggers that have fired.
    /// </summary>
    [System.Serializable]
    public class SequenceSaveData : ISaveData
    {
        public List<string> CompletedSequences = new List<string>();
        public List<string> TriggeredSingleUseTriggers = new List<string>();
    }

    /// <summary>
    /// Runtime record of one area trigger. It joins the trigger's database settings with the scene
    /// view's position and range, and PlayerInside remembers whether the player was in range at the
    /// previous check.
    /// </summary>
    [System.Serializable]
    public class SequenceAreaTriggerState
    {
        public string TriggerID;
        public bool HasTriggered;
        public bool IsSingleUse;
        public bool RequiresQuestToTrigger;
        public string RequiredQuestID;
        public bool PlayerInside;
        public Transform triggerTransform;
        public float detectionRange;
        /// <summary>
        /// NonSerialized keeps the scene component out of any serialization of this state.
        /// </summary>
        [System.NonSerialized]
        public SequenceAreaTriggerView view; // Reference to the trigger area view

        /// <summary>
        /// The distance test is inclusive: with a detectionRange of 5, a player exactly 5 units
        /// away counts as inside.
        /// </summary>
        public bool IsPlayerInRange(Transform playerTransform)
        {
            return Vector3.Distance(playerTransform.position, triggerTransform.position) <= detectionRange;
        }

        public void Trigger()
        {
            HasTriggered = true;
        }
    }

    public static class SceneSequenceController
    {
        /// <summary>
        /// Lists sequences that are mid-run; removing one from this list is how StopSequence
        /// interrupts it.
        /// </summary>
        private static List<SceneSequence> activeSequences = new List<SceneSequence>();
        /// <summary>
        /// IDs of finished sequences; StartSequence skips these unless the start is forced.
        /// </summary>
        private static HashSet<string> completedSequences = new HashSet<string>();
        private static SequenceSaveData _saveData = new SequenceSaveData();
        /// <summary>
        /// True only while Init runs; while it is set, RunSequence does not record completions.
        /// </summary>
        private static bool isReloadingFromSave = false;
        /// <summary>
        /// Keyed by trigger ID and built by Init from the scene views.
        /// </summary>
        private static Dictionary<string, SequenceAreaTriggerState> areaTriggerStates = new Dictionary<string, SequenceAreaTriggerState>();
        /// <summary>
        /// Until SetPlayerTransform is called this stays null, and Update does nothing.
        /// </summary>
        private static Transform _playerTransform;

        /// <summary>
        /// Registers SaveData as this module's save callback with SaveLoadingController under this
        /// class's type, the same key Init uses to read saved data back.
        /// </summary>
        public static void Preinit()
        {
            SaveLoadingController.RegisterModule(typeof(SceneSequenceController), new SaveLoadingModule
            {
                PerformSave = SaveData,
                SaveDataType = typeof(SequenceSaveData)
            });
        }

        /// <summary>
        /// Builds a fresh snapshot: a copy of the completed set plus the IDs of single-use triggers
        /// that have fired. Reusable triggers are never saved.
        /// </summary>
        static SequenceSaveData SaveData()
        {
            return new SequenceSaveData()
            {
                CompletedSequences = new List<string>(completedSequences),
                TriggeredSingleUseTriggers = areaTriggerStates.Values
                                .Where(state => state.IsSingleUse && state.HasTriggered)
                                .Select(state => state.TriggerID)
                                .ToList()
            };
        }

        /// <summary>
        /// Resets all runtime state, rebuilds it from the scene and the database, then applies any
        /// saved data. Calling it again discards the previous run's completions before loading
        /// them.
        /// </summary>
        public static void Init()
        {
            Debug.Log("[SEQUENCES] Initializing Scene Sequence Controller...");
            // The flag stays set for the whole of Init, so a sequence that finishes in this window
            // is not recorded as newly completed.
            isReloadingFromSave = true;
            activeSequences.Clear();
            completedSequences.Clear();
            areaTriggerStates.Clear();

            // Instantiate all area triggers.
            var areaTriggerViews = Object.FindObjectsOfType<SequenceAreaTriggerView>();
            // For performance reasons, store area triggers state in a dictionary.
            foreach (var areaTriggerView in areaTriggerViews)
            {
                // The scene view supplies position and range, while the database entry with the
                // same ID supplies the single-use and quest settings.
                var areaTrigger = SceneSequenceDatabase.GetAreaTriggerById(areaTriggerView.TriggerID);
                var state = new SequenceAreaTriggerState
                {
                    TriggerID = areaTriggerView.TriggerID,
                    HasTriggered = false,
                    IsSingleUse = areaTrigger.IsSingleUse,
                    triggerTransform = areaTriggerView.transform,
                    PlayerInside = false,
                    RequiresQuestToTrigger = areaTrigger.RequiresQuestToTrigger,
                    RequiredQuestID = areaTrigger.RequiredQuestID,
                    detectionRange = areaTriggerView.DetectionRange,
                    view = areaTriggerView
                };
                // TryAdd keeps the first view found for an ID and ignores any later duplicates.
                areaTriggerStates.TryAdd(areaTriggerView.TriggerID, state);
            }

            foreach (var sequence in SceneSequenceDatabase.Sequences)
            {
                if (sequence.SequenceTrigger != null)
                {
                    sequence.SequenceTrigger.Init(sequence.Id);
                }
                for (var i = 0; i < sequence.SequenceStates.Count; i++)
                {
                    var state = sequence.SequenceStates[i];
                    // Each state receives its sequence ID and list index, from which it builds the
                    // Id that scene objects match against.
                    state.Init(sequence.Id, i);
                }
            }

            // load save data
            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(SceneSequenceController), out var saveData))
            {
                _saveData = saveData as SequenceSaveData;
                if (_saveData != null)
                {
                    // The saved list replaces the whole set.
                    completedSequences = new HashSet<string>(_saveData.CompletedSequences);
                    // mark triggered single-use triggers
                    foreach (var trigger in _saveData.TriggeredSingleUseTriggers)
                    {
                        // A saved trigger ID that has no view in this scene only produces a
                        // warning.
                        if (areaTriggerStates.TryGetValue(trigger, out var state))
                        {
                            state.HasTriggered = true;
                        }
                        else
                        {
                            Debug.LogWarning($"[SEQUENCES] Trigger with ID {trigger} not found in areaTriggerStates.");
                        }
                    }

                    // The list copy gives the replay a fixed snapshot to enumerate, even if
                    // completedSequences changes later.
                    CoroutineUtility.StartRoutine(RunLoadingStates(completedSequences.ToList()));
                }
            }
            // The flag is cleared right after the replay coroutine is started, so completions
            // recorded afterwards count as new.
            isReloadingFromSave = false;

            Debug.Log($"[SEQUENCES] Scene Sequence Controller initialized.");
        }

        /// <summary>
        /// Tears down each sequence trigger and drops active runs and area trigger state, but keeps
        /// completedSequences. Because active runs are dropped, running sequences stop after their
        /// current state.
        /// </summary>
        public static void Deinit()
        {
            foreach (var sequence in SceneSequenceDatabase.Sequences)
            {
                if (sequence.SequenceTrigger != null)
                {
                    sequence.SequenceTrigger.Deinit();
                }
            }
            activeSequences.Clear();
            areaTriggerStates.Clear();
        }

        /// <summary>
        /// isForced bypasses only the completed check. A sequence that is already running can still
        /// be started again alongside itself.
        /// </summary>
        public static void StartSequence(string sequenceId, bool isForced = false)
        {
            if (completedSequences.Contains(sequenceId) && !isForced)
            {
                Debug.Log($"[SEQUENCES] Sequence {sequenceId} has already been completed. Skipping execution.");
                return;
            }
            CoroutineUtility.StartRoutine(RunSequence(sequenceId));
        }

        /// <summary>
        /// Only removes the list entry. RunSequence notices the removal after its current state
        /// finishes, so that state is never cut short. Unknown IDs are ignored.
        /// </summary>
        public static void StopSequence(string sequenceId)
        {
            var sequence = activeSequences.Find(s => s.Id == sequenceId);
            if (sequence != null)
            {
                activeSequences.Remove(sequence);
                Debug.Log($"[SEQUENCES] Sequence {sequenceId} stopped.");
            }
        }

        public static void SetPlayerTransform(Transform playerTransform)
        {
            _playerTransform = playerTransform;
        }

        static IEnumerator RunSequence(string sequenceId)
        {
            var sequence = SceneSequenceDatabase.GetSequenceById(sequenceId);
            if (sequence == null)
            {
                Debug.LogError($"[SEQUENCES] Sequence with ID {sequenceId} not found.");
                yield break;
            }

            // The sequence is added before its first state runs, so StopSequence can find it
            // during any state.
            activeSequences.Add(sequence);

            // States run strictly one after another, and each must report complete before the next
            // one starts.
            foreach (var state in sequence.SequenceStates)
            {
                // Run and wait for completion
                yield return RunState(state);

                // Early exit if sequence was stopped mid-run
                if (!activeSequences.Contains(sequence))
                {
                    Debug.Log($"[SEQUENCES] Sequence {sequenceId} interrupted and stopped.");
                    yield break;
                }
            }

            Debug.Log($"[SEQUENCES] Sequence {sequenceId} completed.");
            activeSequences.Remove(sequence);
            // Completion is recorded only outside Init. A stopped sequence never reaches this line
            // and stays uncompleted.
            if (!isReloadingFromSave && !completedSequences.Contains(sequenceId))
            {
                completedSequences.Add(sequenceId);
            }
        }

        /// <summary>
        /// The parameter hides the field of the same name and receives a copy of the restored set.
        /// </summary>
        static IEnumerator RunLoadingStates(IEnumerable<string> completedSequences)
        {
            // For each saved sequence, only the states with ExecuteOnLoading run, in list order. A
            // missing ID is logged and skipped. These runs are not added to activeSequences, so
            // StopSequence cannot halt them.
            foreach (var sequenceId in completedSequences)
            {
                var sequence = SceneSequenceDatabase.GetSequenceById(sequenceId);
                if (sequence == null)
                {
                    Debug.LogError($"[SEQUENCES] Sequence with ID {sequenceId} not found.");
                    continue;
                }
                // loop states to see if they have "Execute On Loading" enabled, if so run them
                foreach (var state in sequence.SequenceStates)
                {
                    if (state.ExecuteOnLoading)
                    {
                        yield return RunState(state);
                    }
                }
                Debug.Log($"[SEQUENCES] Loading sequence {sequenceId} completed.");
            }
        }

        static IEnumerator RunState(SequenceState state)
        {
            // A state run before (a replayed sequence) starts again as not complete.
            state.ResetCompletion();
            // Execute's enumerator runs as a nested coroutine, so states that set isComplete
            // inside Execute are finished when it returns.
            yield return state.Execute();

            // States that finish later, for example through a callback, are polled once per frame
            // until IsComplete is true. A state that never completes holds its sequence here
            // indefinitely.
            while (!state.IsComplete())
            {
                yield return null;
            }
        }

        /// <summary>
        /// Checks every area trigger on each call. A trigger fires only on the call where the
        /// player crosses into range, not while the player stays inside.
        /// </summary>
        public static void Update()
        {
            if (_playerTransform == null)
                return;

            // Triggers whose scene object is inactive are skipped, and they also keep their
            // PlayerInside value unchanged.
            foreach (var state in areaTriggerStates.Values)
            {
                // Skip single-use triggers that have already fired
                if (state.IsSingleUse && state.HasTriggered)
                    continue;
                // Check if the area trigger view is active in the hierarchy
                if (!state.view.gameObject.activeInHierarchy)
                    continue;

                var isInside = state.IsPlayerInRange(_playerTransform);

                // PlayerInside is set even when the quest check fails. A player who completes the
                // quest while already inside must leave range and come back to fire the trigger.
                if (isInside && !state.PlayerInside)
                {
                    state.PlayerInside = true;
                    if (!state.RequiresQuestToTrigger || MIVEREX.Quests.QuestController.IsQuestCompleted(state.RequiredQuestID))
                    {
                        TriggerArea(state);
                    }
                }
                else if (!isInside && state.PlayerInside)
                {
                    // Leaving range rearms a reusable trigger for the next entry.
                    state.PlayerInside = false;
                }
            }
        }

        /// <summary>
        /// Looks the trigger up in the database for its sequence ID and starts that sequence
        /// forced, so a reusable trigger can replay a completed sequence. Single-use triggers are
        /// marked only after the start, and that mark is what SaveData persists.
        /// </summary>
        private static void TriggerArea(SequenceAreaTriggerState state)
        {
            if (state.IsSingleUse && state.HasTriggered)
            {
                Debug.Log($"[SEQUENCES] Single-use trigger {state.TriggerID} has already been triggered.");
                return;
            }
            var areaTrigger = SceneSequenceDatabase.GetAreaTriggerById(state.TriggerID);
            StartSequence(areaTrigger.AssociatedSequenceID, true);
            if (state.IsSingleUse)
            {
                state.Trigger();
                Debug.Log($"[SEQUENCES] Single-use trigger {state.TriggerID} has been triggered.");
            }
            else
            {
                Debug.Log($"[SEQUENCES] Trigger {state.TriggerID} has been triggered.");
            }
        }
    }
}
