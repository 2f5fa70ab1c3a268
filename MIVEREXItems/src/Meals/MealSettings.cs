/*
 * Describes one cooked meal: consumable, not equippable, with its own stack size, discoverability
 * flag and the health, energy, temperature and hunger it restores. MealDatabase reads these values
 * for lookup and bonus display.
 */
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Items.Meals
{
  [System.Serializable]
  public class MealSettings : ItemSettings
  {
    /// <summary>
    /// Shown read-only; Definition always uses ItemType.Meal instead of reading this field.
    /// </summary>
    [SerializeField, ReadOnly] private ItemType itemType = ItemType.Meal;
    [SerializeField] private MealTypeIndex mealTypeIndex;
    [AllowNesting, ReadOnly, SerializeField] private int mealID = 0;
    [SerializeField] private int restoredHP = 0;
    [SerializeField] private int restoredEnergy = 0;
    /// <summary>
    /// Exposed as RestoredPercentageTemperature and displayed by MealDatabase without scaling.
    /// </summary>
    [SerializeField] private float restoredPercentageTemperature = 0f;
    [SerializeField] private float restoredHunger = 0f;
    [SerializeField, Range(MIN_ITEMS_IN_STACK, MAX_ITEMS_IN_STACK)]
    protected int stackSize = 1;
    [SerializeField] private bool isDiscoverable = false;
    
    
    /// <summary>
    /// Identity is the meal subtype index plus mealID; both change only through the editor hooks.
    /// </summary>
    public override ItemDefinition Definition => new ItemDefinition(ItemType.Meal, mealTypeIndex.index, MealID);

    public override int Damage => 0;
    public override int StackSize => stackSize;
    public ItemType ItemType => itemType;
    public int MealID => mealID;
    public int RestoredHP => restoredHP;
    public int RestoredEnergy => restoredEnergy;
    
    public float RestoredPercentageTemperature => restoredPercentageTemperature;
    public override bool Equippable => false;
    public override bool Consumable => true;
    public override ItemTargetSlot TargetEquipmentSlot => ItemTargetSlot.None;
    public float RestoredHunger => restoredHunger;
    public override bool IsDiscoverable => isDiscoverable;

    public override void EDITOR_SetID(int id)
    {
      mealID = id;
    }

    public override void EDITOR_SetSubtype(int id)
    {
      mealTypeIndex.index = id;
    }
  }
}
