/*
 * Runs crafting through static shared state. Init stores the settings, binds the free-crafting
 * flag to the debug options and initializes a CraftingPopup, and SetDependencyInterface supplies
 * the delegates that report item counts and energy and receive each craft. The availability checks
 * query those delegates. CraftRecipe builds a CraftingResult, passes it to the dependency callback
 * and then raises OnCraftingSucceeded. Init and SetDependencyInterface must both run before any
 * check or craft, because the settings and delegates are used without null checks. The _isFree
 * flag is shared by the debug option and the craftfree command; it skips the checks and clears the
 * costs.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

using MIVEREX.Localization;
using MIVEREX.SaveLoading;
using MIVEREX.Items;
using MIVEREX.Crafting;
using ALVETRO.DevTools.CommandLine;
using ALVETRO;

namespace MIVEREX.Crafting
{
    public static class CraftingController 
    {
        /// <summary>
        /// Callbacks into the code that owns inventory and energy. This controller never stores
        /// items or energy itself; it only asks through these delegates.
        /// </summary>
        public struct DependencyInterface
        {
            public Func<ItemDefinition, int> GetAvailableItemsCount;
            public Func<float> GetAvailableEnergyAmount;
            public Action<CraftingResult> OnItemCrafted;
        }

        private static CraftingSettings _settings;
        public static CraftingSettings Settings => _settings;

        private static DependencyInterface _dependencyInterface;

        private static bool _isFree = false;

        public static readonly Event<CraftingResult> OnCraftingSucceeded = new Event<CraftingResult>(false);

        public static void Init(CraftingSettings craftingSettings)
        {
            _settings = craftingSettings;

            CraftingDebugOptions.Init(() => _isFree, value => _isFree = value);

            // Takes the first CraftingPopup found, including inactive ones, with no sorting
            // applied. At least one must exist, or indexing [0] throws.
            CraftingPopup popup = UnityEngine.Object.FindObjectsByType<CraftingPopup>(FindObjectsInactive.Include, FindObjectsSortMode.None)[0];
            popup.Init();
        }

        public static void Deinit()
        {
            // Drops every event subscriber and removes the debug category. The settings, the
            // dependencies and the free flag keep their values.
            OnCraftingSucceeded.Clear();
            CraftingDebugOptions.Deinit();
        }

        public static void SetDependencyInterface(DependencyInterface dependencyInterface)
        {
            _dependencyInterface = dependencyInterface;
        }

        // Getters ---------------------------------------------------------------------------------
        public static int GetAvailableItemsCount(ItemRecipe recipe, int itemRequirementIndex)
        {
            // itemRequirementIndex must be a valid index into recipe.Ingredients. The count comes
            // from the host's delegate for that ingredient's item.
            return _dependencyInterface.GetAvailableItemsCount(recipe.Ingredients[itemRequirementIndex].Item);
        }

        public static bool HasEnoughResourcesToCraft(ItemRecipe recipe)
        {
            if (_isFree) { return true; }

            // The first mask holds a bit per satisfied ingredient, the second a bit per
            // ingredient. Since satisfied bits are a subset of all bits, ">=" is
            // true only when every ingredient is satisfied. For three ingredients with the second
            // one short, 0b101 (5) is less than 0b111 (7).
            int availableItemsBitmask = GetSatisfiedIngredientsBitmask(recipe);
            // A recipe with no ingredients gives 0 for both masks, so it counts as having enough
            // resources.
            int requiredItemsBitmask = GetAllIngredientsBitmask(recipe);
            return availableItemsBitmask >= requiredItemsBitmask;
        }

        public static bool HasEnoughEnergyToCraft(ItemRecipe recipe)
        {
            if (_isFree) { return true; }

            // Uses the one cost from settings, not a per-recipe value: with 4.5 energy and a cost
            // of 5, this returns false.
            return _dependencyInterface.GetAvailableEnergyAmount() >= _settings.EnergyCost;
        }

        public static bool CanCraftRecipe(ItemRecipe recipe)
        {
            return HasEnoughResourcesToCraft(recipe) && HasEnoughEnergyToCraft(recipe);
        }

        // Crafting ---------------------------------------------------------------------------------
        public static void CraftRecipe(ItemRecipe recipe, CraftingSource source)
        {
            // Does not call CanCraftRecipe itself, so callers must decide whether the craft is
            // allowed before calling.
            CraftingResult result = new CraftingResult
            {
                Recipe = recipe,
                ItemCost = recipe.Ingredients,
                EnergyCost = _settings.EnergyCost,
                Source = source
            };

            if (_isFree)
            {
                result.ItemCost = null;
                result.EnergyCost = 0;
            }

            // The dependency callback runs before the event subscribers, so subscribers are
            // notified only after that callback returns.
            _dependencyInterface.OnItemCrafted(result);
            OnCraftingSucceeded.Invoke(result);
        }
        
        
        // Debug ---------------------------------------------------------------------------------
        [Command("craftfree")]
        public static string ToggleIsFree()
        {
            // Flips the same flag that the IsFree debug option reads and writes, so the command
            // and the option always agree.
            _isFree = !_isFree;

            if (!_isFree)
            {
                return "Crafting is no longer free.";
            }
            else
            {
                return "Crafting is now free.";
            }
        }

        private static int GetSatisfiedIngredientsBitmask(ItemRecipe recipe)
        {
            int bitmask = 0;
            for (int i = 0; i < recipe.Ingredients.Count; i++)
            {
                // Bit i is set when the held count meets the required count. Needing 3 and holding
                // 3 sets it; holding 2 leaves it clear.
                if (GetAvailableItemsCount(recipe, i) >= recipe.Ingredients[i].Count)
                {
                    bitmask |= (1 << i);
                }
            }
            return bitmask;
        }

        private static int GetAllIngredientsBitmask(ItemRecipe recipe)
        {
            // Sets one bit per ingredient, giving 2^n - 1 for n ingredients; for example, three
            // ingredients give 0b111 (7).
            int bitmask = 0;
            for (int i = 0; i < recipe.Ingredients.Count; i++)
            {
                bitmask |= (1 << i);
            }
            return bitmask;
        }
    }
}
