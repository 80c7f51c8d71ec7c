/*
 * An options menu state with volume meters for sound effects and music and a toggle for big speech
 * text. OnStart attaches its panel to the GUI root and sets the meters from the current Sound
 * volumes, and moving a meter changes the volume at once through its callback. OnStop detaches the
 * panel, writes all three settings to Game.iniFile, runs applyDelegate and saves the config file;
 * ApplyConfig reads the same keys back and applies them. One instance is kept in a static field
 * set by Init.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Clunky
{
  public class OptionsMenuGameState : IGameState
  {
    private static OptionsMenuGameState inst;
    public static OptionsMenuGameState Instance
    {
      get { return inst; }
    }

    public static void Init(OptionsMenuGameState menu = null)
    {
      if(menu != null) {
        inst = menu;
        return;
      }
      // Without a supplied menu, a default one is built from the GUI fonts and colours.
      inst = new OptionsMenuGameState(GUI.bigFont, GUI.primaryFont, GUI.defaultFrameHeaderColor, GUI.defaultFrameItemColor);
    }

    public GUIPanel panel;
    public GUIText header;
    public GUIList labelList;
    public GUIList controlList;

    public SpriteFont headerFont;
    public SpriteFont itemFont;
    public Color headerColor;
    public Color itemColor;

    public GUIButton okButt;

    public GUIMeter sfxVolumeMeter;
    public GUIMeter musicVoumeMeter;
    public GUIButton bigTextButton;
    public static bool bigTextMode;

    public OptionsMenuGameState(SpriteFont headerFont, SpriteFont itemFont, Color headerColor, Color itemColor)
    {
      this.headerFont = headerFont;
      this.itemFont = itemFont;
      this.headerColor = headerColor;
      this.itemColor = itemColor;

      panel = new GUIPanel();
      panel.panelArt = GUI.frameArt;
      panel.LocalBounds = new FloatRectangle(0.33f, 0.33f, 0.33f, 0.33f);

      header = new GUIText("Options");
      header.font = headerFont;
      header.color = headerColor;
      header.LocalBounds = new FloatRectangle(0.1f, 0.15f, 0.8f, 0.1f);
      header.alignX = GUIText.AlignX.Center;
      header.alignY = GUIText.AlignY.Center;
      header.hasBackground = false;
      header.localLayer = 0.1f;
      panel.Adopt(header);

      float cntrWid = 0.33f;
      float listTop = 0.3f;

      labelList = new GUIList();
      labelList.align = GUIList.LayoutAlign.TopToBottom;
      labelList.fitInside = false;
      // Labels fill the column left of centre and controls the column right of it; AddItem adopts
      // one of each, so rows line up by order.
      labelList.LocalBounds = new FloatRectangle(0.5f - cntrWid, listTop, cntrWid, 0.1f);
      labelList.localLayer = 0.2f;

      panel.Adopt(labelList);

      controlList = new GUIList();
      controlList.align = GUIList.LayoutAlign.TopToBottom;
      controlList.fitInside = false;
      controlList.LocalBounds = new FloatRectangle(0.5f, listTop, cntrWid, 0.1f);
      controlList.localLayer = 0.4f;


      panel.Adopt(controlList);

      float okButtWid = 0.2f;

      okButt = new GUIButton("OK", OnClickOK, null, itemFont);
      okButt.localLayer = 0.9f;
      okButt.LocalBounds = new FloatRectangle(0.5f - okButtWid * 0.5f, 0.7f, okButtWid, 0.15f);
      panel.Adopt(okButt);

      sfxVolumeMeter = new GUIMeter(10, 0, OnChangeSFXVolume);
      musicVoumeMeter = new GUIMeter(10, 0, OnChangeMusicVolume);

      AddItem("Sound Effects", sfxVolumeMeter);
      AddItem("Music", musicVoumeMeter);

      bigTextButton = new GUIButton("Normal",
        delegate(ButtonInternal b) {
          // Toggles the shared static flag and relabels the button at once; the flag is saved in
          // OnStop.
          bigTextMode = !bigTextMode;
          b.label = bigTextMode ? "Big" : "Normal";
        }, null, itemFont);
      bigTextButton.labelColor = itemColor;
      bigTextButton.highlightLabelColor = TheMath.ColorLerp(itemColor, Color.White, 0.5f);
      bigTextButton.panelArt = null;
      AddItem("Speech Text", bigTextButton);
    }

    public void AddItem(string labelText, GUIElement control)
    {
      GUIText t = new GUIText(labelText);
      t.hasBackground = false;
      t.font = this.itemFont;
      t.color = this.itemColor;

      labelList.Adopt(t);
      controlList.Adopt(control);
    }

    public override void OnStart()
    {
      GUI.root.Adopt(panel);
      SyncSFXVolume();
      SyncMusicVolume();
    }

    public override void OnStop()
    {
      GUI.root.Disown(panel);

      // String concatenation stores each meter count as digits and the flag as True or False.
      Game.iniFile["musicvolume"] = "" + musicVoumeMeter.Count;
      Game.iniFile["sfxvolume"] = "" + sfxVolumeMeter.Count;
      Game.iniFile["bigspeechtext"] = "" + bigTextMode;

      if(applyDelegate != null) {
        applyDelegate();
      }

      Game.SaveConfigFile();
    }

    public delegate void ApplyDelegate();

    public ApplyDelegate applyDelegate;

    public static bool SyncFromIniFile(string key, GUIMeter meter)
    {
      string val = "";
      int count = 0;
      // The meter changes only when the key exists and its value parses; otherwise it keeps its
      // count and false is returned.
      if(Game.iniFile.TryGetValue(key, out val) && IntSaverLoader.TryParse(val, out count)) {
        meter.Count = count;
        return true;
      }
      return false;
    }

    public void ApplyConfig()
    {
      if(SyncFromIniFile("musicvolume", musicVoumeMeter)) {
        // Volumes are applied only for keys that loaded, so missing keys leave the current Sound
        // volumes as they are; the new and old counts passed are the same.
        OptionsMenuGameState.OnChangeMusicVolume(musicVoumeMeter.Count, musicVoumeMeter.Count, musicVoumeMeter);
      }
      if(SyncFromIniFile("sfxvolume", sfxVolumeMeter)) {
        OptionsMenuGameState.OnChangeSFXVolume(sfxVolumeMeter.Count, sfxVolumeMeter.Count, sfxVolumeMeter);
      }
      SetBigTextMode(Game.IsConfigOptionTrue("bigspeechtext"));

      if(applyDelegate != null) {
        applyDelegate();
      }
    }

    /// <summary>
    /// Returning true for both means this menu does not ask to hide or freeze the states beneath
    /// it.
    /// </summary>
    public override bool ShouldAllowDrawBeneath
    {
      get { return true; }
    }

    public override bool ShouldAllowUpdateBeneath
    {
      get { return true; }
    }

    public void OnClickOK(ButtonInternal butt)
    {
      Game.StopState(this);
    }

    public static void OnChangeSFXVolume(int newCount, int oldCount, GUIMeter meter)
    {
      // The float casts avoid integer division: a count of 7 on a meter whose Max is 10 gives 0.7,
      // where integer division would give 0.
      float rate = (float)newCount / (float)meter.Max;
      Sound.SoundEffectsVolume = rate;
    }

    public void SyncSFXVolume()
    {
      // Inverse of OnChangeSFXVolume, rounded to a whole step, e.g. volume 0.7 with Max 10 gives
      // 7.
      sfxVolumeMeter.Count = TheMath.FloatToInt(Sound.SoundEffectsVolume * sfxVolumeMeter.Max, FloatToIntConversion.Round);
    }

    public static void OnChangeMusicVolume(int newCount, int oldCount, GUIMeter meter)
    {
      float rate = (float)newCount / (float)meter.Max;
      Sound.MusicVolume = rate;
    }

    public void SyncMusicVolume()
    {
      musicVoumeMeter.Count = TheMath.FloatToInt(Sound.MusicVolume * musicVoumeMeter.Max, FloatToIntConversion.Round);
    }

    public void SetBigTextMode(bool b)
    {
      bigTextMode = b;
      bigTextButton.Label = b ? "Big" : "Normal";
    }
  }
}
