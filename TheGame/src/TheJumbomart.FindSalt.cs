/*
 * Plays a cutscene as a coroutine: the player names a suspect to Wanda, and the outcome is
 * recorded as fired flags on Bravelix. The scene is set up, the player is placed on a bench point,
 * and the coroutine waits for the screen transition to end. Each dialog line is then followed by a
 * loop that yields until Dialog.IsWaitingForContinue clears, so lines play one at a time. The
 * suspect index and a follow-up choice decide which of marcyFired, deanFired and trinaFired get
 * set. The scene then advances the story and calls CleanupScene last.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Clunky;

namespace TheGame
{
    static public partial class TheJumbomart
    {
        static private IEnumerable<int> FindSaltCoroutine(int chosenPersonIndex)
        {
            var player = Player.ThePlayer;
            var wanda = AI.Get("Wanda");

            Script.SetupScene();

            WandaSitLeft();
            player.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));

            Script.FrameScene(player, wanda, true);

            // Dialog only starts once IsInTransition goes false, so no line is shown while the
            // screen is still changing.
            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition) yield return 0;

            Dialog.SayAndContinue(wanda, "Answer time! Who's the salt?");
            while (Dialog.IsWaitingForContinue) yield return 0;

            switch (chosenPersonIndex)
            {
                case 0:
                    Dialog.SayAndContinue(player, "It's Marcy.");
                    break;

                case 1:
                    Dialog.SayAndContinue(player, "It's Dean.");
                    break;

                case 2:
                    Dialog.SayAndContinue(player, "It's Trina.");
                    break;

                case 3:
                    Dialog.SayAndContinue(player, "I don't know.");
                    break;
            }
            while (Dialog.IsWaitingForContinue) yield return 0;

            // Set when the player picks the first option in either follow-up choice, and in that
            // case all three suspects are fired further down.
            bool didLie = false;

            // -1 means no choice has been made yet, and the waits below spin on that value.
            int chosenIndex = -1;

            if (chosenPersonIndex < 3)
            {
                // Say is used here rather than SayAndContinue, so the choice list offered right
                // after it supplies the wait.
                Dialog.Say(wanda, "You better not be lying to me!\nI don't wanna see anymore flyers.");
                
                chosenIndex = -1;
                string[] answers = new string[] {
                    "I'm not certain. It could be Marcy, Dean, or Trina.",
                    "I'm certain."};
                Dialog.OnChoiceDelegate onChoice = (int i) => { chosenIndex = i; };
                Dialog.OfferChoices(answers, onChoice);
                while (chosenIndex == -1) yield return 0;
                while (Dialog.IsWaitingForContinue) yield return 0;

                // Option 0 is the hedge that names all three suspects, and it takes the same path
                // as the hedge in the no-name branch.
                if (chosenIndex == 0)
                {
                    didLie = true;
                }
                else
                {
                    // Only a certain answer fires the named person. For example, chosenPersonIndex
                    // 1 sets deanFired alone.
                    switch(chosenPersonIndex)
                    {
                        case 0:
                            Dialog.SayAndContinue(wanda, "Good work. I'll find a reason to fire Marcy.");
                            Bravelix.marcyFired = true;
                            break;
                        case 1:
                            Dialog.SayAndContinue(wanda, "Dean the nutjob?. Fine.\nI'll find a reason to fire Dean.");
                            Bravelix.deanFired = true;
                            break;
                        case 2:
                            Dialog.SayAndContinue(wanda, "Good work. I'll find a reason to fire Trina.");
                            Bravelix.trinaFired = true;
                            break;
                    }
                    while (Dialog.IsWaitingForContinue) yield return 0;
                }
            }
            else
            {
                // Reached only for index 3. Option 1 ("Sorry") ends with a warning and fires no
                // one.
                Dialog.Say(wanda, "You got nothing!? You better tell me something if you need this job.");

                chosenIndex = -1;
                string[] answers = new string[] {
                    "I narrowed it down to Marcy, Dean, or Trina.",
                    "Sorry, I did my best."};
                Dialog.OnChoiceDelegate onChoice = (int i) => { chosenIndex = i; };
                Dialog.OfferChoices(answers, onChoice);
                while (chosenIndex == -1) yield return 0;
                while (Dialog.IsWaitingForContinue) yield return 0;

                if (chosenIndex == 0)
                {
                    didLie = true;
                }
                else
                {
                    Dialog.SayAndContinue(wanda, "This is unacceptable! ...I'll let it pass this once.\nNext time I want results!");
                    while (Dialog.IsWaitingForContinue) yield return 0;
                }
            }

            // Fire them all?
            if (didLie)
            {
                Dialog.SayAndContinue(wanda, "Those three are very suspicious... Okay. I'll fire them all.");
                while (Dialog.IsWaitingForContinue) yield return 0;

                Dialog.SayAndContinue(wanda, "It's gonna be hard finding three excuses to fire people,\nbut that's what I do best.");
                while (Dialog.IsWaitingForContinue) yield return 0;

                // The -3 motivation change is followed by the same continue-wait used after dialog
                // lines.
                Bravelix.AddMotivation(-3, "from guilt.");
                while (Dialog.IsWaitingForContinue) yield return 0;

                // All three flags are set here, whatever was said earlier.
                Bravelix.marcyFired = true;
                Bravelix.deanFired = true;
                Bravelix.trinaFired = true;
            }

            // Wrap-Up

            Dialog.SayAndContinue(player, "Wanda, I'm thankful you are helping me. Really.\nBut I don't know if I can keep doing this. I feel like a goon.");
            while (Dialog.IsWaitingForContinue) yield return 0;

            Dialog.SayAndContinue(wanda, "You think I like it? I do this all the time.\nYou can do it for a little while.");
            while (Dialog.IsWaitingForContinue) yield return 0;

            Dialog.SayAndContinue(wanda, "Some people are lucky. They don't have to fight for their money.\nBut you and I, our backs are against the wall.");
            while (Dialog.IsWaitingForContinue) yield return 0;

            Dialog.SayAndContinue(wanda, "These are the rules of the game.\nWhen you win somebody else loses.");
            while (Dialog.IsWaitingForContinue) yield return 0;

            Dialog.SayAndContinue(wanda, "Your family depends on you, so you have to play to win.\nThat's what it means to be responsible.");
            while (Dialog.IsWaitingForContinue) yield return 0;

            while (Script.Wait(0.5f)) yield return 0;

            // Finish up.
            WandaSitRight();
            // The story moves to FinishedUnionTask before CleanupScene runs, so the new progress
            // holds once the scene has ended.
            Bravelix.AdvanceStory(Bravelix.StoryProgress.FinishedUnionTask);
            Script.CleanupScene();
        }
    }
}
