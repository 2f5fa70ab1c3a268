/*
 * Turns gameplay events into rewards by subscribing one lambda to each of eleven events, most of
 * which add experience through CurrencyController.AddCurrency. Amounts come from event arguments
 * (enemy deaths, looted traps), from database entries looked up by ID (delivery points, quests),
 * or from settings objects read when the event fires. The survival streak grants whatever currency
 * type its reward names, and enemy deaths also drop loot. No amount is checked here, so zero or
 * negative values reach AddCurrency as given. Nothing is granted until Init runs, and each Init
 * call registers another full set of lambdas.
 */
namespace MIVEREX
{
    using MIVEREX.Cooking;
    using MIVEREX.Currency;
    using MIVEREX.Enemies;
    using MIVEREX.DeliveryPoints;
    using MIVEREX.Journal;
    using MIVEREX.Crafting;
    using MIVEREX.Items;
    using MIVEREX.Player;
    using MIVEREX.Fishing;
    using MIVEREX.Quests;
    using MIVEREX.SurvivedStreak;
    using MIVEREX.DialogueSystemWrapper;
    using ALVETRO;
    using UnityEngine;

    /// <summary>Listens to all events that gives exp and gives it.</summary>
    public static class ExperienceListener
    {
        public static void Init()
        {
            EnemyController.OnEnemyDied.AddListener((transform, _, exp, lootTable) =>
            {
                CurrencyController.AddCurrency(CurrencyType.Exp, exp);

                // Each stack becomes count separate drops of one item each, so a stack with count
                // 3 makes three TryDropItem calls, and a count of zero or less drops nothing.
                foreach (ItemStack itemStack in lootTable)
                    for (int i = 0; i < itemStack.count; i++)
                    {
                        ItemSettings itemSettings = ItemDatabase.GetItemSettings(itemStack.item);
                        // Each dropped item starts at its MaxDurability from the item settings,
                        // marked as enemy-loot sourced with a default GUID.
                        DroppedItemsController.TryDropItem(transform, new Item(itemStack.item, itemSettings.MaxDurability), 1, false, DroppedItemSource.EnemyLootTable, default(GUID));
                    }
            });

            SurvivedStreakController.OnSurvivalStreak.AddListener((streakInfo) =>
            {
                // Both the currency type and the amount come from the streak info, so this reward
                // need not be experience.
                CurrencyController.AddCurrency(streakInfo.RewardCurrencyType, streakInfo.RewardCurrencyAmount);
            });

            ItemsController.OnItemDiscovered.AddListener((_) =>
            {
                CurrencyController.AddCurrency(CurrencyType.Exp, ItemsController.Settings.ConsumableEffectDiscoveryExp);
            });

            DeliveryPointsController.OnDeliveryPointCompleted.AddListener((_, state) =>
            {
                // The exp is not carried by the event; it is looked up from the delivery point
                // data by the ID stored in the state, and quests below work the same way.
                DeliveryPointDatabase.DeliveryPointData deliveryPointData = DeliveryPointDatabase.GetDeliveryPointDataById(state.DeliveryPointID);
                CurrencyController.AddCurrency(CurrencyType.Exp, deliveryPointData.CompletedExp);
            });

            QuestController.OnQuestCompleted.AddListener((state) =>
            {
                QuestData questData = QuestsDatabase.GetQuestByID(state.QuestID);
                CurrencyController.AddCurrency(CurrencyType.Exp, questData.CompletedExp);
            });

            JournalController.JournalItemAdded.AddListener((_, _) =>
            {
                CurrencyController.AddCurrency(CurrencyType.Exp, JournalBaseSettings.Settings.JournalItemDiscoveredExp);
            });

            CraftingController.OnCraftingSucceeded.AddListener((_) =>
            {
                CurrencyController.AddCurrency(CurrencyType.Exp, CraftingController.Settings.CraftingSucceededExp);
            });

            CookingController.OnItemCooked.AddListener((_, _, _) =>
            {
                CurrencyController.AddCurrency(CurrencyType.Exp, CookingController.Settings.CookingSucceededExp);
            });

            FishingController.OnItemFished.AddListener((_, _, _) =>
            {
                CurrencyController.AddCurrency(CurrencyType.Exp, FishingController.Settings.FishingSucceededExp);
            });

            PlayerDependencyInjector.OnFullTrapLooted.AddListener((_, exp) =>
            {
                CurrencyController.AddCurrency(CurrencyType.Exp, exp);
            });

            PlayerDependencyInjector.OnCharacterMet.AddListener((_, _) =>
            {
                CurrencyController.AddCurrency(CurrencyType.Exp, DialogueWrapperController.Settings.MeetingNewCharacterExp);
            });
        }
    }
}
