/*
 * Holds the serialized settings for HUD notifications: a localization key for each kind of
 * message, plus the timing and offset values that NotificationView and NotificationViewController
 * read when they animate and time a notification. NotificationSettings is the serializable data,
 * and NotificationBaseSettings is the asset type that wraps it through BaseSettings and can be
 * created from the Unity asset menu. The four float values have no initializers, so each stays
 * zero until it is set on the asset.
 */
using System;
using ALVETRO;
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Notifications
{
    [Serializable]
    public class NotificationSettings
    {
        /// <summary>
        /// [field: SerializeField] serializes the auto-property's backing field, so each key below
        /// can be changed on the asset while other code can only read it; the string literal is
        /// only the default for a new instance.
        /// </summary>
        [field: SerializeField, LocalizationKeyReference]
        public string ItemCollectedKey { get; private set; } = "HUD_NOTIFICATION_ITEM_COLLECTED";
        [field: SerializeField, LocalizationKeyReference]
        public string ItemDiscoveredKey { get; private set; } = "HUD_NOTIFICATION_ITEM_DISCOVERED";
        [field: SerializeField, LocalizationKeyReference]
        public string DeliveryPointFixedKey { get; private set; } = "HUD_NOTIFICATION_DELIVERY_POINT_FIXED";
        [field: SerializeField, LocalizationKeyReference]
        public string ItemBrokenKey { get; private set; } = "HUD_NOTIFICATION_ITEM_BROKEN";
        [field: SerializeField, LocalizationKeyReference]
        public string BackpackFullKey { get; private set; } = "HUD_NOTIFICATION_BACKPACK_FULL";
        [field: SerializeField, LocalizationKeyReference]
        public string QuestDiscoveredKey { get; private set; } = "HUD_NOTIFICATION_QUEST_DISCOVERED";
        [field: SerializeField, LocalizationKeyReference]
        public string QuestStartedKey { get; private set; } = "HUD_NOTIFICATION_QUEST_STARTED";
        [field: SerializeField, LocalizationKeyReference]
        public string QuestCompletedKey { get; private set; } = "HUD_NOTIFICATION_QUEST_COMPLETED";
        [field: SerializeField, LocalizationKeyReference]
        public string ObjectiveStartedKey { get; private set; } = "HUD_NOTIFICATION_OBJECTIVE_STARTED";
        [field: SerializeField, LocalizationKeyReference]
        public string DaysSurvivedKey { get; private set; } = "HUD_NOTIFICATION_DAYS_SURVIVED";
        [field: SerializeField, LocalizationKeyReference]
        public string DaysSurvivedHighestStreakKey { get; private set; } = "HUD_NOTIFICATION_DAYS_SURVIVED_HIGHEST_STREAK";
        [field: SerializeField, LocalizationKeyReference]
        public string NoteDiscoveredKey { get; private set; } = "HUD_NOTIFICATION_NOTE_DISCOVERED";
        [field: SerializeField, LocalizationKeyReference]
        public string PhotoDiscoveredKey { get; private set; } = "HUD_NOTIFICATION_PHOTO_DISCOVERED";
        [field: SerializeField, LocalizationKeyReference]
        public string ExperienceCollectedKey { get; private set; } = "HUD_NOTIFICATION_EXP_COLLECTED";
        [field: SerializeField, LocalizationKeyReference]
        public string CharacterDiscoveredKey { get; private set; } = "HUD_NOTIFICATION_CHARACTER_DISCOVERED";
        [field: SerializeField, LocalizationKeyReference]
        public string WaypointReachedKey { get; private set; } = "HUD_NOTIFICATION_WAYPOINT_REACHED";
        
        /// <summary>
        /// Added to the view's current anchored Y position when it hides, so the view slides by
        /// this amount while it fades out; a negative value moves it down.
        /// </summary>
        [SerializeField]
        private float hideAnimationYOffset;
        [SerializeField]
        private float showAnimationDurationInSeconds;
        [SerializeField]
        private float hideAnimationDurationInSeconds;
        /// <summary>
        /// Used as the display time whenever ShowNewNotification gets a negative duration,
        /// including its default of -1; at zero the view starts hiding without waiting any frames.
        /// </summary>
        [SerializeField]
        private float notificationVisibleTimeInSeconds;

        public float HideAnimationYOffset => hideAnimationYOffset;
        public float ShowAnimationDuration => showAnimationDurationInSeconds;
        public float HideAnimationDuration => hideAnimationDurationInSeconds;
        public float NotificationVisibleTimeInSeconds => notificationVisibleTimeInSeconds;
    }

    [CreateAssetMenu(menuName = "Modules/Notifications/Settings")]
    public class NotificationBaseSettings : BaseSettings<NotificationBaseSettings, NotificationSettings>
    {
        /// <summary>
        /// NaughtyAttributes draws this as an inspector button that shows a text-only notification
        /// with the default display time. It depends on NotificationViewController.Init having run,
        /// because the call reads the stored settings and panel.
        /// </summary>
        [Button]
        public static void TestNotification()
        {
            NotificationViewController.ShowNewNotification(null, "Test text");
        }
    }
}
