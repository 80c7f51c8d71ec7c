using System;
using System.IO;
using Clunky;
using TheGame;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program from its start: the title menu and the menus it reaches.
    /// </summary>
    public class TitleAndMenusTests
    {
        GameHost g = GameHost.Get();

        [Fact]
        public void TitleShowsItsMenuAfterTheDelay()
        {
            // A first start: no save (a scene of an earlier test may have autosaved).
            g.Do(() => TheSave.DeleteSave());
            g.ToTitle();
            Assert.IsType<MainMenuGameState>(g.Top);
            Assert.False(g.HasButton("Continue"));
            Assert.True(g.HasButton("Options") && g.HasButton("Credits") && g.HasButton("Exit"));
        }

        [Fact]
        public void TitleOpensOptionsAndCreditsAndAsksBeforeExit()
        {
            g.ToTitle();
            g.Press("Options");
            Assert.Same(OptionsMenuGameState.Instance, g.Top);
            g.Press("OK");
            Assert.IsType<MainMenuGameState>(g.Top);
            Assert.True(File.Exists("config.ini"));

            g.Press("Credits");
            Assert.Same(CreditsGameState.inst, g.Top);
            g.Do(() => Game.StopStateImmedate(CreditsGameState.inst));

            g.Press("Exit");
            Assert.True(g.HasButton("Yes"));
            g.Press("No");
            Assert.True(g.HasButton("New Game"));
        }
    }
}
