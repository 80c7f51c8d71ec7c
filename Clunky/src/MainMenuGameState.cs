using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Clunky
{
  /// <summary>
  /// Title screen: plays bgPanel through the ComicPlayer and brings in its menu once the panel has
  /// run for showMenuMinDelay seconds. The game fills in the panel, the delays and playGameState.
  /// </summary>
  public class MainMenuGameState : IGameState
  {
    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Static stuff

    /// <summary>
    /// Shared with the pause menu; set by the game before the menu is created.
    /// </summary>
    public static IGameState creditsGameState;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Members

    public ComicPanel bgPanel;
    public IGameState playGameState;

    /// <summary>
    /// Panel time in seconds at which the first item comes in and the last one does.
    /// </summary>
    public float showMenuMinDelay;
    public float showMenuMaxDelay;

    Color labelColor;
    Color highlightColor;
    SpriteFont font;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // GUI

    GUIList menuList;
    GUIButton continueButt;
    GUIButton newGameButt;
    GUIButton optionsButt;
    GUIButton creditsButt;
    GUIButton quitButt;

    GUIText quitPrompt;
    GUIButton confirmQuitButt;
    GUIButton cancelQuitButt;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Methods

    public MainMenuGameState(Color labelColor, Color highlightColor, SpriteFont font)
    {
      this.labelColor = labelColor;
      this.highlightColor = highlightColor;
      this.font = font;

      float menuWid = 0.2f;
      float menuTop = 0.77f;

      menuList = new GUIList();
      // Centred under the title art; each item is one list height tall, so five items reach
      // about 0.95 of the screen.
      menuList.LocalBounds = new FloatRectangle(0.5f - menuWid * 0.5f, menuTop, menuWid, 0.035f);
      menuList.align = GUIList.LayoutAlign.TopToBottom;
      menuList.fitInside = false;

      continueButt = CreateButton("Continue", OnChoosePlay);
      newGameButt = CreateButton("New Game", OnChooseNewGame);
      optionsButt = CreateButton("Options", OnChooseOptions);
      creditsButt = CreateButton("Credits", OnChooseCredits);
      quitButt = CreateButton("Exit", OnChooseQuit);
      confirmQuitButt = CreateButton("Yes", OnChooseConfirmQuit);
      cancelQuitButt = CreateButton("No", OnChooseCancelQuit);

      quitPrompt = new GUIText("Exit?");
      quitPrompt.font = font;
      quitPrompt.color = labelColor;
      quitPrompt.alignX = GUIText.AlignX.Center;
      quitPrompt.alignY = GUIText.AlignY.Center;
      quitPrompt.hasBackground = false;

      Refresh();
    }

    private GUIButton CreateButton(string label, ButtonInternal.OnClickDelegate onClick)
    {
      GUIButton b = new GUIButton(label, onClick, null, font);
      b.labelColor = labelColor;
      b.highlightLabelColor = highlightColor;
      b.panelArt = null;
      return b;
    }

    private void Refresh()
    {
      // Clearing first lets this also undo the Yes/No layout from the exit prompt.
      menuList.ForceDisownAll();
      // Continue is offered only when there is a save to continue from.
      if(TheSave.CheckHasSave()) {
        menuList.Adopt(continueButt);
      }
      menuList.Adopt(newGameButt);
      menuList.Adopt(optionsButt);
      menuList.Adopt(creditsButt);
      menuList.Adopt(quitButt);
    }

    private void OnChoosePlay(ButtonInternal b)
    {
      // The menu leaves the stack, taking its buttons and panel with it; the play state itself
      // continues from the save when there is one.
      Game.StopState(this);
      Game.StartState(playGameState);
    }

    private void OnChooseNewGame(ButtonInternal b)
    {
      // Without a save both calls do nothing; with one, it is kept under saves/backups before it
      // goes, so the play state starts a new game.
      TheSave.BackupSave();
      TheSave.DeleteSave();
      OnChoosePlay(b);
    }

    private void OnChooseOptions(ButtonInternal b)
    {
      if(OptionsMenuGameState.Instance != null) {
        // The menu is hidden while another state is on top; OnResume shows it again.
        menuList.Hide();
        Game.StartState(OptionsMenuGameState.Instance);
      }
    }

    private void OnChooseCredits(ButtonInternal b)
    {
      if(creditsGameState != null) {
        menuList.Hide();
        Game.StartState(creditsGameState);
      }
    }

    private void OnChooseQuit(ButtonInternal b)
    {
      menuList.ForceDisownAll();
      menuList.Adopt(quitPrompt);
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
      Refresh();
      // Hidden so Update can bring the items in again as the panel plays.
      foreach(GUIElement item in menuList.Babies) {
        item.Hide();
      }

      ComicPlayer.Set(bgPanel);
      ComicPlayer.Load();
      ComicPlayer.Play();
    }

    public override void OnStop()
    {
      if(ComicPlayer.CurrentPanel == bgPanel) {
        ComicPlayer.Set(null);
      }

      GUI.root.Disown(menuList);
    }

    public override void OnResume()
    {
      menuList.Show();
    }

    public override void Update()
    {
      ComicPlayer.Update();

      float time = ComicPlayer.CurrentTime;
      if(menuList.Mama == null && time >= showMenuMinDelay) {
        GUI.root.Adopt(menuList);
      }

      // The items come in one at a time, top to bottom, spread evenly from showMenuMinDelay to
      // showMenuMaxDelay.
      GUIElement[] items = menuList.Babies;
      for(int i = 0; i < items.Length; i++) {
        float t = items.Length > 1 ? (float)i / (items.Length - 1) : 0f;
        if(!items[i].IsShown && time >= TheMath.Lerp(showMenuMinDelay, showMenuMaxDelay, t)) {
          items[i].Show();
        }
      }
    }

    public override void Draw()
    {
      ComicPlayer.Draw();
    }
  }
}
