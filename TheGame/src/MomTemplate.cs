/*
 * Drives Mom, a non-player character whose dialogue follows story progress. When the player
 * interacts, the nested Talk handler reads Bravelix.progress and whether Bravelix can go to sleep.
 * It then walks a ladder of ordered progress checks and starts at most one coroutine script for
 * the matching day and time of day. Most day scripts play a full conversation once, set a static
 * flag at the end, and on later calls play a single short line. TeleportToDefault places and
 * animates Mom for the current moment and sets the shared isMomAsleep flag, which Talk checks
 * before anything else. All conversation state lives in static fields, so every Mom instance
 * shares it and it outlasts any one spawn.
 */
using Clunky;
using System.IO;

namespace TheGame
{
    /// <summary>
    /// Configures each spawned Mom dude. The constructor hands the base the name and the sit
    /// animations, and SetupForSpawn attaches the Talk handler that picks her dialogue.
    /// </summary>
    public class MomTemplate : NonPlayerDudeTemplate
    {
        /// <summary>
        /// Shared by every Mom instance. Within this class only TeleportToDefault writes it: it is
        /// cleared on each call and set to true only in the late-night branch. While it is true,
        /// Talk.OnInteract plays only the sleeping line and skips every story check.
        /// </summary>
        public static bool isMomAsleep = false;
        /// <summary>
        /// Index order does not matter to callers, which look up entries by direction: Back is the
        /// breakfast-table pose and Front is the couch pose.
        /// </summary>
        public static Locomotion.DirectionalAnim[] sitAnims = new Locomotion.DirectionalAnim[2]
        {
           new Locomotion.DirectionalAnim(Path.Combine("lily","sitFAnim"), Locomotion.AnimDirection.Back, false, false),
           new Locomotion.DirectionalAnim(Path.Combine("lily","sitRAnim"), Locomotion.AnimDirection.Front, false, false)
        };
        /// <summary>
        /// Looped while Mom lies in bed in the late-night branch of TeleportToDefault. It is not
        /// passed to the base constructor, so AcquireAssets and ReleaseAssets handle it explicitly.
        /// </summary>
        public static Locomotion.DirectionalAnim sleepAnim = new Locomotion.DirectionalAnim(Path.Combine("lily", "sleepAnim"), Locomotion.AnimDirection.Left, false, false);

        /// <summary>
        /// -1 means the first-day talk has not reached an ending yet. 0 means Bravelix gave in after
        /// the first reply, and 1 means he argued all the way through. Choosing "Okay, Mom." at the
        /// very first prompt leaves it at -1, so that conversation replays in full.
        /// </summary>
        private static int momDay1PreGameResult = -1;
        /// <summary>
        /// Each finished flag below guards one day's full conversation. While it is false the full
        /// dialogue plays, and the script sets it to true only on a path that runs to its end. A
        /// script that is not driven to completion therefore leaves the flag false, and the
        /// conversation replays. The flags are static and this class only ever sets them to true,
        /// so once a conversation is done its short follow-up line plays for the rest of the run.
        /// </summary>
        private static bool finishedMomDay3PreGameConvo = false;
        private static bool finishedMomDay3PostGameConvo = false;
        private static bool finishedMomDay4PostWorkConvo = false;
        private static bool finishedMomDay4PostGameConvo = false;
        private static bool finishedMomDay5PreWorkConvo = false;
        private static bool finishedMomDay5PostWorkConvo = false;
        private static bool finishedMomDay5PostGameConvo = false;
        private static bool finishedMomDay6PreWorkConvo = false;
        private static bool finishedMomDay6PostWorkConvo = false;
        private static bool finishedMomDay6PostGameConvo = false;
        private static bool finishedMomDay7PreWorkConvo = false;
        private static bool finishedMomDay7PostWorkConvo = false;
        private static bool finishedMomDay9PreGameConvo = false;
        private static bool finishedMomDay9PostGameConvo = false;
        private static bool finishedMomDay10PostWorkConvo = false;
        private static bool finishedMomDay11Convo = false;

        /// <summary>
        /// Interaction handler attached to each spawned Mom by SetupForSpawn. Its dude field is the
        /// Mom being talked to, and it is passed on to the scripts.
        /// </summary>
        public class Talk : Talky
        {
            /// <summary>
            /// Chooses the script by walking story progress from earliest to latest. Most checks
            /// test only an upper bound and rely on earlier blocks having returned for all lower
            /// progress. The order of the blocks therefore matters, and the StoryProgress values
            /// must compare in story order. Example: progress between SixthDayStarted and
            /// SeventhDayStarted fails every earlier check and starts MomDay5PreWorkConvo.
            /// </summary>
            public override void OnInteract(Player player)
            {
                // Called before any branch, so it runs even on the paths that start no script.
                dude.EndInteract();
                Dude mom = dude;
                Player bravelix = player;

                bool hasSleptToday = false;
                // canGoToSleep splits each day into before and after the game. While Bravelix cannot
                // sleep yet, the pre-game or post-work talk plays, and once he can, the post-game
                // talk plays. hasSleptToday is read but not used here.
                bool canGoToSleep = Bravelix.CanGoToSleep(out hasSleptToday);

                // Checked before any progress test. While Mom is asleep, each day's talk is
                // replaced by the sleeping line, and no conversation flag or Day 1 result changes.
                if (isMomAsleep)
                {
                    Script.StartScript(MomAsleepScript(player, mom));
                    return;
                }

                // Day 1
                if (Bravelix.progress < Bravelix.StoryProgress.SecondDayStarted)
                {
                    if (!canGoToSleep)
                    {
                        // Taken for every Day 1 interaction before the game. After the first full
                        // run, MomDay1PreGameConvo replays only a short line chosen by the stored
                        // result.
                        Script.StartScript(MomDay1PreGameConvo(bravelix, mom));
                        return;
                    }
                    // After the game, the same two reminders play on every call, because
                    // MomDay1PostGameConvo keeps no flag.
                    Script.StartScript(MomDay1PostGameConvo(bravelix, mom));
                    return;
                }
                
                // Day 2
                if (Bravelix.progress == Bravelix.StoryProgress.SecondDayStarted)
                {
                    // Exactly at SecondDayStarted, the house level's Isaac introduction runs
                    // instead of a Mom conversation, with Mom passed in as its dude.
                    Script.StartScript(TheHouseLevel.IsaacIntro(player, dude));
                    return;
                }
                if (Bravelix.progress < Bravelix.StoryProgress.ThirdDayStarted)
                {
                    // Between SecondDayStarted and ThirdDayStarted, talking to Mom starts nothing
                    // until progress reaches MetIsaac. Before that, the branch returns without a
                    // script.
                    if (Bravelix.progress >= Bravelix.StoryProgress.MetIsaac)
                    {
                        Script.StartScript(MomDay2Convo(player, dude));
                    }
                    return;
                }
                
                // Day 3
                if (Bravelix.progress == Bravelix.StoryProgress.ThirdDayStarted)
                {
                    // Exactly at ThirdDayStarted, the house level's podcast scene runs. It takes
                    // neither the player nor Mom.
                    Script.StartScript(TheHouseLevel.MomPodcastScene());
                    return;
                }
                if (Bravelix.progress < Bravelix.StoryProgress.FourthDayStarted)
                {
                    if (!canGoToSleep)
                    {
                        Script.StartScript(MomDay3PreGameConvo(player, dude));
                        return;
                    }
                    Script.StartScript(MomDay3PostGameConvo(player, dude));
                    return;
                }
                
                // Day 4
                if (Bravelix.progress < Bravelix.StoryProgress.FifthDayStarted)
                {
                    // For all progress from FourthDayStarted up to FifthDayStarted, Mom starts the
                    // house level's RideWithDave scene instead of talking.
                    Script.StartScript(TheHouseLevel.RideWithDave());
                    return;
                }
                // The day labels are offset from the progress names here. The range from
                // FifthDayStarted up to SixthDayStarted holds the Day 4 after-work and after-game
                // talks, split by canGoToSleep.
                if (Bravelix.progress < Bravelix.StoryProgress.SixthDayStarted)
                {
                    if (!canGoToSleep)
                    {
                        Script.StartScript(MomDay4PostWorkConvo(player, dude));
                        return;
                    }
                    Script.StartScript(MomDay4PostGameConvo(player, dude));
                    return;
                }

                // Day 5
                if (Bravelix.progress < Bravelix.StoryProgress.SeventhDayStarted)
                {
                    // Progress from SixthDayStarted up to SeventhDayStarted gives the Day 5
                    // morning talk. That talk has no canGoToSleep split.
                    Script.StartScript(MomDay5PreWorkConvo(player, dude));
                    return;
                }
                // The range up to EighthDayStarted splits on canGoToSleep into the Day 5
                // after-work and after-game talks.
                if (Bravelix.progress < Bravelix.StoryProgress.EighthDayStarted)
                {
                    if (!canGoToSleep)
                    {
                        Script.StartScript(MomDay5PostWorkConvo(player, dude));
                        return;
                    }
                    Script.StartScript(MomDay5PostGameConvo(player, dude));
                    return;
                }

                // Day 6
                if (Bravelix.progress < Bravelix.StoryProgress.NinethDayStarted)
                {
                    // Day 6 follows the same pattern as Day 5. The morning talk covers progress
                    // below NinethDayStarted, then the after-work or after-game talk covers
                    // progress up to TenthDayStarted.
                    Script.StartScript(MomDay6PreWorkConvo(player, dude));
                    return;
                }
                if (Bravelix.progress < Bravelix.StoryProgress.TenthDayStarted)
                {
                    if (!canGoToSleep)
                    {
                        Script.StartScript(MomDay6PostWorkConvo(player, dude));
                        return;
                    }
                    Script.StartScript(MomDay6PostGameConvo(player, dude));
                    return;
                }

                // Day 7
                if (Bravelix.progress < Bravelix.StoryProgress.EleventhDayStarted)
                {
                    Script.StartScript(MomDay7PreWorkConvo(player, dude));
                    return;
                }
                // Day 7 has no after-game variant. Up to TwelfthDayStarted the after-work talk
                // plays whether or not Bravelix can sleep.
                if (Bravelix.progress < Bravelix.StoryProgress.TwelfthDayStarted)
                {
                    Script.StartScript(MomDay7PostWorkConvo(player, dude));
                    return;
                }

                // Day 8
                if (Bravelix.progress < Bravelix.StoryProgress.SeventeenthDayStarted)
                {
                    // Once Winkali.progress has reached TwentyEigthDayStarted, this block returns
                    // without starting anything for the whole Day 8 range.
                    if (Winkali.progress < Winkali.StoryProgress.TwentyEigthDayStarted)
                    {
                        // Below FifteenDayStarted, Mom starts the house level's second gardening
                        // scene. From FifteenDayStarted up to SeventeenthDayStarted she says the
                        // Day 8 line instead.
                        if (Bravelix.progress < Bravelix.StoryProgress.FifteenDayStarted)
                        {
                            Script.StartScript(TheHouseLevel.DoGardening2Scene());
                            return;
                        }
                        Script.StartScript(MomDay8PreGameConvo(player, dude));
                        return;
                    }
                    return;
                }

                // Day 9
                if (Bravelix.progress < Bravelix.StoryProgress.EighteenthDayStarted)
                {
                    // Day 9 splits on canGoToSleep up to EighteenthDayStarted, like the earlier
                    // game days.
                    if (!canGoToSleep)
                    {
                        Script.StartScript(MomDay9PreGameConvo(player, dude));
                        return;
                    }
                    Script.StartScript(MomDay9PostGameConvo(player, dude));
                    return;
                }

                // Day 10
                if (Bravelix.progress < Bravelix.StoryProgress.NineteenDayStarted)
                {
                    // Day 10 has a morning talk below NineteenDayStarted and an after-work talk up
                    // to TwentyDayStarted. Neither depends on canGoToSleep.
                    Script.StartScript(MomDay10PreWorkConvo(player, dude));
                    return;
                }
                if (Bravelix.progress < Bravelix.StoryProgress.TwentyDayStarted)
                {
                    Script.StartScript(MomDay10PostWorkConvo(player, dude));
                    return;
                }

                // All progress at or beyond TwentyDayStarted falls through to here, so the Day 11
                // talk plays from then on.
                Script.StartScript(MomDay11Convo(player, dude));
            }
        }

        /// <summary>
        /// Registers the name "Mom", which TeleportToDefault later looks up with AI.Get, and hands
        /// both sit poses to the base.
        /// </summary>
        public MomTemplate() : base("Mom", sitAnims, null, null)
        {

        }

        public override void AcquireAssets()
        {
            // Base assets are acquired before sleepAnim, and ReleaseAssets works in the reverse
            // order.
            base.AcquireAssets();
            Acquire(ref sleepAnim);
        }

        public override void ReleaseAssets()
        {
            // Releases sleepAnim before calling the base, the reverse of the order in
            // AcquireAssets.
            Release(ref sleepAnim);
            base.ReleaseAssets();
        }

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);
            // These assignments come after the base setup, so the values set here are the ones the
            // dude keeps.
            dude.isAnimDirectional = false;
            // Each spawned Mom gets its own Talk instance. All the dialogue state that Talk reads
            // is static, so every instance behaves the same.
            dude.myTalky = new Talk();
            dude.color = Color.Cyan;
        }

        /// <summary>
        /// Places Mom for the current moment. The checks run in priority order: the last day, then
        /// late night, then the morning before Bravelix is ready to play, then the afternoon by
        /// default. Nothing happens if no dude named "Mom" exists.
        /// </summary>
        public static void TeleportToDefault()
        {
            // Looks Mom up by the name given to the base constructor. If no Mom is spawned, the
            // method returns before touching isMomAsleep.
            Dude mom = AI.Get("Mom");
            if (mom == null) return;
            // Cleared on every call that finds Mom, so only the late-night branch below leaves her
            // marked asleep.
            isMomAsleep = false;

            // Last day, naptime
            if (Winkali.progress >= Winkali.StoryProgress.FourtyEigthDayStarted)
            {
                // On the last day, Mom's fade value is cut to 0 and the method returns. Her
                // position and animation stay as they were, and she is not marked asleep.
                mom.CutToFadeValue(0.0f);
                return;
            }

            // Late night, everyone asleep
            if (TheGaryverse.IsLateNightInRealLife())
            {
                // Checked before the breakfast and couch placements, so late night takes priority
                // over both. Only the last-day check comes before it.
                mom.TeleportToRefPoint(Map.GetRefPoint("Floor2", "BedPoint1"));
                mom.PlayAnimation(sleepAnim.anim, LoopMode.Loop);
                // With this set, the next interaction with Mom plays MomAsleepScript instead of
                // any day's talk.
                isMomAsleep = true;
                return;
            }

            // Morning, sit with Bravelix for breakfast
            BravelixDay bravelixDay = Bravelix.GetCurrentDay();
            // The breakfast seat applies only when a current day exists and progress is still
            // below that day's readyToPlay step. A null day goes straight to the couch. Example:
            // while progress is short of today's readyToPlay, Mom sits at TableSeat1; once
            // progress reaches it, the next call puts her on Couch1.
            if (bravelixDay != null && Bravelix.progress < bravelixDay.readyToPlay)
            {
                mom.TeleportToRefPoint(Map.GetRefPoint("Floor1", "TableSeat1"));
                mom.PlayAnimation(Locomotion.GetDirectionalAnim(sitAnims, Locomotion.AnimDirection.Back).anim, LoopMode.Loop);
                return;
            }

            // Afternoon, sit in living room and relax
            mom.TeleportToRefPoint(Map.GetRefPoint("Floor1", "Couch1"));
            mom.PlayAnimation(Locomotion.GetDirectionalAnim(sitAnims, Locomotion.AnimDirection.Front).anim, LoopMode.Loop);
            // Places Mom's draw plane relative to the couch on Floor1. Only the couch branch of
            // this method does this.
            mom.SetCustomDrawPlaneInFrontOf("Floor1", "couch");
        }

        /// <summary>
        /// Used on every day while isMomAsleep is true. It writes no flag, so the sleeping line
        /// repeats on each interaction.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomAsleepScript(Player bravelix, Dude mom)
        {
            // Each Script helper is an iterator. The foreach below yields once for every step of
            // SayWait, so this outer script advances in step with the line until SayWait finishes.
            Script.SetupScene(bravelix, mom);
            // You look at your sleeping mom
            foreach (int step in Script.SayWait(bravelix, "She's sleeping.", null))
                yield return 0;
            // In this class, every path through a script calls CleanupScene once after SetupScene
            // before the script ends.
            Script.CleanupScene();
        }

        /// <summary>
        /// Day 1 before-game talk. Until momDay1PreGameResult holds an ending, the full argument
        /// runs; after that, only a single line chosen by the stored result plays.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay1PreGameConvo(Player bravelix, Dude mom)
        {
            if (momDay1PreGameResult != -1)
            {
                // Only 0 gets the first line. Any other value except -1, including 1, falls
                // through to the second line.
                if (momDay1PreGameResult == 0)
                {
                    Script.SetupScene();
                    foreach (int step in Script.SayWait(mom,
                        "It's true. You're a better person than you think.", null))
                        yield return 0;
                    Script.CleanupScene();
                    yield break;
                }
                Script.SetupScene();
                foreach (int step in Script.SayWait(mom,
                    "You don't even know what a good person you are.", null))
                    yield return 0;
                Script.CleanupScene();
                yield break;
            }
            // The full conversation is a chain of up to three choices. At each one, index 0 is
            // "Okay, Mom." and ends the scene, while index 1 carries the argument on.
            Script.SetupScene(bravelix, mom);
            foreach (int step in Script.SayChoose(mom,
                "Bravelix, you know you're better than you think you are.",
                new string[] { "Okay, Mom.", "If I knew it, it wouldn't be true anymore." }))
                yield return 0;
            // Ends without writing momDay1PreGameResult, unlike the exits at the later prompts.
            if (Script.chooseIndex == 0)
            {
                Script.CleanupScene();
                yield break;
            }
            // Mom says he is right but not in the way he thinks.
            foreach (int step in Script.SayChoose(mom,
                "But it is true! It's more true than you know!",
                new string[] { "Okay, Mom.", "It might be true, but..." }))
                yield return 0;
            if (Script.chooseIndex == 0)
            {
                // Giving in at the second or the third prompt both record 0. Trace: choosing index
                // 1 and then index 0 here stores 0, so the next pre-game talk says only the
                // "better person" line.
                momDay1PreGameResult = 0;
                Script.CleanupScene();
                yield break;
            }
            foreach (int step in Script.SayWait(bravelix,
                "I'm saying if I knew how true it was,\nit wouldn't be true anymore.", null))
                yield return 0;
            foreach (int step in Script.SayChoose(mom,
                "You don't know what you're saying anymore.",
                new string[] { "Okay, Mom.", "I know what I'm saying!" }))
                yield return 0;
            if (Script.chooseIndex == 0)
            {
                momDay1PreGameResult = 0;
                Script.CleanupScene();
                yield break;
            }
            // Mom says he's so out of it, he doesn't even know it anymore
            foreach (int step in Script.SayChoose(mom,
                "Listen to yourself. You don't know.\nYou just don't know.",
                new string[] { "Okay, Mom." }))
                yield return 0;
            // Reached only after choosing index 1 at all three earlier prompts. The last prompt
            // offers a single option, so no index check comes before this write.
            momDay1PreGameResult = 1;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// Plays the same two reminders on every call. No flag is kept.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay1PostGameConvo(Player bravelix, Dude mom)
        {
            Script.SetupScene(bravelix, mom);
            foreach (int step in Script.SayWait(mom,
                "Don't stay up too late.", null))
                yield return 0;
            foreach (int step in Script.SayWait(mom,
                "You promised your sister you would watch Isaac tomorrow.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// Keeps no flag, so it repeats on each Day 2 interaction from MetIsaac until
        /// ThirdDayStarted.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay2Convo(Player bravelix, Dude mom)
        {
            Script.SetupScene(bravelix, mom);
            // Mom asks if he had a good day with Isaac
            foreach (int step in Script.SayWait(mom,
                "Wasn't today a nice day?\nI bet you and Isaac had a lot of fun.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// The usual once-then-repeat shape: the six-line exchange plays while
        /// finishedMomDay3PreGameConvo is false, then one short line plays on later calls.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay3PreGameConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay3PreGameConvo)
            {
                Script.SetupScene(bravelix, mom);
                foreach (int step in Script.SayWait(mom,
                    "Don't worry so much, honey.\nIt's bad for you.", null))
                    yield return 0;
                foreach (int step in Script.SayWait(bravelix,
                    "If the world is ending soon,\nthen why does it matter?", null))
                    yield return 0;
                // your ETERNAL SOUL
                foreach (int step in Script.SayWait(mom,
                    "Worrying is bad for your ETERNAL SOUL, Bravelix.", null))
                    yield return 0;
                // what? will I get wrinkles?
                foreach (int step in Script.SayWait(bravelix, "Will my soul get wrinkles or something?", null))
                    yield return 0;
                // You're trying to be smart again
                foreach (int step in Script.SayWait(mom, "Don't get smart with me!", null))
                    yield return 0;
                // Sorry
                foreach (int step in Script.SayWait(bravelix, "Sorry.", null))
                    yield return 0;
                Script.CleanupScene();
                // Set after CleanupScene, so it becomes true only when the iterator is driven past
                // the last line.
                finishedMomDay3PreGameConvo = true;
                yield break;
            }
            Script.SetupScene();
            foreach (int step in Script.SayWait(mom,
                "Don't worry, honey.\nJesus is coming for us.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// Plays Mom's dream story once. Later calls give only her going-to-bed line, the same line
        /// the Day 4 after-game talk repeats.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay3PostGameConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay3PostGameConvo)
            {
                Script.SetupScene(bravelix, mom);
                // woke up
                foreach (int step in Script.SayWait(mom,
                    "Huh? Oh, I dozed off.", null))
                    yield return 0;
                // told Bravelix about her dream
                foreach (int step in Script.SayWait(mom,
                    "I had a dream that we were diving down, down into a deep, dark lake.", null))
                    yield return 0;
                // and at the bottom?
                foreach (int step in Script.SayWait(mom,
                    "When we got to the floor of the lake,\nthe cold water pressed on me from all directions.", null))
                    yield return 0;
                foreach (int step in Script.SayWait(mom,
                    "It was such a depressing place.\nIsn't that weird?", null))
                    yield return 0;
                // Yeah, that is weird
                foreach (int step in Script.SayWait(bravelix,
                    "Yeah... that is weird.", null))
                    yield return 0;
                Script.CleanupScene();
                finishedMomDay3PostGameConvo = true;
                yield break;
            }
            Script.SetupScene();
            foreach (int step in Script.SayWait(mom,
                "Don't mind me. I'm going to bed soon.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        public static System.Collections.Generic.IEnumerable<int> MomDay4PostWorkConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay4PostWorkConvo)
            {
                // The answer to the work question is never read. Both choices lead to the same two
                // lines.
                Script.SetupScene(bravelix, mom);
                // How was work?
                foreach (int step in Script.SayChoose(mom,
                    "How was work, honey?",
                    new string[] { "It was fine.", "I don't want to talk about it." }))
                    yield return 0;
                // They should watch out for you.
                foreach (int step in Script.SayWait(mom,
                    "They should watch out for you.\nI bet you'll be running that place soon.", null))
                    yield return 0;
                // if the world wasn't about to end
                foreach (int step in Script.SayWait(mom,
                    "I mean, if the world wasn't about to end.", null))
                    yield return 0;
                Script.CleanupScene();
                finishedMomDay4PostWorkConvo = true;
                yield break;
            }
            Script.SetupScene();
            foreach (int step in Script.SayWait(mom,
                "You'll find a nice job in heaven, sweety.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        public static System.Collections.Generic.IEnumerable<int> MomDay4PostGameConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay4PostGameConvo)
            {
                Script.SetupScene(bravelix, mom);
                foreach (int step in Script.SayChoose(mom,
                    "Do you remember how much you liked dinosaurs?\nYou could be a dino-scientist, you know?",
                    new string[] { "I still like dinosaurs.", "I can't go back to school." }))
                    yield return 0;
                // Index 0 gets a three-line exchange and index 1 a two-line one. Either way, the
                // flag is set below.
                if (Script.chooseIndex == 0)
                {
                    foreach (int step in Script.SayWait(mom,
                        "You should write a letter to Yale about dinosaurs.\nThey might be interested.", null))
                        yield return 0;
                    // They're not interested, Mom.
                    foreach (int step in Script.SayWait(bravelix,
                        "They're not interested, Mom.", null))
                        yield return 0;
                    // You never know!
                    foreach (int step in Script.SayWait(mom,
                        "You never know!", null))
                        yield return 0;
                }
                else if (Script.chooseIndex == 1)
                {
                    // Remember, I was a bad student?
                    foreach (int step in Script.SayWait(bravelix,
                        "I was an awful student, remember?", null))
                        yield return 0;
                    // God's plan
                    foreach (int step in Script.SayWait(mom,
                        "Yeah. School was not God's plan for you.", null))
                        yield return 0;
                }
                Script.CleanupScene();
                finishedMomDay4PostGameConvo = true;
                yield break;
            }
            Script.SetupScene();
            foreach (int step in Script.SayWait(mom,
                "Don't mind me. I'm going to bed soon.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// Plays the childhood exchange once, then repeats a single line that echoes its theme.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay5PreWorkConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay5PreWorkConvo)
            {
                Script.SetupScene(bravelix, mom);
                foreach (int step in Script.SayWait(mom,
                    "I'm so proud of my little boy,\nall grown up!", null))
                    yield return 0;
                foreach (int step in Script.SayWait(bravelix,
                    "Thanks, Mom.", null))
                    yield return 0;
                foreach (int step in Script.SayWait(mom,
                    "You used to cry all the time.\nRemember?", null))
                    yield return 0;
                foreach (int step in Script.SayWait(bravelix,
                    "I didn't cry all the time.", null))
                    yield return 0;
                // even cried over the silliest things
                foreach (int step in Script.SayWait(mom,
                    "You cried over the silliest things.\nNow look at you!", null))
                    yield return 0;
                Script.CleanupScene();
                finishedMomDay5PreWorkConvo = true;
                yield break;
            }
            Script.SetupScene();
            // you're a big boy now
            foreach (int step in Script.SayWait(mom,
                "You're all grown up,\nbut you're still my baby boy.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// The bruise exchange plays once. Afterwards Mom repeats her "horsing around" line.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay5PostWorkConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay5PostWorkConvo)
            {
                Script.SetupScene(bravelix, mom);
                foreach (int step in Script.SayWait(mom,
                    "Bravelix! Is that a bruise?", null))
                    yield return 0;
                foreach (int step in Script.SayWait(bravelix,
                    "Uh... maybe?", null))
                    yield return 0;
                foreach (int step in Script.SayWait(mom,
                    "You better not be horsing around with\nthose weird friends of yours.", null))
                    yield return 0;
                // What does "horsing around" mean?
                foreach (int step in Script.SayWait(bravelix,
                    "I don't even know what that means.", null))
                    yield return 0;
                Script.CleanupScene();
                finishedMomDay5PostWorkConvo = true;
                yield break;
            }
            Script.SetupScene();
            foreach (int step in Script.SayWait(mom,
                "You're too old to be horsing around.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        public static System.Collections.Generic.IEnumerable<int> MomDay5PostGameConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay5PostGameConvo)
            {
                Script.SetupScene(bravelix, mom);
                // Don't talk to the devil.
                foreach (int step in Script.SayChoose(mom,
                    "Bravelix, you're not talking to the devil, are you?",
                    new string[] { "Nope.", "The devil's not real.", "You mean Dave?" }))
                    yield return 0;
                // Each of the three answers has its own reply. All three end on the same warning
                // phrase, which is also the repeat line afterwards.
                if (Script.chooseIndex == 0)
                {
                    foreach (int step in Script.SayWait(mom,
                        "Good. You better watch out.", null))
                        yield return 0;
                }
                else if (Script.chooseIndex == 1)
                {
                    foreach (int step in Script.SayWait(mom,
                        "That's what the devil wants you to think.\nYou better watch out.", null))
                        yield return 0;
                }
                else if (Script.chooseIndex == 2)
                {
                    foreach (int step in Script.SayWait(mom,
                        "I'm not joking. You better watch out.", null))
                        yield return 0;
                }
                Script.CleanupScene();
                finishedMomDay5PostGameConvo = true;
                yield break;
            }
            Script.SetupScene();
            foreach (int step in Script.SayWait(mom,
                "You better watch out.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        public static System.Collections.Generic.IEnumerable<int> MomDay6PreWorkConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay6PreWorkConvo)
            {
                Script.SetupScene(bravelix, mom);
                // Rise and shine.
                foreach (int step in Script.SayChoose(mom,
                    "Rise and shine, Bravelix!",
                    new string[] { "Something weird is happening...", "I gotta go." }))
                    yield return 0;
                // Only the first answer opens the longer exchange. The second gets one line, which
                // is also the repeat line on later calls.
                if (Script.chooseIndex == 0)
                {
                    foreach (int step in Script.SayWait(bravelix,
                        "The video game I'm playing is like a mirror of my life.", null))
                        yield return 0;
                    // That's nice.
                    foreach (int step in Script.SayWait(mom,
                        "That's nice, honey.", null))
                        yield return 0;
                    // Do you believe me?
                    foreach (int step in Script.SayWait(bravelix,
                        "Do you believe me?", null))
                        yield return 0;
                    foreach (int step in Script.SayWait(mom,
                        "God speaks to us in mysterious ways.", null))
                        yield return 0;
                    foreach (int step in Script.SayWait(bravelix,
                        "You say everything is God.", null))
                        yield return 0;
                    // Everything is God.
                    foreach (int step in Script.SayWait(mom,
                        "Everything IS God!", null))
                        yield return 0;
                    foreach (int step in Script.SayWait(bravelix,
                        "I don't think God makes video games.", null))
                        yield return 0;
                    // How do you know what God makes
                    foreach (int step in Script.SayWait(mom,
                        "How do you know what God makes?\nAre you his accountant?", null))
                        yield return 0;
                }
                else if (Script.chooseIndex == 1)
                {
                    // Have a good day at work!
                    foreach (int step in Script.SayWait(mom,
                        "Have a good day at work!", null))
                        yield return 0;
                }
                Script.CleanupScene();
                finishedMomDay6PreWorkConvo = true;
                yield break;
            }
            Script.SetupScene();
            // Have a good day at work!
            foreach (int step in Script.SayWait(mom,
                "Have a good day at work!", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// Plays the praying exchange once, then only Mom's short praying line.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay6PostWorkConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay6PostWorkConvo)
            {
                Script.SetupScene(bravelix, mom);
                // Praying, you know I've been praying for you every day.
                foreach (int step in Script.SayWait(mom,
                    "Bravelix, you know I've been praying for you?\nI pray for you every day.", null))
                    yield return 0;
                // Thanks!
                foreach (int step in Script.SayWait(bravelix,
                    "Thanks, Mom.", null))
                    yield return 0;
                // Praying is very important, it's spiritual hygene.  Keep yourself clean
                foreach (int step in Script.SayWait(mom,
                    "Praying is very important. And hygene.", null))
                    yield return 0;
                // Wait, what are you saying?
                foreach (int step in Script.SayWait(bravelix,
                    "What are you saying?", null))
                    yield return 0;
                // Wash yourself properly and pray at the end
                foreach (int step in Script.SayWait(mom,
                    "Just be sure to wash everywhere. And pray.", null))
                    yield return 0;
                // Thanks (uncomfortable)
                foreach (int step in Script.SayWait(bravelix,
                    "...Okay. Thanks.", null))
                    yield return 0;
                Script.CleanupScene();
                finishedMomDay6PostWorkConvo = true;
                yield break;
            }
            Script.SetupScene();
            foreach (int step in Script.SayWait(mom,
                "I'm praying for you.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        public static System.Collections.Generic.IEnumerable<int> MomDay6PostGameConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay6PostGameConvo)
            {
                Script.SetupScene(bravelix, mom);
                // Hi, Bravelix.
                foreach (int step in Script.SayChoose(mom,
                    "Hi, Bravelix.",
                    new string[] { "Hi.", "How have you been feeling?" }))
                    yield return 0;
                // Index 0, the plain greeting, adds nothing. Only index 1 plays Mom's two extra
                // lines before the flag is set.
                if (Script.chooseIndex == 1)
                {
                    // I'm fat and old
                    foreach (int step in Script.SayWait(mom,
                        "Oh, you know. I'm fat and old.", null))
                        yield return 0;
                    // I'm young at heart
                    foreach (int step in Script.SayWait(mom,
                        "But I'm young at heart!\nThat's what matters.", null))
                        yield return 0;
                }
                Script.CleanupScene();
                finishedMomDay6PostGameConvo = true;
                yield break;
            }
            Script.SetupScene();
            // Being permenantly young
            foreach (int step in Script.SayWait(mom,
                "You're lucky, Bravelix.\nYou'll never have to be old.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// Day 7 morning talk. Mom asks about tomorrow, then offers Bravelix a question about the
        /// garden.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay7PreWorkConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay7PreWorkConvo)
            {
                Script.SetupScene(bravelix, mom);
                // You working tomorrow?
                foreach (int step in Script.SayWait(mom,
                    "Honey, are you working tomorrow?", null))
                    yield return 0;
                // No.
                foreach (int step in Script.SayWait(bravelix,
                    "No.", null))
                    yield return 0;
                // New flowers arriving
                foreach (int step in Script.SayChoose(mom,
                    "Good, because I have some new flowers arriving.",
                    new string[] { "Why does our garden grow so fast?", "Okay." }))
                    yield return 0;
                if (Script.chooseIndex == 0)
                {
                    // Your dad started that garden, he could grow anything
                    foreach (int step in Script.SayWait(mom,
                        "Your dad started that garden.\nHe could grow anything.", null))
                        yield return 0;
                    // Plants seemed to do whatever he asked, it's the same with you, must run in the family
                    foreach (int step in Script.SayWait(mom,
                        "Plants seemed to do whatever he asked.\nIt's the same for you, huh? Must run in the family.", null))
                        yield return 0;
                    finishedMomDay7PreWorkConvo = true;
                }

                Script.CleanupScene();
                yield break;
            }
            Script.SetupScene();
            foreach (int step in Script.SayWait(mom,
                "You know, you're so much like your dad.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// Unlike the other scripts, this one builds its final choice by hand with Dialog.Say and
        /// Dialog.OfferChoices. It calls Bravelix.SetChoiceMotivationRequirement(0, 10) after the
        /// choices are offered and before waiting on them.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay7PostWorkConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay7PostWorkConvo)
            {
                Script.SetupScene(bravelix, mom);
                // You look awful, are you sick?
                foreach (int step in Script.SayWait(mom,
                    "You look awful, honey!\nAre you sick?", null))
                    yield return 0;
                // No.
                foreach (int step in Script.SayWait(bravelix,
                    "No. I'm just sick of work.", null))
                    yield return 0;
                // Good things will come to us
                // Being patient
                Dialog.Say(mom,
                    "Good things will come to us.\nWe just have to be patient.", null);
                // -1 marks "no answer yet". It must be reset before OfferChoices, or the wait loop
                // below could exit at once on an index left over from an earlier script.
                Script.chooseIndex = -1;
                Dialog.OfferChoices(new string[]{ "You're right.", "I don't know." }, x =>
                {
                    // The callback stores the picked index in the same shared field that the wait
                    // loop polls.
                    Script.chooseIndex = x;
                });
                Bravelix.SetChoiceMotivationRequirement(0, 10);
                // Yields one step at a time until the callback has run and written an index of 0
                // or more.
                while (Script.chooseIndex == -1)
                {
                    yield return 0;
                }
                // Then keeps yielding while Dialog is waiting for a continue, so the scene is not
                // cleaned up while the last text is still up.
                while (Dialog.IsWaitingForContinue)
                {
                    yield return 0;
                }
                // Neither answer changes what follows. The index is used only to end the wait
                // above.
                finishedMomDay7PostWorkConvo = true;
                Script.CleanupScene();
                yield break;
            }
            Script.SetupScene();
            // Good things will come to us.
            foreach (int step in Script.SayWait(mom,
                "Good things will come to us.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// Day 8 line with no flag. It plays on each interaction in its range.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay8PreGameConvo(Player bravelix, Dude mom)
        {
            Script.SetupScene();
            // Being a good gardener
            foreach (int step in Script.SayWait(mom,
                "You're such a good gardener.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        public static System.Collections.Generic.IEnumerable<int> MomDay9PreGameConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay9PreGameConvo)
            {
                Script.SetupScene(bravelix, mom);
                // paid the bills
                foreach (int step in Script.SayWait(mom,
                    "I noticed that you paid the electric and gas bills.\nI see you're working hard.", null))
                    yield return 0;
                foreach (int step in Script.SayWait(mom,
                    "I know you don't believe the world is ending.\nI'm sorry for the stress you must be feeling.", null))
                    yield return 0;
                foreach (int step in Script.SayChoose(mom,
                    "But I did what I believe is for the best.\nGod will reward those who give all that they have.",
                    new string[] { "You're wrong.", "Maybe you're right.", "Whatever happens, we'll be okay." }))
                    yield return 0;
                // The first answer gets two lines. The second and third answers share the single
                // "Thank you." reply.
                if (Script.chooseIndex == 0)
                {
                    foreach (int step in Script.SayWait(mom,
                        "We have to believe in Him when He calls upon us.\nOur faith is all we have.", null))
                        yield return 0;
                    // I hope you understand
                    foreach (int step in Script.SayWait(mom,
                        "I hope you can understand.", null))
                        yield return 0;
                }
                else if (Script.chooseIndex == 1 || Script.chooseIndex == 2)
                {
                    // thank you
                    foreach (int step in Script.SayWait(mom,
                        "Thank you.", null))
                        yield return 0;
                }
                // Set before CleanupScene here, but still only after every line has played.
                finishedMomDay9PreGameConvo = true;
                Script.CleanupScene();
                yield break;
            }
            Script.SetupScene();
            // we're all doing our best
            foreach (int step in Script.SayWait(mom,
                "We're all doing our best.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// Plays once: Bravelix wakes Mom and she says she was dreaming. Later calls give only her
        /// goodnight line.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay9PostGameConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay9PostGameConvo)
            {
                Script.SetupScene(bravelix, mom);
                // you're okay?
                foreach (int step in Script.SayWait(bravelix,
                    "Mom?", null))
                    yield return 0;
                // was dreaming of Ryan
                foreach (int step in Script.SayWait(mom,
                    "Ryan? I-- Oh, Bravelix. I was dreaming.", null))
                    yield return 0;
                // you should go to bed
                foreach (int step in Script.SayWait(bravelix,
                    "You should go to bed.", null))
                    yield return 0;
                // you're right, I'll go soon
                foreach (int step in Script.SayWait(mom,
                    "You're right. I'll go soon.", null))
                    yield return 0;
                Script.CleanupScene();
                finishedMomDay9PostGameConvo = true;
                yield break;
            }
            Script.SetupScene();
            // I'm going to bed soon, goodnight
            foreach (int step in Script.SayWait(mom,
                "I'm going to bed soon. Goodnight.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// No flag, so the morning line repeats on each interaction in its range.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay10PreWorkConvo(Player bravelix, Dude mom)
        {
            Script.SetupScene(bravelix, mom);
            // have a nice day at work, sweety.  Don't forget the world is ending soon.
            foreach (int step in Script.SayWait(mom,
                "Have a nice day at work, sweety!\nAnd don't forget the world is ending soon.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        public static System.Collections.Generic.IEnumerable<int> MomDay10PostWorkConvo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay10PostWorkConvo)
            {
                Script.SetupScene(bravelix, mom);
                // Hi, mom.  How was your day?
                foreach (int step in Script.SayWait(bravelix,
                    "Hi Mom, how was your day?", null))
                    yield return 0;
                // I don't know, I feel weird.  Something's wrong.
                foreach (int step in Script.SayWait(mom,
                    "I-- I don't know. I'm not feeling right.\nSomething is wrong.", null))
                    yield return 0;
                // are you sick
                foreach (int step in Script.SayWait(bravelix,
                    "Are you sick?", null))
                    yield return 0;
                foreach (int step in Script.SayWait(mom,
                    "No, no. I just... I feel like...", null))
                    yield return 0;
                foreach (int step in Script.SayChoose(mom,
                    "This is not-- not how things should be.",
                    new string[] { "Things seem fine to me.", "Things are what they are.", "I feel the same way.", "I don't know what you mean." }))
                    yield return 0;
                // Each of the four answers has its own single reply. All of them then rejoin for
                // the closing exchange below.
                if (Script.chooseIndex == 0)
                {
                    // Maybe it's just me
                    foreach (int step in Script.SayWait(mom,
                        "Maybe it's just me.", null))
                        yield return 0;
                }
                else if (Script.chooseIndex == 1)
                {
                    foreach (int step in Script.SayWait(mom,
                        "Can this really be His will?\nI feel lost.", null))
                        yield return 0;
                }
                else if (Script.chooseIndex == 2)
                {
                    foreach (int step in Script.SayWait(mom,
                        "Well, at least we are together.", null))
                        yield return 0;
                }
                else if (Script.chooseIndex == 3)
                {
                    // I don't know
                    foreach (int step in Script.SayWait(mom,
                        "I can't explain it. I'm sorry.", null))
                        yield return 0;
                }
                // Plays after whichever reply was chosen. The repeat line on later calls reuses
                // its second half.
                foreach (int step in Script.SayWait(mom,
                    "Thanks for sticking with me, Bravelix.\nYou're my favorite son.", null))
                    yield return 0;
                // Um, mom, I'm your only son
                foreach (int step in Script.SayWait(bravelix,
                    "I'm your only son.", null))
                    yield return 0;
                Script.CleanupScene();
                finishedMomDay10PostWorkConvo = true;
                yield break;
            }
            Script.SetupScene();
            foreach (int step in Script.SayWait(mom,
                "You're my favorite son.", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }

        /// <summary>
        /// Reached for all progress from TwentyDayStarted on. The first call gives the busy-praying
        /// line, and every later call gives the murmuring.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> MomDay11Convo(Player bravelix, Dude mom)
        {
            if (!finishedMomDay11Convo)
            {
                Script.SetupScene();
                // Busy in prayer.
                foreach (int step in Script.SayWait(mom,
                    "Sorry dear, I'm busy praying.\nToday is an important day.", null))
                    yield return 0;
                Script.CleanupScene();
                finishedMomDay11Convo = true;
                yield break;
            }
            Script.SetupScene();
            foreach (int step in Script.SayWait(mom,
                "(Murmuring prayers)", null))
                yield return 0;
            Script.CleanupScene();
            yield break;
        }
    }
}
