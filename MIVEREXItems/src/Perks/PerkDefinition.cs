using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Items;
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.Perks
{
    [Serializable]
    public class PerkBonus
    {
        public PerkBonusType bonusType;
        public float percent;
    }

    /// <summary>
    /// Changes one bonus of one item type, e.g. meals restore 20 percent more health.
    /// </summary>
    [Serializable]
    public class PerkItemBonusModifier
    {
        public ItemType itemType;
        public ItemBonusType bonusType;
        public float percent;
    }

    /// <summary>
    /// The perk an item gives while it is equipped.
    /// </summary>
    [Serializable]
    public class PerkDefinition
    {
        [SerializeField] private ItemDefinition item;
        [SerializeField] [LocalizationKeyReference] private string descriptionKey;
        [SerializeField] private List<PerkBonus> bonuses = new();
        [SerializeField] private List<PerkItemBonusModifier> itemBonusModifiers = new();

        public ItemDefinition Item => item;
        public IReadOnlyList<PerkBonus> Bonuses => bonuses;
        public IReadOnlyList<PerkItemBonusModifier> ItemBonusModifiers => itemBonusModifiers;

        public string FindDescription() => LocalizationController.GetLocalizedString(descriptionKey);
    }
}
