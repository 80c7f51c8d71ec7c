using System;

namespace Clunky
{
	/// <summary>
	/// A full-screen cover drawn over everything for scene changes. A Do...Transition covers the screen
	/// (IsNotFullyObscured turns false once it is covered), then holds it until SignalGo, then
	/// uncovers it (IsInTransition turns false once the screen is clear). Flashes and the vision
	/// transition give themselves the go after a short hold. Starting a transition while another runs
	/// replaces it, going on from how much of the screen is covered now.
	/// </summary>
	public static class ScreenTransition
	{
		/// <summary>
		/// The two ends of a transition: In is the screen covered, Out is the screen clear.
		/// </summary>
		public enum End
		{
			In,
			Out,
		}

		public enum Status
		{
			None,
			LerpingIn,
			UnderwaterLong,	// the long covering of DoEnterGameTransition
			WaitingForGo,
			LerpingOut,
		}

		/// <summary>
		/// The end the cover is heading for. Every Do...Transition sets In and SignalGo sets Out. A script
		/// may set it itself: the screen then fades to black (In) or back (Out) without holding for a
		/// go, and IsInTransition stays true until the cover has reached that end.
		/// </summary>
		public static End start = End.Out;

		private enum Look
		{
			Fade,	// the whole screen in one colour
			Bands,	// battle: bands slide across from alternate sides
			Burst,	// egg: a rectangle grows out of the egg, then fades
		}

		private const float standardSeconds = 1.0f;
		private const float fastSeconds = 0.25f;
		private const int battleBandCount = 8;
		private const float coverDepth = 1.0f;	// above the comic panels, the load spinner and the GUI
		private static readonly Color eggColor = new Color(1f, 0.85f, 0.3f);

		private static Status status = Status.None;
		private static float amount = 0f;	// 0 is the screen clear, 1 fully covered
		private static float inSeconds = standardSeconds;
		private static float holdSeconds = 0f;
		private static float outSeconds = standardSeconds;
		private static bool waitsForGo = true;
		private static bool playMusicOnGo = false;
		private static float holdTime = 0f;
		private static Color color = Color.Black;
		private static Look look = Look.Fade;
		private static Vector2 burstCenter;
		private static int lastUpdateFrame = -1;

		public static bool IsInTransition
		{
			get { return status != Status.None || amount != ( start == End.In ? 1f : 0f ); }
		}

		/// <summary>
		/// True until the screen is fully covered, and again once it starts to uncover.
		/// </summary>
		public static bool IsNotFullyObscured
		{
			get { return amount < 1f || status == Status.LerpingOut; }
		}

		public static Status CurrentStatus
		{
			get { return status; }
		}

		/// <summary>
		/// How far the current covering or uncovering has gone, 0 to 1; 0 in the other statuses.
		/// </summary>
		public static float StatusProgress
		{
			get
			{
				switch ( status )
				{
					case Status.LerpingIn:
					case Status.UnderwaterLong:
						return amount;
					case Status.LerpingOut:
						return 1f - amount;
					default:
						return 0f;
				}
			}
		}

		public static void Init()
		{
			status = Status.None;
			amount = 0f;
			start = End.Out;
			playMusicOnGo = false;
		}

		/// <summary>
		/// Lets a held transition uncover the screen. Given before the screen is covered, the cover
		/// still closes fully (for one frame at least) before it opens.
		/// </summary>
		public static void SignalGo()
		{
			start = End.Out;
		}

		/// <summary>
		/// Black fade, held for the go. With playMusic, the go also starts the song queued with
		/// Sound.LoadNextMusic (the next map's music, say), if any.
		/// </summary>
		public static void DoStandardScriptTransition( bool playMusic = true )
		{
			Begin( Color.Black, Look.Fade, standardSeconds, standardSeconds, true, 0f );
			playMusicOnGo = playMusic;
		}

		public static void DoFastScriptTransition()
		{
			Begin( Color.Black, Look.Fade, fastSeconds, fastSeconds, true, 0f );
		}

		/// <summary>
		/// Black at once, held for the go, then a fade back.
		/// </summary>
		public static void DoCutInFadeOutTransition()
		{
			Begin( Color.Black, Look.Fade, 0f, standardSeconds, true, 0f );
		}

		/// <summary>
		/// A fade to black, held for the go, then the screen is clear at once.
		/// </summary>
		public static void DoFadeInCutOutTransition()
		{
			Begin( Color.Black, Look.Fade, standardSeconds, 0f, true, 0f );
		}

		/// <summary>
		/// The loading screen's quick close once the level is loaded.
		/// </summary>
		public static void DoFastLoadEndTransition()
		{
			Begin( Color.Black, Look.Fade, fastSeconds, standardSeconds, true, 0f );
		}

		public static void DoBattleTransition()
		{
			Begin( Color.Black, Look.Bands, standardSeconds, 0.5f, true, 0f );
		}

		/// <summary>
		/// A slow fade to white, held for the go.
		/// </summary>
		public static void DoBellTransition()
		{
			Begin( Color.White, Look.Fade, 2.0f, standardSeconds, true, 0f );
		}

		/// <summary>
		/// A long fade to white (status UnderwaterLong while it covers), held for the go.
		/// </summary>
		public static void DoEnterGameTransition()
		{
			Begin( Color.White, Look.Fade, 3.0f, standardSeconds, true, 0f );
			status = Status.UnderwaterLong;
		}

		/// <summary>
		/// White at once, a moment's hold, then a long fade back; needs no go.
		/// </summary>
		public static void DoVisionTransition()
		{
			Begin( Color.White, Look.Fade, 0f, 2.0f, false, 0.5f );
		}

		public static void DoFlashTransition()
		{
			DoFlash( Color.White );
		}

		/// <summary>
		/// The colour at once, a blink's hold, then a quick fade back; needs no go.
		/// </summary>
		public static void DoFlash( Color flashColor )
		{
			Begin( flashColor, Look.Fade, 0f, 0.5f, false, 0.1f );
		}

		/// <summary>
		/// A golden flash that bursts out of the egg to fill the screen, then fades; needs no go.
		/// </summary>
		public static void DoEggFlash( Thing egg )
		{
			Begin( eggColor, Look.Burst, 0.3f, standardSeconds, false, 0.2f );
			burstCenter = Camera.WorldToPixel( egg.Position );
		}

		public static void Update()
		{
			// A state that lets the one beneath it update can have both calling here in one frame; the
			// cover moves once per frame.
			if ( lastUpdateFrame == Game.frameCount )
			{
				return;
			}
			lastUpdateFrame = Game.frameCount;

			float dt = Game.FrameDeltaTime;
			switch ( status )
			{
				case Status.None:
					// Only a script setting start itself moves the cover from here.
					if ( start == End.In && amount < 1f )
					{
						Begin( Color.Black, Look.Fade, standardSeconds, standardSeconds, false, 0f );
					}
					else if ( start == End.Out && amount > 0f )
					{
						status = Status.LerpingOut;
					}
					break;

				case Status.LerpingIn:
				case Status.UnderwaterLong:
					amount = inSeconds > 0f ? Math.Min( amount + dt / inSeconds, 1f ) : 1f;
					if ( amount >= 1f )
					{
						// A transition started by setting start rests covered without waiting for a go.
						status = waitsForGo || holdSeconds > 0f || start == End.Out ? Status.WaitingForGo : Status.None;
						holdTime = 0f;
					}
					break;

				case Status.WaitingForGo:
					holdTime += dt;
					if ( !waitsForGo && holdTime >= holdSeconds )
					{
						start = End.Out;
					}
					if ( start == End.Out )
					{
						status = Status.LerpingOut;
						if ( playMusicOnGo )
						{
							playMusicOnGo = false;
							Sound.PlayNextMusic();
						}
					}
					break;

				case Status.LerpingOut:
					amount = outSeconds > 0f ? Math.Max( amount - dt / outSeconds, 0f ) : 0f;
					if ( amount <= 0f )
					{
						status = Status.None;
					}
					break;
			}
		}

		public static void Draw()
		{
			if ( amount <= 0f )
			{
				return;
			}

			FloatRectangle screen = TheGraphics.ViewportBounds.ToFloatRectangle();
			switch ( look )
			{
				case Look.Fade:
					GUI.DrawRect( GUI.theSpriteBatch, screen, Faded( color, amount ), coverDepth );
					break;

				case Look.Bands:
				{
					float bandHeight = screen.Height / battleBandCount;
					float width = screen.Width * amount;
					for ( int i = 0; i < battleBandCount; i++ )
					{
						float left = i % 2 == 0 ? screen.Left : screen.Right - width;
						// One extra pixel keeps rounding from leaving a seam between bands.
						GUI.DrawRect( GUI.theSpriteBatch, new FloatRectangle( left, screen.Top + i * bandHeight, width, bandHeight + 1f ), color, coverDepth );
					}
					break;
				}

				case Look.Burst:
					if ( status == Status.LerpingIn )
					{
						FloatRectangle burst = new FloatRectangle( Vector2.Lerp( burstCenter, screen.corner0, amount ), Vector2.Lerp( burstCenter, screen.corner1, amount ) );
						GUI.DrawRect( GUI.theSpriteBatch, burst, color, coverDepth );
					}
					else
					{
						GUI.DrawRect( GUI.theSpriteBatch, screen, Faded( color, amount ), coverDepth );
					}
					break;
			}
		}

		private static void Begin( Color newColor, Look newLook, float newInSeconds, float newOutSeconds, bool newWaitsForGo, float newHoldSeconds )
		{
			color = newColor;
			look = newLook;
			inSeconds = newInSeconds;
			outSeconds = newOutSeconds;
			waitsForGo = newWaitsForGo;
			holdSeconds = newHoldSeconds;
			playMusicOnGo = false;
			start = End.In;
			holdTime = 0f;

			if ( inSeconds > 0f )
			{
				status = Status.LerpingIn;
			}
			else
			{
				// A cut: covered this very frame.
				amount = 1f;
				status = Status.WaitingForGo;
			}
		}

		/// <summary>
		/// The GUI batch blends premultiplied colour, so all four channels are scaled.
		/// </summary>
		private static Color Faded( Color c, float alpha )
		{
			return new Color( (int)( c.R * alpha ), (int)( c.G * alpha ), (int)( c.B * alpha ), (int)( c.A * alpha ) );
		}
	}
}
