/*
 * Empty component that marks a scene object as a fishing spot, identified by its inherited ID.
 */
using ALVETRO.Utility;

public class FishingSpotView : GUIDComponent
{
}
