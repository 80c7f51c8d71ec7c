using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Clunky
{
    /// <summary>
    /// The rectangle and box tests include their edges: touching shapes count as intersecting.
    /// </summary>
    public static class Intersect
    {
        // Returns whether or not point intersects with rect.
        public static bool PointRectangle(Vector2 point, FloatRectangle rect)
        {
            Vector2 tl = rect.TopLeft;
            Vector2 br = rect.BottomRight;
            return point.X >= tl.X && point.X <= br.X && point.Y >= tl.Y && point.Y <= br.Y;
        }

        /// <summary>
        /// Check if point is in rectangle
        /// </summary>
        public static bool PointRectangle(IntVector2 point, IntRectangle rect)
        {
            var tl = rect.TopLeft;
            var br = rect.BottomRight;
            return point.X >= tl.X && point.X <= br.X && point.Y >= tl.Y && point.Y <= br.Y;
        }
        public static bool PointBox(IntVector3 p, IntBox box)
        {
            var min = box.Min;
            var max = box.Max;
            return p.X >= min.X && p.X <= max.X && p.Y >= min.Y && p.Y <= max.Y && p.Z >= min.Z && p.Z <= max.Z;
        }
        /// <returns>whether p is in the inclusive range of box</returns>
        public static bool PointBox(Vector3 p, Box box)
        {
            var min = box.Min;
            var max = box.Max;
            return p.X >= min.X && p.X <= max.X && p.Y >= min.Y && p.Y <= max.Y && p.Z >= min.Z && p.Z <= max.Z;
        }

        // Returns whether or not A and B intersect.
        public static bool RectangleRectangle(FloatRectangle a, FloatRectangle b)
        {
            FloatRectangle result;
            return RectangleRectangle(a, b, out result);
        }

        // Computes the intersection of 2 axis aligned rectangles and stores it in the desired rectangle.
        public static bool RectangleRectangle(FloatRectangle a, FloatRectangle b, out FloatRectangle result)
        {
            Vector2 aTL = a.TopLeft;
            Vector2 aBR = a.BottomRight;
            Vector2 bTL = b.TopLeft;
            Vector2 bBR = b.BottomRight;

            // When the rectangles only touch, the result has zero width or height.
            if (aBR.X >= bTL.X && aTL.X <= bBR.X && aBR.Y >= bTL.Y && aTL.Y <= bBR.Y)
            {
                result = new FloatRectangle(new Vector2(Math.Max(aTL.X, bTL.X), Math.Max(aTL.Y, bTL.Y)),
                                            new Vector2(Math.Min(aBR.X, bBR.X), Math.Min(aBR.Y, bBR.Y)));
                return true;
            }
            else
                result = new FloatRectangle();

            return false;
        }

        public static bool RectangleRectangle(IntRectangle a, IntRectangle b)
        {
            IntRectangle result;
            return RectangleRectangle(a, b, out result);
        }
        public static bool RectangleRectangle(IntRectangle a, IntRectangle b, out IntRectangle result)
        {
            var aTL = a.TopLeft;
            var aBR = a.BottomRight;
            var bTL = b.TopLeft;
            var bBR = b.BottomRight;
            if (aBR.X >= bTL.X && aTL.X <= bBR.X && aBR.Y >= bTL.Y && aTL.Y <= bBR.Y)
            {
                result = new IntRectangle(
                    new IntVector2(Math.Max(aTL.X, bTL.X), Math.Max(aTL.Y, bTL.Y)),
                    new IntVector2(Math.Min(aBR.X, bBR.X), Math.Min(aBR.Y, bBR.Y)));
                return true;
            }
            result = new IntRectangle();
            return false;
        }
        public static bool BoxBox(IntBox a, IntBox b, out IntBox result)
        {
            var aMin = a.Min;
            var aMax = a.Max;
            var bMin = b.Min;
            var bMax = b.Max;
            if (aMax.X >= bMin.X && aMax.Y >= bMin.Y && aMax.Z >= bMin.Z
                &&
                aMin.X <= bMax.X && aMin.Y <= bMax.Y && aMin.Z <= bMax.Z)
            {
                result = new IntBox(
                    IntVector3.Max(aMin, bMin),
                    IntVector3.Min(aMax, bMax)
                );
                return true;
            }
            // IntBox.Zero is returned on a miss, so callers must check the return value, not the
            // result.
            result = IntBox.Zero;
            return false;
        }
        public static bool BoxBox(IntBox a, IntBox b)
        {
            IntBox result;
            return BoxBox(a, b, out result);
        }

        // Stores in hitRatioA the fraction (0-1) of how far line a traveled before intersecting with b.
        public static bool LineLine(LineSegment a, LineSegment b, ref float hitRatioA)
        {
            // Use the normal of line B to do a point/line check with line A
            Vector2 bDelta = b.point1 - b.point0;
            Vector2 bNormal = TheMath.Vector2Rotate90(bDelta);
            bNormal.Normalize();

            float bDist = Vector2.Dot(b.point0, bNormal);
            float aDist0 = Vector2.Dot(a.point0, bNormal) - bDist;
            float aDist1 = Vector2.Dot(a.point1, bNormal) - bDist;

            if (aDist0 != aDist1)
            {
                // aDist0 and aDist1 are signed distances from line b. For distances 2 and -2 the
                // ratio is 2/4 = 0.5, the midpoint of a.
                hitRatioA = -aDist0 / (aDist1 - aDist0);
                return true;
            }
            return false;
        }

        // Stores in result the point where a and b intersect (if they do).
        public static bool LineLine(LineSegment a, LineSegment b, ref Vector2 result)
        {
            float ratio = 0;
            if (LineLine(a, b, ref ratio))
            {
                result = (a.point0 + ratio * (a.point1 - a.point0));
                return true;
            }
            return false;
        }

        // Stores in result the point where a and b intersect (if they do).
        // Untested port of libgdx code, used for line segments only
        public static bool LineSegmentLineSegment(LineSegment a, LineSegment b, ref Vector2 result) {

            // Use the normal of line B to do a point/line check with line A
            Vector2 bDelta = b.point1 - b.point0;
            Vector2 bNormal = TheMath.Vector2Rotate90(bDelta);
            bNormal.Normalize();

            // compute the normalized line equation parameters d, a1 and b1 for the line b
            float distB = Vector2.Dot(b.point0, bNormal);
            float distA0 = Vector2.Dot(a.point0, bNormal) - distB;
            float distA1 = Vector2.Dot(a.point1, bNormal) - distB;

            // Different signs, or a zero, mean a's endpoints lie on opposite sides of b or on it.
            if (distA0 * distA1 <= 0) {
                float intersectionRatioA = -distA0 / (distA1 - distA0);
                Vector2 aDelta = (a.point0 + intersectionRatioA * (a.point1 - a.point0));

                // Perform dot product checks to see if the point of intersection is actually on Line B
                float distContact = Vector2.Dot(aDelta - b.point0, bDelta);
                // The point projected onto b must fall between b.point0 and b.point1. bDelta is
                // not normalized, so the bound is its squared length.
                if (distContact >= 0 && distContact <= bDelta.LengthSquared()) {
                    result.X = aDelta.X;
                    result.Y = aDelta.Y;
                    return true;
                }
            }
            return false;
        }


        // Returns whether or not p is in triangle spanned by triangle.
        public static bool PointTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            float det = -b.Y * c.X + a.Y * (-b.X + c.X) + a.X * (b.Y - c.Y) + b.X * c.Y;
            // A zero determinant means a degenerate triangle, so no point is inside.
            if (det == 0.0f) return false; // Cannot fit a plane to a line.
            float s = (a.Y * c.X - a.X * c.Y + (c.Y - a.Y) * p.X + (a.X - c.X) * p.Y) / det;
            if (s < 0.0f || s > 1.0f) return false; // Behind a, or beyond <bc>
            float t = (a.X * b.Y - a.Y * b.X + (a.Y - b.Y) * p.X + (b.X - a.X) * p.Y) / det;
            // The test is strict, so points on two of the edges count as outside, while s is
            // inclusive.
            return t > 0.0f && (1 - s - t) > 0.0f;
        }

        // Möller–Trumbore intersection algorithm
        public static bool RayTriangle(Vector3 rayOrigin, Vector3 rayDirection, Vector3 a, Vector3 b, Vector3 c)
        {
            var e1 = b - a;
            var e2 = c - a;

            var pvec = Vector3.Cross(rayDirection, e2);

            var det = Vector3.Dot(e1, pvec);

            // Only triangles facing the ray pass: det must be positive. Back faces and parallel
            // rays are rejected.
            if (det < float.Epsilon)
            {
                return false;
            }
            var tvec = rayOrigin - a;
            var u = Vector3.Dot(tvec, pvec);

            // u and v are compared against det unscaled, which avoids the division of the standard
            // form.
            if (u < 0 || u > det)
            {
                return false;
            }
            var qvec = Vector3.Cross(tvec, e1);
            var v = Vector3.Dot(rayDirection, qvec);

            if (v < 0 || u + v > det)
            {
                return false;
            }
            // Only barycentric bounds are checked, not the ray distance, so triangles behind the
            // origin also hit.
            return true;
        }

        // Returns whether or not a ray intersects the circle and stores the point where
        // ray enters circle as t in [0, 1].
        // NOTE: Rays that start in the circle intersect at t = 0.
        // NOTE: Rays that miss are t = 1
        public static bool RayCircle(Vector2 start, Vector2 vec, Vector2 center, float radius, out float t)
        {
            float startToCenterSq = Vector2.LengthSquared(start - center);
            // A value of zero or less means start lies inside or on the circle.
            float aje = startToCenterSq - radius * radius;
            if (aje <= 0)
            {
                t = 0.0f;
                return true;
            }
            float rsq = Vector2.LengthSquared(vec);
            float b = 2 * Vector2.Dot(vec, start - center);
            // Discriminant of |start + t*vec - center|^2 = r^2 in t.
            float delta = b*b - 4*rsq*aje;
            if (delta < 0f)
            {
                t = 1f;
                return false;
            }

            delta = (float)Math.Sqrt(delta);
            // If rsq is zero (a zero vec), this divides by zero.
            float t1 = (-b - delta) / (2*rsq);
            float t2 = (-b + delta) / (2*rsq);

            bool t1ok = t1 >= 0f && t1 <= 1f;
            bool t2ok = t2 >= 0f && t2 <= 1f;

            if (t1ok)
            {
                if (!t2ok || t1 <= t2)
                {
                    t = t1;
                    return true;
                }
            }
            if (t2ok)
            {
                if (!t1ok || t2 <= t1)
                {
                    t = t2;
                    return true;
                }
            }
            t = 1f;
            return false;
        }


        // Returns whether or not point is in polygon.
        public static bool PointPolygon(Vector2 point, Polygon gon)
        {
            // The polygon is triangulated again on every call. The overload that takes indices
            // reuses them.
            List<int> triangleIndices = new List<int>();
            gon.TriangulateByEars(triangleIndices, 0, false);

            int triangles = triangleIndices.Count / 3;
            for (int i = 0; i < triangles; i++)
            {
                int index = i * 3;
                if (PointTriangle(point,
                                   gon.vertices.ElementAt(triangleIndices.ElementAt(index)),
                                   gon.vertices.ElementAt(triangleIndices.ElementAt(index+1)),
                                   gon.vertices.ElementAt(triangleIndices.ElementAt(index+2))))
                {
                    return true;
                }
            }
            return false;
        }

        // Returns whether or not point is in polygon.
        public static bool PointPolygon(Vector2 point, Polygon gon, List<int> triangleIndices)
        {
            int triangles = triangleIndices.Count / 3;
            for (int i = 0; i < triangles; i++)
            {
                int index = i * 3;
                if (PointTriangle(point,
                                   gon.vertices.ElementAt(triangleIndices.ElementAt(index)),
                                   gon.vertices.ElementAt(triangleIndices.ElementAt(index + 1)),
                                   gon.vertices.ElementAt(triangleIndices.ElementAt(index + 2))))
                {
                    return true;
                }
            }
            return false;
        }

        // Appx: http://stackoverflow.com/questions/2922532/determine-whether-a-2d-point-is-within-a-convex-polygon
        // Returns whether or not point is in convex polygon.
        // NOTE: faster but assumes that our gon is convex. If not, this will work on the convex
        // layer of our hull.
        public static bool PointConvexPolygon(Vector2 point, Polygon gon)
        {
            if (gon.vertices.Count <= 2)
            {
                return false;
            }

            // Starting from the last vertex means the closing edge is tested too.
            Vector2 tail = gon.vertices.Last(); // Need vector from last->first to be a part of our set
            float cmin = 0f, cmax = 0f;
            foreach (var vertex in gon.vertices) {
                var vec = vertex - tail;
                var pvec = point - tail;
                var cross = Vector2.Cross(vec, pvec);
                cmin = Math.Min(cross, cmin);
                cmax = Math.Max(cross, cmax);
                // Zero crosses do not change the sign, so points on an edge count as inside.
                if (cmin * cmax < 0) {
                    return false; // Opposite sign => not same 
                }
                tail = vertex;
            }
            return true;
        }
        
        public static bool LinePlane3D(Vector3 linePos, Vector3 lineVec, Vector3 planeNormal, float planeDist, out float hitRatio) {
            float vecRatioAgainstNormal = Vector3.Dot(lineVec, planeNormal);
            var absVecRatioAgainstNormal = Math.Abs(vecRatioAgainstNormal);
            // Lines parallel to the plane, or nearly so, report no hit.
            if (absVecRatioAgainstNormal <= float.Epsilon) // Zero has too much jitter
            {
                hitRatio = 0f;
                return false;
            }

            // Solves dot(linePos + t*lineVec, n) = planeDist. The ratio is unbounded, and negative
            // values lie behind linePos.
            hitRatio = (planeDist - Vector3.Dot(linePos, planeNormal)) / vecRatioAgainstNormal;
            return true;
        }

    }
}
