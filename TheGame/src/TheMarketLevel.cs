/*
 * Scripts the market level of the game. Init registers the names the market relies on: the NPC
 * spawn templates, the two trigger events, the throne clickable and the ambient sounds. Every
 * scene is a coroutine yielding ints, and most of them pick what happens from Winkali.progress. A
 * scene runs its dialog by starting a line and then yielding until Dialog.IsWaitingForContinue
 * clears, and it waits on ScreenTransition flags the same way. Scenes pass control to each other
 * with Script.StartScript or by iterating another scene inline, and many end by calling
 * Winkali.AdvanceStory, starting a fight or loading another map. Static flags carry the apology
 * state, the one-time Renja talk and whether the next redirect load fades.
 */
using System;
using System.Collections.Generic;


using Clunky;
using Color = Clunky.Color;





namespace TheGame
{
    public static partial class TheMarketLevel
	{

        #region data


        public static bool solvedEgg = false;

        /// <summary>
        /// Set true at the start of AvenMarketConvo1, before any of Aven's lines are shown.
        /// </summary>
        public static bool introducedToAven = false;
        /// <summary>
        /// Each of these two flags becomes true after the matching merchant's apology in
        /// ZayMerch1Convo1 or ZayMerch2Convo1. From then on that merchant goes back to the sales
        /// pitch.
        /// </summary>
        public static bool zayMerch1Apologized = false;
        public static bool zayMerch2Apologized = false;
        /// <summary>
        /// Gates the opening question in RenjaConvo1 so it plays once while this static value
        /// lives; the charm offer after it plays on every talk.
        /// </summary>
        private static bool hadRenjaConvo1;

        // Set false to load the next redirect without the fade out first; LoadMapIndirectly turns
        // it back on.
        static bool enableTransitions = true;


        #endregion


        /// <summary>
        /// A redirect is a ref point on the loaded map, found by its id; its tag names the map it
        /// leads to.
        /// </summary>
        static RefPoint GetRedirect(string redirectID)
        {
            // The first argument is null here, as in the other id-only lookups in this file;
            // elsewhere it carries a name such as "Center" or "Balcony". LoadMapIndirectly reads
            // .tag from the result, so the id must exist on the loaded map.
            return Map.GetRefPoint(null, redirectID);
        }

        /// <summary>
        /// Plays the standard script transition unless a caller cleared enableTransitions, then
        /// loads the map named by the redirect's tag. Example: RevealThiefScene clears the flag and
        /// loads the "thief" redirect, so that load happens straight after Bow-Jooin's line with no
        /// fade.
        /// </summary>
        static void LoadMapIndirectly(RefPoint redirect)
        {
            if (enableTransitions)
            {
                ScreenTransition.DoStandardScriptTransition();
            }
            // Reset before the load so a skipped fade applies to this one redirect only and never
            // carries over to the next.
            enableTransitions = true;
            PlayGameState.Instance.LoadMap(redirect.tag);
        }

        /// <summary>
        /// From the next frame on, the possessed player comes back into view at the given x, and
        /// the next scene starts once the fade in is done.
        /// </summary>
        public static IEnumerable<int> PossessPlayerScene(float x, Func<IEnumerable<int>> nextScene)
        {
            // This first step only yields, so the move and the fade in run on a later step.
            // ReturnToBowJooinWithSpearScene starts this scene and then cuts the player's fade to
            // zero, and FadeIn below then starts from that hidden state.
            yield return 0;
            Player wink = Player.ThePlayer;
            // Only X changes; the player keeps its current Y and its layer depth Z.
            wink.Position = new Vector3(x, wink.Position.Y, wink.Position.Z);
            wink.FadeIn(0.5f);
            while (!wink.IsFadingComplete) yield return 0;
            // nextScene is called only now, after the fade in, so the next scene's iterator is
            // built once the player is visible again.
            Script.StartScript(nextScene());
        }


        /// <summary>
        /// Everything the market map and its scenes look up by name is registered here: NPC
        /// templates, trigger events, the throne clickable and the ambient sounds. It has to run
        /// before those names are used.
        /// </summary>
        public static void Init()
		{
			Clunky.Map.spawnFactory.AddTemplate(new JangLaTemplate());
			Clunky.Map.spawnFactory.AddTemplate(new ZayTemplate());

			Clunky.Map.spawnFactory.AddTemplate(new WyYueenTemplate());
			// NinjaTemplate and GwayTemplate take the character name, so one template class serves
			// several characters; these names are the same strings the scenes below pass to
			// AI.Get, such as "Renja" and "Shinshow".
			Clunky.Map.spawnFactory.AddTemplate(new NinjaTemplate("Shinshow"));
			Clunky.Map.spawnFactory.AddTemplate(new NinjaTemplate("Tooben-tee"));
			Clunky.Map.spawnFactory.AddTemplate(new NinjaTemplate("Renja"));

			// Oogway and Higway use the merchant variant of the template; the other Gway names use
			// the plain one.
			Clunky.Map.spawnFactory.AddTemplate(new GwayTemplate("Gway"));
			Clunky.Map.spawnFactory.AddTemplate(new GwayMerchantTemplate("Oogway"));
			Clunky.Map.spawnFactory.AddTemplate(new GwayMerchantTemplate("Higway"));
			Clunky.Map.spawnFactory.AddTemplate(new GwayTemplate("Ow"));
			Clunky.Map.spawnFactory.AddTemplate(new GwayTemplate("Yooan"));
			Clunky.Map.spawnFactory.AddTemplate(new GwayTemplate("Beeah"));
			Clunky.Map.spawnFactory.AddTemplate(new GwayTemplate("Ban-Beeah"));
			Clunky.Map.spawnFactory.AddTemplate(new GwayTemplate("Dy"));

			// "MarketIntro" runs StartScript and "ApproachTraitors" runs
			// ApproachTraitorsTriggerScript; GetTriggerHandler wraps each (region, player)
			// coroutine so it can serve as the event's handler.
			Clunky.Map.eventDictionary.AddEvent(new TriggerEvent("MarketIntro", Script.GetTriggerHandler(StartScript)));
			Clunky.Map.eventDictionary.AddEvent(new TriggerEvent("ApproachTraitors", Script.GetTriggerHandler(ApproachTraitorsTriggerScript)));

			// Clickable things
			Clunky.ClickableThingDefinition bowJooinThrone = Clunky.ClickableThing.Define("Bow-Jooin", "BowJooinThrone", BowJooinThroneScript);
			// Normalized spawn point of the throne; MarketArrivalScene sets the same point again.
			bowJooinThrone.normalizedSpawnPoint = new Vector2(-1f, 0.5f);

			// Define ambient sounds
			Clunky.AmbientPlayer.allSounds.Add(new AmbientSound("market2", "wind1", 1/40f, true, new float[]{-1f}));
			// The two beats split the story between them. beat1 plays at stages below
			// ReachedPalaceWithConflictingConfessions, and beat2 plays from that stage on except
			// at GotSpear. So at GotSpear, which ReturnToPalaceAgainScene sets, neither beat plays
			// and only the unconditional wind entry is left.
			AmbientSound beat1 = new AmbientSound("market2", System.IO.Path.Combine("..", "Music", "ambient", "jadeBeat1"), 0.5f, true, null,
												  map => Winkali.progress < Winkali.StoryProgress.ReachedPalaceWithConflictingConfessions);
			beat1.duckDuringDialog = true;
			Clunky.AmbientPlayer.allSounds.Add(beat1);
			AmbientSound beat2 = new AmbientSound("market2", System.IO.Path.Combine("..", "Music", "ambient", "jadeBeat2"), 0.5f, true, null,
												  map => Winkali.progress >= Winkali.StoryProgress.ReachedPalaceWithConflictingConfessions
												         && Winkali.progress != Winkali.StoryProgress.GotSpear );
			beat2.duckDuringDialog = true;
			Clunky.AmbientPlayer.allSounds.Add(beat2);
		}

/// <summary>
/// Runs whenever the player enters the "ApproachTraitors" region, but it only has an effect while
/// progress is exactly GotDefeatTratorQuest; at any other stage it just re-arms itself and ends.
/// </summary>
public static IEnumerable<System.Int32> ApproachTraitorsTriggerScript(Clunky.TriggerRegion trigger,System.Object playerObject)
{
// Re-enabled first so the region keeps firing on later entries, including the entries where no
// scene starts.
trigger.triggerEvent.isEnabled = true;

if (Winkali.progress == Winkali.StoryProgress.GotDefeatTratorQuest)
{
Script.StartScript(ConfrontTraitorsScene());
}
yield break;
}

/// <summary>
/// Click handler for the throne defined in Init. It ends the player's current interaction before
/// handing off, so the scene starts with the player free.
/// </summary>
public static IEnumerable<System.Int32> BowJooinThroneScript(Clunky.TriggerRegion trigger,System.Object playerObject)
{
// Re-armed so the throne stays clickable after this click.
trigger.triggerEvent.isEnabled = true;

Player.ThePlayer.EndInteract();
Script.StartScript(BowJooinInteractScript());
yield break;
}

/// <summary>
/// Picks Bow-Jooin's scene by exact equality on progress and starts it as its own script; this
/// coroutine itself yields nothing. Some stages share a scene. For example,
/// ReachedPalaceWithConfession1, ReachedPalaceWithConfession2 and
/// ReachedPalaceWithConflictingConfessions all play ReturnToPalaceAgainScene, and DefeatedJangLa
/// and GotHelpWyYueenQuest both play BowJooinGotoWyYueenConvo.
/// </summary>
public static IEnumerable<System.Int32> BowJooinInteractScript()
{
Player wink = Player.ThePlayer;
Dude bowjooin = AI.Get("Bow-Jooin");
if (Winkali.progress == Winkali.StoryProgress.GotSpear)
{
Script.StartScript(ReturnToBowJooinWithSpearScene());
}
else if (Winkali.progress == Winkali.StoryProgress.AbsorbedSpear)
{
Script.StartScript(PostAbsorbSpearScene());
}
else if (Winkali.progress == Winkali.StoryProgress.DefeatedBowJooin)
{
Script.StartScript(PostBowJooinFightScene());
}
else if (Winkali.progress == Winkali.StoryProgress.ReachedPalaceWithConfession1)
{
Script.StartScript(ReturnToPalaceAgainScene());
}
else if (Winkali.progress == Winkali.StoryProgress.ReachedPalaceWithConfession2)
{
Script.StartScript(ReturnToPalaceAgainScene());
}
else if (Winkali.progress == Winkali.StoryProgress.ReachedPalaceWithConflictingConfessions)
{
Script.StartScript(ReturnToPalaceAgainScene());
}
else if (Winkali.progress == Winkali.StoryProgress.GotDefeatJangLaQuest)
{
Script.StartScript(BowJooinPreJangLaConvo(wink, bowjooin));
}
else if (Winkali.progress == Winkali.StoryProgress.GotFindTheifQuest)
{
Script.StartScript(PleaseSolveWayneCrimeScene(false));
}
else if (Winkali.progress == Winkali.StoryProgress.GotFindPossessedQuest)
{
Script.StartScript(PleaseSolveBonusCrimeScene(false));
}
else if (Winkali.progress == Winkali.StoryProgress.GotFindTraitorQuest)
{
Script.StartScript(Ambush2Scene(false));
}
else if (Winkali.progress == Winkali.StoryProgress.DefeatedJangLa)
{
Script.StartScript(BowJooinGotoWyYueenConvo(wink, bowjooin));
}
else if (Winkali.progress == Winkali.StoryProgress.GotHelpWyYueenQuest)
{
Script.StartScript(BowJooinGotoWyYueenConvo(wink, bowjooin));
}
else if (Winkali.progress == Winkali.StoryProgress.DefeatedWyYueen)
{
Script.StartScript(BowJooinGotoTraitorsConvo(wink, bowjooin));
}
else if (Winkali.progress == Winkali.StoryProgress.GotDefeatTratorQuest)
{
Script.StartScript(BowJooinGotoTraitorsConvo(wink, bowjooin));
}
else if (Winkali.progress == Winkali.StoryProgress.DefeatedTraitors)
{
Script.StartScript(ReturnToPalaceScene());
}
else if (Winkali.progress == Winkali.StoryProgress.GotAugerEgg)
{
Script.StartScript(BowJooinLeavingWithEggConvo(wink, bowjooin));
}
else
{
// Every stage not matched above lands here and gets the egg scene.
Script.StartScript(GetAugurEggScene());
}
yield break;
}

/// <summary>
/// Handler for the "MarketIntro" event that Init registers.
/// </summary>
public static IEnumerable<System.Int32> StartScript(Clunky.TriggerRegion trigger, object playerObject)
        {
			// Re-enabled so re-entering the market replays the right scene for the current
			// progress. As the map's start event it fires with no region, so it is enabled by id.
			Map.SetEnableEvent("MarketIntro", true);
			// A player who already holds the egg skips the intro and goes straight to the
			// palace-return scene. Every other entry runs the level setup, which starts the scene
			// for the current progress (the arrival plays MarketIntroScene).
			if (Winkali.progress == Winkali.StoryProgress.GotAugerEgg)
			{
				Script.StartScript(ReturnToPalaceScene());
			}
			else
			{
				Script.StartScript(Initiate());
			}
            yield break;
        }

		/// <summary>
		/// First meeting with Bow-Jooin on arrival. It sets the throne spawn point and her look
		/// interactions, then plays the greeting and advice lines. It finishes by putting the egg
		/// icon in the pocket and advancing to GotDefeatJangLaQuest, so the next throne click plays
		/// BowJooinPreJangLaConvo.
		/// </summary>
		public static IEnumerable<int> MarketArrivalScene()
        {
			Player wink = Player.ThePlayer;
            Dude bowJooin = AI.Get("Bow-Jooin");

			// The throne's spawn point is set again here; the throne takes its depth from the layer
			// of its trigger region.
			ClickableThingDefinition.factory["BowJooinThrone"].normalizedSpawnPoint = new Vector2(-1f, 0.5f);
			Script.SetupScene();

			// Define Bow-Jooin time
			InteractionDefinition lookInteration = bowJooin.interactions[InteractionType.Look];
			// Looking at her gives this description while the yarn value "hadDialog" is tied to
			// "0"; the conditional added below gives a different line for "1".
			lookInteration.dialog = "It is Bow-Jooin, the ship captain,\non a jade throne.";
			lookInteration.conditions.Add(YarnGuy.Condition.SetValue("hadDialog", "0"));
			InteractionDefinition conditional = bowJooin.interactions[InteractionType.Look].AddConditional(YarnGuy.Condition.SetValue("hadDialog", "1"));
			conditional.dialog = "I must speak to Bow-Jooin,\nthe ship captain.";

			yield return 500;

			Script.FrameScene(wink, bowJooin);

			bowJooin.FacePosition(wink.Position);
			Dialog.SayAndContinue(bowJooin, Strings.Get("bow_jooin_arrival_greeting"));
			while(Dialog.IsWaitingForContinue)yield return 0;
			bowJooin.FacePosition(wink.Position);
			// ContainsKey is checked first so a "needToGo" flag that was never set picks response1
			// instead of failing on the lookup.
			if(Global.flags.ContainsKey("needToGo")  && Global.flags["needToGo"]){
			Dialog.SayAndContinue(wink, Strings.Get("bow_jooin_arrival_response2"));
			}else{
			Dialog.SayAndContinue(wink, Strings.Get("bow_jooin_arrival_response1"));
			}
			while(Dialog.IsWaitingForContinue)yield return 0;
			// Turned to face +X for the advice lines, after facing the player for the greeting and
			// reply.
			bowJooin.FaceDirection = Vector2.UnitX;
			Dialog.SayAndContinue(bowJooin, Strings.Get("bow_jooin_arrival_advice1"));
			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(bowJooin, Strings.Get("bow_jooin_arrival_advice2"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			bowJooin.ReturnToDefaultFacing();

			// Done before CleanupScene and before progress advances, so the egg icon is already in
			// the pocket when the story moves to the Jang-La quest.
			GarysPockets.augurEggIcon.LoadToPocket();

			Script.CleanupScene();

			// Advanced last, after cleanup, so the new stage takes effect only once the whole
			// conversation has played.
			Winkali.AdvanceStory(Winkali.StoryProgress.GotDefeatJangLaQuest);
		}

		/// <summary>
		/// Snaps the captain to where she was walking and shows her challenge. It waits for the
		/// transition that SignalGo lets finish, then sets Jang-La's next spawn point and loads the
		/// map named by a redirect.
		/// </summary>
		public static IEnumerable<int> ChallengeJangLaScene()
		{
			Player wink = Player.ThePlayer;
			Dude bowjooin = AI.Get("Bow-Jooin");

			// Teleports the captain to her own destination, snapping her there at once instead
			// of letting her walk. She paths within one layer, so her layer stays right.
			Vector3 jangLaTeleportTarget = Vector3.FromXyAndZ(bowjooin.destination, bowjooin.Position.Z);
			bowjooin.Position = jangLaTeleportTarget;
			bowjooin.ClearDestination();
			// Cut straight to full visibility (1), with no fade, after the teleport.
			bowjooin.CutToFadeValue(1f);

			yield return 200;

			Script.FrameScene(wink, bowjooin);
			Dialog.SayAndContinue(bowjooin, Strings.Get("jang_la_challenge"));
			while(Dialog.IsWaitingForContinue)yield return 0;

			yield return 200;

			ScreenTransition.SignalGo();
			while(ScreenTransition.IsInTransition)yield return 0;

			Script.CleanupScene();

			((NonPlayerDudeTemplate)Map.spawnFactory.GetTemplate("Jang-La")).pendingSpawnPoint = new RefPointName(null, null, "JangLaEnterPoint");
			// Progress at or after ReachedPalaceWithConfession2, in enum order, uses the "normal"
			// redirect; any earlier stage uses "needGo". Both are ref points on the loaded map
			// whose tags name the next map.
			LoadMapIndirectly(GetRedirect(Winkali.progress >= Winkali.StoryProgress.ReachedPalaceWithConfession2 ? "normal" : "needGo"));
		}

		/// <summary>
		/// Runs the egg's name puzzle. The player is asked for a string, and the typed text is
		/// shown with failSpeaker's reply. A case-insensitive match gives the egg flash, the reveal
		/// and the move to CupLevel; any other answer flashes failSpeakerColor and runs the scene
		/// again.
		/// </summary>
		public static IEnumerable<int> SolveEggScene(string lookingForName, string eggRequest, string failSpeaker, string failAnswer, Color failSpeakerColor)
		{
			Player wink = Player.ThePlayer;
			Dude bowjooin = AI.Get("Bow-Jooin");

			// The camera looks at the egg before the scene frames the captain.
			Script.FrameScene(wink, Map.GetThing("GoldenEgg"));

			Script.SetupScene(wink, bowjooin);
			Dialog.SayAndContinue(wink, "This egg belongs to the King...");
			while(Dialog.IsWaitingForContinue)yield return 0;
			Dialog.SayAndContinue(wink, "This egg must go to the palace.");
			while(Dialog.IsWaitingForContinue)yield return 0;

			// The request is shown with three leading blank lines so it sits below the name prompt
			// in the message box.
			Dialog.Say(null, "\n\n\n(" + failSpeaker + ") " + eggRequest);
	        // lookingForName is passed to the prompt and is also the value the answer is compared
	        // with below.
	        Dialog.AskForString(lookingForName);
	        while (!Dialog.IsAnswered)
	        {
	            yield return 0;
	            // Once AnswerDuration goes past 4 the question is aborted; the loop keeps polling
	            // IsAnswered every frame until it reports an answer.
	            if (Dialog.AnswerDuration > 4f)
	            {
	                Dialog.AbortQuestion();
	            }
	        }

        	yield return 150;

	        // This line is shown before the answer is checked, so the failSpeaker's reply appears
	        // whatever was typed.
	        Dialog.SayAndContinue(null, "You entered: \"" + Dialog.Answer + "\"\n(" + failSpeaker + ") " + failAnswer);

	        while (Dialog.IsWaitingForContinue)
	        {
	            yield return 0;
	        }

	        // Both sides are lowercased, so case is ignored. For example "ryan" or "Ryan" matches
	        // "RYAN", but " RYAN" with a space does not.
	        if (Dialog.Answer.ToLower().Equals(lookingForName.ToLower()))
	        {
		        // The save flag is set before the flash, at the moment the match is found.
		        SaveFileHandler.SetEnabled(SaveFileSave.KING_NAME_DISCOVERED, true);
	            ScreenTransition.DoEggFlash(Map.GetThing("GoldenEgg"));
	        }
	        else
	        {
	            ScreenTransition.DoFlash(failSpeakerColor);
	        }

	        // Waits until the question is fully down before the 150 pause and the second check.
	        while (Dialog.questionIsUp)
	        {
	            yield return 0;
	        }

        	yield return 150;

	        // The same comparison as above is repeated here to choose between the reveal and the
	        // retry.
	        if (Dialog.Answer.ToLower().Equals(lookingForName.ToLower()))
	        {
		        yield return 400;

		        Dialog.SayAndContinue(null, "THE EGG SAYS:\n\n   KING CHANG NEVER ATTENDED\n   THE JADE DRAGON SOCIETY.\n\n   HE NEITHER ATTENDED NOR\n   FOUNDED THE JADE DRAGON.");
		        while (Dialog.IsWaitingForContinue) yield return 0;

		        foreach (int x in Script.SayWait(bowjooin, "You have cracked the egg. So be it.")) yield return 0;
		        foreach (int x in Script.SayWait(bowjooin, "The Augur Egg is yours.")) yield return 0;

		        Dialog.SayAndContinue(null, "YOU HAVE OBTAINED\nTHE AUGUR EGG.");
		        // Waits on IsShowingAnything, not just the continue prompt, so the box is fully
		        // clear before the pocket update and the sound.
		        while (Dialog.IsShowingAnything)
		        {
		            yield return 0;
		        }

		        GarysPockets.augurEggIcon.LoadToPocket();
	            Sound.PlaySequence(TheGaryverse.gainedSomethingSequence);
	            while (Dialog.IsWaitingForContinue) yield return 0;
	            // Shows the pocket for 3 so the new egg icon is seen.
	            GarysPockets.ForceShow(3f);

				SaveFileHandler.SetEnabled(SaveFileSave.GOT_AUGUR_EGG, true);

	            Dialog.SayAndContinue(wink, "Egg, where is our King? Please, tell us.");
	            while (Dialog.IsWaitingForContinue) yield return 0;
				{
			        // The null check means a missing "Goldy" template only skips the rename and
			        // spawn point; CupLevel still loads.
			        GoldyTemplate template = (GoldyTemplate) Map.spawnFactory.GetTemplate("Goldy");
			        if (template != null)
			        {
				        // Goldy takes the solved name as an override, and its pending spawn point
				        // is "ReturnToCupPoint" in CupLevel.
				        template.overrideName = lookingForName;
				        template.pendingSpawnPoint = new RefPointName("CupLevel", null, "ReturnToCupPoint", false);
			        }
			        // Any comic state is stopped, so the level load below returns to play instead
			        // of ending in the comic.
			        ComicGameState.Stop();
			        // From here the game moves to CupLevel.
			        PlayGameState.Instance.LoadMap("CupLevel");
		        }
			}
			else
			{
				// A wrong answer runs this same scene again inline, so the player is
				// asked again until the name matches; the caller waits until it does.
				foreach (int x in SolveEggScene(lookingForName, eggRequest, failSpeaker, failAnswer, failSpeakerColor)) yield return 0;
			}
        }

        /// <summary>
        /// After the Jang-La fight, Bow-Jooin's lines play and she is moved to "JangLaSpot", and
        /// the player is moved there after "Well DONE". Then RevealThiefScene(true) starts, which
        /// teleports the player again to "BowJooinSpot".
        /// </summary>
        public static IEnumerable<System.Int32> PostJangLaFightScene()
        {
			Script.SetupScene();
			Dude bowjooin = AI.Get("Bow-Jooin");

			Dialog.SayAndContinue(bowjooin, "You have defeated Jang-La. He is gone.");
			while (Dialog.IsWaitingForContinue) yield return 0;

			foreach (int x in Script.SayWait(bowjooin, "You did defeat Jang-La, the Executioner!\nThe pirate menace that has plagued our waters has finally been vanquished!")) yield return 0;

			foreach (int x in Script.SayWait(bowjooin, "Any remaining pirates have fled from our glory!\nThere are no more battles to fight!")) yield return 0;

            // Cleanup comes before the teleports and the last line, so "Well DONE" plays outside
            // the framed scene.
            Script.CleanupScene();

			bowjooin.TeleportToRefPoint(Map.GetRefPoint(null, "JangLaSpot"));

			Dialog.SayAndContinue(bowjooin, "Ha, ha, ha! Well DONE!");
			while (Dialog.IsWaitingForContinue) yield return 0;

			Player.ThePlayer.TeleportToRefPoint(Map.GetRefPoint(null, "JangLaSpot"));

			Script.StartScript(RevealThiefScene(true));
        }

        /// <summary>
        /// Bow-Jooin accuses the player and then calls Renja out. It ends by loading the "thief"
        /// redirect with the fade skipped.
        /// </summary>
        public static IEnumerable<System.Int32> RevealThiefScene(bool teleportWink)
        {
			Player wink = Player.ThePlayer;
            Dude bowjooin = AI.Get("Bow-Jooin");

			if (teleportWink)
			{
				// When teleportWink is true the player is placed at "BowJooinSpot" first; the loop
				// below then waits for it to reach "WinkSpot".
				wink.TeleportToRefPoint(Map.GetRefPoint(null, "BowJooinSpot"));
			}

			// Waits at most 100 frames for the player to come within 0.1 of "WinkSpot", comparing
			// squared lengths against 0.01. For example, an offset of 0.05 gives 0.0025 and breaks
			// at once, while an offset of 0.5 gives 0.25 and keeps waiting. After 100 frames the
			// scene goes on wherever the player is.
			for (int i = 0; i < 100; i += 1)
			{
				if ((Map.GetRefPoint(null, "WinkSpot").position - Player.ThePlayer.Position.GetXy()).LengthSquared() < 0.1f * 0.1f) break;
				yield return 0;
			}

			Script.FrameScene(wink, bowjooin);

			Dialog.SayAndContinue(bowjooin, "There you are! You did not seem to be\nthanking me for my help.", SoundEffectDepot.AcquireSound("sq_suspicion"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			// She faces -X (her position minus UnitX) for the player's reply, and again for her
			// own next line.
			bowjooin.FacePosition(bowjooin.Position - Vector3.UnitX);
			foreach (int x in Script.SayWait(wink, "What are you saying? I helped you defeat Jang-La!")) yield return 0;

			Dialog.SayAndContinue(bowjooin, "Don't try to argue with me! I'm not that stupid.\nI saw someone using a magic whistle to call Jang-La for help.");
			while (Dialog.IsWaitingForContinue) yield return 0;
			bowjooin.FacePosition(bowjooin.Position - Vector3.UnitX);
			foreach (int x in Script.SayWait(bowjooin, "A magic whistle isn't some ordinary pirate equipment.")) yield return 0;
			bowjooin.ReturnToDefaultFacing();

			foreach (int x in Script.SayWait(wink, "What? That's crazy!")) yield return 0;

			foreach (int x in Script.SayWait(bowjooin, "Renja, get out here.")) yield return 0;

			// Cleared so the next LoadMapIndirectly skips its fade; LoadMapIndirectly sets it back
			// afterwards.
			enableTransitions = false;
			LoadMapIndirectly(GetRedirect("thief"));
        }

        /// <summary>
        /// After the Renja fight, Bow-Jooin's lines play, then her warp to "PostThiefCenter" and
        /// RevealPosessedScene(false) are started as two separate scripts.
        /// </summary>
        public static IEnumerable<int> PostThiefFightScene()
        {
            Script.SetupScene();
			Dude bowjooin = AI.Get("Bow-Jooin");

			Dialog.SayAndContinue(bowjooin, "You have defeated Renja.");
			while (Dialog.IsWaitingForContinue) yield return 0;

			foreach (int x in Script.SayWait(bowjooin, "And you certainly failed to take my job!")) yield return 0;
			foreach (int x in Script.SayWait(bowjooin, "You did try to take my job!")) yield return 0;
			foreach (int x in Script.SayWait(bowjooin, "Renja will be punished!")) yield return 0;

            Script.CleanupScene();

			foreach (int x in Script.SayWait(bowjooin, "You were just a decoy, of course.")) yield return 0;
			foreach (int x in Script.SayWait(bowjooin, "It does make perfect sense for a novice\nto be the traitor!")) yield return 0;
			foreach (int x in Script.SayWait(bowjooin, "What better way for the enemy to throw me off the scent!")) yield return 0;
			foreach (int x in Script.SayWait(bowjooin, "I should be punished for not seeing through it sooner!")) yield return 0;

			// Started and not awaited, so the warp runs alongside RevealPosessedScene, which also
			// places Bow-Jooin at "BowJooinSpot" under "Center".
			Script.StartScript(Global.WarpWithActor(bowjooin, bowjooin.templateID, "PostThiefCenter"));

			Script.StartScript(RevealPosessedScene(false));
        }

        /// <summary>
        /// Places Bow-Jooin, Ipo and Agridge at their "Center" points, optionally walks the player
        /// beside Bow-Jooin, then covers the screen and starts the summoner fight.
        /// </summary>
        public static IEnumerable<int> RevealPosessedScene(bool teleportWink)
        {
            Player wink = Player.ThePlayer;
			Dude bowjooin = AI.Get("Bow-Jooin");
			Dude agridge = AI.Get("Agridge");
			Dude ipo = AI.Get("Ipo");
			Dude wyyeeun = AI.Get("Wy-Yueen");

            wyyeeun.FaceDirection = -Vector2.UnitX;
            Script.SetupScene();

			RefPoint bowjooinPoint = Map.GetRefPoint("Center", "BowJooinSpot");
			if (bowjooinPoint != null)
			{
				Vector3 currentPos = bowjooin.Position;
				// The same test is used for every actor placed in this file. If the squared offset
				// is over 0.1 (about 0.32 units) the actor is hidden and faded in over 0.5, so the
				// jump reads as a warp; nearer actors just snap. For example, an offset of 1 gives
				// 1 > 0.1 and fades, while 0.2 gives 0.04 and snaps.
				Vector2 diff = currentPos.GetXy() - bowjooinPoint.position;
				if (diff.LengthSquared() > 0.1f)
				{
					// warp instead of moving
					bowjooin.CutToFadeValue(0);
					bowjooin.FadeIn(0.5f);
				}
			}
			bowjooin.TeleportToRefPoint(bowjooinPoint);
			bowjooin.ReturnToDefaultFacing();

			RefPoint ipoPoint = Map.GetRefPoint("Center", "IpoNearWyYueenPoint");
			if (ipoPoint != null)
			{
				Vector3 currentPos = ipo.Position;
				Vector2 diff = currentPos.GetXy() - ipoPoint.position;
				if (diff.LengthSquared() > 0.1f)
				{
					// warp instead of moving
					ipo.CutToFadeValue(0);
					ipo.FadeIn(0.5f);
				}
			}
			ipo.TeleportToRefPoint(ipoPoint);

			RefPoint agridgePoint = Map.GetRefPoint("Center", "AgridgeNearWyYueenPoint");
			if (agridgePoint != null)
			{
				Vector3 currentPos = agridge.Position;
				Vector2 diff = currentPos.GetXy() - agridgePoint.position;
				if (diff.LengthSquared() > 0.1f)
				{
					// warp instead of moving
					agridge.CutToFadeValue(0);
					agridge.FadeIn(0.5f);
				}
			}
			agridge.TeleportToRefPoint(agridgePoint);

			// The player faces -X toward the group.
			Player.ThePlayer.FaceDirection = -Vector2.UnitX;

			if (teleportWink)
			{
	            // When true, the player walks, not teleports, to 1 unit right of Bow-Jooin's
	            // point, and the scene waits until it arrives.
	            wink.SetDestination(bowjooinPoint.position + new Vector2(1f, 0));
	            while (wink.hasDestination)
	                yield return 0;
			}

            // The fight only starts once the screen is fully covered; music and cleanup happen
            // behind the cover.
            ScreenTransition.DoBattleTransition();
            while (ScreenTransition.IsNotFullyObscured)
                yield return 0;
            Sound.PlayNextMusic(true, 0);

            Script.CleanupScene();

            FightGameState.StartFight(FightGameState.summonerFight, FightGameState.winkAgridgeIpoParty);
        }

		/// <summary>
		/// Ipo and Agridge are placed as in RevealPosessedScene, then Wy-Yueen speaks and the same
		/// summoner fight starts with the same party.
		/// </summary>
		public static IEnumerable<int> ConfrontPossessedScene()
        {
			Player wink = Player.ThePlayer;
			Dude wy = AI.Get("Wy-Yueen");
			Dude agridge = AI.Get("Agridge");
			Dude ipo = AI.Get("Ipo");
            Script.SetupScene();

			RefPoint ipoPoint = Map.GetRefPoint("Center", "IpoNearWyYueenPoint");
			if (ipoPoint != null)
			{
				Vector3 currentPos = ipo.Position;
				Vector2 diff = currentPos.GetXy() - ipoPoint.position;
				if (diff.LengthSquared() > 0.1f)
				{
					// warp instead of moving
					ipo.CutToFadeValue(0);
					ipo.FadeIn(0.5f);
				}
			}
			ipo.TeleportToRefPoint(ipoPoint);

			RefPoint agridgePoint = Map.GetRefPoint("Center", "AgridgeNearWyYueenPoint");
			if (agridgePoint != null)
			{
				Vector3 currentPos = agridge.Position;
				Vector2 diff = currentPos.GetXy() - agridgePoint.position;
				if (diff.LengthSquared() > 0.1f)
				{
					// warp instead of moving
					agridge.CutToFadeValue(0);
					agridge.FadeIn(0.5f);
				}
			}
			agridge.TeleportToRefPoint(agridgePoint);

			Script.FrameScene(wy, wink, false);

            Dialog.SayAndContinue(wy, "He he he he he!!! You fools would trust Bow-Jooin?\nShe will betray you! Heed my words!");
			while (Dialog.IsWaitingForContinue) yield return 0;

            ScreenTransition.DoBattleTransition();
            while (ScreenTransition.IsNotFullyObscured)
                yield return 0;
            Sound.PlayNextMusic(true, 0);

            Script.CleanupScene();

			FightGameState.StartFight(FightGameState.summonerFight, FightGameState.winkAgridgeIpoParty);
		}

        /// <summary>
        /// Follows PostJangLaFightScene's pattern at "BowJooinSpot": lines, cleanup, "Well DONE",
        /// then the player is moved and RevealTraitorScene(true) starts.
        /// </summary>
        public static IEnumerable<int> PostPossessedFightScene()
        {
            Script.SetupScene();
			Dude bowjooin = AI.Get("Bow-Jooin");

			Dialog.SayAndContinue(bowjooin, "You have defeated Wy-Yueen!");
			while (Dialog.IsWaitingForContinue) yield return 0;

			foreach (int x in Script.SayWait(bowjooin, "Evil spirits have been expelled\nfrom our captured priestess!")) yield return 0;

            Script.CleanupScene();

			bowjooin.TeleportToRefPoint(Map.GetRefPoint(null, "BowJooinSpot"));

			Dialog.SayAndContinue(bowjooin, "Ha, ha, ha! Well DONE!");
			while (Dialog.IsWaitingForContinue) yield return 0;

			Player.ThePlayer.TeleportToRefPoint(Map.GetRefPoint(null, "BowJooinSpot"));

			Script.StartScript(RevealTraitorScene(true));
        }






        /// <summary>
        /// Uses the same approach wait as RevealThiefScene, capped at 100 frames within 0.1 of
        /// "WinkSpot". Unlike RevealThiefScene it loads no map and goes straight to
        /// ConfrontTraitorsScene.
        /// </summary>
        public static IEnumerable<System.Int32> RevealTraitorScene(bool teleportWink)
        {
            Player wink = Player.ThePlayer;
			Dude bowjooin = AI.Get("Bow-Jooin");

			if (teleportWink)
			{
				wink.TeleportToRefPoint(Map.GetRefPoint(null, "BowJooinSpot"));
			}

			for (int i = 0; i < 100; i += 1)
			{
				if ((Map.GetRefPoint(null, "WinkSpot").position - Player.ThePlayer.Position.GetXy()).LengthSquared() < 0.1f * 0.1f) break;
				yield return 0;
			}

			Script.FrameScene(wink, bowjooin);

			Dialog.SayAndContinue(bowjooin, "Evil spirits are active today.\nHenceforth, all outsiders\nshall be treated as enemies.", SoundEffectDepot.AcquireSound("sq_suspicion"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			bowjooin.FacePosition(bowjooin.Position - Vector3.UnitX);
			foreach (int x in Script.SayWait(wink, "Hey! We have been nothing but friendly\nto your crew!")) yield return 0;

			Dialog.SayAndContinue(bowjooin, "Don't try to argue with me! I'm not that fooled.\nI saw one of your companions scheming.");
			while (Dialog.IsWaitingForContinue) yield return 0;
			bowjooin.FacePosition(bowjooin.Position - Vector3.UnitX);
			foreach (int x in Script.SayWait(bowjooin, "You were in the library when our traitor struck.")) yield return 0;
			bowjooin.ReturnToDefaultFacing();

			foreach (int x in Script.SayWait(wink, "We don't have enough hands to split up.\nSeeing us together is no crime!")) yield return 0;

			foreach (int x in Script.SayWait(bowjooin, "Those two who got away must be tracked down\nand brought to justice.")) yield return 0;

			Script.StartScript(ConfrontTraitorsScene());
        }

        /// <summary>
        /// Reached from RevealTraitorScene, or from the ApproachTraitors trigger while progress is
        /// GotDefeatTratorQuest. It places Agridge, Ipo, Shinshow and Renja with the warp-or-snap
        /// rule, plays the exchange, then covers the screen and starts the mutiny fight.
        /// </summary>
        public static IEnumerable<int> ConfrontTraitorsScene()
        {
            Script.SetupScene();

			Dude bowjooin = AI.Get("Bow-Jooin");
			Dude agridge = AI.Get("Agridge");
			Dude ipo = AI.Get("Ipo");
			Dude renja = AI.Get("Renja");
			Dude shinshow = AI.Get("Shinshow");

			RefPoint agridgePoint = Map.GetRefPoint("Center", "AgridgeNearRenjaPoint");
			if (agridgePoint != null)
			{
				Vector3 currentPos = agridge.Position;
				Vector2 diff = currentPos.GetXy() - agridgePoint.position;
				if (diff.LengthSquared() > 0.1f)
				{
					// warp instead of moving
					agridge.CutToFadeValue(0);
					agridge.FadeIn(0.5f);
				}
			}
			agridge.TeleportToRefPoint(agridgePoint);

			RefPoint ipoPoint = Map.GetRefPoint("Center", "IpoNearRenjaPoint");
			if (ipoPoint != null)
			{
				Vector3 currentPos = ipo.Position;
				Vector2 diff = currentPos.GetXy() - ipoPoint.position;
				if (diff.LengthSquared() > 0.1f)
				{
					// warp instead of moving
					ipo.CutToFadeValue(0);
					ipo.FadeIn(0.5f);
				}
			}
			ipo.TeleportToRefPoint(ipoPoint);

			RefPoint shinshowPoint = Map.GetRefPoint("Center", "ShinshowNearRenjaPoint");
			if (shinshowPoint != null)
			{
				Vector3 currentPos = shinshow.Position;
				Vector2 diff = currentPos.GetXy() - shinshowPoint.position;
				if (diff.LengthSquared() > 0.1f)
				{
					// warp instead of moving
					shinshow.CutToFadeValue(0);
					shinshow.FadeIn(0.5f);
				}
			}
			shinshow.TeleportToRefPoint(shinshowPoint);

			RefPoint renjaPoint = Map.GetRefPoint("Center", "RenjaNearTraitorsPoint");
			if (renjaPoint != null)
			{
				Vector3 currentPos = renja.Position;
				Vector2 diff = currentPos.GetXy() - renjaPoint.position;
				if (diff.LengthSquared() > 0.1f)
				{
					// warp instead of moving
					renja.CutToFadeValue(0);
					renja.FadeIn(0.5f);
				}
			}
			renja.TeleportToRefPoint(renjaPoint);

			Dialog.SayAndContinue(renja, "Grrr... you always expected me\nto take the fall for this.");
			while (Dialog.IsWaitingForContinue) yield return 0;

			Dialog.SayAndContinue(shinshow, Strings.Get("renja_betrayal_justification_2"));
			while (Dialog.IsWaitingForContinue) yield return 0;

            Dialog.SayAndContinue(renja, Strings.Get("renja_betrayal_justification_3"));
			while (Dialog.IsWaitingForContinue) yield return 0;

            Dialog.SayAndContinue(ipo, "It was you.");
			while (Dialog.IsWaitingForContinue) yield return 0;
			// Ipo turns to +X for the line that follows, then returns to default facing.
			ipo.FacePosition(ipo.Position + Vector3.UnitX);
            foreach (int x in Script.SayWait(ipo, "The whole squad has been torn apart because a single novice\nsaw a good hiding spot!")) yield return 0;
			ipo.ReturnToDefaultFacing();

			Dialog.SayAndContinue(renja, Strings.Get("renja_taunt"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			foreach (int x in Script.SayWait(agridge, "I can't trust you while we are not \"off\" the ship.")) yield return 0;
            foreach (int x in Script.SayWait(agridge, "We'll settle this matter back at Bow-Jooin's palace.")) yield return 0;

			Dialog.SayAndContinue(renja, Strings.Get("renja_consequence_1"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			foreach (int x in Script.SayWait(ipo, Strings.Get("renja_consequence_2"))) yield return 0;

			Dialog.SayAndContinue(renja, Strings.Get("renja_consequence_3"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			foreach (int x in Script.SayWait(shinshow, Strings.Get("renja_consequence_4"))) yield return 0;

			Dialog.SayAndContinue(renja, Strings.Get("renja_consequence_5"));
			while (Dialog.IsWaitingForContinue) yield return 0;

            Dialog.SayAndContinue(shinshow, Strings.Get("renja_accept_defeat"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			foreach (int x in Script.SayWait(ipo, Strings.Get("renja_mercy"))) yield return 0;

			foreach (int x in Script.SayWait(renja, Strings.Get("renja_consequence_6"))) yield return 0;

            ScreenTransition.DoBattleTransition();
            while (ScreenTransition.IsNotFullyObscured)
                yield return 0;
            Sound.PlayNextMusic(true, 0);

            Script.CleanupScene();

			// The mutiny fight, with the same Wink, Agridge and Ipo party used by the other
			// fights here.
			FightGameState.StartFight(FightGameState.mutinyFight, FightGameState.winkAgridgeIpoParty);
        }

		/// <summary>
		/// After the traitors fight, follows the same pattern at "BowJooinSpot", then advances the
		/// story and starts the egg scene.
		/// </summary>
		public static IEnumerable<int> PostTraitorsFightScene()
        {
			Script.SetupScene();
			Dude bowjooin = AI.Get("Bow-Jooin");

			Dialog.SayAndContinue(bowjooin, "You have defeated Renja and Shinshow.");
			while (Dialog.IsWaitingForContinue) yield return 0;
			foreach (int x in Script.SayWait(bowjooin,
				"The traitors have been sent packing or locked up!")) yield return 0;

            Script.CleanupScene();

			bowjooin.TeleportToRefPoint(Map.GetRefPoint(null, "BowJooinSpot"));

			Dialog.SayAndContinue(bowjooin, "Ha, ha, ha! Well DONE!");
			while (Dialog.IsWaitingForContinue) yield return 0;

			Player.ThePlayer.TeleportToRefPoint(Map.GetRefPoint(null, "BowJooinSpot"));

			// Progress must reach DefeatedTraitors before the egg scene runs, since that scene
			// moves progress on to GotAugerEgg.
			Winkali.AdvanceStory(Winkali.StoryProgress.DefeatedTraitors);
			Script.StartScript(GetAugurEggScene());
        }






        /// <summary>
        /// Reached from PostTraitorsFightScene, from the throne dispatch at unmatched stages, and
        /// from StartScript. The player, Agridge and Ipo are moved to the "Balcony" points, and the
        /// scene waits for the SignalGo transition. Bow-Jooin then hands over the egg, and
        /// SolveEggScene runs inline with "RYAN" as the answer.
        /// </summary>
        public static IEnumerable<System.Int32> GetAugurEggScene()
        {
			Player wink = Player.ThePlayer;
			Dude ipo = AI.Get("Ipo");
			Dude agridge = AI.Get("Agridge");
			Dude bowjooin = AI.Get("Bow-Jooin");
            Script.SetupScene();

			wink.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Wink1"));
			agridge.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Agridge1"));
			ipo.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Ipo1"));
			// Agridge and Ipo are cut to full visibility after the teleport so they are shown at
			// once on the balcony.
			agridge.CutToFadeValue(1);
			ipo.CutToFadeValue(1);

			Script.FrameScene(wink, bowjooin, true);

            // Lets the pending transition finish, and this scene waits until it has.
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;


			Dialog.SayAndContinue(wink, "You promised to grant us use of the Augur Egg if we proved our loyalty.");
			while (Dialog.IsWaitingForContinue) yield return 0;

			Dialog.SayAndContinue(bowjooin, "And so you have. The Augur Egg is yours.");
			while (Dialog.IsWaitingForContinue) yield return 0;

			GarysPockets.augurEggIcon.LoadToPocket();
            GarysPockets.ForceShow(3f);
			Dialog.SayAndContinue(null, "You have obtained the Augur Egg.");
			Sound.PlaySequence(TheGaryverse.gainedSomethingSequence);
			while (Dialog.IsWaitingForContinue) yield return 0;

			// Advanced before the puzzle. From here on, entering the market through StartScript
			// plays ReturnToPalaceScene, and a throne click plays BowJooinLeavingWithEggConvo.
			Winkali.AdvanceStory(Winkali.StoryProgress.GotAugerEgg);

			Dialog.SayAndContinue(wink, "Egg, where is our King? Please, tell us.");
			while (Dialog.IsWaitingForContinue) yield return 0;
			// SolveEggScene only finishes after a matching answer, because a wrong answer runs it
			// again inline; a match ends by loading CupLevel.
			foreach (int x in SolveEggScene("RYAN", "Feed me the King's true name,\nand I will reveal his whereabouts.",
											"Winkali", "His true name? We only know him as \"the King\".",
											wink.color)) yield return 0;

			Dialog.SayAndContinue(agridge, "I have known the King all my life.\nBut he has never revealed his name.");
			while (Dialog.IsWaitingForContinue) yield return 0;

			Script.StartScript(ReturnToPalaceScene());
        }


        /// <summary>
        /// Sends the player to the "netherwater" map. The Winkali template's next spawn point
        /// ("FromMarketPoint") and the comic panel are both set before the load. If the template is
        /// missing, only the spawn point is skipped.
        /// </summary>
        public static void LoadNetherwaterFromMarket()
        {
            WinkaliTemplate template = (WinkaliTemplate) Map.spawnFactory.GetTemplate("Winkali");
            if(template != null){
            	template.pendingSpawnPoint = new RefPointName("netherwater", null, "FromMarketPoint");
            }
             ComicPlayer.Set(BravelixMenus.divePanel);
            PlayGameState.Instance.LoadMap("netherwater");
        }

        /// <summary>
        /// Reached from StartScript when progress is GotAugerEgg, from the throne when progress is
        /// DefeatedTraitors, and at the end of GetAugurEggScene. It sets up the balcony, plays
        /// Bow-Jooin's lines, saves GOT_AUGUR_EGG and leaves for netherwater.
        /// </summary>
        public static IEnumerable<int> ReturnToPalaceScene()
        {
			Player wink = Player.ThePlayer;
			Dude ipo = AI.Get("Ipo");
			Dude agridge = AI.Get("Agridge");
			Dude bowjooin = AI.Get("Bow-Jooin");
          Script.SetupScene();

			wink.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Wink1"));
			agridge.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Agridge1"));
			ipo.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Ipo1"));
			agridge.CutToFadeValue(1);
			ipo.CutToFadeValue(1);

			Script.FrameScene(wink, bowjooin);

			Dialog.SayAndContinue(bowjooin, "The Augur Egg is accustomed to the palace.");
			while (Dialog.IsWaitingForContinue) yield return 0;

			foreach (int x in Script.SayWait(bowjooin, "Visit it there for the answers you seek.")) yield return 0;
			foreach (int x in Script.SayWait(bowjooin, "This matter is of great concern, even though it is not my concern.")) yield return 0;
          Script.CleanupScene();

			// Set after the dialog and just before leaving, so the save flag matches the egg being
			// held when the map changes.
			SaveFileHandler.SetEnabled(SaveFileSave.GOT_AUGUR_EGG, true);
          LoadNetherwaterFromMarket();
        } 


 		/// <summary>
 		/// Played when the player returns at GotSpear. The spear's voice appears beside the player
 		/// and then at "OmniscienceAppearsSpot", and BossWink and Jang-La are placed. After the
 		/// vision transition it hands off to PossessPlayerScene at Jang-La's entry x, then hides
 		/// the player and BossWink.
 		/// </summary>
 		public static IEnumerable<int> ReturnToBowJooinWithSpearScene()
        {
			Player wink = Player.ThePlayer;
			Dude bowjooin = AI.Get("Bow-Jooin");
			Dude bossWink = AI.Get("BossWink");
          	Script.SetupScene();

    		Dude omniscienceVoice = TheSpear.omniscienceVoice;
			omniscienceVoice.CutToFadeValue(0);
			omniscienceVoice.CutToFadeValue(1f);

			// The voice is placed just beside the player; its draw plane is set below.
			omniscienceVoice.Position = wink.Position + new Vector3(-0.5f, 0.3f, 0f);
			omniscienceVoice.FadeIn(0.1f);
			// The draw plane is set after the teleport so the voice always draws three tiles in
			// front of the player, whatever plane the teleport gave it.
			omniscienceVoice.SetCustomDrawPlane(wink.GetDrawPlaneY() + 3f);

			Script.FrameScene(wink, bowjooin);

			Dialog.SayAndContinue(omniscienceVoice, "You have brought me the Spear. Thank you.", SoundEffectDepot.AcquireSound("sq_approval"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			Dialog.SayAndContinue(omniscienceVoice, "I am corporeal, despite the message it sent to your memory. Behold.");
			while (Dialog.IsWaitingForContinue) yield return 0;

			// After its two lines the voice moves from beside the player to
			// "OmniscienceAppearsSpot" and turns to +X.
			omniscienceVoice.TeleportToRefPoint(Map.GetRefPoint(null, "OmniscienceAppearsSpot"));

			omniscienceVoice.FaceDirection = Vector2.UnitX;
			Dialog.SayAndContinue(omniscienceVoice, "U... m...?");
			while (Dialog.IsWaitingForContinue) yield return 0;

			// BossWink stands at the "Right" point under "OmniscienceAppearsSpot", is tinted (0.8,
			// 0.8, 1), is forced visible and fades in over 0.1.
			bossWink.TeleportToRefPoint(Map.GetRefPoint("OmniscienceAppearsSpot", "Right"));
			bossWink.color = new Clunky.Color(0.8f, 0.8f, 1f);
			bossWink.forceVisible = true;
			bossWink.FadeIn(0.1f);

			// Jang-La is cut to visible and moved to "CaptureWinkSpot" before the vision
			// transition starts.
			AI.Get("Jang-La").CutToFadeValue(1f);
			AI.Get("Jang-La").TeleportToRefPoint(Map.GetRefPoint(null, "CaptureWinkSpot"));

            ScreenTransition.DoVisionTransition();
			// Two paused frames come right after the transition starts, and then the scene waits
			// for the transition to end.
			Global.PauseFrames(2);
			while (ScreenTransition.IsInTransition) yield return 0;
			Script.CleanupScene();

			// The x position is read now, while this map is loaded, and handed to the next scene.
			Vector2 p = Map.GetRefPoint(null, "JangLaEnterPoint").position;
			Script.StartScript(PossessPlayerScene(p.X, TalkToBowJooin));

			TheSpear.PlaySong("");
			// Both are hidden after PossessPlayerScene has been started; that scene yields once,
			// moves the player and fades it back in.
			wink.CutToFadeValue(0f);
			bossWink.CutToFadeValue(0f);
        }

		/// <summary>
		/// Played at AbsorbedSpear. After the vision transition, Ipo and Agridge turn to -X and
		/// BossWink appears at the "Left" point to talk. Progress then moves to GotAugerEgg before
		/// the hand-off to OnTheSceneCommonA(false).
		/// </summary>
		public static IEnumerable<int> PostAbsorbSpearScene()
        {
			Player wink = Player.ThePlayer;
			Dude bowjooin = AI.Get("Bow-Jooin");
			Dude ipo = AI.Get("Ipo");
			Dude agridge = AI.Get("Agridge");
          	Script.SetupScene();

			// The vision transition finishes before anyone is turned or placed.
			ScreenTransition.DoVisionTransition();
			while (ScreenTransition.IsInTransition) yield return 0;

			ipo.FacePosition(ipo.Position - Vector3.UnitX);
			agridge.FacePosition(agridge.Position - Vector3.UnitX);
          	Script.FrameScene(wink, bowjooin);

    		Dude omniscienceWink = AI.Get("BossWink");
			omniscienceWink.CutToFadeValue(0);
			omniscienceWink.CutToFadeValue(1f);

			omniscienceWink.CutToFadeValue(1f);
			omniscienceWink.FaceDirection = -Vector2.UnitX;
			omniscienceWink.TeleportToRefPoint(Map.GetRefPoint("OmniscienceAppearsSpot", "Left"));
			omniscienceWink.FadeIn(0.1f);

			omniscienceWink.FaceDirection = -Vector2.UnitX;
			Dialog.SayAndContinue(omniscienceWink, "Gotcha!");
			while (Dialog.IsWaitingForContinue) yield return 0;

			omniscienceWink.FacePosition(omniscienceWink.Position + Vector3.UnitX);
			Dialog.SayAndContinue(omniscienceWink, "You reached the Kingdom of Miel Arrabal!");
			while (Dialog.IsWaitingForContinue) yield return 0;

			Dialog.SayAndContinue(omniscienceWink, "You didn't think the spirit of the Spear could actually transport itself, did you?");
			while (Dialog.IsWaitingForContinue) yield return 0;

			Dialog.SayAndContinue(wink, Strings.Get("absorb_spear_1"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			omniscienceWink.FacePosition(omniscienceWink.Position - Vector3.UnitX);
			Dialog.SayAndContinue(omniscienceWink, Strings.Get("absorb_spear_2"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			TheSpear.PlaySong("song_trancelope");
			omniscienceWink.ReturnToDefaultFacing();
			Dialog.SayAndContinue(omniscienceWink, Strings.Get("absorb_spear_3"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			omniscienceWink.FaceDirection = Vector2.UnitX;
			Dialog.SayAndContinue(omniscienceWink, Strings.Get("absorb_spear_4"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			// With progress at GotAugerEgg, the next market entry through StartScript plays
			// ReturnToPalaceScene.
			Winkali.AdvanceStory(Winkali.StoryProgress.GotAugerEgg);

			Script.StartScript(OnTheSceneCommonA(false));
		}

        /// <summary>
        /// Played at DefeatedBowJooin. The scene is framed before SetupScene, and both actors are
        /// moved to their "Center" phoenix points before the vision transition. Bow-Jooin's warp to
        /// "PostBowJooinFightCenter" is iterated inline, so cleanup waits for it to finish.
        /// Progress is not changed, so clicking the throne again replays this scene.
        /// </summary>
        public static IEnumerable<int> PostBowJooinFightScene()
        {
			Player wink = Player.ThePlayer;
            Dude bowjooin = AI.Get("Bow-Jooin");

			Script.FrameScene(wink, bowjooin);

			Script.SetupScene();
			foreach (int x in Script.SayWait(wink, Strings.Get("bow_jooin_fight_2"))) yield return 0;

			foreach (int x in Script.SayWait(bowjooin, Strings.Get("spear_denial_1"))) yield return 0;

			wink.TeleportToRefPoint(Map.GetRefPoint("Center", "PostBowJooinPhoenixWink"));
			bowjooin.TeleportToRefPoint(Map.GetRefPoint("Center", "PostBowJooinPhoenixBowJooin"));

			ScreenTransition.DoVisionTransition();
			while (ScreenTransition.IsInTransition) yield return 0;
			Global.PauseFrames(2);

			foreach (int x in Script.SayWait(bowjooin, Strings.Get("spear_denial_2"))) yield return 0;
			foreach (int x in Script.SayWait(wink, "Spear, where is our King?\nTell me now!")) yield return 0;
			foreach (int x in Script.SayWait(bowjooin, Strings.Get("spear_denial_3"))) yield return 0;

			foreach (int x in Global.WarpWithActor(bowjooin, bowjooin.templateID, "PostBowJooinFightCenter")) yield return 0;

			Script.CleanupScene();


		}

        /// <summary>
        /// Played for the three ReachedPalace stages, called with the default true. Bow-Jooin
        /// stands at "BowJooinStandPoint" and the player at the balcony arrival point, with Ipo and
        /// Agridge shown on the balcony. After her line the player walks to the office redirect.
        /// </summary>
        public static IEnumerable<int> ReturnToPalaceAgainScene(bool teleportWink = true)
        {
			Player wink = Player.ThePlayer;
			Dude ipo = AI.Get("Ipo");
			Dude agridge = AI.Get("Agridge");
			Dude bowjooin = AI.Get("Bow-Jooin");

          	Script.SetupScene();
  			bowjooin.TeleportToRefPoint(Map.GetRefPoint("PostBowJooinFightCenter", "BowJooinStandPoint"));
          	Script.FrameScene(wink, bowjooin);

			if (teleportWink)
			{
				wink.TeleportToRefPoint(Map.GetRefPoint("CaptainOfficeToCenter", "ToBalconyArrivePoint"));
			}

			ipo.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Ipo1"));
			agridge.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Agridge1"));
			ipo.CutToFadeValue(1);
			agridge.CutToFadeValue(1);


			Dialog.SayAndContinue(bowjooin, Strings.Get("spear_denial_4"));
			while (Dialog.IsWaitingForContinue) yield return 0;

			// The target is 6 units right of the "ToOffice" redirect's position, and the scene
			// waits until the player gets there.
			wink.SetDestination(GetRedirect("ToOffice").position + new Vector2(6, 0));
			while (wink.hasDestination) yield return 0;

			// Set only after the walk ends. Progress then moves to GotSpear, so the next throne
			// click plays ReturnToBowJooinWithSpearScene and both ambient beats stop.
			Winkali.AdvanceStory(Winkali.StoryProgress.GotSpear);
			SaveFileHandler.SetEnabled(SaveFileSave.GOT_SPEAR, true);
          Script.CleanupScene();
		}

        /// <summary>
        /// Played at GotDefeatJangLaQuest; progress is not changed, so each click replays the same
        /// reminder.
        /// </summary>
        public static IEnumerable<int> BowJooinPreJangLaConvo(Player wink, Dude bowjooin)
        {
			Script.SetupScene(wink, bowjooin);
			foreach (int x in Script.SayWait(bowjooin, "Defeat Jang-La to prove you are worthy of our trust.\nYou met him when you first boarded our ship.")) yield return 0;
			Script.CleanupScene();
        }

        /// <summary>
        /// Played at DefeatedJangLa and at GotHelpWyYueenQuest, with progress left as it is.
        /// </summary>
        public static IEnumerable<int> BowJooinGotoWyYueenConvo(Player wink, Dude bowjooin)
        {
			Script.SetupScene(wink, bowjooin);
			foreach (int x in Script.SayWait(bowjooin, "If Wy-Yueen is possessed by evil spirits, then she is a lost cause.\nPlease, vanquish her before she causes any trouble.")) yield return 0;
			Script.CleanupScene();
        }

        /// <summary>
        /// Played at DefeatedWyYueen and at GotDefeatTratorQuest.
        /// </summary>
        public static IEnumerable<int> BowJooinGotoTraitorsConvo(Player wink, Dude bowjooin)
        {
			Script.SetupScene(wink, bowjooin);
			foreach (int x in Script.SayWait(bowjooin, "Find Renja. No mercy for traitors.")) yield return 0;
			Script.CleanupScene();
        }

        /// <summary>
        /// Played on a throne click while progress is GotAugerEgg.
        /// </summary>
        public static IEnumerable<int> BowJooinLeavingWithEggConvo(Player wink, Dude bowjooin)
        {
			Script.SetupScene(wink, bowjooin);
			foreach (int x in Script.SayWait(bowjooin, "You have your reward. Now leave this place.")) yield return 0;
			Script.CleanupScene();
        }

        public static IEnumerable<int> AvenMarketConvo1(Player wink, Dude aven)
        {
			Script.SetupScene(wink, aven);

			introducedToAven = true;
			foreach (int x in Script.SayWait(aven, "The journey is long, and a dream is a spirit.")) yield return 0;
			foreach (int x in Script.SayWait(aven, "My name is Aven. What is yours?")) yield return 0;
            while (Dialog.questionIsUp) yield return 0;

			// Say, not SayAndContinue, so there is no continue wait here; the name shown is the
			// player's own name field.
			Dialog.Say(null, "You tell Aven your name is " + Player.ThePlayer.name + ".");
			aven.FacePosition(wink.Position);
			Dialog.SayAndContinue(aven, "Yes, I know that, but it does not feel\nlike your spirit animal is correct.");
			while (Dialog.IsWaitingForContinue)yield return 0;
			// Aven turns to +X for the last line after facing the player.
			aven.FaceDirection = Vector2.UnitX;
			foreach (int x in Script.SayWait(aven, "You deny it now, but she was meant to be with you.")) yield return 0;

			Script.CleanupScene();
        }

        public static IEnumerable<int> AvenMarketConvo2(Player wink, Dude aven)
        {
			Script.SetupScene(wink, aven);

			foreach (int x in Script.SayWait(aven, "Alas, you are leaving? Stand tall and\nshrine bright, my friends.")) yield return 0;

			// The Sunflower is only given if the garden lacks it, so a later talk only says
			// goodbye.
			if (!TheGarden.HasFlower(GardenFlower.Species.Sunflower))
			{
				foreach (int x in Script.SayWait(aven, "May the tallest and brightest spirits be with you on your journey.")) yield return 0;

				ShowFlowerState.MagicSprout(GardenFlower.Species.Sunflower, false);
				// One frame passes before IsOnStack is checked, then the scene waits until the
				// flower state has left the stack before cleanup.
				yield return 0;
				while(ShowFlowerState.inst.IsOnStack)yield return 0;
			}

			Script.CleanupScene();
        }

        public static IEnumerable<int> AvenMarketConvo3(Player wink, Dude aven)
        {
			Script.SetupScene(wink, aven);

			foreach (int x in Script.SayWait(aven, "You have defeated Bow-Jooin and her crew.\nShe was a friend of mine, but I shall forgive you.")) yield return 0;
			foreach (int x in Script.SayWait(aven, "Do you know the founder of the Aven Tribe was also\nhonored as a member of the Jade Dragon Society?")) yield return 0;
			foreach (int x in Script.SayWait(aven, "Avens were chosen to travel with the King when he abandoned the Jade Dragon.")) yield return 0;
			foreach (int x in Script.SayWait(aven, "Under the King's command, Avens established the kingdom you call home.")) yield return 0;
			foreach (int x in Script.SayWait(aven, "So much is sacrificed to create an enterprise such as this.\nAnd though it may not be perfect, it was the best they could manage.")) yield return 0;
			foreach (int x in Script.SayWait(aven, "When you endure your own hardships, know that the spirits\nof generations toil with you.")) yield return 0;

			Script.CleanupScene();
        }

        /// <summary>
        /// These Gway lines call SetupScene with no actors, unlike the Aven, Zay and ninja
        /// conversations, which pass the player and the speaker.
        /// </summary>
        public static IEnumerable<int> GwayElderConvo1(Player wink, Dude gway)
        {
			Script.SetupScene();
			foreach (int x in Script.SayWait(gway, "We do not speak with outsiders.")) yield return 0;
			Script.CleanupScene();
        }

        public static IEnumerable<int> GwayElder1Convo2(Player wink, Dude gway)
        {
			Script.SetupScene();
			foreach (int x in Script.SayWait(gway, "Are you truly a friend of the Jade Dragon?")) yield return 0;
			Script.CleanupScene();
        }

        public static IEnumerable<int> GwayElder2Convo2(Player wink, Dude gway)
        {
			Script.SetupScene();
			foreach (int x in Script.SayWait(gway, "Bow-Jooin trusts you, for now.")) yield return 0;
			Script.CleanupScene();
        }

        public static IEnumerable<int> GwayElder3Convo2(Player wink, Dude gway)
        {
			Script.SetupScene();
			foreach (int x in Script.SayWait(gway, "Some must be terminated in the interest of the company.")) yield return 0;
			Script.CleanupScene();
        }

        public static IEnumerable<int> GwayElder1Convo3(Player wink, Dude gway)
        {
			Script.SetupScene();
			foreach (int x in Script.SayWait(gway, "So many of our kind have been lost.\nWe must fight even harder to survive.")) yield return 0;
			Script.CleanupScene();
        }

        public static IEnumerable<int> GwayElder2Convo3(Player wink, Dude gway)
        {
			Script.SetupScene();
			foreach (int x in Script.SayWait(gway, "You have proven yourself a friend.\nBut your place is not here.")) yield return 0;
			Script.CleanupScene();
        }

        public static IEnumerable<int> GwayElder3Convo3(Player wink, Dude gway)
        {
			Script.SetupScene();
			foreach (int x in Script.SayWait(gway, "The Captain's command must not be questioned.")) yield return 0;
			Script.CleanupScene();
        }

        public static IEnumerable<int> GwayMerchant1Convo1(Player wink, Dude gway)
        {
			Script.SetupScene();
			foreach (int x in Script.SayWait(gway, "Welcome! You won't find deals\nlike these anywhere else.")) yield return 0;
			Script.CleanupScene();
        }

        public static IEnumerable<int> GwayMerchant2Convo1(Player wink, Dude gway)
        {
			Script.SetupScene();
			foreach (int x in Script.SayWait(gway, "Welcome! I've got one of a kind deals here!")) yield return 0;
			Script.CleanupScene();
        }

        /// <summary>
        /// Two lines from the speaker framed with the player; no state is read or changed.
        /// </summary>
        public static IEnumerable<int> WyYueenConvo1(Player wink, Dude gway)
        {
			Script.SetupScene(wink, gway);

			foreach (int x in Script.SayWait(gway, "I am so tired.\nNO! I NEVER get tired!")) yield return 0;
			foreach (int x in Script.SayWait(gway, "I must rest.\nNO! I must stay up late! Late! LATE!")) yield return 0;
            Script.CleanupScene();
        }
        public static IEnumerable<int> ZayConvo1(Player wink, Dude gway)
        {
			Script.SetupScene(wink, gway);

			foreach (int x in Script.SayWait(gway, "Genuine dragon eggs for sale!\nDo not miss this ultra-rare opportunity!")) yield return 0;
			foreach (int x in Script.SayWait(wink, "No thank you.")) yield return 0;

			Script.CleanupScene();
        }

        public static IEnumerable<int> ZayMerch1Convo1(Player wink, Dude gway)
        {
			Script.SetupScene(wink, gway);

			// The sales pitch plays until GotDefeatTratorQuest; after that the merchant
			// apologizes once and the flag stops it repeating.
			if (zayMerch1Apologized || Winkali.progress < Winkali.StoryProgress.GotDefeatTratorQuest)
			{
				foreach (int x in Script.SayWait(gway, "Dragon chum by the barrel! Buy ten get one!")) yield return 0;
				foreach (int x in Script.SayWait(wink, "No thank you.")) yield return 0;
			}
			else
			{
				foreach (int x in Script.SayWait(gway, "Bow-Jooin forgave us for fighting you.")) yield return 0;
				foreach (int x in Script.SayWait(gway, "We believed Zay, but he was a thief after all.\nPlease accept my apology.")) yield return 0;
				zayMerch1Apologized = true;
				// Marks game state as changed since the last save, so the new apology flag is
				// noted.
				Bravelix.stateModifiedSinceSave = true;
			}
			Script.CleanupScene();
        }

        public static IEnumerable<int> ZayMerch2Convo1(Player wink, Dude gway)
        {
			Script.SetupScene(wink, gway);

			// Same rule as the first merchant: the pitch plays before GotDefeatTratorQuest or once
			// this merchant has apologized, and the apology plays once otherwise.
			if (zayMerch2Apologized || Winkali.progress < Winkali.StoryProgress.GotDefeatTratorQuest)
			{
				foreach (int x in Script.SayWait(gway, "Twinkling gems of the highest quality!\nGet them while supplies last!")) yield return 0;
				foreach (int x in Script.SayWait(wink, "No thank you.")) yield return 0;
			}
			else
			{
				foreach (int x in Script.SayWait(gway, "I am sorry that we joined Zay in fighting you.\nHe is an old friend, but we were wrong to believe him.")) yield return 0;
				foreach (int x in Script.SayWait(gway, "Thankfully Bow-Jooin has only banished Zay.\nShe is truly a shrewd leader.")) yield return 0;
				zayMerch2Apologized = true;
				Bravelix.stateModifiedSinceSave = true;
			}
			Script.CleanupScene();
        }

        /// <summary>
        /// On the first talk the question plays, and picking index 0, "Are we in danger?", adds the
        /// warning. Every talk then starts RenjaSeedConvo for the Snapdragon as a separate script;
        /// on later talks this coroutine ends without yielding.
        /// </summary>
        public static IEnumerable<int> RenjaConvo1(Player wink, Dude gway)
        {
			if(!hadRenjaConvo1){
			Script.SetupScene(wink, gway);
			foreach(int x in Script.SayChoose(gway, "Travellers, eh? You must be daring\nto come to a place like this.", "Are we in danger?", "We are not afraid.")){yield return 0;}
			if(Script.chooseIndex == 0){
					foreach (int x in Script.SayWait(gway, "Bow-Jooin is a fearful and interolant captain.\nIf she thinks you are dangerous, then you are in danger.")) yield return 0;
			}
			Script.CleanupScene();
			// Set after cleanup, so the question counts as done only once the whole exchange has
			// played.
			hadRenjaConvo1 = true;
			}
			Script.StartScript(RenjaSeedConvo(wink, gway, GardenFlower.Species.Snapdragon));
        }

        public static IEnumerable<int> RenjaConvo2(Player wink, Dude gway)
        {
			// Same hand-off as RenjaConvo1 without the opening question, here for the Succulent;
			// RenjaConvo3 does the same for the Orchid.
			Script.StartScript(RenjaSeedConvo(wink, gway, GardenFlower.Species.Succulent));
			yield break;
        }

        public static IEnumerable<int> RenjaConvo3(Player wink, Dude gway)
        {
			Script.StartScript(RenjaSeedConvo(wink, gway, GardenFlower.Species.Orchid));
			yield break;
        }

        /// <summary>
        /// There are three outcomes. If the garden lacks the species, Renja offers its charm, and
        /// choosing index 0 sprouts it; declining ends with nothing. If the flower is already
        /// owned, the line depends on progress. For example, owning the Snapdragon before
        /// GotDefeatTratorQuest gives "Charms take time", while from that stage on it gives the
        /// care warning.
        /// </summary>
        public static IEnumerable<int> RenjaSeedConvo(Player wink, Dude gway, GardenFlower.Species species)
        {
			Script.SetupScene(wink, gway);

			if (!TheGarden.HasFlower(species))
			{
				GardenFlower flower = TheGarden.GetFlower(species);
				foreach(int x in Script.SayChoose(gway, "May I interest you in a " + flower.FlowerName + " charm?", "Yes, please.", "No, thank you.")){yield return 0;}
				if(Script.chooseIndex == 0){
					foreach (int x in Script.SayWait(gway, "May the power of the " + flower.FlowerName + " Spirit be with you.")) yield return 0;

					ShowFlowerState.MagicSprout(species, false);
					// Same wait as Aven's Sunflower: one frame, then the scene polls until the
					// flower state leaves the stack.
					yield return 0;
					while(ShowFlowerState.inst.IsOnStack)yield return 0;
					
					// Before GotDefeatTratorQuest Renja hints that another charm will come;
					// from that stage on the hint is dropped.
					if (Winkali.progress < Winkali.StoryProgress.GotDefeatTratorQuest)
					{
						foreach (int x in Script.SayWait(gway, "Return in a while, and I may have another.")) yield return 0;
					}
				}
			}
			else if (Winkali.progress < Winkali.StoryProgress.GotDefeatTratorQuest)
			{
				foreach (int x in Script.SayWait(gway, "Charms take time to attract Great Spirits.\nReturn in a while, and I may have another.")) yield return 0;
			}
			else
			{
				foreach (int x in Script.SayWait(gway, "Great Spirits will only follow you if you care for them.\nOtherwise, they will wander away.")) yield return 0;
			}

			Script.CleanupScene();
        }

        /// <summary>
        /// Two lines from the speaker framed with the player; no state is read or changed.
        /// </summary>
        public static IEnumerable<int> ToobenConvo1(Player wink, Dude gway)
        {
			Script.SetupScene(wink, gway);
			foreach (int x in Script.SayWait(gway, "Welcome! Remember that thieves will be punished severely.")) yield return 0;
			foreach (int x in Script.SayWait(gway, "Do not cross the Jade Dragon.")) yield return 0;
			Script.CleanupScene();
        }

        /// <summary>
        /// A single exchange with the player's reply; nothing is given or stored.
        /// </summary>
        public static IEnumerable<int> ShinshowConvo1(Player wink, Dude gway)
        {
			Script.SetupScene(wink, gway);
			foreach (int x in Script.SayWait(gway, "Would you like a free sample?\nToday we have Wriggling Worm Cakes and Peppered Cricket Crackers.")) yield return 0;
			foreach (int x in Script.SayWait(wink, "No... thank you.")) yield return 0;
			Script.CleanupScene();
        }
	}
}
