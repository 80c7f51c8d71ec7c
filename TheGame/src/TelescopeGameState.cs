/*
 * Wraps the telescope scene as one game state. Init must create the shared instance before Start
 * and Stop hand it to Game. The overrides forward the lifecycle, update and draw calls to
 * TheTelescope and ScreenTransition: starting loads images before TheTelescope.OnStart, and
 * stopping runs OnStop before unloading, with both signalling the transition. Pause is checked
 * only while the game has focus and this state is on top. States beneath are hidden from drawing
 * but keep updating.
 */
using Clunky;

namespace TheGame
{
    public class TelescopeGameState : IGameState
    {
        public static TelescopeGameState inst;
        public static void Init()
        {
            inst = new TelescopeGameState();
        }

        public static void Start()
        {
            Game.StartState(inst);
        }

        public static void Stop()
        {
            Game.StopState(inst);
        }

        public override void OnStart()
        {
            base.OnStart();
            TheTelescope.Load();
            TheTelescope.OnStart();
            ScreenTransition.SignalGo();
        }

        public override void OnStop()
        {
            base.OnStop();
            TheTelescope.OnStop();
            TheTelescope.Unload();
            ScreenTransition.SignalGo();
        }

        public override void Update()
        {
            base.Update();
            TheTelescope.Update();
            ScreenTransition.Update();
            if (Game.HasFocus && IsTopState)
            {
                PauseGameState.CheckForPause();
            }
        }

        public override void BeginDraw()
        {
            base.BeginDraw();
            World.BeginDraw();
        }

        public override void EndDraw()
        {
            World.EndDraw();
            base.EndDraw();
        }

        public override void Draw()
        {
            base.Draw();
            TheTelescope.Draw();
            ScreenTransition.Draw();
        }

        public override bool ShouldAllowDrawBeneath
        {
            get { return false; }
        }

        public override bool ShouldAllowUpdateBeneath
        {
            get { return true; }
        }
    }
}
