/*
 * Sets up the game's content at startup and answers story questions about music and time of day.
 * Init initialises the calendar and custom rendering, registers the character spawn templates with
 * Map.spawnFactory, initialises the listed templates and levels, and builds the shared sound
 * sequences, loading them only after all five exist. LoadMusic picks the next track from the map
 * being loaded, then from Winkali and Bravelix story progress. The two night checks read Bravelix
 * progress and its sleep rule. The remaining classes are character templates; GenericDudeTemplate
 * pairs with GenericDude, which reads the template's layer list when it draws.
 */
using System.Collections.Generic;
using System.Linq;
using Clunky;
using static Clunky.Locomotion;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace TheGame
{
    public static class TheGaryverse
    {
        /// <summary>
        /// These shared sequences stay null until Init assigns and loads them.
        /// </summary>
        public static SoundEffectSequence motivationUpSequence = null;
        public static SoundEffectSequence motivationDownSequence = null;
        public static SoundEffectSequence gainedSomethingSequence = null;
        public static SoundEffectSequence enterStepsSequence = null;
        public static SoundEffectSequence exitStepsSequence = null;
        public static Vector3 nightColorScale = new Vector3(0.5f, 0.5f, 0.66f);
        // Song names, for Sound.LoadNextMusic, of the tracks the house, yard and cemetery scripts
        // play directly instead of through LoadMusic.
        public static readonly string casualTrackOne = "casualTrack01";
        public static readonly string daveTrackOne = "daveTrack01";
        public static readonly string tuesdayTrackOne = "tuesdayTrack01";
        public static readonly string tuesdayTrackTwo = "tuesdayTrack02";

        /// <summary>
        /// Init is the only code here that fills the spawn factory, sets the player click sounds
        /// and builds the sequences. The calendar is set up first, before any template or level.
        /// </summary>
        public static void Init()
        {
            // Init calendar stuff
            Bravelix.InitDays();

            CustomMapRendering.Init();

            // Template ol' dude
            Map.spawnFactory.AddTemplate(new BravelixTemplate());

            Map.spawnFactory.AddTemplate(new WinkaliTemplate());
            Map.spawnFactory.AddTemplate(new TheKingTemplate());
            Map.spawnFactory.AddTemplate(new MeganTemplate());
            Map.spawnFactory.AddTemplate(new IpoTemplate());
            Map.spawnFactory.AddTemplate(new ThePrincessTemplate());
            Map.spawnFactory.AddTemplate(new MomTemplate());
            Map.spawnFactory.AddTemplate(new AgridgeTemplate());
            Map.spawnFactory.AddTemplate(new IsaacTemplate());
            Map.spawnFactory.AddTemplate(new OnijaTemplate());
            Map.spawnFactory.AddTemplate(new DaveTemplate());
            Map.spawnFactory.AddTemplate(new SintravosTemplate());

            Map.spawnFactory.AddTemplate(new WandaTemplate());
            Map.spawnFactory.AddTemplate(new BowJooinTemplate());
            Map.spawnFactory.AddTemplate(new GabbyTemplate());
            Map.spawnFactory.AddTemplate(new NeilTemplate());
            Map.spawnFactory.AddTemplate(new JudeTemplate());
            Map.spawnFactory.AddTemplate(GlugTemplate.CreateGlug1Template());
            Map.spawnFactory.AddTemplate(GlugTemplate.CreateGlug2Template());

            Map.spawnFactory.AddTemplate(new TavrosTemplate());
            // Some template classes are registered several times under different names, so each
            // name becomes its own spawnable entry built from the same class.
            Map.spawnFactory.AddTemplate(new EenaTemplate("Eena Mage 1"));
            Map.spawnFactory.AddTemplate(new EenaTemplate("Eena Mage 2"));
            Map.spawnFactory.AddTemplate(new DadTemplate());
            Map.spawnFactory.AddTemplate(new YagoonTemplate("Yagoon Warrior 1"));
            Map.spawnFactory.AddTemplate(new YagoonTemplate("Yagoon Warrior 2"));
            Map.spawnFactory.AddTemplate(new AjiTemplate("Aji Mage 1"));
            Map.spawnFactory.AddTemplate(new AjiTemplate("Aji Mage 2"));
            Map.spawnFactory.AddTemplate(new AjiTemplate("Aji Mage 3"));
            Map.spawnFactory.AddTemplate(new AroonTemplate());
            Map.spawnFactory.AddTemplate(new AviTemplate());
            Map.spawnFactory.AddTemplate(new ZopiloTemplate());
            Map.spawnFactory.AddTemplate(new TekoloTemplate());
            Map.spawnFactory.AddTemplate(new WajoloTemplate());
            Map.spawnFactory.AddTemplate(new DragonflyTemplate());
            Map.spawnFactory.AddTemplate(new HermitisTemplate("Hermitis"));
            Map.spawnFactory.AddTemplate(new HermitisTemplate("Athimos"));
            Map.spawnFactory.AddTemplate(new KamalTemplate());
            Map.spawnFactory.AddTemplate(new LabalabaTemplate());
            Map.spawnFactory.AddTemplate(new LloydTemplate());
            Map.spawnFactory.AddTemplate(new PalaceGuardTemplate("Palace Guard 1"));
            Map.spawnFactory.AddTemplate(new PalaceGuardTemplate("Palace Guard 2"));
            Map.spawnFactory.AddTemplate(new PalaceGuardTemplate("Palace Guard 3"));
            // The Spear's voice, and the Winkali it shows itself as, in the market's Spear scenes.
            Map.spawnFactory.AddTemplate(new GenericDudeTemplate("Omniscience", new int[] { 0 }));
            Map.spawnFactory.AddTemplate(new GenericDudeTemplate("BossWink", new int[] { 0 }));

            // Init Templates
            GarysDesktopTemplate.Init();
            GarysChairTemplate.Init();
            AurochLyreTemplate.Init();
            ChariotTemplate.Init();
            TheHouseLevel.Init();
            ThePalaceLevel.Init();
            TheCarLevel.Init();
            TheNetherwater.Init();
            TheJumbomart.Init();
            TheMarketLevel.Init();

            // Player press feedback
            Player.pressToMoveSound = SoundEffectDepot.AcquireSound("moveClick1");
            Player.pressToInteractSound = SoundEffectDepot.AcquireSound("interactClick1");

            // Motivation Up
            motivationUpSequence = new SoundEffectSequence(1.0f, new ComicAudioTrack("eyesOpen1", new ComicAudioKeyframe[]
                { new ComicAudioKeyframe { timeSeconds = 0.25f },
                    new ComicAudioKeyframe { timeSeconds = 0.375f, pitch = AmbientPlayer.majorNotes[3] },
                    new ComicAudioKeyframe { timeSeconds = 0.75f, pitch = AmbientPlayer.majorNotes[5] }}));

            // Motivation Down
            motivationDownSequence = new SoundEffectSequence(1.25f, new ComicAudioTrack("eyesOpen1", new ComicAudioKeyframe[]
                { new ComicAudioKeyframe { timeSeconds = 0.25f },
                    new ComicAudioKeyframe { timeSeconds = 0.375f, pitch = -AmbientPlayer.majorNotes[3] },
                    new ComicAudioKeyframe { timeSeconds = 0.75f, pitch = -AmbientPlayer.majorNotes[5] }}));

            // This sequence is identical to motivation-up: a keyframe at 0.25 s with no pitch,
            // then major notes 3 and 5 at 0.375 s and 0.75 s. Motivation-down uses the same
            // timings with both pitches negated and a length of 1.25 instead of 1.0.
            gainedSomethingSequence = new SoundEffectSequence(1.0f, new ComicAudioTrack("eyesOpen1", new ComicAudioKeyframe[]
                { new ComicAudioKeyframe { timeSeconds = 0.25f },
                    new ComicAudioKeyframe { timeSeconds = 0.375f, pitch = AmbientPlayer.majorNotes[3] },
                    new ComicAudioKeyframe { timeSeconds = 0.75f, pitch = AmbientPlayer.majorNotes[5] }}));

            // Entering steps rise in volume from 0.75 to 1.0. The exit sequence below mirrors
            // this, falling from 1.0 through 0.75 to 0.5.
            enterStepsSequence = new SoundEffectSequence(0.5f, new ComicAudioTrack("step3", new ComicAudioKeyframe[]
            {   new ComicAudioKeyframe { timeSeconds = 0.0f, volume = 0.75f },
                new ComicAudioKeyframe { timeSeconds = 0.25f, volume = 1.0f }}));

            exitStepsSequence = new SoundEffectSequence (0.5f, new ComicAudioTrack ("step3", new ComicAudioKeyframe[]
            {   new ComicAudioKeyframe { timeSeconds = 0.0f, volume = 1.0f },
                new ComicAudioKeyframe { timeSeconds = 0.25f, volume = 0.75f },
                new ComicAudioKeyframe { timeSeconds = 0.49f, volume = 0.50f }})); // don't play at exactly 0.5, the key frame doesn't apply then

            // Loading runs only after all five sequences are constructed, and each one is loaded
            // once.
            motivationUpSequence.Load();
            motivationDownSequence.Load();
            gainedSomethingSequence.Load();
            enterStepsSequence.Load();
            exitStepsSequence.Load();
        }

        /// <summary>
        /// LoadMusic only queues or clears the next track through Sound. It does not start playback
        /// itself.
        /// </summary>
        public static void LoadMusic ()
        {
            // Map-specific tracks come before story progress and return early, so for these two
            // maps the Winkali chain below is never consulted.
            if (AsyncLoad.MapLoadRequest == "jumbomart")
            {
                Sound.LoadNextMusic(Path.Combine("alts", "track01_2"));
                return;
            }

            if (AsyncLoad.MapLoadRequest == "cemetery")
            {
                Sound.LoadNextMusic("track08_greatStrides");
                return;
            }

            // The chain is read top to bottom, and the first threshold that Winkali.progress is
            // still below picks the track. For example, progress that fails the minigame1 and
            // minigame2 tests but is below minigame3 gets track05_heyTeenager. Several tracks
            // recur at separate stages, such as track09_indieEvergreen and track10_indigoBlue.
            if (Winkali.progress < Winkali.StoryProgress.minigame1)
            {
                Sound.LoadNextMusic("track03_doItYou");
            }
            else if (Winkali.progress < Winkali.StoryProgress.minigame2)
            {
                Sound.LoadNextMusic("track14_todayToday");
            }
            else if (Winkali.progress < Winkali.StoryProgress.minigame3)
            {
                Sound.LoadNextMusic("track05_heyTeenager");
            }
            else if (Winkali.progress < Winkali.StoryProgress.elevator)
            {
                Sound.LoadNextMusic("track10_indigoBlue");
            }
            else if (Winkali.progress < Winkali.StoryProgress.minigame6)
            {
                Sound.LoadNextMusic("track09_indieEvergreen");
            }
            else if (Winkali.progress < Winkali.StoryProgress.minigame7)
            {
                // In this stage, and the two after it, music is loaded only if Bravelix has also
                // reached the given point; otherwise nothing new is queued and whatever was loaded
                // before is left as is.
                if (Bravelix.progress >= Bravelix.StoryProgress.regainMotivation)
                {
                    Sound.LoadNextMusic("track04_whatDoYouLove");
                }
            }
            else if (Winkali.progress < Winkali.StoryProgress.pieRecovered)
            {
                if (Bravelix.progress >= Bravelix.StoryProgress.finalConfrontation)
                {
                    Sound.LoadNextMusic("track11_wiser");
                }
            }
            else if (Winkali.progress < Winkali.StoryProgress.finalConfrontation)
            {
                if (Bravelix.progress >= Bravelix.StoryProgress.submarine)
                {
                    Sound.LoadNextMusic("track02_loveOnTop");
                }
            }
            else if (Winkali.progress < Winkali.StoryProgress.belly)
            {
                // From finalConfrontation onward, each stage loads its track unconditionally, with
                // no Bravelix check.
                Sound.LoadNextMusic("track15_cowboy");
            }
            else if (Winkali.progress < Winkali.StoryProgress.minigame13)
            {
                Sound.LoadNextMusic("track06_lookIntoYourHeart");
            }
            else if (Winkali.progress < Winkali.StoryProgress.minigame14)
            {
                Sound.LoadNextMusic(Path.Combine("alts", "track06_lookIntoYourHeart_2"));
            }
            else if (Winkali.progress < Winkali.StoryProgress.minigame15)
            {
                Sound.LoadNextMusic("track09_indieEvergreen");
            }
            else if (Winkali.progress < Winkali.StoryProgress.minigame16)
            {
                Sound.LoadNextMusic("track10_indigoBlue");
            }
            else if (Winkali.progress < Winkali.StoryProgress.minigame17)
            {
                Sound.LoadNextMusic("track12_secondGuess");
            }
            else if (Winkali.progress < Winkali.StoryProgress.minigame18)
            {
                Sound.LoadNextMusic("track16_heatVizion");
            }
            else if (Winkali.progress < Winkali.StoryProgress.minigame19)
            {
                Sound.LoadNextMusic(Path.Combine("alts", "track03_doItYou_2"));
            }
            else
            {
                // Once progress is past every threshold, no track is queued and any pending next
                // track is unloaded instead.
                Sound.UnloadNextMusic();
            }
        }

        /// <summary>
        /// Returns true in three cases: Bravelix progress is at or past normalEnding; progress lies
        /// in the window from returnEnd up to but not including enterStore; or CanGoToSleep
        /// succeeds. The useDay result is ignored here, so any sleep-ready state counts as night.
        /// </summary>
        public static bool IsNightInRealLife ()
        {
            Bravelix.StoryProgress gp = Bravelix.progress;
            if (gp >= Bravelix.StoryProgress.normalEnding)
                return true;
            if (gp >= Bravelix.StoryProgress.returnEnd && gp < Bravelix.StoryProgress.enterStore) // return from alt1
                return true;
            bool useDay = false;
            if (Bravelix.CanGoToSleep (out useDay))
                return true;
            return false;
        }

        /// <summary>
        /// This check matches IsNightInRealLife, except that the ending test uses altEnding instead
        /// of normalEnding, and a sleep-ready state counts only when CanGoToSleep reports useDay as
        /// false.
        /// </summary>
        public static bool IsLateNightInRealLife ()
        {
            Bravelix.StoryProgress gp = Bravelix.progress;
            if (gp >= Bravelix.StoryProgress.altEnding)
                return true;
            if (gp >= Bravelix.StoryProgress.returnEnd && gp < Bravelix.StoryProgress.enterStore) // return from alt1
                return true;
            bool useDay = false;
            return Bravelix.CanGoToSleep(out useDay) && !useDay;
        }
    }

    public class SintravosTemplate : NonPlayerDudeTemplate
    {
        public static DirectionalAnim[] standAnims = new DirectionalAnim[]
        {
            new DirectionalAnim (Path.Combine ("Wiggloni", "Image", "characters", "sintravos", "ready"), AnimDirection.Back, false)
        };
        public static SoundEffectContent revealSound = null;
        public static SoundEffectContent vanishSound = null;
        public static SoundEffectContent magicSound = null;
        public static SoundEffectContent releaseBubbleSound = null;

        /// <summary>
        /// The sounds are static, so every Sintravos spawned from any instance of this template
        /// shares the same four assets.
        /// </summary>
        public override void AcquireAssets()
        {
            base.AcquireAssets();
            Acquire(ref revealSound, "sintravos1");
            Acquire(ref vanishSound, "sintravos2");
            Acquire(ref magicSound, "netherMagic1");
            Acquire(ref releaseBubbleSound, "bubblePop1");
        }

        /// <summary>
        /// Assets are released in the reverse order they were acquired. The base release comes
        /// last, mirroring base.AcquireAssets running first.
        /// </summary>
        public override void ReleaseAssets()
        {
            Release(ref releaseBubbleSound);
            Release(ref magicSound);
            Release(ref vanishSound);
            Release(ref revealSound);
            base.ReleaseAssets();
        }

        /// <summary>
        /// Only the stand animations are supplied; the other two animation arguments are null.
        /// </summary>
        public SintravosTemplate () : base("Sintravos", null, standAnims, null) { }

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);

            dude.myTalky = new Talk();
            dude.isAnimDirectional = true;
            dude.toWigglyOrigin = new Vector3(-0.75f, -1, 0);

            // Blue is set after base setup, so it replaces whatever color the base assigned.
            dude.color = Color.Blue;
        }

        public class Talk : Talky
        {
            /// <summary>
            /// The interaction is ended on the dude before the talk script is handed to
            /// Script.StartScript.
            /// </summary>
            public override void OnInteract(Player player)
            {
                dude.EndInteract();
                Script.StartScript(TalkScript(player));
            }

            private IEnumerable<int> TalkScript(Player player)
            {
                yield break;
            }
        }
    }

    public class SeriousMan1Template : NonPlayerDudeTemplate
    {
        public static DirectionalAnim[] sitSet = new DirectionalAnim[]
        {
            new DirectionalAnim (Path.Combine("serious", "man1SitLAnim"), AnimDirection.Left, false)
        };

        /// <summary>
        /// Spawns on the cemetery map regardless of progress. On other maps it spawns only while
        /// Bravelix progress is at least meetFlooey and still below intro5.
        /// </summary>
        public override bool ShouldSpawn { get{ return IsLoadingMap ("cemetery") || (Bravelix.progress >= Bravelix.StoryProgress.meetFlooey && Bravelix.progress < Bravelix.StoryProgress.intro5); } }

        /// <summary>
        /// The template is built with "Serious Man 1", but name is then set to "Serious Man",
        /// replacing what the base constructor stored in that field.
        /// </summary>
        public SeriousMan1Template () : base("Serious Man 1", sitSet, null, null) { name = "Serious Man"; }

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);

            dude.isAnimDirectional = false;
            dude.myTalky = new Talk();
            dude.color = Color.Gray;
        }

        public class Talk : Talky
        {
            public override void OnInteract(Player player)
            {
                dude.EndInteract();
                Script.StartScript(TalkScript(player));
            }

            private IEnumerable<int> TalkScript(Player player)
            {
                yield break;
            }
        }
    }

    public class GenericDudeTemplate : NonPlayerDudeTemplate
    {
        /// <summary>
        /// Both entries use the same image. The left-facing entry passes true where the
        /// right-facing one passes false.
        /// </summary>
        public static DirectionalAnim[] standSet = new DirectionalAnim[]
        {
            new DirectionalAnim (Path.Combine ("Wiggloni", "Image", "characters", "generic", "standFR"), AnimDirection.Right, false),
            new DirectionalAnim (Path.Combine ("Wiggloni", "Image", "characters", "generic", "standFR"), AnimDirection.Left, true)
        };

        /// <summary>
        /// These indices are drawn in order by GenericDude, one pass per entry. Init registers its
        /// two generic dudes with just { 0 }.
        /// </summary>
        public int[] layerConfig;
        public Talky talky;
        /// <summary>
        /// A spawnDay of -1, the default, means the dude spawns on every day. Any other value
        /// restricts spawning to days where Bravelix.GetCurrentDayIndex equals it.
        /// </summary>
        public override bool ShouldSpawn { get { return spawnDay == -1 || Bravelix.GetCurrentDayIndex() == spawnDay; } }
        public int spawnDay = -1;

        /// <summary>
        /// talk may be null, in which case spawned dudes get a null myTalky. The layer array is
        /// stored as given, not copied.
        /// </summary>
        public GenericDudeTemplate(string name, int[] lc, Talky talk = null, int spawnDayIndex = -1) : base (name, null, standSet, null)
        {
            spawnDay = spawnDayIndex;
            layerConfig = lc;
            talky = talk;
        }

        /// <summary>
        /// Dudes from this template must be GenericDude, because GenericDude's drawing casts
        /// spawnTemplate back to GenericDudeTemplate.
        /// </summary>
        public override Dude NewDude ()
        {
            return new GenericDude();
        }

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);

            dude.isAnimDirectional = false;
            dude.color = Color.Green;
            dude.myTalky = talky;
            // The animation is paused right after setup. GenericDude also draws only the
            // configured indices and reports frame 0, so the dude shows a fixed pose.
            dude.Wiggly.Pause();
        }
    }

    public class GenericDude : Dude
    {
        public override void DrawInWorld(Vector2 screenOrigin, Vector3 drawPlaneNormal, float drawPlaneValue, IsoRender.ShadowMode shadowMode)
        {
            // The cast throws if this dude was spawned from any template other than
            // GenericDudeTemplate.
            int[] cfg = ((GenericDudeTemplate)spawnTemplate).layerConfig;
            float offset = 0.001f;

            Vector2 scale = new Vector2 (myWiggly.drawScale, myWiggly.drawScale);

            Color color = Color.White;
            // Each configured index is passed to DrawFrameInWorld, and the draw plane is nudged by
            // 0.001 after each pass. For example, cfg { 0, 2 } with drawPlaneValue 5 draws index 0
            // at 5 and index 2 at 5.001, so later entries sit slightly further along the plane.
            // The color is always white, and only horizontal flip follows the animation.
            foreach (int i in cfg)
            {
                bool flipX = myWiggly.flipX;
                myWiggly.currentAnimation.DrawFrameInWorld(i, screenOrigin, scale, color, fade, drawPlaneNormal, drawPlaneValue, flipX, false, false, shadowMode);
                drawPlaneValue += offset;
            }
        }

        /// <summary>
        /// Always reports frame 0 and no flip, whatever state the underlying animation is in.
        /// </summary>
        public override int GetCurrentAnimationFrameIndex(out bool flipX)
        {
            flipX = false;
            return 0;
        }
    }
}
