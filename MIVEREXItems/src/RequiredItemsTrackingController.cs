/*
 * Keeps one shared, static record of which recipe is being tracked and the items it needs, and
 * shows or hides a single scene view to match. Init must run first, since every other method uses
 * the view it finds. TrackRecipe replaces the previous tracked entry instead of adding another.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace MIVEREX.Items
{
    /// <summary>
    /// One required item with the count needed and the count gathered so far.
    /// </summary>
    [System.Serializable]
    public class RequiredItemData
    {
        public ItemDefinition ItemDef;
        public int RequiredCount;
        public int CollectedCount;
    }

    public static class RequiredItemsTrackingController
    {
        private static RequiredItemsTrackingView _trackingView;
        private static readonly List<RequiredItemData> _requiredItems = new List<RequiredItemData>(8);
        private static bool _isTracking = false;
        private static RequiredItemsTrackingType _trackedType;
        private static string _trackedID;

        public static bool IsTracking => _isTracking;
        public static RequiredItemsTrackingType TrackedType => _trackedType;
        public static string TrackedID => _trackedID;
        
        public static void Init()
        {
            // Takes the first view found, inactive ones included; if the scene holds none,
            // indexing the empty array throws.
            _trackingView = Object.FindObjectsByType<RequiredItemsTrackingView>(FindObjectsInactive.Include, FindObjectsSortMode.None)[0];
            _isTracking = false;
            _trackingView.Hide();
        }

        public static void Deinit()
        {
            _isTracking = false;
            _trackingView.Hide();
        }

        public static void TrackRecipe(RequiredItemsTrackingType type, string id, string title, List<RequiredItemData> requiredItemsData)
        {
            _trackedType = type;
            _trackedID = id;
            _requiredItems.Clear();
            // Only the list is copied; the RequiredItemData objects stay shared with the caller,
            // so their later count changes show up here too.
            _requiredItems.AddRange(requiredItemsData);
            // The view receives this internal list, which the next TrackRecipe call clears and
            // refills.
            _trackingView.SetContent(title, _requiredItems);
            _trackingView.Show();
            _isTracking = true;
        }
        
        public static void StopTracking()
        {
            _trackingView.Hide();
            _isTracking = false;
        }
    }
}
