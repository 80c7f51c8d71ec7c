/*
 * Two linked scenes of the night out that leads to the danger cart. At the DumpedByMegan stage the
 * car map runs DaveNightOutScene2, which ends by loading the parking-lot map. That map's trigger
 * starts TacoKingScene, which only starts ParkingLotScene. ParkingLotScene advances the story to
 * BegunDangerCart and loads the car map again, where StartScript then picks DangerCartScene.
 */
using System;
using System.Collections.Generic;

using Clunky;

using Iep = System.Collections.Generic.IEnumerator<int>;
using Int = System.Int32;


using Color = Microsoft.Xna.Framework.Color;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace TheGame
{
	public static partial class TheCarLevel
	{
		public static IEnumerable<Int> DaveNightOutScene2()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );
			Dude neil = AI.Get( "Neil" );
			Dude jude = AI.Get( "Jude" );

			Script.SetupScene();

			jude.CutToFadeValue( 1f );
			neil.CutToFadeValue( 1f );

			// Jude and Neil are faded back in here, after StartScript hid them. Dave is moved to
			// the back-seat point.
			dave.TeleportToRefPoint( Map.GetRefPoint(null, "BackSeatRPoint") );

			Script.FrameScene( bravelix, dave, true );


			// SignalGo is sent here before waiting on the transition.
			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;

			Dialog.SayAndContinue( bravelix, "Neil's driving? I thought his license was suspended after he rolled his civic." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			Dialog.SayAndContinue( neil, "They gave it back finally! Enough time has passed,\nthey must think I gave up on my Tokyo Drift lifestyle." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			Dialog.SayAndContinue( neil, "...but I just watched it twice in a row." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			Dialog.SayAndContinue( dave, "Neil, no drifting.\nNeil is driving so I can drink forties 'til I puke." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			Dialog.SayAndContinue( dave, "Neil! You know the plan!" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			Dialog.SayAndContinue( bravelix, "What plan?" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			// Transition and end the scene
			ScreenTransition.DoStandardScriptTransition();
			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;

			Script.CleanupScene();
			PlayGameState.Instance.LoadMap( "parkinglot" );
		}

		public static IEnumerable<Int> TacoKingScene()
		{
			Script.StartScript( ParkingLotScene() );
			yield break;
		}

		public static IEnumerable<Int> ParkingLotScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );
			Dude neil = AI.Get( "Neil" );
			Dude jude = AI.Get( "Jude" );

			Script.SetupScene();

			neil.CutToFadeValue( 1f );
			jude.CutToFadeValue( 1f );
			dave.CutToFadeValue( 1f );

			// All four characters are framed together through Dialog.FrameScene's list form,
			// instead of the two-character Script.FrameScene.
			List<Thing> frameList = new List<Thing>();

			frameList.Add( dave );
			frameList.Add( bravelix );
			frameList.Add( neil );
			frameList.Add( jude );

			Dialog.FrameScene( frameList, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;

			Dialog.SayAndContinue( bravelix, "Why are we at the Jumbomart parking lot?\nYou're gonna get me fired." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( dave, "Relax, Operation Jumbofart is under control.\nRight, Neil?" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( neil, "I hit all the security cameras with paintballs." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( dave, "Excellent work.\nJude! Is the Danger Cart secure?" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( jude, "Affirmative! My girl scout leader would be proud." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			ScreenTransition.DoStandardScriptTransition();
			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;

			// The stage is set to BegunDangerCart before daveCar loads. That stage makes
			// StartScript show the cart model and start DangerCartScene, and it silences the car's
			// ambient drive loop.
			Bravelix.AdvanceStory( Bravelix.StoryProgress.BegunDangerCart );
			Script.CleanupScene();
			PlayGameState.Instance.LoadMap( "daveCar" );
		}
	}
}
