/*
 * Static entry point of the map. It holds the settings, the optional active waypoint and the
 * tracked target transform. Init must run first: it finds the popup and compass in the scene,
 * registers the popup as the World equipment panel and the Map action as the way to open it, and
 * computes the map's world-space corners. SetTarget is required before Update or
 * GetTargetPosition. Update is meant to be called each frame: it aims the compass and removes the
 * waypoint once the target is close enough.
 */
using ALVETRO;
using MIVEREX.Equipment;
using UnityEngine;

namespace MIVEREX.Map
{
	/// <summary>
	/// PositionWS is the waypoint's world position with Y set to 0, and PositionPX is the map pixel
	/// position the popup draws it at.
	/// </summary>
	public struct MapWaypoint
	{
		public Vector3 PositionWS;
		public Vector3 PositionPX;
	}
	
	public struct ExternalDependencies
	{
		public System.Func<Vector3> getInteriorMapPositionInWorldUnits;
	}

	public static class MapViewController
	{
		public static MapWaypoint? ActiveWaypoint => _activeWaypoint;
		public static ALVETRO.Event OnWaypointReached = new(false);
		public static MapSettings Settings => _settings;

		public static void Init(MapSettings settings)
		{
			_settings = settings;
			
			_mapPopup = Object.FindAnyObjectByType<MapPopup>();
			_mapPopup.Init(settings.LegendData);
			
			_compass = Object.FindAnyObjectByType<MapCompassView>();
			
            EquipmentViewController.RegisterPanelHandler(EquipmentPanel.World, new EquipmentViewController.EquipmentPanelHandler
            {
                CheckNotifications = ()=>
                {
                    // The map panel never reports notifications.
                    return false;
                },

                HandleInput = _mapPopup.HandleInput,

                OnOpen = _mapPopup.Refresh
            });
            
			Input.RegisterRegionHandler(Input.InputRegion.World, new InputRegionHandler
			{
				HandleInput = HandleInput
			});

			// Percent (0,0) gives -size/2 - offset, and (1,1) gives size/2 - offset. For example,
			// a 1000x800 map with offset (100,0) gives corners (-600,0,-400) and (400,0,400).
			_bottomLeftMapCornerWS = GetPositionInUnitsFromPercentOffsets(0, 0);
			_topRightMapCornerWS = GetPositionInUnitsFromPercentOffsets(1, 1);
		}

		public static void Deinit()
		{
			_activeWaypoint = null;
			OnWaypointReached.Clear();
		}

		public static void Update()
		{
			if (_activeWaypoint is {} waypoint)
			{
				// x0z removes height, so both the direction and the reach distance ignore vertical
				// separation.
				Vector3 toWaypoint = waypoint.PositionWS.x0z() - _target.position.x0z();
				Vector3 toWaypointNormalized = toWaypoint.normalized;
				Vector2 toWaypointNormalized2D = new Vector2(toWaypointNormalized.x, toWaypointNormalized.z);
				// The compass shows only while the target is strictly inside the map corners.
				if (_target.position.x > _bottomLeftMapCornerWS.x && _target.position.x < _topRightMapCornerWS.x && _target.position.z > _bottomLeftMapCornerWS.z && _target.position.z < _topRightMapCornerWS.z)
				{
					Quaternion rotation = Quaternion.FromToRotation(Vector2.up, toWaypointNormalized2D);
					_compass.SetVisible(true);
					_compass.Refresh(rotation);
				}
				else
				{
					_compass.SetVisible(false);
				}

				// The event fires, then the waypoint is cleared, so reaching a waypoint fires only
				// once.
				if (toWaypoint.magnitude < _settings.DistanceToReachWaypoint)
				{
					OnWaypointReached.Invoke();
					RemoveWaypoint();
				}
			}
			else
			{
				_compass.SetVisible(false);
			}
		}

		public static void SetTarget(Transform target)
		{
			_target = target;
		}

		public static void SetExternalFunctions(ExternalDependencies externalDeps)
		{
			_externalFunctions = externalDeps;
		}

		public static void SetWaypointFromMapCoords(Vector3 mapCoords)
		{
			// Map pixels become fractions of the map size. Example: on a 2000 px, 1000-unit map
			// with no offset, pixel (1500, 500) gives 0.75 and 0.25, so the world position is
			// (250, 0, -250).
			float xMultiplier = mapCoords.x / _settings.MapSizeInPx.x;
			float yMultiplier = mapCoords.y / _settings.MapSizeInPx.y;
			Vector3 waypointPosWs = GetPositionInUnitsFromPercentOffsets(xMultiplier, yMultiplier);
			
			_activeWaypoint = new MapWaypoint
			{
				PositionWS = waypointPosWs,
				PositionPX = mapCoords
			};
		}

		public static Vector3 GetTargetPosition()
		{
			// Inside the map rectangle the target's own position is used. Outside it, the delegate
			// set through SetExternalFunctions must supply the position.
			if (_target.position.x > _bottomLeftMapCornerWS.x && _target.position.x < _topRightMapCornerWS.x && _target.position.z > _bottomLeftMapCornerWS.z && _target.position.z < _topRightMapCornerWS.z)
			{
				return _target.position;
			}
			else
			{
				return _externalFunctions.getInteriorMapPositionInWorldUnits.Invoke();
			}
		} 

		public static void RemoveWaypoint()
		{
			_activeWaypoint = null;
		}

		private static void HandleInput(ControlSchemeMain.DefaultActions actions)
		{
			if (actions.Map.WasPressedThisFrame())
			{
				OpenMapPopup();
			}
		}

		private static void OpenMapPopup()
		{
			EquipmentViewController.OpenPopup(EquipmentViewSource.MenuButton, EquipmentViewController.EquipmentPanels, EquipmentPanel.World);
		}

		/// <summary>
		/// percentY maps to world Z. The half-size shift puts the map centre at the world origin
		/// before the offset is subtracted.
		/// </summary>
		private static Vector3 GetPositionInUnitsFromPercentOffsets(float percentX, float percentY)
		{
			Vector3 fromMapSizePosition = new Vector3(_settings.MapSizeInUnits.x * percentX, 0f, _settings.MapSizeInUnits.y * percentY);
			Vector3 fromPivotToZeroPosition = fromMapSizePosition - new Vector3(_settings.MapSizeInUnits.x / 2f, 0f, _settings.MapSizeInUnits.y / 2f);
			return fromPivotToZeroPosition - new Vector3(_settings.MapOffsetInUnits.x, 0f, _settings.MapOffsetInUnits.y);
		}

		private static MapPopup _mapPopup;
		private static MapCompassView _compass;
		
		private static MapSettings _settings;
		private static MapWaypoint? _activeWaypoint;
		private static Transform _target;

		private static Vector3 _bottomLeftMapCornerWS;
		private static Vector3 _topRightMapCornerWS;
		
		private static ExternalDependencies _externalFunctions;
	}
}
