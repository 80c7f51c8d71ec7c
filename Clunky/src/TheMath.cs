/*
 * Static math helpers built on XNA Framework types: angle conversion and wrapped angle
 * differences, float-to-int rounding modes, color conversion and blending, 2D vector rotation and
 * geometry, cubic Bézier curves, easing curves and Random extensions. Each method is stateless and
 * works only from its arguments, and the only shared values are the two read-only angle factors.
 * Several are extension methods, so calls read on the receiving value, as in f.FloatToInt(),
 * x.Limit(0, 10) or random.Shuffle(list).
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Clunky
{
    public enum FloatToIntConversion
    {
        Floor,
        Round,
        Ceil,
        Truncate,
        AlwaysGreater
    }

    public static class TheMath
    {
        // DEGREE/RADIAN CONVERSION

        public static readonly float radiansPerDegree = (float)Math.PI / 180f;
        public static readonly float degreesPerRadian = 180f / (float)Math.PI;

        public static float DegreesToRadians(float deg)
        {
            return deg * TheMath.radiansPerDegree;
        }

        public static float RadiansToDegrees(float rad)
        {
            return rad * TheMath.degreesPerRadian;
        }

        public static float CircularDiff(float a, float b, float halfCircle)
        {
            float result = b - a;
            // Counting half circles and rounding up to whole circles picks how many full turns to
            // remove. With halfCircle 180, a=10 and b=350, result is 340, and 340/180 floors to 1.
            // (1+1)/2 gives 1 circle, so the result is 340-360 = -20. A difference of 540 removes
            // 2 circles and gives -180.
            int numCirclesRounded = (int)Math.Floor(Math.Abs(result) / halfCircle);
            int numHalfCirclesRounded = (numCirclesRounded + 1)/2;
            // Math.Sign makes the subtraction move toward zero, so negative differences wrap the
            // same way. A difference of exactly 180 becomes -180, and -180 becomes 180.
            result -= Math.Sign(result) * numHalfCirclesRounded * (2 * halfCircle);
            return result;
        }

        public static float RadianDiff(float a, float b)
        {
            return TheMath.CircularDiff(a, b, (float)Math.PI);
        }

        public static float DegreeDiff(float a, float b)
        {
            return TheMath.CircularDiff(a, b, 180f);
        }

        // FLOAT TO INT

        public static int FloatToInt(this float f, FloatToIntConversion mode = FloatToIntConversion.Floor)
        {
            switch (mode)
            {
                case FloatToIntConversion.Round:
                    // Math.Round rounds midpoints to even, so Round gives 2 for 2.5 and -2 for
                    // -2.5.
                    return (int)Math.Round(f);
                case FloatToIntConversion.Ceil:
                    return (int)Math.Ceiling(f);
                case FloatToIntConversion.Truncate:
                    return (int)Math.Truncate(f);
                case FloatToIntConversion.AlwaysGreater:
                    // Rounds away from zero, so any nonzero value keeps at least magnitude 1.
                    return (int)(f < 0 ? Math.Floor(f) : Math.Ceiling(f));
                case FloatToIntConversion.Floor:
                default:
                    return (int)Math.Floor(f);
            }
        }

        public static Vector3 ColorToVector3(Color color)
        {
            // Byte channels are divided by 255 to give components from 0 to 1; alpha is dropped.
            return new Vector3((float)color.R / 255f, (float)color.G / 255f, (float)color.B / 255f);
        }

        public static Color Vector3ToColor(Vector3 vec)
        {
            // The float Color constructor reads components as 0..1 and makes the color opaque.
            return new Color(vec.X, vec.Y, vec.Z);
        }

        public static Color ColorLerp(this Color a, Color b, float t)
        {
            // Each channel, alpha included, is blended in 0..255 and then divided by 255 for the
            // float constructor. t is not clamped; t=0 gives a and t=1 gives b.
            return new Color(((float)a.R * (1f-t) + (float)b.R * t) / 255f, ((float)a.G * (1f - t) + (float)b.G * t) / 255f, ((float)a.B * (1f - t) + (float)b.B * t) / 255f, ((float)a.A * (1f - t) + (float)b.A * t) / 255f);
        }

        public static float Vector2Cross(Vector2 a, Vector2 b)
        {
            // The z part of the 3D cross product: (1,0)×(0,1) = 1, and its sign tells on which
            // side of a the vector b lies.
            return a.X * b.Y - a.Y * b.X;
        }

        public static Vector2 Vector2Rotate90(Vector2 a)
        {
            // Turns (1,0) into (0,1). The negative version below turns the other way, so applying
            // one and then the other gives the input back.
            return new Vector2(-a.Y, a.X);
        }

        public static Vector2 Vector2RotateNeg90(Vector2 a)
        {
            return new Vector2(a.Y, -a.X);
        }

        public static IntVector2 IntVector2Rotate90(IntVector2 a)
        {
            return new IntVector2(-a.Y, a.X);
        }

        public static IntVector2 IntVector2RotateNeg90(IntVector2 a)
        {
            return new IntVector2(a.Y, -a.X);
        }

        public static Vector2 Vector2Rotate(this Vector2 v, float radians)
        {
            if (radians == 0f)
                return v;
            // Works in polar form: the vector's own angle from Atan2 plus the turn, with its
            // length kept. A zero turn returns v untouched, which avoids the rounding of the round
            // trip.
            radians += (float)Math.Atan2(v.Y, v.X);
            float r = Vector2.Length(v);
            v.X = ((float)Math.Cos(radians) * r);
            v.Y = ((float)Math.Sin(radians) * r);
            return v;
        }

        public static Vector2 Vector2RotateAroundPivot(Vector2 p, float radians, Vector2 pivot)
        {
            if (radians == 0f)
                return p;
            // Shifting by the pivot first makes the polar rotation turn around the pivot, and the
            // pivot is added back when the result is written.
            p -= pivot;
            radians += (float)Math.Atan2(p.Y, p.X);
            float r = Vector2.Length(p);
            p.X = ((float)Math.Cos(radians) * r) + pivot.X;
            p.Y = ((float)Math.Sin(radians) * r) + pivot.Y;
            return p;
        }

        public static bool HaveDifferentSign(float a, float b)
        {
            // A zero operand gives a product of 0, so zero never counts as having a different
            // sign.
            return (a * b) < 0;
        }

        public static Vector2 Vector2Resize(Vector2 v, float newLength)
        {
            float oldLength = v.Length();
            // A zero-length vector has no direction, so the result then points along +X with the
            // requested length.
            if (oldLength > 0f)
            {
                return v * (newLength / oldLength);
            }
            else
                return Vector2.UnitX * newLength;
        }

        public static int Limit(this int x, int min, int max)
        {
            // Max is applied before Min, so when min > max the result is max; for example,
            // Limit(5, 10, 3) gives 3.
            return Math.Min(Math.Max(min, x), max);
        }

        public static float Limit(this float x, float min, float max)
        {
            return Math.Min(Math.Max(min, x), max);
        }

        public static System.Drawing.Color ColorToDrawingColor(Color color)
        {
            var result = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            return result;
        }

        public static Color DrawingColorToColor(System.Drawing.Color color)
        {
            return new Color() { A = color.A, R = color.R, G = color.G, B = color.B };
        }

        public static float Lerp(this float zeroVal, float oneVal, float t)
        {
            // t is not clamped, so t=2 extrapolates past oneVal. As an extension method it reads
            // start.Lerp(end, t).
            return (oneVal - zeroVal) * t + zeroVal;
        }

        public static Vector2 Bezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
        {
            float s = 1f - t;
            // Cubic Bernstein form with s = 1 - t: t=0 gives p0 and t=1 gives p3, while p1 and p2
            // pull the curve without lying on it.
            Vector2 q = s * s * s * p0 + 3f * s * s * t * p1 + 3f * s * t * t * p2 + t * t * t * p3;
            return q;
        }

        public static Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float s = 1f - t;
            Vector3 q = s * s * s * p0 + 3f * s * s * t * p1 + 3f * s * t * t * p2 + t * t * t * p3;
            return q;
        }

        public static Vector2 BezierPrime(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
        {
            // will produce large magnitudes for large handles
            float s = 1f - t;
            // The derivative of Bezier with respect to t, taken term by term. At t=0 it equals
            // 3(p1 - p0), and at t=1 it equals 3(p3 - p2).
            Vector2 q = -3f * s * s * p0 + (-6f * s * t + 3f * s * s) * p1 + (6f * s * t + -3f * t * t) * p2 + 3f * t * t * p3;
            return q;
        }

        public static float SinusoidalEaseInOut(float start, float end, float t)
        {
            // Half a cosine wave from start at t=0 to end at t=1. It reaches the midpoint at
            // t=0.5, with zero slope at both ends.
            return start + (end-start) * -0.5f * ((float)(Math.Cos(Math.PI * t)) - 1f);
        }

        public static bool IsVectorBetweeen(Vector2 testVec, Vector2 boundA, Vector2 boundB)
        {
            float d1 = Vector2.Cross(boundA, testVec);
            float d2 = Vector2.Cross(boundA, boundB);
            // The test passes only when d1 has the same sign as d2 and d3 has the opposite sign to
            // d2. Any zero product returns false.
            if (d1 * d2 <= 0f)
                return false;
            float d3 = Vector2.Cross(boundB, testVec);
            if (d3 * (-d2) <= 0f)
                return false;
            return true;
        }

        public static float GetAngleBetweenNormalizedVector2(Vector2 startVec, Vector2 endVec)
        {
            float dp = Vector2.Dot(startVec, endVec);
            float cp = Vector2.Cross(startVec, endVec);
            // Atan2 takes the cross value as the sine side and the dot value as the cosine side,
            // which gives a signed angle from -π to π.
            return (float)Math.Atan2(cp, dp);
        }
        
        public static Vector2 GetNearestPointOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 segment = b - a;
            float segmentLengthSq = Vector2.LengthSquared(segment);
            // A segment of zero length has no direction to project onto, so a is returned.
            if (segmentLengthSq <= float.Epsilon)
                return a;
            // t is p's projection along the segment as a fraction of its length, clamped to 0..1.
            // With a=(0,0), b=(10,0) and p=(15,3), t = 150/100 = 1.5, which is clamped to 1 and
            // gives (10,0).
            float t = Vector2.Dot(p - a, segment) / segmentLengthSq;
            if (t < 0f)
                t = 0f;
            else if (t > 1f)
                t = 1f;
            return a + segment * t;
        }

        public static float SmoothSinusoidal(float t)
        {
            // Maps 0..1 to 0..1 along half a cosine: 0 gives 0, 0.5 gives 0.5 and 1 gives 1.
            return (float)(1.0 - Math.Cos(t * Math.PI)) / 2f;
        }

        public static float SmoothQuadratic(float t)
        {
            // Quadratic ease-in for the first half, mirrored for the second. t=0.25 gives 0.125.
            // t=0.75 gives tt=0.5 and 0.5 - 0.5·(0.5·-1.5) = 0.875, and t=1 gives 1.
            if (t < 0.5f)
            {
                return 2f * t * t;
            }
            float tt = 2f * t - 1f;
            return 0.5f - .5f * (tt * (tt - 2));
        }

        public static Vector2 ClampPointToTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            // Points that Intersect.PointTriangle counts as inside come back unchanged. Otherwise
            // the nearest point on the closest of the three edges is chosen by squared distance,
            // which ranks points the same way as distance.
            if (Intersect.PointTriangle(p, a, b, c))
                return p;
            Vector2 p1 = TheMath.GetNearestPointOnSegment(p, a, b);
            Vector2 p2 = TheMath.GetNearestPointOnSegment(p, b, c);
            Vector2 p3 = TheMath.GetNearestPointOnSegment(p, c, a);
            float d1 = Vector2.DistanceSquared(p1, p);
            float d2 = Vector2.DistanceSquared(p2, p);
            float d3 = Vector2.DistanceSquared(p3, p);
            if (d1 < d2)
            {
                if (d1 < d3)
                {
                    return p1;
                }
                else
                    return p3;
            }
            else if (d2 < d3)
            {
                return p2;
            }
            else
                return p3;
        }

        public static float NextFloat(this Random random, float min, float max)
        {
            // NextDouble is in [0, 1), so the result covers [min, max) when min < max.
            return min + (float)random.NextDouble() * (max - min);
        }

        /// <summary>
        /// A point spread evenly over the disc of the given radius around the origin.
        /// </summary>
        public static Vector2 UniformOnDiscIntNormal(this Random random, float radius)
        {
            float angle = (float)(random.NextDouble() * 2.0 * Math.PI);
            // The square root of the uniform sample keeps the density even over the area. Using
            // the sample directly would bunch points toward the centre, because a ring's area
            // grows with its radius.
            float r = radius * (float)Math.Sqrt(random.NextDouble());
            return new Vector2((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r);
        }

        /// <summary>
        /// Puts the list in a random order, each order equally likely.
        /// </summary>
        public static void Shuffle<T>(this Random random, System.Collections.Generic.IList<T> list)
        {
            // Fisher–Yates: each pass swaps position i with a random j from 0 to i, which fixes
            // the end of the list. Lists of 0 or 1 items are left as they are.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T t = list[i];
                list[i] = list[j];
                list[j] = t;
            }
        }
    }
}
