/*
 * Describes one crafting material: a stackable item that cannot be equipped or consumed and deals
 * no damage, identified by its subtype and an id that only EDITOR_SetID writes.
 */
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Items.Materials
{
  [System.Serializable]
  public class MaterialSettings : ItemSettings
  {
    [AllowNesting, ReadOnly, SerializeField] private int id;
    [SerializeField] private MaterialTypeIndex subtype;
    /// <summary>
    /// Inspector-limited to the range between the two stack constants.
    /// </summary>
    [Range(MIN_ITEMS_IN_STACK, MAX_ITEMS_IN_STACK)] 
    [SerializeField] protected int stackSize = 1;
    
    
    public override int StackSize => stackSize;
    public override int Damage => 0;
    public int ID => id;
    public override ItemDefinition Definition => new ItemDefinition(ItemType.Material, subtype.index, ID);
    public override bool Equippable => false;
    public override bool Consumable => false;
    public override ItemTargetSlot TargetEquipmentSlot => ItemTargetSlot.None;

    public override void EDITOR_SetID(int id)
    {
      this.id = id;
    }

    public override void EDITOR_SetSubtype(int id)
    {
      this.subtype.index = id;
    }
  }
  
}
