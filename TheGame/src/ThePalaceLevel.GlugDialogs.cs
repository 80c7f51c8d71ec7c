/*
 * Two scripted conversations with a pair of characters, written as iterators that a caller steps
 * through one yielded value at a time. Each one sets up the scene, frames the player and both
 * characters, and shows an opening line. It then repeats a three-option menu, playing a few lines
 * for the first two options, until the third option ends the loop. Script.SetupScene comes before
 * the scene and Script.CleanupScene after the loop, so both bracket the whole exchange.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Clunky;

namespace TheGame
{
    public static partial class ThePalaceLevel
    {
        /// <summary>
        /// The character the player spoke to arrives as igaros. The partner is looked up by name so
        /// that both appear in the shot.
        /// </summary>
        public static IEnumerable<int> GlugDialog(Player wink, Dude igaros)
        {
            Dude gliovese = AI.Get("Glug 2");
            Script.SetupScene();
            List<Thing> scene = new List<Thing>();
            scene.Add(wink);
            scene.Add(igaros);
            scene.Add(gliovese);
            Dialog.FrameScene(scene, false);
            // The result of Say is not enumerated, so nothing is yielded here and control goes
            // straight on to the menu.
            Dialog.Say(igaros, "I love to drink, and I hate to think.");

            bool done = false;
            while(!done)
            {
                // optionA is asking for info
                // optionB is asking who they are
                // optionC is leaving the conversation

                foreach(int i in Script.Choose
                (
                    "What do you know about the attack on our palace?",
                    "What do you want?", 
                    "Nevermind."
                ))
                {
                    // Passing on every value from Choose hands control back to the caller until a
                    // choice is made. Script.chooseIndex is read only after this loop ends.
                    yield return i;
                }
                // Indices follow the order of the options: 0 is the attack question, 1 is "What do
                // you want?" and 2 is "Nevermind.". An index with no case leaves done false, so
                // the menu shows again.
                switch (Script.chooseIndex)
                {
                    // ask for some info
                    case 0: 
                        foreach(int i in Script.SayWait(igaros, "What does anyone know about anything?")) yield return i;
                        foreach(int i in Script.SayWait(gliovese, "What even is knowledge?")) yield return i;
                        break;
                    // ask who they are
                    case 1:
                        foreach(int i in Script.SayWait(igaros, "What does anyone want?\nGood music for drinking!")) yield return i;
                        foreach(int i in Script.SayWait(gliovese, "Music for flopping about!")) yield return i;
                        foreach(int i in Script.SayWait(igaros, "Music for squeezing and squishing!")) yield return i;
                        break;
                    // leave the conversation
                    case 2:
                        // Setting done is the only way out of the loop. CleanupScene therefore
                        // runs only if the caller keeps enumerating until "Nevermind." is picked.
                        done = true;
                        break;
                }
            }
            Script.CleanupScene();
        }

        /// <summary>
        /// Mirrors GlugDialog with the roles swapped: the caller passes gliovese, and igaros is
        /// looked up as "Glug 1".
        /// </summary>
        public static IEnumerable<int> GlugDialog2(Player wink, Dude gliovese)
        {
            Dude igaros = AI.Get("Glug 1");
            Script.SetupScene();
            List<Thing> scene = new List<Thing>();
            scene.Add(wink);
            scene.Add(igaros);
            scene.Add(gliovese);
            Dialog.FrameScene(scene, false);
            Dialog.Say(gliovese, "All the wettest people drink by the waterfall.");

            bool done = false;
            while(!done)
            {
                // optionA is asking for info
                // optionB is asking who they are
                // optionC is leaving the conversation

                foreach(int i in Script.Choose
                (
                    "What do you know about the attack on our palace?",
                    "What do you want?", 
                    "Nevermind."
                ))
                {
                    yield return i;
                }
                // Same index mapping as in GlugDialog, but only gliovese speaks in both answers.
                switch (Script.chooseIndex)
                {
                    // ask for some info
                    case 0: 
                        foreach(int i in Script.SayWait(gliovese, "Are those hands?\nI have never seen hands up close.")) yield return i;
                        foreach(int i in Script.SayWait(gliovese, "So many bones! Gross!")) yield return i;
                        break;
                    // ask who they are
                    case 1:
                        foreach(int i in Script.SayWait(gliovese, "Those hand-bones shouldn't be plucking at the Auroch.")) yield return i;
                        foreach(int i in Script.SayWait(gliovese, "They can only make disgusting bony sounds.")) yield return i;
                        break;
                    // leave the conversation
                    case 2:
                        // Leaving works the same way as in GlugDialog, so cleanup again depends on
                        // the caller enumerating to the end.
                        done = true;
                        break;
                }
            }
            Script.CleanupScene();
        }
    }
}
