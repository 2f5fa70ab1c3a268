/*
 * Holds the tunable values for dropped items, the pickup range and the indicator offset. These are
 * read-only in code and exposed through an asset type created from the editor menu.
 */
using System;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Items
{
    [Serializable]
    public class DroppedItemsSettings
    {
        [SerializeField] private float itemPickupRange;
        public float ItemPickupRange => itemPickupRange;

        [SerializeField] private Vector3 pickupIndicatorOffset;
        public Vector3 PickupIndicatorOffset => pickupIndicatorOffset;
    }

    [CreateAssetMenu(menuName = "Modules/DroppedItems/Settings")]
    public class DroppedItemsBaseSettings : BaseSettings<DroppedItemsBaseSettings, DroppedItemsSettings>
    {

    }

}
