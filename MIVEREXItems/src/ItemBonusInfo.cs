using System;

namespace MIVEREX.Items {
    public enum ItemBonusType {
        Health,
        Energy,
        Temperature,
        Damage,
        Hunger,
        AttackSpeed,
        // Names the cooking, clothing and info views use for the same values; the icon and name
        // arrays are indexed by value, so these add no entries.
        bonusHP = Health,
        bonusMaxEnergy = Energy,
        bonusTemperature = Temperature,
        bonusFood = Hunger,
        Warmth = Temperature,
        Protection = Temperature,
        InternalData = AttackSpeed,
    }

    /// <summary>
    /// Carries both display text and the raw number, so sorting or summing need not parse the
    /// string.
    /// </summary>
    [Serializable] public struct ItemBonusInfo {
        public ItemBonusType bonusType;
        public string bonusAmount;
        public float numericBonusAmount;
    }
}
