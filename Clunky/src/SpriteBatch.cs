/*
 * Wraps an XNA SpriteBatch so game code draws with Clunky rectangles, vectors and colors, which
 * are converted to XNA forms on each call. Begin opens a front-to-back, alpha-blended batch scaled
 * by TheGraphics.TruePixelPerPixel. It uses one of two prebuilt depth states chosen by useDepth,
 * and the effect set by SetShader or, failing that, the static defaultShader. Draw calls belong
 * between Begin and End, and Flush swaps in a fresh XNA batch and reopens it when one was begun.
 */
#region Using Directives


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

#endregion

namespace Clunky
{
	#region Class SpriteBatch

	/// <summary>
	///		Wrapper for XNA's SpriteBatch type
	/// </summary>
	public class SpriteBatch
	{

        private Microsoft.Xna.Framework.Graphics.SpriteBatch xnaBatch;
        private Microsoft.Xna.Framework.Graphics.Effect xnaEffect;

        /// <summary>
        /// Both depth states write depth; they differ only in the depth test, so toggling useDepth
        /// changes which sprites can be hidden, not what later sprites see.
        /// </summary>
        private DepthStencilState readDepthState;
        private DepthStencilState noReadDepthState;

        public static Shader defaultShader = null;

        private bool isBegun = false;

        public bool useDepth = false;


        /// <summary>
        ///		Constructor.  Creates the xna sprite batch and the depth states.
        /// </summary>
        public SpriteBatch()
        {

            xnaBatch = new Microsoft.Xna.Framework.Graphics.SpriteBatch( TheGraphics.XnaDeviceManager.GraphicsDevice );

            readDepthState = new DepthStencilState();
            {
                readDepthState.DepthBufferEnable = true;
                readDepthState.DepthBufferWriteEnable = true;
                readDepthState.StencilEnable = false;
                // GreaterEqual lets a pixel through only when its depth is at least the value
                // already stored.
                readDepthState.DepthBufferFunction = CompareFunction.GreaterEqual;
            }

            noReadDepthState = new DepthStencilState();
            {
                noReadDepthState.DepthBufferEnable = true;
                noReadDepthState.DepthBufferWriteEnable = true;
                noReadDepthState.StencilEnable = false;
                // Always passes every pixel, so drawing order alone decides what shows.
                noReadDepthState.DepthBufferFunction = CompareFunction.Always;
            }
        }


		/// <summary>
		///	
		/// </summary>
		public void Begin()
		{
			// The default is copied only while no effect is set, so once filled it stays until
			// SetShader changes it; SetShader(null) makes the next Begin take the default again.
			if( xnaEffect == null && defaultShader != null )
			{
				xnaEffect = defaultShader.XnaEffect;
			}

            float resScale = TheGraphics.TruePixelPerPixel;
            // With TruePixelPerPixel of 2, a 16-unit sprite at (10,10) lands at (20,20) and covers
            // 32 pixels; z stays 1 so depth values are untouched.
            Microsoft.Xna.Framework.Matrix transform = Microsoft.Xna.Framework.Matrix.CreateScale( resScale, resScale, 1.0f );

			// useDepth is read only here, so changing it mid-batch takes effect at the next Begin
			// or Flush.
			xnaBatch.Begin( SpriteSortMode.FrontToBack, BlendState.AlphaBlend, null, useDepth ? readDepthState : noReadDepthState, null, xnaEffect, transform );
            // Flush reads this flag to decide whether to reopen the new batch.
            isBegun = true;
		}
		
		
		/// <summary>
		///	
		/// </summary>
		public void End()
		{
            xnaBatch.End();
            isBegun = false;
		}

        /// <summary>
        ///	
        /// </summary>
        public void DrawTexture2D( Texture2D texture, FloatRectangle screenBounds, FloatRectangle sourceBounds, Color tint, float depth )
        {
            SpriteEffects flipEffect = SpriteEffects.None;

            // A rectangle given right-to-left means flip; for example corner0.X of 100 and
            // corner1.X of 50 sets FlipHorizontally.
            if( screenBounds.corner0.X > screenBounds.corner1.X )
            {
               flipEffect = SpriteEffects.FlipHorizontally;
            }

            if( screenBounds.corner0.Y > screenBounds.corner1.Y )
            {
                // OR-ed in so a rectangle reversed on both axes flips both ways.
                flipEffect |= SpriteEffects.FlipVertically;
            }

            xnaBatch.Draw( texture.XnaTexture2D, screenBounds.ToXnaRectangle(), sourceBounds.ToXnaRectangle(), tint.ToXnaColor(), 0.0f, Microsoft.Xna.Framework.Vector2.Zero, flipEffect, depth ); 
           
        }
        
        
        /// <summary>
        ///	
        /// </summary>
        public void DrawTexture2DRotated( Texture2D texture, FloatRectangle screenBounds, FloatRectangle sourceBounds, Color tint, float depth, Vector2 origin, float radians )
        {
			SpriteEffects flipEffect = SpriteEffects.None;

            if( screenBounds.corner0.X > screenBounds.corner1.X )
            {
               flipEffect = SpriteEffects.FlipHorizontally;
            }

            if( screenBounds.corner0.Y > screenBounds.corner1.Y )
            {
                flipEffect |= SpriteEffects.FlipVertically;
            }

            // The origin is passed as given, so rotation pivots there in source texture
            // coordinates rather than at the rectangle's center.
            xnaBatch.Draw( texture.XnaTexture2D, screenBounds.ToXnaRectangle(), sourceBounds.ToXnaRectangle(), tint.ToXnaColor(), radians, origin.ToXnaVector2(), flipEffect, depth );
        }


        /// <summary>
        ///	
        /// </summary>
        public void DrawString( SpriteFont font, string text, Vector2 screenPos, Color color, float depth )
        {
            // Rotation 0 and scale 1 mean text is sized only by the batch transform set in Begin.
            xnaBatch.DrawString( font.XnaSpriteFont, text, screenPos.ToXnaVector2(), color.ToXnaColor(), 0.0f, Microsoft.Xna.Framework.Vector2.Zero, 1.0f, SpriteEffects.None, depth );
        }


        /// <summary>
        ///	Empty out our graphics and draw them to the screen immediately!
        /// </summary>
        public void Flush()
        {
            // The old XNA batch is disposed and replaced with a new one on the same graphics
            // device.
            xnaBatch.Dispose();
            xnaBatch = new Microsoft.Xna.Framework.Graphics.SpriteBatch( TheGraphics.XnaDeviceManager.GraphicsDevice );

            if( isBegun )
            {
                // Reopening keeps the caller's Begin/End pairing intact, so End can still be
                // called afterwards.
                Begin();
            }
        }


        /// <summary>
        /// Set the next shader to use
        /// </summary>
        public void SetShader( Shader shader )
        {
            if( shader != null )
            {
                // Takes effect only at the next Begin or Flush, since the effect is handed to XNA
                // when a batch is opened.
                xnaEffect = shader.XnaEffect;
            }
            else
            {
                xnaEffect = null;
            }
        }

    }

	#endregion

} // end namespace Clunky
