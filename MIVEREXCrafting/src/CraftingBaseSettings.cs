/*
 * Holds the crafting values edited in the inspector: the experience granted, the energy cost, the
 * button hold time, sprites, materials and colors, the icon for each category, and the
 * localization keys. Read-only properties expose these values. The two message properties look up
 * localized text each time they are read; they do not cache it. CraftingBaseSettings binds this
 * class as the settings type of an ALVETRO.BaseSettings asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using MIVEREX.Items;

namespace MIVEREX.Crafting
{
    [Serializable]
    public class CraftingSettings
    {
        /// <summary>
        /// Pairs a recipe category with its icon sprite, and FindCategoryData matches entries on
        /// Category.
        /// </summary>
        [Serializable]
        public class CraftingCategoryData
        {
            public ItemRecipeCategory Category;
            public Sprite IconSprite;
        }

        [Header("General")]
        [SerializeField] private int craftingSucceededExp;

        [Header("View")]
        [SerializeField] private Sprite activeCategorySprite;
        [SerializeField] private Sprite inactiveCategorySprite;

        [SerializeField] private Material sufficientItemsTextMaterial;
        [SerializeField] private Material insufficientItemsTextMaterial;

        [SerializeField] private Color sufficientItemsButtonColor;
        [SerializeField] private Color insufficientItemsButtonColor;

        /// <summary>
        /// A single energy amount charged for every craft, whatever the recipe. CraftingController
        /// compares the available energy with it and copies it into each CraftingResult.
        /// </summary>
        [SerializeField] private float energyCost;

        [SerializeField] private Sprite canCraftSlotSprite;
        [SerializeField] private Sprite cantCraftSlotSprite;
        [SerializeField] private Sprite selectedCanCraftSlotSprite;
        [SerializeField] private Sprite selectedCantCraftSlotSprite;

        [SerializeField] private float craftingButtonHoldTime;

        [SerializeField] private List<CraftingCategoryData> craftingCategoriesData;

        /// <summary>
        /// Holds a localization key, not display text. NotEnoughEnergyMessage resolves it through
        /// LocalizationController on every read, and CraftingTableInteractionName does the same for
        /// the key below.
        /// </summary>
        [SerializeField, ALVETRO.LocalizationKeyReference] private string notEnoughEnergyMessageKey;

        [SerializeField, ALVETRO.LocalizationKeyReference] private string craftingTableInteractionNameKey;
        [SerializeField] private float craftingTableDefaultInteractionDistance;

        public int CraftingSucceededExp => craftingSucceededExp;

        public Material SufficientItemsTextMaterial => sufficientItemsTextMaterial;
        public Material InsufficientItemsTextMaterial => insufficientItemsTextMaterial;

        public Color SufficientItemsButtonColor => sufficientItemsButtonColor;
        public Color InsufficientItemsButtonColor => insufficientItemsButtonColor;

        public Sprite CanCraftSlotSprite => canCraftSlotSprite;
        public Sprite CantCraftSlotSprite => cantCraftSlotSprite;
        public Sprite SelectedCanCraftSlotSprite => selectedCanCraftSlotSprite;
        public Sprite SelectedCantCraftSlotSprite => selectedCantCraftSlotSprite;

        public Sprite ActiveCategorySprite => activeCategorySprite;
        public Sprite InactiveCategorySprite => inactiveCategorySprite;

        public float EnergyCost => energyCost;

        public float CraftingButtonHoldTime => craftingButtonHoldTime;

        public string NotEnoughEnergyMessage => MIVEREX.Localization.LocalizationController.GetLocalizedString(notEnoughEnergyMessageKey);
        public string CraftingTableInteractionName => MIVEREX.Localization.LocalizationController.GetLocalizedString(craftingTableInteractionNameKey);
        public float CraftingTableDefaultInteractionDistance => craftingTableDefaultInteractionDistance;

        /// <summary>
        /// A linear search that returns the first entry whose Category equals the argument, so if a
        /// category appears twice, the earlier list entry wins. It returns null when no entry
        /// matches, so callers must handle a missing icon entry.
        /// </summary>
        public CraftingCategoryData FindCategoryData(ItemRecipeCategory category)
        {
            foreach (CraftingCategoryData data in craftingCategoriesData)
            {
                if (category == data.Category)
                {
                    return data;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Adds an entry to the editor's Create menu for making the settings asset. The generic
    /// arguments tie this asset type to CraftingSettings.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/Crafting/Settings")]
    public class CraftingBaseSettings : ALVETRO.BaseSettings<CraftingBaseSettings, CraftingSettings>
    {
    }
}
