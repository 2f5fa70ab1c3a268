/*
 * Inspector-edited fishing configuration exposed through read-only properties. The message and
 * action-name properties look up localized text from their stored keys on every read, so a
 * language change shows up without reloading.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Items;
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.Fishing
{
    [Serializable]
    public class FishingSettings
    {
        [SerializeField] private float defaultInteractionDistance;
        public float DefaultInteractionDistance => defaultInteractionDistance;

        /// <summary>
        /// Exposed as IReadOnlyList so callers cannot change it. It must not be empty, because the
        /// perform handler indexes it at random.
        /// </summary>
        [SerializeField] private List<ItemDefinition> fishableItems;
        public IReadOnlyList<ItemDefinition> FishableItems => fishableItems;
        
        [SerializeField] private ItemType requiredItemType;
        public ItemType RequiredItemType => requiredItemType;

        /// <summary>
        /// Matched together with requiredItemType by IsItemType, both when fishing starts and when
        /// it is performed.
        /// </summary>
        [SerializeField] private int requiredItemSubtype;
        public int RequiredItemSubtype => requiredItemSubtype;

        /// <summary>
        /// Both the minimum energy needed to start or perform fishing and the cost reported for
        /// each successful catch.
        /// </summary>
        [SerializeField] private float energyCost;
        public float EnergyCost => energyCost;

        /// <summary>
        /// Durability cost reported only on a successful catch.
        /// </summary>
        [SerializeField] private int toolDurabilityCost;
        public int ToolDurabilityCost => toolDurabilityCost;

        [SerializeField] private AnimationClip interactionAnimation;
        public AnimationClip InteractionAnimation => interactionAnimation;
        
        [SerializeField] private int fishingSucceededExp;
        public int FishingSucceededExp => fishingSucceededExp;

        /// <summary>
        /// Starting stock for a new spot and the ceiling that timed refills stop at.
        /// </summary>
        [SerializeField] private int maxFishInSpot = 7;
        public int MaxFishInSpot => maxFishInSpot;

        /// <summary>
        /// Range that each respawn interval is drawn from, used both for new spots and after every
        /// refill.
        /// </summary>
        [SerializeField] private MinMaxRange fishRespawnInterval = new MinMaxRange(90.0f, 120.0f);
        public MinMaxRange FishRespawnInterval => fishRespawnInterval;
        
        [SerializeField, LocalizationKeyReference] private string fishingActionNameKey;
        public string FishingActionName => LocalizationController.GetLocalizedString(fishingActionNameKey);

        [SerializeField, LocalizationKeyReference] private string incorrectToolMessageKey;
        public string IncorrectToolMessage => LocalizationController.GetLocalizedString(incorrectToolMessageKey);

        [SerializeField, LocalizationKeyReference] private string notEnoughEnergyMessageKey;
        public string NotEnoughEnergyMessage => LocalizationController.GetLocalizedString(notEnoughEnergyMessageKey);
        
        [SerializeField, LocalizationKeyReference] private string brokenToolMessageKey;
        public string BrokenToolMessage => LocalizationController.GetLocalizedString(brokenToolMessageKey);
        
        [SerializeField, LocalizationKeyReference] private string fishingSpotEmptyKey;
        public string FishingSpotEmpty => LocalizationController.GetLocalizedString(fishingSpotEmptyKey);
    }
}
