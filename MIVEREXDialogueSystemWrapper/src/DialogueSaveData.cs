/*
 * Serializable save payload for dialogue progress: finished one-time dialogues, dialogue variables
 * as name, value and type arrays, and met and active characters.
 */
namespace MIVEREX.DialogueSystemWrapper
{
    using System;
    using SaveLoading;

    [Serializable]
    public class DialogueSaveData : ISaveData
    {
        public string[] FinishedOneTimeDialogues;
        public string[] DialogueVariableNames;
        public string[] DialogueVariableValues;
        public DialogueWrapperController.DialogueVariableType[] DialogueVariableTypes;
        public string[] CharactersMet;
        public string[] ActiveCharacters;
    }
}
