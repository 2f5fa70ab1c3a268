/*
 * Drives the visuals and navigation agent of one enemy. It plays Animancer clips and shapes the
 * wind-up and attack particles to a range and an arc. It shakes the enemy and emits particles on a
 * hit, and tweens the visual child through its death and sinking-out motions. Pausing works by
 * saving the agent's stopped flag in SetPaused(true) and putting it back in SetPaused(false). The
 * visual child's rest rotation is captured the first time a death effect plays, so that
 * ResetToDefaultPosition can restore it when the view is used again.
 */
using System;
using System.Collections.Generic;
using Animancer;
using ALVETRO;
using ALVETRO.Utility;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.AI;

namespace MIVEREX.Enemies
{
    using Debug = UnityEngine.Debug;
    public class EnemyView : GUIDComponent
    {
        [SerializeField] private EnemyID enemyID;
        /// <summary>
        /// Local position that ResetToDefaultPosition puts back on mainVisualObject after the death
        /// and sink tweens have moved it.
        /// </summary>
        [SerializeField] private Vector3 defaultMainVisualObjectLocalPosition;
        [SerializeField] private BoxCollider combatCollider;
        [SerializeField] private SkinnedMeshRenderer meshRenderer;
        [SerializeField] private NavMeshAgent navMeshAgent;
        [SerializeField] private Transform mainVisualObject;
        [SerializeField] private AnimancerComponent animator;
        [SerializeField] private List<ParticleSystem> hitParticles;
        [SerializeField] private bool shouldRespawnOnPlayerDeath;
        [SerializeField] private ParticleSystem attackWindUpVFX;
        [SerializeField] private ParticleSystem attackVFX;
        [SerializeField] private SpriteRenderer attackWindUpIndicator;
        /// <summary>
        /// The wind-up indicator jumps to this local Y height and then rises to the final height
        /// below over 0.15 s while fading in.
        /// </summary>
        [SerializeField] private float attackWindUpIndicatorInitialPositionY = 1.5f;
        [SerializeField] private float attackWindUpIndicatorFinalPositionY = 2f;
        
        public BoxCollider CombatCollider => combatCollider;
        public NavMeshAgent NavMeshAgent => navMeshAgent;
        public EnemyID EnemyID => enemyID;
        public bool ShouldRespawnOnPlayerDeath => shouldRespawnOnPlayerDeath;

        /// <summary>
        /// Set by PlayDisappearEffect and called with this view when the sink tween completes; each
        /// call replaces the previous callback.
        /// </summary>
        private Action<EnemyView> _onDisappearAfterDeathCallback;
        /// <summary>
        /// State returned by the last PlayAnimation call; SetPaused toggles its IsPlaying. It stays
        /// null until a clip has been played.
        /// </summary>
        private AnimancerState _animancerState;
        private Tween _attackAnimation;
        /// <summary>
        /// Agent's isStopped value saved on pause, so that resuming puts back what it was instead
        /// of always letting the agent move.
        /// </summary>
        private bool _wasStopped;
        /// <summary>
        /// Null until PlayDeathEffect first runs; it then holds the rotation from before any death
        /// tween.
        /// </summary>
        private Quaternion? _defaultMainVisualObjectLocalRotation;


        /// <summary>
        /// Cross-fades to the clip over transitionDuration, then rewinds it to the start and sets
        /// its speed. If the animator or the clip is missing, nothing happens and the previous
        /// state keeps playing.
        /// </summary>
        public void PlayAnimation(AnimationClip clip,
            float transitionDuration = 0.25f,
            float speed = 1f)
        {
            if (animator == null)
            {
                return;
            }

            if (clip == null)
            {
                return;
            }

            _animancerState = animator.Play(clip, transitionDuration, FadeMode.FixedSpeed);
            // Animancer gives back the existing state for a clip it already knows, so this forces
            // a replay from the start instead of carrying on mid-clip.
            _animancerState.NormalizedTime = 0;
            _animancerState.Speed = speed;
        }


        /// <summary>
        /// Freezes or unfreezes both the current animation state and the navigation agent. Nothing
        /// happens while the object is inactive in the hierarchy.
        /// </summary>
        public void SetPaused(bool isPaused)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (_animancerState != null)
            {
                _animancerState.IsPlaying = !isPaused;
            }

            // This shouldn't normally be the case, but pausing the game (freezing the view) and then
            // un-pausing can put some NavAgents into a weird state where that agent will not work correctly
            // until it is re-warped on the navmesh.
            if (!navMeshAgent.isOnNavMesh)
            {
                // Re-warping is tried only once. If the agent is still off the mesh, an error is
                // logged, but the stopped flag below is still written.
                PlaceOnNavmesh();
                if (!navMeshAgent.isOnNavMesh)
                {
                    Debug.LogError("I'm being paused while I am not on the navmesh! I am " + gameObject.name);
                }
            }

            if (isPaused)
            {
                // The old value must be saved before forcing the stop; reversing the order would
                // always save true.
                _wasStopped = navMeshAgent.isStopped;
                navMeshAgent.isStopped = true;
            }
            else
            {
                navMeshAgent.isStopped = _wasStopped;
            }
        }

        /// <summary>
        /// Restores the visual child's local position. The rotation is restored only once a death
        /// has captured it; before the first death it is left untouched.
        /// </summary>
        public void ResetToDefaultPosition()
        {
            mainVisualObject.localPosition = defaultMainVisualObjectLocalPosition;
            if (_defaultMainVisualObjectLocalRotation.HasValue)
            {
                mainVisualObject.localRotation = _defaultMainVisualObjectLocalRotation.Value;
            }
        }

        /// <summary>
        /// Shows the wind-up warning. The indicator sprite turns toward the main camera, fades in
        /// while rising over 0.15 s, holds for 0.3 s and fades out over 0.15 s, 0.6 s in all. The
        /// wind-up particles are then sized and aimed the same way as in PlayAttackVFX.
        /// </summary>
        public void PlayWindUpVFX(float range, float angle)
        {
            if (attackWindUpIndicator != null)
            {
                attackWindUpIndicator.transform.LookAt(Camera.main.transform);
                attackWindUpIndicator.gameObject.SetActive(true);
                // Zero-length tweens snap the alpha to 0 and the height to its start value before
                // the sequence begins.
                attackWindUpIndicator.DOFade(0, 0f);
                attackWindUpIndicator.transform.DOLocalMoveY(attackWindUpIndicatorInitialPositionY, 0f);
                var sequence = DOTween.Sequence();
                // Insert at time 0 runs the rise alongside the fade-in rather than after it.
                sequence.Append(attackWindUpIndicator.DOFade(1, .15f))
                    .Insert(0, attackWindUpIndicator.transform.DOLocalMoveY(attackWindUpIndicatorFinalPositionY, .15f))
                    .AppendInterval(0.3f)
                    .Append(attackWindUpIndicator.DOFade(0, .15f));
                sequence.Play();
            }

            if (attackWindUpVFX == null)
            {
                return;
            }

            // A uniform scale sets the reach to range. The Y turn moves back by half the arc, so
            // the arc keeps its middle at one direction: angle 90 turns by 45°, angle 180 turns by
            // 0°.
            attackWindUpVFX.transform.localScale = Vector3.one * range;
            attackWindUpVFX.transform.localRotation = Quaternion.Euler(0, 90 - angle / 2, 0);
            // shape is a struct wrapper over the particle system's shape module, so setting arc
            // through this copy still changes the system.
            var shape = attackWindUpVFX.shape;
            shape.arc = angle;
            attackWindUpVFX.Play();
        }

        public void StopWindUpVFX()
        {
            if (attackWindUpVFX == null)
            {
                return;
            }

            attackWindUpVFX.Stop();
        }

        /// <summary>
        /// Uses the same sizing and arc rule as the wind-up particles, applied to the attack
        /// particles.
        /// </summary>
        public void PlayAttackVFX(float range, float angle)
        {
            if (attackVFX == null)
            {
                return;
            }

            attackVFX.transform.localScale = Vector3.one * range;
            attackVFX.transform.localRotation = Quaternion.Euler(0, 90 - angle / 2, 0);
            var shape = attackVFX.shape;
            shape.arc = angle;
            attackVFX.Play();
        }

        public void StopAttackVFX()
        {
            if (attackVFX == null)
            {
                return;
            }

            attackVFX.Stop();
        }

        public void PlayHitEffect()
        {
            // Shakes the root transform for 1 s with strength 0.1 on X, 0.25 on Z and none on Y,
            // fading out as it ends.
            transform.DOShakePosition(1, new Vector3(0.1f, 0f, 0.25f), 10, 90, false, true, ShakeRandomnessMode.Harmonic).Play();
            // Every listed hit particle system is played on every hit.
            foreach (ParticleSystem particle in hitParticles)
            {
                particle.Play();
            }
        }

        /// <summary>
        /// Tips the visual child over in 0.33 s: it moves to local X -0.8 and Z -1 and rotates to
        /// (0, -90, 90).
        /// </summary>
        public void PlayDeathEffect()
        {
            // Captured only once, so a later death does not record an already-tipped pose as the
            // default.
            if (!_defaultMainVisualObjectLocalRotation.HasValue)
            {
                _defaultMainVisualObjectLocalRotation = mainVisualObject.localRotation;
            }
            mainVisualObject.DOLocalMoveZ(-1, 0.33f);
            mainVisualObject.DOLocalMoveX(-0.8f, 0.33f);
            mainVisualObject.DOLocalRotate(new Vector3(0, -90, 90), 0.33f, RotateMode.Fast);
        }

        /// <summary>
        /// Sinks the visual child to local Y -1 over 2 s, starting after delay seconds, then calls
        /// onEnd with this view.
        /// </summary>
        public void PlayDisappearEffect(Action<EnemyView> onEnd, float delay)
        {
            _onDisappearAfterDeathCallback = onEnd;
            mainVisualObject.DOLocalMoveY(-1, 2f).SetDelay(delay)
                .OnComplete(() => { _onDisappearAfterDeathCallback(this); }).Play();
        }

        public void SetMeshRendererOn(bool enabled)
        {
            meshRenderer.enabled = enabled;
        }

        /// <summary>
        /// The Button attribute also lets this be run from the inspector.
        /// </summary>
        [Button]
        public void PlaceOnNavmesh()
        {
            // Looks for the nearest navmesh point within 5 units in any area and warps the agent
            // there. Both failures only log and leave the agent where it was.
            if (NavMesh.SamplePosition(transform.position, out NavMeshHit hit, 5f, NavMesh.AllAreas))
            {
                if (navMeshAgent.Warp(hit.position))
                {
                    Debug.Log($"Placed enemy {gameObject.name} on the navmesh.");
                }
                else
                {
                    Debug.Log($"Failed to warp enemy {gameObject.name} on the navmesh.");    
                }
            }
            else
            {
                Debug.LogError($"Couldn't place enemy {gameObject.name} on the navmesh.");
            }
        }
    }
}
