/*
 * Asset holding dialogue wrapper settings: talk range, experience granted for meeting a new
 * character, and whether time pauses when the view opens.
 */
namespace MIVEREX.DialogueSystemWrapper
{
    using System;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Modules/Dialogue/Settings")]
    public class DialogueSystemWrapperSettingsBase : ScriptableObject
    {
        [SerializeField] private DialogueSystemWrapperSettings dialogueSystemWrapperSettings;

        public DialogueSystemWrapperSettings Settings => dialogueSystemWrapperSettings;

        [Serializable]
        public class DialogueSystemWrapperSettings
        {
            /// <summary>
            /// Public, so it can be written directly as well as read through
            /// CharacterDialogueRange.
            /// </summary>
            [SerializeField] public float characterDialogueRange;
            [SerializeField] private int meetingNewCharacterExp;
            /// <summary>
            /// Defaults to true for newly created settings.
            /// </summary>
            [SerializeField] private bool pauseTimeOnOpenView = true;
            public bool PauseTimeOnOpenView => pauseTimeOnOpenView;

            public float CharacterDialogueRange => characterDialogueRange;
            public int MeetingNewCharacterExp => meetingNewCharacterExp;
        }
    }
}
