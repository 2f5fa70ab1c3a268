/*
 * Drives a passive enemy that never attacks: it stands, wanders near its spawn point and flees
 * from a target that comes within aggro range. Each call reads and writes the shared EnemyState,
 * using TargetPosition both as the wander point and as the flee point. States other than the three
 * handled here are left unchanged.
 */
using MIVEREX.Time;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace MIVEREX.Enemies
{
    public static class EnemyBrainPassive
    {
        public static void Update(EnemyState state, EnemySettings settings, Transform target)
        {
            switch (state.BehaviourState)
            {
                case EnemyBehaviourState.IdleStanding:
                {
                    // Standing clears the destination and the agent's path on every update, so the
                    // enemy stays put even if it arrived while moving.
                    state.TargetPosition = null;
                    state.NavMeshAgent.ResetPath();
                    
                    if (target != null && Vector3.Distance(target.position, state.MainTransform.position) < settings.AggroRange)
                    {
                        state.BehaviourState = EnemyBehaviourState.Fleeing;
                        state.LatestAggroPosition = state.MainTransform.position;
                        state.TargetPosition = null;
                    }
                    else
                    {
                        // When the idle timer runs out, the enemy starts wandering on the next
                        // update.
                        if (state.IdleTimeRemainingInSeconds <= 0f)
                        {
                            state.BehaviourState = EnemyBehaviourState.IdleWandering;
                        }
                        else
                        {
                            state.IdleTimeRemainingInSeconds -= GameTimeController.DeltaTime;
                        }
                    }
                    break;
                }
                case EnemyBehaviourState.IdleWandering:
                {
                    if (target != null && Vector3.Distance(target.position, state.MainTransform.position) < settings.AggroRange)
                    {
                        state.BehaviourState = EnemyBehaviourState.Fleeing;
                        state.LatestAggroPosition = state.MainTransform.position;
                        state.TargetPosition = null;
                    }
                    else
                    {
                        state.NavMeshAgent.speed = settings.IdleWanderingMovementSpeed;

                        if (state.TargetPosition == null)
                        {
                            state.TargetPosition = EnemyController.GetRandomTargetPosition(
                                state.SpawnPosition,
                                settings.WanderingRangeFromInitialPosition,
                                1 << NavMesh.GetAreaFromName("Walkable"));
                            state.NavMeshAgent.SetDestination(state.TargetPosition.Value);
                        }

                        // Arrival is judged by straight-line distance to the wander point, not by
                        // the distance along the path.
                        if (state.TargetPosition != null
                            && Vector3.Distance(state.MainTransform.position, state.TargetPosition.Value) < settings.NewPathThreshold)
                        {
                            state.TargetPosition = null;
                            state.IdleTimeRemainingInSeconds = Random.Range(settings.MinIdleStandingTime, settings.MaxIdleStandingTime);
                            state.BehaviourState = EnemyBehaviourState.IdleStanding;
                        }
                    }
                    break;
                }
                case EnemyBehaviourState.Fleeing:
                {
                    state.NavMeshAgent.speed = settings.ChasingMovementSpeed;

                    // Fleeing stops once the target is gone, the target is beyond AggroResetRange,
                    // or the flee point is within 0.3 units.
                    if (target == null || Vector3.Distance(state.MainTransform.position, target.position) > settings.AggroResetRange || (state.TargetPosition.HasValue && Vector3.Distance(state.MainTransform.position, state.TargetPosition.Value) < .3f))
                    {
                        state.TargetPosition = null;
                        // Moving SpawnPosition to where fleeing ended makes later wandering centre
                        // on this new spot.
                        state.SpawnPosition = state.MainTransform.position;

                        state.IdleTimeRemainingInSeconds = Random.Range(settings.MinIdleStandingTime, settings.MaxIdleStandingTime);
                        state.BehaviourState = EnemyBehaviourState.IdleStanding;
                    }
                    else
                    {
                        // A new flee point is chosen when none exists or when
                        // ChasingPathUpdateFrequencyInSeconds has passed since the last choice.
                        if (state.TargetPosition == null || GameTimeController.GetGameTime() > state.LatestChasingPathUpdateTime + settings.ChasingPathUpdateFrequencyInSeconds)
                        {
                            state.LatestChasingPathUpdateTime = GameTimeController.GetGameTime();

                            // The probe point is 10 units directly away from the target. For an
                            // enemy at (0,0,0) and a target at (3,0,4), the direction is
                            // (-0.6,0,-0.8) and the probe lands at (-6,0,-8), then snaps to the
                            // nearest Walkable navmesh point within 10 units.
                            Vector3 dirVec = (state.MainTransform.position - target.position).normalized;
                            // If sampling fails, TargetPosition keeps its previous value; when
                            // that was null, another attempt is made on the next update.
                            if (NavMesh.SamplePosition(state.MainTransform.position + dirVec * 10f, out var info,
                                    10f, 1 << NavMesh.GetAreaFromName("Walkable")))
                            {
                                state.TargetPosition = info.position;
                                state.NavMeshAgent.SetDestination(info.position);
                            }
                        }
                    }
                    break;
                }
            }
        }
    }
}
