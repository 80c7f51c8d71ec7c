/*
 * Scripted market-level cutscenes, each written as an iterator that yields 0 once per frame while
 * it waits for a screen transition, a dialog continue, a choice or a fade to finish. Each scene
 * opens with Script.SetupScene and closes with Script.CleanupScene, so the caller must keep
 * enumerating to the end or cleanup and any map load never run. The post-fight scene plays three
 * lines, advances the story and loads "house". The common scene ends on a stay-or-leave choice,
 * and the Aven scene plays its long introduction only while introducedToAven is false.
 */
using System.Collections.Generic;
using Clunky;

namespace TheGame
{
    public static partial class TheMarketLevel
    {
        public static IEnumerable<int> OnTheSceneAfterDefeatingBowJooin()
        {
            Player wink = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");
            Dude ipo = AI.Get("Ipo");

            Script.SetupScene();
            agridge.TeleportToRefPoint(Map.GetRefPoint("Center", "AgridgeBattle1"));
            ipo.TeleportToRefPoint(Map.GetRefPoint("Center", "IpoBattle1"));
            wink.TeleportToRefPoint(Map.GetRefPoint("Center", "WinkBattle1"));
            // Fade value 1 is set at once, with no fade-in over time as in the non-teleport branch
            // of OnTheSceneCommonA.
            agridge.CutToFadeValue(1);
            ipo.CutToFadeValue(1);
            wink.FaceDirection = new Vector2(0, 1);
            ipo.FacePosition(wink.Position);
            agridge.FacePosition(wink.Position);

            List<Thing> thingsToFreeze = new List<Thing>(new Thing[] { wink, agridge, ipo });
            Dialog.FrameScene(thingsToFreeze, true);

            // The transition is started and then polled every frame, so the first line of dialog
            // appears only after it has finished.
            ScreenTransition.SignalGo();

            while (ScreenTransition.IsInTransition)
            {
                yield return 0;
            }

            Dialog.SayAndContinue(wink, "I have merged with the Spear.\nI feel eons of time rushing through me!");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            Dialog.SayAndContinue(agridge, "This is your fate, Winkali. Now nothing can stand in your way!");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            Dialog.SayAndContinue(agridge, "We must hurry back through Netherwater and ascend the palace tower to face the Judge.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            // The story is advanced before the fade-out, so progress is recorded before the map
            // changes.
            Winkali.AdvanceStory(Winkali.StoryProgress.FinishedPostDefeatBowJooinScene);

            ScreenTransition.DoStandardScriptTransition();
            // Cleanup and the map load wait until the screen is fully covered, so the swap happens
            // off screen.
            while (ScreenTransition.IsNotFullyObscured)
            {
                yield return 0;
            }

            Script.CleanupScene();
            PlayGameState.Instance.LoadMap("house");
        }

        /// <summary>
        /// When teleportWink is true, Wink is moved to the spawn point facing (0, 1) and the other
        /// two appear at once. When it is false, Wink stays where he is and the other two fade in
        /// over 0.5. The flag is also passed to FrameScene.
        /// </summary>
        public static IEnumerable<int> OnTheSceneCommonA(bool teleportWink)
        {
            int chosenIndex;

            Player wink = Player.ThePlayer;
            Dude ipo = AI.Get("Ipo");
            Dude agridge = AI.Get("Agridge");

            Script.SetupScene();
            agridge.TeleportToRefPoint(Map.GetSpawnPoint("Center", "Agridge"));
            ipo.TeleportToRefPoint(Map.GetRefPoint("Center", "Ipo"));
            if (teleportWink)
            {
                wink.TeleportToRefPoint(Map.GetSpawnPoint("Center", "Winkali"));
                wink.FaceDirection = new Vector2(0, 1);
            }
            ipo.FacePosition(wink.Position);
            agridge.FacePosition(wink.Position);

            if (teleportWink)
            {
                agridge.CutToFadeValue(1);
                ipo.CutToFadeValue(1);
            }
            else
            {
                agridge.FadeIn(0.5f);
                ipo.FadeIn(0.5f);
            }

            List<Thing> thingsToFreeze = new List<Thing>(new Thing[] { wink, agridge, ipo });
            Dialog.FrameScene(thingsToFreeze, teleportWink);

            ScreenTransition.SignalGo();

            while (ScreenTransition.IsInTransition)
            {
                yield return 0;
            }

            Dialog.SayAndContinue(wink, "Bow-Jooin stabbed me with the Spear, but somehow that has unlocked its true power.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            Dialog.SayAndContinue(ipo, "What a strange magic the King crafts.");
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            Dialog.Say(agridge, "With your newfound might, nothing can stop your return to the Palace.\nWe must go!");

            // -1 is a sentinel that the choice callback overwrites with the picked index. For
            // example, "We will stay a while longer." sets it to 1 and ends the first wait loop.
            chosenIndex = -1;
            Dialog.OfferChoices(new string[] { "Then we shall return through Netherwater once more.", "We will stay a while longer." },
                i => chosenIndex = i);

            while (chosenIndex == -1)
            {
                yield return 0;
            }

            // Even after a choice is made, the script still waits for any pending continue before
            // it branches.
            while (Dialog.IsWaitingForContinue)
            {
                yield return 0;
            }

            // Index 1 ends the scene in place with no transition. Any other index fades the screen
            // out and loads Netherwater after cleanup.
            if (chosenIndex == 1)
            {
                Dialog.SayAndContinue(agridge, "Speak with me when you are ready to leave.");
                while (Dialog.IsWaitingForContinue)
                {
                    yield return 0;
                }

                Script.CleanupScene();
            }
            else
            {

                ScreenTransition.DoStandardScriptTransition();
                while (ScreenTransition.IsNotFullyObscured)
                {
                    yield return 0;
                }

                Script.CleanupScene();
                LoadNetherwaterFromMarket();
            }
        }

        public static IEnumerable<int> AvenScene(Player wink, Dude aven)
        {
            if (!introducedToAven)
            {
                Script.SetupScene(wink, aven);

                foreach (var i in Script.SayWait(aven, "It is so wonderful to see human visitors!"))
                    yield return i;

                Dude ipo = AI.Get("Ipo");
                // Ipo's position, facing and layer are saved so he can be put back after his brief
                // appearance next to the Aven.
                Vector3 oldPos = ipo.Position;
                Vector2 oldDir = ipo.FaceDirection;
                MapLayer oldLayer = ipo.MapLayer;

                // Ipo is made invisible before the teleport, so he fades in at the new point
                // instead of popping into view.
                ipo.CutToFadeValue(0);
                ipo.TeleportToRefPoint(Map.GetRefPoint("Stern", "IpoNearAvenPoint1"));
                ipo.FadeIn(0.5f);

                foreach (var i in Script.SayWait(ipo, "You are a scout of the Aven Tribe,\nlike myself?"))
                    yield return i;

                foreach (var i in Script.SayWait(aven, "Aye, you must wonder what I am doing here\namong Gways."))
                    yield return i;

                foreach (var i in Script.SayWait(aven, "A typical Aven, I have journeyed far\nin search of adventure."))
                    yield return i;

                foreach (var i in Script.SayChoose(aven, "So have you, it seems.",
                    "We seek help to reclaim our home.",
                    "We, too, seek adventure."))
                    yield return i;

                // chooseIndex 0 is the first option, "We seek help to reclaim our home.", which
                // adds the warning about Bow-Jooin.
                if (Script.chooseIndex == 0)
                {
                    foreach (var i in Script.SayWait(aven, "Bow-Jooin may help,\nbut she can be a dangerous ally."))
                        yield return i;
                }

                foreach (var i in Script.SayWait(aven, "I wish you well. May adventurous spirits be with you on your journey."))
                    yield return i;

                ShowFlowerState.MagicSprout(GardenFlower.Species.Marigold, false);
                // One frame passes after MagicSprout before ShowFlowerState.inst.IsOnStack is
                // first polled, and the script then waits until it is off the stack.
                yield return 0;

                while (ShowFlowerState.inst.IsOnStack)
                    yield return 0;

                ipo.FadeOut(0.5f);
                while (!ipo.IsFadingComplete)
                    yield return 0;

                // The return point is built from the saved layer and the X and Y of the saved
                // position, with the saved facing. Ipo is then cut back to fade 1, since he was
                // faded out just before.
                RefPoint hidingPoint = new RefPoint("Temp", oldLayer, oldPos.GetXy());
                hidingPoint.facing = oldDir;
                ipo.TeleportToRefPoint(hidingPoint);
                ipo.CutToFadeValue(1);

                // Setting the flag means later visits take the short branch.
                // stateModifiedSinceSave marks this change as not yet saved.
                introducedToAven = true;
                Bravelix.stateModifiedSinceSave = true;

                Script.CleanupScene();
            }
            else
            {
                // The repeat visit calls SetupScene with no arguments, unlike the first visit,
                // which passes wink and aven.
                Script.SetupScene();

                foreach (var i in Script.SayWait(aven, "This is quite the adventure you are having."))
                    yield return i;

                Script.CleanupScene();
            }
        }

    }
}
