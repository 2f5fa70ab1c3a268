/*
 * Wraps a trigger ID string so it can be serialized on components and compared by value. Equals,
 * GetHashCode and the == and != operators all look only at the id string.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace MIVEREX.AreaTriggers
{
    [Serializable]
    public class AreaTriggerID
    {
        public string ID => id;
        [AllowNesting][SerializeField] private string id;


        public AreaTriggerID(string id)
        {
            this.id = id;
        }

        public override bool Equals(object obj)
        {
            return obj is AreaTriggerID state && id == state.id;
        }

        public override int GetHashCode() =>
            System.HashCode.Combine(id);

        public static bool operator ==(AreaTriggerID a, AreaTriggerID b) =>
           ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.id == b.id);
        public static bool operator !=(AreaTriggerID a, AreaTriggerID b) =>
            !(a == b);

        private List<string> GetAllTriggerIDs()
        {
            return AreaTriggerDatabase.GetAllTriggerIDs();
        }
    }
}
