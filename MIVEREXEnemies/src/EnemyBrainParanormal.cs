/*
 * Drives one paranormal enemy per call as a state machine over BehaviourState, using the enemy's
 * state, its settings and the current target. Idle enemies alternate between standing and
 * wandering around their spawn point. A target within aggro range that has a complete navmesh path
 * switches them to chasing and spreads aggro to nearby enemies. Chasing throttles path
 * recalculation, moves to resetting when led too far from where aggro began, and starts attacking
 * in range. Attacking hands off to a coroutine that times the wind-up, performs a cone attack and
 * the wind-down, then sets the cooldown.
 */
using System.Collections;
using MIVEREX.Combat;
using ALVETRO;
using MIVEREX.Time;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace MIVEREX.Enemies
{
    public static class EnemyBrainParanormal
    {
        /// <summary>
        /// Limits the query to the navmesh area named "Walkable" by turning its area index into a
        /// one-bit mask, and to agent type 0. The corners are written into the supplied path, and
        /// the return value reports whether a path was found.
        /// </summary>
        private static bool CalculatePath(Vector3 from, Vector3 to, NavMeshPath path)
        {
            NavMeshQueryFilter filter = new NavMeshQueryFilter()
            {
                areaMask = 1 << NavMesh.GetAreaFromName("Walkable"),
                agentTypeID = 0
            };
            return NavMesh.CalculatePath(from, to, filter, path);
        }

        public static void Update(EnemyState state, EnemySettings settings, Transform target)
        {
            // Death takes priority over every state: the first update with zero or less HP
            // switches to Dead and stops the agent, and later updates fall through to the Dead
            // case.
            if (state.CurrentHP <= 0 && state.BehaviourState != EnemyBehaviourState.Dead)
            {
                state.BehaviourState = EnemyBehaviourState.Dead;
                state.NavMeshAgent.isStopped = true;
                return;
            }

            switch (state.BehaviourState)
            {
                case EnemyBehaviourState.IdleStanding:
                {
                    // Aggro needs all three conditions; requiring PathComplete means a target that
                    // is close but unreachable does not start a chase.
                    if (target != null && Vector3.Distance(target.position, state.MainTransform.position) < settings.AggroRange
                                       && CalculatePath(state.MainTransform.position, target.position, state.LatestNavmeshPath)
                                       && state.LatestNavmeshPath.status == NavMeshPathStatus.PathComplete)
                    {
                        state.BehaviourState = EnemyBehaviourState.Chasing;
                        state.LatestAggroPosition = state.MainTransform.position;
                        // Clearing TargetPosition makes the Chasing case pick up the live target
                        // position on its next update.
                        state.TargetPosition = null;
                        EnemyController.PropagateAggroAroundEnemy(state, settings);
                        break;
                    }

                    // The timer counts down by game delta time each update, and the switch to
                    // wandering happens on the first update after it reaches zero or below.
                    if (state.IdleTimeRemainingInSeconds <= 0f)
                    {
                        state.BehaviourState = EnemyBehaviourState.IdleWandering;
                    }
                    else
                    {
                        state.IdleTimeRemainingInSeconds -= GameTimeController.DeltaTime;
                    }

                    break;
                }
                case EnemyBehaviourState.IdleWandering:
                {
                    // Same aggro check as while standing, so wandering is interrupted as soon as a
                    // reachable target is in range.
                    if (target != null && Vector3.Distance(target.position, state.MainTransform.position) < settings.AggroRange
                                       && CalculatePath(state.MainTransform.position, target.position, state.LatestNavmeshPath)
                                       && state.LatestNavmeshPath.status == NavMeshPathStatus.PathComplete)
                    {
                        state.BehaviourState = EnemyBehaviourState.Chasing;
                        state.LatestAggroPosition = state.MainTransform.position;
                        state.TargetPosition = null;
                        EnemyController.PropagateAggroAroundEnemy(state, settings);
                        break;
                    }

                    state.NavMeshAgent.speed = settings.IdleWanderingMovementSpeed;

                    // A null TargetPosition means no wander point is chosen yet, so one is picked
                    // around the spawn position and sent to the agent once; later updates only
                    // watch the remaining distance.
                    if (state.TargetPosition == null)
                    {
                        state.TargetPosition = EnemyController.GetRandomTargetPosition(state.SpawnPosition, settings.WanderingRangeFromInitialPosition, 1 << NavMesh.GetAreaFromName("Humanoid"));
                        state.NavMeshAgent.SetDestination(state.TargetPosition.Value);
                    }
                    // remainingDistance is measured along the agent's path; once it drops under
                    // NewPathThreshold, the enemy stands for a random time between the min and max
                    // idle times before wandering again.
                    if (state.NavMeshAgent.remainingDistance < settings.NewPathThreshold)
                    {
                        state.TargetPosition = null;
                        state.IdleTimeRemainingInSeconds = Random.Range(settings.MinIdleStandingTime, settings.MaxIdleStandingTime);
                        state.BehaviourState = EnemyBehaviourState.IdleStanding;
                    }
                    break;
                }
                case EnemyBehaviourState.Chasing:
                {
                    if (state.LatestAggroPosition == null)
                    {
                        state.LatestAggroPosition = state.MainTransform.position;
                    }
                    
                    state.NavMeshAgent.speed = settings.ChasingMovementSpeed;

                    // An attack starts when either the remembered chase point or the live target
                    // is closer than AttackStartRange; speed and velocity are zeroed so the agent
                    // halts at once instead of sliding.
                    if (state.TargetPosition != null)
                    {
                        if (Vector3.Distance(state.MainTransform.position, state.TargetPosition.Value) < settings.AttackStartRange ||
                            Vector3.Distance(state.MainTransform.position, target.position) < settings.AttackStartRange)
                        {
                            state.BehaviourState = EnemyBehaviourState.Attacking;
                            state.NavMeshAgent.speed = 0f;
                            state.NavMeshAgent.velocity = Vector3.zero;
                            break;
                        }
                    }

                    // Resetting needs both conditions: the enemy has moved more than
                    // AggroResetRange from where aggro started, and the chase point is more than
                    // ChasingRange away. With AggroResetRange 20 and ChasingRange 15, an enemy 25
                    // units from its aggro spot but 10 from the chase point keeps chasing.
                    if (state.TargetPosition != null && state.LatestAggroPosition != null && Vector3.Distance(state.LatestAggroPosition.Value, state.MainTransform.position) > settings.AggroResetRange && Vector3.Distance(state.MainTransform.position, state.TargetPosition.Value) > settings.ChasingRange)
                    {
                        state.BehaviourState = EnemyBehaviourState.Resetting;
                        state.TargetPosition = null;
                        break;
                    }

                    // Throttles path updates: with a frequency of 0.5 seconds and a last update at
                    // 10.0, an update at 10.3 keeps the current path while one at 10.6
                    // recalculates. An agent without a path recalculates regardless of time.
                    if (state.TargetPosition != null && GameTimeController.GetGameTime() <= state.LatestChasingPathUpdateTime + settings.ChasingPathUpdateFrequencyInSeconds &&
                        state.NavMeshAgent.hasPath)
                        break;

                    // The chase point is refreshed to the target's position only when none is set
                    // or the agent's current path is invalid or complete; otherwise the path is
                    // recalculated toward the previous point.
                    if (state.TargetPosition == null || state.NavMeshAgent.pathStatus == NavMeshPathStatus.PathInvalid || state.NavMeshAgent.pathStatus == NavMeshPathStatus.PathComplete)
                    {
                        state.TargetPosition = target.position;
                    }

                    // The timestamp is stored here so the throttle above measures from this
                    // recalculation.
                    state.LatestChasingPathUpdateTime = GameTimeController.GetGameTime();
                    // The shared LatestNavmeshPath is filled by the query and then assigned to the
                    // agent.
                    CalculatePath(state.MainTransform.position, state.TargetPosition.Value, state.LatestNavmeshPath);
                    state.NavMeshAgent.SetPath(state.LatestNavmeshPath);

                    break;
                }

                case EnemyBehaviourState.Resetting:
                {
                    state.NavMeshAgent.speed = settings.ChasingMovementSpeed;
                    // While returning, a target back within AggroRange resumes the chase at once;
                    // unlike the idle states, no path check is made here.
                    if (target != null)
                    {
                        if (Vector3.Distance(target.position, state.MainTransform.position) < settings.AggroRange)
                        {
                            state.BehaviourState = EnemyBehaviourState.Chasing;
                            state.TargetPosition = null;
                            break;
                        }
                    }

                    // The walk-back destination is set once, to the position where aggro began.
                    if (state.TargetPosition == null && state.LatestAggroPosition != null)
                    {
                        state.TargetPosition = state.LatestAggroPosition;
                        state.NavMeshAgent.SetDestination(state.TargetPosition.Value);
                    }

                    // On arrival LatestAggroPosition is cleared as well, so the next chase records
                    // a fresh starting point.
                    if (state.NavMeshAgent.remainingDistance < settings.NewPathThreshold)
                    {
                        state.TargetPosition = null;
                        state.IdleTimeRemainingInSeconds = Random.Range(settings.MinIdleStandingTime, settings.MaxIdleStandingTime);
                        state.BehaviourState = EnemyBehaviourState.IdleStanding;
                        state.LatestAggroPosition = null;
                    }
                    
                    break;
                }
                case EnemyBehaviourState.Attacking:
                {
                    // IsAttacking keeps later updates from starting a second coroutine while the
                    // first one runs.
                    if (!state.IsAttacking)
                    {
                        if (state.TargetPosition != null)
                        {
                            state.MainTransform.LookAt(state.TargetPosition.Value);
                        }
                        
                        state.IsAttacking = true;
                        state.NavMeshAgent.isStopped = true;
                        // The callback runs at the end of the coroutine, resumes the agent and
                        // clears the chase point. Because it runs after the coroutine sets
                        // AttackCooldown, its assignment of Chasing is the state that remains.
                        state.AttackRoutine = CoroutineUtility.StartRoutine(AttackRoutine(state, settings, target, (enemyState, _, _) =>
                        {
                            enemyState.NavMeshAgent.isStopped = false;
                            enemyState.BehaviourState = EnemyBehaviourState.Chasing;
                            enemyState.IsAttacking = false;
                            enemyState.TargetPosition = null;
                        }));
                    }
                    break;
                }
                case EnemyBehaviourState.AttackCooldown:
                {
                    // The clamp keeps the remaining time from going below zero; the switch to
                    // IdleStanding happens on the following update once it reads zero.
                    if (state.AttackCooldownRamaining > 0f)
                    {
                        state.AttackCooldownRamaining = Mathf.Clamp(state.AttackCooldownRamaining - GameTimeController.DeltaTime, 0f, float.MaxValue);
                    }
                    else
                    {
                        state.BehaviourState = EnemyBehaviourState.IdleStanding;
                    }

                    break;
                }
                case EnemyBehaviourState.Dead:
                {
                    state.NavMeshAgent.isStopped = true;
                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs across frames: each loop yields once per frame and subtracts game delta time. Both
        /// phase durations are divided by AttackSpeedMultiplier, read once at the start, so a 0.6
        /// second wind-up with a multiplier of 1.5 lasts about 0.4 seconds. Events fire at wind-up
        /// start, active attack, wind-down and end, in that order.
        /// </summary>
        private static IEnumerator AttackRoutine(EnemyState state, EnemySettings settings, Transform target, System.Action<EnemyState, EnemySettings, Transform> onFinished = null)
        {
            float damage;
            EnemyController.OnEnemyStartedWindUp.Invoke(state);

            float currentAttackSpeedMultiplier = settings.AttackSpeedMultiplier;
            
            float windUpTimeRemaining = settings.AttackWindUpTimeInSeconds / currentAttackSpeedMultiplier;
            while (windUpTimeRemaining > 0)
            {
                windUpTimeRemaining -= GameTimeController.DeltaTime;
                yield return null;
            }

            EnemyController.OnEnemyStartedActiveAttack.Invoke(state);

            // The cone uses the enemy's position and facing at the moment the wind-up ends, not at
            // the moment the attack began.
            AttackCone attackCone = new AttackCone()
            {
                AttackerTransform = state.MainTransform,
                Angle = settings.AttackAngle,
                AttackerWorldPositionXZ = state.MainTransform.position.xz(),
                ConeDepth = settings.AttackConeDepth,
                ConeWorldPositionY = state.MainTransform.position.y + settings.AttackConeWorldPositionY,
                ForwardDirectionXZ = state.MainTransform.forward.xz(),
                Range = settings.AttackRange
            };
            // The hit is resolved by the combat system for the enemy faction; the out result is
            // discarded.
            CombatController.PerformConeAttack(Faction.Enemy, attackCone, settings.AttackDamage, out _);

            EnemyController.OnEnemyStartedWindDown.Invoke(state);

            float windDownTimeRemaining = settings.AttackWindDownTimeInSeconds / currentAttackSpeedMultiplier;
            while (windDownTimeRemaining > 0)
            {
                windDownTimeRemaining -= GameTimeController.DeltaTime;
                yield return null;
            }

            // The cooldown gets a random length between min and max, and the attack fields are
            // reset before onFinished so the callback sees a finished attack.
            state.AttackCooldownRamaining = Random.Range(settings.AttackCooldownTimeInSecondsMin, settings.AttackCooldownTimeInSecondsMax);
            state.TargetPosition = null;
            state.IsAttacking = false;
            state.BehaviourState = EnemyBehaviourState.AttackCooldown;

            onFinished?.Invoke(state, settings, target);
            
            EnemyController.OnEnemyAttackEnded.Invoke(state);
        }
    }
}
