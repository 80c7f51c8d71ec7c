/*
 * Holds a mutable float 2D vector with the usual arithmetic, normalisation, dot and cross
 * products, distances and linear interpolation, plus conversion to and from XNA's Vector2.
 * Instance methods such as Normalize change the vector itself, while the static forms and
 * GetNormalized work on a copy and return it. GetTextPattern builds a fresh (x,y) pattern on each
 * call, which ToString fills and TryParse reads. IntVector2 reuses the same pattern for its own
 * text form.
 */
using System;

namespace Clunky
{
    /// <summary>
    /// The engine's own 2D vector, in the manner of XNA's: mutable X and Y, Normalize works in
    /// place. The text form is (x,y), which ToString and TryParse share.
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        public static readonly Vector2 Zero = new Vector2(0f, 0f);
        public static readonly Vector2 One = new Vector2(1f, 1f);
        public static readonly Vector2 UnitX = new Vector2(1f, 0f);
        public static readonly Vector2 UnitY = new Vector2(0f, 1f);

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public Vector2(float value)
        {
            X = value;
            Y = value;
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y);
        }

        public float LengthSquared()
        {
            return X * X + Y * Y;
        }

        public static float Length(Vector2 v)
        {
            return v.Length();
        }

        public static float LengthSquared(Vector2 v)
        {
            return v.LengthSquared();
        }

        public void Normalize()
        {
            float len = Length();
            // Divides by the length, so (3, 4) becomes (0.6, 0.8); a zero vector gives 0f / 0f,
            // which makes both components NaN.
            X /= len;
            Y /= len;
        }

        public Vector2 GetNormalized()
        {
            // Copying this first keeps the instance as it is; only the copy is normalised.
            Vector2 result = this;
            result.Normalize();
            return result;
        }

        public static Vector2 GetNormalized(Vector2 v)
        {
            return v.GetNormalized();
        }

        /// <summary>
        /// Normalizes in place; a vector no longer than epsilon becomes the fallback instead.
        /// </summary>
        public void SafeNormalize(float epsilon, Vector2 fallback)
        {
            float len = Length();
            // The test is strict, so with epsilon 0 only an exactly zero vector takes the
            // fallback, and then the whole struct is replaced by it.
            if (len > epsilon)
            {
                X /= len;
                Y /= len;
            }
            else
            {
                this = fallback;
            }
        }

        public void SafeNormalize(float epsilon)
        {
            SafeNormalize(epsilon, Zero);
        }

        public static float Dot(Vector2 a, Vector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        /// <summary>
        /// The z of the 3D cross product: positive when b turns counterclockwise from a.
        /// </summary>
        public static float Cross(Vector2 a, Vector2 b)
        {
            // For a = (1, 0) and b = (0, 1) this is 1 * 1 - 0 * 0 = 1; swapping them gives -1, and
            // parallel vectors give 0.
            return a.X * b.Y - a.Y * b.X;
        }

        public static float Distance(Vector2 a, Vector2 b)
        {
            return (a - b).Length();
        }

        public static float DistanceSquared(Vector2 a, Vector2 b)
        {
            return (a - b).LengthSquared();
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            // t is not clamped: Lerp((0,0), (10,4), 0.25) is (2.5, 1), and t = 2 goes past b to
            // (20, 8).
            return new Vector2(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
        }

        public Microsoft.Xna.Framework.Vector2 ToXnaVector2()
        {
            return new Microsoft.Xna.Framework.Vector2(X, Y);
        }

        public static Vector2 FromXnaVector2(Microsoft.Xna.Framework.Vector2 v)
        {
            return new Vector2(v.X, v.Y);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
        public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
        public static Vector2 operator *(float s, Vector2 a) { return new Vector2(a.X * s, a.Y * s); }
        /// <summary>
        /// Multiplies component by component, not a dot product, so (2, 3) * (4, 5) is (8, 15).
        /// </summary>
        public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
        public static Vector2 operator /(Vector2 a, float s) { return new Vector2(a.X / s, a.Y / s); }
        /// <summary>
        /// Exact float comparison, so values that differ only by rounding are unequal, and a vector
        /// holding NaN is not equal even to itself.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            return (obj is Vector2) && this == (Vector2)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() << 7);
        }

        public static StringUtil.APatternSequence GetTextPattern()
        {
            // A new pattern per call, so callers can set its two number slots without touching
            // anyone else's; the slots are numbered 0 and 1 in the order they are added.
            StringUtil.APatternSequence pattern = new StringUtil.APatternSequence();
            pattern.AddSymbol('(');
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
            return pattern.GetString();
        }

        public static bool TryParse(string s, out Vector2 result)
        {
            result = Zero;
            StringUtil.APatternSequence pattern = GetTextPattern();
            if (pattern.TryParse(s))
            {
                // Components are read back as floats, while IntVector2 reads the same two slots
                // with GetVarInt.
                result.X = pattern.GetVarFloat(0);
                result.Y = pattern.GetVarFloat(1);
                return true;
            }
            return false;
        }
    }
}
