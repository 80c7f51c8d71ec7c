/*
 * Runs Mom's morning-glory garden conversation as an iterator: each yield return 0 hands control
 * back to whatever steps it, and each wait loop repeats until the dialog is continued or a choice
 * is made. The first run plays a longer conversation, and setting didGardenScene2Convo sends every
 * later run into a short check-in. In both branches, a planted morning glory earns Mom's
 * motivation bonus and advances the story to FinishedGardening2; otherwise no progress is
 * recorded. Script.SetupScene frames the player with Mom, and Script.CleanupScene runs once the
 * conversation has finished.
 */
using System.Collections.Generic;
using Clunky;

namespace TheGame
{
   public static partial class TheHouseLevel
   {
      public static IEnumerable<int> DoGardening2Scene()
      {
         Player player = Player.ThePlayer;
         Dude mom = AI.Get("Mom");

         Script.SetupScene();
         Script.FrameScene(player, mom, false);

         if (!didGardenScene2Convo)
         {
            // The flag is set before any dialog, so a conversation left partway through still
            // counts as heard and won't replay in full.
            didGardenScene2Convo = true;

            Dialog.SayAndContinue(mom, "Oh, goodness! My morning glories arrived!\nI left them in the garden for you. Be careful, they're delicate.");

            while (Dialog.IsWaitingForContinue) yield return 0;

            // The null check covers a garden with no morning glory entry, and only a planted one
            // counts as finished.
            GardenFlower seeds = TheGarden.GetFlower(GardenFlower.Species.MorningGlory);
            if (seeds != null && seeds.IsPlanted)
            {
               Dialog.SayAndContinue(player, "Already done.");

               while (Dialog.IsWaitingForContinue) yield return 0;

               Dialog.SayAndContinue(mom, "Really!? You're just the sweetest son a mother could ask for.");

               while (Dialog.IsWaitingForContinue) yield return 0;

               // Motivation is awarded before the story advances, and the wait after it covers any
               // dialog the award leaves open.
               Bravelix.AddMotivation(3, "from Mom's approval.");

               while (Dialog.IsWaitingForContinue) yield return 0;

               Bravelix.AdvanceStory(Bravelix.StoryProgress.FinishedGardening2);
            }
            else
            {
               Dialog.SayAndContinue(player, "Why do I need to plant flowers if the world is ending?");

               while (Dialog.IsWaitingForContinue) yield return 0;

               Dialog.SayAndContinue(mom, "You want Jesus to be impressed when He comes for us, don't you?\nI bet He loves flowers.");

               while (Dialog.IsWaitingForContinue) yield return 0;

               Dialog.SayAndContinue(mom, "Ascension sounds nice, but it's a shame we won't be buried at Hilltop Cemetery.\nI bet it's wonderful being buried.");

               while (Dialog.IsWaitingForContinue) yield return 0;

               Dialog.SayAndContinue(mom, "Always surrounded by family... Grandma and Grandpa and your father...\nIt must be nice to talk to the dead.");

               while (Dialog.IsWaitingForContinue) yield return 0;

               // -1 means no answer yet; the delegate given to OfferChoices overwrites it with the
               // picked index 0, 1 or 2, which ends the wait below.
               int chosenIndex = -1;

               Dialog.Say(mom, "You believe in the afterlife, don't you Bravelix?");
               Dialog.OfferChoices(new string[] { "Sure.", "I don't know.", "Not really." },
                  delegate(int i) { chosenIndex = i; });

               while (chosenIndex == -1) yield return 0;

               while (Dialog.IsWaitingForContinue) yield return 0;

               // The three answers only change Mom's reply; none of them touches motivation or
               // story progress.
               switch (chosenIndex)
               {
               case 0:
                  Dialog.SayAndContinue(mom, "You're going to love heaven, honey.\nIt's supposed to be very scenic.");

                  while (Dialog.IsWaitingForContinue) yield return 0;
                  break;

               case 1:
                  Dialog.SayAndContinue(mom, "Well, you'll see soon enough.\nYou're going to love heaven! It's supposed to be very scenic.");

                  while (Dialog.IsWaitingForContinue) yield return 0;
                  break;

               case 2:
                  Dialog.SayAndContinue(mom, "You'll change your tune when Jesus comes to town!\nJust you wait!");

                  while (Dialog.IsWaitingForContinue) yield return 0;
                  break;
               }
            }
         }
         else
         {
            // Repeat visits use the same planted check as the first conversation; answering "Not
            // yet" records nothing, so the check-in can run again later.
            Dialog.SayAndContinue(mom, "Did you plant those morning glories yet?");

            while (Dialog.IsWaitingForContinue) yield return 0;


            GardenFlower seeds = TheGarden.GetFlower(GardenFlower.Species.MorningGlory);
            if (seeds != null && seeds.IsPlanted)
            {
               Dialog.SayAndContinue(player, "Yep.");

               while (Dialog.IsWaitingForContinue) yield return 0;

               Dialog.SayAndContinue(mom, "You are the sweetest son a mother could ask for.");

               while (Dialog.IsWaitingForContinue) yield return 0;

               Bravelix.AddMotivation(3, "from Mom's approval.");

               while (Dialog.IsWaitingForContinue) yield return 0;

               Bravelix.AdvanceStory(Bravelix.StoryProgress.FinishedGardening2);
            }
            else
            {
               Dialog.SayAndContinue(player, "Not yet.");

               while (Dialog.IsWaitingForContinue) yield return 0;
            }
         }

         Script.CleanupScene();
      }
   }
}
