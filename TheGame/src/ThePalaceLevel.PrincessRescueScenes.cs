/*
 * Two cutscene coroutines for the palace level, each returning IEnumerable<int> and yielding 0
 * whenever it must wait for the caller to step it again. Both follow the same path: look up the
 * actors by name, call Script.SetupScene, place and fade actors, frame the shot, then play dialog
 * lines and wait on flags after each one. They end the same way too: advance story progress, cover
 * the screen with a transition, call Script.CleanupScene and load the "house" map. Boy plays
 * Onija's confrontation with the Princess. TharGirl plays the rescue, an optional garden reward, a
 * branching conversation and a timed song.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Clunky;

namespace TheGame
{
    /// <summary>
    /// Cutscenes played in the palace level.
    /// </summary>
    public static partial class ThePalaceLevel
    {
        /// <summary>
        /// Ipo and Agridge start hidden at the "...Princess1" points and only fade in after Onija's
        /// first line, while Onija and both mages fade in from the start.
        /// </summary>
        static IEnumerable<int> Boy()
        {
            Player winkali = Player.ThePlayer; // So we can talk
            Dude ipo = AI.Get("Ipo");
            Dude agridgeGuard = AI.Get("Agridge");
            Dude wallyPrincess = AI.Get("The Princess");
            Dude onija = AI.Get("Onija");
            Dude eenaMage1 = AI.Get("Eena Mage 1");
            Dude eenaMage2 = AI.Get("Eena Mage 2");

            // Setup comes before any actor is moved or faded, and it is paired with
            // Script.CleanupScene at the end, just before the map change.
            Script.SetupScene();
            
            // CutToFadeValue sets the fade at once, so Ipo and Agridge are invisible from the
            // first frame, unlike FadeIn, which takes 0.5.
            ipo.CutToFadeValue(0);
            agridgeGuard.CutToFadeValue(0);
            ipo.TeleportToRefPoint(Map.GetRefPoint(null, "IpoNearPrincess1"));
            agridgeGuard.TeleportToRefPoint(Map.GetRefPoint(null, "AgridgeNearPrincess1"));
            onija.FadeIn(0.5f);
            eenaMage1.FadeIn(0.5f);
            eenaMage2.FadeIn(0.5f);
            List<Thing> sceneDudes = new List<Thing>();
            // Only listed thing get framed for the scene; other objects (like Winkali's spear) might interfere with distant shots,
            // so we deliberately exclude them.
            sceneDudes.Add(onija);
            sceneDudes.Add(wallyPrincess);
            sceneDudes.Add(eenaMage1);
            sceneDudes.Add(eenaMage2);
            Dialog.FrameScene(sceneDudes, false);

            Dialog.SayAndContinue(onija, "Reveal him to me now, Princess, and I will spare you!");
            // Every SayAndContinue is followed by this loop, which yields until the line is
            // continued; without it, the next Say would run in the same step and replace the line
            // before it could be read.
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            ipo.FadeIn(0.5f);
            agridgeGuard.FadeIn(0.5f);
            Dialog.SayAndContinue(eenaMage1, "Searched every rock, m'lord.\nNo King, crown, or spear in sight.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(wallyPrincess, "You will not find him.\nHe could be anywhere in this world or another.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(onija, "Do not test me!\nMy hatred for your father burns deep in my guts!");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(wallyPrincess, "You hide behind your rage, but you know that he is gone.\nFace the truth, or you are no better than him.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(onija,"So be it. I shall ring the Beacon.\nThen we will all face judgement.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(wallyPrincess, "You must not! The Beacon summons a merciless evil!");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(onija, "I have heard enough of her. Return her to her chamber.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            onija.FadeOut(0.5f);
            Sound.PlaySequence(TheGaryverse.exitStepsSequence);
            // The scene waits for Onija's fade to end, then a further half second, because
            // Script.Wait returns true while its time is still running.
            while (!onija.IsFadingComplete) { yield return 0; }
            while (Script.Wait(0.5f)) { yield return 0; }
            // The camera switches from the group framing to Winkali alone for his line.
            Script.FrameScene(winkali, false);
            Dialog.SayAndContinue(winkali, "Now is our chance to save the Princess!");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            // FoundPrincessInForest is recorded here, before the music stops and before the
            // transition and map load.
            Winkali.AdvanceStory(Winkali.StoryProgress.FoundPrincessInForest);
            Sound.StopMusicImmediately();
            // A null speaker with a sound gives an unattributed line that plays the phone buzz.
            Dialog.SayAndContinue(null, "(Phone buzzing)", GarysPhone.buzzSound);
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            // Cleanup and the map load wait until the screen is fully covered, so the change of
            // map is not seen.
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) { yield return 0; }

            Script.CleanupScene();
            PlayGameState.Instance.LoadMap("house");
        }

        /// <summary>
        /// Unlike Boy, this scene sets Ipo and Agridge fully visible at once and also moves
        /// Winkali, all to the "...Princess2" points.
        /// </summary>
        static IEnumerable<int> TharGirl()
        {
            Player winkali = Player.ThePlayer;
            Dude ipo = AI.Get("Ipo");
            Dude agridgeGuard = AI.Get("Agridge");
            Dude wallyPrincess = AI.Get("The Princess");

            Script.SetupScene();

            ipo.CutToFadeValue(1);
            agridgeGuard.CutToFadeValue(1);
            ipo.TeleportToRefPoint(Map.GetRefPoint(null, "IpoNearPrincess2"));
            agridgeGuard.TeleportToRefPoint(Map.GetRefPoint(null, "AgridgeNearPrincess2"));
            winkali.TeleportToRefPoint(Map.GetRefPoint(null, "WinkNearPrincess2"));
            List<Thing> sceneDudes = new List<Thing>();
            // Only listed thing get framed for the scene; other objects (like Winkali's spear) might interfere with distant shots,
            // so we deliberately exclude them.
            sceneDudes.Add(winkali);
            sceneDudes.Add(ipo);
            sceneDudes.Add(agridgeGuard);
            sceneDudes.Add(wallyPrincess);
            // Here the framing call passes true, where Boy passes false.
            Dialog.FrameScene(sceneDudes, true);
            // The scene releases the screen transition and waits for it to finish before any
            // dialog starts.
            ScreenTransition.SignalGo();
            
            // Wait for the screen transition
            while (ScreenTransition.IsInTransition) { yield return 0; }

            // The music fade of 2 and the ambient fade-down begin while the first lines are still
            // to come.
            Sound.FadeOutAndStopMusic(2); // Start quieting down before the princess shows up
            AmbientPlayer.FadeDown();
                
            // The reward only plays if a Venus flytrap exists in the garden and is not dead; a
            // null result skips it.
            GardenFlower venus = TheGarden.GetFlower(GardenFlower.Species.VenusFlytrap);
            if (venus != null && !venus.IsDead)
            {
                Dialog.SayAndContinue(null, "A spirit of the Sacred Garden is impressed by your performance.");
                while (Dialog.IsWaitingForContinue) { yield return 0; }
            
                ShowFlowerState.MagicSprout(GardenFlower.Species.Cactus, false);
                // This single unconditional yield means IsOnStack is first polled one step after
                // MagicSprout is called, not in the same step.
                yield return 0;
                while (ShowFlowerState.inst.IsOnStack) { yield return 0; }
            }

            Dialog.SayAndContinue(wallyPrincess, "Thank you Winkali, Agridge... Ipo...");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            while (Script.Wait(0.5f)) { yield return 0; }
            Dialog.SayAndContinue(wallyPrincess, "...but I must return to Onija, to convince him to stand down.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(ipo, "You musn't!\nMy lady, I am sworn to protect you.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(wallyPrincess, "Ipo, my bodyguard, I am sorry.\nYou shine with a blinding hope.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(wallyPrincess, "So you must let me go. For I am dying.\nLike all of the King's creations, I shall wither without him.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(wallyPrincess, "I am not truly the King's daughter. I am his creation.\nCreated in your image, Ipo.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(wallyPrincess, "We lied to you. Ipo, the King took you as a child to be my template,\njust as Winkali will be the template for my husband.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(winkali, "...Then your love for me was a ruse.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            // Say, unlike SayAndContinue, has no continue wait here, so the line stays up while
            // the choices below are offered.
            Dialog.Say(wallyPrincess, "Our love is real, but you are only human.\nThe King promised to create a more perfect version of you.");

            // A value of -1 marks that no choice has been made yet; the callback overwrites it
            // with the picked index, 0 or 1.
            int chosenIndex = -1;
            Dialog.OfferChoices(new string[] { "I am still your friend.", "Our love was never real.", }, i => chosenIndex = i);
            while (chosenIndex == -1) { yield return 0; } // await decision
            // After a choice, the scene also waits for any pending continue before it moves on.
            while (Dialog.IsWaitingForContinue) { yield return 0; }

            
            // Only index 0 gives the warm reply; any other index falls through to the else branch.
            if (chosenIndex == 0)
            {
                Dialog.SayAndContinue(wallyPrincess, "And I am always yours, Winkali.");
                while (Dialog.IsWaitingForContinue) { yield return 0; }
            }
            else
            {
                Dialog.SayAndContinue(wallyPrincess, "You are wrong, Winkali.");
                while (Dialog.IsWaitingForContinue) { yield return 0; }
            }
            

            Dialog.SayAndContinue(agridgeGuard, "Princess, you must tell us the King's name!\nOur Augur Egg will reveal his location if only we know his name.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            // This line is also shown without a continue wait, so it stays visible under the
            // question menu that follows.
            Dialog.Say(wallyPrincess, "His name? He... he has never revealed it. I know him only as \"The King\".\nHe keeps his secrets even from me.");
            // The index is reset so the question loop below starts with no choice made.
            chosenIndex = -1;

            // Questions repeat until "Goodbye" (index 2) is picked. For example, picking 1, then
            // 0, then 2 plays the Beacon answer, then the creation answer, then leaves the loop.
            while (chosenIndex != 2)
            {
                // The index is cleared on each pass, so the wait below blocks until a fresh pick;
                // otherwise the last answer would be reused at once.
                chosenIndex = -1;
                Dialog.OfferChoices(new string[] { "Why did the King create you?", "What does the Beacon summon?", "Goodbye, Princess." }, i => chosenIndex = i);
                while (chosenIndex == -1) { yield return 0; } // await decision
                while (Dialog.IsWaitingForContinue) { yield return 0; }

                // While skipping, the choice is forced to 2, so the loop ends after this pass
                // whatever was picked.
                if (Script.isSkipping)
                    chosenIndex = 2;

                switch (chosenIndex)
                {
                    case 0:
                        Dialog.SayAndContinue(wallyPrincess, "He promised that my future prince and I would inherit his kingdom.\nHe has grown tired of the crown.");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }
                        break;
                    case 1:
                        Dialog.SayAndContinue(wallyPrincess, "The Beacon summons the Judge.\nIt is said that the Judge will be the end of this world.");
                        while (Dialog.IsWaitingForContinue) { yield return 0; } 
                        Dialog.SayAndContinue(wallyPrincess, "I do not know why Onija wants to ring the Beacon,\nexcept to destroy us all out of spite for the King.");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }
                        break;
                    // Index 2 needs no reply here; it only ends the loop through its condition.
                    default:
                        break;
                }
            }
            Dialog.SayAndContinue(wallyPrincess, "The King once told me that you are special, Winkali.\nYou are guided by a spirit from another world.");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            Dialog.SayAndContinue(wallyPrincess, "He said in dire times I should sing you this song,\nso that your guiding spirit would hear it...");
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            
            // The sample plays, then the scene waits three seconds before the song starts.
            Sound.Play(ThePrincessTemplate.lookIntoSample);
            while (Script.Wait(3)) { yield return 0; }

            Sound.Play(ThePrincessTemplate.princessSong);
                
            // The lyrics use Say with fixed waits instead of continue, so they follow the song on
            // timers: 4.5 + 5 + 4.5 + 6 = 20 seconds after the song begins.
            Dialog.Say(wallyPrincess,"You might find you're not as strong as you think you are");
            while (Script.Wait(4.5f)) { yield return 0; }
            Dialog.Say(wallyPrincess,"You might find you're not as nice as your mother says");
            while (Script.Wait(5)) { yield return 0; }
            Dialog.Say(wallyPrincess,"But you're worth much more than you care to act");
            while (Script.Wait(4.5f)) { yield return 0; }
            Dialog.Say(wallyPrincess,"You might find a reason\nYou might find yourself");
            while (Script.Wait(6)) { yield return 0; }
            // HeardPrincessSong is recorded only after the last lyric's wait, so a skipped loop
            // still reaches it.
            Winkali.AdvanceStory(Winkali.StoryProgress.HeardPrincessSong);

            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) { yield return 0; }

            Script.CleanupScene();
            // FadeUp runs after cleanup and undoes the FadeDown called earlier in this scene.
            AmbientPlayer.FadeUp();
            PlayGameState.Instance.LoadMap("house");
        }
    }
}
