/*
 * More car-ride scenes, each started by StartScript for one story stage. Each sets up the scene,
 * frames Bravelix and Dave, fades in, runs its dialog, fades out, cleans up, and then loads the
 * Jumbomart map or puts the player at the house front door. Dialog is run in two styles. In one,
 * Dialog.SayAndContinue is followed by a loop on IsWaitingForContinue. In the other, the
 * Script.SayWait and Script.SayChoose iterators are enumerated with foreach, yielding one frame
 * per element, and SayChoose leaves the picked option in Script.chooseIndex. FingerScene runs the
 * FingerGameState minigame in the middle of its conversation. Only FingerScene and AboutMeganScene
 * advance the story stage.
 */
using System;
using System.Collections.Generic;

using Clunky;

using Iep = System.Collections.Generic.IEnumerator<int>;
using Int = System.Int32;


using Color = Clunky.Color;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace TheGame
{
	public static partial class TheCarLevel
	{
		public static IEnumerable<Int> FingerScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );

			Script.SetupScene();
			Script.FrameScene( bravelix, dave, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;


			Dialog.SayAndContinue( dave, "So, your mom's single, right?" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			Dialog.SayAndContinue( bravelix, "Shut up. Seriously though, thanks for driving me.\nMy car's dead. I'm broke. I need my job back." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			Dialog.Say( dave, "No sweat, man. You'd do the same for me.\nYou're really going back to Jumbomart? That place sounds awful." );
			Int chosenIndex = -1;
			Dialog.OfferChoices( new String[] { "It won't be so bad this time.",
												"I really need the money.",
												"Yeah. This is going to suck." },
								i => chosenIndex = i );
			while ( chosenIndex == -1 )
				yield return 0;

			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			Dialog.Say( dave, "Hey, a job's a job. I can pick you up later." );
			chosenIndex = -1;
			Dialog.OfferChoices( new String[] { "So, what's new?",
												"Been feeling okay?",
												"Your bandmates came by yesterday." },
								i => chosenIndex = i );
			while ( chosenIndex == -1 )
				yield return 0;

			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			// Branches on the answer to "So, what's new?" and the other opening questions. Each
			// case either asks a follow-up question or gives one fixed reply.
			switch ( chosenIndex )
			{
				case 0:
				{
					Dialog.Say( dave, "Not much I guess...\nStill pretending I'm a musician." );
					chosenIndex = -1;
					Dialog.OfferChoices( new String[] { "You don't sound like you're enjoying it.",
														"Are you still enjoying it?",
														"That's cool." },
										i => chosenIndex = i );
					while ( chosenIndex == -1 )
						yield return 0;

					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					// Only the first follow-up option gets the "Nah" reply; the other two share
					// the "Yeah" reply, and the same continue loop then waits for both.
					if ( chosenIndex == 0 )
					{
						Dialog.SayAndContinue( dave, "Nah, it's great!" );
					}
					else
					{
						Dialog.SayAndContinue( dave, "Yeah! Definitely." );
					}

					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( dave, "I mean, it's been my dream since we were in highschool.\nBut it hasn't quite gone like I thought it would." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					Dialog.SayAndContinue( dave, "Remember back then? You were still flirting with Megan.\nWe both got what we wanted, huh? Sort of." );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
				}
					break;
				case 1:
					Dialog.SayAndContinue( dave, "Of course! I'm always great!" );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					break;
				case 2:
					Dialog.Say( dave, "Oh yeah? What did those jokers have to say?" );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					chosenIndex = -1;
					Dialog.OfferChoices( new String[] { "Not much.",
														"They said you seem unhappy lately." },
										i => chosenIndex = i );
					while ( chosenIndex == -1 )
						yield return 0;

					while ( Dialog.IsWaitingForContinue )
						yield return 0;

					if ( chosenIndex == 1 )
					{
						Dialog.SayAndContinue( dave, "Dude, I'm fine. Trust me." );
						while ( Dialog.IsWaitingForContinue )
							yield return 0;
					}

					break;
			}

			Dialog.SayAndContinue( dave, "Bravelix! Listen. I have a special mission for you..." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			// After the minigame state is started, one frame is yielded so the state is active
			// before the timed waits begin.
			Game.StartState( FingerGameState.inst );
			yield return 0;

			while ( Script.Wait( 1f ) )
				yield return 0;

			// The line is shown by name in blue rather than attached to the Dave object. It is
			// cleared once the finger is given.
			Dialog.SayByName( "Dave", "Give that man the finger!", Color.Blue );

			while ( Script.Wait( 2f ) )
				yield return 0;


			// The timing is fixed: 1 s, then the line, 2 s, then RaiseHand. The scene then waits,
			// with no time limit, until FingerGameState reports that some finger was given.
			FingerGameState.inst.RaiseHand();

			while ( !FingerGameState.HeGotAnyFinger )
				yield return 0;

			Dialog.ClearNonPlayerSay();

			while ( Script.Wait( 2f ) )
				yield return 0;


			// One frame is yielded after stopping the state before its result is read.
			Game.StopState( FingerGameState.inst );
			yield return 0;

			// HeGotTheFinger picks which reaction plays.
			if ( FingerGameState.HeGotTheFinger )
			{
				Dialog.SayAndContinue( dave, "Ahahahaha! The finger was received!" );

				while ( Dialog.IsWaitingForContinue )
					yield return 0;

				Dialog.SayAndContinue( bravelix, "Ha, why did I do that?" );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;
			}
			else
			{
				Dialog.SayAndContinue( dave, "Laaaame. You copped out." );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;
			}

			Dialog.SayAndContinue( dave, "There's only one good reason to do anything: for fun!" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			// The story advances before the fade starts, so the new stage is already set when
			// jumbomart loads.
			Bravelix.AdvanceStory( Bravelix.StoryProgress.AtJumbomart1 );
			ScreenTransition.DoStandardScriptTransition();

			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;


			Script.CleanupScene();
			PlayGameState.Instance.LoadMap( "jumbomart" );
		}

		public static IEnumerable<Int> ReturnFromFireOldBravelixScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );

			Script.SetupScene();
			Script.FrameScene( bravelix, dave, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;


			Dialog.SayAndContinue( dave, "Jumbomart still sucks, huh?" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			Dialog.SayAndContinue( bravelix, "...Yeah." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			ScreenTransition.DoStandardScriptTransition();

			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;


			Script.CleanupScene();
			// This scene does not change the story stage.
			BravelixTemplate.LoadToHouseAtFrontDoor();
		}

		public static IEnumerable<Int> AboutMeganScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );

			Script.SetupScene();
			Script.FrameScene( bravelix, dave, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;


			Dialog.SayAndContinue( dave, "Megan's dumping you? Dude, I'm sorry.\nWhy didn't you tell me sooner?" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( bravelix, "I had a lot on my mind.\nAnyway, she said she's not sure yet." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			Dialog.Say( dave, "You two have been together for a super long time.\nDo you want to be with her?" );
			Int bravelixWantsMeganIndex = -1;
			Dialog.OfferChoices( new String[] { "Yes.",
												"I'm not sure.",
												"No." },
								i => bravelixWantsMeganIndex = i );
			while ( bravelixWantsMeganIndex == -1 )
				yield return 0;

			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			Dialog.Say( dave, "Duuude.\nDo you think she wants to be with you?" );
			Int meganWantsBravelixIndex = -1;
			Dialog.OfferChoices( new String[] { "Yes.",
												"I'm not sure.",
												"No." },
								i => meganWantsBravelixIndex = i );
			while ( meganWantsBravelixIndex == -1 )
				yield return 0;

			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			Dialog.SayAndContinue( dave, "Duuuuuude.\nThere's only one thing to do..." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			// Both answers 0 gives "get her back". Both answers 1 or lower, but not both 0, gives
			// "find out". Any "No." (index 2) gives "let her go". Example: 0 and 1 take the middle
			// branch; 1 and 2 take the last one.
			if ( bravelixWantsMeganIndex == 0 && meganWantsBravelixIndex == 0 )
			{
				Dialog.SayAndContinue( dave, "You gotta try to get her back." );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;
			}
			else if ( bravelixWantsMeganIndex <= 1 && meganWantsBravelixIndex <= 1 )
			{
				Dialog.SayAndContinue( dave, "You gotta find out how you both truly feel." );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;

				Dialog.SayAndContinue( bravelix, "We've spent so much time together. Shouldn't we know by now?" );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;

				Dialog.SayAndContinue( dave, "You should, but like you say, you don't." );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;
			}
			else
			{
				Dialog.SayAndContinue( dave, "You gotta let her go." );
				while ( Dialog.IsWaitingForContinue )
					yield return 0;
			}

			Dialog.SayAndContinue( dave, "Don't waste time. Tell her you want to see her.\nNo time like the present, my man." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( bravelix, "You're right. I'll ask her to come over this weekend.\nThanks, man. I appreciate the advice." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( dave, "No sweat!\nSince we're such great buds, I can date your mom, right?" );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;

			Dialog.SayAndContinue( bravelix, "Shut up." );
			while ( Dialog.IsWaitingForContinue )
				yield return 0;


			ScreenTransition.DoStandardScriptTransition();

			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;


			// The stage is advanced under the covered screen, just before the scene is cleaned up
			// and jumbomart loads.
			Bravelix.AdvanceStory( Bravelix.StoryProgress.HadDaveMeganTalk );
			Script.CleanupScene();
			PlayGameState.Instance.LoadMap( "jumbomart" );
		}

		public static IEnumerable<Int> DildoConvo()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );

			Script.SetupScene();
			Script.FrameScene( bravelix, dave, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;


			// Each SayWait is enumerated to the end. The loop variable is ignored, and every
			// element costs one frame.
			foreach ( Int i in Script.SayWait( dave, "So...\nEver find the huge purple dildo I hid in your house?" ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "What?" ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "Nevermind." ) )
				yield return 0;


			foreach ( Int i in Script.SayWait( bravelix, "Did you hide a sex toy in my house?" ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "Did I?" ) )
				yield return 0;


			foreach ( Int i in Script.SayWait( bravelix, "What if my mom finds it?" ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "What if she already has?" ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "\"What's this? My son's huge dildo?\nOH NOOOO!\"" ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "You're lying. There's no dildo." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "Maybe it's YOU who is lying.\nYou already found the dildo and you're keeping it for yourself." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "I'm a terrible liar." ) )
				yield return 0;

			// The first string is Dave's line and the rest are options 0–2. Script.chooseIndex
			// holds the pick afterwards.
			foreach ( Int i in Script.SayChoose( dave, "Maybe it's in your butt right now.", "It's not.", "You got me.", "Why are you such an asshole?" ) )
				yield return 0;

			switch ( Script.chooseIndex )
			{
				case 0:
					foreach ( Int i in Script.SayWait( dave, "Sure." ) )
						yield return 0;
					break;
				case 1:
					foreach ( Int i in Script.SayWait( dave, "You're welcome." ) )
						yield return 0;
					break;
				case 2:
					foreach ( Int i in Script.SayWait( dave, "Chill out, man. I'm just having fun." ) )
						yield return 0;
					break;
				// The last option has no reply, and the scene goes straight to the fade.
				default:
					break;
			}


			ScreenTransition.DoStandardScriptTransition();

			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;


			Script.CleanupScene();
			BravelixTemplate.LoadToHouseAtFrontDoor();
		}

		public static IEnumerable<Int> DreamConvo()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );

			Script.SetupScene();
			Script.FrameScene( bravelix, dave, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;


			foreach ( Int i in Script.SayWait( dave, "Last night I dreamed the world was ending,\nand it was all our fault." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "Oh?" ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "You and I started a video game company.\nBut our game distorted reality." ) )
				yield return 0;

			foreach ( Int i in Script.SayChoose( dave, "Then the devil showed up and vaporized us.",
														"That sounds awesome.", "That sounds bad." ) )
				yield return 0;

			// Only the two answer options exist here, and each gets its own reply.
			switch ( Script.chooseIndex )
			{
				case 0:
					foreach ( Int i in Script.SayWait( dave, "Correct. It was awesome." ) )
						yield return 0;
					break;
				case 1:
					foreach ( Int i in Script.SayWait( dave, "Incorrect. It was awesome." ) )
						yield return 0;
					break;
			}


			foreach ( Int i in Script.SayChoose( dave, "The devil was our fourth grade teacher, Mrs. Daniels.\nShe said, \"You don't deserve to exist, David. You're a fucking failure.\"",
														"Fuck her.",
														"Is that how you feel?",
														"You are a failure." ) )
				yield return 0;

			switch ( Script.chooseIndex )
			{
				case 0:
					foreach ( Int i in Script.SayWait( dave, "Straight up. She always hated me." ) ) yield return 0;
					break;
				case 1:
					foreach ( Int i in Script.SayWait( dave, "No way! Fuck Mrs. Daniels." ) ) yield return 0;
					break;
				case 2:
					foreach ( Int i in Script.SayWait( dave, "Not just a failure. I'm a fucking failure." ) ) yield return 0;
					foreach ( Int i in Script.SayWait( dave, "But I can't fail because I never try, right?\nTrying is for suckers." ) ) yield return 0;
					break;
			}

			ScreenTransition.DoStandardScriptTransition();

			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;


			Script.CleanupScene();
			PlayGameState.Instance.LoadMap( "jumbomart" );
		}

		public static IEnumerable<Int> PreDateConvo()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );

			Script.SetupScene();
			Script.FrameScene( bravelix, dave, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;


			// Script.chooseIndex is never read after this choice, so both answers lead to the same
			// reply.
			foreach ( Int i in Script.SayChoose( dave, "Guess what? I got a date tonight.",
														"Nice! With who?",
														"Who would date your worn-out ass?" ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "Your mom!" ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "Shut up." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "No, it's one of Jude's friends.\nShe came to our band practice last night." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "But ever since I banged your mom,\nother women don't do it for me." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "You never banged her." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "I did. Now I make all my sex partners wear a mask\nwith her face on it." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "Gross." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "But I need to have the real thing if I'm going to make you a brother." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "Extremely gross." ) )
				yield return 0;

			foreach ( Int i in Script.SayChoose( dave, "I'll name him Bravelix and train him to replace you.\nHe'll be my new best friend.",
														"That's fucked up.",
														"I'll have to kill him.",
														"Am I not a good friend?" ) )
				yield return 0;

			switch ( Script.chooseIndex )
			{
				case 0:
					foreach ( Int i in Script.SayWait( dave, "Maybe I already did that. Maybe you're the second Bravelix,\nand I'm your dad." ) ) yield return 0;
					foreach ( Int i in Script.SayWait( bravelix, "I've known you since third grade." ) ) yield return 0;
					foreach ( Int i in Script.SayWait( dave, "Ah, you got me." ) ) yield return 0;
					break;
				case 1:
					foreach ( Int i in Script.SayWait( dave, "I figured. That's why I'll replace\nhis bones with metal." ) ) yield return 0;
					foreach ( Int i in Script.SayWait( dave, "He will be the perfect Bravelix." ) ) yield return 0;
					break;
				case 2:
					foreach ( Int i in Script.SayWait( dave, "Dude, lighten up. Of course we're tight.\nWe go way back." ) ) yield return 0;
					foreach ( Int i in Script.SayWait( dave, "Sorry you can't appreciate these finely crafted jokes." ) ) yield return 0;
					break;
			}


			ScreenTransition.DoStandardScriptTransition();

			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;


			Script.CleanupScene();
			BravelixTemplate.LoadToHouseAtFrontDoor();
		}

		public static IEnumerable<Int> PostDateConvo()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );

			Script.SetupScene();
			Script.FrameScene( bravelix, dave, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;


			foreach ( Int i in Script.SayWait( bravelix, "How'd the date go?" ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "Pretty bad. She was bored. I was bored.\nMy penis was bored." ) )
				yield return 0;

			// This choice is not examined either. Both options continue into the same lines.
			foreach ( Int i in Script.SayChoose( dave, "I just need to find a nice lady to impregnate\nand make beautiful babies.",
														"You really want to be a dad?",
														"You don't really want to be a dad." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "It's not me. It's my semen. My semen has baby fever." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "I don't think that's how it works." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "My semen is ready to disintegrate any condom in its way." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "Yuck." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "My semen will override all DNA and make perfect clones of myself." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "Please stop talking about your semen." ) )
				yield return 0;


			foreach ( Int i in Script.SayWait( bravelix, "But kids? Why kids?" ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "I once saw a toddler squat in the middle of Jumbomart and grunt for a few minutes,\nwhile she pooped in her diaper." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "Everyone tried to ignore her, but she was yelling \"BROWN TOWN DOWN TOWN\" over and over." ) )
				yield return 0;

			// Dave's line comes first, then four options, indexed 0–3 for the switch below.
			foreach ( Int i in Script.SayChoose( dave, "That was the hardest I ever laughed. Kids are great.", "Kids are hard work.", "You'll be a good dad.", "That's not a good reason.", "BROWN TOWN DOWN TOWN!" ) )
				yield return 0;

			switch ( Script.chooseIndex )
			{
				case 0:
					foreach ( Int i in Script.SayWait( bravelix, "Like, they'll even choke on a hotdog if you don't cut it into tiny pieces." ) )
						yield return 0;

					foreach ( Int i in Script.SayChoose( dave, "Your mom choked on my hotdog last night.",
															"Shut up.",
															"Do you want me to cut it into tiny pieces for her?" ) )
						yield return 0;

					// The nested SayChoose overwrites Script.chooseIndex. Only its option 1 adds
					// the chuckle line.
					if ( Script.chooseIndex == 1 )
					{
						foreach ( Int i in Script.SayWait( dave, "(chuckles)" ) )
							yield return 0;
					}
					break;
				case 1:
					foreach ( Int i in Script.SayWait( dave, "There's no such thing as good dads." ) )
						yield return 0;
					break;
				case 2:
					foreach ( Int i in Script.SayWait( dave, "There's no such thing as good reasons." ) )
						yield return 0;
					break;
				case 3:
					foreach ( Int i in Script.SayWait( dave, "Ahahahaha! It's still funny!" ) )
						yield return 0;
					break;
			}


			ScreenTransition.DoStandardScriptTransition();

			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;


			Script.CleanupScene();
			PlayGameState.Instance.LoadMap( "jumbomart" );
		}

		public static IEnumerable<Int> DeathFightConvo()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );

			Script.SetupScene();
			Script.FrameScene( bravelix, dave, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;


			foreach ( Int i in Script.SayWait( dave, "I have an idea." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "If we both live to ninety we should fight to the death." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "What?" ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "And whoever wins has to go the other's funeral,\nand sing The Winner Takes It All by Abba." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( bravelix, "Why?" ) )
				yield return 0;

			foreach ( Int i in Script.SayChoose( dave, "The winner takes it all, the loser standing small\nBeside the victory, that's my destiny",
														"But I was a fool...", "No." ) )
				yield return 0;


			// Case 0 continues the song. Bravelix sings the next lines, and then both sing
			// together.
			switch ( Script.chooseIndex )
			{
				case 0:
					foreach ( Int i in Script.SayWait( bravelix, "But I was a fool, playing by the rules\nThe gods may throw a dice, their minds as cold as ice" ) )
					{
						yield return 0;
					}

					foreach ( Int i in Script.SayWait( bravelix, "And someone way down here loses someone dear" ) )
					{
						yield return 0;
					}

					// Both names are shown with a colour halfway between Bravelix's and Dave's.
					Dialog.SayByNameAndContinue( "Dave and Bravelix", "The winner takes it all, the loser has to fall\nIt's simple and it's plain, why should I complain", TheMath.ColorLerp( bravelix.color, dave.color, 0.5f ) );
					while ( Dialog.IsWaitingForContinue )
						yield return 0;
					break;
				case 1:
					foreach ( Int i in Script.SayWait( dave, "Ah, you're no fun." ) )
						yield return 0;
					break;
			}


			ScreenTransition.DoStandardScriptTransition();

			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;


			Script.CleanupScene();
			BravelixTemplate.LoadToHouseAtFrontDoor();
		}

		public static IEnumerable<Int> SobbingConvo()
		{
			Player bravelix = Player.ThePlayer;
			Dude dave = AI.Get( "Dave" );

			Script.SetupScene();
			Script.FrameScene( bravelix, dave, true );

			ScreenTransition.SignalGo();
			while ( ScreenTransition.IsInTransition )
				yield return 0;


			foreach ( Int i in Script.SayWait( dave, "Man..." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "I was just at the gas station, and this woman was sobbing." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "I asked her what was wrong, and she said her dad had passed away." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "I didn't know what to do.\nI just stood there in silence. Then I walked away." ) )
				yield return 0;

			foreach ( Int i in Script.SayWait( dave, "She must have felt worse after that. What a piece of shit I am.\nI could not have handled it any worse." ) )
				yield return 0;

			// A 1.5-second pause before the player's choice is offered.
			while ( Script.Wait( 1.5f ) )
				yield return 0;

			foreach ( Int i in Script.SayChoose( bravelix, "It could have been worse. You could have...",
														"Asked her for a date.",
														"Asked her for a date with her mom.",
														"Hugged her.",
														"Avoided her." ) )
				yield return 0;

			switch ( Script.chooseIndex )
			{
				case 0:
					foreach ( Int i in Script.SayWait( dave, "Haha. Yep. That would be worse." ) )
						yield return 0;
					break;
				case 1:
					foreach ( Int i in Script.SayWait( dave, "Hahaha. I guess. Who doesn't appreciate when\na guy tries to hook up with your mom?" ) )
						yield return 0;
					break;
				case 2:
					foreach ( Int i in Script.SayWait( dave, "Right. Nobody wants to be hugged\nby a weirdo at a gas station." ) )
						yield return 0;
					break;
				case 3:
					foreach ( Int i in Script.SayWait( dave, "I'd want people to avoid me if I was balling at a gas station." ) )
						yield return 0;
					foreach ( Int i in Script.SayWait( dave, "Or maybe I wouldn't. Maybe I'd appreciate that somebody's asking.\nI still wouldn't want to talk about it, but I'd appreciate it." ) )
						yield return 0;
					break;
			}

			// Script.chooseIndex still holds the answer from the choice above, since no SayChoose
			// runs in between. Option 3 already has its own closing lines, so only options 0–2 get
			// this extra line.
			if ( Script.chooseIndex != 3 )
			{
				foreach ( Int i in Script.SayWait( dave, "But thanks. I can see you're an expert\nat handling sensitive situations." ) )
					yield return 0;
			}


			ScreenTransition.DoStandardScriptTransition();

			while ( ScreenTransition.IsNotFullyObscured )
				yield return 0;


			Script.CleanupScene();
			PlayGameState.Instance.LoadMap( "jumbomart" );
		}
	}
}
