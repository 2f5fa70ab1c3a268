using System.Collections.Generic;
using MIVEREX.Items;

namespace MIVEREX.Crafting
{
    public struct CraftingResult
    {
        public ItemRecipe Recipe;
        public List<ItemRecipeRequirement> ItemCost;
        public float EnergyCost;
        public CraftingSource Source;
    }
    
    /// <summary>
    /// Inventory means crafting from the menu. Interactable means crafting at a station.
    /// </summary>
    public enum CraftingSource
    {
        Inventory,
        Interactable,
        /// <summary>
        /// Crafting from the equipment screen, which is the menu.
        /// </summary>
        Equipment = Inventory,
    }
}
