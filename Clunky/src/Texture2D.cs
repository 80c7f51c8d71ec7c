/*
 * Wraps an XNA texture, either created blank at a given size or adopted from an existing XNA
 * texture, and exposes its bounds, pixel upload and disposal. The size constructor takes the
 * device from TheGraphics, so TheGraphics.Init must have run and the device must exist before it
 * is used.
 */
using XnaTexture2D = Microsoft.Xna.Framework.Graphics.Texture2D;


namespace Clunky
{
    public class Texture2D
    {
        private Texture2D() { }

        public Texture2D(int width, int height)
        {
            xnaTexture2D = new XnaTexture2D(
                TheGraphics.XnaDeviceManager.GraphicsDevice,
                width,
                height);
        }

        public void SetData(Microsoft.Xna.Framework.Color[] data)
        {
            xnaTexture2D.SetData(data);
        }

        public static Texture2D FromXnaTexture2D(XnaTexture2D x)
        {
            if (x != null)
            {
                // A null XNA texture yields null rather than an empty wrapper.
                return new Texture2D() { xnaTexture2D = x };
            }
            return null;
        }

        public FloatRectangle Bounds
        {
            get
            {
                return FloatRectangle.FromXnaRectangle(xnaTexture2D.Bounds);
            }
        }

        XnaTexture2D xnaTexture2D;
        public XnaTexture2D XnaTexture2D
        {
            get
            {
                return xnaTexture2D;
            }
            set
            {
                xnaTexture2D = value;
            }
        }

        public void Dispose()
        {
            xnaTexture2D.Dispose();
        }
    }
}
