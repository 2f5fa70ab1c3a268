/*
 * Serializable hint settings, wrapped by an asset that the editor's create menu makes.
 */
using System;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Hints
{
    [Serializable]
    public class HintsSettings
    {
        /// <summary>
        /// Seconds each queued hint stays shown before the next one replaces it.
        /// </summary>
        [SerializeField] private float hintVisibleTimeInSeconds = 4f;

        public float HintVisibleTimeInSeconds => hintVisibleTimeInSeconds;
    }

    [CreateAssetMenu(menuName = "Modules/Hints/Settings")]
    public class HintsBaseSettings : BaseSettings<HintsBaseSettings, HintsSettings>
    {
    }
}
