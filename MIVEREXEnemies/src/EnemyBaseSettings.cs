/*
 * Defines serialized enemy-wide settings (ground layer mask, off-screen spawn offset range, a
 * gizmo debug flag) and an asset type that exposes them through BaseSettings.
 */
using System;
using ALVETRO;
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Enemies
{
    [Serializable]
    public class EnemiesSettings
    {
        [MinMaxSlider(0.0f, 10.0f)] [SerializeField]
        private Vector2 offscreenSpawnOffset;

        [SerializeField] private LayerMask groundLayerMask;

        [Header("Debug")] [SerializeField] private bool showSpawnZonesGizmos;

        public LayerMask GroundLayerMask => groundLayerMask;
        /// <summary>
        /// The slider stores a range in one Vector2: x is the minimum offset and y the maximum,
        /// both limited to 0–10 in the inspector.
        /// </summary>
        public float OffscreenSpawnOffsetMin => offscreenSpawnOffset.x;
        public float OffscreenSpawnOffsetMax => offscreenSpawnOffset.y;
        public bool ShowSpawnZonesGizmos => showSpawnZonesGizmos;
    }

    [CreateAssetMenu(menuName = "Modules/Enemies/Settings")]
    public class EnemyBaseSettings : BaseSettings<EnemyBaseSettings, EnemiesSettings>
    {
    }
}
