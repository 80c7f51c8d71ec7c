/*
 * Holds an integer 2D vector with component-wise arithmetic, a dot product and lengths.
 * FromVector2 and both Scale forms pass each component through TheMath.FloatToInt with a chosen
 * FloatToIntConversion, so the caller picks how fractions are dropped. Text goes through Vector2's
 * (x,y) pattern: ToString writes X and Y into its two slots, and TryParse reads them back as ints.
 */
using System;

namespace Clunky
{
    /// <summary>
    /// A 2D vector of ints, for grids and pixels. Float results come back through a
    /// FloatToIntConversion. The text form is (x,y), which ToString and TryParse share.
    /// </summary>
    public struct IntVector2
    {
        public int X;
        public int Y;

        public static readonly IntVector2 Zero = new IntVector2(0, 0);
        public static readonly IntVector2 UnitX = new IntVector2(1, 0);
        public static readonly IntVector2 UnitY = new IntVector2(0, 1);

        public IntVector2(int x, int y)
        {
            X = x;
            Y = y;
        }

        public Vector2 ToVector2()
        {
            return new Vector2(X, Y);
        }

        public static IntVector2 FromVector2(Vector2 v, FloatToIntConversion mode = FloatToIntConversion.Floor)
        {
            return new IntVector2(TheMath.FloatToInt(v.X, mode), TheMath.FloatToInt(v.Y, mode));
        }

        public void Scale(float s, FloatToIntConversion mode)
        {
            // X is an int, so X * s is a float product; for (3, 5) scaled by 0.5 the values handed
            // to FloatToInt are 1.5 and 2.5, and mode decides what whole numbers they become.
            X = TheMath.FloatToInt(X * s, mode);
            Y = TheMath.FloatToInt(Y * s, mode);
        }

        public static IntVector2 Scale(IntVector2 v, float s, FloatToIntConversion mode)
        {
            // v is a copy of the caller's vector, so scaling it here leaves the argument unchanged
            // and only the returned value is scaled.
            v.Scale(s, mode);
            return v;
        }

        public static int Dot(IntVector2 a, IntVector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        public static int LengthSquared(IntVector2 v)
        {
            return v.X * v.X + v.Y * v.Y;
        }

        public static float Length(IntVector2 v)
        {
            // The int square sum is widened to double for Math.Sqrt, so (3, 4) gives 25 and then
            // 5.
            return (float)Math.Sqrt(LengthSquared(v));
        }

        public static IntVector2 operator +(IntVector2 a, IntVector2 b) { return new IntVector2(a.X + b.X, a.Y + b.Y); }
        public static IntVector2 operator -(IntVector2 a, IntVector2 b) { return new IntVector2(a.X - b.X, a.Y - b.Y); }
        public static IntVector2 operator -(IntVector2 a) { return new IntVector2(-a.X, -a.Y); }
        public static IntVector2 operator *(IntVector2 a, int s) { return new IntVector2(a.X * s, a.Y * s); }
        public static IntVector2 operator *(int s, IntVector2 a) { return new IntVector2(a.X * s, a.Y * s); }
        public static bool operator ==(IntVector2 a, IntVector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(IntVector2 a, IntVector2 b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            return (obj is IntVector2) && this == (IntVector2)obj;
        }

        public override int GetHashCode()
        {
            return X * 7919 + Y;
        }

        public static StringUtil.APatternSequence GetTextPattern()
        {
            return Vector2.GetTextPattern();
        }

        public override string ToString()
        {
            StringUtil.APatternSequence pattern = GetTextPattern();
            pattern.SetVarNumber(0, X);
            pattern.SetVarNumber(1, Y);
            return pattern.GetString();
        }

        public static bool TryParse(string s, out IntVector2 result)
        {
            // A failed parse leaves result at Zero, so callers must check the return value rather
            // than the vector.
            result = Zero;
            StringUtil.APatternSequence pattern = GetTextPattern();
            if (pattern.TryParse(s))
            {
                result.X = pattern.GetVarInt(0);
                result.Y = pattern.GetVarInt(1);
                return true;
            }
            return false;
        }
    }
}
