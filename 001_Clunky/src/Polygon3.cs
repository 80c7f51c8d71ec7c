using System;
using System.Collections.Generic;
using System.Linq;

namespace Clunky
{
    /// <summary>
    /// A planar polygon placed in 3D: 2D vertices in alleygon are lifted to z = 0 and moved through
    /// location.
    /// </summary>
    public class Polygon3
    {
        public Polygon alleygon = new Polygon();
        public Location3 location = Location3.Origin;

        public Vector3 GetVertex3(int index)
        {
            var vert2 = alleygon.vertices[index];
            var vert3 = new Vector3(vert2.X, vert2.Y, 0);
            return location.LocalToWorld(vert3);
        }
        public int VertexCount
        {
            get
            {
                return alleygon.vertices.Count;
            }
        }

        // search for -Breaking into monotonics-
        // to learn about this.
        public List<Polygon3> BreakIntoMonotonic()
        {
            // Every piece shares this polygon's location, so the pieces stay in the same plane and
            // frame.
            var bigga = alleygon.BreakIntoMonotonic();
            var returnList = new List<Polygon3>(bigga.Count);
            foreach (Polygon poly in bigga)
            {
                var monoPoly = new Polygon3();
                monoPoly.alleygon = poly;
                monoPoly.location = location;
                returnList.Add(monoPoly);
            }
            return returnList;
        }
        public Vector3 ComputeNormal()
        {
            // Fewer than three vertices cannot span a plane, so Vector3.Forward is the fallback.
            if (VertexCount < 3)
                return Vector3.Forward;
            var normal = Vector3.Zero;
            var v0 = GetVertex3(0);
            var a = Vector3.Zero;
            // Find the first vertex that differs from vertex 0, so a repeated first point does not
            // give a zero edge.
            int i = 1;
            while (i < VertexCount)
            {
                a = GetVertex3(i) - v0;
                if (a.LengthSquared() > 0)
                {
                    i++;
                    break;
                }
                i++;
            }
            // Scan on for a vertex not collinear with v0 and a. For (0,0,0), (1,0,0), (2,0,0),
            // (1,1,0) the cross product is zero until the last vertex.
            while (i < VertexCount)
            {
                var b = GetVertex3(i) - v0;
                normal = Vector3.Cross(a, b);
                if (normal.LengthSquared() > 0.0f)
                {
                    normal.Normalize();
                    return normal;
                }
                i++;
            }
            // Every vertex lies on one point or one line, so there is no defined normal.
            return Vector3.Forward;
        }
    }
}
