/*
 * Settings asset holding InteriorSettings; its static GetAllInteriorIDs supplies the interior-ID
 * dropdowns in the editor.
 */
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Interior
{
    [CreateAssetMenu(fileName = "InteriorsSettings", menuName = "ScriptableObjects/InteriorsSettingsBase", order = 1)]

    public class InteriorsSettingsBase : BaseSettings<InteriorsSettingsBase, InteriorSettings>
    {
        public static IReadOnlyList<string> GetAllInteriorIDs()
        {
            return Settings.InteriorIDs;
        }
    }
}
