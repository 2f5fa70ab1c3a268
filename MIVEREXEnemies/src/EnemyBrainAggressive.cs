/*
 * Drives an aggressive enemy as a state machine that runs once per call. Update reads and writes
 * the shared EnemyState and steers its NavMeshAgent between standing idle, wandering near the
 * spawn point, chasing the target, returning to where aggro started, attacking and cooling down.
 * Each transition made in Update returns at once, so the new state's logic first runs on the next
 * call. Attacks run in a coroutine that owns the Attacking phase until it sets AttackCooldown,
 * while Update keeps counting the cooldown down on every call.
 */
using System.Collections;
using ALVETRO;
using MIVEREX.Combat;
using MIVEREX.Time;
using UnityEngine;
using UnityEngine.AI;

namespace MIVEREX.Enemies
{
    /// <summary>
    /// Wrapper class containing methods for aggressive Wandering, Chasing, and Attacking behaviour of the Enemy
    /// </summary>
    public static class EnemyBrainAggressive
    {
        /// <summary>
        /// Builds a query filter limited to the Walkable area bit and to the agent type at the
        /// given NavMesh settings index. It then returns whether NavMesh.CalculatePath found a
        /// path, which fills the passed path object.
        /// </summary>
        private static bool CalculatePath(Vector3 from, Vector3 to, int agentSettingsIndex, NavMeshPath path)
        {
            NavMeshQueryFilter filter = new NavMeshQueryFilter
            {
                areaMask = 1 << NavMesh.GetAreaFromName("Walkable"),
                agentTypeID = NavMesh.GetSettingsByIndex(agentSettingsIndex).agentTypeID
            };
            return NavMesh.CalculatePath(from, to, filter, path);
        }

        public static void Update(
            EnemyState state,
            EnemySettings settings,
            Transform target)
        {
            // Death is detected once: on the transition call the agent is stopped and the method
            // returns. Later calls fall through to the Dead case, which keeps the agent stopped.
            if (state.CurrentHP <= 0 && state.BehaviourState != EnemyBehaviourState.Dead)
            {
                state.BehaviourState = EnemyBehaviourState.Dead;
                state.NavMeshAgent.isStopped = true;
                return;
            }

            // The cooldown ticks down in every state and is floored at zero; e.g. 0.3 remaining
            // with a 0.5 delta becomes 0 rather than -0.2.
            state.AttackCooldownRamaining =
                Mathf.Clamp(state.AttackCooldownRamaining - GameTimeController.DeltaTime, 0.0f, float.MaxValue);

            switch (state.BehaviourState)
            {
                case EnemyBehaviourState.IdleStanding:
                {
                    // Aggro needs a target within AggroRange and a finished cooldown, so an enemy
                    // that just attacked won't re-aggro from idle until the cooldown runs out. The
                    // current position is recorded as the anchor for the later reset-distance
                    // check.
                    if (target != null &&
                        Vector3.Distance(target.position, state.MainTransform.position) < settings.AggroRange &&
                        state.AttackCooldownRamaining <= 0.0f)
                    {
                        state.BehaviourState = EnemyBehaviourState.Chasing;
                        state.LatestAggroPosition = state.MainTransform.position;
                        state.TargetPosition = null;
                        EnemyController.PropagateAggroAroundEnemy(state, settings);
                        return;
                    }

                    if (state.IdleTimeRemainingInSeconds <= 0.0f)
                    {
                        state.BehaviourState = EnemyBehaviourState.IdleWandering;
                        return;
                    }

                    // The timer is decremented after the check, so the switch to wandering happens
                    // on the first call after it reaches zero or below.
                    state.IdleTimeRemainingInSeconds -= GameTimeController.DeltaTime;
                    break;
                }
                case EnemyBehaviourState.IdleWandering:
                {
                    if (target != null &&
                        Vector3.Distance(target.position, state.MainTransform.position) < settings.AggroRange &&
                        state.AttackCooldownRamaining <= 0.0f)
                    {
                        state.BehaviourState = EnemyBehaviourState.Chasing;
                        state.LatestAggroPosition = state.MainTransform.position;
                        state.TargetPosition = null;
                        EnemyController.PropagateAggroAroundEnemy(state, settings);
                        return;
                    }

                    state.NavMeshAgent.speed = settings.IdleWanderingMovementSpeed;
                    if (state.TargetPosition == null)
                    {
                        // A new random destination around the spawn point is picked only when none
                        // is set, so the agent keeps one goal until it arrives.
                        state.TargetPosition = EnemyController.GetRandomTargetPosition(state.SpawnPosition,
                            settings.WanderingRangeFromInitialPosition, 1 << NavMesh.GetAreaFromName("Humanoid"));
                        state.NavMeshAgent.SetDestination(state.TargetPosition.Value);
                    }

                    // pathPending is checked first because remainingDistance may not reflect the
                    // new destination until the path is computed. Arriving sets a random idle time
                    // and goes back to standing.
                    if (!state.NavMeshAgent.pathPending &&
                        state.NavMeshAgent.remainingDistance < settings.NewPathThreshold)
                    {
                        state.TargetPosition = null;
                        state.IdleTimeRemainingInSeconds = Random.Range(settings.MinIdleStandingTime,
                            settings.MaxIdleStandingTime);
                        state.BehaviourState = EnemyBehaviourState.IdleStanding;
                        return;
                    }

                    break;
                }
                case EnemyBehaviourState.Chasing:
                {
                    // If Chasing is entered without an aggro anchor, the current position becomes
                    // the anchor.
                    state.LatestAggroPosition ??= state.MainTransform.position;
                    state.NavMeshAgent.speed = settings.ChasingMovementSpeed;
                    // Within AttackStartRange the agent is halted fully (stopped flag, zero speed,
                    // zero velocity) so it doesn't slide during the attack. Chasing clears
                    // isStopped again when it next refreshes the path.
                    if (Vector3.Distance(state.MainTransform.position, target.position) < settings.AttackStartRange)
                    {
                        state.NavMeshAgent.isStopped = true;
                        state.NavMeshAgent.speed = 0.0f;
                        state.NavMeshAgent.velocity = Vector3.zero;
                        state.BehaviourState = EnemyBehaviourState.Attacking;
                        return;
                    }

                    // Both conditions must hold to give up: the enemy has strayed more than
                    // AggroResetRange from its anchor, and the target is beyond ChasingRange. For
                    // example, an enemy far from its anchor whose target is still close keeps
                    // chasing.
                    if (Vector3.Distance(state.LatestAggroPosition.Value, state.MainTransform.position) >
                        settings.AggroResetRange &&
                        Vector3.Distance(state.MainTransform.position, target.position) > settings.ChasingRange)
                    {
                        state.BehaviourState = EnemyBehaviourState.Resetting;
                        state.TargetPosition = null;
                        return;
                    }

                    // Re-pathing is throttled to once per ChasingPathUpdateFrequencyInSeconds of
                    // game time. It also happens at once when TargetPosition is null, which the
                    // attack routine sets, so the agent restarts right after an attack.
                    if (state.TargetPosition == null ||
                        GameTimeController.GetGameTime() - state.LatestChasingPathUpdateTime >
                        settings.ChasingPathUpdateFrequencyInSeconds)
                    {
                        state.TargetPosition = target.position;
                        state.LatestChasingPathUpdateTime = GameTimeController.GetGameTime();
                        state.NavMeshAgent.isStopped = false;
                        state.NavMeshAgent.destination = target.position;
                    }

                    break;
                }
                case EnemyBehaviourState.Resetting:
                {
                    state.NavMeshAgent.speed = settings.ChasingMovementSpeed;
                    // Re-aggro while returning skips the cooldown check and keeps the original
                    // anchor, so the reset distance is still measured from where the first aggro
                    // happened.
                    if (target != null &&
                        Vector3.Distance(target.position, state.MainTransform.position) < settings.AggroRange)
                    {
                        state.BehaviourState = EnemyBehaviourState.Chasing;
                        state.TargetPosition = null;
                        return;
                    }

                    // The anchor becomes the destination; reaching it clears the anchor and
                    // returns to idle standing with a fresh random idle time.
                    if (state.TargetPosition == null)
                    {
                        state.TargetPosition = state.LatestAggroPosition;
                        state.NavMeshAgent.SetDestination(state.TargetPosition.Value);
                    }

                    if (state.NavMeshAgent.remainingDistance < settings.NewPathThreshold)
                    {
                        state.TargetPosition = null;
                        state.IdleTimeRemainingInSeconds = Random.Range(settings.MinIdleStandingTime,
                            settings.MaxIdleStandingTime);
                        state.BehaviourState = EnemyBehaviourState.IdleStanding;
                        state.LatestAggroPosition = null;
                        return;
                    }

                    break;
                }
                case EnemyBehaviourState.Attacking:
                {
                    // IsAttacking stops a second coroutine from starting on later calls. Update
                    // does nothing else in this state, so only the routine moves it on.
                    if (state.IsAttacking == false)
                    {
                        state.MainTransform.LookAt(target);
                        state.IsAttacking = true;
                        state.AttackRoutine =
                            CoroutineUtility.StartRoutine(AttackRoutine(state, settings, target));
                    }
                    break;
                }
                case EnemyBehaviourState.AttackCooldown:
                {
                    if (state.AttackCooldownRamaining <= 0.0f)
                    {
                        state.BehaviourState = EnemyBehaviourState.Chasing;
                        return;
                    }

                    break;
                }
                case EnemyBehaviourState.Dead:
                    state.NavMeshAgent.isStopped = true;
                    break;
                case EnemyBehaviourState.Fleeing:
                    break;
            }
        }

        /// <summary>
        /// Runs one attack: a wind-up, a single cone hit, a wind-down, then a random cooldown.
        /// Phase times are divided by AttackSpeedMultiplier; e.g. a 0.8 s wind-up at multiplier 2
        /// lasts 0.4 s of game time. Events fire in order: wind-up, active attack, wind-down,
        /// attack ended.
        /// </summary>
        private static IEnumerator AttackRoutine(EnemyState state, EnemySettings settings, Transform target)
        {
            EnemyController.OnEnemyStartedWindUp.Invoke(state);

            float attackSpeedMultiplier = settings.AttackSpeedMultiplier;
            float attackWindUpTimeInSeconds = settings.AttackWindUpTimeInSeconds / attackSpeedMultiplier;

            // Counts down by GameTimeController's delta once per yielded frame, so the wait
            // follows game time.
            while (attackWindUpTimeInSeconds > 0)
            {
                attackWindUpTimeInSeconds -= GameTimeController.DeltaTime;
                yield return null;
            }

            EnemyController.OnEnemyStartedActiveAttack.Invoke(state);
            // The cone is flattened to the XZ plane from the enemy's position and facing, and its
            // height is an offset above the enemy. The hit result is discarded.
            CombatController.PerformConeAttack(Faction.Enemy,
                new AttackCone
                {
                    AttackerTransform = state.MainTransform,
                    Angle = settings.AttackAngle,
                    AttackerWorldPositionXZ = state.MainTransform.position.xz(),
                    ConeDepth = settings.AttackConeDepth,
                    ConeWorldPositionY = state.MainTransform.position.y + settings.AttackConeWorldPositionY,
                    ForwardDirectionXZ = state.MainTransform.forward.xz(),
                    Range = settings.AttackRange
                }, settings.AttackDamage, out _);

            EnemyController.OnEnemyStartedWindDown.Invoke(state);

            float attackWindDownTimeInSeconds = settings.AttackWindDownTimeInSeconds / attackSpeedMultiplier;
            while (attackWindDownTimeInSeconds > 0)
            {
                attackWindDownTimeInSeconds -= GameTimeController.DeltaTime;
                yield return null;
            }

            // Clearing TargetPosition makes Chasing re-path at once after the cooldown. Setting
            // AttackCooldown hands control back to Update, which returns to Chasing when the
            // cooldown reaches zero.
            state.AttackCooldownRamaining = Random.Range(settings.AttackCooldownTimeInSecondsMin,
                settings.AttackCooldownTimeInSecondsMax);
            state.TargetPosition = null;
            state.IsAttacking = false;
            state.BehaviourState = EnemyBehaviourState.AttackCooldown;
            EnemyController.OnEnemyAttackEnded.Invoke(state);
        }
    }
}
