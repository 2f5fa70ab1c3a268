/*
 * Keeps designer-authored dialogue tables in a singleton asset and answers lookups against them:
 * the best conversation for an actor, and the item conditions, item grants, item removals,
 * point-of-interest reveals and recipe unlocks tied to one dialogue entry, plus area-trigger
 * conversations. Entry-keyed tables match on both the entry ID and the conversation title. Some
 * lookups return a list, while others append into a list the caller supplies and never clear it. A
 * static view controller connects the Pixel Crushers dialogue UI to the game's input regions. Init
 * subscribes to conversation start and end and rebuilds a navigation graph each time the response
 * menu is fully visible; Deinit removes those hooks and resets the shared static fields.
 */
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using ALVETRO.Infrastructure;
using MIVEREX.AreaTriggers;
using PixelCrushers.DialogueSystem;
using MIVEREX.Items;
using MIVEREX.Localization;
using MIVEREX.Regions;
using MIVEREX.SaveSystem;
using UnityEngine;
using Time = UnityEngine.Time;

namespace MIVEREX.DialogueSystemWrapper
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(
        fileName = "Data", menuName = "ScriptableObjects/DialogueDatabase", order = 1)]
    public class DialogueWrapperDatabase : ScriptableSingleton<DialogueWrapperDatabase>
    {
        [SerializeField]
        private PixelCrushers.DialogueSystem.DialogueDatabase dialogueDatabase;

        [SerializeField]
        private List<ConversationData> conversationData;

        [SerializeField]
        private List<ItemDialogueEntry> itemDialogueEntryContidions;

        [SerializeField]
        private List<ItemDialogueEntry> itemsToRemoveOnEntry;

        [SerializeField] private List<AreaTriggerConversation> areaTriggerConversations;
        [SerializeField] private List<ItemReceiveOnDialogueEntry> itemsReceivedOnDialogueEntry;
        [SerializeField] private List<PoIsToRevealOnDialogueEntry> poisToRevealOnDialogueEntry;
        [SerializeField] private List<RecipeToUnlockOnDialogueEntry> recipesToUnlockOnDialogueEntry;

        public static PixelCrushers.DialogueSystem.DialogueDatabase DialogueDatabase => Instance.dialogueDatabase;

        public static List<ItemDialogueEntry> ItemDialogueEntryConditions =>
            Instance.itemDialogueEntryContidions;

        public static List<ConversationData> ConversationData => Instance.conversationData;

        public static List<ItemDialogueEntry> ItemsToRemoveOnEntry => Instance.itemsToRemoveOnEntry;
        public List<AreaTriggerConversation> AreaTriggerConversations => areaTriggerConversations;
        public List<ItemReceiveOnDialogueEntry> ItemsReceivedOnDialogueEntry => itemsReceivedOnDialogueEntry;
        public static List<PoIsToRevealOnDialogueEntry> PoIsToRevealOnDialogueEntries => Instance.poisToRevealOnDialogueEntry;
        public static List<RecipeToUnlockOnDialogueEntry> RecipesToUnlockOnDialogueEntry =>
            Instance.recipesToUnlockOnDialogueEntry;

        /// <summary>
        /// Returns the winning title and its one-time flag, or ("", false). A warning is logged
        /// only when the table exists but nothing qualifies, not when the table is null.
        /// </summary>
        public static (string, bool) GetBestConversationName(string actorName,
            HashSet<string> conversationsToIgnore)
        {
            ConversationData bestConversationData = null;

            if (Instance.conversationData == null)
            {
                return ("", false);
            }

            foreach (var conversationData in Instance.conversationData)
            {
                // conversationsToIgnore must be non-null. Skipping ignored titles first means
                // their conditions are never evaluated.
                if (conversationsToIgnore.Contains(conversationData.conversationTitle)) continue;
                // Actor names compare with ordinal, case-sensitive string equality. The condition
                // runs before the custom conditions, and && stops at the first false result.
                if (conversationData.actorName == actorName && conversationData.condition.IsTrue(null) &&
                    conversationData.AreCustomConditionsFulfilled())
                {
                    // Strict greater-than keeps the earliest of tied entries. For priorities 2, 5,
                    // 5 in list order, the first 5 wins.
                    if (bestConversationData == null || conversationData.priority > bestConversationData.priority)
                    {
                        bestConversationData = conversationData;
                    }
                }
            }

            if (bestConversationData != null)
            {
                return (bestConversationData.conversationTitle, bestConversationData.isOneTimeConversation);
            }

            Debug.LogWarning($"No suitable conversation found for the actor: {actorName}.");
            return ("", false);
        }
        
        /// <summary>
        /// Returns null when the table itself is null but an empty list when nothing matches, so
        /// callers must handle both.
        /// </summary>
        public static List<ItemDialogueEntry> GetConditionForDialogueEntry(PixelCrushers.DialogueSystem.DialogueEntry entry, Conversation conversation)
        {
            if (Instance.itemDialogueEntryContidions == null)
            {
                return null;
            }

            var filteredList = new List<ItemDialogueEntry>();
            foreach (var dialogue in Instance.itemDialogueEntryContidions)
            {
                // An entry matches only if both its numeric ID and its conversation title agree.
                if (entry.id == dialogue.DialogueEntry.EntryID &&
                    conversation.Title == dialogue.DialogueEntry.Conversation)
                {
                    filteredList.Add(dialogue);
                }
            }

            return filteredList;
        }

        /// <summary>
        /// Appends to itemsToAddList without clearing it first. A null table leaves the list
        /// untouched.
        /// </summary>
        public static void GetItemsToAddOnDialogueEntry(PixelCrushers.DialogueSystem.DialogueEntry entry, Conversation conversation,
            List<ItemReceiveOnDialogueEntry> itemsToAddList)
        {
            if (Instance.itemsReceivedOnDialogueEntry == null)
            {
                return;
            }
            
            foreach (var item in Instance.itemsReceivedOnDialogueEntry)
            {
                if (entry.id == item.Entry.EntryID &&
                    conversation.Title == item.Entry.Conversation)
                {
                    // The whole record is added, so callers read the item and amount from its
                    // ItemDefinitionAmount.
                    itemsToAddList.Add(item);
                }
            }
        }
        /// <summary>
        /// Appends matching records to poisToRevealList. Callers read each record's pois list.
        /// </summary>
        public static void GetPoisToRevealOnDialogueEntry(PixelCrushers.DialogueSystem.DialogueEntry entry, Conversation conversation,
            List<PoIsToRevealOnDialogueEntry> poisToRevealList)
        {
            if (Instance.poisToRevealOnDialogueEntry == null)
            {
                return;
            }
            
            foreach (var poiEntry in Instance.poisToRevealOnDialogueEntry)
            {
                if (entry.id == poiEntry.entry.EntryID &&
                    conversation.Title == poiEntry.entry.Conversation)
                {
                    poisToRevealList.Add(poiEntry);
                }
            }
        }
        /// <summary>
        /// Appends matching records to recipesToUnlock. Callers read each record's recipes list.
        /// </summary>
        public static void GetRecipesToUnlockOnDialogueEntry(PixelCrushers.DialogueSystem.DialogueEntry entry, Conversation conversation,
            List<RecipeToUnlockOnDialogueEntry> recipesToUnlock)
        {
            if (Instance.recipesToUnlockOnDialogueEntry == null)
            {
                return;
            }
            
            foreach (var item in Instance.recipesToUnlockOnDialogueEntry)
            {
                if (entry.id == item.entry.EntryID &&
                    conversation.Title == item.entry.Conversation)
                {
                    recipesToUnlock.Add(item);
                }
            }
        }

        /// <summary>
        /// Adds a fresh ItemDefinitionAmount for every item of every matching record. Edits to the
        /// amounts in the caller's list therefore leave the asset data alone, though the
        /// ItemDefinition references are shared.
        /// </summary>
        public static void CheckItemsToRemove(PixelCrushers.DialogueSystem.DialogueEntry entry, Conversation conversation,
            List<ItemDefinitionAmount> itemsToRemove)
        {
            if (Instance.itemsToRemoveOnEntry == null)
            {
                return;
            }

            foreach (var item in Instance.itemsToRemoveOnEntry)
            {
                if (entry.id == item.DialogueEntry.EntryID &&
                    conversation.Title == item.DialogueEntry.Conversation)
                {
                    // Duplicates are not merged. Two matching records of three items each add six
                    // entries.
                    foreach (var removeEntry in item.Items)
                    {
                        itemsToRemove.Add(new ItemDefinitionAmount()
                            { ItemDefinition = removeEntry.ItemDefinition, Amount = removeEntry.Amount });
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first usable entry in list order, with no priority ranking. Returns null
        /// when there is no table or no match.
        /// </summary>
        public static AreaTriggerConversation GetAreaTriggerConversationById(AreaTriggerID areaTriggerId,
            HashSet<string> conversationsToIgnore)
        {
            if (Instance.areaTriggerConversations == null)
            {
                return null;
            }

            foreach (var item in Instance.areaTriggerConversations)
            {
                // CanStartConversation and the ignore check use only the first ConversationData of
                // the trigger entry.
                if (item.AreaTriggerID.ID == areaTriggerId.ID &&
                    item.CanStartConversation() &&
                    !conversationsToIgnore.Contains(item.ConversationData.conversationTitle))
                {
                    return item;
                }
            }

            Debug.LogWarning($"No AreaTriggerConversation found for the AreaTriggerID: {areaTriggerId}.");
            return null;
        }

        /// <summary>
        /// Takes the actor of the first conversation whose title equals the entry's Conversation
        /// string, or string.Empty if none does.
        /// </summary>
        public static string FindActorNameByDialogueEntry(DialogueEntry dialogueEntry)
        {
            var conversationData = ConversationData.FirstOrDefault(conversation =>
                conversation.conversationTitle.Equals(dialogueEntry.Conversation));

            return conversationData == null ? string.Empty : conversationData.actorName;
        }
    }

    [System.Serializable]
    public class ItemDefinitionAmount
    {
        public ItemDefinition ItemDefinition;
        public int Amount;
    }
    
    [System.Serializable]
    public class ConversationData
    {
        public string actorName;
        public string conversationTitle;
        public int priority;
        public Condition condition;
        /// <summary>
        /// Starts as an empty list. AreCustomConditionsFulfilled still tolerates a null list.
        /// </summary>
        public List<CustomCondition> CustomConditions = new List<CustomCondition>();
        public bool isOneTimeConversation;

        /// <summary>
        /// A logical AND over the custom conditions. A null or empty list yields true, and checking
        /// stops at the first failure, so later checks don't run.
        /// </summary>
        public bool AreCustomConditionsFulfilled()
        {
            if (CustomConditions != null)
            {
                foreach (var customCondition in CustomConditions)
                {
                    if (!customCondition.Check())
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }

    [System.Serializable]
    public class AreaTriggerConversation
    {
        [SerializeField] private AreaTriggerID areaTriggerID;
        [SerializeField] private List<ConversationData> conversationData;

        public AreaTriggerID AreaTriggerID => areaTriggerID;
        /// <summary>
        /// Only element 0 is used, so the serialized list needs at least one entry or the indexer
        /// throws.
        /// </summary>
        public ConversationData ConversationData => conversationData[0];

        public bool CanStartConversation()
        {
            // Custom conditions run first here, and the Dialogue System condition is evaluated
            // only if they all pass.
            return ConversationData.AreCustomConditionsFulfilled() && ConversationData.condition.IsTrue(null);
        }
    }

    /// <summary>
    /// All state is static and shared, and stays set from Init until Deinit.
    /// </summary>
    public static class DialogueWrapperViewController
    {
        private static PixelCrushers.DialogueSystem.Wrappers.StandardUIMenuPanel _menuPanel;

        private static NavigationGraph _buttonsGraph;
        private static DynamicNavigationGraph _dialogueGraph;

        private static AlvetroButton _selectedButton;
        private static CustomUIContinueButtonFastForward[] _continueButtons;
        
        /// <summary>
        /// Finds the UI objects, hands the dialogue UI to DialogueManager, hooks input and
        /// conversation events, and registers the continue action. The menu panel and continue
        /// buttons are searched including inactive objects, but the dialogue UI is not.
        /// </summary>
        public static void Init()
        {
            var dialogueUi = Object.FindObjectOfType<PixelCrushers.DialogueSystem.Wrappers.StandardDialogueUI>();
            _menuPanel = Object.FindObjectOfType<PixelCrushers.DialogueSystem.Wrappers.StandardUIMenuPanel>(true);
            _continueButtons = Object.FindObjectsOfType<CustomUIContinueButtonFastForward>(true);
            
            DialogueManager.UseDialogueUI(dialogueUi.gameObject);

            // HandleInput is attached to the Dialogue region, which OnConversationStarted pushes
            // and OnConversationEnded removes.
            Input.RegisterRegionHandler(Input.InputRegion.Dialogue,
                new InputRegionHandler { HandleInput = HandleInput });
            DialogueManager.instance.conversationStarted += OnConversationStarted;
            DialogueManager.instance.conversationEnded += OnConversationEnded;
            // Created once here and reused by every OnResponseShown to produce a new button graph.
            _dialogueGraph = new DynamicNavigationGraph(4, 6);

            InputDeviceManager.RegisterInputAction("Continue", Input.ControlScheme.Default.DialogueSkipButton);
            foreach (var c in _continueButtons)
            {
                c.Init();
            }

            if (_menuPanel != null)
            {
                // Without a menu panel no graph is ever built, and HandleInput's graph call is
                // skipped through the null-conditional.
                _menuPanel.onFullyVisible.AddVoidListener(OnResponseShown);
            }
        }

        /// <summary>
        /// Rebuilds the graph from the response buttons currently in the map, passes
        /// HighlightSelection as the selection callback, and selects node 0.
        /// </summary>
        private static void OnResponseShown()
        {
            _buttonsGraph = _dialogueGraph.GenerateGraph(_menuPanel.ButtonRectTransformMap.Keys.ToList(),
                HighlightSelection,
                defaultNodeID: 0);
            _buttonsGraph.SelectDefaultNode();
        }

        /// <summary>
        /// Clears hover on every response button, then hovers the index-th map entry and remembers
        /// it for HandleInput. The index is read against the same dictionary whose Keys built the
        /// graph.
        /// </summary>
        private static void HighlightSelection(int index)
        {
            foreach (var buttonTransform in _menuPanel.ButtonRectTransformMap.Values)
            {
                buttonTransform.AlvetroButton.OnMouseExit();
            }

            _menuPanel.ButtonRectTransformMap.ElementAt(index).Value.AlvetroButton.OnMouseOver();
            _selectedButton = _menuPanel.ButtonRectTransformMap.ElementAt(index).Value.AlvetroButton;
        }

        private static void OnConversationEnded(Transform t)
        {
            // Conversation start pushes the Dialogue region and conversation end removes it.
            Input.RemoveRegion(Input.InputRegion.Dialogue);
        }

        private static void OnConversationStarted(Transform t)
        {
            Input.PushRegion(Input.InputRegion.Dialogue);
        }

        public static void StopAllConversations()
        {
            DialogueManager.StopAllConversations();
        }
        
        /// <summary>
        /// The DialogueManager check covers the case where the manager is already gone. After this
        /// runs, Init must be called again before the controller works.
        /// </summary>
        public static void Deinit()
        {
            if (DialogueManager.instance != null)
            {
                DialogueManager.instance.conversationStarted -= OnConversationStarted;
                DialogueManager.instance.conversationEnded -= OnConversationEnded;
            }

            Input.RemoveRegion(Input.InputRegion.Dialogue);
            InputDeviceManager.UnregisterInputAction("Continue");
            if (_menuPanel != null)
            {
                _menuPanel.onFullyVisible.RemoveVoidListener(OnResponseShown);
            }

            _menuPanel = null;
            _buttonsGraph = null;
            _dialogueGraph = null;
            _selectedButton = null;
        }
        
        /// <summary>
        /// Navigation runs first, so a selection change made this frame is in _selectedButton
        /// before the choose action is checked.
        /// </summary>
        private static void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            _buttonsGraph?.HandleInput(actions);
            
            if (actions.UIDialogueChoose.WasPerformedThisFrame())
            {
                // A blocked button ignores the choose action. Clearing _selectedButton afterwards
                // means a repeated press does nothing until a button is highlighted again.
                if (_selectedButton != null && !_selectedButton.IsBlocked)
                {
                    _selectedButton.OnMouseDown();
                    _selectedButton.OnClick?.Invoke();
                    _selectedButton = null;
                }
            }
        }
    }

    [System.Serializable]
    public class ItemDialogueEntry
    {
        [SerializeField] private DialogueEntry dialogueEntry;
        [SerializeField] private List<ItemDefinitionAmount> items;

        public DialogueEntry DialogueEntry => dialogueEntry;
        public List<ItemDefinitionAmount> Items => items;
    }

    [System.Serializable]
    public class ItemReceiveOnDialogueEntry
    {
        [SerializeField] private ItemDefinitionAmount itemDefinitionAmount;
        [SerializeField] private DialogueEntry entry;
        public ItemDefinitionAmount ItemDefinitionAmount => itemDefinitionAmount;
        public DialogueEntry Entry => entry;
    }

    [System.Serializable]
    public class PoIsToRevealOnDialogueEntry
    {
        [SerializeField] public DialogueEntry entry;
        /// <summary>
        /// Holds the GUIDs of the points of interest revealed when the entry plays.
        /// </summary>
        [SerializeField, PointOfInterestDataReference] public List<GUID> pois = new();
    }

    [System.Serializable]
    public class RecipeToUnlockOnDialogueEntry
    {
        [SerializeField] public DialogueEntry entry;
        /// <summary>
        /// Holds the recipe identifiers unlocked when the entry plays.
        /// </summary>
        [SerializeField, RecipeInstanceReference] public List<string> recipes = new();
    }
}
