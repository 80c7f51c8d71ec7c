/*
 * Defines spawn templates for three non-player characters. Each template ties what it loads,
 * whether it spawns and how it talks to a story-progress value. AcquireAssets runs the base class
 * first and then loads extra animations and sounds, some only within certain progress windows.
 * ReleaseAssets frees them in the reverse order and runs the base class last. SetupForSpawn gives
 * each spawned Dude its own Talky; on interaction the Talky ends the interaction and may start a
 * coroutine script that yields 0 while it polls for a condition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Clunky;
using Microsoft.Xna.Framework;
using System.Collections;

namespace TheGame
{
	public static partial class TheHouseLevel
	{
		public static IEnumerable<int> SpawnFirstLevelOnlyTemps()
		{
			yield break;
		}
	}

	public class ThePrincessTemplate : NonPlayerDudeTemplate
	{
		/// <summary>
		/// Both entries use the same standLAnim asset and differ only in direction and the first
		/// boolean flag, which is set on the Left entry here but on the Right entry in sitAnimSet.
		/// </summary>
		public static Locomotion.DirectionalAnim[] standAnimSet = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim( Path.Combine( "princess", "standLAnim" ), Locomotion.AnimDirection.Right, false, false ),
			new Locomotion.DirectionalAnim( Path.Combine( "princess", "standLAnim" ), Locomotion.AnimDirection.Left, true, false )
		};

		public static Locomotion.DirectionalAnim[] sitAnimSet = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim( Path.Combine( "princess", "sitRAnim" ), Locomotion.AnimDirection.Right, true, false ),
			new Locomotion.DirectionalAnim( Path.Combine( "princess", "sitRAnim" ), Locomotion.AnimDirection.Left, false, false )
		};

		public static Locomotion.DirectionalAnim deadAnim = new Locomotion.DirectionalAnim( Path.Combine( "princess", "deadAnim" ), Locomotion.AnimDirection.Front, false, false );
		public static Locomotion.DirectionalAnim pissedAnim = new Locomotion.DirectionalAnim( Path.Combine( "princess", "pissedAnim" ), Locomotion.AnimDirection.Front, false, false );

		public static SoundEffectContent surpriseSound = null;
		public static SoundEffectContent lookIntoSample = null;
		public static SoundEffectContent princessSong = null;

		public override void AcquireAssets()
		{
			base.AcquireAssets();
			// pissedAnim is always loaded, but deadAnim only from princessDance onward.
			// ReleaseAssets still releases every field regardless of which ones were acquired.
			if ( Winkali.progress >= Winkali.StoryProgress.princessDance )
				Acquire( ref deadAnim );
			Acquire( ref pissedAnim );
			if ( Winkali.progress < Winkali.StoryProgress.firstPalaceClue )
				Acquire( ref surpriseSound, "surprise1" );
			// The window includes firstTrueMist and excludes firstTrueEncounterDone. The song path
			// steps up one folder into Music/alts.
			if ( Winkali.progress >= Winkali.StoryProgress.firstTrueMist && Winkali.progress < Winkali.StoryProgress.firstTrueEncounterDone )
			{
				Acquire( ref lookIntoSample, "lookIntoSample1" );
				Acquire( ref princessSong, Path.Combine( "..", "Music", "alts", "princessLookIntoYourHeart" ) );
			}
		}

		public override void ReleaseAssets()
		{
			Release( ref princessSong );
			Release( ref lookIntoSample );
			Release( ref surpriseSound );
			Release( ref pissedAnim );
			Release( ref deadAnim );
			base.ReleaseAssets();
		}

		public override bool ShouldSpawn
		{
			get
			{
				// Off the cemetery map, the strict comparisons keep her from spawning for every
				// progress value from approachKing through princessDance, both ends included.
				return ( SpawnTemplate.IsLoadingMap("cemetery") || Winkali.progress < Winkali.StoryProgress.approachKing || Winkali.progress > Winkali.StoryProgress.princessDance );
			}
		}

		public ThePrincessTemplate()
			: base("The Princess", sitAnimSet, standAnimSet)
		{
		}

		public override void SetupForSpawn( Dude dude )
		{
			base.SetupForSpawn( dude );
			// This runs after the base setup, so these assignments override whatever the base set.
			// Each spawn gets a fresh Talk instance.
			dude.isAnimDirectional = false;
			dude.myTalky = new Talk();
			dude.color = Clunky.Color.Yellow;
		}

		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				dude.EndInteract();
				Script.StartScript( TalkScript(player) );
			}

			IEnumerable<int> TalkScript(Player player)
			{
				Dude dude = this.dude;
				// From firstPalaceClue onward the script ends immediately without doing anything.
				if ( Winkali.progress < Winkali.StoryProgress.firstPalaceClue )
				{
					int chosenIndex;

					Script.SetupScene();
					List<Thing> cast = new List<Thing>();
					cast.Add( player );
					cast.Add( dude );
					Dialog.FrameScene( cast, false );
					Dialog.Say( dude, "Dinner should start soon. Come sit." );
					// -1 is a sentinel that the choice callback overwrites. Picking "As you
					// please." sets 0, which leads to the transition and MeetOnijaScene. Picking
					// "Just a moment." sets 1, which only cleans up the scene.
					chosenIndex = -1;
					Dialog.OfferUnspokenChoices
					(
						new string[]
						{
							"As you please.",
							"Just a moment."
						},
						i => { chosenIndex = i; }
					);
					// Yields 0 on each pass until the callback has fired.
					while ( chosenIndex == -1 )
						yield return 0;
					Dialog.Clear();
					if ( chosenIndex == 0 )
					{
						// The scene is cleaned up and MeetOnijaScene is started only after the
						// transition fully obscures the screen.
						ScreenTransition.DoStandardScriptTransition();
						while ( ScreenTransition.IsNotFullyObscured )
							yield return 0;

						Script.CleanupScene();

						Script.StartScript( ThePalaceLevel.MeetOnijaScene() );
					}
					else
						Script.CleanupScene();
				}
			}
		}
	}

	public class TheKingTemplate : NonPlayerDudeTemplate
	{
		public static Locomotion.DirectionalAnim[] sitSet = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim( Path.Combine( "king", "sitFAnim" ), Locomotion.AnimDirection.Front, false, false )
		};

		public static Locomotion.DirectionalAnim sitCastF = new Locomotion.DirectionalAnim( Path.Combine( "king", "sitCastFAnim" ), Locomotion.AnimDirection.Front, false, false );

		public static Clunky.SoundEffectContent disappearSound = null;

		public override void AcquireAssets()
		{
			base.AcquireAssets();
			Acquire( ref sitCastF );
			// sitCastF is always loaded, while disappearSound is loaded only before
			// firstPalaceClue. Release runs in the reverse of this order, and the base class runs
			// last.
			if ( Winkali.progress < Winkali.StoryProgress.firstPalaceClue )
				Acquire( ref disappearSound, "kingMagic1" );
		}

		public override void ReleaseAssets()
		{
			Release( ref disappearSound );
			Release( ref sitCastF );
			base.ReleaseAssets();
		}

		public TheKingTemplate()
			: base( "The King", sitSet )
		{
		}

		public override void SetupForSpawn( Dude dude )
		{
			base.SetupForSpawn( dude );
			dude.isAnimDirectional = false;
			dude.myTalky = new Talk();
			dude.color = Clunky.Color.White;
		}

		public class Talk : Talky
		{
			public override void OnInteract( Player player )
			{
				dude.EndInteract();
				// From firstLostClue onward, talking to the King only ends the interaction.
				if ( Winkali.progress < Winkali.StoryProgress.firstLostClue )
					Script.StartScript( ThePalaceLevel.KingBanquetConvo(player, dude) );
			}
		}
	}

	public class IsaacTemplate : NonPlayerDudeTemplate
	{
		public static Locomotion.DirectionalAnim[] standAnims = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim( Path.Combine( "isaac", "standFAnim" ), Locomotion.AnimDirection.Front, false, false  )
		};

		public static SoundEffectContent landingSound = null;

		public override bool ShouldSpawn
		{
			get
			{
				// The cemetery map always gets Isaac; elsewhere he appears in three stage windows,
				// each with an exclusive upper bound. The first runs from his breakfast arrival,
				// which IsaacIntro plays on Introduced, through the gardening with him.
				return
					SpawnTemplate.IsLoadingMap( "cemetery" ) ||
					( Bravelix.progress >= Bravelix.StoryProgress.Introduced &&
					Bravelix.progress < Bravelix.StoryProgress.FinishedGardening1 ) ||
					( Bravelix.progress >= Bravelix.StoryProgress.approachThePrincess &&
					Bravelix.progress < Bravelix.StoryProgress.knowEverything ) ||
					( Bravelix.progress >= Bravelix.StoryProgress.watchedBravelixFall &&
					Bravelix.progress < Bravelix.StoryProgress.enteredCrashSite );
			}
		}

		public override void AcquireAssets()
		{
			base.AcquireAssets();
			// Unlike the other templates, the landing sound is acquired with no progress check.
			Acquire( ref landingSound, "land1" );
		}

		public override void ReleaseAssets()
		{
			Release( ref landingSound );
			base.ReleaseAssets();
		}

		public IsaacTemplate()
			: base( "Isaac", null, standAnims )
		{
		}

		public override void SetupForSpawn( Dude dude )
		{
			base.SetupForSpawn( dude );
			dude.isAnimDirectional = false;
			dude.myTalky = new Talk();
			// Isaac starts with his fade value cut straight to 0 rather than eased there.
			dude.CutToFadeValue( 0 );
			dude.color = Clunky.Color.Red;
		}

		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				dude.EndInteract();
				Script.StartScript( TalkScript(player) );
			}

			IEnumerable<int> TalkScript(Player player)
			{
				yield break;
			}
		}
	}
}
