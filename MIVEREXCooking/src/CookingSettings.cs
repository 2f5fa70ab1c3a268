/*
 * Holds the inspector-set values for cooking: which item builds which cooking spot type, fuel
 * rules, interaction text and distance, view materials and sprites, and the experience reward.
 * Most members just expose a field. The two that compute, the cached list of building items and
 * FindCookingSpotForItem, both walk cookingSpots in order, while the interaction name goes through
 * localization on every read.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.Cooking
{
    /// <summary>
    /// One buildable cooking spot: its type and the item that places it.
    /// </summary>
    [Serializable]
    public class CookingSpotData
    {
        [SerializeField] private CookingSpotType type;
        [SerializeField] private ItemDefinition buildingItem;

        public CookingSpotType Type => type;
        public ItemDefinition BuildingItem => buildingItem;
    }

    /// <summary>
    /// Serialized tuning values for cooking, read through CookingController.Settings.
    /// </summary>
    [Serializable]
    public class CookingSettings
    {
        /// <summary>
        /// The order of cookingSpots sets the order of ItemsRequiredToActivateCookingSpot. It also
        /// decides which spot FindCookingSpotForItem returns when two spots share a building item.
        /// </summary>
        [Header("Cooking spots")]
        [SerializeField] private List<CookingSpotData> cookingSpots = new();
        [SerializeField] private int cookingSpotPoolSize;
        [SerializeField] private ItemDefinition itemDroppedFromBurnout;

        [Header("Fuel")]
        [SerializeField] private ItemDefinition fuelItemDefinition;
        /// <summary>
        /// Defaults to one for a newly created settings object; serialized data overrides it.
        /// </summary>
        [SerializeField] private int fuelItemRequiredCount = 1;
        [SerializeField] private float addedDurabilityPerFuelItem;

        [Header("Interaction")]
        [SerializeField, LocalizationKeyReference] private string interactionNameToDisplayKey;
        [SerializeField] private float defaultInteractionDistance;

        [Header("View")]
        [SerializeField] private Material activeCookingSpotMaterial;
        [SerializeField] private Material sufficientItemsTextMaterial;
        [SerializeField] private Material insufficientItemsTextMaterial;
        [SerializeField] private Color sufficientItemsButtonColor;
        [SerializeField] private Color insufficientItemsButtonColor;
        [SerializeField] private Sprite selectedCanCookThumbnailSprite;
        [SerializeField] private Sprite selectedCantCookThumbnailSprite;
        [SerializeField] private Sprite canCookThumbnailSprite;
        [SerializeField] private Sprite cantCookThumbnailSprite;
        [SerializeField] private float cookHoldDuration;

        [Header("Experience")]
        [SerializeField] private int cookingSucceededExp;

        /// <summary>
        /// Not serialized, so it starts null. It is filled on the first read of
        /// ItemsRequiredToActivateCookingSpot and never rebuilt, so later changes to cookingSpots
        /// do not show in it; spots with no building item give null entries.
        /// </summary>
        private List<ItemDefinition> _itemsRequiredToActivateCookingSpot;

        public IReadOnlyList<CookingSpotData> CookingSpots => cookingSpots;
        public int CookingSpotPoolSize => cookingSpotPoolSize;
        public ItemDefinition ItemDroppedFromBurnout => itemDroppedFromBurnout;

        /// <summary>
        /// The building items of the cooking spots, in their order.
        /// </summary>
        public IReadOnlyList<ItemDefinition> ItemsRequiredToActivateCookingSpot =>
            _itemsRequiredToActivateCookingSpot ??= cookingSpots.ConvertAll(spot => spot.BuildingItem);

        public ItemDefinition FuelItemDefinition => fuelItemDefinition;
        public int FuelItemRequiredCount => fuelItemRequiredCount;
        public float AddedDurabilityPerFuelItem => addedDurabilityPerFuelItem;

        /// <summary>
        /// Resolves the key on every read rather than caching it, so each read reflects whatever
        /// LocalizationController returns at that moment.
        /// </summary>
        public string InteractionNameToDisplay => MIVEREX.Localization.LocalizationController.GetLocalizedString(interactionNameToDisplayKey);
        public float DefaultInteractionDistance => defaultInteractionDistance;

        public Material ActiveCookingSpotMaterial => activeCookingSpotMaterial;
        public Material SufficientItemsTextMaterial => sufficientItemsTextMaterial;
        public Material InsufficientItemsTextMaterial => insufficientItemsTextMaterial;
        public Color SufficientItemsButtonColor => sufficientItemsButtonColor;
        public Color InsufficientItemsButtonColor => insufficientItemsButtonColor;
        public Sprite SelectedCanCookThumbnailSprite => selectedCanCookThumbnailSprite;
        public Sprite SelectedCantCookThumbnailSprite => selectedCantCookThumbnailSprite;
        public Sprite CanCookThumbnailSprite => canCookThumbnailSprite;
        public Sprite CantCookThumbnailSprite => cantCookThumbnailSprite;
        public float CookHoldDuration => cookHoldDuration;

        public int CookingSucceededExp => cookingSucceededExp;

        /// <summary>
        /// The type placed by the given building item, or null when no cooking spot uses it.
        /// </summary>
        public CookingSpotType FindCookingSpotForItem(ItemDefinition item)
        {
            foreach (CookingSpotData cookingSpot in cookingSpots)
            {
                // The first match wins. When item is null, the first spot with no building item
                // matches.
                if (cookingSpot.BuildingItem == item)
                {
                    return cookingSpot.Type;
                }
            }

            // Callers get null both for an item no spot uses and for a matching spot whose type is
            // unset.
            return null;
        }
    }

    /// <summary>
    /// The attribute adds a Modules/Cooking/Settings entry to the editor's Create menu for assets
    /// of this type; the class itself adds no members.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/Cooking/Settings")]
    public class CookingBaseSettings : BaseSettings<CookingBaseSettings, CookingSettings>
    {
    }
}
