/*
 * Declares the player settings asset type, which the Unity asset menu can create.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Player
{
    [CreateAssetMenu(menuName = "Modules/Player/Settings")]
    public class PlayerBaseSettings : BaseSettings<PlayerBaseSettings, PlayerSettings>
    {
    }
}
