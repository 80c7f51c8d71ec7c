/*
 * Runs a scripted scene as a frame-stepped coroutine: the player finds a union flyer, talks to
 * each of three coworkers in whatever order they pick, then chooses whom to blame. Every wait is a
 * loop that yields 0 until a Dialog or ScreenTransition flag changes, so the scene only moves
 * forward as those systems report progress. Choice callbacks write into the locals personIndex and
 * chosenIndex, with -1 meaning no answer yet. A bool array records who has been visited, and the
 * main loop repeats until all three are done. The scene ends behind a screen transition and hands
 * the blame index to FindSaltCoroutine.
 */
using Clunky;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TheGame {
    public static partial class TheJumbomart {
        /// <summary>
        /// Each yield return 0 hands control back for a frame. The yielded value itself is always 0
        /// and carries no meaning; only the point of suspension matters.
        /// </summary>
        public static IEnumerable<int> UnionBustingScene() {
            Dude bravelix = Player.ThePlayer;
            Dude marcy = AI.Get("Marcy");
            Dude dean = AI.Get("Dean");
            Dude trina = AI.Get("Trina");

            Script.SetupScene();
            Dialog.SayAndContinue(bravelix, "A union flyer... One of those three probably left it here.");

            // The opening line is shown with SayAndContinue, so the prompt and menu wait until the
            // player dismisses it.
            while (Dialog.IsWaitingForContinue) { yield return 0; }
            // This prompt uses Say and is followed directly by OfferChoices with no continue wait
            // in between, unlike the SayAndContinue lines.
            Dialog.Say(bravelix, "I should talk to each of them...\nWho first?");

            // Array position defines the person index: 0 Marcy, 1 Dean, 2 Trina. These match the
            // switch cases and the chatted slots. The same strings are reused later to build the
            // narrowed menu and are mapped back by text, so they must stay distinct.
            string[] choices = new string[] {
                "Marcy at the pharmacy.",
                "Dean in electronics.",
                "Trina at the deli counter.",
            };

            // The lambda captures this local, so the callback's assignment is what ends the wait
            // loop below. -1 is never a valid index, so it works as the unanswered marker.
            int personIndex = -1;
            Dialog.OfferChoices(choices, i => personIndex = i);
            
            while (personIndex == -1) { yield return 0; }
            // Even after the choice is recorded, the scene still waits for any pending continue to
            // clear before it moves on.
            while (Dialog.IsWaitingForContinue) { yield return 0; }

            // One slot per entry in choices, indexed by personIndex. All three start false.
            bool[] chatted = new bool[3];
            // Every sub-menu reuses this one variable, so it is reset to -1 before each
            // OfferChoices. Skipping a reset would let the next wait loop fall through at once
            // with the previous answer.
            int chosenIndex = -1;
            do {
                switch (personIndex) {
                    case 0: {   // Talk to Marcy.
                        // Each visit follows the same order: start the transition, wait until the
                        // screen is fully covered, teleport and frame the two characters while
                        // hidden, call SignalGo, then wait for the reveal to finish. Moving before
                        // the screen is covered would show the jump.
                        ScreenTransition.DoStandardScriptTransition();
                        while (ScreenTransition.IsNotFullyObscured) { yield return 0; }
                        bravelix.TeleportToRefPoint(Map.GetRefPoint("main", "MarcyIPoint"));
                        Script.FrameScene(bravelix, marcy, true);
                        ScreenTransition.SignalGo();
                        while (ScreenTransition.IsInTransition) { yield return 0; }

                        Dialog.Say(bravelix, "Hey, Marcy...");
                        chosenIndex = -1;
                        string[] subchoices1 = new string[] {
                            "I wish we had better compensation.",
                            "How could we get better compensation?",
                            "Our compensation is crap!",
                        };
                        Dialog.OfferChoices(subchoices1, i => chosenIndex = i);

                        while (chosenIndex == -1) { yield return 0; }
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        // Marcy's replies use Say with no wait after them, so the next menu is
                        // offered while her line is still up.
                        switch (chosenIndex) {
                            case 0: Dialog.Say(marcy, "Me too, but what can we do?"); break;
                            case 1: Dialog.Say(marcy, "I don't know. What do you think?"); break;
                            case 2: Dialog.Say(marcy, "You're right, but what can we do?"); break;
                        }

                        chosenIndex = -1;
                        string[] subchoices2 = new string[] {
                            "A union, maybe?",
                            "What if we negotiate as a group?",
                            "You tell me!",
                        };
                        Dialog.OfferChoices(subchoices2, i => chosenIndex = i);

                        while (chosenIndex == -1) { yield return 0; }
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        // Options 0 and 1 both suggest collective action and get the interested
                        // reply. Option 2 ("You tell me!") gets the no-ideas reply.
                        if (chosenIndex < 2) {
                            Dialog.SayAndContinue(marcy, "A union? What an interesting idea.\nI'll think about it.");
                            while (Dialog.IsWaitingForContinue) { yield return 0; }
                        } else {
                            Dialog.SayAndContinue(marcy, "Sorry, I don't have any ideas.");
                            while (Dialog.IsWaitingForContinue) { yield return 0; }
                        }
                        // Every branch of Marcy's talk ends with this line, so the visit always
                        // closes the same way.
                        Dialog.SayAndContinue(bravelix, "Ah well, forget it.");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }
                        break;
                    }
                    case 1: {   // Talk to Dean.
                        ScreenTransition.DoStandardScriptTransition();
                        while (ScreenTransition.IsNotFullyObscured) { yield return 0; }
                        bravelix.TeleportToRefPoint(Map.GetRefPoint("main", "DeanIPoint"));
                        Script.FrameScene(bravelix, dean, true);
                        ScreenTransition.SignalGo();
                        while (ScreenTransition.IsInTransition) { yield return 0; }

                        Dialog.Say(bravelix, "Hey, Dean...");
                        chosenIndex = -1;
                        string[] subchoices1 = new string[] {
                            "I wish we had better compensation.",
                            "How could we get better compensation?",
                            "Our compensation is crap!",
                        };
                        Dialog.OfferChoices(subchoices1, i => chosenIndex = i);

                        while (chosenIndex == -1) { yield return 0; }
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        // Unlike Marcy's, each of Dean's replies waits for a continue before the
                        // scripted tirade that follows, which is the same whichever option was
                        // picked.
                        switch (chosenIndex) {
                            case 0: {
                                Dialog.SayAndContinue(dean, "No kidding. The way they treat us, it's unamerican!");
                                while (Dialog.IsWaitingForContinue) { yield return 0; }
                                break;
                            }
                            case 1: {
                                Dialog.SayAndContinue(dean, "I'll tell you how, we have to fight for it!");
                                while (Dialog.IsWaitingForContinue) { yield return 0; }
                                break;
                            }
                            case 2: {
                                Dialog.SayAndContinue(dean, "About time somebody said it!\nI say let's do something about it!");
                                while (Dialog.IsWaitingForContinue) { yield return 0; }
                                break;
                            }
                        }
                        Dialog.SayAndContinue(bravelix, "Oh yeah? What abou-");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        Dialog.SayAndContinue(dean, "You know who's fault it is? Foreigners!");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        Dialog.SayAndContinue(bravelix, "Oh boy.");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        Dialog.SayAndContinue(dean, "The illegal immigrants came here and took all our good jobs!\nThe rest got outsourced to Asia!");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        Dialog.SayAndContinue(dean, "The greedy Arabs keep raising the oil prices,\nand meanwhile our taxes go up. And for what?");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        Dialog.SayAndContinue(dean, "Welfare for bums? Baloney! It's time we put our foot down!\nStand up for ourselves!");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        Dialog.SayAndContinue(dean, "We got the biggest, baddest military on earth, God bless it.\nIt's time we stopped letting everyone push us around!");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        // Said with Say because the question stays up while the next menu is
                        // offered.
                        Dialog.Say(dean, "I'm talking World War III, baby! The big one! Let's do it!\nYou with me, partner?");
                        chosenIndex = -1;
                        string[] subchoices2 = new string[] {
                            "Yeah! Starting with a labor union!",
                            "Instead... what about a labor union?",
                            "You're insane.",
                        };
                        Dialog.OfferChoices(subchoices2, i => chosenIndex = i);

                        while (chosenIndex == -1) { yield return 0; }
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        // Both union answers (0 and 1) get the same reply. Option 2 gets a
                        // different line that still ends on the same dismissal of unions.
                        if (chosenIndex < 2) {
                            Dialog.SayAndContinue(dean, "A stinkin' union? Nah, man. They just want your money.");
                            while (Dialog.IsWaitingForContinue) { yield return 0; }
                        } else {
                            Dialog.SayAndContinue(dean, "Bah. Everyone's gutless around here.\nWhat's your idea? Start a stinkin' union? They just want your money.");
                            while (Dialog.IsWaitingForContinue) { yield return 0; }
                        }

                        Dialog.SayAndContinue(bravelix, "...Nevermind.");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }
                        
                        break;
                    }
                    case 2: {   // Talk to Trina.
                        ScreenTransition.DoStandardScriptTransition();
                        while (ScreenTransition.IsNotFullyObscured) { yield return 0; }
                        bravelix.TeleportToRefPoint(Map.GetRefPoint("main", "TrinaIPoint"));
                        Script.FrameScene(bravelix, trina, true);
                        ScreenTransition.SignalGo();
                        while (ScreenTransition.IsInTransition) { yield return 0; }

                        Dialog.Say(bravelix, "Hey, Trina...");
                        chosenIndex = -1;
                        string[] subchoices1 = new string[] {
                            "I wish we had better compensation.",
                            "How could we get better compensation?",
                            "Our compensation is crap!",
                        };
                        Dialog.OfferChoices(subchoices1, i => chosenIndex = i);

                        while (chosenIndex == -1) { yield return 0; }
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        // Only Trina's first reply depends on the choice. Everything after this
                        // switch plays the same for all three options.
                        switch (chosenIndex) {
                            case 0: {   // Better compensation...
                                Dialog.SayAndContinue(trina, "Ooh, that would be nice!");
                                while (Dialog.IsWaitingForContinue) { yield return 0; }
                                break;
                            }
                            case 1: {   // How could we get better compensation?
                                Dialog.SayAndContinue(trina, "By being super awesome hard workers!");
                                while (Dialog.IsWaitingForContinue) { yield return 0; }
                                break;
                            }
                            case 2: {   // Our compensation is crap!
                                Dialog.SayAndContinue(trina, "It's not very much, no.");
                                while (Dialog.IsWaitingForContinue) { yield return 0; }
                                break;
                            }
                        }

                        Dialog.SayAndContinue(bravelix, "Ever think about starting a union?");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        Dialog.SayAndContinue(trina, "Oh, management really doesn't like that here.\nBut I have thought about it...");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        Dialog.SayAndContinue(trina, "I mean what's wrong with us having a fun group to talk about our contracts?\nDon't tell anyone I said that...");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        Dialog.SayAndContinue(trina, "If you're really interested in a union, talk to Marcy.");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        Dialog.SayAndContinue(bravelix, "Thanks, Trina.");
                        while (Dialog.IsWaitingForContinue) { yield return 0; }

                        break;
                    }
                }

                // personIndex is always 0 to 2 here, since it comes either from the first menu or
                // from the mapping at the end of the previous pass.
                chatted[personIndex] = true;
                int chattedCount = chatted.Count(value => !value);
                if (chattedCount > 0) {
                    if (chattedCount > 1) {
                        Dialog.Say(bravelix, "Who do I talk to next?");
                    } else if (chattedCount == 1) {
                        Dialog.Say(bravelix, "Only one person left...");
                    }

                    // Builds the menu from the unvisited people only, keeping their original
                    // order. index walks in step with choices, so each option is checked against
                    // its own chatted slot.
                    List<string> subchoices = new List<string>();
                    int index = 0;
                    foreach (string choice in choices) {
                        if (!chatted[index]) {
                            subchoices.Add(choice);
                        }
                        ++index;
                    }

                    chosenIndex = -1;
                    // The answer here is a position in the filtered list, not a person index.
                    Dialog.OfferChoices(subchoices.ToArray(), i => chosenIndex = i);

                    while (chosenIndex == -1) { yield return 0; }
                    while (Dialog.IsWaitingForContinue) { yield return 0; }

                    // Converts the filtered position back to a person index by looking the
                    // option's text up in choices. Example: with Marcy done, the list is [Dean,
                    // Trina], so picking 1 gives "Trina at the deli counter.", which is position 2
                    // in choices.
                    personIndex = choices.FirstIndexOf(subchoices[chosenIndex]);
                }
            } while (chatted.Contains(false));

            // Runs only after all three visits. Options 0 to 2 name a person in the same order as
            // before, and 3 means no one is blamed.
            Dialog.Say(bravelix, "None of them confessed. Who do I blame for the union flyers?");
            chosenIndex = -1;
            Dialog.OfferChoices(new string[] { "Marcy", "Dean", "Trina", "Tell her that I don't know." }, i => chosenIndex = i);
            // Each of the four option indices gets its own result text, set right after
            // OfferChoices using the same positions as the options array.
            Dialog.SetChoiceResultText(0, "I'll blame Marcy.");
            Dialog.SetChoiceResultText(1, "I'll blame Dean.");
            Dialog.SetChoiceResultText(2, "I'll blame Trina.");
            Dialog.SetChoiceResultText(3, "I'll tell her that I can't figure it out.");

            while (chosenIndex == -1) { yield return 0; }
            while (Dialog.IsWaitingForContinue) { yield return 0; }

            // The exit covers the screen before cleanup, so scene teardown is not visible.
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) { yield return 0; }
            Script.CleanupScene();
            // chosenIndex (0 to 3) is passed straight to the follow-up script, which receives the
            // blame decision in the same index order as the final menu.
            Script.StartScript(FindSaltCoroutine(chosenIndex));
        }
    }
}
