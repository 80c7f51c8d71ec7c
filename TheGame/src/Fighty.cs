/*
 * Runs a turn-based hex fighting match from static state. It builds fighters from profiles on a
 * randomized field, collects player and AI orders, and simulates the coming turn into a cached
 * TurnTransition. That transition drives preview animation, camera framing and the details view.
 * Each frame, Update advances a preview timer, then either services a stack of Interrupty overlays
 * (which freeze the clock) or turns the timer into a FightyClock phase, and then moves the camera
 * and UI. Any change to an order must call MarkTurnPreviewDirty so GetTurnTransition recomputes.
 * StepTurn commits that transition's final states to the fighters, pushes it onto turnHistory,
 * which replays and the details view read back, and checks for victory or defeat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame
{          
	public static class Fighty
	{
		#region Header

        /// <summary>
        /// GetCameraFocus starts from defaultZoom and lowers it toward minZoom only when a second
        /// fighter has to fit on screen. Scroll-wheel panning clamps its zoom to the range minZoom
        /// to maxZoom.
        /// </summary>
        public static readonly float defaultZoom = 1.25f;
        public static readonly float minZoom = 0.75f; // zoom out. allows player to see more of the field
        public static readonly float maxZoom = 2f; // zoom in. not expecting this to ever happen, but we should clamp the zoom just in case
        /// <summary>
        /// While isPanning is true, UpdateCamera puts the camera straight at panCameraFocus and
        /// panCameraZoom and ignores the fighter-driven destinations. UpdateCameraControls clears
        /// it on a left click, or when the game loses focus, the fight is not the top state, or an
        /// interrupt is pending.
        /// </summary>
        public static bool isPanning = false;
        public static Vector3 panCameraFocus = Vector3.Zero;
        public static float panCameraZoom = defaultZoom;
        /// <summary>
        /// Only gates the overlay drawn by DebugDrawCamera.
        /// </summary>
        public static bool debugDrawCamera = false;

		/// <summary>
		/// Magic effect stages that TestAndApplyMagicTriggers dispatches to. GetTurnTransition runs
		/// them in the declared order during one simulated turn.
		/// </summary>
		public enum MagicEffectPhase
		{
			PreFastMove, // dash is applied
			PreMove, // field collision, rest is applied
			PostMove, // stamina cost (other than rest), pose is determined by stamina
		}

        // different phases in the game that we care about when making animations; they may inform
        // turn preview playback as well as during the gameplay clock
		public struct FightyClock
		{
			/// <summary>
			/// GetClock reports Go when no preview is running; the other values only come from the
			/// FightPhasePreviewInfo tables below.
			/// </summary>
			public enum Phase
			{
				Go, PostGo, PreGo,
				PreHit, Hit, PostHit,
			}

            public Phase phase;
            public float turnTime; // [0, length of turn]
            public float phaseTime; // [0, length of phase]
            public float phaseRatio; // clamped ratio of phaseTime / length of phase
            public float animT; // [pose.minAnimT, pose.maxAnimT]
            /// <summary>
            /// Number of whole preview loops that have passed since the timer was reset.
            /// UpdateTurnPreview treats any value above zero as "the preview finished a cycle this
            /// frame".
            /// </summary>
            public int numElapsedPreviews;
		}

        /// <summary>
        /// One segment of a preview timeline. GetClock sums the durations of an array of these to
        /// find the segment that holds the current time, then lerps animT from minAnimTime to
        /// maxAnimTime across it. Equal min and max values hold a single pose for the whole
        /// segment.
        /// </summary>
        public struct FightPhasePreviewInfo
        {
            public FightyClock.Phase phaseType;
            public float duration;
            public float minAnimTime;
            public float maxAnimTime;

            public FightPhasePreviewInfo(FightyClock.Phase phase, float seconds, float minT, float maxT)
            {
                this.phaseType = phase;
                this.duration = seconds;
                this.minAnimTime = minT;
                this.maxAnimTime = maxT;
            }
        }

        /// <summary>
        /// A single 0.75 s run of the move, with animT going 0 to 1. It is used when the preview
        /// will not restart and there is no hit to linger on.
        /// </summary>
        private static readonly FightPhasePreviewInfo[] playTurnAndStopAtEnd = new FightPhasePreviewInfo[] {
            new FightPhasePreviewInfo(FightyClock.Phase.Go, 0.75f, 0f, 1f),
        };
        /// <summary>
        /// Loops over 2.25 s: 0.75 s of the move, a 1 s hold on the end pose (animT 1), then 0.5 s
        /// on the start pose (animT 0) before the next loop.
        /// </summary>
        private static readonly FightPhasePreviewInfo[] playTurnAndRestart = new FightPhasePreviewInfo[] {
            new FightPhasePreviewInfo(FightyClock.Phase.Go, 0.75f, 0f, 1f),
            new FightPhasePreviewInfo(FightyClock.Phase.PostGo, 1f, 1, 1),
            new FightPhasePreviewInfo(FightyClock.Phase.PreGo, 0.5f, 0, 0),
        };
        /// <summary>
        /// Five segments totalling 2.25 s (0.5 + 0.375 + 0.5 + 0.375 + 0.5). animT reaches 0.5 at
        /// the end of the wind-up and stays there for the whole 0.5 s Hit segment, so the contact
        /// frame is held.
        /// </summary>
        private static readonly FightPhasePreviewInfo[] showHitPhasesAndStopAtEnd = new FightPhasePreviewInfo[] {
            new FightPhasePreviewInfo(FightyClock.Phase.PreHit, 0.5f, 0, 0), // fighter acknowledges incoming hit
            new FightPhasePreviewInfo(FightyClock.Phase.PreHit, 0.375f, 0, 0.5f), // wind-up window, has hit shake
            new FightPhasePreviewInfo(FightyClock.Phase.Hit, 0.5f, 0.5f, 0.5f), // fighter hit, has voice clip
            new FightPhasePreviewInfo(FightyClock.Phase.PostHit, 0.375f, 0.5f, 1f), // aftermath
            new FightPhasePreviewInfo(FightyClock.Phase.PreHit, 0.5f, 1, 1), // final pose
        };
        /// <summary>
        /// Drops the opening acknowledgement and the final-pose hold of the stopping variant, and
        /// ends with the same PostGo/PreGo holds as playTurnAndRestart. The total is 2.75 s (0.375
        /// + 0.5 + 0.375 + 1 + 0.5).
        /// </summary>
        private static readonly FightPhasePreviewInfo[] showHitPhasesAndRestart = new FightPhasePreviewInfo[] {
            new FightPhasePreviewInfo(FightyClock.Phase.PreHit, 0.375f, 0, 0.5f), // wind-up window, has hit shake
            new FightPhasePreviewInfo(FightyClock.Phase.Hit, 0.5f, 0.5f, 0.5f), // fighter hit, has voice clip
            new FightPhasePreviewInfo(FightyClock.Phase.PostHit, 0.375f, 0.5f, 1f), // aftermath
            new FightPhasePreviewInfo(FightyClock.Phase.PostGo, 1f, 1, 1), // next turn recovery tweak
            new FightPhasePreviewInfo(FightyClock.Phase.PreGo, 0.5f, 0, 0), // current turn tweak
        };

		/// <summary>
		/// StepTurn reads this for the win motivation and the save call. SetupFight compares it
		/// with FightGameState.firstScenario to decide whether to start the tutorial.
		/// </summary>
		public static Scenario currentScenario = null;
        /// <summary>
        /// Fighters spotlighted one at a time while a turn ends. The head is selected and becomes
        /// the camera focus. UpdateTurnPreview dequeues one per completed preview cycle and commits
        /// the turn once one or none is left.
        /// </summary>
        private static Queue<Fighter> endOfTurnHighlights = new Queue<Fighter>();
		public static bool showAIMovesInPreview = true; // fade to inform, but give player the chance to overwrite moves?
		public static FightField theField = null; // null iff game is not running
		public static int numTurns = 0;
        public static Fighter selectedFighter = null; // whose turn is it?
		/// <summary>
		/// Seconds since the last ResetPreviewTimer. It only advances in UpdatePreviewTimer, and
		/// GetClock maps it onto the active phase table.
		/// </summary>
		public static float previewTimer = 0; // drives animations
		/// <summary>
		/// Set by CommenceStepTurn and cleared by StepTurn. While it is set, the preview does not
		/// restart, and finishing a cycle commits the turn.
		/// </summary>
		public static bool isTurnEnding = false; // during that period before the preview turns into outcome
		public static bool isPreviewPlaying = false; // false if you just need time to think
		/// <summary>
		/// Only when this is true does GetClock wrap the timer into repeated loops and
		/// UpdateTurnPreview keep the preview playing after a cycle. Otherwise the preview stops
		/// after one run.
		/// </summary>
		public static bool isLoopingPreview = false;
        public static bool isMatchOver = false; // gameplay over. you can no longer make turns
        public static bool isDefeated = false;
        /// <summary>
        /// Cache filled by GetTurnTransition. Null means it must be rebuilt from the current orders
        /// on the next request.
        /// </summary>
        public static TurnTransition previewTurnTransition = null; // discard to start over
        /// <summary>
        /// Committed transitions with the newest on top, so ElementAt(0) is the latest turn and
        /// ElementAt(Count - 1) is the first.
        /// </summary>
        public static Stack<TurnTransition> turnHistory = new Stack<TurnTransition>();

		/// <summary>
		/// Index into turnHistory (0 is the newest) of the turn being replayed. UpdateTurnPreview
		/// counts it down once per cycle, so a replay runs from older turns toward the newest. It
		/// is parked at turnHistory.Count when no replay is running.
		/// </summary>
		public static int replayTurnIndex = 0;
		public static bool isReplaying = false; // true iff outcome is being shown
        public static bool isReplayingWholeFight = false; // reset when replay is interrupted

		public static int bongHandle = 0;
		public static int clapCount = 0;
		/// <summary>
		/// Only the top interrupt is updated. While the stack is non-empty, GetClock returns the
		/// frozen interruptClock and the fight commands stay hidden.
		/// </summary>
		public static Stack<Interrupty> pendingInterrupts = new Stack<Interrupty>();
		public static Random rand = new Random();

		// camera work
		public static bool zoomOutMode = false;
		/// <summary>
		/// UpdateCamera positions fightCam every frame. fightCamBlend eases it toward
		/// blendDestFocus and blendDestZoom, and pendingCameraCut makes the next UpdateCamera jump
		/// there without blending.
		/// </summary>
		public static CameraStack.ManualCam fightCam = null;
		public static CameraBlend fightCamBlend = null;
		public static bool pendingCameraCut = false;
		public static Vector3 blendDestFocus = Vector3.Zero;
		public static float blendDestZoom = 1;

        /// <summary>
        /// Zero-based turn shown by the details view. -1, or a value equal to numTurns, means the
        /// current uncommitted turn.
        /// </summary>
        public static int detailsTurnIndex = -1;

        
        /// <summary>
        /// showOutcomeOnTurnEnd makes CommenceStepTurn play the outcome before committing.
        /// playPreviewOnTurnStart makes OnTurnStart start a preview. firstPreviewPending defers the
        /// first OnTurnStart until the screen transition and tutorial allow it.
        /// </summary>
        public static bool showOutcomeOnTurnEnd = true;
        public static bool playPreviewOnTurnStart = false;
        public static bool firstPreviewPending = true;

        public static bool unlockAllMoves = false;
        public static bool canControlEnemies = false;


		/// <summary>
		/// Full-screen overlay that pauses the fight. Its lifecycle is Start (sets IsStarted, then
		/// calls OnStart), Update every frame while it is the top of pendingInterrupts and returns
		/// true, then Stop and removal.
		/// </summary>
		public abstract class Interrupty
		{
            private bool isStarted = false;
			public bool IsStarted { get { return isStarted; } }

			public virtual void Start()
			{
                isStarted = true;
				OnStart();
			}
			public virtual void Stop()
			{ 
                isStarted = false;
			}

			public abstract void OnStart();
			public abstract void Draw();
			// returns true iff we're still interrupting
			public abstract bool Update();
			/// <summary>
			/// Only consulted for a started top interrupt. Returning true makes Fighty.UpdateCamera
			/// skip its own camera work for that frame.
			/// </summary>
			public virtual bool UpdateCamera() { return false; }
			// if return value is false, does not try to change fade
			public virtual bool GetCharacterFade(Fighter f, ref float alpha) { return false; }
		}

        /// <summary>
        /// Result of simulating one turn. The per-fighter arrays run parallel to fighters, so index
        /// i always refers to the same fighter. initialStates hold each fighter's state at turn
        /// start with its order applied, and finalStates hold the outcome.
        /// </summary>
        public class TurnTransition
        {
            public Fighter[] fighters;
            public Fighter.Pose[] desiredPoses;
            public IntVector2[] desiredVelocities;
            public Fighter.TurnState[] initialStates;
            public Fighter.TurnState[] finalStates;
            public int[] staminaStolen;
            public int[] damageTaken;
            public List<GetStringDelegate>[] narratives;
            public List<FightMove.AttackEffect> attacks;
            public List<FighterCollideInfo> allCollisions;
            public List<FightMagic.Trigger> magics;
            public List<FightMagic.Trigger> turnStartMagics;

            /// <summary>
            /// Linear search by reference. It returns -1 when the fighter was not on the field when
            /// the transition was built, and callers check this before indexing the parallel
            /// arrays.
            /// </summary>
            public int GetIndex(Fighter fighter)
            {
                int i = 0;
                foreach (Fighter f in fighters)
                {
                    if (f == fighter) return i;
                    i++;
                }
                return -1;
            }
        }
		#endregion

		#region Scenario/Module
		/// <summary>
		/// Pairs a fight scenario with the party that plays it.
		/// </summary>
		public class TestScenario
		{
			public string name;
			public Scenario fight = null;
			public Party party = null;
		}

		public class Party
		{
			public List<Profile> members = new List<Profile>();
		}

		/// <summary>
		/// Data SetupFight consumes. randomLevelSeed goes to FightField.Randomize. A positive
		/// winMotivation is awarded in StepTurn on victory and shown in the victory message.
		/// </summary>
		public class Scenario
		{
			// battle map
			public string battleMap;
			public string blockerImageLocation;

			// post-battle map
			public string postWinMap;
			public IEnumerable<ComicPanel> postWinComic;
			public Winkali.StoryProgress winStoryProgress;

			// party
			public List<Profile> enemies = new List<Profile>();
			/// <summary>
			/// If the starting positions do not fit, SetupFight retries with seed + 1, seed + 2 and
			/// so on.
			/// </summary>
			public int randomLevelSeed = -1;
			public int winMotivation = 1;
		}

		/// <summary>
		/// Animation slots for a fighter. poseAnims has one entry per name in Fighter.Pose, and the
		/// grapple arrays have one per grapple layer.
		/// </summary>
		public class AnimProfile
		{
			public bool hasGrapplingAnims = false;
			public Animation[] holdingAnims = new Animation[FighterContent.numGrappleLayers];
			public Animation[] heldAnims = new Animation[FighterContent.numGrappleLayers];
			public Animation[] poseAnims = new Animation[Enum.GetNames(typeof(Fighter.Pose)).Length];
		}

		/// <summary>
		/// Template that SetupFighter turns into a Fighter. The fighter keeps a reference to it so
		/// ResetFight can rebuild it. auras are cast as triggers at setup, and the start flags
		/// choose the initial pose and board presence.
		/// </summary>
		public class Profile
		{
			public string name;
			public string contentFolder = null;
			public Fighter.Stats stats = new Fighter.Stats();
			public FighterAI.Brain brain = null;
			public Vector2 portraitOffset = Vector2.Zero;
			public bool startUnspawned = false;
			public bool startOffBoard = false;
			public FightMagic.Aura[] auras = null; // otherwise empty, hopefully
			public AnimProfile animProfile = null;
			public string[] animNames = null;
			public bool canParry = true;
			public bool canGrab = true;
			public bool canJab = true;
			public bool canStrongPunch = true;
			public bool canDash = true;
			public bool canLeap = true;
			public bool canSweep = true;
			public bool canSpecial = true;

			public Profile(string n)
			{
				name = n;
			}

			public Profile(string n, FighterAI.Brain b)
			{
				name = n;
				brain = b;
			}

			/// <summary>
			/// Copies every field by assignment. Reference-typed members such as brain, auras,
			/// animProfile and animNames therefore end up shared with the source profile.
			/// </summary>
			public Profile(Profile other)
			{
				this.name = other.name;
				this.contentFolder = other.contentFolder;
				this.stats = other.stats;
				this.brain = other.brain;
				this.canParry = other.canParry;
				this.canJab = other.canJab;
				this.canGrab = other.canGrab;
				this.canStrongPunch = other.canStrongPunch;
				this.canDash = other.canDash;
				this.canLeap = other.canLeap;
				this.canSweep = other.canSweep;
				this.canSpecial = other.canSpecial;
				this.startUnspawned = other.startUnspawned;
				this.startOffBoard = other.startOffBoard;
				this.auras = other.auras;
				this.animProfile = other.animProfile;
				this.animNames = other.animNames;
				this.portraitOffset = other.portraitOffset;
			}
		}
		#endregion

		#region Setup
		/// <summary>
		/// One-time creation of the field, fight camera and blender, plus subsystem initialization.
		/// It must run before SetupFight, which relies on theField, fightCam and fightCamBlend.
		/// </summary>
		public static void Init()
		{
            FightySound.Init();

			FightMagic.Init();

			// Networking is switched off before FightyNet.Init runs.
			FightyNet.IsOn = false;

			theField = new FightField();
			theField.Init();
			FightyNet.Init();
			FightyUI.Init();
			FightyDraw.Load();

			fightCam = new CameraStack.ManualCam();
			fightCamBlend = new CameraBlend();
			// The blend moves the camera at most two hex widths and two zoom units per second, and
			// each blend lasts between 0.2 and 0.5 seconds.
			fightCamBlend.maxCameraDistPerSecond = Hexy.hexWidthTiles * 2;
			fightCamBlend.maxZoomDistPerSecond = 2;
			fightCamBlend.minSecondsToBlend = 0.2f;
			fightCamBlend.maxSecondsToBlend = 0.5f;

			FighterContent.Init();
            FightTutor.Init();
		}

		/// <summary>
		/// Switches the view into fight mode: clears queued dialog, sets the camera projection and
		/// activates fightCam.
		/// </summary>
		public static void Enable()
		{
            Dialog.ClearImmediate(); // shouldn't clear scenario dialog between consecutive fights

			// moderate zoom-in
			Camera.SetProjection(
				new IntVector2(16, 0), 1f,
				new IntVector2(0, 8), 1f,
				new IntVector2(0, -16), 4);

            CameraStack.GotoCamera(fightCam);
		}

		/// <summary>
		/// Tears down match state (turn count, cache, history, fighters, live magic triggers,
		/// highlights), retires fightCam, cuts to whatever camera is then active, and unloads
		/// fighter content.
		/// </summary>
		public static void Disable() // to go to another game state; clean up UI that uses threads
		{
            FightyUI.ClearForceShowToolTip();
            FightTutor.Clear();

			numTurns = 0;
			previewTurnTransition = null;
			turnHistory.Clear();
			theField.fighters.Clear();
			FightMagic.triggers.Clear();
			endOfTurnHighlights.Clear();

			FightyUI.DisableUI();
			CameraStack.RetireCamera(fightCam);
			CameraStack.CutToActiveCamera();
			currentScenario = null;

            FighterContent.Unload();
		}

		// Fight must not be running yet
		public static void SetupFight(Scenario scenario, Party party)
		{
			// Clears match flags, history and the cached preview before building fighters, so no
			// state carries over from an earlier fight.
			isMatchOver = false;
            isDefeated = false;

			numTurns = 0;
			previewTurnTransition = null;
			turnHistory.Clear();
			
			theField.fighters.Clear();
			FightMagic.triggers.Clear();

			currentScenario = scenario;

			// The field layout is generated from the scenario seed before starts are resolved,
			// because ResolveStartingPositions checks the new environment.
			theField.Randomize(scenario.randomLevelSeed);

			// STARTING POSITIONS
			List<IntVector2> allyStarts = ResolveStartingPositions(0, party.members.Count);
			// Allies start with facing sixth 0 and enemies with facing sixth 3, the opposite
			// direction, so the two groups face each other.
			List<IntVector2> enemyStarts = ResolveStartingPositions(3, scenario.enemies.Count);
			int spawnIter = 0;
			// Regenerates the field with seed + 1, + 2 and so on until both sides have one start
			// per fighter. After 1001 attempts it throws.
			while (allyStarts.Count < party.members.Count || enemyStarts.Count < scenario.enemies.Count)
			{
				spawnIter++;
				theField.Randomize(scenario.randomLevelSeed + spawnIter);
				allyStarts = ResolveStartingPositions(0, party.members.Count);
				enemyStarts = ResolveStartingPositions(3, scenario.enemies.Count);
				if (spawnIter > 1000) throw new Exception("Shiiiit");
			}


			// Allies get team 0 and enemies team 1. The i-th profile takes the i-th resolved
			// start.
			int i = 0;
			foreach (Profile prof in party.members)
			{
				Fighter ally = new Fighter();
				SetupFighter(ally, prof, 0, allyStarts.ElementAt(i), 0);
				theField.fighters.Add(ally);
				i++;
			}
			i = 0;
			foreach (Profile prof in scenario.enemies)
			{
				Fighter enemy = new Fighter();
				SetupFighter(enemy, prof, 1, enemyStarts.ElementAt(i), 3);
				theField.fighters.Add(enemy);
				i++;
			}

			// AI orders are assigned before any preview so the player sees them in the simulated
			// turn.
			if (showAIMovesInPreview) FighterAI.AssignAIMoves();

			// Selects the first fighter still needing a player order, or null if there is none.
			selectedFighter = theField.fighters.FirstOrDefault(f => f.needsPlayerOrder);
			StopPreview();
			MarkTurnPreviewDirty();

			// Forces the next camera update to jump to the new framing instead of blending from
			// the previous fight's position.
			pendingCameraCut = true;
			UpdateCamera();

            if (scenario == FightGameState.firstScenario)
            {
                FightTutor.StartTutorial(FightTutor.basicsTutorial);
            }

            // OnStartFight later sets firstPreviewPending to true regardless of this value.
            firstPreviewPending = playPreviewOnTurnStart;
		}

		/// <summary>
		/// Reveals the fight UI and signals the screen transition. Setting firstPreviewPending lets
		/// UpdateTurnPreview call OnTurnStart once the transition and tutorial allow.
		/// </summary>
		public static void OnStartFight()
		{
			FightyUI.EnableUI();
			FightyUI.RefreshSelectedFighterUI();
            FightyUI.HideCommandsUntilReady();

			ScreenTransition.SignalGo();
            firstPreviewPending = true;
		}

		/// <summary>
		/// Restarts the same fighters on the same field, rebuilding each from its stored profile,
		/// initialPosition and initialFacingSixth rather than re-randomizing. It ends by calling
		/// OnTurnStart directly.
		/// </summary>
		public static void ResetFight()
		{
			isMatchOver = false;
            isDefeated = false;
			numTurns = 0;
			turnHistory.Clear();
			FightMagic.triggers.Clear();
			endOfTurnHighlights.Clear();
			foreach (Fighter f in theField.fighters)
			{
				SetupFighter(f, f.profile, f.team, f.initialPosition, f.initialFacingSixth);
			}
			selectedFighter = theField.fighters.FirstOrDefault(f => f.needsPlayerOrder);

			if (showAIMovesInPreview) FighterAI.AssignAIMoves();
			MarkTurnPreviewDirty();
			ResetPreviewTimer();

			FightyUI.GotoPage(FightyUI.CommandPage.ChooseAction, true);
			FightyUI.RefreshSelectedFighterUI();

            OnTurnStart();
		}

		// assumes profile has its name
		public static void SetupFighter(Fighter f, Profile profile, int team, IntVector2 position, int facingSixth)
		{
			// Every field is rewritten, so the same Fighter can be reinitialized by ResetFight.
			// theField must already exist.
			f.team = team;
			f.field = theField;
			f.name = profile.name;
			// Team 0 is drawn white and every other team blue.
			f.color = team == 0 ? Color.White : Color.Blue;
			// A fresh Stats is built from the profile's values, and the fighter then starts at
			// full stamina and HP.
			f.stats = new Fighter.Stats(profile.stats);
			f.state = new Fighter.TurnState(f);
			f.state.pose = Fighter.Pose.Ready;
			f.state.magicEffects.Clear();
			f.state.stamina = f.stats.maxStamina;
			f.state.hp = f.stats.maxHp;
			f.state.position = position;
			f.state.facing = Hexy.GetIncrementFromSixth(facingSixth);
			f.brain = profile.brain;
			f.profile = profile;
			f.moveOrder = null;
			f.facingOrder = -1;
			// Only fighters the player can control wait for an order.
			f.needsPlayerOrder = f.CanControl;
			// Remembered so ResetFight can restore the start.
			f.initialPosition = position;
			f.initialFacingSixth = facingSixth;
			f.state.isOffBoard = profile.startOffBoard;
			// Unspawned fighters start KOed, which keeps them out of targeting and out of
			// StepTurn's count of standing enemies.
			if (profile.startUnspawned) f.state.pose = Fighter.Pose.KOed;

            RefreshFlowerUnlocks(f);

			// Each aura is cast with the fighter as both caster and target and added to the live
			// trigger list. This is why SetupFight and ResetFight clear FightMagic.triggers first.
			if (profile.auras != null)
			{
				foreach (FightMagic.Aura aura in profile.auras)
				{
					FightMagic.triggers.Add(FightMagic.CastAura(f, aura, f));
				}
			}
		}

        /// <summary>
        /// Rebuilds the special moves of team 0 fighters from garden flowers that list the
        /// fighter's name, have their magic unlocked and carry a SpecialMove. Fighters on other
        /// teams keep their specials untouched.
        /// </summary>
        public static void RefreshFlowerUnlocks(Fighter f)
        {
            if (f.team == 0)
            {
                f.specials.Clear();
                foreach (GardenFlower flower in TheGarden.allFlowers)
                {
                    if (flower.GetPartyNameList().Contains(f.name) && flower.IsMagicUnlocked
                        && flower.move != null && flower.move is SpecialMove)
                    {
                        f.specials.Add((SpecialMove)flower.move);
                    }
                }
            }
        }

        public static void RefreshAllFlowerUnlocks()
        {
            foreach (Fighter f in theField.fighters) RefreshFlowerUnlocks(f);
        }
		#endregion

		#region Drawing
		/// <summary>
		/// Rendering is delegated entirely to FightyDraw.
		/// </summary>
		public static void Draw()
		{
			FightyDraw.Draw();
		}
		#endregion

        #region Update Loop
        /// <summary>
        /// prevFrameClock is the clock from the last frame. PushInterrupty copies it into
        /// interruptClock, so animations freeze on the frame at which an interrupt arrived.
        /// </summary>
        public static FightyClock prevFrameClock;
        public static FightyClock interruptClock;

		public static void Update()
		{
			// update a couple timers
			UpdatePreviewTimer();
			// Network update runs after the timer and before either interrupts or preview logic
			// read the clock.
			FightyNet.Update();

			FightyClock clock;

            // Interrupts and turn preview are exclusive. While any interrupt is pending, preview
            // cycling, turn stepping and replay advancement do not run.
            if (pendingInterrupts.Count > 0)
            {
                // interruptions freeze the gamestate, blackout UI, and show their own content.
                UpdateTurnInterrupts();
                // The sound system still receives the frozen interrupt clock.
                clock = GetClock();
                FightySound.Update(clock);
            }
            else clock = UpdateTurnPreview();

            UpdateCamera();
			FightyUI.Update();

            // Stored after the camera and UI have run, so a PushInterrupty next frame freezes on
            // this frame's clock.
            prevFrameClock = clock;
		}

        /// <summary>
        /// Services only the top interrupt. The stack is swapped for an empty one first, so
        /// interrupts pushed during Start or Update collect separately and can be placed above the
        /// saved stack afterwards.
        /// </summary>
        private static void UpdateTurnInterrupts()
        {
            Interrupty freshestInt = pendingInterrupts.Peek();
            Stack<Interrupty> revamped = pendingInterrupts;
            pendingInterrupts = new Stack<Interrupty>();

            // PushInterrupty already starts what it pushes. This covers an interrupt that is on
            // top but not started, hiding commands before starting it.
            if (!freshestInt.IsStarted)
            {
                FightyUI.HideCommandsUntilReady();
                freshestInt.Start();
            }

            // The pop comes after Update, so the popped entry is this interrupt and not one that
            // Update pushed.
            if (!freshestInt.Update())
            {
                freshestInt.Stop();
                revamped.Pop(); // AFTER calling Update() allows interrupts to push and start new interrupts
            }

            // Keeps the push order. For example, if Update pushed A then B, ToArray gives [B, A],
            // the loop pushes A then B, and B ends on top as it would have done directly.
            if (pendingInterrupts.Count > 0)
            {
                // Update pushed new interrupts; put them on top
                Interrupty[] ints = pendingInterrupts.ToArray();
                for (int i = ints.Length - 1; i >= 0; i--) revamped.Push(ints[i]);
            }

            pendingInterrupts = revamped;

            // Commands come back only once every interrupt has finished.
            if (pendingInterrupts.Count == 0)
            {
                FightyUI.theUI.Show();
                FightyUI.AllowFightMoves();
            }
        }

        // returns current fighty clock so we don't have to do it more than once per FightyUpdate
        private static FightyClock UpdateTurnPreview()
        {
            // Deferred first turn start: it runs once, after the screen transition has finished
            // and the tutorial is ready.
            if (firstPreviewPending && !ScreenTransition.IsInTransition && FightTutor.IsReadyToShowFirstTurn)
            {
                firstPreviewPending = false;
                OnTurnStart();
            }

            // The clock is computed once per frame and shared with sound and the caller.
            FightyClock result = GetClock();
            FightySound.Update(result);

            bool cycled = result.numElapsedPreviews > 0;
            if (cycled)
            {
                // During turn end, each finished cycle either commits the turn, when one or no
                // highlight is left, or moves to the next highlighted fighter and restarts the
                // clock.
                if (isTurnEnding)
                {
                    if (endOfTurnHighlights.Count <= 1)
                    {
                        StepTurn();
                        return result;
                    }
                    else
                    {
                        endOfTurnHighlights.Dequeue();
                        ResetPreviewTimer();
                        SelectFighter(endOfTurnHighlights.Peek());
                        return result;
                    }
                }
                else if (isReplaying)
                {
                    // Replay walks toward the newest turn. When the index would pass 0 the replay
                    // ends, the index is parked at turnHistory.Count and every playback flag is
                    // cleared.
                    replayTurnIndex--; // step 0 to step -1 to signify end of replaying
                    if (replayTurnIndex < 0)
                    {
                        replayTurnIndex = turnHistory.Count;
                        isReplaying = false;
                        isReplayingWholeFight = false;
                        isPreviewPlaying = false; // if we were previewPlaying too long
                        isLoopingPreview = false;
                    }
                    // Restarting the timer makes the next turn of the replay, or the idle state,
                    // begin at time zero.
                    ResetPreviewTimer(); // whether we increment or reset, restart preview clock

                    FightyUI.RearrangeCommandUI();
                    FightyUI.RefreshPortraitMagicIcons();
                    return result; // we've restarted the clock. that's all we need to do
                }
                else if (isPreviewPlaying && !isLoopingPreview)
                {
                    // stop playing turn
                    isPreviewPlaying = false;
                    return result;
                }
            }

            return result;
        }

		#endregion

        #region Fighter Selection, Ordering
		/// <summary>
		/// Puts the selected fighter back into "needs order" if it is controllable and drops its
		/// move and facing orders. SelectFighter passes doNotRefreshYet so that the outgoing
		/// fighter's UI is not refreshed.
		/// </summary>
		public static void ClearOrder(bool doNotRefreshYet = false)
		{
			if (selectedFighter != null)
			{
				MarkTurnPreviewDirty();
				selectedFighter.needsPlayerOrder = selectedFighter.CanControl;
				selectedFighter.moveOrder = null;
				selectedFighter.facingOrder = -1;

				if (!doNotRefreshYet)
				{
					StopPreview(); // something changed after the last preview!
                    FightyUI.RefreshSelectedFighterUI();
				}
			}
		}

		/// <summary>
		/// Ignored unless the selected fighter is controllable. With isEntireOrder false the
		/// fighter stays flagged as needing an order after the move is set.
		/// </summary>
		public static void GiveOrder(FightMove move, bool isEntireOrder = true)
		{
			if (selectedFighter != null && selectedFighter.CanControl)
			{
				selectedFighter.moveOrder = move;
				selectedFighter.facingOrder = -1;
				selectedFighter.needsPlayerOrder = !isEntireOrder;
				
				MarkTurnPreviewDirty();
                if (selectedFighter.CanControl)
                {
                    // The target is cleared before searching, so FindNextValidTarget does not
                    // cycle past it. The old target is passed as the priority, so it is kept when
                    // still valid and no farther than the nearest valid target. A grappler that
                    // already has a partner keeps that partner.
                    bool isHolding = selectedFighter.state.pose == Fighter.Pose.Holding || selectedFighter.state.pose == Fighter.Pose.Held;
                    if (!isHolding || selectedFighter.state.target == null)
                    {
                        Fighter prevT = selectedFighter.state.target;
                        selectedFighter.state.target = null;
                        FindNextValidTarget(prevT);
                    }
                }

				// Marked dirty again after the target change, then the preview restarts from zero
				// to show the new order.
				MarkTurnPreviewDirty();
				isPreviewPlaying = true;
				ResetPreviewTimer();

                // Choosing a move from the magic page returns the command UI to the action page.
                if (FightyUI.commandPage == FightyUI.CommandPage.ChooseMagic)
                {
                    FightyUI.GotoPage(FightyUI.CommandPage.ChooseAction, false);
                    FightyUI.RefreshSelectedFighterUI(true);
                }
                else FightyUI.RefreshSelectedFighterUI();
			}
		}

		/// <summary>
		/// Ignored while staggering or grappling. ApplyTurnToDesiredFacing never reads facingOrder
		/// for those poses, and for grapplers it aims at the partner instead. Values outside 0 to 5
		/// are stored but ignored there too.
		/// </summary>
		public static void GiveFacingOrder(int sixth)
		{
			if (selectedFighter == null
				|| selectedFighter.state.pose == Fighter.Pose.Staggering
				|| selectedFighter.state.pose == Fighter.Pose.Holding
				|| selectedFighter.state.pose == Fighter.Pose.Held)
			{
				return;
			}

			else
			{
				selectedFighter.needsPlayerOrder = false;
				selectedFighter.facingOrder = sixth;
				MarkTurnPreviewDirty();
				isPreviewPlaying = true;
				ResetPreviewTimer();
				FightyUI.RefreshSelectedFighterUI();
			}
		}

		/// <summary>
		/// Reselecting the current fighter does nothing, not even the sound.
		/// </summary>
		public static void SelectFighter(Fighter f)
		{
			if (f == selectedFighter) return;

			Sound.Play(Player.pressToInteractSound, 0.75f, 0f, 0f);

            // If the outgoing fighter holds a move but is still flagged as needing an order, that
            // partial order is cleared without a UI refresh.
            if (selectedFighter != null && selectedFighter.moveOrder != null && selectedFighter.needsPlayerOrder) 
                ClearOrder(true); // don't userefresh yet!

            FightyUI.theUI.picky = null;
            selectedFighter = f;
            FightyUI.GotoPage(FightyUI.CommandPage.ChooseAction, true);
            FightyUI.RefreshSelectedFighterUI(true);
            FightyUI.HideCommandsUntilReady();
        }

        /// <summary>
        /// Uses the targeter's current target mode, and returns false for a null targeter.
        /// </summary>
        public static bool IsValidTargetOf(Fighter potentialTarget, Fighter targeter)
        {
            if (targeter == null) return false;
            return IsValidTargetOf(potentialTarget, targeter, targeter.CurrentTargetMode);
        }

        public static bool IsValidTargetOf(Fighter potentialTarget, Fighter targeter, Fighter.TargetMode targetMode)
        {
            if (targeter == null) return false; else if (potentialTarget == null) return false;
            // ManualFacing mode means the fighter aims by facing, so nobody counts as a target.
            if (targetMode == Fighter.TargetMode.ManualFacing) return false;

            // KOed and off-board fighters are never targetable. Airborne fighters are targetable
            // only by a fighter whose order is a BlockMove.
            if (potentialTarget.state.pose == Fighter.Pose.KOed) return false;
            if (potentialTarget.state.isOffBoard) return false;

            // Can't pick a target who's in the air, unless blocking
            if (potentialTarget.state.isInAir && !(targeter.moveOrder is BlockMove)) return false;
            
            // if tutorial controlling and needs a certain target, make sure this one is it
            if (FightTutor.currentMessage != null
                && FightTutor.currentMessage.chooseTargetIndex != -1
                && theField.GetFighterIndex(potentialTarget) != FightTutor.currentMessage.chooseTargetIndex)
            {
                return false;
            }

            bool isValidTarget = false; 
            switch (targetMode)
            {
                case Fighter.TargetMode.AllyOnly: isValidTarget = potentialTarget.team == targeter.team; break;
                case Fighter.TargetMode.Anyone: isValidTarget = true; break;
                // Sharing the targeter's hex counts as adjacent here as well as being one hex
                // away.
                case Fighter.TargetMode.AdjacentEnemyOnly: isValidTarget = potentialTarget.team != targeter.team
                    && (potentialTarget.state.position == targeter.state.position || Hexy.IsAdjacent(potentialTarget.state.position, targeter.state.position)); break;
                // Every other mode accepts any fighter on a different team.
                default: isValidTarget = potentialTarget.team != targeter.team; break;
            }
            if (!isValidTarget) return false;

            return CheckMoveSpecificTargetCriteria(potentialTarget, targeter);
        }

        // A parry or block can only target a punch aimed at the blocker, a sweep, or a leap landing on the blocker.
        public static bool CheckMoveSpecificTargetCriteria(Fighter potentialTarget, Fighter targeter)
        {
            // A targeter with no move order fails this check, so IsValidTargetOf rejects every
            // candidate for it.
            if (targeter == null || potentialTarget == null || targeter.moveOrder == null) return false;

            // is this a blockable?
            bool isBlockable = false;
            // Moves other than Parry and Block have no extra criteria and fall through to true.
            switch (targeter.moveOrder.CodeValue)
            {
                case FightMove.Code.Parry:
                case FightMove.Code.Block: isBlockable = true; break;
            }

            if (isBlockable)
            {
                bool isBlockableTarget = false;

                if (potentialTarget.moveOrder != null)
                {
                    switch (potentialTarget.moveOrder.CodeValue)
                    {
                        case FightMove.Code.Summon: break;
                        case FightMove.Code.QuickPunch:
                        case FightMove.Code.StrongPunch:
                            isBlockableTarget = potentialTarget.state.target == targeter; break;
                        case FightMove.Code.Sweep:
                            isBlockableTarget = true; break;
                        case FightMove.Code.Leap:
                            // A leap is blockable only on its second turn (moveTurnIndex 1) and
                            // only when it lands on the blocker's hex. Summon and any code not
                            // listed stay unblockable.
                            isBlockableTarget = potentialTarget.state.position == targeter.state.position && potentialTarget.state.moveTurnIndex == 1; break;
                    }
                }
                else if (potentialTarget.state.pose == Fighter.Pose.Leaping)
                {
                    isBlockableTarget = potentialTarget.state.position == targeter.state.position;
                }

                if (!isBlockableTarget) return false;
            }

            return true;
        }

		public static void FindNextValidTarget(Fighter prioritizedFighter = null)
		{
            // Works only on selectedFighter, and leaves its target unchanged when no rule picks a
            // new one.
            if (selectedFighter == null) return;

            Fighter newT = selectedFighter.state.target;
            Fighter prevT = newT;
            var targetMode = selectedFighter.CurrentTargetMode;

            // KOed fighters lose their target.
            if (selectedFighter.state.pose == Fighter.Pose.KOed)
            {
                newT = null;
            }
            else if (selectedFighter.state.pose == Fighter.Pose.Holding || selectedFighter.state.pose == Fighter.Pose.Held)
            {
                // Grapplers target the prioritized fighter if one is given. Otherwise they target
                // the fighter that targets them while holding or held in the opposite pose,
                // meaning their grapple partner.
                if (prioritizedFighter != null)
                {
                    newT = prioritizedFighter;
                }
                else
                {
                    newT = theField.fighters.FirstOrDefault(f =>
                        f.state.target == selectedFighter && (f.state.pose == Fighter.Pose.Holding || f.state.pose == Fighter.Pose.Held) && f.state.pose != selectedFighter.state.pose);
                }
            }
            else
            {
                // Distances are measured from where the selected fighter ends this turn in the
                // cached preview (or its current position if it is missing) to each candidate's
                // current position.
                var finalState = GetTurnTransition().finalStates.FirstOrDefault(s => s.fighter == selectedFighter);
                IntVector2 selectedFighterPos = finalState != null ? finalState.position : selectedFighter.state.position;

                // Every mode except AllyOnly searches only adjacent enemies, so cycling never
                // jumps to a distant opponent.
                var searchTargetMode = targetMode == Fighter.TargetMode.AllyOnly ?
                    Fighter.TargetMode.AllyOnly : Fighter.TargetMode.AdjacentEnemyOnly;
                var validTargets = theField.fighters.Where(f => IsValidTargetOf(f, selectedFighter, searchTargetMode)).
                    OrderBy(f => Hexy.GetDistanceInIncrements(f.state.position, selectedFighterPos)).ToArray();
                
                if (validTargets.Length > 0)
                {
                    // Repeated calls cycle through the sorted targets. For example, with three
                    // valid targets and the current one at index 2, (2 + 1) % 3 gives index 0.
                    int selIndex = prevT == null ? -1 : Array.IndexOf(validTargets, prevT);
                    if (selIndex >= 0) newT = validTargets[(selIndex + 1) % validTargets.Length];
                    else
                    {
                        newT = validTargets[0];

                        // With no current target, the nearest one is taken, unless the prioritized
                        // fighter is valid and at least as close.
                        if (prioritizedFighter != null && validTargets.Contains(prioritizedFighter)
                            && Hexy.GetDistanceInIncrements(prioritizedFighter.state.position, selectedFighterPos) <= Hexy.GetDistanceInIncrements(newT.state.position, selectedFighterPos))
                        {
                            newT = prioritizedFighter;
                        }
                    }
                }
            }

            // The preview is invalidated only when the target actually changes.
            if (newT != selectedFighter.state.target)
            {
                selectedFighter.state.target = newT;
                MarkTurnPreviewDirty();
            }
		}
		#endregion

        #region Utility
		/// <summary>
		/// Maps a hex facing sixth to a frame in an eight-direction sprite sheet. C# % keeps the
		/// sign, so negatives are lifted into 0 to 5 first: -1 becomes 5 and returns 3, and 6
		/// becomes 0 and returns 2. Frames 0 and 4 are never returned.
		/// </summary>
		public static int SixthToFrameIn8(int sixth)
		{
			int su = sixth % 6;
			while (su < 0) su += 6;
			switch (su)
			{
				case 0: return 2;
				case 1: return 1;
				case 2: return 7;
				case 3: return 6;
				case 4: return 5;
				case 5: return 3;
			}
			// unreachable
			return 0;
		}
		#endregion

		#region Turn Preview and Step
		/// <summary>
		/// Restarting the timer restarts the current phase table from its first segment.
		/// </summary>
		public static void ResetPreviewTimer()
		{
			previewTimer = 0;
		}

		public static void UpdatePreviewTimer()
		{
            // Interrupts freeze the timer entirely.
            if (!HasInterrupt)
            {
                // outside of replaying earlier turns, time does not move forward while the camera is blending
                bool isReplayingEarlierTurn = isReplaying && replayTurnIndex > 0;
                // While the camera blends, the timer waits, so action starts only once the camera
                // has arrived. The exception is replaying a turn older than the newest
                // (replayTurnIndex > 0).
                if (isReplayingEarlierTurn || !IsCameraBlending) previewTimer += Game.FrameDeltaTime;
            }
		}

		//should ALWAYS mark whenever a move is changed
		public static void MarkTurnPreviewDirty()
		{
			// Only drops the cache. The next GetTurnTransition call rebuilds from the current
			// fighters, orders and triggers.
			previewTurnTransition = null;
		}

		// The current TurnState of each fighter is replaced with the result of the turn they last previewed. Magics step forward. AI erases then re-adds the moves they want.
		public static void StepTurn()
		{
            // Highlights belong to the turn being committed, so they are discarded first.
            endOfTurnHighlights.Clear();

            // Forces a fresh simulation, so the committed transition reflects the latest orders
            // and not a stale cache.
            MarkTurnPreviewDirty();
			TurnTransition tt = GetTurnTransition();
			turnHistory.Push(tt);

			// Each fighter receives a new TurnState built from its final state. Fighters that are
			// controllable and not KOed need a new order.
			foreach (Fighter.TurnState s in tt.finalStates)
			{
				s.fighter.state = new Fighter.TurnState(s);
				s.fighter.needsPlayerOrder = s.fighter.CanControl && s.pose != Fighter.Pose.KOed;
			}

			int i = 0;
			foreach (Fighter f in theField.fighters)
			{
                // Orders are cleared for everyone, including KOed fighters, before AI moves are
                // assigned again.
                f.moveOrder = null; // in KO case, we clear before calling ai Assigns again
                f.facingOrder = -1;

                FightMove previousMove = f.state.move;
				if (previousMove != null)
				{
					// A multi-turn move continues only if the fighter is not KOed, staggering or
					// held. Its turn index is advanced before Step, and the move is dropped unless
					// Step reports InProgress. In the other poses the move is cancelled outright.
					if (f.state.pose != Fighter.Pose.KOed && f.state.pose != Fighter.Pose.Staggering && f.state.pose != Fighter.Pose.Held)
					{
                        // maintain the current move and advance
                        f.state.moveTurnIndex++;
                        if (previousMove.Step(f, tt) != FightMove.StepResult.InProgress)
                        {
                            // we're done
                            f.state.move = null;
                            f.state.moveTurnIndex = 0;
                        }
                    }
                    else
                    {
                        // cancelled move
                        f.state.move = null;
                    }
                }
				i++;
			}
			// Magic triggers advance only after every fighter's state and move have been updated.
			FightMagic.StepTurn(tt);
			numTurns++;

            // Any KOed team 0 fighter means defeat. The break stops the scan, which can leave
            // foundStandingEnemy unset, but isMatchOver then blocks the victory branch.
            bool foundStandingEnemy = false;
            foreach (Fighter f in theField.fighters)
            {
                if (f.team == 0)
                {
                    if (f.state.pose == Fighter.Pose.KOed)
                    {
                        isMatchOver = true;
                        isDefeated = true;
                        // The message's callback selects the first fighter and opens a replay of
                        // the whole fight.
                        PushInterrupty(new FightyUI.FighterMessage(f, "Defeat", f.name + " was vanquished.", delegate {
                            SelectFighter(theField.fighters.First());
                            FightyUI.OnClickReplayAll(null); // theUI should load up the final turn
                        }));
                        FightyUI.RearrangeCommandUI();

                        FightySound.Play(FightySound.Code.Defeat);
                        break;
                    }
                }
                else if (f.state.pose != Fighter.Pose.KOed) foundStandingEnemy = true;
            }
            // Victory: no fighter outside team 0 is standing and the match is not already lost.
            if (!isMatchOver && !foundStandingEnemy) // if nobody on the enemy team is left standing
            {
                if (currentScenario.winMotivation > 0) Bravelix.AddMotivation(currentScenario.winMotivation, null);

                TheGame.FightGameState.SaveOnFightWin(currentScenario);

                FightySound.Play(FightySound.Code.Victory);
                isMatchOver = true;
                isDefeated = false;

                // The victory message is attached to the first fighter in order whose pose went
                // from not KOed to KOed this turn, or to the first fighter if none did.
                Fighter winner = tt.fighters.First();
                int whichPlease = 0;
                foreach (var s in tt.finalStates)
                {
                    Fighter.TurnState prevState = tt.initialStates[whichPlease];
                    bool isKO = s.pose == Fighter.Pose.KOed && prevState.pose != Fighter.Pose.KOed;
                    if (isKO)
                    {
                        winner = prevState.fighter;
                        break;
                    }
                    whichPlease++;
                }

                // The subtitle stays empty when the scenario awards no motivation.
                string moText = "";
                if (currentScenario.winMotivation > 0) moText = "+" + currentScenario.winMotivation + " Motivation";

                PushInterrupty(new FightyUI.FighterMessage(winner, "Victory!", moText, delegate
                {
                    SelectFighter(theField.fighters.First());
                    FightyUI.OnClickReplayAll(null); // theUI should load up the final turn
                }));
            }

			// When previews show AI moves, the AI picks its next moves right away. When the match
			// is over it picks none.
			if (showAIMovesInPreview && !isMatchOver)
			{
				// give AI new moves
				FighterAI.AssignAIMoves();
			}

			// Resets all playback state so the new turn starts with an idle preview.
			MarkTurnPreviewDirty();
            isTurnEnding = false;
            isPreviewPlaying = false;
            isLoopingPreview = false;

			ResetPreviewTimer();

			// If the fighter needing an order differs from the current selection, SelectFighter
			// does the UI work. Otherwise the UI is refreshed here.
			Fighter pFighter = theField.fighters.FirstOrDefault(f => f.needsPlayerOrder);
			if (pFighter != selectedFighter) SelectFighter(pFighter); // will do most everything else
			else
			{
				FightyUI.GotoPage(FightyUI.CommandPage.ChooseAction, false);
				FightyUI.RefreshSelectedFighterUI();
			}

            // If an interrupt such as the defeat message is pending, UpdateTurnInterrupts allows
            // moves once the stack empties.
            if (pendingInterrupts.Count == 0) FightyUI.AllowFightMoves();

            if (!isMatchOver) OnTurnStart();
		}

        /// <summary>
        /// Starts a turn by pushing the turn-start message, which freezes the clock until it
        /// finishes, optionally playing the preview, and refreshing the enemy list.
        /// </summary>
        public static void OnTurnStart()
        {
            PushInterrupty(new FightyUI.TurnStartMessage());
            if (playPreviewOnTurnStart) PlayPreview();
            FightyUI.RefreshEnemyList(false);
        }

		// just does the turn, or begins the cycle
		public static void CommenceStepTurn()
		{
            // Stops double clicks from starting a second turn end while one is running.
            if (isTurnEnding) return; // just a protection for vigorous clicking users

            // When AI moves are hidden from previews, they are assigned only now, so they appear
            // in the transition about to be played.
            if (!showAIMovesInPreview) FighterAI.AssignAIMoves();

            // Outcome mode: the turn plays as an outcome preview, moves are disallowed, and
            // UpdateTurnPreview calls StepTurn when the cycle ends. replayTurnIndex is parked at
            // the history count so no replay indexing applies.
            if (showOutcomeOnTurnEnd)
            {
                MarkTurnPreviewDirty();
                isTurnEnding = true;
                isReplaying = false;
                isReplayingWholeFight = false;
                replayTurnIndex = turnHistory.Count;
                FightyUI.DisallowFightMoves("Performing Turn...");
                ResetPreviewTimer();

                // First, find which fighters have special effects to highlight. Queue those up
                GatherEndOfTurnHighlights();
                if (endOfTurnHighlights.Count > 0)
                {
                    SelectFighter(endOfTurnHighlights.Peek());
                }
                else SelectFighter(theField.fighters.First());
            }
            else if (isPreviewPlaying)
            {
                // Without outcome mode, a preview already playing finishes its run and then
                // commits. With no preview playing, the turn commits immediately.
                MarkTurnPreviewDirty();
                isTurnEnding = true;
                isReplaying = false;
                isReplayingWholeFight = false;
                replayTurnIndex = turnHistory.Count;
                FightyUI.DisallowFightMoves("Performing Turn...");
                ResetPreviewTimer();
            }
            else StepTurn();
		}

        /// <summary>
        /// True only for the fighter at the head of the highlight queue.
        /// </summary>
        public static bool IsCurrentEndOfTurnHighlight(Fighter f)
        {
            return endOfTurnHighlights.Count > 0 && endOfTurnHighlights.Peek() == f;
        }

        /// <summary>
        /// Only empties the queue. With nothing queued, CommenceStepTurn selects the first fighter,
        /// and the turn commits after a single preview cycle.
        /// </summary>
        private static void GatherEndOfTurnHighlights()
        {
            endOfTurnHighlights.Clear();
        }

        
        /// <summary>
        /// Reads whichever transition is on display (a replay, the details view, or the live
        /// preview) and checks whether the fighter sends or receives any attack in it.
        /// </summary>
        public static bool GetPreviewHasAttack(Fighter previewFighter)
        {
            if (previewFighter != null)
            {
                TurnTransition tr = GetCurrentlyDisplayedTurnTransition();
                if (tr.attacks.Exists((FightMove.AttackEffect atk) => atk.source == previewFighter || atk.receiver == previewFighter))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when the fighter is null or absent from the displayed transition, otherwise
        /// a possibly empty list. Only effects whose source trigger is an Aura with numTurns of 0
        /// are collected.
        /// </summary>
        public static List<FightMagic.Aura> GetAurasTargetingFighterInPreview(Fighter previewFighter)
        {
            if (previewFighter != null)
            {
                TurnTransition tr = GetCurrentlyDisplayedTurnTransition();
                Fighter.TurnState s = tr.finalStates.FirstOrDefault((Fighter.TurnState sta) => sta.fighter == previewFighter);
                if (s != null && s.magicEffects != null)
                {
                    var ret = new List<FightMagic.Aura>();

                    foreach (var ef in s.magicEffects)
                    {
                        if (ef.sourceTrigger.numTurns == 0 && ef.sourceTrigger is FightMagic.Aura)
                        {
                            ret.Add((FightMagic.Aura)ef.sourceTrigger);
                        }
                    }

                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// A fighter is highlighted if it is in an attack or has at least one such aura.
        /// </summary>
        public static bool GetPreviewShouldHighlight(Fighter previewFighter)
        {
            if (GetPreviewHasAttack(previewFighter)) return true;
            var list = GetAurasTargetingFighterInPreview(previewFighter);
            return list != null && list.Count > 0;
        }

        /// <summary>
        /// Previews loop back only when they are neither a replay nor the turn-end outcome, since
        /// those continue into the next step instead.
        /// </summary>
        public static bool WillRestartTurnPreviewAfterComplete()
        {
            // preview moving into replay, whether it be of whole fight or 1 turn
            if (isReplaying || isTurnEnding) return false;
            return true;
        }

        public static FightPhasePreviewInfo[] GetPreviewPhases()
        {
            bool restarts = WillRestartTurnPreviewAfterComplete();

            bool shouldLingerOnHit = false;
            // During turn end, playback lingers on hits only when fighters are queued for
            // highlighting.
            if (isTurnEnding) shouldLingerOnHit = endOfTurnHighlights.Count > 0;
            else if (isReplaying)
            {
                // In a replay, it lingers only while the newest turn (index 0) plays and the
                // selected fighter was a source or receiver of an attack in it.
                if (selectedFighter != null && replayTurnIndex == 0 && replayTurnIndex < turnHistory.Count)
                {
                    TurnTransition tr = (turnHistory.ElementAt(replayTurnIndex));
                    shouldLingerOnHit = tr.attacks.Exists(atk => atk.source == selectedFighter || atk.receiver == selectedFighter);
                }
            }
            else shouldLingerOnHit = GetPreviewShouldHighlight(selectedFighter);

            // The two flags pick one of the four tables. For example, an ordinary preview with an
            // attack, which lingers and restarts, uses showHitPhasesAndRestart.
            if (shouldLingerOnHit)
            {
                if (!restarts) return showHitPhasesAndStopAtEnd;
                else return showHitPhasesAndRestart;
            }
            else
            {
                if (!restarts) return playTurnAndStopAtEnd;
                else return playTurnAndRestart;
            }
        }

        // True iff preview is playing or being stepped through
        public static bool IsTurnPreviewPlaying { get { return isPreviewPlaying || isReplaying || isTurnEnding; } }
        /// <summary>
        /// The blender reports blendT below 1 while a blend is in progress.
        /// </summary>
        public static bool IsCameraBlending { get { return fightCamBlend.blendT < 1; } }

        public static FightyClock GetClock()
        {
            // Interrupts return the clock captured when they were pushed, so everything behind
            // them stays frozen.
            if (pendingInterrupts.Count > 0) return interruptClock;

            FightyClock result = new FightyClock();

            result.turnTime = 0; // [0, length of turn)
            result.phaseTime = 0; // [0, length of phase)
            result.animT = 0; // [LowerAnimT of phase, UpperAnimT of phase]
            result.phase = FightyClock.Phase.PreGo;
            result.numElapsedPreviews = 0;
            result.phaseRatio = 0;

            // while the turn is ending, hold the clock until the camera has caught up
            if (isTurnEnding && IsCameraBlending)
            {
                // The timer is held at zero while the camera travels, so the outcome starts from
                // its beginning once the camera arrives.
                if (IsTurnPreviewPlaying) ResetPreviewTimer();
                result.phase = FightyClock.Phase.Go;
                return result;
            }

            // With nothing playing, it returns the Go phase at animT 0 and time 0.
            if (!IsTurnPreviewPlaying)
            {
                result.phase = FightyClock.Phase.Go;
                return result;
            }

            FightPhasePreviewInfo[] pFragment = GetPreviewPhases();
            float maxTurnTime = pFragment.Sum(ph => ph.duration);

            float originalTime = previewTimer;

            result.turnTime = originalTime;

            // when looping:
            if (isLoopingPreview && !isReplaying && !isTurnEnding && maxTurnTime > float.Epsilon)
            {
                // For example, with playTurnAndRestart (2.25 s) and a timer of 3.0 s, floor(3.0 /
                // 2.25) is 1 elapsed loop, leaving turnTime 0.75. The guard on maxTurnTime avoids
                // dividing by zero.
                result.numElapsedPreviews = Math.Max(0, (int)Math.Floor(originalTime / maxTurnTime));
                result.turnTime -= (result.numElapsedPreviews * maxTurnTime);
            }
            // when not looping:
            else if (originalTime > maxTurnTime) result.numElapsedPreviews = 1; // endgame effects do not loop. the turn clock ends and stays there

            // Without looping, passing the total reports exactly one elapsed preview. turnTime is
            // then clamped to the total, so the clock stays on the end.
            result.turnTime = Clunky.TheMath.Limit(result.turnTime, 0, maxTurnTime);

            // The last phase is the fallback. At turnTime equal to the total, no phase satisfies
            // "<", so the clock ends on the last phase with phaseRatio 1.
            FightPhasePreviewInfo phaseInfo = pFragment.Last();
            float previousPhasesCumulativeDuration = 0;
            float loopingPhasesCumulativeDuration = 0;

            // find our phase & phaseTime
            foreach (FightPhasePreviewInfo phase in pFragment)
            {
                // Continuing the 0.75 s example: Go ends at 0.75, which is not greater than 0.75,
                // so PostGo (ending at 1.75) is chosen. That gives phaseTime 0, ratio 0 and animT
                // = lerp(1, 1, 0) = 1.
                previousPhasesCumulativeDuration = loopingPhasesCumulativeDuration;
                loopingPhasesCumulativeDuration += phase.duration;
                if (result.turnTime < loopingPhasesCumulativeDuration)
                {
                    phaseInfo = phase;
                    break;
                }
            }

            result.phase = phaseInfo.phaseType;
            result.phaseTime = result.turnTime - previousPhasesCumulativeDuration;
            // A zero-length phase reports ratio 0 and so sits at its minAnimTime.
            result.phaseRatio = phaseInfo.duration > float.Epsilon ? Clunky.TheMath.Limit(result.phaseTime / phaseInfo.duration, 0, 1) : 0;
            result.animT = Clunky.TheMath.Lerp(phaseInfo.minAnimTime, phaseInfo.maxAnimTime, result.phaseRatio);

            return result;
        }

        /// <summary>
        /// The new interrupt goes on top and starts immediately. The clock is frozen at last
        /// frame's value so animation resumes where it stopped.
        /// </summary>
        public static void PushInterrupty(Interrupty inter)
        {
            interruptClock = prevFrameClock;
            pendingInterrupts.Push(inter);
            FightyUI.HideCommandsUntilReady();
            inter.Start();
        }

        public static bool HasInterrupt { get { return pendingInterrupts.Count > 0; } }
		#endregion

		#region Camera and Positioning
		public static List<IntVector2> ResolveStartingPositions(int facingSixth, int numFighters)
		{
			// The centre of the hex map bounds is scaled into tile units and snapped to a hex
			// centre.
			IntRectangle tilesBounds = Hexy.GetHexMapBounds();
			IntVector2 middleHex = tilesBounds.Center;

			middleHex.X *= Hexy.hexWidthTiles;
			middleHex.Y *= Hexy.hexRowHeightTiles;
			middleHex = Hexy.SnapToHexCenter(middleHex);

			IntVector2 vaguelyRibbonBoi = Hexy.GetIncrementFromSixth(facingSixth);

			int middleDistAway = 1;
			// The group's anchor sits one increment behind the centre, opposite the facing
			// direction, so the two teams start apart.
			IntVector2 startingFocusPosition = middleHex - vaguelyRibbonBoi * middleDistAway;
			List<IntVector2> startPositions = new List<IntVector2>();

			// the first half of the fighters extend in one direction; the rest go to the sides of it
			int numExtendableHexes = numFighters - numFighters / 2;
			// Half the fighters, rounded up, go in a chain two increments apart along facingSixth
			// + 2. For example, 5 fighters give 5 - 5 / 2 = 3 for this chain.
			FindFreePositionChain(numExtendableHexes, startingFocusPosition, facingSixth + 2, facingSixth, startPositions);

			int numRemaining = numFighters - startPositions.Count;
			// Records whether the first chain ran out of free hexes. If it did, the third chain is
			// skipped.
			bool tooSmall = startPositions.Count != numExtendableHexes;

			IntVector2 lastFound = startPositions.Count > 0 ? startPositions.Last() : startingFocusPosition;
			int avoidAngle = facingSixth - 2;
			// The rest start two increments from the anchor along facingSixth - 2 and extend in
			// that direction. With 5 fighters and 3 placed, 2 are requested here.
			FindFreePositionChain(numRemaining, startingFocusPosition + Hexy.GetIncrementFromSixth(avoidAngle) * 2, avoidAngle, facingSixth, startPositions);

			numRemaining = numFighters - startPositions.Count;
			if (numRemaining <= 0) return startPositions;

			avoidAngle = facingSixth + 2;
			// Anything still unplaced continues from the first chain's last hex along facingSixth
			// + 2. The caller treats a short list as failure and re-randomizes the field.
			if (!tooSmall) FindFreePositionChain(numRemaining, lastFound + Hexy.GetIncrementFromSixth(avoidAngle) * 2, avoidAngle, facingSixth, startPositions);

			return startPositions;
		}

		/// <summary>
		/// Appends up to desiredCount positions, each two increments along extendAngleSixth beyond
		/// the previous one. It stops at the first focus with no free hex, so chain can be left
		/// shorter than requested.
		/// </summary>
		public static void FindFreePositionChain(int desiredCount, IntVector2 startPos, int extendAngleSixth, int avoidAngleSixth, List<IntVector2> chain)
		{
			IntVector2 focusPos = startPos;
			for (int i = 0; i < desiredCount; i++)
			{
				IntVector2 result = focusPos;
				if (!FindFreePosition(focusPos, avoidAngleSixth, ref result)) return;
				chain.Add(result);

				focusPos = result + Hexy.GetIncrementFromSixth(extendAngleSixth) * 2;
			}
		}

		// finds a spot at or next to focusPos that is free of environment
		public static bool FindFreePosition(IntVector2 focusPos, int avoidAngleSixth, ref IntVector2 result)
		{
			// The focus hex itself wins if it has no environment.
			if (!theField.DetectEnvironment(focusPos))
			{
				result = focusPos;
				return true;
			}
			
			// Neighbours are tried in sixth order, skipping any whose signed remainder of
			// (avoidAngleSixth - increment) % 6 is -1, 0 or 1. For example, with avoidAngleSixth
			// 3, increments 2, 3 and 4 are skipped and 0, 1 and 5 are tried. It returns false when
			// none is free.
			for (int increment = 0; increment < 6; increment++)
			{
				int angle = avoidAngleSixth - increment;
				angle %= 6;

				if (Math.Abs(angle) <= 1) continue;
				IntVector2 candidate = focusPos + Hexy.GetIncrementFromSixth(increment); // try these spots
				if (!theField.DetectEnvironment(candidate))
				{
					result = candidate;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Turns are shown one-based: with no committed turns, this is turn 1.
		/// </summary>
		public static int GetCurrentTurnNumber()
		{
			return numTurns + 1;
		}

		public static int GetDetailsTurnNumber()
		{
			// For example, viewing detailsTurnIndex 1 shows turn 2. The current turn shows
			// numTurns + 1.
			if (!IsDetailsTurnCurrent) return detailsTurnIndex + 1;
			return GetCurrentTurnNumber();
		}

		public static bool IsDetailsTurnCurrent { get { return detailsTurnIndex < 0 || detailsTurnIndex == numTurns; } }

		public static void SetDetailsTurnToCurrent()
		{
			detailsTurnIndex = -1;
		}

		public static bool CanIncrementDetailsTurnNumber { get { return !IsDetailsTurnCurrent; } }
		/// <summary>
		/// Stepping forward onto numTurns resets the index to -1, meaning the current turn. For
		/// example, with numTurns 3 and index 2, the next step gives 3, which becomes -1.
		/// </summary>
		public static void IncrementDetailsTurnNumber()
		{
			if (CanIncrementDetailsTurnNumber)
			{
				detailsTurnIndex = TheMath.Limit(detailsTurnIndex + 1, 0, numTurns);
				if (detailsTurnIndex == numTurns) SetDetailsTurnToCurrent();
			}
		}

		public static bool CanDecrementDetailsTurnNumber { get { return (IsDetailsTurnCurrent && numTurns >= 1) || detailsTurnIndex >= 1; } }
		/// <summary>
		/// From the current turn it steps to the last committed one (numTurns - 1). Otherwise it
		/// decrements and clamps at 0. With numTurns 0, the current turn cannot step back.
		/// </summary>
		public static void DecrementDetailsTurnNumber()
		{
			if (CanDecrementDetailsTurnNumber)
			{
				if (IsDetailsTurnCurrent)
				{
					detailsTurnIndex = numTurns - 1;
				}
				else detailsTurnIndex = TheMath.Limit(detailsTurnIndex - 1, 0, numTurns);
			}
		}

		public static void PlayPreview()
		{
			// Ignored during replays and turn end, whose timers must not be restarted by a preview
			// request.
			if (!isReplaying && !isTurnEnding)
			{
				ResetPreviewTimer();
				isPreviewPlaying = true;
			}
		}

		/// <summary>
		/// Only stops the preview. Replay and turn-end flags are untouched.
		/// </summary>
		public static void StopPreview()
		{
			isPreviewPlaying = false;
		}

		public static TurnTransition GetCurrentlyDisplayedTurnTransition()
		{
			// Replay takes priority, then the details page, then the live preview.
			if (isReplaying && replayTurnIndex < turnHistory.Count)
			{
				return turnHistory.ElementAt(replayTurnIndex);
			}
			else if (FightyUI.commandPage == FightyUI.CommandPage.ViewDetails)
			{
				return GetDetailsTurnTransition();
			}
			else
			{
				return GetTurnTransition();
			}
		}

		public static TurnTransition GetDetailsTurnTransition()
		{
			// History is newest-first, so the index is reversed. For example, with numTurns 3 and
			// detailsTurnIndex 0, the reverse index 2 is the oldest entry. Out-of-range indices
			// fall back to the live preview.
			if (IsDetailsTurnCurrent) return GetTurnTransition();
			int reverseDetailsTurnIndex = numTurns - 1 - detailsTurnIndex;
			if (reverseDetailsTurnIndex >= 0 && reverseDetailsTurnIndex < turnHistory.Count)
			{
				return turnHistory.ElementAt(reverseDetailsTurnIndex);
			}
			return GetTurnTransition();
		}

		// shows the result of the current moves if the player takes turn now
		// changes whenever move orders are updated
		public static TurnTransition GetTurnTransition()
		{
			// A cached transition is returned as-is until MarkTurnPreviewDirty clears it, so
			// callers share one instance.
			if (previewTurnTransition != null)
			{
				return previewTurnTransition;
			}

			// The simulation works only on TurnState copies and cloned triggers. Fighters' live
			// states and FightMagic.triggers are changed only when StepTurn commits the result.
			TurnTransition result = new TurnTransition();
            result.fighters = theField.fighters.ToArray();

            int numFighters = result.fighters.Length;

			result.desiredVelocities = new IntVector2[numFighters];
			result.desiredPoses = new Fighter.Pose[numFighters];
			result.initialStates = new Fighter.TurnState[numFighters];
			result.finalStates = new Fighter.TurnState[numFighters];
			result.attacks = new List<FightMove.AttackEffect>();
			result.allCollisions = new List<FighterCollideInfo>();
			result.staminaStolen = new int[numFighters];
			result.damageTaken = new int[numFighters];
			result.narratives = new List<GetStringDelegate>[numFighters];

			// turnStartMagics keeps the clones as they were at turn start. magics is the working
			// list that the rest of this method adds to and runs.
			result.turnStartMagics = new List<FightMagic.Trigger>(FightMagic.triggers.Select(tr => tr.Clone()));
			result.magics = new List<FightMagic.Trigger>(FightMagic.triggers.Select(tr => tr.Clone()));

			int i = 0;
			foreach (Fighter fighter in result.fighters)
			{
				// The initial state starts as a copy of the fighter's state and then has the move
				// it will perform resolved.
				Fighter.TurnState initialState = new Fighter.TurnState(fighter.state);

				// KOed fighters do nothing and do not move.
				if (fighter.state.pose == Fighter.Pose.KOed)
				{
					initialState.move = null;
					initialState.moveTurnIndex = 0;
					initialState.velocity = IntVector2.Zero;
				}
				else if (fighter.state.pose == Fighter.Pose.Staggering)
				{
					// Staggering replaces any order with a fresh StaggerMove.
					initialState.move = StaggerMove.inst;
					initialState.moveTurnIndex = 0;
				}
				else if (fighter.moveOrder != null && fighter.moveOrder != initialState.move)
				{
					// A new order different from the current move replaces it at turn index 0.
					// Rest becomes no move. An order equal to the ongoing move keeps its turn
					// index, so multi-turn moves continue.
					initialState.move = (fighter.moveOrder.CodeValue != FightMove.Code.Rest) ? fighter.moveOrder : null;
					initialState.moveTurnIndex = 0;
				}

				result.initialStates[i] = initialState;

                // Final states start from the initial ones with magic effects emptied, so this
                // turn's triggers re-add whatever applies. intendedFacing starts at the current
                // facing.
                Fighter.TurnState finalState = new Fighter.TurnState(initialState);
                finalState.intendedFacing = finalState.facing;
                finalState.magicEffects.Clear();
                result.finalStates[i] = finalState;

				result.desiredVelocities[i] = fighter.state.velocity;
				result.desiredPoses[i] = fighter.state.pose;

				result.narratives[i] = new List<GetStringDelegate>();
                // Local copies for the closure: each narrative reads its own fighter and the turn
                // number at build time.
                Fighter functorF = fighter;
                int functorTurnNum = GetCurrentTurnNumber();
				result.narratives[i].Add(delegate()
				{
					string ts = "";
					// The "not determined" line appears only while the text is read during the
					// same turn, and only for a fighter that is AI-driven or still has no order.
					if (functorTurnNum == GetCurrentTurnNumber() && (!functorF.CanControl || (functorF.needsPlayerOrder && functorF.moveOrder == null)))
					{
						ts = functorF.name + "'s choice for this turn has not been determined. Presuming a default choice...\n";
					}
					if (initialState.move != null)
					{
						if (initialState.move.CodeValue == FightMove.Code.Stagger) ts += functorF.name + " staggers to regain balance.";
						else if (initialState.moveTurnIndex > 0) ts += functorF.name + " continues " + initialState.move.GetResolvedLabel() + ".";
						else ts += functorF.name + " chooses " + initialState.move.GetResolvedLabel() + ".";
						if (initialState.move.NumTurns > 1)
						{
							ts += "\nTurn " + (initialState.moveTurnIndex + 1) + " of " + (initialState.move.NumTurns) + ".";
						}
					}
					else ts += functorF.name + " rests (+5 SP).";
					return ts;
				});
				i++;
			}

			result.attacks.Clear();

            // Moves may add triggers that must exist before OnTransitionStart runs on the full
            // magics list.
            foreach (Fighter.TurnState s in result.finalStates)
            {
                if (s.pose != Fighter.Pose.KOed && s.move != null)
                {
                    s.move.CreateTurnStartMagics(s, result.magics);
                }
            }

			foreach (FightMagic.Trigger tr in result.magics)
			{
				tr.OnTransitionStart(result);
			}


			// Apply special effects in correct order!
			FightMagic.TestMagicTriggers(result, MagicEffectPhase.PreFastMove);

            // Fast-move pass: isMovingFast is cleared for everyone and set only by moves'
            // ApplyPreMoveFast. Velocity is then bounded by each fighter's stats.
            foreach (Fighter.TurnState s in result.finalStates)
			{
				s.isMovingFast = false;
				if (s.move != null && s.pose != Fighter.Pose.KOed)
				{
					s.move.ApplyPreMoveFast(s, result); // for blink to instantly move, and various cancelation crap
					s.velocity = s.fighter.stats.BoundVelocity(s.velocity);
				}
			}
			// Facing is resolved before the fast collisions so moves can depend on it.
			ApplyTurnToDesiredFacing(result);

			// skipTest re-applies the effects attached by the PreFastMove test above instead of
			// testing again.
			TestAndApplyMagicTriggers(result, MagicEffectPhase.PreFastMove, true);

            // first, collide everybody who is moving fast
            IntVector2[] startPositions = result.finalStates.Select(s => s.position).ToArray();
            // Only fast movers carry velocity in this first collision pass, so dashes resolve
            // against everyone else standing still.
            IntVector2[] startVelocities = result.finalStates.Select(s => s.isMovingFast ? s.velocity : IntVector2.Zero).ToArray();
            IntVector2[] positions = new IntVector2[numFighters];
            IntVector2[] velocities = new IntVector2[numFighters];
            startPositions.CopyTo(positions, 0);
            startVelocities.CopyTo(velocities, 0);
            // The collision resolver works on the position and velocity arrays in place, and the
            // resulting positions are copied back into the final states below.
            List<FighterCollideInfo> allCollisions = theField.ResolveAllCollisions(positions, velocities, GetPrioritiesArray(result.finalStates));
            result.allCollisions.AddRange(allCollisions);

            i = 0;
            foreach (Fighter.TurnState s in result.finalStates)
            {
                s.position = positions[i];
                i++;
            }

            // Fighters without a move rest. They gain the rest move's stamina change and return to
            // Ready unless they are grappling.
            int restStaminaChange = FightMove.RestMove.inst.GetStaminaChange();

            // Then, apply movement decided by each move
            i = 0;
            foreach (Fighter.TurnState s in result.finalStates)
            {
                // KOed and off-board fighters skip movement. Their desiredVelocities and
                // desiredPoses keep the values taken at turn start.
                if (s.pose != Fighter.Pose.KOed && !s.isOffBoard)
                {
                    if (s.move != null)
                    {
                        s.move.ApplyPreMove(s, result.attacks, result);
                        s.velocity = s.fighter.stats.BoundVelocity(s.velocity);
                    }
                    else
                    {
                        s.velocity = IntVector2.Zero;
                        // A fighter still waiting for a player order is frozen in the preview: no
                        // stamina gain and no pose change.
                        if (!FreezeInPreview(s.fighter))
                        {
                            Fighter.ChangeMeter(s, Fighter.StateMeter.Stamina, restStaminaChange, result);
                            if (s.pose != Fighter.Pose.Holding && s.pose != Fighter.Pose.Held)
                                Fighter.ChangePose(s, Fighter.Pose.Ready, result);
                        }
                    }
                    // The desired velocity and pose are recorded after ApplyPreMove, before
                    // collisions and hits alter them.
                    result.desiredVelocities[i] = s.velocity;
                    result.desiredPoses[i] = s.pose;

                    // Single-turn specials and summons record QuickCasting as their desired pose.
                    if (s.move is SpecialMove || s.move is SummonMove)
                    {
                        if (s.move.NumTurns <= 1) result.desiredPoses[i] = Fighter.Pose.QuickCasting;
                    }
                }
                i++;
            }

			// Facing is resolved again after movement, since targets and positions may have
			// changed.
			ApplyTurnToDesiredFacing(result);

			foreach (Fighter.TurnState s in result.finalStates)
			{
				if (s.pose != Fighter.Pose.KOed && s.move != null)
				{
					s.move.CreateMagics(s, result.magics);
				}
			}

			TestAndApplyMagicTriggers(result, MagicEffectPhase.PreMove);

            // finalPoses is a deferred LINQ query over finalStates. Each ElementAt below reads the
            // fighter's pose at that moment, including changes made earlier in these loops, not a
            // snapshot taken here.
            IEnumerable<Fighter.Pose> finalPoses = result.finalStates.Select(s => s.pose);

            foreach (FightMove.AttackEffect atk in result.attacks)
            {
                // First pass over strikes: every outcome is determined before any strike is
                // applied.
                if (!atk.tryGrab)
                {
                    Fighter.TurnState sourceState = result.finalStates.FirstOrDefault(s => s.fighter == atk.source);
                    if (sourceState != null)
                    {
                        // The struck fighter is the first opposing-team state at the attack's hex
                        // that has collision.
                        Fighter.TurnState targetState = result.finalStates.FirstOrDefault(s => s.position == atk.position && s.fighter.team != atk.source.team && FightField.HasCollision(s));

                        int sourceIndex = result.GetIndex(sourceState.fighter);
                        int targetIndex = -1;
                        if (targetState != null)
                        {
                            targetIndex = result.GetIndex(targetState.fighter);
                            // A target that is moving fast this turn cannot be hit. Both fighters
                            // get a narrative line and the strike proceeds as if nobody was there.
                            if (targetState.isMovingFast)
                            {
                                // dashing fighters are untouchable
                                result.narratives[sourceIndex].Add(delegate { return sourceState.fighter.name + " misses " + targetState.fighter.name + " because you cannot be hit while dashing."; });
                                result.narratives[targetIndex].Add(delegate { return targetState.fighter.name + " is missed by " + sourceState.fighter.name + "'s attack because you cannot be hit while dashing."; });
                                targetState = null;
                                targetIndex = -1;
                            }
                        }

                        // With no target, KOed is passed as the target pose.
                        Fighter.Pose tPose = targetIndex >= 0 ? finalPoses.ElementAt(targetIndex) : Fighter.Pose.KOed;

                        Fighter.DetermineStrikeOutcome(atk, sourceState, targetState, tPose);
                    }
                }
            }

            // Second pass: strikes with a resolved receiver are applied. Any attack with a source
            // then hits every strikeable trigger it touches, tested at FightyDraw.hitAnimT.
            foreach (FightMove.AttackEffect atk in result.attacks)
            {
                if (!atk.tryGrab && atk.source != null)
                {
                    if (atk.receiver != null)
                    {
                        int sourceIndex = result.GetIndex(atk.source);
                        int targetIndex = result.GetIndex(atk.receiver);
                        Fighter.TurnState s = result.finalStates[sourceIndex];
                        Fighter.TurnState target = result.finalStates[targetIndex];
                        Fighter.Pose tPose = finalPoses.ElementAt(targetIndex);
                        Fighter.ApplyStrike(atk, s, target, result, tPose);
                    }
                    foreach (FightMagic.Trigger tr in result.magics)
                    {
                        if (tr.CanBeStruck && tr.IsTouching(atk.position, FightyDraw.hitAnimT)) tr.OnStruck(atk);
                    }
                }
            }

            // grabs are resolved after all strikes
            foreach (FightMove.AttackEffect atk in result.attacks)
            {
                // Grabs follow the same determine-then-apply pattern as strikes and run after all
                // strikes, so they see post-strike states.
                if (atk.tryGrab)
                {
                    Fighter.TurnState sourceState = result.finalStates.FirstOrDefault(s => s.fighter == atk.source);
                    if (sourceState != null)
                    {
                        Fighter.TurnState targetState = result.finalStates.FirstOrDefault(s => s.position == atk.position && s.fighter.team != atk.source.team && FightField.HasCollision(s));

                        int sourceIndex = result.GetIndex(sourceState.fighter);
                        int targetIndex = -1;
                        if (targetState != null)
                        {
                            targetIndex = result.GetIndex(targetState.fighter);
                            if (targetState.isMovingFast)
                            {
                                // dashing fighters are untouchable
                                result.narratives[sourceIndex].Add(delegate { return sourceState.fighter.name + "'s grab misses " + targetState.fighter.name + " because you cannot be grabbed while dashing."; });
                                result.narratives[targetIndex].Add(delegate { return targetState.fighter.name + " is missed by " + sourceState.fighter.name + "'s grab because you cannot be grabbed while dashing."; });
                                targetState = null;
                                targetIndex = -1;
                            }
                        }

                        Fighter.Pose tPose = targetIndex >= 0 ? finalPoses.ElementAt(targetIndex) : Fighter.Pose.KOed;

                        Fighter.DetermineGrabOutcome(atk, sourceState, targetState, tPose);
                    }
                }
            }
            foreach (FightMove.AttackEffect atk in result.attacks)
            {
                if (atk.tryGrab && atk.source != null && atk.receiver != null)
                {
                    int sourceIndex = result.GetIndex(atk.source);
                    int targetIndex = result.GetIndex(atk.receiver);
                    Fighter.TurnState s = result.finalStates[sourceIndex];
                    Fighter.TurnState target = result.finalStates[targetIndex];
                    Fighter.Pose tPose = finalPoses.ElementAt(targetIndex);

                    Fighter.ApplyGrab(atk, s, target, result, tPose);
                }
            }


            // A countered attack against a fighter that ends Parrying swaps the two fighters'
            // places. The parrier turns toward the attacker's new hex, and the attacker staggers,
            // unless it is already held, KOed or staggering.
            foreach (FightMove.AttackEffect atk in result.attacks)
            {
                if (atk.countered)
                {
                    Fighter.TurnState sourceState = result.finalStates.FirstOrDefault(s => s.fighter == atk.source);
                    Fighter.TurnState targetState = result.finalStates.FirstOrDefault(s => s.fighter == atk.receiver);
                    if (targetState.pose == Fighter.Pose.Parrying && sourceState.pose != Fighter.Pose.Held && sourceState.pose != Fighter.Pose.KOed &&
                        sourceState.pose != Fighter.Pose.Staggering)
                    {
                        IntVector2 swapper = sourceState.position;
                        sourceState.position = targetState.position;
                        targetState.position = swapper;
                        // After the swap, source minus target is the vector from the parrier to
                        // the attacker.
                        targetState.facing = (sourceState.position - targetState.position);

                        int sourceIndex = result.GetIndex(sourceState.fighter);
                        int targetIndex = result.GetIndex(targetState.fighter);
                        result.narratives[targetIndex].Add(delegate { return targetState.fighter.name + "'s parry causes " + sourceState.fighter.name + " to stagger."; });
                        result.narratives[sourceIndex].Add(delegate { return sourceState.fighter.name + " staggers because their attack is parried by " + targetState.fighter.name + "."; });
                        Fighter.ChangePose(sourceState, Fighter.Pose.Staggering, result);
                    }
                }
            }

            // re-read states position/velocity because they will have changed by getting hit by attacks
            IntVector2[] postHitPositions = result.finalStates.Select(s => s.position).ToArray();
            // Positions and velocities are read again because strikes, grabs and parries may have
            // moved fighters.
            IntVector2[] postHitVelocities = result.finalStates.Select(s => s.velocity).ToArray();

            // Then, holds supercede velocity
            i = 0;
            foreach (Fighter.TurnState s in result.finalStates)
            {
                // A mutual hold, meaning partners in opposite grapple poses that target each
                // other, replaces the velocity with the attached velocity from
                // FightField.ComputeAttachedVelocity.
                if (s.pose == Fighter.Pose.Holding || s.pose == Fighter.Pose.Held)
                {
                    if (s.target != null)
                    {
                        Fighter.TurnState otherState = result.finalStates.First(otherS => otherS.fighter == s.target);

                        if (otherState.pose == Fighter.Pose.Holding || otherState.pose == Fighter.Pose.Held)
                        {
                            if (otherState.pose != s.pose && otherState.target == s.fighter)
                            {
                                postHitVelocities[i] = FightField.ComputeAttachedVelocity(s, otherState);
                            }
                        }
                    }
                }
                i++;
            }

            // re-assign velocities
            i = 0;
            foreach (Fighter.TurnState s in result.finalStates)
            {
                s.velocity = postHitVelocities[i];
                i++;
            }

            i = 0;
            foreach (Fighter.TurnState s in result.finalStates)
            {
                // Anyone who began the turn in the air ends it grounded.
                if (result.initialStates[i].isInAir)
                {
                    s.isInAir = false;
                }
                i++;
            }

            Clunky.IntVector2[] posses = new Clunky.IntVector2[numFighters];
            Clunky.IntVector2[] vels = new Clunky.IntVector2[numFighters];

            postHitPositions.CopyTo(posses, 0);
            postHitVelocities.CopyTo(vels, 0);

            // Second collision pass: everyone now moves with their full post-hit velocity.
            List<FighterCollideInfo> burderlyCollisionsMayBe = theField.ResolveAllCollisions(posses, vels, GetPrioritiesArray(result.finalStates));
            result.allCollisions.AddRange(burderlyCollisionsMayBe);

            i = 0;
            foreach (Fighter.TurnState s in result.finalStates)
            {
                s.position = posses[i];
                s.velocity = vels[i];
                i++;
            }

            // Grapplers turn to face their partner's hex after the final positions are known.
            ApplyTurnGrapplers(result);
            
            i = 0;
            
            // Verify new poses: winded, kod, and intended pose
            foreach (Fighter.TurnState s in result.finalStates)
            {
                if (s.pose != Fighter.Pose.KOed)
                {
                    // ApplyPostMove runs only for fighters whose move was not interrupted by
                    // staggering or being held.
                    if (s.move != null && s.pose != Fighter.Pose.Staggering && s.pose != Fighter.Pose.Held)
                    {
                        s.move.ApplyPostMove(s, result);
                        s.velocity = s.fighter.stats.BoundVelocity(s.velocity);
                    }
                    Fighter.TurnState turnState = s;
                    // A Ready fighter with stamina at or below 0 becomes Winded.
                    if (s.pose == Fighter.Pose.Ready && s.stamina <= 0)
                    {
                        result.narratives[i].Add(delegate { return turnState.fighter.name + " will become winded for having 0 SP."; });
                        Fighter.ChangePose(s, Fighter.Pose.Winded, result);
                    }
                    // Every fighter that is not KOed gets a final line stating its pose when the
                    // narrative is read.
                    result.narratives[i].Add(delegate { return turnState.fighter.name + "'s stance is now " + turnState.pose.ToString() + "."; });
                }
                i++;
            }

            TestAndApplyMagicTriggers(result, MagicEffectPhase.PostMove);

			i = 0;
			// Branch off when u get into a grapple:
			foreach (Fighter.TurnState s in result.finalStates)
			{
				// Grapple check: a Holding or Held fighter whose partner is missing, not in the
				// opposite grapple pose, or not standing on the hex it faces (checked both ways)
				// has broken free and staggers.
				if (s.pose != Fighter.Pose.KOed)
				{
					bool grappling = false;
					bool bothHolding = false;
					int grapperIndex = -1;
					Fighter.TurnState grapplerState = null;
					bool isHolding = s.pose == Fighter.Pose.Holding;
					if (isHolding || s.pose == Fighter.Pose.Held)
					{
						grappling = true;
						// The index in theField.fighters is used for finalStates, which relies on
						// result.fighters having been built from that same list.
						grapperIndex = theField.fighters.IndexOf(s.target);

						// it's okay if the position has changed; we should still let the person escape.
						if (grapperIndex != -1)
						{
							grapplerState = result.finalStates[grapperIndex];
							if (grapplerState.pose != s.pose && (grapplerState.pose == Fighter.Pose.Holding || grapplerState.pose == Fighter.Pose.Held))
							{
								bothHolding = true;
								if (grapplerState.position + grapplerState.facing != s.position || s.position + s.facing != grapplerState.position)
								{
									bothHolding = false; // the two are no longer facing each other side by side
								}
							}
						}
					}
					if (grappling && !bothHolding)
					{
						Fighter.TurnState turnState = s; // functor workaround
						if (isHolding)
						{
							if (grapplerState != null) result.narratives[i].Add(delegate { return turnState.fighter.name + " staggers when " + grapplerState.fighter.name + " breaks free from a hold."; });
						}
						else
						{
							if (grapplerState != null) result.narratives[i].Add(delegate { return turnState.fighter.name + " staggers when breaking free from " + grapplerState.fighter.name + "'s hold."; });
						}
						Fighter.ChangePose(s, Fighter.Pose.Staggering, result);
					}

				}
                i++;
			}

            // Triggers get a final hook, and the result is cached for later calls.
            foreach (FightMagic.Trigger tr in result.magics)
            {
                tr.OnTransitionEnd(result);
            }

			previewTurnTransition = result;
			return result;
		}

        /// <summary>
        /// Collects effect instances paired with their states, either from a fresh FightMagic test
        /// or, with skipTest, from the effects already attached to the final states. It then calls
        /// the phase's Apply method on each.
        /// </summary>
        private static void TestAndApplyMagicTriggers(TurnTransition turnTransition, MagicEffectPhase phase, bool skipTest = false)
        {
            List<KeyValuePair<Fighter.TurnState, FightMagic.EffectInstance>> activeEffects;
            if (!skipTest)
            {
                activeEffects = FightMagic.TestMagicTriggers(turnTransition, phase);
            }
            else
            {
                // reapply the effects that are already on the fighters
                activeEffects = new List<KeyValuePair<Fighter.TurnState, FightMagic.EffectInstance>>();
                foreach (Fighter.TurnState s in turnTransition.finalStates)
                {
                    foreach (FightMagic.EffectInstance effect in s.magicEffects)
                    {
                        activeEffects.Add(new KeyValuePair<Fighter.TurnState, FightMagic.EffectInstance>(s, effect));
                    }
                }
            }

            // Triggers created by effects are appended only after every effect has run, so this
            // pass does not see them.
            List<FightMagic.Trigger> newMagics = new List<FightMagic.Trigger>();
            switch (phase)
            {
                case MagicEffectPhase.PreFastMove:
                    foreach (var pair in activeEffects) pair.Value.effect.ApplyPreFastMove(pair.Value, pair.Key, newMagics, turnTransition);
                    break;
                case MagicEffectPhase.PreMove:
                    foreach (var pair in activeEffects) pair.Value.effect.ApplyPreMove(pair.Value, pair.Key, newMagics, turnTransition);
                    break;
                case MagicEffectPhase.PostMove:
                    foreach (var pair in activeEffects) pair.Value.effect.ApplyPostMove(pair.Value, pair.Key, newMagics, turnTransition);
                    break;
            }
            turnTransition.magics.AddRange(newMagics);
        }

        /// <summary>
        /// For each on-board grappler whose target is another fighter at a different hex, facing is
        /// set to the sixth pointing at that fighter. mySixth + delta always equals targetSixth. It
        /// does the same as the grapple branch of ApplyTurnToDesiredFacing without touching
        /// intendedFacing.
        /// </summary>
        private static void ApplyTurnGrapplers(TurnTransition turnTransition)
        {
            foreach (Fighter.TurnState s in turnTransition.finalStates)
            {
                if (s.isOffBoard) continue;

                if (s.pose == Fighter.Pose.Held || s.pose == Fighter.Pose.Holding)
                {
                    if (s.target != null && s.target != s.fighter)
                    {
                        Fighter.TurnState grapplerState = turnTransition.finalStates.First(otherS => otherS.fighter == s.target);

                        IntVector2 dif = grapplerState.position - s.position;

                        if (dif != IntVector2.Zero)
                        {
                            int targetSixth = Hexy.GetSixthFromVector2((grapplerState.position - s.position).ToVector2());
                            int mySixth = Hexy.GetSixthFromVector2(s.facing.ToVector2());
                            int delta = targetSixth - mySixth;

                            s.facing = Hexy.GetIncrementFromSixth(mySixth + delta);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Sets each on-board fighter's facing. Grapplers face their partner's final hex. Fighters
		/// able to turn and not frozen face their facingOrder sixth if it is between 0 and 5,
		/// otherwise their target's initial hex. Facing is unchanged if the target shares their
		/// hex.
		/// </summary>
		private static void ApplyTurnToDesiredFacing(TurnTransition turnTransition, bool updateIntendedFacing = true)
		{
			foreach (Fighter.TurnState s in turnTransition.finalStates)
			{
                if (s.isOffBoard) continue;
                
                // place where "hold targeting" gets applied...!
				if (s.pose == Fighter.Pose.Held || s.pose == Fighter.Pose.Holding)
				{
					if (s.target != null && s.target != s.fighter)
					{
						Fighter.TurnState grapplerState = turnTransition.finalStates.First(otherS => otherS.fighter == s.target);

						IntVector2 dif = grapplerState.position - s.position;

						if (dif != IntVector2.Zero)
						{
							int targetSixth = Hexy.GetSixthFromVector2((grapplerState.position - s.position).ToVector2());
							int mySixth = Hexy.GetSixthFromVector2(s.facing.ToVector2());
							int delta = targetSixth - mySixth;

							s.facing = Hexy.GetIncrementFromSixth(mySixth + delta);
							if (updateIntendedFacing) s.intendedFacing = s.facing;
						}
					}
				}
                else if (CanTurnToFaceTarget(s.pose) && !FreezeInPreview(s.fighter))
				{
					int faceInx = s.fighter.facingOrder;
					if (faceInx >= 0 && faceInx < 6)
					{
						int mySixth = Hexy.GetSixthFromVector2(s.facing.ToVector2());
						int delta = faceInx - mySixth;

						s.facing = Hexy.GetIncrementFromSixth(mySixth + delta);

						if (updateIntendedFacing)s.intendedFacing = s.facing;
					}
                    else if (s.target != null && s.target != s.fighter)
					{
						// Non-grapplers aim at where the target started the turn (initialStates),
						// not where it ends.
						Fighter.TurnState targetState = turnTransition.initialStates.First(otherS => otherS.fighter == s.target);

						IntVector2 dif = targetState.position - s.position;

						if (dif != IntVector2.Zero)
						{
							int targetSixth = Hexy.GetSixthFromVector2((targetState.position - s.position).ToVector2());
							int mySixth = Hexy.GetSixthFromVector2(s.facing.ToVector2());
							int delta = targetSixth - mySixth;

							s.facing = Hexy.GetIncrementFromSixth(mySixth + delta);
							if (updateIntendedFacing)s.intendedFacing = s.facing;
						}
					}
				}
			}
		}

		/// <summary>
		/// Fighters that are KOed, staggering, channeling or leaping keep their current facing.
		/// </summary>
		public static bool CanTurnToFaceTarget(Fighter.Pose initialPose)
		{
			return (initialPose != Fighter.Pose.KOed && initialPose != Fighter.Pose.Staggering && initialPose != Fighter.Pose.Channeling && initialPose != Fighter.Pose.Leaping);
		}

        /// <summary>
        /// Ranks states for ResolveAllCollisions: -1 without collision, 2 for a leap, 1 for fast
        /// movers, 0 otherwise.
        /// </summary>
        public static int GetPriority(Fighter.TurnState s)
        {
            if (!FightField.HasCollision(s)) return -1;
            if (s.move is LeapMove) return 2;
            if (s.isMovingFast) return 1;
            return 0;
        }

        public static int[] GetPrioritiesArray(Fighter.TurnState[] turnStateArray)
        {
            return turnStateArray.Select(s => GetPriority(s)).ToArray();
        }
        #endregion

        private static void UpdateCamera()
        {
            // The camera is driven only while the fight state is on top.
            if (FightGameState.Instance == null || !FightGameState.Instance.IsTopState) return;

            // A started top interrupt that takes over the camera makes this method skip its own
            // work.
            if (pendingInterrupts.Count > 0 && pendingInterrupts.Peek().IsStarted && pendingInterrupts.Peek().UpdateCamera()) return;

            UpdateCameraControls();
            if (isPanning)
            {
                // don't use destinations
                pendingCameraCut = false;
                // Panning cuts straight to the pan values and resets the blender, so leaving pan
                // mode later blends from here.
                CameraStack.CutToActiveCamera();

                fightCam.FocusPosition = panCameraFocus;
                Camera.Zoom = panCameraZoom;
                blendDestZoom = panCameraZoom;
                blendDestFocus = panCameraFocus;
                fightCamBlend.Cut();
                return;
            }

            Vector3 targetFocusPos;
            float targetZoom;
            // Otherwise the destination comes from the focused fighter and the displayed
            // transition.
            GetCameraFocus(out targetFocusPos, out targetZoom);

            // A pending cut (set by SetupFight) jumps to the destination with no blend.
            if (pendingCameraCut)
            {
                pendingCameraCut = false;
                CameraStack.CutToActiveCamera();

                Camera.Zoom = targetZoom;
                fightCam.FocusPosition = targetFocusPos;

                // clear the blender
                blendDestZoom = targetZoom;
                blendDestFocus = targetFocusPos;
                fightCamBlend.Cut();
                return;
            }

            // apply a new set of camera blender destinations
            if (Math.Abs(targetZoom - blendDestZoom) > float.Epsilon
                || Clunky.Vector3.Distance(blendDestFocus, targetFocusPos) > float.Epsilon)
            {
                // The blend restarts only when the destination actually changes. Otherwise the
                // running blend keeps going toward the same target.
                blendDestZoom = targetZoom;
                blendDestFocus = targetFocusPos;
                fightCamBlend.Start(blendDestFocus, blendDestZoom);
            }

            Vector3 finalFocus;
            float finalZoom;
            // The blender outputs this frame's interpolated focus and zoom.
            fightCamBlend.Update(blendDestFocus, blendDestZoom, out finalFocus, out finalZoom);
            Camera.Zoom = finalZoom;

            fightCam.FocusPosition = finalFocus;
        }

        private static void UpdateCameraControls()
        {
            // Input is read only with game focus, the fight on top and no interrupts. In any other
            // case panning is cancelled.
            if (Game.HasFocus && FightGameState.Instance.IsTopState && !HasInterrupt)
            {
                // A right press inside the viewport starts or restarts a pan from the camera's
                // current spot, clamped into the hex map bounds.
                if (Mouse.RBP() && Intersect.PointRectangle(Mouse.Position, TheGraphics.ViewportBounds))
                {
                    // start / restart
                    isPanning = true;
                    panCameraFocus = Camera.WorldPosition;
                    panCameraFocus.SetXy(Hexy.GetHexMapWorldBounds().GetClamped(panCameraFocus.GetXy()));
                    panCameraZoom = Camera.Zoom;
                }
                else if (Mouse.HasDeltaScrollWheel)
                {
                    isPanning = true;
                    panCameraFocus = Camera.WorldPosition;
                    panCameraFocus.SetXy(Hexy.GetHexMapWorldBounds().GetClamped(panCameraFocus.GetXy()));
                    // Each normalized scroll unit changes zoom by 0.1, clamped. For example, at
                    // zoom 1.25 one unit in gives 1.35.
                    panCameraZoom = TheMath.Limit(Camera.Zoom + Mouse.NormalizedDeltaScrollWheel * 0.1f, minZoom, maxZoom);
                }
                else if (Mouse.LBP())
                {
                    // A left click gives control back to fighter-driven framing.
                    isPanning = false;
                }
            }
            else isPanning = false;

            // Dragging with the right button moves the focus opposite to the mouse in world space,
            // so the map follows the cursor. Pixels are converted with the current zoom.
            if (isPanning && Mouse.RBHeld() && Mouse.Delta != IntVector2.Zero)
            {
                Vector2 viewDif = Mouse.Delta.ToVector2(); // pixel difference is proportional to current view, not to view when you began dragging
                Vector2 worldXyDif = Camera.PixelOffsetToWorldXyOffset(viewDif); // be sure to convert to the real world using current zoom, however
                panCameraFocus.X -= worldXyDif.X;
                panCameraFocus.Y -= worldXyDif.Y;
                panCameraFocus.SetXy(Hexy.GetHexMapWorldBounds().GetClamped(panCameraFocus.GetXy()));
            }
        }

        // swings towards the highlighted fighter if we are scrutinizing end-of-turn visuals
        public static Fighter GetFocusFighter(out bool forceZoomIn)
        {
            // The selected fighter is the focus, unless a turn-end highlight is active, which
            // takes over and requests a closer zoom.
            Fighter result = selectedFighter;
            forceZoomIn = false;
            if (isTurnEnding && endOfTurnHighlights.Count > 0)
            {
                result = endOfTurnHighlights.Peek();
                forceZoomIn = true;
            }
            return result;
        }

		public static void GetCameraFocus(out Vector3 focusPos, out float zoom)
		{
			// With no focus fighter, the camera keeps its current focus at the default zoom.
			focusPos = fightCam.focusPosition;
			zoom = defaultZoom;

            // Height of the returned focus above the ground plane, in world units.
            float aboveGround = 4;
			
			FloatRectangle viewArea = FightyUI.GetFocusArea(); // in pixels

			bool forceZoomIn = false; 
			Fighter focusFighter = GetFocusFighter(out forceZoomIn);
			if (focusFighter != null)
			{
				TurnTransition turnTransition = GetCurrentlyDisplayedTurnTransition();

				// The focus starts at the fighter's camera position, then moves toward the centre
				// of all on-board fighters by at most half a hex width.
				Vector2 resultWorldXY = GetFighterCameraFocusPosition(focusFighter, turnTransition).ToVector2();
				FloatRectangle allFightersAlwaysOnBoardBounds = GetAllFighterBounds(turnTransition, resultWorldXY);

				// scoot towards the middle of the fighters on the board
				Vector2 scootTowardsCenter = allFightersAlwaysOnBoardBounds.Center - resultWorldXY;

				float maxScootDist = Hexy.hexWidthTiles * 0.5f;
				if (scootTowardsCenter.Length() > maxScootDist)
				{
					scootTowardsCenter.Normalize();
					scootTowardsCenter *= maxScootDist;
				}

				resultWorldXY += scootTowardsCenter;

				// keep everybody on the screen at once!...
				Fighter otherFighterOfInterest = GetOtherFighterOfCameraInterest(focusFighter, turnTransition);
				// Zoom is lowered so the other fighter fits within half the focus area. For
				// example, with a 800 px wide area (half 400) and the other fighter 500 px away
				// horizontally at no zoom, zoom becomes min(1.25, max(min(2, 0.8), 0.75)) = 0.8.
				if (otherFighterOfInterest != null)
				{
					IntVector2 otherFighterFocusPointXY = GetFighterCameraFocusPosition(otherFighterOfInterest, turnTransition);

					Vector2 viewDifFromCamFocus = Camera.WorldOffsetToViewNoZoom(Vector3.FromXyAndZ(otherFighterFocusPointXY.ToVector2() - resultWorldXY, 0));

					// zoom out far enough that the other fighter fits inside half of the view area
					float minZoom = maxZoom;
					// The local minZoom shadows the field and starts at maxZoom. Offsets of 1 px
					// or less are ignored so they do not produce huge ratios.
					float halfWidth = viewArea.Width * 0.5f;
					float halfHeight = viewArea.Height * 0.5f;

					if (Math.Abs(viewDifFromCamFocus.X) > 1)
					{
						minZoom = Math.Min(minZoom, halfWidth / Math.Abs(viewDifFromCamFocus.X));
					}
					if (Math.Abs(viewDifFromCamFocus.Y) > 1)
					{
						minZoom = Math.Min(minZoom, halfHeight / Math.Abs(viewDifFromCamFocus.Y));
					}

					// The field Fighty.minZoom is the lower clamp.
					minZoom = Math.Max(minZoom, Fighty.minZoom);
					zoom = Math.Min(zoom, minZoom);
				}

				// apply viewArea offset
				// For this, we use NoZoom because that is scale-agnostic, and I want zoom scaling to be irrelevant to our math
				Vector2 dif = viewArea.Center - TheGraphics.ViewportBounds.Center.ToVector2();
				Vector2 viewNoZoomToWorldXY = dif / zoom; // in order to get the desired on-screen difference of focus.xy smaller by a factor of `zoom`, we should have to scale it up by a factor of zoom in terms of world xy offset.
				// The focus area may not be centred in the viewport. The focus is shifted by that
				// offset, scaled by 1 / zoom, so the fighter appears at the centre of the area
				// rather than of the screen.
				Vector2 worldDif = Camera.ViewOffsetNoZoomToWorldXyOffset(viewNoZoomToWorldXY);

				resultWorldXY -= worldDif;

				focusPos = Vector3.FromXyAndZ(resultWorldXY, aboveGround);
			}
		}

        // bounds of includePoint and every fighter that is on the board and not knocked out
        private static FloatRectangle GetAllFighterBounds(TurnTransition transition, Vector2 includePoint)
        {
            // The bounds start as the single include point and grow to every fighter's starting
            // hex in the transition, skipping KOed and off-board fighters.
            FloatRectangle result = new FloatRectangle(includePoint, includePoint);
            foreach (Fighter.TurnState s in transition.initialStates)
            {
                if (s.pose != Fighter.Pose.KOed && !s.isOffBoard) result.ExpandToContain(s.position.ToVector2());
            }
            return result;
        }

        // the fighter's target, or for the player's team without a target, the boss AI fighter
        private static Fighter GetOtherFighterOfCameraInterest(Fighter f, TurnTransition transition)
        {
            // Both choices come from the fighter's state at turn start in the transition. A
            // fighter that is not in it gets no other fighter, and a fighter pointing at itself is
            // ignored.
            Fighter otherF = null;
            int firstFighterIndex = transition.GetIndex(f);
            if (firstFighterIndex >= 0)
            {
                Fighter.TurnState firstState = transition.initialStates[firstFighterIndex];
                if (firstState.target != null) otherF = firstState.target;
                else if (firstState.fighter.team == 0) otherF = theField.fighters.FirstOrDefault(candidate => candidate.brain is FighterAI.SintravosBrain);
            }
            if (otherF == f) return null;
            return otherF;
        }
        

        public static void DebugDrawCamera()
        {
            // Draws the focus area in blue, a 20 px green box at the focus fighter's camera point
            // and a 100 px red box at the other fighter of interest.
            if (debugDrawCamera) {
                var vp = FightyUI.GetFocusArea();
                GUI.DrawRectOutline(GUI.theSpriteBatch, vp, 1, Color.Blue, 1);

                bool foc;
                Fighter firF = GetFocusFighter(out foc);
                if (firF != null)
                {
                    var transition = GetCurrentlyDisplayedTurnTransition();
                    IntVector2 firPos = GetFighterCameraFocusPosition(firF, transition);
                    Vector2 fpos = firPos.ToVector2();
                    Vector2 scPos = Camera.WorldToPixel(Vector3.FromXyAndZ(fpos, 0));

                    GUI.DrawRectOutline(GUI.theSpriteBatch, new FloatRectangle(scPos - new Vector2(10, 10), scPos + new Vector2(10, 10)), 1, Color.Green, 1);

                    Fighter otherFightOfInterest = GetOtherFighterOfCameraInterest(firF, transition);
                    if (otherFightOfInterest != null)
                    {
                        IntVector2 scndPos = GetFighterCameraFocusPosition(otherFightOfInterest, transition);
                        Vector2 scndPixPos = Camera.WorldToPixel(Vector3.FromXyAndZ(scndPos.ToVector2(), 0));
                        GUI.DrawRectOutline(GUI.theSpriteBatch, new FloatRectangle(scndPixPos - new Vector2(50, 50), scndPixPos + new Vector2(50, 50)), 1, Color.Red, 1);
                    }
                }
            }
        }

        // off-board fighters are focused where they enter the board
        private static IntVector2 GetFighterCameraFocusPosition(Fighter f, TurnTransition transition)
        {
            // Fighters outside the transition use their live position. Off-board fighters are
            // framed at their final position minus their final velocity.
            int i = transition.GetIndex(f);
            if (i >= 0)
            {
                Fighter.TurnState s = transition.initialStates[i];
                if (s.isOffBoard)
                {
                    Fighter.TurnState end = transition.finalStates[i];
                    return (end.position - end.velocity);
                }
                else return s.position;
            }
            else return f.state.position;
        }

        /// <summary>
        /// True for a fighter still waiting for a player order with no move set. GetTurnTransition
        /// and facing skip such fighters, so they stay put in the preview.
        /// </summary>
        public static bool FreezeInPreview(Fighter f)
        {
            return f.needsPlayerOrder && f.moveOrder == null;
        }
    }
}
