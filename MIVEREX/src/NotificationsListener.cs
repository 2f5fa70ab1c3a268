/*
 * Shows on-screen notifications for gameplay events by subscribing lambdas in Init, mostly to the
 * same events ExperienceListener rewards. Each lambda resolves an icon and a localized label from
 * keys in the NotificationSettings read at the start of Init, then passes them, sometimes with a
 * "+amount" string, to NotificationViewController.ShowNewNotification. Experience notifications
 * test the same amount ExperienceListener adds and return early when it is zero or less, so no
 * "+0" is shown. Broken items also raise floating text at the player's screen position. Each Init
 * call adds another set of listeners.
 */
namespace MIVEREX
{
    using ALVETRO;
    using ALVETRO.FloatingText;
    using MIVEREX.Cooking;
    using MIVEREX.Currency;
    using MIVEREX.DayNightCycle;
    using MIVEREX.DeliveryPoints;
    using MIVEREX.Enemies;
    using MIVEREX.Map;
    using MIVEREX.Notifications;
    using MIVEREX.Inventory;
    using MIVEREX.Journal;
    using MIVEREX.Crafting;
    using MIVEREX.Localization;
    using MIVEREX.Items;
    using MIVEREX.Player;
    using MIVEREX.Fishing;
    using MIVEREX.Quests;
    using MIVEREX.SurvivedStreak;
    using MIVEREX.DialogueSystemWrapper;

    /// <summary>Listens to events and shows notification.</summary>
    public static class NotificationsListener
    {
        public static void Init()
        {
            // Read once here; every lambda captures this local, so a later reassignment of
            // NotificationBaseSettings.Settings is not seen by these listeners.
            NotificationSettings settings = NotificationBaseSettings.Settings;

            DroppedItemsController.onItemPickedUp.AddListener((item, _) =>
            {
                ItemSettings itemSettings = ItemDatabase.GetItemSettings(item.Item.Definition);
                // The label is the localized collected text, a space and the display name, with no
                // count, unlike the inventory notification below.
                NotificationViewController.ShowNewNotification(itemSettings.Icon, LocalizationController.GetLocalizedString(settings.ItemCollectedKey) + ' ' + itemSettings.DisplayName);
            });

            InventoryController.OnItemAddedWhenAddingOrDropping.AddListener((item, count) =>
            {
                ItemSettings itemSettings = ItemDatabase.GetItemSettings(item.Definition);
                // Label, name and count are joined by the format string, so a count of 3 gives the
                // collected text, the item name and then "x 3".
                NotificationViewController.ShowNewNotification(itemSettings.Icon, string.Format("{0} {1} x {2}", LocalizationController.GetLocalizedString(settings.ItemCollectedKey), itemSettings.DisplayName, count));
            });

            InventoryController.OnItemBroken.AddListener((item) =>
            {
                ItemSettings itemSettings = ItemDatabase.GetItemSettings(item.Definition);
                UnityEngine.Sprite icon = itemSettings.Icon;
                // Built once so the notification and the floating text show the same message.
                string message = LocalizationController.GetLocalizedString(settings.ItemBrokenKey) + ' ' + itemSettings.DisplayName;
                NotificationViewController.ShowNewNotification(icon, message);

                // The player's world position is projected to screen coordinates by the main
                // camera; the Vector3 result is implicitly narrowed to Vector2, dropping its
                // depth.
                UnityEngine.Vector2 itemBrokenView = UnityEngine.Camera.main.WorldToScreenPoint(PlayerController.PlayerTransform.position);
                FloatingTextController.ShowTextIgnoreCooldown(message, itemBrokenView, 22);
            });

            InventoryController.OnAnyItemFailedToBeAddedToInv.AddVoidListener(() =>
            {
                // The event carries no arguments, so the same backpack-full message is shown
                // whichever item failed to fit.
                NotificationViewController.ShowNewNotification(InventoryController.Settings.BackpackSprite, LocalizationController.GetLocalizedString(settings.BackpackFullKey));
            });

            EnemyController.OnEnemyDied.AddListener((_, _, exp, _) =>
            {
                // Enemies with no positive exp produce no notification, although
                // ExperienceListener still passes their value to AddCurrency.
                if (exp <= 0)
                    return;

                // The third argument carries the amount text, here the enemy's exp with a plus
                // sign, such as "+15" for 15.
                NotificationViewController.ShowNewNotification(CurrencyBaseSettings.Settings.GetCurrencyIcon(CurrencyType.Exp), LocalizationController.GetLocalizedString(settings.ExperienceCollectedKey), string.Format("+{0}", exp));
            });

            SurvivedStreakController.OnSurvivalStreak.AddListener((streakInfo) =>
            {
                if (streakInfo.RewardCurrencyAmount <= 0)
                    return;

                // The icon follows the reward's currency type, which may differ from experience.
                UnityEngine.Sprite icon = CurrencyBaseSettings.Settings.GetCurrencyIcon(streakInfo.RewardCurrencyType);
                // Record and ordinary streaks differ only in the localized key; both append the
                // current day, so on day 5 with a reward of 10 the label ends in "5" and the
                // amount reads "+10".
                if (streakInfo.IsRecord)
                    NotificationViewController.ShowNewNotification(icon, string.Format("{0} {1}", LocalizationController.GetLocalizedString(settings.DaysSurvivedHighestStreakKey), DayNightCycleController.CurrentDay), string.Format("+{0}", streakInfo.RewardCurrencyAmount));
                else
                    NotificationViewController.ShowNewNotification(icon, string.Format("{0} {1}", LocalizationController.GetLocalizedString(settings.DaysSurvivedKey), DayNightCycleController.CurrentDay), string.Format("+{0}", streakInfo.RewardCurrencyAmount));
            });

            ItemsController.OnItemDiscovered.AddListener((itemDef) =>
            {
                // Shown only for consumable items with a positive discovery reward, while
                // ExperienceListener grants that exp for every discovered item.
                if (!ItemsController.IsConsumable(itemDef) || ItemsController.Settings.ConsumableEffectDiscoveryExp <= 0)
                    return;

                UnityEngine.Sprite currencyIcon = CurrencyBaseSettings.Settings.GetCurrencyIcon(CurrencyType.Exp);
                ItemSettings itemSettings = ItemDatabase.GetItemSettings(itemDef);
                NotificationViewController.ShowNewNotification(currencyIcon, LocalizationController.GetLocalizedString(settings.ItemDiscoveredKey) + ' ' + itemSettings.DisplayName, string.Format("+{0}", ItemsController.Settings.ConsumableEffectDiscoveryExp));
            });

            DeliveryPointsController.OnDeliveryPointCompleted.AddListener((_, state) =>
            {
                DeliveryPointDatabase.DeliveryPointData deliveryPointData = DeliveryPointDatabase.GetDeliveryPointDataById(state.DeliveryPointID);
                // The data is fetched before the check because both the exp amount and the Title
                // in the label come from it.
                if (deliveryPointData.CompletedExp <= 0)
                    return;

                NotificationViewController.ShowNewNotification(CurrencyBaseSettings.Settings.GetCurrencyIcon(CurrencyType.Exp), LocalizationController.GetLocalizedString(settings.DeliveryPointFixedKey) + ' ' + deliveryPointData.Title, string.Format("+{0}", deliveryPointData.CompletedExp));
            });

            JournalController.JournalItemAdded.AddListener((type, id) =>
            {
                if (JournalBaseSettings.Settings.JournalItemDiscoveredExp <= 0)
                    return;

                UnityEngine.Sprite currencyIcon = CurrencyBaseSettings.Settings.GetCurrencyIcon(CurrencyType.Exp);
                // Only Photo and Note entries get a notification; any other JournalItemType passes
                // the exp check and shows nothing.
                if (type == JournalItemType.Photo)
                    NotificationViewController.ShowNewNotification(currencyIcon, LocalizationController.GetLocalizedString(settings.PhotoDiscoveredKey), string.Format("+{0}", JournalBaseSettings.Settings.JournalItemDiscoveredExp));

                else if (type == JournalItemType.Note)
                    NotificationViewController.ShowNewNotification(currencyIcon, LocalizationController.GetLocalizedString(settings.NoteDiscoveredKey), string.Format("+{0}", JournalBaseSettings.Settings.JournalItemDiscoveredExp));
            });

            QuestController.OnQuestCompleted.AddListener((state) =>
            {
                QuestData questData = QuestsDatabase.GetQuestByID(state.QuestID);
                if (questData.CompletedExp <= 0)
                    return;

                NotificationViewController.ShowNewNotification(CurrencyBaseSettings.Settings.GetCurrencyIcon(CurrencyType.Exp), LocalizationController.GetLocalizedString(settings.QuestCompletedKey), string.Format("+{0}", questData.CompletedExp));
            });

            // The crafting result is unused; the amount comes from crafting settings read when the
            // event fires.
            CraftingController.OnCraftingSucceeded.AddListener((result) =>
            {
                if (CraftingController.Settings.CraftingSucceededExp <= 0)
                    return;

                NotificationViewController.ShowNewNotification(CurrencyBaseSettings.Settings.GetCurrencyIcon(CurrencyType.Exp), LocalizationController.GetLocalizedString(settings.ExperienceCollectedKey), string.Format("+{0}", CraftingController.Settings.CraftingSucceededExp));
            });

            CookingController.OnItemCooked.AddListener((_, _, _) =>
            {
                if (CookingController.Settings.CookingSucceededExp <= 0)
                    return;

                NotificationViewController.ShowNewNotification(CurrencyBaseSettings.Settings.GetCurrencyIcon(CurrencyType.Exp), LocalizationController.GetLocalizedString(settings.ExperienceCollectedKey), string.Format("+{0}", CookingController.Settings.CookingSucceededExp));
            });

            FishingController.OnItemFished.AddListener((_, _, _) =>
            {
                if (FishingController.Settings.FishingSucceededExp <= 0)
                    return;

                NotificationViewController.ShowNewNotification(CurrencyBaseSettings.Settings.GetCurrencyIcon(CurrencyType.Exp), LocalizationController.GetLocalizedString(settings.ExperienceCollectedKey), string.Format("+{0}", FishingController.Settings.FishingSucceededExp));
            });

            PlayerDependencyInjector.OnFullTrapLooted.AddListener((_, exp) =>
            {
                if (exp <= 0)
                    return;

                NotificationViewController.ShowNewNotification(CurrencyBaseSettings.Settings.GetCurrencyIcon(CurrencyType.Exp), LocalizationController.GetLocalizedString(settings.ExperienceCollectedKey), string.Format("+{0}", exp));
            });

            // The met character's ActorDisplayName comes from the event's state argument and is
            // appended after the localized label.
            PlayerDependencyInjector.OnCharacterMet.AddListener((_, characterState) =>
            {
                if (DialogueWrapperController.Settings.MeetingNewCharacterExp <= 0)
                    return;

                NotificationViewController.ShowNewNotification(CurrencyBaseSettings.Settings.GetCurrencyIcon(CurrencyType.Exp), LocalizationController.GetLocalizedString(settings.CharacterDiscoveredKey) + ' ' + characterState.ActorDisplayName, string.Format("+{0}", DialogueWrapperController.Settings.MeetingNewCharacterExp));
            });

            // Waypoint and quest notifications carry no amount and take their icons from map and
            // quest settings.
            MapViewController.OnWaypointReached.AddVoidListener(() =>
            {
                NotificationViewController.ShowNewNotification(MapViewController.Settings.WaypointIcon, LocalizationController.GetLocalizedString(settings.WaypointReachedKey));
            });

            QuestController.OnQuestStarted.AddListener((questState) =>
            {
                // Quests not on the board start without a notification; the same IsOnTheBoard
                // check gates new-objective notifications below.
                if (questState.IsOnTheBoard)
                    NotificationViewController.ShowNewNotification(QuestsBaseSettings.Settings.QuestBoardIcon, LocalizationController.GetLocalizedString(settings.QuestStartedKey));
            });

            QuestController.OnNewObjectivesCreated.AddListener((questState) =>
            {
                if (questState.IsOnTheBoard)
                    NotificationViewController.ShowNewNotification(QuestsBaseSettings.Settings.QuestBoardIcon, LocalizationController.GetLocalizedString(settings.ObjectiveStartedKey));
            });
        }
    }
}
