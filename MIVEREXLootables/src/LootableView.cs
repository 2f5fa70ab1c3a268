/*
 * Defines the serializable records for saved container and slot state and respawn timing, the
 * kinds of lootable container, and the scene component that holds a container's fixed loot list
 * and loot pool. When the component wakes, it gives every listed item a new UID.
 */
using MIVEREX.Items;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Lootables
{
	/// <summary>
	/// One saved slot: the slot's position in the container, how many items it holds, and the item
	/// itself.
	/// </summary>
	[System.Serializable]
	public struct PersistentSlotState
	{
		public int Index;
		public int ItemCount;
		public Item Item;
	}

	/// <summary>
	/// Saved state of one container, keyed by its GUID, with flags for whether it was searched and
	/// activated and the list of its slot states.
	/// </summary>
	[System.Serializable]
	public struct PersistentStorageState
	{
		public ALVETRO.GUID ID;
		public bool Searched;
		public bool Activated;
		public List<PersistentSlotState> StorageState;
	}

	/// <summary>
	/// Time left before the container with this GUID respawns.
	/// </summary>
	[System.Serializable]
	public struct StorageRespawnInfo
	{
		public ALVETRO.GUID ID;
		public float TimeToRespawn;
	}

	public enum LootableType
	{
		Container = 0,
		SafeStorage = 1,
		Temporary = 2,
		// Rerolls its loot from the pool and refills after emptying.
		ResettableContainer = 3,
		// Names the callers use: a dead body and a full trap are neither saved nor titled.
		DeadBody = Temporary,
		Trap = Temporary,
	}

	public class LootableView : ALVETRO.Utility.GUIDComponent
	{
		[SerializeField] private bool isInitiallyActive = true;
		[SerializeField] private bool supportsStorage = true;
		[SerializeField] private string id;
		[SerializeField] private List<ItemStateStack> lootList;
		[SerializeField] private LootableItemsPool lootPool;
		[SerializeField] private LootableType type;

		public bool IsInitiallyActive => isInitiallyActive;
		public IReadOnlyList<ItemStateStack> LootList => lootList;
		public LootableItemsPool LootPool => lootPool;
		public bool SupportsStorage => supportsStorage;
		public string Reference => id;
		public LootableType Type => type;

		/// <summary>
		/// Each stack and its item are read out, the item gets a new UID, and both are written back
		/// at the same index. This gives scene-placed loot fresh UIDs on every load.
		/// </summary>
		private void Awake()
		{
			for (int i = 0; i < lootList.Count; i++)
			{
				ItemStateStack itemStack = lootList[i];
				Item item = itemStack.item;
				item.GenerateNewUID();
				itemStack.item = item;
				lootList[i] = itemStack;
			}
		}
	}
}
