using System;
using System.Linq;
using Clunky;
using TheGame;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Dialogue choices, the pocket bar and the mini-states, each started as the program starts it
    /// and driven through the handler the player's input reaches.
    /// </summary>
    public class MiniStateTests
    {
        GameHost g = GameHost.Get();
        Xunit.Abstractions.ITestOutputHelper o;
        public MiniStateTests(Xunit.Abstractions.ITestOutputHelper o) { this.o = o; }
        void Dump(string tag) { o.WriteLine(tag + ": " + g.Get(() => "top=" + g.Top + " script=" + Script.activeRoutineIter + " wait=" + Dialog.IsWaitingForContinue + " trans=" + ScreenTransition.IsInTransition + ScreenTransition.CurrentStatus + ScreenTransition.start + " dt=" + Game.FrameDeltaTime + " paused=" + World.IsPaused + " anim=" + Dialog.IsAnimatingBubbles + " showing=" + Dialog.IsShowingAnything + " focus=" + Game.HasFocus + " mouse=" + Mouse.Position + " texts=" + string.Join("|", Texts(GUI.root).Select(t => t.text)) + " player=" + (Player.ThePlayer == null ? "-" : Player.ThePlayer.name))); }

        /// <summary>
        /// Play as the title's "New Game" starts it. With no map files the house fails to load and
        /// play goes on without a map; a map built here (as SetEmptyMap builds one) stands in for
        /// the map file: the player's spawn, then for each name a spawn point (a template's name),
        /// a clickable's region, a blank model ("...Model") or a reference point.
        /// </summary>
        void StartPlay(string map = null, string startEvent = null, params string[] points)
        {
            g.Do(() =>
            {
                foreach (IGameState s in Game.theFuckShitStack.ToArray())
                    Game.StopStateImmedate(s);
                Script.StopScript();
                Game.StartStateImmediate(BravelixMenus.CreateMainMenu());
            });
            g.Until(() => g.HasButton("New Game"));
            EngineTests.CaptureErrors(() =>
            {
                g.Press("New Game");
                g.Until(() => g.Top is PlayGameState);
                g.Frames(5);
                g.Until(() => g.Top is PlayGameState);
            });
            if (map == null)
                return;
            g.Do(() =>
            {
                MapContent content = new MapContent();
                content.fileLocation = map;
                MapLayer layer = new MapLayer();
                layer.name = layerName;
                layer.tableWorldAreaXy = new IntRectangle(new IntVector2(0, 0), new IntVector2(31, 31));
                foreach (Vector2 v in new[] { new Vector2(0, 0), new Vector2(32, 0), new Vector2(32, 32), new Vector2(0, 32) })
                    layer.pathBounds.vertices.Add(v);
                layer.pathMesh.MapIt(layer.obstagons, layer.pathBounds);
                layer.parentMap = content;
                layer.spawnPoints.Add(new SpawnPoint(Bravelix.IsMapRealLife(map) ? "Bravelix" : "Winkali", layer, new Vector2(16, 16)));
                int i = 0;
                foreach (string p in points)
                {
                    Vector2 at = new Vector2(8 + 2 * (i % 8), 10 + 2 * (i++ / 8));
                    if (Map.spawnFactory.GetTemplate(p) != null)
                        layer.spawnPoints.Add(new SpawnPoint(p, layer, at));
                    else if (ClickableThingDefinition.factory.ContainsKey(p))
                    {
                        TriggerRegion r = new TriggerRegion { gon = new Polygon(), triggerEvent = Map.eventDictionary.GetEvent(p) };
                        r.gon.vertices.AddRange(new[] { at, at + new Vector2(2, 0), at + new Vector2(2, 2), at + new Vector2(0, 2) });
                        layer.triggers.Add(r);
                    }
                    else if (p.EndsWith("Model"))
                        layer.freePlacements.Add(new Model.Placement(new Model { fileLocation = p }, new IntVector3((int)at.X, (int)at.Y, 0)));
                    else
                        layer.refPoints.Add(new RefPoint(p, layer, at));
                }
                content.layers.Add(layer);
                content.onStartEvent = startEvent == null ? null : Map.eventDictionary.GetEvent(startEvent);
                Map.SetMap(content);
                Map.RestartLevel();
            });
            g.Frames(2);
        }

        string layerName = null;

        static string DialogDebug()
        {
            var f = typeof(Dialog).GetField("pauseState", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            object ps = f.GetValue(null);
            var q = (System.Collections.IEnumerable)typeof(Dialog).GetField("animQueue", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            string r = "paused=" + ps.GetType().GetField("isPaused").GetValue(ps);
            foreach (object a in q) { r += " [t=" + a.GetType().GetField("time").GetValue(a) + " closing=" + a.GetType().GetField("isClosing").GetValue(a) + " n=" + ((System.Collections.IList)a.GetType().GetField("allGUIs").GetValue(a)).Count + "]"; }
            return r;
        }

        static GUIButton Button(string label, GUIElement e = null)
        {
            e = e ?? GUI.root;
            GUIButton b = e as GUIButton;
            if (b != null && b.IsShown && b.Label == label)
                return b;
            return e.Babies.ToArray().Select(baby => Button(label, baby)).FirstOrDefault(found => found != null);
        }

        /// <summary>True when a shown text anywhere under the GUI root holds the words.</summary>
        bool Shows(string words)
        {
            return g.Get(() => Texts(GUI.root).Any(t => t.text != null && t.text.Contains(words)));
        }

        static System.Collections.Generic.IEnumerable<GUIText> Texts(GUIElement e)
        {
            GUIText t = e as GUIText;
            if (t != null && t.IsShown) yield return t;
            foreach (GUIElement baby in e.Babies.ToArray())
                foreach (GUIText found in Texts(baby)) yield return found;
        }

        [System.Runtime.InteropServices.DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_SetWindowInputFocus(IntPtr window);
        [System.Runtime.InteropServices.DllImport("libSDL2-2.0.so.0")]
        static extern void SDL_PumpEvents();
        [System.Runtime.InteropServices.DllImport("libSDL2-2.0.so.0")]
        static extern uint SDL_GetWindowFlags(IntPtr window);
        [System.Runtime.InteropServices.DllImport("libSDL2-2.0.so.0")]
        static extern void SDL_ShowWindow(IntPtr window);

        /// <summary>
        /// A left click as the window's mouse-down event hands it to the engine. The window is
        /// given the input focus first, as a player's window has it (the test display has no
        /// window manager to give it).
        /// </summary>
        void Click()
        {
            if (!g.Get(() => Game.HasFocus))
            {
                o.WriteLine("flags " + g.Get(() => SDL_GetWindowFlags(Game.gameInstance.XnaGame.Window.Handle)));
                g.Do(() => { SDL_ShowWindow(Game.gameInstance.XnaGame.Window.Handle); o.WriteLine("setfocus " + SDL_SetWindowInputFocus(Game.gameInstance.XnaGame.Window.Handle)); });
                g.Frames(3); g.Do(() => SDL_PumpEvents());
                o.WriteLine("flags " + g.Get(() => SDL_GetWindowFlags(Game.gameInstance.XnaGame.Window.Handle)));
                g.Until(() => { SDL_PumpEvents(); return Game.HasFocus; }, 5);
            }
            g.Do(() => Mouse.OnLeftMouseDownEvent());
            g.Frames(1);
        }

        void Continue(string words = null)
        {
            Dump("continue " + words);
            g.Until(() => (words == null || Shows(words)) && Dialog.IsWaitingForContinue && !Dialog.IsAnimatingBubbles);
            Click();
            Dump("after " + words);
        }

        [Fact]
        public void TextedChoiceWaitsForAPickAndGatesOneOnMotivation()
        {
            StartPlay("house", null);
            g.Do(() =>
            {
                Bravelix.progress = Bravelix.StoryProgress.FinishedGardening1;
                Bravelix.motivation = 3;
                Script.StartScript(TheHouseLevel.HouseStartScript());
            });
            Continue("Isaac went home.");
            Continue("(Phone buzzing)");
            g.Until(() => GarysPhoneState.inst.IsOnStack && g.HasButton("Of course :)"));
            g.Frames(30);
            Assert.True(g.Get(() => Script.activeRoutineIter != null));

            g.Press("Sorry, I've got plans tomorrow :(");
            g.Until(() => g.HasButton("Nevermind. Plans cancelled."));
            Assert.False(g.Get(() => Button("Actually, I do want to play\nthis new game all day tomorrow.").IsEnabled));
            Assert.True(g.Get(() => Button("Nevermind. Plans cancelled.").IsEnabled));
            g.Press("Nevermind. Plans cancelled.");
            Continue();
            g.Until(() => !GarysPhoneState.inst.IsOnStack);
            Assert.Equal(Bravelix.StoryProgress.FinishedDateText, g.Get(() => Bravelix.progress));
        }

        [Fact]
        public void PortraitInThePocketBarSaysTheHint()
        {
            StartPlay("house", null);
            g.Do(() => Bravelix.progress = Bravelix.StoryProgress.SecondDayStarted);
            Assert.True(g.Get(() => GarysPockets.guiList.Mama != null && GarysPockets.portraitIcon.image.Mama == GarysPockets.guiList));
            g.Do(() => GarysPockets.portraitIcon.button.butt.Trigger());
            Continue("What was I doing again? Oh yeah...\nI should see what Mom's up to.");
            g.Until(() => Script.activeRoutineIter == null);
        }
    }
}
