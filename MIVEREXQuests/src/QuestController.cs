/*
 * Runs the quests listed in QuestsDatabase, each through one QuestState that is restored from save
 * data or created fresh. Preinit registers the save module. Init resets every trigger, rebuilds
 * the states, wires start triggers for unassigned quests and objective triggers for active ones,
 * then starts quests that have no start trigger. Progress arrives from a trigger or from
 * ProgressQuest and passes through OnObjectiveProgress to CheckObjectivesCompleted, which moves to
 * the next objective set or completes the quest. Every trigger being listened to is kept in
 * _initializedTriggers so it is deinitialised once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIVEREX.SaveLoading;

namespace MIVEREX.Quests
{
    using Debug = UnityEngine.Debug;
    using DialogueQuestState = PixelCrushers.DialogueSystem.QuestState;

    [Serializable]
    public class QuestsSaveData : ISaveData
    {
        public List<QuestState> Quests = new List<QuestState>();
    }

    /// <summary>
    /// Holds one QuestState per quest of QuestsDatabase. A quest is Unassigned until its start
    /// trigger fires (or at once when it has none), Active while its objective sets run one after
    /// another, and Success when the last set is met.
    /// </summary>
    public static class QuestController
    {
        public static readonly ALVETRO.Event<QuestState> OnQuestStarted = new ALVETRO.Event<QuestState>(false);
        public static readonly ALVETRO.Event<QuestState> OnQuestCompleted = new ALVETRO.Event<QuestState>(false);
        public static readonly ALVETRO.Event<QuestState> OnNewObjectivesCreated = new ALVETRO.Event<QuestState>(false);

        private static readonly List<QuestState> _questStates = new List<QuestState>();
        /// <summary>
        /// Holds each trigger that has had Init but not yet Deinit. DeinitTrigger only
        /// deinitialises a trigger found here, so each Init is matched by at most one Deinit.
        /// </summary>
        private static readonly List<QuestTrigger> _initializedTriggers = new List<QuestTrigger>();

        /// <summary>
        /// The started quests (active and completed), in database order.
        /// </summary>
        public static List<QuestState> CurrentQuests => _questStates.Where(q => q.State != DialogueQuestState.Unassigned).ToList();

        public static void Preinit()
        {
            var module = new SaveLoadingModule();
            module.SaveDataType = typeof(QuestsSaveData);
            // Clones are saved, so progress made later does not change a save already produced.
            module.PerformSave = () => new QuestsSaveData { Quests = _questStates.Select(q => q.Clone()).ToList() };
            SaveLoadingController.RegisterModule(typeof(QuestController), module);
        }

        /// <summary>
        /// Listeners subscribe before Init, so Init keeps the events.
        /// </summary>
        public static void Init()
        {
            // Releases the triggers of a previous run before the states are rebuilt.
            DeinitTriggers();
            _questStates.Clear();

            // When this yields no data, the null-conditional lookups below give every quest a
            // fresh state.
            SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(QuestController), out QuestsSaveData saveData);

            // Every trigger in the database is reset, whatever its quest's state, before any
            // trigger is initialised.
            foreach (QuestData data in QuestsDatabase.Quests)
            {
                if (data.StartTrigger != null) data.StartTrigger.Reset();
                foreach (QuestObjective objective in data.ObjectiveSets.SelectMany(s => s.Objectives))
                    if (objective.Trigger != null) objective.Trigger.Reset();
            }

            var toStart = new List<QuestState>();
            foreach (QuestData data in QuestsDatabase.Quests)
            {
                // Saved states are matched by QuestID. A saved quest that is no longer in the
                // database is dropped, and a quest new to the database gets a fresh state.
                QuestState saved = saveData?.Quests?.FirstOrDefault(q => q.QuestID == data.QuestID);
                QuestState state = saved ?? CreateState(data);
                _questStates.Add(state);

                // A Success quest needs no wiring.
                if (state.State == DialogueQuestState.Active)
                    InitObjectives(state);
                else if (state.State == DialogueQuestState.Unassigned)
                {
                    if (data.StartTrigger == null)
                        toStart.Add(state);
                    else
                        InitTrigger(data.StartTrigger, _ => StartQuest(state));
                }
            }

            // Starting is deferred until every quest has a state, so anything StartQuest raises
            // sees all states in _questStates.
            foreach (QuestState state in toStart)
                StartQuest(state);
        }

        /// <summary>
        /// Clears the events: the listeners added before Init are never removed by their owners.
        /// </summary>
        public static void Deinit()
        {
            DeinitTriggers();
            OnQuestStarted.Clear();
            OnQuestCompleted.Clear();
            OnNewObjectivesCreated.Clear();
        }

        /// <summary>
        /// Only active quests shown on the board count.
        /// </summary>
        public static bool HasNewObjectives() => _questStates.Any(q => q.State == DialogueQuestState.Active && q.IsOnTheBoard && q.HasNewObjective);

        public static bool IsQuestCompleted(string questID) =>
            _questStates.Any(q => q.QuestID == questID && q.State == DialogueQuestState.Success);

        /// <summary>
        /// Adds amount to objective objectiveIndex of the quest's visible objective set; an
        /// inactive quest or an index outside the set is ignored.
        /// </summary>
        public static void ProgressQuest(string questID, int objectiveIndex, int amount)
        {
            // Warns about an unknown id, a quest that is not Active, or an index out of range,
            // such as index 2 when the visible set has two objectives.
            QuestState state = _questStates.FirstOrDefault(q => q.QuestID == questID);
            if (state == null || state.State != DialogueQuestState.Active ||
                objectiveIndex < 0 || objectiveIndex >= state.CurrentObjectivesProgress.Length)
            {
                Debug.LogWarning($"[QUESTS] Cannot progress objective {objectiveIndex} of quest {questID}.");
                return;
            }

            // Takes the same path as trigger progress, so it can finish the set or the whole
            // quest.
            OnObjectiveProgress(state, state.VisibleObjectiveSetIndex, objectiveIndex, amount);
        }

        private static QuestState CreateState(QuestData data)
        {
            // A new state gets the first set's goals with all progress at zero. A quest with no
            // sets gets empty arrays.
            int[] goals = GetGoals(data, 0);
            return new QuestState(data.QuestID, new int[goals.Length], goals, DialogueQuestState.Unassigned, data.IsOnTheBoard);
        }

        private static int[] GetGoals(QuestData data, int setIndex) =>
            data.ObjectiveSets.Count > setIndex
                ? data.ObjectiveSets[setIndex].Objectives.Select(o => o.Goal).ToArray()
                : new int[0];

        private static void StartQuest(QuestState state)
        {
            // Ignores repeat starts, for example a start trigger firing after the quest is already
            // active.
            if (state.State != DialogueQuestState.Unassigned) return;

            QuestData data = QuestsDatabase.GetQuestByID(state.QuestID);
            // The start trigger is released as soon as the quest starts.
            if (data.StartTrigger != null) DeinitTrigger(data.StartTrigger);

            state.State = DialogueQuestState.Active;
            OnQuestStarted.Invoke(state);
            // Entering set 0 runs the completion check at once.
            SetObjectiveSet(state, 0);
        }

        /// <summary>
        /// The new set's triggers are initialised before OnNewObjectivesCreated is raised, since
        /// they re-check earlier progress on that event.
        /// </summary>
        private static void SetObjectiveSet(QuestState state, int setIndex)
        {
            QuestData data = QuestsDatabase.GetQuestByID(state.QuestID);
            int[] goals = GetGoals(data, setIndex);
            // Progress restarts at zero for each set.
            state.SetNewObjectives(setIndex, new int[goals.Length], goals);
            InitObjectives(state);
            OnNewObjectivesCreated.Invoke(state);
            // Can complete the set at once if it is already met, for example after the triggers
            // re-counted earlier progress on the event.
            CheckObjectivesCompleted(state, setIndex);
        }

        private static void InitObjectives(QuestState state)
        {
            QuestData data = QuestsDatabase.GetQuestByID(state.QuestID);
            int setIndex = state.VisibleObjectiveSetIndex;
            // If the visible index is past the last set, no triggers are wired.
            if (data.ObjectiveSets.Count <= setIndex) return;

            List<QuestObjective> objectives = data.ObjectiveSets[setIndex].Objectives;
            for (int i = 0; i < objectives.Count; i++)
            {
                // Copied so that each lambda captures its own index; the loop variable is shared
                // by all iterations.
                int objectiveIndex = i;
                if (objectives[i].Trigger != null)
                    InitTrigger(objectives[i].Trigger, delta => OnObjectiveProgress(state, setIndex, objectiveIndex, delta));
            }
        }

        private static void OnObjectiveProgress(QuestState state, int setIndex, int objectiveIndex, int delta)
        {
            // Stale calls from an earlier set or from a quest that is no longer active are
            // dropped.
            if (state.State != DialogueQuestState.Active || state.VisibleObjectiveSetIndex != setIndex) return;

            // delta may be any int, including negatives. The index is not range-checked here;
            // trigger callbacks pass indices from their own set.
            state.CurrentObjectivesProgress[objectiveIndex] += delta;
            CheckObjectivesCompleted(state, setIndex);
        }

        private static void CheckObjectivesCompleted(QuestState state, int setIndex)
        {
            if (state.State != DialogueQuestState.Active || state.VisibleObjectiveSetIndex != setIndex ||
                !state.AreCurrentObjectivesCompleted())
                return;

            QuestData data = QuestsDatabase.GetQuestByID(state.QuestID);
            // Frees the finished set's triggers before the next set initialises its own.
            if (data.ObjectiveSets.Count > setIndex)
                foreach (QuestObjective objective in data.ObjectiveSets[setIndex].Objectives)
                    if (objective.Trigger != null) DeinitTrigger(objective.Trigger);

            // Example: with three sets, finishing set 1 enters set 2, and finishing set 2 marks
            // the quest Success.
            if (setIndex + 1 < data.ObjectiveSets.Count)
            {
                // The next set runs its own completion check inside this call, so several
                // already-met sets can chain in one call.
                SetObjectiveSet(state, setIndex + 1);
                return;
            }

            state.State = DialogueQuestState.Success;
            // A finished quest has no objective left to point out on the board.
            state.HasNewObjective = false;
            OnQuestCompleted.Invoke(state);
        }

        private static void InitTrigger(QuestTrigger trigger, Action<int> onTriggered)
        {
            // The listener goes on before trigger.Init, so it is already in place for anything
            // Init raises.
            trigger.OnTriggered.AddListener(onTriggered);
            trigger.Init();
            _initializedTriggers.Add(trigger);
        }

        private static void DeinitTrigger(QuestTrigger trigger)
        {
            // A trigger not in the list is left alone, so a second DeinitTrigger call has no
            // effect.
            if (_initializedTriggers.Remove(trigger)) trigger.Deinit();
        }

        private static void DeinitTriggers()
        {
            // Iterates over a copy, because DeinitTrigger removes entries from the list.
            foreach (QuestTrigger trigger in _initializedTriggers.ToArray())
                DeinitTrigger(trigger);
        }
    }
}
