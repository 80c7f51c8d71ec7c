/*
 * Three cutscene coroutines that play one after another in a storyline. Each method is an iterator
 * that yields 0 whenever it must wait for a screen transition, a dialog continue or a choice
 * callback, so the caller that iterates it sets the pace. The office scene has Wanda hand out the
 * task and then advances the story. The Diane scene branches through four rounds of choices,
 * lowers motivation and hides Diane behind a transition. It then hands off to the breakroom scene
 * through Script.StartScript, where three coworkers are moved to their spawn points while the
 * screen is covered. Each scene opens with Script.SetupScene and closes with Script.CleanupScene.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Clunky;

namespace TheGame
{
  #region TheJumbomart
  /// <summary>
  /// Scripts for the sims version of Jumbomart
  /// </summary>
  public static partial class TheJumbomart
  {
    #region TrickDianeStartScene
    /// <summary>
    /// Runs from top to bottom with no early exit; every branch ends by advancing the story to
    /// GotDianeTask.
    /// </summary>
    public static IEnumerable<int> TrickDianeStartScene()
    {
      Player player = Player.ThePlayer;
      Dude wanda = AI.Get("Wanda");

      Script.SetupScene();

      WandaSitLeft();

      // The player is moved to the office bench point before FrameScene runs, so the framing uses
      // the player's final position.
      player.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));
      Script.FrameScene(player, wanda, true);

      // SignalGo starts the reveal, and the loop holds the first line of dialog until
      // IsInTransition turns false.
      ScreenTransition.SignalGo();

      while (ScreenTransition.IsInTransition) yield return 0;

      Dialog.SayAndContinue(wanda, "Okay. Today's mission. Diane is pregnant and she's been fainting.\nCleaning fumes are bad for her baby. " +
        "You convince her to go home.");

      while (Dialog.IsWaitingForContinue) yield return 0;

      Dialog.SayAndContinue(player, "Why not just send her home?");

      while (Dialog.IsWaitingForContinue) yield return 0;

      Dialog.SayAndContinue(wanda, "(Sigh) Why ask so many questions!?");

      while (Dialog.IsWaitingForContinue) yield return 0;

      Dialog.SayAndContinue(wanda, "I need her to go home without my permission\nso I can fire her for leaving her job.");

      while (Dialog.IsWaitingForContinue) yield return 0;

      Dialog.SayAndContinue(wanda, "If I fire her for no reason or stop assigning her hours\nthen I get fired for discrimination.");

      while (Dialog.IsWaitingForContinue) yield return 0;

      Dialog.SayAndContinue(wanda, "If I give her light duty work, I have to take it away from\nsomeone with a doctor's note, and I'll get fired.");

      while (Dialog.IsWaitingForContinue) yield return 0;

      Dialog.SayAndContinue(wanda, "If I put too many people on light duty work then\nI spend too much on staff, and I get fired.");

      // The value -1 marks "no answer yet", because valid choice indexes start at 0; the delegate
      // writes the picked index when the player chooses.
      int chosenIndex = -1;
      while (Dialog.IsWaitingForContinue) yield return 0;
      // The choices appear only after the previous line has been continued, so the menu never
      // overlaps Wanda's speech.
      Dialog.OfferChoices(new string[] { "Fine.", "This isn't right." },
        delegate(int i) { chosenIndex = i; }
      );
      while (chosenIndex == -1) yield return 0;
      while (Dialog.IsWaitingForContinue) yield return 0;

      // Index 1 is "This isn't right." and adds one extra reply; index 0 ("Fine.") goes straight
      // to the task instructions.
      if (chosenIndex == 1)
      {
        Dialog.SayAndContinue(wanda, "I don't care if it's right. It's necessary.\nI'm not getting fired.");

        while (Dialog.IsWaitingForContinue) yield return 0;
      }

      Dialog.SayAndContinue(wanda, "Go convince Diane to go home without permission so I can fire her.\nTell her working here is bad for her baby.");

      while (Dialog.IsWaitingForContinue) yield return 0;

      Dialog.SayAndContinue(wanda, "You should find her cleaning near the restrooms.");

      while (Dialog.IsWaitingForContinue) yield return 0;

      while (Script.Wait(0.5f)) yield return 0;

      WandaSitRight();

      // The progress is recorded only after all dialog has finished, so a scene that stops partway
      // does not grant the task.
      Bravelix.AdvanceStory(Bravelix.StoryProgress.GotDianeTask);

      Script.CleanupScene();
    }
    #endregion

    #region TrickDianeScene1
    public static IEnumerable<int> TrickDianeScene1()
    {
      Player player = Player.ThePlayer;
      Dude diane = AI.Get("Diane");

      Script.SetupScene();

      Script.FrameScene(player, diane, false);

      Dialog.SayAndContinue(player, "Hi, Diane. How are you?");

      while (Dialog.IsWaitingForContinue) yield return 0;

      Dialog.SayAndContinue(diane, "Ugh, I've been better.");

      while (Dialog.IsWaitingForContinue) yield return 0;

      // Say is not followed by a continue wait here, so the first choice menu is offered while
      // "So..." is still showing.
      Dialog.Say(player, "So...");

      int chosenIndex = -1;

      Dialog.OfferChoices(new string[] {
        "I heard you fainted.",
        "You're on cleaning duty?",
        "Yeah, you look unwell."
        },
        delegate(int i) { chosenIndex = i; }
      );

      while (chosenIndex == -1) yield return 0;
      while (Dialog.IsWaitingForContinue) yield return 0;

      // Case numbers follow the order of the choice array, so reordering the strings changes which
      // reply each choice gets. Every reply mentions the cleaning fumes, so the next menu fits any
      // branch.
      switch (chosenIndex)
      {
        case 0:
          Dialog.Say(diane, "Yeah... It's so exhausting being pregnant.\nIt could also be the fumes from these cleaning chemicals.");
          break;
        case 1:
          Dialog.Say(diane, "I wish I wasn't. I'm so pregnant I can hardly bend down.\nAnd I think the fumes from these cleaning chemicals made me faint.");
          break;
        case 2:
          Dialog.Say(diane, "I do? Oh lordy. Working while pregnant is exhausting.\nYou know I fainted twice? I think it's the fumes from these cleaning chemicals.");
          break;
      }

      // The sentinel must be reset before every new offer; a leftover index would make the wait
      // loop fall through at once and skip the player's answer.
      chosenIndex = -1;

      Dialog.OfferChoices(new string[] {
          "I'm concerned about you and your baby.",
          "Why not go home and rest?",
          "Aren't you worried about hurting your baby!?"
        },
        delegate(int i) { chosenIndex = i; }
      );

      while (chosenIndex == -1) yield return 0;
      while (Dialog.IsWaitingForContinue) yield return 0;

      // Only case 0 has two continued lines. All three branches end on the same point about
      // supporting a child, so the doctor's-note line after the switch follows any of them.
      switch (chosenIndex)
      {
        case 0:
          Dialog.SayAndContinue(diane, "Thank you, Bravelix. I'm glad someone is.\nI keep submitting requests for light duty work but no response.");
          while (Dialog.IsWaitingForContinue) yield return 0;
          Dialog.SayAndContinue(diane, "But I don't know what else to do.\nI have to work. I have another little boy to support.");
          while (Dialog.IsWaitingForContinue) yield return 0;
          break;
        case 1:
          Dialog.SayAndContinue(diane, "I would love to, but I can't. I have another little boy to support.");
          while (Dialog.IsWaitingForContinue) yield return 0;
          break;
        case 2:
          Dialog.SayAndContinue(diane, "I am! But I don't know what else to do.\nI have to work. I have another little boy to support.");
          while (Dialog.IsWaitingForContinue) yield return 0;
          break;
      }

      // This uses Say without a continue wait, so the next menu opens while this line is still
      // visible, just as after "So...".
      Dialog.Say(diane, "But I have a plan. I'm going to get a note from my doctor.\nThen Wanda is required to come up with some light duty work for me.");

      chosenIndex = -1;

      Dialog.OfferChoices(new string[] {
          "What if she can't?",
          "When will you do that?",
          "In the meantime, you shouldn't be here."
        },
        delegate(int i) { chosenIndex = i; }
      );

      while (chosenIndex == -1) yield return 0;
      while (Dialog.IsWaitingForContinue) yield return 0;

      // Cases 0 and 1 end on the same "one more day" line. Case 2 gives a single short retort, and
      // the next menu follows it directly.
      switch (chosenIndex)
      {
        case 0:
          Dialog.SayAndContinue(diane, "They'll probably fire her. It's happened to managers before.\nBut I have no choice. My family depends on me.");
          while (Dialog.IsWaitingForContinue) yield return 0;
          Dialog.Say(diane, "I just need to tough it out for one more day.");
          break;
        case 1:
          Dialog.SayAndContinue(diane, "Tomorrow. I would have done it sooner, but it takes\nso long to see a doctor with our cheap medical insurance.");
          while (Dialog.IsWaitingForContinue) yield return 0;
          Dialog.Say(diane, "I just need to tough it out for one more day.");
          break;
        case 2:
          Dialog.Say(diane, "I told you, I have no choice!");
          break;
      }

      chosenIndex = -1;

      Dialog.OfferChoices(new string[] {
          "I'm sorry, but you have to go home right now.",
          "What if you have a miscarriage?",
          "You're being irresponsible!",
        },
        delegate(int i) { chosenIndex = i; }
      );

      while (chosenIndex == -1) yield return 0;
      while (Dialog.IsWaitingForContinue) yield return 0;

      // All three branches end with Diane agreeing to go rest, so the dialog after the switch
      // holds whichever option was picked.
      switch (chosenIndex)
      {
        case 0:
          Dialog.SayAndContinue(diane, "I'm so exhausted... you're right.");
          while (Dialog.IsWaitingForContinue) yield return 0;
          break;
        case 1:
          Dialog.SayAndContinue(diane, "I... I can't think about that! That's too much...\n" +
            "You're right. I need to go rest.");
          while (Dialog.IsWaitingForContinue) yield return 0;
          break;
        case 2:
          Dialog.SayAndContinue(diane, "Don't yell at me! You don't understand how hard this is!\n" +
            "...but you're right. I need to go rest.");
          while (Dialog.IsWaitingForContinue) yield return 0;
          break;
      }

      Dialog.Say(diane, "I can't ask Wanda. I asked her just this morning, and she said no.\nIf I leave now do you think she'll forgive me?");

      chosenIndex = -1;

      // There are four options, indexes 0 to 3; only index 0 leads to its own reply.
      Dialog.OfferChoices(new string[] {
          "No.",
          "I don't know.",
          "Yes.",
          "I'll talk to her."
        },
        delegate(int i) { chosenIndex = i; }
      );

      while (chosenIndex == -1) yield return 0;
      while (Dialog.IsWaitingForContinue) yield return 0;

      if (chosenIndex == 0)
      {
        Dialog.SayAndContinue(diane, "This is a horrible decision.... but thank you for talking with me.\nI made up my mind. I'm going home. I'll deal with Wanda tomorrow.");
        while (Dialog.IsWaitingForContinue) yield return 0;

        Dialog.SayAndContinue(diane, "Bye, Bravelix.");
        while (Dialog.IsWaitingForContinue) yield return 0;
      }
      else
      {
        Dialog.SayAndContinue(diane, "Okay. I'll take the risk and go home. I'll deal with Wanda tomorrow.\n" +
          "Thanks for talking with me about this. Bye, Bravelix.");
        while (Dialog.IsWaitingForContinue) yield return 0;
      }

      // The -2 motivation penalty is applied no matter which choices were made.
      Bravelix.AddMotivation(-2, "from guilt.");

      while (Dialog.IsWaitingForContinue) yield return 0;

      // The loop waits until the screen is fully covered before Diane's fade value is cut to 0, so
      // the player never sees her vanish.
      ScreenTransition.DoStandardScriptTransition();
      while (ScreenTransition.IsNotFullyObscured) yield return 0;
      diane.CutToFadeValue(0);
      
      Script.CleanupScene();

      // The current scene is cleaned up before the breakroom scene is started, so that scene's
      // SetupScene begins on its own.
      Script.StartScript(TrickDianeBreakroomScene());
    }
    #endregion

    #region TrickDianeBreakroomScene
    public static IEnumerable<int> TrickDianeBreakroomScene()
    {
      Player player = Player.ThePlayer;

      Dude marcy = AI.Get("Marcy");
      Dude dean = AI.Get("Dean");
      Dude trina = AI.Get("Trina");

      Script.SetupScene();

      // All four characters go into one list so a single FrameScene call can fit the whole group.
      List<Thing> stuff = new List<Thing>();
      stuff.Add(player);
      stuff.Add(marcy);
      stuff.Add(dean);
      stuff.Add(trina);
      Dialog.FrameScene(stuff, false);

      Dialog.SayAndContinue(player, "Hey guys.");

      while (Dialog.IsWaitingForContinue) yield return 0;

      Dialog.SayAndContinue(marcy, "Oh, Hi Bravelix.\nWell... my break's over.");

      while (Dialog.IsWaitingForContinue) yield return 0;

      Dialog.SayAndContinue(dean, "Mine too. Back to the grind.");

      while (Dialog.IsWaitingForContinue) yield return 0;

      Dialog.SayAndContinue(trina, "See you around.");

      while (Dialog.IsWaitingForContinue) yield return 0;
      
      // The coworkers are moved only after IsNotFullyObscured turns false, so the player does not
      // see them teleport.
      ScreenTransition.DoStandardScriptTransition();
      while (ScreenTransition.IsNotFullyObscured) yield return 0;

      // Each coworker goes through the same three steps. Their contextual animation is stopped and
      // their custom draw plane is cleared, then they are teleported to the spawn point named
      // after them.
      marcy.StopContextualAnimation();
      marcy.ClearCustomDrawPlane();
      marcy.TeleportToRefPoint(Map.GetSpawnPoint(null, "Marcy"));

      dean.StopContextualAnimation();
      dean.ClearCustomDrawPlane();
      dean.TeleportToRefPoint(Map.GetSpawnPoint(null, "Dean"));

      trina.StopContextualAnimation();
      trina.ClearCustomDrawPlane();
      trina.TeleportToRefPoint(Map.GetSpawnPoint(null, "Trina"));

      // The reveal starts only after all three are moved, and the loop waits for it to finish
      // before the last line.
      ScreenTransition.SignalGo();

      while (ScreenTransition.IsInTransition) yield return 0;

      // The scene ends on this line without advancing the story, unlike the office scene.
      Dialog.SayAndContinue(player, "They left a flyer on the table...");

      while (Dialog.IsWaitingForContinue) yield return 0;

      Script.CleanupScene();
    }
    #endregion
  }
  #endregion
}
