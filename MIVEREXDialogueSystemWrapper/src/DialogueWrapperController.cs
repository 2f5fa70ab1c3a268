/*
 * Connects the Pixel Crushers Dialogue System to the game's NPC interactions, inventory, points of
 * interest, recipes, area triggers and save system. Preinit registers a save module whose callback
 * snapshots met characters, started one-time conversations, every Lua dialogue variable and the
 * active characters. Init reads that module's data back, restores it, registers the NPC
 * interaction handlers, builds a state for each qualifying character view and subscribes to
 * conversation events. An NPC interaction or an area trigger then picks a conversation, records it
 * if it is one-time and starts it. Each ended line re-checks response conditions and applies the
 * items, PoIs and recipes attached to the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using MIVEREX.AreaTriggers;
using MIVEREX.Core;
using MIVEREX.Inventory;
using MIVEREX.Interactables;
using MIVEREX.Items;
using MIVEREX.LocalizationSystem;
using MIVEREX.Player;
using MIVEREX.Regions;
using MIVEREX.SaveLoading;
using MIVEREX.Time;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;

namespace MIVEREX.DialogueSystemWrapper
{
    using Debug = UnityEngine.Debug;
    public static class DialogueWrapperController
    {
        /// <summary>
        /// Tags each saved Lua variable so Init knows whether to parse its stored string back as a
        /// bool, a float or a plain string.
        /// </summary>
        public enum DialogueVariableType
        {
            Boolean,
            Number,
            String
        }

        /// <summary>
        /// Holds state for each registered NPC, keyed by its transform. Entries are added alongside
        /// AddInteractable and removed alongside RemoveInteractable. The interaction handlers below
        /// read it with the indexer, which throws KeyNotFoundException for a transform that is not
        /// present.
        /// </summary>
        private static readonly Dictionary<Transform, DialogueCharacterState> dialogueCharacterByTransform = new();

        /// <summary>
        /// Raised with the title recorded at the most recent line end, not a title taken from the
        /// ended conversation itself.
        /// </summary>
        public static readonly Event<string> OnConversationEnded = new(false);
        /// <summary>
        /// Raised right after a conversation is started from an NPC interaction. It is not raised
        /// for area-trigger or forced starts.
        /// </summary>
        public static readonly Event<Transform, DialogueCharacterState> OnTalkedWithCharacter = new(false);

        private static Transform player;
        private static DialogueSystemEvents _dialogueSystemEvents;

        /// <summary>
        /// These four buffers are cleared at the start of each check, so results from an earlier
        /// dialogue line never carry over. A capacity of 16 is only the starting size.
        /// </summary>
        private static readonly List<ItemDefinitionAmount> itemsToRemove = new(16);
        private static readonly List<ItemReceiveOnDialogueEntry> itemsToAddList = new(16);
        private static readonly List<PoIsToRevealOnDialogueEntry> poisToRevealList = new(16);
        private static readonly List<RecipeToUnlockOnDialogueEntry> recipesToUnlockList = new(16);

        private static DialogueSystemWrapperSettingsBase.DialogueSystemWrapperSettings _settings;

        public static DialogueSystemEvents DialogueSystemEvents => _dialogueSystemEvents;

        /// <summary>
        /// Titles are added before StartConversation is called, so a one-time conversation counts
        /// as finished even if the player leaves it early. The set is passed to the lookups that
        /// choose NPC and area conversations.
        /// </summary>
        private static HashSet<string> _finishedOneTimeDialogues = new();
        /// <summary>
        /// Stores names exactly as given. The default string comparer is case-sensitive, so names
        /// differing only in case are separate entries.
        /// </summary>
        private static HashSet<string> charactersMet = new();

        /// <summary>
        /// Reused across saves: PerformSave overwrites its fields and returns this same object.
        /// Init replaces it with whatever the save system loaded.
        /// </summary>
        private static DialogueSaveData _saveData = new();

        public static void Preinit()
        {
            // PerformSave is only a callback at this point; it runs when the save system saves,
            // reading whatever state exists at that moment.
            var moduleData = new SaveLoadingModule
            {
                PerformSave = () =>
                {
                    _saveData.CharactersMet = charactersMet.ToArray();
                    _saveData.FinishedOneTimeDialogues = _finishedOneTimeDialogues.ToArray();

                    // Initialize dialogue variables save data
                    var allDialogueVariables = DialogueLua.GetAllVariables();
                    var dialogueVariableNames = new List<string>(); // variable's name
                    var dialogueVariableValues = new List<string>(); // variable's value as string
                    var dialogueVariableTypes = new List<DialogueVariableType>(); // Variable's types
                    
                    // The three lists stay aligned by index, and Init relies on that to rebuild
                    // each variable. For example, a numeric variable is stored as its string form
                    // with type Number, and Init later turns it back into a number with
                    // float.Parse.
                    foreach (var variableName in allDialogueVariables)
                    {
                        var value = DialogueLua.GetVariable(variableName);
                        dialogueVariableNames.Add(variableName);
                        dialogueVariableValues.Add(value.asString);
                        
                        // Bool is tested first and number second. Any other value, whether a Lua
                        // string or something else, is tagged String and restored as raw text.
                        if (value.isBool)
                        {
                            dialogueVariableTypes.Add(DialogueVariableType.Boolean);
                        }
                        else if (value.isNumber)
                        {
                            dialogueVariableTypes.Add(DialogueVariableType.Number);
                        }
                        else
                        {
                            dialogueVariableTypes.Add(DialogueVariableType.String);
                        }
                    }

                    _saveData.DialogueVariableNames = dialogueVariableNames.ToArray();
                    _saveData.DialogueVariableValues = dialogueVariableValues.ToArray();
                    _saveData.DialogueVariableTypes = dialogueVariableTypes.ToArray();

                    // Only dictionary entries whose GameObject is active at save time are kept,
                    // and each is stored by actor name. A character removed through
                    // DeactivateCharacter is no longer in the dictionary, so it is never saved as
                    // active. Init matches these names against each view's Actor.
                    _saveData.ActiveCharacters = dialogueCharacterByTransform // save only the active ones
                        .Where(kvp => kvp.Key.gameObject.activeInHierarchy)
                        .Select(kvp => kvp.Value.ActorName)
                        .ToArray();
                    
                    return _saveData;
                },
                SaveDataType = typeof(DialogueSaveData),
            };

            // Keyed by this class's type; Init passes the same type to fetch the saved data.
            SaveLoadingController.RegisterModule(typeof(DialogueWrapperController), moduleData);
        }

        public static DialogueSystemWrapperSettingsBase.DialogueSystemWrapperSettings Settings => _settings;

        /// <summary>
        /// Counts conversations that were started as one-time, whether or not they were played to
        /// the end.
        /// </summary>
        public static int FinishedDialoguesCount => _finishedOneTimeDialogues.Count;

        /// <summary>
        /// ResetDatabase runs before the saved variables are restored. Lua values written later in
        /// this method are therefore applied on top of the database defaults and are not wiped by
        /// the reset.
        /// </summary>
        public static void Init(DialogueSystemWrapperSettingsBase.DialogueSystemWrapperSettings settings)
        {
            _settings = settings;
            DialogueManager.ResetDatabase();

            // Every NPC interaction is instant, never over time, and supplies an empty context
            // string.
            InteractionHandlerInitData initData = new InteractionHandlerInitData
            {
                interactionDistanceHandler = GetInteractionDistance,
                interactionStartHandler = StartInteractionWithObject,
                interactionPerformHandler = PerformInteractionWithObject,
                interactionEndHandler = EndInteractionWithObject,
                isOverTimeInteraction = _ => false,
                getInteractionName = GetInteractionName,
                getInteractionContext = _ => string.Empty,
            };
            
            // Every character receives the same interaction range from settings.
            var characterDialogueInteractionRange = settings.CharacterDialogueRange;
            InteractablesController.RegisterInteractionHandler(InteractableType.NPC, initData);

            // Find all DialogueCharacterViews and check their GameObject activeInHierarchy to determine if they should be loaded
            var allCharacterViews = UnityEngine.Object.FindObjectsOfType<DialogueCharacterView>();
            
            // With save data, a view is registered only when its actor name was saved as active
            // and its GameObject is active now. Without save data, being active now is enough. If
            // the loaded data is not a DialogueSaveData, the cast yields null and no character is
            // registered.
            if (SaveLoadingController.TryDeserializeAndGetModuleSaveData(typeof(DialogueWrapperController), out ISaveData moduleSaveData))
            {
                // Load dialogue character views based on saved data
                _saveData = moduleSaveData as DialogueSaveData;
                if (_saveData != null)
                {
                    _finishedOneTimeDialogues = new HashSet<string>(_saveData.FinishedOneTimeDialogues);
                    charactersMet = new HashSet<string>(_saveData.CharactersMet ?? Array.Empty<string>());
                    // Restore dialogue variables
                    for (var i = 0; i < _saveData.DialogueVariableNames.Length; i++)
                    {
                        var variableName = _saveData.DialogueVariableNames[i];
                        var variableValue = _saveData.DialogueVariableValues[i];
                        switch (_saveData.DialogueVariableTypes[i])
                        {
                            case DialogueVariableType.Boolean:
                                DialogueLua.SetVariable(variableName, bool.Parse(variableValue));
                                break;
                            case DialogueVariableType.Number:
                                DialogueLua.SetVariable(variableName, float.Parse(variableValue));
                                break;
                            case DialogueVariableType.String:
                            // An unrecognised type tag falls through to String, so its value is
                            // restored as the raw saved text.
                            default:
                                DialogueLua.SetVariable(variableName, variableValue);
                                break;
                        }
                    }

                    // A null saved list becomes an empty set, and then every view takes the
                    // skipped branch.
                    var savedActiveCharacters = _saveData.ActiveCharacters == null
                        ? new HashSet<string>()
                        : new HashSet<string>(_saveData.ActiveCharacters);

                    foreach (var view in allCharacterViews)
                    {
                        // Only activate characters that were active when saved
                        if (savedActiveCharacters.Contains(view.Actor) && view.gameObject.activeInHierarchy)
                        {
                            var characterDialogueState = CreateCharacterDialogueState(view, characterDialogueInteractionRange);
                            
                            // Dictionary.Add throws if this transform is already present; Deinit
                            // clears the dictionary so that a later Init starts empty.
                            dialogueCharacterByTransform.Add(view.transform, characterDialogueState);
                            InteractablesController.AddInteractable(view.transform, InteractableType.NPC, InteractionType.Instant);
                            Debug.Log($"[DIALOGUE] Activated character {view.Actor} based on saved data.");
                        }
                        else
                        {
                            Debug.Log($"[DIALOGUE] Skipped character {view.Actor} as it was not active during save.");
                        }
                    }
                }
            }
            else
            {
                // No save data - load based on GameObject activeInHierarchy
                foreach (var view in allCharacterViews)
                {
                    if (view.gameObject.activeInHierarchy)
                    {
                        var characterDialogueState = CreateCharacterDialogueState(view, characterDialogueInteractionRange);
                        
                        dialogueCharacterByTransform.Add(view.transform, characterDialogueState);
                        InteractablesController.AddInteractable(view.transform, InteractableType.NPC, InteractionType.Instant);
                        Debug.Log($"[DIALOGUE] Activated character {view.Actor} with active GameObject.");
                    }
                    else
                    {
                        Debug.Log($"[DIALOGUE] Skipped deactivated character {view.Actor} with inactive GameObject.");
                    }
                }
            }

            // Takes the first enabled DialogueSystemEvents in the scene. If there is none, no
            // conversation listeners are attached, so line-end effects, pausing, damage toggling
            // and OnConversationEnded never run.
            _dialogueSystemEvents = UnityEngine.Object.FindObjectsOfType<DialogueSystemEvents>()
                .FirstOrDefault(x => x.enabled);

            if (_dialogueSystemEvents != null)
            {
                _dialogueSystemEvents.conversationEvents
                    .onConversationLineEnd
                    .AddListener(OnNewDialogueEntry);
                
                // Both this lambda and the end lambda read settings from Init's parameter rather
                // than _settings. Pausing at start and resuming at end are gated by the same flag,
                // so they stay paired. Damage is switched off for the whole conversation
                // regardless of that flag.
                _dialogueSystemEvents.conversationEvents
                    .onConversationStart
                    .AddListener((_) =>
                    {
                        if (settings.PauseTimeOnOpenView)
                        {
                            GameTimeController.PauseGame();
                        }
                        
                        PlayerController.CanTakeDamage = false;
                    });
            
                _dialogueSystemEvents.conversationEvents
                    .onConversationEnd
                    .AddListener(OnConversationEnd);
                
                _dialogueSystemEvents.conversationEvents
                    .onConversationEnd
                    .AddListener((_) =>
                    {
                        if (settings.PauseTimeOnOpenView)
                        {
                            GameTimeController.ResumeGame();
                        }
                        
                        PlayerController.CanTakeDamage = true;
                    });
            }

            AreaTriggerController.OnAreaTriggered.AddListener(OnAreaTriggerEntered);
        }

        /// <summary>
        /// Succeeds only for a character that is currently registered; for a missing or already
        /// inactive character it only logs a warning. The GameObject itself is left untouched.
        /// </summary>
        public static void DeactivateCharacter(string actorName)
        {
            var characterTransform = GetCharacterTransformByName(actorName);
            if (characterTransform != null && dialogueCharacterByTransform.ContainsKey(characterTransform))
            {
                InteractablesController.RemoveInteractable(characterTransform);
                dialogueCharacterByTransform.Remove(characterTransform);
                Debug.Log($"[DIALOGUE] Character {actorName} has been deactivated and removed from interactables.");
            }
            else
            {
                Debug.LogWarning($"[DIALOGUE] Character {actorName} not found for deactivation.");
            }
        }

        /// <summary>
        /// Succeeds only when the character is found and not already registered, so one logged
        /// warning covers both "not found" and "already active". The state is built with the range
        /// from the stored settings.
        /// </summary>
        public static void ActivateCharacter(string actorName)
        {
            var characterTransform = GetCharacterTransformByName(actorName);
            if (characterTransform != null && !dialogueCharacterByTransform.ContainsKey(characterTransform))
            {
                var characterView = characterTransform.GetComponent<DialogueCharacterView>();
                var characterDialogueState = CreateCharacterDialogueState(characterView, _settings.CharacterDialogueRange);
                dialogueCharacterByTransform[characterTransform] = characterDialogueState;
                InteractablesController.AddInteractable(characterTransform, InteractableType.NPC, InteractionType.Instant);
                Debug.Log($"[DIALOGUE] Character {actorName} has been activated and added to interactables.");
            }
            else
            {
                Debug.LogWarning($"[DIALOGUE] Character {actorName} not found for activation.");
            }
        }

        /// <summary>
        /// Matches actor names case-insensitively. Registered characters are searched first. After
        /// that comes a scene search, and FindObjectsOfType returns only active objects by default,
        /// so a character whose GameObject is inactive is not found. When several views share a
        /// name, the first one found is returned.
        /// </summary>
        private static Transform GetCharacterTransformByName(string actorName)
        {
            // First check in dialogueCharacterByTransform dictionary
            foreach (var kvp in dialogueCharacterByTransform)
            {
                if (kvp.Value.ActorName.Equals(actorName, StringComparison.OrdinalIgnoreCase))
                {
                    return kvp.Key;
                }
            }
            
            // If not found, try to find the character view directly in scene
            var allCharacterViews = UnityEngine.Object.FindObjectsOfType<DialogueCharacterView>();
            foreach (var view in allCharacterViews)
            {
                if (view.Actor.Equals(actorName, StringComparison.OrdinalIgnoreCase))
                {
                    return view.transform;
                }
            }
            
            return null;
        }

        /// <summary>
        /// If no line ended during this conversation, the title passed on is left over from an
        /// earlier one, or null if none has ended yet.
        /// </summary>
        private static void OnConversationEnd(Transform t)
        {
            OnConversationEnded.Invoke(_currentConversationTitle);
        }

        private static string _currentConversationTitle;

        /// <summary>
        /// Response conditions are checked before this entry's items are removed. The enabled state
        /// of the next responses therefore reflects the inventory as it was before that removal.
        /// </summary>
        private static void OnNewDialogueEntry(Subtitle subtitle)
        {
            _currentConversationTitle = subtitle.activeConversationRecord?.conversationTitle;
            
            CheckResponsesConditions();

            CheckItemsToRemoveForResponse(subtitle);
            
            CheckItemsToAddOnDialogueEntry(subtitle);
            
            CheckPoIsToRevealOnDialogueEntry(subtitle);
            
            CheckRecipesToUnlockOnDialogueEntry(subtitle);
        }

        /// <summary>
        /// Each entry becomes a fresh Item at its maximum durability. Whatever does not fit in
        /// storage is dropped at the player, one drop call per unit. For example, an amount of 5
        /// with room for 3 leaves amountFailedToAdd at 2, which means two TryDropItem calls with
        /// the same Item instance.
        /// </summary>
        private static void CheckItemsToAddOnDialogueEntry(Subtitle subtitle)
        {
            itemsToAddList.Clear();
            
            Conversation conversation = DialogueManager.masterDatabase.GetConversation(subtitle.dialogueEntry.conversationID);
            
            DialogueWrapperDatabase.GetItemsToAddOnDialogueEntry(DialogueManager.currentConversationState.subtitle.dialogueEntry, conversation, itemsToAddList);
            
            // amountFailedToAdd is set anew by each add, so only the current item's leftovers are
            // dropped.
            int amountFailedToAdd = 0;
            foreach (ItemReceiveOnDialogueEntry itemToAddOnDialogueEntryData in itemsToAddList)
            {
                ItemSettings itemSettings = ItemDatabase.GetItemSettings(itemToAddOnDialogueEntryData.ItemDefinitionAmount.ItemDefinition);
                Item item = new Item(itemToAddOnDialogueEntryData.ItemDefinitionAmount.ItemDefinition, itemSettings.MaxDurability);
                
                InventoryController.TryAddItemsToStorage(item, out amountFailedToAdd,
                    itemToAddOnDialogueEntryData.ItemDefinitionAmount.Amount);
            
                for (int i = 0; i < amountFailedToAdd; i++)
                {
                    DroppedItemsController.TryDropItem(PlayerController.PlayerTransform, item,
                        1f, false, DroppedItemSource.None, new GUID());
                }
            }
        }
        
        /// <summary>
        /// Sets every listed PoI to Revealed through the controller's update callback; a PoI that
        /// is already revealed just stays revealed.
        /// </summary>
        private static void CheckPoIsToRevealOnDialogueEntry(Subtitle subtitle)
        {
            poisToRevealList.Clear();
            
            Conversation conversation = DialogueManager.masterDatabase.GetConversation(subtitle.dialogueEntry.conversationID);
            
            DialogueWrapperDatabase.GetPoisToRevealOnDialogueEntry(DialogueManager.currentConversationState.subtitle.dialogueEntry, conversation, poisToRevealList);
            
            foreach (PoIsToRevealOnDialogueEntry poIsToRevealOnDialogueEntry in poisToRevealList)
            {
                foreach (var poiID in poIsToRevealOnDialogueEntry.pois)
                {
                    PointOfInterestController.UpdatePointOfInterestState(poiID, (pointOfInterestState) =>
                    {
                        pointOfInterestState.visibility = PointOfInterestVisibility.Revealed;
                    });
                }
            }
        }
        
        /// <summary>
        /// Resolves each recipe reference to its database recipe and unlocks it.
        /// </summary>
        private static void CheckRecipesToUnlockOnDialogueEntry(Subtitle subtitle)
        {
            recipesToUnlockList.Clear();
            
            Conversation conversation = DialogueManager.masterDatabase.GetConversation(subtitle.dialogueEntry.conversationID);
            
            DialogueWrapperDatabase.GetRecipesToUnlockOnDialogueEntry(DialogueManager.currentConversationState.subtitle.dialogueEntry, conversation, recipesToUnlockList);
            
            foreach (var recipeToUnlockOnDialogueEntry in recipesToUnlockList)
            {
                foreach (var recipe in recipeToUnlockOnDialogueEntry.recipes)
                {
                    ItemsController.UnlockRecipe(ItemDatabase.RecipesDatabase.GetItemRecipeByInstance(recipe));
                }
            }
        }

        /// <summary>
        /// The result of TryRemoveItem is not checked, so every listed removal is attempted even if
        /// an earlier one could not be completed.
        /// </summary>
        private static void CheckItemsToRemoveForResponse(Subtitle subtitle)
        {
            itemsToRemove.Clear();
            
            Conversation conversation = DialogueManager.masterDatabase.GetConversation(subtitle.dialogueEntry.conversationID);
            
            DialogueWrapperDatabase.CheckItemsToRemove(DialogueManager.currentConversationState.subtitle.dialogueEntry, conversation, itemsToRemove);
            
            foreach (ItemDefinitionAmount itemDefinitionAmount in itemsToRemove)
            {
                InventoryController.TryRemoveItem(itemDefinitionAmount.ItemDefinition, itemDefinitionAmount.Amount);
            }
        }

        /// <summary>
        /// Checks each player response that can follow the current line. A response is disabled as
        /// soon as one of its conditions fails. This code never sets a response back to enabled.
        /// </summary>
        private static void CheckResponsesConditions()
        {
            foreach (var response in DialogueManager.currentConversationState.pcResponses)
            {
                Conversation conversation = DialogueManager.masterDatabase.GetConversation(response.destinationEntry.conversationID);
                
                List<ItemDialogueEntry> conditions = DialogueWrapperDatabase.GetConditionForDialogueEntry(response.destinationEntry, conversation);
                
                if (conditions == null)
                {
                    // A response with no conditions keeps its current enabled state.
                    continue;
                }
                
                // For example, with conditions A needing 2 wood and B needing 1 key, holding 3
                // wood and no keys passes A and fails B, so the response is disabled and the loop
                // stops.
                foreach (ItemDialogueEntry condition in conditions)
                {
                    if (!CheckCondition(condition))
                    {
                        response.enabled = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Every required item must be present in at least its amount. A condition with no items
        /// passes.
        /// </summary>
        private static bool CheckCondition(ItemDialogueEntry condition)
        {
            foreach (var requiredItem in condition.Items)
            {
                if (InventoryController.GetItemCountInStorage(requiredItem.ItemDefinition) < requiredItem.Amount)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Position and names are copied from the view when the state is created. Range comes from
        /// the caller, which passes the settings value.
        /// </summary>
        private static DialogueCharacterState CreateCharacterDialogueState(DialogueCharacterView view, float characterDialogueInteractionRange)
        {
            var characterDialogueState = new DialogueCharacterState
            {
                CharacterPosition = view.transform.position,
                ActorName = view.Actor,
                ActorDisplayName = view.DisplayName,
                InteractionRange = characterDialogueInteractionRange,
                InteractionName = view.InteractionName
            };
            return characterDialogueState;
        }

        /// <summary>
        /// Falls back to "TALK" when the view set no interaction name, whether it is null or empty.
        /// </summary>
        private static string GetInteractionName(Transform target)
        {
            var dialogueCharacter = dialogueCharacterByTransform[target];
            if (!string.IsNullOrEmpty(dialogueCharacter.InteractionName))
            {
                return dialogueCharacter.InteractionName;
            }

            else
            {
                return "TALK";
            }
        }

        /// <summary>
        /// Does nothing at interaction end; conversation lifetime is tracked through the Dialogue
        /// System events instead.
        /// </summary>
        private static void EndInteractionWithObject(Transform transform)
        {
        }

        /// <summary>
        /// The database picks the actor's conversation using the finished set. Item2 marks that
        /// choice as one-time, and it is recorded before the conversation starts. The interaction
        /// always reports success, and OnTalkedWithCharacter fires after StartConversation is
        /// called.
        /// </summary>
        private static InteractionResult PerformInteractionWithObject(InteractionContext interactionContext)
        {
            InteractionResult interactionResult = new InteractionResult();
            var dialogueCharacter = dialogueCharacterByTransform[interactionContext.target];
            (string, bool) conversationName = DialogueWrapperDatabase.GetBestConversationName(dialogueCharacter.ActorName, _finishedOneTimeDialogues);

            if (conversationName.Item2)
            {
                _finishedOneTimeDialogues.Add(conversationName.Item1);
            }
            
            DialogueManager.StartConversation(conversationName.Item1, interactionContext.target);
            interactionResult.succeded = true;
            
            OnTalkedWithCharacter.Invoke(interactionContext.target, dialogueCharacter);
            
            return interactionResult;
        }
        
        /// <summary>
        /// Starts the conversation only when its Lua condition (evaluated without an interactor)
        /// and its custom conditions both hold. Otherwise nothing happens.
        /// </summary>
        public static void ForceStartConversation(ConversationData data)
        {
            if (data.condition.IsTrue(null) && data.AreCustomConditionsFulfilled())
            {
                // Recorded as NPC and area starts do, so a one-time conversation is not offered again.
                if (data.isOneTimeConversation)
                {
                    _finishedOneTimeDialogues.Add(data.conversationTitle);
                }

                DialogueManager.StartConversation(data.conversationTitle, null);
            }
        }

        /// <summary>
        /// Reports success with the character's stored range; the indexer throws if the target is
        /// not registered.
        /// </summary>
        private static InteractionResult StartInteractionWithObject(InteractionContext interactionContext)
        {
            return new InteractionResult
            {
                succeded = true,
                interactableType = InteractableType.NPC,
                interactionRange = dialogueCharacterByTransform[interactionContext.target].InteractionRange,
            };
        }
        
        
        private static float GetInteractionDistance(Transform targetTransform)
        {
            return dialogueCharacterByTransform[targetTransform].InteractionRange;
        }
        
        /// <summary>
        /// A null result means this trigger has no conversation to start.
        /// </summary>
        private static void OnAreaTriggerEntered(AreaTriggerID areaTriggerID)
        {
            AreaTriggerConversation conversation = DialogueWrapperDatabase.GetAreaTriggerConversationById(areaTriggerID, _finishedOneTimeDialogues);
            if (conversation == null)
            {
                return;
            }
            
            if (conversation.ConversationData.isOneTimeConversation)
            {
                _finishedOneTimeDialogues.Add(conversation.ConversationData.conversationTitle);
            }
            
            DialogueManager.StartConversation(conversation.ConversationData.conversationTitle);
        }

        /// <summary>
        /// Clears the shared collections and the character event, then detaches the area-trigger
        /// and line-end listeners.
        /// </summary>
        public static void Deinit()
        {
            dialogueCharacterByTransform.Clear();
            _finishedOneTimeDialogues.Clear();
            charactersMet.Clear();
            OnTalkedWithCharacter.Clear();
            
            AreaTriggerController.OnAreaTriggered.RemoveListener(OnAreaTriggerEntered);
            _dialogueSystemEvents.conversationEvents
                .onConversationLineEnd
                .RemoveListener(OnNewDialogueEntry);
        }

        /// <summary>
        /// success is true only the first time an exact name is added; a repeat call leaves the set
        /// unchanged and logs nothing.
        /// </summary>
        public static void AddCharacterMet(string actorName, out bool success)
        {
            success = charactersMet.Add(actorName);
            if (success)
            {
                Debug.Log($"[DIALOGUE] New character met: {actorName}");
            }
        }
    }
}
