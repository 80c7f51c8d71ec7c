/*
 * Registers a spawnable desktop template and the desktop Thing it creates, which joins the world's
 * inanimate things and the player's interactables while spawned. TheDesktop finds the first
 * spawned desktop so scripts can switch its Mode through CutToMode, which does nothing when none
 * exists. Draw paints the screen as stacked tinted rectangles over a fixed world-space area,
 * adding a progress bar, or growing the screen toward the whole viewport during a screen
 * transition. Interacting runs a coroutine script that offers to play, seats the player, starts a
 * transition and then opens the legendary menu state or loads the current map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;
namespace TheGame {
	public class GarysDesktopTemplate : SpawnTemplate {
		public GarysDesktopTemplate() { templateID = "GarysDesktop"; name = "Use computer"; }
		public static void Init() {
			var template = new GarysDesktopTemplate();
			Map.spawnFactory.AddTemplate( template );
		}
		public override Thing Spawn( SpawnPoint spawnPoint ) {
			var had = new GarysDesktop( this );
			had.OnSpawn( spawnPoint );
			World.EveryInanimateThing.Add( had );
			return had;
		}
	}
	public class GarysDesktop : Thing {
		/// <summary>
		/// Null when no desktop has been spawned; with several, the first in list order wins.
		/// </summary>
		public static GarysDesktop TheDesktop { get { return (GarysDesktop) World.EveryInanimateThing.FirstOrDefault( thing => thing is GarysDesktop ); } }
		public enum Mode { Off, Blank, ProgressBar, ZoomInBlack, ZoomInWhite, MidGame }
		Mode mode;

		public Mode CurrentMode { get { return mode; } set { mode = value; } }
		/// <summary>
		/// Sets the mode of the desktop in the world, if one has been spawned.
		/// </summary>
		public static void CutToMode( Mode mode ) {
			GarysDesktop desktop = TheDesktop;
			if( desktop != null ) {
				desktop.CurrentMode = mode;
			}
		}
		public float progressBarRatio = 0;

		public GarysDesktop( GarysDesktopTemplate template ) {
			this.spawnTemplate = template;
			this.name = template.name;
		}

		public override void OnSpawn( SpawnPoint spawnPoint ) {
			base.OnSpawn( spawnPoint );
			Player.interacties.Add( this );
			// Until the instructions have been read, the screen shows a progress bar. It is empty
			// only while Bravelix's screen is still off.
			if( Winkali.progress < Winkali.StoryProgress.ReadInstructions ) {
				mode = Mode.ProgressBar;
				progressBarRatio = Bravelix.progress == Bravelix.StoryProgress.ScreenOff ? 0 : 1;
			}
		}

		public override void OnDespawn() {
			Player.interacties.Remove( this );
			base.OnDespawn();
		}

		public override void TryInteract( Player player ) {
			base.TryInteract( player );
			Script.StartScript( InteractScript( player ) );
		}

		public override bool TryBreakInteract( Player player ) {
			return false;
		}

		/// <summary>
		/// All screen layers start on this world Y plane; DrawRect nudges the depth up per layer.
		/// </summary>
		public float ScreenYPlane { get { return 11.01f; } }
		/// <summary>
		/// Two fixed world corners on the screen plane are projected to pixels, so the rectangle
		/// follows the camera.
		/// </summary>
		public FloatRectangle DisplayScreenBounds {
			get {
				return new FloatRectangle(
					Camera.WorldToPixel( new Vector3( 3.75f, ScreenYPlane, -1.6f ) ),
					Camera.WorldToPixel( new Vector3( 4.69f, ScreenYPlane, -2.12f ) )
				);
			}
		}
		/// <summary>
		/// Reaches further in z (-3.0 instead of -2.12) than the drawn screen and is then grown by
		/// the pixel width of 0.3 world units at the current zoom, giving a hover target larger
		/// than the visible screen.
		/// </summary>
		public FloatRectangle InteractScreenBounds {
			get {
				var z = new FloatRectangle(
					Camera.WorldToPixel( new Vector3( 3.75f, ScreenYPlane, -1.6f ) ),
					Camera.WorldToPixel( new Vector3( 4.69f, ScreenYPlane, -3.0f ) )
				);
				z.ExpandBy( Camera.WorldOffsetToViewNoZoom( new Vector3( 0.3f, 0, 0 ) ).X * Camera.Zoom );
				return z;
			}
		}

		public override bool TestMouseOver() {
			return Intersect.PointRectangle( Mouse.pos, InteractScreenBounds );
		}

		/// <summary>
		/// Each call raises yValue by 0.005 so later layers (bar over screen, fill over bar) are
		/// placed after earlier ones.
		/// </summary>
		private void DrawRect( FloatRectangle rect, ref float yValue, Color color ) {
			IsoRender.DrawSprite( GUI.blankTexture,
				rect, GUI.blankTexture.Bounds, color,
				Vector3.UnitY, yValue, IsoRender.ShadowMode.FullyLit );
			yValue += 0.005f;
		}

		public override void Draw() {
			base.Draw();
			if( mode == Mode.Off ) { return; }
			float yValue = ScreenYPlane;
			var rect = DisplayScreenBounds;
			var screenColor = new Color( 0.9f, 0.9f, 1f, 0.66f );
			// During LerpingIn or UnderwaterLong the screen corners move toward the viewport
			// corners by the squared progress, e.g. progress 0.5 gives zf 0.25, a quarter of the
			// way; once zf passes 0.05 the depth is raised to 100.
			if( mode == Mode.ZoomInBlack || mode == Mode.ZoomInWhite ) {
				screenColor = mode == Mode.ZoomInWhite ? Color.White : Color.Black;
				if( ScreenTransition.CurrentStatus == Clunky.ScreenTransition.Status.LerpingIn
						|| ScreenTransition.CurrentStatus == Clunky.ScreenTransition.Status.UnderwaterLong ) {
					float zf = ScreenTransition.StatusProgress; zf *= zf;
					var screenRect = TheGraphics.ViewportBounds.ToFloatRectangle();
					rect.corner0 = Vector2.Lerp( rect.corner0, screenRect.corner0, zf );
					rect.corner1 = Vector2.Lerp( rect.corner1, screenRect.corner1, zf );
					if( zf > 0.05f ) { yValue = 100f; }
				}
			}
			if( mode == Mode.MidGame ) {
				screenColor = new Color( 0.4f, 0.9f, 0.4f, 0.66f );
			}
			DrawRect( rect, ref yValue, screenColor );
			if( mode == Mode.ProgressBar ) {
				// The bar is given in fractions of the screen and each corner is lerped onto
				// rect's edges; with Left 200 and Right 300, corner0.X of 0.1 becomes 210.
				FloatRectangle bar = new FloatRectangle( 0.1f, 0.45f, 0.8f, 0.05f );
				bar.corner0.X = TheMath.Lerp( rect.Left, rect.Right, bar.corner0.X );
				bar.corner1.X = TheMath.Lerp( rect.Left, rect.Right, bar.corner1.X );
				bar.corner0.Y = TheMath.Lerp( rect.Top, rect.Bottom, bar.corner0.Y );
				bar.corner1.Y = TheMath.Lerp( rect.Top, rect.Bottom, bar.corner1.Y );
				DrawRect( bar, ref yValue, Color.Gray );
				var realBar = bar;
				// The blue fill keeps the bar's left edge and ends at progressBarRatio of its
				// width, so 0 draws an empty bar and 1 a full one.
				realBar.corner1.X = TheMath.Lerp( bar.corner0.X, bar.corner1.X, progressBarRatio );
				DrawRect( realBar, ref yValue, new Color( 0.33f, 0.5f, 1 ) );
			}
		}

		public IEnumerable<int> InteractScript( Player player ) {
			Script.SetupScene();
			string error = null;
			if( Bravelix.CanPlayGame( out error ) ) {
				// allow to play legend of the spear
				List<Thing> talkers = new List<Thing>();
				talkers.Add( player );
				Dialog.FrameScene( talkers );
				int chosenIndex = -1;
				Dialog.OfferUnspokenChoices( new string[] { "Play Legend of The Spear", "Nevermind" }, (int i)=>{ chosenIndex = i; } );
				// Yields a frame at a time until the choice callback sets an index; choosing
				// Nevermind (1) goes straight to cleanup.
				while( chosenIndex == -1 ) { yield return 0; }
				if( chosenIndex == 0 ) {
					GarysChair had = GarysChair.TheChair;
					if( had != null ) {
						// The sit sound plays only when the player is not already seated; the
						// screen then goes blank for half a second.
						if( had.IsPlayerSitting == false ) {
							Sound.Play( GarysChairTemplate.sitSound );
						}
						had.SitFaceBack();
						CurrentMode = Mode.Blank;
						while( Script.Wait( 0.5f ) ) { yield return 0; }
					}
					while( Dialog.IsFrameSceneComplete() == false ) { yield return 0; }
					// Before the instructions are read, a white zoom leads into the legendary
					// menu; afterwards a black zoom leads straight into the map.
					if( Winkali.progress < Winkali.StoryProgress.ReadInstructions ) {
						ScreenTransition.DoEnterGameTransition();
						CurrentMode = Mode.ZoomInWhite;
						// The mode is set right after the transition starts so Draw zooms the
						// screen while the view is obscured; the next state starts only once it is
						// fully covered.
						while( ScreenTransition.IsNotFullyObscured ) {
							yield return 0;
						}
						Game.StartState( LegendaryMenuGameState.Instance );
					} else {
						ScreenTransition.DoStandardScriptTransition();
						CurrentMode = Mode.ZoomInBlack;
						while( ScreenTransition.IsNotFullyObscured ) {
							yield return 0;
						}
						RunGame();
					}
				}
			} else if( error != null ) {
				// didn't start playing game because of some other reason
				Dialog.SayAndContinue( player, error );
				while( Dialog.IsWaitingForContinue ) { yield return 0; }
			}
			// Cleanup and EndInteract run on every path, including Nevermind.
			Script.CleanupScene();
			EndInteract();
		}

		public static void RunGame() {
			// With no map recorded yet, play starts on the banquet map.
			if( Winkali.currentMap == null ) {
				Winkali.currentMap = "banquet";
			}
			PlayGameState.Instance.LoadMap( Winkali.currentMap );
		}
	}
}
