/*
 * Holds an integer 3D vector with component-wise arithmetic and Min and Max. It converts to and
 * from Vector3, and to and from an IntVector2 plus a separate Z. FromVector3 and Scale round each
 * component through TheMath.FloatToInt with the caller's mode. Text uses Vector3's pattern:
 * ToString fills slots 0 to 2 with X, Y and Z, and TryParse reads them back in the same order.
 */
using System;

namespace Clunky
{
    /// <summary>
    /// A 3D vector of ints, for grids. The text form is (x,y,z), which ToString and TryParse share.
    /// </summary>
    public struct IntVector3
    {
        public int X;
        public int Y;
        public int Z;

        public static readonly IntVector3 Zero = new IntVector3(0, 0, 0);

        public IntVector3(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static IntVector3 FromXyAndZ(IntVector2 xy, int z)
        {
            // The inverse of GetXy: FromXyAndZ(v.GetXy(), v.Z) rebuilds v.
            return new IntVector3(xy.X, xy.Y, z);
        }

        public IntVector2 GetXy()
        {
            return new IntVector2(X, Y);
        }

        public Vector3 ToVector3()
        {
            return new Vector3(X, Y, Z);
        }

        public static IntVector3 FromVector3(Vector3 v, FloatToIntConversion mode)
        {
            return new IntVector3(TheMath.FloatToInt(v.X, mode), TheMath.FloatToInt(v.Y, mode), TheMath.FloatToInt(v.Z, mode));
        }

        public void Scale(float s, FloatToIntConversion mode)
        {
            X = TheMath.FloatToInt(X * s, mode);
            Y = TheMath.FloatToInt(Y * s, mode);
            Z = TheMath.FloatToInt(Z * s, mode);
        }

        public static IntVector3 Min(IntVector3 a, IntVector3 b)
        {
            // Each axis is chosen on its own, so the result can mix the inputs: Min((1,5,3),
            // (4,2,3)) is (1,2,3).
            return new IntVector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        }

        public static IntVector3 Max(IntVector3 a, IntVector3 b)
        {
            return new IntVector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        }

        public static IntVector3 operator +(IntVector3 a, IntVector3 b) { return new IntVector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static IntVector3 operator -(IntVector3 a, IntVector3 b) { return new IntVector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static bool operator ==(IntVector3 a, IntVector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(IntVector3 a, IntVector3 b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            return (obj is IntVector3) && this == (IntVector3)obj;
        }

        public override int GetHashCode()
        {
            // Folds the three ints with multiplier 7919, so (1, 2, 3) gives (7919 + 2) * 7919 + 3
            // = 62726402.
            return (X * 7919 + Y) * 7919 + Z;
        }

        public override string ToString()
        {
            StringUtil.APatternSequence pattern = Vector3.GetTextPattern();
            pattern.SetVarNumber(0, X);
            pattern.SetVarNumber(1, Y);
            pattern.SetVarNumber(2, Z);
            return pattern.GetString();
        }

        public static bool TryParse(string s, out IntVector3 result)
        {
            // Zero is assigned first because an out parameter must be set on every path; it is
            // what a failed parse returns.
            result = Zero;
            StringUtil.APatternSequence pattern = Vector3.GetTextPattern();
            if (pattern.TryParse(s))
            {
                result.X = pattern.GetVarInt(0);
                result.Y = pattern.GetVarInt(1);
                result.Z = pattern.GetVarInt(2);
                return true;
            }
            return false;
        }
    }
}
