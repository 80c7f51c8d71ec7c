/*
 * Holds drawing settings: an optional texture, shininess, opacity, a lighting flag and a mode that
 * starts as Colored.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
    public class RenderMaterial
    {
        public enum Modey
        {
            Blank,
            Colored,
            Textured,
        }

        public Texture2D texture = null;
        public float shininess = 0.1f;
        public float opacity = 1;
        public bool isLit = true;
        public Modey modey = Modey.Colored;
    }
}
