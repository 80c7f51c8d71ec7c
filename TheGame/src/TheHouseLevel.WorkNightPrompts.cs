/*
 * Three coroutine iterators run the same return-to-house sequence, step for step and with the same
 * lines of dialog. Each one sets up the return scene and waits for the screen transition to end.
 * If the current day's progress limit has been reached, the player says one forced line and the
 * scene is cleaned up. Otherwise the player is offered a choice: "done" cleans up, while "a little
 * more" covers the screen, clears the flag for going to bed on time and reloads the current game
 * map.
 */
using System.Collections.Generic;
using Clunky;

namespace TheGame
{
    public static partial class TheHouseLevel
    {
        /// <summary>
        /// The caller must step this iterator, for example once per frame; each yield return 0 only
        /// means "not finished, call again".
        /// </summary>
        public static IEnumerable<int> ReturnToHouseEvening()
        {
            Clunky.Player p = Clunky.Player.ThePlayer;
            TheHouseLevel.SetupReturnFromGameScene();

            // Dialog does not start until ScreenTransition reports that no transition is in
            // progress.
            while (ScreenTransition.IsInTransition)
                yield return 0;

            BravelixDay day = Bravelix.GetCurrentDay();

            // A null day skips the limit check, so the choice is offered. With progress 5 and
            // winkMax 5 the forced line is shown instead.
            if (day != null && Winkali.progress >= day.winkMax)
            {
                Dialog.SayAndContinue(p, "I can't keep playing. It's too late.", null);
                // SayAndContinue needs the player to confirm, so cleanup waits until that
                // confirmation is no longer pending.
                while (Dialog.IsWaitingForContinue)
                    yield return 0;

                TheHouseLevel.CleanupReturnFromGameScene();
            }
            else
            {
                Dialog.Say(p, "It's late. I gotta work in the morning.", null);
                int chosenIndex = -1;
                Dialog.OfferUnspokenChoices(new string[] { "I'm done for tonight.", "Just a little more." }, (int i) => { chosenIndex = i; });
                while (chosenIndex == -1)
                    yield return 0;

                Dialog.Clear();
                // Any index other than 1, including 0, ends here with cleanup and stops the
                // iterator.
                if (chosenIndex != 1)
                {
                    TheHouseLevel.CleanupReturnFromGameScene();
                    yield break;
                }

                ScreenTransition.DoStandardScriptTransition();
                // Scene teardown and the map load wait until the screen is fully obscured.
                while (ScreenTransition.IsNotFullyObscured)
                    yield return 0;

                ScreenTransition.SignalGo();
                // This flag is cleared only on the "keep playing" path; the other paths leave it
                // unchanged.
                Bravelix.wentToBedOnTime = false;

                Script.CleanupScene();

                // Play resumes on the map stored in Winkali.currentMap.
                PlayGameState.Instance.LoadMap(Winkali.currentMap);
            }
        }

        /// <summary>
        /// The morning variant runs the same steps and dialog as ReturnToHouseEvening, so any
        /// change to one should be matched in the others.
        /// </summary>
        public static IEnumerable<int> ReturnToHouseMorning()
        {
            Clunky.Player p = Clunky.Player.ThePlayer;
            TheHouseLevel.SetupReturnFromGameScene();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            BravelixDay day = Bravelix.GetCurrentDay();

            if (day != null && Winkali.progress >= day.winkMax)
            {
                Dialog.SayAndContinue(p, "I can't keep playing. It's too late.", null);
                while (Dialog.IsWaitingForContinue)
                    yield return 0;

                TheHouseLevel.CleanupReturnFromGameScene();
            }
            else
            {
                Dialog.Say(p, "It's late. I gotta work in the morning.", null);
                int chosenIndex = -1;
                Dialog.OfferUnspokenChoices(new string[] { "I'm done for tonight.", "Just a little more." }, (int i) => { chosenIndex = i; });
                while (chosenIndex == -1)
                    yield return 0;
                Dialog.Clear();
                if (chosenIndex != 1)
                {
                    TheHouseLevel.CleanupReturnFromGameScene();
                    yield break;
                }

                ScreenTransition.DoStandardScriptTransition();
                while (ScreenTransition.IsNotFullyObscured)
                    yield return 0;
                ScreenTransition.SignalGo();
                Bravelix.wentToBedOnTime = false;
                Script.CleanupScene();

                PlayGameState.Instance.LoadMap(Winkali.currentMap);
            }
        }

        /// <summary>
        /// GoToBedLater is private, so only members of the partial TheHouseLevel class can start
        /// it; its sequence is the same as the two public ones.
        /// </summary>
        private static IEnumerable<int> GoToBedLater()
        {
            Clunky.Player p = Clunky.Player.ThePlayer;
            TheHouseLevel.SetupReturnFromGameScene();

            while (ScreenTransition.IsInTransition)
                yield return 0;

            BravelixDay day = Bravelix.GetCurrentDay();

            // The limit check matches the other two methods: a null day always leads to the
            // choice.
            if (day != null && Winkali.progress >= day.winkMax)
            {
                Dialog.SayAndContinue(p, "I can't keep playing. It's too late.", null);
                while (Dialog.IsWaitingForContinue)
                    yield return 0;

                TheHouseLevel.CleanupReturnFromGameScene();
            }
            else
            {
                Dialog.Say(p, "It's late. I gotta work in the morning.", null);
                int chosenIndex = -1;
                Dialog.OfferUnspokenChoices(new string[] { "I'm done for tonight.", "Just a little more." }, (int i) => { chosenIndex = i; });
                while (chosenIndex == -1)
                    yield return 0;

                Dialog.Clear();
                if (chosenIndex != 1)
                {
                    TheHouseLevel.CleanupReturnFromGameScene();
                    yield break;
                }

                ScreenTransition.DoStandardScriptTransition();
                while (ScreenTransition.IsNotFullyObscured)
                    yield return 0;
                ScreenTransition.SignalGo();
                // This is set only after the screen is obscured, just before cleanup and the map
                // reload.
                Bravelix.wentToBedOnTime = false;

                Script.CleanupScene();

                PlayGameState.Instance.LoadMap(Winkali.currentMap);
            }
        }
    }
}
