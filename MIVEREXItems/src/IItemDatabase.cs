/*
 * Contract for a per-type item database: its settings list, subtype names and item type, plus
 * lookups by definition or name and helpers that fill caller-supplied lists.
 */
using System.Collections.Generic;

namespace MIVEREX.Items {
    public interface IItemDatabase {
        IReadOnlyList<ItemSettings> Items { get; }
        List<string> ItemSubtypes { get; }
        ItemType ContainedItemType { get; }

        public bool GetItemSettings(ItemDefinition itemDef, out ItemSettings itemSettings);
        void GetItemNamesForSubtypeIntoList(int subtype, List<string> names);
        void GetItemBonusInfoIntoList(ItemDefinition itemDef, List<ItemBonusInfo> bonuses);
        ItemSettings FindItemSettingsByName(string searchName);
    }
}
