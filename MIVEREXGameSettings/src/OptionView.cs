/*
 * Base for a settings row: holds the highlight marker and the interactable state, and gates the
 * public SelectNext and SelectPrevious so subclasses only get moves while the row is interactable.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.GameSettings
{
    public abstract class OptionView : MonoBehaviour
    {
        public bool IsInteractable { get; private set; } = true;
        [SerializeField] Image activeMarker;
        [SerializeField] CanvasGroup canvasGroup;
        
        public abstract void Initialize(List<Option> options, Option selectedOption, System.Action<Option> onSelectionChanged);
        
        public void SelectPrevious()
        {
            if (!IsInteractable)
                return;
            OnSelectPrevious();
        }

        public void SelectNext()
        {
            if (!IsInteractable)
                return;
            OnSelectNext();
        }
        
        public abstract void OnSelectNext();
        public abstract void OnSelectPrevious();
        public void MarkActive(bool active)
        {
            activeMarker.enabled = active;
        }
        
        public void SetInteractable(bool interactable)
        {
            IsInteractable = interactable;
            canvasGroup.interactable = interactable;
            // A locked row stays visible at half opacity and ignores clicks through the
            // CanvasGroup, and ignores navigation through IsInteractable.
            canvasGroup.alpha = interactable ? 1f : 0.5f;
            OnChangedInteractableState();
        }
        /// <summary>
        /// Hook called after every SetInteractable, for subclasses needing more than the shared
        /// dimming.
        /// </summary>
        protected virtual void OnChangedInteractableState() { }
    }
}
