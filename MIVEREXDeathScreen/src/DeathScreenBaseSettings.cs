/*
 * Declares a creatable settings asset for the death screen and the serialized localization keys
 * that hints are picked from, exposed read-only.
 */
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.DeathScreen
{
    [CreateAssetMenu(menuName = "Modules/DeathScreen/Settings")]
    public class DeathScreenBaseSettings : BaseSettings<DeathScreenBaseSettings, DeathScreenSettings>
    {
    }
    
    [System.Serializable]
    public class DeathScreenSettings
    {
        [SerializeField, LocalizationKeyReference] private string[] hintKeys;
        
        public IReadOnlyList<string> HintKeys => hintKeys;
    }
}
