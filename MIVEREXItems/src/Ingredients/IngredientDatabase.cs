/*
 * Holds the ingredient catalogue as a Unity asset: a list of subtype names and an array of
 * ingredient settings. Static lookups go through Instance and match an ItemDefinition against each
 * entry's Definition. The bonus method turns an ingredient's restore values into display entries
 * in a list the caller supplies.
 */
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Items.Ingredients
{
  [CreateAssetMenu(menuName = "Modules/Cooking/IngredientDatabase")]
  public class IngredientDatabase : ItemsDatabase<IngredientDatabase>
  {
    [SerializeField]
    private List<string> ingredientTypes = null;
    [SerializeField]
    private IngredientSettings[] ingredients = null;
    
    public static IReadOnlyList<IngredientSettings> Ingredients => Instance.ingredients;
    public override List<string> ItemSubtypes => ingredientTypes;
    public override ItemType ContainedItemType => ItemType.Ingredient;
    public override IReadOnlyList<ItemSettings> Items => ingredients;

    /// <summary>
    /// The index must lie within ingredientTypes, or the list indexer throws.
    /// </summary>
    public static string GetIngredientTypeName(IngredientTypeIndex index)
    {
      return Instance.ingredientTypes[index.index];
    }

    public static IngredientSettings GetIngredientSettings(ItemDefinition itemDef)
    {
      // A definition of any other item type returns null without scanning; otherwise the first
      // entry with a matching Definition is returned.
      if (itemDef.ItemType != ItemType.Ingredient)
        return null;

      foreach (var ingredient in Ingredients)
      {
        if (ingredient.Definition == itemDef)
          return ingredient;
      }

      return null;
    }
    
    /// <summary>
    /// Appends to the caller's list without clearing it, and each matching entry adds one item per
    /// non-zero restore value, so zero stats are left out.
    /// </summary>
    public override void GetItemBonusInfoIntoList(ItemDefinition itemDef, List<ItemBonusInfo> bonuses)
    {
      foreach (var ingredient in ingredients)
      {
        if (ingredient.Definition != itemDef)
          continue;
        
        if (ingredient.RestoredHP != 0)
        {
          bonuses.Add(new ItemBonusInfo
          {
            bonusAmount = $"{(ingredient.RestoredHP > 0 ? "+" : "")}{ingredient.RestoredHP}",
            bonusType = ItemBonusType.Health,
            numericBonusAmount = ingredient.RestoredHP
          });
        }
        if (ingredient.RestoredEnergy != 0)
        {
          bonuses.Add(new ItemBonusInfo
          {
            bonusAmount = $"{(ingredient.RestoredEnergy > 0 ? "+" : "")}{ingredient.RestoredEnergy}",
            bonusType = ItemBonusType.Energy,
            numericBonusAmount = ingredient.RestoredEnergy
          });
        }
        if (ingredient.RestoredTemperature != 0)
        {
          // Temperature is scaled by 100 and rounded for the text only, so 0.25 shows as +25 and
          // -0.1 as -10, while the numeric amount keeps the raw value.
          bonuses.Add(new ItemBonusInfo
          {
            bonusAmount = $"{(ingredient.RestoredTemperature > 0f ? "+" : "")}{Mathf.RoundToInt(ingredient.RestoredTemperature * 100f)}",
            bonusType = ItemBonusType.Temperature,
            numericBonusAmount = ingredient.RestoredTemperature
          });
        }
        if (ingredient.RestoredHunger != 0)
        {
          bonuses.Add(new ItemBonusInfo
          {
            bonusAmount = $"{(ingredient.RestoredHunger > 0 ? "+" : "")}{ingredient.RestoredHunger}",
            bonusType = ItemBonusType.Hunger,
            numericBonusAmount = ingredient.RestoredHunger
          });
        }
      }
    }
  }
  
}
