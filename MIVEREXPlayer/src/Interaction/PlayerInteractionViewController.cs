/*
 * Connects the interaction events to the progress bar shown by InteractablesViewController. Init
 * subscribes one handler that resets the bar when a timed interaction starts, and another that
 * forwards each progress value clamped to 0–1.
 */
using System.Collections.Generic;
using MIVEREX.Interactables;
using UnityEngine;

namespace MIVEREX.Player.Interaction
{
    public static class PlayerInteractionViewController
    {
        /// <summary>
        /// Only these types reset the bar when they start; an Instant start leaves it as it is.
        /// </summary>
        private static readonly HashSet<InteractionType> INTERACTION_TYPES_WITH_PROGRESS =
            new HashSet<InteractionType>{InteractionType.PreInteraction, InteractionType.OneTimeInteraction};
        
        // ===== LOCAL DATA ====
        private static PlayerVisualSettings _settings;
        // =====================
        
        public static void Init(PlayerVisualSettings settings)
        {
            _settings = settings;
            // Each Init call adds the listeners again; PlayerInteractionController.Deinit clears
            // them.
            PlayerInteractionController.OnInteractionStarted.AddListener(OnInteractionStarted);
            PlayerInteractionController.OnInteractionProgressIncreased.AddListener(OnInteractionProgressIncreased);
        }

        private static void OnInteractionStarted(InteractionType interactionType)
        {
            if (!INTERACTION_TYPES_WITH_PROGRESS.Contains(interactionType))
            {
                return;
            }
            
            InteractablesViewController.SetInteractionProgress(0, true);
        }
        
        private static void OnInteractionProgressIncreased(float newProgress)
        {
            // A value of 1.2 shows as 1, and -0.1 shows as 0. The flag is true exactly when the
            // raw value is 0 or less, as with the 0 sent at start.
            InteractablesViewController.SetInteractionProgress(Mathf.Clamp01(newProgress), newProgress <= 0);
        }
    }
}
