/*
 * Settings asset, created from the editor's asset menu, that carries a FishingSettings block.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Fishing
{
    [CreateAssetMenu(menuName = "Modules/Fishing/Settings")]
    public class FishingBaseSettings : BaseSettings<FishingBaseSettings, FishingSettings>
    {
    }
}
