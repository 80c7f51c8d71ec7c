/*
 * Two scripted cutscenes written as iterators. Each `yield return 0` hands control back to
 * whatever steps the script, and the loops spin on dialog, fade and transition flags until those
 * flags clear. MomPodcastScene plays the phone call and two dialog choices, adds motivation,
 * advances the story, then covers the screen with a transition, cleans up and starts
 * BandVisitScene. BandVisitScene sets itself up behind that covered screen, signals the transition
 * to reveal, runs its own choices with motivation requirements set on two of them, and hands off
 * to GetBasementVisitedSequence1 the same way. Choice results arrive through a callback that
 * writes a captured local, where -1 means nothing has been chosen yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Clunky;

namespace TheGame
{
  public static partial class TheHouseLevel
  {
    // --------------------------------------------------------------------------------
    // MOM PODCAST SCENE
    // --------------------------------------------------------------------------------

    public static IEnumerable<int> MomPodcastScene()
    {
      Player player = Player.ThePlayer;
      // The scene's characters are looked up by name from AI, so the name must match a registered
      // character.
      Dude mom = AI.Get("Mom");

      // Scene setup comes before framing and dialog; it is paired with the CleanupScene call made
      // before the next script starts.
      Script.SetupScene();
      Script.FrameScene(player, mom, false);

      // Every line follows the same pattern: show the text, then yield one step at a time while
      // Dialog waits for the player to continue, so the next line cannot overwrite this one.
      Dialog.SayAndContinue(player, "Mom?");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }
      Dialog.SayAndContinue(mom, "Shhh. I am listening to my podcast program.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // Phone call
      Dialog.SayAndContinue(null, "(Phone ringing)");
      // The ring sound starts after the narration line is shown, so both appear together, and the
      // wait below holds until the player dismisses it.
      Sound.Play(BravelixTemplate.housePhoneRingSound);
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // The teleport happens only after the fade-out finishes, so the jump to the phone is never
      // visible on screen.
      player.FadeOut(0.5f);
      while (!player.IsFadingComplete)
      {
        yield return 0;
      }

      player.TeleportToRefPoint(Map.GetRefPoint("Floor1", "AnswerPhone"));
      // The answering animation loops until StopContextualAnimation ends it after the call.
      player.PlayAnimation(BravelixTemplate.answerPhoneL.anim, LoopMode.Loop);
      player.FadeIn(0.5f);
      // The pickup sound plays at the start of the fade-in, and the script waits for the fade to
      // complete before the caller speaks.
      Sound.Play(BravelixTemplate.housePhonePickupSound);
      while (!player.IsFadingComplete)
      {
        yield return 0;
      }

      // The scene is framed again because the player has moved to the phone's reference point.
      Script.FrameScene(player, mom, false);
      // The caller has no Dude, so this line is shown by speaker name in gray instead of through a
      // character.
      Dialog.SayByNameAndContinue("Voice", "This is your final notice about your unpaid gas and electric bill for-", Clunky.Color.Gray);
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      Sound.Play(BravelixTemplate.housePhoneHangupSound);
      // Ending the looping phone animation and setting the facing to (0, 1) puts the player back
      // in a normal pose before talking to Mom again.
      player.StopContextualAnimation();
      player.FaceDirection = new Clunky.Vector2(0, 1);

      Dialog.SayAndContinue(player, "Mom? Have you not been paying the bills?");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // Say is used instead of SayAndContinue because the choices offered next take the place of
      // the continue prompt.
      Dialog.Say(mom, "Oh? I'm not sure. But don't worry, honey. It doesn't matter.");
      int chosenIndex = -1;
      // The callback writes into the captured chosenIndex, which lives in the iterator's state, so
      // the loop below sees the player's pick on a later step.
      Dialog.OfferChoices(new string[] { "If you say so.", "Why doesn't it matter?", "Of course it matters!" },
                            delegate(int i) { chosenIndex = i; });
      while (chosenIndex == -1)
      {
        yield return 0;
      }
      // After a choice is picked, the script also waits for any continue prompt to clear before
      // the follow-up lines start.
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // Each case adds its own reply, and all three rejoin the same conversation. Cases 1 and 2
      // use Say because the choice list that follows takes the continue prompt's place.
      switch (chosenIndex)
      {
        case 0: // If you say so.
          Dialog.SayAndContinue(mom, "Soon we'll all be with your dad in heaven.");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          Dialog.SayAndContinue(player, "Wait, what!?");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          Dialog.Say(mom, "The world is ending! Mister Franklin said so.");
          break;
        case 1: // Why doesn't it matter?
          Dialog.Say(mom, "Because the world is ending! Mister Franklin said so.");
          break;
        case 2: // Of course it matters!
          Dialog.Say(mom, "We'll all be in heaven before they shut off the power.\nThe world is ending! Mister Franklin said so.");
          break;
      }

      // The index must be reset to -1. Otherwise the previous answer, for example 1, would end the
      // wait loop at once, before the new choice is made.
      chosenIndex = -1;
      Dialog.OfferChoices(new string[] { "Mom, you can't be sure the world is ending.", "Who is Mister Franklin?", "That's crazy!" },
                            delegate(int i) { chosenIndex = i; });
      while (chosenIndex == -1)
      {
        yield return 0;
      }
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      switch (chosenIndex)
      {
        case 0: // Mom, you can't be sure the world is ending.
          Dialog.SayAndContinue(mom, "Mister Franklin is sure. I've been listening to his program for years.");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          break;
        case 1: // Who is Mister Franklin?
          Dialog.SayAndContinue(mom, "Mister Franklin hosts the Salvation Podcast.\nI've been listening to his program for years.");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          break;
        case 2: // That's crazy!
          Dialog.SayAndContinue(mom, "Mister Franklin isn't crazy.\nI've been listening to his program for years.");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          break;
      }

      Dialog.SayAndContinue(mom, "God would not have sent us Mister Franklin if it wasn't part of His plan.\nNothing happens in this world without God's decision.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }
      Dialog.SayAndContinue(mom, "We owe God our existence. Sometimes He sends a message and we just have to...");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }
      Dialog.SayAndContinue(mom, "We must have faith in God. We are lost without Him.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }
      Dialog.SayAndContinue(player, "Okay, fine. The world is ending.\nIf it makes no difference to you can we pay the bills anyway?");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }
      Dialog.SayAndContinue(mom, "Sorry, sweetie. I donated all my money to Mister Franklin's charity.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }
      Dialog.SayAndContinue(player, "WHAT!? All the money from dad's life insurance?\nThat was a lot of money! We needed that!", BravelixTemplate.surpriseSound);
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }
      Dialog.SayAndContinue(mom, "Relax, honey. We'll be fine.\nGod knows it was the right thing to do, and He will welcome us into heaven.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }
      Dialog.SayAndContinue(player, "I'm gonna be sick...\nI have to get a job.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // The wait after adding motivation holds the script while any pending continue prompt is
      // still up.
      Bravelix.AddMotivation(5, "from fear of poverty.");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // The story flag is set before the doorbell and the transition, so it is already recorded
      // when the next scene starts.
      Bravelix.AdvanceStory(Bravelix.StoryProgress.LearnedAboutMomsMoney);

      Dialog.SayAndContinue(null, "(Doorbell ringing)", BravelixTemplate.doorbellSound);
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // Cut to band visit scene
      ScreenTransition.DoStandardScriptTransition();
      // The script waits until the transition fully hides the screen, so the cleanup and the next
      // scene's teleports happen out of view.
      while (ScreenTransition.IsNotFullyObscured)
      {
        yield return 0;
      }

      Script.CleanupScene();
      // The band scene is started as a new script, and this iterator ends. That scene reveals the
      // screen itself by calling ScreenTransition.SignalGo.
      Script.StartScript(BandVisitScene());
    }

    // --------------------------------------------------------------------------------
    // BAND VISIT SCENE
    // --------------------------------------------------------------------------------

    // Part 1 "Greeting" Scene

    public static IEnumerable<int> BandVisitScene()
    {
      Player player = Player.ThePlayer;
      Dude jamesOfNether = AI.Get("Neil");
      Dude leneOfNether = AI.Get("Jude");

      Script.SetupScene();

      // Both visitors are set straight to a fade value of 1 rather than faded in, while the screen
      // is still covered.
      jamesOfNether.CutToFadeValue(1);
      leneOfNether.CutToFadeValue(1);

      player.TeleportToRefPoint(Map.GetRefPoint("Floor1", "GreetPoint1"));
      Sound.Play(BravelixTemplate.frontDoorSound);

      // The player and both visitors are framed together so all three speakers stay in view.
      List<Thing> subjects = new List<Thing>();
      subjects.Add(player);
      subjects.Add(jamesOfNether);
      subjects.Add(leneOfNether);

      Dialog.FrameScene(subjects, true);
      // This releases the transition left covering the screen by the previous script. The dialog
      // waits until the transition is finished.
      ScreenTransition.SignalGo();

      while (ScreenTransition.IsInTransition)
      {
        yield return 0;
      }

      // Greeting scene

      Dialog.SayAndContinue(jamesOfNether, "Garanardo!");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }
      Dialog.SayAndContinue(leneOfNether, "Garatello!");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // This line stays on screen while the choices are offered.
      Dialog.Say(player, "Hey, guys...");
      int chosenIndex = -1;
      Dialog.OfferChoices(new string[] { "What's up?", "Sorry, Megan's coming over soon.", "Now's not such a good time." },
                            delegate(int i) { chosenIndex = i; });
      while (chosenIndex == -1)
      {
        yield return 0;
      }
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      switch (chosenIndex)
      {
        case 0: // What's up?
          Dialog.SayAndContinue(jamesOfNether, "I'll tell you what's up. Druuugs.");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          break;
        case 1: // Sorry, Megan's coming over soon.
          Dialog.SayAndContinue(jamesOfNether, "That's cool. Megan's pretty cool.");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          break;
        case 2: // Now's not such a good time.
          Dialog.SayAndContinue(leneOfNether, "I mean, how is any time better than any other time?");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          Dialog.SayAndContinue(jamesOfNether, "Yeah. What even is time?");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          break;
      }

      Dialog.SayAndContinue(jamesOfNether, "Garyangello, listen. Wanna do some druuuugs?");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }
      Dialog.Say(leneOfNether, "Illegal drugs.");
      chosenIndex = -1;
      Dialog.OfferChoices(new string[] { "Since when do you guys do drugs?", "No thanks. Megan's gonna be here any minute.", "Nope! Later!" },
                            delegate(int i) { chosenIndex = i; });
      // The requirement is set on the list just offered. Index 2 is "Nope! Later!", and it needs
      // Strong motivation.
      Bravelix.SetChoiceMotivationRequirement(2, Motivation.Strong);
      while (chosenIndex == -1)
      {
        yield return 0;
      }
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      switch (chosenIndex)
      {
        case 0: // Since when do you guys do drugs?
          Dialog.SayAndContinue(jamesOfNether, "Our band Nether hasn't reached the success we hoped for.\nSo we're gonna try drugs.");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          Dialog.SayAndContinue(leneOfNether, "Every great rock band does drugs. Especially the illegal kind.");
          while (Dialog.IsWaitingForContinue)
          {
            yield return 0;
          }
          Dialog.Say(jamesOfNether, "But forget that. We just wanna chill here for a while.\nNo biggie!");
          break;
        case 1: // No thanks. Megan's gonna be here any minute.
          Dialog.Say(jamesOfNether, "Cool. We just wanna chill here for a while.\nNo biggie!");
          break;
        case 2: // Nope! Later!
          Dialog.Say(jamesOfNether, "Wa-wait wait wait. We just wanna chill here for a while.\nNo biggie!");
          break;
      }

      chosenIndex = -1;
      Dialog.OfferChoices(new string[] { "Sure. C'mon.", "Really. Not now." },
                            delegate(int i) { chosenIndex = i; });
      // The value passed for choice 1, "Really. Not now.", is always at least 10 and always one
      // more than the current motivation. For example, motivation 4 gives max(5, 10) = 10, and
      // motivation 12 gives 13.
      Bravelix.SetChoiceMotivationRequirement(1, Math.Max(Bravelix.motivation + 1, 10));
      while (chosenIndex == -1)
      {
        yield return 0;
      }
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // The result of this last choice is not branched on, so both answers lead to the same reply.
      Dialog.SayAndContinue(leneOfNether, "Gaphael! My man!");
      while (Dialog.IsWaitingForContinue)
      {
        yield return 0;
      }

      // Cut to Megan visit scene
      ScreenTransition.DoStandardScriptTransition();
      while (ScreenTransition.IsNotFullyObscured)
      {
        yield return 0;
      }

      Script.CleanupScene();
      // After cleanup, the next script takes over and this iterator ends.
      Script.StartScript(GetBasementVisitedSequence1());
    }
  }
}
