/*
 * Plays a night cutscene as a coroutine: a visitor appears at the basement window, talks with the
 * player through three choice points, and then leaves on one of two outcomes. Each `yield return
 * 0` hands control back to whatever enumerates the method. Every wait is a loop that polls a flag
 * (dialog, fade, transition or timer) once per resumption. The outcome reached after the third
 * choice sets `Bravelix.convincedIsaacNotToHide` and adds or removes 3 motivation. Both outcomes
 * then advance the story, tick the day and restart the level.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Clunky;

namespace TheGame
{
    public static partial class TheHouseLevel
    {
        /// <summary>
        /// Nothing here runs until the caller starts enumerating, and each step runs only as far as
        /// the next yield. The yielded values carry no information, since every yield in this
        /// method returns 0.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> IsaacWaitScript()
        {
            // Both actors are looked up once and reused for the whole scene; the second one is
            // found by the name "Isaac".
            var player = Player.ThePlayer;
            var Isaac = AI.Get("Isaac");

            // OPENING
            {
                // Scene setup is paired with the cleanup call just before the final level restart.
                Clunky.Script.SetupScene();

                // The five-second music fade is started and not waited on, so staging continues
                // while it runs.
                Sound.FadeOutAndStopMusic(5f);

                // Both actors are placed and the sleep animation is started before the transition
                // is signalled, so the scene is already staged when the transition begins.
                player.TeleportToRefPoint(Map.GetRefPoint("Basement", "InBedPoint"));
                Isaac.TeleportToRefPoint(Map.GetRefPoint("Basement", "OutsideWindowPoint"));
                player.PlayAnimation(BravelixTemplate.sleepAnim.anim, LoopMode.NoLoop);
                // The opening framing uses the player alone; the frame is reset to include both
                // actors once Isaac has moved inside.
                Clunky.Script.FrameScene(player, true);

                // The transition is started here and then polled below until it reports it is no
                // longer in progress.
                ScreenTransition.SignalGo();

                while (ScreenTransition.IsInTransition)
                {
                    yield return 0;
                }

                // pause
                while (Clunky.Script.Wait(1))
                {
                    // The loop keeps yielding for as long as `Wait` reports true, which gives the
                    // one-second pause requested by its argument.
                    yield return 0;
                }

                {
                    // `SayAndContinue` is always followed by a loop on `IsWaitingForContinue`, so
                    // the line stays up until the player moves past it; plain `Say` is used only
                    // just before a choice is offered.
                    Dialog.SayAndContinue(Isaac, "Psst, Uncle Bravelix.");

                    while (Dialog.IsWaitingForContinue)
                    {
                        yield return 0;
                    }

                    // fade Isaac in
                    Isaac.FadeIn(.5f);
                    // `FadeIn` only starts the fade; this loop is what holds the script until
                    // Isaac is fully visible outside the window.
                    while (!Isaac.IsFadingComplete)
                    {
                        yield return 0;
                    }

                    // pause
                    while (Clunky.Script.Wait(1))
                    {
                        yield return 0;
                    }

                    // Bravelix startle
                    player.FadeOut(.1f);

                    // wait for fade
                    while (!player.IsFadingComplete)
                    {
                        // Once this 0.1-second fade-out completes, the player is hidden, so
                        // stopping the sleep animation, moving to SitOnBed1 and fading back in
                        // reads as a quick jolt upright.
                        yield return 0;
                    }

                    // teleport to bed sitting
                    { player.StopContextualAnimation(); player.TeleportToRefPoint(Map.GetRefPoint("Basement", "SitOnBed1")); player.FadeIn(.1f); }

                    // pause
                    while (Clunky.Script.Wait(.5f))
                    {
                        yield return 0;
                    }

                    // Bravelix asks how Isaac got here
                    Dialog.SayAndContinue(player, "Isaac? How did you get here?");

                    // wait for text to read
                    while (Dialog.IsWaitingForContinue)
                    {
                        yield return 0;
                    }

                    // fade Isaac out
                    Isaac.FadeOut(.5f);
                    // Isaac is faded out before the teleport so the move from the window to beside
                    // the bed is not seen; the landing sound covers the jump.
                    while (!Isaac.IsFadingComplete)
                    {
                        yield return 0;
                    }

                    // put Isaac next to bed
                    Sound.Play(IsaacTemplate.landingSound);
                    Isaac.TeleportToRefPoint(Map.GetRefPoint("Basement", "NearBedPoint1"));

                    // close frame
                    Clunky.Script.FrameScene(player, Isaac, false);

                    // fade Isaac in
                    Isaac.FadeIn(.5f);
                    // Isaac reappears beside the bed, and the conversation starts only after this
                    // fade-in completes.
                    while (!Isaac.IsFadingComplete)
                    {
                        yield return 0;
                    }
                }

                // Isaac begins
                Dialog.Say(Isaac, "I rode my bike. I need to stay here for the night.\nIs that cool?");

                string[] responses;

                // The same `responses` array variable is refilled with three new lines for each of
                // the three choice points.
                responses = new string[3];
                responses[0] = "Sure, but I better call your mom.";
                responses[1] = "Why? What's wrong at home?";
                responses[2] = "Definitely not. I'm calling your mom.";

                // -1 marks "nothing chosen yet", so the loop below ends only once the callback
                // passed to `OfferChoices` stores a different index.
                int chosenIndex = -1;
                Dialog.OfferChoices(responses, delegate(int i) { chosenIndex = i; });
                while (chosenIndex == -1)
                {
                    yield return 0;
                }

                // After a choice is made, any continue prompt still pending is waited out before
                // branching on `chosenIndex`.
                while (Dialog.IsWaitingForContinue)
                {
                    yield return 0;
                }

                ///////////////////////////////////////////////// *ANSWER* GO HOME or REASONS?

                // go home
                if (chosenIndex == 0)
                {
                    // Index 0 and index 2 each get their own reply from Isaac, and both end with
                    // the player asking the same follow-up question. Index 1 has no branch,
                    // because that choice already asks what is wrong and goes straight to Isaac's
                    // explanation.
                    Dialog.SayAndContinue(Isaac, "You can't! She'll make me go back.\nPlease just be cool.");

                    while (Dialog.IsWaitingForContinue)
                    {
                        yield return 0;
                    }

                    Dialog.SayAndContinue(player, "What's wrong? Why can't you go back?");

                    while (Dialog.IsWaitingForContinue)
                    {
                        yield return 0;
                    }
                }
                // give reasons
                else if(chosenIndex == 2)
                {
                    Dialog.SayAndContinue(Isaac, "Man! Of course you would snitch me out.\nPlease, I'm begging you. I can't go back.");

                    while (Dialog.IsWaitingForContinue)
                    {
                        yield return 0;
                    }

                    Dialog.SayAndContinue(player, "What's wrong? Why can't you go back?");

                    while (Dialog.IsWaitingForContinue)
                    {
                        yield return 0;
                    }
                }

                //////////////////////////////////////////////////////////////////// *EXPLAIN* EMOTIONAL REASONS

                {
                    // Second choice point. As in the first, only indices 0 and 2 add a reply from
                    // Isaac before the shared lines.
                    Dialog.Say(Isaac, "My dad is visiting tomorrow, and I hate his guts.");

                    responses = new string[3];
                    responses[0] = "So you're hiding? Your mom will panic!";
                    responses[1] = "What's so bad about him?";
                    responses[2] = "You can't hide here. Your mom will kill me.";

                    // The sentinel is reset because `chosenIndex` still holds the earlier answer;
                    // without the reset the wait loop below would end at once.
                    chosenIndex = -1;
                    Dialog.OfferChoices(responses, delegate(int i) { chosenIndex = i; });
                    while (chosenIndex == -1)
                    {
                        yield return 0;
                    }

                    while (Dialog.IsWaitingForContinue)
                    {
                        yield return 0;
                    }

                    //////////////////////////////////////////////////////////////////// *ANSWER* WHY HIDE? or CAN'T HIDE HERE
                    // case: hide
                    if (chosenIndex == 0)
                    {
                        // acknowledged hide
                        Dialog.SayAndContinue(Isaac, "I know but... I have no other choice.\nIt's her fault for letting him visit!");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }
                    }

                    // case: can't hide here
                    else if(chosenIndex == 2)
                    {
                        Dialog.SayAndContinue(Isaac, "You're just like him! All you care about is yourself!");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }
                    }

                    ///////////////////////////////////////////////////////////////////// DISLIKE REASON
                    Dialog.SayAndContinue(player, "Did he hurt you or your mom? Is he dangerous?");

                    // This exchange and Isaac's next two lines play for every answer to the second
                    // choice.
                    while (Dialog.IsWaitingForContinue)
                    {
                        yield return 0;
                    }

                    Dialog.SayAndContinue(Isaac, "No, man. That's not it...\nI haven't seen him since I was in diapers.");

                    while (Dialog.IsWaitingForContinue)
                    {
                        yield return 0;
                    }

                    Dialog.SayAndContinue(Isaac, "He hasn't even bothered with a damn birthday card my whole life.\nNow we're supposed to bond because he decided he's ready? No way.");

                    while (Dialog.IsWaitingForContinue)
                    {
                        yield return 0;
                    }

                    ///////////////////////////////////////////////// MORE DISLIKE REASON
                    Dialog.Say(Isaac, "A guy like that doesn't care about anyone but himself.\nHe isn't cut out to be a dad.");

                    // Third choice point, and the only one that decides the outcome. Indices 0 and
                    // 1 each play their own exchange and then join the counselling path. Index 2
                    // only sets `plead`, which sends the script to the storm-off path.
                    responses = new string[3];
                    responses[0] = "I'll convince your mom to let you stay here.";
                    responses[1] = "You can hate your dad, but don't hide from him.";
                    responses[2] = "You're going back. I'm calling your mom.";

                    // The sentinel is reset again for the same reason as before.
                    chosenIndex = -1;
                    Dialog.OfferChoices(responses, delegate(int i) { chosenIndex = i; });
                    while (chosenIndex == -1)
                    {
                        yield return 0;
                    }

                    while (Dialog.IsWaitingForContinue)
                    {
                        yield return 0;
                    }

                    /////////////////////////////////////////////////////////////////// FINAL STATEMENTS

                    bool plead = false;

                    // case: first choice; offer to convince mom
                    if (chosenIndex == 0)
                    {
                        // acknowledge cannot convince
                        Dialog.SayAndContinue(Isaac, "She won't listen to you.\nShe says you're a deadbeat no better than my pop.");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }

                        Dialog.SayAndContinue(player, "...I guess she's right.");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }
                    }
                    // case: second choice; appeal to emotion
                    else if(chosenIndex == 1)
                    {
                        // This reply plays for index 1. After the player's answer, the script
                        // falls through to the shared counselling lines because `plead` is still
                        // false.
                        Dialog.SayAndContinue(Isaac, "...What do I say to him?\nJust thinking about his ugly face makes me sick.");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }

                        Dialog.SayAndContinue(player, "I... don't know. Maybe there's nothing to say to him.\nPeople have tried to tell me when I let them down, but I didn't listen.");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }

                    }
                    // case: third choice; send him back
                    else if (chosenIndex == 2)
                    {
                        // Index 2 skips any extra exchange; setting the flag alone routes to the
                        // `else` branch below. For example, picking "You're going back" leads to
                        // Isaac storming off, −3 motivation and the flag set to false.
                        plead = true;
                    }

                    ///////////////////////////////////////////////////////////////////// WHAT I MEAN ABOUT DAD

                    // what Bravelix means about what he means
                    if (!plead)
                    {
                        // This counselling path is reached from index 0 or index 1 of the third
                        // choice. It plays five player lines in a fixed order and ends with Isaac
                        // agreeing to go home.
                        Dialog.SayAndContinue(player, "Like your dad, I haven't always been there for the people I care about,\neven when they needed me most.");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }

                        Dialog.SayAndContinue(player, "It's not because I don't love them.");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }

                        // why did Bravelix act poorly
                        Dialog.SayAndContinue(player, "It's just so hard to find the motivation.\nI figured, why not just have fun?");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }

                        // return to relevant point
                        Dialog.SayAndContinue(player, "But people need you, and you need them.\nYou need to go home.");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }

                        Dialog.SayAndContinue(player, "If you hide and make your parents worry,\nyou're just like me, hiding in my room.");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }

                        // case: isaac returns home
                        {
                            // Isaac agrees and reaffirms he will go home
                            Dialog.SayAndContinue(Isaac, "...You got a point. I don't want to be as lame as you.\nAlright, I'll go home.");

                            while (Dialog.IsWaitingForContinue)
                            {
                                yield return 0;
                            }

                            Isaac.FadeOut(.5f);
                            // The exit footsteps play while Isaac fades out, and the script waits
                            // on the fade only, not on the sound sequence.
                            Sound.PlaySequence(TheGaryverse.exitStepsSequence);

                            while (!Isaac.IsFadingComplete)
                            {
                                yield return 0;
                            }

                            // concluding positive motivation
                            Bravelix.AddMotivation(3, "from counseling Isaac.");

                            // Any continue prompt still pending at this point is waited out before
                            // the closing fade starts.
                            while (Dialog.IsWaitingForContinue)
                            {
                                yield return 0;
                            }

                            // fade out
                            ScreenTransition.DoStandardScriptTransition();

                            // wait for fade
                            while (ScreenTransition.IsNotFullyObscured)
                            {
                                // The script holds until the screen is fully covered, so later
                                // changes happen out of sight.
                                yield return 0;
                            }

                            while(Clunky.Script.Wait(.5f))
                            {
                                yield return 0;
                            }

                            // The flag is set only after the screen is obscured and the
                            // half-second pause has passed.
                            Bravelix.convincedIsaacNotToHide = true;
                        }
                    }
                    // Isaac storms off
                    else
                    {
                        // Storm-off path for index 2 of the third choice. Unlike the counselling
                        // path, it fades out, fades back in and shows follow-up texts before
                        // joining the shared ending.
                        Dialog.SayAndContinue(Isaac, "Screw this! People like you oughta be dead.");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }

                        Isaac.FadeOut(.5f);
                        Sound.PlaySequence(TheGaryverse.exitStepsSequence);
                        while (!Isaac.IsFadingComplete)
                        {
                            yield return 0;
                        }

                        // This path removes the same amount of motivation (3) that the counselling
                        // path adds.
                        Bravelix.AddMotivation(-3, "from upsetting Isaac.");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }

                        Dialog.SayAndContinue(player, "I'll call Gabby. And the police.");

                        while (Dialog.IsWaitingForContinue)
                        {
                            yield return 0;
                        }

                        // fade out
                        ScreenTransition.DoStandardScriptTransition();

                        // wait for fade
                        while (ScreenTransition.IsNotFullyObscured)
                        {
                            yield return 0;
                        }

                        // pause
                        while (Clunky.Script.Wait(1))
                        {
                            yield return 0;
                        }

                        // The screen is revealed again after the one-second pause, so the
                        // follow-up texts appear on a visible scene.
                        ScreenTransition.SignalGo();

                        while (ScreenTransition.IsInTransition)
                        {
                            yield return 0;
                        }

                        // The nested text script is driven to completion by yielding once for each
                        // of its steps, so this script resumes only after both texts have been
                        // shown.
                        foreach (var line in ShowTextsScript("Gabby", new string[] { "The police found Isaac and\nbrought him home.", "Sorry. Thanks." }))
                        {
                            yield return 0;
                        }

                        // The flag is set to false explicitly, so it reflects this outcome
                        // whatever its earlier value was.
                        Bravelix.convincedIsaacNotToHide = false;
                    }
                }

                // end
                Bravelix.AdvanceStory(Bravelix.StoryProgress.SeventhNightOver);

                // fade out
                ScreenTransition.DoStandardScriptTransition();

                // wait for fade
                while (ScreenTransition.IsNotFullyObscured)
                {
                    // Both outcomes reach this point after the story has been advanced to
                    // `SeventhNightOver`, and the screen is covered once more before the day
                    // changes.
                    yield return 0;
                }

                // advance day
                foreach (var line in TheHouseLevel.TickDaySubScript())
                {
                    // The day tick is a sub-script driven to completion in the same way as the
                    // text script, one yield per step.
                    yield return 0;
                }

                // return
                Clunky.Script.CleanupScene();
                // Cleanup runs first, then the transition is signalled, and then `RestartLevel` is
                // the last call, after which the enumeration ends.
                ScreenTransition.SignalGo();
                Map.RestartLevel();
            }
        }
    }
}
