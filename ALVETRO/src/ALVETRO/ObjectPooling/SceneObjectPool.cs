using System;
using System.Collections.Generic;
using ALVETRO.Utility;
using UnityEngine;

namespace ALVETRO.ObjectPooling
{
    /// <summary>
    /// Pool of inactive scene copies of a prefab. The copies stay in the scene under the parent;
    /// the pool grows when empty; a returned copy is deactivated.
    /// </summary>
    [Serializable]
    public class SceneObjectPool<T> where T : Component
    {
        private const int DEFAULT_POOL_SIZE = 10;

        private T _prefab;
        private Transform _parent;
        private bool _hasUniqueIDs;
        private Vector3 _position;
        private readonly Stack<T> _free = new Stack<T>();
        private readonly List<T> _all = new List<T>();

        public void Init(T prefab, Transform parent, int poolSize = DEFAULT_POOL_SIZE, bool hasUniqueIDs = false, Vector3 position = default)
        {
            _prefab = prefab;
            _parent = parent;
            _hasUniqueIDs = hasUniqueIDs;
            _position = position;

            for (int i = 0; i < poolSize; i++)
                _free.Push(CreateItem());
        }

        /// <summary>
        /// The copy is still inactive; the caller activates it.
        /// </summary>
        public T GetItemFromPool() => _free.Count > 0 ? _free.Pop() : CreateItem();

        public T GetItemFromPool(Vector3 position)
        {
            T item = GetItemFromPool();
            item.transform.position = position;
            return item;
        }

        public void ReturnItemToPool(T item)
        {
            item.gameObject.SetActive(false);
            if (!_free.Contains(item))
                _free.Push(item);
        }

        /// <summary>
        /// Destroys every copy, handed out or not.
        /// </summary>
        public void Deinit()
        {
            foreach (T item in _all)
            {
                if (item != null)
                    UnityEngine.Object.Destroy(item.gameObject);
            }

            _all.Clear();
            _free.Clear();
        }

        private T CreateItem()
        {
            T item = UnityEngine.Object.Instantiate(_prefab, _parent);
            item.gameObject.SetActive(false);
            if (_position != default)
                item.transform.position = _position;
            if (_hasUniqueIDs)
            {
                foreach (GUIDComponent idComponent in item.GetComponentsInChildren<GUIDComponent>(true))
                    idComponent.AssignNewID();
            }

            _all.Add(item);
            return item;
        }
    }
}
