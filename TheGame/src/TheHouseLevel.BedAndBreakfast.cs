/*
 * Runs the house level's scripted scenes: using the bed, and the breakfast scene where Isaac
 * arrives. Action starts a coroutine for the last triggered region, which checks Bravelix.progress
 * to offer a nap, refuse sleep, end the day, or start IsaacWaitScript. Each scene is an
 * IEnumerable<int> run by Script.StartScript; it yields 0 every frame while it waits on a screen
 * transition, a dialog continue, a choice callback, a fade or a timed wait. The public IsaacIntro
 * overload asks the player to sit down and, on agreement, starts the private overload as a new
 * script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Clunky;

namespace TheGame
{
	public static partial class TheHouseLevel
	{		
		/// <summary>
		/// Intro does nothing but call Action, so both entry points run the same bed script.
		/// </summary>
		public static void Intro()
		{
			Action();
		}
		public static void Action()
		{
			// TriggerRegion.TheLastTriggered is read when the script is created, so the coroutine
			// keeps the region that fired this action.
			Clunky.Script.StartScript(StartOfDay(TriggerRegion.TheLastTriggered));
		}

		static IEnumerable<int> StartOfDay(TriggerRegion trigger)
		{
			// The region's trigger event is re-enabled as the script's first step, before any
			// branch.
			trigger.triggerEvent.isEnabled = true;
			
			Player bravelix = Player.ThePlayer;
			
			// The nap check comes first and the HeardGong-or-later check second, so the bedtime
			// check is reached only when progress is neither NeedsNap nor at or past HeardGong.
			if (Bravelix.progress == Bravelix.StoryProgress.NeedsNap)
			{
				// -1 means no answer yet; the choice callback writes 0 or 1, and the loop below
				// polls every frame until that happens.
				int chosenIndex = -1;
				
				Script.SetupScene();
				Script.FrameScene(bravelix, false);
				Dialog.Say(bravelix, "Naptime?");
				Dialog.OfferUnspokenChoices(
					new string[] { "Yeah, I've gotta lay down.", "Not yet." },
					i => chosenIndex = i);
				
				while (chosenIndex == -1) yield return 0;
				Dialog.Clear();
				
				if (chosenIndex == 0)
				{
					ScreenTransition.DoStandardScriptTransition();
					// Cleanup and the map load wait until the transition fully covers the screen.
					while (ScreenTransition.IsNotFullyObscured)
						yield return 0;
					
					// Script.Wait stays true while its 0.5 second wait runs, so the covered screen
					// holds for half a second.
					while (Script.Wait(0.5f))
						yield return 0;
					
					Script.CleanupScene();
					bravelix.EndInteract();
					
					// The story moves to BegunNap before the yard map is loaded.
					Bravelix.AdvanceStory(Bravelix.StoryProgress.BegunNap);
					PlayGameState.Instance.LoadMap("yard");
				}
				else
				{
					Script.CleanupScene();
					bravelix.EndInteract();
				}
			}
			else
			if ((int)Bravelix.progress >= (int)Bravelix.StoryProgress.HeardGong)
			{
				Script.SetupScene();
				// Exactly HeardGong gives the noise line; a later stage gives the game line while
				// Winkali is before ReadyToSaveBravelix, and the mom line otherwise.
				if (Bravelix.progress == Bravelix.StoryProgress.HeardGong)
					Dialog.SayAndContinue(bravelix, "I need to find out what that noise is.");
				else
				if ((int)Winkali.progress < (int)Winkali.StoryProgress.ReadyToSaveBravelix)
					Dialog.SayAndContinue(bravelix, "I'm not going to sleep until I finish this game.\nIt's driving me nuts.");
				else
					Dialog.SayAndContinue(bravelix, "I need to find mom.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				
				Script.CleanupScene();
				bravelix.EndInteract();
			}
			else
			{
				bool wentToBedOnTime = false;
				// CanGoToSleep decides whether bed is allowed and reports through the out value
				// whether it is on time; that value is stored only on the path that ends the day.
				if (Bravelix.CanGoToSleep(out wentToBedOnTime))
				{
					int chosenIndex = -1;
					
					Script.SetupScene();
					Script.FrameScene(bravelix, false);
					Dialog.Say(bravelix, "Bedtime?");
					Dialog.OfferUnspokenChoices(
						new string[] { "Yeah, it's bedtime.", "Not yet." },
						i => chosenIndex = i);
					
					while (chosenIndex == -1) yield return 0;
					Dialog.Clear();
					
					// Between FinishedUnionTask and WentToSleepBeforeIsaacNightVisit sleeping leads into Isaac's night
					// visit instead of ending the day.
					if (chosenIndex == 0)
					{
						// day 3 intro
						if ((int)Bravelix.progress >= (int)Bravelix.StoryProgress.FinishedUnionTask &&
							(int)Bravelix.progress < (int)Bravelix.StoryProgress.WentToSleepBeforeIsaacNightVisit)
						{
							ScreenTransition.DoStandardScriptTransition();
							while (ScreenTransition.IsNotFullyObscured)
								yield return 0;
							
							while (Script.Wait(0.5f))
								yield return 0;
							
							Script.CleanupScene();
							bravelix.EndInteract();
							
							// From this stage on, the range check above fails, so a later bedtime
							// takes the day-ending branch instead.
							Bravelix.AdvanceStory(Bravelix.StoryProgress.WentToSleepBeforeIsaacNightVisit);
							// The night visit runs as its own script, and this coroutine finishes
							// straight after starting it.
							Script.StartScript(IsaacWaitScript());
						}
						else
						{
							// The on-time flag and the current day's dayComplete stage are both
							// set before the transition starts.
							Bravelix.wentToBedOnTime = wentToBedOnTime;
							Bravelix.AdvanceStory(Bravelix.GetCurrentDay().dayComplete);
							ScreenTransition.DoStandardScriptTransition();
							while (ScreenTransition.IsNotFullyObscured)
								yield return 0;
							
							// tick the day
							foreach (int temp in TickDaySubScript())
								yield return 0;
							
							// The screen is uncovered only after every TickDaySubScript step has
							// run, and only then are the scene cleaned up and the level restarted.
							ScreenTransition.SignalGo();
							
							Script.CleanupScene();
							bravelix.EndInteract();
							
							Map.RestartLevel();
						}
					}
					else
					{
						Script.CleanupScene();
						bravelix.EndInteract();
					}
				}
				else
				{
					Script.SetupScene();
					Dialog.SayAndContinue(bravelix, "It's too early to sleep.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
					
					Script.CleanupScene();
					bravelix.EndInteract();
				}
			}
		}

		/// <summary>
		/// Only choice 0 continues, into the full breakfast scene as a separate script; choice 1
		/// cleans up the scene without calling EndInteract on the player.
		/// </summary>
		public static IEnumerable<int> IsaacIntro(Player bravelix, Dude mom)
		{
			Script.SetupScene();
			Script.FrameScene(bravelix, mom, false);
			Dialog.Say(mom, "Sit down and have some breakfast already, sleepybones.");
			
			int choiceIndex = -1;
			
			Dialog.OfferUnspokenChoices(
				new string[] { "Okay", "I will in a minute" },
				i => choiceIndex = i);
			
			while (choiceIndex == -1) yield return 0;
			
			if (choiceIndex == 0)
			{
				Dialog.Clear();
				// The scene is not cleaned up here; the private overload calls SetupScene again
				// and ends the player's interaction itself.
				Script.StartScript(IsaacIntro());
			}
			else
			{
				Script.CleanupScene();
			}
		}

		static IEnumerable<int> IsaacIntro()
		{
			Player bravelix = Player.ThePlayer;
			Dude mom = AI.Get("Mom");
			Dude isaac = AI.Get("Isaac");
			Dude gabby = AI.Get("Gabby");
			
			bravelix.EndInteract();
			Script.SetupScene();
			
			ScreenTransition.DoStandardScriptTransition();
			while (ScreenTransition.IsNotFullyObscured)
				yield return 0;
			
			// The cereal is shown and Bravelix is placed in his seat while the screen is still
			// covered.
			Map.SetPlacementVisible("Floor1", "cerealModel", true);
			
			bravelix.TeleportToRefPoint(Map.GetRefPoint("Floor1", "TableSeat2"));
			// true skips the entrance move, since Bravelix was just teleported into the seat.
			Script.FrameScene(bravelix, mom, true); // no entrance
			
			Sound.Play(BravelixTemplate.cerealBowlSound, 1.0f, 0.0f, 0.0f);
			
			ScreenTransition.SignalGo();
			// IsInTransition is polled until the reveal finishes, so the first line does not
			// appear over the transition.
			while (ScreenTransition.IsInTransition)
				yield return 0;
			
			Dialog.SayAndContinue(mom, "So when are you and Megan getting married?");
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			Dialog.SayAndContinue(bravelix, "Jeez, Mom. Can't I just eat my breakfast?");
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			Sound.Play(BravelixTemplate.frontDoorSound, 1.0f, 0.0f, 0.0f);
			while (Script.Wait(0.5f))
				yield return 0;
			
			// Fade-in and reframing run together, and the script waits for both to complete before
			// Isaac speaks.
			isaac.FadeIn(0.5f);
			Sound.PlaySequence(TheGaryverse.enterStepsSequence);
			List<Thing> dudes = new List<Thing> {bravelix, mom, isaac};
			Dialog.FrameScene(dudes, false);
			while (isaac.IsFadingComplete == false)
				yield return 0;
			while (Dialog.IsFrameSceneComplete() == false)
				yield return 0;
			
			Dialog.SayAndContinue(isaac, "'Sup chumps! Forgot about me?");
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			Dialog.Say(mom, "How could we forget such a handsome grandson?");
			
			int chosenIndex = -1;
				
			Dialog.OfferChoices(
				new string[] {"Forgot? I've been waiting for you.", "Who are you?", "Hey, have some respect for your family."},
				i => chosenIndex = i);
			// The motivation requirement of 1 is attached to choice index 2, the respect reply,
			// right after the choices are offered.
			Bravelix.SetChoiceMotivationRequirement(2, 1);
			
			while (chosenIndex == -1) yield return 0;
			
			// After a choice is picked, the script waits for the spoken choice to be continued
			// before Isaac answers.
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			// Each of the three indices gets one reply; there is no default case.
			switch (chosenIndex)
			{
			case 0:
				Dialog.SayAndContinue(isaac, "Of course you're waiting for me, I'm awesome.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				
				break;
			
			case 1:
				Dialog.SayAndContinue(isaac, "I knew it. Video games melted his brain.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				
				break;
			
			case 2:
				Dialog.SayAndContinue(isaac, "Man, do I have to spend the whole day with this guy?");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				
				break;
			}
			
			gabby.FadeIn(0.5f);
			Sound.PlaySequence(TheGaryverse.enterStepsSequence);
			dudes = new List<Thing> {bravelix, mom, isaac, gabby};
			Dialog.FrameScene(dudes, false);
			while (gabby.IsFadingComplete == false)
				yield return 0;
			while (Dialog.IsFrameSceneComplete() == false)
				yield return 0;
			
			Dialog.SayAndContinue(gabby, "Hi, Mom. Thanks so much, bro. You're a lifesaver.\nI had nobody else to watch him today.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			Dialog.SayAndContinue(gabby, "Isaac. Isaac! I don't want to hear about any antics from you.\nFor the love of God, please behave for Uncle Bravelix and Grandma.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			Dialog.SayAndContinue(gabby, "Okay. I'm sorry, but I really gotta hurry out. See you later, sweety! Bye!");
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			// The frame is rebuilt without Gabby so the camera refocuses on the three who stay.
			gabby.FadeOut(0.5f);
			Sound.PlaySequence(TheGaryverse.exitStepsSequence);
			dudes = new List<Thing> {bravelix, mom, isaac};
			Dialog.FrameScene(dudes, false);
			while (gabby.IsFadingComplete == false)
				yield return 0;
			while (Dialog.IsFrameSceneComplete() == false)
				yield return 0;
			
			Sound.Play(BravelixTemplate.frontDoorSound, 1.0f, 0.0f, 0.0f);
			
			Dialog.SayAndContinue(mom, "I have a fun activity for you and Uncle Bravelix today.\nHow would you like to do some gardening?");
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			// The bloom lily enters the garden in the middle of the conversation, before the
			// player agrees to garden.
			TheGarden.GiveFlower(GardenFlower.Species.Lily, GardenFlower.Status.Bloom);
			
			Dialog.SayAndContinue(isaac, "That sounds really boring.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			Dialog.Say(mom, "Bravelix, I've been asking for you to plant our new flowers for a while now.\nYou know it's hard for me these days.");
			
			chosenIndex = -1;
				
			Dialog.OfferChoices(
				new string[] {"Okay.", "I really don't want to."},
				i => chosenIndex = i);
			
			while (chosenIndex == -1) yield return 0;
			
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			// Refusing repeats until the player picks "Okay". With motivation at 0 or below, Mom
			// only asks again and nothing is lost. Otherwise each refusal costs 1 motivation, and
			// the script waits once for her line and once for the motivation notice.
			while (chosenIndex == 1)
			{
				if (Bravelix.motivation <= 0)
				{
					Dialog.Say(mom, "Pleeeease?");
				}
				else
				{
					Dialog.SayAndContinue(mom, "Pleeeease?");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
					Bravelix.AddMotivation(-1, "from guilt.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
				}
				
				chosenIndex = -1;
					
				Dialog.OfferChoices(
					new string[] {"Okay.", "I really don't want to."},
					i => chosenIndex = i);
				// On repeats the refusal, index 1, requires Motivation.Strong, so low motivation
				// can block refusing further.
				Bravelix.SetChoiceMotivationRequirement(1, Motivation.Strong);
				
				while (chosenIndex == -1) yield return 0;
				
				while (Dialog.IsWaitingForContinue)
					yield return 0;
			}
			
			// Only agreeing reaches this point, so MetIsaac is set only after the player accepts,
			// just before the yard map loads.
			Bravelix.AdvanceStory(Bravelix.StoryProgress.MetIsaac);
			ScreenTransition.DoStandardScriptTransition();
			while (ScreenTransition.IsNotFullyObscured)
				yield return 0;
			
			Script.CleanupScene();
			PlayGameState.Instance.LoadMap("yard");
		}
	}
}
