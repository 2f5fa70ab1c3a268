/*
 * Describes one ingredient item: consumable, not equippable, always discoverable, with an
 * inspector-set stack size and the health, energy, temperature and hunger it restores.
 * IngredientDatabase reads these values for lookups and bonus display.
 */
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Items.Ingredients
{
  [System.Serializable]
  public class IngredientSettings : ItemSettings
  {
    [SerializeField] private IngredientTypeIndex ingredientTypeIndex;
    /// <summary>
    /// Shown read-only and fixed to Ingredient; Definition hardcodes the item type and does not
    /// read this field.
    /// </summary>
    [SerializeField, ReadOnly, AllowNesting] private ItemType itemType = ItemType.Ingredient;
    [AllowNesting, ReadOnly, SerializeField] private int ingredientID = 0;
    [SerializeField] private int restoredHP = 0;
    [SerializeField] private int restoredEnergy = 0;
    [SerializeField] private float restoredTemperature = 0f;
    [SerializeField] private float restoredHunger = 0f;
    /// <summary>
    /// The inspector limits the stack size to the range between the two stack constants.
    /// </summary>
    [SerializeField, Range(MIN_ITEMS_IN_STACK, MAX_ITEMS_IN_STACK)]
    protected int stackSize = 1;
    [SerializeField] private bool isFood = false;
    
    
    /// <summary>
    /// Identity combines the subtype index and ingredientID, both written only by the editor hooks
    /// below.
    /// </summary>
    public override ItemDefinition Definition => new ItemDefinition(ItemType.Ingredient, ingredientTypeIndex.index, ingredientID);
    public override int Damage => 0;
    public override int StackSize => stackSize;
    public override bool Equippable => false;
    public override bool Consumable => true;
    public override ItemTargetSlot TargetEquipmentSlot => ItemTargetSlot.None;
    public ItemType ItemType => itemType;
    public int RestoredHP => restoredHP;
    public int RestoredEnergy => restoredEnergy;
    public float RestoredTemperature => restoredTemperature;
    public float RestoredHunger => restoredHunger;
    public override bool IsDiscoverable => true;
    public bool IsFood => isFood;

    public override void EDITOR_SetID(int id)
    {
      ingredientID = id;
    }

    public override void EDITOR_SetSubtype(int id)
    {
      ingredientTypeIndex.index = id;
    }
  }
}
