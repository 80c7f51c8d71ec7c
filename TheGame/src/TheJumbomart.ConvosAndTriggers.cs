/*
 * Holds the Jumbomart map's conversation and trigger coroutines. Each method is an
 * IEnumerable<int> iterator that the Script runner steps through, and every nested SayWait is
 * drained with foreach so that its steps pass through unchanged. Most conversations wrap their
 * lines in Script.SetupScene and Script.CleanupScene. They branch on the shared static
 * Bravelix.progress or on a chosen dialog index, and some move progress forward only, by comparing
 * enum values cast to int. Conversations chain by ending one script and passing the next to
 * Script.StartScript. TheJumbomartInitScript sets map visibility, character fades and placement
 * from the current progress, then starts at most one intro scene.
 */
using Clunky;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace TheGame
{
    public static partial class TheJumbomart
    {
        /// <summary>
        /// Talky for one cashier. Interacting ends the dude's interaction first and then passes
        /// Convo1 to Script.StartScript, so the line plays as a separate script rather than inside
        /// OnInteract.
        /// </summary>
        public class Cashier1Talky : Talky
        {
            public override void OnInteract(Player player)
            {
                this.dude.EndInteract();
                Script.StartScript(Convo1(player, this.dude));
            }

            /// <summary>
            /// One-line conversation: Setup, a single drained SayWait, then Cleanup. Setup is
            /// called here without actors, unlike the named-character conversations, which pass
            /// both speakers.
            /// </summary>
            public static IEnumerable<int> Convo1(Player bravelix, Dude cashier)
            {
                Script.SetupScene();

                // Every step yielded by SayWait is yielded again here, so this method moves on
                // only as the inner iterator advances, and CleanupScene runs after its last step.
                foreach (var _ in Script.SayWait(cashier, "Long day.\nCan't wait to get home.")) { yield return _; }

                Script.CleanupScene();
            }
        }

        /// <summary>
        /// Same flow as Cashier1Talky with a different line: EndInteract, then the Convo1 script is
        /// started.
        /// </summary>
        public class Cashier2Talky : Talky
        {
            public override void OnInteract(Player player)
            {
                this.dude.EndInteract();
                Script.StartScript(Convo1(player, this.dude));
            }

            public static IEnumerable<int> Convo1(Player bravelix, Dude cashier)
            {
                Script.SetupScene();

                foreach (var _ in Script.SayWait(cashier, "A few more hours until I can get out of here.")) { yield return _; }

                Script.CleanupScene();
            }
        }

        /// <summary>
        /// Same flow as the other cashier Talkies: the interaction is ended, then Convo1 runs as a
        /// script.
        /// </summary>
        public class Cashier3Talky : Talky
        {
            public override void OnInteract(Player player)
            {
                this.dude.EndInteract();
                Script.StartScript(Convo1(player, this.dude));
            }

            public static IEnumerable<int> Convo1(Player bravelix, Dude cashier)
            {
                Script.SetupScene();

                foreach (var _ in Script.SayWait(cashier, "I heard somebody is getting fired.\nIt better not be me.")) { yield return _; }

                Script.CleanupScene();
            }
        }

        /// <summary>
        /// Picks one of three responses by comparing Bravelix.progress with ShowedUpAsJanitor.
        /// Before that stage, Wayne gives the clock-in line. At exactly that stage, Wayne speaks,
        /// Bravelix is sent toward TalkySpot2 and thinks aloud. After it, control passes to
        /// WaynePostFightConvo.
        /// </summary>
        public static IEnumerable<int> WayneJanitorConvo(Player bravelix, Dude wayne)
        {
            if (Bravelix.progress < Bravelix.StoryProgress.ShowedUpAsJanitor)
            {
                Script.SetupScene(bravelix, wayne);

                foreach (var _ in Script.SayWait(wayne, "You're supposed to clock in, dipshit!")) { yield return _; }
            }
            else if (Bravelix.progress == Bravelix.StoryProgress.ShowedUpAsJanitor)
            {
                // Both speakers are passed to Setup here, while the post-fight branch leaves setup
                // to the conversation it starts.
                Script.SetupScene(bravelix, wayne);

                foreach (var _ in Script.SayWait(wayne, "Did I say you could clock back in today?")) { yield return _; }

                bravelix.MoveToRefPoint(Map.GetRefPoint("main", "TalkySpot2"));

                // Gives the move toward TalkySpot2 one second before Bravelix's next line; the wait
                // does not check whether he has arrived.
                while (Script.Wait(1f)) { yield return 0; }

                foreach (var _ in Script.SayWait(bravelix, "Hmm...\n(I guess this means I have to keep fighting Wayne and fixing this shit while they are gone.)")) { yield return _; }
            }
            else
            {
                // Yields one step with the value 1, then starts WaynePostFightConvo as a separate
                // script. This enumerator then ends, so the post-fight line comes from the new
                // script.
                yield return 1;

                Script.StartScript(WaynePostFightConvo(bravelix, wayne));
            }
        }

        /// <summary>
        /// Wayne's one-line post-fight response, started from the last branch of WayneJanitorConvo.
        /// </summary>
        public static IEnumerable<int> WaynePostFightConvo(Player bravelix, Dude wayne)
        {
            Script.SetupScene();

            foreach (var _ in Script.SayWait(wayne, "Asshole.")) { yield return _; }

            Script.CleanupScene();
        }

        /// <summary>
        /// The long intro plays only the first time; after that the short greeting plays. Both
        /// paths then chain into MarcyGiveGourdConvo.
        /// </summary>
        public static IEnumerable<int> MarcyConvo1(Player bravelix, Dude marcy)
        {
            Script.SetupScene(bravelix, marcy);

            // hadMarycIntroConvo1 is set only after all three intro lines have played. If the
            // script stops partway, the flag stays false and the long intro plays again next time.
            if (!hadMarycIntroConvo1)
            {
                foreach (var _ in Script.SayWait(marcy, "Hey, you're back. I thought you quit this place.")) { yield return _; }

                foreach (var _ in Script.SayWait(bravelix, "Eh... it's complicated. How's it been?")) { yield return _; }

                foreach (var _ in Script.SayWait(marcy, "Ugh. Wanda.\nDon't get me started.")) { yield return _; }

                hadMarycIntroConvo1 = true;
            }
            else
            {
                foreach (var _ in Script.SayWait(marcy, "Hey, man.")) { yield return _; }

                foreach (var _ in Script.SayWait(bravelix, "Hey.")) { yield return _; }
            }

            // The scene is cleaned up here, and MarcyGiveGourdConvo then sets up a new scene of
            // its own.
            Script.CleanupScene();

            // Starting the next script is the last statement, so MarcyConvo1 ends right after the
            // hand-off and the gourd conversation runs as its own script.
            Script.StartScript(MarcyGiveGourdConvo(bravelix, marcy));
        }

        /// <summary>
        /// Marcy's gourd hand-off. The lines always play in full, and only the progress update is
        /// conditional. It happens between "Take this." and Bravelix's reply, so the item sound
        /// falls at that point in the exchange.
        /// </summary>
        public static IEnumerable<int> MarcyGiveGourdConvo(Player bravelix, Dude marcy)
        {
            string[] choices = new string[2] { "Yeah.", "Not yet." };
            int chosenIndex = -1;
            Dialog.OnChoiceDelegate onChoice = (i) => { chosenIndex = i; };

            Script.SetupScene(bravelix, marcy);

            foreach(var _ in Script.SayWait(marcy, "Hey, you wanna fight Wayne again?")) { yield return _; }

            foreach(var _ in Script.SayWait(bravelix, "Sure. How do we do it?")) { yield return _; }

            foreach(var _ in Script.SayWait(marcy, "You have to hack his spoon.\nSee, fighting him isn't your problem.\nYou need to figure out how to turn his mind against himself.")) { yield return _; }

            foreach (var _ in Script.SayWait(bravelix, "...ok")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "Take this.")) { yield return _; }

            // Forward-only update. At GotGourdNap or any earlier stage, the item sound plays and
            // progress becomes GotGourdFight. At a later stage such as GotBookReadingTask, both
            // are skipped, so replaying the conversation never moves the story back. Casting to
            // int makes the comparison follow the enum's declared order.
            if ((int)Bravelix.progress <= (int)Bravelix.StoryProgress.GotGourdNap)
            {
                Sound.Play(BravelixTemplate.gotItemSound);

                Bravelix.progress = Bravelix.StoryProgress.GotGourdFight;
            }

            foreach (var _ in Script.SayWait(bravelix, "...what am I supposed to do with this?")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "Just...\nfigure out.")) { yield return _; }

            foreach (var _ in Script.SayWait(bravelix, "Uh... ok...")) { yield return _; }
        }

        /// <summary>
        /// Marcy's book-reading hint, four lines in a row from her. Here the progress update comes
        /// after the last line, not partway through as in the gourd conversation.
        /// </summary>
        public static IEnumerable<int> MarcyConvo2(Player bravelix, Dude marcy)
        {
            string[] choices = new string[2] { "Yeah.", "Not yet." };
            int chosenIndex = -1;
            Dialog.OnChoiceDelegate onChoice = (i) => { chosenIndex = i; };

            Script.SetupScene(bravelix, marcy);

            foreach (var _ in Script.SayWait(marcy, "Hey, do you wanna fight Wayne again?")) { yield return _; }

            foreach (var _ in Script.SayWait(bravelix, "Sure. How do we do it?")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "You have to hate him hard enough.")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "...I still haven't found the secret ingredient I need to make the spoon powerful enough yet...")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "...but I think maybe somebody can go through those books on Wayne's desk.")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "That's where I found the key to his spoon.\nIf that doesn't work, I don't know what to say.")) { yield return _; }

            foreach (var _ in Script.SayWait(bravelix, "G'ah.. ok..")) { yield return _; }

            // Moves GotGourdFight or any earlier stage to GotBookReadingTask and plays the item
            // sound. A later stage is left unchanged and makes no sound.
            if ((int)Bravelix.progress <= (int)Bravelix.StoryProgress.GotGourdFight)
            {
                Sound.Play(BravelixTemplate.gotItemSound);

                Bravelix.progress = Bravelix.StoryProgress.GotBookReadingTask;
            }
        }

        /// <summary>
        /// Marcy's follow-up after the spoon hack, with three prompts that all write into
        /// chosenIndex through one onChoice callback. Each if reads whatever value the callback
        /// last stored.
        /// </summary>
        public static IEnumerable<int> MarcyGiveSeed2Convo(Player bravelix, Dude marcy)
        {
            string[] choices = new string[2] { "Yeah.", "Not yet." };
            int chosenIndex = -1;
            Dialog.OnChoiceDelegate onChoice = (i) => { chosenIndex = i; };

            Script.SetupScene(bravelix, marcy);

            foreach (var _ in Script.SayWait(marcy, "You did it!\nHow did you hack his spoon?", onChoice, null, true, choices)) { yield return _; }
            // Index 0 adds the cereal-swap exchange. Index 1, or -1 if nothing was stored, goes
            // straight on to the next line.
            if (chosenIndex == 0)
            {
                foreach (var _ in Script.SayWait(bravelix, "I swapped his oat bran cereal with Fruit Loops.")) { yield return _; }

                foreach (var _ in Script.SayWait(marcy, "LOL. Dicks.")) { yield return _; }
            }
            foreach (var _ in Script.SayWait(marcy, "Anyway, once you swapped the bowl back, everything was fixed.", onChoice, null, true, choices)) { yield return _; }

            foreach (var _ in Script.SayWait(bravelix, "Thanks.")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "Wanda's here to check the schedule and make sure everything is ready for the upcoming sales.")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "It'll be a good chance to put her on the spot and get things changed here.")) { yield return _; }

            foreach (var _ in Script.SayWait(bravelix, "How am I supposed to do that?\nShes gonna fire me again.")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "You'll see.")) { yield return _; }
            foreach (var _ in Script.SayWait(marcy, "Just tell her she looks cute in her new uniform.", onChoice, null, true, choices)) { yield return _; }
            // Only index 1 adds Bravelix's objection and Marcy's reply. The value read here is the
            // latest one stored, so the cereal answer above does not affect this branch.
            if (chosenIndex == 1)
            {
                foreach (var _ in Script.SayWait(bravelix, "Don't make fun of me!")) { yield return _; }
                foreach (var _ in Script.SayWait(marcy, "I'm not, man.")) { yield return _; }
            }
            foreach (var _ in Script.SayWait(marcy, "BUT\nDon't make it too obvious.\nMake her think it's your idea.")) { yield return _; }

            foreach (var _ in Script.SayWait(bravelix, "Upp, ok.")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "Go find her in the store.")) { yield return _; }

            // Forward-only: GotBookReadingTask or earlier becomes GotBakeryTask.
            if ((int)Bravelix.progress <= (int)Bravelix.StoryProgress.GotBookReadingTask)
            {
                Sound.Play(BravelixTemplate.gotItemSound);

                Bravelix.progress = Bravelix.StoryProgress.GotBakeryTask;
            }
        }

        /// <summary>
        /// Marcy's line after being fired: a fixed sequence with no branches and no progress
        /// change.
        /// </summary>
        public static IEnumerable<int> MarcyConvo3(Player bravelix, Dude marcy)
        {
            Script.SetupScene(bravelix, marcy);

            foreach (var _ in Script.SayWait(marcy, "I can't believe she fired me.")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "...")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "And you got fired, too.")) { yield return _; }

            foreach (var _ in Script.SayWait(bravelix, "Makes you wonder...")) { yield return _; }

            foreach (var _ in Script.SayWait(marcy, "Yeah, I just hope this doesn't mean we can't win the next union election.")) { yield return _; }

            Script.CleanupScene();
        }

        /// <summary>
        /// Single line for Marcy that leaves progress unchanged.
        /// </summary>
        public static IEnumerable<int> MarcyConvo4(Player bravelix, Dude marcy)
        {
            Script.SetupScene(bravelix, marcy);

            foreach (var _ in Script.SayWait(marcy, "Narc.")) { yield return _; }

            Script.CleanupScene();
        }

        /// <summary>
        /// Dean's first conversation: four fixed lines with both speakers set up and no progress
        /// change.
        /// </summary>
        public static IEnumerable<int> DeanConvo1(Player bravelix, Dude dean)
        {
            Script.SetupScene(bravelix, dean);

            foreach (var _ in Script.SayWait(dean, "Garett, what's happening?")) { yield return _; }

            foreach (var _ in Script.SayWait(bravelix, "I'm coming back to work.")) { yield return _; }

            foreach (var _ in Script.SayWait(dean, "No shit. It's rough out there.\nBut it's rough in here, too.")) { yield return _; }

            foreach (var _ in Script.SayWait(dean, "Wanda's been on a tear.\nDon't get on the wrong side of that woman.")) { yield return _; }

            Script.CleanupScene();
        }

        /// <summary>
        /// Dean's second conversation, two lines from Dean alone.
        /// </summary>
        public static IEnumerable<int> DeanConvo2(Player bravelix, Dude dean)
        {
            Script.SetupScene(bravelix, dean);

            foreach (var _ in Script.SayWait(dean, "Jared, you heard somebody's been stealing?\nThat's unamerican, damnit.")) { yield return _; }

            foreach (var _ in Script.SayWait(dean, "My old man didn't take an ass full of shrapnel,\nso some punk could loot our merchandise.")) { yield return _; }

            Script.CleanupScene();
        }

        /// <summary>
        /// Dean's conversation after the firing. The choice variables are declared just before the
        /// single prompt. Index 0 gives the longer branch with the found-item sound, and any other
        /// value, including -1, gives the shorter one. Both paths rejoin at CleanupScene.
        /// </summary>
        public static IEnumerable<int> DeanConvo3(Player bravelix, Dude dean)
        {
            Script.SetupScene(bravelix, dean);

            foreach (var _ in Script.SayWait(dean, "Oh shit, G-Man.\nWanda had me move all of her shit.")) { yield return _; }

            foreach (var _ in Script.SayWait(dean, "She's been trying to fire you for weeks.\nShe finally did it.")) { yield return _; }

            string[] choices = new string[2] { "Yeah, it has.", "Eh..." };
            int chosenIndex = -1;
            Dialog.OnChoiceDelegate onChoice = (i) => { chosenIndex = i; };

            foreach (var _ in Script.SayWait(dean, "Feels like she's got the place to herself, doesn't it?", onChoice, null, true, choices)) { yield return _; }
            if (chosenIndex == 0)
            {
                // The found-item sound plays at the start of branch 0, before Bravelix speaks, and
                // no progress value is changed.
                Sound.Play(BravelixTemplate.foundItemSound);

                foreach (var _ in Script.SayWait(bravelix, "It's annoying...")) { yield return _; }

                foreach (var _ in Script.SayWait(bravelix, "Like nobody in charge is even watching this place?")) { yield return _; }

                foreach (var _ in Script.SayWait(dean, "Bro, I'm on break 30% of my shift and I'm still getting my work done.")) { yield return _; }

                foreach (var _ in Script.SayWait(dean, "Wanda's on my ass, all the time!\nShe's just got that way about her.")) { yield return _; }

                foreach (var _ in Script.SayWait(dean, "Thinks she's got a misaligned moral compass.")) { yield return _; }
            }
            else
            {
                foreach (var _ in Script.SayWait(bravelix, "It's annoying...\nwith nobody in charge.")) { yield return _; }

                foreach (var _ in Script.SayWait(dean, "Yeah, I know what you mean.")) { yield return _; }

                foreach (var _ in Script.SayWait(dean, "Wanda's on my ass all the time!\nWhy doesn't she care about other people?")) { yield return _; }
            }

            Script.CleanupScene();
        }

        /// <summary>
        /// Single line from Dean. Setup and cleanup still wrap it like the longer conversations.
        /// </summary>
        public static IEnumerable<int> DeanConvo4(Player bravelix, Dude dean)
        {
            Script.SetupScene(bravelix, dean);

            foreach (var _ in Script.SayWait(dean, "Heard you're a narc now, Josh.\nThat ain't cool.")) { yield return _; }

            Script.CleanupScene();
        }

        /// <summary>
        /// Trina's first conversation. One prompt decides between a short pointer to Wendel and a
        /// longer explanation, and neither branch changes progress.
        /// </summary>
        public static IEnumerable<int> TrinaConvo1(Player bravelix, Dude trina)
        {
            string[] choices = new string[2] { "Sure.", "Nah." };
            int chosenIndex = -1;
            Dialog.OnChoiceDelegate onChoice = (i) => { chosenIndex = i; };

            Script.SetupScene(bravelix, trina);

            foreach (var _ in Script.SayWait(trina, "Yo, Jared!\nDo me a favor -")) { yield return _; }

            // Index 0 ("Sure.") points Bravelix to Wendel; any other value, including -1 if nothing
            // was chosen, takes the longer branch.
            foreach (var _ in Script.SayWait(trina, "You always seem to need money,\nso why don't you wander over to the jewelry department.", onChoice, null, true, choices)) { yield return _; }

            if (chosenIndex == 0)
            {
                foreach (var _ in Script.SayWait(bravelix, "Sure.")) { yield return _; }

                foreach (var _ in Script.SayWait(trina, "Ask Wendel.")) { yield return _; }

                foreach (var _ in Script.SayWait(trina, "He might have some work you can do.")) { yield return _; }
            }
            else
            {
                foreach (var _ in Script.SayWait(bravelix, "I don't know...")) { yield return _; }

                foreach (var _ in Script.SayWait(trina, "Think about it.")) { yield return _; }

                foreach (var _ in Script.SayWait(trina, "...")) { yield return _; }

                foreach (var _ in Script.SayWait(trina, "If you wanna get back your old job,\nyou have to make Wanda think it was all her idea.")) { yield return _; }

                foreach (var _ in Script.SayWait(trina, "...")) { yield return _; }

                foreach (var _ in Script.SayWait(trina, "Wanda wants more sales?\nWell, she's gotta outsell all her friends.")) { yield return _; }

                foreach (var _ in Script.SayWait(trina, "If one the cashiers here gets the highest sales,\nyou get your job back.")) { yield return _;}
            }

            Script.CleanupScene();
        }

        /// <summary>
        /// Up to four nested prompts, all writing into the same chosenIndex. Example trace for
        /// answers 0, 0, 1: Bravelix's "...", then "Hello." and Trina's "Come on." prompt, then the
        /// apology branch, ending on "Whatever." and the look-at-me line. A non-zero answer at the
        /// hello prompt skips the nested prompts and gives the short refusal.
        /// </summary>
        public static IEnumerable<int> TrinaConvo2(Player bravelix, Dude trina)
        {
            string[] choices = new string[2] { "Yeah.", "Not yet." };
            int chosenIndex = -1;
            Dialog.OnChoiceDelegate onChoice = (i) => { chosenIndex = i; };

            Script.SetupScene(bravelix, trina);

            foreach (var _ in Script.SayWait(trina, "Hey, Jared.")) { yield return _; }

            foreach (var _ in Script.SayWait(trina, "You should come by my register\nwhile no customers are around.", onChoice, null, true, choices))  { yield return _; }
            // The answer to the register prompt only adds Bravelix's silent reply. The
            // conversation carries on the same way after it.
            if (chosenIndex == 0)
            {
                foreach (var _ in Script.SayWait(bravelix, "...")) { yield return _; }
            }

            foreach (var _ in Script.SayWait(trina, "You didn't seem interested in trying some free samples before,\nso I didn't get to tell you.")) { yield return _; }

            foreach (var _ in Script.SayWait(trina, "Let's hear you say hello.", onChoice, null, true, choices)) { yield return _; }
            if (chosenIndex == 0)
            {
                foreach (var _ in Script.SayWait(bravelix, "Hello.")) { yield return _; }
                foreach (var _ in Script.SayWait(trina, "Oh, Ha ha.")) { yield return _; }
                foreach (var _ in Script.SayWait(trina, "Come on.", onChoice, null, true, choices)) { yield return _; }
                // Index 0 at "Come on." leads to the side-note prompt and Trina's warning about
                // Wanda. Any other value gives the apology exchange.
                if (chosenIndex == 0)
                {
                    foreach (var _ in Script.SayWait(bravelix, "Eh...")) { yield return _; }
                    foreach (var _ in Script.SayWait(trina, "Side note:\nYour voice sounds weird.", onChoice, null, true, choices)) { yield return _; }
                    // The side-note prompt only adds "Ok." on index 0. The lines after it play
                    // whatever is chosen.
                    if (chosenIndex == 0)
                    {
                        foreach (var _ in Script.SayWait(bravelix, "Ok.")) { yield return _; }
                    }

                    foreach (var _ in Script.SayWait(trina, "Anyway.")) { yield return _; }
                    foreach (var _ in Script.SayWait(trina, "You should be careful around Wanda.")) { yield return _; }
                    foreach (var _ in Script.SayWait(trina, "If you talk like that around here,\nshe might not let you keep this job, either.")) { yield return _; }
                    foreach (var _ in Script.SayWait(bravelix, "Ugh...")) { yield return _; }
                    foreach (var _ in Script.SayWait(bravelix, "Come on?\nWhat the hell?")) { yield return _; }
                }
                else
                {
                    foreach (var _ in Script.SayWait(bravelix, "Sorry.\nMy friends and I use it ironically for the hell of it.")) { yield return _; }
                    foreach (var _ in Script.SayWait(trina, "Uh... yeah, don't do that at work, ok?\nBad vibes.")) { yield return _; }
                }
            }
            else
            {
                foreach (var _ in Script.SayWait(bravelix, "Eh...\nI dunno.")) { yield return _; }
            }
            // Every path through the branches above ends here, on the same two closing lines.
            foreach (var _ in Script.SayWait(trina, "Whatever.")) { yield return _;}
            foreach (var _ in Script.SayWait(trina, "But hey, look at me when you're talking to me.")) { yield return _; }

            Script.CleanupScene();
        }

        /// <summary>
        /// Trina offers samples through one prompt. The two branches rejoin at the closing line,
        /// and progress is not touched.
        /// </summary>
        public static IEnumerable<int> TrinaConvo3(Player bravelix, Dude trina)
        {
            string[] choices = new string[2] { "Yeah.", "Nah." };
            int chosenIndex = -1;
            Dialog.OnChoiceDelegate onChoice = (i) => { chosenIndex = i; };

            Script.SetupScene(bravelix, trina);

            foreach (var _ in Script.SayWait(trina, "Hey, Garrett...")) { yield return _; }

            foreach (var _ in Script.SayWait(trina, "You wanna try some free samples?", onChoice, null, true, choices)) { yield return _; }
            if (chosenIndex == 0)
            {
                foreach (var _ in Script.SayWait(bravelix, "Hell yeah.")) { yield return _; }
                foreach (var _ in Script.SayWait(trina, "Alright.")) { yield return _; }
            }
            else
            {
                foreach (var _ in Script.SayWait(bravelix, "I'm cool.")) { yield return _; }
                foreach (var _ in Script.SayWait(trina, "I thought so.")) { yield return _; }
                foreach (var _ in Script.SayWait(trina, "We don't want to be wasting your day after work.")) { yield return _; }
            }
            foreach (var _ in Script.SayWait(trina, "Just get out there, do your stuff, and keep up the good work.")) { yield return _; }

            Script.CleanupScene();
        }

        /// <summary>
        /// Single line from Trina with setup and cleanup around it.
        /// </summary>
        public static IEnumerable<int> TrinaConvo4(Player bravelix, Dude trina)
        {
            Script.SetupScene(bravelix, trina);

            foreach (var _ in Script.SayWait(trina, "I'd love to give you some free samples,\nbut these ones aren't for narcs.")) { yield return _; }

            Script.CleanupScene();
        }

        /// <summary>
        /// Fired by the counter trigger. The warning comes from Trina only when she is present and
        /// fully faded in; otherwise Bravelix says the line himself, in quotes.
        /// </summary>
        public static IEnumerable<int> BehindCounterScript(TriggerRegion trigger, object playerObject)
        {
            // The cast expects the trigger to pass the Player as its object. Any other runtime
            // type throws InvalidCastException here, before the scene is set up.
            Player bravelix = (Player)playerObject;
            Dude trina = AI.Get("Trina");

            Script.SetupScene();

            // Trina counts as present only when she exists and her fade is at least 1. A missing
            // Trina, or one still at a fade of 0.5, sends the line to Bravelix instead.
            bool hasTrina = trina != null && trina.fade >= 1f;
            if (hasTrina)
            {
                foreach (var _ in Script.SayWait(trina, "Sorry Bravelix, this area is for bakery and deli associates ONLY.")) { yield return _; }
            }
            else 
            {
                foreach (var _ in Script.SayWait(bravelix, "\"Sorry Bravelix, this area is for bakery and deli associates ONLY.\"")) { yield return _; }
            }

            // Unlike the fixed one-second wait in WayneJanitorConvo, this loop polls
            // hasDestination on every step, so cleanup waits until that flag turns false.
            bravelix.MoveToRefPoint(Map.GetRefPoint("main", "AwayFromCounterPoint"));
            while (bravelix.hasDestination)
            {
                yield return 0;
            }

            Script.CleanupScene();

            // The trigger event is turned back on only as the last step, after the walk-away and
            // the cleanup.
            trigger.triggerEvent.isEnabled = true;
        }

        /// <summary>
        /// Clock-out trigger. If CanLeaveWork is false, Bravelix says why and the script waits for
        /// that line to be dismissed. Otherwise he is asked whether to leave. Choosing 0 runs the
        /// exit transition and loads the next map. Every other outcome ends at the shared tail,
        /// which re-enables the trigger and ends the scene and interaction.
        /// </summary>
        public static IEnumerable<int> ClockoutTriggerScript(TriggerRegion trigger, object playerObject)
        {
            Player player = (Player)playerObject;
            Script.SetupScene();

            if (!CanLeaveWork())
            {
                // The reason given depends on whether Bravelix has reached ShowedUpAsJanitor yet.
                if ((int)Bravelix.progress >= (int)Bravelix.StoryProgress.ShowedUpAsJanitor)
                {
                    Dialog.SayAndContinue(player, "I can't leave yet. The work day isn't over.");
                }
                else
                {
                    Dialog.SayAndContinue(player, "I can't leave yet. I need to ask Wanda if I can have my job back.");
                }
                // SayAndContinue is followed by polling IsWaitingForContinue, so this branch does
                // not reach the shared tail until the line has been dismissed.
                while (Dialog.IsWaitingForContinue)
                {
                    yield return 0;
                }
            }
            else
            {
                string[] choices = new string[2] { "Yeah.", "Not yet." };
                int choiceIndex = -1;
                Dialog.OnChoiceDelegate onChoice = (i) => { choiceIndex = i; };

                // At NarcingOut3 or later, the question leaves out the mention of Dave.
                if ((int)Bravelix.progress >= (int)Bravelix.StoryProgress.NarcingOut3)
                {
                    Dialog.Say(player, "Time to go?");
                }
                else
                {
                    Dialog.Say(player, "Dave should be here soon. Time to go?");
                }

                // The choices are offered after the spoken question, and onChoice writes the
                // chosen index into choiceIndex.
                Dialog.OfferUnspokenChoices(choices, onChoice);

                // There is no timeout: the loop ends only when onChoice stores a value other than
                // -1.
                while (choiceIndex == -1)
                {
                    yield return 0;
                }

                // Only index 0 leaves work. "Not yet." skips this block and reaches the shared
                // tail below.
                if (choiceIndex == 0)
                {
                    Sound.Play(BravelixTemplate.jumboEntranceSound);
                    Sound.FadeOutAndStopMusic();

                    ScreenTransition.DoStandardScriptTransition();

                    // Waits for the transition to cover the screen, then one more second, before
                    // ending the scene and loading the next map.
                    while (ScreenTransition.IsNotFullyObscured)
                    {
                        yield return 0;
                    }

                    while (Script.Wait(1f))
                    {
                        yield return 0;
                    }

                    Script.CleanupScene();
                    player.EndInteract();

                    // The trigger is re-enabled and the interaction ended before LoadMap. The
                    // yield break then skips the shared tail, so those calls are not made a second
                    // time.
                    trigger.triggerEvent.isEnabled = true;

                    PlayGameState.Instance.LoadMap("daveCar");
                    yield break;
                }
            }

            trigger.triggerEvent.isEnabled = true;
            Script.CleanupScene();
            player.EndInteract();
        }

        /// <summary>
        /// Does all of its work on the first step and then ends with yield break, so it never
        /// yields a step to the runner. Every choice it makes reads Bravelix.progress.
        /// </summary>
        public static IEnumerable<int> TheJumbomartInitScript()
        {
            Sound.Play(BravelixTemplate.jumboEntranceSound);

            Sound.PlayNextMusic(false);

            // The flyer is visible only when progress equals GotUnionTask exactly, and hidden at
            // every other stage.
            Map.SetPlacementVisible("breakroom", "flyerModel", Bravelix.progress == Bravelix.StoryProgress.GotUnionTask);

            // Hidden from AtJumbomart2 on. Before that stage, this code leaves the mop bucket's
            // visibility as it is.
            if ((int)Bravelix.progress >= (int)Bravelix.StoryProgress.AtJumbomart2)
            {
                Map.SetPlacementVisible("main", "mopBucketModel", false);
            }
            // Exactly one of the two office chair models is hidden: officeChairLModel before
            // SawCamera, and officeChairModel from SawCamera on.
            if ((int)Bravelix.progress < (int)Bravelix.StoryProgress.SawCamera)
            {
                Map.SetPlacementVisible("office", "officeChairLModel", false);
            }
            else
            {
                Map.SetPlacementVisible("office", "officeChairModel", false);
            }

            // Each character is looked up by name and skipped if AI.Get returns null. The fade is
            // cut to 0 from the listed stage on and to 1 before it. For example, at GotCerealNap
            // or later Wayne is cut to 0, and at any earlier stage to 1.
            Dude oldBravelix = AI.Get("Old Bravelix");
            if (oldBravelix != null)
            {
                oldBravelix.CutToFadeValue((int)Bravelix.progress >= (int)Bravelix.StoryProgress.AtBreakRoom ? 0f : 1f);
            }

            Dude wayne = AI.Get("Wayne");
            if (wayne != null)
            {
                wayne.CutToFadeValue((int)Bravelix.progress >= (int)Bravelix.StoryProgress.GotCerealNap ? 0f : 1f);
            }

            Dude diane = AI.Get("Diane");
            if (diane != null)
            {
                diane.CutToFadeValue((int)Bravelix.progress >= (int)Bravelix.StoryProgress.GotBakeryTask ? 0f : 1f);
            }

            Dude wanda = AI.Get("Wanda");
            if (wanda != null)
            {
                // Written with the test reversed, but the mapping matches the ternaries above:
                // fade 1 below TooBusyToHelp, 0 from it on.
                float fade = (int)Bravelix.progress < (int)Bravelix.StoryProgress.TooBusyToHelp ? 1f : 0f;
                wanda.CutToFadeValue(fade);
            }

            Dude marcy, dean, trina;
            // At exactly GotUnionTask, Marcy, Dean and Trina are moved to the three break-room
            // points. Marcy's sitting loop plays only if the template animation is not null.
            if (Bravelix.progress == Bravelix.StoryProgress.GotUnionTask)
            {
                marcy = AI.Get("Marcy");
                dean = AI.Get("Dean");
                trina = AI.Get("Trina");

                if (marcy != null)
                {
                    marcy.TeleportToRefPoint(Map.GetRefPoint("breakroom", "BreakRoomPoint1"));
                    if (MarcyTemplate.sitL.anim != null)
                    {
                        marcy.PlayAnimation(MarcyTemplate.sitL.anim, LoopMode.Loop);
                    }
                }
                if (dean != null)
                {
                    dean.TeleportToRefPoint(Map.GetRefPoint("breakroom", "BreakRoomPoint2"));
                }
                if (trina != null)
                {
                    trina.TeleportToRefPoint(Map.GetRefPoint("breakroom", "BreakRoomPoint3"));
                }
            }

            // From GotNarcTask on, each of the three whose fired flag is set is cut to fade 0. The
            // lookups are repeated because the earlier block runs only at GotUnionTask, and C#
            // requires the variables to be assigned before use.
            if ((int)Bravelix.progress >= (int)Bravelix.StoryProgress.GotNarcTask)
            {
                marcy = AI.Get("Marcy");
                dean = AI.Get("Dean");
                trina = AI.Get("Trina");

                if (Bravelix.marcyFired && marcy != null)
                {
                    marcy.CutToFadeValue(0f);
                }

                if (Bravelix.trinaFired && trina != null)
                {
                    trina.CutToFadeValue(0f);
                }

                if (Bravelix.deanFired && dean != null)
                {
                    dean.CutToFadeValue(0f);
                }
            }

            // Runs after all the visibility and fade changes above, so the scene it starts finds
            // the map already arranged. It matches exact progress values, so at most one scene
            // starts and any other stage starts none.
            switch (Bravelix.progress)
            {
                case Bravelix.StoryProgress.AtJumbomart1:
                    Script.StartScript(OldBravelixIntro());
                    break;
                case Bravelix.StoryProgress.HadDaveMeganTalk:
                    Script.StartScript(WandaMeetScene());
                    break;
                case Bravelix.StoryProgress.DaveOutFrontDay6:
                    Script.StartScript(StartTrickDianeTaskScene());
                    break;
                case Bravelix.StoryProgress.DaveOutFrontDay7:
                    Script.StartScript(StartBustingUnionTaskScene());
                    break;
            }

            yield break;
        }
    }
}
