// Stand-in for SRDebugger (SRDebug, SRDebugger.Services.IDebugService, SRDebugger.OptionDefinition, DynamicOptionContainer): keeps the option containers; nothing is displayed.
using System;
using System.Collections.Generic;
using SRDebugger;
using SRDebugger.Services;
using UnityEngine.StandIn;

/// <summary>The debug service; its containers are cleared on Engine.Resetting.</summary>
public static class SRDebug
{
    private static readonly DebugService s_service = new DebugService();

    static SRDebug() => Engine.Resetting += s_service.Clear;

    public static IDebugService Instance => s_service;

    /// <summary>Stand-in only: the containers added and not removed, in order.</summary>
    public static IReadOnlyList<object> OptionContainers => s_service.Containers;

    private sealed class DebugService : IDebugService
    {
        internal readonly List<object> Containers = new List<object>();

        public void AddOptionContainer(object container)
        {
            if (!Containers.Contains(container)) Containers.Add(container);
        }

        public void RemoveOptionContainer(object container) => Containers.Remove(container);

        internal void Clear() => Containers.Clear();
    }
}

namespace SRDebugger.Services
{
    public interface IDebugService
    {
        void AddOptionContainer(object container);

        void RemoveOptionContainer(object container);
    }
}

namespace SRDebugger
{
    /// <summary>One option: a value read and set through its getter/setter, or a method invoked.</summary>
    public sealed class OptionDefinition
    {
        private readonly Func<object> m_getter;
        private readonly Action<object> m_setter;
        private readonly Action m_method;

        private OptionDefinition(string name, string category, int sortPriority, Func<object> getter, Action<object> setter, Action method)
        {
            Name = name;
            Category = category;
            SortPriority = sortPriority;
            m_getter = getter;
            m_setter = setter;
            m_method = method;
        }

        public static OptionDefinition Create<T>(string name, Func<T> getter, Action<T> setter, string category, int sortPriority) =>
            new OptionDefinition(name, category, sortPriority, () => getter(), setter == null ? null : v => setter((T)v), null);

        public static OptionDefinition FromMethod(string name, Action callback, string category, int sortPriority) =>
            new OptionDefinition(name, category, sortPriority, null, null, callback);

        /// <summary>Stand-in only.</summary>
        public string Name { get; }
        /// <summary>Stand-in only.</summary>
        public string Category { get; }
        /// <summary>Stand-in only.</summary>
        public int SortPriority { get; }
        /// <summary>Stand-in only: true for a method option.</summary>
        public bool IsMethod => m_method != null;
        /// <summary>Stand-in only: false for a value option without a setter (read-only).</summary>
        public bool CanWrite => m_setter != null;

        /// <summary>Stand-in only: the value option's current value.</summary>
        public object GetValue() => m_getter();

        /// <summary>Stand-in only: sets the value option (throws when read-only).</summary>
        public void SetValue(object value)
        {
            if (m_setter == null) throw new InvalidOperationException($"Option '{Name}' is read-only.");
            m_setter(value);
        }

        /// <summary>Stand-in only: invokes the method option, as its button would.</summary>
        public void Invoke() => m_method();
    }

    public sealed class DynamicOptionContainer
    {
        private readonly List<OptionDefinition> m_options = new List<OptionDefinition>();

        /// <summary>Stand-in only: the options shown, in the order added.</summary>
        public IReadOnlyList<OptionDefinition> Options => m_options;

        public void AddOption(OptionDefinition option) => m_options.Add(option);

        public bool RemoveOption(OptionDefinition option) => m_options.Remove(option);
    }
}
