/*
 * Serializable settings for the interaction indicator and the asset type that carries them: the
 * offset used to place the indicator and the durations, in seconds, of its show, hide and fill
 * animations. The values are exposed as read-only properties over serialized private fields.
 */
using System;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Interactables
{
    [Serializable]
    public class InteractablesSettings
    {
        #region Private Members

        [SerializeField] private Vector3 interactionIndicatorOffset;
        [SerializeField] private float   interactionIndicatorShowAnimationDurationInSeconds;
        [SerializeField] private float   interactionIndicatorHideAnimationDurationInSeconds;
        [SerializeField] private float   interactionIndicatorFillAnimationDurationInSeconds;

        #endregion

        #region Public Members

        public Vector3 InteractionIndicatorOffset => interactionIndicatorOffset;

        public float InteractionIndicatorShowAnimationDurationInSeconds => interactionIndicatorShowAnimationDurationInSeconds;
        public float InteractionIndicatorHideAnimationDurationInSeconds => interactionIndicatorHideAnimationDurationInSeconds;

        public float InteractionIndicatorFillAnimationDurationInSeconds => interactionIndicatorFillAnimationDurationInSeconds;

        #endregion
    }

    /// <summary>
    /// CreateAssetMenu puts this asset under Modules/Interactables/Settings in the editor's Create
    /// menu; the generic base pairs the asset with the settings class above.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/Interactables/Settings")]
    public class InteractablesBaseSettings : BaseSettings<InteractablesBaseSettings, InteractablesSettings>
    {
    }
}
