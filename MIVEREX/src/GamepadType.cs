using UnityEngine;

namespace MIVEREX
{
    /// <summary>
    /// Possible Gamepad types that support specific Glyph sprites.
    /// </summary>
    public enum GamepadType
    {
        Other, Xbox, PlayStation, Switch
    }
    /// <summary>
    /// MAX is a count sentinel for loops over the four directions, not a real direction. North and
    /// South are other names for Up and Down.
    /// </summary>
    public enum NavigationDirection : byte { Up, Down, Left, Right, MAX, North = Up, South = Down };

}
