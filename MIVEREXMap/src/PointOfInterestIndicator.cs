/*
 * Sets up one map icon from its point's visibility. Unknown shows only the hint graphic. Visible
 * hides the hint and uses the point's map icon when its data is found. Any other value leaves the
 * graphics as the prefab has them.
 */
using MIVEREX.Regions;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Map
{
	public class PointOfInterestIndicator : MonoBehaviour
	{
		[SerializeField]
		private GameObject hintGraphic;
		[SerializeField]
		private Image mainGraphic;

		public void Initialize(PointOfInterestState poiState)
		{
			if (poiState.visibility == PointOfInterestVisibility.Unknown)
			{
				hintGraphic.SetActive(true);
				mainGraphic.gameObject.SetActive(false);
			}
			else if (poiState.visibility == PointOfInterestVisibility.Visible)
			{
				hintGraphic.SetActive(false);
				if (PointOfInterestDatabase.FindPointOfInterestData(poiState.guid, out PointOfInterestData poiData))
				{
					mainGraphic.sprite = poiData.mapIcon;
					// Sizes the image to the sprite's own pixel size.
					mainGraphic.SetNativeSize();
				}
			}
		}
	}
}
