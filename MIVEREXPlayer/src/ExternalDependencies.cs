using System;

namespace MIVEREX.Player
{
    /// <summary>
    /// What PlayerViewController asks of other modules.
    /// </summary>
    public class ExternalDependencies
    {
        public Func<bool> isInteractionUnlocked;
    }
}
