/*
 * Holds, as one editor-created asset, the audio settings for menu, ambient, world, player, UI,
 * combat and dialogue sounds, and hands them out through static read-only properties. Each private
 * serialized field is filled in the inspector and has exactly one public static getter that reads
 * it through the Instance supplied by the ScriptableSingleton base. Callers need no reference to
 * the asset: every property goes through Instance on each read, and nothing is cached in this
 * class. Single sounds are stored as AudioClipSettings, footsteps as lists, and dialogue voices as
 * per-actor DialogueActorSounds entries.
 */
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Game;
using UnityEngine;
using UnityEngine.Serialization;

namespace MIVEREX.Sound
{
    /// <summary>
    /// Adds a Create menu entry under Modules/Audio with SoundsDatabase as the default file name;
    /// the static getters read whichever object the base class returns as Instance, so which asset
    /// they see depends on that class, not on this menu.
    /// </summary>
    [CreateAssetMenu(fileName = "SoundsDatabase", menuName = "Modules/Audio/SoundsDatabase")]
    public class SoundDatabase : ScriptableSingleton<SoundDatabase>
    {
        /// <summary>
        /// Header draws a caption above this one field only; later fields simply follow it in the
        /// inspector, and the attribute changes nothing in what is serialized or in what the
        /// getters return.
        /// </summary>
        [Header("Ambient")]
        [SerializeField]
        private AudioClipSettings mainMenuBackgroundSettings;

        [SerializeField]
        private AudioClipSettings mainMenuBackgroundCampfire;

        [SerializeField]
        private AudioClipSettings musicSettings;

        [SerializeField]
        private AudioClipSettings snowstormAmbienceSettings;

        [SerializeField]
        private AudioClipSettings windAmbientSettings;

        [SerializeField]
        private AudioClipSettings creditsMusic;

        [Header("World Events")]
        [SerializeField]
        private AudioClipSettings temperatureColdSettings;

        [SerializeField]
        private AudioClipSettings campfireAmbientSettings;

        [SerializeField]
        private AudioClipSettings startDaySettings;

        [SerializeField]
        private AudioClipSettings startDuskSettings;

        [SerializeField]
        private AudioClipSettings startNightSettings;

        [SerializeField]
        private AudioClipSettings trackerBeepSettings;

        [SerializeField]
        private AudioClipSettings radioHintSettings;

        /// <summary>
        /// FormerlySerializedAs lets Unity load values stored under the key
        /// deliverItemsBoatSettings into this field; removing it would leave assets that still use
        /// that key with this entry unset, and renaming the field again needs the current name kept
        /// as a former name too.
        /// </summary>
        [FormerlySerializedAs("deliverItemsBoatSettings")]
        [SerializeField]
        private AudioClipSettings deliverItemBoatSettings;

        [SerializeField]
        private AudioClipSettings fixBoatSettings;

        [SerializeField]
        private AudioClipSettings trapCatchSettings;

        [SerializeField]
        private AudioClipSettings npcStartConversationSettings;

        [SerializeField]
        private AudioClipSettings regionDiscoveredSettings;

        /// <summary>
        /// A list rather than one entry, so several variations can be assigned. FootstepsSettings
        /// returns this same List object, so a caller that adds or removes items changes the
        /// asset's own list. Nothing here checks for an empty list, so a caller picking a variation
        /// must handle a count of zero.
        /// </summary>
        [Header("Player")]
        [SerializeField]
        private List<AudioClipSettings> footstepsSettings;

        /// <summary>
        /// Same shape as footstepsSettings, kept as a separate list so wood surfaces can have their
        /// own set; the same mutability and empty-list points apply.
        /// </summary>
        [SerializeField]
        private List<AudioClipSettings> footstepsWoodSettings;

        [SerializeField]
        private AudioClipSettings playerDeathSettings;

        [SerializeField]
        private AudioClipSettings openBackpackSettings;

        [SerializeField]
        private AudioClipSettings torchEquipSettings;

        [SerializeField]
        private AudioClipSettings campfirePlaceSettings;

        [SerializeField]
        private AudioClipSettings tentPlaceSettings;

        [SerializeField]
        private AudioClipSettings playerSleepSettings;

        [SerializeField]
        private AudioClipSettings craftItemSettings;

        [SerializeField]
        private AudioClipSettings lootForageSettings;

        [SerializeField]
        private AudioClipSettings equipClothSettings;

        [SerializeField]
        private AudioClipSettings chopWoodSettings;

        [SerializeField]
        private AudioClipSettings destroyTreeSettings;

        [SerializeField]
        private AudioClipSettings chopRockSettings;

        [SerializeField]
        private AudioClipSettings destroyRockSettings;

        [SerializeField]
        private AudioClipSettings catchFishSettings;

        [SerializeField]
        private AudioClipSettings startFishingSettings;

        [SerializeField]
        private AudioClipSettings pickUpItemSettings;

        [SerializeField]
        private AudioClipSettings cookingSettings;

        [SerializeField]
        private AudioClipSettings openDoorSettings;

        [SerializeField]
        private AudioClipSettings destroyToolSettings;

        [SerializeField]
        private AudioClipSettings dropItemSettings;

        [SerializeField]
        private AudioClipSettings consumeItemSettings;

        [SerializeField]
        private AudioClipSettings useItemSettings;

        [SerializeField]
        private AudioClipSettings lowStaminaSettings;

        #region UI

        /// <summary>
        /// The region only folds this block in the code editor; the UI getters sit further down
        /// among the others, outside it.
        /// </summary>
        [Header("UI")]
        [SerializeField]
        private AudioClipSettings buttonClickSettings;

        [SerializeField]
        private AudioClipSettings gameplayButtonClickSettings;

        [SerializeField]
        private AudioClipSettings buttonHoldSettings;

        [SerializeField]
        private AudioClipSettings tierUnlockSettings;

        [SerializeField]
        private AudioClipSettings deliveryPopupDeliverSettings;
        #endregion

        /// <summary>
        /// Creature entries follow a pattern of Hit, Death, Spawn and Agro. Wolves and angry
        /// rabbits also have PrepareAttack and Attack, paranormal has Attack but no PrepareAttack,
        /// and plain rabbits have neither. A new state for one creature therefore needs its own
        /// field and getter added here.
        /// </summary>
        [Header("Combat")]
        [SerializeField]
        private AudioClipSettings playerHitSettings;

        [SerializeField]
        private AudioClipSettings playerBlockSettings;

        [SerializeField]
        private AudioClipSettings playerStartBlockingSettings;

        [SerializeField]
        private AudioClipSettings playerSwooshSettings;

        [SerializeField]
        private AudioClipSettings playerRollSettings;

        [SerializeField]
        private AudioClipSettings wolfHitSettings;

        [SerializeField]
        private AudioClipSettings wolfDeathSettings;

        [SerializeField]
        private AudioClipSettings wolfPrepareAttackSettings;

        [SerializeField]
        private AudioClipSettings wolfAttackSettings;

        [SerializeField]
        private AudioClipSettings wolfSpawnSettings;

        [SerializeField]
        private AudioClipSettings wolfAgroSettings;

        [SerializeField]
        private AudioClipSettings paranormalHitSettings;

        [SerializeField]
        private AudioClipSettings paranormalDeathSettings;

        [SerializeField]
        private AudioClipSettings paranormalAttackSettings;

        [SerializeField]
        private AudioClipSettings paranormalSpawnSettings;

        [SerializeField]
        private AudioClipSettings paranormalAgroSettings;

        [SerializeField]
        private AudioClipSettings rabbitHitSettings;

        [SerializeField]
        private AudioClipSettings rabbitDeathSettings;

        [SerializeField]
        private AudioClipSettings rabbitSpawnSettings;

        [SerializeField]
        private AudioClipSettings rabbitAgroSettings;

        [SerializeField]
        private AudioClipSettings angryRabbitHitSettings;

        [SerializeField]
        private AudioClipSettings angryRabbitDeathSettings;

        [SerializeField]
        private AudioClipSettings angryRabbitPrepareAttackSettings;

        [SerializeField]
        private AudioClipSettings angryRabbitAttackSettings;

        [SerializeField]
        private AudioClipSettings angryRabbitSpawnSettings;

        [SerializeField]
        private AudioClipSettings angryRabbitAgroSettings;

        /// <summary>
        /// Shown under the Combat caption in the inspector because no new Header precedes it; its
        /// getter sits near the end of the property list.
        /// </summary>
        [SerializeField]
        private AudioClipSettings questCompletedSettings;

        /// <summary>
        /// Initialized with new() so the list exists on a freshly constructed object, before any
        /// loaded data takes its place. Entries carry only an actorName string to tell them apart,
        /// and nothing here rejects two entries with the same name or an entry whose clips list is
        /// null.
        /// </summary>
        [Header("Dialogues")]
        [SerializeField]
        private List<DialogueActorSounds> dialogueActorSounds = new();

        /// <summary>
        /// Each getter is expression-bodied, with no setter and no caching: it goes through
        /// Instance on every call and returns the field's object reference, not a copy, since
        /// AudioClipSettings is a class. Changing FadeInTime or BaseVolume on the returned object
        /// therefore changes what every later caller reads.
        /// </summary>
        public static AudioClipSettings CreditsMusic => Instance.creditsMusic;

        public static AudioClipSettings TrapCatchSettings => Instance.trapCatchSettings;

        public static AudioClipSettings NpcStartConversationSettings => Instance.npcStartConversationSettings;

        public static AudioClipSettings RegionDiscoveredSettings => Instance.regionDiscoveredSettings;

        public static AudioClipSettings LowStaminaSettings => Instance.lowStaminaSettings;

        public static AudioClipSettings ButtonHoldSettings => Instance.buttonHoldSettings;

        public static AudioClipSettings TierUnlockSettings => Instance.tierUnlockSettings;

        public static AudioClipSettings DeliveryPopupDeliverSettings => Instance.deliveryPopupDeliverSettings;

        /// <summary>
        /// Getters are not in field order; when adding a sound, add both the private field and one
        /// getter, since nothing else exposes the field.
        /// </summary>
        public static AudioClipSettings PlayerHitSettings => Instance.playerHitSettings;

        public static AudioClipSettings PlayerBlockSettings => Instance.playerBlockSettings;

        public static AudioClipSettings PlayerStartBlockingSettings => Instance.playerStartBlockingSettings;

        public static AudioClipSettings PlayerSwooshSettings => Instance.playerSwooshSettings;

        public static AudioClipSettings PlayerRollSettings => Instance.playerRollSettings;

        public static AudioClipSettings WolfHitSettings => Instance.wolfHitSettings;

        public static AudioClipSettings WolfDeathSettings => Instance.wolfDeathSettings;

        public static AudioClipSettings WolfPrepareAttackSettings => Instance.wolfPrepareAttackSettings;

        public static AudioClipSettings WolfAttackSettings => Instance.wolfAttackSettings;

        public static AudioClipSettings WolfSpawnSettings => Instance.wolfSpawnSettings;

        public static AudioClipSettings WolfAgroSettings => Instance.wolfAgroSettings;

        public static AudioClipSettings ParanormalHitSettings => Instance.paranormalHitSettings;

        public static AudioClipSettings ParanormalDeathSettings => Instance.paranormalDeathSettings;

        public static AudioClipSettings ParanormalAttackSettings => Instance.paranormalAttackSettings;

        public static AudioClipSettings ParanormalSpawnSettings => Instance.paranormalSpawnSettings;

        public static AudioClipSettings ParanormalAgroSettings => Instance.paranormalAgroSettings;

        public static AudioClipSettings RabbitHitSettings => Instance.rabbitHitSettings;

        public static AudioClipSettings RabbitDeathSettings => Instance.rabbitDeathSettings;

        public static AudioClipSettings RabbitSpawnSettings => Instance.rabbitSpawnSettings;

        public static AudioClipSettings RabbitAgroSettings => Instance.rabbitAgroSettings;

        public static AudioClipSettings AngryRabbitHitSettings => Instance.angryRabbitHitSettings;

        public static AudioClipSettings AngryRabbitDeathSettings => Instance.angryRabbitDeathSettings;

        public static AudioClipSettings AngryRabbitPrepareAttackSettings => Instance.angryRabbitPrepareAttackSettings;

        public static AudioClipSettings AngryRabbitAttackSettings => Instance.angryRabbitAttackSettings;

        public static AudioClipSettings AngryRabbitSpawnSettings => Instance.angryRabbitSpawnSettings;

        public static AudioClipSettings AngryRabbitAgroSettings => Instance.angryRabbitAgroSettings;

        /// <summary>
        /// Exposed as IReadOnlyList, so callers get Count and indexing without Add or Remove
        /// through this type; it is still the asset's own List, so edits made inside an entry's
        /// clips list are visible through it.
        /// </summary>
        public static IReadOnlyList<DialogueActorSounds> DialogueActorSounds => Instance.dialogueActorSounds;

        public static AudioClipSettings MainMenuBackgroundSettings => Instance.mainMenuBackgroundSettings;

        public static AudioClipSettings MainMenuBackgroundCampfire => Instance.mainMenuBackgroundCampfire;

        public static AudioClipSettings MusicSettings => Instance.musicSettings;

        public static AudioClipSettings SnowstormAmbienceSettings => Instance.snowstormAmbienceSettings;

        public static AudioClipSettings WindAmbientSettings => Instance.windAmbientSettings;

        public static AudioClipSettings TemperatureColdSettings => Instance.temperatureColdSettings;

        public static AudioClipSettings CampfireAmbientSettings => Instance.campfireAmbientSettings;

        public static AudioClipSettings StartDaySettings => Instance.startDaySettings;

        public static AudioClipSettings StartDuskSettings => Instance.startDuskSettings;

        public static AudioClipSettings StartNightSettings => Instance.startNightSettings;

        public static AudioClipSettings TrackerBeepSettings => Instance.trackerBeepSettings;

        public static AudioClipSettings RadioHintSettings => Instance.radioHintSettings;

        /// <summary>
        /// Reads the field that also accepts data under the alternate key named on its declaration,
        /// so assets saved under either key come through here.
        /// </summary>
        public static AudioClipSettings DeliverItemBoatSettings => Instance.deliverItemBoatSettings;

        public static AudioClipSettings FixBoatSettings => Instance.fixBoatSettings;

        /// <summary>
        /// Unlike DialogueActorSounds, this returns the concrete List, so callers can call Add,
        /// Remove or Clear on the asset's own list.
        /// </summary>
        public static List<AudioClipSettings> FootstepsSettings => Instance.footstepsSettings;

        /// <summary>
        /// Same concrete-List exposure as FootstepsSettings, over the wood variations.
        /// </summary>
        public static List<AudioClipSettings> FootstepsWoodSettings => Instance.footstepsWoodSettings;

        public static AudioClipSettings PlayerDeathSettings => Instance.playerDeathSettings;

        public static AudioClipSettings OpenBackpackSettings => Instance.openBackpackSettings;

        public static AudioClipSettings TorchEquipSettings => Instance.torchEquipSettings;

        public static AudioClipSettings CampfirePlaceSettings => Instance.campfirePlaceSettings;

        public static AudioClipSettings TentPlaceSettings => Instance.tentPlaceSettings;

        public static AudioClipSettings PlayerSleepSettings => Instance.playerSleepSettings;

        public static AudioClipSettings CraftItemSettings => Instance.craftItemSettings;

        public static AudioClipSettings LootForageSettings => Instance.lootForageSettings;

        public static AudioClipSettings EquipClothSettings => Instance.equipClothSettings;

        public static AudioClipSettings ChopWoodSettings => Instance.chopWoodSettings;

        public static AudioClipSettings DestroyTreeSettings => Instance.destroyTreeSettings;

        public static AudioClipSettings ChopRockSettings => Instance.chopRockSettings;

        public static AudioClipSettings DestroyRockSettings => Instance.destroyRockSettings;

        public static AudioClipSettings CatchFishSettings => Instance.catchFishSettings;

        public static AudioClipSettings StartFishingSettings => Instance.startFishingSettings;

        public static AudioClipSettings PickUpItemSettings => Instance.pickUpItemSettings;

        public static AudioClipSettings CookingSettings => Instance.cookingSettings;

        public static AudioClipSettings OpenDoorSettings => Instance.openDoorSettings;

        public static AudioClipSettings DestroyToolSettings => Instance.destroyToolSettings;

        public static AudioClipSettings DropItemSettings => Instance.dropItemSettings;

        public static AudioClipSettings ConsumeItemSettings => Instance.consumeItemSettings;

        public static AudioClipSettings UseItemSettings => Instance.useItemSettings;

        /// <summary>
        /// Reads the entry declared under the Combat caption; where the getter sits has no effect
        /// on the inspector layout.
        /// </summary>
        public static AudioClipSettings QuestCompletedSettings => Instance.questCompletedSettings;

        public static AudioClipSettings ButtonClickSettings => Instance.buttonClickSettings;

        /// <summary>
        /// A separate entry from ButtonClickSettings, each with its own clip, group, fades and
        /// volume, so changing one never changes the other.
        /// </summary>
        public static AudioClipSettings GameplayButtonClickSettings => Instance.gameplayButtonClickSettings;
    }
}
