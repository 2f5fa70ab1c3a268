using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    /// <summary>
    /// Base class for sequence steps. Execute runs the step, and IsComplete is polled every frame
    /// afterwards until it returns true.
    /// </summary>
    public abstract class SequenceState : ScriptableObject
    {
        protected bool isComplete;

        [SerializeField]
        protected string stateName;

        [SerializeField]
        private bool executeOnLoading;

        private string uniqueId;

        public abstract bool IsComplete();

        public void ResetCompletion() => isComplete = false;

        public abstract IEnumerator Execute();

        public bool ExecuteOnLoading => executeOnLoading;


        public string Id => uniqueId;

        public string StateName => stateName;

        /// <summary>
        /// The Id is built from the sequence id, the index, and the name, with "UnnamedState" when
        /// the name is blank, as the scene objects' dropdown lists it. Examples: "Cave_2_Intro" and
        /// "Cave_3_UnnamedState".
        /// </summary>
        public virtual void Init(string sequenceName, int index)
        {
            string stateIdentifier = string.IsNullOrWhiteSpace(stateName) ? "UnnamedState" : stateName;
            uniqueId = $"{sequenceName}_{index}_{stateIdentifier}";
            Debug.Log($"[SEQUENCE] Initialized state with unique ID: {uniqueId}");
        }
    }
}
