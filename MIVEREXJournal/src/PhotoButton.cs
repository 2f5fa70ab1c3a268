/*
 * Shows one photo thumbnail in a grid slot and reports that photo's id when the slot is clicked.
 * Init must run first, because it caches the required button and routes its click to
 * OnButtonClicked, which raises the stored listener with the current id. Display and Hide switch
 * the slot and its two element lists in opposite directions.
 */
using ALVETRO;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Journal
{
	[RequireComponent(typeof(AlvetroButton))]
	public class PhotoButton : MonoBehaviour
	{
		[SerializeField] private GameObject photoParent;
		private AlvetroButton _button;
		[SerializeField] private Image photoImg;
		private string _photoId;
		[SerializeField] private List<GameObject> elementsToDisplay;
		[SerializeField] private List<GameObject> elementsToHide;
		/// <summary>
		/// Raised with _photoId, so after Hide the listener would receive null.
		/// </summary>
		private Event<string> _onPhotoSelected = new Event<string>(false);
		public void Init(Action<string> onPhotoSelected)
		{
			_button = GetComponent<AlvetroButton>();
			_onPhotoSelected.AddListener(onPhotoSelected);
			_button.OnClick.AddVoidListener(OnButtonClicked);
		}
		public void Display(Sprite photo, string photoId)
		{
			gameObject.SetActive(true);
			photoImg.sprite = photo;
			// A white tint shows the sprite in its own colours.
			photoImg.color = Color.white;
			_photoId = photoId;
			foreach (GameObject element in elementsToDisplay)
			{
				element.SetActive(true);
			}
			foreach (GameObject element in elementsToHide)
			{
				element.SetActive(false);
			}
		}
		public void Hide()
		{
			gameObject.SetActive(false);
			photoImg.sprite = null;
			_photoId = null;
			foreach (GameObject element in elementsToDisplay)
			{
				element.SetActive(false);
			}
			foreach (GameObject element in elementsToHide)
			{
				element.SetActive(true);
			}
		}
		public void OnButtonClicked()
		{
			_onPhotoSelected.Invoke(_photoId);
		}
		/// <summary>
		/// Clears both events, so Init must run again before clicks are reported.
		/// </summary>
		public void Deinit()
		{
			_onPhotoSelected.Clear();
			_button.OnClick.Clear();
		}
	}
}
