#region Using Directives

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Input;

#endregion

namespace Clunky
{

	/// <summary>
	///	Convenient wrapper for TheInput so we can still use it as a static-looking class
	/// </summary>
	public class KeyboardState
	{
		// CLASS MEMBERS:

		private Microsoft.Xna.Framework.Input.KeyboardState ks;


		/// <summary>
		///	Constructor
		/// </summary>
		private KeyboardState( Microsoft.Xna.Framework.Input.KeyboardState xnaKs )
		{
			ks = xnaKs;
		}

		/// <summary>
		///	Get the current state of your keyboard as it is polled externally.
		/// </summary>
		public static KeyboardState GetCurrent()
		{
			Microsoft.Xna.Framework.Input.KeyboardState xnaKs = Microsoft.Xna.Framework.Input.Keyboard.GetState();
			return new KeyboardState( xnaKs );
		}

		/// <summary>
		///	
		/// </summary>
		public bool IsKeyDown( Keys key )
		{
			return ks.IsKeyDown( key );
		}
	}

	/// <summary>
	///	Convenient wrapper for TheInput so we can still use it as a static-looking class
	/// </summary>
	public struct MouseState
	{
		// CLASS MEMBERS:

		private Microsoft.Xna.Framework.Input.MouseState ms;
		/// <summary>
		/// Worked out once when the struct is built, so a later window resize does not change it.
		/// </summary>
		private IntVector2 viewportRelativeMousePosition;


		/// <summary>
		///	Constructor
		/// </summary>
		public MouseState( Microsoft.Xna.Framework.Input.MouseState ms)
		{			
			this.ms = ms;

			//
			// derive viewport cords from window cords		
			//
			IntRectangle viewport = TheGraphics.ViewportBounds;

			IntRectangle window;
			if( Game.gameInstance != null )
			{
				window = Game.gameInstance.WindowInnerBounds;
			}
			else
			{
				// With no game instance the scale is 1:1, so X and Y equal the raw window
				// position.
				window = viewport; // yeah if there's no game instance then glhf
			}

			// Turns window pixels into viewport pixels: with a 320-wide viewport in a 960-wide
			// window, X 480 becomes 160. A window of zero width or height gives a division by zero
			// here.
			viewportRelativeMousePosition = new IntVector2(
				TheMath.FloatToInt( (float)(ms.X * viewport.Width) / (float)window.Width, FloatToIntConversion.Round ),
				TheMath.FloatToInt( (float)(ms.Y * viewport.Height) / (float)window.Height, FloatToIntConversion.Round ));
		}
        public static bool operator !=( MouseState left, MouseState right )
        {
            // Equality looks only at the raw XNA state, so two states at the same raw position
            // count as equal even if the window scale changed between them.
            return left.ms != right.ms;
        }
        public static bool operator ==( MouseState left, MouseState right )
        {
            return left.ms == right.ms;
        }

		public ButtonState LeftButton { get{ return ms.LeftButton; } }
		public ButtonState MiddleButton { get{ return ms.MiddleButton; } }
		public ButtonState RightButton { get{ return ms.RightButton; } }
		public int ScrollWheelValue { get{ return ms.ScrollWheelValue; } }
		/// <summary>
		/// window-relative
		/// </summary>
		public int X { get{ return viewportRelativeMousePosition.X; } }
		/// <summary> 
		/// window-relative
		/// </summary>
		public int Y { get{ return viewportRelativeMousePosition.Y; } }
		/// <summary>
		/// non-window-relative
		/// </summary>
		public int TrueX { get{ return ms.X; } }
		/// <summary> 
		/// non-window-relative
		/// </summary>
		public int TrueY { get{ return ms.Y; } }
		public ButtonState XButton1 { get{ return ms.XButton1; } }
		public ButtonState XButton2 { get{ return ms.XButton2; } }


		public override bool Equals( object obj )
		{
			// Another Clunky MouseState is compared by its raw XNA state, the same as ==; anything
			// else is compared with the raw XNA state directly.
			if( obj is MouseState )
				return ms == ((MouseState)obj).ms;
			return ms.Equals( obj );
		}
		public override int GetHashCode()
		{
			return ms.GetHashCode();
		}
		public override string ToString()
		{
			return ms.ToString();
		}

		/// <summary>
		///	Get the current mouse state.  This function will be the new way to get the mouse through Caviar.
		///	The only place to access it is here, but it first calls GetState() internally.
		/// </summary>
		public static MouseState GetCurrent()
		{
			Microsoft.Xna.Framework.Input.MouseState xnaMs = Microsoft.Xna.Framework.Input.Mouse.GetState();
			return new MouseState( xnaMs );
		}
	}

}
