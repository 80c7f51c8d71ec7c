/*
 * Runs Megan's visit as an iterator cutscene. Each action is followed by a loop that yields 0
 * until the matching flag settles, so whatever steps the enumerator moves the scene forward one
 * wait at a time. It opens with a text exchange on Gary's phone, cuts to the basement with Megan
 * seated, and then runs a chain of dialog choices. Each choice resets indexOfSelectedReply to -1
 * and lets a callback write the chosen index. Two local counters gather opinion and support across
 * the branches and are written to Bravelix fields at the end, before the script hands off to
 * DaveDialog.
 */
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame
{
    public static partial class TheHouseLevel
    {
        /// <summary>
        /// Every yielded value is 0 and carries no meaning; only the pauses between yields matter,
        /// since each one marks a point where the scene waits on a flag or timer.
        /// </summary>
        private static IEnumerable<int> MegansVisitScene()
        {
            Clunky.Player guyInScene = Clunky.Player.ThePlayer;
            // Megan is looked up by the name "Megan" once and reused for every line she speaks and
            // for her placement, fade and animation.
            Clunky.Dude girlInScene = Clunky.AI.Get("Megan");

            Clunky.Script.SetupScene();
            // The chair can be null, so both calls to it are guarded; the rest of the scene does
            // not depend on it.
            GarysChair chair = GarysChair.TheChair;
            {
                if (chair != null) chair.SitFaceFront();

                // The player is framed alone for the phone part, and SignalGo releases the
                // transition; the loop holds until it ends so the phone opens on a visible screen.
                Clunky.Script.FrameScene(guyInScene, true);
                Clunky.ScreenTransition.SignalGo();
                while (Clunky.ScreenTransition.IsInTransition) yield return 0;
            }

            // meganOpinion tracks her opinion of the player and is stored as meganOpinionOfBravelix at the
            // end; it starts at 0 and moves one step per graded answer. meganSupport tracks his
            // support for her decision and is stored as supportedMegansChoice.
            int meganOpinion = 0;
            int meganSupport = 0;
            // The thread is cleared and given its screen and texter name before OpenPhone, so the
            // phone opens straight onto Megan's conversation; the loop below waits until the phone
            // state is on the stack before any message is added.
            GarysPhone.ClearMessages();
            GarysPhone.currentScreen = GarysPhone.Screen.TextMessage;
            GarysPhone.texterName = "Megan";
            GarysPhoneState.OpenPhone();
            while (!GarysPhoneState.inst.IsOnStack) yield return 0;
            // Her messages pass false and the player's echoed reply passes true, which is how the
            // calls here tell the two senders apart.
            GarysPhone.AddMessage("Mind if I stop by in a few minutes?", false);
            while (!GarysPhone.IsFinishedOpening) yield return 0;

            // -1 is the "no answer yet" marker, since chosen indices start at 0. It must be reset
            // before every offer, or the wait loop would exit at once with the previous answer.
            int indexOfSelectedReply = -1;
            string[] phoneChoices1 = new string[] { "I'd love to see you!", "No problem", "I guess not" };
            // The unspoken variant is used for texts and actions; unlike OfferChoices, it is not
            // followed by a wait on IsWaitingForContinue.
            Clunky.Dialog.OfferUnspokenChoices(phoneChoices1, (int chosenIndex) =>
                {
                    indexOfSelectedReply = chosenIndex;
                });
            while (indexOfSelectedReply == -1) yield return 0;
            // The chosen index selects the same array that was offered, so the player's text
            // bubble repeats the exact reply picked.
            GarysPhone.AddMessage(phoneChoices1[indexOfSelectedReply], true);
            while (Clunky.Script.Wait(1.5f)) yield return 0;

            // Index 2 is the reluctant reply and costs a point; index 0 earns one, and index 1
            // leaves meganOpinion unchanged.
            if (indexOfSelectedReply == 2)
            {
                --meganOpinion;
                GarysPhone.AddMessage("Don't get too excited.", false);
            }
            else
            {
                if (indexOfSelectedReply == 0) ++meganOpinion;
                GarysPhone.AddMessage("Okay, see you in a bit.", false);
            }
            while (Clunky.Script.Wait(1.5f)) yield return 0;

            // The continue prompt holds the finished exchange on screen until the player
            // acknowledges it, and only then is the phone closed.
            Dialog.ShowContinue();
            while (Dialog.IsWaitingForContinue) yield return 0;

            GarysPhoneState.ClosePhone();
            while (!GarysPhone.IsFinishedClosing) yield return 0;

            // SayAndContinue is always paired with a wait on IsWaitingForContinue. Plain Say is
            // used only where a choice follows at once, so the question stays up while the options
            // are shown.
            Clunky.Dialog.SayAndContinue(guyInScene, "I should get ready...");
            while (Dialog.IsWaitingForContinue) yield return 0;

            // The loop waits until the screen is fully obscured, and only then are the chair,
            // Megan and the player repositioned, so the moves happen out of sight.
            Clunky.ScreenTransition.DoStandardScriptTransition();
            while (Clunky.ScreenTransition.IsNotFullyObscured) yield return 0;

            // The chair is seated again here while the screen is covered, as it was before the
            // phone scene.
            if (chair != null) chair.SitFaceFront();
            girlInScene.TeleportToRefPoint(Clunky.Map.GetRefPoint("Basement", "NeilPoint"));
            girlInScene.PlayAnimation(MeganTemplate.sitF.anim, Clunky.LoopMode.Loop);
            guyInScene.TeleportToRefPoint(Clunky.Map.GetRefPoint("Basement", "JudePoint"));
            // A fade value of 1.0 makes Megan visible; later, 0.0 hides her for the hug and again
            // after the final transition.
            girlInScene.CutToFadeValue(1.0f);
            // Both characters are framed together while still hidden, and the half-second wait
            // comes before SignalGo reveals the basement.
            Script.FrameScene(guyInScene, girlInScene, true);

            while (Clunky.Script.Wait(0.5f)) yield return 0;

            Clunky.ScreenTransition.SignalGo();
            while (Clunky.ScreenTransition.IsInTransition) yield return 0;

            Clunky.Dialog.Say(girlInScene, "Hi. How have you been?");
            indexOfSelectedReply = -1;
            // After any OfferChoices, the code waits first for an index and then for the dialog to
            // stop waiting on continue, before it branches.
            Clunky.Dialog.OfferChoices(new string[] { "Pretty good.", "So so.", "Not so good." }, (int chosenIndex) =>
                {
                    indexOfSelectedReply = chosenIndex;
                });
            while (indexOfSelectedReply == -1) yield return 0;
            while (Dialog.IsWaitingForContinue) yield return 0;

            // "Pretty good." gets a short reply with no score change; the other two answers lead
            // to a follow-up question.
            if (indexOfSelectedReply == 0)
            {
                Clunky.Dialog.SayAndContinue(girlInScene, "That's good to hear.");
                while (Dialog.IsWaitingForContinue) yield return 0;
            }
            else
            {
                Clunky.Dialog.Say(girlInScene, "Why is that?");
                indexOfSelectedReply = -1;
                Clunky.Dialog.OfferChoices(new string[] { "My job sucks.", "Trouble with my mom.",
                                                            "I've been thinking about us.", "A video game is messing with me."}, (int chosenIndex) =>
                    {
                        indexOfSelectedReply = chosenIndex;
                    });
                while (indexOfSelectedReply == -1) yield return 0;
                while (Dialog.IsWaitingForContinue) yield return 0;

                // Only the last two follow-up answers move meganOpinion: "thinking about us" adds
                // 1 and the video game answer subtracts 1. The job and mom answers only change her
                // reply.
                switch (indexOfSelectedReply)
                {
                    case 0:
                        Clunky.Dialog.SayAndContinue(girlInScene, "Oh, it can't be that bad.");
                        break;
                    case 1:
                        Clunky.Dialog.SayAndContinue(girlInScene, "Poor Lily. She needs you, you know.");
                        break;
                    case 2:
                        Clunky.Dialog.SayAndContinue(girlInScene, "Yeah. Me too.");
                        ++meganOpinion;
                        break;
                    case 3:
                        Clunky.Dialog.SayAndContinue(girlInScene, "I can't roll my eyes hard enough.");
                        --meganOpinion;
                        break;
                }
                while (Dialog.IsWaitingForContinue) yield return 0;
            }

            Clunky.Dialog.SayAndContinue(guyInScene, "So... how are you?");
            while (Dialog.IsWaitingForContinue) yield return 0;

            Clunky.Dialog.SayAndContinue(girlInScene, "I'm... not sure. I've been thinking about what I said before.\nAbout joining the Marines and whether we should break up...");
            while (Dialog.IsWaitingForContinue) yield return 0;

            // Push the meganOpinion counter in the desired direction depending on the player's earlier answer...
            switch (Bravelix.meganAnswer1)
            {
                case 0:
                    Clunky.Dialog.Say(girlInScene, "You said, \"I can be better.\" Do you really believe that?");
                    indexOfSelectedReply = -1;
                    Clunky.Dialog.OfferChoices(new string[] { "Yes.", "I'm not sure.", "No." }, (int chosenIndex) =>
                    {
                        indexOfSelectedReply = chosenIndex;
                    });
                    while (indexOfSelectedReply == -1) yield return 0;
                    while (Dialog.IsWaitingForContinue) yield return 0;
                    if (indexOfSelectedReply == 0)
                    {
                        ++meganOpinion;
                    }
                    else if (indexOfSelectedReply == 2)
                    {
                        --meganOpinion;
                    }
                    break;
                case 1:
                    Clunky.Dialog.Say(girlInScene, "You said, \"We are great together.\" Do you really believe that?");
                    indexOfSelectedReply = -1;
                    Clunky.Dialog.OfferChoices(new string[] { "Yes.", "I'm not sure.", "No." }, (int chosenIndex) =>
                    {
                        indexOfSelectedReply = chosenIndex;
                    });
                    while (indexOfSelectedReply == -1) yield return 0;
                    while (Dialog.IsWaitingForContinue) yield return 0;
                    if (indexOfSelectedReply == 0)
                    {
                        ++meganOpinion;
                    }
                    else if (indexOfSelectedReply == 2)
                    {
                        --meganOpinion;
                    }
                    break;
                case 2:
                    // Here the scoring is the reverse of the two cases above, because agreeing
                    // that the danger should stop her counts against him.
                    Clunky.Dialog.Say(girlInScene, "You said, \"The military is dangerous for women.\"\nYou're right, but do you think that should stop me?");
                    indexOfSelectedReply = -1;
                    Clunky.Dialog.OfferChoices(new string[] { "Yes.", "I'm not sure.", "No." }, (int chosenIndex) =>
                    {
                        indexOfSelectedReply = chosenIndex;
                    });
                    while (indexOfSelectedReply == -1) yield return 0;
                    while (Dialog.IsWaitingForContinue) yield return 0;
                    if (indexOfSelectedReply == 0)
                    {
                        --meganOpinion;
                    }
                    else if (indexOfSelectedReply == 2)
                    {
                        ++meganOpinion;
                    }
                    // Only in this branch does meganSupport change before the end of the scene: +1 for
                    // "No", -1 for both other answers, so indecision counts against support.
                    if (indexOfSelectedReply != 2)
                    {
                        --meganSupport;
                    }
                    else
                    {
                        ++meganSupport;
                    }
                    break;
            }

            Clunky.Dialog.SayAndContinue(girlInScene, "I need a partner who supports me.\nBut we don't have faith in one another.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Clunky.Dialog.Say(girlInScene, "I'm sorry I called you selfish,\nbut what have you done for anyone else lately?");
            indexOfSelectedReply = -1;
            // Only the first branch always adds to meganOpinion. The Isaac branch adds 1 only when
            // Bravelix.convincedIsaacNotToHide is true.
            Clunky.Dialog.OfferChoices(new string[] { "I helped my mom...", "I helped Isaac..." }, (int chosenIndex) =>
            {
                indexOfSelectedReply = chosenIndex;
            });
            while (indexOfSelectedReply == -1) yield return 0;
            while (Dialog.IsWaitingForContinue) yield return 0;

            switch (indexOfSelectedReply)
            {
                case 0:
                    Clunky.Dialog.Say(girlInScene, "How? You depend on her for everything!");
                    indexOfSelectedReply = -1;
                    Clunky.Dialog.OfferChoices(new string[] { "I took over her garden.", "I took a job I hate to help pay her bills." }, (int chosenIndex) =>
                    {
                        indexOfSelectedReply = chosenIndex;
                    });
                    while (indexOfSelectedReply == -1) yield return 0;
                    while (Dialog.IsWaitingForContinue) yield return 0;
                    // Both garden and job answers add 1; they differ only in the lines spoken, and
                    // the job answer adds a short exchange.
                    if (indexOfSelectedReply == 0)
                    {
                        Clunky.Dialog.SayAndContinue(girlInScene, "You planted all that? It does look lovely.\nI'm impressed!");
                        while (Dialog.IsWaitingForContinue) yield return 0;
                        ++meganOpinion;
                    }
                    else
                    {
                        Clunky.Dialog.SayAndContinue(girlInScene, "I thought she had plenty of money?");
                        while (Dialog.IsWaitingForContinue) yield return 0;
                        Clunky.Dialog.SayAndContinue(guyInScene, "No, not anymore. It's... a weird story.");
                        while (Dialog.IsWaitingForContinue) yield return 0;
                        Clunky.Dialog.SayAndContinue(girlInScene, "I'm sorry... I was wrong. You're a good son for doing that.");
                        while (Dialog.IsWaitingForContinue) yield return 0;
                        ++meganOpinion;
                    }
                    break;
                case 1:
                    Clunky.Dialog.SayAndContinue(girlInScene, "What? You couldn't even keep an eye on him the other day!\nI saw him off by himself in the street.");
                    while (Dialog.IsWaitingForContinue) yield return 0;
                    // The false path still ends the exchange but leaves both counters unchanged.
                    if (Bravelix.convincedIsaacNotToHide)
                    {
                        Clunky.Dialog.SayAndContinue(guyInScene, "He rode his bike here to hide from his mom...\nWe had a talk and I convinced him to go home.");
                        while (Dialog.IsWaitingForContinue) yield return 0;
                        Clunky.Dialog.SayAndContinue(girlInScene, "Wow, really? I didn't think you were good with kids.\nI guess I underestimated you.");
                        while (Dialog.IsWaitingForContinue) yield return 0;
                        ++meganOpinion;
                    }
                    else
                    {
                        Clunky.Dialog.SayAndContinue(guyInScene, "He rode his bike here to hide from his mom.\nI wouldn't let him, so he left. I called the police and they picked him up.");
                        while (Dialog.IsWaitingForContinue) yield return 0;
                        Clunky.Dialog.SayAndContinue(girlInScene, "Wow... That sounds like it could have gone better.\nBut at least he's safe, I have to give you credit.");
                        while (Dialog.IsWaitingForContinue) yield return 0;
                    }
                    break;
            }
            Clunky.Dialog.SayAndContinue(girlInScene, "Maybe I should have more faith in you.\nBut I still don't know if you have faith in me.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Clunky.Dialog.Say(girlInScene, "How do you see me? What am I to you?");
            indexOfSelectedReply = -1;
            // The first answer raises both opinion and support. The second changes nothing, and
            // the third costs one opinion point.
            Clunky.Dialog.OfferChoices(new string[] { "You shine with hope.", "You and I need each other.", "You're always criticizing me." }, (int chosenIndex) =>
            {
                indexOfSelectedReply = chosenIndex;
            });
            while (indexOfSelectedReply == -1) yield return 0;
            while (Dialog.IsWaitingForContinue) yield return 0;

            if (indexOfSelectedReply == 0)
            {
                Clunky.Dialog.SayAndContinue(girlInScene, "That's... very sweet of you to say.");
                while (Dialog.IsWaitingForContinue) yield return 0;
                ++meganOpinion;
                ++meganSupport;
            }
            else if (indexOfSelectedReply == 2)
            {
                --meganOpinion;
            }

            Clunky.Dialog.Say(girlInScene, "What do you want for us?\nIf I join the Marines and move away, do you want a long distance relationship?");
            indexOfSelectedReply = -1;
            // This answer stays in indexOfSelectedReply and is not read until the switch after the
            // verdict. The lines and checks in between must not offer another choice, or that
            // switch would branch on the wrong answer.
            Clunky.Dialog.OfferChoices(new string[] { "Yes.", "I don't know.", "No. We should break up.", "Please don't join the Marines." }, (int chosenIndex) =>
            {
                indexOfSelectedReply = chosenIndex;
            });
            while (indexOfSelectedReply == -1) yield return 0;
            while (Dialog.IsWaitingForContinue) yield return 0;

            Clunky.Dialog.SayAndContinue(girlInScene, "This is hard for me... We've been together for a while now.");
            while (Dialog.IsWaitingForContinue) yield return 0;

            // The motivation check adds +1 or -1 just before meganOpinion is compared with the
            // thresholds. This means earlier story progress can tip the verdict.
            if (Bravelix.motivation > 10)
            {
                Clunky.Dialog.SayAndContinue(girlInScene, "I can see you've changed lately.\nYou seem more... motivated.");
                while (Dialog.IsWaitingForContinue) yield return 0;
                ++meganOpinion;
            }
            else
            {
                Clunky.Dialog.SayAndContinue(girlInScene, "It's been hard to believe in you.\nYou just don't seem very... motivated.");
                while (Dialog.IsWaitingForContinue) yield return 0;
                --meganOpinion;
            }

            if (meganOpinion <= -2)
            {
                Clunky.Dialog.SayAndContinue(girlInScene, "I have to admit, you seem to be as selfish as ever.");
                while (Dialog.IsWaitingForContinue) yield return 0;
                // The wait after AddMotivation holds the scene on the dialog flag, just as after a
                // spoken line.
                Bravelix.AddMotivation(-1, "from disappointing Megan.");
                while (Dialog.IsWaitingForContinue) yield return 0;
            }
            else if (meganOpinion >= 3)
            {
                Clunky.Dialog.SayAndContinue(girlInScene, "I have to admit, I was wrong to call you selfish.\nYou're a good guy, Bravelix.");
                while (Dialog.IsWaitingForContinue) yield return 0;
                Bravelix.AddMotivation(1, "from earning Megan's respect.");
                while (Dialog.IsWaitingForContinue) yield return 0;
            }
            else
            {
                Clunky.Dialog.SayAndContinue(girlInScene, "Sometimes lately, you have impressed me...\nbut then you disappoint me, too.");
                while (Dialog.IsWaitingForContinue) yield return 0;
            }

            switch (indexOfSelectedReply)
            {
                case 0:
                    Clunky.Dialog.SayAndContinue(girlInScene, "You could be a great partner for someone.\nBut it can't be me.");
                    while (Dialog.IsWaitingForContinue) yield return 0;
                    // Plain Say leaves her last line up while the next choices are offered.
                    Clunky.Dialog.Say(girlInScene, "I'm just not in love with you anymore.\nI'm sorry.");
                    break;
                case 1:
                    Clunky.Dialog.SayAndContinue(girlInScene, "Ugh, I know this is hard... but one of us needs to make a decision!\nWhy did I think it would be you...");
                    while (Dialog.IsWaitingForContinue) yield return 0;
                    Clunky.Dialog.Say(girlInScene, "It's over. I'm sorry, Bravelix. This is how it has to be.");
                    --meganOpinion;
                    break;
                case 2:
                    Clunky.Dialog.Say(girlInScene, "You're right... it's best for both of us if we end it.");
                    break;
                case 3:
                    Clunky.Dialog.SayAndContinue(girlInScene, "I know you care about me, but you don't understand me.\nI have to do this.");
                    while (Dialog.IsWaitingForContinue) yield return 0;
                    Clunky.Dialog.Say(girlInScene, "It's over. I'm sorry, Bravelix. This is how it has to be.");
                    --meganSupport;
                    break;
            }

            indexOfSelectedReply = -1;
            // These reactions move meganOpinion by +1, 0 or -1. They too only affect the stored
            // value, since no further check reads the counter.
            Clunky.Dialog.OfferChoices(new string[] { "Okay. I am still your friend.", "Are you really sure?", "So it's over!? After all that!?" }, (int chosenIndex) =>
            {
                indexOfSelectedReply = chosenIndex;
            });
            while (indexOfSelectedReply == -1) yield return 0;
            while (Dialog.IsWaitingForContinue) yield return 0;

            switch (indexOfSelectedReply)
            {
                case 0:
                    Clunky.Dialog.Say(girlInScene, "Aw, Bravelix. You're making me cry...\nThank you. We'll always be friends.");
                    ++meganOpinion;
                    break;
                case 1:
                    Clunky.Dialog.Say(girlInScene, "Yes... I'm sorry. I tried not to cry.");
                    break;
                case 2:
                    Clunky.Dialog.Say(girlInScene, "I... I'm sorry! This isn't easy!\nYou're going to make me cry!");
                    --meganOpinion;
                    break;
            }

            indexOfSelectedReply = -1;
            // This is an action choice with no spoken reply, so there is no continue wait before
            // branching.
            Clunky.Dialog.OfferUnspokenChoices(new string[] { "Hug Megan.", "Do nothing." }, (int chosenIndex) =>
            {
                indexOfSelectedReply = chosenIndex;
            });
            while (indexOfSelectedReply == -1) yield return 0;

            // Hugging plays the hug on Bravelix alone and hides Megan, because the hug animation
            // apparently depicts both characters. Doing nothing waits longer and costs a point
            // before she says goodbye.
            if (indexOfSelectedReply == 0)
            {
                ++meganOpinion;
                guyInScene.PlayAnimation(BravelixTemplate.hugMeganAnim.anim, Clunky.LoopMode.Loop);
                // Megan is hidden while the player's looping hug animation plays.
                girlInScene.CutToFadeValue(0.0f);
                while (Clunky.Script.Wait(2.0f)) yield return 0;
            }
            else
            {
                while (Clunky.Script.Wait(3.0f)) yield return 0;
                // Not hugging costs a point only after a longer three-second pause, and she then
                // says goodbye.
                --meganOpinion;
                Clunky.Dialog.SayAndContinue(girlInScene, "Goodbye, Bravelix.");
                while (Dialog.IsWaitingForContinue) yield return 0;
            }

            // The final transition covers the screen before Megan is hidden and the player's
            // animation is reset, so neither change is seen.
            Clunky.ScreenTransition.DoStandardScriptTransition();
            while (Clunky.ScreenTransition.IsNotFullyObscured) yield return 0;

            // In the hug path Megan is already hidden, so this matters for the no-hug path, where
            // she is still visible until now.
            girlInScene.CutToFadeValue(0.0f);
            guyInScene.StopContextualAnimation();
            // The -10 applies whatever the verdict or score, separate from the ±1 given earlier
            // for her opinion.
            Bravelix.AddMotivation(-10, "from Megan leaving you.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            
            // The counters are written only here, after every adjustment, including the ones made
            // after the verdict, has been applied.
            Bravelix.meganOpinionOfBravelix = meganOpinion;
            Bravelix.supportedMegansChoice = meganSupport;
            // The story is advanced after both values are stored, so they are already set when
            // DumpedByMegan takes effect.
            Bravelix.AdvanceStory(Bravelix.StoryProgress.DumpedByMegan);

            // The player is framed alone again because Megan is now hidden, and the reveal must
            // finish before cleanup.
            Clunky.Script.FrameScene(guyInScene, true);
            Clunky.ScreenTransition.SignalGo();
            while (Clunky.ScreenTransition.IsInTransition) yield return 0;

            // The scene is cleaned up before DaveDialog is started, so the next script begins from
            // a torn-down scene, and starting it is this script's last step.
            Clunky.Script.CleanupScene();
            Clunky.Script.StartScript(DaveDialog());
        }
    }
}
