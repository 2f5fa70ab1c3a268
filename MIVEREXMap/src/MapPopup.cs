/*
 * Drives the map screen shown inside the equipment popup. It turns gamepad crosshair and mouse
 * clicks into map pixel coordinates for MapViewController's waypoint, then calls Refresh. Refresh
 * places the player and waypoint markers, builds a fog mask from the visible regions' mask
 * sprites, recreates the point-of-interest icons and fills the legend rows. Init must run before
 * Refresh, because it creates the command buffer used by the mask rebuild. Map pixel coordinates
 * start at the map's bottom-left corner and reach MapSizeInPx.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Equipment;
using MIVEREX.Interior;
using MIVEREX.Regions;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace MIVEREX.Map
{
    using Time = UnityEngine.Time;
	public class MapPopup : MonoBehaviour
	{
		[SerializeField]
		private RectTransform playerIndicator;
		[SerializeField]
		private RectTransform mapRectTransform;
		[SerializeField]
		private Button removeWaypointButton;
		[SerializeField]
		private RectTransform waypointIndicator;
		[SerializeField]
		private GameObject clickToAddWaypointText;
		[SerializeField]
		private RectTransform crossHair;
		[SerializeField]
		private MapLegendElementView[] legendViews;
		[SerializeField]
		private Image mapVisualsImage;
		[SerializeField]
		private PointOfInterestIndicator pointOfInterestIndicatorPrefab;
		[SerializeField]
		private RectTransform pointOfInterestContainer;

		private RenderTexture _combinedMaskTexture;
		private CommandBuffer _commandBuffer;

		private MapSettings _settings => MapViewController.Settings;

		private void Awake()
		{
			removeWaypointButton.onClick.AddListener(RemoveWaypoint);
		}

		/// <summary>
		/// Resetting the hash to -1 makes the next RefreshRegionMask rebuild the mask even when the
		/// visible regions have not changed.
		/// </summary>
		public void Init(IReadOnlyList<MapLegendElementData> legendData)
		{
			_lastRegionsHash = -1;

			if (_combinedMaskTexture)
			{
				// Cleared so that RefreshRegionMask allocates a fresh one.
				Destroy(_combinedMaskTexture);
				_combinedMaskTexture = null;
			}
			
			_commandBuffer ??= new CommandBuffer();
		}

		public void HandleInput(ControlSchemeMain.DefaultActions actions)
		{
			// The topmost ancestor's X scale converts screen distances into map pixels. A zero
			// scale falls back to 1 so the division below cannot be by zero.
			float pixelSizeMultiplier = 1;
			{
				Transform parent = transform.parent;
				if (parent == null) pixelSizeMultiplier = 1;
				else
				{
					while (parent.parent != null) parent = parent.parent;
					pixelSizeMultiplier = parent.localScale.x != 0 ? parent.localScale.x : 1;
				}
			}

			bool isGamepad = Input.CurrentInputState == Input.InputState.Gamepad;
			crossHair.gameObject.SetActive(isGamepad);
			if (isGamepad)
			{
				Vector2 moveInput = actions.UIMove.ReadValue<Vector2>();
				crossHair.position += moveInput.xyz() * (_settings.GamepadCrossHairMovementSpeed * Time.deltaTime);

				// Screen to map pixels: the offset from the map rect's position is divided by the
				// scale and half the map size is added. For example, with scale 2 and a 2000 px
				// map, a crosshair 100 units right of the map is at x = 100/2 + 1000 = 1050.
				Vector3 mapCrossHairPosition = (crossHair.position - mapRectTransform.position) / pixelSizeMultiplier + _settings.MapSizeInPx.xyz() / 2;
				mapCrossHairPosition.x = Mathf.Clamp(mapCrossHairPosition.x, 0, _settings.MapSizeInPx.x);
				mapCrossHairPosition.y = Mathf.Clamp(mapCrossHairPosition.y, 0, _settings.MapSizeInPx.y);
				// The clamped coordinates are converted back, so the crosshair cannot move off the
				// map.
				crossHair.position = (mapCrossHairPosition - _settings.MapSizeInPx.xyz() / 2) * pixelSizeMultiplier + mapRectTransform.position;
				
				if (actions.UIActionPrimary.WasPressedThisFrame())
				{
					MapViewController.SetWaypointFromMapCoords(mapCrossHairPosition);
					Refresh();
				}
				else if (actions.UIActionSecondary.WasPressedThisFrame())
				{
					RemoveWaypoint();
					Refresh();
				}
			}
			
			// The mouse is checked in every input state, including while the gamepad crosshair is
			// shown.
			if (UnityEngine.InputSystem.Mouse.current != null && UnityEngine.InputSystem.Mouse.current.leftButton.wasPressedThisFrame)
			{
				Vector3 clickPosition = ((Vector3)UnityEngine.InputSystem.Mouse.current.position.value - mapRectTransform.position) / pixelSizeMultiplier + _settings.MapSizeInPx.xyz() / 2;

				// Example: with a 50 px margin, a click at x = -30 is accepted and clamped to 0,
				// while a click at -60 is ignored.
				if (clickPosition.x > -_settings.MapOutsideIteractiveMargin.x && clickPosition.x < (_settings.MapSizeInPx.x + _settings.MapOutsideIteractiveMargin.x) &&
					clickPosition.y > -_settings.MapOutsideIteractiveMargin.y && clickPosition.y < (_settings.MapSizeInPx.y + _settings.MapOutsideIteractiveMargin.y))
				{
					clickPosition.x = Mathf.Clamp(clickPosition.x, 0, _settings.MapSizeInPx.x);
					clickPosition.y = Mathf.Clamp(clickPosition.y, 0, _settings.MapSizeInPx.y);
					
					MapViewController.SetWaypointFromMapCoords(clickPosition);
					Refresh();
				}
			}

			// The same Map action that opens the popup from the World input region closes it here.
			if (actions.Map.WasPressedThisFrame())
			{
				EquipmentViewController.ClosePopup();
			}
		}

		public void Refresh()
		{
			Vector3 worldPosition = MapViewController.GetTargetPosition();
			// GetTargetPosition gives an outside point from the external delegate when the target
			// is off the map rectangle.
			playerIndicator.anchoredPosition = CalculatePointOfInterestPosition(worldPosition);

			if (MapViewController.ActiveWaypoint is {} waypoint)
			{
				clickToAddWaypointText.SetActive(false);
				removeWaypointButton.gameObject.SetActive(true);
				waypointIndicator.gameObject.SetActive(true);
				waypointIndicator.anchoredPosition = waypoint.PositionPX;
			}
			else
			{
				clickToAddWaypointText.SetActive(true);
				removeWaypointButton.gameObject.SetActive(false);
				waypointIndicator.gameObject.SetActive(false);
			}

			RefreshRegionMask();
			RefreshPointsOfInterest();
			RefreshLegend();
		}

		private void RefreshRegionMask()
		{
			// The hash starts at 191 and takes in each visible region's guid in database order.
			// With no visible regions it stays 191, which still differs from the -1 reset value,
			// so the mask is cleared to black once.
			int newHash = 191;
			using PooledObject<List<Sprite>> pooledList = CollectionPool<List<Sprite>, Sprite>.Get(out List<Sprite> spritesToCombine);
			
			foreach (RegionData regionData in RegionsDatabase.Regions)
			{
				if (RegionsController.FindRegionState(regionData.guid, out RegionState state)
					&& state.visibility == RegionVisibility.Visible)
				{
					spritesToCombine.Add(regionData.uiMapMask);
					newHash = HashCode.Combine(newHash, regionData.guid.GetHashCode());
				}
			}
			
			// The same set of visible regions means the existing mask is still valid, so the GPU
			// work is skipped.
			if (newHash == _lastRegionsHash)
			{
				return;
			}

			if (!_combinedMaskTexture)
			{
				Texture2D tex = mapVisualsImage.sprite.texture;
				// The mask matches the map sprite's texture size.
				_combinedMaskTexture = new RenderTexture(tex.width, tex.height, 0);
			}
			
			// The buffer is reused across rebuilds, so it is cleared first. The target is then
			// filled with black and each region mask is blitted on top with combineBlitMaterial,
			// which decides how the masks combine.
			_commandBuffer.Clear();
			_commandBuffer.SetRenderTarget(_combinedMaskTexture);
			_commandBuffer.ClearRenderTarget(true, true, Color.black);
			
			foreach (Sprite sprite in spritesToCombine)
			{
				_commandBuffer.Blit(sprite.texture, _combinedMaskTexture, _settings.combineBlitMaterial);
			}
			
			// Runs the recorded commands at once, so the texture holds the mask before the
			// material points at it.
			Graphics.ExecuteCommandBuffer(_commandBuffer);
			mapVisualsImage.material.SetTexture("_MaskTex", _combinedMaskTexture);

			_lastRegionsHash = newHash;
		}

		/// <summary>
		/// All previous indicators are destroyed and one is made for each non-hidden point on every
		/// refresh. The indicators always match the current states, at the cost of recreating them
		/// each time.
		/// </summary>
		private void RefreshPointsOfInterest()
		{
			foreach (PointOfInterestIndicator indicator in _poiIndicators)
			{
				Destroy(indicator.gameObject);
			}
			_poiIndicators.Clear();
			
			foreach (PointOfInterestData poiData in PointOfInterestDatabase.Points)
			{
				if (PointOfInterestController.FindPointOfInterestState(poiData.guid, out PointOfInterestState poiState) && poiState.visibility != PointOfInterestVisibility.Hidden)
				{
					PointOfInterestIndicator poiIndicator = Instantiate(pointOfInterestIndicatorPrefab, pointOfInterestContainer);
					poiIndicator.Initialize(poiState);

					// The indicator is a child of a UI container, so its transform is a
					// RectTransform that can take an anchored position.
					RectTransform poiIndicatorRectTransform = (RectTransform) poiIndicator.transform;
					Vector3 poiPosition = poiState.worldPosition;
					
					// If the point is inside some entrance, then display its position at the entrance's position, not according to it's worldPosition
					if (InteriorController.IsPointInsideInterior(poiState.worldPosition))
					{
						EntranceState insideEntrance = InteriorController.FindEntranceToInteriorAtPoint(poiState.worldPosition);
						if (insideEntrance != null)
						{
							poiPosition = insideEntrance.Transform.position;
						}
					}

					poiIndicatorRectTransform.anchoredPosition = CalculatePointOfInterestPosition(poiPosition);
					_poiIndicators.Add(poiIndicator);
				}
			}
		}
		
		/// <summary>
		/// The legend has one row per group: only the first non-hidden point of a group is kept,
		/// and every ungrouped point gets its own row, in database order. The row's discovered flag
		/// comes from that first point, so a group whose first point is Unknown shows as
		/// undiscovered.
		/// </summary>
		private void RefreshLegend()
		{
			// create complete list of filtered POIs that we need to display legends for
			List<(PointOfInterestData, PointOfInterestState)> filteredPois = new List<(PointOfInterestData, PointOfInterestState)>();
			HashSet<string> referencedPoiGroups = new HashSet<string>();
			foreach (PointOfInterestData poiData in PointOfInterestDatabase.Points)
			{
				if (PointOfInterestController.FindPointOfInterestState(poiData.guid, out PointOfInterestState poiState) && poiState.visibility != PointOfInterestVisibility.Hidden)
				{
					// Each group should appear only once (we check display name only basically)
					if (!string.IsNullOrEmpty(poiData.group))
					{
						if (referencedPoiGroups.Contains(poiData.group))
						{
							continue;
						}
						referencedPoiGroups.Add(poiData.group);
					}
					
					filteredPois.Add((poiData, poiState));
				}
			}
			
			// Refresh existing legend items / disable ones with no POIs
			PointOfInterestGroup groupData = default;
			// Rows past the number of entries are hidden. Entries past the number of rows are not
			// shown.
			for (int legendViewIndex = 0; legendViewIndex < legendViews.Length; legendViewIndex++)
			{
				if (legendViewIndex >= filteredPois.Count)
				{
					legendViews[legendViewIndex].gameObject.SetActive(false);
					continue;
				}
				
				(PointOfInterestData poiData, PointOfInterestState poiState) = filteredPois[legendViewIndex];

				string displayName;
				Sprite icon;
				if (!string.IsNullOrEmpty(poiData.group))
				{
					PointOfInterestDatabase.FindGroupData(poiData.group, out groupData);
					displayName = groupData.DisplayName;
					icon = groupData.legendIcon;
				}
				else
				{
					displayName = poiData.displayName;
					icon = poiData.mapIcon;
				}
				
				legendViews[legendViewIndex].Init(icon, displayName, poiState.visibility == PointOfInterestVisibility.Visible);
				legendViews[legendViewIndex].gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Inverse of MapViewController's pixel-to-world conversion. Example: with a 1000-unit map,
		/// no offset and 2000 px, xz() giving (250, -500) becomes (750, 0), then multipliers 0.75
		/// and 0, so the result is (1500, 0).
		/// </summary>
		private Vector2 CalculatePointOfInterestPosition(Vector3 worldPosition)
		{
			Vector2 poiIndicatorTransformedPosition = worldPosition.xz() + _settings.MapOffsetInUnits + _settings.MapSizeInUnits * 0.5f;
			
			float xMultiplier = poiIndicatorTransformedPosition.x / _settings.MapSizeInUnits.x;
			float yMultiplier = poiIndicatorTransformedPosition.y / _settings.MapSizeInUnits.y;
					
			float poiIndicatorFinalX = _settings.MapSizeInPx.x * xMultiplier;
			float poiIndicatorFinalY = _settings.MapSizeInPx.y * yMultiplier;

			return new Vector2(poiIndicatorFinalX, poiIndicatorFinalY);
		}

		private void RemoveWaypoint()
		{
			MapViewController.RemoveWaypoint();
			Refresh();
		}

		/// <summary>
		/// -1 means no mask has been built since Init.
		/// </summary>
		private int _lastRegionsHash = -1;
		/// <summary>
		/// Indicators created by RefreshPointsOfInterest; this popup destroys them on the next
		/// refresh.
		/// </summary>
		private List<PointOfInterestIndicator> _poiIndicators = new List<PointOfInterestIndicator>();
	}
}
