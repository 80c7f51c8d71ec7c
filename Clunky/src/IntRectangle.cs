/*
 * Integer axis-aligned rectangle stored as two opposite corner points that may be in either order.
 * The edge, size and corner properties use min, max and absolute differences, so they give the
 * same answer whichever corner comes first. Methods that move edges outward, such as
 * ExpandToContain and ExpandBy, first call FixOrder to put corner0 at the top-left and corner1 at
 * the bottom-right. Conversions link it to XNA rectangles and FloatRectangle, and one text pattern
 * is shared by ToString and TryParse.
 */
using System;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;

namespace Clunky {
    public struct IntRectangle {
        /// <summary>
        /// corner0 and corner1 are raw opposite corners with no ordering rule; read Left, Top,
        /// Right and Bottom instead of the fields when the order matters.
        /// </summary>
        public IntVector2 corner0;
        public IntVector2 corner1;

        public static IntRectangle Zero {
            get {
                return new IntRectangle(IntVector2.Zero, IntVector2.Zero);
            }
        }

        public static IntRectangle UnitSquare {
            get {
                return new IntRectangle(IntVector2.Zero, new IntVector2(1, 1));
            }
        }

        public IntRectangle(IntVector2 c0, IntVector2 c1) {
            this.corner0 = c0;
            this.corner1 = c1;
        }

        /// <summary>
        /// corner1 is (x0 + width, y0 + height), so a negative width or height gives reversed
        /// corners, which the min/max properties still read correctly.
        /// </summary>
        public IntRectangle(int x0, int y0, int width, int height) {
            this.corner0 = new IntVector2(x0, y0);
            this.corner1 = new IntVector2(x0 + width, y0 + height);
        }

        public int Top {
            get {
                return Math.Min(corner0.Y, corner1.Y);
            }
        }

        public int Left {
            get {
                return Math.Min(corner0.X, corner1.X);
            }
        }

        public int Bottom {
            get {
                return Math.Max(corner0.Y, corner1.Y);
            }
        }

        public int Right {
            get {
                return Math.Max(corner0.X, corner1.X);
            }
        }

        public IntVector2 TopLeft {
            get {
                return new IntVector2(this.Left, this.Top);
            }
        }

        public IntVector2 TopRight {
            get {
                return new IntVector2(this.Right, this.Top);
            }
        }

        public IntVector2 BottomRight {
            get {
                return new IntVector2(this.Right, this.Bottom);
            }
        }

        public IntVector2 BottomLeft {
            get {
                return new IntVector2(this.Left, this.Bottom);
            }
        }

        public IntVector2 Center {
            get {
                // The two raw corners are summed and the sum is scaled by one half with the Floor
                // conversion mode; e.g. corners (0,0) and (3,5) sum to (3,5), halved to (1.5,2.5)
                // before Floor is applied.
                IntVector2 v = this.corner0 + this.corner1;
                v.Scale(0.5f, FloatToIntConversion.Floor);
                return v;
            }
        }

        public int Width {
            get {
                return Math.Abs(corner1.X - corner0.X);
            }
        }

        public int Height {
            get {
                return Math.Abs(corner1.Y - corner0.Y);
            }
        }

        public int Area {
            get {
                return this.Width * this.Height;
            }
        }

        /// <summary>
        /// Both ordered corners are read before either field is written, so each comes from the
        /// original corners; e.g. (5,1),(2,4) becomes (2,1),(5,4) with the same Width, Height and
        /// Area.
        /// </summary>
        public void FixOrder() {
            IntVector2 topLeft = this.TopLeft;
            IntVector2 bottomRight = this.BottomRight;
            this.corner0 = topLeft;
            this.corner1 = bottomRight;
        }

        /// <summary>
        /// Only the X values are swapped, so Left, Right and Width are unchanged and only which
        /// corner holds which edge differs; FlipY does the same for Y.
        /// </summary>
        public void FlipX() {
            int temp = corner0.X;
            corner0.X = corner1.X;
            corner1.X = temp;
        }

        public void FlipY() {
            int temp = corner0.Y;
            corner0.Y = corner1.Y;
            corner1.Y = temp;
        }

        public Microsoft.Xna.Framework.Rectangle ToXnaRectangle() {
            // Built from Left, Top, Width and Height, so the XNA rectangle has a non-negative size
            // even when the corners are reversed.
            return new Microsoft.Xna.Framework.Rectangle(this.Left, this.Top, this.Width, this.Height);
        }

        public static IntRectangle FromXnaRectangle(Microsoft.Xna.Framework.Rectangle rect) {
            // XNA Right and Bottom are X + Width and Y + Height, the same convention as the
            // width/height constructor above.
            return new IntRectangle(new IntVector2(rect.Left, rect.Top), new IntVector2(rect.Right, rect.Bottom));
        }

        public static IntRectangle FromPoint(IntVector2 point) {
            return new IntRectangle(point, point);
        }

        public FloatRectangle ToFloatRectangle() {
            return new FloatRectangle(this.corner0.ToVector2(), this.corner1.ToVector2());
        }

        public static IntRectangle FromFloatRectangle(FloatRectangle rect, FloatToIntConversion conversion = FloatToIntConversion.Round) {
            return new IntRectangle(
                IntVector2.FromVector2(rect.corner0, conversion), 
                IntVector2.FromVector2(rect.corner1, conversion));
        }

        public void Offset(IntVector2 displacement) {
            this.corner0 += displacement;
            this.corner1 += displacement;
        }

        public void Offset(int x, int y) {
            this.corner0.X += x;
            this.corner0.Y += y;
            this.corner1.X += x;
            this.corner1.Y += y;
        }

        /// <summary>
        /// FixOrder runs first so the Min calls act on the top-left corner and the Max calls on the
        /// bottom-right; without it a reversed rectangle could have its wrong corners compared. The
        /// result is stored in order.
        /// </summary>
        public void ExpandToContain(IntVector2 point) {
            this.FixOrder();
            corner0.X = Math.Min(point.X, corner0.X);
            corner0.Y = Math.Min(point.Y, corner0.Y);
            corner1.X = Math.Max(point.X, corner1.X);
            corner1.Y = Math.Max(point.Y, corner1.Y);
        }

        public void ExpandToContain(IntRectangle r) {
            // Containing both raw corners of r contains all of r, whichever order r's corners are
            // in.
            this.ExpandToContain(r.corner0);
            this.ExpandToContain(r.corner1);
        }

        /// <summary>
        /// After FixOrder a positive margin moves every edge outward and a negative one inward;
        /// e.g. (0,0)-(4,4) with margin -3 gives corner0 (3,3) and corner1 (1,1), which the
        /// properties then read as Left 1, Right 3, Width 2.
        /// </summary>
        public void ExpandBy(int margin) {
            this.FixOrder();
            corner0.X -= margin;
            corner0.Y -= margin;
            corner1.X += margin;
            corner1.Y += margin;
        }

        public void ContractBy(int margin) {
            this.ExpandBy(-margin);
        }

        public void ContractToFitInside(IntRectangle rect) {
            // Each edge of this rectangle is passed through TheMath.Limit with the matching bounds
            // of rect, and the new corners are built from Left/Top and Right/Bottom, so the result
            // is stored in top-left/bottom-right order.
            IntVector2 newCorner0 = new IntVector2(
                TheMath.Limit(this.Left, rect.Left, rect.Right),
                TheMath.Limit(this.Top, rect.Top, rect.Bottom));

            IntVector2 newCorner1 = new IntVector2(
                TheMath.Limit(this.Right, rect.Left, rect.Right),
                TheMath.Limit(this.Bottom, rect.Top, rect.Bottom));

            this.corner0 = newCorner0;
            this.corner1 = newCorner1;
        }

        /// <summary>
        /// Corners are shifted so the Center property sits at the origin, scaled with the given
        /// conversion mode, then shifted back; the pivot is the integer Center, not the exact
        /// middle of an odd-sized rectangle.
        /// </summary>
        public void ScaleFromCenter(float s, FloatToIntConversion mode = FloatToIntConversion.Floor) {
            IntVector2 center = this.Center;
            this.corner0 -= center;
            this.corner1 -= center;
            this.corner0.Scale(s, mode);
            this.corner1.Scale(s, mode);
            this.corner0 += center;
            this.corner1 += center;
        }

        /// <summary>
        /// Clamping uses the min/max edges, so the corner order does not matter and the range is
        /// inclusive of both the Right and Bottom edges.
        /// </summary>
        public Vector2 GetClamped(Vector2 p) {
            p.X = Math.Max(p.X, (float)this.Left);
            p.X = Math.Min(p.X, (float)this.Right);
            p.Y = Math.Max(p.Y, (float)this.Top);
            p.Y = Math.Min(p.Y, (float)this.Bottom);

            return p;
        }

        public IntVector2 GetClamped(IntVector2 p) {
            p.X = Math.Max(p.X, this.Left);
            p.X = Math.Min(p.X, this.Right);
            p.Y = Math.Max(p.Y, this.Top);
            p.Y = Math.Min(p.Y, this.Bottom);

            return p;
        }

        /// <summary>
        /// The pattern reads "(a,b,c,d)" with four number slots indexed 0 to 3; ToString and
        /// TryParse both build it here, so the text written is the text accepted.
        /// </summary>
        public static StringUtil.APatternSequence GetTextPattern() {
            StringUtil.APatternSequence pattern = new StringUtil.APatternSequence();
            pattern.AddSymbol('(');
            pattern.AddVarNumber(0f);
            pattern.AddSymbol(',');
            pattern.AddVarNumber(0f);
            pattern.AddSymbol(',');
            pattern.AddVarNumber(0f);
            pattern.AddSymbol(',');
            pattern.AddVarNumber(0f);
            pattern.AddSymbol(')');
            return pattern;
        }

        /// <summary>
        /// The raw corner fields are written rather than Left/Top/Right/Bottom, so a reversed
        /// rectangle keeps its corner order through a round trip.
        /// </summary>
        public override string ToString() {
            StringUtil.APatternSequence pattern = GetTextPattern();
            pattern.SetVarNumber(0, corner0.X);
            pattern.SetVarNumber(1, corner0.Y);
            pattern.SetVarNumber(2, corner1.X);
            pattern.SetVarNumber(3, corner1.Y);
            return pattern.GetString();
        }

        public static bool TryParse(string s, out IntRectangle result) {
            // result starts as Zero, so it holds that value whenever false is returned.
            result = Zero;
            StringUtil.APatternSequence pattern = GetTextPattern();
            if (pattern.TryParse(s)) {
                result.corner0.X = pattern.GetVarInt(0);
                result.corner0.Y = pattern.GetVarInt(1);
                result.corner1.X = pattern.GetVarInt(2);
                result.corner1.Y = pattern.GetVarInt(3);
                return true;
            }
            return false;
        }
    }
}
