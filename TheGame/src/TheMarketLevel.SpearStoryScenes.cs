/*
 * Plays three story cutscenes for the market level as C# iterators: each public Setup method
 * passes an iterator to Clunky.Script.StartScript, and each `yield return 0` hands control back
 * while a wait condition still holds (a screen transition, a dialog continue, a choice, a timer or
 * an overlay state). The scenes share story state through Winkali.progress. The post-traitor scene
 * advances it to FinishedPostTraitorScene and loads the house map. The return scene checks whether
 * AbsorbedSpear has been reached and offers a choice to travel through Netherwater. The
 * absorb-spear scene plays a comic, advances to AbsorbedSpear, then starts a second script that
 * ends in a fight.
 */
#pragma warning disable 162, 219, 414

namespace TheGame
{
  public static partial class TheMarketLevel
  {
    /// <summary>
    /// Only builds the iterator and hands it to StartScript; calling ___PostTraitorScene alone
    /// would run none of its body, because an iterator body executes only as it is enumerated.
    /// </summary>
    public static void SetupPostTraitorScene()
    {
      Clunky.Script.StartScript(___PostTraitorScene());
    }
    
    private static System.Collections.Generic.IEnumerable<int> ___PostTraitorScene()
    {
      Clunky.Player wink = Clunky.Player.ThePlayer;
      Clunky.Dude renja = Clunky.AI.Get("Renja");
      Clunky.Dude tooben = Clunky.AI.Get("Tooben-tee");
      Clunky.Dude shinshow = Clunky.AI.Get("Shinshow");
      Clunky.Dude agridge = Clunky.AI.Get("Agridge");
      Clunky.Dude ipo = Clunky.AI.Get("Ipo");
      Clunky.Dude bow = Clunky.AI.Get("Bow-Jooin");
      
      /* Setup */
      Clunky.Script.SetupScene();
      // Renja, Tooben-tee and Shinshow stand at the Center points for the opening shot. Ipo and
      // Agridge are cut straight to fade 1.0 rather than faded, and they keep that value through
      // the later balcony shot.
      renja.TeleportToRefPoint(Clunky.Map.GetRefPoint("Center", "RenjaPoint1"));
      tooben.TeleportToRefPoint(Clunky.Map.GetRefPoint("Center", "ToobenPoint1"));
      shinshow.TeleportToRefPoint(Clunky.Map.GetRefPoint("Center", "ShinshowPoint1"));
      ipo.CutToFadeValue(1.0f);
      ipo.TeleportToRefPoint(Clunky.Map.GetRefPoint("Center", "IpoNearTraitorsPoint"));
      agridge.CutToFadeValue(1.0f);
      agridge.TeleportToRefPoint(Clunky.Map.GetRefPoint("Center", "AgridgeNearTraitorsPoint"));
      Clunky.Dialog.FrameScene(new System.Collections.Generic.List<Clunky.Thing> { wink, renja, tooben, shinshow }, true);
      
      // Dialog waits for the reveal to finish, so Renja's line never starts while the transition
      // is still running.
      Clunky.ScreenTransition.SignalGo();
      while (Clunky.ScreenTransition.IsInTransition) yield return 0;
      Clunky.Dialog.SayAndContinue(renja, "Desperation has made Bow-Jooin wreckless!\nShe was wrong to trust that madman to retrieve the Spear...");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      // The loop below blocks until the screen is fully covered, so the fade cuts and teleports
      // that follow happen out of view.
      Clunky.ScreenTransition.DoStandardScriptTransition();
      while (Clunky.ScreenTransition.IsNotFullyObscured) yield return 0;

      // The Center speakers are cut to 0.0 as the shot moves to the Balcony. Wink, Agridge and Ipo
      // are placed at the Balcony points, and only Wink and Bow-Jooin are framed.
      renja.CutToFadeValue(0.0f);
      tooben.CutToFadeValue(0.0f);
      shinshow.CutToFadeValue(0.0f);
      wink.TeleportToRefPoint(Clunky.Map.GetRefPoint("Balcony", "Wink1"));
      agridge.TeleportToRefPoint(Clunky.Map.GetRefPoint("Balcony", "Agridge1"));
      ipo.TeleportToRefPoint(Clunky.Map.GetRefPoint("Balcony", "Ipo1"));
      Clunky.Script.FrameScene(wink, bow, true);
      Clunky.ScreenTransition.SignalGo();
      while (Clunky.ScreenTransition.IsInTransition) yield return 0;
      Clunky.Dialog.SayAndContinue(wink, "You sent Onija and his army to steal the King's Spear? Why?");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      Clunky.Dialog.SayAndContinue(bow,
        "Legend has it the Spear is the source of the King's power.\n" +
        "With it I could rebuild the once great empire of my ancestors.");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      Clunky.Dialog.SayAndContinue(bow,
        "It was foolish to trust Onija, I know. But my people are dwindling.\n" +
        "With each generation, fewer survive the unforgiving weather of this age.");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      Clunky.Dialog.SayAndContinue(bow,
        "Our backs are against the wall. I must take some risks if we are to survive.\n" +
        "Any less would be... irresponsible.");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      Clunky.Dialog.SayAndContinue(wink,
        "The King vanished with the Spear. I doubt Onija will find him.\n" +
        "But I may still be able to use the Augur Egg to locate the King...");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;

      // Progress is advanced before the closing transition. CleanupScene then runs while the
      // screen is obscured, and LoadMap is the last step.
      Winkali.AdvanceStory(Winkali.StoryProgress.FinishedPostTraitorScene);
      Clunky.ScreenTransition.DoStandardScriptTransition();
      while (Clunky.ScreenTransition.IsNotFullyObscured) yield return 0;
      Clunky.Script.CleanupScene();
      PlayGameState.Instance.LoadMap("house");
    }

    public static void SetupPostReturnScene()
    {
      Clunky.Script.StartScript(___PostReturnScene());
    }
    
    private static System.Collections.Generic.IEnumerable<int> ___PostReturnScene()
    {
      Clunky.Player wink = Clunky.Player.ThePlayer;
      Clunky.Dude ipo = Clunky.AI.Get("Ipo");
      Clunky.Dude agridge = Clunky.AI.Get("Agridge");

      Clunky.Script.SetupScene();
      // Facing uses each position as it is at this moment; nobody moves during this scene.
      wink.FacePosition(ipo.Position);
      agridge.FacePosition(wink.Position);
      ipo.FacePosition(wink.Position);

      Clunky.Dialog.FrameScene(new System.Collections.Generic.List<Clunky.Thing> { wink, agridge, ipo }, false);

      // The three reminder lines play only while progress is still before AbsorbedSpear. Once the
      // spear is absorbed, only Agridge's Netherwater line and the choice remain.
      if (Winkali.progress < Winkali.StoryProgress.AbsorbedSpear)
      {
        Clunky.Dialog.SayAndContinue(ipo, "The Princess should know the King's name.\nBut she remains at the Palace... I hope.");
        while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
        Clunky.Dialog.SayAndContinue(wink, "Recall Sintravos granted us passage through Netherwater to any place.\nWe can return to the Palace to find her.");
        while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
        Clunky.Dialog.SayAndContinue(agridge, "Indeed. The power of the Glugs' elixir still course through our veins.");
        while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      }
      // Say is used instead of SayAndContinue and is not waited on, so the choices are offered
      // right after this line.
      Clunky.Dialog.Say(agridge, "We may return to Netherwater through any body of water,\nlike the river at the Dragon's feet.");
      // -1 is the sentinel for "nothing picked yet"; the callback stores the picked index. For
      // example, picking "We will stay a while longer." sets chosenIndex to 1, which ends the wait
      // loop and takes the stay branch.
      int chosenIndex = -1;
      Clunky.Dialog.OfferChoices(new string[] { 
          "We will return to the Palace through Netherwater.",
          "We will stay a while longer." }, (int i) => { chosenIndex = i; });
      while (chosenIndex == -1) yield return 0;
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      // The stay branch only cleans up the scene and leaves Winkali.progress unchanged.
      if (chosenIndex == 1)
      {
        Clunky.Dialog.SayAndContinue(agridge, "Tell me when you are ready to leave.");
        while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
        Clunky.Script.CleanupScene();
      }
      else
      {
        // Every index other than 1 reaches here; with the two choices shown, that is index 0, the
        // return option.
        Clunky.ScreenTransition.DoStandardScriptTransition();
        while (Clunky.ScreenTransition.IsNotFullyObscured) yield return 0;

        // ChoseToReturn is recorded while the screen is covered, before cleanup and the
        // Netherwater load.
        Winkali.AdvanceStory(Winkali.StoryProgress.ChoseToReturn);

        Clunky.Script.CleanupScene();
        LoadNetherwaterFromMarket();
      }
    }

    public static void SetupPostAbsorbSpearScene()
    {
      // This entry is only valid before the story has reached AbsorbedSpear; anything else is a
      // fatal script error.
      Clunky.Debug.AssertFatal(Winkali.progress < Winkali.StoryProgress.AbsorbedSpear,
        "Starting PostAbsorbSpearScene incorrectly");

      Clunky.Script.StartScript(___PostAbsorbSpearScene());
    }

    private static System.Collections.Generic.IEnumerable<int> ___PostAbsorbSpearScene()
    {
      Clunky.Player wink = Clunky.Player.ThePlayer;
      Clunky.Dude bow = Clunky.AI.Get("Bow-Jooin");
      Clunky.Dude agridge = Clunky.AI.Get("Agridge");
      Clunky.Dude ipo = Clunky.AI.Get("Ipo");

      Clunky.Script.SetupScene();
      wink.TeleportToRefPoint(Clunky.Map.GetRefPoint("Balcony", "Wink1"));
      agridge.TeleportToRefPoint(Clunky.Map.GetRefPoint("Balcony", "Agridge1"));
      ipo.TeleportToRefPoint(Clunky.Map.GetRefPoint("Balcony", "Ipo1"));
      // Agridge and Ipo fade in over 0.5. Bow-Jooin is only cut to visible after the 0.5 wait
      // below.
      agridge.FadeIn(0.5f);
      ipo.FadeIn(0.5f);

      Clunky.Dialog.FrameScene(new System.Collections.Generic.List<Clunky.Thing> { wink, bow }, false);
      Clunky.ScreenTransition.SignalGo();
      while (Clunky.ScreenTransition.IsInTransition) yield return 0;
      while (Clunky.Script.Wait(0.5f)) yield return 0;

      // Bow-Jooin is shown at Stern Bow1 in the same step that hides the throne model placement on
      // the Stern.
      bow.CutToFadeValue(1.0f);
      bow.TeleportToRefPoint(Clunky.Map.GetRefPoint("Stern", "Bow1"));
      Clunky.Map.SetPlacementVisible("Stern", "bowJooinThroneModel", false);

      Clunky.Dialog.SayAndContinue(bow, "You returned... with the Spear!?");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      Clunky.Dialog.SayAndContinue(wink, "We have, and Onija will ring the Beacon. We must go to meet the Judge.\nWe have come to request your help.");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      Clunky.Dialog.SayAndContinue(bow, "The one who holds the Spear must face the Judge alone.\nYou dare accept such responsibility?");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      Clunky.Dialog.SayAndContinue(agridge, "He must! He is destined to save us!");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      Clunky.Dialog.SayAndContinue(bow, "Do not waste your superstitions on me!\nHe cannot speak for my people!");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      Clunky.Dialog.SayAndContinue(bow, "I am over one hundred years old.\nI am a master of arts you have never seen.");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      Clunky.Dialog.SayAndContinue(bow, "The Spear should be mine!");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      // The battle transition covers the screen before the comic starts; the loop waits until the
      // screen is fully obscured.
      Clunky.ScreenTransition.DoBattleTransition();
      while (Clunky.ScreenTransition.IsNotFullyObscured) yield return 0;

      // The completion callback pops the comic with Stop. The single yield before IsOnStack is
      // polled means the check is not made in the same step as Play.
      Clunky.ComicGameState.Play(BravelixMenus.absorbPanels,
        () =>
        {
          Clunky.ComicGameState.Stop();
        });
      yield return 0;
      while (Clunky.ComicGameState.Instance.IsOnStack) yield return 0;

      // Progress becomes AbsorbedSpear only after the comic has finished;
      // SetupPostAbsorbSpearScene asserts progress is still before this value, and the return scene skips its reminder
      // lines once it is reached.
      Winkali.AdvanceStory(Winkali.StoryProgress.AbsorbedSpear);

      // CleanupScene runs before the fight script is started. Starting that script is the last
      // statement, so this iterator ends right after.
      Clunky.Script.CleanupScene();

      Clunky.Script.StartScript(PostAbsorbSpearFightScene());
    }

    /// <summary>
    /// Started only from the end of ___PostAbsorbSpearScene. It sets the scene up again from
    /// scratch: SetupScene, placements, fades and framing.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<int> PostAbsorbSpearFightScene()
    {
      Clunky.Player wink = Clunky.Player.ThePlayer;
      Clunky.Dude bow = Clunky.AI.Get("Bow-Jooin");
      Clunky.Dude agridge = Clunky.AI.Get("Agridge");
      Clunky.Dude ipo = Clunky.AI.Get("Ipo");

      Clunky.Script.SetupScene();

      /* Setup the balcony scene */
      agridge.TeleportToRefPoint(Clunky.Map.GetRefPoint("Balcony", "Agridge1"));
      ipo.TeleportToRefPoint(Clunky.Map.GetRefPoint("Balcony", "Ipo1"));
      // Wink goes to Wink2 and Bow-Jooin to BowAttack, rather than the Wink1 and Stern points used
      // in the previous scene.
      wink.TeleportToRefPoint(Clunky.Map.GetRefPoint("Balcony", "Wink2"));
      agridge.CutToFadeValue(1.0f);
      ipo.CutToFadeValue(1.0f);
      bow.CutToFadeValue(1.0f);
      bow.TeleportToRefPoint(Clunky.Map.GetRefPoint("Balcony", "BowAttack"));
      // The throne placement is hidden again because this is a fresh scene setup.
      Clunky.Map.SetPlacementVisible("Stern", "bowJooinThroneModel", false);
      Clunky.Dialog.FrameScene(new System.Collections.Generic.List<Clunky.Thing> { wink, bow }, true);

      Clunky.ScreenTransition.SignalGo();
      while (Clunky.ScreenTransition.IsInTransition) yield return 0;

      Clunky.Dialog.SayAndContinue(ipo, "What is happening?");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;

      Clunky.Dialog.SayAndContinue(agridge,
        "The inscription foretold...\nthe Spear \"shall punish tyrants and empower the meek\"");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      // Shows the PassionFlower sprout overlay. As with the comic, one yield comes before polling
      // IsOnStack, and dialog resumes only after the overlay leaves the stack.
      ShowFlowerState.MagicSprout(GardenFlower.Species.PassionFlower, true);
      yield return 0;
      while (ShowFlowerState.inst.IsOnStack) yield return 0;
      Clunky.Dialog.SayAndContinue(bow, "Trickery! This is trickery!");
      while (Clunky.Dialog.IsWaitingForContinue) yield return 0;
      Clunky.ScreenTransition.DoBattleTransition();
      while (Clunky.ScreenTransition.IsNotFullyObscured) yield return 0;

      // The music is switched and the scene cleaned up before the fight begins. StartFight
      // receives the Bow-Jooin fight and the super Wink, Agridge and Ipo party.
      Clunky.Sound.PlayNextMusic(true, 0.0f);
      Clunky.Script.CleanupScene();
      FightGameState.StartFight(FightGameState.bowJooinFight, FightGameState.superWinkAgridgeIpoParty);
    }
  }
}
