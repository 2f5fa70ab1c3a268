/*
 * Component pairing an actor name with two localization keys.
 */
namespace MIVEREX.DialogueSystemWrapper
{
    using ALVETRO;
    using Localization;
    using UnityEngine;

    public class DialogueCharacterView : MonoBehaviour
    {
        [SerializeField] private string actor;
        [SerializeField, LocalizationKeyReference] private string interactionNameKey;
        [SerializeField, LocalizationKeyReference] private string displayNameKey;

        public string Actor => actor;
        /// <summary>
        /// Looked up through LocalizationController on every read, so the value follows the current
        /// language without caching.
        /// </summary>
        public string InteractionName => LocalizationController.GetLocalizedString(interactionNameKey);
        public string DisplayName => LocalizationController.GetLocalizedString(displayNameKey);
    }
}
