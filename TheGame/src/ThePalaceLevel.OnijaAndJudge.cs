/*
 * Cutscene coroutines for the palace level. Each method is an iterator that yields 0 once per
 * frame while it waits on dialog, timers, screen transitions or comic playback, so whatever
 * advances it each frame drives the scene. WinkMeetsOnija runs Onija's speech and ends by starting
 * a fight. TheJudgeAppears steps a comic timeline through gates and loops, fades out a looping
 * sound, offers a two-way choice and advances story progress. The two Labalaba scenes stage short
 * four-person exchanges, and each one pairs Script.SetupScene with Script.CleanupScene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame
{
    public static partial class ThePalaceLevel
    {
        static IEnumerable<int> WinkMeetsOnija()
        {
            Player wink = Player.ThePlayer;
            Dude onija = AI.Get("Onija");

            Script.SetupScene();

            var thingsInScene = new List<Thing>();
            thingsInScene.Add(wink);
            thingsInScene.Add(onija);
            // Framing takes several frames, so the loop below holds the first line back until it
            // is done.
            Dialog.FrameScene(thingsInScene);

            while (!Dialog.IsFrameSceneComplete())
                yield return 0;

            while (Script.Wait(0.5f))
                yield return 0;

            Dialog.SayAndContinue(onija, "This \"King\"... he was no creator. No great leader. Only another trickster. An illusionist.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            while (Script.Wait(0.5f))
                yield return 0;

            // A direction of (0,1) turns Onija toward positive y between the two lines.
            onija.FaceDirection = new Vector2(0,1);

            while (Script.Wait(0.5f))
                yield return 0;

            Dialog.SayAndContinue(onija, "This world is his game. Nothing here matters.\nIt is only a reflection of a true life.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            while (Script.Wait(0.5f))
                yield return 0;

            // The next track starts with the last line rather than after it is dismissed.
            Sound.PlayNextMusic();
            Dialog.SayAndContinue(onija, "We have played enough. Let us end this now.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            ScreenTransition.DoBattleTransition();

            while (ScreenTransition.IsNotFullyObscured)
                yield return 0;

            // Teardown waits until the battle transition fully hides the screen, so the scene is
            // not visibly removed.
            Script.CleanupScene();

            // Begin the fight
            FightGameState.StartFight(FightGameState.onijaFight, FightGameState.superWinkParty);
        }

        /// <summary>
        /// Each stage sets a gate time, polls ComicPlayer.CurrentTime until playback reaches it,
        /// then sets a loop gate, so playback and dialog advance in step.
        /// </summary>
        public static IEnumerable<int> TheJudgeAppears()
        {
            int chosenIndex = 0;

            ComicPlayer.SetGate(0);

            Sound.FadeOutAndStopMusic();
            // Music must be fully stopped before the next track starts with no fade-in.
            while (!Sound.IsMusicStopped)
                yield return 0;

            // The sound is acquired once here and released at the very end only if it is non-null.
            Clunky.SoundEffectContent glowDroneSound = SoundEffectDepot.AcquireSound("absorb1");
            Sound.PlayNextMusic(fadeIn: 0);

            ComicPlayer.SetGate(BravelixMenus.judgeGlowPulseStart);
            // Subtracting float.Epsilon lets the wait end when CurrentTime exactly equals the gate
            // time.
            while (ComicPlayer.CurrentTime < BravelixMenus.judgeGlowPulseStart - float.Epsilon)
                yield return 0;
            // Playback loops from start plus two pulses back to start; with a start of 10 and a
            // pulse of 0.5 it repeats 10 to 11.
            ComicPlayer.SetLoopGate(BravelixMenus.judgeGlowPulseStart + 2 * BravelixMenus.judgePulseTime, BravelixMenus.judgeGlowPulseStart);

            Dialog.SayByNameAndContinue("The Judge", "Bravelix...", Color.Gray);
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            ComicPlayer.SetGate(BravelixMenus.judgeRevealMomTime);
            // The drone starts one twelfth of a second before the reveal, so a reveal at 20 starts
            // it at about 19.917.
            while (ComicPlayer.CurrentTime < BravelixMenus.judgeRevealMomTime - 1.0f / 12.0f)
                yield return 0;

            SoundEffectInstance loopingDroneInstance = Sound.PlayAndKeepInstance(glowDroneSound, loop: true);

            while (ComicPlayer.CurrentTime < BravelixMenus.judgeRevealMomTime - float.Epsilon)
                yield return 0;
            ComicPlayer.SetLoopGate(BravelixMenus.judgeRevealMomTime + 2 * BravelixMenus.judgePulseTime, BravelixMenus.judgeRevealMomTime);

            // When no instance came back, the fade and stop are skipped.
            if (loopingDroneInstance != null)
            {
                while (Script.Wait(2.0f))
                {
                    // Each frame removes half the frame time from the volume, so a volume of 1
                    // reaches 0 over the two-second wait; Math.Max keeps it from going negative.
                    loopingDroneInstance.Volume = Math.Max(0, loopingDroneInstance.Volume - Game.FrameDeltaTime / 2);
                    yield return 0;
                }
                Sound.StopAndRelease(ref loopingDroneInstance);
            }

            Dialog.SayByName("The Judge", "Your mother will be gone soon.\nAre you ready to stand on your own?", Color.Gray);
            // -1 marks that no choice has been made yet; the callback stores 0 for "Yes." and 1
            // for "No.".
            chosenIndex = -1;
            Dialog.OfferChoices(new[] { "Yes.", "No." }, i => chosenIndex = i);

            // The requirement of 30 is placed on choice index 0, the "Yes." option.
            Bravelix.SetChoiceMotivationRequirement(0, 30);
            while (chosenIndex == -1)
                yield return 0;

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // Story progress advances whichever option was picked.
            Winkali.AdvanceStory(Winkali.StoryProgress.FacedJudge);

            // Wait until blinking is done.
            ComicPlayer.SetGate(BravelixMenus.judgeBlinkOutTime + 0.5f);
            while (ComicPlayer.CurrentTime < BravelixMenus.judgeBlinkOutTime + 0.5f - float.Epsilon)
                yield return 0;

            FullScreenEffects.StartPulse();
            IsoRender.shatterEverything = true;
            // The current mode is saved so that the game only returns to full screen after the
            // popup if it was full screen before.
            bool isFullScreen = TheGraphics.IsFullScreen;
            if (isFullScreen)
                TheGraphics.SetFullScreen(false);
            Popup.OhShit("The game thread has terminated.");
            if (isFullScreen)
                TheGraphics.SetFullScreen(true);
            ComicPlayer.ClearGate();

            // The instance was already stopped and released above, so only the acquired sound
            // remains to release.
            if (glowDroneSound != null)
                SoundEffectDepot.ReleaseSound(ref glowDroneSound);
        }

        static IEnumerable<int> LabalabasNameCalling(Player wink, Dude d)
        {
            Dude kamal = AI.Get("Kamal");
            // The match must have the Labalaba template and be a different dude from d; if there
            // is none, the scene ends before setup, so no cleanup is needed.
            var labalaba = AI.nonPlayerDudes.FirstOrDefault(dud => dud.templateID == "Labalaba" && dud != d);
            if (labalaba == null)
                yield break;

            Script.SetupScene();

            var thingsInScene = new List<Thing>();
            thingsInScene.Add(wink);
            thingsInScene.Add(d);
            thingsInScene.Add(labalaba);
            thingsInScene.Add(kamal);
            Dialog.FrameScene(thingsInScene);

            // Each SayWait is run to completion, passing on one yield per frame, so the lines play
            // strictly in order.
            foreach (int i in Script.SayWait(d, "Listen to me, Lady Kamal!"))
                yield return 0;
            foreach (int i in Script.SayWait(labalaba, "No! Listen to me!"))
                yield return 0;
            foreach (int i in Script.SayWait(d, "Lady Kamal! This one will not let me speak!"))
                yield return 0;
            foreach (int i in Script.SayWait(kamal, "I am listening. Please, no fighting."))
                yield return 0;

            Script.CleanupScene();
        }

        /// <summary>
        /// Uses the same lookup, early exit and framing as LabalabasNameCalling, with a shorter
        /// exchange.
        /// </summary>
        static IEnumerable<int> LabalabasWallowingInSelfLoathing(Player wink, Dude d)
        {
            Dude kamal = AI.Get("Kamal");
            var labalaba = AI.nonPlayerDudes.FirstOrDefault(dud => dud.templateID == "Labalaba" && dud != d);
            if (labalaba == null)
                yield break;

            Script.SetupScene();

            var thingsInScene = new List<Thing>();
            thingsInScene.Add(wink);
            thingsInScene.Add(d);
            thingsInScene.Add(labalaba);
            thingsInScene.Add(kamal);
            Dialog.FrameScene(thingsInScene);

            foreach (int i in Script.SayWait(d, "Shut up! Lady Kamal hates you!"))
                yield return 0;
            foreach (int i in Script.SayWait(labalaba, "She does not! Is that true my Lady?"))
                yield return 0;
            foreach (int i in Script.SayWait(kamal, "I love you all. Be calm, my sweethearts."))
                yield return 0;

            // Reached only when the setup above ran, keeping setup and cleanup paired.
            Script.CleanupScene();
        }
    }
}
