/*
 * Holds designer-set settings for the items module: durability limit, bonus icons and names, tier
 * rules and colours, tier-unlock interaction values and experience rewards. Each serialized field
 * is exposed through a read-only property. Text properties store localization keys and resolve
 * them through LocalizationController on every access, so they follow the active language.
 * ItemsController keeps this asset after Init and reads FreeTier from it when checking recipe
 * unlocks.
 */
using NaughtyAttributes;
using MIVEREX.Localization;
using ALVETRO;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Items
{
	[CreateAssetMenu(menuName = "Modules/Items/Settings")]
	public class ItemsSettings : ScriptableObject
	{
		[Header("General")]
		[SerializeField]
		private int maxDurabilityPoints = default;

		/// <summary>
		/// Indexed by the integer value of ItemBonusType, so the order and length must match that
		/// enum.
		/// </summary>
		[InfoBox("Set according to the ItemBonusType enum")]
		[SerializeField]
		private Sprite[] itemBonusIcons = default;

		/// <summary>
		/// Follows the same ItemBonusType indexing as the icons. GetItemBonusDisplayName looks up
		/// an entry by that index.
		/// </summary>
		[SerializeField]
		[LocalizationKeyReference]
		[InfoBox("Set according to the ItemBonusType enum")]
		private string[] itemBonusDisplayNameKeys = default;

		[SerializeField]
		[LocalizationKeyReference]
		private string clothesTemperatureBonusDisplayNameKey = default;

		[SerializeField]
		[LocalizationKeyReference]
		private string clothesDurabilityDisplayNameKey = default;

		[SerializeField]
		private bool pauseTimeOnOpenView = true;


		/// <summary>
		/// Recipes whose Tier is at or below this value count as unlocked without being bought.
		/// </summary>
		[Header("Tiers")]
		[SerializeField]
		private int freeTier = 0;

		/// <summary>
		/// Indexed by tier number. GetQuestRequiredForTier throws for a tier outside the list.
		/// </summary>
		[SerializeField]
		private List<int> tierQuestRequirements = default;

		/// <summary>
		/// Item and background colours for the locked, unavailable, available and unlocked tier
		/// states. They are exposed unchanged for views to use.
		/// </summary>
		[SerializeField]
		private Color lockedTierItemColor = default;

		[SerializeField]
		private Color unlockedTierItemColor = default;

		[SerializeField]
		private Color lockedTierItemBackgroundColor = default;

		[SerializeField]
		private Color unavailableTierItemBackgroundColor = default;

		[SerializeField]
		private Color availableTierItemBackgroundColor = default;

		[SerializeField]
		private Color unlockedTierItemBackgroundColor = default;

		[SerializeField]
		private float unlockTierItemButtonTriggerTime = default;

		[SerializeField]
		private float unlockTierItemButtonHoldTime = default;

		[SerializeField]
		private Sprite tierUnlockAvailableIndicatorSprite = default;

		[SerializeField]
		private Vector3 tierUnlockAvailableIndicatorOffset = default;

		[SerializeField]
		private Material deliveryPointTrackerFulfillmentMaterial = default;

		[SerializeField]
		private Material deliveryPointTrackerBasicMaterial = default;


		/// <summary>
		/// The interaction name is a localization key, resolved when TiersUnlockInteractionName is
		/// read.
		/// </summary>
		[Header("Crafting Tiers Unlock")]
		[SerializeField]
		[LocalizationKeyReference]
		private string tiersUnlockInteractionNameKey = default;

		[SerializeField]
		private float tiersUnlockDefaultInteractionDistance = default;



		/// <summary>
		/// Plain value exposed through ConsumableEffectDiscoveryExp.
		/// </summary>
		[Header("Experience")]
		[SerializeField]
		private int consumableEffectDiscoveryExp = default;

		public int MaxDurabilityPoints => maxDurabilityPoints;

		public IReadOnlyList<Sprite> ItemBonusIcons => itemBonusIcons;
		public string ClothesTemperatureBonusDisplayName => LocalizationController.GetLocalizedString(clothesTemperatureBonusDisplayNameKey);
		public string ClothesDurabilityDisplayName => LocalizationController.GetLocalizedString(clothesDurabilityDisplayNameKey);

		/// <summary>
		/// The index is an ItemBonusType value. It is resolved against the key array, then
		/// localized.
		/// </summary>
		public string GetItemBonusDisplayName(int index) => LocalizationController.GetLocalizedString(itemBonusDisplayNameKeys[index]);

		public bool PauseTimeOnOpenView => pauseTimeOnOpenView;

		// Tiers
		public int FreeTier => freeTier;
		public Color LockedTierItemColor => lockedTierItemColor;
		public Color UnlockedTierItemColor => unlockedTierItemColor;
		public Color LockedTierItemBackgroundColor => lockedTierItemBackgroundColor;
		public Color UnavailableTierItemBackgroundColor => unavailableTierItemBackgroundColor;
		public Color AvailableTierItemBackgroundColor => availableTierItemBackgroundColor;
		public Color UnlockedTierItemBackgroundColor => unlockedTierItemBackgroundColor;
		public float UnlockTierItemButtonTriggerTime => unlockTierItemButtonTriggerTime;
		public float UnlockTierItemButtonHoldTime => unlockTierItemButtonHoldTime;
		public Vector3 TierUnlockAvailableIndicatorOffset => tierUnlockAvailableIndicatorOffset;
		public Sprite TierUnlockAvailableIndicatorSprite => tierUnlockAvailableIndicatorSprite;
		public Material DeliveryPointTrackerFulfillmentMaterial => deliveryPointTrackerFulfillmentMaterial;
		public Material DeliveryPointTrackerBasicMaterial => deliveryPointTrackerBasicMaterial;

		public int GetQuestRequiredForTier(int tierIndex) => tierQuestRequirements[tierIndex];

		public string TiersUnlockInteractionName => LocalizationController.GetLocalizedString(tiersUnlockInteractionNameKey);
		public float TiersUnlockDefaultInteractionDistance => tiersUnlockDefaultInteractionDistance;

		public int ConsumableEffectDiscoveryExp => consumableEffectDiscoveryExp;
	}
}
