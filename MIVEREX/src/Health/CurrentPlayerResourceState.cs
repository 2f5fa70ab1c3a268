/*
 * Snapshot of one player resource at a change; percentages are ratios, current and max are raw
 * values.
 */
using MIVEREX.Hints;
using UnityEngine;

namespace MIVEREX.Health
{
    public struct CurrentPlayerResourceState
    {
        public HintsDatabase.PlayerResourceType ResourceType;
        public float PercentageValue;
        public float CurrentValue;
        public float MaxValue;
        public float PreviousValuePercentage;
    }
}
