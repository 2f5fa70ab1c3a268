/*
 * Holds the tuning for destroyable objects: a list of per-type entries looked up by type, each
 * giving the required tool, hit count, drops, regrowth delay, reach, costs, animation and message
 * keys. DestroyablesBaseSettings exposes this list as an asset through BaseSettings. Message
 * properties turn their keys into text through LocalizationController at every read and keep
 * nothing. Whether a type grows back comes from its enum name, not from a field.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Items;
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.Destroyables
{
    [Serializable]
    public class DestroyablesSettings
    {
        [SerializeField] private List<DestroyableTypeSettings> destroyables = new List<DestroyableTypeSettings>();

        /// <summary>
        /// Every type placed in the scene needs an entry.
        /// </summary>
        public DestroyableTypeSettings GetSettings(DestroyableType type)
        {
            // List.Find returns the first entry whose Type matches, so a later duplicate entry for
            // the same type is never seen. A type with no entry gives null.
            return destroyables.Find(settings => settings.Type == type);
        }
    }

    /// <summary>
    /// Tuning of one destroyable type: the tool it takes, how many hits, what it drops and how long
    /// until it grows back (types ending in _Perm never do).
    /// </summary>
    [Serializable]
    public class DestroyableTypeSettings
    {
        [SerializeField] private DestroyableType type;
        /// <summary>
        /// The tool is matched by item type and subtype together.
        /// </summary>
        [SerializeField] private ItemType requiredItemType;
        [SerializeField] private int requiredItemSubtype;
        [SerializeField] private int hitsToDestroy = 3;
        [SerializeField] private List<ItemDrop> drops = new List<ItemDrop>();
        [SerializeField] private float respawnTimeInSeconds = 600f;
        [SerializeField] private float interactionDistance = 2f;
        /// <summary>
        /// Energy drained per second while hitting, and tool durability lost per hit.
        /// </summary>
        [SerializeField] private float energyCost;
        [SerializeField] private float durabilityCost = 1f;
        [SerializeField] private AnimationClip interactionAnimation;
        [SerializeField, LocalizationKeyReference] private string interactionNameToDisplayKey;
        [SerializeField, LocalizationKeyReference] private string incorrectToolMessageKey;
        [SerializeField, LocalizationKeyReference] private string notEnoughEnergyMessageKey;

        public DestroyableType Type => type;
        public ItemType RequiredItemType => requiredItemType;
        public int RequiredItemSubtype => requiredItemSubtype;
        public int HitsToDestroy => hitsToDestroy;
        public IReadOnlyList<ItemDrop> Drops => drops;
        public float RespawnTimeInSeconds => respawnTimeInSeconds;
        public float InteractionDistance => interactionDistance;
        public float EnergyCost => energyCost;
        public float DurabilityCost => durabilityCost;
        public AnimationClip InteractionAnimation => interactionAnimation;
        /// <summary>
        /// Each read looks the key up again, so nothing is cached here.
        /// </summary>
        public string InteractionNameToDisplay => LocalizationController.GetLocalizedString(interactionNameToDisplayKey);
        public string IncorrectToolMessage => LocalizationController.GetLocalizedString(incorrectToolMessageKey);
        public string NotEnoughEnergyMessage => LocalizationController.GetLocalizedString(notEnoughEnergyMessageKey);
        /// <summary>
        /// Only the enum member's name decides this, so renaming a member to add or drop the
        /// "_Perm" suffix changes whether it grows back. RespawnTimeInSeconds is still set for such
        /// types.
        /// </summary>
        public bool Respawns => !type.ToString().EndsWith("_Perm");
    }

    [CreateAssetMenu(menuName = "Modules/Destroyables/Settings")]
    public class DestroyablesBaseSettings : BaseSettings<DestroyablesBaseSettings, DestroyablesSettings>
    {
    }
}
