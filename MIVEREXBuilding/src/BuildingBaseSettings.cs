/*
 * Holds the building module's tunable values: the preview materials, how far ahead of the builder
 * placement happens, the layer masks for ground snapping and overlap checks, and the localization
 * keys for the place and cancel prompts. BuildingBaseSettings makes them an asset under the
 * Modules/Building/Settings menu.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Building
{
    [System.Serializable]
    public class BuildingSettings
    {
        [SerializeField]
        private Material buildingAvailableMaterial;
        [SerializeField]
        private Material buildingUnavailableMaterial;
        /// <summary>
        /// Distance along the builder's forward axis at which the downward placement ray is cast.
        /// </summary>
        [SerializeField]
        private float distanceFromBuilder;
        [SerializeField]
        private LayerMask groundLayerMask;
        [SerializeField]
        private LayerMask nonGroundLayerMask;

        [SerializeField]
        [LocalizationKeyReference]
        public string BuildPlacePromptKey = "HUD_CHARACTER_PROMPT_BUILD_PLACE";
        [SerializeField]
        [LocalizationKeyReference]
        public string BuildCancelPromptKey = "HUD_CHARACTER_PROMPT_BUILD_CANCEL";

        #region Properties
        public float DistanceFromBuilder => distanceFromBuilder;
        public LayerMask GroundLayerMask => groundLayerMask;
        public LayerMask NonGroundLayerMask => nonGroundLayerMask;
        public Material BuildingAvailableMaterial => buildingAvailableMaterial;
        public Material BuildingUnavailableMaterial => buildingUnavailableMaterial;
        #endregion
    }

    [CreateAssetMenu(menuName = "Modules/Building/Settings")]
    public class BuildingBaseSettings : BaseSettings<BuildingBaseSettings, BuildingSettings>
    {
    }
}
