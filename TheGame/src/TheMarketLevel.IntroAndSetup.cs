/*
 * Sets up and runs the story scripts for the market level, all driven by the shared
 * Winkali.progress value. Each method is an iterator that Script.StartScript runs; every yield
 * return 0 hands control back and resumes later, so each wait loop polls a flag until it clears.
 * MarketIntroScene plays the first meeting with Bow-Jooin, with branching dialog choices, and ends
 * by advancing progress to GotDefeatJangLaQuest. TalkToBowJooin picks which follow-up conversation
 * to start from progress. Initiate adds confetti particle clouds, places, shows or hides
 * characters and props to match progress, then starts the scene script tied to the current
 * progress value, if there is one.
 */
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame
{
	public static partial class TheMarketLevel
	{
		/// <summary>
		/// Plays as one script: every Say or transition is followed by a loop that yields until the
		/// dialog is dismissed or the transition ends, so the lines and camera moves happen
		/// strictly in order.
		/// </summary>
		public static IEnumerable<int> MarketIntroScene()
		{
			Player player = Player.ThePlayer;
			Dude jangla = AI.Get("Jang-La");
			Dude bowjooin = AI.Get("Bow-Jooin");
			Dude agridge = AI.Get("Agridge");
			Dude ipo = AI.Get("Ipo");

			// transition into Bow-Jooin's balcony.
			Script.SetupScene();
			// Agridge and Ipo are made fully visible before the scene is framed, so they are
			// already shown once the screen is revealed.
			agridge.CutToFadeValue(1.0f);
			ipo.CutToFadeValue(1.0f);
			Script.FrameScene(player, jangla, true);
			// SignalGo starts the reveal, and the loop below holds the script until it ends, so
			// the first line is not spoken during the transition.
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition)
				yield return 0;

			while (Script.Wait(0.5f))
				yield return 0;
			Dialog.SayAndContinue(jangla, "Welcome to the Jade Dragon Traveling Market.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(jangla, "Our cherished Captain Bow-Jooin has forseen the arrival of three travellers from a distant land.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(jangla, "She will see you immediately.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// one scene is done, start the second scene (transiting to Bow-Jooin's room).
			ScreenTransition.DoStandardScriptTransition();
			// The script waits until the screen is fully covered before it teleports the party, so
			// the jump to the balcony points happens out of sight.
			while (ScreenTransition.IsNotFullyObscured)
				yield return 0;

			player.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Wink1"));
			agridge.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Agridge1"));
			ipo.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Ipo1"));

			List<Thing> cast = new List<Thing>();
			cast.Add(player);
			cast.Add(bowjooin);
			Dialog.FrameScene(cast, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition)
				yield return 0;

			// Say, unlike SayAndContinue, is not followed by a wait, so this line stays up while
			// the choices below are offered.
			Dialog.Say(bowjooin, "Strangers. You have come to do us harm, I fear.\nBut from where? Speak.");

			// -1 means no choice has been made yet; the delegate passed to OfferChoices writes the
			// picked index into this local.
			int chosenIndex = -1;
			while (true)
			{
				List<string> choices;
				choices = new List<string>();
				choices.Add("We have traveled from a distant kingdom.");
				choices.Add("We mean no harm.");
				choices.Add("You must be very vulnerable to fear every stranger.");
				// The introduction option is only offered until it has been picked once. For
				// example, picking index 3 makes Bow-Jooin answer "..." and the loop runs again;
				// chosenIndex is still 3, so the rebuilt list has only three entries and the next
				// pick is 0 to 2.
				if (chosenIndex != 3)
					choices.Add("I am Winkali. This is Ipo and Agridge.");
				// This reset is needed before each offer; otherwise a value left over from an
				// earlier round would end the wait loop at once.
				chosenIndex = -1;
				Dialog.OfferChoices(choices.ToArray(), delegate(int i) { chosenIndex = i; });
				while (chosenIndex == -1)
					yield return 0;
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				if (chosenIndex == 3)
				{
					Dialog.SayAndContinue(bowjooin, "...");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
					continue;
				}
				// The loop is left only when the pick is 0, 1 or 2, so index 3 never reaches the
				// switch below.
				break;
			}

			switch (chosenIndex)
			{
				case 0:
					Dialog.SayAndContinue(bowjooin, "I know it. You have come far. Why?\nAre you spies? Thieves? Saboteurs? Speak!");
					break;
				case 1:
					Dialog.SayAndContinue(bowjooin, "You mean no harm yet I suspect you have brought it with you. Why?\nAre you spies? Thieves? Saboteurs? Speak!");
					break;
				case 2:
					Dialog.SayAndContinue(bowjooin, "Indeed I fear you. Fear drives the most viscious fighter.\nAre you spies? Thieves? Saboteurs? Speak!");
					break;
			}
			// This one wait covers whichever reply the switch chose.
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.Say(player, "We seek our King...");
			chosenIndex = -1;
			// Whichever of these answers is picked, the script continues with the same replies
			// from Bow-Jooin.
			Dialog.OfferChoices(new string[] {
				"He may have passed through here on a journey.",
				"He has gone missing and our search has lead us here.",
				"He has gone missing and our kingdom is under seige!",
				}, delegate(int i) { chosenIndex = i; });
			while (chosenIndex == -1)
				yield return 0;
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(bowjooin, "...I may have answers.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(bowjooin, "Or I may not.\nI do not share information with outsiders.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(bowjooin, "Only a member of the Jade Dragon has the right to ask me a question.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.Say(bowjooin, "But perhaps you are worthy to become a member of our society. Will you apply?");
			chosenIndex = -1;
			Dialog.OfferChoices(new string[] {
				"I will.",
				"I will not.",
				"I will consider it.",
				}, delegate(int i) { chosenIndex = i; });
			while (chosenIndex == -1)
				yield return 0;
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			switch (chosenIndex)
			{
				case 1:
				case 2:
					Dialog.SayAndContinue(agridge, "Winkali, fate has brought us here. We must see it through.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
					Dialog.SayAndContinue(player, "So be it. We will apply to join the Jade Dragon.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
					break;
			}

			Dialog.SayAndContinue(bowjooin, "Interesting. Now listen well...");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			ScreenTransition.DoStandardScriptTransition();
			while (ScreenTransition.IsNotFullyObscured)
				yield return 0;

			// Here only Jang-La is framed while Bow-Jooin speaks about him, before the camera goes
			// back to Bow-Jooin below.
			Script.FrameScene(jangla, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition)
				yield return 0;

			Dialog.SayAndContinue(bowjooin, "You met Jang-La at the port entrance. He is the oldest of our crew.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(bowjooin, "He has served this Market for over two centuries.\nBut his service must end soon.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(bowjooin, "Our code demands that before a member of the Jade Dragon can be dismissed, they must be defeated in battle.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// one scene is done, start the second scene (transiting to Bow-Jooin's room).
			ScreenTransition.DoStandardScriptTransition();
			while (ScreenTransition.IsNotFullyObscured)
				yield return 0;

			Script.FrameScene(player, bowjooin, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition)
				yield return 0;

			Dialog.SayAndContinue(bowjooin, "Go to the port entrance and challenge Jang-La to a duel\nso that he may retire with honor.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// advance story.
			Winkali.AdvanceStory(Winkali.StoryProgress.GotDefeatJangLaQuest);

			// cleanup
			Script.CleanupScene();
		}

		/// <summary>
		/// Does nothing unless progress is at least GotDefeatJangLaQuest and below
		/// FinishedPostTorturedSintravosScene. Within that range the first matching branch starts
		/// its own script. A progress value that matches no branch starts nothing.
		/// </summary>
		public static IEnumerable<int> TalkToBowJooin()
		{
			Dude bowjooin = AI.Get("Bow-Jooin");
			Player player = Player.ThePlayer;

			if (Winkali.progress >= Winkali.StoryProgress.GotDefeatJangLaQuest &&
				Winkali.progress < Winkali.StoryProgress.FinishedPostTorturedSintravosScene)
			{
				// Covers every progress from GotDefeatJangLaQuest up to and including
				// GotJangLaRiddle. The last branch covers the values above
				// FinishedPostTraitorScene that are still under the outer upper bound.
				if (Winkali.progress <= Winkali.StoryProgress.GotJangLaRiddle)
					Script.StartScript(BowJooinPreJangLaConvo(player, bowjooin));
				else if (Winkali.progress == Winkali.StoryProgress.GotFindTheifQuest)
					Script.StartScript(RevealThiefScene(false));
				else if (Winkali.progress == Winkali.StoryProgress.GotFindPossessedQuest)
					Script.StartScript(RevealPosessedScene(false));
				else if (Winkali.progress == Winkali.StoryProgress.GotHelpWyYueenQuest)
					Script.StartScript(BowJooinGotoWyYueenConvo(player, bowjooin));
				else if (Winkali.progress == Winkali.StoryProgress.GotFindTraitorQuest)
					Script.StartScript(RevealTraitorScene(false));
				else if (Winkali.progress == Winkali.StoryProgress.GotDefeatTratorQuest)
					Script.StartScript(BowJooinGotoTraitorsConvo(player, bowjooin));
				else if (Winkali.progress > Winkali.StoryProgress.FinishedPostTraitorScene)
					Script.StartScript(BowJooinLeavingWithEggConvo(player, bowjooin));
			}
			// The method does its work only by starting another script, so it ends without
			// yielding a frame.
			yield break;
		}

		public static IEnumerable<int> Initiate()
        {
			// The four clouds use the same box, count and motion arguments and differ only in the
			// confetti animation they load.
			Particles.clouds.Add(new Particles.Cloud(AnimDepot.AcquireAnim(System.IO.Path.Combine("particles", "confettiAAnim")),
				new Box(new Vector3(0.0f, 0.0f, 8.0f), new Vector3(20.0f, 20.0f, 10.0f)), 5, new Vector3(1.5f, 0, -0.5f), 20.0f, 0.2f, 0.8f));
			Particles.clouds.Add(new Particles.Cloud(AnimDepot.AcquireAnim(System.IO.Path.Combine("particles", "confettiBAnim")),
				new Box(new Vector3(0.0f, 0.0f, 8.0f), new Vector3(20.0f, 20.0f, 10.0f)), 5, new Vector3(1.5f, 0, -0.5f), 20.0f, 0.2f, 0.8f));
			Particles.clouds.Add(new Particles.Cloud(AnimDepot.AcquireAnim(System.IO.Path.Combine("particles", "confettiCAnim")),
				new Box(new Vector3(0.0f, 0.0f, 8.0f), new Vector3(20.0f, 20.0f, 10.0f)), 5, new Vector3(1.5f, 0, -0.5f), 20.0f, 0.2f, 0.8f));
			Particles.clouds.Add(new Particles.Cloud(AnimDepot.AcquireAnim(System.IO.Path.Combine("particles", "confettiDAnim")),
				new Box(new Vector3(0.0f, 0.0f, 8.0f), new Vector3(20.0f, 20.0f, 10.0f)), 5, new Vector3(1.5f, 0, -0.5f), 20.0f, 0.2f, 0.8f));

			// At GotHelpWyYueenQuest and GotDefeatTratorQuest, Agridge and Ipo are neither shown
			// nor moved here.
			if (Winkali.progress != Winkali.StoryProgress.GotHelpWyYueenQuest &&
				Winkali.progress != Winkali.StoryProgress.GotDefeatTratorQuest)
			{
				// Within this range they are also moved to the same balcony points that
				// MarketIntroScene uses. Outside it they are only made visible where they stand.
				bool closeToTriggerDialogStart = Winkali.progress >= Winkali.StoryProgress.GotDefeatJangLaQuest &&
					Winkali.progress <= Winkali.StoryProgress.FinishedPostTraitorScene;

				Dude dude = AI.Get("Agridge");
				// Each character is handled only if AI.Get returned one. This check comes up again
				// for every later lookup.
				if (dude != null)
				{
					dude.CutToFadeValue(1.0f);
					if (closeToTriggerDialogStart)
						dude.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Agridge1"));
				}
				dude = AI.Get("Ipo");
				if (dude != null)
				{
					dude.CutToFadeValue(1.0f);
					if (closeToTriggerDialogStart)
						dude.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Ipo1"));
				}
			}

			// FinishedPostTorturedSintravosScene is also where TalkToBowJooin stops reacting, and
			// from there the throne model is hidden and its event turned off.
			if (Winkali.progress >= Winkali.StoryProgress.FinishedPostTorturedSintravosScene)
			{
				Map.SetPlacementVisible("Stern", "bowJooinThroneModel", false);
				Map.eventDictionary.GetEvent("BowJooinThrone").isEnabled = false;
			}

			// Zay is faded out from DefeatedZay onward, the same progress that starts
			// IntroduceBonusCrimeScene.
			if (Winkali.progress >= Winkali.StoryProgress.DefeatedZay)
			{
				Dude d = AI.Get("Zay");
				if (d != null)
					d.CutToFadeValue(0.0f);
			}

			// This uses > rather than >=. Wy-Yueen is still shown at DefeatedWyYueen, when
			// Ambush1Scene runs and fades her out.
			if (Winkali.progress > Winkali.StoryProgress.DefeatedWyYueen)
			{
				Dude d = AI.Get("Wy-Yueen");
				if (d != null)
					d.CutToFadeValue(0.0f);
			}

			// Only at this exact progress are the three moved to their Center points; each move
			// runs on its own if that character was found.
			if (Winkali.progress == Winkali.StoryProgress.GotDefeatTratorQuest)
			{
				Dude renja = AI.Get("Renja");
				Dude tooben = AI.Get("Tooben-tee");
				Dude shinshow = AI.Get("Shinshow");
				if (renja != null)
					renja.TeleportToRefPoint(Map.GetRefPoint("Center", "RenjaPoint1"));
				if (tooben != null)
					tooben.TeleportToRefPoint(Map.GetRefPoint("Center", "ToobenPoint1"));
				if (shinshow != null)
					shinshow.TeleportToRefPoint(Map.GetRefPoint("Center", "ShinshowPoint1"));
			}

			if (Winkali.progress >= Winkali.StoryProgress.FinishedPostTraitorScene)
			{
				Dude renja = AI.Get("Renja");
				Dude tooben = AI.Get("Tooben-tee");
				Dude shinshow = AI.Get("Shinshow");
				// Unlike the teleports above, the fade-out happens only when all three were found;
				// if any lookup gives null, none of them is faded.
				if (renja != null && tooben != null && shinshow != null)
				{
					renja.CutToFadeValue(0.0f);
					tooben.CutToFadeValue(0.0f);
					shinshow.CutToFadeValue(0.0f);
				}
			}

			// The cases listed first, and any progress value not listed, start no script. For
			// example, PassedSintravosTest starts MarketIntroScene, which sets progress to
			// GotDefeatJangLaQuest, and that value lands in the do-nothing group the next time
			// Initiate runs.
			switch (Winkali.progress)
			{
				case Winkali.StoryProgress.GotDefeatJangLaQuest:
				case Winkali.StoryProgress.GotJangLaRiddle:
				case Winkali.StoryProgress.GotHelpWyYueenQuest:
				case Winkali.StoryProgress.GotDefeatTratorQuest:
				case Winkali.StoryProgress.AbsorbedSpear:
					break;
				case Winkali.StoryProgress.PassedSintravosTest:
					Script.StartScript(MarketIntroScene());
					break;
				case Winkali.StoryProgress.DefeatedJangLa:
					Script.StartScript(JadeWelcomeHandler());
					break;
				case Winkali.StoryProgress.GotFindTheifQuest:
					// Initiate passes true here, while talking to Bow-Jooin passes false for the
					// same scene.
					Script.StartScript(PleaseSolveWayneCrimeScene(true));
					break;
				case Winkali.StoryProgress.DefeatedZay:
					Script.StartScript(IntroduceBonusCrimeScene());
					break;
				case Winkali.StoryProgress.GotFindPossessedQuest:
					Script.StartScript(PleaseSolveBonusCrimeScene(true));
					break;
				case Winkali.StoryProgress.DefeatedWyYueen:
					Script.StartScript(Ambush1Scene());
					break;
				case Winkali.StoryProgress.GotFindTraitorQuest:
					Script.StartScript(Ambush2Scene(true));
					break;
				case Winkali.StoryProgress.DefeatedTraitors:
					// This case calls a setup method directly instead of starting a script.
					SetupPostTraitorScene();
					break;
				case Winkali.StoryProgress.FinishedPostTraitorScene:
					Script.StartScript(GetAugurEggScene());
					break;
				// Both progress values start the same return scene.
				case Winkali.StoryProgress.GotSpear:
				case Winkali.StoryProgress.SintravosBlockedReturn:
					Script.StartScript(ReturnToBowJooinWithSpearScene());
					break;
				case Winkali.StoryProgress.DefeatedBowJooin:
					Script.StartScript(OnTheSceneAfterDefeatingBowJooin());
					break;
				case Winkali.StoryProgress.FinishedPostDefeatBowJooinScene:
					Script.StartScript(ReturnToPalaceAgainScene(true));
					break;
			}
			yield break;
		}
	}
}
