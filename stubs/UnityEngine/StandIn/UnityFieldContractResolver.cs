// Stand-in for the field rules of Unity's serializer, as a Newtonsoft.Json contract resolver (JsonUtility, the asset loader).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine.StandIn
{
    /// <summary>Serializes exactly the fields <see cref="UnityFields.Of"/> lists, under their names (or [JsonProperty] names); no properties.</summary>
    public class UnityFieldContractResolver : DefaultContractResolver
    {
        public static readonly UnityFieldContractResolver Instance = new UnityFieldContractResolver();

        protected override List<MemberInfo> GetSerializableMembers(Type objectType) => UnityFields.Of(objectType).Cast<MemberInfo>().ToList();

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty p = base.CreateProperty(member, memberSerialization);
            p.Readable = true;
            p.Writable = true;
            if (member.Name.StartsWith("<")) p.PropertyName = member.Name.Substring(1, member.Name.IndexOf('>') - 1);
            // Unity writes a null string as "" and a null array or list as [].
            Type t = p.PropertyType;
            if (t == typeof(string) || t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                p.ValueProvider = new EmptyForNull(p.ValueProvider, t);
            return p;
        }

        private sealed class EmptyForNull : IValueProvider
        {
            private readonly IValueProvider m_inner;
            private readonly Type m_type;

            public EmptyForNull(IValueProvider inner, Type type) { m_inner = inner; m_type = type; }

            public void SetValue(object target, object value) => m_inner.SetValue(target, value);

            public object GetValue(object target) => m_inner.GetValue(target)
                ?? (m_type == typeof(string) ? "" : m_type.IsArray ? Array.CreateInstance(m_type.GetElementType(), 0) : Activator.CreateInstance(m_type));
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract c = base.CreateObjectContract(objectType);
            // Unity builds objects without their constructor arguments; structs and classes without a default constructor still load.
            if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                c.DefaultCreator = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? () => Activator.CreateInstance(objectType, true)
                    : () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
            return c;
        }
    }
}
