using ALVETRO;
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.Journal
{
    /// <summary>
    /// A note or photo lying in the world; interacting with it puts it in the journal.
    /// </summary>
    public class JournalItemView : MonoBehaviour
    {
        [SerializeField] private JournalItemType journalItemType;
        [SerializeField] private string journalItemID;
        [SerializeField, LocalizationKeyReference] private string interactionNameKey;
        [SerializeField] private float interactionDistance = 2f;

        public JournalItemType JournalItemType => journalItemType;
        public string JournalItemID => journalItemID;
        public float InteractionDistance => interactionDistance;
        public string InteractionName => LocalizationController.GetLocalizedString(interactionNameKey);
    }
}
