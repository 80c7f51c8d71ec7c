using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	//Camera is a static class. There is no such thing as multitple cameras in a game, since there's only one view into the world at a time.
	public static class Camera
	{
		private static Vector3 worldPosition = Vector3.Zero;
		private static float zoom = 1;

		private static IntVector2 tileXAxisScreenNoZoom = new IntVector2(16, 0);
		private static IntVector2 tileYAxisScreenNoZoom = new IntVector2(0, 8);
		private static IntVector2 tileZAxisScreenNoZoom = new IntVector2(0, -16);

		private static Vector3 worldDepth = new Vector3(1, 4, 16);
		private static float minDepth = -1000;
		private static float maxDepth = 1000;


		//Compute static
		private static FloatRectangle flatTileLocalViewBounds = ComputeFlatTileLocalViewBounds();
		private static FloatRectangle cubeTileLocalViewBounds = ComputeCubeTileLocalViewBounds();

		// Private methods

		private class VisibleTileSet : IEnumerable<IntVector3>
		{
			public int tileZ;

			public VisibleTileSet(int _tileZ)
			{
				tileZ = _tileZ;
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return new VisibleTileEnumerator(this);
			}

			IEnumerator<IntVector3> IEnumerable<IntVector3>.GetEnumerator()
			{
				return new VisibleTileEnumerator(this);
			}
		};

		private class VisibleTileEnumerator : IEnumerator<IntVector3>
		{
			private VisibleTileSet owner;
			private IntRectangle tileRegion;

			private IntVector3 current = IntVector3.Zero;

			public VisibleTileEnumerator(VisibleTileSet myOwner)
			{
				owner = myOwner;
				Reset();
			}

			object System.Collections.IEnumerator.Current
			{
				get { return current; }
			}

			IntVector3 IEnumerator<IntVector3>.Current
			{
				get { return current; }
			}

			public bool MoveNext()
			{
				FloatRectangle viewportBounds = TheGraphics.ViewportBounds.ToFloatRectangle();
				viewportBounds.ExpandBy(1, true); //adding a fudge factor because we don't draw the edges of the screen
				bool locationIsOnScreen = false;

				// Tiles of the region whose bounds miss the viewport are skipped. The region is a
				// rectangle around a possibly skewed view, so its corners can fall off screen.
				while (!locationIsOnScreen)
				{
					// advance to next tile
					current.X += 1;
					if (current.X > tileRegion.Right)
					{
						current.X = tileRegion.Left;
						current.Y += 1;
						if (current.Y > tileRegion.Bottom)
							return false;
					}

					// Cube bounds include the Z axis, so a tile whose top face pokes into the view
					// still counts as visible.
					FloatRectangle tileScreenBounds = Camera.GetCubeTileScreenBounds(current);
					locationIsOnScreen = Intersect.RectangleRectangle(tileScreenBounds, viewportBounds);
				}

				return true;
			}


			public void Reset()
			{
				// The tile region is fixed here, but MoveNext reads the viewport on every call. A
				// camera move during enumeration keeps the old region and tests it against the new
				// screen.
				tileRegion = Camera.GetWorldBoundsContainingView(owner.tileZ);
				// X starts one before Left because MoveNext increments before it tests, so the
				// first tile returned is at Left.
				current = new IntVector3(tileRegion.TopLeft.X - 1, tileRegion.TopLeft.Y, owner.tileZ);
			}

			public void Dispose()
			{
				owner = null;
			}
		}


		// Public methods

		public static IEnumerable<IntVector3> GetVisibleTiles(int tileZ) { return new VisibleTileSet(tileZ); } //returns all global tiles that are onscreen, tiles are checked with the current world Depth at atcual height of tile

		//Transformation from world to view
		public static Vector3 WorldPosition
		{
			get { return worldPosition; }
			set { worldPosition = value; }
		}

		public static float Zoom
		{
			get { return zoom; }
			set { zoom = value; }
		}

		public static IntVector2 TileXAxisScreenNoZoom { get { return tileXAxisScreenNoZoom; } }
		public static IntVector2 TileYAxisScreenNoZoom { get { return tileYAxisScreenNoZoom; } }
		public static IntVector2 TileZAxisScreenNoZoom { get { return tileZAxisScreenNoZoom; } }

		public static Vector2 TileXAxisScreen { get { return tileXAxisScreenNoZoom.ToVector2() * zoom; } }
		public static Vector2 TileYAxisScreen { get { return tileYAxisScreenNoZoom.ToVector2() * zoom; } }
		public static Vector2 TileZAxisScreen { get { return tileZAxisScreenNoZoom.ToVector2() * zoom; } }

		public static FloatRectangle LocalViewBoundsToScreen(FloatRectangle localViewBounds, Vector3 localToWorld)
		{
			// Local bounds are scaled by Zoom here, then moved to the tile's pixel position.
			FloatRectangle worldViewBounds = new FloatRectangle(localViewBounds.corner0 * Zoom, localViewBounds.corner1 * Zoom);
			Vector2 localToView = WorldToPixel(localToWorld);
			worldViewBounds.Offset(localToView);
			return worldViewBounds;
		}

		//converts world positions to screen pixels. In particular, it converts (worldPosition + worldBox) into screen pixel center.
		public static Vector2 WorldOriginScreenPosition
		{ //Offset from the 0,0,0 worldspace corner to the center of the viewport. In worldspace pixels
			get
			{
				// Example: with worldPosition (1,0,0), zoom 1 and a viewport center of (400,300),
				// this is (16,0) and the world origin lands at (384,300).
				Vector2 worldOriginWorldPosition = TileXAxisScreen * worldPosition.X + TileYAxisScreen * worldPosition.Y + TileZAxisScreen * worldPosition.Z;
				Vector2 worldOriginScreenPosition = TheGraphics.ViewportBounds.Center.ToVector2() - worldOriginWorldPosition; //we set viewport center to worldPosition this way
				return worldOriginScreenPosition;
			}
		}

		public static Vector2 WorldToPixel(Vector3 worldPos)
		{
			return WorldOriginScreenPosition + (worldPos.X * TileXAxisScreen + worldPos.Y * TileYAxisScreen + worldPos.Z * TileZAxisScreen);
		}

		public static Vector3 PixelToWorld(Vector2 screenPos, float height)
		{
			// Removing the height's Z-axis shift first leaves an offset that lies only in the X/Y
			// plane, which the 2D inverse below can solve.
			Vector2 shift = screenPos - (WorldOriginScreenPosition + TileZAxisScreen * height); //(my view pixels) - (origin view pixels)
			Vector2 local;
			local = PixelOffsetToWorldXyOffset(shift);
			return new Vector3(local.X, local.Y, height);
		}

		public static Vector2 PixelOffsetToWorldXyOffset(Vector2 screenOffset) { return ViewOffsetToWorldXyOffset(screenOffset); }

		public static Vector2 ViewOffsetToWorldXyOffset(Vector2 viewOffset)
		{
			return ViewOffsetToWorldXyOffsetInternal(viewOffset, TileXAxisScreen, TileYAxisScreen);
		}

		public static Vector2 ViewOffsetNoZoomToWorldXyOffset(Vector2 viewOffset)
		{
			return ViewOffsetToWorldXyOffsetInternal(viewOffset, TileXAxisScreenNoZoom.ToVector2(), TileYAxisScreenNoZoom.ToVector2());
		}

		private static Vector2 ViewOffsetToWorldXyOffsetInternal(Vector2 viewOffset, Vector2 xVec, Vector2 yVec)
		{
			float viewLengthX = xVec.Length();
			float viewLengthY = yVec.Length();
			float viewLength = viewOffset.Length();

			// The zero-length guard prevents dividing by zero in viewDir. Zero-length axes, or
			// parallel axes (a == 0), still give NaN or infinity.
			if (viewLength == 0) { return Vector2.Zero; }

			// This inverts the X/Y part of WorldToPixel. With the default axes (16,0) and (0,8) at
			// zoom 1, an offset of (16,8) gives (1,1).
			Vector2 xDir = xVec / viewLengthX;
			Vector2 yDir = yVec / viewLengthY;
			Vector2 viewDir = viewOffset / viewLength;

			//I provide the math off this one in (math.docx)

			float a = TheMath.Vector2Cross(yDir, -xDir);
			float l1A = viewLength / a;

			float b = TheMath.Vector2Cross(xDir, viewDir);
			float l2 = TheMath.Vector2Cross(-viewDir, -yDir);

			float numX = l1A * b;
			float numY = l1A * l2;

			float y = numX / viewLengthY;
			float x = numY / viewLengthX;

			Vector2 xyOffset = new Vector2(x, y);
			return xyOffset;
		}

		//these coordinate transformations are very important and are the most confusing part of the whole engine. Use z height.
		public static IntVector3 PixelToTile(Vector2 screenPos, int tileZ)
		{
			Vector3 worldLoc = PixelToWorld(screenPos, tileZ);
			// Floor rather than truncation, so a world X of -0.5 becomes tile -1, not 0.
			return new IntVector3(TheMath.FloatToInt(worldLoc.X, FloatToIntConversion.Floor), TheMath.FloatToInt(worldLoc.Y, FloatToIntConversion.Floor), tileZ);
		}

		public static Vector2 TileToPixel(IntVector3 tileLocation)
		{
			return WorldOriginScreenPosition +
				TileXAxisScreen * tileLocation.X +
				TileYAxisScreen * tileLocation.Y +
				TileZAxisScreen * tileLocation.Z;
		}

		public static IntVector2 TileOffsetToViewNoZoom(IntVector3 tileOffset)
		{
			return TileXAxisScreenNoZoom * tileOffset.X + TileYAxisScreenNoZoom * tileOffset.Y + TileZAxisScreenNoZoom * tileOffset.Z;
		}

		public static Vector2 WorldOffsetToViewNoZoom(Vector3 tileOffset)
		{
			return TileXAxisScreenNoZoom.ToVector2() * tileOffset.X + TileYAxisScreenNoZoom.ToVector2() * tileOffset.Y + TileZAxisScreenNoZoom.ToVector2() * tileOffset.Z;
		}

		public static FloatRectangle GetFlatTileScreenBounds(IntVector3 tileLocation)
		{
			FloatRectangle screenBounds = LocalViewBoundsToScreen(flatTileLocalViewBounds, tileLocation.ToVector3());
			return screenBounds;
		}

		public static FloatRectangle GetFlatTileLocalViewBounds()
		{
			return flatTileLocalViewBounds;
		}

		public static FloatRectangle GetCubeTileScreenBounds(IntVector3 tileLocation)
		{
			FloatRectangle screenBounds = LocalViewBoundsToScreen(cubeTileLocalViewBounds, tileLocation.ToVector3());
			return screenBounds;
		}

		public static FloatRectangle GetCubeTileLocalViewBounds()
		{
			return cubeTileLocalViewBounds;
		}

		public static IntRectangle GetWorldBoundsContainingView(int worldZ)
		{
			FloatRectangle viewport = TheGraphics.ViewportBounds.ToFloatRectangle();
			// All four corners are projected because skewed axes can map the screen rectangle to a
			// rotated shape. The result is the tile rectangle containing all of them.
			IntVector3 topLeft = PixelToTile(viewport.TopLeft, worldZ);
			IntVector3 topRight = PixelToTile(viewport.TopRight, worldZ);
			IntVector3 botRight = PixelToTile(viewport.BottomRight, worldZ);
			IntVector3 botLeft = PixelToTile(viewport.BottomLeft, worldZ);

			IntRectangle worldBounds = new IntRectangle(topLeft.GetXy(), topRight.GetXy());
			worldBounds.ExpandToContain(botLeft.GetXy());
			worldBounds.ExpandToContain(botRight.GetXy());

			return worldBounds;
		}

		//this is used to correctly clip cubes which are drawn on several different z levels at the same time which only touch the view at the edges
		public static IntRectangle WorldBoundsToViewBoundsNoZoom(IntBox worldBounds)
		{
			//if the corners are stretching the view horizontally or vertically, it means the Zoom is such that this single tile (and therefore additional ones also) will extend past the edge of the screen some how...
			IntVector3 localViewCorner1 = (worldBounds.corner1 - worldBounds.corner0);
			IntVector2 xVec1 = TileXAxisScreenNoZoom * localViewCorner1.X;
			IntVector2 yVec1 = TileYAxisScreenNoZoom * localViewCorner1.Y;
			IntVector2 zVec1 = TileZAxisScreenNoZoom * localViewCorner1.Z;

			IntVector2 adjustedLocation1 = IntVector2.Zero; //this is 0,0 even though the tiles weren't at 0,0,0 because of AdjustedLocation structure
			IntVector2 adjustedLocation2 = adjustedLocation1 + xVec1;
			IntVector2 adjustedLocation3 = adjustedLocation2 + yVec1;

			IntVector2 adjustedLocation4 = adjustedLocation1 + yVec1;
			IntVector2 adjustedLocation5 = adjustedLocation1 + zVec1;
			IntVector2 adjustedLocation6 = adjustedLocation2 + zVec1;
			IntVector2 adjustedLocation7 = adjustedLocation3 + zVec1;
			IntVector2 adjustedLocation8 = adjustedLocation4 + zVec1;
			IntRectangle partialCube = new IntRectangle(adjustedLocation1, adjustedLocation2);
			partialCube.ExpandToContain(adjustedLocation3);
			partialCube.ExpandToContain(adjustedLocation4);
			partialCube.ExpandToContain(adjustedLocation5);
			partialCube.ExpandToContain(adjustedLocation6);
			partialCube.ExpandToContain(adjustedLocation7);
			partialCube.ExpandToContain(adjustedLocation8);


			return partialCube;
		}


		public static IntVector3 WorldToTile(Vector3 worldLoc)
		{
			return IntVector3.FromVector3(worldLoc, FloatToIntConversion.Floor);
		}

		public static float GetSmallestTileDepthIncrement()
		{
			// Example: the default depth weights (1,4,16) have length about 16.52, giving
			// 0.01*16.52/2000, about 8.3e-5.
			return 0.01f * worldDepth.Length() / (maxDepth - minDepth);
		}

		//will return [0, 1] if point is contained in current world bounds as defined by WorldDepth and minDepth, maxDepth
		public static float WorldToDrawDepth(Vector3 worldLoc)
		{
			// Example: (2,3,1) with weights (1,4,16) gives 2+12+16 = 30, and (30+1000)/2000 =
			// 0.515. Anything whose weighted sum is outside [-1000,1000] is clamped, so all such
			// points share depth 0 or 1.
			float depth = worldLoc.X * worldDepth.X + worldLoc.Y * worldDepth.Y + worldLoc.Z * worldDepth.Z;
			depth = (depth - minDepth) / (maxDepth - minDepth);
			depth = depth.Limit(0f, 1f);
			return depth;
		}

		private static FloatRectangle ComputeFlatTileLocalViewBounds()
		{
			Vector2 point1 = Vector2.Zero;
			Vector2 point2 = point1 + TileXAxisScreenNoZoom.ToVector2();
			Vector2 point3 = point2 + TileYAxisScreenNoZoom.ToVector2();
			Vector2 point4 = point1 + TileYAxisScreenNoZoom.ToVector2();

			FloatRectangle localViewBounds = new FloatRectangle(point1, point1);
			localViewBounds.ExpandToContain(point2);
			localViewBounds.ExpandToContain(point3);
			localViewBounds.ExpandToContain(point4);

			return localViewBounds;
		}

		private static FloatRectangle ComputeCubeTileLocalViewBounds()
		{
			Vector2 point1 = Vector2.Zero;
			Vector2 point2 = point1 + TileXAxisScreenNoZoom.ToVector2();
			Vector2 point3 = point2 + TileYAxisScreenNoZoom.ToVector2();
			Vector2 point4 = point1 + TileYAxisScreenNoZoom.ToVector2();
			Vector2 point5 = point1 + TileZAxisScreenNoZoom.ToVector2();
			Vector2 point6 = point2 + TileZAxisScreenNoZoom.ToVector2();
			Vector2 point7 = point3 + TileZAxisScreenNoZoom.ToVector2();
			Vector2 point8 = point4 + TileZAxisScreenNoZoom.ToVector2();

			FloatRectangle localViewBounds = new FloatRectangle(point1, point1);
			localViewBounds.ExpandToContain(point2);
			localViewBounds.ExpandToContain(point3);
			localViewBounds.ExpandToContain(point4);
			localViewBounds.ExpandToContain(point5);
			localViewBounds.ExpandToContain(point6);
			localViewBounds.ExpandToContain(point7);
			localViewBounds.ExpandToContain(point8);

			return localViewBounds;
		}



		public static float GetDrawDepthIncrement(Vector3 worldVec)
		{
			// This uses the same scale as WorldToDrawDepth but no offset, so a zero vector maps to
			// 0. Increments are additive across calls.
			float depth = worldVec.X * worldDepth.X + worldVec.Y * worldDepth.Y + worldVec.Z * worldDepth.Z;
			depth = depth / (maxDepth - minDepth);
			depth = depth.Limit(-1f, 1f);
			return depth;
		}

		public static void SetProjection(IntVector2 xAxis, float xAxisDepth, IntVector2 yAxis, float yAxisDepth, IntVector2 zAxis, float zAxisDepth)
		{
			tileXAxisScreenNoZoom = xAxis;
			tileYAxisScreenNoZoom = yAxis;
			tileZAxisScreenNoZoom = zAxis;
			worldDepth = new Vector3(xAxisDepth, yAxisDepth, zAxisDepth);


			// The cached bounds depend on the axes, so they must be rebuilt whenever the
			// projection changes. They are unzoomed; zoom is applied when they are used.
			flatTileLocalViewBounds = ComputeFlatTileLocalViewBounds();
			cubeTileLocalViewBounds = ComputeCubeTileLocalViewBounds();
		}

		public static Vector3 WorldDepth
		{
			get { return worldDepth; }
		}
	}
}
