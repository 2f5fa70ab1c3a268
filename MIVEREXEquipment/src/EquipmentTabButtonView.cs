/*
 * Drives one popup tab button. Init binds it to a panel and a callback, and a click passes that
 * panel to the callback and plays the click sound. The notification icon, if assigned, is toggled
 * from outside. The click listener is added in Awake and removed in OnDestroy.
 */
using System;
using MIVEREX.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Equipment
{
	public class EquipmentTabButtonView : MonoBehaviour
	{
		[SerializeField] private Button mainButton;
		[SerializeField] private Image mainImage;
		[SerializeField] private GameObject notificationIcon;

		private EquipmentPanel _correspondingPanel;
		private Action<EquipmentPanel> _onClickCallback;

		private void Awake()
		{
			mainButton.onClick.AddListener(OnClick);
		}

		private void OnDestroy()
		{
			mainButton.onClick.RemoveListener(OnClick);
		}

		public void Init(EquipmentPanel correspondingPanel, Action<EquipmentPanel> onClick)
		{
			_correspondingPanel = correspondingPanel;
			_onClickCallback = onClick;
		}

		public void SetButtonSprite(Sprite sprite)
		{
			mainImage.sprite = sprite;
		}
		
		public void ShowNotification(bool show)
		{
			if (notificationIcon != null)
			{
				notificationIcon.SetActive(show);
			}
		}

		private void OnClick()
		{
			_onClickCallback?.Invoke(_correspondingPanel);

			SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
		}
	}
}
