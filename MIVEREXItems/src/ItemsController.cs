/*
 * Holds the player's item progression in static state: the current crafting tier, the Instance
 * strings of unlocked recipes and the set of discovered item definitions. Events fire when these
 * change. Preinit registers a save module whose callback copies the live sets into one reused
 * ItemsSaveData. Init stores the settings, refreshes the recipes database and restores state from
 * save data, and Deinit resets the state and drops all event listeners. Restore bonuses, available
 * experience and the building-item test come from delegates passed to SetDependencyInterface.
 * Those delegates must be set before the helpers that call them run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using ALVETRO.DevTools.CommandLine;
using MIVEREX.Items.Ingredients;
using MIVEREX.Items.Meals;
using MIVEREX.SaveLoading;
using UnityEngine;

namespace MIVEREX.Items
{
	/// <summary>
	/// Serialized snapshot of the progression. Recipes are stored by their Instance string and
	/// items by definition.
	/// </summary>
	[Serializable]
	public class ItemsSaveData : ISaveData
	{
		public int CurrentTier = 0;
		public List<string> UnlockedRecipes = new List<string>(32);
		public List<ItemDefinition> DiscoveredItems = new List<ItemDefinition>(32);
	}

	public static class ItemsController
	{
		public readonly static Event<ItemRecipe> OnRecipeUnlocked = new Event<ItemRecipe>(false);
		public readonly static Event<ItemDefinition> OnItemDiscovered = new Event<ItemDefinition>(false);
		public readonly static Event<int, int> OnTierChanged = new Event<int, int>(false);

		/// <summary>
		/// Holds callbacks supplied by another module. FindImpactedBonusValue receives the item
		/// type, the bonus kind and a base amount, and returns the adjusted amount.
		/// </summary>
		public struct DependencyInterface
		{
			public Func<ItemType, ItemBonusType, float, float> FindImpactedBonusValue;
			public Func<int> GetAvailableExpAmount;
			public Func<ItemDefinition, bool> IsBuildingItem;
		}

		private static ItemsSettings _settings;
		/// <summary>
		/// Created once and never replaced. Init adds saved items to it without clearing it first,
		/// so Deinit must run between sessions.
		/// </summary>
		private readonly static HashSet<ItemDefinition> _discoveredItems = new HashSet<ItemDefinition>(16);
		private static DependencyInterface _dependencyInterface;
		/// <summary>
		/// Stays null until Init runs, so unlock queries and saving need Init first.
		/// </summary>
		private static HashSet<string> _unlockedRecipes;
		private static int _currentTier = 0;
		private static int _maxTierAvailable;
		/// <summary>
		/// Refilled and returned by every save rather than allocated anew.
		/// </summary>
		private readonly static ItemsSaveData _saveData = new ItemsSaveData();


		public static ItemsSettings Settings => _settings;
		public static int CurrentTier => _currentTier;
		public static int MaxTier => ItemDatabase.RecipesDatabase.MaxTier;

		public static void Preinit()
		{
			SaveLoadingController.RegisterModule(typeof(ItemsController), new SaveLoadingModule()
			{
				SaveDataType = typeof(ItemsSaveData),
				PerformSave = () =>
				{
					// Copies the live state into the reused snapshot. Clearing the lists first
					// stops entries from piling up across saves.
					_saveData.CurrentTier = _currentTier;
					_saveData.UnlockedRecipes.Clear();
					_saveData.UnlockedRecipes.AddRange(_unlockedRecipes);
					_saveData.DiscoveredItems.Clear();
					_saveData.DiscoveredItems.AddRange(_discoveredItems);
					return _saveData;
				},
			});
		}

		public static void Init(ItemsSettings settings, ItemsSaveData saveData)
		{
			_settings = settings;

			// Refreshes before sizing the set so that ItemRecipes reflects the current asset.
			ItemDatabase.RecipesDatabase.Refresh();
			_unlockedRecipes = new HashSet<string>(ItemDatabase.RecipesDatabase.ItemRecipes.Count());

			// With no save data the tier keeps its current value, which is 0 at startup or after
			// Deinit.
			if (saveData != null)
			{
				_currentTier = saveData.CurrentTier;

				foreach (string unlockedRecipe in saveData.UnlockedRecipes)
				{
					_unlockedRecipes.Add(unlockedRecipe);
				}

				foreach (ItemDefinition discoveredItem in saveData.DiscoveredItems)
				{
					_discoveredItems.Add(discoveredItem);
				}
			}
		}

		public static void SetDependencyInterface(DependencyInterface dependencyInterface)
		{
			_dependencyInterface = dependencyInterface;
		}

		/// <summary>
		/// Leaves _settings and the dependency delegates untouched. It removes every event
		/// subscriber, so listeners must subscribe again after the next Init.
		/// </summary>
		public static void Deinit()
		{
			_currentTier = 0;
			_discoveredItems.Clear();
			_unlockedRecipes.Clear();
			OnItemDiscovered.Clear();
			OnRecipeUnlocked.Clear();
			OnTierChanged.Clear();
		}

		public static bool IsConsumable(ItemDefinition itemDefinition)
		{
			return itemDefinition.ItemType == ItemType.Ingredient || itemDefinition.ItemType == ItemType.Meal;
		}

		public static bool IsBuildingItem(ItemDefinition itemDefinition)
		{
			return _dependencyInterface.IsBuildingItem(itemDefinition);
		}

		public static void IncreaseCurrentTier()
		{
			SetCurrentTier(_currentTier + 1);
		}

		/// <summary>
		/// No range check is done, and OnTierChanged fires even when the tier does not change. For
		/// example, IncreaseCurrentTier at tier 2 raises (2, 3).
		/// </summary>
		public static void SetCurrentTier(int tier)
		{
			int previousTier = _currentTier;
			_currentTier = tier;

			OnTierChanged.Invoke(previousTier, _currentTier);
		}

		public static void UnlockRecipe(ItemRecipe itemRecipe)
		{
			// Adding a duplicate to the HashSet does nothing, but OnRecipeUnlocked still fires on
			// every call.
			_unlockedRecipes.Add(itemRecipe.Instance);
			OnRecipeUnlocked.Invoke(itemRecipe);
		}

		[Command("unlockrecipe", "Unlocks recipe with given name, do not use white spaces.")]
		public static void UnlockRecipeCommand(string name)
		{
			foreach (ItemRecipe recipe in ItemDatabase.RecipesDatabase.ItemRecipes)
			{
				// Strips spaces from the recipe Instance and compares without regard to case.
				// "Stone Axe" therefore matches "stoneaxe". When nothing matches, the command does
				// nothing.
				if (string.Equals(recipe.Instance.Replace(" ", string.Empty), name, System.StringComparison.OrdinalIgnoreCase))
				{
					UnlockRecipe(recipe);
					return;
				}
			}
		}

		public static bool HasUnlockedRecipe(ItemRecipe itemRecipe)
		{
			// Recipes at or below FreeTier count as unlocked even if they are not in the set. With
			// FreeTier 0, every tier-0 recipe is available from the start.
			if (itemRecipe.Tier <= _settings.FreeTier)
			{
				return true;
			}
			return _unlockedRecipes.Contains(itemRecipe.Instance);
		}

		public static int GetAvailableExpAmount()
		{
			return _dependencyInterface.GetAvailableExpAmount();
		}

		public static bool HasEnoughTierToUnlock(ItemRecipe itemRecipe)
		{
			return _currentTier >= itemRecipe.Tier;
		}

		public static bool HasEnoughExpToUnlock(ItemRecipe itemRecipe)
		{
			// Experience comes from the dependency delegate and is compared with the recipe's
			// UnlockCost.
			return GetAvailableExpAmount() >= itemRecipe.UnlockCost;
		}

		/// <summary>
		/// Outputs are zeroed first, so any item type other than Ingredient or Meal, or a missing
		/// settings entry, returns false with all four values at 0.
		/// </summary>
		public static bool FindConsumableBaseRestores(ItemDefinition itemDefinition, out float outRestoredBaseHealth, out float outRestoredBaseEnergy, out float outRestoredBaseTemperature, out float outRestoredBaseHunger)
		{
			bool hasFoundBaseRestores = false;

			outRestoredBaseHealth = 0f;
			outRestoredBaseEnergy = 0f;
			outRestoredBaseTemperature = 0f;
			outRestoredBaseHunger = 0f;

			switch (itemDefinition.ItemType)
			{
				case ItemType.Ingredient:
					IngredientSettings ingredientSettings = IngredientDatabase.GetIngredientSettings(itemDefinition);
					if (ingredientSettings != null)
					{
						hasFoundBaseRestores = true;
						outRestoredBaseHealth = ingredientSettings.RestoredHP;
						outRestoredBaseEnergy = ingredientSettings.RestoredEnergy;
						outRestoredBaseTemperature = ingredientSettings.RestoredTemperature;
						outRestoredBaseHunger = ingredientSettings.RestoredHunger;
					}
					break;
				case ItemType.Meal:
					MealSettings mealSettings = MealDatabase.GetMealSettings(itemDefinition);
					if (mealSettings != null)
					{
						hasFoundBaseRestores = true;
						outRestoredBaseHealth = mealSettings.RestoredHP;
						outRestoredBaseEnergy = mealSettings.RestoredEnergy;
						// Meals fill the temperature slot from RestoredPercentageTemperature,
						// while ingredients use RestoredTemperature.
						outRestoredBaseTemperature = mealSettings.RestoredPercentageTemperature;
						outRestoredBaseHunger = mealSettings.RestoredHunger;
					}
					break;
			}

			return hasFoundBaseRestores;
		}

		public static bool FindConsumableRestores(ItemDefinition itemDefinition, out float outRestoredHealth, out float outRestoredEnergy, out float outRestoredTemperature, out float outRestoredHunger)
		{
			outRestoredHealth = 0f;
			outRestoredEnergy = 0f;
			outRestoredTemperature = 0f;
			outRestoredHunger = 0f;

			if (FindConsumableBaseRestores(itemDefinition, out float baseHealth, out float baseEnergy, out float baseTemperature, out float baseHunger))
			{
				// Each base amount is passed through the external bonus delegate separately,
				// tagged with its ItemBonusType.
				outRestoredHealth = _dependencyInterface.FindImpactedBonusValue(itemDefinition.ItemType, ItemBonusType.Health, baseHealth);
				outRestoredEnergy = _dependencyInterface.FindImpactedBonusValue(itemDefinition.ItemType, ItemBonusType.Energy, baseEnergy);
				outRestoredHunger = _dependencyInterface.FindImpactedBonusValue(itemDefinition.ItemType, ItemBonusType.Hunger, baseHunger);
				outRestoredTemperature = _dependencyInterface.FindImpactedBonusValue(itemDefinition.ItemType, ItemBonusType.Temperature, baseTemperature);
				return true;
			}

			return false;
		}

		public static bool IsItemDiscovered(ItemDefinition itemDefinition)
		{
			ItemSettings itemSettings = ItemDatabase.GetItemSettings(itemDefinition);
			// Items that are not discoverable always count as discovered. Only discoverable items
			// consult the set.
			if (!itemSettings.IsDiscoverable)
			{
				return true;
			}
			return _discoveredItems.Contains(itemDefinition);
		}

		public static void SetItemDiscovered(ItemDefinition itemDefinition, bool isDiscovered)
		{
			// OnItemDiscovered fires only on a real first discovery. Removing an item raises no
			// event.
			if (isDiscovered && !_discoveredItems.Contains(itemDefinition))
			{
				_discoveredItems.Add(itemDefinition);
				OnItemDiscovered.Invoke(itemDefinition);
			}
			else if (!isDiscovered && _discoveredItems.Contains(itemDefinition))
			{
				_discoveredItems.Remove(itemDefinition);
			}
		}
	}
}
