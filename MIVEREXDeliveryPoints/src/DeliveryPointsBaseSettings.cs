/*
 * Makes the delivery-point settings an asset created from the Modules/DeliveryPoints/Settings
 * menu. The popup reads PauseTimeOnOpenView through Settings.
 */
using MIVEREX.Sound;
using MIVEREX.Time;
using UnityEngine;
using ALVETRO;
using NaughtyAttributes;
using MIVEREX.Items;
using MIVEREX.Localization;

namespace MIVEREX.DeliveryPoints
{
	[CreateAssetMenu(menuName = "Modules/DeliveryPoints/Settings")]
	public class DeliveryPointsBaseSettings : BaseSettings<DeliveryPointsBaseSettings, DeliveryPointsSettings>
	{
	}
}
