/*
 * Plays a cutscene as a coroutine: each `yield return 0` hands control back, and the surrounding
 * wait loop checks its condition again on the next step until the dialog, transition, fade or
 * timer it started reports done. The opening depends on `Bravelix.daveAnswer1`: either the player
 * reflects aloud and phones Megan, or Megan simply arrives. Both then fade out, are moved to
 * basement reference points and fade back in, with Megan seated. Her lines branch on
 * `Bravelix.supportedMegansChoice` and `Bravelix.meganOpinionOfBravelix`, with motivation awarded
 * from 1 to 5. The script closes by hiding Megan, advancing the story and calling
 * `Script.CleanupScene` to pair with the opening `Script.SetupScene`.
 */
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame
{
	public static partial class TheHouseLevel
	{

		/// <summary>
		/// The caller must keep advancing the returned enumerator until it finishes; stopping early
		/// skips the story advance and the scene cleanup at the end.
		/// </summary>
		public static IEnumerable<int> SupportMeganScript()
		{
			Player thePlayer = Player.ThePlayer;
			Dude megan = AI.Get("Megan");			

			Script.SetupScene();
			Script.FrameScene(thePlayer, megan, true);

			// Every value except 1 takes the longer phone-call opening; only exactly 1 gets the
			// short arrival.
			if (Bravelix.daveAnswer1 != 1)
			{
				ScreenTransition.SignalGo();
				while (ScreenTransition.IsInTransition)
					yield return 0;				

				Dialog.SayAndContinue(thePlayer, "Man. I didn't realize...\nI wish I knew what to say to him.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.SayAndContinue(thePlayer, "He said another line from the game, \"the end of me... a welcome change.\"\nMaybe this game is like an echo of my life. Or a prophecy.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.SayAndContinue(thePlayer, "He probably just heard it somewhere.\nBut that doesn't explain all the other stuff. The Augur Egg... and dad's song.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.SayAndContinue(thePlayer, "In the game, it looked like the Princess was dead.\nCould the Princess be Megan?");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.SayAndContinue(thePlayer, "I need to call her, to make sure she's okay.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;

				// Used as a loop condition, `Script.Wait` keeps the loop spinning while it returns
				// true, so each such loop is a timed pause of the given length.
				while (Script.Wait(0.5f))
					yield return 0;
				thePlayer.PlayAnimation(BravelixTemplate.answerPhoneL.anim, LoopMode.Loop);
				while (Script.Wait(0.5f))
					yield return 0;

				// The screen is fully obscured before Megan is made visible, so her sudden
				// appearance and the end of the phone animation happen out of sight.
				ScreenTransition.DoStandardScriptTransition();
				while (ScreenTransition.IsNotFullyObscured)
					yield return 0;
				while (Script.Wait(0.5f))
					yield return 0;

				// Sets Megan's fade value directly to 1 with no tween, unlike `FadeIn`.
				megan.CutToFadeValue(1);
				thePlayer.StopContextualAnimation();
				ScreenTransition.SignalGo();
				while (ScreenTransition.IsInTransition)
					yield return 0;

				Dialog.SayAndContinue(megan, "Thanks for inviting me over. Actually, I wanted to talk.\nI've been thinking...");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
			}
			else
			{
				megan.CutToFadeValue(1);
				ScreenTransition.SignalGo();
				while (ScreenTransition.IsInTransition)
					yield return 0;

				Dialog.SayAndContinue(megan, "Hey, sorry to interrupt.\nYour mom let me in. Got a minute?");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
			}

			// Both characters fade out, and the loop waits until both report completion, so the
			// teleports and the sitting pose below are never seen mid-fade.
			megan.FadeOut(0.5f);
			thePlayer.FadeOut(0.5f);
			while (!megan.IsFadingComplete || !thePlayer.IsFadingComplete)
				yield return 0;
			// The reference point names are looked up as given in the "Basement" map, Megan to
			// "NeilPoint" and the player to "JudePoint".
			megan.TeleportToRefPoint(Map.GetRefPoint("Basement", "NeilPoint"));
			thePlayer.TeleportToRefPoint(Map.GetRefPoint("Basement", "JudePoint"));
			megan.PlayAnimation(MeganTemplate.sitF.anim, LoopMode.Loop);
			megan.FadeIn(0.5f);
			thePlayer.FadeIn(0.5f);

			Script.FrameScene(thePlayer, megan, false);
			while (Script.Wait(0.5f))
				yield return 0;

			// Both story values are read once here, so the branches below act on their values at
			// this moment.
			int meganChoice = Bravelix.supportedMegansChoice;
			int opinionValue = Bravelix.meganOpinionOfBravelix;
			// `chosenIndex` uses -1 as "no answer yet". Each `OfferChoices` callback stores the
			// picked index, and the field is reset to -1 before every new offer. Without that
			// reset, after picking 0 at the first prompt, the next wait loop would see 0 and
			// continue at once with the stale answer.
			int chosenIndex = -1;
			// A negative stored choice means Megan has put off joining. Zero or above means she is
			// leaving for bootcamp.
			if (meganChoice < 0)
			{
				Dialog.Say(megan, "I changed my mind about joining the Marines... for now.");
				chosenIndex = -1;
				Dialog.OfferChoices(new string[] { "Why?", "I'm glad." }, delegate(int i) { chosenIndex = i; });
				while (chosenIndex == -1)
					yield return 0;
				// After an answer is picked, the dialog can still be waiting for a continue press,
				// so that wait comes before the answer is acted on.
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				switch (chosenIndex)
				{
					case 0:
						Dialog.SayAndContinue(megan, "Everyone seems to think it's a bad idea.\nYou... my parents... so I'm reconsidering.");
						while (Dialog.IsWaitingForContinue)
							yield return 0;
						Dialog.Say(megan, "Maybe this is a mistake. Maybe I'm not ready for this.");
						chosenIndex = -1;
						Dialog.OfferChoices(new string[] { "No. You should do it.", "I don't know.", "You shouldn't do it." }, delegate(int i) { chosenIndex = i; });
						while (chosenIndex == -1)
							yield return 0;
						while (Dialog.IsWaitingForContinue)
							yield return 0;
						switch(chosenIndex)
						{
							case 0:
								Dialog.SayAndContinue(megan, "What? You didn't seem to think so the other day.");
								while (Dialog.IsWaitingForContinue)
									yield return 0;
								Dialog.SayAndContinue(thePlayer, "I was wrong. This is what you really want to do.\nYou should at least try.");
								while (Dialog.IsWaitingForContinue)
									yield return 0;
								chosenIndex = -1;
								Dialog.OfferChoices(new string[] { "I think you'll do great.", "It doesn't matter what I think." }, delegate(int i) { chosenIndex = i; });
								while (chosenIndex == -1)
									yield return 0;
								while (Dialog.IsWaitingForContinue)
									yield return 0;
								if (chosenIndex == 0)
								{
									Dialog.SayAndContinue(megan, "Thanks, Bravelix. You've known me a long time.\nYour support means a lot.");
									while (Dialog.IsWaitingForContinue)
										yield return 0;
								}
								else
								{
									Dialog.SayAndContinue(megan, "Thanks, Bravelix. You're right.\nI'm too hung up on everyone else's opinions.");
									while (Dialog.IsWaitingForContinue)
										yield return 0;
								}
								break;

							case 1:
								Dialog.SayAndContinue(megan, "That's fine... I guess I have to figure this out on my own.");
								while (Dialog.IsWaitingForContinue)
									yield return 0;
								break;

							case 2:
								Dialog.SayAndContinue(megan, "If you're saying that because I'm a woman, you're full of it.\nBut maybe you're saying it because you know me so well...");
								while (Dialog.IsWaitingForContinue)
									yield return 0;
								Dialog.SayAndContinue(megan, "It's hard to tell. I need some... perspective.");
								while (Dialog.IsWaitingForContinue)
									yield return 0;
								break;
						}
						break;

					case 1:
						Dialog.SayAndContinue(megan, "I know. You think the military is a bad idea for me.");
						while (Dialog.IsWaitingForContinue)
							yield return 0;
						// These two lines repeat the ones in the nested "You shouldn't do it."
						// reply, so both routes end on the same wording.
						Dialog.SayAndContinue(megan, "If you're saying that because I'm a woman, you're full of it.\nBut maybe you're saying it because you know me so well...");
						while (Dialog.IsWaitingForContinue)
							yield return 0;
						Dialog.SayAndContinue(megan, "It's hard to tell. I need some... perspective.");
						while (Dialog.IsWaitingForContinue)
							yield return 0;
						break;
				}
			}
			else
			{
				Dialog.SayAndContinue(megan, "I'm leaving for bootcamp tomorrow morning.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
			}

			// An opinion of 1 or more gets praise. An opinion of 0 or less gets the critical
			// branch with its own three-way choice.
			if (opinionValue > 0)
			{
				Dialog.SayAndContinue(megan, "I wanted to tell you that I feel like you've been changing...\nfor the better.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.SayAndContinue(megan, "Since we met, whenever something difficult or uncomfortable happened,\nyou would become distant. Like your mind ran away to hide.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.SayAndContinue(megan, "But lately you've been more attentive. I don't know why.\nBut, I'm proud of you.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.SayAndContinue(thePlayer, "Thanks.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;

				// Only 7 or more leads to the hug and the reconciliation choice. For example, 6
				// falls through to the +2 award.
				if (opinionValue > 6)
				{
					Dialog.SayAndContinue(megan, "I might be stupid for leaving you. I'm still not sure.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
					while (Script.Wait(1))
						yield return 0;

					// The player plays the hug animation while Megan's own sprite is cut to 0.
					// `StopContextualAnimation` and restoring her fade value afterwards undo both.
					thePlayer.PlayAnimation(BravelixTemplate.hugMeganAnim.anim, LoopMode.Loop);
					megan.CutToFadeValue(0);

					while (Script.Wait(2))
						yield return 0;

					chosenIndex = -1;
					Dialog.OfferChoices(new string[] { "Let's not break up.", "No, you made the right decision." }, delegate(int i) { chosenIndex = i; });
					while (chosenIndex == -1)
						yield return 0;
					while (Dialog.IsWaitingForContinue)
						yield return 0;

					if (chosenIndex == 0)
					{
						while (Script.Wait(3))
							yield return 0;

						Dialog.SayAndContinue(megan, "Agh! I don't know... screw it.\nSure. Let's try again. Why not?");
						while (Dialog.IsWaitingForContinue)
							yield return 0;

						while (Script.Wait(1))
							yield return 0;

						// Each `AddMotivation` call is followed by the same continue wait used
						// after dialog lines, so the script does not move on until that prompt is
						// cleared.
						Bravelix.AddMotivation(5, "from Megan's affection.");
						while (Dialog.IsWaitingForContinue)
							yield return 0;
					}
					else
					{
						Bravelix.AddMotivation(3, "from Megan's appreciation.");
						while (Dialog.IsWaitingForContinue)
							yield return 0;
					}
				}
				else
				{
					Bravelix.AddMotivation(2, "from Megan's appreciation");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
				}
			}
			else
			{
				Dialog.SayAndContinue(megan, "I wanted to tell you that I think you can change.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.SayAndContinue(megan, "Since we met, whenever something difficult or uncomfortable happened,\nyou would become distant.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.Say(megan, "But I know you are capable of being better.\nJust because I criticize you doesn't mean I've lost faith in you.");
				chosenIndex = -1;
				Dialog.OfferChoices(new string[] { "Thanks.", "I'm not so sure.", "I don't need to change." }, delegate (int i) { chosenIndex = i; });
				while (chosenIndex == -1)
					yield return 0;
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				if (chosenIndex == 0)
				{
					Bravelix.AddMotivation(1, "from Megan's appreciation.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
				}
				else
				{
					Dialog.SayAndContinue(megan, "(sigh)");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
				}
			}

			// This runs on every branch. It resets the hug state when there was one, and otherwise
			// just re-applies the player's animation stop and Megan's full visibility.
			thePlayer.StopContextualAnimation();
			megan.CutToFadeValue(1);
			Dialog.SayAndContinue(megan, "Bye, Bravelix.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			// Megan is hidden only after the screen is fully covered, then the exit-steps sound
			// plays while it stays dark, so her leaving is heard rather than seen.
			ScreenTransition.DoStandardScriptTransition();
			while (ScreenTransition.IsNotFullyObscured)
				yield return 0;
			megan.CutToFadeValue(0);

			Sound.PlaySequence(TheGaryverse.exitStepsSequence);
			// Records in the story state that this scene has been played.
			Bravelix.AdvanceStory(Bravelix.StoryProgress.DidFinalMeganScene);

			while (Script.Wait(1))
				yield return 0;

			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition)
				yield return 0;

			Dialog.SayAndContinue(thePlayer, "It's getting late...");
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			Dialog.SayAndContinue(thePlayer, "But damnit, I need to see the end of this game.\nI'm not sleeping tonight until I finish it.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			// Teardown: clears the contextual animation and the custom draw plane and sets
			// `isSitting` to false. `Script.CleanupScene` then releases what `Script.SetupScene`
			// set up at the start.
			thePlayer.StopContextualAnimation();
			thePlayer.ClearCustomDrawPlane();
			thePlayer.isSitting = false;
			Script.CleanupScene();

			yield break;
		}
	}
}
