/*
 * Keeps a static table of active perks, at most one per item kind, found in the PerksDatabase
 * given to Init, and totals their bonuses for consumers. AddItemPerk and RemoveItemPerk are called
 * as items change, and the Find methods sum the percents of every active perk. Init must run
 * first: with no database no perk is ever found and every sum is zero. Decrease bonus types are
 * returned negated, and item bonus values are scaled by the summed percent.
 */
using System.Collections.Generic;
using MIVEREX.Items;

namespace MIVEREX.Perks
{
    /// <summary>
    /// The active perks are those of the equipped items that still have durability. Bonuses are
    /// signed percents of a base value: a consumer adds base × value / 100.
    /// </summary>
    public static class PerksController
    {
        /// <summary>
        /// Null until Init; while null, FindPerkForItem reports no perk for any item.
        /// </summary>
        private static PerksDatabase _database;
        /// <summary>
        /// Keyed by the item kind: one equipment slot a kind, so a kind is active at most once.
        /// </summary>
        private static readonly Dictionary<ItemDefinition, PerkDefinition> _activePerks = new();

        public static void Init(PerksDatabase database)
        {
            _database = database;
            // Clearing on Init means perks from an earlier session never carry over into the new
            // one.
            _activePerks.Clear();
        }

        public static void Deinit()
        {
            // Leaves _database set; only the active perks are dropped.
            _activePerks.Clear();
        }

        public static void AddItemPerk(Item item)
        {
            // An item whose kind has no perk in the database is ignored. Adding the same kind
            // twice overwrites the one entry rather than stacking the bonus.
            if (FindPerkForItem(item.Definition, out PerkDefinition perk))
            {
                _activePerks[item.Definition] = perk;
            }
        }

        public static void RemoveItemPerk(Item item)
        {
            // Removing a kind that has no entry changes nothing.
            _activePerks.Remove(item.Definition);
        }

        public static bool HasPerkForItem(ItemDefinition item) => FindPerkForItem(item, out _);

        public static bool FindPerkForItem(ItemDefinition item, out PerkDefinition perk)
        {
            perk = null;
            return _database != null && _database.FindPerkForItem(item, out perk);
        }

        public static float FindPerkBonusValue(PerkBonusType type)
        {
            // Sums bonus.percent over every matching bonus of every active perk. For example, two
            // perks giving 10 and 15 of one type return 25, or -25 for a decrease type.
            float value = 0f;
            foreach (PerkDefinition perk in _activePerks.Values)
            {
                foreach (PerkBonus bonus in perk.Bonuses)
                {
                    if (bonus.bonusType == type)
                    {
                        value += bonus.percent;
                    }
                }
            }

            // Decrease types come back negative, so that base + base × value / 100 lowers the base
            // value.
            return IsDecrease(type) ? -value : value;
        }

        /// <summary>
        /// True whenever the summed percent is non-zero. Modifiers that cancel, such as +10 and
        /// -10, count as not impacted.
        /// </summary>
        public static bool IsItemBonusImpacted(ItemType itemType, ItemBonusType bonusType) => FindItemBonusPercent(itemType, bonusType) != 0f;

        public static float FindImpactedBonusValue(ItemType itemType, ItemBonusType bonusType, float baseValue)
        {
            // Example: baseValue 20 with a summed percent of 25 gives 20 + 20 × 25 / 100 = 25.
            // With no matching modifier the sum is 0 and baseValue comes back unchanged.
            return baseValue + baseValue * FindItemBonusPercent(itemType, bonusType) / 100f;
        }

        private static float FindItemBonusPercent(ItemType itemType, ItemBonusType bonusType)
        {
            float percent = 0f;
            foreach (PerkDefinition perk in _activePerks.Values)
            {
                foreach (PerkItemBonusModifier modifier in perk.ItemBonusModifiers)
                {
                    // A modifier counts only when both its item type and its bonus type match.
                    if (modifier.itemType == itemType && modifier.bonusType == bonusType)
                    {
                        percent += modifier.percent;
                    }
                }
            }

            return percent;
        }

        private static bool IsDecrease(PerkBonusType type) =>
            type == PerkBonusType.ToolDurabilityCostDecreasePercent
            || type == PerkBonusType.ToolDurabilityBurnDecreasePercent
            || type == PerkBonusType.SprintStaminaBurnDecreasePercent;
    }
}
