using System;
using System.Collections.Generic;

namespace ALVETRO.Pooling
{
    /// <summary>
    /// Hands out objects made by the factory and takes them back for reuse. Objects are made on
    /// demand, so the pool never runs dry; size only presizes the free list.
    /// </summary>
    public class ObjectPool<T> where T : class, IPoolElement
    {
        private readonly Stack<T> _free = new Stack<T>();
        private readonly HashSet<T> _inUse = new HashSet<T>(ReferenceEqualityComparer.Instance);
        private Func<T> _factory;

        public bool Initialized { get; private set; }

        /// <summary>
        /// Objects handed out and not yet returned.
        /// </summary>
        public int ObjectCount => _inUse.Count;

        public void Init(int size, Func<T> factory)
        {
            _factory = factory;
            _free.EnsureCapacity(size);
            Initialized = true;
        }

        /// <summary>
        /// With reset true the object's Reset() runs before it is handed out.
        /// </summary>
        public T GetObject(bool reset = false)
        {
            T item = _free.Count > 0 ? _free.Pop() : _factory();
            _inUse.Add(item);
            if (reset)
                item.Reset();
            return item;
        }

        /// <summary>
        /// Only objects this pool handed out are taken back, each once.
        /// </summary>
        public void ReturnToPool(T item)
        {
            if (item != null && _inUse.Remove(item))
                _free.Push(item);
        }
    }
}
