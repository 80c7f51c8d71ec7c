/*
 * Three palace cutscenes run as coroutines: each returns IEnumerable<int> and yields 0 at every
 * wait step so the caller can resume it later. Each follows the same pattern. It calls
 * Script.SetupScene, places and fades in the actors, frames the camera and signals the screen
 * transition. It then steps through dialog, each line held until the player continues. Progress is
 * shared through Winkali.AdvanceStory, and Bravelix.progress is read to pick a branch. The scenes
 * end with Script.CleanupScene, a fight, a map load, or a handoff to the egg puzzle from
 * TheMarketLevel.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;

using Clunky;

namespace TheGame {
public static partial class ThePalaceLevel {

	/// <summary>
	/// Agridge's plea to the guiding spirit, followed by the egg puzzle; the closing lines after
	/// the puzzle run only when it was not both solved and backed by enough Bravelix progress.
	/// </summary>
	public static IEnumerable<int> Palace_DeadPrincessScene(){
		
		Player player = Player.ThePlayer;
		Dude ipo = AI.Get("Ipo");
		Dude agridge = AI.Get("Agridge");

		Script.SetupScene();
		// Both companions are set to fade value 1 before being moved, so they are visible from the
		// first frame once the transition ends.
		ipo.CutToFadeValue(1f);
		agridge.CutToFadeValue(1f);
		ipo.TeleportToRefPoint(Map.GetRefPoint(null, "IpoNearPrincess2"));
		agridge.TeleportToRefPoint(Map.GetRefPoint(null, "AgridgeNearPrincess2"));
		player.TeleportToRefPoint(Map.GetSpawnPoint(null, "The Princess"));
		Script.FrameScene(player, agridge, true);
		// Dialog must not start until the transition has finished, so the loop below polls
		// IsInTransition.
		ScreenTransition.SignalGo();
		
		while(ScreenTransition.IsInTransition)
			yield return 0;
		
		// Every SayAndContinue is paired with a loop on IsWaitingForContinue, so each line stays
		// up until the player continues.
		Dialog.SayAndContinue(player, "Agridge...");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		Dialog.SayAndContinue(agridge, "I am listening to the spirits.\nThey fret and weep. The end of our world draws near.");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		Dialog.SayAndContinue(agridge, "Onija shall ring the Beacon, calling upon the Judge to devour our world.\nOnly a hero weilding the Legendary Spear can appeal to the Judge.");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		Dialog.SayAndContinue(agridge, "We must find the King's Spear. So we must find the King.");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		Dialog.SayAndContinue(agridge, "The Augur Egg can lead us. But I do not know its secrets.\nI sense a spirit watching us now. He has been guiding you, Winkali.");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		Dialog.SayAndContinue(agridge, " He knows the way forward, somehow.\nOtherworldly spirit! Please, help us!");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		
		// Recorded before the egg puzzle starts, so this story step holds whether or not the
		// puzzle is solved.
		Winkali.AdvanceStory(Winkali.StoryProgress.HeardAgridgeCallToBravelix);
		
		// The nested puzzle coroutine is driven step by step here, with one yield per step, so it
		// runs inside this scene; the step values themselves are ignored.
		foreach(int step in TheMarketLevel.SolveEgg_Coroutine(
		"RYAN",
		"Feed me the King's true name,\nand I will reveal his whereabouts.",
		"Winkali",
		"Guiding spirit, please. Tell us the King's name.",
		player.color
		)) {
			yield return 0;
		}
		
		if(!(TheMarketLevel.solvedEgg && Bravelix.progress >= Bravelix.StoryProgress.PrincessDied_SpiritSuggests_01))
		{
			Dialog.SayAndContinue(player, "I do not know.");
			while(Dialog.IsWaitingForContinue)
				yield return 0;
			Dialog.SayAndContinue(agridge, "You must! The Augur Egg is the only way!");
			while(Dialog.IsWaitingForContinue)
				yield return 0;
			
			ipo.FadeOut(0.5f);
			agridge.FadeOut(0.5f);
			// Keeps waiting while either fade is unfinished, so cleanup happens only after both
			// companions are fully gone.
			while(!ipo.IsFadingComplete || !agridge.IsFadingComplete)
				yield return 0;
			GarysPockets.ForceShow(3f);
			
			Script.CleanupScene();
		}
	}
	
	
	/// <summary>
	/// Wink finds the princess with the mages, then either starts a battle or hands off to the
	/// doorbell and the house map, depending on Bravelix progress.
	/// </summary>
	public static IEnumerable<int> Palace_DeadPrincessWinkBattle(
		
	){
		Player player = Player.ThePlayer;
		Dude ipo = AI.Get("Ipo");
		Dude agridge = AI.Get("Agridge");
		Dude ajiMage1 = AI.Get("Aji Mage 1");
		Dude ajiMage2 = AI.Get("Aji Mage 2");
		Dude ajiMage3 = AI.Get("Aji Mage 3");
		Dude princess = AI.Get("The Princess");
		
		Script.SetupScene();
		player.TeleportToRefPoint(Map.GetRefPoint(null, "WinkPoint1"));
		ipo.CutToFadeValue(1f);
		agridge.CutToFadeValue(1f);
		ajiMage1.CutToFadeValue(1f);
		ajiMage2.CutToFadeValue(1f);
		ajiMage3.CutToFadeValue(1f);
		Dialog.FrameScene(new List<Thing> {player, ipo, agridge}); // agridge is in this frame to fix a camera shake.
		ScreenTransition.SignalGo();
		
		while(ScreenTransition.IsInTransition)
			yield return 0;
		
		Dialog.SayAndContinue(player, "Princess!");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		
		// Unlike the opening frame, this reframe is waited on through IsFrameSceneComplete,
		// because no transition covers the camera move.
		Dialog.FrameScene(new List<Thing> {princess, ajiMage1, ajiMage2, ajiMage3});
		while(!Dialog.IsFrameSceneComplete())
			yield return 0;
		
		Dialog.SayAndContinue(ajiMage1, "(Grunt)");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		
		// Recorded before the branch, so both outcomes carry this story step.
		Winkali.AdvanceStory(Winkali.StoryProgress.FoundDeadPrincess);
		
		// At or past PrincessDied_DullahanCalls_04 the fight begins; below it the scene falls
		// through to the doorbell path.
		if(Bravelix.progress >= Bravelix.StoryProgress.PrincessDied_DullahanCalls_04) {
			ScreenTransition.DoBattleTransition();
			// Cleanup and the fight start wait until the screen is fully obscured, so the switch
			// is hidden.
			while(ScreenTransition.IsNotFullyObscured)
				yield return 0;
			
			Clunky.Sound.PlayNextMusic(true, 0f);
			Script.CleanupScene();
			FightGameState.StartFight(FightGameState.megaScorcherFight1, FightGameState.superWinkAgridgeIpoParty);
			// Ends the coroutine so the doorbell path below never runs after a fight has started.
			yield break;
		}
		
		Clunky.Sound.FadeOutAndStopMusic(2f);
		Dialog.SayAndContinue(null, "(Doorbell ringing)", BravelixTemplate.doorbellSound);
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		
		// As with the battle path, cleanup and the map load wait until the screen is fully
		// covered.
		ScreenTransition.DoStandardScriptTransition();
		while(ScreenTransition.IsNotFullyObscured)
			yield return 0;
		
		Script.CleanupScene();
		PlayGameState.Instance.LoadMap("house");
	}
	
	
	/// <summary>
	/// Ipo and Agridge talk about the princess, Wink answers Ipo's doubt, and the pulse then makes
	/// both companions vanish and wipes their garden flowers.
	/// </summary>
	public static IEnumerable<int> Palace_IpoAndAgridgeVanish(
		
	){
		int chosenIndex;
		Player player = Player.ThePlayer;
		Dude ipo = AI.Get("Ipo");
		Dude agridge = AI.Get("Agridge");
		
		Script.SetupScene();
		player.TeleportToRefPoint(Map.GetRefPoint(null, "WinkNearPrincess"));
		ipo.TeleportToRefPoint(Map.GetRefPoint(null, "IpoNearPrincess"));
		agridge.TeleportToRefPoint(Map.GetRefPoint(null, "AgridgeNearPrincess"));
		ipo.CutToFadeValue(1f);
		agridge.CutToFadeValue(1f);
		Dialog.FrameScene(new List<Thing> {player, agridge, ipo});
		ScreenTransition.SignalGo();
		
		while(ScreenTransition.IsInTransition)
			yield return 0;
		
		Dialog.SayAndContinue(player, "The Princess... She--");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		Dialog.SayAndContinue(agridge, "She... is no more.");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		Dialog.SayAndContinue(ipo, "I was sworn to protect her.\nThe King made her as a \"more perfect\" version of myself.");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		Dialog.SayAndContinue(ipo, "But this was her true fate after all.\nAnd what of us? Can we really save the world?");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		Dialog.SayAndContinue(agridge, "Of course! You must have faith!");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		Dialog.SayAndContinue(ipo, "What if Bow-Jooin and Sintravos are right?\nWhat if the King is right?");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		
		Dialog.Say(ipo, "Maybe our world should end.\nMaybe we do not deserve to continue.");
		// -1 marks "no choice yet". The lambda captures this local, so the callback's write of 0,
		// 1 or 2 is seen by the loop below across yields.
		chosenIndex = -1;
		Dialog.OfferChoices(new string[] {
			"No! We deserve to exist!",
			"Our fate remains undecided.",
			"You could be right."
		}, i => chosenIndex = i);
		while(chosenIndex == -1)
			yield return 0;
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		
		// Cases follow the order of the choice strings; a value outside 0 to 2 skips straight to
		// the shared lines.
		switch(chosenIndex) {
			case 0:
				Dialog.SayAndContinue(ipo, "I... I want to believe that. I...");
				while(Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.SayAndContinue(ipo, "I do believe it! You are right. We must not give up!");
				while(Dialog.IsWaitingForContinue)
					yield return 0;
				break;
			case 1:
				Dialog.SayAndContinue(ipo, "Yes... Who knows what the future holds?");
				while(Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.SayAndContinue(ipo, "So be it. We must keep fighting until the end is certain!");
				while(Dialog.IsWaitingForContinue)
					yield return 0;
				break;
			case 2:
				Dialog.SayAndContinue(ipo, "So that is it. Defeat seems inevitable.");
				while(Dialog.IsWaitingForContinue)
					yield return 0;
				Dialog.SayAndContinue(ipo, "So be it. But I shall never give up!\nWe must fight to the bitter end!");
				while(Dialog.IsWaitingForContinue)
					yield return 0;
				break;
		}
		
		Dialog.SayAndContinue(player, "We may no longer fight for the King or the Princess...\nBut we fight for ourselves! And each other!");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		Dialog.SayAndContinue(ipo, "You are right. Thank you, Wink--");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		
		Clunky.Sound.StopMusicImmediately();
		FullScreenEffects.StartPulse();
		// Player shattering is held off during this pulse and turned back on only after the
		// companions are gone.
		FullScreenEffects.enableShatterPlayerOnPulse = false;
		// Script.Wait returns true while the one-second wait is still running.
		while(Script.Wait(1f))
			yield return 0;
		
		Dialog.SayAndContinue(agridge, "Onija has rung the Beacon! We must hurry!");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		
		// Kept as locals so the flicker state carries across yields; the helpers update them
		// through ref each frame.
		int ipoFlicker = 0;
		int agridgeFlicker = 0;
		
		// Each companion is marked shattered just before their broken line, so Ipo flickers first
		// and Agridge joins later.
		ipo.isShattered = true;
		Dialog.SayAndContinue(ipo, "Winkali, I can't-- was never-- sorry for--");
		while(Dialog.IsWaitingForContinue) {
			UpdateIpoMeganFlicker(ipo, ref ipoFlicker);
			yield return 0;
		}
		
		agridge.isShattered = true;
		Dialog.SayAndContinue(agridge, "I don't-- spirit can-- the prophecy--");
		while(Dialog.IsWaitingForContinue) {
			// Ipo's flicker keeps updating while Agridge speaks, so both flicker together until
			// the fade ends.
			UpdateIpoMeganFlicker(ipo, ref ipoFlicker);
			UpdateAgridgeMomFlicker(agridge, ref agridgeFlicker);
			yield return 0;
		}
		
		Dialog.SayAndContinue(player, "Agridge! Ipo! What is happening!");
		while(Dialog.IsWaitingForContinue) {
			UpdateIpoMeganFlicker(ipo, ref ipoFlicker);
			UpdateAgridgeMomFlicker(agridge, ref agridgeFlicker);
			yield return 0;
		}
		
		ipo.FadeOut(0.5f);
		agridge.FadeOut(0.5f);
		while(!ipo.IsFadingComplete || !agridge.IsFadingComplete) {
			UpdateIpoMeganFlicker(ipo, ref ipoFlicker);
			UpdateAgridgeMomFlicker(agridge, ref agridgeFlicker);
			yield return 0;
		}
		
		Dialog.SayAndContinue(player, "Agridge! Ipo!");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		
		FullScreenEffects.StopPulse();
		while(Script.Wait(1f))
			yield return 0;
		
		Dialog.SayAndContinue(player, "They are gone.");
		while(Dialog.IsWaitingForContinue)
			yield return 0;
		
		// Restored only after StopPulse and the wait, so the pulse in this scene never shatters
		// the player.
		FullScreenEffects.enableShatterPlayerOnPulse = true;
		foreach(GardenFlower flower in TheGarden.allFlowers) {
			if(flower.status == GardenFlower.Status.Unaquired)
				continue;
			// Unacquired flowers were skipped above; of the rest, only those tied to Ipo or
			// Agridge change, and other party members' flowers are left as they were.
			if(flower.partyMember == "Ipo" || flower.partyMember == "Agridge") {
				// Flowers at Sprout stage or later die. Earlier ones revert to unacquired. Either way
				// health and water drop to 0.
				if(flower.status >= GardenFlower.Status.Sprout)
					flower.status = GardenFlower.Status.Dead;
				else
					flower.status = GardenFlower.Status.Unaquired;
				flower.health = 0;
				flower.water = 0;
			}
		}
		// Flags the flower and story changes as unsaved.
		Bravelix.stateModifiedSinceSave = true;
		
		// Recorded only after the flowers are reset, just before cleanup ends the scene.
		Winkali.AdvanceStory(Winkali.StoryProgress.IpoAndAgridgeDisappeared);
		Script.CleanupScene();
	}
	
	
}

}
