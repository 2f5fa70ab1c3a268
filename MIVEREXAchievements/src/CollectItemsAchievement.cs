/*
 * Achievement that completes when, for every configured entry, the inventory reports at least that
 * entry's count of the item collected.
 */
using MIVEREX.Inventory;
using MIVEREX.Items;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Achievements
{
	[CreateAssetMenu(menuName = "Modules/Achievements/CollectItemsAchievement", fileName = "CollectItemsAchievement")]
	public class CollectItemsAchievement : AchievementBase
	{
		[Serializable]
		private struct ItemToCollectEntry
		{
			public ItemDefinition item;
			public int count;
		}

		[SerializeField]
		private List<ItemToCollectEntry> itemsToCollect = new List<ItemToCollectEntry>();
		public override void Init() { }
		public override void Deinit() { }

		public override bool CheckState()
		{
			// An empty list never completes, unlike the collect-all achievements, which pass when
			// there is nothing to check.
			if (itemsToCollect.Count == 0)
				return false;

			foreach (var entry in itemsToCollect)
			{
				// For example, an entry with count 3 passes at 3 or more collected, while 2 fails
				// the whole check.
				if (InventoryController.GetNumberOfItemsCollected(entry.item) < entry.count)
					return false;
			}

			return true;
		}
	}
}
