/*
 * Mutable runtime record of one region's visibility, saved and restored by RegionsController.
 */
using System;
using ALVETRO;

namespace MIVEREX.Regions
{
    [Serializable]
    public class RegionState
    {
        public GUID guid;
        public RegionVisibility visibility;
    }
}
