/*
 * The surface kinds an entrance can report as the ground after a teleport.
 */
namespace MIVEREX.Interior
{
    [System.Serializable]
    public enum InteriorGroundType
    {
        Snow,
        Wood,
    }
}
