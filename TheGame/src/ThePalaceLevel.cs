/*
 * Registers the palace area's trigger events, clickable exits and ambient sounds, and holds the
 * iterator scripts that those hooks and other scenes run. Each script is an IEnumerable<int> that
 * yields 0 to pause until it is stepped again. It moves forward by polling shared state such as
 * Dialog.IsWaitingForContinue, ScreenTransition.IsNotFullyObscured, hasDestination and the Sound
 * flags. Most map exits follow one order: end the interaction, Script.SetupScene, start a
 * transition, wait until the screen is covered, Script.CleanupScene, optionally set the Winkali
 * template's pending spawn point, then PlayGameState.Instance.LoadMap. Branches compare
 * Winkali.progress, and in one place Bravelix.progress, as ints against StoryProgress values, and
 * scripts also coordinate by enabling or disabling named events in Map.eventDictionary.
 */
using Clunky;
using Microsoft.Xna.Framework.Audio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TheGame
{
    public static partial class ThePalaceLevel
    {
        static bool lloydExplainsHimself = false;

        /// <summary>
        /// Adds one TriggerEvent per name to Map.eventDictionary, each wrapping an iterator method
        /// through Script.GetTriggerHandler so the trigger can start it with the region and the
        /// player object. The JudgeScene handler discards both arguments and calls JudgeScene with
        /// none. After the events, it defines six clickable exits and appends the ambient sound
        /// entries to AmbientPlayer.allSounds.
        /// </summary>
        public static void Init()
        {
            Map.eventDictionary.AddEvent(new TriggerEvent("BanquetStart", Script.GetTriggerHandler(StartBanquetScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("TreeEntryStart", Script.GetTriggerHandler(StartTreeEntryScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("ForestStart", Script.GetTriggerHandler(StartForestScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("PalaceHallsStart", Script.GetTriggerHandler(StartPalaceHallsScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("TelescopeStart", Script.GetTriggerHandler(StartTelescopeScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("TreeEntryToForest", Script.GetTriggerHandler(TreeEntryToForestScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("ForestToTreeEntry", Script.GetTriggerHandler(ForestToTreeEntryScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("PalaceHallsToTreeEntry", Script.GetTriggerHandler(PalaceHallsToTreeEntryScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("ApproachIpo1", Script.GetTriggerHandler(ApproachIpo1Script)));
            Map.eventDictionary.AddEvent(new TriggerEvent("ApproachIpo2", Script.GetTriggerHandler(ApproachIpo2Script)));
            Map.eventDictionary.AddEvent(new TriggerEvent("ApproachPrincess1", Script.GetTriggerHandler(ApproachPrincess1Script)));
            Map.eventDictionary.AddEvent(new TriggerEvent("ApproachManyGuards", Script.GetTriggerHandler(ApproachManyGuardsScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("ApproachOnija", Script.GetTriggerHandler(ApproachOnijaTriggerScript)));
            Map.eventDictionary.AddEvent(new TriggerEvent("AviVisitTrigger", Script.GetTriggerHandler(AviVisitTriggerScript)));
            // Enabled by ConfrontOnijaScene, which waits until its trigger has fired.
            Map.eventDictionary.AddEvent(new TriggerEvent("JudgeScene", Script.GetTriggerHandler((trigger, playerObject) => JudgeScene())));

            // Each Define call takes a label, an id and the script to run. The spawn point is
            // normalized. Y is 1 on the entry and ascending exits and -1 on the two descending
            // ones, and only the halls-to-banquet ascent also sets X, to -1.
            ClickableThingDefinition ct1 = ClickableThing.Define("Enter Netherwater", "WaterfallEntry", WaterfallTriggerScript);
            ct1.normalizedSpawnPoint.Y = 1f;

            ClickableThingDefinition ct2 = ClickableThing.Define("Enter the Palace", "PalaceEntry", PalaceEntryTriggerScript);
            ct2.normalizedSpawnPoint.Y = 1f;

            ClickableThingDefinition ct3 = ClickableThing.Define("Ascend", "PalaceHallsToBanquet", PalaceHallsToBanquetScript);
            ct3.normalizedSpawnPoint.X = -1f;
            ct3.normalizedSpawnPoint.Y = 1f;

            ClickableThingDefinition ct4 = ClickableThing.Define("Descend", "BanquetToPalaceHallsScript", BanquetToPalaceHallsScript);
            ct4.normalizedSpawnPoint.Y = -1f;
            ClickableThingDefinition ct5 = ClickableThing.Define("Ascend", "BanquetToTelescope", BanquetToTelescopeScript);
            ct5.normalizedSpawnPoint.Y = 1f;
            ClickableThingDefinition ct6 = ClickableThing.Define("Descend", "TelescopeToBanquet", TelescopeToBanquetScript);
            ct6.normalizedSpawnPoint.Y = -1f;

            // The first banquet bed carries a condition that ignores its map name argument and
            // holds only while progress is below GlimpsedFromWindow. Entries passed true in the
            // fourth position are the continuous beds, such as birds, waves and the waterfall. The
            // ones passed false all come with AmbientPlayer.majorNotes.
            AmbientPlayer.allSounds.Add(new AmbientSound("banquet", "ambientBanquet1", 0.1f, true, null, (string map) => { return (int)Winkali.progress < (int)Winkali.StoryProgress.GlimpsedFromWindow; }));
            AmbientPlayer.allSounds.Add(new AmbientSound("banquet", "sunGlitterC3", 0.66f, false, AmbientPlayer.majorNotes));
            AmbientPlayer.allSounds.Add(new AmbientSound("treeEntry", "birds1", 0.5f, true));
            AmbientPlayer.allSounds.Add(new AmbientSound("forest", "birds1", 0.4f, true));
            AmbientPlayer.allSounds.Add(new AmbientSound("banquet", "breeze1", 0.05f, false, AmbientPlayer.majorNotes));
            AmbientPlayer.allSounds.Add(new AmbientSound("treeEntry", "breeze1", 0.1f, false, AmbientPlayer.majorNotes));
            AmbientPlayer.allSounds.Add(new AmbientSound("forest", "breeze1", 0.1f, false, AmbientPlayer.majorNotes));
            AmbientPlayer.allSounds.Add(new AmbientSound("telescope", "breeze1", 0.3f, false, AmbientPlayer.majorNotes));
            // The lake and waterfall sounds set a pointSourcePrefix. Only the waterfall also sets
            // near and far radii of 10 and 30 and a maximum volume variance of 0.05.
            AmbientPlayer.allSounds.Add(new AmbientSound("forest", "waves1", 0.4f, true) { pointSourcePrefix = "SfxLake" });
            AmbientPlayer.allSounds.Add(new AmbientSound("forest", "waterfall1", 0.5f, true) { pointSourcePrefix = "SfxWaterfall", pointSourceNearRadius = 10f, pointSourceFarRadius = 30f, maxVolumeVariance = 0.05f });
            // The forest beat is loaded by a relative path that steps one folder up into
            // Music/ambient, and it is the only entry with duckDuringDialog set.
            AmbientPlayer.allSounds.Add(new AmbientSound("forest", Path.Combine("..", "Music", "ambient", "forestBeat1"), 0.5f, true) { duckDuringDialog = true });
        }




        /// <summary>
        /// Starts SetupStoryStateAfterLoad as its own script, then loops one pass per step; the
        /// only way out is the lights-out branch. While the loop runs it keeps the
        /// BanquetExtraLight events blinking. Lights-out breaks the loop before the blink code, so
        /// those events keep whatever isEnabled state the last pass gave them.
        /// </summary>
        public static IEnumerable<int> StartBanquetScript(TriggerRegion trigger, object playerObject)
        {
            Script.StartScript(SetupStoryStateAfterLoad(playerObject));
            // Blink counter. Events are enabled for values 0 to 14 and disabled for 15 to 30, and
            // the pre-increment resets the counter to 0 when it reaches 31. That gives a 31-step
            // cycle of 15 steps on and 16 off.
            int flicker = 0;
            while (true)
            {
                // redoOnExit is set again on every pass for all triggers in the VeryBright and
                // Bright lists, including the pass that ends in lights-out.
                foreach (TriggerRegion veryBrightTrigger in Map.GetTriggerList("VeryBright"))
                {
                    veryBrightTrigger.redoOnExit = true;
                }
                foreach (TriggerRegion brightTrigger in Map.GetTriggerList("Bright"))
                {
                    brightTrigger.redoOnExit = true;
                }

                // Lights-out needs three things at once: progress at or past GlimpsedFromWindow,
                // the banquet map loaded, and either Bravelix in the house or the prince present
                // in PalaceHallsGameState. The lamp removal then runs a single time and the script
                // ends.
                if ((int)Winkali.progress >= (int)Winkali.StoryProgress.GlimpsedFromWindow && Map.IsLoaded("banquet") && (PalaceHallsGameState.bravelixInHouse || PalaceHallsGameState.hasPrince))
                {
                    // turn off all the lights
                    foreach (MapLayer layer in Map.theMap.layers)
                    {
                        foreach (Model.Placement thing in layer.freePlacements)
                        {
                            // Only the file name part of the model's location is tested, so the
                            // folder the model sits in does not affect the match.
                            string mm = Path.GetFileName(thing.mySelf.fileLocation);
                            // Only models ending in a power pole, or the one named lamp model,
                            // lose the lights standing within them. Other lit models are left
                            // alone.
                            if (mm.EndsWith("PowerPole") || mm == "castleLampWinkaliRef")
                            {
                                // The placement's tile bounds become an XY float rectangle, and
                                // every light in this layer whose position lies inside it is
                                // removed from layer.lightPoints. Lights on other layers are left
                                // in place even if they sit over the same spot.
                                FloatRectangle lampXy = thing.TileBounds.ToXY().ToFloatRectangle();
                                layer.lightPoints.RemoveAll(light => Intersect.PointRectangle(light.position, lampXy));
                            }
                        }
                    }
                    break;
                }

                foreach (TriggerRegion flickerTrigger in Map.GetTriggerList("BanquetExtraLight"))
                {
                    if (flicker < 15)
                    {
                        flickerTrigger.triggerEvent.isEnabled = true;
                    } else
                    {
                        flickerTrigger.triggerEvent.isEnabled = false;
                    }
                }
                if (++flicker > 30) { flicker = 0; }
                yield return 0;
            }
        }

        /// <summary>
        /// Moves the player off the spot near (25.4, -28.7), then hands the rest of the load setup
        /// to SetupStoryStateAfterLoad2 and ends after one step. The test uses squared distance, so
        /// 5 means a radius of about 2.24 units. A player at (26.4, -28.7) is 1 squared unit away
        /// and is shifted by (2, 2) to (28.4, -26.7).
        /// </summary>
        public static IEnumerable<int> StartTreeEntryScript(TriggerRegion trigger, object playerObject)
        {
            Player wink = (Player)playerObject;

            // move the player character away from the hole that we could have placed them on
            if (Vector2.DistanceSquared(wink.Position.GetXy(), new Vector2(25.4f, -28.7f)) < 5f)
            {
                wink.Position += new Vector3(2f, 2f, 0f);
            }
            Script.StartScript(SetupStoryStateAfterLoad2(playerObject));
            yield return 0;
        }

        /// <summary>
        /// Same nudge as on the tree entry, around (-6.2, -0.4) with the same radius and offset,
        /// after which PreSceneSetup runs as its own script.
        /// </summary>
        public static IEnumerable<int> StartForestScript(TriggerRegion trigger, object playerObject)
        {
            Player wink = (Player)playerObject;

            // move the player character away from the hole that we could have placed them on
            if (Vector2.DistanceSquared(wink.Position.GetXy(), new Vector2(-6.2f, -0.4f)) < 5f)
            {
                wink.Position += new Vector3(2f, 2f, 0f);
            }
            Script.StartScript(PreSceneSetup(playerObject));

            yield return 0;
        }

        /// <summary>
        /// Starts AtCrystalScene and ends at once; yield break keeps the method an iterator without
        /// producing a value.
        /// </summary>
        public static IEnumerable<int> StartPalaceHallsScript(TriggerRegion trigger, object playerObject)
        {
            Script.StartScript(AtCrystalScene());
            yield break;
        }

        /// <summary>
        /// Drives Ipo's flicker on the telescope map in a loop with no exit of its own.
        /// ConfrontOnijaScene enables the TelescopeStart event before loading netherwater.
        /// </summary>
        public static IEnumerable<int> StartTelescopeScript(TriggerRegion trigger, object playerObject)
        {
            int flicker = 0;
            while (true)
            {
                UpdateIpoMeganFlicker(AI.Get("Ipo"), ref flicker);
                yield return 0;
            }
        }

        /// <summary>
        /// Ends the interaction, takes the scene and sends the player walking 10 units along +Y
        /// while the standard transition covers the screen. Once the screen is fully obscured it
        /// releases the scene, calls ScreenTransition.SignalGo and loads forest. No spawn point is
        /// set here.
        /// </summary>
        public static IEnumerable<int> TreeEntryToForestScript(TriggerRegion trigger, object playerObject)
        {
            Player wink = (Player)playerObject;
            wink.EndInteract();

            Script.SetupScene();
            wink.SetDestination(wink.Position.GetXy() + new Vector2(0f, 10f));
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }
            Script.CleanupScene();
            ScreenTransition.SignalGo();

            PlayGameState.Instance.LoadMap("forest");
        }

        /// <summary>
        /// Walks the player 10 units along -Y during the transition. Before loading treeEntry it
        /// sets the Winkali template's pendingSpawnPoint to FromForestPoint. The null check covers
        /// only a missing template; the cast itself expects a WinkaliTemplate.
        /// </summary>
        public static IEnumerable<int> ForestToTreeEntryScript(TriggerRegion trigger, object playerObject)
        {
            Player wink = (Player)playerObject;
            wink.EndInteract();

            Script.SetupScene();

            wink.SetDestination(wink.Position.GetXy() + new Vector2(0f, -10f));
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }
            Script.CleanupScene();

            WinkaliTemplate winkTemplate = (WinkaliTemplate)Map.spawnFactory.GetTemplate("Winkali");
            if (winkTemplate != null)
            {
                winkTemplate.pendingSpawnPoint = new RefPointName("treeEntry", null, "FromForestPoint");
            }
            PlayGameState.Instance.LoadMap("treeEntry");
        }

        /// <summary>
        /// Plain exit: transition, cleanup and load of treeEntry, with no walk and no spawn point.
        /// </summary>
        public static IEnumerable<int> PalaceHallsToTreeEntryScript(TriggerRegion trigger, object playerObject)
        {
            Player wink = (Player)playerObject;
            wink.EndInteract();

            Script.SetupScene();

            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }
            Script.CleanupScene();

            PlayGameState.Instance.LoadMap("treeEntry");
        }

        /// <summary>
        /// Plain exit to banquet with no spawn point set.
        /// </summary>
        public static IEnumerable<int> PalaceHallsToBanquetScript(TriggerRegion trigger, object playerObject)
        {
            Player wink = (Player)playerObject;
            wink.EndInteract();

            Script.SetupScene();

            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }
            Script.CleanupScene();

            PlayGameState.Instance.LoadMap("banquet");
        }

        /// <summary>
        /// Below PalacePrincipleDiscovered the click only ends the interaction and the script
        /// stops. From that point on it transitions and loads palaceHalls at FromBanquetPoint.
        /// </summary>
        public static IEnumerable<int> BanquetToPalaceHallsScript(TriggerRegion trigger, object playerObject)
        {
            Player wink = (Player)playerObject;
            wink.EndInteract();

            if ((int)Winkali.progress >= (int)Winkali.StoryProgress.PalacePrincipleDiscovered)
            {
                Script.SetupScene();

                ScreenTransition.DoStandardScriptTransition();
                while (ScreenTransition.IsNotFullyObscured)
                {
                    yield return 0;
                }
                Script.CleanupScene();

                WinkaliTemplate winkTemplate = (WinkaliTemplate)Map.spawnFactory.GetTemplate("Winkali");
                if (winkTemplate != null)
                {
                    winkTemplate.pendingSpawnPoint = new RefPointName("palaceHalls", null, "FromBanquetPoint");
                }
                PlayGameState.Instance.LoadMap("palaceHalls");
            }
            else
            {
                yield break;
            }
        }

        /// <summary>
        /// Gated at PalacePrincipleDiscovered like the descent; when allowed, it loads telescope
        /// without a pending spawn point.
        /// </summary>
        public static IEnumerable<int> BanquetToTelescopeScript(TriggerRegion trigger, object playerObject)
        {
            Player wink = (Player)playerObject;
            wink.EndInteract();


            if ((int)Winkali.progress >= (int)Winkali.StoryProgress.PalacePrincipleDiscovered)
            {
                Script.SetupScene();

                ScreenTransition.DoStandardScriptTransition();
                while (ScreenTransition.IsNotFullyObscured)
                {
                    yield return 0;
                }
                Script.CleanupScene();

                PlayGameState.Instance.LoadMap("telescope");
            }
            else
            {
                yield break;
            }
        }

        /// <summary>
        /// Has no story gate, so every run returns to banquet at FromTelescopePoint.
        /// </summary>
        public static IEnumerable<int> TelescopeToBanquetScript(TriggerRegion trigger, object playerObject)
        {
            Player wink = (Player)playerObject;
            wink.EndInteract();

            Script.SetupScene();

            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }
            Script.CleanupScene();

            WinkaliTemplate winkTemplate = (WinkaliTemplate)Map.spawnFactory.GetTemplate("Winkali");
            if (winkTemplate != null)
            {
                winkTemplate.pendingSpawnPoint = new RefPointName("banquet", null, "FromTelescopePoint");
            }
            PlayGameState.Instance.LoadMap("banquet");
        }

        /// <summary>
        /// Uses Player.ThePlayer rather than the player object. Before StonePathOpened it plays the
        /// refusal exchange, walks the player back to StonePathEntryPoint and waits for the
        /// arrival. At or past that point it does nothing.
        /// </summary>
        public static IEnumerable<int> ApproachIpo1Script(TriggerRegion trigger, object playerObject)
        {
            Player wink = Player.ThePlayer;
            Dude ipo = AI.Get("Ipo");

            if ((int)Winkali.progress < (int)Winkali.StoryProgress.StonePathOpened)
            {
                Script.SetupScene();
                Script.FrameScene(ipo);
                Dialog.SayAndContinue(ipo, "Spirits, restrain this fool.");
                while (Dialog.IsWaitingForContinue)
                {
                    yield return 0;
                }
                Script.FrameScene(wink);
                Dialog.SayAndContinue(wink, "I feel trembling hands pulling me back!");
                while (Dialog.IsWaitingForContinue)
                {
                    yield return 0;
                }
                wink.MoveToRefPoint(Map.GetRefPoint(null, "StonePathEntryPoint"));
                while (wink.hasDestination)
                {
                    yield return 0;
                }
                Script.CleanupScene();

                // The trigger's event is enabled again after the walk back, once the scene has
                // been cleaned up.
                trigger.triggerEvent.isEnabled = true;
            }

            yield break;
        }

        /// <summary>
        /// Starts MeetIpoScene only before MetIpo. That scene disables ApproachIpo2 and advances to
        /// MetIpo itself.
        /// </summary>
        public static IEnumerable<int> ApproachIpo2Script(TriggerRegion trigger, object playerObject)
        {
            if ((int)Winkali.progress < (int)Winkali.StoryProgress.MetIpo)
            {
                Script.StartScript(MeetIpoScene());
            }

            yield break;
        }

        /// <summary>
        /// Starts the first guard fight only while progress lies between OffendedPrinceArrives and
        /// WinkWinsFightTwo, the lower bound included and the upper one excluded.
        /// </summary>
        public static IEnumerable<int> ApproachPrincess1Script(TriggerRegion trigger, object playerObject)
        {
            if ((int)Winkali.progress >= (int)Winkali.StoryProgress.OffendedPrinceArrives && (int)Winkali.progress < (int)Winkali.StoryProgress.WinkWinsFightTwo)
            {
                Script.StartScript(FightPrincessGuards());
            }
            yield break;
        }

        public static IEnumerable<int> ApproachManyGuardsScript(TriggerRegion trigger, object playerObject)
        {
            // The guard fight runs only while progress is at least OpenedPalaceDoor and below
            // DefeatedManyGuards.
            if ((int)Winkali.progress >= (int)Winkali.StoryProgress.OpenedPalaceDoor && (int)Winkali.progress < (int)Winkali.StoryProgress.DefeatedManyGuards) {
                Player wink = (Player)playerObject;

                Script.SetupScene();
                // Queued music starts before the battle transition. The fight starts only after
                // the screen is covered and the scene is released, using lotsaguysFight with
                // superWinkParty.
                Sound.PlayNextMusic(true);
                ScreenTransition.DoBattleTransition();
                while (ScreenTransition.IsNotFullyObscured)
                {
                    yield return 0;
                }
                Script.CleanupScene();
                FightGameState.StartFight(FightGameState.lotsaguysFight, FightGameState.superWinkParty);
            }
        }

        /// <summary>
        /// Returns the PreIntroTransitionScene iterator itself, so starting this runs that scene
        /// unchanged. MeetOnijaScene, FallFromPalaceScene, MeetAgridgeScene and FailHarpScene
        /// forward to their scenes in the same way.
        /// </summary>
        public static IEnumerable<int> WinkaliIntro()
        {
            return PreIntroTransitionScene();
        }

        public static IEnumerable<int> MeetOnijaScene()
        {
            return PalaceOpens();
        }

        public static IEnumerable<int> FallFromPalaceScene()
        {
            return FellDownHole();
        }
        public static IEnumerable<int> MeetAgridgeScene()
        {
            return MeetAgridgeTalkScene();
        }

        /// <summary>
        /// Signals the pending transition to go and waits for it to finish before Agridge speaks,
        /// so the dialog opens on a clear screen. The fight starts after the battle transition
        /// covers the screen and the scene is cleaned up, with the magic scenario and the pre-grab
        /// party.
        /// </summary>
        public static IEnumerable<int> PreMagicFight1Scene()
        {
            Player wink = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");
            Script.SetupScene(wink, agridge);
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
            {
                yield return 0;
            }
            Dialog.SayAndContinue(agridge, "I am honored to join you, young hero.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            agridge.FaceDirection = new Vector2(1f, 0f);
            Sound.Play(AgridgeTemplate.surpriseSound);
            Dialog.SayAndContinue(agridge, "Winkali! The invaders approach! Get ready!");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            ScreenTransition.DoBattleTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }
            Script.CleanupScene();
            Sound.PlayNextMusic(true);
            FightGameState.StartFight(FightGameState.magicScenario, FightGameState.winkAgridgePreGrabParty);
        }

        /// <summary>
        /// Waits until neither Wink nor Agridge is busy before signalling the transition and fading
        /// the music over one second. Ipo flickers while she is framed and while she speaks. The om
        /// sound is waited out for its Duration, then a flash and a standard transition without
        /// music run. The story reaches FinishedPostMagicTutorial before popAll is set and
        /// palaceHalls loads.
        /// </summary>
        public static IEnumerable<int> EndMagicFight1Scene()
        {
            Player wink = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");
            Script.SetupScene(wink, agridge);
            while (wink.IsSceneBusy() || agridge.IsSceneBusy()) {
                yield return 0;
            }
            ScreenTransition.SignalGo();
            Sound.FadeOutAndStopMusic(1f);
            while (ScreenTransition.IsInTransition)
            {
                yield return 0;
            }
            Dialog.SayByNameAndContinue(agridge.name, "Good. Feel free to wander the palace.\nIpo completed your training.", Color.DarkCyan);
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Dialog.SayByNameAndContinue(agridge.name, "I have unfortunate news. The murderer has descended to the lands below.\nI must track him.", Color.DarkCyan);
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            // One counter is passed by ref to both flicker loops, so the 8-step on and off cycle
            // carries on across them instead of restarting.
            Dude ipo = AI.Get("Ipo");
            int flicker = 0;
            while (!Dialog.IsFrameSceneComplete())
            {
                UpdateIpoMeganFlicker(ipo, ref flicker);
                yield return 0;
            }
            Dialog.SayByNameAndContinue(ipo.name, "Prince Gleeb's [i]soul[/i] resides there. Not him.", Color.DarkCyan);
            while (Dialog.IsWaitingForContinue)
            {
                UpdateIpoMeganFlicker(ipo, ref flicker);
                yield return 0;
            }
            Dialog.SayByNameAndContinue(agridge.name, "The murderer resides there, and so does the soul of the prince. It is not satisfactory.", Color.DarkCyan);
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            agridge.FaceDirection = new Vector2(1f, 0f);
            Sound.Play(AgridgeTemplate.omSound);
            // The loop yields for as long as Script.Wait returns true for the sound's Duration, so
            // the flash follows the om sound.
            while (Script.Wait(AgridgeTemplate.omSound.Duration)) {
                yield return 0;
            }
            ScreenTransition.DoFlashTransition();
            while (ScreenTransition.IsInTransition)
            {
                yield return 0;
            }
            ScreenTransition.DoStandardScriptTransition(playMusic: false);
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }

            Winkali.AdvanceStory(Winkali.StoryProgress.FinishedPostMagicTutorial);
            PlayGameState.Instance.popAll = true;
            PlayGameState.Instance.LoadMap("palaceHalls");
        }

        /// <summary>
        /// Frames Wink, Agridge and Ipo together, plays Ipo's one-shot animation and waits for it
        /// to end. It then waits for the player to stop walking before the meditate animation, and
        /// each line waits for Continue. After the closing transition, ApproachIpo2 is disabled,
        /// the story moves to MetIpo and netherwater loads.
        /// </summary>
        public static IEnumerable<int> MeetIpoScene()
        {
            Player wink = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");
            Dude ipo = AI.Get("Ipo");
            Script.SetupScene(); Dialog.FrameScene(new List<Thing> { wink, agridge, ipo });
            // The fade is cut to 0 at once before the animation plays; Wink gets the same cut
            // below before meditating.
            ipo.CutToFadeValue(0f);
            ipo.PlayAnimation(IpoTemplate.meganGoStraightAnim.anim, LoopMode.NoLoop);
            while (ipo.Wiggly.IsAnimating)
            {
                yield return 0;
            }
            while (wink.hasDestination)
            {
                yield return 0;
            }
            wink.CutToFadeValue(0f);
            wink.PlayAnimation(WinkaliTemplate.meditateAnim.anim, LoopMode.Loop);

            Dialog.SayAndContinue(wink, "...");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            wink.PlayAnimation(WinkaliTemplate.ponderAnim.anim, LoopMode.Loop);
            Dialog.SayAndContinue(wink, "...the princess is definitely Eena. I can hear her laughing from here.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.FrameScene(ipo);
            int flicker = 0;
            while (!Dialog.IsFrameSceneComplete())
            {
                UpdateIpoMeganFlicker(ipo, ref flicker);
                yield return 0;
            }
            Dialog.SayAndContinue(ipo, "Are you Winkali?");
            while (Dialog.IsWaitingForContinue)
            {
                UpdateIpoMeganFlicker(ipo, ref flicker);
                yield return 0;
            }
            wink.PlayAnimation(WinkaliTemplate.meditateAnim.anim, LoopMode.Loop);
            Script.FrameScene(wink);
            Dialog.SayAndContinue(wink, "You've heard of me, haven't you?\nI've done a terrible thing. I need to start making up for it.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            ipo.PlayAnimation(IpoTemplate.meganGoBack.anim, LoopMode.NoLoop);
            Script.FrameScene(ipo);
            Dialog.SayAndContinue(ipo, "You are our only hope.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }
            Script.CleanupScene();

            Map.SetEnableEvent("ApproachIpo2", false);
            Winkali.AdvanceStory(Winkali.StoryProgress.MetIpo);
            PlayGameState.Instance.LoadMap("netherwater");
        }

        public static IEnumerable<int> FailHarpScene()
        {
            return PostMagicFight2Scene();
        }

        /// <summary>
        /// The bell sound is acquired by name, played, waited out for its Duration and released
        /// before the scene goes on.
        /// </summary>
        public static IEnumerable<int> PlayHarpScene()
        {
            Player wink = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");
            Dude ipo = AI.Get("Ipo");
            Script.SetupScene(); Dialog.FrameScene(new List<Thing> { wink, agridge, ipo });
            SoundEffectContent bellSound = SoundEffectDepot.AcquireSound("FJRsounds28");
            Sound.Play(bellSound, 1f, 0.5f, 0f);
            while (Script.Wait(bellSound.Duration))
            {
                yield return 0;
            }
            SoundEffectDepot.ReleaseSound(ref bellSound);
            agridge.FaceDirection = new Vector2(1f, 0f);
            ipo.FaceDirection = new Vector2(1f, 0f);
            wink.FaceDirection = new Vector2(1f, 0f);

            // All three face +X and start looping animations that stay on through the exchange
            // until the framing loops below take over Agridge's and Ipo's.
            agridge.PlayAnimation(AgridgeTemplate.wideanim.anim, LoopMode.Loop);
            ipo.PlayAnimation(IpoTemplate.singAnim.anim, LoopMode.Loop);
            wink.PlayAnimation(WinkaliTemplate.singAnim.anim, LoopMode.Loop);

            Dialog.SayAndContinue(ipo, "The Stone Path is open! I can see it!");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.FrameScene(agridge);
            Dialog.SayAndContinue(agridge, "Well done. Ipo's vision cleared with that music.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.FrameScene(ipo);
            Dialog.SayAndContinue(ipo, "Are you still going to fight the Prince?");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.FrameScene(wink);
            Dialog.SayAndContinue(wink, "Yes.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.FrameScene(agridge);
            // While the camera reframes, dum counts steps. For values 1 to 59 the wide animation
            // is reapplied, and at 60 the contextual animation stops and dum resets to 0. dum is
            // not reset before Ipo's loop, so her cycle starts where Agridge's stopped.
            int dum = 0;
            while (!Dialog.IsFrameSceneComplete())
            {
                dum++;
                if (dum < 60)
                {
                    agridge.PlayAnimation(AgridgeTemplate.wideanim.anim, LoopMode.Loop);
                }
                else
                {
                    agridge.StopContextualAnimation();
                    dum = 0;
                }
                yield return 0;
            }
            Dialog.SayAndContinue(agridge, "Then I approve. Come with us to the Stone Path, if you wish. We are traveling there now.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.FrameScene(ipo);
            while (!Dialog.IsFrameSceneComplete())
            {
                dum++;
                if (dum < 60)
                {
                    ipo.PlayAnimation(IpoTemplate.singAnim.anim, LoopMode.Loop);
                }
                else
                {
                    ipo.StopContextualAnimation();
                    dum = 0;
                }
                yield return 0;
            }
            Dialog.SayByNameAndContinue(ipo.name, "Wait for me...", Color.LightGoldenrodYellow);
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            // After the bell transition covers the screen, Wink's fade goes to 1, every non-player
            // thing's pitch goes to 1 and Agridge's fade is cut to 0. The join sound plays and the
            // story reaches JoinedParty, and the party status is queued on PlayGameState before
            // market2 loads.
            ScreenTransition.DoBellTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }
            Script.CleanupScene();

            wink.CutToFadeValue(1f);
            foreach (Thing thing in Thing.allExtantExcludingPlayer)
            {
                thing.pitch = 1f;
            }

            agridge.CutToFadeValue(0f);
            Sound.Play(AgridgeTemplate.joinPartySound);
            Winkali.AdvanceStory(Winkali.StoryProgress.JoinedParty);

            Script.CleanupScene();
            PlayGameState.Instance.statusToAdd.Add("party");
            PlayGameState.Instance.LoadMap("market2");
        }

        /// <summary>
        /// Starts with no transition wait and alternates Ipo's and Wink's lines, then transitions
        /// to stonePath.
        /// </summary>
        public static IEnumerable<int> PostGlugFight1Scene()
        {
            Player wink = Player.ThePlayer;
            Dude ipo = AI.Get("Ipo");
            Script.SetupScene(wink, ipo);

            Dialog.SayAndContinue(ipo, "Win! cherish life");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            Script.FrameScene(wink);
            Dialog.SayAndContinue(wink, "Ugh! That was a treacherous scrub oak woman!");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            Script.FrameScene(ipo);
            Dialog.SayAndContinue(ipo, "And so beset by droosers! Their defenses were weakened by her foolishness, but they still out-number us.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            Script.FrameScene(wink);
            Dialog.SayAndContinue(wink, "[wiggly][size 20]Oh well[/size].[/wiggly] Let's keep going.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }
            Script.CleanupScene();

            PlayGameState.Instance.LoadMap("stonePath");
        }

        public static IEnumerable<int> WaterfallTriggerScript(TriggerRegion trigger, object playerObject)
        {
            Player wink = Player.ThePlayer;

            // Before IpoAndAgridgeDisappeared the waterfall only shows a refusal line. After it,
            // the player walks to the waterfall point before the transition starts.
            if ((int)Winkali.progress < (int)Winkali.StoryProgress.IpoAndAgridgeDisappeared)
            {
                Script.SetupScene();

                Dialog.SayAndContinue(wink, "I want to go back in the Palace.");
                while (Dialog.IsWaitingForContinue)
                {
                    yield return 0;
                }
            }
            else
            {
                wink.MoveToRefPoint(Map.GetRefPoint(null, "WaterfallPoint"));
                while (wink.hasDestination)
                {
                    yield return 0;
                }
                Script.SetupScene();
                ScreenTransition.DoStandardScriptTransition();
                while (ScreenTransition.IsNotFullyObscured)
                {
                    yield return 0;
                }
                Script.CleanupScene();

                PlayGameState.Instance.LoadMap("netherwater");
                yield break;
            }
            // Reached only by the refusal branch, since the other branch cleans up and leaves
            // through yield break.
            Script.CleanupScene();
        }
        /// <summary>
        /// Sets the scene in one go. The princess faces +X, Ipo's and Agridge's fades are cut to 0,
        /// all three party members teleport to their NearPrincess1 points, and Onija and both mages
        /// are cut to fade 0. After Wink's line the battle transition covers the screen and
        /// scorcherFight1 starts with Wink and Agridge.
        /// </summary>
        public static IEnumerable<int> FightPrincessGuards()
        {
            Player wink = Player.ThePlayer;
            Dude ipo = AI.Get("Ipo");
            Dude agridge = AI.Get("Agridge");
            Dude princess = AI.Get("The Princess");
            Dude onija = AI.Get("Onija");
            Dude soldier1 = AI.Get("Eena Mage 1");
            Dude soldier2 = AI.Get("Eena Mage 2");

            #region positioning

            Script.SetupScene(); Script.FrameScene(princess);
            princess.FaceDirection = new Vector2(1f, 0f);
            ipo.CutToFadeValue(0f);
            agridge.CutToFadeValue(0f);
            ipo.TeleportToRefPoint(Map.GetRefPoint(null, "IpoNearPrincess1"));
            agridge.TeleportToRefPoint(Map.GetRefPoint(null, "AgridgeNearPrincess1"));
            wink.TeleportToRefPoint(Map.GetRefPoint(null, "WinkNearPrincess1"));

            onija.CutToFadeValue(0f);
            soldier1.CutToFadeValue(0f);
            soldier2.CutToFadeValue(0f);

            #endregion

            Script.FrameScene(wink, true);
            Dialog.SayAndContinue(wink, "The Princess has been taken!");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            ScreenTransition.DoBattleTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }

            Sound.PlayNextMusic(true);
            Script.CleanupScene();
            FightGameState.StartFight(FightGameState.scorcherFight1, FightGameState.winkAgridgeParty);
        }

        /// <summary>
        /// Same placement as the first fight, except that Ipo, Agridge and both mages are cut to
        /// fade 1 rather than 0, and the fight uses the party that includes Ipo.
        /// </summary>
        public static IEnumerable<int> FightPrincessGuardsAgain()
        {
            Player wink = Player.ThePlayer;
            Dude ipo = AI.Get("Ipo");
            Dude agridge = AI.Get("Agridge");
            Dude princess = AI.Get("The Princess");
            Dude onija = AI.Get("Onija");
            Dude soldier1 = AI.Get("Eena Mage 1");
            Dude soldier2 = AI.Get("Eena Mage 2");

            #region positioning

            Script.SetupScene();
            ipo.CutToFadeValue(1f);
            agridge.CutToFadeValue(1f);
            ipo.TeleportToRefPoint(Map.GetRefPoint(null, "IpoNearPrincess1"));
            agridge.TeleportToRefPoint(Map.GetRefPoint(null, "AgridgeNearPrincess1"));
            wink.TeleportToRefPoint(Map.GetRefPoint(null, "WinkNearPrincess1"));

            onija.CutToFadeValue(0f);
            soldier1.CutToFadeValue(1f);
            soldier2.CutToFadeValue(1f);

            #endregion

            Script.FrameScene(wink, true);
            Dialog.SayAndContinue(wink, "Now is our chance to save the Princess!");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            ScreenTransition.DoBattleTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }

            Sound.PlayNextMusic(true);
            Script.CleanupScene();
            FightGameState.StartFight(FightGameState.scorcherFight1, FightGameState.winkAgridgeIpoParty);
        }

        /// <summary>
        /// Places the party at the NearPrincess1 points with fades cut to 0, then signals the
        /// transition and waits for it to clear before the dialog. Midway, Agridge and Ipo move to
        /// the NearPrincess2 points at fade 1. The scene ends by loading theGrove straight after
        /// cleanup, with no closing transition.
        /// </summary>
        public static IEnumerable<int> PostFightPrincessGuards()
        {
            Player wink = Player.ThePlayer;
            Dude ipo = AI.Get("Ipo");
            Dude agridge = AI.Get("Agridge");
            Dude princess = AI.Get("The Princess");
            Dude onija = AI.Get("Onija");

            #region positioning

            Script.SetupScene();
            ipo.CutToFadeValue(0f);
            agridge.CutToFadeValue(0f);
            wink.CutToFadeValue(0f);
            ipo.TeleportToRefPoint(Map.GetRefPoint(null, "IpoNearPrincess1"));
            agridge.TeleportToRefPoint(Map.GetRefPoint(null, "AgridgeNearPrincess1"));
            wink.TeleportToRefPoint(Map.GetRefPoint(null, "WinkNearPrincess1"));
            onija.CutToFadeValue(0f);
            princess.CutToFadeValue(0f);

            #endregion

            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
            {
                yield return 0;
            }
            Script.FrameScene(onija);
            Dialog.SayAndContinue(onija, "See how quickly my warriors are defeated?");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.FrameScene(agridge);
            Dialog.SayAndContinue(agridge, "Eena is devolving rapidly.\nHalf her personality is missing.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.FrameScene(ipo);
            Dialog.SayAndContinue(ipo, "Is she gone?");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.FrameScene(agridge);
            Dialog.SayAndContinue(agridge, "She fled into the Stone Path.\nWe can follow her.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            agridge.CutToFadeValue(1f);
            agridge.TeleportToRefPoint(Map.GetRefPoint(null, "AgridgeNearPrincess2"));
            ipo.CutToFadeValue(1f);
            ipo.TeleportToRefPoint(Map.GetRefPoint(null, "IpoNearPrincess2"));

            Script.FrameScene(ipo);
            Dialog.SayAndContinue(ipo, "I... don't understand.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            // The princess gets a looping directional animation with her wiggly origin raised 1.5
            // units, and she fades in over 0.2 before being framed.
            princess.PlayAnimation(ThePrincessTemplate.pissedAnim.anim, LoopMode.Loop);
            princess.isAnimDirectional = true;
            princess.toWigglyOrigin = new Vector3(0f, 1.5f, 0f);
            princess.FadeIn(0.2f);
            Script.FrameScene(princess);
            Dialog.SayAndContinue(princess, "Get back here!");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.FrameScene(agridge);
            Dialog.SayAndContinue(agridge, "Spiritual matters do not directly apply to your world, Princess.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            Script.CleanupScene();
            PlayGameState.Instance.LoadMap("theGrove");
        }

        /// <summary>
        /// The first loop waits out any Continue still pending from earlier dialog before Agridge
        /// speaks. The scene sets no story progress and loads no map.
        /// </summary>
        public static IEnumerable<int> AgridgeConsultScene()
        {
            Player wink = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");
            Script.SetupScene();
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Dialog.SayByNameAndContinue(agridge.name, "I am uncertain where to follow them. We could find out more information about their opponent in Netherwater before we depart.", Color.DarkCyan);
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.CleanupScene();
        }

        /// <summary>
        /// Agridge's line is followed by one of three lines, chosen by which map is loaded:
        /// netherwater, market2, or any other. Then RevealedKing is set and the egg state is
        /// force-hidden. The script waits until that state is off the stack, so the transition and
        /// the load of house begin only after it is gone.
        /// </summary>
        public static IEnumerable<int> EggRevealedKingScene()
        {
            Player wink = Player.ThePlayer;
            Dude ipo = AI.Get("Ipo");
            Dude agridge = AI.Get("Agridge");
            Script.SetupScene();
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Dialog.SayByNameAndContinue(agridge.name, "Netherwater! Why would he turn to such a miserable place?", agridge.color);
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            if (Map.IsLoaded("netherwater"))
            {
                Dialog.SayByNameAndContinue(ipo.name, "We must search Netherwater and seek him out.", ipo.color);
                while (Dialog.IsWaitingForContinue)
                {
                    yield return 0;
                }
            }
            else if (Map.IsLoaded("market2"))
            {
                Dialog.SayByNameAndContinue(agridge.name, "We must return to Netherwater and seek him out.\nSpeak to me when you are ready.", agridge.color);
                while (Dialog.IsWaitingForContinue)
                {
                    yield return 0;
                }
            } else
            {
                Dialog.SayByNameAndContinue(ipo.name, "We must return through the waterfall and seek him out.", ipo.color);
                while (Dialog.IsWaitingForContinue)
                {
                    yield return 0;
                }
            }

            Winkali.AdvanceStory(Winkali.StoryProgress.RevealedKing);
            EggGameState.ForceHide();
            while (EggGameState.inst.IsOnStack)
            {
                yield return 0;
            }
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }
            Script.CleanupScene();

            PlayGameState.Instance.LoadMap("house");
        }

        /// <summary>
        /// Agridge asks a question, and the script then reads the player's answer as text to choose
        /// the reply.
        /// </summary>
        public static IEnumerable<int> ApproachTreeEntryScene()
        {
            Player wink = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");

            Script.SetupScene(); Script.FrameScene(agridge);

            // are you ready
            Dialog.SayByNameAndContinue(agridge.name, "Are you preparing to meditate?", agridge.color);
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            // Waits for the answer before reading Dialog.Answer, so the text inspected below
            // belongs to the answer just given.
            while (!Dialog.IsAnswered)
            {
                yield return 0;
            }
            // The answer is lowercased and split on newlines. leLine is the second-to-last line
            // and preLines are all the lines before it, so the final line is never read. For
            // "no\nYes\n" the split gives "no", "yes" and a blank line, so leLine is "yes" and the
            // reply is Yes. A single-line answer such as "yes" leaves nothing to match and gets
            // No.
            string[] allString = Dialog.Answer.ToLowerInvariant().Split('\n');
            string[] preLines = allString.Length < 2 ? new string[] { "" } : allString.Take(allString.Length - 2).ToArray();
            string leLine = allString.Length < 2 ? "" : allString[allString.Length - 2];

            // && binds tighter than ||, so the test is that the second-to-last line contains yes,
            // or any earlier line does. Any substring counts, so a line like "yesterday" also
            // matches.
            if (!string.IsNullOrEmpty(leLine) && leLine.Contains("yes") || preLines.Any(x => x.Contains("yes")))
            {
                Dialog.SayByNameAndContinue(agridge.name, "Yes", agridge.color);
            }
            else
            {
                Dialog.SayByNameAndContinue(agridge.name, "No", agridge.color);
            }
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            // The flash is waited on until the screen is covered, then banquet loads.
            ScreenTransition.DoFlashTransition();
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }

            Script.CleanupScene();

            PlayGameState.Instance.LoadMap("banquet");
        }

        /// <summary>
        /// Plays Ipo's meganStandF loop for counter values 0 to 3 and stops the contextual
        /// animation for 4 to 7, then wraps the counter modulo 8. Called once per step, this gives
        /// 4 steps on and 4 off; for example, 3 becomes 4 and 7 wraps to 0. Callers start the
        /// counter at 0.
        /// </summary>
        static void UpdateIpoMeganFlicker(Dude ipo, ref int flicker)
        {
            if (flicker < 4)
            {
                ipo.PlayAnimation(IpoTemplate.meganStandF.anim, LoopMode.Loop);
            }
            else
            {
                ipo.StopContextualAnimation();
            }
            flicker = (flicker + 1) % 8;
        }
        /// <summary>
        /// Same 8-step cycle as Ipo's flicker, using Agridge's momStandF animation.
        /// </summary>
        static void UpdateAgridgeMomFlicker(Dude agridge, ref int flicker)
        {
            if (flicker < 4)
            {
                agridge.PlayAnimation(AgridgeTemplate.momStandF.anim, LoopMode.Loop);
            }
            else
            {
                agridge.StopContextualAnimation();
            }
            flicker = (flicker + 1) % 8;
        }

        /// <summary>
        /// Cuts Ipo, Agridge and the princess to fade 0 at their End points, turns Wink to face +Y
        /// and flickers Ipo while she is framed and speaks. After the exchange it waits for Wink to
        /// stop moving, starts the meditate loop, then plays the om sound and a flash. Music fades
        /// over a second and both the Winkali and Bravelix stories advance before netherwater
        /// loads.
        /// </summary>
        public static IEnumerable<int> IpoLastScene()
        {
            Player wink = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");
            Dude ipo = AI.Get("Ipo");
            Dude princess = AI.Get("The Princess");
            Script.SetupScene();

            ipo.CutToFadeValue(0f);
            ipo.TeleportToRefPoint(Map.GetRefPoint(null, "IpoEndPoint"));
            agridge.CutToFadeValue(0f);
            agridge.TeleportToRefPoint(Map.GetRefPoint(null, "AgridgeEndPoint"));
            princess.CutToFadeValue(0f);
            princess.TeleportToRefPoint(Map.GetRefPoint(null, "PrincessEndPoint"));

            Script.FrameScene(ipo);
            wink.FaceDirection = new Vector2(0f, 1f);
            int flicker = 0;
            while (!Dialog.IsFrameSceneComplete())
            {
                UpdateIpoMeganFlicker(ipo, ref flicker);
                yield return 0;
            }

            Dialog.SayAndContinue(ipo, "Winkali...");
            while (Dialog.IsWaitingForContinue)
            {
                UpdateIpoMeganFlicker(ipo, ref flicker);
                yield return 0;
            }

            Script.FrameScene(princess);

            Dialog.SayAndContinue(princess, "Oh no! You guys've stop'd fighting to gawk at him?");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            Script.FrameScene(wink);
            Dialog.SayAndContinue(wink, "stop arguing");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            Script.FrameScene(princess);
            Dialog.SayAndContinue(princess, "Truly untruthful utterances! Marvel at how the two of you nincompoops were distracted by his lack of magickal stenches and the redhead unsexed in under a pool! I'm starting to be bored by how ending a battle's just about you disappearing off.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.FrameScene(wink);
            Dialog.SayAndContinue(wink, "I think you should do that or sit down");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            while (wink.hasDestination)
            {
                yield return 0;
            }
            wink.CutToFadeValue(0f);
            wink.PlayAnimation(WinkaliTemplate.meditateAnim.anim, LoopMode.Loop);

            Script.FrameScene(agridge);
            Dialog.SayAndContinue(agridge, "Winkali has arranged a complete illusion. We must disperse, before Bravelix can determine that we are not real.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            agridge.FaceDirection = new Vector2(1f, 0f);
            Sound.Play(AgridgeTemplate.omSound);
            while (Script.Wait(AgridgeTemplate.omSound.Duration))
            {
                yield return 0;
            }
            ScreenTransition.DoFlashTransition();
            while (ScreenTransition.IsInTransition)
            {
                yield return 0;
            }
            Script.CleanupScene();

            Sound.FadeOutAndStopMusic(1f);
            Winkali.AdvanceStory(Winkali.StoryProgress.IpoAndAgridgeDisappeared);
            Bravelix.AdvanceStory(Bravelix.StoryProgress.PalaceExitedAfterBravelixFight);
            PlayGameState.Instance.LoadMap("netherwater");
        }

        public static IEnumerable<int> PalaceEntryTriggerScript(TriggerRegion trigger, object playerObject)
        {
            Player wink = Player.ThePlayer;
            // The event is enabled at the start of every run, whichever branch follows.
            trigger.triggerEvent.isEnabled = true;
            wink.EndInteract();
            Script.SetupScene();

            // Progress below FinishedPrincessGuardFight2 reports barred doors. Progress from there
            // up to IpoAndAgridgeDisappeared matches no branch and only cleans up the scene. The smash
            // plays only from IpoAndAgridgeDisappeared up to OpenedPalaceDoor.
            if ((int)Winkali.progress < (int)Winkali.StoryProgress.FinishedPrincessGuardFight2)
            {
                Dialog.SayAndContinue(wink, "The doors are barred shut. I am not strong enough to move them.");
                while (Dialog.IsWaitingForContinue)
                {
                    yield return 0;
                }
            }
            else if ((int)Winkali.progress >= (int)Winkali.StoryProgress.IpoAndAgridgeDisappeared && (int)Winkali.progress < (int)Winkali.StoryProgress.OpenedPalaceDoor)
            {
                Script.FrameScene(wink);
                while (!Dialog.IsFrameSceneComplete())
                {
                    yield return 0;
                }
                // A half-second pause, then the cross animation with its wiggly origin shifted by
                // (-0.75, -1), the right door model hidden, two sounds and a flash.
                while (Script.Wait(0.5f))
                {
                    yield return 0;
                }
                wink.PlayAnimation(WinkaliTemplate.crossAnim.anim, LoopMode.Loop);
                wink.isAnimDirectional = true;
                wink.toWigglyOrigin = new Vector3(-0.75f, -1, 0);
                Map.SetPlacementVisible(null, "treeDooRightModel", false);
                Sound.Play(WinkaliTemplate.doorSmashSound);
                Sound.Play(WinkaliTemplate.poundingSound);
                ScreenTransition.DoFlashTransition();
                while (ScreenTransition.IsInTransition)
                {
                    yield return 0;
                }
                while (Script.Wait(0.5f))
                {
                    yield return 0;
                }
                // The animation and origin are reset between the fade-out and the fade-in, each
                // fade is waited on until complete, and only then is OpenedPalaceDoor set.
                wink.FadeOut(0.2f);
                while (!wink.IsFadingComplete)
                {
                    yield return 0;
                }
                wink.StopContextualAnimation();
                wink.isAnimDirectional = false;
                wink.toWigglyOrigin = Vector3.Zero;
                wink.FadeIn(0.2f);
                while (!wink.IsFadingComplete)
                {
                    yield return 0;
                }
                Winkali.AdvanceStory(Winkali.StoryProgress.OpenedPalaceDoor);
            }
            else if ((int)Winkali.progress >= (int)Winkali.StoryProgress.OpenedPalaceDoor)
            {
                ScreenTransition.DoStandardScriptTransition();
                while (ScreenTransition.IsNotFullyObscured)
                {
                    yield return 0;
                }
                Script.CleanupScene();
                PlayGameState.Instance.LoadMap("palaceHalls");
                yield break;
            }
            Script.CleanupScene();
        }

        public static IEnumerable<int> AviVisitTriggerScript(TriggerRegion trigger, object playerObject)
        {
            // Runs only while progress is at least FinishedPrincessGuardFight2 and below HeardGong,
            // and Bravelix's progress is below LanguishedInTheFinalBed. Outside that window the
            // trigger does nothing.
            if ((int)Winkali.progress >= (int)Winkali.StoryProgress.FinishedPrincessGuardFight2 && (int)Winkali.progress < (int)Winkali.StoryProgress.HeardGong && (int)Bravelix.progress < (int)Bravelix.StoryProgress.LanguishedInTheFinalBed)
            {
                Script.SetupScene();
                // Music stops at once, the pulse effect starts and the dialog font switches before
                // Bravelix's line. HeardGong is set before cleanup, and then house loads.
                Sound.StopMusicImmediately();
                FullScreenEffects.StartPulse();
                PlayGameState.SetRealWorldDialogFont();
                Dialog.SayByNameAndContinue("Bravelix", "What the hell?", Color.Magenta);
                while (Dialog.IsWaitingForContinue)
                {
                    yield return 0;
                }
                ScreenTransition.DoStandardScriptTransition();
                while (ScreenTransition.IsNotFullyObscured)
                {
                    yield return 0;
                }
                Winkali.AdvanceStory(Winkali.StoryProgress.HeardGong);
                Script.CleanupScene();
                PlayGameState.Instance.LoadMap("house");
            }
        }

        /// <summary>
        /// Starts ConfrontOnijaScene only from FinishedPrincessGuardFight2 up to, but not
        /// including, DefeatedOnija.
        /// </summary>
        public static IEnumerable<int> ApproachOnijaTriggerScript(TriggerRegion trigger, object playerObject)
        {
            if ((int)Winkali.progress >= (int)Winkali.StoryProgress.FinishedPrincessGuardFight2 && (int)Winkali.progress < (int)Winkali.StoryProgress.DefeatedOnija)
            {
                Script.StartScript(ConfrontOnijaScene());
            }
            yield break;
        }
        /// <summary>
        /// Walks Onija 15 units along +X and waits for his arrival, then runs the exchange and sets
        /// the transition toward End.In. After switching the music to immaterialEvil3 it enables
        /// the JudgeScene event. It then waits, takes one more step and cleans up.
        /// </summary>
        public static IEnumerable<int> ConfrontOnijaScene()
        {

            Player wink = Player.ThePlayer;
            Dude onija = AI.Get("Onija");
            Dude ipo = AI.Get("Ipo");
            Script.SetupScene();
            onija.SetDestination(onija.Position.GetXy() + new Vector2(15f, 0f));
            while (onija.hasDestination)
            {
                yield return 0;
            }
            Script.FrameScene(wink);
            Dialog.SayByNameAndContinue("Winkali", "What... What are you? \nNot a man so much as a \"He-man\"...", Color.Red);
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Script.FrameScene(onija);
            Dialog.SayAndContinue(onija, "I know not what you just said, but I declare this a judgement nonetheless.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            ScreenTransition.start = ScreenTransition.End.In;
            while (ScreenTransition.IsInTransition)
            {
                yield return 0;
            }
            Sound.StopMusicImmediately();
            Sound.LoadNextMusic("immaterialEvil3");
            Sound.PlayNextMusic();
            Map.eventDictionary.GetEvent("JudgeScene").isEnabled = true;
            // The loop ends only when the JudgeScene event's isEnabled reads false again; this
            // method sets it to true just before.
            while (Map.eventDictionary.GetEvent("JudgeScene").isEnabled)
            {
                yield return 0;
            }
            while (ScreenTransition.IsInTransition)
            {
                yield return 0;
            }
            // One extra step passes after the transition before the scene is cleaned up.
            yield return 0;
            Script.CleanupScene();
            // Clears customData on every non-player thing whose map layer belongs to palaceHalls;
            // things without a layer are skipped. TelescopeStart is then enabled and netherwater
            // loads.
            foreach (Thing thing in Thing.allExtantExcludingPlayer.Cast<Thing>())
            {
                if (thing.MapLayer != null && thing.MapLayer.parentMap.fileLocation == "palaceHalls") {
                    thing.customData = null;
                }
            }
            Map.eventDictionary.GetEvent("TelescopeStart").isEnabled = true;
            PlayGameState.Instance.LoadMap("netherwater");
        }

        /// <summary>
        /// Builds a crowd of 40 jurors, lets them settle a vote by position, may sink one palace
        /// thing, then asks the player for a ruling and slides Wink toward Glug. It yields
        /// throughout, so placing the jurors and waiting on music, dialog and transitions spread
        /// over many steps.
        /// </summary>
        public static IEnumerable<int> JudgeScene()
        {
            Player wink = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");
            Dude ipo = AI.Get("Ipo");
            Dude onija = AI.Get("Onija");
            Dude bravelix = AI.Get("Bravelix");
            Dude glug = AI.Get("Glug 1");
            Dude princess = AI.Get("The Princess");

            Script.SetupScene();

            List<Dude> allJurors = new List<Dude>();
            const int nJurors = 40;
            float maxRadius = 20f;
            // With 40 jurors and a radius of 20, personalSpace is (40 / 40) * 1.5 = 1.5, which is
            // also the starting minimum gap between juror destinations.
            float personalSpace = ((maxRadius * 2f) / (float)nJurors) * 1.5f;
            float minDist = personalSpace;
            int nockedDown = 0;
            while (allJurors.Count < nJurors)
            {
                Dude newDude;
                // Each juror gets one of three names at random, drawn from the player's random
                // source.
                switch (wink.random.Next(3))
                {
                    case 0: newDude = new Dude() { name = "judge" }; break;
                    case 1: newDude = new Dude() { name = "judge 3" }; break;
                    default: newDude = new Dude() { name = "judge 5" }; break;
                }
                // The jurors are made with new and never spawned, so they do not register with
                // the scene, cannot be selected and ignore the within-signal. They are stepped by
                // hand through Update in this method.
                newDude.myWalky.moveSpeed = wink.myWalky.moveSpeed;
                // Every juror starts at JudgePoint1 facing +Y and flying, with the player's move
                // speed.
                newDude.TeleportToRefPoint(Map.GetRefPoint(null, "JudgePoint1"));
                newDude.FaceDirection = new Vector2(0f, 1f);
                // The first destination is Wink's position plus an offset from
                // UniformOnDiscIntNormal(personalSpace). The retry loop below adds a second
                // offset, drawn with radius 10, on top of it.
                newDude.SetDestination(wink.Position.GetXy() + wink.random.UniformOnDiscIntNormal(personalSpace));
                newDude.isFlying = true;
                float minDistToTry = minDist;
                Vector2 destination;
                int j;
                // Tries candidate destinations until one is at least minDistToTry from every
                // placed juror's destination. Each failure lowers the gap by 1.5 / 40 = 0.0375 and
                // yields a step. After about 40 failures the gap reaches 0, held there by
                // Math.Max. At 0 the squared comparison can no longer be true, so the next
                // candidate is accepted.
                while (true)
                {
                    destination = newDude.destination + wink.random.UniformOnDiscIntNormal(maxRadius / 2f);
                    j = 0;
                    while (j < allJurors.Count)
                    {
                        Dude placedJuror = allJurors[j];
                        if (Vector2.DistanceSquared(destination, placedJuror.destination) < (minDistToTry * minDistToTry))
                        {
                            break;
                        }
                        j++;
                    }
                    // j equal to the count means the inner scan went through every placed juror
                    // without a conflict.
                    if (j >= allJurors.Count)
                    {
                        break;
                    }

                    minDistToTry = Math.Max(0f, minDistToTry - personalSpace / (float)nJurors);
                    yield return 0;
                }

                newDude.SetDestination(destination);
                allJurors.Add(newDude);
                // nockedDown is ceil(count / (1.5 * 4)), that is ceil(count / 6). It is recomputed
                // for each juror, but only the value after the last one, ceil(40 / 6) = 7, is used
                // later.
                nockedDown = (int)Math.Ceiling((float)allJurors.Count / (personalSpace * 4f));

                // Waits until the queued music has loaded and started before its state is queried or
                // resumed.
                while (Sound.IsMusicStopped)
                {
                    yield return 0;
                }

                // Every placed juror is updated once for each new juror, so the early jurors start
                // moving while the later ones are still being placed.
                foreach (Dude juror in allJurors) {
                    juror.Update();
                }
                // Playback is resumed only when the track is paused, so the loop does
                // not restart it for each new juror.
                if (Sound.IsMusicPaused)
                {
                    Sound.ResumeMusic();
                }
            }
            // Once all jurors are placed, the transition is set toward End.In and waited on before
            // Glug speaks.
            ScreenTransition.start = ScreenTransition.End.In;
            while (ScreenTransition.IsInTransition)
            {
                yield return 0;
            }
            Dialog.SayAndContinue(glug, "I suppose that I must be at fault again. Pushing me down as they are, seems that my life will be spared to assume the role of Judge.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Dialog.SayByNameAndContinue(onija.name, "Glug speaketh thee truth, and we must reach a decision.", onija.color);
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            // In each tally pass, the first juror in the list only sets dside to Bravelix. Each
            // later juror whose destination X is more than 0.5 past dside's takes over as dside.
            // With Bravelix at X 3, a juror at 3.6 takes over and one at 3.4 does not. The check
            // at the last index compares i with nJurors, which equals the list size of 40.
            Dude dside = null;
            bool live;
            int i;
            while (true)
            {
                live = true;
                for (i = 0; i < allJurors.Count; i++)
                {
                    Dude juror = allJurors[i];
                    juror.Update();
                    if (dside == null)
                    {
                        dside = bravelix;
                    }
                    else
                    {
                        if (juror.destination.X > dside.destination.X + 0.5f)
                        {
                            dside = juror;
                        } else if (i == nJurors - 1 && dside != bravelix)
                        {
                            live = false;
                        }
                    }
                }
                // The tally repeats every frame while live is still true, dside is still Bravelix and
                // the music keeps playing. Any one of these changing ends it.
                if (!(live && dside == bravelix && !Sound.IsMusicStopped && !Sound.IsMusicPaused))
                {
                    break;
                }
                // Between passes the list is shuffled and each juror gets a new
                // moveToDestinationTime from 0 to 0.5, so the next pass meets the jurors in a new
                // order.
                wink.random.Shuffle(allJurors);
                foreach (Dude juror in allJurors)
                {
                    juror.moveToDestinationTime = wink.random.NextFloat(0f, 0.5f);
                }
                yield return 0;
            }
            // ensuring nock-downs are rightly incrementally added even with laggy framhrates:
            int which = 0;
            // Each juror gets a longer move time from 1 to 2 and one update, and the script yields
            // after every nockedDown jurors. With 40 jurors and nockedDown at 7, it yields after
            // the 7th, 14th, 21st, 28th and 35th, and the last five are updated with no yield
            // after them.
            foreach (Dude juror in allJurors)
            {
                juror.moveToDestinationTime = wink.random.NextFloat(1f, 2f);
                juror.Update();
                which++;
                if (which % nockedDown == 0)
                {
                    yield return 0;
                }
            }
            // Waits for the music to stop, then plays the rift_silence_6 sound.
            while (!Sound.IsMusicStopped)
            {
                yield return 0;
            }
            Sound.Play(SoundEffectDepot.AcquireSound("rift_silence_6"));
            // Runs only while live is still true. The first non-player thing found on a
            // palaceHalls layer is sunk, and the break after its loop ends the search, so at most
            // one thing sinks.
            if (live)
            {
                foreach (Thing scenic in Thing.allExtantExcludingPlayer)
                {
                    if (scenic.MapLayer != null && scenic.MapLayer.parentMap.fileLocation == "palaceHalls")
                    {
                        wink.random.Shuffle(allJurors);
                        foreach (Dude juror in allJurors)
                        {
                            juror.moveToDestinationTime = wink.random.NextFloat(0f, 0.5f);
                        }
                        float startPosY = scenic.Position.Y;
                        // The drop distance is the lowest drawn pixel scaled by 2/16. For example,
                        // a lowest pixel of 24 sinks the object 3 units.
                        float goalPosY = startPosY - (scenic.GetLocalDrawBoundsNoZoom().Bottom * 2f / 16f);
                        // Fifteen seconds are counted down by 0.01666 per step, about 900 steps.
                        // Each step the thing turns 20 degrees, a full turn every 18 steps, and
                        // its Y is lerped from start to goal by the elapsed fraction. Every
                        // non-player thing, this one included, then drops 0.2, so this one sits
                        // 0.2 below its lerp point at each yield and the others drop about 180
                        // units in all.
                        float striveSeconds = 15f;
                        while (striveSeconds > 0f)
                        {
                            scenic.FaceDirection = scenic.FaceDirection.Vector2Rotate(Microsoft.Xna.Framework.MathHelper.ToRadians(20f));
                            scenic.Position = new Vector3(scenic.Position.X, Microsoft.Xna.Framework.MathHelper.Lerp(startPosY, goalPosY, 1f - (striveSeconds / 15f)), scenic.Position.Z);
                            striveSeconds -= 0.01666f;
                            foreach (Thing glub in Thing.allExtantExcludingPlayer)
                            {
                                glub.Position -= new Vector3(0f, 0.2f, 0f);
                            }
                            yield return 0;
                        }
                        break;
                    }
                }
            }
            // Waits for the camera framing. The dialog then alternates with two screen shakes, and
            // after each shake the jurors are reshuffled and given new move times from 0 to 0.5.
            while (!Dialog.IsFrameSceneComplete())
            {
                yield return 0;
            }
            Dialog.SayAndContinue(ipo, "The people have spoken, but they do not speak with one voice.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            ShakeScreen(3f, 0f);
            wink.random.Shuffle(allJurors);
            foreach (Dude juror in allJurors)
            {
                juror.moveToDestinationTime = wink.random.NextFloat(0f, 0.5f);
            }
            Dialog.SayAndContinue(agridge, "That tremor occurred from a pile of crushed, pureblooded man.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            ShakeScreen(2f, 0f);
            wink.random.Shuffle(allJurors);
            foreach (Dude juror in allJurors)
            {
                juror.moveToDestinationTime = wink.random.NextFloat(0f, 0.5f);
            }
            Dialog.SayAndContinue(ipo, "In order to work for the people, we should defer to the chosen Judge for our decision.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Dialog.SayByNameAndContinue(onija.name, "WORSHIP, what a good idea we haven't tried! So Glug, what WORSHIP would speak thee?", onija.color);
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            Dialog.SayAndContinue(glug, "Nearly dead, since crushing usually kills.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            // The four texts line up by index with the four options, so choosing the second text
            // gives ForTheDeathOfGlug. answer starts as Unknown and is set only by the choice
            // callback. The script waits for Continue and then until answer has changed.
            Dside.JudgeAnswer answer = Dside.JudgeAnswer.Unknown;
            Dside.JudgeAnswer[] options = new Dside.JudgeAnswer[] { Dside.JudgeAnswer.ForTheAgriwego, Dside.JudgeAnswer.ForTheDeathOfGlug, Dside.JudgeAnswer.ForTheImprisonmentOfBravelix, Dside.JudgeAnswer.ForTheAcquittalOfBravelix };
            string[] texts = new string[] { "Let the Agriwego cause continue.", "Deal him his doom, the Deafeoth!", "Commit the mockist of a madman to a cell.", "Set freely the very wizard himself." };
            // The transition is set toward End.Out and waited on before the choices appear.
            ScreenTransition.start = ScreenTransition.End.Out;
            while (ScreenTransition.IsInTransition)
            {
                yield return 0;
            }
            Dialog.OfferChoices(texts, (int index) => {
                answer = options[index];
            });
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }
            while (answer == Dside.JudgeAnswer.Unknown)
            {
                yield return 0;
            }
            // The ruling goes to whoever the tally left in dside: Bravelix, or the juror that took
            // over.
            dside.SetJudgeRuling(answer);

            yield return 0;

            // Wink slides toward Glug along X by a step of (goalX - startX) * (1 - momentum), with
            // momentum starting at 0.97. With startX 10 and goalX 0, the first step is -0.3 and
            // the second is -10 * (1 - 0.9409) = -0.591. The loop runs only while Wink's X is
            // greater than Glug's, so it does nothing if Wink starts at or left of him.
            float startX = wink.Position.X;
            float goalX = glug.Position.X;
            float momentum = 0.97f;
            while (wink.Position.X > goalX) {
                wink.Position += new Vector3((goalX - startX) * (1f - momentum), 0f, 0f);
                // Momentum shrinks by 0.97 each frame, so each step is bigger than the one
                // before.
                momentum *= 0.97f;
                // On every step each juror is marked as having a ruling and given a new move time
                // from 0 to 0.5.
                foreach (Dude juror in allJurors)
                {
                    juror.hasJudgeRuling = true;
                    juror.moveToDestinationTime = wink.random.NextFloat(0f, 0.5f);
                }
                yield return 0;
            }

            // Set only after Wink's X has passed Glug's.
            cherishLife = true;
        }
    }
}
