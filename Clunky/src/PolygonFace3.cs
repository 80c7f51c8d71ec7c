/*
 * Adds a color, purple by default, to Polygon3.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Clunky
{
    public class PolygonFace3 : Polygon3
    {
        public Color color = Color.Purple;

        public PolygonFace3()
        {
        }
    }
}
