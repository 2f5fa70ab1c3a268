/*
 * An asset listing perk definitions. FindPerkForItem returns the first perk whose Item equals the
 * given item, or false with a null perk when none does.
 */
using System.Collections.Generic;
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.Perks
{
    [CreateAssetMenu(menuName = "Modules/Perks/Database")]
    public class PerksDatabase : ScriptableObject
    {
        [SerializeField] private List<PerkDefinition> perks = new();

        public bool FindPerkForItem(ItemDefinition item, out PerkDefinition perk)
        {
            perk = perks.Find(p => p.Item == item);
            return perk != null;
        }
    }
}
