/*
 * Serves as the generic base for per-type item databases. It is a ScriptableSingleton that
 * implements IItemDatabase by linear searches over the abstract Items list. Subclasses supply the
 * items, the subtype names and the single ItemType they hold.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ALVETRO;

namespace MIVEREX.Items
{
	public abstract class ItemsDatabase<T> : ScriptableSingleton<T>, IItemDatabase
		where T : ScriptableSingleton<T>
	{
		public abstract IReadOnlyList<ItemSettings> Items { get; }
		public abstract List<string> ItemSubtypes { get; }
		public abstract ItemType ContainedItemType { get; }

		public virtual bool GetItemSettings(ItemDefinition state, out ItemSettings itemSettings)
		{
			// Rejects items of another type immediately. This is why ItemDatabase can ask every
			// database in turn.
			if (ContainedItemType != state.ItemType)
			{
				itemSettings = null;
				return false;
			}

			foreach (ItemSettings itemSetting in Items)
			{
				// Matches settings by comparing definitions with ==.
				if (itemSetting.Definition == state)
				{
					itemSettings = itemSetting;
					return true;
				}
			}

			itemSettings = null;
			return false;
		}

		public virtual ItemSettings FindItemSettingsByName(string searchName)
		{
			foreach (ItemSettings itemSetting in Items)
			{
				// Removes spaces from DebugName and ignores case, the same rule as the
				// unlockrecipe command.
				if (string.Equals(itemSetting.DebugName.Replace(" ", string.Empty), searchName, System.StringComparison.OrdinalIgnoreCase))
				{
					return itemSetting;
				}
			}

			return null;
		}

		public virtual void GetItemNamesForSubtypeIntoList(int subtype, List<string> names)
		{
			foreach (ItemSettings itemSetting in Items)
			{
				if (itemSetting.Definition.ItemSubtype == subtype)
				{
					names.Add(itemSetting.DisplayName);
				}
			}
		}

		/// <summary>
		/// Does nothing by default. Only subclasses that override it add bonus info.
		/// </summary>
		public virtual void GetItemBonusInfoIntoList(ItemDefinition itemDef, List<ItemBonusInfo> bonuses) { }
	}
}
