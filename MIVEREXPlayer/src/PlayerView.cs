/*
 * Drives a player character's visuals in Unity: it plays clips through Animancer, fires hit and
 * block particle systems, exposes the combat collider, footprint decal view and foot transforms,
 * and fades materials over time on death. PlayAnimation stores the returned state, which
 * SetAnimationSpeed then changes, so calling SetAnimationSpeed before any PlayAnimation throws a
 * NullReferenceException. DesaturateCharacter reads the property names given to
 * SetMaterialPropertiesForDeath on every frame, so that list must be set first.
 */
using System.Collections;
using System.Collections.Generic;
using Animancer;
using UnityEngine;

namespace MIVEREX.Player
{
    using Time = UnityEngine.Time;
    public class PlayerView : MonoBehaviour
    {
        [SerializeField] private AnimancerComponent animator;
        [SerializeField] private BoxCollider combatCollider;
        [SerializeField] private MeshRenderer[] playerMeshRenderers;
        [SerializeField] private SkinnedMeshRenderer[] playerSkinnedMeshRenderers;
        [SerializeField] private ParticleSystem[] hitPartciles;
        [SerializeField] private ParticleSystem[] blockParticles;
        [SerializeField] private Transform[] feetTransform;
        [SerializeField] private FootprintDecalView footprintDecalView;

        private IReadOnlyList<string> _materialPropsForDeath;
        private AnimancerState _animancerState;

        public BoxCollider CombatCollider => combatCollider;

        public FootprintDecalView FootprintDecalView => footprintDecalView;
        
        public void SetMaterialPropertiesForDeath(IReadOnlyList<string> materialPropsForDeath)
        {
            _materialPropsForDeath = materialPropsForDeath;
        }

        public void PlayAnimation(AnimationClip clip, float transitionDuration = 0.2f, float speed = 1f)
        {
            _animancerState = animator.Play(clip, transitionDuration);
            // Resetting NormalizedTime makes a clip that is already playing restart from its
            // beginning instead of carrying on from where it was.
            _animancerState.NormalizedTime = 0;
            _animancerState.Speed = speed;
        }

        public void SetAnimationSpeed(float speed)
        {
            _animancerState.Speed = speed;
        }

        public void DesaturateCharacter()
        {
            // One coroutine per renderer: each one walks all of that renderer's materials.
            foreach (var playerMeshRenderer in playerMeshRenderers)
            {
                StartCoroutine(AnimateMaterialColors(playerMeshRenderer));
            }

            // Skinned renderers use a different coroutine, which lowers saturation instead of
            // brightness.
            foreach (var playerSkinnedMeshRenderer in playerSkinnedMeshRenderers)
            {
                StartCoroutine(AnimateSkinnedMaterialColors(playerSkinnedMeshRenderer));
            }
        }

        public void PlayHitEffect()
        {
            foreach (var hitPartcile in hitPartciles)
            {
                hitPartcile.Play();
            }
        }
        
        public void PlayBlockEffect()
        {
            foreach (var blockParticle in blockParticles)
            {
                blockParticle.Play();
            }
        }
        
        /// <summary>
        /// The index must be within feetTransform's bounds, or the array access throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Transform GetFootTransform(int footIndex)
        {
            return feetTransform[footIndex];
        }
        
        /// <summary>
        /// Runs until the summed deltaTime reaches 1, which is about one second of frames. Each
        /// frame it lowers the HSV value of every listed color property by deltaTime/4, so the
        /// total drop is about 0.25, clamped at 0. For example, a value of 0.8 ends near 0.55.
        /// </summary>
        private IEnumerator AnimateMaterialColors(MeshRenderer targetMeshRenderer)
        {
            float progress = 0f;

            while (progress < 1f)
            {
                progress += Time.deltaTime;

                // Reading materials gives this renderer its own material instances, so the fade
                // does not change shared material assets.
                for (int i = 0; i < targetMeshRenderer.materials.Length; i++)
                {
                    foreach (var materialPropsForDeath in _materialPropsForDeath)
                    {
                        var color = targetMeshRenderer.materials[i].GetColor(materialPropsForDeath);
                        Color.RGBToHSV(color, out var h, out var s, out var v);
                        v = Mathf.Clamp(v - Time.deltaTime / 4, 0, float.MaxValue);
                        color = Color.HSVToRGB(h, s, v);

                        targetMeshRenderer.materials[i].SetColor(materialPropsForDeath, color);
                    }
                }

                // Yielding null resumes on the next frame, which spreads the fade across frames.
                yield return null;
            }
        }
        
        /// <summary>
        /// Each frame it lowers saturation by deltaTime/8, about 0.125 in total over roughly a
        /// second. The clamp holds saturation at 0.15 or above, so 0.5 ends near 0.375 and 0.2
        /// stops at 0.15. A color already below 0.15 is raised to 0.15.
        /// </summary>
        private IEnumerator AnimateSkinnedMaterialColors(SkinnedMeshRenderer targetMeshRenderer)
        {
            float progress = 0f;

            while (progress < 1f)
            {
                progress += Time.deltaTime;

                for (int i = 0; i < targetMeshRenderer.materials.Length; i++)
                {
                    foreach (var materialPropsForDeath in _materialPropsForDeath)
                    {
                        var color = targetMeshRenderer.materials[i].GetColor(materialPropsForDeath);
                        Color.RGBToHSV(color, out var h, out var s, out var v);
                        s = Mathf.Clamp(s - Time.deltaTime / 8, 0.15f, float.MaxValue);
                        color = Color.HSVToRGB(h, s, v);

                        targetMeshRenderer.materials[i].SetColor(materialPropsForDeath, color);
                    }
                }

                yield return null;
            }
        }
        
    }
}
