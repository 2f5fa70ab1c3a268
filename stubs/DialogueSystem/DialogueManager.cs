// Stand-in for Pixel Crushers Dialogue System's runtime (DialogueManager, DialogueSystemController, ConversationState, Subtitle, Response, ActiveConversationRecord, QuestState).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public delegate void TransformDelegate(Transform t);

    public enum QuestState { Unassigned, Active, Success, Failure, Abandoned }

    public class ActiveConversationRecord
    {
        public string conversationTitle;
    }

    /// <summary>
    /// A line being spoken: its entry and the conversation it belongs to.
    /// </summary>
    public class Subtitle
    {
        public DialogueEntry dialogueEntry;
        public ActiveConversationRecord activeConversationRecord;
    }

    /// <summary>
    /// A link whose conditions held: the entry it leads to. A disabled response is shown but
    /// cannot be chosen.
    /// </summary>
    public class Response
    {
        public DialogueEntry destinationEntry;
        public bool enabled = true;
    }

    /// <summary>
    /// The line being spoken and the responses that follow it: the player's (pcResponses, shown as a
    /// menu) and the other actors' (the first one is the next line).
    /// </summary>
    public class ConversationState
    {
        public Subtitle subtitle;
        public Response[] pcResponses = Array.Empty<Response>();
        internal Response[] npcResponses = Array.Empty<Response>();

        public bool hasPCResponses => pcResponses != null && pcResponses.Length > 0;
    }

    /// <summary>
    /// The Dialogue Manager: holds the database and runs one conversation at a time. A line with
    /// text waits for the dialogue UI's continue; a line without text (the START entry) and the
    /// player's own line end at once. At each line end, player responses open the menu, else the
    /// first valid next line follows, else the conversation ends. The DialogueSystemEvents on the
    /// Dialogue Manager's object and on the participants get OnConversationStart, OnConversationLine,
    /// OnConversationLineEnd and OnConversationEnd.
    /// </summary>
    public class DialogueSystemController : MonoBehaviour
    {
        public DialogueDatabase initialDatabase;

        public event TransformDelegate conversationStarted;
        public event TransformDelegate conversationEnded;

        internal AbstractDialogueUI dialogueUI;
        internal ConversationState currentConversationState;
        internal bool isConversationActive;
        internal Response currentResponse;

        private Conversation _conversation;
        private ActiveConversationRecord _record;
        private Transform _actor;
        private Transform _conversant;
        private bool _waitingForResponse;

        internal DialogueDatabase masterDatabase => initialDatabase;

        private void Awake()
        {
            if (initialDatabase != null) DialogueManager.ResetDatabase(this);
        }

        internal void StartConversation(string title, Transform actor, Transform conversant)
        {
            if (isConversationActive)
            {
                Debug.LogWarning($"Dialogue System: Another conversation is already active. Not starting '{title}'.");
                return;
            }

            var conversation = masterDatabase != null ? masterDatabase.GetConversation(title) : null;
            var start = conversation?.GetFirstDialogueEntry();
            if (start == null)
            {
                Debug.LogWarning($"Dialogue System: Conversation '{title}' not found in database.");
                return;
            }

            _conversation = conversation;
            _record = new ActiveConversationRecord { conversationTitle = conversation.Title };
            _actor = actor;
            _conversant = conversant;
            _waitingForResponse = false;
            isConversationActive = true;

            foreach (var events in Listeners()) events.OnConversationStart(actor);
            conversationStarted?.Invoke(actor);
            if (dialogueUI != null) dialogueUI.Open();
            GoTo(start);
        }

        /// <summary>
        /// Ends the line being shown and moves on (the dialogue UI's continue).
        /// </summary>
        internal void OnContinue()
        {
            if (!isConversationActive || _waitingForResponse) return;
            var state = currentConversationState;
            foreach (var events in Listeners()) events.OnConversationLineEnd(state.subtitle);
            if (!isConversationActive || currentConversationState != state) return;

            if (dialogueUI != null) dialogueUI.HideSubtitle(state.subtitle);
            if (state.hasPCResponses)
            {
                _waitingForResponse = true;
                if (dialogueUI != null) dialogueUI.ShowResponses(state.subtitle, state.pcResponses);
            }
            else if (state.npcResponses.Length > 0)
            {
                GoTo(state.npcResponses[0].destinationEntry);
            }
            else
            {
                StopConversation();
            }
        }

        /// <summary>
        /// Chooses one of the responses on offer; a disabled one or one not on offer is ignored.
        /// </summary>
        internal void OnResponseChosen(Response response)
        {
            if (!isConversationActive || !_waitingForResponse || response == null || !response.enabled) return;
            if (Array.IndexOf(currentConversationState.pcResponses, response) < 0) return;
            _waitingForResponse = false;
            currentResponse = null;
            if (dialogueUI != null) dialogueUI.HideResponses();
            GoTo(response.destinationEntry);
        }

        internal void StopConversation()
        {
            if (!isConversationActive) return;
            isConversationActive = false;
            _waitingForResponse = false;
            currentConversationState = null;
            currentResponse = null;
            if (dialogueUI != null) dialogueUI.Close();
            foreach (var events in Listeners()) events.OnConversationEnd(_actor);
            conversationEnded?.Invoke(_actor);
        }

        private void GoTo(DialogueEntry entry)
        {
            Lua.Run(entry.userScript);
            var state = new ConversationState
            {
                subtitle = new Subtitle { dialogueEntry = entry, activeConversationRecord = _record }
            };
            var pc = new List<Response>();
            var npc = new List<Response>();
            foreach (var link in entry.outgoingLinks ?? new List<Link>())
            {
                var conversation = link.destinationConversationID == 0 ? _conversation : masterDatabase.GetConversation(link.destinationConversationID);
                var destination = conversation?.GetDialogueEntry(link.destinationDialogueID);
                if (destination == null || !Lua.IsTrue(destination.conditionsString)) continue;
                (IsPlayer(destination) ? pc : npc).Add(new Response { destinationEntry = destination });
            }
            state.pcResponses = pc.ToArray();
            state.npcResponses = npc.ToArray();
            currentConversationState = state;

            foreach (var events in Listeners()) events.OnConversationLine(state.subtitle);
            if (!isConversationActive || currentConversationState != state) return;
            if (dialogueUI != null) dialogueUI.ShowSubtitle(state.subtitle);
            if (string.IsNullOrEmpty(entry.dialogueText) || IsPlayer(entry)) OnContinue();
        }

        private bool IsPlayer(DialogueEntry entry)
        {
            var actor = masterDatabase.GetActor(entry.actorID);
            return actor != null && actor.isPlayer;
        }

        private IEnumerable<DialogueSystemEvents> Listeners()
        {
            var seen = new List<GameObject>();
            foreach (var t in new[] { transform, _actor, _conversant })
            {
                if (t == null || seen.Contains(t.gameObject)) continue;
                seen.Add(t.gameObject);
                foreach (var events in t.GetComponents<DialogueSystemEvents>()) yield return events;
            }
        }
    }

    /// <summary>
    /// Static access to the Dialogue Manager in the scene.
    /// </summary>
    public static class DialogueManager
    {
        private static DialogueSystemController _instance;

        public static DialogueSystemController instance
        {
            get
            {
                if (_instance == null) _instance = UnityEngine.Object.FindObjectOfType<DialogueSystemController>();
                return _instance;
            }
        }

        public static DialogueDatabase masterDatabase => instance != null ? instance.masterDatabase : null;

        public static DialogueDatabase MasterDatabase => masterDatabase;

        public static ConversationState currentConversationState => instance != null ? instance.currentConversationState : null;

        public static bool isConversationActive => instance != null && instance.isConversationActive;

        public static void StartConversation(string title) => StartConversation(title, null);

        public static void StartConversation(string title, Transform actor)
        {
            if (instance == null)
            {
                Debug.LogWarning($"Dialogue System: No Dialogue Manager in the scene to start '{title}'.");
                return;
            }
            instance.StartConversation(title, actor, null);
        }

        public static void StopAllConversations()
        {
            if (instance != null) instance.StopConversation();
        }

        /// <summary>
        /// Resets the Lua variables to the database's initial values.
        /// </summary>
        public static void ResetDatabase() => ResetDatabase(instance);

        internal static void ResetDatabase(DialogueSystemController controller)
        {
            Lua.ClearVariables();
            var database = controller != null ? controller.masterDatabase : null;
            if (database?.variables == null) return;
            foreach (var variable in database.variables)
            {
                Lua.SetVariable(variable.Name, Lua.ParseLiteral(variable.initialValue));
            }
        }

        public static void UseDialogueUI(GameObject gameObject)
        {
            var ui = gameObject != null ? gameObject.GetComponent<AbstractDialogueUI>() : null;
            if (ui == null)
            {
                Debug.LogWarning("Dialogue System: UseDialogueUI() found no dialogue UI on " + (gameObject != null ? gameObject.name : "null"));
                return;
            }
            if (instance != null) instance.dialogueUI = ui;
        }
    }

    /// <summary>
    /// Input actions that the Dialogue System's UI reads by name (for example "Continue").
    /// </summary>
    public static class InputDeviceManager
    {
        private static readonly Dictionary<string, UnityEngine.InputSystem.InputAction> InputActions = new();

        static InputDeviceManager() => UnityEngine.StandIn.Engine.Resetting += InputActions.Clear;

        public static void RegisterInputAction(string name, UnityEngine.InputSystem.InputAction inputAction) => InputActions[name] = inputAction;

        public static void UnregisterInputAction(string name) => InputActions.Remove(name);

        public static bool IsButtonDown(string name) => InputActions.TryGetValue(name, out var action) && action.WasPressedThisFrame();
    }
}
