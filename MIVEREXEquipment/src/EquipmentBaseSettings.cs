/*
 * Wraps one EquipmentSettings in a ScriptableObject asset that can be created from the asset menu,
 * and exposes it read-only.
 */
using UnityEngine;

namespace MIVEREX.Equipment
{
	[CreateAssetMenu(menuName = "Modules/Equipment/Settings")]
	public class EquipmentBaseSettings : ScriptableObject
	{
		[SerializeField] private EquipmentSettings equipmentSettings;
        
		public EquipmentSettings Settings => equipmentSettings;
	}
}
