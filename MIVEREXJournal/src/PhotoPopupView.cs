/*
 * Shows a single enlarged photo with its description. It closes on the close button or on the
 * Close action in the secondary GUI input region. Closing hides the view and then raises the
 * callback passed to Init.
 */
using ALVETRO;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Journal
{
    using Event = ALVETRO.Event;
	public class PhotoPopupView : MonoBehaviour
	{
		[SerializeField] private Image photo;
		[SerializeField] private TextMeshProUGUI photoDescription;
		[SerializeField] private AlvetroButton closeButton;
		private Event _onClosePhoto = new Event(false);
		public void Init(Action onClosePhotoAction)
		{
			_onClosePhoto.AddVoidListener(onClosePhotoAction);
			closeButton.OnClick.AddVoidListener(Close);
			Input.RegisterRegionHandler(Input.InputRegion.SecondaryGui, new InputRegionHandler
			{
				HandleInput = (actions) =>
				{
					if (actions.Close.WasPerformedThisFrame())
					{
						Close();
					}
				}
			});
		}
		public void Open(Sprite photoSprite, string photoDesc)
		{
			gameObject.SetActive(true);

			photo.sprite = photoSprite;
			// A white tint leaves the sprite's own colours unchanged.
			photo.color = Color.white;

			photoDescription.text = photoDesc;
		}
		public void Close()
		{
			gameObject.SetActive(false);
			_onClosePhoto?.Invoke();
		}
		public void Deinit()
		{
			closeButton.OnClick.Clear();
			_onClosePhoto.Clear();
		}
	}
}
