/*
 * Describes one clothing item as inspector-edited data: it always stacks to one, is equippable, is
 * never consumable and deals no damage. Its slot, warmth and break behaviour come from serialized
 * fields, and its identity is built from the clothes subtype index and the id, which only the two
 * editor hooks write.
 */
using UnityEngine;

namespace MIVEREX.Items.Clothes
{
  [System.Serializable]
  public class ClothesSettings : ItemSettings
  {
    [SerializeField] private ClothesTypeIndex clothesTypeIndex;
    /// <summary>
    /// Read-only in the inspector, so the id changes only through EDITOR_SetID.
    /// </summary>
    [NaughtyAttributes.AllowNesting, NaughtyAttributes.ReadOnly, SerializeField] private int id = 0;
    [SerializeField] private int warmthValue = 0;
    [SerializeField] protected ItemTargetSlot targetEquipmentSlot;
    [SerializeField] private Sprite equipmentSlotRepresentation;
    [SerializeField] private bool isRemovedWhenBroken = false;
    
    
    
    public override bool Equippable => true;
    public override int StackSize => 1;
    public override int Damage => 0;
    public override ItemDefinition Definition => new ItemDefinition(ItemType.Clothes, clothesTypeIndex.index, id);
    public override bool Consumable => false;
    public override ItemTargetSlot TargetEquipmentSlot => targetEquipmentSlot;

    public int WarmthValue => warmthValue;
    public bool IsRemovedWhenBroken => isRemovedWhenBroken;
    public Sprite EquipmentSlotRepresentation => equipmentSlotRepresentation;

    public override void EDITOR_SetID(int id)
    {
      this.id = id;
    }

    public override void EDITOR_SetSubtype(int id)
    {
      this.clothesTypeIndex.index = id;
    }
  }

}
