/*
 * Shows a hint once the inventory holds enough ingredients to craft a chosen item. Init looks up
 * the recipe that produces that item. If it finds one, every ingredient is rechecked each time
 * anything is added to the inventory.
 */
using MIVEREX.Hints;
using MIVEREX.Inventory;
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.ConditionedHintsWrapper
{
    [CreateAssetMenu(
        menuName = "Modules/Hints/CraftItemHintTrigger",
        fileName = "CraftItemHintTrigger",
        order = 0
    )]
    public class CraftItemHintTrigger : ConditionedHintTrigger
    {
        #region Public Methods

        public override void Init()
        {
            // Takes the first recipe whose result is the configured item. If none matches,
            // itemRecipe stays unset and no listener is added, so the hint never fires.
            foreach (ItemRecipe recipe in ItemDatabase.RecipesDatabase.ItemRecipes)
            {
                if (recipe.Result.Item == itemDefinition)
                {
                    itemRecipe = recipe;
                    break;
                }
            }

            if (itemRecipe != null)
            {
                InventoryController.OnAnyItemAddedToInv.AddListener(Trigger);
            }
        }

        public override void Deinit()
        {
            base.Deinit();
            InventoryController.OnAnyItemAddedToInv.RemoveListener(Trigger);
        }

        #endregion

        #region Private Fields

        [SerializeField]
        private ItemDefinition itemDefinition;

        private ItemRecipe itemRecipe;

        #endregion

        #region Private Methods

        /// <summary>
        /// The added item and amount are ignored, and all ingredients are rechecked. GetCurrentHint
        /// runs before Deinit because it may raise OnLastHintTriggered, which Deinit clears.
        /// </summary>
        private void Trigger(Item item, int amount)
        {
            if (Check())
            {
                HintsViewController.ShowHint(hintText: GetCurrentHint());
                Deinit();
            }
        }

        private bool Check()
        {
            // Every ingredient must be covered by the total inventory count. A recipe needing 3
            // wood and 2 stone fails with 3 wood and 1 stone. A recipe with no ingredients passes.
            foreach (ItemRecipeRequirement ingredientReq in itemRecipe.Ingredients)
            {
                if (InventoryController.GetTotalItemCount(ingredientReq.Item) < ingredientReq.Count)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
