/*
 * Axis-aligned rectangle stored as two corners that may come in either order. Left, Top, Right,
 * Bottom, Width and Height read it as if it were ordered. FixOrder and the ExpandTo and ExpandBy
 * methods reorder the stored corners; the flip, offset, scale and centering methods move the
 * corners without reordering them. The text form is four numbers in parentheses, built from one
 * pattern shared by ToString and TryParse.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;

namespace Clunky
{
	public struct FloatRectangle
	{
		public static FloatRectangle Zero {
			get { return new FloatRectangle (Vector2.Zero, Vector2.Zero); }
		}

		public static FloatRectangle UnitSquare {
			get { return new FloatRectangle (Vector2.Zero, new Vector2(1, 1)); }
		}

		public FloatRectangle (Vector2 c0, Vector2 c1)
		{
			corner0 = c0;
			corner1 = c1;
		}

		/// <summary>
		/// Takes a corner plus a size: (10, 20, 5, 5) gives corners (10,20) and (15,25).
		/// </summary>
		public FloatRectangle (float x0, float y0, float width, float height)
		{
			corner0 = new Vector2 (x0, y0);
			corner1 = new Vector2 (x0 + width, y0 + height);
		}

		// return a simple area representation, but with the corners in a normalized, low top-left and high bottom-right order
		public float Top {
			get { return Math.Min (corner0.Y, corner1.Y); }
		}

		public float Left {
			get { return Math.Min (corner0.X, corner1.X); }
		}

		public float Bottom {
			get { return Math.Max (corner0.Y, corner1.Y); }
		}

		public float Right {
			get { return Math.Max (corner0.X, corner1.X); }
		}

		public Vector2 TopLeft {
			get { return new Vector2 (Left, Top); }
		}

		public Vector2 TopRight {
			get { return new Vector2 (Right, Top); }
		}

		public Vector2 BottomRight {
			get { return new Vector2 (Right, Bottom); }
		}

		public Vector2 BottomLeft {
			get { return new Vector2 (Left, Bottom); }
		}

		public Vector2 Center {
			get { return 0.5f * (corner0 + corner1); }
		}

		public float Width {
			get { return Math.Abs (corner1.X - corner0.X); }
		}

		public float Height {
			get { return Math.Abs (corner1.Y - corner0.Y); }
		}

		public float Area {
			get { return Width * Height; }
		}

		/// <summary>
		/// Rewrites the corners as top-left and bottom-right; corners (5,1) and (2,4) become (2,1)
		/// and (5,4).
		/// </summary>
		public void FixOrder() {
			Vector2 tl = TopLeft, br = BottomRight;
			corner0 = tl;
			corner1 = br;
		}

		/// <summary>
		/// Swapping the x values reverses the corner order while the covered area stays the same.
		/// </summary>
		public void FlipX() {
			float swap = corner0.X; corner0.X = corner1.X; corner1.X = swap;
		}

		public void FlipY() {
			float swap = corner0.Y; corner0.Y = corner1.Y; corner1.Y = swap;
		}

		/// <summary>
		/// Mirrors both x values across the vertical line x = value: with value 10, x 12 becomes 8.
		/// The corner order is left reversed.
		/// </summary>
		public void FlipXOverLine(float value) {
			corner0.X = -(corner0.X - value) + value;
			corner1.X = -(corner1.X - value) + value;
		}

		public void FlipYOverLine(float value) {
			corner0.Y = -(corner0.Y - value) + value;
			corner1.Y = -(corner1.Y - value) + value;
		}
		
		/// <summary>
		/// Converts with int casts, which truncate toward zero, so a Left of 2.7 becomes 2 and a
		/// Width of 3.9 becomes 3.
		/// </summary>
		public Microsoft.Xna.Framework.Rectangle ToXnaRectangle ()
		{
			return new Microsoft.Xna.Framework.Rectangle ((int)Left, (int)Top, (int)Width, (int)Height);
		}

		public static FloatRectangle FromXnaRectangle (Microsoft.Xna.Framework.Rectangle rect)
		{
			return new FloatRectangle (new Vector2 (rect.Left, rect.Top), new Vector2 (rect.Right, rect.Bottom));
		}

		public static FloatRectangle FromPoint (Vector2 point) {
			return new FloatRectangle (point, point);
		}

		public void Offset(Vector2 displacement) {
			corner0 += displacement;
			corner1 += displacement;
		}

		public void Offset(float x, float y) {
			corner0.X += x; corner0.Y += y;
			corner1.X += x; corner1.Y += y;
		}

		public void ExpandToContain(Vector2 point) {
			// Orders the corners first so that the min and max comparisons grow the correct sides.
			FixOrder ();
			corner0.X = Math.Min(point.X, corner0.X); corner0.Y = Math.Min(point.Y, corner0.Y);
			corner1.X = Math.Max(point.X, corner1.X); corner1.Y = Math.Max(point.Y, corner1.Y);
		}

		public void ExpandToContain(FloatRectangle rect) {
			FixOrder ();
			corner0.X = Math.Min(rect.Left, corner0.X); corner0.Y = Math.Min(rect.Top, corner0.Y);
			corner1.X = Math.Max(rect.Right, corner1.X); corner1.Y = Math.Max(rect.Bottom, corner1.Y);
		}

		/// <summary>
		/// Moves every side outward by margin; a negative margin shrinks the rectangle. With
		/// allowInvert, shrinking past zero crosses the corners: x from 0 to 4 with margin -3 ends
		/// as 3 and 1. Without it, an axis that would invert collapses to its midpoint instead:
		/// width 4 with margin -2 or less gives width 0.
		/// </summary>
		public void ExpandBy(float margin, bool allowInvert = true) {
			FixOrder ();
			if (allowInvert) {
				corner0.X -= margin; corner0.Y -= margin;
				corner1.X += margin; corner1.Y += margin;
			} else {
				if (-2 * margin >= Width)
					corner0.X = corner1.X = (corner0.X + corner1.X) * 0.5f;
				else {
					corner0.X -= margin;
					corner1.X += margin;
				}
				if (-2 * margin >= Height)
					corner0.Y = corner1.Y = (corner0.Y + corner1.Y) * 0.5f;
				else {
					corner0.Y -= margin;
					corner1.Y += margin;
				}
			}
		}

		public void ContractBy(float margin, bool allowInvert = true) {
			ExpandBy (-margin, allowInvert);
		}

		/// <summary>
		/// Intersects with rect by keeping the larger near edges and the smaller far edges; when
		/// the two do not overlap on an axis, corner0 ends past corner1 on that axis.
		/// </summary>
		public void ContractToFitInside(FloatRectangle rect) {
			Vector2 tl = new Vector2 (Math.Max (rect.Left, Left), Math.Max (rect.Top, Top));
			Vector2 br = new Vector2 (Math.Min (rect.Right, Right), Math.Min (rect.Bottom, Bottom));
			corner0 = tl;
			corner1 = br;
		}

		/// <summary>
		/// Scales each corner's distance from the center: a factor of 2 on (0,0)-(2,2) gives
		/// (-1,-1)-(3,3).
		/// </summary>
		public void ScaleFromCenter(float s) {
			Vector2 c = Center;
			corner0 = s * (corner0 - c) + c;
			corner1 = s * (corner1 - c) + c;
		}

		public void ScaleFromCenter(Vector2 s) {
			Vector2 c = Center;
			corner0.X = s.X * (corner0.X - c.X) + c.X;
			corner1.X = s.X * (corner1.X - c.X) + c.X;
			corner0.Y = s.Y * (corner0.Y - c.Y) + c.Y;
			corner1.Y = s.Y * (corner1.Y - c.Y) + c.Y;
		}

		/// <summary>
		/// Clamps the point into the rectangle using the ordered edges, whatever the corner order.
		/// </summary>
		public Vector2 GetClamped(Vector2 p) {
			p.X = Math.Max (p.X, Left);
			p.X = Math.Min (p.X, Right);
			p.Y = Math.Max (p.Y, Top);
			p.Y = Math.Min (p.Y, Bottom);
			return p;
		}

		/// <summary>
		/// Moves the rectangle so its midpoint lands on p, keeping its size and corner order.
		/// </summary>
		public void CenterAtPoint(Vector2 p) {
			float fx = (corner0.X + corner1.X) / 2;
			corner0.X += -fx + p.X;
			corner1.X += -fx + p.X;
			float fy = (corner0.Y + corner1.Y) / 2;
			corner0.Y += -fy + p.Y;
			corner1.Y += -fy + p.Y;
		}

		public void CenterAtX(float x) {
			float f = (corner0.X + corner1.X) / 2;
			corner0.X += -f + x;
			corner1.X += -f + x;
		}

		public void CenterAtY(float y) {
			float f = (corner0.Y + corner1.Y) / 2;
			corner0.Y += -f + y;
			corner1.Y += -f + y;
		}

		public static StringUtil.APatternSequence GetTextPattern()
		{
			StringUtil.APatternSequence pattern = new StringUtil.APatternSequence ();
			pattern.AddSymbol ('(');
			pattern.AddVarNumber (0.0f);
			pattern.AddSymbol (',');
			pattern.AddVarNumber (0.0f);
			pattern.AddSymbol (',');
			pattern.AddVarNumber (0.0f);
			pattern.AddSymbol (',');
			pattern.AddVarNumber (0.0f);
			pattern.AddSymbol (')');
			return pattern;
		}

		public override string ToString ()
		{
			StringUtil.APatternSequence pattern = GetTextPattern ();
			pattern.SetVarNumber (0, corner0.X);
			pattern.SetVarNumber (1, corner0.Y);
			pattern.SetVarNumber (2, corner1.X);
			pattern.SetVarNumber (3, corner1.Y);
			return pattern.GetString();
		}

		/// <summary>
		/// On failure, result is Zero and false is returned; parsed corners are stored as read,
		/// without reordering.
		/// </summary>
		public static bool TryParse (string s, out FloatRectangle result)
		{
			result = Zero;
			StringUtil.APatternSequence pattern = GetTextPattern ();
			if (pattern.TryParse (s))
			{
				result.corner0.X = pattern.GetVarFloat (0);
				result.corner0.Y = pattern.GetVarFloat (1);
				result.corner1.X = pattern.GetVarFloat (2);
				result.corner1.Y = pattern.GetVarFloat (3);
				return true;
			}

			return false;
		}

		public Vector2 corner0;
		public Vector2 corner1;
	}
}
