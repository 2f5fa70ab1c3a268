/*
 * Plain data holder for a dialogue character's position, names and interaction range.
 */
namespace MIVEREX.DialogueSystemWrapper
{
    public class DialogueCharacterState
    {
        public UnityEngine.Vector3 CharacterPosition;
        public string ActorName;
        public string ActorDisplayName;
        public string InteractionName;
        public float InteractionRange { get; set;}
    }
}
