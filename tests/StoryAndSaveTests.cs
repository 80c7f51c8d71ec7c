using System;
using System.IO;
using System.Linq;
using Clunky;
using TheGame;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The two stories' steps as their scripts set and test them, and the save that keeps them:
    /// the autosave after a scene, a fight win pending in the save, and continuing from it. Maps
    /// are not in the source, so a story test lays out a bare map (as Map.SetEmptyMap builds one)
    /// with the spawns and ref points its scenes read and a trigger region under the player for
    /// each event.
    /// </summary>
    public class StoryAndSaveTests
    {
        GameHost g = GameHost.Get();

        /// <summary>
        /// Starts play as a fresh run does, with no map yet: New Game first deletes the save,
        /// Continue loads it. The missing map's popup goes to the returned stderr text.
        /// </summary>
        string Play(bool newGame)
        {
            return EngineTests.CaptureErrors(() =>
            {
                g.StopStates();
                g.Do(() =>
                {
                    if (Map.theMap != null)
                    {
                        Map.CleanupForStop();
                        Map.SetMap(null);
                    }
                    if (newGame)
                        TheSave.DeleteSave();
                    Game.StartStateImmediate(new PlayGameState());
                });
                g.Until(() => g.Top is PlayGameState);
            });
        }

        void OnMap(string map, string player, string[] points, params string[] events)
        {
            g.Do(() =>
            {
                Map.SetEmptyMap();
                Map.theMap.fileLocation = map;
                MapLayer layer = Map.theMap.layers[0];
                layer.name = "Floor1";
                layer.spawnPoints.Add(new SpawnPoint(player, layer, new Vector2(48, 48)));
                foreach (string p in points)
                {
                    if (Map.spawnFactory.GetTemplate(p) != null) layer.spawnPoints.Add(new SpawnPoint(p, layer, new Vector2(44, 48)));
                    else layer.refPoints.Add(new RefPoint(p, layer, new Vector2(40, 40)));
                }
                foreach (string id in events)
                {
                    TriggerRegion r = new TriggerRegion { gon = new Polygon(), triggerEvent = Map.eventDictionary.GetEvent(id) };
                    r.gon.vertices.AddRange(new[] { new Vector2(46, 46), new Vector2(50, 46), new Vector2(50, 50), new Vector2(46, 50) });
                    layer.triggers.Add(r);
                }
                GameHost.RestartMap();
            });
        }

        /// <summary>The player clicks the clickable and walks up to it.</summary>
        void Click(string name)
        {
            g.Do(() => World.EveryInanimateThing.OfType<ClickableThing>().First(t => t.name == name).TryInteract(Player.ThePlayer));
        }

        /// <summary>
        /// Answers each line with the dialog's continue and each offer with the first of the given
        /// choices shown, until the condition holds.
        /// </summary>
        void PlayUntil(Func<bool> done, params string[] choices)
        {
            g.Until(() =>
            {
                if (Dialog.IsWaitingForContinue) Dialog.ChooseContinue();
                foreach (string c in choices)
                    if (g.HasButton(c)) g.Press(c);
                return done();
            }, 60);
        }

        [Fact]
        public void HouseIntroSetsItsStepAndTheNextHouseStartGoesOnToIsaac()
        {
            Play(true);
            g.Do(() => Bravelix.progress = Bravelix.StoryProgress.None);
            OnMap("house", "Bravelix", new[] { "Mom", "Isaac", "Gabby", "TableSeat2" }, "HouseStart");
            // The first morning's house start runs Bravelix's intro, which sets its step and sits
            // him at the Gariverse demo.
            g.Until(() => g.Top is GariverseGameState);
            Assert.Equal(Bravelix.StoryProgress.Introduced, g.Get(() => Bravelix.progress));

            // A click leaves the demo. The next house start, a wake-up (the front-door spawn the
            // intro asked for is left unused by its load of the map already open), tests
            // Introduced and runs Isaac's intro: breakfast at the table with Mom, Isaac and Gabby,
            // ending on MetIsaac, bound for the yard.
            string errors = EngineTests.CaptureErrors(() =>
            {
                g.Do(() =>
                {
                    Game.StopStateImmedate(GariverseGameState.inst);
                    ((BravelixTemplate)Map.spawnFactory.GetTemplate("Bravelix")).pendingSpawnPoint = null;
                    Map.RestartLevel();
                });
                g.Until(() => Player.ThePlayer.Position.GetXy() == new Vector2(40, 40));
                PlayUntil(() => Bravelix.progress == Bravelix.StoryProgress.MetIsaac, "Forgot? I've been waiting for you.", "Okay.");
                g.Until(() => Map.theMap == null && g.Top is PlayGameState);
            });
            Assert.Contains("Map/yard.emap", errors);
        }

        [Fact]
        public void PalaceDoorSmashSetsItsStepAndLetsTheGuardsFightThrough()
        {
            Play(true);
            g.Do(() => Winkali.progress = Winkali.StoryProgress.IpoAndAgridgeDisappeared);
            // Before the doors are open the halls' guards let Winkali by.
            OnMap("palaceHalls", "Winkali", new string[0], "ApproachManyGuards");
            g.Frames(5);
            Assert.False(g.Get(() => FightGameState.Instance.IsOnStack || Player.IsMovementLocked()));

            // The doors smash, and the step is set once Winkali has faded back in.
            OnMap("treeEntry", "Winkali", new string[0], "PalaceEntry");
            Click("Enter the Palace");
            g.Until(() => Winkali.progress == Winkali.StoryProgress.OpenedPalaceDoor);
            g.Until(() => !Player.IsMovementLocked());

            EngineTests.CaptureErrors(() =>
            {
                OnMap("palaceHalls", "Winkali", new string[0], "ApproachManyGuards");
                g.Until(() => g.Top == FightGameState.Instance);
                Assert.Same(FightGameState.lotsaguysFight, Fighty.currentScenario);
                g.Do(FightGameState.EndFight);
                g.Until(() => g.Top is PlayGameState);
            });
            g.Do(TheSave.DeleteSave);
        }

        [Fact]
        public void SceneEndAutosavesAfterAChangeAndContinueRestoresIt()
        {
            Play(true);
            g.Do(() => { Winkali.progress = Winkali.StoryProgress.MetIpo; Bravelix.progress = Bravelix.StoryProgress.SecondDayStarted; });
            OnMap("treeEntry", "Winkali", new string[0], "PalaceEntry");
            g.Do(() => { Player.ThePlayer.Position = new Vector3(20, 30, 0); Bravelix.stateModifiedSinceSave = false; });

            // The barred doors' line changes nothing, so its scene ends without a save.
            Click("Enter the Palace");
            PlayUntil(() => !Player.IsMovementLocked());
            g.Frames(2);
            Assert.False(File.Exists(TheSave.saveFilePath));

            // With a change since the last save (a story step or a new map), the next scene's end
            // saves on the first frame back in control, with Winkali's place from the live player.
            g.Do(() => Bravelix.stateModifiedSinceSave = true);
            Click("Enter the Palace");
            PlayUntil(() => File.Exists(TheSave.saveFilePath));
            Assert.False(g.Get(() => Bravelix.stateModifiedSinceSave));

            g.Do(() => { Winkali.progress = Winkali.StoryProgress.None; Bravelix.progress = Bravelix.StoryProgress.None; Winkali.spawnPosition = Vector2.Zero; });
            string errors = Play(false);
            Assert.Equal(Winkali.StoryProgress.MetIpo, g.Get(() => Winkali.progress));
            Assert.Equal(Bravelix.StoryProgress.SecondDayStarted, g.Get(() => Bravelix.progress));
            Assert.Equal(new Vector2(20, 30), g.Get(() => Winkali.spawnPosition));
            Assert.Contains("Map/treeEntry.emap", errors);
            g.Do(TheSave.DeleteSave);
        }

        [Fact]
        public void ContinueAppliesAPendingFightWinAndAWrongRootTagOrBadDataStartsANewGame()
        {
            // A win saved on its battle map is still pending when the game is closed; continuing
            // applies it and goes to the map after the fight instead of the saved one.
            Play(true);
            OnMap("waterfallBattle", "Winkali", new string[0]);
            g.Do(() => { Winkali.progress = Winkali.StoryProgress.MetIpo; FightGameState.SaveOnFightWin(FightGameState.glugFight1); });
            g.Do(() => Winkali.pendingWinScenario = FightGameState.ScenarioCode.None);
            string errors = Play(false);
            Assert.Equal(Winkali.StoryProgress.FinishedGlugFight1, g.Get(() => Winkali.progress));
            Assert.Equal(FightGameState.ScenarioCode.None, g.Get(() => Winkali.pendingWinScenario));
            Assert.Contains("Map/forest.emap", errors);
            Assert.DoesNotContain("waterfallBattle", errors);

            g.Do(() => File.WriteAllText(TheSave.saveFilePath, "<otherSave>\n</otherSave>\n"));
            errors = Play(false);
            Assert.Contains("root tag bravelixSave not found", errors);
            Assert.Contains("Map/house.emap", errors);

            // So does a save whose data inside the right root tag does not load.
            g.Do(() => File.WriteAllText(TheSave.saveFilePath, "<bravelixSave>\n<stray/>\n</bravelixSave>\n"));
            errors = Play(false);
            Assert.Contains("Found unexpected tag <stray>", errors);
            Assert.Contains("Map/house.emap", errors);
            g.Do(TheSave.DeleteSave);
        }
    }
}
