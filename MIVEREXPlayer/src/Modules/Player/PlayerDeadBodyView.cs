using UnityEngine;

namespace Modules.Player
{
    /// <summary>
    /// The player's dead body in the scene; normally inactive until the player dies.
    /// PlayerDeathLootController moves and shows it and makes it lootable.
    /// </summary>
    public class PlayerDeadBodyView : MonoBehaviour
    {
    }
}
