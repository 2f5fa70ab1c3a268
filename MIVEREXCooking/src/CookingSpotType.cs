/*
 * Holds the settings of one kind of cooking spot as a Unity asset and exposes them through
 * read-only properties. The interaction name is looked up on each read. Burn-out drop counts are
 * rolled on request from an inclusive range.
 */
using ALVETRO;
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.Cooking
{
    /// <summary>
    /// Asset describing one kind of cooking spot: its prefab, full burn time and burn-out drops.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/Cooking/CookingSpotType")]
    public class CookingSpotType : ScriptableObject
    {
        [SerializeField]
        private CookingSpotView prefab;
        /// <summary>
        /// Full burn time. The cooking popup divides a spot's remaining active time by it to get
        /// the fuel fill, e.g. 30 left of 60 gives 0.5.
        /// </summary>
        [SerializeField]
        private float durability;
        [SerializeField]
        private bool isRenewable;
        [SerializeField]
        private int burnoutDropCountMin;
        [SerializeField]
        private int burnoutDropCountMax;
        [SerializeField]
        [LocalizationKeyReference]
        private string interactionNameKey;
        [SerializeField]
        private GUID id;

        public GUID ID
        {
            get
            {
                return id;
            }
        }

        public CookingSpotView Prefab
        {
            get
            {
                return prefab;
            }
        }

        public float Durability
        {
            get
            {
                return durability;
            }
        }

        public bool IsRenewable
        {
            get
            {
                return isRenewable;
            }
        }

        public string InteractionName
        {
            get
            {
                return LocalizationController.GetLocalizedString(interactionNameKey);
            }
        }

        /// <summary>
        /// Rolls from burnoutDropCountMin to burnoutDropCountMax inclusive (Random.Range with ints
        /// excludes its maximum); negative results become 0.
        /// </summary>
        public int FindRandomDropCount()
        {
            // With min 1 and max 3, this draws from 1, 2 or 3. With min -2 and max 1, the draws -2
            // and -1 both become 0, which makes 0 likelier than 1.
            return Mathf.Max(Random.Range(burnoutDropCountMin, burnoutDropCountMax + 1), 0);
        }
    }
}
