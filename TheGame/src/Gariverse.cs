// Stand-in: the Gariverse board game played at Gary's desk is not in the source. GariverseGameState
// shows over the house and is left with a click; TheWinkaliLevel.WinkaliTeam and
// TheBandLevel.IsaacTeam return empty teams; the Engadget tutorials only set their story step.
using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame {
    /// <summary>
    /// A piece on a Gariverse team. Its level is what it was brought in at.
    /// </summary>
    public class GariversePiece {
        public int level;
        public bool isEnemy;
        public GariversePiece(int level, bool isEnemy = false) {
            this.level = level;
            this.isEnemy = isEnemy;
        }
    }
    public class MelBrickwork : GariversePiece { public MelBrickwork(int level, bool isEnemy) : base(level, isEnemy) { } }
    public class CopDude : GariversePiece { public CopDude(int level, bool isEnemy) : base(level, isEnemy) { } }
    public class BrickMasonDude : GariversePiece { public BrickMasonDude(int level) : base(level) { } }
    public class BrickThrower : GariversePiece { public BrickThrower(int level) : base(level) { } }
    public class WallDude : GariversePiece { public WallDude(int level) : base(level) { } }
    public class BinaryBard : GariversePiece { public BinaryBard(int level) : base(level) { } }
    public class Arsonaut : GariversePiece { public Arsonaut(int level) : base(level) { } }
    public class Engadget : GariversePiece {
        /// <summary>
        /// Set while Engadget holds a counter; the counter tutorial is only queued when it is not.
        /// </summary>
        public static bool IsInCounter = false;
        public Engadget(int level) : base(level) { }
    }

    /// <summary>
    /// The pieces one side plays a Gariverse game with.
    /// </summary>
    public class Team {
        public List<GariversePiece> members = new List<GariversePiece>();
        public int side;
        public Team(params GariversePiece[] members) {
            this.members.AddRange(members);
        }
        public void SetSide(int side) {
            this.side = side;
        }
    }
    /// <summary>
    /// A team from the house; its party points can be spent up to the sum of its pieces' levels.
    /// </summary>
    public class HomeTeam : Team {
        public int maxPartyPoints;
        public int partyPoints;
        public HomeTeam(params GariversePiece[] members) : base(members) {
            maxPartyPoints = this.members.Sum(piece => piece.level);
        }
    }

    public static class GariverseTemplates {
        /// <summary>
        /// Song name for the Winkali battles.
        /// </summary>
        public static readonly string peppyMusic = TheGaryverse.casualTrackOne;
        /// <summary>
        /// Puts every piece of the team on the player's side.
        /// </summary>
        public static void SetupForPlayerParty(Team team) {
            team.SetSide(Player.defaultPlayerTeamSide);
            foreach (GariversePiece piece in team.members) {
                piece.isEnemy = false;
            }
        }
    }

    /// <summary>
    /// The Gariverse game played at Gary's desk. It sits over the house and is left with a
    /// click.
    /// </summary>
    public class GariverseGameState : IGameState {
        public static GariverseGameState inst = new GariverseGameState();
        public Team playerTeam;
        public Team enemyTeam;
        Action onGameOver;
        int startFrame;

        /// <summary>
        /// The demo is the game with only the player's team on the board.
        /// </summary>
        public static void StartDemo(Team team) {
            StartGame(team, null, null);
        }
        public static void StartGame(Team playerTeam, Team enemyTeam, Action onGameOver) {
            inst.playerTeam = playerTeam;
            inst.enemyTeam = enemyTeam;
            inst.onGameOver = onGameOver;
            Game.StartState(inst);
        }

        public override bool ShouldAllowDrawBeneath { get { return true; } }

        public override void OnStart() {
            startFrame = Game.frameCount;
            // A battle plays the music its scene chose; pushes are queued, so the scene has set
            // backgroundMusic by the time this runs. The demo has no battle and keeps the music.
            if (enemyTeam != null) {
                Sound.LoadNextMusic(BravelixTemplate.backgroundMusic); Sound.PlayNextMusic();
            }
        }

        public override void OnStop() {
            if (onGameOver != null) {
                onGameOver();
            }
            // The desk prompt waiting for the game to end starts as the game leaves the stack.
            if (TheHouseLevel.BravelixPromptAtDesk != null) {
                Script.StartScript(TheHouseLevel.BravelixPromptAtDesk);
                TheHouseLevel.BravelixPromptAtDesk = null;
            }
        }

        public override void Update() {
            // The click that started the game is not counted as leaving it.
            if (IsTopState && Game.HasFocus && startFrame < Game.frameCount && Mouse.LBP()) {
                Game.StopState(this);
            }
        }
    }

    /// <summary>
    /// The creature from Winkali's world that comes for the house at bedtime.
    /// </summary>
    public class Kali : Dude {
        public static Animation Attack { get { return placeholderWiggle; } }
        public void CutToPose(Animation pose) {
            PlayAnimation(pose, LoopMode.Loop);
        }
        public static IEnumerable<int> ZoomToGarden() {
            ClickableThing garden = World.EveryInanimateThing.OfType<ClickableThing>().FirstOrDefault(thing => thing.clickableThingDef.name == "Garden");
            Script.FrameScene(garden);
            while (!Dialog.IsFrameSceneComplete()) {
                yield return 0;
            }
        }
        public static IEnumerable<int> ZoomToIsaac() {
            Script.FrameScene(AI.Get("Isaac"));
            while (!Dialog.IsFrameSceneComplete()) {
                yield return 0;
            }
        }
    }

    public static class TheWinkaliLevel {
        public static Kali GetTheKali() {
            return World.Everything.OfType<Kali>().FirstOrDefault();
        }
        /// <summary>
        /// The team Winkali's side fields at the given point of its story.
        /// </summary>
        public static Team WinkaliTeam(Winkali.StoryProgress progress) {
            return new Team();
        }
    }

    public static class Band {
        public enum Progress { StartsToWorry, AbandonsIsaac }
    }
    public static class TheBandLevel {
        /// <summary>
        /// The team Isaac's band fields at the given point of its story.
        /// </summary>
        public static Team IsaacTeam(Band.Progress progress) {
            return new Team();
        }
    }

    /// <summary>
    /// Faces for portraits. A portrait is a speaker's name with one of these.
    /// </summary>
    public static class Portraits {
        public static readonly string normal = "normal";
        public static DialogPortrait GetPortrait(string name, string face) {
            return new DialogPortrait(name, face);
        }
    }
    /// <summary>
    /// Faces for a speaker who is not clearly seen.
    /// </summary>
    public static class Obscured {
        public static readonly string normal = "obscured";
    }

    public static class RotatedEvent {
        /// <summary>
        /// Steps both scripts each frame until both have finished.
        /// </summary>
        public static IEnumerable<int> Parallel(IEnumerable<int> first, IEnumerable<int> second) {
            IEnumerator<int> a = first.GetEnumerator();
            IEnumerator<int> b = second.GetEnumerator();
            bool aRunning = true;
            bool bRunning = true;
            while (aRunning | bRunning) {
                if (aRunning) { aRunning = a.MoveNext(); }
                if (bRunning) { bRunning = b.MoveNext(); }
                if (aRunning || bRunning) {
                    yield return 0;
                }
            }
        }
    }

    public static partial class TheHouseLevel {
        /// <summary>
        /// The desk scene to run when the Gariverse game now on the stack ends.
        /// </summary>
        public static IEnumerable<int> BravelixPromptAtDesk = null;
        /// <summary>
        /// Brings Bravelix back to the desk after the demo.
        /// </summary>
        static IEnumerable<int> BravelixIntroInDesk() {
            SetupReturnFromGameScene();
            while (ScreenTransition.IsInTransition) {
                yield return 0;
            }
            CleanupReturnFromGameScene();
        }
        static IEnumerable<int> TheEngadgeTutorial() {
            Bravelix.AdvanceStory(Bravelix.StoryProgress.EngadgeTutorialDone);
            yield break;
        }
        static IEnumerable<int> TheEngadgeTutorial2() {
            Bravelix.AdvanceStory(Bravelix.StoryProgress.EngadgeNineDone);
            yield break;
        }
        static IEnumerable<int> TheEngadgeCounterTutorial() {
            Engadget.IsInCounter = true;
            yield break;
        }
    }
}
