/*
 * Three waterfall scenes for the palace level, each written as a coroutine that yields 0 once per
 * frame while it waits on dialog, screen transitions, fades or timers. Each scene calls
 * Script.SetupScene first and Script.CleanupScene before it ends. StepIntoWaterfall ends by
 * starting a fight. StepIntoWaterfallWithElixir advances the story to GotElixir, enables the
 * WaterfallEntry event and reloads the house map. StepIntoWaterfallEvent, run from the trigger,
 * reads that same story progress to decide whether to offer the dive into netherwater, so it
 * depends on the elixir scene having run first.
 */
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame
{
    public static partial class ThePalaceLevel
    {
        /// <summary>
        /// The caller must keep iterating this enumerator, typically once per frame, because every
        /// wait below is a loop that yields until its condition clears, and the fight starts only
        /// after the last step.
        /// </summary>
        public static IEnumerable<int> StepIntoWaterfall()
        {
            var player = Player.ThePlayer;
            var agridge = AI.Get("Agridge");
            var ipo = AI.Get("Ipo");
            var glug1 = AI.Get("Glug 1");
            var glug2 = AI.Get("Glug 2");
            Script.SetupScene();
            // Agridge is cut to invisible before being moved, so the teleport is never seen, and
            // then fades in over half a second; Ipo is teleported but her fade is left as it was.
            agridge.CutToFadeValue(0);
            ipo.TeleportToRefPoint(Map.GetRefPoint(null, "WaterfallPoint1"));
            agridge.TeleportToRefPoint(Map.GetRefPoint(null, "WaterfallPoint2"));
            agridge.FadeIn(0.5f);
            var things = new List<Thing>();
            things.Add(player);
            things.Add(glug1);
            things.Add(glug2);
            // Only the player and the two Glugs are framed here, because they are the only
            // speakers in this scene.
            Dialog.FrameScene(things, false);
            // Each SayAndContinue is followed by a loop that waits for the player to continue, so
            // the lines appear one at a time in order.
            Dialog.SayAndContinue(glug1, "That melody! I do not hate it.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(glug2, "It is so rare to not hate something.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(glug1, "I shall steal it and claim it as my own intellectual property.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(glug2, "Splendid! But won't these oafs dispute your claim?");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(glug1, "Right. Let's kill them.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            // A null speaker gives an unattributed line, and the sound sequence is started before
            // the wait so it plays while this line is on screen.
            Dialog.SayAndContinue(null, "Ipo joined your party!");
            Sound.PlaySequence(TheGaryverse.gainedSomethingSequence);
            while (Dialog.IsWaitingForContinue) yield return 0;
            // Music, cleanup and the fight start wait until the battle transition fully covers the
            // screen, so the switch is hidden; the fight uses glugFight1 with the
            // winkAgridgeIpoPreGrabParty party.
            ScreenTransition.DoBattleTransition();
            while (ScreenTransition.IsNotFullyObscured) yield return 0;
            Sound.PlayNextMusic(true);
            Script.CleanupScene();
            FightGameState.StartFight(FightGameState.glugFight1, FightGameState.winkAgridgeIpoPreGrabParty);
        }

        /// <summary>
        /// Every participant is placed at once, and Agridge and Ipo are cut straight to full
        /// visibility, so the scene opens already staged; the Glugs face (1,1) and (-1,1), which
        /// point opposite ways on the x axis.
        /// </summary>
        public static IEnumerable<int> StepIntoWaterfallWithElixir()
        {
            var player = Player.ThePlayer;
            var agridge = AI.Get("Agridge");
            var ipo = AI.Get("Ipo");
            var glug1 = AI.Get("Glug 1");
            var glug2 = AI.Get("Glug 2");
            Script.SetupScene();
            ipo.TeleportToRefPoint(Map.GetRefPoint(null, "WaterfallPoint1"));
            agridge.TeleportToRefPoint(Map.GetRefPoint(null, "WaterfallPoint2"));
            player.TeleportToRefPoint(Map.GetRefPoint(null, "WaterfallPoint3"));
            agridge.CutToFadeValue(1);
            ipo.CutToFadeValue(1);
            glug1.FaceDirection = new Vector2(1, 1);
            glug2.FaceDirection = new Vector2(-1, 1);
            var things = new List<Thing>();
            things.Add(player);
            things.Add(ipo);
            things.Add(agridge);
            things.Add(glug1);
            things.Add(glug2);
            // The first line waits until the transition started around this framing has finished.
            Dialog.FrameScene(things, true);
            while (ScreenTransition.IsInTransition) yield return 0;
            Dialog.SayAndContinue(null, "A spirit of the Sacred Garden is impressed by your performance.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            // One frame always passes before IsOnStack is polled, so the flag is never checked on
            // the same frame the sprout display is started; the scene then waits until that state
            // leaves the stack.
            ShowFlowerState.MagicSprout(GardenFlower.Species.Daisy);
            yield return 0;
            while (ShowFlowerState.inst.IsOnStack) yield return 0;
            Dialog.SayAndContinue(glug1, "I am thoroughly splashed, mate.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(glug2, "And I.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(ipo, "Now tell us from where the invaders came.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(glug2, "We watched them march through Netherwater,\nchanting and beating their chests. Such angry, silly men.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(glug1, "They struck a deal of safe passage with Sintravos.\nBut we do not know from where they entered.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(player, "This Sintravos will know more. If we enter Netherwater, will we find him?");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(glug2, "Ho ho ho, enter Netherwater? Meet Sintravos?\nYou're even sillier than those brutes.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(agridge, "Sintravos is a derranged ghoul who has stalked Netherwater for ages.\nHe would delight in torturing us.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(ipo, "We must gain entrance to Netherwater and learn the origin of the invaders.\nOnly then will we understand why the King has disappeared.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(glug1, "Ha! Why not? I've had my last drink. Take it.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(agridge, "That elixir will allow us to enter Netherwater through any liquid surface.\nSuch as this waterfall.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(agridge, "But take heed, it is a plane of existence between life and death.\nFull of nightmarish, shifting illusions and treacherous creatures.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(null, "You may now enter Netherwater through the waterfall.");
            Sound.PlaySequence(TheGaryverse.gainedSomethingSequence);
            while (Dialog.IsWaitingForContinue) yield return 0;
            // Setting progress to GotElixir is what later lets StepIntoWaterfallEvent get past its
            // GotElixir check, and WaterfallEntry is enabled alongside it.
            Winkali.AdvanceStory(Winkali.StoryProgress.GotElixir);
            Map.SetEnableEvent("WaterfallEntry", true);
            // The Glugs are faded out and the player is turned to face (0,1) only once the screen
            // is fully obscured, so the change is hidden; after a half-second wait, SignalGo
            // reveals the new layout.
            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured) yield return 0;
            glug1.CutToFadeValue(0);
            glug2.CutToFadeValue(0);
            player.FaceDirection = new Vector2(0, 1);
            while (Script.Wait(0.5f)) yield return 0;
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) yield return 0;
            Dialog.SayAndContinue(ipo, "Winkali, Agridge, thank you. As the Princess's bodyguard, I am sworn to protect her.\nI must free her from these men. But we cannot defeat them.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(agridge, "So you seek answers. Ah, yes.\nI sense we must uncover who is this Onija before we can take him on.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(player, "Ipo... I have never seen you without your mask.\nWhy do you look so much like the Princess? Are you twins?");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(ipo, "It is a secret... I am the King's creation. He made me in the image of the Princess, to guard her.\nBut we are not the same. She is perfect, and I am not.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            Dialog.SayAndContinue(player, "I, too, must do what I can to save the Princess.\n...I love her. We... hoped to be married soon.");
            while (Dialog.IsWaitingForContinue) yield return 0;
            while (Script.Wait(0.5f)) yield return 0;

            // Cleanup runs before the house map loads, which balances the SetupScene call at the
            // start of this scene.
            Script.CleanupScene();
            PlayGameState.Instance.LoadMap("house");
        }

        /// <summary>
        /// Runs when the player touches the waterfall trigger. Order of gates: past FinishedPostDefeatSintravosScene
        /// only a line is spoken, below GotElixir nothing happens, otherwise Agridge and Ipo appear
        /// and offer the dive.
        /// </summary>
        public static IEnumerable<int> StepIntoWaterfallEvent(TriggerRegion trigger)
        {
            // -1 means no choice yet; the OfferChoices callback overwrites it with the index that
            // was picked.
            int choiceIndex = -1;
            var player = Player.ThePlayer;
            trigger.triggerEvent.isEnabled = true;
            player.EndInteract();
            Script.SetupScene();
            
            if (Winkali.progress >= Winkali.StoryProgress.FinishedPostDefeatSintravosScene)
            {
                // This branch still calls CleanupScene before yield break, which balances the
                // SetupScene above.
                Dialog.SayAndContinue(player, "It seems the Glugs' elixir has worn off.\nWith the Spear's power I should return to the Palace and face Onija.");
                while (Dialog.IsWaitingForContinue) yield return 0;
                Script.CleanupScene();
                yield break;
            }

            var agridge = AI.Get("Agridge");
            var ipo = AI.Get("Ipo");
            trigger.triggerEvent.isEnabled = true;
            // Progress below GotElixir exits silently, but CleanupScene must still run to undo
            // SetupScene.
            if (Winkali.progress < Winkali.StoryProgress.GotElixir)
            {
                Script.CleanupScene();
                yield break;
            }
            agridge.TeleportToRefPoint(Map.GetRefPoint(null, "WaterfallPoint1"));
            ipo.TeleportToRefPoint(Map.GetRefPoint(null, "WaterfallPoint2"));
            agridge.FadeIn(0.5f);
            ipo.FadeIn(0.5f);
            var things = new List<Thing>();
            things.Add(player);
            things.Add(agridge);
            things.Add(ipo);
            Dialog.FrameScene(things, false);
            while (!agridge.IsFadingComplete) yield return 0;
            
            Dialog.Say(agridge, "The Glugs' elixir has granted us the power to pass into Netherwater.");
            choiceIndex = -1;
            // Index 0 is "Let us begin." and index 1 is "Let us wait a moment."; the first loop
            // waits for a pick, and the second waits for the dialog to be dismissed.
            Dialog.OfferChoices(
                new[] { "Let us begin.",
                        "Let us wait a moment." },
                    i => choiceIndex = i);
            while (choiceIndex == -1) yield return 0;
            while (Dialog.IsWaitingForContinue) yield return 0;

            // Choosing to begin hides the scene behind a transition, cleans up, ends the
            // interaction again, and sets the dive comic panel before loading netherwater.
            if (choiceIndex == 0)
            {
                ScreenTransition.DoStandardScriptTransition();
                while (ScreenTransition.IsNotFullyObscured) yield return 0;
                Script.CleanupScene();
                player.EndInteract();
                ComicPlayer.Set(BravelixMenus.divePanel);
                PlayGameState.Instance.LoadMap("netherwater");
                yield break;
            }

            // Choosing to wait only fades the companions out once Agridge has joined; below
            // MetAgridge they stay visible when the scene ends.
            if (Winkali.progress >= Winkali.StoryProgress.MetAgridge)
            {
                // Both fades are started together, and the loop holds until both report complete.
                agridge.FadeOut(0.5f);
                ipo.FadeOut(0.5f);
                while (!agridge.IsFadingComplete || !ipo.IsFadingComplete) yield return 0;
            }
            
            // Reached only when the player chose to wait, so this cleanup closes the scene on that
            // path.
            Script.CleanupScene();
        }
    }
}
