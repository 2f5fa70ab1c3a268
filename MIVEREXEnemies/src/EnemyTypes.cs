/*
 * Declares the enum sets that enemy code switches on: animation clips, behaviour states, brain
 * kinds and sound sets.
 */
namespace MIVEREX.Enemies
{
    /// <summary>
    /// Idle has value zero, so a field of this type that is never set reads as Idle.
    /// </summary>
    public enum EnemyAnimationState
    {
        Idle,
        Walk,
        Run,
        Attack,
        Death,
        // Name a story sequence uses for Attack.
        ATTACK = Attack
    }

    public enum EnemyBehaviourState
    {
        IdleStanding,
        IdleWandering,
        Chasing,
        Fleeing,
        Attacking,
        Resetting,
        Dead,
        AttackCooldown,
        Dummy
    }

    public enum EnemyBrainType
    {
        Aggressive,
        Passive,
        Paranormal
    }

    public enum EnemySoundsType
    {
        Wolf,
        Paranormal,
        Rabbit,
        AngryRabbit
    }
}
