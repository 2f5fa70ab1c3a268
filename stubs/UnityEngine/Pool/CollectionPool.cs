// Stand-in for Unity's UnityEngine.Pool collection pools (CollectionPool<,>, ListPool<>, PooledObject<>): Get hands out an empty collection, disposing the handle clears it and returns it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public struct PooledObject<T> : IDisposable where T : class
    {
        private readonly T m_Value;
        private readonly Action<T> m_Release;

        internal PooledObject(T value, Action<T> release)
        {
            m_Value = value;
            m_Release = release;
        }

        void IDisposable.Dispose() => m_Release?.Invoke(m_Value);
    }

    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        private static readonly Stack<TCollection> s_Free = new();

        public static TCollection Get()
        {
            lock (s_Free) return s_Free.Count > 0 ? s_Free.Pop() : new TCollection();
        }

        public static PooledObject<TCollection> Get(out TCollection value)
        {
            value = Get();
            return new PooledObject<TCollection>(value, Release);
        }

        /// <summary>
        /// Releasing a collection twice stores it twice, so two later Gets share it; Unity's pool
        /// throws on the second release.
        /// </summary>
        public static void Release(TCollection toRelease)
        {
            toRelease.Clear();
            lock (s_Free) s_Free.Push(toRelease);
        }
    }

    public class ListPool<T> : CollectionPool<List<T>, T> { }
}
