/*
 * Connects the player-related game systems at startup. It hands each controller delegates and
 * event listeners that call into the other controllers, so none of them needs direct access to the
 * rest. Init registers these callbacks, and LateInit points the map, world temperature, enemies
 * and scene sequences at the player transform. Update drives needs and health depletion each frame
 * in a fixed order, and Deinit clears the two events this class owns. Private helpers handle
 * crafting, building placement, consuming, dropping and death, sharing the latest crafting result
 * and the building item being placed; that item goes back to the inventory if placement is
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using MIVEREX.Achievements;
using MIVEREX.Building;
using MIVEREX.Combat;
using MIVEREX.Cooking;
using MIVEREX.Crafting;
using MIVEREX.Currency;
using MIVEREX.Debug;
using MIVEREX.DeliveryPoints;
using MIVEREX.DayNightCycle;
using MIVEREX.DayNightCycle.SleepingSpots;
using MIVEREX.DeathScreen;
using MIVEREX.DialogueSystemWrapper;
using MIVEREX.Enemies;
using MIVEREX.Energy;
using MIVEREX.Equipment;
using MIVEREX.Game;
using MIVEREX.Game.Globalization;
using MIVEREX.Health;
using MIVEREX.Hints;
using MIVEREX.Hunger;
using MIVEREX.Inventory;
using MIVEREX.ConditionedHintsWrapper;
using MIVEREX.Interactables;
using MIVEREX.Interior;
using MIVEREX.Items;
using MIVEREX.Items.Clothes;
using MIVEREX.Items.Tiers;
using MIVEREX.Items.Tools;
using MIVEREX.Journal;
using MIVEREX.Lootables;
using MIVEREX.Map;
using MIVEREX.NotificationsSystem;
using MIVEREX.Perks;
using MIVEREX.Player.Combat;
using MIVEREX.PlayerStats;
using MIVEREX.PlayerTemperature;
using MIVEREX.Pausing;
using MIVEREX.SaveLoading;
using MIVEREX.SceneManagement;
using MIVEREX.SceneSequence;
using MIVEREX.DayNightCycle.Events;
using MIVEREX.Sound;
using MIVEREX.StorySequences;
using MIVEREX.SurvivedStreak;
using MIVEREX.Temperature;
using MIVEREX.Time;
using MIVEREX.VantagePoint;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;
using GlobalSettings = MIVEREX.GlobalGameSettings;

namespace MIVEREX.Player
{
    public static class PlayerDependencyInjector
    {
		/// <summary>
		/// Maps each full trap's transform to the experience paid when it is looted. An entry is
		/// added when the trap becomes full, ignoring repeats, and removed on the first loot
		/// interaction, so each fill pays out once.
		/// </summary>
		private static readonly Dictionary<Transform, int> _activeFullTrapsExp = new();
		/// <summary>
		/// Raised with the trap transform and its stored experience amount when a full trap is
		/// looted; cleared in Deinit.
		/// </summary>
		public static readonly Event<Transform, int> OnFullTrapLooted = new(false);
		/// <summary>
		/// Raised only when DialogueWrapperController reports the character's actor name as newly
		/// met; cleared in Deinit.
		/// </summary>
		public static readonly Event<Transform, DialogueCharacterState> OnCharacterMet = new(false);

        public static void Init()
        {
			ItemsController.SetDependencyInterface(new ItemsController.DependencyInterface
			{
				FindImpactedBonusValue = (type, bonusType, baseValue) => PerksController.FindImpactedBonusValue(type, bonusType, baseValue),
				GetAvailableExpAmount = () => CurrencyController.GetCurrencyAmount(CurrencyType.Exp),
				IsBuildingItem = (def) => BuildingController.IsItemABuilding(def)
			});

			// For a non-tool item both durability bonuses are 0; for a tool they are the perk
			// percentages that reduce durability cost and burn.
			InventoryController.SetExternalFunctions(new InventoryController.ExternalFunctions
			{
				ConsumeItem = ConsumeItem,
				DropItem = DropItem,
				CalcDurabilityCostBonusForItem = (item) => item.Definition.ItemType != ItemType.Tool ? 0f : PerksController.FindPerkBonusValue(PerkBonusType.ToolDurabilityCostDecreasePercent),
				CalcDurabilityBurnBonusForItem = (item) => item.Definition.ItemType != ItemType.Tool ? 0f : PerksController.FindPerkBonusValue(PerkBonusType.ToolDurabilityBurnDecreasePercent)
			});

			// Unlocking a recipe pays its UnlockCost in experience currency.
			ItemsController.OnRecipeUnlocked.AddListener((recipe) => CurrencyController.SubtractCurrency(CurrencyType.Exp, recipe.UnlockCost));

			// Crafting counts items across the whole inventory, while cooking below counts only
			// storage.
			CraftingController.SetDependencyInterface(new CraftingController.DependencyInterface
			{
				GetAvailableItemsCount = InventoryController.GetTotalItemCount,
				GetAvailableEnergyAmount = () => PlayerController.NeedStates[(int)PlayerNeed.Energy].CurrentAmount,
				OnItemCrafted = OnItemCrafted
			});

			CookingController.SetDependencyInterface(new CookingController.DependencyInterface
			{
				GetAvailableItemsCount = InventoryController.GetItemCountInStorage,
				RemoveItems = InventoryController.TryRemoveItemFromStorage,
				AddItems = AddOrDropItems
			});

			// A burnt-out cooking spot drops the configured item a random number of times, each
			// copy at full durability; a count of 0 drops nothing.
			CookingController.OnCookingSpotBurnout.AddListener((transform, cookingSpotType) =>
			{
				int dropCount = cookingSpotType.FindRandomDropCount();
				var ingredientDef = CookingController.Settings.ItemDroppedFromBurnout;
				var settings = ItemDatabase.GetItemSettings(ingredientDef);
				for (int i = 0; i < dropCount; i++)
					DroppedItemsController.TryDropItem(transform, new Item(ingredientDef, settings.MaxDurability));
			});

			InventoryController.OnItemEquipped.AddListener((item) =>
			{
				// An item equipped at 0 durability grants no perk, matching the removal of the
				// perk when an item breaks.
				if (item.Durability > 0f)
					PerksController.AddItemPerk(item);
			});
			InventoryController.OnItemUnequipped.AddListener(PerksController.RemoveItemPerk);
			InventoryController.OnItemBroken.AddListener(PerksController.RemoveItemPerk);

			// Cancelling placement returns the cached building item, which crafting or consuming
			// already took out of the inventory.
			BuildingController.OnBuildingModeCancelled.AddVoidListener(AddCachedBuildingItem);

			LootableController.OnDropFromSlotRequested.AddListener(InventoryController.DropItemFromStorageSlot);
			LootableController.OnConsumeFromSlotRequested.AddListener(InventoryController.ConsumeItemInStorageSlot);
			LootableController.OnLootableStateChanged.AddListener((transform, state) =>
			{
				// When a trap's loot container is emptied, the trap and its container are both
				// removed.
				if (state.ContainedItemCount == 0 && HuntingController.IsTransformATrap(transform))
				{
					HuntingController.RemoveTrap(transform, true);
					LootableController.RemoveLootContainer(transform);
				}
			});

			DeliveryPointsController.SetItemManagementFunctions(
				InventoryController.GetItemCountInStorage,
				InventoryController.TryRemoveItemFromStorage,
				InventoryController.RemoveItemFromStorageSlot,
				InventoryController.TryPutItemIntoStorageSlot,
				() => InventoryController.MainStorageSlotStates);

			// Any equipment change recalculates warmth from all equipment slots.
			InventoryController.OnItemEquipped.AddVoidListener(SetWarmth);
			InventoryController.OnItemUnequipped.AddVoidListener(SetWarmth);
			InventoryController.OnItemBroken.AddVoidListener(SetWarmth);

			// A full trap becomes a lootable of type Trap, and the next listener records its
			// looting experience.
			HuntingController.OnTrapBecameFull.AddListener((transform, trapState, lootTable) =>
				LootableController.AddNewLootable(transform, lootTable, LootableType.Trap, false, true));
			HuntingController.OnTrapBecameFull.AddListener((transform, trapState, lootTable) =>
			{
				if (_activeFullTrapsExp.ContainsKey(transform))
					return;

				_activeFullTrapsExp.Add(transform, HuntingController.Settings.TrapLootingExp);
			});

			// Each successful attack takes the reported cost from the equipped tool's durability.
			PlayerCombatController.OnAttackSucceed.AddListener((cost) => InventoryController.DepleteDurabilityInSlot(ItemTargetSlot.Tool, cost));

			DialogueWrapperController.OnTalkedWithCharacter.AddListener((transform, characterState) =>
			{
				SoundController.PlayOneTimeSound2D(SoundDatabase.NpcStartConversationSettings, 1f);
				DialogueWrapperController.AddCharacterMet(characterState.ActorName, out bool isNewCharacter);
				if (isNewCharacter)
					OnCharacterMet.Invoke(transform, characterState);
			});

			// Only interacting with a recorded full trap pays experience. The entry is removed
			// before the event is raised, so a second interaction pays nothing.
			LootableController.OnInteractionPerformed.AddListener((transform, state, items) =>
			{
				if (!_activeFullTrapsExp.ContainsKey(transform))
					return;

				int exp = _activeFullTrapsExp[transform];
				_activeFullTrapsExp.Remove(transform);
				OnFullTrapLooted.Invoke(transform, exp);
			});

			PlayerController.SetExternalFunctions(new PlayerController.ExternalFunctions
			{
				GetCurrentTemperature = () => PlayerTemperatureController.ClothesModifier * ClothesDatabase.WarmthOverallProtectionMultiplier + WorldTemperatureController.CurrentWorldTemperature,
				AddItemsToStorageOrDrop = AddOrDropItems,
				TryAddItemsToStorage = TryAddItems,
				EquipItemIfSlotEmpty = InventoryController.TryEquipItemIfSlotEmpty,
				CanDepleteNeeds = () => !Input.IsRegionOnStack(Input.InputRegion.Cutscene),
				DeathSequence = PlayDeathSequence,
				CalcSprintStaminaBurnBonus = () => PerksController.FindPerkBonusValue(PerkBonusType.SprintStaminaBurnDecreasePercent),
				CalcSprintStaminaRegenBonus = () => PerksController.FindPerkBonusValue(PerkBonusType.SprintStaminaRegenIncreasePercent)
			});

			// Undoes the death sequence's time scale of 0 and wakes the player, who was laid down
			// there.
			DeathScreenViewController.SetOnHide(() =>
			{
				SurvivedStreakViewController.Reinitialize();
				GameTimeController.SetTimeScale(1f);
				PlayerController.WakeUp();
			});

			// Selecting an item previews its stat restores; deselecting it or closing the popup
			// clears the preview.
			LootablePopup.OnLootableItemSelected.AddListener(ShowPotentialChangesForItem);
			LootablePopup.OnLootableItemDeselected.AddVoidListener(ClearPotentialChanges);
			LootablePopup.OnPopupClosed.AddVoidListener(ClearPotentialChanges);
			InventoryPopup.OnInventoryItemSelected.AddListener(ShowPotentialChangesForItem);
			InventoryPopup.OnInventoryItemDeselected.AddVoidListener(ClearPotentialChanges);

			InteriorController.SetExternalFunctions(new InteriorController.ExternalFunctions
			{
				TeleportTargetTo = PlayerController.TeleportTo,
				GetTargetPosition = () => PlayerController.PlayerTransform.position
			});

			CombatController.SetExternalFunctions(new CombatController.ExternalFunctions
			{
				CalcDamageBonus = (faction) => faction switch
				{
					Faction.Animals => PerksController.FindPerkBonusValue(PerkBonusType.AnimalDamageIncreasePercent),
					Faction.Humans => PerksController.FindPerkBonusValue(PerkBonusType.HumanDamageIncreasePercent),
					_ => 0f
				}
			});

			SleepingSpotsController.SetExternalFunctions(new SleepingSpotsController.ExternalFunctions
			{
				HasEnergyBelowThreshold = (energyRequiredThreshold) =>
				{
					// Compares the fraction of maximum energy with the threshold; e.g. 30 of 100
					// gives 0.3, which passes a threshold of 0.5.
					var energyState = PlayerController.NeedStates[0];
					var energySettings = PlayerController.Settings.GetSettingsForNeed(PlayerNeed.Energy);
					return energyState.CurrentAmount / energySettings.MaxAmount <= energyRequiredThreshold;
				},
				RestoreEnergy = (energyChange) => PlayerController.RestoreNeedAmount(PlayerNeed.Energy, energyChange),
				RestoreHealth = (healthChange) => PlayerController.RestoreHealth(healthChange),
				RestoreHunger = (hungerChange) => PlayerController.RestoreNeedAmount(PlayerNeed.Hunger, hungerChange),
				RestoreTemperature = (temperatureChange) => PlayerController.RestoreNeedAmount(PlayerNeed.Temperature, temperatureChange),
				OnCancelPlayerSleep = PlayerStatsViewController.ClearAllPotentialStatChanges,
				OnPlayerSleep = PlayerStatsViewController.ClearAllPotentialStatChanges,
				OnStartSleep = () => PlayerController.SetNeedsUpdateBlock(true),
				OnEndSleep = () => PlayerController.SetNeedsUpdateBlock(false),
				ShowPotentialNeedsChanges = (energyChange, healthChange, hungerChange, temperatureChange) =>
				{
					PlayerStatsViewController.SetPotentialHealthChange(healthChange);
					PlayerStatsViewController.SetPotentialStatChange(PlayerNeed.Energy, energyChange);
					PlayerStatsViewController.SetPotentialStatChange(PlayerNeed.Hunger, hungerChange);
					PlayerStatsViewController.SetPotentialStatChange(PlayerNeed.Temperature, temperatureChange);
				}
			});

			PlayerViewController.SetExternalDependencies(new ExternalDependencies
			{
				isInteractionUnlocked = () => DialogueWrapperController.FinishedDialoguesCount > 0
			});

			DeliveryPointsController.OnDeliveryPointCompleted.AddListener((transform, state) => TiersUnlockViewController.ActivateCraftingTierUnlockView(transform));

			DroppedItemsController.OnItemSelected.AddListener((droppedItem) =>
			{
				// Shows the dropped item's display name with the interaction binding at the item's
				// position plus the configured offset.
				var settings = ItemDatabase.GetItemSettings(droppedItem.Item.Definition);
				InteractableIndicator.ClearEntries();
				InteractableIndicator.AddEntry(Input.ControlScheme.Default.Interaction, false, settings.DisplayName, null);
				InteractableIndicator.SetPosition(droppedItem.WorldPosition + DroppedItemsController.Settings.PickupIndicatorOffset, true);
				InteractableIndicator.Show(0.2f);
			});
			DroppedItemsController.OnItemDeselected.AddListener((droppedItem) => InteractableIndicator.Hide(0f));

			CraftingTableViewController.CraftingTableInteractedWith.AddVoidListener(() =>
			{
				// The crafting table opens the equipment popup with the inventory and crafting
				// panels, focused on crafting.
				var panels = new HashSet<EquipmentPanel>
				{
					EquipmentPanel.Inventory,
					EquipmentPanel.Crafting
				};
				EquipmentViewController.OpenPopup(EquipmentViewSource.CraftingTable, panels, EquipmentPanel.Crafting);
			});

			PlayerAnimationEventsHandler.OnFootstep.AddListener(PlayFootstepSound);
			PlayerAnimationEventsHandler.OnSwoosh.AddVoidListener(PlaySwooshSound);

			PlayerCombatController.OnPlayerHit.AddVoidListener(PlayerStatsViewController.OnHitBlinkHealth);
			PlayerController.OnInsufficientStamina.AddVoidListener(PlayerStatsViewController.DoBlinkStamina);

			// Only experience changes refresh the upgrade indicator; tier changes below refresh it
			// with true instead of false.
			CurrencyController.OnCurrencyChanged.AddListener((info) =>
			{
				if (info.Type != CurrencyType.Exp)
					return;

				TiersUnlockViewController.RefreshUpgradeAvailableIndicator(false);
			});
			ItemsController.OnTierChanged.AddListener((previousTier, newTier) => TiersUnlockViewController.RefreshUpgradeAvailableIndicator(true));

			// Any inventory change re-tracks the tracked delivery point so its required items
			// reflect current holdings.
			InventoryController.OnInventoryStateChanged.AddVoidListener(() =>
			{
				if (!RequiredItemsTrackingController.IsTracking)
					return;

				if (RequiredItemsTrackingController.TrackedType == RequiredItemsTrackingType.DeliveryPoint)
					DeliveryPointsController.TrackDeliveryPoint(RequiredItemsTrackingController.TrackedID);
			});

			DeliveryPointsController.OnDeliveryPointStateChanged.AddListener((state) =>
			{
				if (!IsTrackedDeliveryPoint(state))
					return;

				DeliveryPointsController.TrackDeliveryPoint(state.DeliveryPointID);
			});

			// Tracking of a delivery point stops as soon as its completion starts.
			DeliveryPointsController.OnDeliveryPointCompleteStarted.AddListener((state) =>
			{
				if (!IsTrackedDeliveryPoint(state))
					return;

				RequiredItemsTrackingController.StopTracking();
			});

			DayNightCycleEventsController.OnSfxEventFired.AddListener((sfxEventTrigger) =>
			{
				SoundController.PlayOneTimeSound2D(sfxEventTrigger.AudioClip, 1f);
				// A hint is shown only if one is set, and it waits in a coroutine until the sound
				// has played.
				if (!string.IsNullOrEmpty(sfxEventTrigger.HintText))
					CoroutineUtility.StartRoutine(TriggerDayNightCycleSfxEvent(sfxEventTrigger));
			});
		}

        /// <summary>
        /// Runs after the player transform exists, since every call here passes
        /// PlayerController.PlayerTransform.
        /// </summary>
        public static void LateInit()
        {
			MapViewController.SetExternalFunctions(new MIVEREX.Map.ExternalDependencies
			{
				getInteriorMapPositionInWorldUnits = InteriorController.GetWorldPositionOfCurrentInterior
			});

			MapViewController.SetTarget(PlayerController.PlayerTransform);
			WorldTemperatureController.SetTargetTransform(PlayerController.PlayerTransform);
			EnemyController.SetTarget(PlayerController.PlayerTransform);
			SceneSequenceController.SetPlayerTransform(PlayerController.PlayerTransform);
        }

        public static void Deinit()
		{
			OnCharacterMet.Clear();
			OnFullTrapLooted.Clear();
		}

        /// <summary>
        /// Hunger and temperature update first, because energy uses hunger's effect value and
        /// health drains by the sum of all three effects times DeltaTime; e.g. 0.5 + 0.2 + 0.3 at
        /// DeltaTime 0.02 drains 0.02.
        /// </summary>
        public static void Update()
        {
            PlayerHungerController.UpdatePlayerHunger();
            PlayerTemperatureController.UpdatePlayerTemperature(WorldTemperatureController.CurrentWorldTemperature);
            EnergyController.Update(PlayerHungerController.EnergyFallRateEffectValue);
            HealthController.DepleteHealthPointsWithFallRate(
                (
                    PlayerTemperatureController.HealthFallRateEffectValue +
                    EnergyController.HealthFallRateEffectValue +
                    PlayerHungerController.HealthFallRateEffectValue) *
                    GameTimeController.DeltaTime);
        }

		/// <summary>
		/// Set at the start of each craft and read by the helpers that remove its cost and add its
		/// result.
		/// </summary>
		private static CraftingResult _latestCraftingResult;
		/// <summary>
		/// Building item currently being placed; AddCachedBuildingItem returns it to the inventory
		/// if placement is cancelled.
		/// </summary>
		private static ItemDefinition _cachedBuildingItem;
		
        #region GameActions

		private static void OnItemCrafted(CraftingResult result)
		{
			_latestCraftingResult = result;

			// The energy cost is subtracted by adding its negative.
			PlayerController.AddNeedAmount(PlayerNeed.Energy, -result.EnergyCost);

			//NOTE: remove first, after the result was created. else the total count and resulting item is wrong
			RemoveRequiredItemsFromTheLatestCraft();

			// A building crafted from the equipment source is not added to the inventory.
			// Placement starts at once and the item is cached, so cancelling returns it. Buildings
			// from any other source are added like other items.
			if (BuildingController.IsItemABuilding(result.Recipe.Result.Item) && result.Source == CraftingSource.Equipment)
			{
				_cachedBuildingItem = result.Recipe.Result.Item;
				BuildingController.StartBuildingPlacement(_cachedBuildingItem, PlayerController.PlayerTransform);
				EquipmentViewController.ClosePopup();
				return;
			}

			AddResultingItemFromTheLatestCraft();
		}

		private static void RemoveRequiredItemsFromTheLatestCraft()
		{
			// With no item cost recorded, nothing is removed.
			if (_latestCraftingResult.ItemCost == null)
				return;
			
			foreach(var requiredItem in _latestCraftingResult.ItemCost)
			{
				// The result of each removal is not checked.
				InventoryController.TryRemoveItem(requiredItem.Item, requiredItem.Count);
			}
		}

		private static void AddResultingItemFromTheLatestCraft()
		{
			AddNewItemToInventory(_latestCraftingResult.Recipe.Result.Item);
		}

		private static void AddCachedBuildingItem()
		{
			AddNewItemToInventory(_cachedBuildingItem);
		}

		/// <summary>
		/// Builds an item at full durability. It equips the item if it is equippable and no
		/// equipment slot with its target slot holds an item; otherwise it stores the item and
		/// drops each unit that did not fit at the player.
		/// </summary>
		private static void AddNewItemToInventory(ItemDefinition itemDef)
		{
			var settings = ItemDatabase.GetItemSettings(itemDef);
			var item = new Item(itemDef, settings.MaxDurability);

			bool equippableSlotTaken = false;

			if (settings.Equippable)
			{
				// A single occupied equipment slot with a matching target slot is enough to send
				// the item to storage.
				foreach(var slotState in InventoryController.EquipmentSlotStates)
				{
					if (slotState.ExpectedTargetSlot == settings.TargetEquipmentSlot && slotState.Item != null)
					{
						equippableSlotTaken = true;
						break;
					}
				}
			}

			if (settings.Equippable && !equippableSlotTaken)
			{
				InventoryController.TryEquipItem(item);

				return;
			}
		
			if (!InventoryController.TryAddItemsToStorage(item, out var failedAmount))
			{
				for (int i = 0; i < failedAmount; i++)
				{
					DroppedItemsController.TryDropItem(PlayerController.PlayerTransform, item);
				}
			}
		}

		private static void SetWarmth()
		{
			PlayerTemperatureController
				.RecalculateWarmthModifierFromItems(InventoryController.EquipmentSlotStates);
		}

		/// <summary>
		/// Drops one unit at a time from the player; each unit whose drop fails goes back into
		/// storage.
		/// </summary>
		private static void DropItem(Item item, int count)
		{
			for (int i = 0; i < count; i++)
			{
				var result = DroppedItemsController.TryDropItem(
						source: PlayerController.PlayerTransform,
						item: item,
						dropSource: DroppedItemSource.Inventory
					);

				if (!result.Item1)
				{
					InventoryController.TryAddItemsToStorage(item, out _);
				}
			}
		}

		private static void ConsumeItem(Item item)
		{
			// Consuming a building starts its placement and caches the definition, as crafting
			// does, so cancelling returns it.
			if (BuildingController.IsItemABuilding(item.Definition))
			{
				_cachedBuildingItem = item.Definition;
				BuildingController.StartBuildingPlacement(item.Definition, PlayerController.PlayerTransform);

				EquipmentViewController.ClosePopup();

				return;
			}

			if (!ItemsController.IsConsumable(item.Definition))
				return;

			// Applies any restores the item defines.
			if (ItemsController.FindConsumableRestores(item.Definition,
				out float healthRestore,
				out float energyRestore,
				out float temperatureRestore,
				out float hungerRestore))
			{
				// Health restore is rounded up to a whole number, e.g. 2.1 becomes 3.
				PlayerController.RestoreHealth(Mathf.CeilToInt(healthRestore));
				PlayerController.RestoreNeedAmount(PlayerNeed.Energy, energyRestore);
				PlayerController.RestoreNeedAmount(PlayerNeed.Temperature, temperatureRestore);
				PlayerController.RestoreNeedAmount(PlayerNeed.Hunger, hungerRestore);
			}

			// Consuming marks the item discovered, which allows ShowPotentialChangesForItem to
			// preview it from then on.
			if (!ItemsController.IsItemDiscovered(item.Definition))
			{
				ItemsController.SetItemDiscovered(item.Definition, true);
			}
		}

		/// <summary>
		/// Returns how many units failed to fit in storage, even though each of them was dropped at
		/// the player.
		/// </summary>
		private static int AddOrDropItems(Item item, int count)
		{
			InventoryController.TryAddItemsToStorage(item, out var failedToAdd, count);

			for (int i = 0; i < failedToAdd; i++)
			{
				DroppedItemsController.TryDropItem(PlayerController.PlayerTransform, item);
			}

			return failedToAdd;
		}

		/// <summary>
		/// Unlike AddOrDropItems, units that do not fit are only counted, not dropped.
		/// </summary>
		private static int TryAddItems(Item item, int count)
		{
			InventoryController.TryAddItemsToStorage(item, out var failedToAdd, count);

			return failedToAdd;
		}

		/// <summary>
		/// Enemies lose their target as soon as the player dies. The reset runs in the callback
		/// passed to the death screen, and any exception is logged, which skips the remaining
		/// steps. The enemy and scene-sequence targets are set again only after the player is
		/// reinitialized, and saving comes last so the reset state is stored.
		/// </summary>
		private static void PlayDeathSequence()
		{
			EnemyController.SetTarget(null);
			DeathScreenViewController.Show(() =>
			{
				try
				{
					BuildingController.CancelCurrentBuilding();
					// Time stays stopped until the death screen hides, where the SetOnHide
					// callback restores it to 1.
					GameTimeController.SetTimeScale(0f);
					CurrencyController.SubtractAmountsOnDeath();
					WorldTemperatureController.DeactivateSnowstorm();
					InventoryController.RemoveAllNonPersistentItemsFromStorage();
					EquipmentViewController.ClosePopup();
					InventoryController.RemoveAllNonPersistentItemsFromEquipment();
					LootableViewController.ClosePopup();
					EnemyController.Reinitialize();
					SleepingSpotsController.RemovePlacedObjects();
					CookingController.RemovePlacedObjects();
					HuntingController.RemovePlacedObjects();
					DroppedItemsController.Reinitialize();
					PlayerController.Reinitialize();
					PlayerController.LayDown();
					DayNightCycleController.Reinitialize(GlobalSettings.Settings.ResetTimeToCurrentDayOnDeath);
					EnemyController.SetTarget(PlayerController.PlayerTransform);
					SceneSequenceController.SetPlayerTransform(PlayerController.PlayerTransform);
					InteriorController.Reinitialize();
					SaveLoadingController.SaveAllModules();
				}
				catch (Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			});
		}

		private static void ShowPotentialChangesForItem(ItemStack itemStack)
		{
			// Undiscovered consumables show no preview, which keeps their effects hidden until
			// eaten once.
			if (ItemsController.IsConsumable(itemStack.item) && !ItemsController.IsItemDiscovered(itemStack.item))
				return;

			if (ItemsController.FindConsumableRestores(itemStack.item,
				out float healthRestore,
				out float energyRestore,
				out float temperatureRestore,
				out float hungerRestore))
			{
				// The health preview uses the raw value, while ConsumeItem rounds the applied
				// health up.
				PlayerStatsViewController.SetPotentialHealthChange(healthRestore);
				PlayerStatsViewController.SetPotentialStatChange(PlayerNeed.Energy, energyRestore);
				PlayerStatsViewController.SetPotentialStatChange(PlayerNeed.Hunger, hungerRestore);
				PlayerStatsViewController.SetPotentialStatChange(PlayerNeed.Temperature, temperatureRestore);
			}
		}

		private static void ClearPotentialChanges()
		{
			PlayerStatsViewController.ClearPotentialHealthChange();
			PlayerStatsViewController.ClearPotentialStatChange(PlayerNeed.Energy);
			PlayerStatsViewController.ClearPotentialStatChange(PlayerNeed.Hunger);
			PlayerStatsViewController.ClearPotentialStatChange(PlayerNeed.Temperature);
		}

		/// <summary>
		/// True only while a delivery point is being tracked and its ID equals this state's ID.
		/// </summary>
		private static bool IsTrackedDeliveryPoint(DeliveryPointState state)
		{
			return RequiredItemsTrackingController.IsTracking
				&& RequiredItemsTrackingController.TrackedType == RequiredItemsTrackingType.DeliveryPoint
				&& RequiredItemsTrackingController.TrackedID.Equals(state.DeliveryPointID);
		}

		/// <summary>
		/// Picks a random clip for the current ground and plays it at the player's position with a
		/// random pitch from 0.9 to 1.1.
		/// </summary>
		private static void PlayFootstepSound(int footIndex)
		{
			AudioClipSettings clipSettings = null;

			// Ground types other than Snow and Wood leave the clip settings null.
			switch (InteriorController.CurrentGroundType)
			{
				case InteriorGroundType.Snow:
					clipSettings = SoundDatabase.FootstepsSettings[Random.Range(0, SoundDatabase.FootstepsSettings.Count)];
					break;
				case InteriorGroundType.Wood:
					clipSettings = SoundDatabase.FootstepsWoodSettings[Random.Range(0, SoundDatabase.FootstepsWoodSettings.Count)];
					break;
			}

			SoundController.PlayOneTimeSound(clipSettings, PlayerController.PlayerTransform.position, Random.Range(0.9f, 1.1f));

			// Footstep decals are spawned only on snow, not on wood.
			if (InteriorController.CurrentGroundType == InteriorGroundType.Snow)
			{
				PlayerViewController.SpawnFootstepDecal(footIndex);
			}
		}

		/// <summary>
		/// Plays only when a tool is equipped.
		/// </summary>
		private static void PlaySwooshSound()
		{
			if (InventoryController.TryGetEquippedItemInSlot(ItemTargetSlot.Tool, out var tool))
			{
				float pitch = 1f;
				var toolSettings = ToolsDatabase.GetSettingsForItem(tool.Definition);
				if (toolSettings != null)
				{
					// Faster tools swoosh higher; e.g. an attack speed multiplier of 2.3 gives 1 +
					// 0.8 / 4 = 1.2, before up to 0.1 of random pitch is added.
					pitch += (toolSettings.AttackSpeedMultiplier - 1.5f) / 4f;
				}

				pitch += Random.Range(0f, 0.1f);
				SoundController.PlayOneTimeSound(SoundDatabase.PlayerSwooshSettings, PlayerController.PlayerTransform.position, pitch);
			}
		}

        #endregion

		/// <summary>
		/// Waits for the clip's full length, then shows the trigger's hint with the DayNightCycle
		/// source.
		/// </summary>
		private static System.Collections.IEnumerator TriggerDayNightCycleSfxEvent(DayNightCycleSfxEventTrigger trigger)
		{
			// Wait until the sound finishes playing
			yield return new WaitForSeconds(trigger.AudioClip.Clip.length);

			// Show the hint text after the sound finishes
			HintsViewController.ShowHint(trigger.HintText, HintSource.DayNightCycle, false, 0f);
		}
	}
}
