/*
 * Scripted balcony cutscenes run as coroutines: each method is an iterator that yields 0 for every
 * step it must wait on a screen transition, a pending dialog continue or a fade, so the caller
 * keeps advancing it until it ends. Each scene calls Script.SetupScene, places characters at
 * "Balcony" ref points, frames the player with Bow-Jooin and signals the transition, and every
 * path out calls Script.CleanupScene. The two riddle scenes hand the answer entry to
 * SolveEgg_Coroutine, then read solvedEgg together with Bravelix's story progress to pick success
 * or failure. Success either starts the thieves fight or advances Winkali's story, while the intro
 * scene advances Winkali's story and loads the house map.
 */
using System.Collections.Generic;
using Clunky;

namespace TheGame
{
	public static partial class TheMarketLevel
	{
		/// <summary>
		/// teleportWink decides whether the player is moved to the Wink1 point, and the same flag
		/// is passed on to Dialog.FrameScene.
		/// </summary>
		public static IEnumerable<int> PleaseSolveWayneCrimeScene(bool teleportWink)
		{
			Player aki = Player.ThePlayer;
			Dude bowJoin = AI.Get("Bow-Jooin");
			Dude agridge = AI.Get("Agridge");
			Dude ipo = AI.Get("Ipo");
			Dude zay = AI.Get("Zay");
			Script.SetupScene();
			if (teleportWink)
			{
				aki.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Wink1"));
			}
			agridge.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Agridge1"));
			ipo.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Ipo1"));
			// Agridge and Ipo are set straight to fade value 1 rather than faded in, so they are
			// already in place when the transition reveals the scene.
			agridge.CutToFadeValue(1f);
			ipo.CutToFadeValue(1f);
			List<Thing> frameThings = new List<Thing>() { aki, bowJoin};
			
		
		
		
			Dialog.FrameScene(frameThings, teleportWink);
			ScreenTransition.SignalGo();

			// Each yield hands back control for one step; dialog only starts once the transition
			// has finished.
			while (ScreenTransition.IsInTransition)
			{
				yield return 0;
			}
			Dialog.SayAndContinue(bowJoin, "Show me the use of the Augur Egg,\nOnly then will I let you use it to find the King.");
			
			while(Dialog.IsWaitingForContinue)
				yield return 0;
			// Every value from the inner coroutine is passed straight through, so the caller
			// drives it to its end; solvedEgg is read only after this loop completes.
			foreach (int a in SolveEgg_Coroutine("WAYNE","Feed me the thief's true name,\nand I will reveal them.", "Bow-Jooin", "Curious, but what about the theif?", bowJoin.color))
				yield return a;

			// A correct answer alone is not enough: without Bravelix's progress at
			// HeardWandaAccuseWayne, the scene takes the failure branch and the player is sent
			// away.
			if (solvedEgg && Bravelix.progress >= Bravelix.StoryProgress.HeardWandaAccuseWayne)
			{
				// Bravelix speaks in the real-world font, and the fantasy font must be restored before
				// Bow-Jooin talks again.
				PlayGameState.SetRealWorldDialogFont();
				Dialog.SayByNameAndContinue("Bravelix", "Whaa--? Wanda said Wayne was stealing. Why is he...", Color.Magenta);
				while(Dialog.IsWaitingForContinue)
					yield return 0;
				PlayGameState.SetFantasyDialogFont();
				
				Dialog.SayAndContinue(bowJoin, "You did it! I suspected him of stealing cargo.\nBring Zay to me!", null);
				while(Dialog.IsWaitingForContinue)
					yield return 0;
				// Zay is moved and framed only once the screen is fully obscured, so the teleport
				// never shows on screen.
				ScreenTransition.DoStandardScriptTransition();
				while (ScreenTransition.IsNotFullyObscured)
				{
					yield return 0;
				}
				zay.TeleportToRefPoint(Map.GetRefPoint("Balcony", "ZayTrialPoint"));
				Script.FrameScene(aki, zay, true);
				ScreenTransition.SignalGo();
				while (ScreenTransition.IsInTransition)
				{
					yield return 0;
				}
				Dialog.SayAndContinue(zay, "This outsider accuses me? This is too much!\nI will have satisfaction for this insult! Stand with me, brothers! ");

				while(Dialog.IsWaitingForContinue)
					yield return 0;
				// Music, scene cleanup and the fight start all happen behind the fully obscured
				// battle transition.
				ScreenTransition.DoBattleTransition();
				while (ScreenTransition.IsNotFullyObscured)
				{
					yield return 0;
				}
				Sound.PlayNextMusic(true, 0f);
				Script.CleanupScene();
				FightGameState.StartFight(FightGameState.thievesFight, FightGameState.winkAgridgeIpoParty);
			}

			else
			{
				// No story progress changes here, so talking to Bow-Jooin again can replay the
				// riddle.
				Dialog.SayAndContinue(bowJoin,"Disappointing.\nSpeak to me when you are ready to solve the egg's riddle.");
				
				while(Dialog.IsWaitingForContinue)
					yield return 0;
				Script.CleanupScene();
			}

		}
		public static IEnumerable<int> IntroduceBonusCrimeScene()
		{
			Player aki = Player.ThePlayer;
			Dude bowJoin = AI.Get("Bow-Jooin");
			Dude agridge = AI.Get("Agridge");
			Dude ipo = AI.Get("Ipo");
			Script.SetupScene();
			aki.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Wink1"));
			agridge.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Agridge1"));
			ipo.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Ipo1"));
			agridge.CutToFadeValue(1f);
			ipo.CutToFadeValue(1f);
			List<Thing> frameThings = new List<Thing>() { aki, bowJoin};
			
			// Unlike the riddle scenes, the intro always moves the player to Wink1 and passes true
			// to FrameScene.
			Dialog.FrameScene(frameThings, true);
			ScreenTransition.SignalGo();

			while (ScreenTransition.IsInTransition)
			{
				yield return 0;
			}
			Dialog.SayAndContinue(bowJoin, "You have done well. But the thief was only a small concern.\nMy counselors warn me that an evil spirit has possessed an unknown crew member.");
			
			while(Dialog.IsWaitingForContinue)
				yield return 0;
			Dialog.SayAndContinue(bowJoin, "I beseech you! Use the Augur Egg to find the host of the evil spirit.");
			
			while(Dialog.IsWaitingForContinue)
				yield return 0;
			Dialog.SayByNameAndContinue("Augur Egg", "Feed me the host's true name,\nand I will reveal them.", Color.Green);

			while(Dialog.IsWaitingForContinue)
				yield return 0;
			Dialog.SayAndContinue(aki, "I do not know any host of evil spirits.");

			while(Dialog.IsWaitingForContinue)
				yield return 0;
			Dialog.SayAndContinue(bowJoin, "You give me nothing? So be it. Speak to me when you\nare ready to solve the egg's riddle.");

			while(Dialog.IsWaitingForContinue)
				yield return 0;
			// The quest is recorded before the closing transition and map load, so it is set by
			// the time the house map loads.
			Winkali.AdvanceStory(Winkali.StoryProgress.GotFindPossessedQuest);
			ScreenTransition.DoStandardScriptTransition();
			while (ScreenTransition.IsNotFullyObscured)
			{
				yield return 0;
			}
			Script.CleanupScene();
			// The map loads after cleanup while the screen is still obscured by the standard
			// transition.
			PlayGameState.Instance.LoadMap("house");
		}
		/// <summary>
		/// Repeatable version of the possession riddle. The correct answer also needs Bravelix to be at
		/// Polarization or later.
		/// </summary>
		public static IEnumerable<int> PleaseSolveBonusCrimeScene(bool teleportWink)
		{
			Player aki = Player.ThePlayer;
			Dude bowJoin = AI.Get("Bow-Jooin");
			Dude agridge = AI.Get("Agridge");
			Dude ipo = AI.Get("Ipo");
			Script.SetupScene();
			if (teleportWink)
			{
				aki.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Wink1"));
			}
			agridge.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Agridge1"));
			ipo.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Ipo1"));
			agridge.CutToFadeValue(1f);
			ipo.CutToFadeValue(1f);
			List<Thing> frameThings = new List<Thing>() { aki, bowJoin};
			
		
		
		
			Dialog.FrameScene(frameThings, teleportWink);
			ScreenTransition.SignalGo();

			while (ScreenTransition.IsInTransition)
			{
				yield return 0;
			}
			Dialog.SayAndContinue(bowJoin, "My counselors warn me that an evil spirit has possessed an unknown crew member.");
			
			while(Dialog.IsWaitingForContinue)
				yield return 0;
			Dialog.SayAndContinue(bowJoin, "I beseech you! Use the Augur Egg to find the host of the evil spirit.");
			
			while(Dialog.IsWaitingForContinue)
				yield return 0;
			
			foreach (int i in SolveEgg_Coroutine("DIANE", "Feed me the host's true name,\nand I will reveal them.", "Bow-Jooin", "Interesting. But I must know who among my crew is possessed.", bowJoin.color))
				yield return i;
			
			// For example, naming the right host while Bravelix is still before Polarization falls
			// to the else branch and gets the same refusal as a wrong answer.
			if (solvedEgg && Bravelix.progress >= Bravelix.StoryProgress.Polarization)
			{
				Dialog.SayAndContinue(bowJoin,"You did it again! What secrets has your King taught you?");
				while(Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.SayAndContinue(bowJoin,"But this means the demon inhabits poor Wy-Yueen?\nShe has done nothing to deserve this. Please, go to her.");
				while(Dialog.IsWaitingForContinue)
					yield return 0;
				Winkali.AdvanceStory(Winkali.StoryProgress.GotHelpWyYueenQuest);
				// Both fade out over 0.5 and the loop waits until both have finished, so cleanup
				// never runs mid-fade.
				ipo.FadeOut(0.5f);
				agridge.FadeOut(0.5f);
				while(!ipo.IsFadingComplete || !agridge.IsFadingComplete)
					yield return 0;
			}

			else
			{
				Dialog.SayAndContinue(bowJoin,"You have nothing for me? I see.\nSpeak to me when you are ready to solve the egg's riddle.");
				
				while(Dialog.IsWaitingForContinue)
					yield return 0;
			}
			// Both branches reach this single cleanup call.
			Script.CleanupScene();

		}
	}
}
