using Clunky;

namespace TheGame
{
  /// <summary>
  /// Singleton class. Provides an environment for rendering 3D stuffs, as the main garden
  /// has no mapworld model.
  /// </summary>
  public class GardenGameState : IGameState
  {
    /// <summary>
    /// Init must run before Start. Instance and Stop read this field and do nothing useful while it
    /// is null.
    /// </summary>
    private static GardenGameState instance;

    public static void Init()
    {
      instance = new GardenGameState();
    }

    ///<summary>Puts control of the game in this GameState object.</summary>
    public static void Start()
    {
      Game.StartState(Instance);
    }

    ///<summary>Revokes control of the game from this GameState object.</summary>
    /// <remarks>
    /// Typically, the most recent existing GameState is given control
    /// when one is stopped, if one is available.
    /// </remarks>
    public static void Stop()
    {
      Game.StopState(instance);
    }

    public static GardenGameState Instance { get { return instance; } }

    /// <summary>
    /// -1 means no pause ticket is held. OnStart fills it and OnStop hands the same ticket back.
    /// </summary>
    private int worldPauseTicket = -1;
    
    public GardenGameState()
    {
    }

    public override void OnStart()
    {
			World.isEnvironmentEnabled = true;
			// The world stays paused for as long as the garden state runs.
			World.Pause(ref worldPauseTicket);
      TheGarden.OnStartGardenGameState();

			ScreenTransition.SignalGo();
    }

    public override void OnStop()
    {
      // The garden is torn down before the transition starts. The world is unpaused and the
      // projection reset only after that.
      TheGarden.OnStopGardenGameState();

      ScreenTransition.DoCutInFadeOutTransition();
      ScreenTransition.SignalGo();

      World.Unpause(ref worldPauseTicket);
      PlayGameState.SetDefaultProjection();

      // Leaving the garden marks the game as changed since the last save.
      Bravelix.stateModifiedSinceSave = true;
    }

    public override void Update()
    {
      CameraStack.Update();

      ScreenTransition.Update();
      World.Update();
      TheGarden.Update();

      if (Game.HasFocus && IsTopState) {
        bool letDebugConsoleUpdate = IsTopState;
        if (letDebugConsoleUpdate && PauseGameState.CheckForPause()) {
          letDebugConsoleUpdate = false;
        }
      }
    }

    public override void BeginDraw()
    {
      base.BeginDraw();
      World.BeginDraw();
      // Both batches may be null. EndDraw repeats the same null checks, so Begin and End stay
      // paired.
      if(FightyDraw.hudSpriteBatch != null)
        FightyDraw.hudSpriteBatch.Begin();
      if(FightyDraw.outlineSpriteBatch != null)
        FightyDraw.outlineSpriteBatch.Begin();
    }

    public override void Draw()
    {
      base.Draw();
      World.Draw();
      TheGarden.Draw();

      ScreenTransition.Draw();
    }

    public override void EndDraw()
    {
      World.EndDraw();
      if(FightyDraw.outlineSpriteBatch != null)
        FightyDraw.outlineSpriteBatch.End();
      if(FightyDraw.hudSpriteBatch != null)
      {
        // The depth buffer is cleared before the HUD batch ends, so the HUD is not hidden behind
        // the 3D scene.
        TheGraphics.ClearDepthBuffer();
        FightyDraw.hudSpriteBatch.End();
      }
      base.EndDraw();
    }

    public override void OnSuspend()
    {
      GardenUI.HideAllUI();
      base.OnSuspend();
    }

    public override void OnResume()
    {
      base.OnResume();
      GardenUI.ShowAllUI();

      // Re-enabled on resume because a state above this one may have turned the environment off.
      World.isEnvironmentEnabled = true;
    }
  }

}
