namespace MIVEREX.Regions
{
    public enum RegionVisibility
    {
        /// <summary>
        /// Only Discovered counts as visited; Hinted reads as not visited.
        /// </summary>
        NotDiscovered, Discovered, Hinted
    }

    /// <summary>
    /// Same values as RegionVisibility, yet a separate type, so the two cannot be assigned to each
    /// other without a cast.
    /// </summary>
    public enum PointOfInterestVisibility
    {
        NotDiscovered, Discovered, Hinted
    }
}
