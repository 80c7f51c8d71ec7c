/*
 * Geometry and drawing helpers for a pointy-top hex grid laid over the tile grid. Each hex spans a
 * 10 by 12 tile box, rows step 9 tiles apart and overlap by 3, and odd rows are shifted half a
 * hex. SnapToHexCenter turns any tile position into a hex center, and the direction helpers map
 * angles or offsets to one of six neighbor increments. IsWithinSteps and GetDistanceInIncrements
 * walk from center to center with those increments. The drawing methods project a hex's tile box
 * through Camera and draw either a hex sprite or a six-vertex outline built by GetGon.
 */
using System;
using Clunky;

namespace TheGame
{
	public static class Hexy
	{
		public static readonly float hexHeight = 1f;
		/// <summary>
		/// 12 tiles tall; the width below is fixed at 10 tiles, so hexWidth in the same units is
		/// 10/12 of hexHeight.
		/// </summary>
		public static readonly int hexHeightTiles = (int)(Hexy.hexHeight * 12f);
		public static readonly float hexWidth = Hexy.hexHeight * 10f / 12f;
		public static readonly int hexWidthTiles = 10;
		public static readonly float hexOverlapHeight = 0.25f;
		/// <summary>
		/// Worked values: the overlap is (int)(12 * 0.25) = 3 tiles and the row step is (int)(12 *
		/// 0.75) = 9 tiles, so 9 + 3 = 12 and each row's hexes reach 3 tiles into the next row.
		/// </summary>
		public static readonly int hexOverlapHeightTiles = (int)(Hexy.hexHeightTiles * Hexy.hexOverlapHeight);
		public static readonly float hexRowHeight = 0.75f;
		public static readonly int hexRowHeightTiles = (int)(Hexy.hexHeightTiles * Hexy.hexRowHeight);

		/// <summary>
		/// Expects corners in the order WorldBoundsToScreen produces them: top-left, top-right,
		/// bottom-right, bottom-left. Each vertex is found by interpolating along an edge rather
		/// than by fixed offsets, so the hexagon stays inscribed even when the projected quad is
		/// skewed.
		/// </summary>
		public static PolygonFace GetGon(Vector2[] boundingQuad, Color color, float depth)
		{
			Vector2 a = boundingQuad[1] - boundingQuad[0];
			Vector2 b = boundingQuad[2] - boundingQuad[1];
			Vector2 c = boundingQuad[3] - boundingQuad[2];
			// d runs from the bottom-left corner back up to the top-left, which is why lowerLeft
			// takes 0.25 of it and upperLeft 0.75, mirroring b on the right side, which runs
			// downward.
			Vector2 d = boundingQuad[0] - boundingQuad[3];
			Vector2 top = boundingQuad[0] + a / 2f;
			Vector2 upperRight = boundingQuad[1] + b * hexOverlapHeight;
			Vector2 lowerRight = boundingQuad[1] + b * hexRowHeight;
			Vector2 bottom = boundingQuad[2] + c / 2f;
			Vector2 lowerLeft = boundingQuad[3] + d * hexOverlapHeight;
			Vector2 upperLeft = boundingQuad[3] + d * hexRowHeight;
			PolygonFace gon = new PolygonFace();
			gon.vertices.Add(top);
			gon.vertices.Add(upperRight);
			gon.vertices.Add(lowerRight);
			gon.vertices.Add(bottom);
			gon.vertices.Add(lowerLeft);
			gon.vertices.Add(upperLeft);
			gon.depth = depth;
			gon.color = color;
			return gon;
		}

		public static void DrawOutline(Vector2[] boundingQuad, Color color, float outlineWidth, float depth)
		{
			PolygonFace gon = Hexy.GetGon(boundingQuad, color, depth);
			World.theCanvas.AddOutline(gon, outlineWidth);
		}

		/// <summary>
		/// Projects the four corners of the 10 by 12 tile box whose top-left is at tile, in
		/// GetGon's order, and writes the draw depth of the box's center into depth; Z passes
		/// through unchanged.
		/// </summary>
		public static Vector2[] WorldBoundsToScreen(Vector3 tile, ref float depth)
		{
			Vector2[] corners = new Vector2[4];
			corners[0] = Camera.WorldToPixel(tile);
			corners[1] = Camera.WorldToPixel(tile + new Vector3(Hexy.hexWidthTiles, 0f, 0f));
			corners[2] = Camera.WorldToPixel(tile + new Vector3(Hexy.hexWidthTiles, Hexy.hexHeightTiles, 0f));
			corners[3] = Camera.WorldToPixel(tile + new Vector3(0f, Hexy.hexHeightTiles, 0f));
			depth = Camera.WorldToDrawDepth(tile + new Vector3(Hexy.hexWidthTiles * 0.5f, Hexy.hexHeightTiles * 0.5f, 0f));
			return corners;
		}

		/// <summary>
		/// Moves the top-left corner to the center by integer halves, 5 and 6 tiles, before
		/// delegating.
		/// </summary>
		public static void DrawInWorld(Vector3 tileTopLeft, Color color, float scale = 1f)
		{
			tileTopLeft.X += Hexy.hexWidthTiles / 2;
			tileTopLeft.Y += Hexy.hexHeightTiles / 2;
			Hexy.DrawInWorldFromCenter(tileTopLeft, color, scale);
		}

		/// <summary>
		/// Depth is taken at the hex's top-left corner while the sprite is centered on tileCenter.
		/// The half-size scales the texture bounds' far corner by 0.375 times scale and camera
		/// zoom: with scale 1 and zoom 2, a 64-pixel-wide texture gets a half-width of 48 and is
		/// drawn 96 pixels wide.
		/// </summary>
		public static void DrawInWorldFromCenter(Vector3 tileCenter, Color color, float scale = 1f)
		{
			float depth = Camera.WorldToDrawDepth(tileCenter + new Vector3(-Hexy.hexWidthTiles / 2, -Hexy.hexHeightTiles / 2, 0f));
			Vector2 screenCenter = Camera.WorldToPixel(tileCenter);
			FloatRectangle bounds = FightyDraw.hexOutlineImage.texture.Bounds;
			Vector2 halfSize = bounds.corner1 * (scale * 0.75f * 0.5f * Camera.Zoom);
			World.spriteBatch.DrawTexture2D(FightyDraw.hexOutlineImage.texture, new FloatRectangle(screenCenter - halfSize, screenCenter + halfSize), bounds, color, depth);
		}

		/// <summary>
		/// Same sizing and depth as DrawInWorldFromCenter, but drawn through the GUI sprite batch.
		/// </summary>
		public static void DrawToGUIFromCenter(Vector3 tileCenter, Color color, float scale = 1f)
		{
			float depth = Camera.WorldToDrawDepth(tileCenter + new Vector3(-Hexy.hexWidthTiles / 2, -Hexy.hexHeightTiles / 2, 0f));
			Vector2 screenCenter = Camera.WorldToPixel(tileCenter);
			FloatRectangle bounds = FightyDraw.hexOutlineImage.texture.Bounds;
			Vector2 halfSize = bounds.corner1 * (scale * 0.75f * 0.5f * Camera.Zoom);
			GUI.theSpriteBatch.DrawTexture2D(FightyDraw.hexOutlineImage.texture, new FloatRectangle(screenCenter - halfSize, screenCenter + halfSize), bounds, color, depth);
		}

		/// <summary>
		/// Same again, drawn into the HUD sprite batch.
		/// </summary>
		public static void DrawToHUDFromCenter(Vector3 tileCenter, Color color, float scale = 1f)
		{
			float depth = Camera.WorldToDrawDepth(tileCenter + new Vector3(-Hexy.hexWidthTiles / 2, -Hexy.hexHeightTiles / 2, 0f));
			Vector2 screenCenter = Camera.WorldToPixel(tileCenter);
			FloatRectangle bounds = FightyDraw.hexOutlineImage.texture.Bounds;
			Vector2 halfSize = bounds.corner1 * (scale * 0.75f * 0.5f * Camera.Zoom);
			FightyDraw.hudSpriteBatch.DrawTexture2D(FightyDraw.hexOutlineImage.texture, new FloatRectangle(screenCenter - halfSize, screenCenter + halfSize), bounds, color, depth);
		}

		public static void DrawOutlineInWorld(Vector3 tile, Color color, float outlineWidth, float depthOffset)
		{
			float depth = 0f;
			Vector2[] boundingQuad = Hexy.WorldBoundsToScreen(tile, ref depth);
			// depthOffset shifts the outline's sort depth relative to the depth of the box's
			// center.
			Hexy.DrawOutline(boundingQuad, color, outlineWidth, depth + depthOffset);
		}

		/// <summary>
		/// Scales the projected quad about the average of its four corners before building the
		/// hexagon; with scale 0.5, each corner moves halfway to that point, giving a half-size
		/// outline on the same center.
		/// </summary>
		public static void DrawScaledOutlineInWorld(Vector3 tile, Color color, float outlineWidth, float depthOffset, float scale)
		{
			float depth = 0f;
			Vector2[] boundingQuad = Hexy.WorldBoundsToScreen(tile, ref depth);
			Vector2 center = Vector2.Zero;
			foreach (Vector2 corner in boundingQuad)
			{
				center += corner;
			}

			center *= 0.25f;
			int k;
			for (k = 0; k < 4; k++)
			{
				boundingQuad[k] = (boundingQuad[k] - center) * scale + center;
			}

			Hexy.DrawOutline(boundingQuad, color, outlineWidth, depth + depthOffset);
		}

		/// <summary>
		/// Covers 8 hex columns and 8 rows from the tile origin, with both corners snapped to hex
		/// centers. Traced through SnapToHexCenter, (0,0) snaps to (0,-3) and (80,72) to (80,69),
		/// because in both cases the up-left neighbor is nearer than the row's own center.
		/// </summary>
		public static IntRectangle GetHexMapWorldBounds()
		{
			return new IntRectangle(Hexy.SnapToHexCenter(new IntVector2(0, 0)), Hexy.SnapToHexCenter(new IntVector2(8 * Hexy.hexWidthTiles, 8 * Hexy.hexRowHeightTiles)));
		}

		/// <summary>
		/// Converts the snapped corners to column and row indices. The minimum row is floored, so Y
		/// = -3 gives row -1 rather than 0. With the corners above, this yields columns 0 to 8 and
		/// rows -1 to 7, so a width and height of 8 each.
		/// </summary>
		public static IntRectangle GetHexMapBounds()
		{
			IntRectangle hexMapWorldBounds = Hexy.GetHexMapWorldBounds();
			int minColumn = hexMapWorldBounds.corner0.X / Hexy.hexWidthTiles;
			int minRow = TheMath.FloatToInt((float)hexMapWorldBounds.corner0.Y / (float)Hexy.hexRowHeightTiles, FloatToIntConversion.Floor);
			int maxColumn = hexMapWorldBounds.corner1.X / Hexy.hexWidthTiles;
			int maxRow = hexMapWorldBounds.corner1.Y / Hexy.hexRowHeightTiles;
			return new IntRectangle(minColumn, minRow, Math.Max(0, maxColumn - minColumn), Math.Max(0, maxRow - minRow));
		}

		/// <summary>
		/// Walks the map row by row, starting each row at the first column's center, moved half a
		/// hex left on odd rows, and stepping one hex width per cell. A half-transparent black hex
		/// sprite is drawn only where DetectEnvironment returns false for the cell center.
		/// </summary>
		public static void DrawGrid()
		{
			IntRectangle hexMapBounds = Hexy.GetHexMapBounds();
			Color color = new Color(0f, 0f, 0f, 0.5f);
			IntVector3 halfHex = new IntVector3(Hexy.hexWidthTiles / 2, Hexy.hexHeightTiles / 2, 0);
			IntVector3 firstCenter = new IntVector3(hexMapBounds.corner0.X * Hexy.hexWidthTiles, hexMapBounds.corner0.Y * Hexy.hexRowHeightTiles, 0) + halfHex;
			for (int i = 0; i < hexMapBounds.Height; i++)
			{
				int row = hexMapBounds.corner0.Y + i;
				// C# remainder keeps the sign, so row -1 gives -1; comparing with zero rather than
				// one keeps negative odd rows odd.
				bool isOddRow = row % 2 != 0;
				IntVector3 cellCenter = firstCenter + new IntVector3(isOddRow ? (-Hexy.hexWidthTiles / 2) : 0, i * Hexy.hexRowHeightTiles, 0);
				int width = hexMapBounds.Width;
				for (int j = 0; j < width; j++)
				{
					if (!Fighty.theField.DetectEnvironment(cellCenter.GetXy()))
					{
						Hexy.DrawInWorldFromCenter(cellCenter.ToVector3(), color, 1f);
					}

					cellCenter.X += Hexy.hexWidthTiles;
				}
			}
		}

		/// <summary>
		/// Finds the row band and column of the row's own hex. It then compares that center with
		/// the two centers of the previous row that reach into this band, up-left and up-right, and
		/// returns the nearest. A tie with the row's own center never returns it, and when up-left
		/// and up-right tie as nearest, up-right wins.
		/// </summary>
		public static IntVector2 SnapToHexCenter(IntVector2 pos)
		{
			int row = pos.Y / Hexy.hexRowHeightTiles;
			// Integer division truncates toward zero, so negative Y is moved down a row: Y = -3
			// gives -3 / 9 = 0, which is lowered to row -1.
			if (pos.Y < 0)
			{
				row--;
			}

			bool isOddRow = row % 2 != 0;
			int rowOffsetX = isOddRow ? (Hexy.hexWidthTiles / 2) : 0;
			int column = (pos.X - rowOffsetX) / Hexy.hexWidthTiles;
			// The same adjustment for X left of the row offset puts such positions in column -1.
			if (pos.X < rowOffsetX)
			{
				column--;
			}

			IntVector2 center = new IntVector2(column * Hexy.hexWidthTiles + rowOffsetX + Hexy.hexWidthTiles / 2, row * Hexy.hexRowHeightTiles + Hexy.hexHeightTiles / 2);
			// Centers of the previous row sit 9 tiles up and half a hex to either side.
			IntVector2 a = new IntVector2(center.X - Hexy.hexWidthTiles / 2, center.Y - Hexy.hexRowHeightTiles);
			IntVector2 b = new IntVector2(center.X + Hexy.hexWidthTiles / 2, center.Y - Hexy.hexRowHeightTiles);
			// Squared distances give the same ordering without a square root.
			float centerDistSq = IntVector2.LengthSquared(center - pos);
			float aDistSq = IntVector2.LengthSquared(a - pos);
			float bDistSq = IntVector2.LengthSquared(b - pos);
			if (centerDistSq < aDistSq)
			{
				if (centerDistSq < bDistSq)
				{
					return center;
				}

				return b;
			}
			else
			{
				if (aDistSq < bDistSq)
				{
					return a;
				}

				return b;
			}
		}

		public static IntVector3 SnapToHexCenter(IntVector3 pos)
		{
			return IntVector3.FromXyAndZ(Hexy.SnapToHexCenter(pos.GetXy()), pos.Z);
		}

		/// <summary>
		/// Rounds an angle to the nearest sixth of a turn: 0.95492965 is 6 / (2π), and adding 0.5
		/// before flooring rounds. For example, 1.0 radian gives 0.955 + 0.5 = 1.455, so sixth 1.
		/// Negative results are lifted by 6, so Atan2 angles end in 0 to 5; -π gives -2.5, floored
		/// to -3, then 3.
		/// </summary>
		public static int GetSixthFromRadians(float rads)
		{
			float sixths = rads * 0.95492965f;
			int sixth = TheMath.FloatToInt(sixths + 0.5f, FloatToIntConversion.Floor);
			if (sixth < 0)
			{
				sixth += 6;
			}

			return sixth;
		}

		public static int GetSixthFromVector2(Vector2 vec)
		{
			return Hexy.GetSixthFromRadians((float)Math.Atan2(vec.Y, vec.X));
		}

		public static int GetSixthFromIntVector2(IntVector2 vec)
		{
			return Hexy.GetSixthFromRadians((float)Math.Atan2(vec.Y, vec.X));
		}

		/// <summary>
		/// Wraps any integer, negatives included, into 0 to 5, so the default branch is never
		/// reached. Sixths count from +X toward +Y: 0 is one hex along +X, 1 and 2 are the next-row
		/// neighbors at +5 and -5 tiles, 3 is -X, and 4 and 5 are the previous-row neighbors.
		/// </summary>
		public static IntVector2 GetIncrementFromSixth(int sixth)
		{
			int wrappedSixth = sixth % 6;
			if (wrappedSixth < 0)
			{
				wrappedSixth += 6;
			}

			switch (wrappedSixth)
			{
				case 0:
					return new IntVector2(Hexy.hexWidthTiles, 0);
				case 1:
					return new IntVector2(Hexy.hexWidthTiles / 2, Hexy.hexRowHeightTiles);
				case 2:
					return new IntVector2(-Hexy.hexWidthTiles / 2, Hexy.hexRowHeightTiles);
				case 3:
					return new IntVector2(-Hexy.hexWidthTiles, 0);
				case 4:
					return new IntVector2(-Hexy.hexWidthTiles / 2, -Hexy.hexRowHeightTiles);
				case 5:
					return new IntVector2(Hexy.hexWidthTiles / 2, -Hexy.hexRowHeightTiles);
				default:
					return IntVector2.Zero;
			}
		}

		public static IntVector2 GetIncrementFromRadians(float rads)
		{
			return Hexy.GetIncrementFromSixth(Hexy.GetSixthFromRadians(rads));
		}

		public static IntVector2 GetIncrementFromDirection(Vector2 dir)
		{
			return Hexy.GetIncrementFromSixth(Hexy.GetSixthFromVector2(dir));
		}

		/// <summary>
		/// A zero offset is returned as is; otherwise Atan2(0, 0) would give angle 0 and turn it
		/// into a full step along +X.
		/// </summary>
		public static IntVector2 SnapIncrement(IntVector2 inc)
		{
			if (inc == IntVector2.Zero)
			{
				return inc;
			}

			return Hexy.GetIncrementFromSixth(Hexy.GetSixthFromIntVector2(inc));
		}

		/// <summary>
		/// Negative sixths rotate the other way, since GetIncrementFromSixth wraps them; for
		/// example, (10, 0) rotated by 2 becomes (-5, 9).
		/// </summary>
		public static IntVector2 RotateIncrementBySixths(IntVector2 inc, int sixths)
		{
			return Hexy.GetIncrementFromSixth(Hexy.GetSixthFromVector2(inc.ToVector2()) + sixths);
		}

		/// <summary>
		/// Snaps both points, then walks from b toward a one neighbor step at a time, picking each
		/// step by the direction of the remaining offset. The check runs before each step, maxSteps
		/// + 1 times in all, so maxSteps steps are allowed and maxSteps 0 is true only for the same
		/// hex.
		/// </summary>
		public static bool IsWithinSteps(IntVector2 a, IntVector2 b, int maxSteps)
		{
			IntVector2 target = Hexy.SnapToHexCenter(a);
			IntVector2 current = Hexy.SnapToHexCenter(b);
			for (int i = 0; i <= maxSteps; i++)
			{
				if (target == current)
				{
					return true;
				}

				current += Hexy.SnapIncrement(target - current);
			}

			return false;
		}

		/// <summary>
		/// Counts the steps of the same walk as IsWithinSteps, capped at 100, so a result of 100
		/// may mean the walk stopped at the cap.
		/// </summary>
		public static int GetDistanceInIncrements(IntVector2 a, IntVector2 b)
		{
			IntVector2 target = Hexy.SnapToHexCenter(a);
			IntVector2 current = Hexy.SnapToHexCenter(b);
			int steps = 0;
			while (current != target && steps < 100)
			{
				current += Hexy.SnapIncrement(target - current);
				steps++;
			}

			return steps;
		}

		/// <summary>
		/// Floors X by the hex width and Y by the row step, so negative positions round down, then
		/// makes the result relative to the map's top-left index: with corner (0,-1), position
		/// (5,-3) gives (0,-1) - (0,-1) = (0,0).
		/// </summary>
		public static IntVector2 GetHexMapCoords(IntVector2 pos, IntRectangle hexBounds)
		{
			IntVector2 coords = new IntVector2(TheMath.FloatToInt((float)pos.X / (float)Hexy.hexWidthTiles, FloatToIntConversion.Floor), TheMath.FloatToInt((float)pos.Y / (float)Hexy.hexRowHeightTiles, FloatToIntConversion.Floor));
			coords -= hexBounds.corner0;
			return coords;
		}

		/// <summary>
		/// Multiplies back to tiles and puts Y at the hex's vertical center, 6 tiles into its row.
		/// Even row indices get the half-width shift: (1,2) gives (15,24), while (1,1) gives
		/// (10,15).
		/// </summary>
		public static IntVector2 HexMapCoordsToHexCenter(IntVector2 arrayCoords)
		{
			IntVector2 result = arrayCoords;
			result.X *= Hexy.hexWidthTiles;
			result.Y = result.Y * Hexy.hexRowHeightTiles + Hexy.hexHeightTiles / 2;
			if (arrayCoords.Y % 2 == 0)
			{
				result.X += Hexy.hexWidthTiles / 2;
			}

			return result;
		}

		/// <summary>
		/// Positions are adjacent exactly when their offset is already one of the six increments;
		/// equal positions also pass, since a zero offset snaps to zero.
		/// </summary>
		public static bool IsAdjacent(IntVector2 posA, IntVector2 posB)
		{
			IntVector2 offset = posA - posB;
			return offset == Hexy.SnapIncrement(offset);
		}
	}
}
