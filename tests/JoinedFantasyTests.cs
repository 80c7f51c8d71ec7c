using System;
using System.Linq;
using Clunky;
using TheGame;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Fantasy scenes that nothing started, each reached through the map start, talk handler or
    /// state its moment comes from, checked by the joined scene's first line.
    /// </summary>
    public class JoinedFantasyTests
    {
        GameHost g = GameHost.Get();

        /// <summary>
        /// Play as "New Game" starts it, then a built map standing in for the missing map file:
        /// the player spawns as Winkali, with the named spawn points (ids with a space or a
        /// template's name) and reference points.
        /// </summary>
        internal void StartMap(string map, string startEvent, Winkali.StoryProgress progress, params string[] points)
        {
            EngineTests.CaptureErrors(() =>
            {
                g.Play();
                g.Frames(5);
            });
            g.Do(() =>
            {
                Winkali.progress = progress;
                MapContent content = new MapContent();
                content.fileLocation = map;
                MapLayer layer = new MapLayer();
                layer.tableWorldAreaXy = new IntRectangle(new IntVector2(0, 0), new IntVector2(31, 31));
                foreach (Vector2 v in new[] { new Vector2(0, 0), new Vector2(32, 0), new Vector2(32, 32), new Vector2(0, 32) })
                    layer.pathBounds.vertices.Add(v);
                layer.pathMesh.MapIt(layer.obstagons, layer.pathBounds);
                layer.parentMap = content;
                layer.spawnPoints.Add(new SpawnPoint("Winkali", layer, new Vector2(16, 16)));
                int i = 0;
                foreach (string p in points)
                {
                    Vector2 at = new Vector2(8 + 2 * (i % 8), 10 + 2 * (i++ / 8));
                    if (Map.spawnFactory.GetTemplate(p) != null) layer.spawnPoints.Add(new SpawnPoint(p, layer, at));
                    else layer.refPoints.Add(new RefPoint(p, layer, at));
                }
                content.layers.Add(layer);
                content.onStartEvent = startEvent == null ? null : Map.eventDictionary.GetEvent(startEvent);
                Map.SetMap(content);
                GameHost.RestartMap();
            });
            g.Frames(2);
        }

        void Talk(string dudeName)
        {
            g.Do(() => AI.Get(dudeName).myTalky.OnInteract(Player.ThePlayer));
        }

        /// <summary>
        /// Scenes that look up the dudes they play with, each from its level's start event on a map
        /// that holds them, played to the end (each line answered, the first choice taken).
        /// </summary>
        [Theory]
        [InlineData("market2", "MarketIntro", Winkali.StoryProgress.GotSpear)]
        [InlineData("market2", "MarketIntro", Winkali.StoryProgress.FinishedPostDefeatBowJooinScene)]
        [InlineData("forest", "ForestStart", Winkali.StoryProgress.FoundPrincessInForest)]
        [InlineData("forest", "ForestStart", Winkali.StoryProgress.FinishedMagicTutorial)]
        public void StartScenesFindWhomTheyPlayWith(string map, string startEvent, Winkali.StoryProgress progress)
        {
            StartMap(map, startEvent, progress, "Bow-Jooin", "Jang-La", "Omniscience", "BossWink", "Ipo", "Agridge", "The Princess", "Onija",
                "Eena Mage 1", "Eena Mage 2", "Glug 1", "Glug 2", "OmniscienceAppearsSpot", "CaptureWinkSpot", "JangLaEnterPoint", "ToOffice");
            // A scene that ends in a fight ends when the fight has loaded.
            g.PlayUntil(() => Script.activeRoutineIter == null && Game.pendingStarts.Count == 0 && (g.Top is PlayGameState || g.Top == FightGameState.Instance));
            g.StopStates();
        }

        [Fact]
        public void TheGlugsPartAfterTheirSecondFightOnce()
        {
            StartMap("netherwater", "NetherStart", Winkali.StoryProgress.FinishedGlugFight2,
                "Ipo", "Agridge", "Glug 1", "Glug 2", "WinkNearGlugPoint", "AgridgeNearGlugPoint", "IpoNearGlugPoint");
            g.Until(() => g.Shows("How embarassing..."));
            g.PlayUntil(() => Script.activeRoutineIter == null);
            Assert.Equal(Winkali.StoryProgress.FinishedPostGlugFight2Scene, g.Get(() => Winkali.progress));
        }

        [Fact]
        public void BanquetStartPlaysTheIntroAndThePrincessOpensThePalace()
        {
            StartMap("banquet", "BanquetStart", Winkali.StoryProgress.None, "The Princess", "Ipo", "The King", "PrincessSeat", "IpoSeat", "WinkaliSeat");
            g.Until(() => g.Shows("Winkali, are you always so serious?"));
            g.Do(() => Script.StopScript());

            Talk("The Princess");
            g.Until(() => g.HasButton("As you please."));
            g.Press("As you please.");
            g.Until(() => g.Shows("Winkali of the Wooly tribe is much more than a huntsman."));
        }

        [Fact]
        public void TreeEntryStartFallsFromThePalaceThenLosesIpoAndAgridge()
        {
            StartMap("treeEntry", "TreeEntryStart", Winkali.StoryProgress.FinishedOnijaFight1);
            g.Until(() => g.Shows("I am no match against that man."));

            StartMap("treeEntry", "TreeEntryStart", Winkali.StoryProgress.FinishedPrincessGuardFight2, "Ipo", "Agridge", "The Princess", "IpoEndPoint", "AgridgeEndPoint", "PrincessEndPoint");
            g.Until(() => g.Shows("Winkali..."));
        }

        [Fact]
        public void ForestStartAfterTheGlugFightGivesTheElixirScene()
        {
            StartMap("forest", "ForestStart", Winkali.StoryProgress.FinishedGlugFight1, "Ipo", "Agridge", "Glug 1", "Glug 2", "WaterfallPoint1", "WaterfallPoint2", "WaterfallPoint3");
            g.Until(() => g.Shows("A spirit of the Sacred Garden is impressed by your performance."));
        }

        [Fact]
        public void AgridgeAndJangLaTalksReachTheirFullScenes()
        {
            StartMap("forest", null, Winkali.StoryProgress.MetLitzStrong, "Agridge");
            Talk("Agridge");
            g.Until(() => g.Shows("You are the Royal Shaman. Agridge?"));

            StartMap("market2", null, Winkali.StoryProgress.PassedSintravosTest, "Jang-La");
            Talk("Jang-La");
            g.Until(() => g.Shows("You've come to defeat me, right?"));

            // After "No." to the riddle, talking again gives the short line and the riddle.
            StartMap("market2", null, Winkali.StoryProgress.GotJangLaRiddle, "Jang-La");
            Talk("Jang-La");
            g.Until(() => g.Shows("I will not fight you until you can prove to me your wisdom."));

            g.Do(() => Script.StopScript());
        }
    }
}
