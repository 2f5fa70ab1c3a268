using System.Collections.Generic;

namespace ALVETRO.Collections
{
    /// <summary>
    /// Stack of fixed capacity: pushing onto a full stack drops the oldest item.
    /// </summary>
    public class DropOutStack<T>
    {
        private readonly T[] _items;
        private int _top;

        public DropOutStack(int capacity)
        {
            _items = new T[capacity];
        }

        public int Count { get; private set; }

        /// <summary>
        /// Newest first.
        /// </summary>
        public IEnumerable<T> Items
        {
            get
            {
                for (int i = 1; i <= Count; i++)
                    yield return _items[(_top - i + _items.Length) % _items.Length];
            }
        }

        public void Push(T item)
        {
            if (_items.Length == 0)
                return;

            _items[_top] = item;
            _top = (_top + 1) % _items.Length;
            if (Count < _items.Length)
                Count++;
        }
    }
}
