/*
 * A mutable three-float vector with arithmetic operators, length, dot, cross, distance and lerp
 * helpers, and conversions to Vector2 for its X and Y pair and to and from XNA's Vector3. Rotation
 * by a Quaternion is done by converting both values to XNA types, letting XNA rotate, and copying
 * the result back. Equality compares the three floats exactly.
 */
using System;

namespace Clunky
{
    /// <summary>
    /// The engine's own 3D vector, in the manner of XNA's: mutable X, Y and Z, Normalize works in
    /// place. The text form is (x,y,z), which ToString and TryParse share.
    /// </summary>
    public struct Vector3
    {
        /// <summary>
        /// The fields are public and writable, so TryParse can fill a result one field at a time
        /// and callers can change a vector in place.
        /// </summary>
        public float X;
        public float Y;
        public float Z;

        /// <summary>
        /// These are static readonly, so calling Normalize or SetXy through one of them works on a
        /// copy, and the shared value stays as written.
        /// </summary>
        public static readonly Vector3 Zero = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 One = new Vector3(1f, 1f, 1f);
        public static readonly Vector3 UnitX = new Vector3(1f, 0f, 0f);
        public static readonly Vector3 UnitY = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 UnitZ = new Vector3(0f, 0f, 1f);
        // The same directions as XNA's.
        public static readonly Vector3 Forward = new Vector3(0f, 0f, -1f);
        public static readonly Vector3 Right = new Vector3(1f, 0f, 0f);
        public static readonly Vector3 Up = new Vector3(0f, 1f, 0f);

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// FromXyAndZ, GetXy and SetXy move only X and Y to or from a Vector2; Z is either passed
        /// in or left as it was.
        /// </summary>
        public static Vector3 FromXyAndZ(Vector2 xy, float z)
        {
            return new Vector3(xy.X, xy.Y, z);
        }

        public Vector2 GetXy()
        {
            return new Vector2(X, Y);
        }

        public void SetXy(Vector2 xy)
        {
            X = xy.X;
            Y = xy.Y;
        }

        /// <summary>
        /// For example, (3,4,0) gives sqrt(9+16+0) = 5.
        /// </summary>
        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        /// <summary>
        /// This skips the square root, so comparing squared lengths orders vectors the same way as
        /// Length does, at less cost.
        /// </summary>
        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        public static float LengthSquared(Vector3 v)
        {
            return v.LengthSquared();
        }

        /// <summary>
        /// Divides each component by the length in place, so (3,4,0) becomes (0.6,0.8,0). A zero
        /// vector has length 0, and 0/0 in float arithmetic leaves every component NaN.
        /// </summary>
        public void Normalize()
        {
            float len = Length();
            X /= len;
            Y /= len;
            Z /= len;
        }

        /// <summary>
        /// v arrives as a copy of the caller's struct, so normalizing it here leaves the caller's
        /// vector unchanged.
        /// </summary>
        public static Vector3 GetNormalized(Vector3 v)
        {
            v.Normalize();
            return v;
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        /// <summary>
        /// For example, UnitX and UnitY give (0*0-0*1, 0*0-1*0, 1*1-0*0) = (0,0,1), which is UnitZ.
        /// </summary>
        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>
        /// For example, (1,2,3) and (4,6,3) differ by (-3,-4,0), so the distance is 5.
        /// </summary>
        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).Length();
        }

        public static float DistanceSquared(Vector3 a, Vector3 b)
        {
            return (a - b).LengthSquared();
        }

        /// <summary>
        /// A t of 0 gives a and a t of 1 gives b; values outside 0..1 carry on past them. For
        /// example, a=(0,0,0), b=(2,4,6) and t=0.25 give (0.5,1,1.5).
        /// </summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * t;
        }

        public static Vector3 Transform(Vector3 v, Quaternion rotation)
        {
            return FromXnaVector3(Microsoft.Xna.Framework.Vector3.Transform(v.ToXnaVector3(), rotation.ToXnaQuaternion()));
        }

        public Microsoft.Xna.Framework.Vector3 ToXnaVector3()
        {
            return new Microsoft.Xna.Framework.Vector3(X, Y, Z);
        }

        public static Vector3 FromXnaVector3(Microsoft.Xna.Framework.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
        public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3 operator *(float s, Vector3 a) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3 operator /(Vector3 a, float s) { return new Vector3(a.X / s, a.Y / s, a.Z / s); }
        /// <summary>
        /// Values that differ only by rounding compare unequal, and a NaN component makes a vector
        /// unequal even to itself.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        /// <summary>
        /// A null obj, or one that is not a Vector3, fails the is test and returns false before the
        /// cast is reached.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is Vector3) && this == (Vector3)obj;
        }

        public override int GetHashCode()
        {
            // A plain XOR would hash (1,2,0) and (2,1,0) alike; shifting the Y and Z hashes keeps
            // swapped components apart.
            return X.GetHashCode() ^ (Y.GetHashCode() << 7) ^ (Z.GetHashCode() << 14);
        }

        /// <summary>
        /// A new pattern is built on each call, so ToString and TryParse each fill or read their
        /// own, and no state is carried between calls.
        /// </summary>
        public static StringUtil.APatternSequence GetTextPattern()
        {
            StringUtil.APatternSequence pattern = new StringUtil.APatternSequence();
            pattern.AddSymbol('(');
            pattern.AddVarNumber(0f);
            pattern.AddSymbol(',');
            pattern.AddVarNumber(0f);
            pattern.AddSymbol(',');
            pattern.AddVarNumber(0f);
            pattern.AddSymbol(')');
            return pattern;
        }

        public override string ToString()
        {
            StringUtil.APatternSequence pattern = GetTextPattern();
            pattern.SetVarNumber(0, X);
            pattern.SetVarNumber(1, Y);
            pattern.SetVarNumber(2, Z);
            return pattern.GetString();
        }

        public static bool TryParse(string s, out Vector3 result)
        {
            // Set first, so a failed parse returns false with result left at Zero.
            result = Zero;
            StringUtil.APatternSequence pattern = GetTextPattern();
            if (pattern.TryParse(s))
            {
                result.X = pattern.GetVarFloat(0);
                result.Y = pattern.GetVarFloat(1);
                result.Z = pattern.GetVarFloat(2);
                return true;
            }
            return false;
        }
    }
}
