/*
 * Holds the authored list of regions as a single asset and offers static lookups by GUID. The
 * controller reads Regions to seed states and uses FindRegionData to check scene triggers. Each
 * lookup scans the list linearly.
 */
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;
using UnityEngine.Rendering;

namespace MIVEREX.Regions
{
	[CreateAssetMenu(menuName = "Modules/Regions/Region Database")]
	public class RegionsDatabase : ScriptableSingleton<RegionsDatabase>, ISerializationCallbackReceiver
	{
		public static IReadOnlyList<RegionData> Regions => Instance.regions;

		[SerializeField]
		private List<RegionData> regions = new List<RegionData>();

		/// <summary>
		/// Returns the first match's localized name, or "INVALID_NAME" when no region has this
		/// GUID.
		/// </summary>
		public static string GetRegionName(GUID id)
		{
			var regs = Instance.regions;
			for (int i = 0, c = regs.Count; i < c; i++)
			{
				var region = regs[i];
				if (region.guid == id)
				{
					return region.displayName;
				}
			}

			return "INVALID_NAME";
		}

		/// <summary>
		/// Sets data to null on a miss, so callers must check the result.
		/// </summary>
		public static bool FindRegionData(GUID guid, out RegionData data)
		{
			var regs = Instance.regions;
			for (int i = 0, c = regs.Count; i < c; i++)
			{
				var region = regs[i];
				if (region.guid == guid)
				{
					data = region;
					return true;
				}
			}

			data = null;
			return false;
		}

		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
		}

		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
		}

		private void RefreshRegionNameCache()
		{
		}
	}
}
