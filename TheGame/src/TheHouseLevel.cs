/*
 * Registers the house, yard and cemetery trigger events, clickable interactions and ambient
 * sounds, and supplies the coroutine scripts they run. Each script is an IEnumerable<int> stepped
 * once per frame: yield return 0 waits a frame, and loops poll ScreenTransition, Dialog, fade and
 * game-state stack flags to put fades, teleports, dialog and board games in order. Most scripts
 * follow one pattern: SetupScene, cover the screen, change the world while it is hidden, SignalGo
 * to reveal, then CleanupScene. Shared state is the static story progress of Bravelix and Winkali.
 * Branches compare it against ordered enum stages, and AdvanceStory moves it forward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Clunky;

namespace TheGame {
    public static partial class TheHouseLevel {
        /// <summary>
        /// Loaded once in Init and played by TickDaySubScript between unloading and reloading the
        /// ambient sounds, so it marks the end of a day.
        /// </summary>
        public static SoundEffectContent dayOverSound;
        private static bool didGardenScene2Convo;
        /// <summary>
        /// Binds trigger names to scripts so that map regions with these names run them, defines
        /// the clickable things, and registers ambient sounds per map. It also resets both story
        /// progress values and the bedtime flag, so calling it starts the story over.
        /// </summary>
        public static void Init() {
            // Script.GetTriggerHandler wraps each coroutine so that entering a region named, for
            // example, "HouseStart" runs StartHouseScript.
            Map.eventDictionary.AddEvent(new TriggerEvent("HouseStart", Script.GetTriggerHandler(StartHouseScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("YardStart", Script.GetTriggerHandler(StartYardScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("CemeteryStart", Script.GetTriggerHandler(StartCemeteryScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("HouseStairs0To1", Script.GetTriggerHandler(Stairs0To1)));
            Map.eventDictionary.AddEvent(new TriggerEvent("HouseStairs1To0", Script.GetTriggerHandler(Stairs1To0)));
            Map.eventDictionary.AddEvent(new TriggerEvent("HouseStairs1To2", Script.GetTriggerHandler(Stairs1To2)));
            Map.eventDictionary.AddEvent(new TriggerEvent("HouseStairs2To1", Script.GetTriggerHandler(Stairs2To1)));
            Map.eventDictionary.AddEvent(new TriggerEvent("ApproachMomAtCemetery", Script.GetTriggerHandler(ApproachMomAtCemeteryScript)));

            {
                // The bed handler ignores the player argument and passes only the trigger to
                // StartOfDay.
                ClickableThingDefinition d = ClickableThing.Define("Go to bed", "GarysBed", (trigger, player) => StartOfDay(trigger));
                d.normalizedSpawnPoint.X = 0.9f;
                d.normalizedSpawnPoint.Y = 0.9f;
            }
            {
                ClickableThingDefinition d = ClickableThing.Define("Go outside", "FrontDoorExit", FrontDoorExit);
                d.normalizedSpawnPoint.Y = -0.8f;
            }
            {
                ClickableThingDefinition d = ClickableThing.Define("Go inside", "FrontDoorEnter", FrontDoorEnter);
                d.normalizedSpawnPoint.Y = 1.0f;
            }
            {
                // The steps are open only the morning after the nap, when the time capsule with the
                // king toy is found under them.
                ClickableThingDefinition d = ClickableThing.Define("Check under steps", "FrontSteps", (trigger, player) => { Player.ThePlayer.EndInteract(); return FindKingToyScene2(); });
                d.normalizedSpawnPoint.X = -1.25f;
                d.normalizedSpawnPoint.Y = 1.0f;
            }
            // Garden keeps the default spawn point, unlike the things above that set X or Y.
            ClickableThing.Define("Garden", "Garden", GardenInteract);
            {
                ClickableThingDefinition d = ClickableThing.Define("Look", "Telescope", TelescopeInteract);
                d.normalizedSpawnPoint.Y = -1.0f;
            }
            // DoLeave adds the Jumbomart back door sound when that map is loaded.
            ClickableThing.Define("Leave", "GoLeave", DoLeave);
            // These navigation labels run DoNothing, which only re-arms the trigger and releases
            // the interaction.
            ClickableThing.Define("Bedroom", "GoBedroom", DoNothing);
            ClickableThing.Define("Upstairs", "GoUpstairs", DoNothing);
            ClickableThing.Define("Downstairs", "GoDownstairs", DoNothing);
            ClickableThing.Define("Bathroom", "GoBathroom", DoNothing);
            // Both stories start at None, which StartHouseScript reads as the first day and
            // answers with BravelixIntro.
            Bravelix.progress = Bravelix.StoryProgress.None;
            Winkali.progress = Winkali.StoryProgress.None;
            Bravelix.wentToBedOnTime = false;
            // Path.Combine joins the folder and name with the platform separator before the depot
            // looks the sound up.
            dayOverSound = SoundEffectDepot.AcquireSound(Path.Combine("fight", "turnStart1"));
            // The last argument is a per-map condition, and null means no condition. The crickets
            // and birds pairs use opposite IsNightInRealLife tests, so only one of each pair
            // passes at any moment.
            AmbientPlayer.allSounds.Add(new AmbientSound("house", "suburbs1", 0.25f, true, null, null));
            AmbientPlayer.allSounds.Add(new AmbientSound("house", "crickets1", 0.1f, true, null, map => TheGaryverse.IsNightInRealLife()));
            AmbientPlayer.allSounds.Add(new AmbientSound("house", "birds1", 0.05f, true, null, map => !TheGaryverse.IsNightInRealLife()));
            AmbientPlayer.allSounds.Add(new AmbientSound("yard", "suburbs1", 0.75f, true, null, null));
            AmbientPlayer.allSounds.Add(new AmbientSound("yard", "birds1", 0.2f, true, null, map => !TheGaryverse.IsNightInRealLife()));
            AmbientPlayer.allSounds.Add(new AmbientSound("yard", "crickets1", 0.4f, true, null, map => TheGaryverse.IsNightInRealLife()));
            // The breeze entries pass false and AmbientPlayer.majorNotes, unlike the other
            // entries, which pass true and null.
            AmbientPlayer.allSounds.Add(new AmbientSound("yard", "breeze1", 0.08f, false, AmbientPlayer.majorNotes, null));
            AmbientPlayer.allSounds.Add(new AmbientSound("cemetery", "crickets1", 0.5f, true, null, null));
            AmbientPlayer.allSounds.Add(new AmbientSound("cemetery", "breeze1", 0.1f, false, AmbientPlayer.majorNotes, null));
        }


        /// <summary>
        /// The trigger is re-enabled so the thing can be clicked again. The method yields nothing,
        /// so the coroutine ends on its first step.
        /// </summary>
        public static IEnumerable<int> DoNothing(TriggerRegion trigger, object playerObject) {
            trigger.triggerEvent.isEnabled = true;
            Player.ThePlayer.EndInteract();
            yield break;
        }
        public static IEnumerable<int> DoLeave(TriggerRegion trigger, object playerObject) {
            trigger.triggerEvent.isEnabled = true;
            Player.ThePlayer.EndInteract();
            // Without the Jumbomart map loaded this is the same as DoNothing.
            if (Map.IsLoaded("jumbomart")) {
                Sound.Play(BravelixTemplate.jumboBackdoorSound, 1, 0, 0);
            }
            yield break;
        }
        /// <summary>
        /// Climbs from the basement to floor 1 behind a fast cover. Two footsteps play 0.2 seconds
        /// apart, the player is teleported, the camera is cut, and the screen is revealed. When
        /// progress is exactly HeardGong, the script waits for the reveal to finish and starts
        /// Script_WakeUp. Only the other branch calls CleanupScene here.
        /// </summary>
        public static IEnumerable<int> Stairs0To1(TriggerRegion trigger, object playerObject) {
            trigger.triggerEvent.isEnabled = true;
            Player player = playerObject as Player;
            Script.SetupScene();
            ScreenTransition.DoFastScriptTransition();
            // World changes must wait until the screen is fully covered, or the teleport would be
            // seen.
            while (ScreenTransition.IsNotFullyObscured) {
                yield return 0;
            }
            // The footstep is the first sound keyframe of the first walk animation. Its third
            // Sound.Play argument goes 0.5 and then 1 across the two steps.
            SoundEffectContent stepSound = BravelixTemplate.walkAnims[0].soundKeyframes[0].sound;
            Sound.Play(stepSound, BravelixTemplate.footstepVolume, 0.5f, 0);
            while (Script.Wait(0.2f)) {
                yield return 0;
            }
            Sound.Play(stepSound, BravelixTemplate.footstepVolume, 1, 0);
            RefPoint rp = Map.GetRefPoint("Floor1", "Stairs0To1Exit");
            // If the ref point is missing, the player stays where he is, but the screen is still
            // revealed and the scene ends normally.
            if (rp != null) {
                player.TeleportToRefPoint(rp);
                // Cut snaps the camera to the new position, so the reveal shows no pan across the
                // map.
                PlayGameState.Instance.gameCam.Cut();
            }
            ScreenTransition.SignalGo();
            while (Script.Wait(0.2f)) {
                yield return 0;
            }
            if (Bravelix.progress == Bravelix.StoryProgress.HeardGong) {
                // Script_WakeUp starts only after the reveal has fully ended.
                while (ScreenTransition.IsInTransition) {
                    yield return 0;
                }
                Script.StartScript(Script_WakeUp());
            }
            else {
                Script.CleanupScene();
            }
        }
        /// <summary>
        /// Goes down from floor 1 to the basement hall. Bravelix faces left before the cover, so he
        /// arrives already turned. There are three footsteps, 0.2 seconds apart, with the third
        /// argument going 1, 0.5 and 0, about 0.4 seconds in all. They are skipped when the walk
        /// animation has no sound.
        /// </summary>
        public static IEnumerable<int> Stairs1To0(TriggerRegion trigger, object playerObject) {
            trigger.triggerEvent.isEnabled = true;
            Player player = playerObject as Player;
            Script.SetupScene();
            player.FaceDirection = new Vector2(-1, 0);
            ScreenTransition.DoFastScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) {
                yield return 0;
            }
            SoundEffectContent stepSound = BravelixTemplate.walkAnims[0].soundKeyframes[0].sound;
            if (stepSound != null) {
                Sound.Play(stepSound, BravelixTemplate.footstepVolume, 1, 0);
                while (Script.Wait(0.2f)) {
                    yield return 0;
                }
                Sound.Play(stepSound, BravelixTemplate.footstepVolume, 0.5f, 0);
                while (Script.Wait(0.2f)) {
                    yield return 0;
                }
                Sound.Play(stepSound, BravelixTemplate.footstepVolume, 0, 0);
            }
            RefPoint rp = Map.GetRefPoint("BasementHall", "Stairs1To0Exit");
            if (rp != null) {
                player.TeleportToRefPoint(rp);
                PlayGameState.Instance.gameCam.Cut();
            }
            ScreenTransition.SignalGo();
            while (Script.Wait(0.2f)) {
                yield return 0;
            }
            Script.CleanupScene();
        }
        /// <summary>
        /// Climbs from floor 1 to floor 2 in the same way as Stairs0To1, without the HeardGong
        /// branch. The second, unconditional Cut also runs when the ref point is missing.
        /// </summary>
        public static IEnumerable<int> Stairs1To2(TriggerRegion trigger, object playerObject) {
            trigger.triggerEvent.isEnabled = true;
            Player player = playerObject as Player;
            Script.SetupScene();
            ScreenTransition.DoFastScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) {
                yield return 0;
            }
            SoundEffectContent stepSound = BravelixTemplate.walkAnims[0].soundKeyframes[0].sound;
            Sound.Play(stepSound, BravelixTemplate.footstepVolume, 0.5f, 0);
            while (Script.Wait(0.2f)) {
                yield return 0;
            }
            Sound.Play(stepSound, BravelixTemplate.footstepVolume, 1, 0);
            RefPoint rp = Map.GetRefPoint("Floor2", "Stairs1To2Exit");
            if (rp != null) {
                player.TeleportToRefPoint(rp);
                PlayGameState.Instance.gameCam.Cut();
            }
            PlayGameState.Instance.gameCam.Cut();
            ScreenTransition.SignalGo();
            while (Script.Wait(0.2f)) {
                yield return 0;
            }
            Script.CleanupScene();
        }
        /// <summary>
        /// Goes down from floor 2 to floor 1. Bravelix faces right first, and the three footsteps
        /// are paced as in Stairs1To0.
        /// </summary>
        public static IEnumerable<int> Stairs2To1(TriggerRegion trigger, object playerObject) {
            trigger.triggerEvent.isEnabled = true;
            Player player = playerObject as Player;
            Script.SetupScene();
            player.FaceDirection = new Vector2(1, 0);
            ScreenTransition.DoFastScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) {
                yield return 0;
            }
            SoundEffectContent stepSound = BravelixTemplate.walkAnims[0].soundKeyframes[0].sound;
            if (stepSound != null) {
                Sound.Play(stepSound, BravelixTemplate.footstepVolume, 1, 0);
                while (Script.Wait(0.2f)) {
                    yield return 0;
                }
                Sound.Play(stepSound, BravelixTemplate.footstepVolume, 0.5f, 0);
                while (Script.Wait(0.2f)) {
                    yield return 0;
                }
                Sound.Play(stepSound, BravelixTemplate.footstepVolume, 0, 0);
            }
            RefPoint rp = Map.GetRefPoint("Floor1", "Stairs2To1Exit");
            if (rp != null) {
                player.TeleportToRefPoint(rp);
                PlayGameState.Instance.gameCam.Cut();
            }
            ScreenTransition.SignalGo();
            while (Script.Wait(0.2f)) {
                yield return 0;
            }
            Script.CleanupScene();
        }
        /// <summary>
        /// Leaves the house for the yard. The door sound plays while the screen is covered. The
        /// scene and the interaction are ended before LoadMap, so the yard map starts with neither
        /// open. The reveal then comes from StartYardScript, which calls SignalGo.
        /// </summary>
        public static IEnumerable<int> FrontDoorExit(TriggerRegion trigger, object playerObject) {
            Player bravelix = (Player)playerObject;
            trigger.triggerEvent.isEnabled = true;
            Script.SetupScene();
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) {
                yield return 0;
            }
            // The cast in the first line throws if playerObject is not a Player, unlike the stairs
            // scripts, which use as.
            Sound.Play(BravelixTemplate.frontDoorSound, 1, 0, 0);
            Script.CleanupScene();
            bravelix.EndInteract();
            PlayGameState.Instance.LoadMap("yard");
        }
        /// <summary>
        /// Goes back in from the yard, mirroring FrontDoorExit. The house map is then loaded by
        /// LoadToHouseAtFrontDoor, and StartHouseScript does the reveal.
        /// </summary>
        public static IEnumerable<int> FrontDoorEnter(TriggerRegion trigger, object playerObject) {
            Player bravelix = (Player)playerObject;
            trigger.triggerEvent.isEnabled = true;
            Script.SetupScene();
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) {
                yield return 0;
            }
            Sound.Play(BravelixTemplate.frontDoorSound, 1, 0, 0);
            Script.CleanupScene();
            bravelix.EndInteract();
            BravelixTemplate.LoadToHouseAtFrontDoor();
        }
        public static IEnumerable<int> GardenInteract(TriggerRegion trigger, object playerObject) {
            Player bravelix = (Player)playerObject;
            trigger.triggerEvent.isEnabled = true;
            Script.SetupScene();
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) {
                yield return 0;
            }
            // While the screen is dark the desk is switched to its mid-game look and Bravelix is
            // turned to face it, so the reveal shows him already seated at the garden screen.
            GarysDesktop.TheDesktop.CurrentMode = GarysDesktop.Mode.MidGame;
            // FaceDirection is set first and then FacePosition aims him at (0, 160) on the ground
            // plane, so the later call decides the final facing.
            bravelix.Stand(); bravelix.FaceDirection = -Vector2.UnitY;
            // Vector3.FromXyAndZ builds a 3D point from an XY vector and a Z of 0.
            bravelix.FacePosition(Vector3.FromXyAndZ(new Vector2(0, 160), 0));
            // The second argument to FrameScene is true here, as in the other scenes at the desk.
            Script.FrameScene(bravelix, true);
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) {
                yield return 0;
            }
            // The scene before gardening runs under the next cover; it starts the garden itself.
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) {
                yield return 0;
            }
            // Every step of GardenScript is forwarded, so this coroutine waits until the garden
            // script finishes before cleaning up the scene.
            foreach (int step in GardenScript()) {
                yield return step;
            }
            Script.CleanupScene();
        }

        /// <summary>
        /// Moves Bravelix into the telescope seat with half-second fades, covers the screen and
        /// starts the telescope game state. From MomWentMissing onward, finding the marked point
        /// ends the scene and loads the cemetery. Otherwise Bravelix is walked back out once the
        /// telescope closes.
        /// </summary>
        public static IEnumerable<int> TelescopeInteract(TriggerRegion trigger, object playerObject) {
            Player bravelix = (Player)playerObject;
            // Ends the interaction first so the prompt goes away before Bravelix fades out and moves
            // to the seat.
            bravelix.EndInteract();
            trigger.triggerEvent.isEnabled = true;
            Script.SetupScene();
            bravelix.FadeOut(0.5f);
            while (!bravelix.IsFadingComplete) {
                yield return 0;
            }
            // The seat is the Floor2 ref point TelescopeSitPoint, and the exit point below is
            // TelescopeIPoint on the same floor.
            bravelix.TeleportToRefPoint(Map.GetRefPoint("Floor2", "TelescopeSitPoint"));
            bravelix.FadeIn(0.5f);
            while (!bravelix.IsFadingComplete) {
                yield return 0;
            }
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) {
                yield return 0;
            }
            // The telescope opens while the screen is still covered, and one frame passes before
            // IsOnStack is polled.
            TelescopeGameState.Start();
            yield return 0;
            // The enum order makes this true for MomWentMissing and every later stage. Earlier
            // stages skip straight to waiting for the telescope to close.
            if (Bravelix.progress >= Bravelix.StoryProgress.MomWentMissing) {
                TheTelescope.SetPointOfInterest(new Vector2(409, 866));
                // The loop ends either when the player leaves the telescope, so it is no longer on
                // the stack, or when the marked point at (409, 866) is found.
                while (TelescopeGameState.inst.IsOnStack && (!TheTelescope.FoundPointOfInterest)) {
                    yield return 0;
                }
                // If the player left without finding the point, execution falls through to the
                // loop below, which then ends at once.
                if (TheTelescope.FoundPointOfInterest) {
                    Dialog.SayByName("Bravelix", "I think I see her!", Color.Magenta, null);
                    FullScreenEffects.StopPulse();
                    // Win after short delay.
                    while (Script.Wait(1f)) {
                        yield return 0;
                    }
                    Dialog.ShowContinue(null);
                    while (Dialog.IsWaitingForContinue) {
                        yield return 0;
                    }
                    ScreenTransition.DoStandardScriptTransition();
                    while (ScreenTransition.IsNotFullyObscured) {
                        yield return 0;
                    }
                    Script.CleanupScene();
                    // The stage advances before LoadMap, so the cemetery script already sees
                    // SeenMomInTelescope. The yield break skips the walk back from the seat.
                    Bravelix.AdvanceStory(Bravelix.StoryProgress.SeenMomInTelescope);
                    PlayGameState.Instance.LoadMap("cemetery");
                    yield break;
                }
            }
            // Reached before MomWentMissing, or after leaving without a find. It waits until the
            // telescope game state is popped.
            while (TelescopeGameState.inst.IsOnStack) {
                yield return 0;
            }
            // Only reached when the telescope was closed without a find; reveals the house again
            // and walks Bravelix back out of the seat.
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) {
                yield return 0;
            }
            bravelix.FadeOut(0.5f);
            while (!bravelix.IsFadingComplete) {
                yield return 0;
            }
            bravelix.TeleportToRefPoint(Map.GetRefPoint("Floor2", "TelescopeIPoint"));
            bravelix.FadeIn(0.5f);
            while (!bravelix.IsFadingComplete) {
                yield return 0;
            }
            Script.CleanupScene();
        }
        #region Dialog Scripts
        /// <summary>
        /// Runs when the house map starts. Music fades over 2, then the screen is revealed and the
        /// casual track starts. The branch on pendingInteractionLocation separates arriving through
        /// the front door from waking up in the morning. The wake-up path ticks the garden and may
        /// start an intro.
        /// </summary>
        public static IEnumerable<int> StartHouseScript(TriggerRegion trigger, object playerObject) {
            Sound.FadeOutAndStopMusic(2);
            Player bravelix = playerObject as Player;
            trigger.triggerEvent.isEnabled = true;
            Script.SetupScene();
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) {
                yield return 0;
            }
            Sound.LoadNextMusic(TheGaryverse.casualTrackOne); Sound.PlayNextMusic();
            // A non-null pendingInteractionLocation is read as arrival through the front door, so
            // no new day is counted.
            if (bravelix.pendingInteractionLocation != null) {
                // The spawn has already put him at the front door.
                yield return 0;
            }
            else {
                // Waits one second and an extra frame before TickDayComplete, the new-day garden
                // update, so it does not land on the start frame.
                while (Script.Wait(1)) {
                    yield return 0;
                }
                yield return 0;
                bool anyDied;
                bool anyBloomed;
                bool anySprouted;
                bool anyNeedWater;
                bool anyWaiting;
                bool anyHappy;
                // The garden's day tick runs here with all six flags ignored. TickDaySubScript
                // runs the same call and announces the results.
                TheGarden.TickDayComplete(out anyDied, out anyBloomed, out anySprouted, out anyNeedWater, out anyWaiting, out anyHappy);
                yield return 0;
                // The intro on the very first day and Isaac's intro on the second take over from
                // here; every later morning goes on to HouseStartScript below, which runs the day
                // start itself.
                if (Bravelix.progress == Bravelix.StoryProgress.None) {
                    // Progress None means the very first morning, and Introduced means the second.
                    Script.StartScript(BravelixIntro());
                }
                else if (Bravelix.progress == Bravelix.StoryProgress.Introduced) {
                    Script.StartScript(IsaacIntro());
                    yield return 0;
                }
            }
            yield return 0;
            // The reveal's scene ends here and the day dispatcher sets the house up for the story
            // stage and starts that stage's scene, whether he woke up or came in the front door.
            Script.CleanupScene();
            Script.StartScript(HouseStartScript());
            yield break;
        }
        /// <summary>
        /// Returns true for exactly four stages: DaveOutFrontDay5, Day6, Day7 and Day10. Any other
        /// stage returns false.
        /// </summary>
        public static bool IsDaveOutFront() {
            switch (Bravelix.progress) {
                case Bravelix.StoryProgress.DaveOutFrontDay5:
                    return true;
                case Bravelix.StoryProgress.DaveOutFrontDay6:
                    return true;
                case Bravelix.StoryProgress.DaveOutFrontDay7:
                    return true;
                case Bravelix.StoryProgress.DaveOutFrontDay10:
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Runs when the yard map starts. It picks Dave's track from DaveSoundtrackStart onward and
        /// the casual track before that. It then forwards DayStartEvents while the screen is still
        /// covered, reveals the screen and ends the scene.
        /// </summary>
        public static IEnumerable<int> StartYardScript(TriggerRegion trigger, object playerObject) {
            Sound.FadeOutAndStopMusic(2);
            Player bravelix = playerObject as Player;
            trigger.triggerEvent.isEnabled = true;
            Script.SetupScene();
            if (Bravelix.progress >= Bravelix.StoryProgress.DaveSoundtrackStart) {
                Sound.LoadNextMusic(TheGaryverse.daveTrackOne); Sound.PlayNextMusic();
            }
            else {
                Sound.LoadNextMusic(TheGaryverse.casualTrackOne); Sound.PlayNextMusic();
            }
            // Dave's car, the front steps and the stage's yard scene are set while the screen is
            // still dark; a scene started there takes over from this script at the next frame.
            foreach (int step in DayStartEvents()) {
                yield return step;
            }
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) {
                yield return 0;
            }
            // Coming in through the front door leaves Bravelix facing up, away from the door.
            if (bravelix.pendingInteractionLocation != null) {
                bravelix.FaceDirection = new Vector2(0, -1);
            }
            // The scene ends here whether or not Bravelix came through the door.
            Script.CleanupScene();
            yield break;
        }
        /// <summary>
        /// Runs when the cemetery map starts. It plays tuesdayTrackTwo from EnoughBand onward and
        /// tuesdayTrackOne before that. After the reveal it queues at most one Engadge tutorial in
        /// BravelixTemplate.engadgeTutorial.
        /// </summary>
        public static IEnumerable<int> StartCemeteryScript(TriggerRegion trigger, object playerObject) {
            Sound.FadeOutAndStopMusic(2);
            Player bravelix = playerObject as Player;
            trigger.triggerEvent.isEnabled = true;
            Script.SetupScene();
            string song;
            if (Bravelix.progress >= Bravelix.StoryProgress.EnoughBand) {
                song = TheGaryverse.tuesdayTrackTwo;
            }
            else {
                song = TheGaryverse.tuesdayTrackOne;
            }
            Sound.LoadNextMusic(song); Sound.PlayNextMusic();
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) {
                yield return 0;
            }
            // Three bands of progress decide the tutorial. Before EngadgeTutorialDone the first
            // tutorial is queued. From GotEngadgeNine up to EngadgeNineDone the second one is
            // queued. From EngadgeNineDone on, the counter tutorial is queued only if Engadget is
            // not already in counter. Between EngadgeTutorialDone and GotEngadgeNine the field is
            // left as it was.
            if (Bravelix.progress < Bravelix.StoryProgress.EngadgeTutorialDone) {
                BravelixTemplate.engadgeTutorial = TheEngadgeTutorial();
            }
            else if (Bravelix.progress >= Bravelix.StoryProgress.GotEngadgeNine) {
                if (Bravelix.progress < Bravelix.StoryProgress.EngadgeNineDone) {
                    BravelixTemplate.engadgeTutorial = TheEngadgeTutorial2();
                }
                else if (!Engadget.IsInCounter) {
                    BravelixTemplate.engadgeTutorial = TheEngadgeCounterTutorial();
                }
            }
            Script.CleanupScene();
            yield break;
        }
        /// <summary>
        /// Reaching Mom in the cemetery hands control to the ending scene at once. This script
        /// yields nothing itself.
        /// </summary>
        public static IEnumerable<int> ApproachMomAtCemeteryScript(TriggerRegion trigger, object playerObject) {
            Script.StartScript(BravelixAndMomEndingScene());
            yield break;
        }
        /// <summary>
        /// Starts a new day. Trina's samples are reset, the screen is revealed, music fades over
        /// 10, and motivation moves by one. After any continue prompt is closed, the scene ends and
        /// the story advances to the current day's dayStarted stage.
        /// </summary>
        public static IEnumerable<int> DayStartScript() {
            TheJumbomart.triedTrinasSamples = false;
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();
            Script.FrameScene(bravelix, true);
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) {
                yield return 0;
            }
            // The music fades before the motivation change, so that change plays over fading
            // music.
            Sound.FadeOutAndStopMusic(10);
            // Motivation changes by exactly one each morning: +1 if Bravelix went to bed on time,
            // otherwise -1.
            if (Bravelix.wentToBedOnTime) {
                Bravelix.AddMotivation(1, "for being well-rested.");
            }
            else {
                Bravelix.AddMotivation(-1, "for staying up late.");
            }
            // Waits until any continue prompt open at this point has been dismissed.
            while (Dialog.IsWaitingForContinue) {
                yield return 0;
            }
            Script.CleanupScene();
            BravelixDay day = Bravelix.GetCurrentDay();
            // A null day means no BravelixDay applies to the current progress, so the story is left
            // where it was.
            if (day != null) {
                Bravelix.AdvanceStory(day.dayStarted);
            }
            yield break;
        }
        /// <summary>
        /// First-day intro. The stage moves to Introduced before the house reloads at the front
        /// door. The scene is then rebuilt after the load, and the Isaac demo game starts with
        /// BravelixPromptAtDesk set.
        /// </summary>
        public static IEnumerable<int> BravelixIntro() {
            Player bravelix = Player.ThePlayer;
            Bravelix.AdvanceStory(Bravelix.StoryProgress.Introduced);
            BravelixTemplate.LoadToHouseAtFrontDoor();
            // CleanupScene followed right away by SetupScene gives a fresh scene for the reloaded
            // map.
            Script.CleanupScene();
            Script.SetupScene();
            Script.FrameScene(bravelix);
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) {
                yield return 0;
            }
            Team isaacTeam = BravelixTemplate.BuildIsaacTeam();
            // Puts the demo team on the player's default side so it plays as Bravelix's party.
            isaacTeam.SetSide(Player.defaultPlayerTeamSide);
            BravelixPromptAtDesk = BravelixIntroInDesk();
            // BravelixPromptAtDesk is assigned before StartDemo and is not read here.
            GariverseGameState.StartDemo(isaacTeam);
            Script.CleanupScene();
        }

        /// <summary>
        /// Shared setup for scenes that come back from a board game: Bravelix is seated facing back,
        /// the desk shows mid-game, and the reveal starts. It does not wait; callers must wait on
        /// IsInTransition themselves.
        /// </summary>
        private static void SetupReturnFromGameScene() {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();
            GarysChair chair = GarysChair.TheChair;
            // The chair and the desk may each be null. Each one is then skipped, and framing and
            // the reveal still happen.
            if (chair != null) {
                chair.SitFaceBack();
            }
            GarysDesktop desktop = GarysDesktop.TheDesktop;
            if (desktop != null) {
                desktop.CurrentMode = GarysDesktop.Mode.MidGame;
            }
            Script.FrameScene(bravelix, true);
            ScreenTransition.SignalGo();
        }
        /// <summary>
        /// Undoes SetupReturnFromGameScene: Bravelix stands, the desk goes off, and the scene ends.
        /// Each setup should be paired with exactly one of these calls.
        /// </summary>
        private static void CleanupReturnFromGameScene() {
            // The chair stands and the desk goes Off. Both null checks match the setup method.
            GarysChair chair = GarysChair.TheChair;
            if (chair != null) {
                chair.Stand();
            }
            GarysDesktop desktop = GarysDesktop.TheDesktop;
            if (desktop != null) {
                desktop.CurrentMode = GarysDesktop.Mode.Off;
            }
            Script.CleanupScene();
        }
        /// <summary>
        /// Bedtime on the first game night. When Winkali is InBed and Kali exists, Bravelix
        /// challenges her, and the screen is covered while his party is set up. A board game
        /// against WinkaliTeam(InBed) is played, and the result is then read by checking whether
        /// Kali still exists. In every other case it runs the shared return-from-game scene. If
        /// Winkali is InBed but there is no Kali, nothing happens but the last frame.
        /// </summary>
        public static IEnumerable<int> BedtimeScene1() {
            Player bravelix = Player.ThePlayer;
            if (Winkali.progress == Winkali.StoryProgress.InBed) {
                Kali kali = TheWinkaliLevel.GetTheKali();
                if (kali != null) {
                    // This team is built inline and passed as the player's party, with levels 3, 3
                    // and 2.
                    HomeTeam winkaliTeam = new HomeTeam(new MelBrickwork(3, false), new BrickMasonDude(3), new BrickThrower(2));
                    // Party points start at the maximum, so the game begins with a full pool.
                    winkaliTeam.partyPoints = winkaliTeam.maxPartyPoints;
                    Dialog.SayPhrasesAndContinue(new List<Dialog.Phrase> {
                        new Dialog.Phrase(Portraits.GetPortrait("Winkali", Obscured.normal), "*scream*", Color.Red, null),
                        new Dialog.Phrase(Portraits.GetPortrait("Bravelix", Portraits.normal), "I challenge thee!", Color.Red, null)
                    }, null);
                    while (Dialog.IsWaitingForContinue) {
                        yield return 0;
                    }
                    // CutToPose sets Kali's attack pose with no blend, before the cover starts.
                    kali.CutToPose(Kali.Attack);
                    // sign gives -1, 0 or +1, so Bravelix turns toward Kali horizontally; if both are
                    // exactly level he keeps his facing.
                    bravelix.FaceDirection = new Vector2(Math.Sign(kali.Position.X - bravelix.Position.X), 0);
                    Script.FrameScene(kali);
                    ScreenTransition.DoStandardScriptTransition();
                    while (ScreenTransition.IsNotFullyObscured) {
                        yield return 0;
                    }
                    Script.CleanupScene();
                    // The interaction is released only when the current interacty is a
                    // ClickableThing.
                    ClickableThing interactThing = bravelix.CurrentInteracty as ClickableThing;
                    if (interactThing != null) {
                        interactThing.EndInteract();
                    }
                    GariverseTemplates.SetupForPlayerParty(winkaliTeam);
                    Script.SetupScene();
                    ScreenTransition.SignalGo();
                    while (ScreenTransition.IsInTransition) {
                        yield return 0;
                    }
                    GariverseGameState.StartGame(winkaliTeam, TheWinkaliLevel.WinkaliTeam(Winkali.StoryProgress.InBed), null);
                    BravelixTemplate.backgroundMusic = GariverseTemplates.peppyMusic;
                    // One frame passes before IsOnStack is polled, and the loop then waits for the
                    // game state to leave the stack.
                    yield return 0;
                    while (GariverseGameState.inst.IsOnStack) {
                        yield return 0;
                    }
                    kali = TheWinkaliLevel.GetTheKali();
                    // A null Kali after the game means she is gone. The story then advances to
                    // HasBrickWall, and the tired line plays if Winkali's progress has reached the
                    // day's winkMax. If Kali is still there, Bravelix sends her away instead.
                    if (kali == null) {
                        Bravelix.AdvanceStory(Bravelix.StoryProgress.HasBrickWall);
                        BravelixDay currentDay = Bravelix.GetCurrentDay();
                        if (currentDay != null && Winkali.progress >= currentDay.winkMax) {
                            Dialog.SayAndContinue(bravelix, "I can't keep playing. The garden work really exhausted me.");
                        }
                    }
                    else {
                        Dialog.SayAndContinue(bravelix, "Now leave me alone, you hideous beast!");
                    }
                    while (Dialog.IsWaitingForContinue) {
                        yield return 0;
                    }
                    Script.CleanupScene();
                }
            }
            else {
                SetupReturnFromGameScene();
                while (ScreenTransition.IsInTransition) {
                    yield return 0;
                }
                // A null current day skips the tired line. Otherwise, for example, a winkMax of
                // HasBrickWall with Winkali at HasBrickWall or later makes it play.
                BravelixDay currentDay = Bravelix.GetCurrentDay();
                if (currentDay != null && Winkali.progress >= currentDay.winkMax) {
                    Dialog.SayAndContinue(bravelix, "I can't keep playing. The garden work really exhausted me.");
                    while (Dialog.IsWaitingForContinue) {
                        yield return 0;
                    }
                }
                CleanupReturnFromGameScene();
            }
            yield return 0;
        }
        /// <summary>
        /// Announces the garden's new day. After one second it ticks the garden and announces each
        /// true flag in a fixed order: bloomed, died, needs water, waiting, sprouted. The praise
        /// line plays only when anyHappy is the sole true flag. The ambient sounds then fade down,
        /// the day-over sound plays, and the current map's sounds are reloaded and faded back up.
        /// </summary>
        public static IEnumerable<int> TickDaySubScript() {
            while (Script.Wait(1f)) {
                yield return 0;
            }
            bool anyDied;
            bool anyBloomed;
            bool anySprouted;
            bool anyNeedWater;
            bool anyWaiting;
            bool anyHappy;
            // Here the six out flags are used, unlike the start of StartHouseScript, where they
            // are ignored.
            TheGarden.TickDayComplete(out anyDied, out anyBloomed, out anySprouted, out anyNeedWater, out anyWaiting, out anyHappy);
            if (anyBloomed) {
                Sound.PlaySequence(TheGaryverse.motivationUpSequence);
                // SayWait's steps are consumed but yielded as zero, so this script waits until
                // each message is done before the next.
                foreach (int step in Script.SayWait(null, "A spirit blooms in the Sacred Garden.\nThey grant you new powers.", null)) {
                    yield return 0;
                }
            }
            if (anyDied) {
                Sound.PlaySequence(TheGaryverse.motivationDownSequence);
                foreach (int step in Script.SayWait(null, "A spirit leaves the Sacred Garden.\nYou may no longer use their powers.", null)) {
                    yield return 0;
                }
            }
            if (anyNeedWater) {
                Sound.PlaySequence(TheGaryverse.motivationDownSequence);
                foreach (int step in Script.SayWait(null, "A spirit cries out for water in the Sacred Garden.", null)) {
                    yield return 0;
                }
            }
            if (anyWaiting) {
                Sound.PlaySequence(TheGaryverse.motivationDownSequence);
                foreach (int step in Script.SayWait(null, "A spirit grows impatient waiting to be planted in the Sacred Garden.", null)) {
                    yield return 0;
                }
            }
            if (anySprouted) {
                Sound.PlaySequence(TheGaryverse.motivationUpSequence);
                foreach (int step in Script.SayWait(null, "A spirit is born anew in the Sacred Garden.\nThey require your care.", null)) {
                    yield return 0;
                }
            }
            // For example, anyHappy and anyBloomed both true gives only the bloom message and no
            // praise line.
            if (anyHappy && !anyBloomed && !anyDied && !anyNeedWater && !anyWaiting && !anySprouted) {
                Sound.PlaySequence(TheGaryverse.motivationUpSequence);
                foreach (int step in Script.SayWait(null, "The spirits sing your praises in the Sacred Garden.", null)) {
                    yield return 0;
                }
            }
            AmbientPlayer.FadeDown();
            while (Script.Wait(1f)) {
                yield return 0;
            }
            // The sounds are unloaded and then loaded again for Map.theMap's file. When there is
            // no map, nothing is reloaded, though FadeUp is still called.
            AmbientPlayer.UnloadAll();
            Sound.Play(dayOverSound, 1, 0, 0);
            if (Map.theMap != null) {
                AmbientPlayer.LoadSoundsForMap(Map.theMap.fileLocation);
            }
            AmbientPlayer.FadeUp();
            while (Script.Wait(0.5f)) {
                yield return 0;
            }
        }
        /// <summary>
        /// The same as the fallback branch of BedtimeScene1. It returns from a game, adds the tired
        /// line if Winkali has reached winkMax, and undoes the setup.
        /// </summary>
        public static IEnumerable<int> BedtimeScene2() {
            Player bravelix = Player.ThePlayer;
            SetupReturnFromGameScene();
            while (ScreenTransition.IsInTransition) {
                yield return 0;
            }
            BravelixDay currentDay = Bravelix.GetCurrentDay();
            if (currentDay != null && Winkali.progress >= currentDay.winkMax) {
                Dialog.SayAndContinue(bravelix, "I can't keep playing. The garden work really exhausted me.", null);
                while (Dialog.IsWaitingForContinue) {
                    yield return 0;
                }
            }
            CleanupReturnFromGameScene();
        }
        /// <summary>
        /// The branch is picked by the stage. At LearnedAboutMomsMoney, Mom's line plays over the
        /// reveal and two zooms run together, then the Kickstarter continue prompt appears and the
        /// stage moves to MomHasMoney. At MomHasMoney, a confrontation leads into a board game, and
        /// the stage then moves to InDebt. Any other stage does nothing.
        /// </summary>
        public static IEnumerable<int> MomIsBrokeScene() {
            Player bravelix = Player.ThePlayer;
            Dude mom = AI.Get("Mom");
            if (Bravelix.progress == Bravelix.StoryProgress.LearnedAboutMomsMoney) {
                SetupReturnFromGameScene();
                // The dialog starts before the reveal wait, so Mom speaks while the screen is
                // still fading in.
                Dialog.SayAndContinue(mom, "I dumped all my cash into the Kickstarer and I can't pay the bills.", null);
                while (ScreenTransition.IsInTransition) {
                    yield return 0;
                }
                // Both zooms run at once.
                foreach (int step in RotatedEvent.Parallel(Kali.ZoomToGarden(), Kali.ZoomToIsaac())) {
                    yield return step;
                }
                Script.CleanupScene();
                // DoKickstarter is given as the continue prompt's callback. The stage advances
                // only after the prompt closes.
                Dialog.ShowContinue(delegate () {
                    Bravelix.DoKickstarter();
                });
                while (Dialog.IsWaitingForContinue) {
                    yield return 0;
                }
                Bravelix.AdvanceStory(Bravelix.StoryProgress.MomHasMoney);
            }
            else if (Bravelix.progress == Bravelix.StoryProgress.MomHasMoney) {
                HomeTeam winkaliTeam = new HomeTeam(new CopDude(4, false), new BrickMasonDude(3), new BrickThrower(3), new WallDude(3));
                DialogPortrait portrait = Portraits.GetPortrait("Bravelix", Portraits.normal);
                Dialog.Phrase phrase = new Dialog.Phrase(Portraits.GetPortrait("Isaac", Obscured.normal), "I've got to go to a board meeting!", Color.Red, null);
                Dialog.Phrase phrase2 = new Dialog.Phrase(portrait, "You have no time to lose!", Color.Red, null);
                Dialog.Phrase phrase3 = new Dialog.Phrase(Portraits.GetPortrait("Isaac", Obscured.normal), "I will have my revenge!", Color.Red, null);
                Dialog.Phrase phrase4 = new Dialog.Phrase(portrait, "It's on!!!!", Color.Red, null);
                // Mom's line must be dismissed before the four phrases start. The return-from-game
                // scene is staged while those phrases are open.
                Dialog.SayAndContinue(mom, "You don't play nice in front of company!!!!!!");
                while (Dialog.IsWaitingForContinue) {
                    yield return 0;
                }
                Dialog.SayPhrasesAndContinue(new List<Dialog.Phrase> {
                    phrase,
                    phrase2,
                    phrase3,
                    phrase4
                }, null);
                SetupReturnFromGameScene();
                while (Dialog.IsWaitingForContinue) {
                    yield return 0;
                }
                // The scene ends before party setup and a new one is made just for the cover,
                // which is ended again before StartGame.
                Script.CleanupScene();
                GariverseTemplates.SetupForPlayerParty(winkaliTeam);
                Script.SetupScene();
                ScreenTransition.DoStandardScriptTransition();
                while (ScreenTransition.IsNotFullyObscured) {
                    yield return 0;
                }
                Script.CleanupScene();
                // The opponent is WinkaliTeam(HasBrickWall), and the background music switches to
                // the peppy track during the game.
                GariverseGameState.StartGame(winkaliTeam, TheWinkaliLevel.WinkaliTeam(Winkali.StoryProgress.HasBrickWall), null);
                BravelixTemplate.backgroundMusic = GariverseTemplates.peppyMusic;
                while (GariverseGameState.inst.IsOnStack) {
                    yield return 0;
                }
                // InDebt is set only after the game leaves the stack. The chair and desk are then
                // reset.
                Bravelix.AdvanceStory(Bravelix.StoryProgress.InDebt);
                CleanupReturnFromGameScene();
            }
            yield break;
        }
        /// <summary>
        /// Bravelix comments on the band leaving during the reveal. He then plays Isaac's team at
        /// the StartsToWorry stage, and afterwards another line plays before the desk scene is
        /// undone.
        /// </summary>
        public static IEnumerable<int> BandVisitGameScene() {
            Player bravelix = Player.ThePlayer;
            SetupReturnFromGameScene();
            Dialog.SayAndContinue(bravelix, "They left in a hurry. Something is wrong.");
            while (ScreenTransition.IsInTransition) {
                yield return 0;
            }
            // The player's party is built inline with levels 2, 4 and 1, a weaker version of the
            // party in BedtimeScene3.
            Team isaacTeam = new HomeTeam(new Engadget(2), new BinaryBard(4), new Arsonaut(1));
            Script.CleanupScene();
            GariverseTemplates.SetupForPlayerParty(isaacTeam);
            GariverseGameState.StartGame(isaacTeam, TheBandLevel.IsaacTeam(Band.Progress.StartsToWorry), null);
            BravelixTemplate.backgroundMusic = TheGaryverse.casualTrackOne;
            while (GariverseGameState.inst.IsOnStack) {
                yield return 0;
            }
            Dialog.SayAndContinue(bravelix, "I'm superpowerful. If only I had something to use them on.");
            while (Dialog.IsWaitingForContinue) {
                yield return 0;
            }
            CleanupReturnFromGameScene();
            yield break;
        }
        /// <summary>
        /// Bravelix's line plays over the reveal, and the story advances to MeganVisited1 while the
        /// line is still open. The desk scene is undone once the line is dismissed.
        /// </summary>
        public static IEnumerable<int> MeganVisitScene1() {
            Player bravelix = Player.ThePlayer;
            // Bravelix faces up with every part snapped at once before the scene is staged, so the
            // reveal shows no turning.
            bravelix.FaceDirection = new Vector2(0, -1);
            SetupReturnFromGameScene();
            Dialog.SayAndContinue(bravelix, "I forgot what I was doing.", null);
            while (ScreenTransition.IsInTransition) {
                yield return 0;
            }
            // The scene is ended before the stage advances and before the dialog is waited on.
            // CleanupReturnFromGameScene below then calls CleanupScene a second time.
            Script.CleanupScene();
            Bravelix.AdvanceStory(Bravelix.StoryProgress.MeganVisited1);
            yield return 0;
            while (Dialog.IsWaitingForContinue) {
                yield return 0;
            }
            CleanupReturnFromGameScene();
        }
        /// <summary>
        /// The board game starts at once, with no reveal first. It is against Isaac's team at
        /// AbandonsIsaac, and the player's party has levels 5, 9 and 5. Only after the game is the
        /// return-from-game scene staged for the closing line.
        /// </summary>
        public static IEnumerable<int> BedtimeScene3() {
            Player bravelix = Player.ThePlayer;
            Team isaacTeam = new HomeTeam(new Engadget(5), new BinaryBard(9), new Arsonaut(5));
            Script.CleanupScene();
            GariverseTemplates.SetupForPlayerParty(isaacTeam);
            GariverseGameState.StartGame(isaacTeam, TheBandLevel.IsaacTeam(Band.Progress.AbandonsIsaac), null);
            BravelixTemplate.backgroundMusic = TheGaryverse.casualTrackOne;
            while (GariverseGameState.inst.IsOnStack) {
                yield return 0;
            }
            SetupReturnFromGameScene();
            Dialog.SayAndContinue(bravelix, "I'm lost without Engadget.");
            while (Dialog.IsWaitingForContinue) {
                yield return 0;
            }
            CleanupReturnFromGameScene();
            yield break;
        }
        public static IEnumerable<int> CallDave() {
            // The call to Dave is the text exchange with him.
            foreach (int step in SmsDave()) {
                yield return step;
            }
            // One extra frame passes after the text exchange before the script ends.
            yield return 0;
        }
        /// <summary>
        /// Reveals Bravelix and switches to Dave's track once the reveal ends. It waits for any
        /// open continue prompt, ends the scene and lets one more frame pass.
        /// </summary>
        public static IEnumerable<int> DaveIntro() {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();
            Script.FrameScene(bravelix, true);
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) {
                yield return 0;
            }
            Sound.LoadNextMusic(TheGaryverse.daveTrackOne); Sound.PlayNextMusic();
            while (Dialog.IsWaitingForContinue) {
                yield return 0;
            }
            Script.CleanupScene();
            yield return 0;
        }
        #endregion
    }
}
