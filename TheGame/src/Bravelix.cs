/*
 * Holds the real-life story state as static fields: one ordered StoryProgress value, a motivation
 * score, and assorted choice answers and flags. InitDays builds a table of days, each pairing
 * Bravelix steps with Winkali steps. GetCurrentDay picks the first day whose completion step still
 * lies ahead of progress, and CanPlayGame, CanGoToSleep and ShouldDoBedtimeScript test both
 * progress values against that day's thresholds. Progress only moves forward through AdvanceStory,
 * and both it and AddMotivation raise stateModifiedSinceSave. InitDays has to run before any day
 * lookup, because days stays null until then and the lookups iterate it.
 */
using Clunky;

namespace TheGame
{
    public static class Bravelix
    {
        /// <summary>
        /// Null until InitDays runs. GetCurrentDay and GetCurrentDayIndex scan it in array order
        /// and take the first match, so the rows must stay in story order.
        /// </summary>
        public static BravelixDay[] days;
        // Steps from ChosenMessage on are only tested, never set, and their scripts tie them to no
        // step before TheEnd; they keep the order their own tests need and stay unreached.
        public enum StoryProgress { None, FirstDayStarted, FoundJimsBooks, Introduced, FirstNightOver, SecondDayStarted, MetIsaac, FinishedGardening1, FinishedDateText, SecondNightOver, ThirdDayStarted, LearnedAboutMomsMoney, MomHasMoney, InDebt, HasBrickWall, MeganVisited1, FreakedAboutSong, ThirdNightOver, FourthDayStarted, CalledDaveDay4, AtJumbomart1, MetOldBravelix, GotFireOldBravelixMission, GotJobBack, FourthNightOver, FifthDayStarted, DaveOutFrontDay5, HadDaveMeganTalk, AtJumbomart2, GotWayneTask, StartedWayneTask, WayneTaunted, FinishedWayneTask, FifthNightOver, SixthDayStarted, DaveOutFrontDay6, GotDianeTask, StartedDianeTask, FinishedDianeTask, SixthNightOver, SeventhDayStarted, DaveOutFrontDay7, GotUnionTask, ChoseUnionPerson, WandaBlamesBravelix, FinishedUnionTask, WentToSleepBeforeIsaacNightVisit, SeventhNightOver, EighthDayStarted, DaveOutFrontDay8, GotGourdNap, GotGourdFight, GotBookReadingTask, GotBakeryTask, GotGardeningTask2, FinishedGardening2, DumpedByMegan, BegunDangerCart, CompletedDangerCart, EighthNightOver, NinethDayStarted, NeedsNap, BegunNap, DreamedOfDad, WokeFromNap, FoundKingToy, NinethNightOver, TenthDayStarted, DaveOutFrontDay10, WandaFired, DidFinalDaveDrive, TenthNightOver, EleventhDayStarted, PalaceExitedAfterBravelixFight, CalledByJumbomart, DidFinalDaveScene, DidFinalMeganScene, HeardGong, AviVisited, LanguishedInTheFinalBed, EleventhNightOver, TwelfthDayStarted, MomWentMissing, SeenMomInTelescope, TheEnd, ChosenMessage, SpearLoadingTextOn, DaveSoundtrackStart, EnoughBand, EngadgeTutorialDone, GotEngadgeNine, EngadgeNineDone, GotSongKey, SpokeToHollyMirrorman, Box3, SawCamera, AtBreakRoom, GotCerealNap, TooBusyToHelp, GotNarcTask, ShowedUpAsJanitor, NarcingOut3, ChatWithDeborah, ImprovedComputer, MarcyMovedDesk, MarcyLeftDesk, WaynePunched, WayneLeftJumbomart, HadSmallbulletitsInHisGut, JumbomartTalk, JumbomartSayGoodbye, JumbomartDianeLeave, WantToSeeOldBravelixAgain, FifteenDayStarted, SeventeenthDayStarted, EighteenthDayStarted, NineteenDayStarted, TwentyDayStarted, WantsToMarry, HeardWandaAccuseWayne, Polarization, SolvedEggTraitor, PrincessDied_SpiritSuggests_01, PrincessDied_DullahanCalls_04, MetOnija, MetLabalaba1Forest, ReturnedPhoneMessageString, ReturnedPotionMixerString, DefeatedVinroar, ScreenOff, METGABBY_SEEN_YOUR_TOOL, MET_TOOBEN, GAVE_KING_HIS_HAT, REPORTED_THEFT, HEARD_ABOUT_AVI, AVI_SPAWNED, NeilPlaysRainbowConnection, NeilPlaysDumpsters, NeilPessimistic, DaveFarted4, DaveFarted5, JudeAppears, DaveWokeUp, DeanCatchOneConvo, DeanCatchTwoConvo, DeanCatchThreeConvo, hugMegan, morningWithMegan, callCaptain, deMeganConvo, leaveDeMegan, deHermitisFriendship, leaveHermitis, defeatedRex, defeatedKing, foundJang, ghostShow, approachThePrincess, knowEverything, watchedBravelixFall, enteredCrashSite, meetFlooey, intro5, regainMotivation, finalConfrontation, submarine, returnEnd, enterStore, normalEnding, altEnding };
        /// <summary>
        /// Raised by AdvanceStory when progress moves and by AddMotivation on any nonzero change;
        /// nothing in this class clears it.
        /// </summary>
        public static bool stateModifiedSinceSave = false;
        /// <summary>
        /// Compared with &lt;, &gt;= and == throughout, so a step's place in the enum declaration
        /// is its place in the story; reordering members changes every threshold test.
        /// </summary>
        public static StoryProgress progress = StoryProgress.None;
        /// <summary>
        /// Changed here only through AddMotivation, which keeps it between -10 and 100;
        /// SetChoiceMotivationRequirement reads it.
        /// </summary>
        public static int motivation = 0;
        public static bool wentToBedOnTime = false;
        public static int meganAnswer1 = 0;
        public static int meganOpinionOfBravelix = 0;
        public static int supportedMegansChoice = 0;
        public static bool convincedIsaacNotToHide = false;
        public static int daveAnswer1 = 0;
        public static bool marcyFired = false;
        public static bool deanFired = false;
        public static bool trinaFired = false;
        public static int tacoChoice = 0;
        public static int interviewResult = 0;

        public static void InitDays()
        {
            // Each row passes four Bravelix steps and then two Winkali steps to BravelixDay, one
            // row per day from the first to the twelfth. The last row gives TheEnd for all four
            // Bravelix steps. Once progress reaches the last row's completion step, the lookups
            // return null or -1.
            days = new BravelixDay[] 
            { 
                new BravelixDay(StoryProgress.None, StoryProgress.Introduced, StoryProgress.Introduced, StoryProgress.FirstNightOver, Winkali.StoryProgress.FellOutOfPalace, Winkali.StoryProgress.MetAgridge),
                new BravelixDay(StoryProgress.SecondDayStarted, StoryProgress.FinishedDateText, StoryProgress.FinishedDateText, StoryProgress.SecondNightOver, Winkali.StoryProgress.MetIpo, Winkali.StoryProgress.MetIpo),
                new BravelixDay(StoryProgress.ThirdDayStarted, StoryProgress.MeganVisited1, StoryProgress.MeganVisited1, StoryProgress.ThirdNightOver, Winkali.StoryProgress.GotElixir, Winkali.StoryProgress.GotJangLaRiddle),
                new BravelixDay(StoryProgress.FourthDayStarted, StoryProgress.GotJobBack, StoryProgress.GotJobBack, StoryProgress.FourthNightOver, Winkali.StoryProgress.GotFindTheifQuest, Winkali.StoryProgress.GotFindTheifQuest),
                new BravelixDay(StoryProgress.FifthDayStarted, StoryProgress.FinishedWayneTask, StoryProgress.FinishedWayneTask, StoryProgress.FifthNightOver, Winkali.StoryProgress.GotFindPossessedQuest, Winkali.StoryProgress.GotFindPossessedQuest),
                new BravelixDay(StoryProgress.SixthDayStarted, StoryProgress.FinishedDianeTask, StoryProgress.FinishedDianeTask, StoryProgress.SixthNightOver, Winkali.StoryProgress.GotFindTraitorQuest, Winkali.StoryProgress.GotFindTraitorQuest),
                new BravelixDay(StoryProgress.SeventhDayStarted, StoryProgress.FinishedUnionTask, StoryProgress.FinishedUnionTask, StoryProgress.SeventhNightOver, Winkali.StoryProgress.FinishedPostTraitorScene, Winkali.StoryProgress.FinishedPostTraitorScene),
                new BravelixDay(StoryProgress.EighthDayStarted, StoryProgress.EighthDayStarted, StoryProgress.EighthNightOver, StoryProgress.EighthNightOver, Winkali.StoryProgress.FoundPrincessInForest, Winkali.StoryProgress.FoundPrincessInForest),
                new BravelixDay(StoryProgress.NinethDayStarted, StoryProgress.EighthNightOver, StoryProgress.FoundKingToy, StoryProgress.NinethNightOver, Winkali.StoryProgress.RevealedKing, Winkali.StoryProgress.GotSpear),
                new BravelixDay(StoryProgress.TenthDayStarted, StoryProgress.DidFinalDaveDrive, StoryProgress.DidFinalDaveDrive, StoryProgress.TenthNightOver, Winkali.StoryProgress.FinishedPostDefeatBowJooinScene, Winkali.StoryProgress.FinishedPostDefeatSintravosScene),
                new BravelixDay(StoryProgress.EleventhDayStarted, StoryProgress.CalledByJumbomart, StoryProgress.DidFinalMeganScene, StoryProgress.EleventhNightOver, Winkali.StoryProgress.FacedJudge, Winkali.StoryProgress.FacedJudge),
                new BravelixDay(StoryProgress.TwelfthDayStarted, StoryProgress.TheEnd, StoryProgress.TheEnd, StoryProgress.TheEnd, Winkali.StoryProgress.FacedJudge, Winkali.StoryProgress.FacedJudge)
            };
        }
        /// <summary>
        /// Returns the first day whose dayComplete is still ahead of progress. Progress equal to a
        /// day's dayComplete therefore already counts as the next day. Returns null once progress
        /// has reached every day's dayComplete.
        /// </summary>
        public static BravelixDay GetCurrentDay()
        {
            foreach (var d in days)
            {
                if (progress < d.dayComplete)
                {
                    return d;
                }
            }
            return null;
        }
        /// <summary>
        /// Runs the same scan as GetCurrentDay but yields the row's position, or -1 where
        /// GetCurrentDay would return null; both must keep the same test to agree.
        /// </summary>
        public static int GetCurrentDayIndex()
        {
            int i = 0;
            foreach (var d in days)
            {
                if (progress < d.dayComplete)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }
        /// <summary>
        /// Checks run in a fixed order, and the first that fails sets reason: three exact steps,
        /// then Winkali having reached FacedJudge, then the current day's bounds. The first three
        /// use ==, so only those exact steps block; BegunNap, which sits between NeedsNap and
        /// WokeFromNap, passes them.
        /// </summary>
        public static bool CanPlayGame(out string reason)
        {
            if (progress == StoryProgress.NeedsNap)
            {
                reason = "This hangover is too much right now. I need to lay down.";
                return false;
            }
            if (progress == StoryProgress.WokeFromNap)
            {
                reason = "Dad and I buried our time capsule in the garden. Is it still there?";
                return false;
            }
            if (progress == StoryProgress.HeardGong)
            {
                reason = "I need to find out what that noise is.";
                return false;
            }

            if (Winkali.progress >= Winkali.StoryProgress.FacedJudge)
            {
                reason = "I need to find Mom.";
                return false;
            }

            // Cleared before the day checks, so the final false for a null day (story past every
            // day) comes back with reason null.
            reason = null;

            var day = GetCurrentDay();

            if (day != null)
            {
                // Before the day's readyToPlay step the player is told to wait; once Winkali
                // progress reaches winkMax, play is refused for the rest of the day.
                if (progress < day.readyToPlay)
                {
                    reason = "There's too much to do. I'll play later.";
                    return false;
                }
                //If Bravelix already needs to go to bed.
                else if (Winkali.progress >= day.winkMax)
                {
                    reason = "It's too late. I need to go to bed.";
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Allows sleep once Bravelix progress has reached readyToSleep and Winkali progress has
        /// reached winkMin. It counts as on time only when Winkali sits exactly at winkMin, so a
        /// Winkali step past it still allows sleep but leaves wouldBeOnTime false. With no current
        /// day it returns false.
        /// </summary>
        public static bool CanGoToSleep(out bool wouldBeOnTime)
        {
            wouldBeOnTime = false;

            var day = GetCurrentDay();
            if (day != null && progress >= day.readyToSleep && Winkali.progress >= day.winkMin)
            {
                if (Winkali.progress == day.winkMin)
                {
                    wouldBeOnTime = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Makes an exact, case-sensitive match against eight map names; any other string,
        /// including null, gives false.
        /// </summary>
        public static bool IsMapRealLife(string mapLocation)
        {
            return mapLocation == "house" || mapLocation == "yard" || mapLocation == "daveCar" || mapLocation == "jumbomart" || mapLocation == "parkinglot" || mapLocation == "playground" || mapLocation == "hospital" || mapLocation == "cemetery";
        }

        /// <summary>
        /// True when the previous map is not a real-life map and Winkali progress has reached the
        /// current day's winkMin. Unlike CanGoToSleep, it ignores Bravelix progress and
        /// readyToSleep.
        /// </summary>
        public static bool ShouldDoBedtimeScript()
        {
            var day = GetCurrentDay();
            if (day != null && IsMapRealLife(PlayGameState.previousMap) == false && Winkali.progress >= day.winkMin)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves progress forward only: a step at or before the current one is ignored and leaves
        /// the save flag untouched. Scripts may therefore call this repeatedly or out of order
        /// without rolling the story back.
        /// </summary>
        public static void AdvanceStory(StoryProgress p)
        {
            if(progress < p)
            {
                progress = p;
                stateModifiedSinceSave = true;
            }
        }

        /// <summary>
        /// Bravelix backs Mom's Kickstarter, and her money troubles are over.
        /// </summary>
        public static void DoKickstarter()
        {
            // InDebt and every later step sort after MomHasMoney, so from any of them this call
            // leaves progress unchanged.
            AdvanceStory(StoryProgress.MomHasMoney);
        }

        /// <summary>
        /// Disables the choice when motivation is below req, and otherwise only sets its alt text.
        /// Equality passes: motivation 5 with req 5 shows Sufficient Motivation (5/5).
        /// </summary>
        public static void SetChoiceMotivationRequirement(int choiceIndex, int req)
        {
            if (motivation < req)
            {
                Dialog.SetChoiceDisable(choiceIndex, "Insufficient Motivation (" + motivation + "/" + req + ")");
            }
            else
            {
                Dialog.SetChoiceAltText(choiceIndex, "Sufficient Motivation (" + motivation + "/" + req + ")");
            }
        }

        /// <summary>
        /// Does nothing at all when delta is zero. A null message still updates the value and calls
        /// GarysPockets.ForceShow, but plays no dialog or sound.
        /// </summary>
        public static void AddMotivation(int delta, string message)
        {
            if (delta != 0)
            {
                stateModifiedSinceSave = true;
                // The message reports delta, not the change actually applied: with motivation at
                // 98, delta 5 sets it to 100 yet says +5.
                motivation = TheMath.Limit(motivation + delta, -10, 100);
                GarysPockets.ForceShow(3f);

                if (message != null)
                {
                    // Positive deltas get their + added by hand; negative ones already carry a
                    // minus sign when concatenated.
                    if (delta > 0)
                    {
                        Dialog.SayAndContinue(null, "+" + delta + " Motivation " + message);
                        Sound.PlaySequence(TheGaryverse.motivationUpSequence);
                    }
                    else
                    {
                        Dialog.SayAndContinue(null, delta + " Motivation " + message);
                        Sound.PlaySequence(TheGaryverse.motivationDownSequence);
                    }
                }
            }
        }
    }
}
