using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Clunky;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the real program (Game1, as Program.Main makes it) on one thread of its own, a frame at a
    /// time, in a fresh working folder; tests hand it work between frames. One game a test run, as
    /// one program run has one.
    /// </summary>
    public sealed class GameHost
    {
        static GameHost inst;
        public static GameHost Get()
        {
            if (inst == null || inst.exited)
                inst = new GameHost();
            return inst;
        }

        public TheGame.Game1 game;
        public string folder;
        public bool exited;
        Thread thread;
        BlockingCollection<Action> work = new BlockingCollection<Action>();

        GameHost()
        {
            folder = EngineTests.MakeTempDir();
            Directory.SetCurrentDirectory(folder);
            thread = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
            thread.IsBackground = true;
            thread.Start();
            Do(() =>
            {
                // MonoGame takes the thread that first touched it for its UI thread; here that is
                // this one.
                typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
                    .GetField("_mainThreadId", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(null, Environment.CurrentManagedThreadId);
                game = new TheGame.Game1();
                game.Exiting += new EventHandler<EventArgs>((s, e) => exited = true);
                // RunOneFrame initialises the game, but it also calls EndRun, the program's exit
                // path (Game.Shutdown stops the map loader for good), so later frames are what
                // MonoGame's own run loop does a frame: Tick, then the work other threads handed
                // to this one (the map loader's textures wait on it).
                game.RunOneFrame();
                // Windowed, so that an error popup from the map loader's thread (a missing map)
                // has no full screen to leave: that toggles the device off this thread.
                TheGraphics.SetFullScreen(false);
            });
            Frames(1);
        }

        /// <summary>Runs the action on the game's thread and waits for it.</summary>
        public T Get<T>(Func<T> f)
        {
            if (Thread.CurrentThread == thread)
                return f();
            T result = default(T);
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try { result = f(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the game thread did not answer");
            if (error != null)
                throw new Exception("on the game thread: " + error.Message, error);
            return result;
        }

        public void Do(Action a)
        {
            Get(() => { a(); return 0; });
        }

        static System.Reflection.MethodInfo runUIThreadWork = typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

        public void Frames(int n)
        {
            for (int i = 0; i < n && !exited; i++)
                Do(() =>
                {
                    game.Tick();
                    runUIThreadWork.Invoke(null, null);
                });
        }

        /// <summary>Runs frames until the condition holds; fails after the given seconds.</summary>
        public void Until(Func<bool> condition, float seconds = 60f)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Get(condition))
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Frames(1);
            }
        }

        /// <summary>
        /// Stops every state but the one kept, with the starts and stops they queue on the way out
        /// (a fight's stop queues its comic, which would land on the next state), the script and
        /// its lines.
        /// </summary>
        public void StopStates(IGameState keep = null)
        {
            Do(() =>
            {
                foreach (IGameState s in Game.theFuckShitStack.ToArray())
                    if (s != keep)
                        Game.StopStateImmedate(s);
                Game.pendingStarts.Clear();
                Game.pendingStops.Clear();
                Script.StopScript();
            });
            // A line the stopped scene left up is put away as a scene's end puts it away, or a
            // loading screen's start would leave it on screen, under the pointer, for good (the
            // dialog is made with the first play).
            if (Get(() => TheGame.PlayGameState.Instance) != null)
            {
                Do(Dialog.Clear);
                Until(() => { Dialog.Update(); return !Dialog.IsAnimatingBubbles; });
            }
        }

        /// <summary>Back to the title as the program starts it, and waits for its last item.</summary>
        public void ToTitle()
        {
            StopStates();
            Do(() => Game.StartStateImmediate(TheGame.BravelixMenus.CreateMainMenu()));
            Until(() => HasButton("Exit"));
        }

        /// <summary>Presses a title item that starts play and waits for play; returns stderr.</summary>
        public string Play(string item = "New Game")
        {
            return EngineTests.CaptureErrors(() =>
            {
                ToTitle();
                Press(item);
                Until(() => Top is TheGame.PlayGameState);
            });
        }

        /// <summary>
        /// Restarts a map built by a test as the map loader leaves a loaded one: each template
        /// that will spawn there has its assets first (MapSaveLoad does that on load).
        /// </summary>
        public static void RestartMap()
        {
            foreach (SpawnTemplate t in Map.theMap.AllUsedTemplates)
                if (t.ShouldSpawn)
                    t.AcquireAssets();
            Map.RestartLevel();
        }

        /// <summary>Continues each line and takes the first choice until done holds.</summary>
        public void PlayUntil(Func<bool> done, float seconds = 90)
        {
            int waited = 0;
            Until(() =>
            {
                if (!Dialog.IsAnimatingBubbles && FirstChoice(GUI.root) is string c) { Press(c); waited = 0; }
                // A line that offers choices also waits; the choices get a moment to show first.
                waited = Dialog.IsWaitingForContinue ? waited + 1 : 0;
                if (waited > 30) Dialog.ChooseContinue();
                // A pocket item shown mid-scene is put away as the player would.
                if (TheGame.ShowPocketItemState.inst.IsTopState) Game.StopStateImmedate(TheGame.ShowPocketItemState.inst);
                return done();
            }, seconds);
        }

        static string FirstChoice(GUIElement e)
        {
            if (e is GUIButton b && b.IsShown && b.Label != "" && b.Label != "Continue") return b.Label;
            foreach (GUIElement x in e.Babies)
                if (FirstChoice(x) is string c) return c;
            return null;
        }

        /// <summary>True when a shown text anywhere under the GUI root holds the words.</summary>
        public bool Shows(string words)
        {
            return Get(() => Texts(GUI.root).Any(t => t.text != null && t.text.Contains(words)));
        }

        static System.Collections.Generic.IEnumerable<GUIText> Texts(GUIElement e)
        {
            GUIText t = e as GUIText;
            if (t != null && t.IsShown) yield return t;
            foreach (GUIElement baby in e.Babies.ToArray())
                foreach (GUIText found in Texts(baby)) yield return found;
        }

        public IGameState Top
        {
            get { return Get(() => Game.theFuckShitStack.Count > 0 ? Game.theFuckShitStack.Peek() : null); }
        }

        /// <summary>Presses a GUI button found by its label anywhere under the GUI root.</summary>
        public void Press(string label)
        {
            Do(() =>
            {
                GUIButton button = FindButton(GUI.root, label);
                Assert.True(button != null, "no button " + label);
                button.butt.Trigger();
            });
            Frames(2);
        }

        public bool HasButton(string label)
        {
            return Get(() => FindButton(GUI.root, label) != null);
        }

        static GUIButton FindButton(GUIElement e, string label)
        {
            GUIButton b = e as GUIButton;
            if (b != null && b.IsShown && b.Label == label)
                return b;
            foreach (GUIElement baby in e.Babies.ToArray())
            {
                GUIButton found = FindButton(baby, label);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
