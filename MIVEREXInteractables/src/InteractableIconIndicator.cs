/*
 * Singleton that shows world-positioned icon markers keyed by a string ID. Entries come from a
 * pool of prefab instances parented under this object. AddEntry takes one, fills it, shows it at a
 * position and records it in the active list. HideEntry and Deinit hide entries and hand them back
 * to the pool. The active list is the only record of which IDs are on screen, so every path that
 * returns an entry also drops it from that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using ALVETRO.Pooling;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Interactables
{
    public class InteractableIconIndicator : MonoSingleton<InteractableIconIndicator>
    {
        #region Serialized Fields

        [SerializeField] private InteractableIconIndicatorEntry indicatorEntryPrefab;

        #endregion

        #region Private Members

        private ObjectPool<InteractableIconIndicatorEntry> _indicatorPool;

        private readonly List<InteractableIconIndicatorEntry> _activeEntries = new();

        private const int POOL_SIZE = 64;

        #endregion

        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();

            _indicatorPool = new ObjectPool<InteractableIconIndicatorEntry>();
            // Each pooled instance is created inactive under this transform; AddEntry activates it
            // when it is handed out.
            _indicatorPool.Init(POOL_SIZE, () =>
            {
                InteractableIconIndicatorEntry entry = Instantiate(indicatorEntryPrefab, transform);
                entry.gameObject.SetActive(false);
                return entry;
            });

            foreach (InteractableIconIndicatorEntry entry in _activeEntries)
            {
                entry.Hide();
            }
        }

        #endregion

        #region Public Methods

        public static void Deinit()
        {
            // Entries are hidden at once and pooled; the list is cleared after the loop because
            // removing inside the foreach would throw InvalidOperationException.
            foreach (InteractableIconIndicatorEntry entry in instance._activeEntries)
            {
                entry.Hide();
                instance._indicatorPool.ReturnToPool(entry);
            }

            instance._activeEntries.Clear();
        }

        public static void AddEntry(string id, Sprite icon, Vector3 position)
        {
            // An ID already on screen is ignored, so repeat calls for the same ID never take a
            // second entry or move the existing one.
            if (instance._activeEntries.Any(entry => entry.ID == id))
            {
                return;
            }

            InteractableIconIndicatorEntry entry = instance._indicatorPool.GetObject(true);
            entry.SetContent(id, icon);
            entry.gameObject.SetActive(true);
            entry.Show();
            entry.transform.position = position;

            instance._activeEntries.Add(entry);
        }

        public static void HideEntry(string id, float animationDuration = 0f)
        {
            // An unknown ID leaves everything unchanged.
            InteractableIconIndicatorEntry entry = instance._activeEntries.FirstOrDefault(e => e.ID.Equals(id));

            if (entry != null)
            {
                entry.Hide(animationDuration);
                instance._indicatorPool.ReturnToPool(entry);
                instance._activeEntries.Remove(entry);
            }
        }

        #endregion
    }
}
