/*
 * Fills one legend row: undiscovered entries show the marker and hide the icon, discovered ones
 * the reverse, and the sprite and text are set in both cases.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Map
{
	public class MapLegendElementView : MonoBehaviour
	{
		[SerializeField]
		private Image icon;
		[SerializeField]
		private TMP_Text text;
		[SerializeField]
		private GameObject notDiscoveredMarker;

		public void Init(Sprite iconSprite, string displayName, bool discovered)
		{
			notDiscoveredMarker.SetActive(!discovered);
			icon.gameObject.SetActive(discovered);
			icon.sprite = iconSprite;
			text.SetText(displayName);
		}
	}
}
