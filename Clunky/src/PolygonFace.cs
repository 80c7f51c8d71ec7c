/*
 * Adds a depth, a group byte and a color, purple by default, to a polygon.
 */
namespace Clunky
{
    public class PolygonFace : Polygon
    {
        public float depth;
        public byte group;
        public Color color = Color.Purple;

        public PolygonFace() { }
        /// <summary>
        /// base(other) copies the polygon part before the body sets these fields.
        /// </summary>
        public PolygonFace(PolygonFace other)
            : base(other)
        {
            // The copy carries color, depth and group.
            color = other.color;
            depth = other.depth;
            group = other.group;
        }
    }
}
