/*
 * Scripted house scenes written as iterator coroutines. Each method starts dialog, phone or screen
 * work, then yields 0 over and over until a polled condition changes, so the code stepping the
 * enumerator sets the pace. The polled conditions are a dialog continue, a chosen index, a
 * transition state, the phone opening or closing, or a timed wait. Choices report back through a
 * delegate that writes a local chosenIndex, which is reset to -1 before each offer so its loop can
 * see the next answer. SmsDave and ReceiveTexts drive the shared static GarysPhone state, clearing
 * its messages before adding new ones.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Clunky;

namespace TheGame
{
  public static partial class TheHouseLevel
  {
    /// <summary>
    /// Scene after leaving the in-game game: ends either by tearing down the return scene or by
    /// reloading Winkali.currentMap to keep playing.
    /// </summary>
    public static IEnumerable<int> PlayBeforeBed()
    {
      Player player = Player.ThePlayer;
      // The return scene is set up first, and nothing is said until any running screen transition
      // finishes.
      SetupReturnFromGameScene();

      while (ScreenTransition.IsInTransition)
      {
        yield return 0;
      }

      BravelixDay gd = Bravelix.GetCurrentDay();
      // With no current day the late-night refusal is skipped; otherwise, once Winkali.progress
      // reaches the day's winkMax, the player refuses and the scene is torn down.
      if (gd != null && Winkali.progress >= gd.winkMax)
      {
        Dialog.SayAndContinue(player, "I can't keep playing. It's too late.");
        while (Dialog.IsWaitingForContinue)
        {
          yield return 0;
        }
        CleanupReturnFromGameScene();
      }
      else
      {
        // These three lines play only while story progress is still before FreakedAboutSong, after
        // which the story is advanced to that stage.
        if (Bravelix.progress < Bravelix.StoryProgress.FreakedAboutSong)
        {
          Dialog.SayAndContinue(player, "This game is freaking me out.");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          Dialog.SayAndContinue(player, "How could that song have been the puzzle solution?");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          Dialog.SayAndContinue(player, "Maybe Neil and Jude are messing with me.");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }

          Bravelix.AdvanceStory(Bravelix.StoryProgress.FreakedAboutSong);
        }

        // Say rather than SayAndContinue, so the line stays on screen while the choices are
        // offered, with no continue wait.
        Dialog.Say(player, "I should get up early to find a job tomorrow.");

        // -1 is the "no answer yet" value; the delegate sets 0 for stopping or 1 for playing on.
        int chosenIndex = -1;
        Dialog.OfferUnspokenChoices(new string[] { "I'm done for tonight.",
          "Just a little more."},
          delegate(int i) { chosenIndex = i; });
        while (chosenIndex == -1)
        {
          yield return 0;
        }
        Dialog.Clear();
        // Index 1 is "Just a little more": the screen is fully obscured before the scene is
        // cleaned up, the late-bedtime flag is set and the map is reloaded.
        if (chosenIndex == 1)
        {
          ScreenTransition.DoStandardScriptTransition();
          while (ScreenTransition.IsNotFullyObscured)
          {
            yield return 0;
          }
          ScreenTransition.SignalGo();
          Bravelix.wentToBedOnTime = false;
          Script.CleanupScene();

          PlayGameState.Instance.LoadMap(Winkali.currentMap);
        }
        else
        {
          CleanupReturnFromGameScene();
        }
      }
    }

    /// <summary>
    /// Dave's text exchange: three rounds of player replies, then the phone closes and the story
    /// reaches CalledDaveDay4.
    /// </summary>
    public static IEnumerable<int> SmsDave()
    {
      Player player = Player.ThePlayer;
      Dude dave = AI.Get("Dave");

      Script.SetupScene();
      Script.FrameScene(player, true);
      ScreenTransition.SignalGo();
      while (ScreenTransition.IsInTransition)
      {
        yield return 0;
      }

      Dialog.SayAndContinue(player, "Man. Yesterday sucked.\nI should chill with Dave. We can be bummed out together.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      Dialog.SayAndContinue(player, "Maybe he can give me a ride to Jumbomart so I can ask for my job back.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // The phone screen, texter name and empty message list are set before the phone opens.
      GarysPhone.ClearMessages();
      GarysPhone.currentScreen = GarysPhone.Screen.TextMessage;
      GarysPhone.texterName = "Dave";
      GarysPhoneState.OpenPhone();
      // Two waits in order: first until the phone state is on the stack, then until its opening
      // finishes; messages are added only after both.
      while (!GarysPhoneState.inst.IsOnStack)
      {
        yield return 0;
      }
      while (!GarysPhone.IsFinishedOpening)
      {
        yield return 0;
      }
      // true marks lines the player sends: the chosen options are added with true and Dave's
      // replies with false.
      GarysPhone.AddMessage("Busy?", true);
      // Script.Wait stays true until the given time has passed, so each loop like this is a timed
      // pause.
      while (Script.Wait(1.5f))
      {
        yield return 0;
      }
      GarysPhone.AddMessage("Fuck you!", false);
      while (Script.Wait(0.5f))
      {
        yield return 0;
      }

      // options is reassigned each round and chosenIndex reset to -1, so every round's loop waits
      // for a fresh pick.
      int chosenIndex = -1;
      string[] options;
      options = new string[] { "Fuck YOU!", "Fuck me?", "Why would you say that?" };
      Dialog.OfferUnspokenChoices(options,
        delegate(int i) { chosenIndex = i; });
      while (chosenIndex == -1)
      {
        yield return 0;
      }

      // The picked index selects the sent text, e.g. choosing the second option gives 1 and sends
      // options[1].
      GarysPhone.AddMessage(options[chosenIndex], true);
      while (Script.Wait(1.5f))
      {
        yield return 0;
      }
      // Dave's reply is followed straight away by the next choices, with no pause.
      GarysPhone.AddMessage("Suck my dick!!", false);
      chosenIndex = -1;
      options = new string[] { "No, you suck MY dick!", "Lick my man-tits!", "I thought we were friends." };
      Dialog.OfferUnspokenChoices(options,
        delegate(int i) { chosenIndex = i; });
      while (chosenIndex == -1)
      {
        yield return 0;
      }

      GarysPhone.AddMessage(options[chosenIndex], true);
      while (Script.Wait(1.5f))
      {
        yield return 0;
      }
      GarysPhone.AddMessage("Eat a chunky shit!!!!!!", false);
      chosenIndex = -1;
      options = new string[] { "No, YOU eat a shit!", "Your whole life is shit!", "What is wrong with you?" };
      Dialog.OfferUnspokenChoices(options,
        delegate(int i) { chosenIndex = i; });
      while (chosenIndex == -1)
      {
        yield return 0;
      }

      GarysPhone.AddMessage(options[chosenIndex], true);
      while (Script.Wait(1.5f))
      {
        yield return 0;
      }
      
      GarysPhone.AddMessage("Be there in a few", false);
      while (Script.Wait(1.0f))
      {
        yield return 0;
      }

      // The player must confirm before the phone closes.
      Dialog.ShowContinue(null);
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      GarysPhoneState.ClosePhone();
      while (!GarysPhone.IsFinishedClosing)
      {
        yield return 0;
      }

      Bravelix.AdvanceStory(Bravelix.StoryProgress.CalledDaveDay4);
      Script.CleanupScene();
    }

    /// <summary>
    /// Mom, Dave and the player meet at the door, Dave leaves flowers, and the scene ends by
    /// loading the daveCar map.
    /// </summary>
    public static IEnumerable<int> RideWithDave()
    {
      Player player = Player.ThePlayer;
      Dude mom = AI.Get("Mom");
      Dude dave = AI.Get("Dave");

      Script.SetupScene();
      Script.FrameScene(player, mom, false);
      
      Dialog.SayAndContinue(player, "Mom, Dave's coming over soon.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      Dialog.SayAndContinue(mom, "David is a sweet young man. Such a gentleman!");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // A null speaker shows the line without a character and plays the doorbell sound.
      Dialog.SayAndContinue(null, "(Doorbell ringing)", BravelixTemplate.doorbellSound);
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // Dave and the player are teleported only once the screen is fully obscured, so the moves
      // are hidden.
      ScreenTransition.DoStandardScriptTransition();
      while (ScreenTransition.IsNotFullyObscured)
      {
        yield return 0;
      }
      dave.TeleportToRefPoint(Map.GetRefPoint("Floor1", "TalkPoint1"));
      player.TeleportToRefPoint(Map.GetRefPoint("Floor1", "TalkPoint2"));
      // Dave is made fully visible at once before the scene is reframed around all three
      // characters.
      dave.CutToFadeValue(1);
      List<Thing> sceneThings = new List<Thing>();
      sceneThings.Add(player);
      sceneThings.Add(dave);
      sceneThings.Add(mom);
      Dialog.FrameScene(sceneThings, true);
      Sound.Play(BravelixTemplate.frontDoorSound, 1, 0, 0);
      ScreenTransition.SignalGo();
      while (ScreenTransition.IsInTransition)
      {
        yield return 0;
      }

      Dialog.Say(dave, "Yo.");
      int chosenIndex = -1;
      string[] texts = new string[] { "Yo!", "How've you been?", "It's about time." };
      // After a spoken choice a continue wait follows as well, so the picked line finishes before
      // Dave answers.
      Dialog.OfferChoices(texts,
        delegate(int i) { chosenIndex = i; });
      while (chosenIndex == -1)
      {
        yield return 0;
      }

      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // Index 0 gets an echoed greeting, 1 a cheerful answer, and the third, rude option also
      // draws a scolding from Mom.
      if (chosenIndex == 0)
      {
        Dialog.SayAndContinue(dave, "Yo!");
        while (Dialog.IsWaitingForContinue)
        {
          yield return 0;
        }
      }
      else if (chosenIndex == 1)
      {
        Dialog.SayAndContinue(dave, "I'm great!");
        while (Dialog.IsWaitingForContinue)
        {
          yield return 0;
        }
      }
      else
      {
        Dialog.SayAndContinue(dave, "Why would you be so rude to your best bud, Garold?");
        while (Dialog.IsWaitingForContinue)
        {
          yield return 0;
        }

        Dialog.SayAndContinue(mom, "Bravelix! Mind your manors!\nI don't hear David giving you that kind of attitude.");
        while (Dialog.IsWaitingForContinue)
        {
          yield return 0;
        }
      }

      Dialog.SayAndContinue(dave, "Lily, you're looking gorgeous as always.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      Dialog.SayAndContinue(mom, "Oh, stop!\nWith that kind of charm I bet all the ladies are after you.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      Dialog.SayAndContinue(dave, "It's true. I beat them off long enough to get you some flowers.\nI left them by the garden.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }
      // The flower is given right after Dave mentions it, before Mom responds.
      TheGarden.GiveFlower(GardenFlower.Species.SeaHolly, GardenFlower.Status.Bloom);

      Dialog.Say(mom, "Flowers for my garden! You know I love flowers.\nHe's so thoughtful. Isn't he thoughtful, Bravelix?");
      chosenIndex = -1;
      texts = new string[] { "Nice! Thanks, man.", "He's very thoughtful.", "I'm gonna have to plant them, aren't I?" };
      Dialog.OfferChoices(texts,
        delegate(int i) { chosenIndex = i; });
      while (chosenIndex == -1)
      {
        yield return 0;
      }

      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      Dialog.SayAndContinue(mom, "Bravelix, be sure to plant those flowers as soon as you get back.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      Dialog.SayAndContinue(player, "Okay, let's go.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      ScreenTransition.DoStandardScriptTransition();
      while (ScreenTransition.IsNotFullyObscured)
      {
        yield return 0;
      }

      Script.CleanupScene();
      PlayGameState.Instance.LoadMap("daveCar");
    }

    /// <summary>
    /// Opens the phone on a text screen from name and shows each entry of texts as an incoming
    /// message, pausing 1.0 and waiting for a continue after each one.
    /// </summary>
    public static IEnumerable<int> ReceiveTexts(string name, string[] texts)
    {
      GarysPhone.ClearMessages();
      GarysPhone.currentScreen = GarysPhone.Screen.TextMessage;
      GarysPhone.texterName = name;
      GarysPhoneState.OpenPhone();
      while (!GarysPhoneState.inst.IsOnStack)
      {
        yield return 0;
      }
      while (!GarysPhone.IsFinishedOpening)
      {
        yield return 0;
      }

      // An empty array opens and closes the phone with no messages; a null array throws here,
      // after the phone is already open, because the iterator body runs only as it is stepped.
      foreach (string text in texts)
      {
        GarysPhone.AddMessage(text, false);
        while (Script.Wait(1.0f))
        {
          yield return 0;
        }

        Dialog.ShowContinue(null);
        while (Dialog.IsWaitingForContinue)
        {
          yield return 0;
        }
      }

      // Closing waits for GarysPhone.IsFinishedClosing, so the coroutine ends only after the phone
      // is fully closed.
      GarysPhoneState.ClosePhone();
      while (!GarysPhone.IsFinishedClosing)
      {
        yield return 0;
      }
    }
  }
}
