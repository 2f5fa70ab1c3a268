// Stand-in for the references a Unity scene or prefab would hold: blank placeholders for serialized reference fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.AddressableAssets.StandIn;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Scene wiring. <see cref="Wire"/> fills each null serialized field of the components in a hierarchy the way the
    /// scene would have: a component type gets a new INACTIVE object carrying that component (a hidden view), a
    /// GameObject a new inactive object, a Transform a new active object's transform, any other engine object with a
    /// parameterless constructor (sprites, clips, materials ...) a new instance named after the field, a ScriptableObject
    /// the asset shipped under its type's name (data/, as ScriptableSingleton loads it) or else a blank one; [Serializable]
    /// values get an instance; arrays and lists become empty, strings "". A field named *prefab* gets an asset instead
    /// (outside the scenes: inert, active, not found by Find*, kept across loads): a blank model, carrying the component
    /// when the field's type is one. The fields of a placeholder are wired in turn (two levels), with its own parts as
    /// active children (its colliders and navigation agent on its own object), so that Instantiate copies them with it.
    /// </summary>
    public static class Placeholders
    {
        private const int MaxDepth = 2;
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>A placeholder kept as an asset (a prefab or an art asset).</summary>
        public static Object Create(Type t, string name) => Engine.AsAsset(() => t == typeof(GameObject) ? BlankModel(name) : Create(t, name, 1, null));

        /// <summary>A prefab placeholder: a blank model, an object with an empty renderer (zero bounds).</summary>
        private static GameObject BlankModel(string name)
        {
            GameObject go = NewObject(name, null);
            go.AddComponent<MeshRenderer>();
            return go;
        }

        /// <summary>Components a prefab holds on its own root: they move or bound the object itself.</summary>
        private static bool OnRoot(Type t) => typeof(Collider).IsAssignableFrom(t) || t == typeof(AI.NavMeshAgent);

        public static void Wire(GameObject root)
        {
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
                if (!(c is Transform) && !UnityFields.IsStandIn(c.GetType())) WireFields(c, 0, null);
        }

        private static Object Create(Type t, string name, int depth, Transform owner)
        {
            if (t == typeof(GameObject)) return NewObject(name, owner);
            if (typeof(Transform).IsAssignableFrom(t))
            {
                GameObject go = NewObject(name, owner);
                go.m_activeSelf = true;
                return go.transform;
            }
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (t.IsAbstract) return null;
                if (t == typeof(Collider)) t = typeof(BoxCollider); // a collider of no shape cannot be added in Unity
                // A prefab (an asset of no owner) is the blank model carrying the component.
                Component c = (owner != null && OnRoot(t) ? owner.gameObject : owner == null && Engine.CreatingAssets ? BlankModel(name) : NewObject(name, owner)).AddComponent(t);
                if (depth <= MaxDepth) WireFields(c, depth, c.transform);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
            {
                // A settings asset or database: the one shipped under its type's name, as ScriptableSingleton loads it.
                try
                {
                    if (AssetCache.Load(t, t.Name) is Object asset && t.IsInstanceOfType(asset)) return asset;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) != null)
            {
                var o = (Object)Activator.CreateInstance(t, true);
                o.name = name;
                return o;
            }
            return null;
        }

        /// <summary>A part of its owner (active child), else inactive in a scene, or active as an asset.</summary>
        private static GameObject NewObject(string name, Transform owner)
        {
            var go = new GameObject(name);
            go.m_activeSelf = owner != null || Engine.CreatingAssets;
            if (owner != null) go.transform.SetParent(owner, false);
            return go;
        }

        private static void WireFields(object target, int depth, Transform owner)
        {
            foreach (FieldInfo f in UnityFields.Of(target.GetType()))
            {
                if (UnityFields.IsStandIn(f.DeclaringType)) continue;
                Type t = f.FieldType;
                object v = f.GetValue(target);
                bool plainClass = !t.IsValueType && t != typeof(string) && !t.IsAbstract && !t.IsInterface && !typeof(Object).IsAssignableFrom(t)
                                  && !(v is IList) && UnityFields.IsMarkedSerializable(t) && !f.IsDefined(typeof(SerializeReference));
                if (v != null)
                {
                    if (plainClass && depth < MaxDepth) WireFields(v, depth + 1, owner);
                    continue;
                }
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (typeof(Object).IsAssignableFrom(t))
                {
                    string name = f.Name.TrimStart('_');
                    f.SetValue(target, name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0
                        ? (t == typeof(GameObject) ? Create(t, name) : Engine.AsAsset(() => Create(t, name, depth + 1, null)))
                        : Create(t, name, depth + 1, owner));
                }
                else if (plainClass && depth < MaxDepth && t.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) != null)
                {
                    object value = Activator.CreateInstance(t, true);
                    WireFields(value, depth + 1, owner);
                    f.SetValue(target, value);
                }
            }
        }
    }
}
