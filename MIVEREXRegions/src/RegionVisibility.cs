namespace MIVEREX.Regions
{
    public enum RegionVisibility
    {
        /// <summary>
        /// Only Discovered counts as visited; Hinted reads as not visited.
        /// </summary>
        NotDiscovered, Discovered, Hinted,
        Visible = Discovered
    }

    /// <summary>
    /// Same values as RegionVisibility, yet a separate type, so the two cannot be assigned to each
    /// other without a cast.
    /// </summary>
    public enum PointOfInterestVisibility
    {
        NotDiscovered, Discovered, Hinted,
        // Names the callers use: Hidden is not drawn, Unknown shows the hint marker only, Visible
        // and Revealed the icon; the dead body is shown with its icon where it lies.
        Hidden = NotDiscovered, Unknown = Hinted, Visible = Discovered, Revealed = Discovered, WhenExplored = Discovered
    }
}
