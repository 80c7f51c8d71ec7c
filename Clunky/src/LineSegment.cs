/*
 * Plain pair of 2D end points with length helpers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Clunky
{
	public struct LineSegment
	{
		public Vector2 point0, point1;

		public static LineSegment Zero { get { return new LineSegment(Vector2.Zero , Vector2.Zero); } }

		public LineSegment(Vector2 a, Vector2 b)
		{
			point0 = a;
			point1 = b;
		}

		public float Length { get { return (point1 - point0).Length(); } }
		/// <summary>
		/// Skips the square root, which is enough for comparing lengths.
		/// </summary>
		public float LengthSquared { get { return (point1 - point0).LengthSquared(); } }

		private FloatRectangle BoundingRectangle { get { return new FloatRectangle(point0, point1); } }
	}
}
