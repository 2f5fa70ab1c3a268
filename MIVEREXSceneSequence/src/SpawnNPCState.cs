/*
 * Brings in an NPC by passing the serialized actor name to the dialogue wrapper's activate call,
 * then completes at once.
 */
using MIVEREX.DialogueSystemWrapper;
using System.Collections;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Scene Sequence/States/Spawn NPC State", fileName = "SpawnNPCState", order = 7)]
    public class SpawnNpcState : SequenceState
    {
        [SerializeField]
        private string ActorName;

        public override bool IsComplete() => isComplete;

        public override IEnumerator Execute()
        {
            // The log calls the actor name an ID, but it is the same string that is passed to
            // ActivateCharacter.
            Debug.Log($"[SEQUENCE] Spawning NPC with ID: {ActorName}");
            DialogueWrapperController.ActivateCharacter(ActorName);
            isComplete = true;
            yield break;
        }
    }
}
