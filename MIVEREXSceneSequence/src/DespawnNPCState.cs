/*
 * Removes an NPC by passing the serialized actor name to the dialogue wrapper's deactivate call,
 * then completes at once.
 */
using MIVEREX.DialogueSystemWrapper;
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Despawn NPC State", fileName = "DespawnNPCState", order = 7)]
    public class DespawnNpcState : SequenceState
    {
        [SerializeField]
        private string ActorName;

        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            // The log calls the actor name an ID, but it is the same string that is passed to
            // DeactivateCharacter.
            Debug.Log($"[SEQUENCE] Despawning NPC with ID: {ActorName}");
            DialogueWrapperController.DeactivateCharacter(ActorName);
            isComplete = true;
            yield break;
        }
    }
}
