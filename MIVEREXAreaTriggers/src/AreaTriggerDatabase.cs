/*
 * A singleton asset holds the trigger ID strings entered in the inspector. GetAllTriggerIDs copies
 * them into one shared static list, clearing and refilling it on every call.
 */
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.AreaTriggers
{
    [CreateAssetMenu(menuName = "Modules/AreaTriggers/Database")]
    public class AreaTriggerDatabase : ScriptableSingleton<AreaTriggerDatabase>
    {
        [SerializeField] private string[] triggerIDs;

        public static List<string> GetAllTriggerIDs()
        {
            // Every caller gets the same list instance, so a list kept from an earlier call
            // changes on the next call.
            triggerIDsList.Clear();
            for (int i = 0; Instance.triggerIDs.Length > i; i++)
            {
                triggerIDsList.Add(Instance.triggerIDs[i]);
            }

            return triggerIDsList;
        }

        private static List<string> triggerIDsList = new List<string>(8);
    }
}
