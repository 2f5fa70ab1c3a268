/*
 * Stores material subtype names and material settings in one asset; Items and Materials expose the
 * same array, and ItemSubtypes returns the serialized list itself rather than a copy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace MIVEREX.Items.Materials
{
  [CreateAssetMenu(menuName = "Modules/Items/Materials/Database")]
  public class MaterialsDatabase : ItemsDatabase<MaterialsDatabase>
  {
    [SerializeField] private List<string> materialCategories;
    [SerializeField] MaterialSettings[] materialSettings = null;
    
    public override ItemType ContainedItemType => ItemType.Material;
    public override List<string> ItemSubtypes => materialCategories;
    public override IReadOnlyList<ItemSettings> Items => materialSettings;
    public IReadOnlyList<ItemSettings> Materials => materialSettings;
  }
  
}
