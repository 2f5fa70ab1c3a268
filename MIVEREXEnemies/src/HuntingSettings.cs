/*
 * Holds per-entry inspector data for hunting traps: the trap item and prefab, the interaction's
 * name, distance, animation and duration, a minimum and maximum trap time, loot, a material, the
 * prey enemy and the looting experience. All of it is exposed read-only. HuntingBaseSettings is
 * the asset type, made from the Modules/Hunting/Settings menu, that ties these entries to
 * BaseSettings.
 */
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;
using MIVEREX.Items;

namespace MIVEREX.Enemies
{
    [System.Serializable]
    public class HuntingSettings
    {
        [SerializeField] ItemDefinition trapItemDefinition;
        [SerializeField] HuntingTrapView trapPrefab;
        [SerializeField] string interactionName;
        [SerializeField] float interactionDistance;
        [SerializeField] AnimationClip interactionAnimation;
        [SerializeField] float interactionDuration;
        [SerializeField] float minTrapTime;
        [SerializeField] float maxTrapTime;
        [SerializeField] List<ItemStack> lootTable;
        [SerializeField] Material material;
        [SerializeField] EnemyID preyEnemyID;
        [SerializeField] int trapLootingExp;

        
        public ItemDefinition TrapItemDefinition => trapItemDefinition;
        public HuntingTrapView TrapPrefab => trapPrefab;
        public string InteractionName => interactionName;
        public float InteractionDistance => interactionDistance;
        public AnimationClip InteractionAnimation => interactionAnimation;
        public float InteractionDuration => interactionDuration;
        public float MinTrapTime => minTrapTime;
        public float MaxTrapTime => maxTrapTime;
        /// <summary>
        /// Read-only view over the serialized list, so callers cannot add or remove loot entries
        /// through it.
        /// </summary>
        public IReadOnlyList<ItemStack> LootTable => lootTable;
        public Material Material => material;
        /// <summary>
        /// Only the ID string of the serialized EnemyID is exposed.
        /// </summary>
        public string PreyEnemyID => preyEnemyID.ID;
        public int TrapLootingExp => trapLootingExp;
    }
    
    [CreateAssetMenu(menuName = "Modules/Hunting/Settings")]
    public class HuntingBaseSettings : BaseSettings<HuntingBaseSettings, HuntingSettings>{}    
}
