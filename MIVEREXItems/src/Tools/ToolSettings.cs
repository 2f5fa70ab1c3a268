/*
 * Describes one tool item: always a single, equippable, non-consumable item in the tool slot, with
 * its damage, attack speed multiplier and durability costs, plus the animations, prefab and hand
 * transform used to show it on the player. ToolsDatabase maps the attack speed multiplier to a
 * named band and reads damage for display.
 */
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Items.Tools
{
  
  [System.Serializable]
  public class ToolSettings : ItemSettings
  {
    /// <summary>
    /// The inspector holds this at 0.1 or above.
    /// </summary>
    [SerializeField, Min(.1f)] private float attackSpeedMulti = 1f;
    
    [Header("Tool data"), HorizontalLine(2f, EColor.Gray)]
    [SerializeField] private ToolTypeIndex toolTypeIndex;
    /// <summary>
    /// Read-only in the inspector; only EDITOR_SetID changes it, and Definition combines it with
    /// the tool subtype index.
    /// </summary>
    [AllowNesting, ReadOnly, SerializeField] private int id = 0;
    [SerializeField] private int damage;
    [Header("Player visuals"), HorizontalLine(2f, EColor.Gray)]
    [SerializeField] private AnimationClip idleAnimation;
    [SerializeField] private AnimationClip walkingAnimation;
    [SerializeField] private AnimationClip actionAnimation;
    [SerializeField] private GameObject prefab;
    [SerializeField] private Vector3 localPositionInHand;
    [SerializeField] private Vector3 localEulerRotationInHand;
    [SerializeField] private Vector3 localScaleInHand;
    [SerializeField] private Hand handToHoldTool;
    [SerializeField] private float interactionWindUpTime = 0f;
    [SerializeField] private float interactionWindDownTime = 0f;
    /// <summary>
    /// The inspector keeps both durability costs at zero or above.
    /// </summary>
    [SerializeField, Min(0f)] private float attackDurabilityCost = 0f;
    [SerializeField, Min(0f)] private float blockDurabilityCost = 0f;
  
    public override int StackSize => 1;
    public override bool Equippable => true;
    public override bool Consumable => false;
    public override ItemDefinition Definition => new ItemDefinition(MIVEREX.Items.ItemType.Tool, toolTypeIndex.index, id);
    /// <summary>
    /// Damage comes straight from the serialized field and is listed in the tool's bonus info even
    /// when zero.
    /// </summary>
    public override int Damage => damage;
    /// <summary>
    /// Unlike clothes, the slot is fixed to Tool rather than read from a serialized field.
    /// </summary>
    public override ItemTargetSlot TargetEquipmentSlot => ItemTargetSlot.Tool;
    public AnimationClip IdleAnimation => idleAnimation;
    public AnimationClip WalkingAnimation => walkingAnimation;
    public AnimationClip ActionAnimation => actionAnimation;
    public GameObject Prefab => prefab;
    public Vector3 LocalPositionInHand => localPositionInHand;
    public Vector3 LocalEulerRotationInHand => localEulerRotationInHand;
    public Vector3 LocalScaleInHand => localScaleInHand;
    public Hand HandToHoldTool => handToHoldTool;
    public float InteractionWindDownTime => interactionWindDownTime;
    public float InteractionWindUpTime => interactionWindUpTime;
    public float AttackSpeedMultiplier => attackSpeedMulti;
    public float AttackDurabilityCost => attackDurabilityCost;
    public float BlockDurabilityCost => blockDurabilityCost;
    

    public override void EDITOR_SetID(int id)
    {
      this.id = id;
    }

    public override void EDITOR_SetSubtype(int id)
    {
      toolTypeIndex.index = id;
    }
    
   
  }

}
