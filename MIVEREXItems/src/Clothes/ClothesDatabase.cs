/*
 * Stores, as a Unity asset, the clothes settings, their category names and a warmth protection
 * multiplier, and exposes them statically through the base class's Instance. Both lookups read
 * that shared Instance rather than the object they are called on. They scan the clothes array in
 * order, comparing each entry's Definition with the given item definition, and stop at the first
 * match; GetClothesSettings returns null when nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Items.Clothes {
    [CreateAssetMenu(menuName = "Modules/Items/Clothes/Database")]
    public class ClothesDatabase : ItemsDatabase<ClothesDatabase> {
        [SerializeField] private List<string> clothesCategories;
        [SerializeField] private ClothesSettings[] clothes;
        [SerializeField] private float warmthOverallProtectionMultiplier;

        public static IReadOnlyList<ClothesSettings> Clothes => Instance.clothes;
        public override IReadOnlyList<ItemSettings> Items => clothes;
        public override ItemType ContainedItemType => ItemType.Clothes;
        public override List<string> ItemSubtypes => clothesCategories;

        public static float WarmthOverallProtectionMultiplier => Instance.warmthOverallProtectionMultiplier;

        public static ClothesSettings GetClothesSettings(ItemDefinition itemDef) {
            foreach(var cs in Clothes) {
                if(cs.Definition == itemDef) { return cs; }
            }

            return null;
        }

        /// <summary>
        /// Adds at most one Temperature bonus, from the first matching entry: a WarmthValue of 5
        /// adds the text "+5" and the number 5. An unmatched definition leaves the list unchanged.
        /// </summary>
        public override void GetItemBonusInfoIntoList(ItemDefinition itemDef, List<ItemBonusInfo> bonuses) {
            foreach(var cs in Clothes) {
                if(cs.Definition == itemDef) {
                    bonuses.Add(new ItemBonusInfo {bonusAmount = $"+{cs.WarmthValue}", bonusType = ItemBonusType.Temperature, numericBonusAmount = cs.WarmthValue});
                    return;
                }
            }
        }
    }
}
