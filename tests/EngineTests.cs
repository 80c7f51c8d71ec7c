/*
 * These xUnit tests check the engine behaviour that text, settings, content and save files rely
 * on: value types round-trip through text, IniFiley parses settings, ContentDepot counts
 * references, save backups are numbered, and ScreenTransition moves through its phases.
 * CaptureErrors and MakeTempDir give each test a captured error stream or an empty folder. Some
 * tests swap Console.Error or the current directory, which are process-wide, so the assembly
 * attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Clunky;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The engine rules that the save, map and settings files rest on.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Console.Error is swapped for a StringWriter while the action runs. The finally block
        /// restores it even if the action throws, so later output goes to the real stream, and
        /// whatever was written is returned.
        /// </summary>
        public static string CaptureErrors(Action action)
        {
            TextWriter old = Console.Error;
            StringWriter capture = new StringWriter();
            Console.SetError(capture);
            try { action(); }
            finally { Console.SetError(old); }
            return capture.ToString();
        }

        public static string MakeTempDir()
        {
            // A GUID in the "N" format gives a name with no hyphens that no other test run shares,
            // so each test starts in an empty folder. The folder is not deleted afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "clunkytest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ValueTypesRoundTripThroughTheirTextForm()
        {
            Vector2 v2;
            // The values chosen, such as -3.25, 1000.5 and 0.125, are exact in binary float, so
            // the exact equality checks below cannot fail through rounding.
            Assert.True(Vector2.TryParse(new Vector2(-3.25f, 1000.5f).ToString(), out v2));
            Assert.Equal(new Vector2(-3.25f, 1000.5f), v2);
            Vector3 v3;
            Assert.True(Vector3.TryParse(new Vector3(1.5f, -2f, 0.125f).ToString(), out v3));
            Assert.Equal(new Vector3(1.5f, -2f, 0.125f), v3);
            IntVector2 i2;
            Assert.True(IntVector2.TryParse(new IntVector2(-7, 12).ToString(), out i2));
            Assert.Equal(new IntVector2(-7, 12), i2);
            IntVector3 i3;
            Assert.True(IntVector3.TryParse(new IntVector3(4, -5, 6).ToString(), out i3));
            Assert.Equal(new IntVector3(4, -5, 6), i3);
            Color c;
            Assert.True(Color.TryParse(new Color(10, 20, 30, 40).ToString(), out c));
            Assert.Equal(new Color(10, 20, 30, 40), c);

            // A map or save written by hand may space its numbers; a wrong shape is refused.
            Assert.True(Vector2.TryParse(" ( 1 , 2 ) ", out v2));
            Assert.Equal(new Vector2(1, 2), v2);
            // A third number where two are expected fails the parse and leaves the output at Zero.
            Assert.False(Vector2.TryParse("(1,2,3)", out v2));
            Assert.Equal(Vector2.Zero, v2);
            // Numbers with no brackets or commas do not fit the pattern.
            Assert.False(IntVector3.TryParse("1 2 3", out i3));
        }

        [Fact]
        public void IniFileSavesAndLoadsLowerCasedPairs()
        {
            string file = Path.Combine(MakeTempDir(), "config.ini");
            // The mixed-case key and the value "True" are read back lower-cased. The appended
            // section header and the lines starting with ; and # are skipped, so only two pairs
            // remain.
            IniFiley.Save(file, new Dictionary<string, string> { { "musicvolume", "7" }, { "BigSpeechText", "True" } });
            File.AppendAllLines(file, new[] { "[section]", "; comment", "# comment" });

            Dictionary<string, string> loaded = IniFiley.Load(file);
            Assert.Equal(2, loaded.Count);
            Assert.Equal("7", loaded["musicvolume"]);
            Assert.Equal("true", loaded["bigspeechtext"]);
            // A missing file gives an empty dictionary rather than an exception.
            Assert.Empty(IniFiley.Load(file + ".missing"));
        }

        [Fact]
        public void IniFileReportsMissingEqualsAndRepeatedKeys()
        {
            string file = Path.Combine(MakeTempDir(), "config.ini");
            File.WriteAllLines(file, new[] { "sfxvolume = 3", "garbage line", "sfxvolume = 5" });
            Dictionary<string, string> loaded = null;
            string errors = CaptureErrors(() => loaded = IniFiley.Load(file));

            Assert.Contains("Missing an = symbol at line 2", errors);
            Assert.Contains("The key \"sfxvolume\" is used more than once", errors);
            Assert.Equal("5", loaded["sfxvolume"]);
        }

        class TestContent : Content { }

        /// <summary>
        /// Counts Load and Unload calls. Load reports failure for any location starting with "bad".
        /// </summary>
        class CountingDepot : ContentDepot
        {
            public int loads, unloads;
            public CountingDepot() : base("Test", ".test") { }
            protected override bool Load(Content content) { loads++; return !content.fileLocation.StartsWith("bad"); }
            protected override Content CreateEmpty(string fileLocation) { return new TestContent { fileLocation = fileLocation }; }
            protected override void Unload(Content content) { unloads++; }
        }

        [Fact]
        public void ContentDepotLoadsOnceAndUnloadsWithTheLastRelease()
        {
            CountingDepot depot = new CountingDepot();
            // Acquiring the same location twice returns one shared object and loads it once. A
            // second Release must follow before anything is unloaded.
            Content a = depot.Acquire("thing");
            Content b = depot.Acquire("thing");
            Assert.Same(a, b);
            Assert.Equal(1, depot.loads);
            // With onlyIfLoaded, a location that is not loaded yet yields null and is not loaded.
            Assert.Null(depot.Acquire("other", onlyIfLoaded: true));
            Assert.Null(depot.Acquire("bad"));
            Assert.False(depot.IsLoaded("bad"));

            // Release nulls the caller's reference. The content stays loaded until the last holder
            // releases it, and only then does Unload run.
            depot.Release(ref a);
            Assert.Null(a);
            Assert.True(depot.IsLoaded("thing"));
            depot.Release(ref b);
            Assert.Equal(1, depot.unloads);
            Assert.False(depot.IsLoaded("thing"));
        }

        [Fact]
        public void SaveBackupsNumberOnFromTheHighest()
        {
            string old = Directory.GetCurrentDirectory();
            // The backup paths are relative, so working inside a fresh temp folder keeps every
            // file this test writes out of the real game folder.
            Directory.SetCurrentDirectory(MakeTempDir());
            try
            {
                Directory.CreateDirectory("saves/backups");
                File.WriteAllText(TheSave.saveFilePath, "<save/>");
                File.WriteAllText("saves/backups/backup1.save", "");
                File.WriteAllText("saves/backups/backup5.save", "");
                File.WriteAllText("saves/backups/backupA.save", "");
                // Backups 1 and 5 exist, and backupA has no number. The new backup is 6, one past
                // the highest number, so the gap from 2 to 4 is not filled. It holds the save's
                // text.
                TheSave.BackupSave();
                Assert.Equal("<save/>", File.ReadAllText("saves/backups/backup6.save"));

                TheSave.DeleteSave();
                Assert.False(TheSave.CheckHasSave());
                // Once the save is deleted, LoadGame returns a message instead of throwing.
                Assert.Equal("Save file does not exist.", TheSave.LoadGame());
            }
            finally
            {
                Directory.SetCurrentDirectory(old);
            }
        }
    
        [Fact]
        public void ScreenTransitionCoversWaitsForGoThenUncovers()
        {
            // The states that show transitions update them once a frame; here the test does.
            Func<bool> step = () => { ScreenTransition.Update(); return true; };
            GameHost g = GameHost.Get();
            g.Do(() => { ScreenTransition.Init(); ScreenTransition.DoStandardScriptTransition(); });
            // Right after it starts, the standard transition is running but has not yet covered
            // the screen.
            Assert.True(g.Get(() => ScreenTransition.IsInTransition && ScreenTransition.IsNotFullyObscured));
            g.Until(() => step() && !ScreenTransition.IsNotFullyObscured);
            // Covered, it holds until the script says go.
            for (int i = 0; i < 30; i++)
                g.Until(() => step());
            // Even after 30 more steps without SignalGo, the screen is still fully covered.
            Assert.False(g.Get(() => ScreenTransition.IsNotFullyObscured));
            // SignalGo releases the hold, and stepping then runs the uncover until the transition
            // ends.
            g.Do(() => ScreenTransition.SignalGo());
            g.Until(() => step() && !ScreenTransition.IsInTransition);

            // A flash uncovers by itself.
            g.Do(() => ScreenTransition.DoFlash(Color.White));
            // A flash needs no SignalGo; stepping alone brings it to an end.
            g.Until(() => step() && !ScreenTransition.IsInTransition);
        }
    }
}
