/*
 * Base for resettable state objects. Each constructor adds the instance to a static list that only
 * grows, and ClearAll calls Clear on every state created since load.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using NaughtyAttributes;
using UnityEngine;

namespace ALVETRO
{
    public abstract class ModuleState
    {
        protected ModuleState() => moduleStates.Add(this);

        public static void ClearAll()
        {
            foreach (var moduleState in moduleStates) moduleState.Clear();
        }

        protected virtual void Clear()
        {
            // Works on writable public properties. Collections with a parameterless Clear, such as
            // List<T>, are emptied in place. Everything else, strings and arrays included, is set
            // to null, which reflection turns into the default for value types, e.g. 0 for an int.
            foreach (var property in GetType().GetProperties())
            {
                if (property.CanWrite)
                {
                    if (property.PropertyType.IsValueType)
                        property.SetValue(this, null);

                    if (typeof(IList).IsAssignableFrom(property.PropertyType) || property.PropertyType.GetInterface("IEnumerable") != null)
                    {
                        var value = property.GetValue(this);
                        var clear = value?.GetType().GetMethod("Clear", System.Type.EmptyTypes);
                        if (clear != null)
                            clear.Invoke(value, null);
                        else
                            property.SetValue(this, null);
                    }
                    else
                        property.SetValue(this, null);
                }
            }
        }

        static readonly List<ModuleState> moduleStates = new List<ModuleState>();
    }
}
