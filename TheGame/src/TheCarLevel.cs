/*
 * Registers the triggers and ambient sounds for the car, parking lot, playground and hospital
 * maps. Each trigger picks one scene coroutine from the story stage and starts it with
 * Script.StartScript. Scenes yield 0 once per frame while they wait on screen transitions, dialog
 * or timers. Most finish by fading out, calling Script.CleanupScene, sometimes advancing the
 * story, and loading the next map. The danger-cart minigame keeps its state in static fields:
 * PrepareDangerCart resets them, UpdateDangerCartGame turns the speed into engine sound, pavement
 * fade and scroll each frame, and ShutdownDangerCart releases the sounds. The playground answer is
 * kept in Bravelix.daveAnswer1 and read again by FinalDriveHomeScene and DaveBadEndingScene2.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Clunky;

using System.Linq;
using Iep = System.Collections.Generic.IEnumerator<int>;
using Int = System.Int32;


using Color = Microsoft.Xna.Framework.Color;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using SoundState = Microsoft.Xna.Framework.Audio.SoundState;

namespace TheGame
{
	public static partial class TheCarLevel
	{
		/// <summary>
		/// Cart speed, clamped to 0..1 by UpdateDangerCartGame. PrepareDangerCart resets it to 0,
		/// and DangerCartScene also writes it directly. It sets engine volume and pitch, the alpha
		/// of the pavement placements and the pavement scroll rate.
		/// </summary>
		private static Single dangerCartSpeed;
		/// <summary>
		/// While false, holding the left mouse button no longer speeds the cart up, so the speed
		/// can only decay. DangerCartScene clears it once the cart has stopped.
		/// </summary>
		private static Boolean allowPressGas;

		/// <summary>
		/// Two instances of the same engine sound. Their maximum pitches differ (0.5 and 0.4), and
		/// UpdateDangerCartGame alternates them within each cycle. Both are null when
		/// BravelixTemplate.engineSound is null, and in that case the audio part of the update is
		/// skipped.
		/// </summary>
		private static SoundEffectInstance engineSound0, engineSound1;
		/// <summary>
		/// Game.CurrentTime at the moment engineSound0 was started from silence. The alternation
		/// cycle measures its phase from this time.
		/// </summary>
		private static Double engineStartTime;

		/// <summary>
		/// Triggers are matched by name with the trigger regions placed in the maps. Each
		/// AmbientSound names its map first. The only predicate passed in turns the daveCar drive
		/// loop off while progress is BegunDangerCart, the stage in which the cart minigame plays
		/// its own engine sounds.
		/// </summary>
		public static void Init()
		{
			Map.eventDictionary.AddEvent(new TriggerEvent("CarStart", Script.GetTriggerHandler(new Script.TriggerScript(StartScript))));
			Map.eventDictionary.AddEvent(new TriggerEvent("ParkingLotStart", Script.GetTriggerHandler(new Script.TriggerScript(ParkingLotStartScript))));
			Map.eventDictionary.AddEvent(new TriggerEvent("PlaygroundStart", Script.GetTriggerHandler(new Script.TriggerScript(PlaygroundStartScript))));
			Map.eventDictionary.AddEvent(new TriggerEvent("HospitalStart", Script.GetTriggerHandler(new Script.TriggerScript(HospitalStartScript))));

			AmbientPlayer.allSounds.Add( new AmbientSound( "daveCar", "drive1", 0.5f, true, null, map => Bravelix.progress != Bravelix.StoryProgress.BegunDangerCart ) );

			AmbientPlayer.allSounds.Add( new AmbientSound( "parkinglot", "crickets1", 0.5f, true ) );
			AmbientPlayer.allSounds.Add( new AmbientSound( "parkinglot", "breeze1", 0.05f, false, AmbientPlayer.majorNotes ) );

			AmbientPlayer.allSounds.Add( new AmbientSound( "playground", "crickets1", 0.5f, true ) );
			AmbientPlayer.allSounds.Add( new AmbientSound( "playground", "breeze1", 0.05f, false, AmbientPlayer.majorNotes ) );

			AmbientPlayer.allSounds.Add( new AmbientSound( "hospital", "hospital1", 1f, true ) );
		}

		/// <summary>
		/// Runs when the car map starts. The danger-cart model is hidden at every stage except
		/// BegunDangerCart. Dave is cut to fade 1. Jude and Neil are cut to 0, but only if both
		/// exist; DangerCartScene and DaveNightOutScene2 fade them back in. The if/else chain then
		/// starts exactly one scene for the current progress, and any stage not listed falls back
		/// to GenericDriveHomeScene. The chosen scene runs as its own script, so this trigger
		/// script ends at once with yield break.
		/// </summary>
		public static IEnumerable<Int> StartScript( TriggerRegion trigger, Object playerObject )
		{
			if ( Bravelix.progress != Bravelix.StoryProgress.BegunDangerCart )
			{
				Map.SetPlacementVisible( null, "daveDangerCartModel", false );
			}

			Dude dave = AI.Get( "Dave" );

			if ( dave != null )
				dave.CutToFadeValue( 1f );

			Dude jude = AI.Get( "Jude" ), neil = AI.Get( "Neil" );

			if ( jude != null && neil != null )
			{
				jude.CutToFadeValue( 0f );
				neil.CutToFadeValue( 0f );
			}

			if ( Bravelix.progress == Bravelix.StoryProgress.CalledDaveDay4 )
			{
				Script.StartScript( FingerScene() );
			}
			else if ( Bravelix.progress == Bravelix.StoryProgress.GotJobBack )
			{
				Script.StartScript( ReturnFromFireOldBravelixScene() );
			}
			else if ( Bravelix.progress == Bravelix.StoryProgress.DaveOutFrontDay5 )
			{
				Script.StartScript( AboutMeganScene() );
			}
			else if ( Bravelix.progress == Bravelix.StoryProgress.FinishedWayneTask )
			{
				Script.StartScript( DildoConvo() );
			}
			else if ( Bravelix.progress == Bravelix.StoryProgress.DaveOutFrontDay6 )
			{
				Script.StartScript( DreamConvo() );
			}
			else if ( Bravelix.progress == Bravelix.StoryProgress.FinishedDianeTask )
			{
				Script.StartScript( PreDateConvo() );
			}
			else if ( Bravelix.progress == Bravelix.StoryProgress.DaveOutFrontDay7 )
			{
				Script.StartScript( PostDateConvo() );
			}
			else if ( Bravelix.progress == Bravelix.StoryProgress.FinishedUnionTask )
			{
				Script.StartScript( DeathFightConvo() );
			}
			else if ( Bravelix.progress == Bravelix.StoryProgress.DumpedByMegan )
			{
				Script.StartScript( DaveNightOutScene2() );
			}
			else if ( Bravelix.progress == Bravelix.StoryProgress.BegunDangerCart )
			{
				Script.StartScript( DangerCartScene() );
			}
			else if ( Bravelix.progress == Bravelix.StoryProgress.DaveOutFrontDay10 )
			{
				Script.StartScript( SobbingConvo() );
			}
			else if ( Bravelix.progress == Bravelix.StoryProgress.WandaFired )
			{
				Script.StartScript( FinalDriveHomeScene() );
			}
			else
			{
				Script.StartScript( GenericDriveHomeScene() );
			}

			yield break;
		}

		/// <summary>
		/// Dave is cut to fade 1 here as well. Only the DumpedByMegan stage starts a scene on this
		/// map; at any other stage the trigger does nothing more.
		/// </summary>
		public static IEnumerable<Int> ParkingLotStartScript( TriggerRegion trigger, Object playerObject )
		{
			Dude dave = AI.Get( "Dave" );

			if ( dave != null )
				dave.CutToFadeValue( 1f );

			if ( Bravelix.progress == Bravelix.StoryProgress.DumpedByMegan )
			{
				Script.StartScript( TacoKingScene() );
			}

			yield break;
		}

		public static IEnumerable<Int> PlaygroundStartScript( TriggerRegion trigger, Object playerObject )
		{
			Script.StartScript( PlaygroundScene() );
			yield break;
		}

		public static IEnumerable<Int> HospitalStartScript( TriggerRegion trigger, Object playerObject )
		{
			Script.StartScript( DaveBadEndingScene2() );
			yield break;
		}

		/// <summary>
		/// Script.SayChoose yields frames until the player picks an option, and the result is left
		/// in Script.chooseIndex. Option 0 ("Let's go.") fades out and loads the car map. Any other
		/// choice only tears the scene down, so the player stays where they are.
		/// </summary>
		public static IEnumerable<Int> DaveInDrivewayScript( Player bravelix, Dude dave )
		{
			Script.SetupScene( bravelix, dave );

			foreach ( Int i in Script.SayChoose( dave, "Ready?", "Let's go.", "Hold on a sec." ) )
				yield return 0;

			if ( Script.chooseIndex == 0 )
			{
				ScreenTransition.DoStandardScriptTransition();
			
				// The scene is cleaned up and the map is loaded only after the screen is fully
				// covered, so the switch is never visible.
				while ( ScreenTransition.IsNotFullyObscured )
					yield return 0;

				Script.CleanupScene();
				PlayGameState.Instance.LoadMap( "daveCar" );
			}
			else
			{
				Script.CleanupScene();
			}
		}

		public static IEnumerable<Int> GenericDriveToWorkScene()
		{
			Script.StartScript( GenericDriveScene( "jumbomart" ) );
			yield break;
		}

		public static IEnumerable<Int> GenericDriveHomeScene()
		{
			Script.StartScript( GenericDriveScene( "house" ) );
			yield break;
		}

		/// <summary>
		/// A drive with no dialog: it fades in on Bravelix and Dave, holds for 2 seconds, then
		/// fades out. The destination "house" goes through BravelixTemplate.LoadToHouseAtFrontDoor.
		/// Any other name, such as "jumbomart", is passed straight to LoadMap.
		/// </summary>
		public static IEnumerable<Int> GenericDriveScene( String destMap )
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );

			Script.SetupScene();
			Script.FrameScene( bravelix, dave, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;

			while ( Script.Wait( 2f ) )
				yield return 0;

			ScreenTransition.DoStandardScriptTransition();

			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;

			Script.CleanupScene();

			if ( destMap == "house" )
			{
				BravelixTemplate.LoadToHouseAtFrontDoor();
			}
			else
			{
				PlayGameState.Instance.LoadMap( destMap );
			}
		}

		/// <summary>
		/// Must run before the first UpdateDangerCartGame of a run. It zeroes the speed, re-enables
		/// the gas, and creates fresh instances of the engine sound, or sets both fields to null
		/// when there is no engine sound.
		/// </summary>
		private static void PrepareDangerCart()
		{
			dangerCartSpeed = 0f;
			allowPressGas = true;

			if ( BravelixTemplate.engineSound != null )
			{
				TheCarLevel.engineSound0 = Sound.CreateInstance( BravelixTemplate.engineSound, 1f, 0f, 0f, false );
				TheCarLevel.engineSound1 = Sound.CreateInstance( BravelixTemplate.engineSound, 1f, 0f, 0f, false );
			}
			else
			{
				TheCarLevel.engineSound1 = null;
				TheCarLevel.engineSound0 = null;
			}
		}

		/// <summary>
		/// The counterpart of PrepareDangerCart. It stops and releases both engine instances and
		/// sets the shared pavement scroll rate back to 1, because UpdateDangerCartGame overwrites
		/// that rate with speed × 2 on every call.
		/// </summary>
		private static void ShutdownDangerCart()
		{
			Sound.StopAndRelease( ref engineSound0 );
			Sound.StopAndRelease( ref engineSound1 );

			CustomMapRendering.pavementScrollRate = 1d;
		}

		/// <summary>
		/// Runs once per frame from DangerCartScene. It does nothing unless the loaded map is
		/// daveCar with at least one layer, because layer 0 holds the pavement placements and the
		/// pavement surface.
		/// </summary>
		private static void UpdateDangerCartGame()
		{
			if ( Map.theMap == null || Map.theMap.fileLocation != "daveCar" || Map.theMap.layers.Count < 1 )
			{
				return;
			}

			MapLayer firstMapLayer = Map.theMap.layers[ 0 ];

			// Update the player
			const Single timeToReachTopSpeed = 6f;

			// The speed only changes while PlayGameState is the top state, so gas input is ignored
			// while another state sits above it.
			if ( PlayGameState.Instance.IsTopState )
			{
				// Increment/decrement the speed
				if ( Mouse.LBHeld() && allowPressGas )
				{
					// Holding the button takes the speed from 0 to 1 in 6 seconds. At 60 frames
					// per second each frame adds (1/60)/6 ≈ 0.0028. Releasing it decays twice as
					// fast, so a full stop from top speed takes 3 seconds.
					dangerCartSpeed = TheMath.Limit( dangerCartSpeed + Game.FrameDeltaTime / timeToReachTopSpeed, 0f, 1f );
				}
				else
				{
					dangerCartSpeed = TheMath.Limit( dangerCartSpeed - 2f * Game.FrameDeltaTime / timeToReachTopSpeed, 0f, 1f );
				}
			}

			// Update volume and pitch
			if ( engineSound0 != null && engineSound1 != null )
			{
				const Single maxPitch0 = 0.5f;
				const Single maxPitch1 = 0.4f;

				const Single slopePoint = 0.5f;

				// Volume is 1 − (1 − speed)³, which rises quickly at low speed: speed 0 gives 0,
				// speed 0.5 gives 1 − 0.125 = 0.875, and speed 1 gives 1.
				Single pitch, vol = 1f - ( 1f - dangerCartSpeed ) * ( 1f - dangerCartSpeed ) * ( 1f - dangerCartSpeed );

				// Pitch scales linearly with speed, up to 0.5 for the first instance and 0.4 for
				// the second. At speed 0.5 the pitches are 0.25 and 0.2.
				pitch = dangerCartSpeed * maxPitch0;
				engineSound0.Volume = vol;
				engineSound0.Pitch = pitch;

				pitch = dangerCartSpeed * maxPitch1;
				engineSound1.Volume = vol;
				engineSound1.Pitch = pitch;

				// While the cart moves and neither instance is playing, engineSound0 is started
				// and the cycle clock is reset. Otherwise the cycle is one sound duration long
				// (toneTime is 1). The first half restarts engineSound0 if it has stopped, and the
				// second half restarts engineSound1.
				if ( dangerCartSpeed > Single.Epsilon )
				{
					if ( engineSound0.State != SoundState.Playing && engineSound1.State != SoundState.Playing )
					{
						engineStartTime = Game.CurrentTime;

						engineSound0.Play();
					}
					// See which has a higher slope
					else
					{
						const Single toneTime = 1f;

						Single currentTime = (Single)(Game.CurrentTime - engineStartTime);
						Single slowdownTime = toneTime * engineSound0.contentRef.Duration;

						// Elapsed time modulo the cycle length. Example: a 2 s sound and 5.2 s
						// elapsed give floor(2.6) = 2, so 5.2 − 4 = 1.2 s into the cycle. That is
						// 60 %, which lies past slopePoint, so engineSound1 is played if it is
						// idle.
						Single currCycleTime = currentTime - slowdownTime * TheMath.FloatToInt( currentTime / slowdownTime, FloatToIntConversion.Floor );
						Single currCyclePercent = currCycleTime / slowdownTime;

						if ( currCyclePercent < slopePoint && engineSound0.State != SoundState.Playing )
						{
							engineSound0.Play();
						}
						else if ( currCyclePercent > slopePoint && engineSound1.State != SoundState.Playing )
						{
							engineSound1.Play();
						}
					}
				}
				else
				{
					// At zero speed both instances stop. The next acceleration then starts again
					// from engineSound0 with a new start time.
					engineSound0.Stop();
					engineSound1.Stop();
				}
			}


			{
				// Make the scrolly pavement appear
				Model pavementScroll = ModelDepot.AcquireModel( Path.Combine( "house", "pavementScrollModel" ) );

				// Every free placement on layer 0 that uses the pavement scroll model gets alpha
				// equal to the speed, so the pavement is invisible at a standstill and fully shown
				// at top speed. The model acquired above is released at the end of the block.
				if ( pavementScroll != null )
				{
					const Single fadeInPercent = 1f;

					TheMath.Limit( dangerCartSpeed, 0f, 1f );

					for ( Int j = 0; j < firstMapLayer.freePlacements.Count; j++ )
					{
						Model.Placement placement = firstMapLayer.freePlacements[ j ];

						if ( placement.mySelf == pavementScroll )
						{
							placement.alpha = dangerCartSpeed * fadeInPercent;
							firstMapLayer.freePlacements[ j ] = placement;
						}
					}

					ModelDepot.Release( ref pavementScroll );
				}
			}

			// The scroll rate runs from 0 to 2. ShutdownDangerCart sets it back to 1.
			CustomMapRendering.pavementScrollRate = dangerCartSpeed * 2f;

			{
				// Get the image being used to scroll the pavement
				Image pavementImage = ImageDepot.AcquireImage( Path.Combine( "Image", "house", "pavement" ) );

				if ( pavementImage != null )
				{
					// The first tiled surface on layer 0 whose tile image is the pavement image is
					// the one that gets scrolled. If there is none, only the scroll rate changes.
					TiledSurface surface = firstMapLayer.tiledSurfaces.FirstOrDefault( ts => ts.tileImage == pavementImage );

					if ( surface != null )
					{
						Single currY = surface.tileOffset.Y;

						// The offset moves by scrollSpeedPixelsPerSecond × rate × frame time, so
						// it stands still when the speed is 0.
						currY -= ( CustomMapRendering.PavementScrollDraw.scrollSpeedPixelsPerSecond * (Single)CustomMapRendering.pavementScrollRate * Game.FrameDeltaTime );

						Single texH = surface.tileImage.texture.Bounds.Height;

						// Wraps the offset into [0, texture height) so it stays small. Example:
						// with height 64 and an offset of −70, floor(−1.09) = −2, and −70 + 128 =
						// 58.
						currY -= TheMath.FloatToInt( currY / texH, FloatToIntConversion.Floor ) * texH;

						surface.tileOffset.Y = currY;
					}

					ImageDepot.ReleaseImage( ref pavementImage );
				}
			}
		}

		/// <summary>
		/// Gas-pedal scene. Bravelix sits at Dave's spawn and Jude at Bravelix's spawn, while Dave stands
		/// on the cart point outside. The story advances before the playground map loads.
		/// </summary>
		public static IEnumerable<Int> DangerCartScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );
			Dude neil = AI.Get( "Neil" );
			Dude jude = AI.Get( "Jude" );

			Script.SetupScene();

			neil.CutToFadeValue( 1f );
			jude.CutToFadeValue( 1f );
			dave.CutToFadeValue( 0f );

			dave.TeleportToRefPoint( Map.GetRefPoint( null, "DangerCartPoint" ) );
			neil.TeleportToRefPoint( Map.GetRefPoint( null, "BackSeatRPoint" ) );

			bravelix.TeleportToRefPoint( Map.GetSpawnPoint( null, "Dave" ) );
			jude.TeleportToRefPoint( Map.GetSpawnPoint( null, "Bravelix" ) );

			Script.FrameScene( bravelix, dave, true );

			// PrepareDangerCart has to come before the first update so the engine instances exist
			// and the speed starts at 0. One update before the fade-in makes the pavement alpha
			// and scroll match a stopped cart when the scene is revealed.
			PrepareDangerCart();

			UpdateDangerCartGame();

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;


			Dialog.SayAndContinue( dave, "Hit it, Bravelix!" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			// Starting at 0.1 gets the engines running at once. The loop only ends when the
			// clamped speed reaches exactly 1. If the player lets go, the speed decays and the
			// loop keeps waiting until the button is held again.
			dangerCartSpeed = 0.1f;

			while ( dangerCartSpeed < 1f )
			{
				UpdateDangerCartGame();
				yield return 0;
			}

			// This line is not waited on. Its dialog stays up while the loop below runs, and the
			// loop only ends once the player has let go and the speed has decayed back to about 0,
			// since the gas is still allowed.
			Dialog.SayAndContinue( dave, "AAAAH! OKAY! ENOUGH! ENOUGH!!!" );

			while ( dangerCartSpeed > Single.Epsilon )
			{
				UpdateDangerCartGame();
				yield return 0;
			}

			// Disabling the gas and forcing the speed to 0, followed by one update, stops both
			// engines and hides the pavement before the closing lines.
			allowPressGas = false;
			dangerCartSpeed = 0f;
			UpdateDangerCartGame();

			while ( Script.Wait( 0.5f ) )
				yield return 0;

			Dialog.SayAndContinue( dave, "FUUUUUCK!" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			ScreenTransition.DoStandardScriptTransition();
			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;

			// The cart is shut down only after the screen is fully covered, so the sound and
			// scroll stop out of view.
			ShutdownDangerCart();
			
			Bravelix.AdvanceStory( Bravelix.StoryProgress.CompletedDangerCart );

			Script.CleanupScene();
			PlayGameState.Instance.LoadMap( "playground" );
		}

		/// <summary>
		/// Keeps Neil and Jude level with the rotating seesaw. The pivot is the world point under
		/// the right edge of the seesaw's screen bounds, 66 % of the way from corner0.Y to
		/// corner1.Y, at depth 0. For each character, the spawn position is taken as a view offset
		/// from the pivot and its vertical part is dropped, which places it on the level beam. That
		/// offset is rotated by the seesaw angle, and the difference between the rotated and
		/// unrotated offsets becomes a world XY offset in toWigglyOrigin.
		/// </summary>
		private static void UpdateSeesaw()
		{
			Model.Placement placement = Map.GetModelPlacement( null, "seesawModel" );

			FloatRectangle screenBounds = placement.GetScreenBounds( Vector3.Zero );

			Vector2 clickedPoint = new Vector2( screenBounds.Right, screenBounds.corner0.Y.Lerp( screenBounds.corner1.Y, 0.66f ) );

			Vector3 pt0 = Camera.PixelToWorld( clickedPoint, 0f );

			Single angRad = CustomMapRendering.GetSeesawAngleRadians();

			// Orient neil
			{
				Dude neil = AI.Get( "Neil" );

				SpawnPoint neilSpawnPoint = Map.GetSpawnPoint( null, "Neil" );

				if ( neilSpawnPoint != null && neil != null )
				{
					Vector3 neilWPos = Vector3.FromXyAndZ( neilSpawnPoint.position, neilSpawnPoint.mapLayer.z );

					Vector2 neilVPos = Camera.WorldOffsetToViewNoZoom( neilWPos - pt0 );

					// After the Y is zeroed, an offset of (−100, 0) rotated by a small angle θ
					// ends up about 100·θ pixels away, almost all of it vertically. That
					// difference is the correction.
					neilVPos.Y = 0;

					Vector2 rotatedNeil = neilVPos.Vector2Rotate( angRad );

					Vector2 neilCorrection = rotatedNeil - neilVPos;

					neil.toWigglyOrigin = Vector3.FromXyAndZ( Camera.ViewOffsetNoZoomToWorldXyOffset( neilCorrection ), 0f );
				}
			}

			// Orient jude
			{
				Dude jude = AI.Get( "Jude" );

				SpawnPoint judeSpawnPoint = Map.GetSpawnPoint( null, "Jude" );

				// A character or spawn point that cannot be found is skipped, and its previous
				// toWigglyOrigin is left as it was.
				if ( judeSpawnPoint != null && jude != null )
				{
					Vector3 judeWPos = Vector3.FromXyAndZ( judeSpawnPoint.position, judeSpawnPoint.mapLayer.z );

					Vector2 judeVPos = Camera.WorldOffsetToViewNoZoom( judeWPos - pt0 );

					judeVPos.Y = 0;

					Vector2 rotatedJude = judeVPos.Vector2Rotate( angRad );

					Vector2 judeCorrection = rotatedJude - judeVPos;

					jude.toWigglyOrigin = Vector3.FromXyAndZ( Camera.ViewOffsetNoZoomToWorldXyOffset( judeCorrection ), 0f );
				}
			}
		}

		/// <summary>
		/// Neil and Jude loop their seesaw-sitting animations. The waits that happen while they are
		/// framed call UpdateSeesaw every frame, so they follow the seesaw angle.
		/// </summary>
		public static IEnumerable<Int> PlaygroundScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );
			Dude neil = AI.Get( "Neil" );
			Dude jude = AI.Get( "Jude" );

			Script.SetupScene();

			dave.CutToFadeValue( 1f );
			jude.CutToFadeValue( 1f );
			neil.CutToFadeValue( 1f );

			neil.PlayAnimation( NeilTemplate.seesawSit.anim, LoopMode.Loop );
			jude.PlayAnimation( JudeTemplate.seesawSit.anim, LoopMode.Loop );

			// Frame jude and neil
			Script.FrameScene( jude, neil, true );


			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
			{
				UpdateSeesaw();
				yield return 0;
			}


			Dialog.SayAndContinue( neil, "You know what I'm thankful for? Penises." );
			while ( Dialog.IsWaitingForContinue )
			{
				UpdateSeesaw();
				yield return 0;
			}


			Dialog.SayAndContinue( jude, "Yeah. Penises are rad." );
			while ( Dialog.IsWaitingForContinue )
			{
				UpdateSeesaw();
				yield return 0;
			}


			Dialog.SayAndContinue( neil, "Not testicles, though. God went too far when he made testicles." );
			while ( Dialog.IsWaitingForContinue )
			{
				UpdateSeesaw();
				yield return 0;
			}

			// Frame the player and dave
			Script.FrameScene( bravelix, dave, false );

			while ( !Dialog.IsFrameSceneComplete() )
			{
				UpdateSeesaw();
				yield return 0;
			}

			Dialog.SayAndContinue( dave, "Eugh. I puked two forties.\nI bet this is how astronauts feel in space." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			while ( Script.Wait( 0.5f ) )
				yield return 0;

			Dialog.Say( dave, "What are we doing?\nWe're getting old but we're still in the same place. Why are we still here?", null );
			// Choice pattern used throughout: Say with a null third argument, then OfferChoices
			// with a callback that stores the picked index. −1 means "not chosen yet", so the
			// index has to be reset to −1 before every OfferChoices, or the wait loop would end at
			// once with the previous answer.
			Int chosenIndex = -1;
			Dialog.OfferChoices(	new[] { "I like it here.", "Where else would we be?", "This place is our punishment.", "We can always leave." },
									i => chosenIndex = i );
			while ( chosenIndex == -1 )
				yield return 0;

			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			switch ( chosenIndex )
			{
				case 0:
					Dialog.SayAndContinue( dave, "I don't think I do." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
					break;
				case 1:
					Dialog.SayAndContinue( dave, "I don't know... I don't know about other places." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
					break;
				case 2:
					Dialog.SayAndContinue( dave, "Hahaha. I would believe that.\nThis place is my punishment for what? Not leaving, I guess." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
					break;
				case 3:
					Dialog.SayAndContinue( dave, "Why haven't you? Why haven't I?" );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
					break;
			}

			Dialog.Say( dave, "If you could go anywhere, where would you go?", null );
			chosenIndex = -1;
			Dialog.OfferChoices(	new[] { "I would stay here.", "I don't know.", "The moon.", "We can already go anywhere." },
									i => chosenIndex = i );
			while ( chosenIndex == -1 )
				yield return 0;

			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			// These cases use a plain Say with no wait. The line stays on screen and the
			// OfferChoices at the next question appears under it. Case 2 inserts its own follow-up
			// question first.
			switch ( chosenIndex )
			{
				case 0:
					Dialog.Say( dave, "Why? What's here for you?" );
					break;
				case 1:
					Dialog.Say( dave, "But you choose to stay here. What's here for you?" );
					break;
				case 2:
					Dialog.Say( dave, "Totally. I would love low gravity.\nThink there's aliens up there? Like, just watching us and placing bets?" );
					chosenIndex = -1;
					Dialog.OfferChoices(	new[] { "Definitely.", "Could be.", "Nah." },
											i => chosenIndex = i );
					while ( chosenIndex == -1 )
						yield return 0;

					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( dave, "Maybe. That's one more thing I'll never know.\nAliens would probably wonder what the hell I'm doing, too." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.Say( dave, "For real, though. You could have gone anywhere, but you're here.\nWhy? What's here for you?" );
					break;
				case 3:
					Dialog.Say( dave, "But you chose to stay here. What's here for you?" );
					break;
			}

			chosenIndex = -1;
			Dialog.OfferChoices(	new[] { "My friends.", "My family.", "Not much, I guess.", "I'm comfortable here." },
									i => chosenIndex = i );
			while ( chosenIndex == -1 )
				yield return 0;

			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			switch ( chosenIndex )
			{
				case 0:
					Dialog.SayAndContinue( dave, "Yeah. I mean, I love our friends. But they're... I dunno." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					// Frame neil and jude
					Script.FrameScene( neil, jude, false );

					while ( !Dialog.IsFrameSceneComplete() )
					{
						UpdateSeesaw();
						yield return 0;
					}

					Dialog.SayAndContinue( jude, "Vaginas don't need testicles, Neil!" );
					while ( Dialog.IsWaitingForContinue )
					{
						UpdateSeesaw();
						yield return 0;
					}

					Dialog.SayAndContinue( neil, "I'm just saying, \"Why not?\" Why not have testicular equality?" );
					while ( Dialog.IsWaitingForContinue )
					{
						UpdateSeesaw();
						yield return 0;
					}

					// Frame the player and dave
					Script.FrameScene( bravelix, dave, false );

					while ( !Dialog.IsFrameSceneComplete() )
					{
						UpdateSeesaw();
						yield return 0;
					}
					break;
				case 1:
					Dialog.SayAndContinue( dave, "Yeah, your mom's the best.\nI wish my folks were more... parental." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( dave, "She's single, right?" );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( bravelix, "Shut up." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
					break;
				case 2:
					Dialog.SayAndContinue( dave, "Yeah... I mean we have everything we need, but..." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
					break;
				case 3:
					Dialog.SayAndContinue( dave, "Ugh. I hate being comfortable.\nI feel like I'm slowly being comforted to death." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
					break;
			}

			Dialog.SayAndContinue( dave, "I'm here because I don't know where else to be.\nWhy is one place any better than another?" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.Say( dave, "Everything is fine here. Great, even.\nWhat else could be out there?", null );
			chosenIndex = -1;
			Dialog.OfferChoices(	new[] { "Fun.", "Responsiblity.", "More of the same, probably." },
									i => chosenIndex = i );
			while ( chosenIndex == -1 )
				yield return 0;

			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			// Case 0 ("Fun.") adds no reply and goes straight on to the closing lines.
			switch ( chosenIndex )
			{
				case 0:
					break;
				case 1:
					Dialog.SayAndContinue( dave, "Gross. I've done a pretty good job of avoiding responsiblity.\nResponsibility is the enemy of fun." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
					break;
				case 2:
					Dialog.SayAndContinue( dave, "More nights like this.\nI know if I travelled I would have fun. But I have fun here, too." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
					break;
			}

			Dialog.SayAndContinue( dave, "I always say, there's only one reason to do anything... for fun.\nBut in between the fun moments..." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.Say( dave, "I look around... and I don't like where I am. I don't know why.", null );
			chosenIndex = -1;
			Dialog.OfferChoices(	new[] { "Things will get better.", "I know how you feel...", "That's life.", "Maybe you need therapy." },
									i => chosenIndex = i );
			while ( chosenIndex == -1 )
				yield return 0;

			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			switch ( chosenIndex )
			{
				case 0:
					Dialog.SayAndContinue( bravelix, "I don't know what's wrong, but hey, it can't last forever.\nYou're a tough dude. You'll get through it." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( dave, "I don't know...\nI keep telling myself I'll get through it, but I'm not so sure anymore." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					break;
				case 1:
					Dialog.SayAndContinue( bravelix, "I spend a lot of time just trying to have fun.\nBut I think that became my crutch." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( bravelix, "I know you hate responsibility, but maybe that's what we need.\nWe need to help someone, accomplish something, deal with problems..." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( bravelix, "Achievement is what keeps us motivated.\nIsn't that what fun is about?" );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( dave, "I can't help other people if I can't even help myself.\nI'm a mess." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( bravelix, "Me, too. But I'm giving it a try.\nSometimes I goof up. But you know, I'm trying. I feel good about that." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( dave, "You're a wise dude, Bravelix." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
					break;
				case 2:
					Dialog.SayAndContinue( dave, "...I guess so." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
					break;
				case 3:
					Dialog.SayAndContinue( dave, "Therapists just give you drugs.\nI have drugs. I'm sick of drugs." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( bravelix, "Not just drugs. Guidance, too.\nI wish I had better advice, but you need some." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( dave, "You're right. I'll look into it.... eventually.\nI don't have the money for therapy right now." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( dave, "Thanks, anyways. I'm gonna throw up again." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					break;
			}

			Bravelix.daveAnswer1 = chosenIndex;

			ScreenTransition.DoStandardScriptTransition();
			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;

			while ( Script.Wait( 0.5f ) )
				yield return 0;

			// The flag and the story stage are set before the house map loads.
			Bravelix.wentToBedOnTime = false;
			Bravelix.AdvanceStory( Bravelix.StoryProgress.EighthNightOver );
			Script.CleanupScene();
			PlayGameState.Instance.LoadMap( "house" );
		}

		/// <summary>
		/// The boss-choice answer is collected but changes nothing afterwards. The branch depends
		/// only on Bravelix.daveAnswer1.
		/// </summary>
		public static IEnumerable<Int> FinalDriveHomeScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );

			Script.SetupScene();
			Script.FrameScene( bravelix, dave, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;

			Dialog.SayAndContinue( dave, "They canned your boss?" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( bravelix, "Looks like it. And they're considering me to take her place." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( dave, "Ha! Maybe you'll be running that hellhole soon." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.Say( bravelix, "Ugh. Just thinking about that makes me sick.", null );
			Int choiceIndex = -1;
			Dialog.OfferChoices(	new[] { "But maybe it wouldn't be so bad. I could do some good.", "I'd rather be lit on fire." },
									i => choiceIndex = i );
			while ( choiceIndex == -1 )
				yield return 0;

			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( bravelix, "I owe you for driving me to work these past few days.\nThankfully, I can afford to get my car fixed soon." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			// Any stored answer other than 1 gets the short ending: fade out, advance the story,
			// load the house, and stop.
			if ( Bravelix.daveAnswer1 != 1 )
			{
				Dialog.SayAndContinue( dave, "Nah, forget it. It's been fun." );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;

				ScreenTransition.DoStandardScriptTransition();
				while ( ScreenTransition.IsNotFullyObscured )
					yield return 0;

				Bravelix.AdvanceStory( Bravelix.StoryProgress.DidFinalDaveDrive );
				Script.CleanupScene();
				BravelixTemplate.LoadToHouseAtFrontDoor();
				yield break;
			}

			Dialog.SayAndContinue( dave, "Nah, forget it. I know you would be there for me if I were in a jam.\nAnyway, I've been thinking about what you said the other night..." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( dave, "You said maybe I need responsibilities... like,\nsomeone to help and real problems to deal with." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( dave, "I don't know anyone or anything that needs me.\nI think that's why I've been itching to travel." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( dave, "I feel like I've been living at the bottom of a dark hole for ages.\nAnd, like, nothing matters to me anymore. Nothing makes me feel alive." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( dave, "I have to find... something that I care about.\nOr something that needs me to care about it." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( dave, "I just haven't seen enough of the world to know what that is.\nSo, I'll travel. And maybe figure it out. Expand my horizons, you know?" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.Say( dave, "I'm just not sure where to go. I narrowed it down to these places. \nWhat's your suggestion?", null );
			Int placeIndex = -1;
			Dialog.OfferChoices(	new[] { "Greece", "China", "Nigeria", "Arkansas?" },
									i => placeIndex = i );
			while ( placeIndex == -1 )
				yield return 0;

			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			String[] places = new[] { "Greece", "China", "Nigeria", "Arkansas" };

			if ( placeIndex == 3 )
			{
				Dialog.SayAndContinue( dave, "I put that on the list to test your judgement,\nand you failed. I can no longer respect your advice." );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;

				Dialog.SayAndContinue( dave, "So... I'm thinking probably Greece." );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;

				Dialog.SayAndContinue( dave, "Seriously though, thanks for talking me through this.\nYou're a solid dude." );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;
			}
			else
			{
				Dialog.SayAndContinue( dave, places[ placeIndex ] + "! That's it! I'm going to " + places[ placeIndex ] + "." );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;

				Dialog.SayAndContinue( dave, "Thanks for talking me through this. You're a solid dude." );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;
			}

			ScreenTransition.DoStandardScriptTransition();
			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;

			Bravelix.AdvanceStory( Bravelix.StoryProgress.DidFinalDaveDrive );
			Script.CleanupScene();
			BravelixTemplate.LoadToHouseAtFrontDoor();
		}

		/// <summary>
		/// Dave is cut to fade 0 before the scene is set up.
		/// </summary>
		public static IEnumerable<Int> DaveBadEndingScene2()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );

			dave.CutToFadeValue( 0f );

			Script.SetupScene();
			Script.FrameScene( bravelix, dave, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;

			Dialog.SayAndContinue( dave, "They said I overdosed...\nPretty stupid, I know." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( dave, "I've just been... having a rough time.\nI'm so tired of being in my head. Of being... miserable." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			// Value 1, or any value outside 0–3, has no case and goes straight on to the shared
			// closing lines.
			switch ( Bravelix.daveAnswer1 )
			{
				case 0:
					Dialog.SayAndContinue( dave, "I've been thinking about what you said,\n\"Things will get better.\"" );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( dave, "But it hasn't happened. Something has to change.\nI just don't know..." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					break;
				case 2:
					Dialog.SayAndContinue( dave, "I've been thinking about what you said,\n\"That's life.\"" );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( dave, "But, this can't be how I'm supposed to live.\nSomething has to change. I just don't know..." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					break;
				case 3:
					Dialog.SayAndContinue( dave, "I've been thinking about what you said,\nthat I need therapy." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( dave, "You're right. I'll find a way to pay for it.\nI can't keep..." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					break;
			}

			Dialog.SayAndContinue( dave, "I... What was I saying? I'm sorry.\nI just can't seem to... stay awake." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( bravelix, "Dave..." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( dave, "This might be the end of me...\na welcome change." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			ScreenTransition.DoStandardScriptTransition();
			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;

			Bravelix.AdvanceStory( Bravelix.StoryProgress.DidFinalDaveScene );
			Script.CleanupScene();
			PlayGameState.Instance.LoadMap( "house" );
		}
	}
}
