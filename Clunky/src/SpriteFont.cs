#region Using Directives


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Clunky
{
    /// <summary>
    /// Wrapper for XNA's SpriteFont type
    /// </summary>
    public class SpriteFont
    {
        // CLASS MEMBERS:

        private Microsoft.Xna.Framework.Graphics.SpriteFont xnaFont;

        // CLASS METHODS:

        /// <summary>
        ///	Constructor
        /// </summary>
        private SpriteFont()
        {

        }

        /// <summary>
        /// 
        /// </summary>
        public static SpriteFont FromXnaSpriteFont( Microsoft.Xna.Framework.Graphics.SpriteFont x )
        {
            // A null XNA font gives a null wrapper, so callers must check the result rather than
            // an empty object.
            if( x != null )
            {
                SpriteFont font = new SpriteFont();
                font.xnaFont = x;
                return font;
            }

            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        public Microsoft.Xna.Framework.Graphics.SpriteFont XnaSpriteFont
        {
            get { return xnaFont; }
        }

        /// <summary>
        /// Size of the given text when drawn with this font
        /// </summary>
        public Vector2 MeasureString( string text )
        {
            // The size is in unscaled game pixels, the same space DrawString uses before the batch
            // transform is applied.
            return Vector2.FromXnaVector2( xnaFont.MeasureString( text ) );
        }
    }
}
