/*
 * Keeps its own map from interior ID to the scene's InteriorEffect components, filled by Init and
 * emptied by Deinit. It switches an interior's lights on or off by ID.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Interior
{
    public static class InteriorViewController
    {
        static Dictionary<string, InteriorEffect> _interiorEffects = new(32);

        public static void Init()
        {
            // Add all the interior effects to the dictionary.
            InteriorEffect[] effects = Object.FindObjectsByType<InteriorEffect>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (InteriorEffect effect in effects)
            {
                // A duplicate InteriorID makes Add throw.
                _interiorEffects.Add(effect.InteriorID, effect);
            }
        }

        public static void Deinit()
        {
            _interiorEffects.Clear();
        }

        /// <summary>
        /// Acts on the effect's InteriorLights list and stops at the first matching ID; an unknown
        /// ID changes nothing.
        /// </summary>
        public static void SetInteriorLightsEnabled(string interiorID, bool enabled)
        {
            foreach ((string keyID, InteriorEffect effect) in _interiorEffects)
            {
                if (keyID != interiorID)
                {
                    continue;
                }

                foreach (Light light in effect.InteriorLights)
                {
                    light.enabled = enabled;
                }
                return;
            }
        }
    }
}
