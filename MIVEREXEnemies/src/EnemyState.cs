/*
 * Holds the per-enemy data that the brains read and write on each update. Instances are pooled,
 * and Reset returns the behaviour, combat, navigation and animation fields to defaults before
 * reuse.
 */
using UnityEngine;
using UnityEngine.AI;
using ALVETRO;
using ALVETRO.Pooling;

namespace MIVEREX.Enemies
{
    public class EnemyState : IPoolElement
    {
        public EnemyBehaviourState BehaviourState;

        public string EnemyID;
        public bool IsAttacking;
        public float IdleTimeRemainingInSeconds;
        public float LatestChasingPathUpdateTime;
        public int CurrentHP;
        public Vector3 SpawnPosition;
        /// <summary>
        /// Null means no aggro point is recorded; the brains set it when aggro begins, and the
        /// paranormal brain clears it when a reset finishes.
        /// </summary>
        public Vector3? LatestAggroPosition;
        /// <summary>
        /// Null means no destination is chosen yet; the brains treat null as a cue to pick a new
        /// one.
        /// </summary>
        public Vector3? TargetPosition;
        public Transform MainTransform;
        public NavMeshAgent NavMeshAgent;
        public BoxCollider Collider;
        public Coroutine AttackRoutine;
        public bool IsSpawned;

        public float TimeUntilDespawnInSeconds;
        public float AttackCooldownRamaining;
        public bool IsHidden;
        public bool ShouldRespawnOnPlayerDeath;
        public EnemyAnimationState CurrentAnimationState;

        /// <summary>
        /// Readonly and created once, so path queries reuse the same object instead of allocating a
        /// new one each time.
        /// </summary>
        public readonly NavMeshPath LatestNavmeshPath = new NavMeshPath();
        public GUID ID;

        /// <summary>
        /// Reset clears MainTransform and NavMeshAgent, so both must be assigned again before the
        /// state is passed to a brain update.
        /// </summary>
        public void Reset()
        {
            AttackCooldownRamaining = 0f;
            
            BehaviourState = EnemyBehaviourState.IdleStanding;
            IsAttacking = false;
            IsHidden = false;
            CurrentHP = 0;
            SpawnPosition = Vector3.zero;
            MainTransform = null;
            LatestAggroPosition = null;
            TargetPosition = null;
            NavMeshAgent = null;

            CurrentAnimationState = EnemyAnimationState.Idle;
        }
    }
}
