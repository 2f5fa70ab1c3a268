/*
 * Drives the player model's look from inventory equip events. Init wraps the animator in an
 * override controller, maps clothing items and default body pieces to renderers, and spawns one
 * hand-held object per tool in the tool database, recording each as a state of objects plus idle
 * and walking clips. SetState hides every spawned tool object, shows the chosen state's objects
 * and passes its clips to PlayerViewController. The equip and unequip handlers toggle clothing
 * renderers or switch tool states. They rely on the lookups Init fills and are subscribed by Init
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using MIVEREX.Inventory;
using MIVEREX.Items;
using MIVEREX.Items.Tools;
using MIVEREX.Player;
using MIVEREX.Sound;
using UnityEngine;

namespace MIVEREX
{
    public class CharacterStateController : MonoBehaviour
    {
        [SerializeField] private Animator targetAnimator;
        [SerializeField] private Transform leftHand, rightHand;
        [SerializeField] private ToolsDatabase toolDatabase;
        [SerializeField] private CharacterState defaultState;
        [SerializeField] private List<AnimationClip> attackAnimations;
        [SerializeField] private LayerMask toolLayer;
        [SerializeField] private List<ClothesSubtypeObject> defaultObjects;
        [SerializeField] private List<ClothesObject> clothesObjects;

        /// <summary>
        /// Compared with a tool definition's ItemSubtype to pick the torch equip sound.
        /// </summary>
        private const int TOOL_TYPE_TORCH = 6;

        /// <summary>
        /// Maps a tool definition to the state built for it in Init; equipping a tool with no entry
        /// leaves the current state unchanged.
        /// </summary>
        private readonly Dictionary<ItemDefinition, CharacterState> _characterStates
            = new Dictionary<ItemDefinition, CharacterState>(4);
        
        /// <summary>
        /// Keyed by a type/subtype pair, so equipping any mapped garment of that pair can hide the
        /// matching default piece.
        /// </summary>
        private readonly Dictionary<ItemSubtypeDefinition, SkinnedMeshRenderer> _defaultObjects
            = new Dictionary<ItemSubtypeDefinition, SkinnedMeshRenderer>(64);
        
        private readonly Dictionary<ItemDefinition, SkinnedMeshRenderer> _clothesObjects
            = new Dictionary<ItemDefinition, SkinnedMeshRenderer>(64);

        /// <summary>
        /// Holds every instantiated tool object, so SetState can hide all of them before showing
        /// the new state's objects.
        /// </summary>
        private readonly List<GameObject> _perStateGameObjects = new List<GameObject>(8);

        private AnimationClipOverrides _clipOverrides;
        private AnimatorOverrideController _animatorOverrideController;

        /// <summary>
        /// Stays false while Init replays the already equipped items, so startup plays no equip
        /// sounds.
        /// </summary>
        private bool _canPlaySounds;

        /// <summary>
        /// Unsubscribes the handlers that Init added to the static inventory events.
        /// </summary>
        private void OnDestroy()
        {
            InventoryController.OnItemEquipped.RemoveListener(OnItemEquipped);
            InventoryController.OnItemUnequipped.RemoveListener(OnItemUnequipped);
        }

        public void Init()
        {
            InventoryController.OnItemEquipped.AddListener(OnItemEquipped);
            InventoryController.OnItemUnequipped.AddListener(OnItemUnequipped);
            
            // The override controller wraps the current controller and replaces it on the
            // animator. Its override list is then copied into _clipOverrides, so entries can be
            // looked up by clip name.
            _animatorOverrideController = new AnimatorOverrideController(targetAnimator.runtimeAnimatorController);
            targetAnimator.runtimeAnimatorController = _animatorOverrideController;

            _clipOverrides = new AnimationClipOverrides(_animatorOverrideController.overridesCount);
            _animatorOverrideController.GetOverrides(_clipOverrides);
            
            _perStateGameObjects.Clear();
            _clothesObjects.Clear();
            // Dictionary.Add throws on a duplicate key, so each targetItem, each targetItemSubtype
            // below and each tool Definition must appear only once.
            foreach (ClothesObject clothesObject in clothesObjects)
            {
                _clothesObjects.Add(clothesObject.targetItem, clothesObject.renderer);
            }

            _defaultObjects.Clear();
            foreach (ClothesSubtypeObject clothesObject in defaultObjects)
            {
                _defaultObjects.Add(clothesObject.targetItemSubtype, clothesObject.renderer);
            }
            
            for (int i = 0; i < toolDatabase.ToolSettings.Count; ++i)
            {
                ToolSettings toolSettings = toolDatabase.ToolSettings[i];
                GameObject go = Instantiate(toolSettings.Prefab);
                Transform targetHand = toolSettings.HandToHoldTool == Hand.Left ? leftHand : rightHand;
                // SetParent keeps the world pose, but the three local assignments after it
                // overwrite that pose. The tool therefore ends exactly at the settings' in-hand
                // values relative to the chosen hand.
                go.transform.SetParent(targetHand);
                go.transform.localPosition = toolSettings.LocalPositionInHand;
                go.transform.localRotation = Quaternion.Euler(toolSettings.LocalEulerRotationInHand);
                go.transform.localScale = toolSettings.LocalScaleInHand;

                // Only objects that carry a MeshRenderer move to the Character layer; the spawned
                // root keeps its layer unless it has one itself.
                foreach (MeshRenderer meshRenderer in go.GetComponentsInChildren<MeshRenderer>())
                {
                    meshRenderer.gameObject.layer = LayerMask.NameToLayer("Character");
                }

                _perStateGameObjects.Add(go);

                CharacterState characterState = new CharacterState
                {
                    stateSpecificObjects = new List<GameObject> { go },
                    idleAnimation = toolSettings.IdleAnimation,
                    walkingAnimation = toolSettings.WalkingAnimation,
                    stateName = toolSettings.DisplayName
                };
                
                _characterStates.Add(toolSettings.Definition, characterState);
            }

            // Starting from defaultState hides every spawned tool object before any equipped tool
            // is applied.
            SetState(defaultState);

            // FirstOrDefault yields null when no slot expects a tool, and an empty tool slot has a
            // null Item; both cases keep the default state.
            IReadOnlyItem equippedItem =
                InventoryController.EquipmentSlotStates.FirstOrDefault(slotState =>
                    slotState.ExpectedTargetSlot == ItemTargetSlot.Tool);

            if (!(equippedItem is null))
            {
                if (equippedItem.Item != null)
                {
                    if (ItemDatabase.GetItemSettings(equippedItem.Item.Value.Definition) is ToolSettings
                            toolSettings
                        && _characterStates.ContainsKey(toolSettings.Definition))
                    {
                        SetState(_characterStates[toolSettings.Definition]);
                    }
                }
            }

            // Replays each currently equipped item through the equip handler so clothing renderers
            // match the inventory. Sounds are still off, so this is silent. The tool slot passes
            // through here too and sets its state a second time.
            foreach (IReadOnlyItem equipmentState in InventoryController.EquipmentSlotStates)
            {
                if (equipmentState.Item != null)
                {
                    OnItemEquipped(equipmentState.Item.Value);
                }
            }

            _canPlaySounds = true;
        }

        public void SetIsDead(bool isDead)
        {
            targetAnimator.SetBool("Dead", isDead);
        }

        private void SetState(CharacterState state)
        {
            UnityEngine.Debug.Log($"Setting player visual state {state.stateName}");
            // Order matters here: all tool objects are switched off first, so any object that
            // belongs to the new state ends up active.
            foreach (var stateObject in _perStateGameObjects)
            {
                stateObject.SetActive(false);
            }

            foreach (var stateObject in state.stateSpecificObjects)
            {
                stateObject.SetActive(true);
            }

            // The indexer changes only an entry whose original clip is named Idle or Walking; a
            // name with no match is ignored.
            _clipOverrides["Idle"] = state.idleAnimation;
            _clipOverrides["Walking"] = state.walkingAnimation;
            
            PlayerViewController.OverrideAnimationClip(PlayerState.Idle, state.idleAnimation);
            PlayerViewController.OverrideAnimationClip(PlayerState.Walking, state.walkingAnimation);
        }

        private void OnItemEquipped(Item item)
        {
            // Enabling the garment's renderer and disabling the default renderer with the same
            // type and subtype swaps the base piece for the garment. The equip sound plays for any
            // cloth once sounds are on, even one with no mapped renderer.
            if (item.Definition.ItemType == ItemType.Cloth)
            {
                if (_clothesObjects.TryGetValue(item.Definition, out SkinnedMeshRenderer skinnedMeshRenderer))
                {
                    var itemSubtypeDefinition =
                        new ItemSubtypeDefinition(item.Definition.ItemType, item.Definition.ItemSubtype);
                    
                    skinnedMeshRenderer.enabled = true;
                    // The out variable is reused: after this call it holds the default piece,
                    // because the garment renderer has already been enabled.
                    if (_defaultObjects.TryGetValue(itemSubtypeDefinition, out skinnedMeshRenderer))
                    {                        
                        skinnedMeshRenderer.enabled = false;
                    }
                }

                if (_canPlaySounds)
                {
                    SoundController.PlayOneTimeSound2D(SoundDatabase.EquipClothSettings);
                }
            }
            else if (item.Definition.ItemType == ItemType.Tool)
            {
                // The torch sound depends only on the subtype matching the constant, not on
                // whether a state entry exists.
                ToolSettings toolSettings = ItemDatabase.GetItemSettings(item.Definition) as ToolSettings;
                if (_characterStates.ContainsKey(toolSettings.Definition))
                {
                    SetState(_characterStates[toolSettings.Definition]);
                }

                if (_canPlaySounds)
                {
                    if (toolSettings.Definition.ItemSubtype == TOOL_TYPE_TORCH)
                    {
                        SoundController.PlayOneTimeSound2D(SoundDatabase.TorchEquipSettings);
                    }
                }             
            }
        }

        private void OnItemUnequipped(Item item)
        {
            // Reverses the equip handler: the garment is hidden and its default piece shown again.
            // Unequipping any tool returns to defaultState, whichever tool it was.
            if (item.Definition.ItemType == ItemType.Cloth)
            {
                if (_clothesObjects.TryGetValue(item.Definition, out SkinnedMeshRenderer skinnedMeshRenderer))
                {
                    var itemSubtypeDefinition =
                        new ItemSubtypeDefinition(item.Definition.ItemType, item.Definition.ItemSubtype);
                    
                    skinnedMeshRenderer.enabled = false;
                    if (_defaultObjects.TryGetValue(itemSubtypeDefinition, out skinnedMeshRenderer))
                    {                        
                        skinnedMeshRenderer.enabled = true;
                    }
                }
            }
            else if (item.Definition.ItemType == ItemType.Tool)
            {
                SetState(defaultState);
            }
        }

        public void SetIdle()
        {
            // Hides all spawned tool objects and restores the default idle and walking clips.
            SetState(defaultState);
        }

        public void RandomizeAttackAnimation()
        {
            // The integer overload of Random.Range excludes its upper bound, so the index runs
            // from 0 to Count-1 and each clip is equally likely.
            AnimationClip randomAttackAnimation = attackAnimations[UnityEngine.Random.Range(0, attackAnimations.Count)];
            PlayerViewController.OverrideAnimationClip(PlayerState.Attack, randomAttackAnimation);
        }

        public void OverrideInteractionAnimation(AnimationClip interactionAnimation)
        {
            PlayerViewController.OverrideAnimationClip(PlayerState.SpecialAction, interactionAnimation);
        }
        
        [Serializable]
        public class AnimationClipOverrides : List<KeyValuePair<AnimationClip, AnimationClip>>
        {
            public AnimationClipOverrides(int capacity) : base(capacity) { }

            public AnimationClip this[string name]
            {
                get => Find(x => x.Key.name.Equals(name)).Value;
                set
                {
                    int index = FindIndex(x => x.Key.name.Equals(name));
                    if (index != -1)
                        this[index] = new KeyValuePair<AnimationClip, AnimationClip>(this[index].Key, value);
                }
            }
        }

        [Serializable]
        public class CharacterState
        {
            public string stateName;
            public List<GameObject> stateSpecificObjects;
            public AnimationClip idleAnimation;
            public AnimationClip walkingAnimation;
        }

        [Serializable]
        public class ClothesSubtypeObject
        {
            public ItemSubtypeDefinition targetItemSubtype;
            public SkinnedMeshRenderer renderer;
        }

        [Serializable]
        public class ClothesObject
        {
            public ItemDefinition targetItem;
            public SkinnedMeshRenderer renderer;
        }
    }
}
