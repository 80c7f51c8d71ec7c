/*
 * Runs the Netherwater map's story. Init registers named trigger events, two clickable exits and
 * the map's ambient sounds. The handlers and scenes are IEnumerable<int> coroutines that yield 0
 * to wait a frame while dialog, fades, timers or screen transitions finish. StartScript matches
 * the cast's visibility and placement to Winkali.progress when the map starts, and it may launch a
 * follow-up scene; the scenes move the story on through Winkali.AdvanceStory. The progress ranges
 * checked in the approach triggers match those in StartScript, so a scene fires only while its
 * characters are shown, and a scene that starts a fight or loads a map calls Script.CleanupScene
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Clunky;

namespace TheGame
{
	/// <summary>
	/// Static class with no instance state. Its only fields are the three chariot constants, and
	/// the scenes coordinate through Winkali.progress, Bravelix.progress and the things on the map.
	/// </summary>
	public static class TheNetherwater
	{
		/// <summary>
		/// Lowest speed at which the chariot in SintravosAndKingScene moves toward its stop, in
		/// distance per unit of Game.FrameDeltaTime. It governs the last stretch, once gap /
		/// CHARIOT_SPEED_TIME drops below it, which happens when the chariot is under 1.5 units
		/// away.
		/// </summary>
		private const float CHARIOT_SPEED = 3f;
		/// <summary>
		/// Time scale for the chariot's approach while it is far off. There the speed is gap / 0.5,
		/// so each frame closes 2 × FrameDeltaTime of the remaining gap: at 4 units away with a
		/// delta of 0.0167 the speed is 8 and the chariot moves about 0.133.
		/// </summary>
		private const float CHARIOT_SPEED_TIME = 0.5f;
		/// <summary>
		/// Gap below which the chariot counts as arrived and the movement loop stops. It also keeps
		/// the division by the gap in that loop away from zero.
		/// </summary>
		private const float CHARIOT_ARRIVE_EPSILON = 0.01f;

		/// <summary>
		/// Registers this map's handlers under fixed names. NetherStart runs StartScript, the
		/// per-map setup. The three Approach triggers each start a scene only when progress is in
		/// that scene's range, and the two clickables are the waterfall exit and the market exit.
		/// </summary>
		public static void Init()
		{
			Map.eventDictionary.AddEvent (new TriggerEvent ("NetherStart", Script.GetTriggerHandler(StartScript)));
			Map.eventDictionary.AddEvent (new TriggerEvent ("ApproachSintra1", Script.GetTriggerHandler(ApproachSintravosTriggerScript)));
			Map.eventDictionary.AddEvent (new TriggerEvent ("ApproachKing", Script.GetTriggerHandler(ApproachKingTriggerScript)));
			Map.eventDictionary.AddEvent (new TriggerEvent ("ApproachGlugs", Script.GetTriggerHandler(ApproachGlugsTriggerScript)));
			// The second argument names the event, and StartScript looks up "NethwaterToMarket" in
			// Map.eventDictionary to switch the market exit on or off, so the two strings have to
			// stay the same.
			ClickableThing.Define("Return to the waterfall", "NethwaterToForest", new Script.TriggerScript(ToForestTriggerScript));
			ClickableThing.Define("Exit Netherwater", "NethwaterToMarket", new Script.TriggerScript(ToMarketTriggerScript));

			AmbientPlayer.allSounds.Add (new AmbientSound("netherwater", "ambientNether1", 0.66f, true));
			AmbientPlayer.allSounds.Add (new AmbientSound("netherwater", "drownedC1", 1f, false, AmbientPlayer.majorNotes));
			AmbientPlayer.allSounds.Add (new AmbientSound("netherwater", "driftingC2", 0.66f, false, AmbientPlayer.majorNotes));
		}

		/// <summary>
		/// Handles the waterfall exit. The outcome depends only on Winkali.progress, checked in
		/// this order: below MetSintravos nothing happens, at MetSintravos Winkali refuses to
		/// leave, and from GotSpear up to just below SintravosBlockedReturn the exit hands off to
		/// FinalSintravosFight. Every other value gets the yes/no question.
		/// </summary>
		public static IEnumerable<int> ToForestTriggerScript(TriggerRegion trigger, object playerObject)
		{
			Player player = Player.ThePlayer;
			// Enables the trigger's event again before any branch runs.
			trigger.triggerEvent.isEnabled = true;

			// Every branch below pairs this call with Script.CleanupScene and player.EndInteract,
			// so the scene and the player's interaction are closed however the exit resolves.
			Script.SetupScene ();
			// This compares the integer values, which relies on StoryProgress values rising as the
			// story goes on. Before MetSintravos the exit does nothing.
			if ((int)Winkali.progress < (int)Winkali.StoryProgress.MetSintravos) {
				Script.CleanupScene ();
				player.EndInteract ();
			} else if (Winkali.progress == Winkali.StoryProgress.MetSintravos) {
				Dialog.SayAndContinue (player, "I cannot leave without Agridge.");
				while (Dialog.IsWaitingForContinue) {
					yield return 0;
				}
				Script.CleanupScene ();
				player.EndInteract ();
			} else if (Winkali.progress >= Winkali.StoryProgress.GotSpear &&
				Winkali.progress < Winkali.StoryProgress.SintravosBlockedReturn) {
				// The cleanup and EndInteract come before FinalSintravosFight starts, because that
				// scene runs as its own script with its own SetupScene.
				Script.CleanupScene ();
				player.EndInteract ();
				Script.StartScript (FinalSintravosFight ());
			} else {
				// Always ask.
				Dialog.Say (player, "We may return to the waterfall through here.");
				// -1 means no choice has been made yet. The OfferChoices callback writes 0 or 1
				// into it, and the loop below polls it each frame.
				int choiceIndex = -1;
				Dialog.OfferChoices (new string[] {
					"Yes, we will go back.",
					"No, we will stay."
				}, delegate(int i) {
					choiceIndex = i;
				});
				// Nothing here times out, so the scene waits as long as the player takes to
				// choose.
				while (choiceIndex == -1) {
					yield return 0;
				}
				// After the choice, the script also waits for any pending continue before acting
				// on the answer.
				while (Dialog.IsWaitingForContinue) {
					yield return 0;
				}

				if (choiceIndex == 0) {
					// The map load waits until the screen is fully covered, so the switch happens
					// out of view.
					ScreenTransition.DoStandardScriptTransition ();
					while (ScreenTransition.IsNotFullyObscured) {
						yield return 0;
					}
					Script.CleanupScene ();
					player.EndInteract ();

					// Sets where Winkali will appear in the forest before LoadMap runs. If the
					// template lookup returns null, the spawn point is left as it was.
					WinkaliTemplate wink = (WinkaliTemplate)Map.spawnFactory.GetTemplate ("Winkali");
					if (wink != null) {
						wink.pendingSpawnPoint = new RefPointName ("forest", null, "FromNetherwaterPoint");
					}
					// LoadMap comes after CleanupScene and EndInteract, so the interaction is
					// already closed when the map changes.
					PlayGameState.Instance.LoadMap ("forest");

				} else {
					Script.CleanupScene ();
					player.EndInteract ();
				}
			}
		}

		/// <summary>
		/// Handles the market exit. Below MetSintravos it does nothing. Otherwise it offers a
		/// two-way choice whose wording depends on progress, and the first option fades the music
		/// out over 2, covers the screen, and loads "market2" with a comic panel set. StartScript
		/// keeps this event disabled until PassedSintravosTest.
		/// </summary>
		public static IEnumerable<int> ToMarketTriggerScript(TriggerRegion trigger, object playerObject)
		{
			Player player = Player.ThePlayer;
			trigger.triggerEvent.isEnabled = true;

			Script.SetupScene ();
			if ((int)Winkali.progress < (int)Winkali.StoryProgress.MetSintravos) {
				Script.CleanupScene ();
				player.EndInteract ();
			} else {
				// Shared by all three prompts below. Each callback writes the chosen index, and 0
				// always means leave.
				int choiceIndex = -1;

				// Which prompt appears depends on progress. Below GotDefeatJangLaQuest the exit is
				// unexplained. SintravosBlockedReturn gets its own hint line. Otherwise it returns
				// to the Jade Dragon.
				if ((int)Winkali.progress < (int)Winkali.StoryProgress.GotDefeatJangLaQuest) {
					Dialog.Say (player, "This appears to be an exit.");
					Dialog.OfferChoices (new string[] { "Onward.", "Not yet." }, delegate(int i) {
						choiceIndex = i;
					});
				} else if (Winkali.progress == Winkali.StoryProgress.SintravosBlockedReturn) {
					Dialog.Say (player, "Through here we can return to the Jade Dragon.\nIt seems we have no choice but to ask Bow-Jooin for help.");
					Dialog.OfferChoices (new string[] { "Onward.", "Not yet." }, delegate(int i) {
						choiceIndex = i;
					});
				} else {
					Dialog.Say (player, "Through here we can return to the Jade Dragon.");
					Dialog.OfferChoices (new string[] { "Let us return to the Jade Dragon.", "Not now." }, delegate(int i) {
						choiceIndex = i;
					});
				}
				while (choiceIndex == -1) {
					yield return 0;
				}
				while (Dialog.IsWaitingForContinue) {
					yield return 0;
				}

				if (choiceIndex == 0) {
					// The music fade starts together with the transition, so both run while the
					// screen darkens.
					Sound.FadeOutAndStopMusic (2f);
					ScreenTransition.DoStandardScriptTransition ();
					while (ScreenTransition.IsNotFullyObscured) {
						yield return 0;
					}
					Script.CleanupScene ();
					player.EndInteract ();
					// BravelixMenus.dragonIntroPanel is handed to ComicPlayer just before the
					// switch to "market2".
					ComicPlayer.Set (BravelixMenus.dragonIntroPanel);
					PlayGameState.Instance.LoadMap ("market2");
				} else {
					Script.CleanupScene ();
					player.EndInteract ();
				}
			}
		}

		/// <summary>
		/// Fires only at exactly GotElixir. SintravosIntro ends by advancing to MetSintravos, so
		/// walking through the region again afterwards does nothing.
		/// </summary>
		public static IEnumerable<int> ApproachSintravosTriggerScript(TriggerRegion trigger, object playerObject)
		{
			if (Winkali.progress == Winkali.StoryProgress.GotElixir) {
				Script.StartScript (SintravosIntro ());
			}
			yield break;
		}

		public static IEnumerable<int> ApproachGlugsTriggerScript(TriggerRegion trigger, object playerObject)
		{
			// Half-open range [ChoseToReturn, FinishedGlugFight2). It matches the glug visibility test in
			// StartScript, so the glugs are visible exactly when this scene can fire.
			if (Winkali.progress >= Winkali.StoryProgress.ChoseToReturn &&
				Winkali.progress < Winkali.StoryProgress.FinishedGlugFight2) {
				Script.StartScript (GlugScene2 ());
			}
			yield break;
		}

		public static IEnumerable<int> ApproachKingTriggerScript(TriggerRegion trigger, object playerObject)
		{
			// Range [RevealedKing, GotSpear). It matches where StartScript places Sintravos at
			// SintraWithKingPoint.
			if (Winkali.progress >= Winkali.StoryProgress.RevealedKing &&
				Winkali.progress < Winkali.StoryProgress.GotSpear) {
				// SintravosAndKingScene advances to GotSpear on both of its endings, which moves
				// progress out of this range, so the scene plays once.
				Script.StartScript (SintravosAndKingScene ());
			}
			yield break;
		}

		/// <summary>
		/// Per-map setup, run from the NetherStart event. It never waits: it sets visibility,
		/// placement and the market exit from Winkali.progress, may start one follow-up scene, and
		/// ends at once.
		/// </summary>
		public static IEnumerable<int> StartScript(TriggerRegion trigger, object playerObject)
		{
			// Agridge's bubble is shown only while progress is exactly MetSintravos, which is the
			// stretch between SintravosIntro capturing her and PostTavrosFightScene freeing her.
			Map.SetPlacementVisible (null, "agridgeBubbleModel", (Winkali.progress == Winkali.StoryProgress.MetSintravos));

			Dude sintraTemplate = AI.Get ("Sintravos");
			if (sintraTemplate != null) {
				// Sintravos always starts hidden, and the scenes fade him in. Below RevealedKing
				// he stays at his map placement, from RevealedKing up to GotSpear he waits beside
				// the King, and from GotSpear on he stands at BlockReturnPoint, where
				// FinalSintravosFight meets the party.
				sintraTemplate.CutToFadeValue (0f);
				if (Winkali.progress >= Winkali.StoryProgress.RevealedKing &&
					Winkali.progress < Winkali.StoryProgress.GotSpear) {
					sintraTemplate.TeleportToRefPoint (Map.GetRefPoint (null, "SintraWithKingPoint"));
				} else if (Winkali.progress >= Winkali.StoryProgress.GotSpear) {
					sintraTemplate.TeleportToRefPoint (Map.GetRefPoint (null, "BlockReturnPoint"));
				}
			}

			Dude template = AI.Get ("Tavros");
			if (template != null) {
				// Tavros is hidden once the test is passed. Before that he is left visible and
				// turned to face (1, 1).
				if (Winkali.progress >= Winkali.StoryProgress.PassedSintravosTest) {
					template.CutToFadeValue (0f);
				}
				else {
					template.FaceDirection = new Clunky.Vector2 (1f, 1f);
				}
			}

			Dude kingTemplate = AI.Get ("The King");
			if (kingTemplate != null) {
				// The King is always hidden at load, and SintravosAndKingScene fades him in.
				kingTemplate.CutToFadeValue (0f);
			}

			Dude glug1Template = AI.Get ("Glug 1");
			Dude glug2Template = AI.Get ("Glug 2");
			// Both glugs must be found, or neither is touched. They are visible only in
			// [ChoseToReturn, FinishedGlugFight2), the same range that ApproachGlugsTriggerScript
			// uses.
			if (glug1Template != null && glug2Template != null) {
				if (Winkali.progress >= Winkali.StoryProgress.ChoseToReturn &&
					Winkali.progress < Winkali.StoryProgress.FinishedGlugFight2) {
					glug1Template.CutToFadeValue (1f);
					glug2Template.CutToFadeValue (1f);
				} else {
					glug1Template.CutToFadeValue (0f);
					glug2Template.CutToFadeValue (0f);
				}
			}

			TriggerEvent toMarketTrigger = Map.eventDictionary.GetEvent ("NethwaterToMarket");
			if (toMarketTrigger != null) {
				// The market exit can be used from PassedSintravosTest on, the value that
				// PostTavrosFightScene sets.
				toMarketTrigger.isEnabled = (Winkali.progress >= Winkali.StoryProgress.PassedSintravosTest);
			}

			// Follow-up scenes are picked by exact progress value, so at most one starts. Each
			// advances progress at its end (to PassedSintravosTest, FinishedPostGlugFight2Scene or
			// FinishedPostDefeatSintravosScene), so a later load of the map does not replay it.
			if (Winkali.progress == Winkali.StoryProgress.FinishedTavrosFight) {
				Script.StartScript (PostTavrosFightScene ());
			} else if (Winkali.progress == Winkali.StoryProgress.FinishedGlugFight2) {
				Script.StartScript (PostGlugFight2Scene ());
			} else if (Winkali.progress == Winkali.StoryProgress.DefeatedSintravos) {
				Script.StartScript (PostSintravosFight ());
			}

			yield break;
		}

		/// <summary>
		/// Opening meeting with Sintravos, started by ApproachSintravosTriggerScript at GotElixir.
		/// Sintravos starts hidden by StartScript and is faded in after his first line. Agridge is
		/// later faded out and swapped for the bubble model, and the scene ends with Sintravos and
		/// Ipo faded out and progress at MetSintravos.
		/// </summary>
		public static IEnumerable<int> SintravosIntro()
		{
			Player wink = Player.ThePlayer;
			Dude agridge = AI.Get ("Agridge");
			Dude ipo = AI.Get ("Ipo");

			Dude sintravos = AI.Get ("Sintravos");
			Dude tavros = AI.Get ("Tavros");

			Script.SetupScene ();

			agridge.FadeIn(0.5f);
			ipo.FadeIn(0.5f);

			List<Thing> group = new List<Thing> ();
			group.Add(wink);
			group.Add(agridge);
			group.Add(ipo);
			group.Add(sintravos);
			Dialog.FrameScene (group, false);
			Sound.StopMusicImmediately ();
			Sound.Play (SintravosTemplate.magicSound);

			// A 0.66 pause lets the magic sound play before the first line. Script.Wait keeps
			// returning true until the time is up.
			while (Script.Wait (0.66f)) {
				yield return 0;
			}
			Dialog.SayAndContinue (sintravos, "Who would venture into this dream who is not even dreaming?");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			Sound.Play (SintravosTemplate.revealSound);
			sintravos.FadeIn (0.5f);
			while (!sintravos.IsFadingComplete) {
				yield return 0;
			}
			Dialog.SayAndContinue (ipo, "We seek Sintravos, Lord of Netherwater.\nOur Kingdom is at war.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			Dialog.SayAndContinue (sintravos, "War and peace and war again.\nYour story is dull, but not for long.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			Dialog.SayAndContinue (sintravos, "You shall be tested and judged by the Great Sintravos himself!");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			// Stays -1 until the player picks. It is reset to -1 and reused below for the slap
			// question.
			int chosenIndex = -1;
			Dialog.Say (sintravos, "I am great. And indeed, I shall test and judge you.\nYou might presume the Great Sintravos stands before you.");
			Dialog.OfferChoices (new string[] {
				"We will pass your test.",
				"Are you playing games with us?",
				"We are not here to play games."
			}, delegate(int i) {
				chosenIndex = i;
			});
			while (chosenIndex == -1) {
				yield return 0;
			}
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			// All three answers lead to the same path; only Sintravos's reply differs.
			switch (chosenIndex) {
			case 0:
				Dialog.SayAndContinue (sintravos, "Magnificent!");
				while (Dialog.IsWaitingForContinue) {
					yield return 0;
				}
				break;
			case 1:
				Dialog.SayAndContinue (sintravos, "Of course!");
				while (Dialog.IsWaitingForContinue) {
					yield return 0;
				}
				break;
			case 2:
				Dialog.SayAndContinue (sintravos, "Of course you are!");
				while (Dialog.IsWaitingForContinue) {
					yield return 0;
				}
				break;
			}

			Dialog.SayAndContinue (sintravos, "There is only one reason to do anything in this life.\nFor fun!");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			// This aside is shown only once Bravelix has reached Box3. The font is switched to
			// real-world style for the aside and back afterwards.
			if (Bravelix.progress >= Bravelix.StoryProgress.Box3)
			{
				PlayGameState.SetRealWorldDialogFont ();
				Dialog.SayByNameAndContinue ("Bravelix", 
					"Huh. Dave definitely said that earlier.\nMaybe he's been playing this game, too.",
					Color.Magenta);
				while (Dialog.IsWaitingForContinue) {
					yield return 0;
				}
				PlayGameState.SetFantasyDialogFont ();
			}
			Dialog.SayAndContinue (sintravos, "And what is this flower? She is still yet alive but speaks with the dead.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			Dialog.SayAndContinue (sintravos, "The dead speak to me as well.\nThey say your King has abandoned you.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			while (Script.Wait(0.5f)) {
				yield return 0;
			}
			Sound.Play (SintravosTemplate.magicSound);
			agridge.FadeOut (0.5f);
			while (!agridge.IsFadingComplete) {
				yield return 0;
			}
			// The bubble appears only after Agridge's fade-out has finished, so she seems to be
			// taken into it. StartScript keeps the bubble shown at MetSintravos on later loads.
			Map.SetPlacementVisible (null, "agridgeBubbleModel", true);
			while (Script.Wait(0.5f)) {
				yield return 0;
			}
			Dialog.SayAndContinue (wink, "Agridge! Release her!");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.SayAndContinue (sintravos, "First, your test...");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			// Frames Tavros on his own and waits for the camera to settle before the slap demand.
			Script.FrameScene (tavros, false);
			while (!Dialog.IsFrameSceneComplete()) {
				yield return 0;
			}

			Dialog.Say (sintravos, "To save her you must...\ngive this brute a slap.");
			chosenIndex = -1;
			Dialog.OfferChoices (new string[] {
				"If you insist.",
				"Why?",
				"I think you need a slap."
			}, delegate(int i) {
				chosenIndex = i;
			});
			while (chosenIndex == -1) {
				yield return 0;
			}
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			List<Thing> group2 = new List<Thing> ();
			group2.Add(wink);
			group2.Add(sintravos);
			Dialog.FrameScene (group2, false);
			while (!Dialog.IsFrameSceneComplete()) {
				yield return 0;
			}

			// Index 0, and any value outside 0 to 2, skips the reply; only 1 and 2 get a line.
			switch (chosenIndex) {
			case 0:
			default:
				break;
			case 1:
				Dialog.SayAndContinue (sintravos, "For no reason! Isn't this fun?");
				while (Dialog.IsWaitingForContinue) {
					yield return 0;
				}
				break;
			case 2:
				Dialog.SayAndContinue (sintravos, "Would you dare? Alas, in my realm mortals cannot touch me.");
				while (Dialog.IsWaitingForContinue) {
					yield return 0;
				}
				break;
			}

			sintravos.FadeOut (0.5f);
			while (!sintravos.IsFadingComplete) {
				yield return 0;
			}

			ipo.FadeOut (0.5f);
			while (!ipo.IsFadingComplete) {
				yield return 0;
			}

			Winkali.AdvanceStory (Winkali.StoryProgress.MetSintravos);

			Script.CleanupScene ();
		}

		/// <summary>
		/// Confirmation before the Tavros fight. Choosing "No..." only cleans up. Choosing to slap
		/// plays Tavros's line with the pounding sound and starts the next music half a second in,
		/// while that line is still up. It then covers the screen with the battle transition and
		/// starts tavrosFight with winkIpoPreGrabParty.
		/// </summary>
		public static IEnumerable<int> BeginTavrosFightScript()
		{
			Player wink = Player.ThePlayer;
			Dude tavros = AI.Get ("Tavros");

			Script.SetupScene ();

			Script.FrameScene (wink, tavros, false);
			Dialog.Say (wink, "Slap this creature?");
			int choiceIndex = -1;
			Dialog.OfferChoices (new string[] {
				"So I must.",
				"No..."
			}, delegate(int i) {
				choiceIndex = i;
			});
			while (choiceIndex == -1) {
				yield return 0;
			}
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			if (choiceIndex == 0) {
				Dialog.SayAndContinue (tavros, "!!!", WinkaliTemplate.poundingSound);
				while (Script.Wait (0.5f)) {
					yield return 0;
				}
				Sound.PlayNextMusic (true);
				while (Dialog.IsWaitingForContinue) {
					yield return 0;
				}

				ScreenTransition.DoBattleTransition ();
				while (ScreenTransition.IsNotFullyObscured) {
					yield return 0;
				}

				// The scene is closed before StartFight hands control to the fight.
				Script.CleanupScene ();
				FightGameState.StartFight (FightGameState.tavrosFight, FightGameState.winkIpoPreGrabParty);
			} else {
				Script.CleanupScene ();
			}
		}

		/// <summary>
		/// Run by StartScript at FinishedTavrosFight. Everyone is placed and their fades set
		/// instantly, the group is framed with true, and the script waits while ScreenTransition is
		/// still in transition before the first line. It ends by advancing to PassedSintravosTest.
		/// </summary>
		public static IEnumerable<int> PostTavrosFightScene()
		{
			Player wink = Player.ThePlayer;
			Dude agridge = AI.Get ("Agridge");
			Dude ipo = AI.Get ("Ipo");
			Dude sintravos = AI.Get ("Sintravos");

			Script.SetupScene ();

			// Agridge starts hidden at the bubble point with the bubble shown, matching the
			// captured state left by SintravosIntro. She is revealed when the bubble is hidden
			// below.
			agridge.CutToFadeValue (0f);
			ipo.CutToFadeValue (1f);
			sintravos.CutToFadeValue (1f);

			wink.TeleportToRefPoint (Map.GetRefPoint(null, "WinkPostTavros"));
			agridge.TeleportToRefPoint (Map.GetRefPoint(null, "AgridgeBubblePoint"));
			Map.SetPlacementVisible (null, "agridgeBubbleModel", true);

			List<Thing> group = new List<Thing> ();
			group.Add (wink);
			group.Add (sintravos);
			group.Add (ipo);
			Dialog.FrameScene (group, true);
			while (ScreenTransition.IsInTransition) {
				yield return 0;
			}
			Dialog.SayAndContinue (sintravos, "What a show!");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			while (Script.Wait(0.5f)) {
				yield return 0;
			}
			Sound.Play (SintravosTemplate.releaseBubbleSound);
			Map.SetPlacementVisible (null, "agridgeBubbleModel", false);
			agridge.FadeIn (0.5f);
			while (!agridge.IsFadingComplete) {
				yield return 0;
			}

			while (Script.Wait(0.5f)) {
				yield return 0;
			}

			Dialog.SayAndContinue (agridge, "(Gasp) Thank you, Winkali and Ipo!\nIs this how you amuse yourself, wretch?");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			Dialog.SayAndContinue (sintravos, "Be calm, Shaman. I shall reward your patience.\nYou travellers are worthy to pass. Anywhere you please.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			Dialog.SayAndContinue (ipo, "An army marched through Netherwater.\nFrom where did they enter?");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			Dialog.SayAndContinue (sintravos, "They came from a very distant land.\nBut Netherwater connects all places and shortens all distances.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			Dialog.SayAndContinue (sintravos, "The way forward is up ahead. Have fun!");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			Sound.Play (SintravosTemplate.vanishSound);
			sintravos.FadeOut (0.5f);
			while (!sintravos.IsFadingComplete) {
				yield return 0;
			}

			while (Script.Wait (0.5f)) {
				yield return 0;
			}

			agridge.FadeOut (0.5f);
			ipo.FadeOut (0.5f);
			while (!agridge.IsFadingComplete || !ipo.IsFadingComplete) {
				yield return 0;
			}

			// From this value on, StartScript hides Tavros and enables the market exit.
			Winkali.AdvanceStory (Winkali.StoryProgress.PassedSintravosTest);

			Script.CleanupScene ();
		}

		/// <summary>
		/// Glug ambush, started by ApproachGlugsTriggerScript. The glugs fade in, and Agridge and
		/// Ipo are first made invisible and moved beside the glugs before they fade in too. The
		/// fades are started but not awaited, so the four lines play while they run, and then
		/// glugFight2 starts with winkAgridgeIpoParty.
		/// </summary>
		public static IEnumerable<int> GlugScene2()
		{
			Script.SetupScene ();

			Player wink = Player.ThePlayer;
			Dude ipo = AI.Get ("Ipo");
			Dude agridge = AI.Get ("Agridge");
			Dude glug1Template = AI.Get ("Glug 1");
			Dude glug2Template = AI.Get ("Glug 2");

			glug1Template.FadeIn (0.5f);
			glug2Template.FadeIn (0.5f);

			agridge.CutToFadeValue (0f);
			agridge.TeleportToRefPoint (Map.GetRefPoint(null, "AgridgeNearGlugPoint"));
			agridge.FadeIn (0.5f);

			ipo.CutToFadeValue (0f);
			ipo.TeleportToRefPoint (Map.GetRefPoint (null, "IpoNearGlugPoint"));
			ipo.FadeIn (0.5f);

			List<Thing> group = new List<Thing> ();
			group.Add (wink);
			group.Add (glug1Template);
			group.Add (glug2Template);
			group.Add (ipo);
			group.Add (agridge);
			Dialog.FrameScene (group, false);

			Dialog.SayAndContinue (glug2Template, "Enough time has passed that these mudsacks must think we forgot about 'em.\nBut we Glugs never forget.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			Dialog.SayAndContinue (glug1Template, "We do? I forget quite a lot, actually.\nBut I know these landlubbers. They jumped us by the waterfall!");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			Dialog.SayAndContinue (ipo, "You attacked us!");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			Dialog.SayAndContinue (glug2Template, "Who can keep track. But that was out of our element.\nHere in the deep, we have some surprises to show you.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}
			ScreenTransition.DoBattleTransition ();
			while (ScreenTransition.IsNotFullyObscured) {
				yield return 0;
			}
			// The next music starts only once the screen is fully covered.
			Sound.PlayNextMusic (true);
			Script.CleanupScene ();

			// Progress is not changed here, so as long as it stays in the glug range, the approach
			// trigger can start this scene again.
			FightGameState.StartFight (FightGameState.glugFight2, FightGameState.winkAgridgeIpoParty);
		}

		/// <summary>
		/// Run by StartScript at FinishedGlugFight2. Everyone is put back at the glug spots at full
		/// opacity and framed with true. ScreenTransition.SignalGo is then called, and the script
		/// waits while the transition lasts before the glugs' line.
		/// </summary>
		public static IEnumerable<int> PostGlugFight2Scene()
		{
			Script.SetupScene ();

			Player wink = Player.ThePlayer;
			Dude ipo = AI.Get ("Ipo");
			Dude agridge = AI.Get ("Agridge");

			wink.TeleportToRefPoint (Map.GetRefPoint(null, "WinkNearGlugPoint"));
			agridge.TeleportToRefPoint (Map.GetRefPoint(null, "AgridgeNearGlugPoint"));
			ipo.TeleportToRefPoint (Map.GetRefPoint(null, "IpoNearGlugPoint"));

			Dude glug1Template = AI.Get ("Glug 1");
			Dude glug2Template = AI.Get ("Glug 2");
			// At this value the glugs are outside their visible range, so StartScript hid them,
			// and they are set back to full here.
			glug1Template.CutToFadeValue (1f);
			glug2Template.CutToFadeValue (1f);

			agridge.CutToFadeValue (1f);
			ipo.CutToFadeValue (1f);

			List<Thing> group = new List<Thing> ();
			group.Add (wink);
			group.Add (glug1Template);
			group.Add (glug2Template);
			group.Add (ipo);
			group.Add (agridge);
			Dialog.FrameScene (group, true);
			ScreenTransition.SignalGo ();
			while (ScreenTransition.IsInTransition) {
				yield return 0;
			}
			Dialog.SayAndContinue (glug1Template, "How embarassing...");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			glug1Template.FadeOut (0.5f);
			glug2Template.FadeOut (0.5f);
			while (!glug1Template.IsFadingComplete || !glug2Template.IsFadingComplete) {
				yield return 0;
			}

			while (Script.Wait(0.5f))
			{
				yield return 0;
			}

			ipo.FadeOut (0.5f);
			agridge.FadeOut (0.5f);
			while (!ipo.IsFadingComplete || !agridge.IsFadingComplete) {
				yield return 0;
			}

			// FinishedPostGlugFight2Scene stops this scene from running again on later loads.
			Winkali.AdvanceStory (Winkali.StoryProgress.FinishedPostGlugFight2Scene);

			Script.CleanupScene ();
		}

		/// <summary>
		/// Meeting with the King, started by ApproachKingTriggerScript in [RevealedKing, GotSpear).
		/// The chariot carrying the King and Sintravos glides to ChariotPoint1 while everyone fades
		/// in, and the long talk follows. A choice loop repeats until the player agrees to take the
		/// Spear. Progress then becomes GotSpear, and the scene either loads "house" or fades out
		/// the cast and returns Sintravos to BlockReturnPoint.
		/// </summary>
		public static IEnumerable<int> SintravosAndKingScene()
		{
			Player wink = Player.ThePlayer;
			Dude king = AI.Get ("The King");
			Dude agridge = AI.Get ("Agridge");
			Dude ipo = AI.Get ("Ipo");
			Dude sintravos = AI.Get ("Sintravos");

			// Find a chariot.
			Chariot chariot = (Chariot)World.EveryInanimateThing.FirstOrDefault (th => th.templateID == "Chariot");

			Script.SetupScene ();

			// Chariot fade in for king
			RefPoint chariotPoint = Map.GetRefPoint(null, "ChariotPoint1");
			// The chariot's stop is ChariotPoint1's 2D position with its map layer's z. The King's
			// seat is that point plus the offset of occupant slot 0, so the camera frames where he
			// will end up, not where the chariot starts.
			Vector3 chariotPosition = Vector3.FromXyAndZ (chariotPoint.position, chariotPoint.mapLayer.z);
			Vector3 kingPosition = chariotPosition + chariot.GetOccupantOffset(0);

			chariot.CutToFadeValue (0f);
			sintravos.CutToFadeValue (0f);
			king.CutToFadeValue (0f);
			// The chariot, Sintravos and the King are made invisible first, so the camera settles
			// on the King's final seat before anyone is seen.
			Dialog.FrameScene (new List<Thing> {king}, new List<Vector3> {kingPosition}, false);
			while (!Dialog.IsFrameSceneComplete()) {
				yield return 0;
			}

			agridge.CutToFadeValue (0f);
			agridge.TeleportToRefPoint(Map.GetRefPoint(null, "AgridgeNearKingPoint"));
			agridge.FadeIn (0.5f);

			ipo.CutToFadeValue (0f);
			ipo.TeleportToRefPoint (Map.GetRefPoint (null, "IpoNearKingPoint"));
			ipo.FadeIn (0.5f);

			wink.CutToFadeValue (0f);
			wink.TeleportToRefPoint (Map.GetRefPoint (null, "WinkNearKingPoint"));
			wink.FadeIn (0.5f);

			// All these fades start together and run during the chariot movement below.
			Sound.PlayNextMusic (false);
			chariot.FadeIn (0.5f);
			sintravos.FadeIn (0.5f);
			king.FadeIn (0.5f);

			Vector3 fromPos;
			Vector3 deltaPos;
			float deltaLen;
			float maxSpeed;
			float speed;
			// Each frame moves the chariot a fraction of the remaining gap. The speed is
			// max(CHARIOT_SPEED, gap / CHARIOT_SPEED_TIME), and the fraction is speed ×
			// FrameDeltaTime / gap, capped at 1 so the chariot never overshoots. With a gap of 1
			// and a delta of 0.0167, the speed is max(3, 2) = 3 and the chariot moves 0.05. Once
			// the gap is under about 0.05, the cap lands it exactly and the next pass exits.
			while (true) {
				// Move the chariot.
				fromPos = chariot.Position;
				deltaPos = chariotPosition - fromPos;
				deltaLen = deltaPos.Length ();
				if (deltaLen < CHARIOT_ARRIVE_EPSILON) {
					break;
				}
				maxSpeed = Math.Max (CHARIOT_SPEED, deltaLen / CHARIOT_SPEED_TIME);
				speed = Math.Min (maxSpeed * Game.FrameDeltaTime / deltaLen, 1f);

				fromPos += deltaPos * speed;
				chariot.Position = fromPos;
				// The occupants are placed again after every move, so the King (slot 0) and
				// Sintravos (slot 1) ride along. The loop also advances the chariot's fade by
				// calling UpdateFade itself.
				chariot.PlaceOccupant (0, king);
				chariot.PlaceOccupant (1, sintravos);
				chariot.UpdateFade ();

				yield return 0;
			}
			// Snaps the chariot to the exact stop, since the loop can end up to
			// CHARIOT_ARRIVE_EPSILON short. It then keeps calling UpdateFade until the chariot's
			// fade has finished.
			chariot.Position = chariotPosition;
			chariot.PlaceOccupant (0, king);
			chariot.PlaceOccupant (1, sintravos);
			while (!chariot.IsFadingComplete) {
				chariot.UpdateFade ();
				yield return 0;
			}

			Dialog.SayAndContinue (king, "Whoa! This chariot is swift indeed, my friend!\nWhat do you call it?");
			while (Dialog.IsWaitingForContinue) {
				// The riders are also placed again each frame during the King's first line.
				chariot.PlaceOccupant (0, king);
				chariot.PlaceOccupant (1, sintravos);
				yield return 0;
			}

			Dialog.SayAndContinue (sintravos, "The Throne of Peril.\nOnly the bravest--");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Sound.StopMusicImmediately ();

			Dialog.SayAndContinue (agridge, "My Lord! We have overcome great adversity to find you!");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.SayAndContinue (king, "...What? Oh, I... uhh.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.SayAndContinue (king, "...I am sorry. Your journey is futile.\nThis world is doomed. I cannot stop it.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.SayAndContinue (agridge, "But... you have the Spear! You have lived for ages!\nYet, you surrender to Onija? He is just a man!");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.SayAndContinue (king, "I have created many kingdoms, cities, civilizations.\nBut they always fall eventually. This is only a game. It resets, and I start anew.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.SayAndContinue (king, "I could defeat Onija, but others like him shall always come.\nAs they have again and again until I submit.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.SayAndContinue (king, "Mankind is a destructive force as relentless as the ocean.\nAnd my toy kingdom is like a sand castle before the rising tide.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.SayAndContinue (ipo, "But... the Beacon that calls for the end of our world...\nOnija shall light it! You could at least defend it!");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.SayAndContinue (king, "So I can continue? For how many eons?\nLet Onija summon the Judge. If it is my end... I accept it.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.SayAndContinue (agridge, "...But... Winkali! The spirits promise that Winkali can save us!");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.SayAndContinue (king, "Winkali, you are a true hero. I hoped to create a godlike prince in your image\nto reign over the earth with more savvy than I could.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.Say (king, "...But I was fooling myself. The end must come. Let it come.");

			// The loop ends only through case 3 followed by "Yes."; every other answer offers the
			// four choices again.
			bool wantsToGo = false;
			while (!wantsToGo) {
				int chosenIndex = -1;
				Dialog.OfferChoices (new string[] {
					"Please, return to the palace with us.",
					"What will you say when the Judge comes?",
					"You are a coward!",
					"You must give me the Spear."
				}, delegate(int i) {
					chosenIndex = i;
				});
				while (chosenIndex == -1) {
					yield return 0;
				}
				while (Dialog.IsWaitingForContinue) {
					yield return 0;
				}

				// While the scene is being skipped, the answer is forced to 3, the only branch
				// that can end the loop.
				if (Script.isSkipping) {
					chosenIndex = 3;
				}
				switch (chosenIndex) {
				case 0:
					// Cases 0 and 1, and the end of case 2, use Say without continue, so the
					// King's line stays shown while the next round's choices are offered.
					Dialog.Say (king, "My mind is made. You must accept this.");
					break;
				case 1:
					Dialog.Say (king, "I do not know. Perhaps I will hide.\nThe Judge exists only to destroy that which does not deserve to be.");
					break;
				case 2:
					Dialog.SayAndContinue (wink, "You leave with no explanation!?\nYou do not even commit to this fate, but leave it to Onija!?");
					while (Dialog.IsWaitingForContinue) {
						yield return 0;
					}
					Dialog.Say (king, "Yes. When I look at myself I see a dishonorable creature.\nAnd so I look elsewhere. I wander and play. I pretend I am a king.");
					break;
				case 3:
					Dialog.SayAndContinue (king, "You must understand, the Judge is coming to test whom ever holds the Spear.\nYou alone would be responsible for the fate of your world.");
					while (Dialog.IsWaitingForContinue) {
						yield return 0;
					}
					Dialog.Say (king, "Truly, I do not want this duty. Do you?");

					chosenIndex = -1;
					Dialog.OfferChoices (new string[] {
						"Yes.",
						"I do not know yet.",
						"No."
					}, delegate(int i) {
						chosenIndex = i;
					});
					while (chosenIndex == -1) {
						yield return 0;
					}
					while (Dialog.IsWaitingForContinue) {
						yield return 0;
					}
					if (chosenIndex == 0) {
						wantsToGo = true;
					}
					break;
				}
			}

			Dialog.SayAndContinue (king, "So be it. I have no will left. I wish only to stalk this dark place\nwith my old friend Sintravos.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			Dialog.SayAndContinue (king, "But heed the Spear's enscription:\nThis instrument of justice shall punish tyrants and empower the meek.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}


			// A null speaker is used for the item message, which is shown with the
			// gained-something sound sequence.
			Dialog.SayAndContinue (null, "You got the Legendary Spear!");
			Sound.PlaySequence (TheGaryverse.gainedSomethingSequence);
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			// GotSpear is set before either ending, so it holds whether the scene loads "house" or
			// stays here. On later loads, StartScript then places Sintravos at BlockReturnPoint.
			Winkali.AdvanceStory (Winkali.StoryProgress.GotSpear);

			// Below NinethNightOver the scene leaves for the "house" map. Otherwise the cast fades
			// out here and Sintravos is left at the block point.
			if (Bravelix.progress < Bravelix.StoryProgress.NinethNightOver)
			{
				ScreenTransition.DoStandardScriptTransition ();
				while (ScreenTransition.IsNotFullyObscured) {
					yield return 0;
				}
				Script.CleanupScene ();
				PlayGameState.Instance.LoadMap ("house");
			} else {
				// Only Sintravos's fade-out is awaited before the rest begin. In the second loop
				// the chariot's fade is driven by UpdateFade, as it was during arrival.
				king.FadeOut (0.5f);
				sintravos.FadeOut (0.5f);
				while (!sintravos.IsFadingComplete) {
					yield return 0;
				}
				chariot.FadeOut (0.5f);
				ipo.FadeOut (0.5f);
				agridge.FadeOut (0.5f);
				while (!chariot.IsFadingComplete || !ipo.IsFadingComplete || !agridge.IsFadingComplete) {
					chariot.UpdateFade ();
					yield return 0;
				}

				// Sintravos teleports back to block
				sintravos.TeleportToRefPoint (Map.GetRefPoint(null, "BlockReturnPoint"));

				Script.CleanupScene ();
			}
		}

		/// <summary>
		/// Confrontation at the return point. Sintravos, Agridge, Ipo and Winkali are moved to the
		/// return-point spots and faded in, with Winkali first set invisible. Below AbsorbedSpear,
		/// Sintravos only speaks and everyone but Winkali fades out. From AbsorbedSpear on,
		/// sintravosFight starts with superWinkParty.
		/// </summary>
		public static IEnumerable<int> FinalSintravosFight()
		{
			Player wink = Player.ThePlayer;
			Dude agridge = AI.Get ("Agridge");
			Dude ipo = AI.Get ("Ipo");
			Dude sintravos = AI.Get ("Sintravos");

			Script.SetupScene ();

			sintravos.TeleportToRefPoint (Map.GetRefPoint (null, "BlockReturnPoint"));
			agridge.TeleportToRefPoint (Map.GetRefPoint(null, "AgridgeNearReturnPoint"));
			ipo.TeleportToRefPoint (Map.GetRefPoint (null, "IpoNearReturnPoint"));
			wink.TeleportToRefPoint (Map.GetRefPoint (null, "WinkNearReturnPoint"));

			wink.CutToFadeValue (0f);
			wink.FadeIn (0.5f);
			agridge.FadeIn (0.5f);
			ipo.FadeIn (0.5f);
			// The reveal sound plays only when Sintravos is fully invisible; a fade of 0 plays it,
			// and a fade of 1 does not.
			if (sintravos.fade <= float.Epsilon) {
				Sound.Play (SintravosTemplate.revealSound);
			}
			sintravos.FadeIn (0.5f);
			Script.FrameScene (wink, sintravos, false);

			// Until AbsorbedSpear, Sintravos only blocks the way, and no fight starts. The long
			// speech plays once, then SintravosBlockedReturn selects the short version.
			if (Winkali.progress < Winkali.StoryProgress.AbsorbedSpear) {
				if (Winkali.progress < Winkali.StoryProgress.SintravosBlockedReturn) {
					Dialog.SayAndContinue (sintravos, "You want to face the Judge? And what will you say?\nWill you plead for this world to trudge on?");
					while (Dialog.IsWaitingForContinue) {
						yield return 0;
					}
					Dialog.SayAndContinue (sintravos, "You cannot imagine how long your King and I have been trapped here.\nMy boredom is as vast as this forsaken abyss.");
					while (Dialog.IsWaitingForContinue) {
						yield return 0;
					}
					Dialog.SayAndContinue (sintravos, "No. I will not let you pass.\nRun away, little people. Let the world end.");
					while (Dialog.IsWaitingForContinue) {
						yield return 0;
					}
					Dialog.SayAndContinue (agridge, "We cannot touch Sintravos. His power is well beyond ours.\nWe must find another way.");
					while (Dialog.IsWaitingForContinue) {
						yield return 0;
					}
					// After this, ToForestTriggerScript no longer comes here and offers the
					// waterfall choice instead, and ToMarketTriggerScript shows its extra hint
					// line.
					Winkali.AdvanceStory (Winkali.StoryProgress.SintravosBlockedReturn);
				} else {
					Dialog.SayAndContinue (sintravos, "This world must be destroyed, and I will not let you save it.\nGo away, tiny people.");
					while (Dialog.IsWaitingForContinue) {
						yield return 0;
					}
					Dialog.SayAndContinue (agridge, "We cannot touch Sintravos. His power is well beyond ours.\nWe must find another way.");
					while (Dialog.IsWaitingForContinue) {
						yield return 0;
					}
				}

				sintravos.FadeOut (0.5f);
				while (!sintravos.IsFadingComplete) {
					yield return 0;
				}
				agridge.FadeOut (0.5f);
				ipo.FadeOut (0.5f);
				while (!agridge.IsFadingComplete || !ipo.IsFadingComplete) {
					yield return 0;
				}

				Script.CleanupScene ();
			} else {
				Dialog.SayAndContinue (sintravos, "You-- You absorbed the Spear I see.\nWell... I suppose you think you can defeat me now.");
				while (Dialog.IsWaitingForContinue)
				{
					yield return 0;
				}

				// The battle music starts before the last lines, while Sintravos is still
				// speaking.
				Sound.PlayNextMusic(true);

				Dialog.SayAndContinue (sintravos, "Finally, some excitement!");
				while (Dialog.IsWaitingForContinue)
				{
					yield return 0;
				}

				Dialog.SayAndContinue (agridge, "Ipo. You and I must stand back. Only Winkali has the power of the Spear.\nOnly he can stand up to this demon.");
				while (Dialog.IsWaitingForContinue) {
					yield return 0;
				}

				ScreenTransition.DoBattleTransition ();
				while (ScreenTransition.IsNotFullyObscured) {
					yield return 0;
				}

				Script.CleanupScene ();

				FightGameState.StartFight (FightGameState.sintravosFight, FightGameState.superWinkParty);
			}
		}

		/// <summary>
		/// Run by StartScript at DefeatedSintravos. Sintravos is placed at the block point fully
		/// shown, Agridge and Ipo are hidden, and the frame is set up before SignalGo. After his
		/// last line he fades out, and progress moves to FinishedPostDefeatSintravosScene before
		/// the Bravelix check decides whether to load "house".
		/// </summary>
		public static IEnumerable<int> PostSintravosFight()
		{
			Player wink = Player.ThePlayer;
			Dude agridge = AI.Get ("Agridge");
			Dude ipo = AI.Get ("Ipo");
			Dude sintravos = AI.Get ("Sintravos");

			Script.SetupScene ();

			sintravos.TeleportToRefPoint (Map.GetRefPoint (null, "BlockReturnPoint"));
			wink.TeleportToRefPoint (Map.GetRefPoint (null, "WinkNearReturnPoint"));

			sintravos.CutToFadeValue (1f);

			agridge.CutToFadeValue (0f);
			ipo.CutToFadeValue (0f);

			Script.FrameScene (wink, sintravos, true);

			ScreenTransition.SignalGo ();
			while (ScreenTransition.IsInTransition) {
				yield return 0;
			}

			Dialog.SayAndContinue (sintravos, "This might be the end of me...\na welcome change.");
			while (Dialog.IsWaitingForContinue) {
				yield return 0;
			}

			sintravos.FadeOut (0.5f);
			while (!sintravos.IsFadingComplete) {
				yield return 0;
			}

			Winkali.AdvanceStory (Winkali.StoryProgress.FinishedPostDefeatSintravosScene);

			// Below TenthNightOver the scene leaves for "house". Otherwise it stays on this
			// map.
			if (Bravelix.progress < Bravelix.StoryProgress.TenthNightOver) {
				ScreenTransition.DoStandardScriptTransition ();
				while (ScreenTransition.IsNotFullyObscured) {
					yield return 0;
				}
				Script.CleanupScene ();
				PlayGameState.Instance.LoadMap ("house");
			} else {
				Script.CleanupScene ();
			}
		}

		#region HomeownerType Hermitis conversations

		/// <summary>
		/// The Hermitis talks share one shape. Script.Choose, SayWait and SayChoose are coroutines
		/// whose frames are passed on by the foreach loops, and Script.chooseIndex is read after a
		/// choice has finished. This talk loops its menu until "Goodbye." (index 3), then gives a
		/// Venus flytrap only if the garden lacks one.
		/// </summary>
		public static IEnumerable<int> HermitisNetherConvo1(Player wink, Dude herm)
		{
			Script.SetupScene (wink, herm);

			Dialog.Say (herm, "More travellers? What a bother.\nI do not mean to be rude, but you are all bothers.");
			bool done = false;
			while (!done) {
				foreach (int unused in Script.Choose(new string[] {
					"Other travellers?",
					"Where is Sintravos?",
					"The King's banquet...",
					"Goodbye."
				})) { yield return 0; };
				// Read after Choose has finished. An index outside 0 to 3 matches no case, and the
				// menu is shown again.
				int i = Script.chooseIndex;

				switch (i) {
				case 0:
					foreach (int unused in Script.SayWait(wink, "Others travelled by here?\nWhat did they look like?")) { yield return 0; };
					foreach (int unused in Script.SayWait(herm, "Angry brutes with a fuming red chief,\nlike a cooked crab.")) { yield return 0; };
					foreach (int unused in Script.SayChoose(herm, "They reminded me of the Kokoros,\nbut the Kokoros vanished long ago.", new string[] {
						"Tell me about the Kokoros.",
						"That is enough."
					})) { yield return 0; };
					if (Script.chooseIndex == 0) {
						foreach (int unused in Script.SayWait(herm, "Bad memories linger in Netherwater.\nI cannot forget the decline of the Kokoros.")) { yield return 0; };
						foreach (int unused in Script.SayWait(herm, "They sung the virtues of loyalty and family,\nbut the pressure of their doctrine crushed them.")) { yield return 0; };
						foreach (int unused in Script.SayWait(herm, "Family is overrated.")) { yield return 0; };
					}
					break;
				case 1:
					foreach (int unused in Script.SayWait(herm, "Lord Sintravos seems bouyant,\nbut that is a facade.")) { yield return 0; };
					foreach (int unused in Script.SayWait(herm, "He is the most sunken creature in existence,\nalways lurking about full of misery, playing cruel tricks.")) { yield return 0; };
					foreach (int unused in Script.SayWait(herm, "Perhaps you are Lord Sintravos playing a trick on me now.")) { yield return 0; };
					foreach (int unused in Script.SayWait(herm, "If so... good one, my lord.")) { yield return 0; };
					break;
				case 2:
					foreach (int unused in Script.SayWait(wink, "Were you not at the royal banquet earlier?")) { yield return 0; };
					foreach (int unused in Script.SayWait(herm, "I suppose we all look alike to you.")) { yield return 0; };
					foreach (int unused in Script.SayWait(herm, "That hurts my feelings, I must say.")) { yield return 0; };
					break;
				case 3:
					done = true;
					break;
				}
			}
			// The flower is given once: if it is already in the garden, the parting lines and the
			// sprout are skipped.
			if (!TheGarden.HasFlower (GardenFlower.Species.VenusFlytrap)) {
				foreach (int unused in Script.SayWait(herm, "Goodbye is my favorite word.\nSome spirits do not know when to let go.")) { yield return 0; };
				foreach (int unused in Script.SayWait(herm, "May the clingiest spirits follow you intead.")) { yield return 0; };
				ShowFlowerState.MagicSprout (GardenFlower.Species.VenusFlytrap, false);
				// One frame passes before IsOnStack is first checked, and then the script waits
				// while the flower state stays on the stack.
				yield return 0;
				while (ShowFlowerState.inst.IsOnStack) {
					yield return 0;
				}
			}
			Script.CleanupScene ();
		}

		/// <summary>
		/// Same loop shape as the first talk, with three options and index 2 ending it. It gives a
		/// sundew if the garden has none.
		/// </summary>
		public static IEnumerable<int> HermitisNetherConvo2(Player wink, Dude herm)
		{
			Script.SetupScene (wink, herm);

			foreach (int unused in Script.SayWait(herm, "Oh, good. Visitors.")) { yield return 0; };
			Dialog.Say (herm, "That was sarcasm. Lord Sintravos said I should\nbe more sarcastic. He said it suits me.");
			bool done = false;
			while (!done) {
				foreach (int unused in Script.Choose(new string[] {
					"Seen anything unusual?",
					"Tell us about Sintravos.",
					"Goodbye."
				})) { yield return 0; };
				switch (Script.chooseIndex) {
				case 0:
					foreach (int unused in Script.SayWait(herm, "A pair of Glugs were singing and slopping about.")) { yield return 0; };
					foreach (int unused in Script.SayWait(herm, "Glugs must always sing and drink.\nThey hate to be still.")) { yield return 0; };
					foreach (int unused in Script.SayWait(herm, "I can be still for days.\nStillness is my favorite activity.")) { yield return 0; };
					break;
				case 1:
					foreach (int unused in Script.SayWait(herm, "Sintravos is like a god down here, but also a prisoner.\nHe aches for another life.")) { yield return 0; };
					foreach (int unused in Script.SayWait(herm, "He has a slippery way.\nHe is pitiful but evades pity.")) { yield return 0; };
					foreach (int unused in Script.SayWait(herm, "If you pry, he will withdraw.\nHe must be coaxed out of his shell.")) { yield return 0; };
					break;
				case 2:
					done = true;
					break;
				}
			}
			if (!TheGarden.HasFlower (GardenFlower.Species.Sundew)) {
				foreach (int unused in Script.SayWait(herm, "Leave me in peace. And may the restless spirits of\nthis place follow you away from me.")) { yield return 0; };
				ShowFlowerState.MagicSprout (GardenFlower.Species.Sundew, false);
				yield return 0;
				while (ShowFlowerState.inst.IsOnStack) {
					yield return 0;
				}
			}
			Script.CleanupScene ();
		}

		/// <summary>
		/// Short exchange with a 0.5 pause before the choice. Only the first option adds lines, and
		/// no flower is given.
		/// </summary>
		public static IEnumerable<int> HermitisNetherConvo3(Player wink, Dude herm)
		{
			Script.SetupScene (wink, herm);

			foreach (int unused in Script.SayWait(herm, "You are here. Uh...")) { yield return 0; };

			while (Script.Wait(0.5f)) {
				yield return 0;
			}
			foreach (int unused in Script.SayChoose(herm, "Yippee.", new string[] {
				"The King was here the whole time?",
				"Bye."
			})) { yield return 0; };
			if (Script.chooseIndex == 0) {
				foreach (int unused in Script.SayWait(herm, "I was afraid that if I was too useful,\nyou would keep talking to me.")) { yield return 0; };
				foreach (int unused in Script.SayWait(herm, "But here you are anyway.\nI admire your persistence.")) { yield return 0; };
			}
			Script.CleanupScene ();
		}

		/// <summary>
		/// Two fixed lines and no choice.
		/// </summary>
		public static IEnumerable<int> HermitisNetherConvo4(Player wink, Dude herm)
		{
			Script.SetupScene (wink, herm);
			foreach (int unused in Script.SayWait(herm, "The fate of the world is in your hands?")) { yield return 0; };
			foreach (int unused in Script.SayWait(herm, "Oh, good.")) { yield return 0; };
			Script.CleanupScene ();
		}

		#endregion
	}
}
