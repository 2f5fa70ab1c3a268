/*
 * Holds the serializable data for weighted loot rolls. A pool asset stores weights for how many
 * picks to make and, for each item, how many units are available and how many one pick yields.
 * Weights are rolled against 100.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Lootables
{
	/// <summary>
	/// A Weight of 30 gives its Count 30 of the 100 possible rolls.
	/// </summary>
	[System.Serializable]
	public class WeightedChance
	{
		public int Count;
		[Range(0, 100)]
		public int Weight;
	}

	[System.Serializable]
	public class ItemPoolElement
	{
		public Items.ItemDefinition ItemDefinition;
		public int CountInPool;
		public List<WeightedChance> WeightedCountChances;
	}

	[CreateAssetMenu(menuName = "Modules/Lootables/LootableItemsPool")]
	public class LootableItemsPool : ScriptableObject
	{
		[field: SerializeField]
		public List<WeightedChance> weightedCountChances;

		[field: ValidateInput("CheckWeights", "Item count weights must add up to 100!")] [field: SerializeField]
		private List<ItemPoolElement> itemPool;

		public IReadOnlyList<WeightedChance> WeightedCountChances => weightedCountChances;
		public List<ItemPoolElement> ItemPool => itemPool;

		/// <summary>
		/// Used for editor validation through ValidateInput. It fails when any element's count
		/// weights don't sum to exactly 100; the pick-count weights aren't checked here.
		/// </summary>
		private bool CheckWeights(List<ItemPoolElement> pool)
		{
			foreach (var item in pool)
			{
				var checkResult = 0;
				foreach (var child in item.WeightedCountChances)
				{
					checkResult += child.Weight;
				}

				if (checkResult != 100)
				{
					return false;
				}
			}

			return true;
		}
	}
}
