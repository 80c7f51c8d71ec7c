/*
 * Scripts two Jumbomart scenes as iterators that yield 0 on each step while a dialog line, choice,
 * timer, fade or screen transition they started is still running. Each scene runs between
 * Script.SetupScene and Script.CleanupScene, advancing the story just before cleanup. The first
 * lets the player ask Wanda for the job back and ends with the mission to lay off Old Bravelix.
 * The second plays that conversation, takes motivation, then cuts to Wanda granting the job.
 * Player choices arrive through callbacks that overwrite a local index set to -1, and the scene
 * polls that index until it changes.
 */
using System.Collections.Generic;
using System.Linq;
using Clunky;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TheGame
{
    public static partial class TheJumbomart
    {
        /// <summary>
        /// Three choice rounds are played here: a greeting, a reason for returning, and a reaction
        /// to the layoff order. Only the first and third rounds change which lines follow.
        /// </summary>
        public static IEnumerable<int> WandaFireOldBravelix()
        {
            var thePlayer = Player.ThePlayer;
            var wanda = AI.Get("Wanda");

            Script.SetupScene();

            // The half-second pause after framing gives the camera a moment before Wanda turns to
            // face the player.
            Script.FrameScene(thePlayer, wanda, false);
            while (Script.Wait(0.5f))
                yield return 0;
            WandaSitLeft();
            Dialog.Say(wanda, "Yes?");
            // -1 marks "nothing chosen yet". The lambda captures this local, so the callback's
            // write is what ends the wait loop below.
            var chosenIndex = -1;
            Dialog.OfferChoices(new[] { "Hi Wanda!",
                "Hello, how are you?",
                "Hey, long time no see.",
                "I want my job back."
            }, choiceIndex => chosenIndex = choiceIndex);
            Bravelix.SetChoiceMotivationRequirement(3, 10);

            while (chosenIndex == -1)
                yield return 0;

            // Any line still awaiting a continue press must be dismissed before the scene shows
            // Wanda's next line.
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // Only the direct request (index 3) skips this lead-in. Picking index 0, for example,
            // adds Wanda's "What is it?" and the player's hesitant ask before the shared dialogue
            // resumes.
            if (chosenIndex != 3)
            {
                Dialog.SayAndContinue(wanda, "What is it?");

                while (Dialog.IsWaitingForContinue)
                    yield return 0;

                Dialog.SayAndContinue(thePlayer, "I came here to, uh, ask for my job back.");

                while (Dialog.IsWaitingForContinue)
                    yield return 0;
            }

            Dialog.SayAndContinue(wanda, "You said you wanted fewer hours.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(thePlayer, "I did. And you gave me zero hours. Which I was okay with.\n" +
                "But I've had a change of heart. I'm ready to work.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.Say(wanda, "Uh huh. Why?");
            // The reset is needed because chosenIndex still holds the first answer. Without it the
            // wait loop below would fall through at once, for example with the 3 from the direct
            // request.
            chosenIndex = -1;
            Dialog.OfferChoices(new[] { "I miss being a part of the Jumbomart family.",
                "I found motivation in my family and friends.",
                "I'm broke."
            }, choiceIndex => chosenIndex = choiceIndex);

            while (chosenIndex == -1)
                yield return 0;

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(wanda, "Uh huh.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(wanda, "Look, there are lots of people eager to work.\n" +
                "I don't bother with anyone who isn't. I need to see that you're serious.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.Say(wanda, "You saw the greeter at the entrance? He's named Bravelix, too.\nHe's laid off now. You deliver the message.");
            chosenIndex = -1;
            Dialog.OfferChoices(new[] { "...Okay.",
                "I don't feel right about it.",
                "Why not wait for him to retire?",
                "Why don't you do it?"
            }, choiceIndex => chosenIndex = choiceIndex);

            while (chosenIndex == -1)
                yield return 0;

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // Index 0 ("...Okay.") has no case, so that answer goes straight to "Come back here
            // when it's done." Indices 1 to 3 each get their own reply first.
            switch (chosenIndex)
            {
                case 1:
                    Dialog.SayAndContinue(wanda, "Nobody likes laying people off.\n" +
                        "But you show me you can do it, then I'll give you some work.");

                    while (Dialog.IsWaitingForContinue)
                        yield return 0;

                    break;

                case 2:
                    Dialog.SayAndContinue(wanda, "He could retire now if he wants, but he doesn't.\n" +
                        "Who knows why. But he's getting senile. He's gotta go.\n");

                    while (Dialog.IsWaitingForContinue)
                        yield return 0;

                    Dialog.SayAndContinue(wanda, "You show me you can do it, then I'll give you some work.");

                    while (Dialog.IsWaitingForContinue)
                        yield return 0;

                    break;

                case 3:
                    Dialog.SayAndContinue(wanda, "Because I hate it! They always think I'm the bad guy.\n" +
                        "But you show me you can do it, then I'll give you some work.");

                    while (Dialog.IsWaitingForContinue)
                        yield return 0;

                    break;
            }

            Dialog.SayAndContinue(wanda, "Come back here when it's done.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // The closing pause lets the last line settle before Wanda turns back and the scene is
            // torn down.
            while (Script.Wait(0.5f))
                yield return 0;
            WandaSitRight();
            // Advancing the story before cleanup makes the next scene, OldBravelixStepsOnOut, the one
            // that follows.
            Bravelix.AdvanceStory(Bravelix.StoryProgress.GotFireOldBravelixMission);
            Script.CleanupScene();
        }

        /// <summary>
        /// Plays the layoff itself, then fades to black, moves the player to Wanda's office and
        /// ends with the job restored. Like the first scene, it runs from SetupScene to
        /// CleanupScene without an early exit.
        /// </summary>
        public static IEnumerable<int> OldBravelixStepsOnOut()
        {
            var thePlayer = Player.ThePlayer;
            var oldBravelix = AI.Get("Old Bravelix");
            var wanda = AI.Get("Wanda");

            Script.SetupScene();

            // Framing the player with Old Bravelix, not Wanda, is why Wanda's seat and facing are
            // set by hand just below.
            Script.FrameScene(thePlayer, oldBravelix, false);
            while (Script.Wait(0.5f))
                yield return 0;

            // Swaps the office chair models and turns Wanda to face left, so she appears seated
            // the way WandaSitLeft leaves her while the camera is on Old Bravelix.
            Map.SetPlacementVisible("office", "officeChairLModel", true);
            Map.SetPlacementVisible("office", "officeChairModel", false);
            wanda.FaceDirection = new Clunky.Vector2(-1, 0);

            Dialog.SayAndContinue(oldBravelix, "Hi there, Bravelix.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.Say(thePlayer, "Hey, Bravelix. I, uh...");
            // The lambda parameter is named i so it does not clash with this local, which it
            // assigns.
            var choiceIndex = -1;
            Dialog.OfferChoices(new[] { "You thinking about retiring soon?",
                "This job stinks, huh?",
                "Sorry, you've been let go."
            }, i => choiceIndex = i);
            // Here the blunt option (index 2) needs motivation 8; the other two make Old Bravelix
            // guess the reason himself.
            Bravelix.SetChoiceMotivationRequirement(2, 8);

            while (choiceIndex == -1)
                yield return 0;

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            if (choiceIndex != 2)
            {
                Dialog.SayAndContinue(oldBravelix, "I know what this is...");

                while (Dialog.IsWaitingForContinue)
                    yield return 0;
            }

            Dialog.SayAndContinue(oldBravelix, "You've come to can me!\nThey sent a kid!? Do you know how long I've been here?");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(thePlayer, "Sorry, Wanda said--");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(oldBravelix, "Goodness, I did not see this coming.\nI really needed this job.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(thePlayer, "...");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(oldBravelix, "Alright. Alright. It's your time now, huh kid?\n" +
                "Well at least let me leave you some old-timer wisdom.");
            
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(oldBravelix, "When is a manager fit for management?");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(thePlayer, "...I really--");

            while (Dialog.IsWaitingForContinue)
                yield return 0;
            
            Dialog.SayAndContinue(oldBravelix, "When she is unwilling to manage anything. Remember that.\nHave a nice career, kid.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // The fade and the exit footsteps start on the same step, so the sound plays while he
            // disappears.
            oldBravelix.FadeOut(0.5f);
            Sound.PlaySequence(TheGaryverse.exitStepsSequence);

            // Motivation is only taken once Old Bravelix is fully gone, so the guilt message follows
            // his exit instead of overlapping it.
            while (!oldBravelix.IsFadingComplete)
                yield return 0;

            // The loop after this call holds the scene until the guilt message is dismissed, so
            // the transition does not start over it.
            Bravelix.AddMotivation(-3, "from guilt.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // The player is moved and the camera reframed only after IsNotFullyObscured turns
            // false, so the jump to the office happens while the screen is hidden.
            ScreenTransition.DoStandardScriptTransition();

            while (ScreenTransition.IsNotFullyObscured)
                yield return 0;

            // BenchPoint1 in the office map puts the player across from Wanda for the closing
            // exchange.
            thePlayer.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));
            WandaSitLeft();
            Script.FrameScene(thePlayer, wanda, true);
            // SignalGo lets the transition reveal the new framing. The loop below keeps Wanda's
            // line from appearing until the reveal has finished.
            ScreenTransition.SignalGo();

            while (ScreenTransition.IsInTransition)
                yield return 0;

            Dialog.SayAndContinue(wanda, "Good. You can be useful.\nI'll put you on the schedule for the rest of the week. Don't be late.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            while (Script.Wait(0.5f))
                yield return 0;
            WandaSitRight();
            // GotJobBack is set just before cleanup, matching where WandaFireOldBravelix sets
            // GotFireOldBravelixMission.
            Bravelix.AdvanceStory(Bravelix.StoryProgress.GotJobBack);
            Script.CleanupScene();
        }
    }
}
