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
            // Sum the fan cross products about v0, so the total follows the polygon's winding even
            // when some corners are reflex. For (0,0,0), (1,0,0), (2,0,0), (1,1,0) only the last
            // triangle adds to it.
            for (int j = 1; j + 1 < VertexCount; j++)
            {
                var p = GetVertex3(j) - v0;
                var b = GetVertex3(j + 1) - v0;
                normal = normal - Vector3.Cross(b, p);
            }
            if (normal.LengthSquared() > 0.0f)
            {
                normal.Normalize();
                return normal;
            }
            // Every vertex lies on one point or one line, so there is no defined normal.
            return Vector3.Forward;
        }
    }
}
