/*
 * Describes one enemy type as inspector-serialized data: its identity, brain, sound and animation
 * choices, prefab and pool size, combat, movement and aggro tuning, rewards, loot and
 * per-day-period spawn rules, all exposed through read-only properties. EnemyDatabase keys these
 * entries by EnemyID. The spawn controller reads the spawn rules and the offscreen despawn time.
 * EnemyID wraps a single ID string that is picked in the inspector from a dropdown filled by
 * EnemyDatabase.AllEnemyIDs, so serialized references choose among the IDs currently in the
 * database.
 */
using System;
using System.Collections.Generic;
using UnityEngine.AI;
using UnityEngine;
using MIVEREX.Localization;
using NaughtyAttributes;
using ALVETRO;
using MIVEREX.Items;

namespace MIVEREX.Enemies
{
    [Serializable]
    public class EnemySettings
    {
        /// <summary>
        /// Used as the key in EnemyDatabase's map and in the spawn controller's timers and
        /// counters, so it must be unique across the database.
        /// </summary>
        [SerializeField] private String enemyID;
        [SerializeField] private int navMeshAgentSettingsIndex;
        [SerializeField] private string displayedName;
        [SerializeField]
        [LocalizationKeyReference]
        private String displayedNameKey;
        [SerializeField] private bool isPlaced;

        [SerializeField] private EnemyBrainType enemyBrainType;
        [SerializeField] private EnemySoundsType enemySoundsType;
        [SerializeField] private EnemyAnimationSettings animationSettings;

        [SerializeField] private EnemyView prefab;
        [SerializeField] private int poolSize;

        [SerializeField] private int defaultMaxHP;

        [SerializeField] private int attackDamage;
        [SerializeField] private float attackStartRange;
        [SerializeField] private float attackRange;
        [SerializeField] private float attackAngle;
        [SerializeField] private float attackSpeedMultiplier;
        [SerializeField] private float idleWanderingMovementSpeed;
        [SerializeField] private float chasingMovementSpeed;
        [SerializeField] private float attackWindUpTimeInSeconds;
        [SerializeField] private float attackWindDownTimeInSeconds;
        [SerializeField] private float wanderingRangeFromInitialPosition;
        [Tooltip("How close the enemy needs to get to the current target position to request a new one.")]
        [SerializeField] private float newPathThreshold;
        [SerializeField] private float aggroRange;
        [SerializeField] private float chasingRange;
        [MinMaxSlider(0, 100)]
        [SerializeField] private Vector2 idleStandingTimeRange;
        [Tooltip("How far from initial aggro position can the enemy chase the player before they give up.")]
        [SerializeField] private float aggroResetRange;
        [Tooltip("How often does the path towards the player gets recalculated.")]
        [SerializeField] private float chasingPathUpdateFrequencyInSeconds;
        [SerializeField] private int expReward;
        [SerializeField] private List<ItemStack> lootTable;
        /// <summary>
        /// One entry per day period, each holding day ranges. The spawn controller allows the enemy
        /// only while some inclusive range for the current period contains the current day, and it
        /// takes the spawn interval, chance, count and cap from the first matching range.
        /// </summary>
        [SerializeField] private List<SpawnPerDaySettings> spawnDayThresholdsPerDayPeriod;
        [MinMaxSlider(0, 10)]
        [SerializeField] private Vector2 attackCooldownTimeInSeconds;
        [SerializeField] private float aggroPropagationRange;
        [SerializeField] private float attackConeWorldPositionY;
        [SerializeField] private float attackConeDepth;
        /// <summary>
        /// Seconds a spawned enemy may stay off screen before the spawn controller despawns it; the
        /// countdown restarts at this value on every frame the enemy is on screen.
        /// </summary>
        [SerializeField] private float despawnAfterTimeOffscreen;

        public string EnemyID => this.enemyID;
        /// <summary>
        /// Looks up the localized string for displayedNameKey on every read rather than caching it.
        /// </summary>
        public string DisplayedName => LocalizationController.GetLocalizedString(this.displayedNameKey);
        public bool IsPlaced => isPlaced;
        public int DefaultMaxHP => defaultMaxHP;
        public int AttackDamage => attackDamage;
        public float AttackRange => attackRange;
        public float IdleWanderingMovementSpeed => idleWanderingMovementSpeed;
        public float ChasingMovementSpeed => chasingMovementSpeed;
        public float AttackWindUpTimeInSeconds => attackWindUpTimeInSeconds;
        public float AttackWindDownTimeInSeconds => attackWindDownTimeInSeconds;
        public List<ItemStack> LootTable => lootTable;
        public float WanderingRangeFromInitialPosition => wanderingRangeFromInitialPosition;
        public float NewPathThreshold => newPathThreshold;
        public float AggroRange => aggroRange;
        public float MinIdleStandingTime => idleStandingTimeRange.x;
        public float MaxIdleStandingTime => idleStandingTimeRange.y;
        public float AggroResetRange => aggroResetRange;
        public float ChasingPathUpdateFrequencyInSeconds => chasingPathUpdateFrequencyInSeconds;
        public EnemyView Prefab => prefab;
        public int PoolSize => poolSize;
        public List<SpawnPerDaySettings> SpawnDaySettingsPerDayPeriod => spawnDayThresholdsPerDayPeriod;
        public EnemyBrainType EnemyBrainType => enemyBrainType;
        public float AttackCooldownTimeInSecondsMin => attackCooldownTimeInSeconds.x;
        public float AttackCooldownTimeInSecondsMax => attackCooldownTimeInSeconds.y;
        public float AggroPropagationRange => aggroPropagationRange;
        public float AttackStartRange => attackStartRange;
        public float AttackAngle => attackAngle;
        public float AttackConeWorldPositionY => attackConeWorldPositionY;
        public float AttackConeDepth => attackConeDepth;
        public float ChasingRange => chasingRange;
        public int ExpReward => expReward;
        public EnemySoundsType SoundsType => enemySoundsType;
        public EnemyAnimationSettings AnimationSettings => animationSettings;
        public float AttackSpeedMultiplier => attackSpeedMultiplier;

        public float DespawnAfterTimeOffscreen => despawnAfterTimeOffscreen;
        public int NavMeshAgentSettingsIndex => navMeshAgentSettingsIndex;
    }

    [Serializable]
    public class EnemyID
    {
        /// <summary>
        /// NaughtyAttributes fills the inspector dropdown by calling GetAllEnemyIDs, so the choices
        /// follow the database's current ID list.
        /// </summary>
        [SerializeField, Dropdown(nameof(GetAllEnemyIDs))]
        private string id;
        
        public string ID => id;

        private IReadOnlyList<string> GetAllEnemyIDs()
        {
            return EnemyDatabase.AllEnemyIDs;
        }
    }
}
