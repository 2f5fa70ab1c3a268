/*
 * Holds the serialized map configuration: legend entries, map size in pixels and in world units,
 * world offset, waypoint reach distance and icon, the mouse click margin and gamepad crosshair
 * speed. Each value is exposed through a read-only property. MapBaseSettings wraps MapSettings as
 * an asset created from the editor menu.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Map
{
	[Serializable]
	public class MapLegendElementData
	{
		public Sprite Icon => icon;
		public string Text => name;

		[SerializeField]
		private string name;
		[SerializeField]
		private Sprite icon;
	}

	[Serializable]
	public class MapSettings
	{
		[field: SerializeField]
		public Material combineBlitMaterial { get; private set; }
		/// <summary>
		/// MapSizeInPx and MapSizeInUnits set the scale between map pixels and world X/Z, and both
		/// are used as divisors when converting, so neither may have a zero component.
		/// </summary>
		public Vector2 MapSizeInPx => mapSizeInPx;
		public Vector2 MapSizeInUnits => mapSizeInUnits;
		/// <summary>
		/// World positions have this offset added before conversion to pixels, and subtracted when
		/// converting back.
		/// </summary>
		public Vector2 MapOffsetInUnits => mapOffsetInUnits;
		public float DistanceToReachWaypoint => distanceToReachWaypoint;
		public Sprite WaypointIcon => waypointIcon;
		/// <summary>
		/// Distance in map pixels outside the map bounds where a mouse click is still accepted and
		/// clamped onto the edge.
		/// </summary>
		public Vector2 MapOutsideIteractiveMargin => mapOutsideIteractiveMargin;
		public float GamepadCrossHairMovementSpeed => gamepadCrossHairMovementSpeed;
		public IReadOnlyList<MapLegendElementData> LegendData => legendData;

		[SerializeField]
		private Vector2 mapOutsideIteractiveMargin;
		[SerializeField]
		private Vector2 mapSizeInPx;
		[SerializeField]
		private Vector2 mapSizeInUnits;
		[SerializeField]
		private Vector2 mapOffsetInUnits;
		[SerializeField]
		private float distanceToReachWaypoint;
		[SerializeField]
		private Sprite waypointIcon;
		[SerializeField]
		private float gamepadCrossHairMovementSpeed;
		[SerializeField]
		private MapLegendElementData[] legendData;
	}

	[CreateAssetMenu(menuName = "Modules/Map/Settings")]
	public class MapBaseSettings : BaseSettings<MapBaseSettings, MapSettings>
	{
	}
}
