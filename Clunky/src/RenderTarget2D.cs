/*
 * Wraps an XNA render target created on TheGraphics' graphics device at the given width and
 * height. Because an XNA render target is itself a texture, GetAsTexture2D hands that same object
 * to Texture2D.FromXnaTexture2D for drawing.
 */
#region Using Directives


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace Clunky
{
    public class RenderTarget2D
    {
        private Microsoft.Xna.Framework.Graphics.RenderTarget2D xnaTarget;
        public Microsoft.Xna.Framework.Graphics.RenderTarget2D XnaTarget //bleh
        {
            get { return xnaTarget; }
        }

        public RenderTarget2D( int width, int height )
        {
            xnaTarget = new Microsoft.Xna.Framework.Graphics.RenderTarget2D(
                TheGraphics.XnaDeviceManager.GraphicsDevice,
                width,
                height );
        }


        public Texture2D GetAsTexture2D()
        {
            return Texture2D.FromXnaTexture2D( xnaTarget );
        }

    }
}
