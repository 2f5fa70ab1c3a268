/*
 * Holds, as a single Unity asset reached through a static Instance, an Inspector-edited list of
 * delivery points, and lets callers read the whole list or look up one entry by its ID string.
 * Each DeliveryPointData entry keeps its settings in serialized private fields and exposes them
 * through read-only properties. The text properties return no stored string; each read passes a
 * key field to the localization controller and returns its result. The static members reach the
 * data only through Instance, so the singleton asset must be available before any of them is
 * called.
 */
using ALVETRO;
using MIVEREX.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MIVEREX.DeliveryPoints
{
    /// <summary>
    /// The CreateAssetMenu entry lets the database asset be created from the editor's Create menu
    /// under the given path.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/DeliveryPoints/DeliveryPointDatabase")]
    public class DeliveryPointDatabase : ScriptableSingleton<DeliveryPointDatabase>
    {
        [SerializeField]
        private List<DeliveryPointData> deliveryPointsData;

        /// <summary>
        /// Returns the asset's own list, not a copy, so entries added or removed through it change
        /// what every later lookup sees.
        /// </summary>
        public static List<DeliveryPointData> DeliveryPointsData
        {
            get
            {
                return Instance.deliveryPointsData;
            }
        }

        /// <summary>
        /// Scans the list in order and returns the first entry whose ID equals id by ordinal string
        /// comparison, so with duplicate IDs the earlier entry wins; returns null when none
        /// matches, and LINQ throws if the list itself is null.
        /// </summary>
        public static DeliveryPointData GetDeliveryPointDataById(string id)
        {
            return Instance.deliveryPointsData.FirstOrDefault((DeliveryPointData data) => data.DeliveryPointID == id);
        }

        /// <summary>
        /// Marked Serializable so Unity stores each entry inline inside the database asset's list.
        /// </summary>
        [Serializable]
        public class DeliveryPointData
        {
            [SerializeField]
            private string deliveryPointID;
            [SerializeField]
            private List<ItemStack> requiredItems;
            [SerializeField]
            private float interactionDistance;
            [SerializeField]
            private string interactionName;
            [SerializeField]
            private string title;
            [SerializeField]
            private string inactiveText;
            [SerializeField]
            private string activeDescription;
            [SerializeField]
            private string completeButtonText;
            [SerializeField, LocalizationKeyReference()]
            private string interactionNameKey;
            [SerializeField, LocalizationKeyReference()]
            private string titleKey;
            [SerializeField, LocalizationKeyReference()]
            private string inactiveTextKey;
            [SerializeField, LocalizationKeyReference()]
            private string activeDescriptionKey;
            [SerializeField, LocalizationKeyReference()]
            private string completeButtonTextKey;
            [SerializeField]
            private bool isInitiallyActive;
            [SerializeField]
            private int completedExp;
            [SerializeField]
            private Sprite icon;
            [SerializeField]
            private Sprite previewImage;
            [SerializeField]
            private Vector3 indicatorOffset;

            public string DeliveryPointID
            {
                get
                {
                    return deliveryPointID;
                }
            }

            /// <summary>
            /// Looks up titleKey through the localization controller on every read and caches
            /// nothing, so repeated reads repeat the lookup; the four text properties below work
            /// the same way with their own keys.
            /// </summary>
            public string Title
            {
                get
                {
                    return MIVEREX.Localization.LocalizationController.GetLocalizedString(titleKey);
                }
            }

            public string InteractionName
            {
                get
                {
                    return MIVEREX.Localization.LocalizationController.GetLocalizedString(interactionNameKey);
                }
            }

            public string InactiveText
            {
                get
                {
                    return MIVEREX.Localization.LocalizationController.GetLocalizedString(inactiveTextKey);
                }
            }

            public string ActiveDescription
            {
                get
                {
                    return MIVEREX.Localization.LocalizationController.GetLocalizedString(activeDescriptionKey);
                }
            }

            public string CompleteButtonText
            {
                get
                {
                    return MIVEREX.Localization.LocalizationController.GetLocalizedString(completeButtonTextKey);
                }
            }

            /// <summary>
            /// Hands out the serialized list itself, typed as read-only; no copy is made.
            /// </summary>
            public IReadOnlyList<ItemStack> RequriedItems
            {
                get
                {
                    return requiredItems;
                }
            }

            public float InteractionDistance
            {
                get
                {
                    return interactionDistance;
                }
            }

            public bool IsInitiallyActive
            {
                get
                {
                    return isInitiallyActive;
                }
            }

            public int CompletedExp
            {
                get
                {
                    return completedExp;
                }
            }

            public Sprite Icon
            {
                get
                {
                    return icon;
                }
            }

            public Vector3 IndicatorOffset
            {
                get
                {
                    return indicatorOffset;
                }
            }
            public Sprite PreviewImage { get => previewImage; }
        }
    }
}
