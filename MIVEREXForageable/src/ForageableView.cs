/*
 * Defines the forageable types and the scene component that marks a forageable and shows or hides
 * its removable child objects. Range values come either from the mesh bounds or from an override
 * adjusted by scale. Visibility changes use DOTween scaling when animated.
 */
using ALVETRO;
using ALVETRO.Utility;
using DG.Tweening;
using NaughtyAttributes;
using System;
using System.Linq;
using UnityEngine;

namespace MIVEREX.Forageable
{
    public enum ForageableType
    {
        None,
        RedBerries,
        Grass,
        Stick,
        Mushroom,
        BlueBerries,
        NocturnalFlower,
    }

    /// <summary>
    /// Helper class for a view. Doesn't meddle with any logic, only handling the visual state of the view.
    /// </summary>
    [SelectionBase]
    public class ForageableView : ALVETRO.Utility.GUIDComponent
    {
        [SerializeField, ReadOnly] private MeshFilter meshFilter = default;
        [SerializeField] private GameObject[] removableObjects;
        [SerializeField] private ForageableType type = default;

        [SerializeField] private bool overrideInteractionRange;
        [SerializeField, AllowNesting, ShowIf("overrideInteractionRange"), Range(0.1f, 10f)] private float customInteractionRange;

        /// <summary>
        /// With the override, the value is the custom range times the mean of the X and Z scale: a
        /// range of 2 with scales 1 and 3 gives 4. Without it, the value is the XZ distance from
        /// the shared mesh bounds' center to their max corner, in mesh space.
        /// </summary>
        public float BoundsHalfDiagonal => overrideInteractionRange ? customInteractionRange * (transform.localScale.x + transform.localScale.z) / 2f : Vector3.Distance(meshFilter.sharedMesh.bounds.center.xz(), meshFilter.sharedMesh.bounds.max.xz());
        public float InteractionInitializationRange => BoundsHalfDiagonal * 1.25f;
        /// <summary>
        /// Both ranges scale that half-diagonal: a value of 4 gives an initialization range of 5
        /// and an interaction range of 3.
        /// </summary>
        public float InteractionRange => BoundsHalfDiagonal * .75f;
        public ForageableType Type => type;

        /// <summary>
        /// Method called from controller to visually set the foraged/not foraged state.
        /// </summary>
        /// <param name="foraged">True - Object is hidden, False - Object is visible.</param>
        public void SetState(bool foraged, float animationDuration = 1f, bool animated = false)
        {
            foreach (GameObject gameObject in removableObjects)
            {
                if (animated)
                {
                    gameObject.SetActive(true);
                    // Animated changes keep the objects active and only scale them, so an animated
                    // hide leaves them active at scale 0. The tween is tagged with the transform
                    // as its target, which is what DOKill on the transform matches.
                    gameObject.transform.DOScale(foraged ? 0f : 1f, animationDuration).SetTarget(gameObject.transform);
                }
                else
                {
                    if (foraged)
                    {
                        gameObject.SetActive(false);
                        // Stops any running scale tween, so it cannot keep acting on the hidden
                        // object.
                        gameObject.transform.DOKill();
                    }
                    else
                    {
                        gameObject.SetActive(true);
                        // Restores full scale in case an earlier animated hide left the object at
                        // 0.
                        gameObject.transform.localScale = Vector3.one;
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // Kills tweens still targeting the child transforms, so none outlives this component.
            foreach (GameObject gameObject in removableObjects)
                gameObject.transform.DOKill();
        }
    }
}
