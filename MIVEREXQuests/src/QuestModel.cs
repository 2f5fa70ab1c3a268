/*
 * Tracks each quest's runtime progress and defines ScriptableObject triggers that turn game events
 * into progress amounts. Each trigger subscribes to a controller event in OnInit, filters for its
 * configured target, and raises OnTriggered with an amount. OnDeinit removes those subscriptions,
 * and Deinit also clears every OnTriggered listener first. Several triggers also listen to
 * QuestController.OnNewObjectivesCreated and re-check the current game state, so a condition
 * already met before the objective appeared still counts. QuestState keeps progress and goal
 * arrays in parallel, indexed by objective, and compares them element by element.
 */
using System.Collections.Generic;
using System.Linq;
using MIVEREX.AreaTriggers;
using MIVEREX.Crafting;
using MIVEREX.Destroyables;
using MIVEREX.DialogueSystemWrapper;
using MIVEREX.DeliveryPoints;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Journal;
using ALVETRO;
using NaughtyAttributes;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace MIVEREX.Quests
{
    using Debug = UnityEngine.Debug;
	[System.Serializable]
	public class QuestState
	{
		public string QuestID;
		public int VisibleObjectiveSetIndex;

		/// <summary>
		/// CurrentObjectivesProgress[i] pairs with CurrentObjectivesGoal[i]. The completion checks
		/// walk the goal array's length, so the progress array must be at least as long.
		/// </summary>
		public int[] CurrentObjectivesProgress;
		public int[] CurrentObjectivesGoal;
		
		public PixelCrushers.DialogueSystem.QuestState State;
		public bool HasNewObjective;
		/// <summary>
		/// Lower-case alias for the State field; the constructor assigns through it.
		/// </summary>
		public PixelCrushers.DialogueSystem.QuestState state { get => State; set => State = value; }
		
		/// <summary>
		/// Defaults to true only for deserialized instances, since the constructor always
		/// overwrites it.
		/// </summary>
		public bool IsOnTheBoard = true;

		/// <summary>
		/// Stores the passed arrays by reference, so a caller that keeps and mutates them changes
		/// this state too. A fresh quest starts on objective set 0 and is flagged as having a new
		/// objective.
		/// </summary>
		public QuestState(string questID, 
		                  int[] currentObjectivesProgress, int[] currentObjectivesGoal, 
		                  PixelCrushers.DialogueSystem.QuestState state, bool isOnTheBoard)
		{
			QuestID = questID;
			VisibleObjectiveSetIndex = 0;
			CurrentObjectivesProgress = currentObjectivesProgress;
			CurrentObjectivesGoal = currentObjectivesGoal;
			this.state = state;
			IsOnTheBoard = isOnTheBoard;
			HasNewObjective = true;
			Debug.Log($"[QUESTS] QuestID: {QuestID}, VisibleObjectiveSetIndex: {VisibleObjectiveSetIndex}, " +
			          $"CurrentObjectivesProgress: {string.Join(",", CurrentObjectivesProgress)}, " +
			          $"CurrentObjectivesGoal: {string.Join(",", CurrentObjectivesGoal)}");
		}

		/// <summary>
		/// The arrays are copied with ToArray, so progress written to the clone never reaches the
		/// original. The constructor resets VisibleObjectiveSetIndex to 0 and HasNewObjective to
		/// true, so the initializer restores the source's values afterwards.
		/// </summary>
		public QuestState Clone() => new QuestState(new string(QuestID.ToCharArray()), CurrentObjectivesProgress.ToArray(), CurrentObjectivesGoal.ToArray(), state, IsOnTheBoard)
		{
			VisibleObjectiveSetIndex = VisibleObjectiveSetIndex,
			HasNewObjective = HasNewObjective
		};

		/// <summary>
		/// Returns false at the first objective whose progress is below its goal, and true when
		/// every one meets or exceeds it. For example, progress {2,5} against goals {3,5} fails at
		/// index 0. An empty goal array returns true.
		/// </summary>
		public bool AreCurrentObjectivesCompleted()
		{
			for (int i = 0; i < CurrentObjectivesGoal.Length; i++)
			{
				if (CurrentObjectivesProgress[i] < CurrentObjectivesGoal[i])
				{
					Debug.Log($"[QUESTS] {QuestID} Objective {i} not completed. " +
					          $"Progress: {CurrentObjectivesProgress[i]}, " +
					          $"Goal: {CurrentObjectivesGoal[i]}");
					return false;
				}
			}
			Debug.Log($"[QUESTS] All objectives completed.");
			return true;
		}
		
		/// <summary>
		/// There is no bounds check, so an index outside the arrays throws.
		/// </summary>
		public bool IsObjectiveCompleted(int index)
		{
			return CurrentObjectivesProgress[index] >= CurrentObjectivesGoal[index];
		}
		
		/// <summary>
		/// Replaces the whole objective set by reference and raises HasNewObjective so the new set
		/// is marked as unseen.
		/// </summary>
		public void SetNewObjectives(int visibleObjectivesSet, int[] currentObjectivesProgress, int[] currentObjectivesGoal)
		{
			VisibleObjectiveSetIndex = visibleObjectivesSet;
			CurrentObjectivesProgress = currentObjectivesProgress;
			CurrentObjectivesGoal = currentObjectivesGoal;
			HasNewObjective = true;
			Debug.Log($"[QUESTS] New objectives set. VisibleObjectiveSetIndex: {VisibleObjectiveSetIndex}, " +
			          $"CurrentObjectivesProgress: {string.Join(",", CurrentObjectivesProgress)}, " +
			          $"CurrentObjectivesGoal: {string.Join(",", CurrentObjectivesGoal)}");
		}
	}
    
	/// <summary>
	/// Raises 1 each time the area whose ID matches questAreaID is triggered.
	/// </summary>
	[CreateAssetMenu(fileName = "AreaEnterQuestTrigger", menuName = "ScriptableObjects/AreaEnterQuestTrigger", order = 1)]
	public class AreaEnterQuestTrigger : QuestTrigger
	{
		[SerializeField] private AreaTriggerID questAreaID;

		public AreaTriggerID QuestAreaID => questAreaID;
		
		protected override void OnInit()
		{
			AreaTriggerController.OnAreaTriggered.AddListener(Execute);
			Debug.Log($"[QUESTS] The Quest {QuestAreaID} has Initialized.");
		}

		/// <summary>
		/// Receives every area trigger in the game; only the configured ID passes.
		/// </summary>
		private void Execute(AreaTriggerID areaTriggerID)
		{
			Debug.Log($"[QUESTS] Execute called with AreaTriggerID: {areaTriggerID}.");
			if (areaTriggerID == questAreaID)
			{
				OnTriggered?.Invoke(1);
				Debug.Log($"[QUESTS] Quest Triggered.");
			}
		}

		protected override void OnDeinit()
		{
			AreaTriggerController.OnAreaTriggered.RemoveListener(Execute);
			Debug.Log($"[QUESTS] The Quest {QuestAreaID} has Deinitialized.");
		}
	}
	
	[CreateAssetMenu(fileName = "ConversationEventQuestTrigger", menuName = "ScriptableObjects/ConversationEventQuestTrigger", order = 1)]
	public class ConversationEventQuestTrigger : QuestTrigger
	{
		[SerializeField] private MIVEREX.DialogueSystemWrapper.DialogueEntry dialogueEntry;
		
		/// <summary>
		/// The conversation event source found at init. When none is found, this trigger never
		/// subscribes and never fires.
		/// </summary>
		DialogueSystemEvents _dialogueSystemEvents;
		public MIVEREX.DialogueSystemWrapper.DialogueEntry DialogueEntry => dialogueEntry;

		protected override void OnInit()
		{			
			// Takes the first enabled DialogueSystemEvents component among the loaded objects that
			// Unity's FindObjectsOfType returns.
			_dialogueSystemEvents = Object.FindObjectsOfType<DialogueSystemEvents>().FirstOrDefault(x => x.enabled);
			if (_dialogueSystemEvents != null)
			{
				_dialogueSystemEvents.conversationEvents.onConversationLine.AddListener(Execute);
			}
		}
		
		protected override void OnDeinit()
		{
			if (_dialogueSystemEvents != null)
			{
				_dialogueSystemEvents.conversationEvents.onConversationLine.RemoveListener(Execute);
			}
		}

		private void Execute(Subtitle subtitle)
		{
			// Lines with no active conversation record are ignored, because the title comparison
			// below reads from that record.
			if (subtitle.activeConversationRecord == null)
			{
				return;
			}

			// Both the entry ID and the conversation title must match, so the same entry ID in a
			// different conversation does not count.
			if (subtitle.dialogueEntry.id == dialogueEntry.EntryID && subtitle.activeConversationRecord.conversationTitle == dialogueEntry.Conversation)
			{
				OnTriggered?.Invoke(1);
				Debug.Log($"[QUESTS] Quest dialogue event triggered!");
			}
		}
	}
	
	/// <summary>
	/// Raises 1 once the main delivery point and every additional point report completed.
	/// </summary>
	[CreateAssetMenu(menuName = "ScriptableObjects/DeliveryPointCompletedQuestTrigger", fileName = "DeliveryPointCompletedQuestTrigger", order = 1)]
	public class DeliveryPointCompletedQuestTrigger : QuestTrigger
	{
		[SerializeField, DeliveryPointIDReference] private string deliveryPointId;
		[SerializeField, DeliveryPointIDReference] private List<string> additionalPointIDs;

		/// <summary>
		/// Guards OnInit and OnDeinit so that listeners are added once and removed only if they
		/// were added.
		/// </summary>
		private bool initialized = false;

		/// <summary>
		/// Clears only the flag, so the next OnInit subscribes and activates the main point again.
		/// </summary>
		protected override void OnReset()
		{
			initialized = false;
		}

		protected override void OnInit()
		{
			if (!initialized)
			{
				DeliveryPointsController.OnDeliveryPointCompleted.AddListener(Execute);
				// Only the main deliveryPointId is activated here; additional IDs are only checked
				// for completion.
				DeliveryPointsController.ActivateDeliveryPoint(deliveryPointId);
				QuestController.OnNewObjectivesCreated.AddVoidListener(OnNewQuestObjectivesCreated);

				initialized = true;
			}
		}

		/// <summary>
		/// A completion of any listed point runs the full check; completions of other points are
		/// ignored.
		/// </summary>
		private void Execute(Transform transform, DeliveryPointState deliveryPointState)
		{
			foreach (string id in EnumerateAllIDs())
			{
				if (deliveryPointState.DeliveryPointID == id)
				{
					TriggerIfAllComplete();
					break;
				}
			}
		}

		private void OnNewQuestObjectivesCreated()
		{
			TriggerIfAllComplete();
		}
		
		/// <summary>
		/// Fires only when every ID reports completed. For example, if the main point is done but
		/// one of two additional points is pending, it returns without firing. It can fire again on
		/// later matching completions or new objectives.
		/// </summary>
		private void TriggerIfAllComplete()
		{
			foreach (string id in EnumerateAllIDs())
			{
				if (!DeliveryPointsController.IsCompleted(id))
				{
					return; // At least one is not completed, so do not trigger
				}
			}

			OnTriggered?.Invoke(1);
			Debug.Log($"[DELIVERY POINTS COMPLETED] :: Triggered :: {string.Join(", ", EnumerateAllIDs())} all completed.");
		}

		/// <summary>
		/// Yields the main ID first, then each additional ID in list order.
		/// </summary>
		private IEnumerable<string> EnumerateAllIDs()
		{
			yield return deliveryPointId;
			foreach (string id in additionalPointIDs)
			{
				yield return id;
			}
		}

		protected override void OnDeinit()
		{
			if (initialized)
			{
				DeliveryPointsController.OnDeliveryPointCompleted.RemoveListener(Execute);
				QuestController.OnNewObjectivesCreated.RemoveVoidListener(OnNewQuestObjectivesCreated);

				initialized = false;
			}
		}

		/// <summary>
		/// Lists the ID of every delivery point in the database.
		/// </summary>
		private IReadOnlyList<string> GetAllIds() => DeliveryPointDatabase.DeliveryPointsData
			.Select(x => x.DeliveryPointID).ToList();
	}

	/// <summary>
	/// Raises 1 for each destroyed object whose DestroyableType matches.
	/// </summary>
	[CreateAssetMenu(fileName = "DestroyableItemDestroyedQuestTrigger", menuName = "ScriptableObjects/DestroyableItemDestroyedQuestTrigger", order = 1)]
	public class DestroyableItemDestroyedQuestTrigger : QuestTrigger
	{
		[SerializeField] private DestroyableType destroyableType;

		protected override void OnInit()
		{
			DestroyablesController.OnObjectDestroyed.AddListener(OnDestroyableDestroyed);
		}

		private void OnDestroyableDestroyed(Transform destroyedTransform, DestroyableState state)
		{
			if (state.Type == destroyableType)
			{
				OnTriggered?.Invoke(1);
			}
		}

		protected override void OnDeinit()
		{
			DestroyablesController.OnObjectDestroyed.RemoveListener(OnDestroyableDestroyed);
		}
	}
	
	/// <summary>
	/// Raises 1 per successful craft of the configured item. When new objectives appear, it reports
	/// the whole inventory count instead.
	/// </summary>
	[CreateAssetMenu(menuName = "ScriptableObjects/CraftedItemQuestTrigger", fileName = "ItemCraftedTrigger", order = 1)]
	public class ItemCraftedQuestTrigger : QuestTrigger
	{
		[SerializeField] private ItemDefinition itemDefinition;	
		
		public ItemDefinition ItemDefinition => itemDefinition;

		protected override void OnInit()
		{
			Debug.Log($"[QUESTS] The Quest Crafted Item {ItemDefinition} has Initialized.");
			CraftingController.OnCraftingSucceeded.AddListener(Execute);
			QuestController.OnNewObjectivesCreated.AddVoidListener(OnNewQuestObjectivesCreated);
		}

		private void Execute(CraftingResult result)
		{
			Debug.Log($"[QUESTS] Execute called with Crafted Item: {result.Recipe.Result.Item}.");
			if (itemDefinition.Equals(result.Recipe.Result.Item))
			{
				OnTriggered?.Invoke(1);
				Debug.Log($"[QUESTS] Quest Triggered with Crafted Item: {result.Recipe.Result.Item}.");
			}
		}
		
		private void OnNewQuestObjectivesCreated()
		{
			// Counts items already held. For example, holding 3 raises 3, and holding none raises
			// nothing.
			int itemCount = InventoryController.GetTotalItemCount(itemDefinition);
			if (itemCount > 0)
			{
				OnTriggered?.Invoke(itemCount);
			}
		}

		protected override void OnDeinit()
		{
			CraftingController.OnCraftingSucceeded.RemoveListener(Execute);
			QuestController.OnNewObjectivesCreated.RemoveVoidListener(OnNewQuestObjectivesCreated);
			Debug.Log($"[QUESTS] The Quest Crafted Item {ItemDefinition} has Deinitialized.");
		}
	}

	/// <summary>
	/// Reports the inventory count of the configured item as a retract-and-replace pair of amounts.
	/// </summary>
	[CreateAssetMenu(menuName = "ScriptableObjects/LootableItemCollectedQuestTrigger", fileName = "ItemCollectedTrigger", order = 1)]
	public class ItemLootedQuestTrigger : QuestTrigger
	{
		[SerializeField] private ItemDefinition itemDefinition;
		public ItemDefinition ItemDefinition => itemDefinition;

		/// <summary>
		/// The count last reported, kept so that the next Check can retract it.
		/// </summary>
		private int _lastItemAmount = 0;

		protected override void OnInit()
		{
			Debug.Log($"[QUESTS] The Quest {ItemDefinition} has Initialized.");
			// Zeroed so the first Check does not subtract a count left over from an earlier run.
			_lastItemAmount = 0;
			InventoryController.OnInventoryStateChanged.AddVoidListener(Execute);
			QuestController.OnNewObjectivesCreated.AddVoidListener(OnNewQuestObjectivesCreated);
			// The first Check runs one frame after Init rather than immediately.
			CoroutineUtility.InvokeAfterDelayInFrames(Check, 1);
		}

		private void Execute()
		{
			Check();
		}

		private void OnNewQuestObjectivesCreated()
		{
			Check();
		}
		
		/// <summary>
		/// Sends minus the previous count, then the current count, so a listener that sums amounts
		/// ends at the current count. For example, with a previous count of 2 and 5 now held, it
		/// sends -2 then +5. If the count drops from 5 to 1, it sends -5 then +1.
		/// </summary>
		private void Check()
		{
			int itemCount = InventoryController.GetTotalItemCount(itemDefinition);
			OnTriggered?.Invoke(-_lastItemAmount);
			OnTriggered?.Invoke(itemCount);
			_lastItemAmount = itemCount;
		}

		protected override void OnDeinit()
		{
			InventoryController.OnInventoryStateChanged.RemoveVoidListener(Execute);
			QuestController.OnNewObjectivesCreated.RemoveVoidListener(OnNewQuestObjectivesCreated);
			Debug.Log($"[QUESTS] The Quest {ItemDefinition} has Deinitialized.");
		}
	}
	
	/// <summary>
	/// Raises 1 when a journal item of the configured type and ID is added, or when new objectives
	/// appear and that item is already held.
	/// </summary>
	[CreateAssetMenu(menuName = "ScriptableObjects/JournalItemCollectedQuestTrigger", fileName = "ItemCollectedTrigger", order = 1)]
	public class JournalItemCollectedTrigger : QuestTrigger
	{
		[SerializeField] private JournalItemType journalItemType;
		/// <summary>
		/// The inspector dropdown lists only the IDs of the selected journal item type.
		/// </summary>
		[SerializeField, Dropdown(nameof(GetAllJournalItemIds))] private string journalItemID;

		public JournalItemType JournalItemType => journalItemType;
		public string JournalItemID => journalItemID;

		protected override void OnInit()
		{
			JournalController.JournalItemAdded.AddListener(Execute);
			QuestController.OnNewObjectivesCreated.AddVoidListener(OnNewQuestObjectivesCreated);
			Debug.Log($"[QUESTS] The Journal Item {JournalItemID} of type {JournalItemType} has Initialized.");
		}

		private void Execute(JournalItemType addedJournalItemType, string addedJournalItemID)
		{
			Debug.Log($"[QUESTS] Execute called with JournalItemType: {addedJournalItemType} and JournalItemID: {addedJournalItemID}.");
			if (addedJournalItemType == journalItemType && addedJournalItemID == journalItemID)
			{
				OnTriggered?.Invoke(1);
				Debug.Log($"[QUESTS] Journal Item Collected Triggered.");
			}
		}

		protected override void OnDeinit()
		{
			JournalController.JournalItemAdded.RemoveListener(Execute);
			QuestController.OnNewObjectivesCreated.RemoveVoidListener(OnNewQuestObjectivesCreated);
			Debug.Log($"[QUESTS] The Journal Item {JournalItemID} of type {JournalItemType} was Deinitialized.");
		}
		
		private void OnNewQuestObjectivesCreated()
		{
			if (JournalController.CheckIfHasJournalItem(journalItemType, journalItemID))
			{
				OnTriggered?.Invoke(1);
			}
		}

		private IReadOnlyList<string> GetAllJournalItemIds() => JournalDatabase.GetIdsByType(journalItemType);
	}

	/// <summary>
	/// Public Init, Deinit and Reset wrap the protected hooks that each trigger implements.
	/// </summary>
	public abstract class QuestTrigger : ScriptableObject
	{
		/// <summary>
		/// Carries the progress amount to whoever subscribes. Each asset instance has its own
		/// event.
		/// </summary>
		public readonly ALVETRO.Event<int> OnTriggered = new(false);

		protected abstract void OnInit();
		protected abstract void OnDeinit();

		public void Init()
		{
			OnInit();
		}

		/// <summary>
		/// Clears all OnTriggered listeners before unsubscribing, so anything using this asset
		/// after the next Init must subscribe again.
		/// </summary>
		public void Deinit()
		{
			OnTriggered?.Clear();
			OnDeinit();
		}
		
		public void Reset()
		{
			OnReset();
		}
		
		/// <summary>
		/// A no-op by default; only the delivery point trigger overrides it here.
		/// </summary>
		protected virtual void OnReset() {}
	}

	/// <summary>
	/// Never raises OnTriggered.
	/// </summary>
	[CreateAssetMenu(menuName = "ScriptableObjects/QuestTriggerNOP", fileName = "QuestTriggerNOP")]
	public class QuestTriggerNOP : QuestTrigger
	{
		protected override void OnInit()
		{
			
		}

		protected override void OnDeinit()
		{
			
		}
	}

	/// <summary>
	/// Raises 1 when the recipe producing the configured item is unlocked, or when new objectives
	/// appear and it is already unlocked.
	/// </summary>
	[CreateAssetMenu(menuName = "ScriptableObjects/RecipeUnlockedQuestTrigger", fileName = "RecipeUnlockedTrigger", order = 1)]
	public class RecipeUnlockedQuestTrigger : QuestTrigger
	{
		[SerializeField] private ItemDefinition itemDefinition;	
		
		public ItemDefinition ItemDefinition => itemDefinition;

		protected override void OnInit()
		{
			Debug.Log($"[QUESTS] The Quest Recipe {ItemDefinition} has been Unlocked.");
			ItemsController.OnRecipeUnlocked.AddListener(Execute);
			QuestController.OnNewObjectivesCreated.AddVoidListener(OnNewQuestObjectivesCreated);
		}

		private void Execute(ItemRecipe recipe)
		{
			Debug.Log($"[QUESTS] Execute called with Unlocked Recipe: {recipe.Result.Item}.");
			if (itemDefinition.Equals(recipe.Result.Item))
			{
				OnTriggered?.Invoke(1);
				Debug.Log($"[QUESTS] Quest Triggered with Unlocked Recipe: {recipe.Result.Item}.");
			}
		}
		
		private void OnNewQuestObjectivesCreated()
		{
			// Uses the first recipe whose result is this item. If none exists, nothing fires.
			ItemRecipe recipe = ItemDatabase.RecipesDatabase.ItemRecipes.FirstOrDefault(recipe => recipe.Result.Item == itemDefinition);
			if (recipe == null)
			{
				return;
			}
			
			if (ItemsController.HasUnlockedRecipe(recipe))
			{
				OnTriggered?.Invoke(1);
			}
		}

		protected override void OnDeinit()
		{
			ItemsController.OnRecipeUnlocked.RemoveListener(Execute);
			QuestController.OnNewObjectivesCreated.RemoveVoidListener(OnNewQuestObjectivesCreated);
			Debug.Log($"[QUESTS] The Unlocking of Recipe {ItemDefinition} has Ended.");
		}
	}
}
