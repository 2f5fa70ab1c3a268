/*
 * Stores the tool catalogue and a table of named attack speed bands in one asset. Tool lookups run
 * through the shared Instance and match by ItemDefinition, while the bonus method reports each
 * tool's damage and the localized name of the band its attack speed multiplier falls in.
 */
using System.Collections.Generic;
using ALVETRO;
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.Items.Tools
{
  [System.Serializable]
  public class AttackSpeedThresholdInfo
  {
    [LocalizationKeyReference, SerializeField] private string nameKey;
    /// <summary>
    /// Looked up by key on every read rather than stored.
    /// </summary>
    public string Name => Localization.LocalizationController.GetLocalizedString(nameKey);

    public float MinMultiplier;
    public float MaxMultiplier;
  }
  
  [CreateAssetMenu(menuName = "Modules/Destroyables/ToolsDatabase")]
  public class ToolsDatabase : ItemsDatabase<ToolsDatabase>
  {
    [SerializeField] private AttackSpeedThresholdInfo[] attackSpeedThresholds = null;
    [SerializeField] private List<string> toolTypes = null;
    [SerializeField] private ToolSettings[] toolSettings = null;
    
    public IReadOnlyList<ToolSettings> ToolSettings => toolSettings;
    public override IReadOnlyList<ItemSettings> Items => toolSettings;
    public override ItemType ContainedItemType => ItemType.Tool;
    public override List<string> ItemSubtypes => toolTypes;

    public AttackSpeedThresholdInfo GetAttackSpeedTypeFromMultiplier(float multiplier)
    {
      // A negative multiplier takes the first band, which needs at least one entry in the array.
      if (multiplier < 0f)
        return attackSpeedThresholds[0];
      
      foreach (var atkSpeedValue in attackSpeedThresholds)
      {
        // Both bounds are inclusive and the first band that fits wins, so 1.0 with bands 0.5–1.0
        // and 1.0–1.5 picks the first; a value outside every band gives null.
        if (multiplier >= atkSpeedValue.MinMultiplier && multiplier <= atkSpeedValue.MaxMultiplier)
          return atkSpeedValue;
      }

      return null;
    }
    
    public static ToolSettings GetSettingsForItem(ItemDefinition itemDefinition)
    {
      if (itemDefinition.ItemType != ItemType.Tool)
        return null;
      
      foreach (var item in Instance.toolSettings)
      {
        if (item.Definition == itemDefinition)
          return item;
      }

      return null;
    }
    
    public override void GetItemBonusInfoIntoList(ItemDefinition itemDef, List<ItemBonusInfo> bonuses)
    {
      foreach (var tool in toolSettings)
      {
        if (tool.Definition != itemDef)
          continue;
        
        bonuses.Add(new ItemBonusInfo
        {
          bonusType = ItemBonusType.Damage,
          bonusAmount = $"{tool.Damage}",
          numericBonusAmount = tool.Damage
        });
        bonuses.Add(new ItemBonusInfo
        {
          bonusType = ItemBonusType.AttackSpeed,
          bonusAmount = GetAttackSpeedTypeFromMultiplier(tool.AttackSpeedMultiplier)?.Name ?? "",
          numericBonusAmount = tool.AttackSpeedMultiplier
        });
      }
    }
  }
  
  
}
