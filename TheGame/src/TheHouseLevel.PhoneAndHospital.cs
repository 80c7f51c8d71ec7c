/*
 * Two story scenes run as coroutines that yield 1 once per frame while they wait on a screen
 * transition, a dialog continue, a choice or a timed wait, so whoever steps the enumerator drives
 * the scene over time. The phone call uses the interview result and the Trina and Dean fired flags
 * to set hired and promote, then advances the story to CalledByJumbomart. The hospital scene plays
 * three framed lines and loads the hospital map once the screen is fully obscured. Both scenes
 * start with Script.SetupScene and call Script.CleanupScene before they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;
using Microsoft.Xna.Framework.Graphics;

namespace TheGame
{
    static public partial class TheHouseLevel
    {
        /// <summary>
        /// Plays the call offering the Store Manager job. A positive interview result gets a direct
        /// offer. Otherwise an offer comes only when both Trina and Dean were fired. With no offer,
        /// the call names Trina as the pick if she wasn't fired, or Dean if she was.
        /// </summary>
        static public IEnumerable<int> Story_GarysPhone()
        {
            Player bravelix = Player.ThePlayer;
            Script.SetupScene();
            Script.FrameScene(bravelix, false);
            // The first line of dialog waits until the transition has ended.
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 1;
            Dialog.SayAndContinue(null, "(Phone buzzing)", GarysPhone.buzzSound);
            while (Dialog.IsWaitingForContinue)
                yield return 1;

            bravelix.PlayAnimation(BravelixTemplate.answerPhoneL.anim, LoopMode.NoLoop);
            Dialog.SayAndContinue(bravelix, "Hello?");
            while (Dialog.IsWaitingForContinue)
                yield return 1;

            Dialog.SayByNameAndContinue("Serious Steven", "Hello, Bravelix. This is Steven from Jumbomart.\nWe spoke yesterday.", Color.Gray);
            while (Dialog.IsWaitingForContinue)
                yield return 1;

            // -1 means no choice has been made yet. The choice delegates overwrite it with the
            // picked index, and the wait loops poll for that change.
            int chosenIndex = -1;
            bool hired = false;
            bool promote = false;
            if (Bravelix.interviewResult > 0)
            {
                Dialog.SayByName("Serious Steven", "I'm happy to extend you an offer to take the Store Manager position.\nHow about it?", Color.Gray);
                hired = true;
            }
            else if (Bravelix.trinaFired && Bravelix.deanFired)
            {
                Dialog.SayByNameAndContinue("Serious Steven", "As I said, we are looking for associates to replace Wanda as Store Manager ASAP.", Color.Gray);
                while (Dialog.IsWaitingForContinue)
                    yield return 1;

                Dialog.SayByNameAndContinue("Serious Steven", "Your answers to yesterday's questions didn't leave me with much confidence.", Color.Gray);
                while (Dialog.IsWaitingForContinue)
                    yield return 1;

                Dialog.SayByNameAndContinue("Serious Steven", "But, with so many recent layoffs, there are not many associates to choose from.", Color.Gray);
                while (Dialog.IsWaitingForContinue)
                    yield return 1;

                Dialog.SayByName("Serious Steven", "So, I'm giving you a chance. Do you want to become the new Store Manager?", Color.Gray);
                hired = true;
            }

            if (hired)
            {
                // Resetting to -1 just before offering keeps the loop below from ending until the
                // player actually picks.
                chosenIndex = -1;
                Dialog.OfferChoices(new String[] { "That sounds great!", "No thank you.", "I need to think about it." },
                    delegate(int i) { chosenIndex = i; });
                // Index 0, the accepting answer, gets a Strong motivation requirement.
                Bravelix.SetChoiceMotivationRequirement(0, Motivation.Strong);
                while (chosenIndex == -1)
                    yield return 1;
                // Even after a choice is recorded, a pending continue is waited out so the next
                // line doesn't cut it off.
                while (Dialog.IsWaitingForContinue)
                    yield return 1;

                if (chosenIndex == 2)
                {
                    Dialog.SayByName("Serious Steven", "This is a position we need to fill immediately. And frankly, we're not interested\nin unmotivated candidates. So, one more time, do you accept?", Color.Gray);
                    chosenIndex = -1;
                    Dialog.OfferChoices(new String[] { "I accept.", "No thank you." },
                        delegate(int i) { chosenIndex = i; });
                    Bravelix.SetChoiceMotivationRequirement(0, Motivation.Strong);
                    while (chosenIndex == -1)
                        yield return 1;
                    while (Dialog.IsWaitingForContinue)
                        yield return 1;
                }

                // Only accepting sets promote. Declining still leaves hired true, so "Woah." plays
                // later either way.
                if (chosenIndex == 0)
                {
                    Dialog.SayByNameAndContinue("Serious Steven", "At Jumbomart we like to say our company is only as good as its leaders.\nI look forward to seeing how you lead.", Color.Gray);
                    while (Dialog.IsWaitingForContinue)
                        yield return 1;

                    promote = true;
                } else if (chosenIndex == 1)
                {
                    Dialog.SayByNameAndContinue("Serious Steven", "That's very disappointing to hear.", Color.Gray);
                    while (Dialog.IsWaitingForContinue)
                        yield return 1;
                }   
            } 
            else
            {
                // Reached when the interview result isn't positive and at least one of Trina or
                // Dean is still employed.
                if (!Bravelix.trinaFired)
                {
                    Dialog.SayByNameAndContinue("Serious Steven", "After some consideration, we chose Trina to be the new Store Manager.", Color.Gray);
                    while (Dialog.IsWaitingForContinue)
                        yield return 1;
                }
                else
                {
                    Dialog.SayByNameAndContinue("Serious Steven", "After some consideration, we chose Dean to be the new Store Manager.", Color.Gray);
                    while (Dialog.IsWaitingForContinue)
                        yield return 1;
                }
            }

            Dialog.SayByNameAndContinue("Serious Steven", "You won't be needed at the store until Monday.\nEnjoy the rest of your week.", Color.Gray);
            while (Dialog.IsWaitingForContinue)
                yield return 1;

            // Uses the same pattern as the other waits: Script.Wait is polled each frame until it
            // returns false after about half a second.
            while (Script.Wait(0.5f))
                yield return 1;

            // The half-second waits around this call leave a pause before and after Bravelix lowers
            // the phone.
            bravelix.StopContextualAnimation();
            while (Script.Wait(0.5f))
                yield return 1;

            // Both lines are tied to a job offer. Turning it down still gets "Woah.", but no
            // motivation.
            if (hired)
            {
                Dialog.SayAndContinue(bravelix, "Woah.");
                while (Dialog.IsWaitingForContinue)
                    yield return 1;

                if (promote)
                {
                    // The following loop holds the scene while any dialog from this call still
                    // waits for a continue.
                    Bravelix.AddMotivation(1, "from promotion.");
                    while (Dialog.IsWaitingForContinue)
                        yield return 1;
                }
            }

            // The story advances on every path, before the scene is cleaned up.
            Bravelix.AdvanceStory(Bravelix.StoryProgress.CalledByJumbomart);
            Script.CleanupScene();
        }

        /// <summary>
        /// Places Bravelix at GreetPoint1 on Floor1, frames him with the character fetched as
        /// "Jude", plays three lines, then switches to the hospital map under a transition.
        /// </summary>
        static public IEnumerable<int> Story_DaveBleeding()
        {
            Player bravelix = Player.ThePlayer;
            Dude dave = AI.Get("Jude");
            Script.SetupScene();
            bravelix.TeleportToRefPoint(Map.GetRefPoint("Floor1", "GreetPoint1"));
            dave.CutToFadeValue(1);
            List<Thing> diag_things = new List<Thing>();
            diag_things.Add(bravelix);
            diag_things.Add(dave);
            // Both speakers go into one list so the framing covers the pair.
            Dialog.FrameScene(diag_things, true);
            Dialog.SayAndContinue(dave, "Dude. Dave's in the hospital.");
            while(Dialog.IsWaitingForContinue)
            {
                yield return 1;
            }
            Dialog.SayAndContinue(bravelix, "What?!");
            while(Dialog.IsWaitingForContinue)
            {
                yield return 1;
            }
            Dialog.SayAndContinue(dave, "C'mon. I can drive you there.");
            while(Dialog.IsWaitingForContinue)
            {
                yield return 1;
            }
            ScreenTransition.DoStandardScriptTransition();
            // The loop ends once the transition fully hides the screen, so cleanup and the map
            // load happen out of view.
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 1;
            }
            Script.CleanupScene();
            // The map load comes after cleanup, so the scene is closed before the new map starts.
            PlayGameState.Instance.LoadMap("hospital");
        }
    }
}
