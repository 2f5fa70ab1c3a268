/*
 * Authored data for one region: its GUID, a localization key that is looked up again on every read
 * of displayName, a map mask sprite and whether it starts discovered.
 */
using System;
using UnityEngine;
using MIVEREX.Localization;
using ALVETRO;

namespace MIVEREX.Regions
{

    [Serializable]
    public class RegionData
    {
        [HideInInspector]
        public GUID guid;

        [SerializeField, LocalizationKeyReference]
        private string displayNameKey;
        public string displayName => LocalizationController.GetLocalizedString(displayNameKey);
        public Sprite uiMapMask;
        public bool startsDiscovered;
    }
}
