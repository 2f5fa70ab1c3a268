/*
 * Connects scene lootables to the loot popup. Init must run first: it maps every LootableView,
 * including inactive ones, by its transform, subscribes to LootableController events, finds the
 * popup and sets it up hidden. Each interaction refreshes the popup with the container's slots and
 * the player's storage, picks a title, opens it with the take-all, drop and consume handlers, and
 * plays a sound. Take-all refreshes the popup again and closes it once the container is no longer
 * active.
 */
using ALVETRO;
using MIVEREX.Items;
using MIVEREX.Localization;
using MIVEREX.Interactables;
using MIVEREX.Sound;
using MIVEREX.Time;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MIVEREX.Lootables
{
	public static class LootableViewController
	{
		private static LootablePopup popup;

		/// <summary>
		/// Keyed by transform, so Init fails with an exception if two LootableViews share one
		/// GameObject.
		/// </summary>
		private static readonly Dictionary<Transform, LootableView> activeLootableViews = new Dictionary<Transform, LootableView>(32);

		/// <summary>
		/// Shared buffer that turns slot states into items for the popup. Each fill clears it
		/// first, so its contents last only until the next refresh.
		/// </summary>
		private static readonly List<IReadOnlyItem> temporaryList = new List<IReadOnlyItem>(32);

		public static void Init()
		{
			LootableView[] allLootableContainers =
				Object.FindObjectsByType<LootableView>(
					FindObjectsInactive.Include,
					FindObjectsSortMode.None);

			activeLootableViews.Clear();
			foreach (LootableView container in allLootableContainers)
			{
				activeLootableViews.Add(container.transform, container);
			}

			LootableController.OnInteractionPerformed.AddListener(OnInteractionPerformed);
			LootableController.OnNewLootableContainerCreated.AddListener(OnNewLootableContainerCreated);

			popup = Object.FindFirstObjectByType<LootablePopup>();
			popup.Init(
				LootableController.Settings,
				()=>
				{
					// The two callbacks pause and resume game time, but only while
					// PauseTimeOnOpenView is set. If it is off, the popup never touches game time.
					if (BaseSettings<LootableBaseSettings, LootablesSettings>.Settings.PauseTimeOnOpenView) 
					{  
						GameTimeController.ResumeGame(); 
					} 
				},
				() =>
				{
					if (BaseSettings<LootableBaseSettings, LootablesSettings>.Settings.PauseTimeOnOpenView)
					{
						GameTimeController.PauseGame();
					}
				});
			popup.Close();
		}

		public static void ClosePopup()
		{
			if (popup.IsOpen)
			{
				popup.Close();
			}
		}

		/// <summary>
		/// With no storedItems given, the storage contents come from the latest interaction
		/// context, so this needs an earlier interaction.
		/// </summary>
		public static void RefreshLootPopup(LootableState state, IReadOnlyList<IReadOnlyItem> storedItems = null)
		{
			temporaryList.Clear();
			foreach (LootableSlotState item in state.ContainedItems)
			{
				temporaryList.Add(item);
			}

			if (storedItems == null)
			{
				storedItems = LootableController.LatestInteractionContext.storageContentsGetterFunction.Invoke();
			}
			popup.RefreshDisplayedItems(temporaryList, storedItems);
		}
		
		private static void OnNewLootableContainerCreated(Transform target, LootableState state)
		{
			// Nothing to do atm.
		}

		private static void OnInteractionPerformed(Transform target, LootableState state, IReadOnlyList<IReadOnlyItem> storedItems)
		{
			RefreshLootPopup(state, storedItems);

			string containerName = string.Empty;

			// The player body is checked first, so it keeps its own title even when its type is
			// Temporary. Other Temporary containers, such as dead bodies and traps, get an empty
			// title.
			if (state.IsPlayerBody)
			{
				containerName = LootableController.Settings.PlayerBodyTitleKey;
			}
			else if (state.Type != LootableType.Temporary)
			{
				containerName = LootableController.Settings.PersistentContainerTitle;
			}

			popup.Open(
				state,
				containerName,
				TakeAllItemsFromContainer,
				DropItemFromStorageSlot,
				ConsumeItemFromStorageSlot);

			SoundController.PlayOneTimeSound(SoundDatabase.LootForageSettings, target.position);
		}

		/// <summary>
		/// The popup refreshes from the returned state whether the take succeeded or not. The
		/// pickup sound also plays in both cases.
		/// </summary>
		private static void TakeAllItemsFromContainer()
		{
			(bool success, LootableState state) result = LootableController.TryTakeAllItemsFromLatestContainer();
			LootableState state = result.state;

			temporaryList.Clear();
			foreach (LootableSlotState slotState in state.ContainedItems)
			{
				temporaryList.Add(slotState);
			}
			popup.RefreshDisplayedItems(temporaryList, LootableController.LatestInteractionContext.storageContentsGetterFunction.Invoke());
			SoundController.PlayOneTimeSound(SoundDatabase.PickUpItemSettings, LootableController.LatestInteractionContext.target.position);

			// For example, once a container is emptied and becomes inactive, the popup closes on
			// its own.
			if (!LootableController.IsLootableActive(LootableController.LatestInteractionContext.target))
			{
				popup.Close();
			}
		}

		private static void DropItemFromStorageSlot(int index)
		{
			LootableController.DropItemFromStorageSlot(index);
		}

		private static void ConsumeItemFromStorageSlot(int index)
		{
			LootableController.ConsumeItemFromStorageSlot(index);
		}
	}
}
