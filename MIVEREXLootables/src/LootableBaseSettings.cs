/*
 * Declares a settings asset, creatable from the Unity asset menu, typed by BaseSettings over
 * LootablesSettings.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Lootables
{
    [CreateAssetMenu(menuName = "Modules/Lootables/Settings")]
    public class LootableBaseSettings : BaseSettings<LootableBaseSettings, LootablesSettings>
    {
    }
}
