/*
 * Indexes a serialized list of item recipes by category, by tier and by instance string, and
 * records the highest tier among recipes shown in the recipe list. Refresh builds every index from
 * scratch out of itemRecipes, so it must run before any lookup or before RecipeInstances and
 * MaxTier are read, and again after the list changes. Lookups that miss return an empty list or
 * null instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Items
{
    using Debug = UnityEngine.Debug;
    [CreateAssetMenu(menuName = "Modules/Items/Recipes/Database")]
    public class RecipesDatabase : ScriptableObject
    {
        /// <summary>
        /// Source list filled in the inspector; every index below is derived from it only when
        /// Refresh runs.
        /// </summary>
        [SerializeField] private List<ItemRecipe> itemRecipes = null;
        
        private Dictionary<ItemRecipeCategory, List<ItemRecipe>> _itemRecipesByCategory;
        private Dictionary<int, List<ItemRecipe>> _itemRecipesByTier;
        private Dictionary<string, ItemRecipe> _itemRecipeByInstance;
        /// <summary>
        /// Each non-empty instance string once, in first-seen order, even when several recipes
        /// share it.
        /// </summary>
        private List<string> _recipeInstances;
        private int _maxTier;

        public IReadOnlyList<ItemRecipe> ItemRecipes => itemRecipes;
        public IReadOnlyList<string> RecipeInstances => _recipeInstances;
        public int MaxTier => _maxTier;

        public IReadOnlyList<ItemRecipe> GetItemRecipesByCategory(ItemRecipeCategory category)
        {
            // A miss returns a new empty list on each call, so callers never receive null.
            if (!_itemRecipesByCategory.ContainsKey(category))
                return Enumerable.Empty<ItemRecipe>().ToList();
            
            return _itemRecipesByCategory[category];
        }
        
        public IReadOnlyList<ItemRecipe> GetItemRecipesByTier(int tier)
        {
            if (!_itemRecipesByTier.ContainsKey(tier))
                return Enumerable.Empty<ItemRecipe>().ToList();
            
            return _itemRecipesByTier[tier];
        }
        
        public ItemRecipe GetItemRecipeByInstance(string instance)
        {
            if (!_itemRecipeByInstance.ContainsKey(instance))
                return null;

            return _itemRecipeByInstance[instance];
        }

        public void Refresh()
        {
            _itemRecipesByCategory = new Dictionary<ItemRecipeCategory, List<ItemRecipe>>(itemRecipes.Count);
            foreach (var itemRecipe in itemRecipes)
            {
                if (!_itemRecipesByCategory.ContainsKey(itemRecipe.Category))
                {
                    _itemRecipesByCategory.Add(itemRecipe.Category, new List<ItemRecipe>());
                }
                _itemRecipesByCategory[itemRecipe.Category].Add(itemRecipe);
            }
            
            _itemRecipeByInstance = new Dictionary<string, ItemRecipe>(itemRecipes.Count);
            _recipeInstances = new List<string>(itemRecipes.Count);
            foreach (var itemRecipe in itemRecipes)
            {
                // Recipes with a null or empty instance stay out of this index but are still
                // indexed by category and tier.
                if (!string.IsNullOrEmpty(itemRecipe.Instance))
                {
                    if (!_itemRecipeByInstance.ContainsKey(itemRecipe.Instance))
                    {
                        _recipeInstances.Add(itemRecipe.Instance);
                        _itemRecipeByInstance.Add(itemRecipe.Instance, itemRecipe);
                    }
                    else
                    {
                        // On a duplicate the later recipe replaces the earlier one in the
                        // dictionary, while _recipeInstances keeps the string once. For example,
                        // recipes A then B both using the same instance string make lookups return
                        // B.
                        Debug.LogError("Found duplicated instance for an ItemRecipe: [" + itemRecipe.Instance + "]");
                        _itemRecipeByInstance[itemRecipe.Instance] = itemRecipe;
                    }
                }
            }
            
            // Starting at zero means negative tiers never raise the maximum. Hidden recipes are
            // skipped for the maximum but still indexed by tier, so with visible tiers 1 and 3 and
            // a hidden tier 5, MaxTier is 3 while GetItemRecipesByTier(5) still returns the hidden
            // recipe.
            _maxTier = 0;
            _itemRecipesByTier = new Dictionary<int, List<ItemRecipe>>();
            foreach (var itemRecipe in itemRecipes)
            {
                if (!itemRecipe.HideInRecipeList && itemRecipe.Tier > _maxTier)
                    _maxTier = itemRecipe.Tier;
                
                if (!_itemRecipesByTier.ContainsKey(itemRecipe.Tier))
                {
                    _itemRecipesByTier.Add(itemRecipe.Tier, new List<ItemRecipe>());
                }
                _itemRecipesByTier[itemRecipe.Tier].Add(itemRecipe);
            }
        }
    }
}
