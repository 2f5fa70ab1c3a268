using ALVETRO;
using System;
using System.Collections.Generic;
using UnityEngine;
using MIVEREX.Gui.Databases;

namespace MIVEREX.Journal
{
    using Event = ALVETRO.Event;
	/// <summary>
	/// Shows a grid of photo buttons for a list of photo ids and lets the player pick one by
	/// pointer or by navigation. Init must run first: it wires each button to the selection
	/// callback, hides it, and caches its RectTransform, so a navigation node id indexes both
	/// lists. Open fills the buttons in order from JournalDatabase. InitializeWithNavigationGraph
	/// then selects the default node, and OnNodeSelected moves the highlight to that node. Main GUI
	/// input closes the popup, clicks the selected button and forwards navigation to the graph.
	/// </summary>
	public class PhotosPopupView : MonoBehaviour
	{
		[SerializeField] private List<PhotoButton> photoButtons;
		[SerializeField] private AlvetroButton closeButton;
		[SerializeField] private RectTransform highlightRectTransform;
		private List<RectTransform> _photoButtonRects;
		public IReadOnlyList<RectTransform> PhotoButtonRects => _photoButtonRects;
		private Event _onPhotosPopupClosed = new Event(false);
		private NavigationGraph _navigationGraph;
		/// <summary>
		/// A value of -1 means no selection, so HandleInput ignores the primary action until a node
		/// is chosen.
		/// </summary>
		private int _selectedButtonIndex = -1;
		public void Init(Action<string> onPhotoSelected, Action onPhotosPopupClosed)
		{
			_onPhotosPopupClosed.AddVoidListener(onPhotosPopupClosed);
			closeButton.OnClick.AddVoidListener(Close);
			_photoButtonRects = new List<RectTransform>(photoButtons.Count);
			foreach (PhotoButton button in photoButtons)
			{
				button.Init(onPhotoSelected);
				button.Hide();

				RectTransform rectTransform = button.GetComponent<RectTransform>();
				_photoButtonRects.Add(rectTransform);
			}
			
			Input.RegisterRegionHandler(Input.InputRegion.MainGui, new InputRegionHandler
			{
				HandleInput = HandleInput
			});
		}
		public void Open(List<string> photos)
		{
			for (int i = 0; i < photoButtons.Count; i++)
			{
				// Extra ids are dropped: five ids with four buttons shows only the first four.
				if (i < photos.Count)
				{
					PhotoData photoData = JournalDatabase.GetPhoto(photos[i]);
					photoButtons[i].Display(photoData.Photo, photoData.Id);
					photoButtons[i].gameObject.SetActive(true);
				}
				else
				{
					photoButtons[i].Hide();
					photoButtons[i].gameObject.SetActive(false);
				}
			}
			
			gameObject.SetActive(true);
		}
		public void InitializeWithNavigationGraph(NavigationGraph navigationGraph)
		{
			if (navigationGraph == null)
			{
				// Without a graph the highlight is hidden and no default node is selected.
				highlightRectTransform.gameObject.SetActive(false);
				return;
			}
			
			_navigationGraph = navigationGraph;
			
			_navigationGraph.SelectDefaultNode();
		}
		public void OnNodeSelected(int nodeId)
		{
			_selectedButtonIndex = nodeId;
			HighlightSelection(nodeId);
		}
		private void HighlightSelection(int index)
		{
			// An out-of-range id leaves the highlight where it was, but OnNodeSelected has already
			// stored that id.
			if (index < 0 || index >= _photoButtonRects.Count)
			{
				return;
			}
			
			RectTransform selectedButtonRect = _photoButtonRects[index];
			highlightRectTransform.position = selectedButtonRect.position;
		}
		private void HandleInput(ControlSchemeMain.DefaultActions actions)
		{
			if (actions.Close.WasPerformedThisFrame())
			{
				Close();
			}
			
			if (actions.UIActionPrimary.WasPerformedThisFrame() && _selectedButtonIndex >= 0)
			{
				photoButtons[_selectedButtonIndex].OnButtonClicked();
			}

			_navigationGraph?.HandleInput(actions);
		}
		public void Close()
		{
			gameObject.SetActive(false);
			// After this, HandleInput forwards no navigation until a graph is supplied again;
			// _selectedButtonIndex keeps its value.
			_navigationGraph = null;
			_onPhotosPopupClosed.Invoke();
		}
		public void Deinit()
		{
			_onPhotosPopupClosed.Clear();
			closeButton.OnClick.Clear();
			
			foreach (PhotoButton button in photoButtons)
			{
			  	button.Deinit();
			}
		}
	}
}
