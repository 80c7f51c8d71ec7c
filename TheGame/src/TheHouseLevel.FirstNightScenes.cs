/*
 * Two coroutine scene scripts for the house level. Each yields 0 once per step and waits on
 * transition, fade, timer or dialog flags before going on, so whatever drives the iterator resumes
 * it step by step. The first script stages the family visit. It places and hides the visitors and
 * fades them in one at a time with step sounds. It then runs three spoken choice rounds that can
 * add motivation and a final unspoken round, fades everyone out, advances the story and unloads
 * two visitors. The second runs after returning from the game: it either forces bedtime once the
 * day's limit is reached or lets the player pick between bed and reloading the game map.
 */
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
        /// Locals such as chosenIndex live in the iterator's state, so lambdas that set them during
        /// one step are seen by the loops in later steps.
        /// </summary>
        public static IEnumerator<int> ScriptFirstTimeInHouseScene()
        {
            Player player = Player.ThePlayer;
            Dude mom = AI.Get("Mom");
            Dude megan = AI.Get("Megan");
            Dude david = AI.Get("Dave");
            // Scene setup comes before any character is placed or hidden, and the script ends only
            // through CleanupScene at the bottom.
            Script.SetupScene();
            mom.TeleportToRefPoint(Map.GetSpawnPoint(null, "Mom")); // teleport mom to spawn location specified inside game data
            mom.PlayAnimation(Locomotion.GetDirectionalAnim(MomTemplate.sitAnims, Locomotion.AnimDirection.Front).anim, LoopMode.Loop);
            megan.PlayAnimation(MeganTemplate.sitR.anim, LoopMode.Loop);
            megan.TeleportToRefPoint(Map.GetRefPoint("Basement", "SitOnBed1"));
            megan.SetCustomDrawPlaneInFrontOf("Basement", "bravelixBedModel");
            var chair = GarysChair.TheChair;
            chair.SitFaceBack();
            var desktop = GarysDesktop.TheDesktop;
            desktop.CurrentMode = GarysDesktop.Mode.ProgressBar;
            desktop.progressBarRatio = 0.1f;
            // The three visitors start at fade 0 so they are hidden when the transition reveals
            // the room, and each can fade in on its own later.
            mom.CutToFadeValue(0);
            megan.CutToFadeValue(0);
            david.CutToFadeValue(0);
            // The frame is built once and includes the still-hidden visitors alongside the player.
            List<Thing> scene = new List<Thing>();
            scene.Add(player);
            scene.Add(mom);
            scene.Add(megan);
            scene.Add(david);
            Dialog.FrameScene(scene);
            // SignalGo lets the pending screen transition proceed, and the loop that follows waits
            // until it reports done.
            ScreenTransition.SignalGo();
            // wait for transition to complete
            while (ScreenTransition.IsInTransition) yield return 0;
            // initial pause
            while (Script.Wait(0.5f)) yield return 0;
            // fade in mom
            mom.FadeIn(0.5f);
            Sound.PlaySequence(TheGaryverse.enterStepsSequence);
            while (!mom.IsFadingComplete) yield return 0;
            // SayAndContinue raises IsWaitingForContinue until the player advances, and each loop
            // after it blocks on that flag.
            Dialog.SayAndContinue(mom, "Bravelix? Megan's here. And David, too.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            // small pause
            while (Script.Wait(0.5f)) yield return 0;
            chair.SitFaceFront();
            while (Script.Wait(0.5f)) yield return 0;
            // fade in megan
            megan.FadeIn(0.5f);
            Sound.PlaySequence(TheGaryverse.enterStepsSequence);
            while (!megan.IsFadingComplete) yield return 0;
            while (Script.Wait(0.5f)) yield return 0;
            // fade in david
            david.FadeIn(0.5f);
            Sound.PlaySequence(TheGaryverse.enterStepsSequence);
            while (!david.IsFadingComplete) yield return 0;
            // small pause
            while (Script.Wait(0.5f)) yield return 0;
            // Say, unlike SayAndContinue, is followed by choices rather than a continue wait, so
            // the choice callback is what releases the script.
            Dialog.Say(megan, "More video games, huh? Aren't you getting tired of those?");
            // -1 means no pick yet; the lambda stores the picked index, 0 to 2, and the loop spins
            // until then. The same local is reset to -1 before each later round so an earlier
            // answer cannot end that wait early.
            int chosenIndex = -1;
            string[] meganResponses = 
            {
                "Uh",
                "No...",
                "Video games are great!"
            };
            Dialog.OfferChoices(meganResponses, (int i) => chosenIndex = i);
            // Each round calls this again right after OfferChoices, with its own arguments for
            // that round.
            Bravelix.SetChoiceMotivationRequirement(2, 2);
            while (chosenIndex == -1) yield return 0;
            while (Dialog.IsWaitingForContinue) yield return 0;
            // Loading progress moves 0.1, 0.4, 0.6, 0.8, 0.9, 1.0 as the scene goes on, and
            // reaches 1.0 only after Bravelix's last line.
            desktop.progressBarRatio = 0.4f;
            // Indices 0 and 1 are the hesitant answers and add 1 motivation. The wait after it
            // passes at once unless AddMotivation leaves dialog waiting for continue.
            if (chosenIndex < 2)
            {
                Bravelix.AddMotivation(1, "from frustration.");
                while (Dialog.IsWaitingForContinue) yield return 0;
            }
            Dialog.SayAndContinue(mom, "Bravelix honey, are you going to work this week?");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(megan, "I thought Jumbomart laid you off.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.Say(mom, "What? You didn't tell me you lost your job.");
            chosenIndex = -1;
            string[] momResponses = 
            {
                "Well...",
                "They just haven't put me on the schedule in a while.",
                "Let's talk later, I'm about to play this new game.",
            };
            Dialog.OfferChoices(momResponses, (int i) => chosenIndex = i);
            Bravelix.SetChoiceMotivationRequirement(2, 2);
            while (chosenIndex == -1) yield return 0;
            while (Dialog.IsWaitingForContinue) yield return 0;
            desktop.progressBarRatio = 0.6f;
            // Same rule as the first round: index 0 or 1 adds 1 motivation, and index 2 adds
            // nothing.
            if (chosenIndex < 2)
            {
                Bravelix.AddMotivation(1, "from frustration.");
                while (Dialog.IsWaitingForContinue) yield return 0;
            }
            Dialog.SayAndContinue(mom, "Oh sweetie, don't worry. You're just a late bloomer.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(megan, "Dude, you're almost thirty. Bloom already.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(mom, @"Now don't forget you're watching your nephew tomorrow so get some sleep.
Isaac can be a handful.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.Say(david, "You're going to trust Bravelix with a kid? Sheesh.");
            chosenIndex = -1;
            string[] davidResponses = 
            {
                "I mean...",
                "It'll probably be fine.",
                "ALRIGHT! Please let me get back to my game.",
            };
            Dialog.OfferChoices(davidResponses, (int i) => chosenIndex = i);
            Bravelix.SetChoiceMotivationRequirement(2, 3);
            while (chosenIndex == -1) yield return 0;
            while (Dialog.IsWaitingForContinue) yield return 0;
            desktop.progressBarRatio = 0.8f;
            // This round adds 3 instead of 1, so hesitant answers in all three spoken rounds give
            // 1 + 1 + 3 = 5 motivation from this scene.
            if (chosenIndex < 2)
            {
                Bravelix.AddMotivation(3, "from frustration.");
                while (Dialog.IsWaitingForContinue) yield return 0;
            }
            while (Script.Wait(0.5f)) yield return 0;
            // The chair turns back between two half-second pauses before the last round of
            // remarks.
            chair.SitFaceBack();
            while (Script.Wait(0.5f)) yield return 0;
            desktop.progressBarRatio = 0.9f;
            Dialog.SayAndContinue(david, "I wouldn't even trust Bravelix with my car after he totaled his last one.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(mom, @"They're right, Bravelix. You gotta learn to be more responsible.
You know I won't be around forever.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.Say(megan, "All he ever does is play these games.");
            chosenIndex = -1;
            string[] bravelixResponses = 
            {
                "That's not...",
                "Oh boy.",
                "ENOUGH! EVERYBODY OUT!",
            };
            // Unspoken choices are not said when picked. The chosen text is spoken only after
            // everyone has left.
            Dialog.OfferUnspokenChoices(bravelixResponses, (int i) => chosenIndex = i);
            Bravelix.SetChoiceMotivationRequirement(2, Motivation.Strong);
            while (chosenIndex == -1) yield return 0;
            // Clears the other characters' lines once a pick is made, before the timed exits.
            Dialog.ClearNonPlayerSay();
            while (Script.Wait(1.0f)) yield return 0;
            // Visitors leave in the reverse of their arrival order, each one finishing its fade
            // before the next starts.
            david.FadeOut(0.5f);
            Sound.PlaySequence(TheGaryverse.exitStepsSequence);
            while (!david.IsFadingComplete) yield return 0;
            megan.FadeOut(0.5f);
            Sound.PlaySequence(TheGaryverse.exitStepsSequence);
            while (!megan.IsFadingComplete) yield return 0;
            while (Script.Wait(0.5f)) yield return 0;
            mom.FadeOut(0.5f);
            Sound.PlaySequence(TheGaryverse.exitStepsSequence);
            while (!mom.IsFadingComplete) yield return 0;
            chair.SitFaceFront();
            // chosenIndex is 0, 1 or 2 here because the earlier loop exits only after a pick.
            // Index 0 or 1 is spoken in full, while index 2 is cut short; for example, picking 1
            // says "Oh boy.".
            Dialog.SayAndContinue(player, chosenIndex == 2 ? "ENOU-" : bravelixResponses[chosenIndex]);
            while (Dialog.IsWaitingForContinue) yield return 0;
            desktop.progressBarRatio = 1.0f;
            // The story advances only after the whole exchange and the player's final line.
            Bravelix.AdvanceStory(Bravelix.StoryProgress.Introduced);
            // Mom stays loaded and is reset for later play: she is moved to the couch, made
            // visible with fade 1, seated facing back and drawn in front of the couch.
            mom.TeleportToRefPoint(Map.GetRefPoint("Floor1", "Couch1"));
            mom.CutToFadeValue(1);
            mom.PlayAnimation(Locomotion.GetDirectionalAnim(MomTemplate.sitAnims, Locomotion.AnimDirection.Back).anim, LoopMode.Loop);
            mom.SetCustomDrawPlaneInFrontOf("Floor1", "couch");
            // Megan's custom draw plane is cleared before the unload; both visitors are passed by
            // ref, so the call may change these locals.
            megan.ClearCustomDrawPlane();
            AI.UnloadNonPlayerDude(ref david);
            AI.UnloadNonPlayerDude(ref megan);
            // The chair is returned to standing before the scene cleanup.
            chair.Stand();
            Script.CleanupScene();
        }

        public static IEnumerator<int> ScriptTellBravelixToGoToBed()
        {
            Player player = Player.ThePlayer;
            // Unlike the first script, this one does not signal a transition itself; it sets up
            // the return scene and then waits for any transition already running.
            SetupReturnFromGameScene();
            while (ScreenTransition.IsInTransition) yield return 0;
            // if they've accomplished the day, just put the final statement here
            BravelixDay day = Bravelix.GetCurrentDay();
            // When the day's limit is already reached, the player gets no choice and this routine
            // takes the same cleanup path as going to bed.
            if (day != null && Winkali.progress >= day.winkMax)
            {
                Dialog.SayAndContinue(player, "I can't keep playing. It's too late.");
                while (Dialog.IsWaitingForContinue) yield return 0;
                CleanupReturnFromGameScene();
            }
            else
            {
                // say they need to be rested the next day - they can choose to quit (faded transition) and or continue playing
                Dialog.Say(player, @"Watching my nephew is going to be tough tomorrow.
I better get some sleep.");
                // Index 0 ends the night through the shared cleanup, and index 1 keeps playing.
                int chosenIndex = -1;
                string[] bravelixResponses = 
                {
                    "I'm done for tonight.",
                    "Just a little more.",
                };
                Dialog.OfferUnspokenChoices(bravelixResponses, (int i) => chosenIndex = i);
                while (chosenIndex == -1) yield return 0;
                // The prompt line is cleared before either branch runs.
                Dialog.Clear();
                // Index 1 ("Just a little more.") records that Bravelix did not go to bed on time and
                // reloads the game map behind a transition.
                if (chosenIndex == 1)
                {
                    // The screen must be fully obscured before the flag is set, the scene is
                    // cleaned up and the map is reloaded, so the switch happens behind the
                    // transition.
                    ScreenTransition.DoStandardScriptTransition();
                    while (ScreenTransition.IsNotFullyObscured)
                        yield return 0;
                    ScreenTransition.SignalGo();
                    // Marks that Bravelix did not go to bed on time; only this branch sets it.
                    Bravelix.wentToBedOnTime = false;
                    Script.CleanupScene();
                    // Reloads the game's current map through the play state rather than returning
                    // through the shared cleanup.
                    PlayGameState.Instance.LoadMap(Winkali.currentMap);
                }
                else
                    CleanupReturnFromGameScene();
            }
        }
    }
}
