/*
 * Holds the meal catalogue as a Unity asset, with subtype names and meal settings. GetMealSettings
 * looks a meal up by ItemDefinition through the shared Instance, and the bonus method turns a
 * meal's restore values into display entries in a list the caller supplies.
 */
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;


namespace MIVEREX.Items.Meals
{
  [CreateAssetMenu(menuName = "Modules/Cooking/MealDatabase")]
  public class MealDatabase : ItemsDatabase<MealDatabase>
  {
    [SerializeField]
    private List<string> mealTypes = null;
    [SerializeField]
    private MealSettings[] meals = null;
    
    
    public static IReadOnlyList<MealSettings> Meals => Instance.meals;
    public override IReadOnlyList<ItemSettings> Items => meals;
    public override ItemType ContainedItemType => ItemType.Meal;
    public override List<string> ItemSubtypes => mealTypes;

    public static MealSettings GetMealSettings(ItemDefinition itemDef)
    {
      // Non-meal definitions return null at once; among meals, the first entry with a matching
      // Definition is returned.
      if (itemDef.ItemType != ItemType.Meal)
        return null;

      foreach (var meal in Meals)
      {
        if (meal.Definition == itemDef)
          return meal;
      }

      return null;
    }
    
    /// <summary>
    /// Adds to the given list without clearing it; each matching meal contributes one entry per
    /// stat that passes its check.
    /// </summary>
    public override void GetItemBonusInfoIntoList(ItemDefinition itemDef, List<ItemBonusInfo> bonuses)
    {
      foreach (var meal in meals)
      {
        if (meal.Definition != itemDef)
          continue;
        
        if (meal.RestoredHP != 0)
        {
          bonuses.Add(new ItemBonusInfo
          {
            bonusAmount = $"{(meal.RestoredHP > 0 ? "+" : "")}{meal.RestoredHP}",
            bonusType = ItemBonusType.Health,
            numericBonusAmount = meal.RestoredHP
          });
        }
        if (meal.RestoredEnergy != 0)
        {
          bonuses.Add(new ItemBonusInfo
          {
            bonusAmount = $"{(meal.RestoredEnergy > 0 ? "+" : "")}{meal.RestoredEnergy}",
            bonusType = ItemBonusType.Energy,
            numericBonusAmount = meal.RestoredEnergy
          });
        }
        if (meal.RestoredPercentageTemperature != 0)
        {
          // Unlike ingredients, the temperature text is neither multiplied by 100 nor rounded.
          bonuses.Add(new ItemBonusInfo
          {
            bonusAmount = $"{(meal.RestoredPercentageTemperature > 0f ? "+" : "")}{meal.RestoredPercentageTemperature}",
            bonusType = ItemBonusType.Temperature,
            numericBonusAmount = meal.RestoredPercentageTemperature
          });
        }
        // Hunger is listed only when positive, so a meal that lowers hunger adds no hunger entry,
        // while the other stats are listed for any non-zero value.
        if (meal.RestoredHunger > 0)
        {
          bonuses.Add(new ItemBonusInfo
          {
            bonusAmount = $"{(meal.RestoredHunger > 0 ? "+" : "")}{meal.RestoredHunger}",
            bonusType = ItemBonusType.Hunger,
            numericBonusAmount = meal.RestoredHunger
          });
        }
      }
    }
  }
  
}
