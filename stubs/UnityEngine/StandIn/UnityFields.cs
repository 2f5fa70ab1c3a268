// Stand-in for Unity's serialization field rules (used by Instantiate, scene wiring, JsonUtility and the asset loader).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Unity's field rules: public or [SerializeField]/[SerializeReference] instance fields, not static, readonly,
    /// const or [NonSerialized], of serializable types (primitives, enums, strings, engine objects, [Serializable]
    /// classes and structs, arrays and List&lt;T&gt; of these; no dictionaries, delegates or properties).
    /// Fields declared in the stand-ins themselves (value holders such as a Text's string) all count.
    /// </summary>
    internal static class UnityFields
    {
        private static readonly Assembly s_stubs = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> s_cache = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsStandIn(Type t) => t.Assembly == s_stubs;

        /// <summary>The serialized instance fields of a type, base classes first, without the engine's own bookkeeping.</summary>
        internal static FieldInfo[] Of(Type type)
        {
            if (s_cache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Transform); t = t.BaseType)
                chain.Insert(0, t);
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsDefined(typeof(CompilerGeneratedAttribute)) && !IsStandIn(t) && !f.IsDefined(typeof(SerializeField))) continue;
                    bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference));
                    if (IsStandIn(t) ? !IsCopyable(f.FieldType) : !marked || !IsSerializable(f.FieldType) && !f.IsDefined(typeof(SerializeReference))) continue;
                    list.Add(f);
                }
            return s_cache[type] = list.ToArray();
        }

        /// <summary>Carries [Serializable].</summary>
        internal static bool IsMarkedSerializable(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0;

        private static bool IsCopyable(Type t) => !typeof(Delegate).IsAssignableFrom(t);

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !t.IsSealed) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return false;
            return UnityFields.IsMarkedSerializable(t) || t.IsValueType && IsStandIn(t);
        }

        /// <summary>Copies the serialized fields (Instantiate's rule): engine-object references inside map are remapped, collections and [Serializable] values copied.</summary>
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb && dst is Behaviour db) db.enabled = sb.enabled;
            foreach (FieldInfo f in Of(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object r) ? r : o;
                case string _: return v;
                case Delegate _: return null;
                // A UnityEvent comes back as a new empty event of the same type, so the persistent
                // listeners set up on the source are lost, unlike Unity's Instantiate, which
                // copies a UnityEvent's serialized persistent calls to the clone.
                case UnityEventBase e: return Activator.CreateInstance(e.GetType());
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (depth > 10) return v;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(HashSet<>)))
            {
                var copy = Activator.CreateInstance(t);
                MethodInfo add = t.GetMethod("Add");
                foreach (object item in (IEnumerable)v) add.Invoke(copy, new[] { CopyValue(item, map, depth + 1) });
                return copy;
            }
            if (v is IDictionary d && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) copy[e.Key] = CopyValue(e.Value, map, depth + 1);
                return copy;
            }
            if (t.IsValueType || !UnityFields.IsMarkedSerializable(t)) return v;
            object clone = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            foreach (FieldInfo f in Of(t)) f.SetValue(clone, CopyValue(f.GetValue(v), map, depth + 1));
            return clone;
        }
    }
}
