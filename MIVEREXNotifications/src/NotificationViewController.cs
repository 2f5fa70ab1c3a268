/*
 * Routes notification requests to a fixed pool of NotificationView objects found in the scene,
 * places each one in a NotificationPanel slot, and hides it after its display time. A request that
 * finds no free view or slot waits in a bounded queue, which Update drains one item per call as
 * views come back. Init must run first: it fills the pool, clears the queue and active map, and
 * finds the panel. When a view's timer ends, HideNotificationView awaits its fade, then returns
 * the view to the pool and frees its slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ALVETRO;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Notifications
{
    using Time = UnityEngine.Time;
    /// <summary>
    /// A pending request held in the queue. DisplayTime has already been resolved, so a queued item
    /// never falls back to the settings value again.
    /// </summary>
    public struct NotificationContent
    {
        public readonly Sprite Icon;
        public readonly string Text;
        public readonly string IconText;
        public readonly float DisplayTime;
        public NotificationContent(Sprite icon, string text, string iconText, float displayTime)
        {
            Icon = icon;
            Text = text;
            IconText = iconText;
            DisplayTime = displayTime;
        }
    }
    
    public static class NotificationViewController
    {
        private const int MAX_NOTIFICATIONS_IN_QUEUE = 32; 

        /// <summary>
        /// Maps each visible view to the panel slot it holds, so that slot can be freed when the
        /// view hides.
        /// </summary>
        private static readonly Dictionary<NotificationView, int> _activeNotifications = new Dictionary<NotificationView, int>(8);
        private static readonly Queue<NotificationView> _notificationViewPool = new Queue<NotificationView>(8);
        private static readonly Queue<NotificationContent> _notificationQueue = new Queue<NotificationContent>(8);

        private static NotificationPanel _notificationPanel;
        private static NotificationSettings _settings;

        public static void Init(NotificationSettings settings)
        {
            _settings = settings;
            var notificationViews = GameObject.FindObjectsByType<NotificationView>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            _notificationViewPool.Clear();
            
            foreach (var view in notificationViews)
            {
                view.Init(_settings);
                _notificationViewPool.Enqueue(view);
                view.gameObject.SetActive(false);
            }
            
            _notificationQueue.Clear();
            _activeNotifications.Clear();
            
            _notificationPanel = GameObject.FindAnyObjectByType<NotificationPanel>();
            _notificationPanel.Init();
        }
        
        public static void Deinit()
        {
            _activeNotifications.Clear();
            _notificationViewPool.Clear();
            _notificationQueue.Clear();
        }

        /// <summary>
        /// Because this class is static, Unity does not call this method; outside code must call
        /// it. It shows at most one queued notification per call.
        /// </summary>
        public static void Update()
        {
            if (_notificationQueue.Count > 0 && _notificationViewPool.Count > 0)
            {
                var notification = _notificationQueue.Dequeue();
                ShowNewNotification(notification.Icon, notification.Text, notification.IconText, notification.DisplayTime);
            }
        }

        public static void ShowNewNotification(Sprite icon, string text, string iconText = "", float displayTimeSeconds = -1.0f)
        {
            if (displayTimeSeconds < 0)
                displayTimeSeconds = _settings.NotificationVisibleTimeInSeconds;
            
            if (_notificationViewPool.TryDequeue(out var view) && _notificationPanel.TryPositionNotificationView(view, out var slotID))
            {
                view.Show(icon, text, iconText);
                _activeNotifications.Add(view, slotID);
                
                view.gameObject.SetActive(true);
                
                CoroutineUtility.StartRoutine(DelayedHideNotification(view, displayTimeSeconds));
                
                return;
            }

            // When no view or slot is free, the request waits, up to 32 at a time; any request
            // beyond that is dropped.
            if (_notificationQueue.Count < MAX_NOTIFICATIONS_IN_QUEUE)
            {
                _notificationQueue.Enqueue(new NotificationContent(icon, text, iconText, displayTimeSeconds));
            }
        }

        private static IEnumerator DelayedHideNotification(NotificationView view, float delay)
        {
            var timeLeft = delay;

            // Counts down with scaled Time.deltaTime, one step per frame. A 3 second delay at 60
            // frames per second takes about 180 frames, and a time scale of 0 keeps the view on
            // screen.
            while (timeLeft > 0f)
            {
                timeLeft -= Time.deltaTime;
                
                yield return null;
            }
            
            HideNotificationView(view);
        }

        private static async void HideNotificationView(NotificationView view)
        {
            await view.Hide();

            // The view rejoins the pool before its slot is freed and it is deactivated; those two
            // steps happen only if the view is still in the active map.
            _notificationViewPool.Enqueue(view);
            
            if (_activeNotifications.TryGetValue(view, out var slotID))
            {
                _notificationPanel.FreeSlot(slotID);
                _activeNotifications.Remove(view);

                view.gameObject.SetActive(false);
            }
        }
    }
}
