using System;

namespace MIVEREX.Items {
    public enum ItemBonusType {
        Health,
        Energy,
        Temperature,
        Damage,
        Hunger,
        AttackSpeed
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
