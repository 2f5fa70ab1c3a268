/*
 * Serves as one asset that joins several per-type item databases, a recipes database and a
 * placeholder item prefab behind static accessors. Every query walks the itemDatabases list in its
 * serialized order and casts each entry to IItemDatabase. Single-answer lookups return the first
 * database that matches. The list-filling helpers instead append results from every database whose
 * ContainedItemType matches. OnValidate strips entries that are not IItemDatabase, and the casts
 * in the other methods rely on that cleanup.
 */
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Items.Ingredients;
using MIVEREX.Items.Materials;
using MIVEREX.Items.Meals;
using MIVEREX.Items.Tools;
using UnityEngine;

namespace MIVEREX.Items
{
	[CreateAssetMenu(menuName = "Modules/Items/Database")]
	public class ItemDatabase : ScriptableSingleton<ItemDatabase>
	{
		/// <summary>
		/// Holds ScriptableObjects, but only entries implementing IItemDatabase are kept, because
		/// OnValidate prunes the rest.
		/// </summary>
		[SerializeField]
		private List<ScriptableObject> itemDatabases = default;

		[SerializeField]
		private RecipesDatabase recipesDatabase = default;

		[SerializeField]
		private GameObject itemPrefabPlaceholder = default;

		public static RecipesDatabase RecipesDatabase => Instance.recipesDatabase;
		/// <summary>
		/// Find returns the first entry of the requested type, or null when none is present. This
		/// linear search runs again on every access.
		/// </summary>
		public static MaterialsDatabase MaterialsDatabase => Instance.itemDatabases.Find(db => db is MaterialsDatabase) as MaterialsDatabase;
		public static ToolsDatabase ToolsDatabase => Instance.itemDatabases.Find(db => db is ToolsDatabase) as ToolsDatabase;
		public static GameObject ItemPrefabPlaceholder => Instance.itemPrefabPlaceholder;

		private void OnValidate()
		{
			// Iterates backwards so that RemoveAt does not shift entries that have not been
			// visited yet. An empty (null) slot is removed too, because `null is IItemDatabase` is
			// false.
			for (int i = itemDatabases.Count - 1; i >= 0; i--)
			{
				if (itemDatabases[i] is IItemDatabase == false)
				{
					itemDatabases.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Appends to the caller's list without clearing it, so calling it twice yields duplicate
		/// names.
		/// </summary>
		public static void GetItemNamesForSubtype(ItemType itemType, int subtype, List<string> list)
		{
			foreach (ScriptableObject database in Instance.itemDatabases)
			{
				IItemDatabase itemDatabase = database as IItemDatabase;

				if (itemDatabase.ContainedItemType == itemType)
				{
					itemDatabase.GetItemNamesForSubtypeIntoList(subtype, list);
				}
			}
		}

		/// <summary>
		/// Returns the subtype list of the first database holding this item type, or null if no
		/// database holds it.
		/// </summary>
		public static List<string> GetItemSubtypeNamesForType(ItemType itemType)
		{
			foreach (ScriptableObject database in Instance.itemDatabases)
			{
				IItemDatabase itemDatabase = database as IItemDatabase;

				if (itemDatabase.ContainedItemType == itemType)
				{
					return itemDatabase.ItemSubtypes;
				}
			}

			return null;
		}

		public static ItemSettings GetItemSettings(ItemDefinition item)
		{
			foreach (ScriptableObject database in Instance.itemDatabases)
			{
				// A database answers false for an item type it does not hold, so only the matching
				// database can return settings.
				if ((database as IItemDatabase).GetItemSettings(item, out ItemSettings outItemSettings))
				{
					return outItemSettings;
				}
			}

			return null;
		}

		public static ItemSettings FindItemSettingsByName(string name)
		{
			foreach (ScriptableObject database in Instance.itemDatabases)
			{
				// Here a pattern match skips entries that are not databases, unlike the plain
				// casts used elsewhere.
				if (database is IItemDatabase itemDatabase)
				{
					ItemSettings searchResult = itemDatabase.FindItemSettingsByName(name);
					if (searchResult != null)
					{
						return searchResult;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Collects bonus info from every database whose type matches the item's type. The list is
		/// only appended to.
		/// </summary>
		public static void GetItemBonusInfoIntoList(List<ItemBonusInfo> list, ItemDefinition itemDef)
		{
			foreach (ScriptableObject database in Instance.itemDatabases)
			{
				IItemDatabase itemDatabase = database as IItemDatabase;
				if (itemDatabase.ContainedItemType == itemDef.ItemType)
				{
					itemDatabase.GetItemBonusInfoIntoList(itemDef, list);
				}
			}
		}

		/// <summary>
		/// Same scan as GetItemSettings, reduced to true when any database recognizes the item.
		/// </summary>
		public static bool IsValidItemDefinition(ItemDefinition item)
		{
			foreach (ScriptableObject database in Instance.itemDatabases)
			{
				if ((database as IItemDatabase).GetItemSettings(item, out _))
				{
					return true;
				}
			}

			return false;
		}
	}
}
