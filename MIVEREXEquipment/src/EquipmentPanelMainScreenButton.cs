/*
 * Lets an on-screen button ask for the equipment popup. A click forwards the serialized panel to
 * whatever callback Init supplied. The controller lights the indicator when any of the listed
 * related panels reports a notification.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;
using UnityEngine.Serialization;

namespace MIVEREX.Equipment
{
	[RequireComponent(typeof(AlvetroButton))]
	public class EquipmentPanelMainScreenButton : MonoBehaviour
	{
		/// <summary>
		/// Keeps values saved under the former field name when the asset loads.
		/// </summary>
		[FormerlySerializedAs("notificationRelatedPanel")] [SerializeField] private EquipmentPanel associatedPanelToOpen;
		[SerializeField] private List<EquipmentPanel> notificationRelatedPanels;
		[SerializeField] private GameObject indicator;
		[SerializeField] private AlvetroButton mainButton;

		private Action<EquipmentPanel> _onClick;
		
		public IReadOnlyList<EquipmentPanel> NotificationRelatedPanels => notificationRelatedPanels;

		private void Awake()
		{
			mainButton.OnClick.AddVoidListener(OnClick);
		}
		
		public void Init(Action<EquipmentPanel> onClick)
		{
			_onClick = onClick;
		}
		
		public void ShowIndicator(bool show)
		{
			if (indicator == null)
			{
				return;
			}
			
			indicator.SetActive(show);
		}
		
		private void OnClick()
		{
			// A click before Init finds no callback and is ignored.
			_onClick?.Invoke(associatedPanelToOpen);
		}
	}
}
