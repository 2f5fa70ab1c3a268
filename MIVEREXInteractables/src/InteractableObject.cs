/*
 * Holds a transform together with its interactable and interaction kinds, as a pooled element.
 * Init fills all three fields, and Reset clears the transform and sets the type to Destroyable
 * before the element is reused.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Interactables
{
    public class InteractableObject : ALVETRO.Pooling.IPoolElement
    {
        private Transform        transform;
        private InteractableType type;

        private InteractionType interactionType;

        public Transform Transform => transform;

        public InteractableType Type => type;

        public InteractionType InteractionType => interactionType;

        /// <summary>
        /// Call this before reading the getters, because until then Transform returns null and both
        /// kinds keep their default values.
        /// </summary>
        public void Init(Transform transform, InteractableType type, InteractionType interactionType)
        {
            this.transform = transform;
            this.type      = type;
            this.interactionType = interactionType;
        }

        public void Reset()
        {
            transform = null;
            type      = InteractableType.Destroyable;
        }
    }
}
