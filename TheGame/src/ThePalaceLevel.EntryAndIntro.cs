/*
 * Sets up the palace level's characters and cutscenes from the current story progress.
 * PreSceneSetup shows or hides each named character with a fade value of 1 or 0, based on ranges
 * of Winkali.progress. It moves Ipo to the waterfall, then starts at most one follow-up scene,
 * picked by the exact progress value. AtCrystalScene does the same for Onija and the judge scene.
 * PreIntroTransitionScene plays the opening dialog, pausing by yielding 0 while transitions and
 * dialog are pending. All three are iterators, so nothing runs until they are enumerated.
 */
using System.Collections.Generic;
using Clunky;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Keys = Microsoft.Xna.Framework.Input.Keys;
using Buttons = Microsoft.Xna.Framework.Input.Buttons;
using Matrix = Microsoft.Xna.Framework.Matrix;

namespace TheGame
{
	public static partial class ThePalaceLevel
	{
		public static IEnumerable<int> PreSceneSetup(object playerObject)
		{
			// The waterfall entry works only once the magic tutorial is finished, at that step or
			// any later one.
			Map.SetEnableEvent("WaterfallEntry", Winkali.progress >= Winkali.StoryProgress.FinishedMagicTutorial);
			Player player = (Player) playerObject;

			// AI.Get can return null, so each character is changed only if it was found.
			Dude Agridge = AI.Get("Agridge");
			if (Agridge != null)
				Agridge.CutToFadeValue(Winkali.progress < Winkali.StoryProgress.MetAgridge ? 1 : 0);

			Dude Ipo = AI.Get("Ipo");
			if (Ipo != null)
			{
				Ipo.CutToFadeValue(Winkali.progress < Winkali.StoryProgress.FinishedMagicTutorial ? 1 : 0);
				if (Winkali.progress >= Winkali.StoryProgress.MetAgridge)
					Ipo.TeleportToRefPoint(Map.GetRefPoint(null, "WaterfallPoint1"));
			}

			Dude Glug1 = AI.Get("Glug 1");
			Dude Glug2 = AI.Get("Glug 2");
			// Both Glugs must be found; if either is missing, neither one's fade is set.
			if (Glug1 != null && Glug2 != null)
			{
				Glug1.CutToFadeValue(Winkali.progress < Winkali.StoryProgress.FinishedMagicTutorial ? 1 : 0);
				Glug2.CutToFadeValue(Winkali.progress < Winkali.StoryProgress.FinishedMagicTutorial ? 1 : 0);
			}

			Dude Onija = AI.Get("Onija");
			if (Onija != null)
				Onija.CutToFadeValue(Winkali.progress >= Winkali.StoryProgress.FinishedPrincessGuardFight1 && Winkali.progress < Winkali.StoryProgress.HeardPrincessSong ? 1 : 0);

			Dude Eena1 = AI.Get("Eena Mage 1");
			Dude Eena2 = AI.Get("Eena Mage 2");
			if (Eena1 != null && Eena2 != null)
			{
				// Both mages are shown from FinishedPrincessGuardFight1 up to, but not including,
				// GotPrincessKeyFromEena.
				float fade = Winkali.progress >= Winkali.StoryProgress.FinishedPrincessGuardFight1 && Winkali.progress < Winkali.StoryProgress.GotPrincessKeyFromEena
					? 1 : 0;
				Eena1.CutToFadeValue(fade);
				Eena2.CutToFadeValue(fade);
			}

			Dude princess = AI.Get("The Princess");
			if (princess != null)
			{
				// This check uses <=, unlike the mages' <, so at GotPrincessKeyFromEena the
				// princess is still shown while both mages are hidden.
				bool princessIsGrumpyAboutMagicTutorial = Winkali.progress >= Winkali.StoryProgress.FinishedPrincessGuardFight1 && Winkali.progress <= Winkali.StoryProgress.GotPrincessKeyFromEena;
				princess.CutToFadeValue(princessIsGrumpyAboutMagicTutorial ? 1 : 0);
			}
			// Each case matches one exact progress value. Any value not listed, as well as
			// FinishedPostMagicTutorial and MetIpo, starts no scene.
			switch (Winkali.progress)
			{
				case Winkali.StoryProgress.FinishedPostMagicTutorial:
					break;
				case Winkali.StoryProgress.MetIpo: break;
				case Winkali.StoryProgress.MetAgridge: Script.StartScript(PreMagicFight1Scene()); break;
				case Winkali.StoryProgress.FinishedMagicTutorial: Script.StartScript(EndMagicFight1Scene()); break;
				case Winkali.StoryProgress.FinishedGlugFight1: Script.StartScript(StepIntoWaterfallWithElixir()); break;
				case Winkali.StoryProgress.FoundPrincessInForest: Script.StartScript(FightPrincessGuardsAgain()); break;
				case Winkali.StoryProgress.FinishedPrincessGuardFight1: Script.StartScript(PostFightPrincessGuards()); break;
				case Winkali.StoryProgress.HeardPrincessSong: Script.StartScript(AgridgeConsultScene()); break;
			}
			yield break;
		}

		public static IEnumerable<int> AtCrystalScene()
		{
			Dude onija = AI.Get("Onija");
			if (onija != null)
				onija.CutToFadeValue(Winkali.progress >= Winkali.StoryProgress.DefeatedOnija && Winkali.progress < Winkali.StoryProgress.HeardPrincessSong ? 1 : 0);
			// At exactly DefeatedOnija, Onija is shown and the judge scene starts. Later steps
			// before HeardPrincessSong show her without starting it.
			if (Winkali.progress == Winkali.StoryProgress.DefeatedOnija)
				Script.StartScript(JudgeScene());
			yield break;
		}

		public static IEnumerable<int> PreIntroTransitionScene()
		{
			Player player = Player.ThePlayer;
			Dude princess = AI.Get("The Princess");
			Dude Ipo = AI.Get("Ipo");
			Dude theKing = AI.Get("The King");
			// SetupScene is paired with CleanupScene at the end of this method.
			Script.SetupScene();
			player.TeleportToRefPoint(Map.GetSpawnPoint(null, "Winkali"));
			List<Thing> scene = new List<Thing>();
			scene.Add(player);
			scene.Add(princess);
			Dialog.FrameScene(scene, true);
			// SignalGo starts revealing the screen, and the loop waits until that transition is
			// done.
			ScreenTransition.SignalGo(); while (ScreenTransition.IsInTransition) yield return 0;
			if (Script.Wait(0.5f)) yield return 0;
			Dialog.Say(princess, "Winkali, are you always so serious?\nTonight's feast is in your honor. Let us have some fun tonight.", null);
			// -1 means no choice yet; the callback replaces it with the chosen index, which ends
			// the wait below.
			int chosenIndex = -1;
			Dialog.OfferChoices(new string[] { "You are right. It is a good night.", "No, an evil looms on this night." }, delegate (int i) { chosenIndex = i; });
			while (chosenIndex == -1) yield return 0;

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(player, "Your father is on my mind. He seems uneasy.", null);
			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(princess, "I promise that you have earned my father's trust.\nTonight you join the Royal Guard. And soon we shall be married.", null);
			while (Dialog.IsWaitingForContinue) yield return 0;
			// The seats are changed only once the screen is fully covered, so the player never
			// sees anyone jump.
			ScreenTransition.DoStandardScriptTransition(); while (ScreenTransition.IsNotFullyObscured) yield return 0;
			princess.TeleportToRefPoint(Map.GetRefPoint(null, "PrincessSeat"));
			Ipo.TeleportToRefPoint(Map.GetRefPoint(null, "IpoSeat"));
			if (Script.Wait(0.5f)) yield return 0;
			// The story advances while the screen is still covered, before SignalGo reveals the
			// seated scene.
			Winkali.AdvanceStory(Winkali.StoryProgress.Introduced);
			ScreenTransition.SignalGo();
			Script.CleanupScene();
			CameraStack.CutToActiveCamera();
		}
	}
}
