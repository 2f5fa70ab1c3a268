using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.Regions
{
    /// <summary>
    /// One point on the map; worldPosition is where the state starts and initialVisibility how
    /// it is shown before anything reveals it.
    /// </summary>
    [Serializable]
    public class PointOfInterestData
    {
        public GUID guid;
        public Sprite mapIcon;
        /// <summary>
        /// Points of one group share one legend row; empty gives the point its own row.
        /// </summary>
        public string group;
        [SerializeField, LocalizationKeyReference]
        private string displayNameKey;
        public string displayName => LocalizationController.GetLocalizedString(displayNameKey);
        public Vector3 worldPosition;
        public PointOfInterestVisibility initialVisibility = PointOfInterestVisibility.Hidden;
    }

    [Serializable]
    public struct PointOfInterestGroup
    {
        public string name;
        [SerializeField, LocalizationKeyReference]
        private string displayNameKey;
        public Sprite legendIcon;

        public string DisplayName => LocalizationController.GetLocalizedString(displayNameKey);
    }

    /// <summary>
    /// Serialized into the save file.
    /// </summary>
    [Serializable]
    public class PointOfInterestState
    {
        public GUID guid;
        public PointOfInterestVisibility visibility;
        public Vector3 worldPosition;
    }

    [CreateAssetMenu(menuName = "Modules/Regions/Point Of Interest Database")]
    public class PointOfInterestDatabase : ScriptableSingleton<PointOfInterestDatabase>
    {
        [SerializeField]
        private List<PointOfInterestData> points = new List<PointOfInterestData>();
        [SerializeField]
        private List<PointOfInterestGroup> groups = new List<PointOfInterestGroup>();

        public static IEnumerable<PointOfInterestData> Points => Instance.points;

        public static bool FindPointOfInterestData(GUID id, out PointOfInterestData data)
        {
            data = Instance.points.Find(point => point.guid == id);
            return data != null;
        }

        public static bool FindGroupData(string group, out PointOfInterestGroup data)
        {
            var index = Instance.groups.FindIndex(g => g.name == group);
            data = index >= 0 ? Instance.groups[index] : default;
            return index >= 0;
        }
    }

    /// <summary>
    /// Editor picker for a point of interest's GUID.
    /// </summary>
    public class PointOfInterestDataReferenceAttribute : PropertyAttribute { }

    /// <summary>
    /// Editor picker for a region's GUID.
    /// </summary>
    public class RegionDataReferenceAttribute : PropertyAttribute { }
}
