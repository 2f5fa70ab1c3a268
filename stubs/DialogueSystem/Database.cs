// Stand-in for Pixel Crushers Dialogue System's dialogue database (DialogueDatabase asset, Asset, Actor, Variable, Conversation, DialogueEntry, Link).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// The dialogue database asset: actors, Lua variables with their initial values, and
    /// conversations made of dialogue entries joined by links.
    /// </summary>
    public class DialogueDatabase : ScriptableObject
    {
        public List<Actor> actors = new List<Actor>();
        public List<Variable> variables = new List<Variable>();
        public List<Conversation> conversations = new List<Conversation>();

        public Actor GetActor(int id) => actors?.Find(a => a.id == id);

        public Conversation GetConversation(int conversationID) => conversations?.Find(c => c.id == conversationID);

        internal Conversation GetConversation(string title) => conversations?.Find(c => c.Title == title);
    }

    [Serializable]
    public class Asset
    {
        public int id;
        public string name;

        public string Name => name;
    }

    [Serializable]
    public class Actor : Asset
    {
        /// <summary>
        /// The player's entries are the responses offered in the menu.
        /// </summary>
        public bool isPlayer;
    }

    /// <summary>
    /// A Lua variable: initialValue is a Lua literal (true, false, a number, or text).
    /// </summary>
    [Serializable]
    public class Variable : Asset
    {
        public string initialValue;
    }

    [Serializable]
    public class Conversation : Asset
    {
        public string title;
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();

        public string Title => title;

        internal DialogueEntry GetDialogueEntry(int dialogueEntryID) => dialogueEntries?.Find(e => e.id == dialogueEntryID);

        /// <summary>
        /// The START entry: id 0, else the first entry.
        /// </summary>
        internal DialogueEntry GetFirstDialogueEntry() =>
            GetDialogueEntry(0) ?? (dialogueEntries != null && dialogueEntries.Count > 0 ? dialogueEntries[0] : null);
    }

    /// <summary>
    /// One line of a conversation. conditionsString must hold for a link to reach it, userScript
    /// runs when it is reached.
    /// </summary>
    [Serializable]
    public class DialogueEntry
    {
        public int id;
        public int conversationID;
        public int actorID;
        public string dialogueText;
        public string conditionsString;
        public string userScript;
        public List<Link> outgoingLinks = new List<Link>();

        public int ActorID => actorID;
    }

    /// <summary>
    /// A link to an entry; destinationConversationID 0 means the same conversation.
    /// </summary>
    [Serializable]
    public class Link
    {
        public int destinationConversationID;
        public int destinationDialogueID;
    }
}
