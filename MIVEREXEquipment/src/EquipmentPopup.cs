/*
 * Shows the equipment popup as a set of panels, each paired with a tab button, and switches which
 * one is visible. SetAvailablePanels must run before OpenOnPanel. OpenOnPanel hides panels outside
 * that set, marks the chosen tab pressed and moves it under the active tab parent. It then enters
 * the Equipment input region and raises OnTabOpened. Tab clicks call OpenOnPanel directly, while
 * the fade button and the first-frame close go through the controller.
 */
using System.Collections;
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Equipment
{
	public class EquipmentPopup : MonoBehaviour
	{
		[System.Serializable]
		public class EquipmentPanelParent
		{
			public EquipmentPanel panel;
			public GameObject panelParent;
			public EquipmentTabButtonView tabButton;
		}

		[SerializeField] private GameObject mainGameObject;
		[SerializeField] private EquipmentPanelParent[] panelParents;
		[SerializeField] private Button fadeButton;
		[SerializeField] private RectTransform tabParentInactive;
		[SerializeField] private RectTransform tabParentActive;

		public readonly Event<EquipmentPanel> OnTabOpened = new Event<EquipmentPanel>();
		
		private HashSet<EquipmentPanel> _availablePanels;

		private void Awake()
		{
			foreach (var parent in panelParents)
			{
				parent.tabButton.Init(parent.panel, OpenOnPanel);
			}
			fadeButton.onClick.AddListener(EquipmentViewController.ClosePopup);
		}

		private IEnumerator Start()
		{
			// Waits one frame before closing through the controller. ClosePopup uses the
			// controller's own popup and settings, so the controller's Init has to have run by
			// then.
			yield return null;
			EquipmentViewController.ClosePopup();
		}

		public void Deinit()
		{
			fadeButton.onClick.RemoveListener(EquipmentViewController.ClosePopup);
			OnTabOpened.Clear();
		}
		
		public void SetAvailablePanels(HashSet<EquipmentPanel> availablePanels)
		{
			_availablePanels = availablePanels;
		}
		
		public void OpenOnPanel(EquipmentPanel panel = EquipmentPanel.Inventory)
		{
			// A panel outside the available set changes nothing and raises no OnTabOpened.
			if (!_availablePanels.Contains(panel))
			{
				return;
			}
			
			foreach (var parent in panelParents)
			{
				if (!_availablePanels.Contains(parent.panel))
				{
					parent.panelParent.SetActive(false);
					parent.tabButton.gameObject.SetActive(false);
					
					continue;
				}

				var isActive = parent.panel == panel;
				parent.panelParent.SetActive(isActive);
				parent.tabButton.SetButtonSprite(isActive ? EquipmentViewController.Settings.TabButtonPressedSprite : EquipmentViewController.Settings.TabButtonDefaultSprite);
				parent.tabButton.gameObject.SetActive(true);
				parent.tabButton.transform.SetParent(isActive ? tabParentActive : tabParentInactive);
			}
			
			// Pushed again on each call, including tab switches within an already open popup.
			Input.PushRegion(Input.InputRegion.Equipment);
			mainGameObject.SetActive(true);
			
			// Raised after the visuals change, so listeners see the new tab already shown.
			OnTabOpened.Invoke(panel);
		}

		public void Close()
		{
			foreach (var parent in panelParents)
			{
				parent.panelParent.SetActive(false);
				parent.tabButton.gameObject.SetActive(false);
			}
			
			mainGameObject.SetActive(false);
			Input.RemoveRegion(Input.InputRegion.Equipment);
		}

		public void UpdateTabsNotifications()
		{
			foreach (var parent in panelParents)
			{
				parent.tabButton.ShowNotification(EquipmentViewController.HasNotification(parent.panel));
			}
		}
	}
}
