using System;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using System.Reflection;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Diagnostics;
using System.IO;

namespace Clunky
{
	public static class Game
	{
		public static GameOSHandle gameInstance = null;
		public static readonly string versionText = "v1.08";
		public static readonly string configFileLocation = "config.ini";

		/// <summary>
		/// The top of the stack is the front state; Update, the draw passes and crash logging all
		/// walk it from top to bottom.
		/// </summary>
		public static Stack<IGameState> theFuckShitStack = new Stack<IGameState>();
		/// <summary>
		/// Starts and stops are queued here and applied at the end of EndDraw, so states can
		/// request changes mid-frame without disturbing the walk over the stack.
		/// </summary>
		public static List<IGameState> pendingStarts = new List<IGameState>();
		public static List<IGameState> pendingStops = new List<IGameState>();

		public static CultureInfo textParseCulture = null;
		public static SpriteFont debugFont = null;

		//	game config
		public static Dictionary<string, string> iniFile = null;

		//	per-frame info
		public static int frameCount = 0;
		public static bool isExiting = false;
		public static bool pendingExit = false;

		//	Debugging
		public static bool showFps = false;
		public static bool showTotalMB = false;
		public static bool showCursorAndResolutionInfo = false;
		/// <summary>
		/// Cleared at the start of Update and set again at the end of EndDraw, so it reads false
		/// between the two.
		/// </summary>
		public static bool hasDrawnFrame = true;//	This is useful for knowing if a gameinstance (such as sound nodes) should play sounds, since they might be called during a loadmap call (which can't be per-frame dependent).


		private static GameClock clock;

		// NOTE: You must call this function to store all state required by the engine
		[SecurityPermission( SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain )]
		public static void PreInit( GameOSHandle aGameInstance )
		{
			// Fixed culture so parsing config text does not depend on the player's regional
			// settings.
			Game.textParseCulture = CultureInfo.CreateSpecificCulture( "en-US" );

			// Hooked first so a failure anywhere later in startup still produces a crash report.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler( OnCrash );

			gameInstance = aGameInstance;
			// A missing or unreadable file gives an empty dictionary, never null.
			iniFile = IniFiley.Load( configFileLocation );

			//	Get values
			int width = 1920;
			int height = 1080;
			bool fullscreen = true;

			// The ini values are not read here; the size is always 1920x1080 in full screen.
			TheGraphics.Init( aGameInstance, width, height, fullscreen );
		}

		public static void Init()
		{
			int width = TheGraphics.XnaDeviceManager.PreferredBackBufferWidth;
			int height = TheGraphics.XnaDeviceManager.PreferredBackBufferWidth;
			int desktopWidth = TheGraphics.XnaDeviceManager.GraphicsDevice.DisplayMode.Width;
			int desktopHeight = TheGraphics.XnaDeviceManager.GraphicsDevice.DisplayMode.Height;

			// Runs after PreInit has created the graphics device, since Init reads its display
			// mode.
			gameInstance.SetWindowPosition(IntVector2.Zero);

			gameInstance.Activated += OnGainedFocus;
			gameInstance.Deactivated += OnLostFocus;
			gameInstance.Exiting += OnExiting;
			gameInstance.MouseDown += gameInstance_MouseDown;

			//	Init all the managers
			SharedContentManager.Init();
			debugFont = AssetStorage.LoadSpriteFont( "Fonts/Juni14" );

			DebugRender.Init();
			FileSystem.Init();
			Profile.Init();

			Mouse.Init();
			Keyboard.Init();

			ImageDepot.Init();
			SoundEffectDepot.Init();
			AnimDepot.Init();

			GUI.Init();
			Net.Init();
			Sound.Init();
			// Loaded after the managers above, because AssetStorage needs SharedContentManager
			// initialised first.
			SpriteBatch.defaultShader = AssetStorage.LoadShader( "Shaders/SpriteBatchDefaultEffect" );
		}

		static void gameInstance_MouseDown( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			if ( e.Button == System.Windows.Forms.MouseButtons.Left )
			{
				Mouse.OnLeftMouseDownEvent();
			}
		}

		public static void Shutdown()
		{
			AsyncLoad.Shutdown();
			Sound.Shutdown();
		}

		private static void OnGainedFocus( object sender, EventArgs e )
		{
		}

		private static void OnLostFocus( object sender, EventArgs e )
		{
		}

		private static void OnExiting( object sender, EventArgs e )
		{
			// Closing the window skips the pending-exit path and stops every state at once.
			ExitImmediately();
		}

		public static void ExitSafely()
		{
			// Deferred: the exit happens at the end of the next Update, after the state stack has
			// run for that frame.
			pendingExit = true;
		}

		public static void ExitImmediately()
		{
			isExiting = true;
			// States are stopped before Exit so each gets OnStop while the game object is still
			// alive.
			StopAllStates();
			if ( gameInstance != null )
			{
				gameInstance.Exit();
				gameInstance = null;
			}
		}

		//	Call this once per frame with the game clock
		public static void Update( GameClock newClock )
		{
			hasDrawnFrame = false;

			clock = newClock;

			Mouse.Update();
			Keyboard.Update();

			Net.Update();

			// Alt+Enter toggles full screen, only while the window is in the foreground.
			if ( HasFocus && Keyboard.WasKeyPressedThisFrame( Keys.Enter ) && Keyboard.IsHoldingAlt )
			{
				TheGraphics.SetFullScreen( !TheGraphics.IsFullScreen );
			}

			//	update gui
			GUI.Update();

			//	update the state stack (from top to bottom (until one says no))
			//	because we sometimes need to change the stack while updating,
			//	we make a copy and keep track of what's still safe.
			IGameState[] stateStackCopy = theFuckShitStack.ToArray();

			// Iterating over the copy means states pushed or removed during this loop do not break
			// the enumeration; changes queued by StartState or StopState wait until EndDraw.
			foreach ( IGameState state in stateStackCopy )
			{
				state.Update();

				// A state that blocks updates stops every state beneath it from updating this
				// frame.
				if ( !state.ShouldAllowUpdateBeneath )
				{
					break;
				}
			}

			AnimPlayer.MakeEmWiggle();//	wiggle wiggle wiggle mf!
			Sound.Update();

			Mouse.UpdateEndOfFrame();
			frameCount++;

			if ( pendingExit )
				ExitImmediately();
		}

		public static void BeginDraw()
		{
			Pro pro = Pro.Start( "TheGame.BeginDraw" );
			TheGraphics.ClearScreen();

			DebugRender.BeginFrame();
			GUI.BeginDraw();

			if ( Game.showFps )
			{
				float fdt = FrameDeltaTime;

				//	smooth the framerate display a little
				float amountToChange = TheMath.Limit( 1.0f * fdt, 0.0f, 1.0f );
				smoothedFrameDeltaTime = TheMath.Lerp( smoothedFrameDeltaTime, fdt, amountToChange );

				//	But if the game has been laggy for a while, instantly switch
				if ( Math.Abs( smoothedFrameDeltaTime - fdt ) > 0.066666670f )
				{
					smoothedFrameDeltaTime = fdt;
				}

				int fps = TheMath.FloatToInt( 1.0f / smoothedFrameDeltaTime, FloatToIntConversion.Round );
				string focusText = HasFocus ? "" : " (lost focus)";
				DebugRender.DrawTopLeft( "FPS = " + fps + focusText );
			}
			if ( Game.showTotalMB )
			{
				//	Add our boring old code-based memory usage:
				float totalBytes = System.GC.GetTotalMemory( false );//	Using false so we do not block.
				// 1048576 = 1024 * 1024 bytes per MB.
				float totalMB = totalBytes / 1048576.0f;
				DebugRender.DrawTopLeft( "Total MB = " + totalMB.ToString( "0.00" ) );

				//	Add our textures, which are big and useful to watch:
				if ( !AsyncLoad.IsLoading )
				{
					//	getting this per-frame during a load can break the config, so avoid it then.
					float imageBytes = ImageDepot.GetTotalImageBytes();
					float imageMB = imageBytes / 1048576.0f;
					DebugRender.DrawTopLeft( "Image MB = " + imageMB.ToString( "0.00" ) );
				}
				else
				{
					DebugRender.DrawTopLeft( "Image MB = can't detect while loading" );
				}
			}

			if ( Game.showCursorAndResolutionInfo )
			{
				var sprites = GUI.theSpriteBatch;
				GUI.DrawRectOutline( sprites, new FloatRectangle( Mouse.Position.ToVector2(), Mouse.Position.ToVector2() + new Vector2( 10, 10 ) ), 1.5f, Color.White );

				DebugRender.DrawTopLeft( "fake = " + Mouse.Position + "\ntrue = " + new IntVector2( Mouse.mouseState.TrueX, Mouse.mouseState.TrueY )
					+ "\nviewport = " + TheGraphics.ViewportBounds + "\ntrue viewport = " + TheGraphics.TrueViewportBounds
					+ "\nDisplay = " + TheGraphics.XnaDeviceManager.GraphicsDevice.DisplayMode.Width + ", " + TheGraphics.XnaDeviceManager.GraphicsDevice.DisplayMode.Height );
			}

			// The three draw passes must share the same ShouldAllowDrawBeneath cut-off so a state
			// never gets EndDraw without Draw.
			foreach ( IGameState state in theFuckShitStack )
			{
				state.BeginDraw();

				if ( !state.ShouldAllowDrawBeneath )
				{
					break;
				}
			}

			pro.Stop();
		}

		public static void Draw()
		{
			Pro pro = Pro.Start( "TheGame.Draw" );

			foreach ( IGameState state in theFuckShitStack )
			{
				state.Draw();

				if ( !state.ShouldAllowDrawBeneath )
				{
					break;
				}
			}

			pro.Stop();
		}

		public static void EndDraw()
		{
			Pro pro = Pro.Start( "TheGame.EndDraw" );

			foreach ( IGameState state in theFuckShitStack )
			{
				state.EndDraw();

				if ( !state.ShouldAllowDrawBeneath )
				{
					break;
				}
			}

			GUI.EndDraw();
			DebugRender.EndFrame();

			hasDrawnFrame = true;

			//	Handle pending pushes, pops, and removals
			{
				//	Create copies (so there is no loop change error) and then clear out the pending lists
				IGameState[] stops = pendingStops.ToArray();
				IGameState[] starts = pendingStarts.ToArray();

				pendingStarts.Clear();
				pendingStops.Clear();//	have to set this after we store the values in array copies since it would wipe them out

				//	Handle pending pops (and removals)
				foreach ( IGameState state in stops )
				{
					StopStateImmedate( state );
				}

				//	Handle pending pushes
				foreach ( IGameState state in starts )
				{
					StartStateImmediate( state );
				}

				pro.Stop();
			}
		}

		public static void StartState( IGameState state )
		{
			// Removing from both lists first means the last request for a state wins and it is
			// queued at most once.
			pendingStarts.Remove( state );
			pendingStops.Remove( state );
			pendingStarts.Add( state );
		}

		public static void StartStateImmediate( IGameState newState )
		{
			pendingStarts.Remove( newState );
			pendingStops.Remove( newState );

			//	Suspend the current state (assuming it's not a dup)
			if ( Game.theFuckShitStack.Count > 0 )
			{
				// Starting the state already on top does nothing: no suspend, no restart.
				if ( Game.theFuckShitStack.First() != newState )
				{
					IGameState currentState = Game.theFuckShitStack.First();
					currentState.OnSuspend();

					//	Pop to the state if it already exists
					if ( Game.theFuckShitStack.Contains( newState ) )
					{
						// Stack.ToList yields top to bottom; reversing restores bottom to top so
						// the new Stack keeps the original order before the state is pushed back
						// on top.
						List<IGameState> list = Game.theFuckShitStack.ToList();
						list.Remove( newState );
						list.Reverse();
						Game.theFuckShitStack = new Stack<IGameState>( list );
						Game.theFuckShitStack.Push( newState );
						// A state already on the stack gets OnResume instead of OnStart.
						newState.OnResume();
					}
					else//	Otherwise push a new state
					{
						Game.theFuckShitStack.Push( newState );
						newState.OnStart();
					}
				}
			}
			else//	This is the first state
			{
				Game.theFuckShitStack.Push( newState );
				newState.OnStart();
			}
		}

		public static void StopState( IGameState state )
		{
			pendingStarts.Remove( state );
			pendingStops.Remove( state );
			pendingStops.Add( state );
		}

		public static void StopStateImmedate( IGameState state )
		{
			pendingStarts.Remove( state );
			pendingStops.Remove( state );

			//	Remove from the gamestack and disable
			if ( theFuckShitStack.Contains( state ) )
			{
				//	See if the state we're removing is the top state
				if ( theFuckShitStack.First() == state )
				{
					theFuckShitStack.Pop();
					// The new top is read before OnStop, so a state pushed during OnStop fails the
					// check below and the old one is not resumed.
					IGameState newCurrentState = theFuckShitStack.FirstOrDefault();
					state.OnStop();
					if ( theFuckShitStack.Count > 0 && theFuckShitStack.First() == newCurrentState )
					{
						newCurrentState.OnResume();
					}
				}
				else//	Do costly removal
				{
					List<IGameState> list = theFuckShitStack.ToList();
					list.Remove( state );
					// Same reversal as in StartStateImmediate; a state below the top is removed
					// without suspending or resuming anything.
					list.Reverse();
					theFuckShitStack = new Stack<IGameState>( list );

					state.OnStop();
				}
			}
		}

		public static void StopStateAndAllOfTheAbove( IGameState state )
		{
			// Pops and stops every state above the given one, then the state itself; the one
			// beneath is resumed only if OnStop left it on top.
			while ( theFuckShitStack.Contains( state ) )
			{
				IGameState currentState = theFuckShitStack.Pop();
				IGameState newCurrentState = theFuckShitStack.FirstOrDefault();
				currentState.OnStop();
				if ( currentState == state )
				{
					if ( theFuckShitStack.Count > 0 && theFuckShitStack.First() == newCurrentState )
					{
						newCurrentState.OnResume();
					}
					break;
				}
			}
		}

		public static void StopAllStates()
		{
			while ( theFuckShitStack.Count > 0 )
			{
				IGameState state = theFuckShitStack.Pop();
				state.OnStop();
			}
		}

		public static bool IsConfigOptionTrue( string option )
		{
			string value;
			if ( iniFile.TryGetValue( option.ToLower(), out value ) )
			{
				value = value.Trim().ToLower();
				// Only "true" or "1", in any case and with surrounding space, counts as true;
				// missing keys are false.
				return value == "true" || value == "1";
			}
			else
				return false;
		}

		public static bool HasFocus
		{
			get
			{
				// Compared against the OS foreground window, so a child dialog in front counts as
				// no focus.
				return GetForegroundWindow() == Game.gameInstance.XnaGame.Window.Handle;
			}
		}

		[DllImport( "user32.dll" )]
		private static extern bool SetForegroundWindow( IntPtr hWnd );

		[DllImport( "user32.dll" )]
		private static extern IntPtr GetForegroundWindow();

		private static int forceModalRefCount = 0;

		public static void StartForceModal()
		{
			forceModalRefCount++;
		}

		public static void StopForceModal()
		{
			forceModalRefCount--;
			// Extra stops are clamped so the count never goes negative and unbalanced calls cannot
			// leave modal mode stuck on.
			if ( forceModalRefCount < 0 )
			{
				forceModalRefCount = 0;
			}
		}

		public static bool IsForcingModal
		{
			get
			{
				return forceModalRefCount > 0;
			}
		}

		public static GameClock Clock
		{
			get
			{
				return Game.clock;
			}
		}

		public static float FrameDeltaTime
		{
			get
			{
				return (float)Game.clock.DeltaTime.TotalSeconds;
			}
		}

		public static double CurrentTime
		{
			get
			{
				return Game.clock.TotalTime.TotalSeconds;
			}
		}

		private static float smoothedFrameDeltaTime = 0.0f;

		private static void OnCrash( object sender, UnhandledExceptionEventArgs args )
		{
			Exception exception = (Exception)args.ExceptionObject;

			bool createdLogFile = false;
			string fileLocation = null;
			StreamWriter streamW = null;
			try
			{
				string currentDir = Directory.GetCurrentDirectory();
				string crashdir = Path.Combine( currentDir, "crashlogs" );
				if ( !Directory.Exists( crashdir ) )
					Directory.CreateDirectory( crashdir );

				DateTime date = DateTime.Now;
				// Names have one-second resolution; two crashes in the same second share a file
				// and File.CreateText overwrites it.
				string fileName = "crash_" + date.Year + "_" + date.Month + "_" + date.Day
					+ "_" + date.Hour + "_" + date.Minute + "_" + date.Second + ".txt";

				fileLocation = Path.Combine( crashdir, fileName );
				streamW = File.CreateText( fileLocation );

				if ( streamW != null )
				{
					createdLogFile = true;

					streamW.WriteLine( "Exception message: " + exception.Message );
					streamW.WriteLine( "Stack trace:\r\n" + exception.StackTrace + "\r\n[end of stack trace]" );
					streamW.WriteLine( "OS: " + Environment.OSVersion.VersionString );
					streamW.WriteLine( "Language-Region: " + System.Threading.Thread.CurrentThread.CurrentCulture.Name );

					if ( TheGraphics.XnaDeviceManager != null && TheGraphics.XnaDeviceManager.GraphicsDevice != null && TheGraphics.XnaDeviceManager.GraphicsDevice.Adapter != null )
					{
						streamW.WriteLine( "Graphics device: " + TheGraphics.XnaDeviceManager.GraphicsDevice.Adapter.Description );
					}
					else
					{
						streamW.WriteLine( "Graphics device: Not initialized" );
					}

					streamW.WriteLine( "Game Version: " + Game.versionText );

					//	Add our boring old code-based memory usage:
					float totalBytes = System.GC.GetTotalMemory( false );//	Using false so we do not block.
					float totalMB = totalBytes / 1048576.0f;
					streamW.WriteLine( "Memory usage: " + totalMB.ToString( "0.00" ) + " MB" );

					//	Add our textures, which are big and useful to watch:
					float imageBytes = ImageDepot.GetTotalImageBytes();
					float imageMB = imageBytes / 1048576.0f;
					streamW.WriteLine( "Texture memory usage: " + imageMB.ToString( "0.00" ) + " MB" );

					//	Execution time:
					float time = ( Game.clock != null ) ? (float)Game.clock.TotalTime.TotalSeconds : 0.0f;
					streamW.WriteLine( "Execution time: " + time.ToString( "0.00" ) + " seconds" );

					//	Engine version
					//	NOTE: this will not write correctly unless you have set your AssemblyVersion like so:
					//	[assembly: AssemblyVersion( "1.0.0.0" )]
					streamW.WriteLine( "Clunky Engine Version: " + typeof( Game ).Assembly.GetName().Version.ToString() );

					//	Game states

					if ( Game.theFuckShitStack != null && Game.theFuckShitStack.Count > 0 )
					{
						IGameState topState = Game.theFuckShitStack.Peek();
						streamW.WriteLine( "Game state: " + topState.GetType().FullName );

						// Every state, not just the top, gets to append its own details.
						foreach ( IGameState state in theFuckShitStack )
						{
							state.WriteCrashInfo( streamW );
						}
					}
					else
					{
						streamW.WriteLine( "Top state: none" );
					}
				}
			}
			catch ( Exception )
			{
				//	What should we do here? an exception thrown during an exception handler?
			}
			finally
			{
				if ( streamW != null )
					streamW.Close();
			}
			// Leave full screen before the popup so the message box can be seen.
			TheGraphics.SetFullScreen( false );
			Popup.OhShit( "The game crashed :(\nError message: " + exception.Message + "\n" + ( createdLogFile ? "Please send this file to support@game.example:\n" + fileLocation : "" ) );
		}

		public static void SaveConfigFile()
		{
			IniFiley.Save( configFileLocation, iniFile );
		}
	}
}
