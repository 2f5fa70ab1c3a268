// Stand-in for Unity.Profiling's ProfilerMarker (using (marker.Auto()) scopes; no profiling).
using System;

namespace Unity.Profiling
{
    public readonly struct ProfilerMarker
    {
        public ProfilerMarker(string name) { Name = name; }

        public string Name { get; }

        public AutoScope Auto() => default;

        public readonly struct AutoScope : IDisposable
        {
            public void Dispose() { }
        }
    }
}
