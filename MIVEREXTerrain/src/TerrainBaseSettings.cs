/*
 * Stores the world grid's cell size and dimensions as serialized settings, and turns a world
 * position's x and z into one row-major cell index, with the grid centred on the origin.
 */
using System;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Terrain
{
	[Serializable]
	public class TerrainSettings
	{
		[Range(0.1f, 300)]
		[SerializeField] private float worldCellSize;

		[SerializeField] private int worldGridSizeX; //number of cells in a world row
		[SerializeField] private int worldGridSizeY; //number of cells in a world column

		public float WorldCellSize => worldCellSize;
		public int WorldGridSizeX => worldGridSizeX;
		public int WorldGridSizeY => worldGridSizeY;
	}

	[CreateAssetMenu(menuName = "Modules/Terrain")]
	public class TerrainBaseSettings : BaseSettings<TerrainBaseSettings, TerrainSettings>
	{
		public static int GetWorldCellForPosition(Vector3 position)
		{
			int x = Mathf.FloorToInt(position.x / Settings.WorldCellSize);
			int y = Mathf.FloorToInt(position.z / Settings.WorldCellSize);

			// For example, with cell size 10 and a 4x4 grid, position (15, 0, -5) gives x 1, then
			// 3, and y -1, so the index is (-1+2)*4+3 = 7.
			x += Settings.WorldGridSizeX / 2;

			return (y +  Settings.WorldGridSizeY / 2) * Settings.WorldGridSizeX + x;
		}
	}
}
