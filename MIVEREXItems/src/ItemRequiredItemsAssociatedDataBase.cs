using NaughtyAttributes;
using System;
using UnityEngine;

namespace MIVEREX.Items {
    public enum ItemRecipeCategory {
        /// <summary>
        /// None sits at -1 so the real categories start at 0.
        /// </summary>
        None = -1,
        Survival,
        Tools,
        Clothes,
        Meals,
        Materials,
        // Names the crafting tabs and the cooking popup use for the same categories.
        NotSet = None,
        Structures = Survival,
        Items = Tools,
        Apparel = Clothes,
        cooking = Meals,
        Misc = Materials,
    }

    [Serializable] public enum RequiredItemsTrackingType {
        DeliveryPoint,
    }
}
