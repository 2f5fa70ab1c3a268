/*
 * Holds the player's combat tuning values as serialized fields set in the Unity inspector, and
 * exposes them through read-only properties. The five attack timing properties divide their raw
 * seconds by attackSpeedMultiplier, so a larger multiplier shortens the cooldown, windup,
 * wind-down, cancel delay and movement block. The Min(0.01f) attribute keeps that divisor above
 * zero in the inspector. PlayerCombatBaseSettings wraps the values in an asset created from the
 * "Modules/Player/Combat/Settings" menu, through the generic BaseSettings base.
 */
using ALVETRO;
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Player.Combat
{
    [System.Serializable]
    public class PlayerCombatSettings
    {
        [SerializeField] private int unarmedDamage;
        /// <summary>
        /// Exposed as entered. None of the timing properties below divides by it; they all use
        /// attackSpeedMultiplier.
        /// </summary>
        [SerializeField, Min(0.01f)] private float unarmedAttackSpeedMultiplier;
        /// <summary>
        /// Divisor of every scaled timing property, so 2 halves each of those times and 0.5 doubles
        /// them.
        /// </summary>
        [SerializeField, Min(0.01f)] private float attackSpeedMultiplier;
        [SerializeField] private string attackAnimationSpeedMultiplierAnimatorParameterName;
        
        [Tooltip("Time in seconds that needs to elapse from the moment the previous attack has landed, before we can start the next attack")]
        [SerializeField] private float attackCooldown;
        [Tooltip("Time in seconds between pressing the attack input and attack landing")]
        [SerializeField] private float attackWindupTime;
        [Tooltip("Time in seconds between attack landing and the end of the attack animation")]
        [SerializeField] private float attackWindDownTime;
        [Tooltip("Time in seconds that needs to elapse before we can cancel the attack with NEW movement input")]
        [SerializeField] private float attackCancelDelay;
        [Tooltip("Time in seconds before the attack will be interrupted automatically by the OLD movement input (if we held WASD throughout the attack)")]
        [SerializeField] private float attackMovementBlockDuration;
        
        [Tooltip("Should the player rotate towards the mouse pointer on each attack or only on NEW attack input")]
        [SerializeField] private bool rotateOnEveryAttack = false;
        [SerializeField] private float attackAngle;
        [SerializeField] private float attackRange;
        [SerializeField] private float attackConeOffsetY;
        [SerializeField] private float attackConeDepth;
        
        [SerializeField] private float blockRequiredStamina;
        [SerializeField] private bool actionsPauseStaminaRegen = false;
        /// <summary>
        /// The MinMaxSlider keeps both components between 0 and 1, with x no greater than y.
        /// </summary>
        [SerializeField, MinMaxSlider(0,1)] private Vector2 dodgeInvincibilityRange;

        // ===== PUBLIC DATA ===============
        public float AttackCooldown => attackCooldown / attackSpeedMultiplier;
        /// <summary>
        /// Scaled the same way as AttackCooldown: a windup of 0.5 s with attackSpeedMultiplier 1.25
        /// gives 0.4 s.
        /// </summary>
        public float AttackWindupTime => attackWindupTime / attackSpeedMultiplier;
        public float AttackWinddownTime => attackWindDownTime / attackSpeedMultiplier;
        public float AttackCancelDelay => attackCancelDelay / attackSpeedMultiplier;
        public float AttackMovementBlockDuration => attackMovementBlockDuration / attackSpeedMultiplier;
        public bool  RotateOnEveryAttack => rotateOnEveryAttack;
        public float AttackAngle => attackAngle;
        public float AttackRange => attackRange;
        /// <summary>
        /// Returns the raw multiplier, not a scaled time.
        /// </summary>
        public float AttackSpeedMultiplier => attackSpeedMultiplier;
        public string AttackAnimationSpeedMultiplierAnimatorParameterName => attackAnimationSpeedMultiplierAnimatorParameterName;
        public float AttackConeOffsetY => attackConeOffsetY;
        public float AttackConeDepth => attackConeDepth;
        public int UnarmedDamage => unarmedDamage;
        public float UnarmedAttackSpeedMultiplier => unarmedAttackSpeedMultiplier;
        public float BlockRequiredStamina => blockRequiredStamina;
        public bool ActionsPauseStaminaRegen => actionsPauseStaminaRegen;
        public Vector2 DodgeInvincibilityRange => dodgeInvincibilityRange;
        // =================================
    }
    
    /// <summary>
    /// The body is empty; all behaviour comes from BaseSettings, with this class and
    /// PlayerCombatSettings as its type arguments.
    /// </summary>
    [CreateAssetMenu(menuName = "Modules/Player/Combat/Settings")]
    public class PlayerCombatBaseSettings : BaseSettings<PlayerCombatBaseSettings, PlayerCombatSettings> {}
}
