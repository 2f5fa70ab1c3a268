/*
 * Defines serializable recipe data: the requirement and result entries, each an item definition
 * with a count (1 by default), plus per-recipe unlock data. ItemsController reads Instance, Tier
 * and UnlockCost for unlock tracking.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Items
{
	[System.Serializable]
	public class ItemRecipeRequirement
	{
		public ItemDefinition Item;
		public int Count = 1;
	}

	[System.Serializable]
	public class ItemRecipeResult
	{
		public ItemDefinition Item;
		public int Count = 1;
	}

	[System.Serializable]
	public class ItemRecipe
	{
		public static readonly int ADVANCEMENT_LEVEL_CRAFTING_TABLE = 1;

		public string DebugName;
		/// <summary>
		/// The key stored in unlocked-recipe sets and save data, and matched by the unlockrecipe
		/// command.
		/// </summary>
		public string Instance;
		public ItemRecipeCategory Category;
		public ItemRecipeResult Result;
		public List<ItemRecipeRequirement> Ingredients;
		/// <summary>
		/// Compared with the current tier and with the settings' FreeTier.
		/// </summary>
		public int Tier;
		/// <summary>
		/// Compared with the available experience by HasEnoughExpToUnlock.
		/// </summary>
		public int UnlockCost;
		public int AdvancementLevel;
		public bool HideInRecipeList;
	}
}
