/*
 * Asset wrapping a serialized VantagePointSettings block, which holds the interaction range given
 * to every point and a localization key for the prompt name.
 */
using ALVETRO;
using MIVEREX;
using MIVEREX.Localization;
using System;
using UnityEngine;

namespace MIVEREX.VantagePoint
{
    [CreateAssetMenu(fileName = "VantagePointSettingsBase", menuName = "Modules/Vantage Point/Vantage Point")]
    public class VantagePointSettingsBase : ScriptableObject
    {
        [Serializable]
        public class VantagePointSettings
        {
            [SerializeField] private float viewInteractionRange;
            [LocalizationKeyReferenceAttribute][SerializeField] private string interactionNameToDisplayKey;

            public float ViewInteractionRange
            {
                get { return viewInteractionRange; }
            }
            public string InteractionNameToDisplay 
            {
                // Resolved through LocalizationController on every read instead of being cached,
                // so each prompt query does a fresh lookup.
                get { return LocalizationController.GetLocalizedString(interactionNameToDisplayKey); }
            }
        }

        [SerializeField] private VantagePointSettings settings = null;
        public VantagePointSettings Settings
        {
            get { return settings; }
        }
    }
}
