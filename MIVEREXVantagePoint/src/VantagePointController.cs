/*
 * Turns every VantagePoint in the scene into a button-press interactable and answers the
 * InteractablesController callbacks for them. Init stores the settings, finds the Player-tagged
 * object and registers the handler set. It then records each point in a transform-keyed table with
 * the configured range. The callbacks read that table, so they assume the target was registered
 * during Init.
 */
using System.Collections.Generic;
using MIVEREX.Interactables;
using UnityEngine;

namespace MIVEREX.VantagePoint
{
    using Debug = UnityEngine.Debug;
    /// <summary>
    /// Data captured per point at Init; viewPosition is a copy of the transform's position at that
    /// moment, so later moves of the object do not change it.
    /// </summary>
    public class VantagePointState 
    {
        public Vector3 viewPosition;
        public float interactionRange;
    }

    public static class VantagePointController
    {
        private static Transform player = null;
        private static VantagePointSettingsBase.VantagePointSettings settings;

        /// <summary>
        /// Keyed by the VantagePoint's transform, which is the same key the interaction callbacks
        /// receive as their target.
        /// </summary>
        private static Dictionary<Transform, VantagePointState> vantagePointsByTransform = new Dictionary<Transform, VantagePointState>(8);

        public static IReadOnlyDictionary<Transform, VantagePointState> VantagePointsByTransform
        {
            get { return vantagePointsByTransform; }
        }

        public static Transform Player
        {
            get { return player; }
        }

        public static void Init(VantagePointSettingsBase.VantagePointSettings settings)
        {
            VantagePointController.settings = settings;
            // Stays null when no object carries the Player tag.
            player = GameObject.FindWithTag("Player")?.transform;

            // Vantage points are instant interactions with no context text, so
            // isOverTimeInteraction is always false and the context is always empty.
            InteractablesController.RegisterInteractionHandler(InteractableType.VantagePoint, new InteractionHandlerInitData
            {
                interactionDistanceHandler = GetInteractionDistance,
                interactionStartHandler = StartInteractionWithObject,
                interactionPerformHandler = PerformInteractionWithObject,
                interactionEndHandler = EndInteractionWithObject,
                isOverTimeInteraction = (_) => { return false; },
                getInteractionName = GetInteractionName,
                getInteractionContext = (_) => { return string.Empty; }
            });

            foreach (var vantagePointView in Object.FindObjectsOfType<VantagePoint>())
            {
                VantagePointState vantagePoint = CreateVantagePointState(vantagePointView, settings.ViewInteractionRange);
                // Add throws on a key already present, so a second Init without clearing the table
                // fails at the first point.
                vantagePointsByTransform.Add(vantagePointView.transform, vantagePoint);

                InteractablesController.AddInteractable(vantagePointView.transform, InteractableType.VantagePoint, InteractionType.PressButton);
            }
        }

        private static string GetInteractionName(Transform transform)
        {
            // An unknown transform leaves vp null and gets an empty name instead of throwing,
            // unlike the indexer lookups below.
            vantagePointsByTransform.TryGetValue(transform, out VantagePointState vp);

            if (vp == null)
            {
                return "";
            }

            return settings.InteractionNameToDisplay;

        }

        private static VantagePointState CreateVantagePointState(VantagePoint view, float interactionRange)
        {
            return new VantagePointState
            {
                viewPosition = view.transform.position,
                interactionRange = interactionRange
            };
        }

        private static float GetInteractionDistance(Transform targetTransform)
        {
            // Uses the indexer, so a transform not registered in Init throws KeyNotFoundException.
            return vantagePointsByTransform[targetTransform].interactionRange;
        }

        private static InteractionResult StartInteractionWithObject(InteractionContext interactionContext)
        {
            return new InteractionResult
            {
                succeded = true,
                interactableType = InteractableType.VantagePoint,
                interactionType = InteractionType.PressButton,
                interactionRange = vantagePointsByTransform[interactionContext.target].interactionRange
            };
        }

        private static InteractionResult PerformInteractionWithObject(InteractionContext interactionContext)
        {
            var result = new InteractionResult();
            VantagePointState vp = vantagePointsByTransform[interactionContext.target];

            try
            {
                result.succeded = true;
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
                result.succeded = false;
            }

            // shouldEnd is set whatever the outcome, and InteractablesController is told to end
            // the interaction here, before the result is returned.
            result.shouldEnd = true;

            InteractablesController.EndInteractionWithObject(interactionContext);

            return result;
        }

        /// <summary>
        /// Nothing to clean up per point, since starting and performing an interaction change no
        /// state here.
        /// </summary>
        private static void EndInteractionWithObject(Transform transform)
        {

        }
    }
}
