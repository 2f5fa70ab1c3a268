// Stand-in for Unity Addressables' UnityEngine.AddressableAssets (Addressables.LoadAssetAsync, Release, InvalidKeyException): assets read synchronously from <Engine.DataPath>/<address>.json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.AddressableAssets.StandIn;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.StandIn;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type)
            : base($"No asset of type {type.Name} at address '{key}' ({Path.Combine(Engine.DataPath, key + ".json")})") { Key = key; }

        public object Key { get; }
    }

    /// <summary>
    /// LoadAssetAsync returns a finished handle: the asset (cached by address), or, when there is no file, Status
    /// Failed with Result null and an InvalidKeyException logged, as Addressables does for an unknown key.
    /// </summary>
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            try
            {
                object asset = AssetCache.Load(typeof(TObject), key?.ToString());
                if (asset is TObject result) return new AsyncOperationHandle<TObject>(result, null);
                var missing = new InvalidKeyException(key, typeof(TObject));
                Debug.LogException(missing);
                return new AsyncOperationHandle<TObject>(default, missing);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return new AsyncOperationHandle<TObject>(default, exception);
            }
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { }

        public static void Release<TObject>(TObject obj) { }
    }
}

namespace UnityEngine.AddressableAssets.StandIn
{
    /// <summary>
    /// Stand-in-only asset loader behind Addressables (cleared by <see cref="Clear"/>; assets outlive Engine.Reset, as
    /// the game's own caches of them do).
    /// A file holds the asset's serialized fields by their names (Unity's field rules); the asset's type is the one
    /// asked for, or the type named like the address that derives from it (BaseSettings&lt;X, Y&gt; at "X" loads an X),
    /// or the type named in "$type". Inside it: a field typed as a ScriptableObject holds the address of another
    /// asset (loaded from its file, or a blank one when there is none); a field typed as any other engine object
    /// (sprite, clip, material, mesh, prefab GameObject or component ...) holds a name and gets a blank placeholder
    /// (Placeholders.Create), one per type and name; it may also be an object {"name": ..., "length": 3.5, ...} whose
    /// other keys set the placeholder's properties. An object in a field of abstract type names its concrete type in
    /// "$type" (simple or full name). Awake and OnEnable run after the fields are filled.
    /// </summary>
    public static class AssetCache
    {
        private static readonly Dictionary<string, Object> s_Assets = new();
        private static readonly Dictionary<(Type, string), Object> s_Placeholders = new();
        private static readonly Dictionary<string, Type> s_Types = new();
        private static Type[] s_AllTypes;
        private static JsonSerializer s_Serializer;

        public static void Clear()
        {
            s_Assets.Clear();
            s_Placeholders.Clear();
        }

        /// <summary>The asset at the address, or null when its file does not exist.</summary>
        internal static Object Load(Type requested, string address)
        {
            if (string.IsNullOrEmpty(address)) return null;
            if (s_Assets.TryGetValue(address, out Object cached) && cached != null) return cached;
            string path = Path.Combine(Engine.DataPath, address + ".json");
            if (!File.Exists(path)) return null;

            JObject json = JObject.Parse(File.ReadAllText(path));
            Type type = (string)json["$type"] is string typeName ? FindType(typeName, requested) : null;
            type ??= FindType(Path.GetFileName(address), requested) ?? requested;
            json.Remove("$type");

            Object asset = typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)
                ? Placeholders.Create(type, Path.GetFileName(address))
                : (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileName(address);
            s_Assets[address] = asset;
            try
            {
                if (!(asset is GameObject))
                    using (JsonReader reader = json.CreateReader()) Serializer.Populate(reader, asset);
            }
            catch
            {
                s_Assets.Remove(address);
                throw;
            }
            if (asset is ScriptableObject)
            {
                Engine.CallMessage(asset, "Awake");
                Engine.CallMessage(asset, "OnEnable");
            }
            return asset;
        }

        private static JsonSerializer Serializer => s_Serializer ??= JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new AssetContractResolver(),
            Converters = { new ReferenceConverter(), new PlainClassConverter() },
        });

        private static Object Reference(Type type, JToken token)
        {
            string name = token.Type == JTokenType.Object ? (string)token["name"] : (string)token;
            if (string.IsNullOrEmpty(name)) return null;
            Object result;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                result = Load(type, name) ?? Blank(type, name);
                if (result != null && !type.IsInstanceOfType(result))
                {
                    Debug.LogError($"Asset '{name}' is a {result.GetType().Name}, not the {type.Name} a field of the asset data expects");
                    return null;
                }
            }
            else if (!s_Placeholders.TryGetValue((type, name), out result) || result == null)
                s_Placeholders[(type, name)] = result = Placeholders.Create(type, name);
            if (result != null && token is JObject values)
                foreach (JProperty p in values.Properties().Where(p => p.Name != "name"))
                    SetMember(result, p.Name, p.Value);
            return result;
        }

        private static Object Blank(Type type, string name)
        {
            if (type.IsAbstract) return null;
            var blank = (Object)Activator.CreateInstance(type, true);
            blank.name = name;
            s_Assets[name] = blank;
            return blank;
        }

        private static void SetMember(object target, string name, JToken value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(target, value.ToObject(property.PropertyType, Serializer));
                    return;
                }
                FieldInfo field = t.GetField(name, flags | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(target, value.ToObject(field.FieldType, Serializer));
                    return;
                }
            }
        }

        /// <summary>A loaded type of that full or simple name assignable to baseType (null when none).</summary>
        private static Type FindType(string name, Type baseType)
        {
            string key = baseType.AssemblyQualifiedName + "|" + name;
            if (s_Types.TryGetValue(key, out Type found)) return found;
            var candidates = (s_AllTypes ??= AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).ToArray())
                .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && baseType.IsAssignableFrom(t)).ToList();
            found = candidates.FirstOrDefault(t => t.FullName == name) ?? candidates.FirstOrDefault(t => t.Name == name);
            return s_Types[key] = found;
        }

        private static Type[] Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        private static bool IsOwnClass(Type t) =>
            (t.IsClass || t.IsInterface) && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && !typeof(IEnumerable).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(JsonSerializer).Assembly;

        /// <summary>Unity's field rules; a list in the file replaces the field's list (other objects are filled in place).</summary>
        private sealed class AssetContractResolver : UnityFieldContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                if (typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string))
                    p.ObjectCreationHandling = ObjectCreationHandling.Replace;
                return p;
            }
        }

        /// <summary>Engine-object fields: another asset's address, or a placeholder's name.</summary>
        private sealed class ReferenceConverter : JsonConverter
        {
            public override bool CanWrite => false;
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                Reference(objectType, JToken.Load(reader));

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }

        /// <summary>
        /// Plain [Serializable] classes: "$type" picks the concrete class (needed where the field's type is abstract);
        /// an existing value of that class is filled in place, so initializer defaults stay for keys the file omits.
        /// </summary>
        private sealed class PlainClassConverter : JsonConverter
        {
            public override bool CanWrite => false;
            public override bool CanConvert(Type objectType) => IsOwnClass(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (!(token is JObject json)) return null;
                Type type = (string)json["$type"] is string typeName ? FindType(typeName, objectType) ?? objectType : objectType;
                json.Remove("$type");
                if (type.IsAbstract || type.IsInterface)
                {
                    Debug.LogError($"No concrete \"$type\" for a {objectType.Name} in the asset data");
                    return null;
                }
                object target = existingValue != null && existingValue.GetType() == type
                    ? existingValue
                    : serializer.ContractResolver.ResolveContract(type) is JsonObjectContract { DefaultCreator: not null } contract
                        ? contract.DefaultCreator()
                        : Activator.CreateInstance(type, true);
                using (JsonReader sub = json.CreateReader()) serializer.Populate(sub, target);
                return target;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }
    }
}
