/*
 * Holds the designer-authored lists of sequences and area trigger definitions in one asset,
 * reached through static accessors on Instance, and supplies ID lists for inspector dropdowns.
 * Lookups by ID scan a list and return the first match or null. SequenceAreaTriggerData describes
 * one trigger's sequence and quest gate, and SequenceAreaTriggerView places it in the scene with a
 * detection radius. The controller joins the two by TriggerID.
 */
using ALVETRO;
using NaughtyAttributes;
using MIVEREX.Quests;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/Database/SequenceDatabase", fileName = "SequenceDatabase")]
    public class SceneSequenceDatabase : ScriptableSingleton<SceneSequenceDatabase>
    {
        [SerializeField]
        private List<SceneSequence> sequences;

        [SerializeField]
        private List<SequenceAreaTriggerData> areaTriggers;

        public static List<SceneSequence> Sequences => Instance.sequences;
        public static List<SequenceAreaTriggerData> AreaTriggers => Instance.areaTriggers;

        /// <summary>
        /// List.Find returns the first sequence with a matching Id, or null when none matches;
        /// RunSequence reports a null result as an error.
        /// </summary>
        public static SceneSequence GetSequenceById(string id)
        {
            return Instance.sequences.Find(sequence => sequence.Id == id);
        }

        public static SequenceAreaTriggerData GetAreaTriggerById(string id)
        {
            return Instance.areaTriggers.Find(trigger => trigger.TriggerID == id);
        }

        #region Dropdowns
        public static List<string> Dropdown_GetAllSequenceIDs() => Sequences.Select(s => s.Id).ToList();
        public static List<string> Dropdown_GetAllAreaTriggerIDs() => AreaTriggers.Select(t => t.TriggerID).ToList();
        /// <summary>
        /// Lists every state of type T across all sequences as "sequenceId/index_name", for example
        /// "Cave/2_Intro" or "Cave/3_UnnamedState". Null sequences and missing state lists are
        /// skipped.
        /// </summary>
        public static List<string> Dropdown_GetAllStateNamesOfType<T>() where T : SequenceState
        {
            var list = new List<string>();
            // foreach sequence -> state that is of type T
            if (Instance?.sequences != null)
            {
                foreach (var seq in Instance.sequences)
                {
                    if (seq?.SequenceStates != null)
                    {
                        for (int i = 0; i < seq.SequenceStates.Count; i++)
                        {
                            var s = seq.SequenceStates[i];
                            if (s is T)
                            {
                                // Including the index keeps entries distinct when two states in
                                // one sequence share a name.
                                var uniqueId = $"{seq.Id}/{i}_{(string.IsNullOrWhiteSpace(s?.StateName) ? "UnnamedState" : s.StateName)}";
                                list.Add(uniqueId);
                            }
                        }
                    }
                }
            }
            return list;
        }
        #endregion
    }

    [System.Serializable]
    public class SequenceAreaTriggerData
    {
        public string TriggerID;
        /// <summary>
        /// The dropdown limits the choice to IDs of sequences in the database.
        /// </summary>
        [Dropdown(nameof(Dropdown_GetAllSequenceIDs))]
        public string AssociatedSequenceID;
        public bool IsSingleUse;
        public bool RequiresQuestToTrigger;
        /// <summary>
        /// ShowIf hides the quest field unless RequiresQuestToTrigger is ticked. AllowNesting lets
        /// these attributes work inside this nested serializable class.
        /// </summary>
        [ShowIf(nameof(RequiresQuestToTrigger))]
        [AllowNesting]
        [Dropdown(nameof(Dropdown_GetAllQuestIDs))]
        public string RequiredQuestID;

        // dropdown methods
        IReadOnlyCollection<string> Dropdown_GetAllSequenceIDs() => SceneSequenceDatabase.Dropdown_GetAllSequenceIDs();
        IReadOnlyCollection<string> Dropdown_GetAllQuestIDs() => QuestsDatabase.GetAllQuestIDs();
    }

    public class SequenceAreaTriggerView : MonoBehaviour
    {
        [SerializeField]
        [Dropdown(nameof(GetAllAreaTriggerIDs))]
        private string triggerID;
        public string TriggerID => triggerID;

        [SerializeField]
        private float detectionRange = 5.0f;

        public float DetectionRange => detectionRange;

        IReadOnlyList<string> GetAllAreaTriggerIDs() => SceneSequenceDatabase.AreaTriggers.Select(t => t.TriggerID).ToList();

        /// <summary>
        /// Draws the detection sphere only while the object is selected in the editor.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, detectionRange);
        }
    }
}
