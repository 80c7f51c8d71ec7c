/*
 * Two coroutine scene scripts for the house level. The first plays the garden conversation, hands
 * off to the garden minigame, shows a follow-up scene and then reloads the house map. The second
 * plays a phone text exchange. Each waiting step loops on yield return 0 until a dialog, a
 * transition, a game state or a choice callback reports it is done, so whatever drives the
 * enumerator must keep advancing it. Both scripts sit between Script.SetupScene and
 * Script.CleanupScene, and each advances Bravelix.AdvanceStory to a different progress value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

using Clunky;

namespace TheGame
{
    public static partial class TheHouseLevel
    {
        /// <summary>
        /// The scene before gardening.
        /// </summary>
        private static IEnumerable<int> GardenScript()
        {
            Player player = Player.ThePlayer;
            Dude isaac = AI.Get("Isaac");
            Dude megan = AI.Get("Megan");

            Script.SetupScene();
            player.TeleportToRefPoint(Map.GetRefPoint(null, "GardenPoint1"));
            isaac.CutToFadeValue(1);
            Script.FrameScene(player, isaac, true);
            // SignalGo starts the reveal, and the loop after it holds the dialog back until the
            // transition has finished.
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) yield return 0;

            Dialog.SayAndContinue(isaac,
                "You know what flowers attract? Bees. Bees are my favorite animal.\n" +
                "You know why? They sting fools.", null);
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.Say(isaac, "Dude, gimme the shovel. You suck at this.", null);

            // -1 marks that no choice has been made yet, and the callback overwrites it with 0 or
            // 1. Both answers lead to the same next line, so the index is only used to end the
            // wait.
            int chosenIndex = -1;
            Dialog.OfferChoices(new string[]
                {
                    "I gotta do this. Sorry, buddy.",
                    "You're gonna do better? You're just a kid."
                },
                delegate (int i) { chosenIndex = i; });
            while (chosenIndex == -1) yield return 0;
            while (Dialog.IsWaitingForContinue) yield return 0;

            Dialog.SayAndContinue(isaac,
                "Man, this sucks. Gardening sucks. You suck.\n" +
                "Everything sucks.", null);
            while (Dialog.IsWaitingForContinue) yield return 0;

            // The garden state starts only once the screen is fully covered, so the switch into
            // the minigame happens out of sight.
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) yield return 0;
            // The flag is set before GardenGameState.Start, so it is already in place when the
            // state begins.
            TheGarden.mustPlantBeforeExiting = true;
            GardenGameState.Start();
            // One step passes before IsOnStack is polled, so the check runs after Start has had a
            // step to take effect.
            yield return 0;
            while (GardenGameState.Instance.IsOnStack) yield return 0;

            // Isaac is moved while the screen is still covered, so he is already gone when the
            // view returns for the player's line.
            isaac.TeleportToRefPoint(Map.GetRefPoint(null, "NearRoadPoint"));
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) yield return 0;

            // The loop after this call waits on Dialog.IsWaitingForContinue, so the scene pauses
            // until any prompt it raised is dismissed.
            Bravelix.AddMotivation(1, "from successful gardening.");
            while (Dialog.IsWaitingForContinue) yield return 0;

            Dialog.SayAndContinue(player, "Where'd he go?", null);
            while (Dialog.IsWaitingForContinue) yield return 0;
            
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) yield return 0;

            megan.CutToFadeValue(1);
            Script.FrameScene(megan, isaac, true);
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) yield return 0;

            Dialog.SayAndContinue(megan, "I was too hard on Bravelix yesterday.", null);
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(isaac, "Yo, girl.", null);
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(megan, "Isaac? Aren't you supposed to be with Uncle Bravelix today?", null);
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(isaac,
                "Yeah. But he disappeared.\n" +
                "I guess he abandoned me. Just like my dad.", null);
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(megan, "Damnit, Bravelix.", null);
            while (Dialog.IsWaitingForContinue) yield return 0;

            // The story is advanced before the closing transition, ahead of the cleanup and the
            // map reload.
            Bravelix.AdvanceStory(Bravelix.StoryProgress.FinishedGardening1);
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) yield return 0;
            Script.CleanupScene();
            PlayGameState.Instance.LoadMap("house");
        }

        /// <summary>
        /// The scene with the date plus texting.
        /// </summary>
        private static IEnumerable<int> DateScript()
        {
            Player player = Player.ThePlayer;
            Script.SetupScene();
            Script.FrameScene(player, true);
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) yield return 0;

            Dialog.SayAndContinue(player,
                "Isaac went home.\n" +
                "At least now I can get back to my game.", null);
            while (Dialog.IsWaitingForContinue) yield return 0;
            // A null speaker with the buzz sound plays the line as narration rather than as a
            // character talking.
            Dialog.SayAndContinue(null, "(Phone buzzing)", GarysPhone.buzzSound);
            while (Dialog.IsWaitingForContinue) yield return 0;

            // The phone is cleared and set to Megan's text thread before it opens, so the opened
            // screen shows only this conversation.
            GarysPhone.ClearMessages();
            GarysPhone.currentScreen = GarysPhone.Screen.TextMessage;
            GarysPhone.texterName = "Megan";
            GarysPhoneState.OpenPhone();
            while (!GarysPhoneState.inst.IsOnStack) yield return 0;

            // The first message is added once the phone state is on the stack, and the next loop
            // then waits for the opening animation to finish.
            GarysPhone.AddMessage("Can I come over tomorrow?\nWe need to talk.", false);
            while (!GarysPhone.IsFinishedOpening) yield return 0;

            int chosenIndex = -1;
            string[] choices = new string[]
                {
                    "Of course :)",
                    "Sorry, I've got plans tomorrow :("
                };
            Dialog.OfferUnspokenChoices(
                choices,
                delegate(int i) { chosenIndex = i; });
            while (chosenIndex == -1) yield return 0;
            // Choices double as the sent text, so the chosen string is posted as Bravelix's outgoing
            // message.
            GarysPhone.AddMessage(choices[chosenIndex], true);
            // Index 1 is the "plans" reply and leads into Megan's pushback. Index 0 skips straight
            // to her closing messages.
            if (chosenIndex == 1)
            {
                while (Script.Wait(1.5f)) yield return 0;
                GarysPhone.AddMessage("Since when do YOU ever\nhave plans?", false);
                while (Script.Wait(1.5f)) yield return 0;
                GarysPhone.AddMessage(
                    "And don't tell me it's video games.", false);

                choices = new string[]
                    {
                        "Nevermind. Plans cancelled.",
                        "Actually, I do want to play\n" +
                            "this new game all day tomorrow."
                    };
                // The sentinel must be reset here, or the value 1 from the first choice would end
                // the next wait loop at once.
                chosenIndex = -1;
                Dialog.OfferChoices(choices, delegate(int i) { chosenIndex = i; });
                // Motivation is at least 10 and always one more than the current value, so Bravelix
                // can never pick staying home with the motivation he has now.
                Bravelix.SetChoiceMotivationRequirement(1, Math.Max(10, Bravelix.motivation+1));
                while (chosenIndex == -1) yield return 0;
                // Whichever reply is chosen, control falls through to Megan's "after work"
                // message.
                GarysPhone.AddMessage(choices[chosenIndex], true);
            }

            while (Script.Wait(1.5f)) yield return 0;
            GarysPhone.AddMessage("I'll be there after work.", false);
            while (Script.Wait(1.5f)) yield return 0;
            // A continue prompt with no text keeps the phone open until the player dismisses it.
            Dialog.ShowContinue(null);
            while (Dialog.IsWaitingForContinue) yield return 0;

            // The story advances only after the phone has finished closing. Unlike the garden
            // script, this script loads no map.
            GarysPhoneState.ClosePhone();
            while (!GarysPhone.IsFinishedClosing) yield return 0;
            Bravelix.AdvanceStory(Bravelix.StoryProgress.FinishedDateText);
            Script.CleanupScene();
        }
    }
}
