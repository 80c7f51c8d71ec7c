/*
 * Represents an axis-aligned integer box as two corners in any order. Min, Max, spans and centers
 * are computed per axis from both corners, so reading them works whether or not the corners are
 * sorted. FixOrder sorts the corners in place, and ExpandToContain and ExpandBy call it first, so
 * those methods reorder the corners too. The box converts to and from rectangles, float boxes and
 * a "((x,y,z),(x,y,z))" text form built from one shared pattern.
 */
using System;
using System.Linq;
using System.Text;

namespace Clunky {
	public struct IntBox {
		public IntVector3 corner0;
		public IntVector3 corner1;

		public static IntBox Zero {
			get {
				return new IntBox(IntVector3.Zero, IntVector3.Zero);
			}
		}
		public static IntBox UnitCube {
			get {
				return new IntBox(IntVector3.Zero, new IntVector3(1,1,1));
			}
		}
		public IntBox(IntVector3 c0, IntVector3 c1) {
			corner0 = c0;
			corner1 = c1;
		}
		public int MinX {
			get {
				return Math.Min(corner0.X, corner1.X);
			}
		}
		public int MinY {
			get {
				return Math.Min(corner0.Y, corner1.Y);
			}
		}
		public int MinZ {
			get {
				return Math.Min(corner0.Z, corner1.Z);
			}
		}
		public IntVector3 Min {
			get {
				return new IntVector3(MinX, MinY, MinZ);
			}
		}
		public IntVector3 Max {
			get {
				return new IntVector3(MaxX, MaxY, MaxZ);
			}
		}
		public int MaxX {
			get {
				return Math.Max(corner0.X, corner1.X);
			}
		}
		public int MaxY {
			get {
				return Math.Max(corner0.Y, corner1.Y);
			}
		}
		public int MaxZ {
			get {
				return Math.Max(corner0.Z, corner1.Z);
			}
		}
		/// <summary>
		/// Spans are corner differences, so a box made by FromPoint has span 0 on every axis.
		/// </summary>
		public int SpanX {
			get {
				return Math.Abs(corner1.X - corner0.X);
			}
		}
		public int SpanY {
			get {
				return Math.Abs(corner1.Y - corner0.Y);
			}
		}
		public int SpanZ {
			get {
				return Math.Abs(corner1.Z - corner0.Z);
			}
		}
		/// <summary>
		/// The corner sum is halved with the Floor mode. Corners 0 and 3 on an axis have a midpoint
		/// of 1.5, which CenterFloatVector keeps exactly.
		/// </summary>
		public IntVector3 Center {
			get {
				IntVector3 c = corner0 + corner1;
				c.Scale(0.5f, FloatToIntConversion.Floor);
				return c;
			}
		}
		public Vector3 CenterFloatVector {
			get {
				return (corner0.ToVector3() + corner1.ToVector3()) * 0.5f;
			}
		}
		public void Offset(IntVector3 displacement) {
			corner0 += displacement;
			corner1 += displacement;
		}
		public void FixOrder() {//Go from corner0, corner1 to Min, Max.
			IntVector3 min = Min;
			IntVector3 max = Max;
			corner0 = min;
			corner1 = max;
		}
		/// <summary>
		/// Swapping one axis keeps the same region and the same Min and Max, but changes which
		/// corner holds which end.
		/// </summary>
		public void FlipX() {
			int x = corner0.X;
			corner0.X = corner1.X;
			corner1.X = x;
		}
		public void FlipY() {
			int y = corner0.Y;
			corner0.Y = corner1.Y;
			corner1.Y = y;
		}
		public void FlipZ() {
			int z = corner0.Z;
			corner0.Z = corner1.Z;
			corner1.Z = z;
		}

		public static IntBox FromPoint(IntVector3 point) {
			return new IntBox(point, point);
		}
		/// <summary>
		/// Uses the rectangle's X and Y as the box's X and Y, and sets Z from z0 and z1.
		/// </summary>
		public static IntBox FromXz(IntRectangle rect, int z0, int z1) {
			IntBox z = IntBox.Zero;
			z.corner0.X = rect.corner0.X;
			z.corner0.Y = rect.corner0.Y;
			z.corner0.Z = z0;
			z.corner1.X = rect.corner1.X;
			z.corner1.Y = rect.corner1.Y;
			z.corner1.Z = z1;
			return z;
		}
		/// <summary>
		/// Drops Z and copies X and Y corner for corner, without sorting.
		/// </summary>
		public IntRectangle ToXY() {
			IntRectangle z = IntRectangle.Zero;
			z.corner0.X = corner0.X;
			z.corner0.Y = corner0.Y;
			z.corner1.X = corner1.X;
			z.corner1.Y = corner1.Y;
			return z;
		}
		public void ExpandToContain(IntVector3 point) {
			FixOrder();
			this.corner0.X = Math.Min(point.X, this.corner0.X);
			this.corner0.Y = Math.Min(point.Y, this.corner0.Y);
			this.corner0.Z = Math.Min(point.Z, this.corner0.Z);
			this.corner1.X = Math.Max(point.X, this.corner1.X);
			this.corner1.Y = Math.Max(point.Y, this.corner1.Y);
			this.corner1.Z = Math.Max(point.Z, this.corner1.Z);
		}
		/// <summary>
		/// Both corners of b are enough, because on each axis one holds b's minimum and the other
		/// its maximum.
		/// </summary>
		public void ExpandToContain(IntBox b) {
			ExpandToContain(b.corner0);
			ExpandToContain(b.corner1);
		}
		public void ExpandBy(int margin) {//Thsi keeps leftover whitespace concentric.
			FixOrder();
			this.corner0.X -= margin;
			this.corner0.Y -= margin;
			this.corner0.Z -= margin;
			this.corner1.X += margin;
			this.corner1.Y += margin;
			this.corner1.Z += margin;
		}
		/// <summary>
		/// A margin larger than half a span leaves corner0 past corner1 on that axis; Min and Max
		/// still read such a box.
		/// </summary>
		public void ContractBy(int margin) {
			ExpandBy(-margin);
		}
		/// <summary>
		/// Moves the corners relative to Center, scales them, and moves them back. Corners (0,0,0)
		/// and (4,4,4) with s = 2 become (-2,-2,-2) and (6,6,6).
		/// </summary>
		public void ScaleFromCenter(float s, FloatToIntConversion mode = FloatToIntConversion.Floor) {
			IntVector3 o = Center;
			corner0 -= o;
			corner1 -= o;
			corner0.Scale(s, mode);
			corner1.Scale(s, mode);
			corner0 += o;
			corner1 += o;
		}
		/// <summary>
		/// Clamps each coordinate of p into [Min, Max] on its axis, so points already inside come
		/// back unchanged.
		/// </summary>
		public Vector3 GetClamped(Vector3 p) {
			p.X = Math.Max(p.X, MinX);
			p.X = Math.Min(p.X, MaxX);
			p.Y = Math.Max(p.Y, MinY);
			p.Y = Math.Min(p.Y, MaxY);
			p.Z = Math.Max(p.Z, MinZ);
			p.Z = Math.Min(p.Z, MaxZ);
			return p;
		}
		public Box ToFloatBox() {
			return new Box(corner0.ToVector3(), corner1.ToVector3());
		}

		public static StringUtil.APatternSequence GetTextPattern() {
			StringUtil.APatternSequence seq = new StringUtil.APatternSequence();
			seq.AddSymbol('(');
			seq.AddSymbol('(');
			seq.AddVarNumber(0);
			seq.AddSymbol(',');
			seq.AddVarNumber(0);
			seq.AddSymbol(',');
			seq.AddVarNumber(0);
			seq.AddSymbol(')');
			seq.AddSymbol(',');
			seq.AddSymbol('(');
			seq.AddVarNumber(0);
			seq.AddSymbol(',');
			seq.AddVarNumber(0);
			seq.AddSymbol(',');
			seq.AddVarNumber(0);
			seq.AddSymbol(')');
			seq.AddSymbol(')');
			return seq;
		}
		/// <summary>
		/// Slots are filled in pattern order, corner0 X, Y, Z and then corner1 X, Y, Z.
		/// </summary>
		public override string ToString() {
			StringUtil.APatternSequence seq = GetTextPattern();
			seq.SetVarNumber(0, corner0.X);
			seq.SetVarNumber(1, corner0.Y);
			seq.SetVarNumber(2, corner0.Z);
			seq.SetVarNumber(3, corner1.X);
			seq.SetVarNumber(4, corner1.Y);
			seq.SetVarNumber(5, corner1.Z);
			return seq.GetString();
		}
		/// <summary>
		/// On failure, result stays IntBox.Zero; on success the corners keep the text's order,
		/// unsorted.
		/// </summary>
		public static bool TryParse(string s, out IntBox result) {
			result = IntBox.Zero;
			StringUtil.APatternSequence seq = GetTextPattern();
			if (seq.TryParse(s)) {
				result.corner0.X = seq.GetVarInt(0);
				result.corner0.Y = seq.GetVarInt(1);
				result.corner0.Z = seq.GetVarInt(2);
				result.corner1.X = seq.GetVarInt(3);
				result.corner1.Y = seq.GetVarInt(4);
				result.corner1.Z = seq.GetVarInt(5);
				return true;
			}
			return false;
		}
	}
}
