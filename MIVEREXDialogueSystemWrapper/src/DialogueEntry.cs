/*
 * Serializable reference to a single dialogue entry: a conversation name plus an entry id.
 */
namespace MIVEREX.DialogueSystemWrapper
{
    using System;
    using UnityEngine;

    [Serializable]
    public class DialogueEntry
    {
        [SerializeField] private string conversation;
        
        [SerializeField]private int entryID;

        public string Conversation => conversation;

        public int EntryID => entryID;
    }
}
