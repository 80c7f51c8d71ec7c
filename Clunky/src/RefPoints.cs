using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	/// <summary>
	/// A reference point in space. Does not have a Polygon type.
	/// </summary>
	public class RefPoint
	{
		public string id;
		/// <summary>
		/// The 2D position of this reference point. Z coordinate as stored in mapLayer.z.
		/// </summary>
		public Vector2 position;
		public Vector2 facing;
		public MapLayer mapLayer;
		public float customPlane;
		public bool hasCustomPlane;
		public string tag = "";
		
		public RefPoint(string id, MapLayer layer, Vector2 pos)
		{
			this.id = id;
			this.mapLayer = layer;
			this.position = pos;
		}

		public bool HasTag(string value)
		{
			// Return true if equal to one of the space-delimited tags.
			foreach (string oneTag in this.tag.Split(' '))
			{
				if (oneTag == value) return true;
			}
			
			return false;
		}
	}
	
	/// <summary>
	/// A reference point from which things are spawned.
	/// </summary>
	public class SpawnPoint : RefPoint
	{
		public SpawnPoint(string id, MapLayer layer, Vector2 pos) :
			base(id, layer, pos)
		{
		}
	}
	
	public class LightPoint : RefPoint
	{
		public LightEffects.LightEffectShader shaderType;
		public Color color = new Color(1,1,1,0.5f);
		public Vector2 scale = new Vector2(1,1);
		public float radius = 100;
		
		public LightPoint(string id, MapLayer layer, Vector2 pos) :
			base(id, layer, pos)
		{
		}
		
		public void Draw()
		{
			// The radius is scaled by the camera zoom, so the light keeps its size in world units.
			LightEffects.DrawSoftLightEffect(
				color,
				Camera.WorldToPixel(Vector3.FromXyAndZ(position, mapLayer.z)),
				new Vector2(Camera.Zoom*radius*scale.X, Camera.Zoom*radius*scale.Y), shaderType);
		}
	}
	
	// Points to another reference point!
	// Used in spawning.
	public class RefPointName
	{
		public string map, layer, id;
		public bool isSpawnPoint;
		
		public RefPointName(string m, string l, string i, bool isSpawn = false)
		{
			map = m;
			layer = l;
			id = i;
			isSpawnPoint = isSpawn;
		}
		
		public RefPoint Resolve()
		{
			if (Map.theMap != null)
			{
				// A null map name means whichever map is loaded. Otherwise the point resolves only
				// while that map is the current one.
				if (map == null || Map.theMap.fileLocation == map)
				{
					if (isSpawnPoint)
						return Map.GetSpawnPoint(layer, id);
					
					return Map.GetRefPoint(layer, id);
				}
			}
			
			return null;
		}
	}
}
