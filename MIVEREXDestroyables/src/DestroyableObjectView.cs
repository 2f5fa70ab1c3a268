/*
 * Plays the scale animations of a destroyable object with DOTween. Every public method first kills
 * any running tween on the transform, so only one scale animation runs at a time. The scale
 * captured in Awake is the baseline that every animation returns to.
 */
using ALVETRO.Utility;
using DG.Tweening;
using UnityEngine;

namespace MIVEREX.Destroyables
{
    /// <summary>
    /// A tree or rock in the scene: shakes on a hit, shrinks away when destroyed and comes back
    /// whole when it respawns.
    /// </summary>
    public class DestroyableObjectView : GUIDComponent
    {
        [SerializeField] private DestroyableType type;
        [SerializeField] private float destructionDuration = 0.5f;

        /// <summary>
        /// One is the fallback used if an animation is called before Awake has stored the real
        /// scale.
        /// </summary>
        private Vector3 _initialScale = Vector3.one;

        public DestroyableType Type => type;

        private void Awake()
        {
            _initialScale = transform.localScale;
        }

        public void PlayInteractionAnimation()
        {
            transform.DOKill();
            transform.localScale = _initialScale;
            // Only the x component is used, so a non-uniform scale becomes uniform during the
            // pulse: (2,1,1) goes to 1.8 on every axis, then to 2 on every axis.
            transform.DOScale(_initialScale.x * 0.9f, 0.1f).OnComplete(() => transform.DOScale(_initialScale.x, 0.1f));
        }

        public void PlayDestructionAnimation(bool instant)
        {
            transform.DOKill();
            if (instant)
            {
                gameObject.SetActive(false);
                return;
            }

            // The object is deactivated only when the tween completes; ResetAnimation restores the
            // scale but does not reactivate the object.
            transform.DOScale(0f, destructionDuration).OnComplete(() => gameObject.SetActive(false));
        }

        public void ResetAnimation()
        {
            transform.DOKill();
            transform.localScale = _initialScale;
        }
    }
}
