/*
 * Defines rate bands for the needs' indicator icons: each tier gives a range and its sprite, and
 * the settings class wraps a tier list that several needs' settings reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.GeneralNeeds
{
    [Serializable]
    public class ModifierTier
    {
        [SerializeField] public float lowerBound;
        [SerializeField] public float upperBound;
        [SerializeField] public Sprite tierIndicatorSprite;
    }
    
    [Serializable]
    public class ModifierTierSettings
    {
        [SerializeField] private List<ModifierTier> energyFallingTiers;
        public List<ModifierTier> EnergyFallingTiers => energyFallingTiers;
    }
}
