/*
 * Asset holding the list of hint triggers that the controller initializes and deinitializes,
 * reached through the ScriptableSingleton instance.
 */
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.ConditionedHintsWrapper
{
    [CreateAssetMenu(
        menuName = "Modules/Hints/ConditionedHintsDatabase",
        fileName = "ConditionedHintsDatabase",
        order = 0
    )]
    public class ConditionedHintsDatabase : ScriptableSingleton<ConditionedHintsDatabase>
    {
        #region Public Fields

        /// <summary>
        /// Static shortcut to the singleton's serialized list. The controller iterates it in both
        /// Init and Deinit.
        /// </summary>
        public static List<ConditionedHintTrigger> ConditionedHintTriggers => Instance.conditionedHintTriggers;

        #endregion

        #region Private Fields

        [SerializeField]
        private List<ConditionedHintTrigger> conditionedHintTriggers;

        #endregion
    }
}
