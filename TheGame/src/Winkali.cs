/*
 * Holds the heroine's story progress and one saved placement as static state shared across the
 * game. AdvanceStory only ever raises progress, and the template's AcquireAssets compares progress
 * against story steps to choose which assets to load. StoreState copies the player's position,
 * facing and layer name. WinkaliTemplate.Spawn calls RestoreState when the loaded map matches
 * currentMap; otherwise it records the new map and calls ClearStoredState. A stored placement is
 * therefore reapplied only on the same map it was taken from.
 */
using System.Linq;
using Clunky;

namespace TheGame
{
    /// <summary>
    /// Static, so a single story state exists and every caller reads and writes the same values.
    /// </summary>
    public static class Winkali
    {
        /// <summary>
        /// Members are ordered by story sequence; AdvanceStory compares them numerically, so a new
        /// step must be inserted at its place in the story.
        /// </summary>
        public enum StoryProgress
        {
            /// <summary>
            /// Members after None take consecutive values from 1, so inserting one renumbers every
            /// later member.
            /// </summary>
            None=0,
            Introduced,
            GlimpsedFromWindow,
            PalacePrincipleDiscovered,
            MetOnija,
            StartedOnijaFight1,
            FinishedOnijaFight1,
            FellOutOfPalace,
            MetAgridge,
            FinishedMagicTutorial,
            FinishedPostMagicTutorial,
            StonePathOpened,
            MetIpo,
            JoinedParty,
            FinishedGlugFight1,
            GotElixir,
            MetSintravos,
            FinishedTavrosFight,
            PassedSintravosTest,
            GotDefeatJangLaQuest,
            GotJangLaRiddle,
            DefeatedJangLa,
            GotFindTheifQuest,
            DefeatedZay,
            GotFindPossessedQuest,
            GotHelpWyYueenQuest,
            DefeatedWyYueen,
            GotFindTraitorQuest,
            GotDefeatTratorQuest,
            DefeatedTraitors,
            FinishedPostTraitorScene,
            GotAugerEgg,
            ChoseToReturn,
            FinishedGlugFight2,
            FinishedPostGlugFight2Scene,
            BOX_REJECTED,
            FoundPrincessInForest,
            FinishedPrincessGuardFight1,
            EENA_BOOMED,
            GotPrincessKeyFromEena,
            HeardPrincessSong,
            HeardAgridgeCallToBravelix,
            RevealedKing,
            GotSpear,
            SintravosBlockedReturn,
            AbsorbedSpear,
            DefeatedBowJooin,
            FinishedPostDefeatBowJooinScene,
            BowJooinCaught,
            DefeatedSintravos,
            FinishedPostDefeatSintravosScene,
            FoundDeadPrincess,
            FinishedPrincessGuardFight2,
            IpoAndAgridgeDisappeared,
            OpenedPalaceDoor,
            DefeatedManyGuards,
            HeardGong,
            DefeatedOnija,
            FacedJudge,
            // Steps below are only tested, never set, and their scripts tie them to no step above;
            // they keep the order their own tests need and stay unreached.
            MetLabalaba1Forest,
            MetLitzStrong,
            MetLyre,
            MetGiantsShrine,
            BlessedByGiantsShrine,
            MentionedLyreElixir,
            EnteredTheForestRift,
            EnteredTavrosRift,
            MetDarkFaery,
            MetUsurpingTwin,
            InvestigatingYueen,
            MetDeepKing,
            Labalaba1Joined,
            PrincessGuardFound,
            IpoToBedroom,
            SpaceMines,
            DonatedSoulSphere,
            GotBangle2,
            GotJadeUrn,
            PreClaw,
            SawTortoise,
            DiscoveredTraitor,
            DefeatingBowJooin,
            StartedReturnToPalace2,
            IpoMissing,
            BowJooinReveal,
            AdamDog,
            ReachedPalaceWithConfession1,
            ReachedPalaceWithConfession2,
            ReachedPalaceWithConflictingConfessions,
            FinishedPostTorturedSintravosScene,
            OffendedPrinceArrives,
            WinkWinsFightTwo,
            Glug_Chase_Scene_Solved,
            Aural_Saved_At_Palace,
            Glug2_In_Lounge,
            Glug_Has_Gated,
            HintAbtLyreSongName,
            KnowFatherseldWasTaken,
            JumboRealLifeIntro,
            LearnedAboutElementium,
            LearnedWaruJuicedElementiumUpstream,
            WonMerInThePalaceOffice,
            BossKilled,
            DefeatedSlime,
            LloydWyBanquet,
            FoundSunflower,
            SpokeToMaladaMiami,
            SeenBlackBabySpell,
            Done,
            NeedsGardeningScene,
            GotDumpedText2,
            BravelixCallingToFindOut,
            MetWithDonnie,
            WakingFromHosiptalNap,
            ReadyToSaveBravelix,
            InBed,
            HasBrickWall,
            TwentyEigthDayStarted,
            FourtyEigthDayStarted,
            ReadInstructions,
            KamalHugDialog,
            ReadTurnScreen,
            OpenBrownDoorIntro,
            hadFirstMeeting,
            acceptedJangChallenge,
            wheresBeat,
            wizCities,
            armoyaFermas,
            recoverTreasure,
            tutorial18,
            chapter12,
            firstPalaceClue,
            firstLostClue,
            firstTrueMist,
            firstTrueEncounterDone,
            approachKing,
            princessDance,
            MET_MAC,
            GOT_TOOLS,
            DID_QUIZ,
            FINAL_BATTLE,
            minigame1,
            minigame2,
            minigame3,
            elevator,
            minigame6,
            minigame7,
            pieRecovered,
            finalConfrontation,
            belly,
            minigame13,
            minigame14,
            minigame15,
            minigame16,
            minigame17,
            minigame18,
            minigame19,
        }

        /// <summary>
        /// Starts at None, the lowest value, so AdvanceStory accepts any other step as the first
        /// advance.
        /// </summary>
        public static StoryProgress progress = StoryProgress.None;

        /// <summary>
        /// Null until the first spawn; WinkaliTemplate.Spawn compares it with the loaded map's
        /// fileLocation, so the first spawn always counts as a new map and clears stored state.
        /// </summary>
        public static string currentMap = null;

        /// <summary>
        /// Only a 2D position is stored; RestoreState takes the height from the player at restore
        /// time.
        /// </summary>
        public static Vector2 spawnPosition = Vector2.Zero;
        public static Vector2 spawnFacing = Vector2.Zero;
        public static string spawnLayer = null;
        /// <summary>
        /// Gates RestoreState: the spawn fields above are read only while this is true.
        /// </summary>
        public static bool hasSpawnPosition = false;

        public static FightGameState.ScenarioCode pendingWinScenario = FightGameState.ScenarioCode.None;

        /// <summary>
        /// Relies on the enum's numeric order: with progress at MetIpo, JoinedParty is applied,
        /// while StonePathOpened is dropped because it comes earlier.
        /// </summary>
        public static void AdvanceStory(StoryProgress p)
        {
            // Progress only moves forward; an earlier or equal step is ignored and does not mark
            // the state as modified.
            if (p > progress)
            {
                progress = p;
                Bravelix.stateModifiedSinceSave = true;
            }
        }

        public static void StoreState(Player player)
        {
            // Nothing is stored when the player has no map layer, and any earlier spawn data is
            // kept.
            if (player.MapLayer != null)
            {
                hasSpawnPosition = true;
                // GetXy drops Z, so only X and Y are kept in spawnPosition.
                spawnPosition = player.Position.GetXy();
                spawnFacing = player.FaceDirection;
                // Only the layer's name is kept; RestoreState looks it up again among the current
                // map's layers.
                spawnLayer = player.MapLayer.name;
            }
        }

        public static void RestoreState(Player player)
        {
            // Restores only when the stored layer still exists in the loaded current map;
            // otherwise the player keeps its current placement. Height Z is kept from the player.
            if (hasSpawnPosition && Map.theMap != null && Map.IsLoaded(currentMap))
            {
                // Matches by name, so if several layers share a name the first one wins; the
                // result is null when no layer has that name.
                MapLayer l = Map.theMap.layers.FirstOrDefault(ml => ml.name == spawnLayer);
                if (l != null)
                {
                    // Example: a stored (3, 7) with the player at height 2 gives the position (3,
                    // 7, 2).
                    player.Position = Vector3.FromXyAndZ(spawnPosition, player.Position.Z);
                    player.FaceDirection = spawnFacing;
                    player.MapLayer = l;
                }
            }
        }

        public static void ClearStoredState()
        {
            // Only the flag is reset; the old values stay in place but are ignored until
            // StoreState sets the flag again.
            hasSpawnPosition = false;
        }
    }
}
