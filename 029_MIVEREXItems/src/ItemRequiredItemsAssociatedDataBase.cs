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
    }

    [Serializable] public enum RequiredItemsTrackingType {
        DeliveryPoint,
    }
}
