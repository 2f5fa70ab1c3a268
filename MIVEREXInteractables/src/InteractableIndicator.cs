/*
 * Singleton prompt panel that lists the input actions for the current interactable. A fixed,
 * serialized list of entry slots is filled from the front: AddEntry takes the next slot and
 * ClearEntries rewinds to none. Show, Hide and SetEntryProgress touch only slots up to the last
 * filled one. Slots are reused, so text from an earlier batch stays until AddEntry overwrites it.
 * SetPosition moves the whole panel.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MIVEREX.Interactables
{
    public class InteractableIndicator : ALVETRO.MonoSingleton<InteractableIndicator>
    {
        #region Private Static Members

        /// <summary>
        /// Index of the last filled slot; -1 means none, so every loop bounded by i &lt;=
        /// _lastEntryIndex runs zero times.
        /// </summary>
        private static int _lastEntryIndex = -1;

        #endregion

        #region Serialized Fields

        [SerializeField] private List<InteractableIndicatorEntry> indicatorEntries;

        #endregion

        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();

            // Every slot starts invisible, not only the filled ones.
            foreach (InteractableIndicatorEntry entry in indicatorEntries)
            {
                entry.Hide();
            }
        }
        #endregion

        #region Public Methods

        public static void SetPosition(Vector3 position, bool isInstant = true)
        {
            // Killing the running move keeps an older tween from pulling the panel back toward a
            // previous target; non-instant moves take 0.05 seconds.
            instance.transform.DOKill();
            if (isInstant)
            {
                instance.transform.position = position;
            }
            else
            {
                instance.transform.DOMove(position, 0.05f);
            }
        }
        
        public static void Show(float animationDuration = 0f)
        {
            for (int i = 0; i <= _lastEntryIndex; i++)
            {
                instance.indicatorEntries[i].Show(animationDuration);
            }
        
            // Forces layout groups on this RectTransform to resize now, after entry texts changed,
            // instead of at the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(instance.transform as RectTransform);
        }
        
        public static void Hide(float animationDuration = 0f)
        {
            for (int i = 0; i <= _lastEntryIndex; i++)
            {
                instance.indicatorEntries[i].Hide(animationDuration);
            }
        }
        
        public static void ClearEntries()
        {
            // Only progress is reset; entries keep their alpha and text until hidden or
            // overwritten.
            for (int i = 0; i <= _lastEntryIndex; i++)
            {
                instance.indicatorEntries[i].SetProgress(0, 0);
            }
        
            _lastEntryIndex = -1;
        }
        
        public static void AddEntry(InputAction inputAction, bool isOverTime, string interactionName,
                                    string interactionContext = null)
        {
            // Between clears, at most indicatorEntries.Count entries can be added; one more
            // indexes past the list and throws ArgumentOutOfRangeException.
            _lastEntryIndex++;
            instance.indicatorEntries[_lastEntryIndex].SetContent(inputAction, isOverTime, interactionName,
                                                                  interactionContext);
        }
        
        public static void SetEntryProgress(float progress, float animationDuration = 0f)
        {
            for (int i = 0; i <= _lastEntryIndex; i++)
            {
                instance.indicatorEntries[i].SetProgress(progress, animationDuration);
            }
        }

        #endregion
    }
}
