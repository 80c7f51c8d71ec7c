/*
 * A pause menu kept as one instance and pushed onto Game's state stack by Enable; IsEnabled is
 * true while it is on that stack, which ComicPlayer.Update checks. Starting it pauses the World
 * and takes the mouse with tickets, detaches every child of the GUI root and shows only its own
 * panel. Stopping it hands both tickets back and re-adopts the saved children. The menu offers
 * Continue, Options, Credits and Exit, with Exit swapping the list for a Yes/No confirmation.
 * Escape opens it through CheckForPause and closes it in Update, each guarded by a timestamp.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Clunky
{
  public class PauseGameState : IGameState
  {
    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Static stuff

    private static PauseGameState instance;

    public static PauseGameState Instance
    {
      get { return instance; }
    }

    public static bool IsEnabled
    {
      get {
        return instance != null && instance.IsOnStack;
      }
    }

    public static void Init(PauseGameState custom = null)
    {
      if(custom != null) {
        instance = custom;
        return;
      }

      instance = new PauseGameState();
    }

    public static void Enable()
    {
      // The guard keeps the same instance from being pushed twice.
      if(IsEnabled) { return; }

      Game.StartState(instance);
    }

    public static void Disable()
    {
      if(instance != null) {
        Game.StopState(instance);
      }
    }

    public static bool CheckForPause()
    {
      if(!IsEnabled) {
        if(Game.HasFocus & Keyboard.WasKeyPressedThisFrame(Keys.Escape) && !preventPause) {
          // Time must have moved on since the last unpause, so the Escape press that closed the
          // menu cannot reopen it at the same time.
          if(Instance == null || Game.CurrentTime > Instance.unpauseTime) {
            Enable();
            return true;
          }
        }
      }
      return false;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Members

    private GUIElement[] removedGUIElements = null;

    /// <summary>
    /// Tickets are handed by ref to World and Mouse in OnStart and back in OnStop.
    /// </summary>
    private int pauseTicket = -1;
    private int mouseTicket = -1;

    double pauseTime;
    double unpauseTime;

    /// <summary>
    /// While set, CheckForPause ignores Escape.
    /// </summary>
    public static bool preventPause;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // GUI

    GUIPanel panel;
    GUIText header;

    GUIList menuList;
    GUIButton continueButt;
    GUIButton optionsButt;
    GUIButton creditsButt;
    GUIButton quitButt;

    GUIButton confirmQuitButt;
    GUIButton cancelQuitButt;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Methods

    private PauseGameState()
    {
      panel = new GUIPanel();
      panel.panelArt = GUI.frameArt;
      panel.LocalBounds = new FloatRectangle(0.33f, 0.33f, 0.33f, 0.33f);

      header = new GUIText("Pause");
      header.font = GUI.bigFont;
      header.color = GUI.defaultFrameHeaderColor;
      header.LocalBounds = new FloatRectangle(0.1f, 0.15f, 0.8f, 0.1f);
      header.alignX = GUIText.AlignX.Center;
      header.alignY = GUIText.AlignY.Center;
      header.hasBackground = false;
      header.localLayer = 0.1f;
      panel.Adopt(header);

      float menuWid = 0.25f;
      float menuTop = 0.3f;

      menuList = new GUIList();
      menuList.LocalBounds = new FloatRectangle(0.5f - menuWid * 0.5f, menuTop, menuWid, 0.1f);
      menuList.align = GUIList.LayoutAlign.TopToBottom;
      menuList.fitInside = false;
      panel.Adopt(menuList);

      continueButt = CreateButton("Continue", OnChooseContinue);
      optionsButt = CreateButton("Options", OnChooseOptions);
      creditsButt = CreateButton("Credits", OnChooseCredits);
      quitButt = CreateButton("Exit", OnChooseQuit);
      confirmQuitButt = CreateButton("Yes", OnChooseConfirmQuit);
      cancelQuitButt = CreateButton("No", OnChooseCancelQuit);

      Refresh();
    }

    private GUIButton CreateButton(string label, ButtonInternal.OnClickDelegate onClick)
    {
      GUIButton b = new GUIButton(label, onClick, null, null);
      b.labelColor = GUI.defaultFrameItemColor;
      b.highlightLabelColor = Color.Cyan;
      b.panelArt = null;
      return b;
    }

    private void Refresh()
    {
      header.text = "Pause";
      // The list is cleared before adding, so this also returns from the Exit confirmation to the
      // main buttons.
      menuList.ForceDisownAll();
      menuList.Adopt(continueButt);
      menuList.Adopt(optionsButt);
      menuList.Adopt(creditsButt);
      menuList.Adopt(quitButt);
    }

    private void OnChooseContinue(ButtonInternal b)
    {
      PauseGameState.Disable();
    }

    private void OnChooseOptions(ButtonInternal b)
    {
      if(OptionsMenuGameState.Instance != null) {
        // The panel is hidden while the options state sits above; OnResume shows it again.
        panel.Hide();
        Game.StartState(OptionsMenuGameState.Instance);
      }
    }

    private void OnChooseCredits(ButtonInternal b)
    {
      if(MainMenuGameState.creditsGameState != null) {
        // If the credits state is already on the stack, Credits just leaves the pause instead of
        // pushing a second copy.
        if(MainMenuGameState.creditsGameState.IsOnStack) {
          Disable();
          return;
        }
        panel.Hide();
        Game.StartState(MainMenuGameState.creditsGameState);
      }
    }

    private void OnChooseQuit(ButtonInternal b)
    {
      header.text = "Exit?";
      menuList.ForceDisownAll();
      menuList.Adopt(confirmQuitButt);
      menuList.Adopt(cancelQuitButt);
    }

    private void OnChooseConfirmQuit(ButtonInternal b)
    {
      Game.gameInstance.Exit();
    }

    private void OnChooseCancelQuit(ButtonInternal b)
    {
      Refresh();
    }

    public override void OnStart()
    {
      // instance follows whichever PauseGameState was started.
      instance = this;

      World.Pause(ref pauseTicket);
      Mouse.AcquireControl(ref mouseTicket);

      // The root's current children are kept here and re-adopted in OnStop, leaving only the pause
      // panel attached in the meantime.
      removedGUIElements = GUI.root.Babies;
      GUI.root.ForceDisownAll();
      GUI.root.Adopt(panel);
      pauseTime = Game.CurrentTime;

      Game.gameInstance.ShowCursor();
    }

    public override void OnStop()
    {
      unpauseTime = Game.CurrentTime;

      Mouse.ReleaseControl(ref mouseTicket);
      World.Unpause(ref pauseTicket);

      GUI.root.Disown(panel);
      if(removedGUIElements != null) {
        foreach(GUIElement kid in removedGUIElements) {
          GUI.root.Adopt(kid);
        }
        removedGUIElements = null;
      }

      Dialog.RefreshSpeakerFontChange();
    }

    public override void OnResume()
    {
      panel.Show();
    }

    public override void Update()
    {
      if(Game.HasFocus && this.IsTopState) {
        // Only the top state reacts, so Escape in the options menu above does not close the pause;
        // the pauseTime check stops the press that opened the menu from closing it.
        if(Keyboard.WasKeyPressedThisFrame(Keys.Escape) && Game.CurrentTime > pauseTime) {
          PauseGameState.Disable();
        }
      }
    }

    public override bool ShouldAllowDrawBeneath
    {
      get { return true; }
    }

    public override bool ShouldAllowUpdateBeneath
    {
      get { return true; }
    }
  }
}
