/*
 * Hosts the game inside an XNA Game and forwards its lifecycle to Clunky.Game. Construction
 * pre-initializes Clunky with an OS handle, and Initialize sets the window and timing and
 * initializes Clunky. LoadContent sets up the options, pause and credits states and starts the
 * main menu. Every Update and Draw tick is passed on, wrapped in profiling.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Clunky;
using Game = Clunky.Game;

namespace TheGame
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public Game1()
        {
            Game.PreInit(new GameOSHandle(this));
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            Window.Title = "Legendary Bravelix";
            IsMouseVisible = true;
            TargetElapsedTime = new TimeSpan(0, 0, 0, 0, 16); // 16 milliseconds is a little more than 60 Hz
            // With IsFixedTimeStep false, XNA calls Update once per frame with the real elapsed
            // time instead of pacing to TargetElapsedTime.
            IsFixedTimeStep = false;
            // Game.Init runs before base.Initialize, which is what calls LoadContent in XNA, so
            // the menu states are created after Clunky is initialized.
            Game.Init();
            base.Initialize();
        }

        protected override void EndRun()
        {
            Game.Shutdown();
        }

        protected override void LoadContent()
        {
            OptionsMenuGameState.Init(null);
            OptionsMenuGameState.Instance.ApplyConfig();
            PauseGameState.Init(null);

            CreditsGameState.Init();
            MainMenuGameState.creditsGameState = CreditsGameState.inst;

            var menu = BravelixMenus.CreateMainMenu();
            Game.StartState(menu);
        }

        protected override void UnloadContent()
        {

        }

        protected override void Update(GameTime xnaGameTime)
        {
            // While Clunky forces a modal, Update and Draw both return early, and Draw then also
            // skips the profiler's frame boundary.
            if (Game.IsForcingModal) return;

            Pro pro = Pro.Start("Update");

            GameClock newClock = GameClock.FromXnaGameTime(xnaGameTime);

            Game.Update(newClock);

            base.Update(xnaGameTime);

            pro.Stop();
        }

        protected override void Draw(GameTime xnaGameTime)
        {
            if (Game.IsForcingModal) return;

            Pro pro = Pro.Start("Draw");

            // State drawing is skipped until Game.Clock has been set.
            if (Game.Clock != null)
            {
                    Game.BeginDraw();
                    Game.Draw();
                    Game.EndDraw();
            }

            base.Draw(xnaGameTime);

            pro.Stop();

            Profile.StopFrame();
            Profile.StartFrame();

        }
    }
}
