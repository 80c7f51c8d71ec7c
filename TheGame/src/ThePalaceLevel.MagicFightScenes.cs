/*
 * Scripted palace cutscenes, each written as an iterator that yields 0 to suspend itself and then
 * checks its wait condition again when it is next advanced. Every scene brackets its work with
 * Script.SetupScene and Script.CleanupScene. Between those calls it steps through dialog lines,
 * choices, fades and screen transitions, looping until each one finishes. Scenes record progress
 * with Winkali.AdvanceStory and compare Bravelix.progress to decide whether to leave for the
 * "house" map or carry straight on. The static insultIndex keeps its value between runs of the
 * post-fight Glug scene.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Clunky;
using Vector2 = Clunky.Vector2;

namespace TheGame
{
    public static partial class ThePalaceLevel
    {
        /// <summary>
        /// The first meeting with Agridge. Depending on Bravelix's progress it ends by loading the
        /// house map or by starting PreMagicFight1Scene.
        /// </summary>
        public static IEnumerable<int> MeetAgridgeTalkScene()
        {
            Player player = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");

            Script.SetupScene();

            List<Thing> cameraTargets = new List<Thing>();
            cameraTargets.Add(player);
            cameraTargets.Add(agridge);

            Dialog.FrameScene(cameraTargets, false);

            Dialog.SayAndContinue(player, "You are the Royal Shaman. Agridge?");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            Dialog.SayAndContinue(agridge, "Shhh. I am listening to the spirits of the dead...");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            Dialog.SayAndContinue(agridge, "They tell me the world is ending. Doomsday is upon us.\nHow can this be? But wait...");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            Dialog.Say(agridge, "You! The hunter boy. The spirits say that you can save us!\nThank our King you survived.");

            // -1 means no choice yet. The anonymous delegate captures this local, so the choice
            // callback writes straight into the scene's state and the loop below resumes once a
            // choice arrives.
            int chosenIndex = -1;
            Dialog.OfferChoices(new string[] { "Thank the King? He fled!", "The King is the reason I survived?" },
                delegate(int i) { chosenIndex = i; });

            while (chosenIndex == -1)
                yield return 0;

            // A choice arriving is not enough. The scene also waits for any pending continue
            // before it speaks again.
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // Only the first option gets an extra reply. Choosing index 1 falls straight through
            // to the shared line below.
            if (chosenIndex == 0)
            {
                Dialog.SayAndContinue(agridge, "He left us unexpectedly, yes.\nBut our King would not flee. His power is immeasurable.");
                while (Dialog.IsWaitingForContinue)
                    yield return 0;
            }

            Dialog.Say(agridge, "If you are alive it is by the King's choice.\nNothing happens in this world without the King's decision.");

            // The reset is required because chosenIndex still holds the previous answer. Without
            // it the wait loop would exit at once. The answer to this choice is never read, so
            // both options lead to the same lines.
            chosenIndex = -1;
            Dialog.OfferChoices(new string[] { "So the King chose for the palace to be invaded?", "The King does not seem to be in control." },
                delegate(int i) { chosenIndex = i; });

            while (chosenIndex == -1)
                yield return 0;

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(agridge, "So it seems...");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(agridge, "The King has always ruled over this world, creating and destroying as he sees fit.\nWe owe him our existence.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            Dialog.Say(agridge, "We must have faith in our King.\nWe are lost without him.");

            chosenIndex = -1;
            Dialog.OfferChoices(new string[] { "We will find him.", "We will find our own way." },
                delegate(int i) { chosenIndex = i; });

            while (chosenIndex == -1)
                yield return 0;

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(agridge, "You are destined to save our kingdom. And I am destined to guide you.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(null, "Agridge joined your party!");

            // The sound starts after the line is shown, so it plays while the scene waits for the
            // player to continue.
            Sound.PlaySequence(TheGaryverse.gainedSomethingSequence);
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // Progress is recorded before the branch, so it is saved whichever way the scene ends.
            Winkali.AdvanceStory(Winkali.StoryProgress.MetAgridge);

            // The enum values are compared by order. Before FirstNightOver the scene fades out to
            // the house map. From then on it chains directly into the next scene.
            if (Bravelix.progress < Bravelix.StoryProgress.FirstNightOver)
            {
                // CleanupScene and LoadMap run only once the screen is fully obscured, so the map
                // swap happens out of sight.
                ScreenTransition.DoStandardScriptTransition();
                while (ScreenTransition.IsNotFullyObscured)
                    yield return 0;
                Script.CleanupScene();
                PlayGameState.Instance.LoadMap("house");
            }
            else
            {
                // StartScript receives a fresh enumerator from PreMagicFight1Scene. This scene
                // then runs to its end with nothing after the call.
                Script.StartScript(PreMagicFight1Scene());
            }
        }


        public static IEnumerable<int> PostMagicFight1Scene()
        {
            Player player = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");
            Dude ipo = AI.Get("Ipo");

            Script.SetupScene();
            // The player is placed at StandPoint1 before the camera is framed, so the framing uses
            // the new position.
            player.TeleportToRefPoint(Map.GetRefPoint(null, "StandPoint1"));

            List<Thing> cameraTargets = new List<Thing>();
            cameraTargets.Add(player);
            cameraTargets.Add(agridge);

            Dialog.FrameScene(cameraTargets, true);

            // The first line waits for the incoming screen transition to finish.
            while (ScreenTransition.IsInTransition)
                yield return 0;
            Dialog.SayAndContinue(agridge, "You did well enough, young hero.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            Dialog.SayAndContinue(null, "A spirit of the Sacred Garden is impressed by your performance.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            ShowFlowerState.MagicSprout(GardenFlower.Species.Elderflower, false);
            // The single unconditional yield gives the flower display a frame before IsOnStack is
            // first polled. The loop then waits until that state has left the stack.
            yield return 0;
            while (ShowFlowerState.inst.IsOnStack)
                yield return 0;

            Dialog.SayAndContinue(agridge, "This garden is a sacred place where Great Spirits are reborn\nas flowers. Their roots are entwined with other worlds.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Winkali.AdvanceStory(Winkali.StoryProgress.FinishedPostMagicTutorial);

            // Before FinishedDateText the scene ends on the house map. Otherwise Agridge fades out
            // and Ipo is moved to WaterfallPoint1, the same point PreMagicFight2Scene uses.
            // EndInteract runs after CleanupScene in both branches.
            if (Bravelix.progress < Bravelix.StoryProgress.FinishedDateText)
            {
                ScreenTransition.DoStandardScriptTransition();
                while (ScreenTransition.IsNotFullyObscured)
                    yield return 0;
                Script.CleanupScene();
                agridge.EndInteract();
                PlayGameState.Instance.LoadMap("house");
            }
            else
            {
                agridge.FadeOut(.5f);
                while (!agridge.IsFadingComplete)
                    yield return 0;

                ipo.TeleportToRefPoint(Map.GetRefPoint(null, "WaterfallPoint1"));
                Script.CleanupScene();
                agridge.EndInteract();
            }
        }

        /// <summary>
        /// Shared by every run of PostMagicFight2Scene. It steps through the insult list one entry
        /// per run and wraps back to 0.
        /// </summary>
        static int insultIndex = 0;
        public static IEnumerable<int> PreMagicFight2Scene()
        {
            Player player = Player.ThePlayer;
            Dude agridge = AI.Get("Agridge");
            Dude ipo = AI.Get("Ipo");
            Dude glug1 = AI.Get("Glug 1");
            Dude glug2 = AI.Get("Glug 2");

            Script.SetupScene();
            RefPoint ipoRefPoint = Map.GetRefPoint(null, "WaterfallPoint1");
            ipo.TeleportToRefPoint(ipoRefPoint);
            ipo.FaceDirection = new Vector2(0, 1);
            agridge.TeleportToRefPoint(Map.GetRefPoint(null, "WaterfallPoint2"));
            // Agridge is hidden instantly here and only reappears through the FadeIn after the
            // Glugs speak.
            agridge.CutToFadeValue(0f);

            // The camera frames Ipo alone. The loop below holds the first line until that framing
            // completes.
            Script.FrameScene(ipo, false);

            while (!Dialog.IsFrameSceneComplete())
                yield return 0;
            Dialog.SayAndContinue(player, "I recognize that cloak.\nThat is the Princess's bodyguard.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            // Script.Wait returns true while the half-second is still running, so this loop pauses
            // the scene for that long.
            while (Script.Wait(.5f))
                yield return 0;
            // The shroud is created as a no-loop animation and spawned at Ipo's reference point.
            SimpleThing shroud = new SimpleThing("Shroud", IpoTemplate.shroudDisperse.anim, LoopMode.NoLoop);
            SimpleThing.Spawn(ipoRefPoint, shroud);
            // The shroud's draw plane is offset by .001 from Ipo's, so the two never share the
            // same plane value.
            shroud.SetCustomDrawPlane(ipo.GetDrawPlaneY() + .001f);
            Sound.Play(IpoTemplate.revealSound, 1f, 0f, 0f);
            shroud.FadeOut(1f);
            // Ipo's stand animations are swapped while the shroud is still covering her.
            ipo.myWalky.standAnims = IpoTemplate.standAnims;
            while (!shroud.IsFadingComplete)
            {
                // The shroud's fade is advanced by hand every frame. The loop would never end
                // without this call. The shroud is then despawned and the reference dropped.
                shroud.UpdateFade();
                yield return 0;
            }
            SimpleThing.Despawn(shroud);
            shroud = null;

            Dialog.SayAndContinue(player, "But she-- she looks just like the Princess!");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            ipo.FaceDirection = new Vector2(0, -1);

            List<Thing> cameraTargets = new List<Thing>();
            cameraTargets.Add(player);
            cameraTargets.Add(agridge);
            cameraTargets.Add(ipo);
            cameraTargets.Add(glug1);
            cameraTargets.Add(glug2);

            // All five characters are framed together for the Glug exchange.
            Dialog.FrameScene(cameraTargets, false);

            Dialog.SayAndContinue(ipo, "Listen! I know the invaders came through Netherwater! They stunk of algae.\nTell me from where they came!");
            while (Dialog.IsWaitingForContinue)
                yield return 0; 
            Dialog.SayAndContinue(glug2, "Ahh, such beautiful cries of anguish from the mouth breathers.");
            while (Dialog.IsWaitingForContinue)
                yield return 0; 
            Dialog.SayAndContinue(glug1, "I feel a song bubbling in my brains. But it will not surface.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            agridge.FadeIn(.5f);
            while (!agridge.IsFadingComplete)
                yield return 0;

            Dialog.SayAndContinue(agridge, "Those are Glugs, creatures from Netherwater.\nThey are miserable and cruel.");
            while (Dialog.IsWaitingForContinue)
                yield return 0; 

            ipo.FaceDirection = new Vector2(0, 1);

            // The camera returns to Ipo alone before her line and the choice that follows.
            Script.FrameScene(ipo, false);

            Dialog.Say(ipo, "Drunken slobs...");

            int chosenIndex = -1;
            Dialog.OfferChoices(new string[] { "Princess! How did you escape?", "Princess! What is your plan?" },
                delegate(int i) { chosenIndex = i; });

            while (chosenIndex == -1)
                yield return 0;

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // The facing is set again after the choice, to the same value assigned before it.
            ipo.FaceDirection = new Vector2(0, 1);
            Dialog.SayAndContinue(ipo, "I am not the girl you think I am.\nI am Ipo of the Royal Guard.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            // Progress is recorded before the unconditional fade to the house map.
            Winkali.AdvanceStory(Winkali.StoryProgress.MetIpo);

            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
                yield return 0;
            Script.CleanupScene();
            PlayGameState.Instance.LoadMap("house");
        }

        /// <summary>
        /// A short exchange that ends with CleanupScene only, with no transition or map load.
        /// </summary>
        public static IEnumerable<int> PostMagicFight2Scene()
        {
            Player player = Player.ThePlayer;
            Dude glug1 = AI.Get("Glug 1");
            Dude glug2 = AI.Get("Glug 2");

            Script.SetupScene();
            List<Thing> cameraTargets = new List<Thing>();
            cameraTargets.Add(player);
            cameraTargets.Add(glug1);
            cameraTargets.Add(glug2);

            Dialog.FrameScene(cameraTargets, false);

            // Eight entries. insultIndex always stays between 0 and 7 because of the modulo below.
            string[] insults = new string[] { "Noxious", "Noisome", "Nasty", "Nauseating", "Noxsome", "Noisiating", "Nastious", "Nausy" };
            Dialog.SayAndContinue(glug1, "Eugh! " + insults[insultIndex] +"!");
            while (Dialog.IsWaitingForContinue)
                yield return 0;
            // The index advances only after the line is shown, so the next run uses the following
            // insult. For example, 7 becomes (7 + 1) % 8 = 0.
            insultIndex = (insultIndex + 1) % insults.Length;
            Dialog.SayAndContinue(glug2, "Next time, learn a song if you want to strum the Auroch.");
            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Script.CleanupScene();
        }
    }
}
