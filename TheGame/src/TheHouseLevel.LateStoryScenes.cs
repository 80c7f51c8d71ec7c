/*
 * Late-story scenes for the house level, each written as an iterator that yields 0 once per frame
 * while it polls a transition, dialog box, fade or timer, so whoever steps the enumerator advances
 * the scene by one frame per step. Most scenes keep the same order: Script.SetupScene, FrameScene,
 * SignalGo with a wait for the transition, a run of dialog lines each waited out,
 * Bravelix.AdvanceStory with one story step, then Script.CleanupScene. Sub-scripts such as
 * ShowTextsScript and TickDaySubScript are drained with foreach, so each of their frames passes up
 * through the calling scene. BedtimeScene4 uses its own setup and cleanup pair around a comic
 * flashback, and the ending scene hands off to the credits and a finger game state before exiting
 * the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame
{
    /// <summary>
    /// This class contains bits of script for the stages of the house level.
    /// </summary>
    public static partial class TheHouseLevel
    {
        #region Cutscenes and Functions

        #region Game Cutscenes	

        /// <summary>
        /// The flashback plays only when a current day exists and Winkali.progress has reached that
        /// day's winkMin; for example, winkMin 3 with progress 2 skips straight to cleanup, while
        /// progress 3 plays it.
        /// </summary>
        public static IEnumerable<int> BedtimeScene4()
        {
            Player bravelix = Player.ThePlayer;

            // First, snap back to normal positions, transition, etc.
            SetupReturnFromGameScene();
            // Dialog starts only once the transition started by SetupReturnFromGameScene has
            // finished.
            while (ScreenTransition.IsInTransition)
                yield return 0;

            BravelixDay currentDay = Bravelix.GetCurrentDay();
            // A null day skips the whole flashback, so a day with no BravelixDay entry gets only the
            // setup and cleanup.
            if (currentDay != null && Winkali.progress >= currentDay.winkMin)
            {
                // Play scary dialog:
                Sound.FadeOutAndStopMusic(2);
                // Each line is shown and the scene yields frames until IsWaitingForContinue
                // clears, so the lines appear one at a time in this order.
                Dialog.SayAndContinue(bravelix, "I can't keep playing tonight. It's freaking me out.");
                while (Dialog.IsWaitingForContinue)
                    yield return 0;

                Dialog.SayAndContinue(bravelix, "What is going on?\nThe answer to Jang-La's riddle was just like what Old Bravelix said.");
                while (Dialog.IsWaitingForContinue)
                    yield return 0;

                Dialog.SayAndContinue(bravelix, "Why do things from my life show up in this game?");
                while (Dialog.IsWaitingForContinue)
                    yield return 0;

                Dialog.SayAndContinue(bravelix, "I never heard of it until...\n");
                while (Dialog.IsWaitingForContinue)
                    yield return 0;

                // Fade out
                ScreenTransition.DoStandardScriptTransition();
                // The comic is started only after the screen is fully covered, so the switch from
                // the house to the comic happens out of sight.
                while (ScreenTransition.IsNotFullyObscured)
                    yield return 0;

                // The gate is set to 0 before Play; later it is raised to startBoxFadeTime while
                // the script waits for CurrentTime to reach that value, and it is cleared only
                // after the second narration line.
                ComicPlayer.SetGate(0);
                ComicPanel[] panels = { BravelixMenus.treasurePanel };
                // The completion callback stops the comic state, and the IsOnStack loop further
                // down waits for exactly that.
                ComicGameState.Play(panels, () =>
                {
                    ComicGameState.Stop();
                }
                    );
                yield return 0; // Wait a frame for the comic to start

                while (ScreenTransition.IsInTransition) // The script fader is still unstepping after it obscured
                    yield return 0;

                Dialog.SayByNameAndContinue("Bravelix", "That mysterious chest appeared on the doorstep...", Color.Magenta);
                while (Dialog.IsWaitingForContinue)
                    yield return 0;

                // Advance the opening screen up to the fade time
                ComicPlayer.SetGate(BravelixMenus.startBoxFadeTime);

                // The loop yields until the comic's CurrentTime has reached the fade time set as
                // the gate just above.
                while (ComicPlayer.CurrentTime < BravelixMenus.startBoxFadeTime - float.Epsilon)
                    yield return 0;

                Dialog.SayByNameAndContinue("Bravelix", "...with a download key.", Color.Magenta);
                while (Dialog.IsWaitingForContinue)
                    yield return 0;

                // Clearing the gate lets the comic run on; the scene then waits until the comic
                // state has left the stack, which happens when its completion callback calls Stop.
                ComicPlayer.ClearGate();
                while (ComicGameState.Instance.IsOnStack)
                    yield return 0;

                // SignalGo reveals the house again after the comic, and Bravelix's last line waits
                // for that reveal to finish.
                ScreenTransition.SignalGo();
                while (ScreenTransition.IsInTransition)
                    yield return 0;

                Dialog.SayAndContinue(bravelix, "A gift, I guess. Or a trick. But from who?");
                while (Dialog.IsWaitingForContinue)
                    yield return 0;
            }

            // Cleanup runs on both paths, whether the flashback played or was skipped.
            CleanupReturnFromGameScene();
        }

        /// <summary>
        /// A useful utility function for scripts with many small text boxes all from the same Dude...
        /// </summary>
        static IEnumerable<int> ShowTextsScript(string name, string[] texts)
        {
            // Each text is shown under the given name in gray and waited out before the next one.
            // An empty array yields no frames and ends at once.
            foreach (string text in texts)
            {
                Dialog.SayByNameAndContinue(name, text, Color.Gray);
                while (Dialog.IsWaitingForContinue)
                    yield return 0;
            }
        }

        /// <summary>
        /// Days 5, 6 and 7 share this shape and differ only in Dave's texts and the story step they
        /// record.
        /// </summary>
        public static IEnumerable<int> Day5StartScene()
        {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();
            Script.FrameScene(bravelix, true);

            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            // The foreach forwards each frame of the sub-script, and x is not used. The story
            // advances only after every text has been dismissed.
            foreach (int x in ShowTextsScript("Dave", new string[] { "Yo, I'm out front" }))
                yield return 0;
            Bravelix.AdvanceStory(Bravelix.StoryProgress.DaveOutFrontDay5);

            Script.CleanupScene();
        }

        public static IEnumerable<int> Day6StartScene()
        {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();
            Script.FrameScene(bravelix, true);

            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            // Three texts are shown in order, and each must be dismissed before the next one
            // appears.
            foreach (int x in ShowTextsScript("Dave", new string[] { "I'm out front", "Waiting...", "VERY PATIENTLY" }))
                yield return 0;
            Bravelix.AdvanceStory(Bravelix.StoryProgress.DaveOutFrontDay6);

            Script.CleanupScene();
        }

        public static IEnumerable<int> Day7StartScene()
        {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();
            Script.FrameScene(bravelix, true);

            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            foreach (int x in ShowTextsScript("Dave", new string[] { "I'm outside", "Get out here", "Stop crankin' it" }))
                yield return 0;
            // The story records DaveOutFrontDay7 only after the last of the three texts.
            Bravelix.AdvanceStory(Bravelix.StoryProgress.DaveOutFrontDay7);

            Script.CleanupScene();
        }

        /// <summary>
        /// Unlike days 5 to 7, this scene frames with false, has Mom speak, awards motivation and
        /// hands out a garden task.
        /// </summary>
        public static IEnumerable<int> Day8StartScene()
        {
            Player bravelix = Player.ThePlayer;
            Dude mom = AI.Get("Mom");

            Script.SetupScene();
            Script.FrameScene(bravelix, false);

            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            Dialog.SayAndContinue(bravelix, "Finally, a day off. I've never been so happy to have a day off.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(bravelix, "Jumbomart is soul crushing, but at least the bills are paid.\nMom doesn't care yet. But when the world doesn't end, she'll thank me.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            // Motivation rises by 3. If this call leaves a dialog waiting, the loop below holds
            // the scene until it is dismissed, so it cannot overlap Mom's request.
            Bravelix.AddMotivation(3, "from supporting Mom.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(mom, "Bravelix, can you plant something in the garden for me, please?");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // A blooming morning glory is given before the gardening story step is recorded, and
            // both happen after Mom's line has been dismissed.
            TheGarden.GiveFlower(GardenFlower.Species.MorningGlory, GardenFlower.Status.Bloom);
            Bravelix.AdvanceStory(Bravelix.StoryProgress.GotGardeningTask2);

            Script.CleanupScene();
        }

        public static IEnumerable<int> HangoverMorningScene()
        {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();

            // Bravelix is placed in bed and frozen on the last sleep frame before the fade, so the
            // morning opens with him already lying down.
            bravelix.TeleportToRefPoint(Map.GetRefPoint("Basement", "InBedPoint"));
            // The sleep animation is played without looping so that it stays on its final frame.
            bravelix.PlayAnimation(BravelixTemplate.sleepAnim.anim, LoopMode.NoLoop);
            Script.FrameScene(bravelix, true);

            // Fade out, snap back to normal positions, advance the story, transition back
            ScreenTransition.DoCutInFadeOutTransition();
            // TickDaySubScript runs under the cut-in fade, and its frames are forwarded one by one
            // until it completes; only then is the screen revealed.
            foreach (int x in TickDaySubScript())
                yield return 0;
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            // Dialog
            Dialog.SayAndContinue(bravelix, "Oh God.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            // Motivation falls by 3, followed by the same dialog wait as after the rise in
            // Day8StartScene.
            Bravelix.AddMotivation(-3, "from excruciating hangover.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            // Script.Wait keeps returning true until the time has passed, so this loop holds the
            // scene for half a second.
            while (Script.Wait(.5f))
                yield return 0;

            bravelix.FadeOut(0.5f);
            // Teleporting only while Bravelix is fully faded out hides the jump from bed to the spawn
            // point.
            while (!bravelix.IsFadingComplete)
                yield return 0;
            // The bed animation and the custom draw plane are cleared while he is invisible,
            // before the move to the basement spawn point.
            bravelix.StopContextualAnimation();
            bravelix.ClearCustomDrawPlane();
            bravelix.TeleportToRefPoint(Map.GetSpawnPoint("Basement", "Bravelix"));
            bravelix.FadeIn(0.5f);
            while (!bravelix.IsFadingComplete)
                yield return 0;

            Bravelix.AdvanceStory(Bravelix.StoryProgress.NinethDayStarted);

            Script.CleanupScene();
        }

        /// <summary>
        /// The music fade is started without a wait, so it runs over two seconds while the first
        /// dialog line is already showing.
        /// </summary>
        public static IEnumerable<int> NeedsNapScene()
        {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();

            Script.FrameScene(bravelix, true);
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            Sound.FadeOutAndStopMusic(2.0f);

            // Dialog
            Dialog.SayAndContinue(bravelix, "Where do I remember that song? I can almost remember...");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            Dialog.SayAndContinue(bravelix, "Ugh, this hangover is too much. I need to lay down.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // NeedsNap is recorded only after both lines have been dismissed.
            Bravelix.AdvanceStory(Bravelix.StoryProgress.NeedsNap);

            Script.CleanupScene();
        }

        public static IEnumerable<int> WakeFromNapScene()
        {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();

            // He starts this scene at the SitOnBed1 point and is moved to the basement spawn point
            // behind a half-second fade out and in.
            bravelix.TeleportToRefPoint(Map.GetRefPoint("Basement", "SitOnBed1"));
            Script.FrameScene(bravelix, true);

            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            Dialog.SayAndContinue(bravelix, "...I don't remember. I forgot the King's name.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            Dialog.SayAndContinue(bravelix, "What was his name?");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            bravelix.FadeOut(0.5f);
            while (!bravelix.IsFadingComplete)
                yield return 0;
            bravelix.ClearCustomDrawPlane();
            bravelix.TeleportToRefPoint(Map.GetSpawnPoint("Basement", "Bravelix"));
            bravelix.FadeIn(0.5f);
            while (!bravelix.IsFadingComplete)
                yield return 0;
            Bravelix.AdvanceStory(Bravelix.StoryProgress.WokeFromNap);

            Script.CleanupScene();
        }

        /// <summary>
        /// This scene frames nothing and records no story step: it shows a single line about the
        /// time capsule between setup and cleanup.
        /// </summary>
        public static IEnumerable<int> FindKingToyScene1()
        {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();

            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            Dialog.SayAndContinue(bravelix, "The time capsule should still be buried in the garden.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Script.CleanupScene();
        }

        public static IEnumerable<int> FindKingToyScene2()
        {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();

            // The pocket icon is loaded while the screen is fully covered, followed by a
            // half-second hold before the reveal.
            Script.FrameScene(bravelix, false);
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
                yield return 0;

            GarysPockets.kingToyIcon.LoadToPocket();

            while (Script.Wait(.5f))
                yield return 0;
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            // The item display is started and given one frame, in the same way as the comic
            // earlier, before IsOnStack is polled; the loop then waits until the display has
            // closed.
            GarysPockets.kingToyIcon.StartState();
            yield return 0;
            while (ShowPocketItemState.inst.IsOnStack)
                yield return 0;
            Dialog.SayAndContinue(bravelix, "Ryan. I named him after dad.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // FoundKingToy is recorded after the naming line, and ForceShow is the very last step,
            // after Script.CleanupScene.
            Bravelix.AdvanceStory(Bravelix.StoryProgress.FoundKingToy);

            Script.CleanupScene();
            GarysPockets.ForceShow(3);
        }

        /// <summary>
        /// This scene has no SignalGo or transition wait, so the first line appears as soon as the
        /// scene is framed; a one-second pause separates it from the second line.
        /// </summary>
        public static IEnumerable<int> Day10StartScene()
        {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();

            Script.FrameScene(bravelix, false);

            Dialog.SayAndContinue(bravelix, "Today it's back to Jumbomart. I really don't want to go.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            while (Script.Wait(1))
                yield return 0;
            Dialog.SayAndContinue(bravelix, "Winkali wouldn't worry so much. He'd just deal with it.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            Dialog.SayAndContinue(bravelix, "This game is making me feel nuts. Where is it going? I--\nNo. I can't think about it right now. I gotta go to work.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Bravelix.AdvanceStory(Bravelix.StoryProgress.DaveOutFrontDay10);

            Script.CleanupScene();
        }

        public static IEnumerable<int> GongSoundScene()
        {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();

            // The pulse effect starts before framing and the reveal and is not stopped anywhere in
            // this method.
            FullScreenEffects.StartPulse();

            Script.FrameScene(bravelix, true);

            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            Dialog.SayAndContinue(bravelix, "What is happening!?");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            Dialog.SayAndContinue(bravelix, "That sound. It sounds like it's at the front door.\nI don't feel so great.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Bravelix.AdvanceStory(Bravelix.StoryProgress.HeardGong);

            Script.CleanupScene();
        }

        /// <summary>
        /// The screen is left covered: cleanup, the story step and the map load all happen after
        /// the fade out, and this method never calls SignalGo.
        /// </summary>
        public static IEnumerable<int> FindMomWithTelescopeScene()
        {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();
            Script.FrameScene(bravelix, false);

            Dialog.SayAndContinue(bravelix, "There! She's at the cemetery!");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
                yield return 0;

            Script.CleanupScene();

            Bravelix.AdvanceStory(Bravelix.StoryProgress.SeenMomInTelescope);
            // The cemetery map is loaded as the last step, while the screen is still obscured.
            PlayGameState.Instance.LoadMap("cemetery");
        }

        /// <summary>
        /// The ending runs in phases: a first line, then a covered swap to the bench, Mom's lines
        /// with two-second pauses, a hug model swap, a camera rise, the story end, the credits, the
        /// finger state and finally the game exit.
        /// </summary>
        public static IEnumerable<int> BravelixAndMomEndingScene()
        {
            Player bravelix = Player.ThePlayer;
            Dude mom = AI.Get("Mom");
            Script.SetupScene();

            // Initial scene specks for the start of the scene
            Script.FrameScene(bravelix, mom, false);
            Dialog.SayAndContinue(bravelix, "Mom?");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
                yield return 0;

            // Hide Bravelix and swap the bench models.
            bravelix.CutToFadeValue(0);
            // Bravelix is cut to zero fade before the move to the bench, and the bench model with Mom
            // is swapped for the one showing both, all while the screen is covered.
            bravelix.TeleportToRefPoint(Map.GetRefPoint(null, "BenchPoint1"));
            Map.SetPlacementVisible(null, "cemeteryBenchMomModel", false);
            Map.SetPlacementVisible(null, "cemeteryBench2Model", true);


            // Both characters are framed again after the swap, and the next music starts just
            // before the reveal.
            Script.FrameScene(bravelix, mom, true);
            Sound.PlayNextMusic(false, 30);
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            while (Script.Wait(2))
                yield return 0;
            Dialog.SayAndContinue(mom, "I know.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            while (Script.Wait(2))
                yield return 0;
            Dialog.SayAndContinue(mom, "It's not over yet.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            while (Script.Wait(2))
                yield return 0;
            Dialog.SayAndContinue(mom, "But I miss him so much.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            while (Script.Wait(2))
                yield return 0;

            // This model swap happens with the screen visible, two seconds after Mom's last line.
            Map.SetPlacementVisible(null, "cemeteryBench2Model", false);
            Map.SetPlacementVisible(null, "cemeteryBenchHugModel", true);

            while (Script.Wait(2))
                yield return 0;

            // Start moving the camera up
            CameraStack.ManualCam riseCam = new CameraStack.ManualCam();
            // The manual camera starts at the current camera world position, so the rise begins
            // with no jump.
            riseCam.focusPosition = Camera.WorldPosition;
            CameraStack.GotoCamera(riseCam);
            bool isRising = true;
            float minY = 0f;
            float riseYPerSecond = 0.4f;
            float minZoom = 0.8f;
            // The zoom rate is 0.02 per second, and Y moves by 0.4 per second.
            float zoomPerSecond = 0.1f / 5; // 0.1 distance over 5 seconds
            // Each frame, Y drops by dt times 0.4 and zoom by dt times 0.02, never below 0.8.
            // Starting at Y 2.0 and zoom 1.0, Y reaches 0 after about 5 seconds with zoom near
            // 0.9. A start at or below 0 ends after one frame, with Y set to 0.
            while (isRising)
            {
                float dt = Game.FrameDeltaTime;
                riseCam.focusPosition.Y -= dt * riseYPerSecond;
                // Math.Max holds the zoom at 0.8 once it gets there, even if the rise continues.
                Camera.Zoom = Math.Max(minZoom, Camera.Zoom - dt * zoomPerSecond);
                if (riseCam.focusPosition.Y < minY)
                {
                    // Y is set exactly to minY, so any overshoot from the last frame's step is
                    // removed before the loop exits.
                    riseCam.focusPosition.Y = minY; // Clamp
                    isRising = false;
                }
                yield return 0; // wait for a frame to pass
            }

            // TheEnd is recorded only after the camera has stopped rising.
            Bravelix.AdvanceStory(Bravelix.StoryProgress.TheEnd);

            while (Script.Wait(2))
                yield return 0;

            // The closing line has a null speaker, and the motivation-up sound sequence starts
            // while it is showing.
            Dialog.SayAndContinue(null, "Thank you for playing.");
            Sound.PlaySequence(TheGaryverse.motivationUpSequence);
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // isEndOfGame is set on the credits state before it is shown.
            CreditsGameState.inst.isEndOfGame = true;
            CreditsGameState.Show();

            while (Script.Wait(3))
                yield return 0;

            // Music repeat is switched off, and the scene waits for the character credits, five
            // more seconds and then for the music to stop before moving on.
            Sound.IsMusicRepeating = false;
            while (CreditsGameState.inst.IsShowingCharacters)
                yield return 0;

            while (Script.Wait(5))
                yield return 0;

            while (!Sound.IsMusicStopped)
                yield return 0;

            FingerGameState.inst.isEndOfGame = true;
            // The chosen finger is reset to -1 before the state starts. One frame is yielded so
            // the state starts before RaiseHand, and then the scene waits until HeGotAnyFinger
            // reports true.
            FingerGameState.chosenFingerIndex = -1;
            Game.StartState(FingerGameState.inst);
            yield return 0;
            FingerGameState.inst.RaiseHand();
            while (!FingerGameState.HeGotAnyFinger)
                yield return 0;

            while (Script.Wait(1.5f))
                yield return 0;

            // After ExitSafely, the endless loop keeps yielding, so this enumerator never
            // completes and no caller moves past the ending while the exit proceeds.
            Game.ExitSafely();
            while (true)
                yield return 0;
        }

        #endregion

        #endregion
    }
}
