/*
 * Holds two layer references and a polygon. For a four-vertex polygon it tests whether a point
 * lies inside and measures how far the point lies along the polygon's axis. MapLayer.FindLink uses
 * the inside test.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Clunky
{
    public class MapLink
    {
        public MapLayer layer0;
        public MapLayer layer1;
        public Polygon polygon;

        /// <summary>
        /// The axis runs from the midpoint of edge v0-v1 to the midpoint of edge v3-v2. For
        /// example, corners (0,0), (0,10), (20,10), (20,0) give start (0,5) and vector (20,0).
        /// Other vertex counts give zero.
        /// </summary>
        public void ComputeAxis(out Vector2 axisStart, out Vector2 axisVec)
        {
            List<Vector2> verts = polygon.vertices;
            if (verts.Count != 4)
            {
                axisStart = Vector2.Zero;
                axisVec = Vector2.Zero;
                return;
            }

            Vector2 v0 = verts[0];
            Vector2 v1 = verts[1];

            axisStart = (v0 + v1) * 0.5f;
            axisVec = ((verts[3] + verts[2]) * 0.5f) - axisStart;
        }

        /// <summary>
        /// Projects pos onto that axis: pos (5,5) gives 100/400 = 0.25. The result is not clamped
        /// and is zero for a degenerate axis.
        /// </summary>
        public float ComputeRatio(Vector2 pos)
        {
            Vector2 axisStart, axisVec;
            ComputeAxis(out axisStart, out axisVec);

            Vector2 offset = pos - axisStart;
            float lengthSq = axisVec.LengthSquared();
            if (lengthSq < float.Epsilon)
                return 0.0f;

            float dot = Vector2.Dot(offset, axisVec);
            return dot / lengthSq;
        }

        /// <summary>
        /// Splits the quad into triangles v0-v1-v2 and v0-v2-v3.
        /// </summary>
        public bool IsOverlapping(Vector2 pos)
        {
            List<Vector2> verts = polygon.vertices;

            if (verts.Count != 4)
                return false;

            Vector2 v0 = verts[0];
            Vector2 v1 = verts[1];
            Vector2 v2 = verts[2];
            Vector2 v3 = verts[3];

            return Intersect.PointTriangle(pos, v0, v1, v2) || Intersect.PointTriangle(pos, v0, v2, v3);
        }
    }
}
