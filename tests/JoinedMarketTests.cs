using Clunky;
using TheGame;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Market scenes that nothing started, reached through the market's start event (which now
    /// runs the level setup), Bow-Jooin's talk and the judge comic, checked by the scene's first line.
    /// </summary>
    public class JoinedMarketTests
    {
        GameHost g = GameHost.Get();
        /// <summary>
        /// Used only for its StartMap; GameHost.Get hands it the same live host as g.
        /// </summary>
        JoinedFantasyTests fantasy = new JoinedFantasyTests();

        /// <summary>The stand-in map of JoinedFantasyTests, started with the market's start event.</summary>
        void StartMarket(Winkali.StoryProgress progress, params string[] points)
        {
            fantasy.StartMap("market2", "MarketIntro", progress, points);
        }

        /// <summary>
        /// Each row pairs a story step with the first line the start event's scene must show; the
        /// map holds every dude those scenes look up.
        /// </summary>
        [Theory]
        [InlineData(Winkali.StoryProgress.PassedSintravosTest, "Welcome to the Jade Dragon Traveling Market.")]
        [InlineData(Winkali.StoryProgress.DefeatedJangLa, "You have earned the trust of the Jade Dragon.")]
        [InlineData(Winkali.StoryProgress.DefeatedZay, "But the thief was only a small concern.")]
        [InlineData(Winkali.StoryProgress.GotFindPossessedQuest, "My counselors warn me that an evil spirit")]
        [InlineData(Winkali.StoryProgress.DefeatedWyYueen, "I am fading from this world.")]
        [InlineData(Winkali.StoryProgress.GotFindTraitorQuest, "I have one more request...")]
        [InlineData(Winkali.StoryProgress.DefeatedTraitors, "Desperation has made Bow-Jooin wreckless!")]
        [InlineData(Winkali.StoryProgress.DefeatedBowJooin, "I have merged with the Spear.")]
        [InlineData(Winkali.StoryProgress.GotAugerEgg, "The Augur Egg is accustomed to the palace.")]
        public void MarketStartPlaysTheSceneOfTheStep(Winkali.StoryProgress progress, string firstLine)
        {
            StartMarket(progress, "Jang-La", "Bow-Jooin", "Agridge", "Ipo", "Wy-Yueen", "Renja", "Tooben-tee", "Shinshow");
            g.Until(() => g.Shows(firstLine));
            // Stopping the scene keeps its remaining lines from carrying into the next test.
            g.Do(() => Script.StopScript());
        }

        [Fact]
        public void GwaysLeaveTheMarketOnceBowJooinIsDefeated()
        {
            // One step before DefeatedBowJooin the Gway still spawns; from that step on its spawn
            // point yields no dude.
            fantasy.StartMap("market2", null, Winkali.StoryProgress.DefeatedBowJooin - 1, "Gway");
            Assert.NotNull(g.Get(() => AI.Get("Gway")));
            fantasy.StartMap("market2", null, Winkali.StoryProgress.DefeatedBowJooin, "Gway");
            Assert.Null(g.Get(() => AI.Get("Gway")));
        }

        [Fact]
        public void BowJooinAsksForTheThiefOnTheEggScreen()
        {
            StartMarket(Winkali.StoryProgress.DefeatedWyYueen, "Bow-Jooin", "Agridge", "Ipo");
            g.Do(() =>
            {
                // The start event's scene is stopped before the step changes, so the talk runs
                // against GotFindTheifQuest alone.
                Script.StopScript();
                Winkali.progress = Winkali.StoryProgress.GotFindTheifQuest;
                AI.Get("Bow-Jooin").myTalky.OnInteract(Player.ThePlayer);
            });
            g.Until(() => g.Shows("Show me the use of the Augur Egg"));
            g.Do(() => Dialog.ChooseContinue());
            // The inner Get runs inline, since Until already evaluates its condition on the game
            // thread.
            g.Until(() => g.Get(() => EggGameState.inst.IsOnStack));
            g.Do(() => { Script.StopScript(); EggGameState.Hide(); });
        }

        [Fact]
        public void JudgeComicPlaysTheJudgesLine()
        {
            // The comic's end callback stops it.
            g.Do(() => ComicGameState.Play(new[] { BravelixMenus.judgePanel }, () => ComicGameState.Stop()));
            g.Until(() => g.Shows("Bravelix..."), 40f);
            g.Do(() => { Script.StopScript(); ComicGameState.Stop(); });
        }
    }
}
