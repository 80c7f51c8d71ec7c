/*
 * Three coroutine scripts for the market level, each an IEnumerable<int> that yields 0 whenever it
 * must wait for a dialog choice, a continue prompt, a timer or a screen transition, so whatever
 * drives the enumerator resumes it on a later step. JangLaHandler runs the talk with Jang-La,
 * branching on Winkali.progress and Bravelix.progress, and ends in a fight, a move to the "house"
 * map, or a plain scene cleanup. SolveEgg_Coroutine opens the egg name puzzle and reports success
 * through the class's shared solvedEgg flag. JadeWelcomeHandler plays a fixed balcony scene,
 * advances Winkali's story to GotFindTheifQuest and loads "house". Both handlers call
 * Script.SetupScene first and reach Script.CleanupScene on every exit path.
 */
using System.Collections.Generic;
using System.Linq;
using Clunky;
using AI = Clunky.AI;

namespace TheGame
{
    public static partial class TheMarketLevel
    {
        /// <summary>
        /// Conversation coroutine for Jang-La; every exit path, including the early yield break
        /// ones, calls Script.CleanupScene exactly once.
        /// </summary>
        public static IEnumerable<int> JangLaHandler()
        {
            // Each choice callback starts null and is created on first use through the ??
            // assignment, so one lambda is reused each time the same question is offered again
            // inside the loops below.
            Dialog.OnChoiceDelegate ChallengeYesNoDelegate = null;
            Dialog.OnChoiceDelegate SneakOrHonestDelegate = null;
            Dialog.OnChoiceDelegate AcceptRiddleDelegate = null;
            Dialog.OnChoiceDelegate WiseKingDelegate1 = null;
            Dialog.OnChoiceDelegate WiseKingDelegate2 = null;

            bool finished = false;
            Player player = Player.ThePlayer;
            Dude jangla = AI.Get("Jang-La");

            Script.SetupScene();
            Script.FrameScene(player, jangla, false);

            finished = false;

            // Shared answer slot written by every choice callback; -1 means no choice has arrived
            // yet, so it is reset to -1 before each OfferChoices call.
            int choiceIndex = -1;

            // Only before GotDefeatJangLaQuest does the full introduction play; from GotDefeatJangLaQuest
            // through GotJangLaRiddle a short line plays; after GotJangLaRiddle finished stays false
            // and the scene only cleans up.
            if (Winkali.progress < Winkali.StoryProgress.GotDefeatJangLaQuest)
            {
                Dialog.Say(jangla, "You've come to defeat me, right?", null);

                choiceIndex = -1;
                Dialog.OfferChoices(new[] { "Are you Jang-La?", "Yes.", "How did you know?" },
                    ChallengeYesNoDelegate ?? (ChallengeYesNoDelegate = (which) =>
                    {
                        choiceIndex = which;
                    }));

                // First wait for the callback to store an answer, then for any pending continue
                // prompt, before acting on the answer.
                while (choiceIndex == -1)
                    yield return 0;

                while (Dialog.IsWaitingForContinue)
                    yield return 0;

                bool doneTalking = false;

                // Loops so the follow-up question in case 0 can send control into case 1 or case 2
                // on the next pass.
                while (!doneTalking)
                {
                    switch (choiceIndex)
                    {
                        case 0:
                            Dialog.SayAndContinue(jangla, "Our names are not always our True Names.", null);
                            while (Dialog.IsWaitingForContinue)
                                yield return 0;
                            Dialog.Say(jangla, "But yes, they call me Jang-La.", null);

                            choiceIndex = -1;
                            Dialog.OfferChoices(new[] { "I have come to defeat you.", "How do you know the reason I'm here?" },
                                SneakOrHonestDelegate ?? (SneakOrHonestDelegate = (which) =>
                                {
                                    choiceIndex = which;
                                }));

                            while (choiceIndex == -1)
                                yield return 0;

                            while (Dialog.IsWaitingForContinue)
                                yield return 0;

                            choiceIndex += 1;
                            break;
                        case 1:
                            Dialog.SayAndContinue(jangla, "Thank you. I have been here for over two hundred years.\nI am ready.", null);
                            while (Dialog.IsWaitingForContinue)
                                yield return 0;
                            doneTalking = true;
                            break;
                        case 2:
                            Dialog.SayAndContinue(jangla, "I can see that you are a warrior of the ancients.\nGreat spirits walk with you.", null);
                            while (Dialog.IsWaitingForContinue)
                                yield return 0;

                            Dialog.SayAndContinue(jangla, "Defeating me would be a true test of your wisdom. What else could be your fate?", null);
                            while (Dialog.IsWaitingForContinue)
                                yield return 0;
                            doneTalking = true;
                            break;
                        // Any other value ends the exchange without extra lines.
                        default:
                            doneTalking = true;
                            break;
                    }
                }

                Dialog.SayAndContinue(jangla, "But I will not fight you until you can prove to me your wisdom.", null);
                Dialog.ShowContinue();
                while (Dialog.IsWaitingForContinue)
                    yield return 0;
                finished = true;
            }
            else if (Winkali.progress <= Winkali.StoryProgress.GotJangLaRiddle)
            {
                Dialog.SayAndContinue(jangla, "I will not fight you until you can prove to me your wisdom.", null);
                while (Dialog.IsWaitingForContinue)
                    yield return 0;
                finished = true;
            }

            // Set only by the two branches above, so a player past GotJangLaRiddle skips the
            // riddle and goes straight to cleanup.
            if (finished)
            {
                // Marks the riddle as received before the player accepts it, so leaving with "No."
                // still counts as having reached this point and later visits take the short
                // branch.
                Winkali.AdvanceStory(Winkali.StoryProgress.GotJangLaRiddle);

                bool startFight = false;
                // Repeats the ready question until "Yes."; "No." ends the coroutine after cleanup,
                // and "Why?" explains and asks again.
                while (!startFight)
                {
                    Dialog.Say(jangla, "You must answer my question. Are you ready?", null);

                    choiceIndex = -1;
                    Dialog.OfferChoices(new[] { "Yes.", "No.", "Why?" },
                        AcceptRiddleDelegate ?? (AcceptRiddleDelegate = (which) =>
                        {
                            choiceIndex = which;
                        }));

                    while (choiceIndex == -1)
                        yield return 0;

                    while (Dialog.IsWaitingForContinue)
                        yield return 0;

                    switch (choiceIndex)
                    {
                        case 0:
                            startFight = true;
                            break;
                        case 1:
                            // Get out if you're not yet ready
                            Dialog.SayAndContinue(jangla, "So be it. I will not fight you until you answer my question.", null);
                            while (Dialog.IsWaitingForContinue)
                                yield return 0;

                            Script.CleanupScene();
                            yield break;
                        case 2:
                            Dialog.SayAndContinue(jangla, "I can see that you have an important quest. Great spirits walk with you.", null);
                            while (Dialog.IsWaitingForContinue)
                                yield return 0;

                            Dialog.SayAndContinue(jangla, "To complete your quest you must show wisdom.\nSo you must show me wisdom to complete your quest.", null);
                            while (Dialog.IsWaitingForContinue)
                                yield return 0;

                            Dialog.SayAndContinue(jangla, "That is just how it works.", null);
                            while (Dialog.IsWaitingForContinue)
                                yield return 0;
                            break;
                        default:
                            break;
                    }
                }

                // The winning answer is only offered once Bravelix's story has reached WantsToMarry;
                // before that the riddle cannot be solved here.
                bool gotWiseKingAnswer = (Bravelix.progress >= Bravelix.StoryProgress.WantsToMarry);

                if (gotWiseKingAnswer == false)
                {
                    // Needs riddle prior to encounter Bravelix:

                    bool gotCorrectAnswer = false;
                    while (!gotCorrectAnswer)
                    {
                        Dialog.Say(jangla, "When is a king fit to govern his kingdom?", null);

                        choiceIndex = -1;
                        Dialog.OfferChoices(new[] { "When he has strength.", "When he has knowledge.", "When he has love.", "I don't know." },
                            WiseKingDelegate1 ?? (WiseKingDelegate1 = (which) =>
                            {
                                choiceIndex = which;
                            }));

                        while (choiceIndex == -1)
                            yield return 0;

                        while (Dialog.IsWaitingForContinue)
                            yield return 0;

                        // Script.isSkipping lets skip mode leave the loop whatever was picked, so
                        // it cannot get stuck on a wrong answer.
                        if (choiceIndex == 3 || Script.isSkipping)
                        {
                            gotCorrectAnswer = true;
                        }
                        else
                        {
                            Dialog.SayAndContinue(jangla, "That is not the answer I am looking for.", null);
                            while (Dialog.IsWaitingForContinue)
                                yield return 0;
                        }
                    }

                    Dialog.SayAndContinue(jangla, "You must seek out greater wisdom if you are to answer my question.", null);
                    while (Dialog.IsWaitingForContinue)
                        yield return 0;

                    // The map is swapped only once the transition fully covers the screen;
                    // afterwards the method falls through to the final CleanupScene.
                    ScreenTransition.DoStandardScriptTransition();
                    while (ScreenTransition.IsNotFullyObscured)
                        yield return 0;

                    PlayGameState.Instance.LoadMap("house");
                }
                else
                {
                    // Skip straight to riddle:

                    Dialog.Say(jangla, "When is a king fit to govern his kingdom?", null);

                    choiceIndex = -1;
                    Dialog.OfferChoices(new[] { "When he is unwilling to govern his kingdom.", "I don't know." },
                        WiseKingDelegate2 ?? (WiseKingDelegate2 = (which) =>
                        {
                            choiceIndex = which;
                        }));

                    while (choiceIndex == -1)
                        yield return 0;

                    while (Dialog.IsWaitingForContinue)
                        yield return 0;

                    if (choiceIndex == 0)
                    {
                        Dialog.SayAndContinue(jangla, "Correct!", null);
                        while (Dialog.IsWaitingForContinue)
                            yield return 0;

                        Dialog.SayAndContinue(jangla, "The wise king shuns the crown. It weighs him down like a great misfortune.", null);
                        while (Dialog.IsWaitingForContinue)
                            yield return 0;

                        Dialog.SayAndContinue(jangla, "He knows that to have responsibility is to be full of worry and fear.", null);
                        while (Dialog.IsWaitingForContinue)
                            yield return 0;

                        Dialog.SayAndContinue(jangla, "Only when a king is wise enough to shrink from governing his kingdom\nmay he be trusted to govern his kingdom.", null);
                        while (Dialog.IsWaitingForContinue)
                            yield return 0;

                        Dialog.SayAndContinue(jangla, "Now we may begin the ceremonial battle. You must defeat me so that I may retire.\nSuch is our law.", null);
                        while (Dialog.IsWaitingForContinue)
                            yield return 0;

                        // Waits for the battle transition to cover the screen, then changes music,
                        // cleans up and starts the jangla fight with the winkPreGrabParty party;
                        // yield break stops the final CleanupScene from running a second time.
                        ScreenTransition.DoBattleTransition();
                        while (ScreenTransition.IsNotFullyObscured)
                            yield return 0;

                        Sound.PlayNextMusic(true);
                        Script.CleanupScene();
                        FightGameState.StartFight(FightGameState.janglaFight, FightGameState.winkPreGrabParty);
                        yield break;
                    }
                    else
                    {
                        Dialog.SayAndContinue(jangla, "I think you do.", null);
                        while (Dialog.IsWaitingForContinue)
                            yield return 0;
                    }
                }
            }

            Script.CleanupScene();
        }

        /// <summary>
        /// Shows the egg puzzle and watches names entered by the player; solvedEgg ends true only
        /// if an entered name equals lookingForName (case-sensitive string equality), while any
        /// other name shows failAnswer from failSpeaker in failSpeakerColor.
        /// </summary>
        public static IEnumerable<int> SolveEgg_Coroutine(string lookingForName, string eggRequest, string failSpeaker, string failAnswer, Color failSpeakerColor)
        {
            // Cleared first so a caller reading solvedEgg after this coroutine never sees a result
            // left from an earlier run.
            solvedEgg = false;

            string nameEntered = null;
            // The callback only stores the entered name in a captured local; the loop below reads
            // it and decides what to do.
            EggGameState.inst.onCompleteSolution = (n) =>
            {
                nameEntered = n;
            };
            EggGameState.Show();

            yield return 0;

            Dialog.ClearNonPlayerSay();
            // Script.Wait returns true while the half second is still running, so this yields
            // until the delay is over.
            while (Script.Wait(0.5f))
                yield return 0;

            Dialog.SayByName("Augur Egg", eggRequest, Color.Green);

            // React to the names entered while the egg is shown:
            while (GarysPockets.IsShowingPocketItem)
            {
                // While the egg is closing, entries are neither answered nor cleared, so a name
                // entered then is still checked after the loop.
                if (!EggGameState.inst.IsClosing)
                {
                    if (nameEntered == lookingForName)
                    {
                        // Auto-close if the right person was answered
                        EggGameState.Hide();
                        break;
                    }
                    else if (nameEntered != null)
                    {
                        // Otherwise pop a speech bubble for feedback
                        Dialog.SayByName(failSpeaker, failAnswer, failSpeakerColor);
                        // Clearing the name makes each wrong entry produce one speech bubble and
                        // lets the next entry be detected, even if it repeats the same wrong name.
                        nameEntered = null;
                    }
                }

                yield return 0;
            }

            // Detaches the callback so later solutions no longer write into this finished
            // coroutine's local.
            EggGameState.inst.onCompleteSolution = null;

            // Covers both the early break on a correct name and a correct name that arrived while
            // closing; Hide may then run a second time after the one inside the loop.
            if (nameEntered == lookingForName)
            {
                solvedEgg = true;

                EggGameState.Hide();
            }
            else
            {
                nameEntered = null;
            }
        }

        /// <summary>
        /// Balcony scene with Bow-Jooin; it ends by advancing the story and moving to the "house"
        /// map, with no choices offered along the way.
        /// </summary>
        public static IEnumerable<int> JadeWelcomeHandler()
        {
            Player player = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");
            Dude gippal = AI.Get("Ipo");
            Dude bowjoin = AI.Get("Bow-Jooin");

            Script.SetupScene();

            // Places the three characters on the "Balcony" reference points before the screen is
            // revealed, so the moves are not seen.
            player.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Wink1"));
            agridge.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Agridge1"));
            gippal.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Ipo1"));

            // Sets both companions straight to fade value 1.0 instead of fading them in.
            agridge.CutToFadeValue(1.0f);
            gippal.CutToFadeValue(1.0f);

            // Frames the player and Bow-Jooin; Agridge and Ipo are placed on the balcony but are
            // not part of the framing.
            Dialog.FrameScene(new List<Thing> { player, bowjoin }, true);

            // Signals the pending transition to finish and waits for it to end before the first
            // line is spoken.
            Clunky.ScreenTransition.SignalGo();
            while (Clunky.ScreenTransition.IsInTransition)
                yield return 0;

            Dialog.SayAndContinue(bowjoin, "You have earned the trust of the Jade Dragon. I will share with you our secrets.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(bowjoin, "Your King is older than any legend.\nMy ancestors were once his disciples, like you.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            
            Dialog.SayAndContinue(bowjoin, "With his magic he created vast cities for my people. He taught them to be civilized.\nBut when he abandoned them, their cities turned to dust, just as yours will soon.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(player, "Then we must find the King.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(bowjoin, "That is futile. For he is cursed to disappoint those who rely on him.\nBut I will help you nonetheless, if you help me.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(bowjoin, "This Augur Egg is from the days when my people served your King.\nBut the method of using it has been forgotten.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(bowjoin, "You have seen the King's magic firsthand. If you can show me the use of the Augur Egg,\nI will let you use it to find the King.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayByNameAndContinue("Augur Egg", "I can reveal what is hidden, but only to those who already know it.", Color.Green);
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(player, "This egg... talks!?");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(bowjoin, "Indeed, but in riddles. Egg, I know there is a thief among my crew. Tell us who!");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayByNameAndContinue("Augur Egg", "Feed me the thief's true name,\nand I will reveal them.", Color.Green);
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(player, "I... do not know of any thief here.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(bowjoin, "Disappointing.\nSpeak to me when you are ready to solve the egg's riddle.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // The story advances before the closing transition, so the new progress is already
            // stored when the map changes.
            Winkali.AdvanceStory(Winkali.StoryProgress.GotFindTheifQuest);

            // Waits until the screen is fully covered, then cleans up the scene before loading the
            // map so the change happens out of view.
            Clunky.ScreenTransition.DoStandardScriptTransition();
            while (Clunky.ScreenTransition.IsNotFullyObscured)
                yield return 0;

            Script.CleanupScene();
            PlayGameState.Instance.LoadMap("house");
        }
    }
}
