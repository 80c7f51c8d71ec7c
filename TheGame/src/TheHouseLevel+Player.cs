/*
 * Plays a one-time reflection at the chair found by Script.FindThing<GarysChair>, as an iterator
 * that yields 0 while it waits for dialog or a choice. Only when the chair exists and WasSat is
 * false does it set up the scene, grant motivation and mark the chair sat. It then derives four
 * numbers from Bravelix's unlock flags and loadout screen. If any of them is zero, the scene ends
 * on a fixed line. Otherwise their sum decides how many options are offered, and the chosen index
 * applies a story, skill, buffer or girlfriend reaction-group change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame
{
   public static partial class TheHouseLevel
   {
      public static IEnumerable<int> DoBravelixSittingScene()
      {
         Player player = Player.ThePlayer;
         GarysChair chair = Script.FindThing<GarysChair>();
         if (chair != null && !chair.WasSat)
         {
            Script.SetupScene();
            Script.FrameScene(player, chair, false);

            Dialog.SayAndContinue(player, "I should take a moment to sit in my favorite chair.");

            while (Dialog.IsWaitingForContinue) yield return 0;

            Dialog.SayAndContinue(player, "It makes me feel connected to Dad.");
            Bravelix.GainMotivation(1);

            while (Dialog.IsWaitingForContinue) yield return 0;

            // WasSat is set only after both opening lines are continued, so leaving the iterator
            // before then keeps the chair usable.
            chair.WasSat = true;

            // Jim is 1 when either unlock flag is set, otherwise 0.
            int Jim = Bravelix.JimUnlocked || Bravelix.SavesυEMailUnlocked ? 1 : 0;
            // Count tallies the loadout slots whose Equipped item is a Bookmark; the selected
            // value does not change the count.
            int Intellect = (from s in Bravelix.TheLoadoutScreen.GetAll() where s.Equipped is Bookmark select s != null).Count();
            // Negative potential is clamped to zero before the loadout capacity is added, then the
            // total is floored in hundreds: potential -20 with capacity 250 gives (0 + 250) /
            // 100.0 = 2.5, so Capacity is 2.
            int Capacity = (int)Math.Floor((Math.Max(Bravelix.CurrentPotential, 0) + Bravelix.TheLoadoutScreen.Capacity) / 100.0);
            // Sums RamUsage, cast to int, over every slot that has something equipped.
            int usage = (from s in Bravelix.TheLoadoutScreen.GetAll() where s.Equipped != null select (int)s.Equipped.RamUsage).Sum();

            // The product is zero whenever a single factor is zero, so no unlock, no equipped
            // Bookmark, a total that floors to 0 or zero summed RAM each lead to the fixed closing
            // line.
            if (Jim * Intellect * Capacity * usage == 0)
            {
               Dialog.SayAndContinue(player, "Whatever I am, I'm doomed to be a nerd with a high IQ.\nSome people use their heritage to mask reality...");

               while (Dialog.IsWaitingForContinue) yield return 0;
            }
            else
            {
               int chosenIndex = -1;

               Dialog.Say(player, "My mind is made up.\nWhat shall I do?");
               // The sum sets how many options are listed, from two at 4 up to five at 1; any
               // other sum, including anything above 4, lists all six. For example, Jim 1,
               // Intellect 1, Capacity 1 and usage 1 sum to 4 and offer only the first two. Every
               // list starts with the same options in the same order, so an index means the same
               // option whichever list was shown.
               switch (Jim + Intellect + Capacity + usage) {
                  case 4:
                     Dialog.OfferChoices(new string[] { "Become a nerd", "Bring my sister more current books" },
                        delegate(int i) { chosenIndex = i; });
                     break;

                  case 3:
                     Dialog.OfferChoices(new string[] { "Become a nerd", "Bring my sister more current books", "Stuff my brain with information" },
                        delegate(int i) { chosenIndex = i; });
                     break;

                  case 2:
                     Dialog.OfferChoices(new string[] { "Become a nerd", "Bring my sister more current books", "Stuff my brain with information", "Reorganize my personal data" },
                        delegate(int i) { chosenIndex = i; });
                     break;

                  case 1:
                     Dialog.OfferChoices(new string[] { "Become a nerd", "Bring my sister more current books", "Stuff my brain with information", "Reorganize my personal data", "Optimize my personal data" },
                        delegate(int i) { chosenIndex = i; });
                     break;

                  default:
                     Dialog.OfferChoices(new string[] { "Become a nerd", "Bring my sister more current books", "Stuff my brain with information", "Reorganize my personal data", "Optimize my personal data", "Pick up a book by my father" },
                        delegate(int i) { chosenIndex = i; });
                     break;
               }

               while (chosenIndex == -1) yield return 0;

               while (Dialog.IsWaitingForContinue) yield return 0;

               // Option 0 adds reaction group 0, and options 3 and 4 add groups 1 and 2, each to
               // both the first and second groups; option 1 advances the story and option 2 raises
               // current skills.
               switch (chosenIndex)
               {
                  case 0:
                     Bravelix.TheGirlfriendEvents.AddFirstReactionGroup(0, true);
                     Bravelix.TheGirlfriendEvents.AddSecondReactionGroup(0, true);
                     Dialog.SayAndContinue(player, "It's a role I can play, but not for much longer...");

                     while (Dialog.IsWaitingForContinue) yield return 0;
                     break;

                  case 1:
                     Bravelix.AdvanceStory(Bravelix.StoryProgress.FoundJimsBooks);
                     Dialog.SayAndContinue(player, "Jim uses her heritage as a crutch, but he's a book worm.\nIt's his escape, and he's found valturous times...");

                     while (Dialog.IsWaitingForContinue) yield return 0;
                     break;

                  case 2:
                     Bravelix.IncreaseCurrentSkills(1, "from Mom's prospect book.");
                     Dialog.SayAndContinue(player, "I'll actually read her old book.\nIt looks like she was a nerd too...");

                     while (Dialog.IsWaitingForContinue) yield return 0;
                     break;

                  case 3:
                     // Options 3 and 4 both add 100 buffer capacity; they differ only in the
                     // follow-up lines and in which reaction group is added after them.
                     Bravelix.IncreaseBufferCapacity(100, "from Dad's SAVES book.");
                     Dialog.SayAndContinue(player, "I've been using Dad's SAVES book to keep track of my life.\nI could do a better job...");

                     while (Dialog.IsWaitingForContinue) yield return 0;

                     Dialog.SayAndContinue(player, "Well... I went through Dad's SAVES book to help organize my puny life.\nBut it's made me get mushy...");

                     while (Dialog.IsWaitingForContinue) yield return 0;

                     Bravelix.TheGirlfriendEvents.AddFirstReactionGroup(1, true);
                     Bravelix.TheGirlfriendEvents.AddSecondReactionGroup(1, true);
                     break;

                  case 4:
                     Bravelix.IncreaseBufferCapacity(100, "from Dad's SAVES book.");
                     Dialog.SayAndContinue(player, "I've been using Dad's SAVES book to keep track of my life.\nNow I can advance to the next step...");

                     while (Dialog.IsWaitingForContinue) yield return 0;

                     Dialog.SayAndContinue(player, "Well, it's given me a smug confidence in myself.\nI guess it was already there, but it's gotten worse lately.");

                     while (Dialog.IsWaitingForContinue) yield return 0;

                     Bravelix.TheGirlfriendEvents.AddFirstReactionGroup(2, true);
                     Bravelix.TheGirlfriendEvents.AddSecondReactionGroup(2, true);
                     break;
               }
            }

            Script.CleanupScene();
         }
      }
   }
}
