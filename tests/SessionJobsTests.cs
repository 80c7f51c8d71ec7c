/*
 * Drives the running game through one shared GameHost to check the session around the story: New
 * Game and Continue with the save file, the pause menu, options in config.ini, end-of-game
 * credits, full screen and the crash log, a comic, the fight loading screen and the Legend of the
 * Spear title. Each test sets state with g.Do, moves time with g.Frames or g.Until, and reads
 * values back with g.Get. A map whose file is absent raises an error that
 * EngineTests.CaptureErrors returns as text, so the tests tell which map was loaded by finding its
 * path in that text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Clunky;
using TheGame;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The play session around the story: starting and continuing play, the pause menu, options,
    /// credits, full screen, the crash report, comics, loading screens and the "Legend of the Spear"
    /// title. The test window has no keyboard focus (Game.HasFocus is false under xvfb-run), so
    /// where a key or a click needs focus the handler it reaches is called instead.
    /// </summary>
    public class SessionJobsTests
    {
        /// <summary>
        /// The host every test drives; anything a test changes that would outlive it, such as
        /// config.ini, isEndOfGame or full screen, is put back before the test ends.
        /// </summary>
        GameHost g = GameHost.Get();

        [Fact]
        public void NewGameOverASaveKeepsABackupThenPlaysTheHouseThroughTheLoadingScreen()
        {
            Directory.CreateDirectory("saves");
            // Removing old backups makes backup1.save the copy that this test's New Game writes,
            // so the check further down reads the save written here.
            if (Directory.Exists("saves/backups"))
                Directory.Delete("saves/backups", true);
            // A save holding only its root tag is enough for the title to offer Continue.
            File.WriteAllText(TheSave.saveFilePath, "<bravelixSave />");
            g.ToTitle();
            Assert.True(g.HasButton("Continue"));

            // Seeded below zero so that the check after New Game, which wants 0 or more, can only
            // pass if the loading screen started.
            g.Do(() => LoadingGameState.timeShowingLoadingScreen = -1f);
            string errors = EngineTests.CaptureErrors(() =>
            {
                g.Press("New Game");
                g.Until(() => g.Top is PlayGameState);
            });
            // The loading screen ran (its OnStart resets the time) and has gone.
            Assert.True(g.Get(() => LoadingGameState.timeShowingLoadingScreen) >= 0f);
            Assert.False(g.Get(() => PlayGameState.Instance.mapLoadingState.IsOnStack));
            // New Game moved the old save aside: the backup holds the exact text written above,
            // and no save file is left.
            Assert.Equal("<bravelixSave />", File.ReadAllText("saves/backups/backup1.save"));
            Assert.False(File.Exists(TheSave.saveFilePath));
            // The house map is not on disk, so its load error in the captured text shows that New
            // Game went to the house.
            Assert.Contains("Map/house.emap", errors);

            // Play goes on without the map; Esc (CheckForPause's Enable) opens the pause menu.
            g.Frames(5);
            // preventPause is set while a loading screen runs, as the fight test shows, and must
            // be clear again before pausing works.
            Assert.False(g.Get(() => PauseGameState.preventPause));
            g.Do(() => PauseGameState.Enable());
            g.Frames(2);
            Assert.Same(PauseGameState.Instance, g.Top);
        }

        [Fact]
        public void ContinueLoadsTheMapOfTheSave()
        {
            g.Play();
            g.Do(() =>
            {
                // The saved map name comes from fileLocation; clearing the live map afterwards
                // means Continue can only learn "yard" from the save.
                Map.SetEmptyMap();
                Map.theMap.fileLocation = "yard";
                TheSave.SaveGame();
                Map.SetMap(null);
            });
            // Play("Continue") returns the captured error text, whose missing-map line names the
            // map the save pointed to.
            string errors = g.Play("Continue");
            Assert.Contains("Map/yard.emap", errors);
            // Unlike New Game, Continue keeps the save file.
            Assert.True(File.Exists(TheSave.saveFilePath));
        }

        [Fact]
        public void PauseMenuContinuesOpensOptionsAndCreditsAndAsksBeforeExit()
        {
            g.Play();
            g.Do(() => PauseGameState.Enable());
            g.Frames(2);
            // The pause menu pauses the world; Continue at the end of the test must undo this.
            Assert.True(g.Get(() => World.IsPaused));

            g.Press("Options");
            Assert.Same(OptionsMenuGameState.Instance, g.Top);
            g.Press("OK");
            Assert.Same(PauseGameState.Instance, g.Top);

            g.Press("Credits");
            Assert.Same(CreditsGameState.inst, g.Top);
            // A click closes plain credits after the reveal; Hide is what the click calls.
            g.Frames(2);
            // Hiding the credits returns to the pause menu that lies under them.
            g.Do(() => CreditsGameState.inst.Hide());
            g.Until(() => g.Top == PauseGameState.Instance);
            Assert.True(g.HasButton("Continue"));

            g.Press("Exit");
            // Exit first asks a Yes/No question in place of the menu buttons, and No brings the
            // menu back.
            Assert.True(g.HasButton("Yes"));
            Assert.False(g.HasButton("Continue"));
            g.Press("No");
            g.Press("Continue");
            Assert.IsType<PlayGameState>(g.Top);
            Assert.False(g.Get(() => World.IsPaused));
        }

        [Fact]
        public void OptionsAreWrittenOnOkAndAppliedAtTheNextStartEvenFromABadFile()
        {
            g.Play();
            g.Do(() => PauseGameState.Enable());
            g.Frames(2);
            g.Press("Options");
            g.Do(() =>
            {
                // A drag on a meter sets its count and calls its change handler.
                OptionsMenuGameState o = OptionsMenuGameState.Instance;
                o.sfxVolumeMeter.Count = 3;
                // The handler gets the new count and the maximum, 10; it is what turns 3 of 10
                // into a volume of 0.3.
                o.sfxVolumeMeter.onCountChange(3, 10, o.sfxVolumeMeter);
                o.musicVoumeMeter.Count = 7;
                o.musicVoumeMeter.onCountChange(7, 10, o.musicVoumeMeter);
            });
            // Pressing Normal leaves bigspeechtext True in config.ini, as the sorted lines below
            // show.
            g.Press("Normal");
            g.Press("OK");
            // The lines are sorted because the order of the keys in the file is not checked.
            Assert.Equal(new[] { "bigspeechtext = True", "musicvolume = 7", "sfxvolume = 3" },
                File.ReadAllLines("config.ini").OrderBy(l => l));
            Assert.True(g.Get(() => PlayGameState.bigFontMode));
            Assert.Equal(0.3f, g.Get(() => Sound.SoundEffectsVolume), 3);

            // The next start: Game.PreInit reads config.ini, Game1.LoadContent applies it.
            File.WriteAllLines("config.ini", new[] { "musicvolume = 2", "sfxvolume = 9", "no equals here", "sfxvolume = 4", "bigspeechtext = false" });
            string errors = EngineTests.CaptureErrors(() => g.Do(() =>
            {
                // The file has a line without an = and sfxvolume twice; loading reports both and
                // still reads the other lines.
                Game.iniFile = IniFiley.Load(Game.configFileLocation);
                OptionsMenuGameState.Instance.ApplyConfig();
            }));
            Assert.Contains("Missing an = symbol at line 3", errors);
            Assert.Contains("The key \"sfxvolume\" is used more than once", errors);
            Assert.Equal(0.2f, g.Get(() => Sound.MusicVolume), 3);
            // Of the two sfxvolume lines the later one, 4, is applied, giving 0.4 rather than 0.9.
            // A lower-case false still turns big font off.
            Assert.Equal(0.4f, g.Get(() => Sound.SoundEffectsVolume), 3);
            Assert.False(g.Get(() => PlayGameState.bigFontMode));
            g.ToTitle();
            Assert.True(g.HasButton("New Game"));
            // Removed so that no later test reads these values.
            File.Delete("config.ini");
        }

        [Fact]
        public void EndOfGameCreditsShowTheCharactersAndIgnoreClicks()
        {
            // The ending sets isEndOfGame and shows the credits over play (TheHouseLevel.LateStoryScenes.cs).
            g.Play();
            g.Do(() =>
            {
                // Set before Show, as the ending does; a click, which closes plain credits, is
                // then ignored.
                CreditsGameState.inst.isEndOfGame = true;
                CreditsGameState.Show();
            });
            // Thirty frames give the reveal time before the click.
            g.Frames(30);
            g.Do(() => Mouse.OnLeftMouseDownEvent());
            g.Frames(2);
            Assert.Same(CreditsGameState.inst, g.Top);
            Assert.True(g.Get(() => CreditsGameState.inst.IsShowingCharacters));

            g.Do(() =>
            {
                Game.StopStateImmedate(CreditsGameState.inst);
                // Cleared after stopping so that later credits from the pause menu are plain;
                // stopping alone already ends the character display.
                CreditsGameState.inst.isEndOfGame = false;
            });
            Assert.False(g.Get(() => CreditsGameState.inst.IsShowingCharacters));
        }

        [Fact]
        public void FullScreenTogglesAndACrashWritesItsReport()
        {
            g.Play();
            // Alt+Enter flips full screen through SetFullScreen.
            bool full = g.Get(() => TheGraphics.IsFullScreen);
            g.Do(() => TheGraphics.SetFullScreen(!TheGraphics.IsFullScreen));
            g.Frames(2);
            Assert.NotEqual(full, g.Get(() => TheGraphics.IsFullScreen));

            // The runtime calls the AppDomain hook with the unhandled exception.
            MethodInfo onCrash = typeof(Game).GetMethod("OnCrash", BindingFlags.NonPublic | BindingFlags.Static);
            UnhandledExceptionEventArgs args = new UnhandledExceptionEventArgs(new InvalidOperationException("test crash"), true);
            // Files present beforehand are excluded, so Single then requires exactly one new
            // crash_*.txt from this call.
            string[] before = Directory.Exists("crashlogs") ? Directory.GetFiles("crashlogs") : new string[0];
            string errors = EngineTests.CaptureErrors(() => g.Do(() => onCrash.Invoke(null, new object[] { AppDomain.CurrentDomain, args })));
            string log = Directory.GetFiles("crashlogs", "crash_*.txt").Except(before).Single();
            string text = File.ReadAllText(log);
            Assert.Contains("Exception message: test crash", text);
            Assert.Contains("Game Version: v1.08", text);
            Assert.Contains("Game state: TheGame.PlayGameState", text);
            Assert.Contains("The game crashed :(", errors);
            Assert.Contains(Path.GetFileName(log), errors);
            // The crash handler leaves full screen whatever the toggle above set.
            Assert.False(g.Get(() => TheGraphics.IsFullScreen));

            // Puts back the mode found at the start of the test.
            g.Do(() => TheGraphics.SetFullScreen(full));
            g.Frames(2);
        }

        [Fact]
        public void ComicPlaysItsPanelsThenCallsItsEnd()
        {
            g.Play();
            bool ended = false;
            // As after the first fight (FightGameState.HandleLoadedPendingWinGame).
            g.Do(() => ComicGameState.Play(BravelixMenus.treefall, () =>
            {
                // The end callback must stop the comic itself, and ended turns true only once the
                // last panel has played.
                ended = true;
                ComicGameState.Stop();
            }));
            g.Frames(2);
            Assert.Same(ComicGameState.Instance, g.Top);
            Assert.Same(BravelixMenus.treefall[0], g.Get(() => ComicPlayer.CurrentPanel));
            g.Until(() => ComicPlayer.CurrentPanel == BravelixMenus.treefall[1]);
            // The limit of 40 leaves room for every panel to play out.
            g.Until(() => ended, 40f);
            g.Frames(2);
            Assert.IsType<PlayGameState>(g.Top);
            // After Stop, no panel is current and play is back on top.
            Assert.Null(g.Get(() => ComicPlayer.CurrentPanel));
        }

        [Fact]
        public void FightLoadingScreenHidesTheFightUIAndBlocksPause()
        {
            g.Play();
            // StartFight first shows LoadFightGameState, which blocks pausing until the fight
            // itself is on top.
            g.Do(() => FightGameState.StartFight(FightGameState.magicScenario, FightGameState.winkParty));
            g.Frames(1);
            Assert.IsType<LoadFightGameState>(g.Top);
            Assert.True(g.Get(() => PauseGameState.preventPause));
            // Errors from the fight's load are captured only to keep them out of the output.
            EngineTests.CaptureErrors(() => g.Until(() => g.Top == FightGameState.Instance));
            Assert.False(g.Get(() => PauseGameState.preventPause));

            // Ending the fight loads its map after the win through the plain loading screen.
            string errors = EngineTests.CaptureErrors(() =>
            {
                g.Do(() => FightGameState.EndFight());
                g.Until(() => g.Top is PlayGameState);
            });
            // After the win, EndFight goes to the forest map, which shows up as its load error.
            Assert.Contains("Map/forest.emap", errors);
        }

        [Fact]
        public void LegendOfTheSpearTitleBringsInNewGameThenLoadsTheBanquet()
        {
            g.Play();
            // Gary's computer starts it the first time (GarysDesktop.InteractScript).
            g.Do(() =>
            {
                // Cleared so that reading "banquet" at the end proves New Game set it.
                Winkali.currentMap = null;
                Game.StartState(LegendaryMenuGameState.Instance);
            });
            g.Frames(2);
            Assert.Same(LegendaryMenuGameState.Instance, g.Top);
            // The title holds back New Game at first, so the button appears only after some
            // frames.
            Assert.False(g.HasButton("New Game"));
            g.Until(() => g.HasButton("New Game"));

            string errors = EngineTests.CaptureErrors(() =>
            {
                g.Press("New Game");
                // Pressing New Game takes the title menu off the stack at once, before play is
                // back on top.
                Assert.False(g.Get(() => LegendaryMenuGameState.Instance.IsOnStack));
                g.Until(() => g.Top is PlayGameState);
            });
            Assert.Contains("Map/banquet.emap", errors);
            Assert.Equal("banquet", g.Get(() => Winkali.currentMap));
        }
    }
}
