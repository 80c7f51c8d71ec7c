/*
 * Plays a list of comic panels as a game state through one shared instance. Play stores the end
 * callback, swaps in the panels with SetComic and starts the state. OnStart loads the panels,
 * takes mouse control and gives the first panel to ComicPlayer. Update plays each panel in turn
 * until its time passes its duration. After the last panel it runs a transition and calls the end
 * callback once the screen is covered. OnStop undoes OnStart.
 */
using System.Collections.Generic;
using System.Linq;
namespace Clunky
{
    public class ComicGameState : IGameState
    {
        private List<ComicPanel> panels = new List<ComicPanel>();
        private int panelIndex;
        /// <summary>
        /// -1 means no ticket is held; Mouse.AcquireControl releases any held ticket before pushing
        /// a new one, and OnStop hands it back.
        /// </summary>
        public int mouseControlTicket = -1;
        public delegate void HandleEndDelegate();
        private HandleEndDelegate onEndDelegate;
        private bool hasEnded;
        private static ComicGameState instance;
        public static ComicGameState Instance { get { return instance; } }

        /// <summary>
        /// The instance is created on the first call and reused, and each call replaces the stored
        /// callback. SetComic must run before StartState so that OnStart loads the new panels.
        /// </summary>
        public static void Play(IEnumerable<ComicPanel> panels, HandleEndDelegate onEnd = null) {
            if (instance == null)
                instance = new ComicGameState();
            instance.onEndDelegate = onEnd;

            instance.SetComic(panels);
            Game.StartState(instance);
        }

        public static void Stop() {
            if (instance != null)
                Game.StopStateImmedate(instance);
        }

        public ComicGameState() { }

        public void SetComic(IEnumerable<ComicPanel> newPanels)
        {
            // Old panels are unloaded, and the player is cleared if it still shows one of them, so
            // it never holds a panel that has left the list.
            foreach (var panel in panels)
            {
                panel.Unload();
                if (ComicPlayer.CurrentPanel == panel)
                    ComicPlayer.Set(null);
            }
            panels.Clear();
            if (newPanels != null)
                panels.AddRange(newPanels);
            panelIndex = 0;
            hasEnded = false;
        }

        public override void OnStart()
        {
            if (ScreenTransition.IsInTransition == false)
                ScreenTransition.DoCutInFadeOutTransition();
            Mouse.AcquireControl(ref mouseControlTicket);

            foreach (var panel in panels)
                panel.Load();

            panelIndex = 0;
            hasEnded = false;
            // With an empty list this sets null, and Update then never plays or ends anything.
            ComicPlayer.Set(panels.FirstOrDefault());

            ScreenTransition.SignalGo();
            Game.gameInstance.HideCursor();
        }

        public override void OnStop()
        {
            Game.gameInstance.ShowCursor();
            onEndDelegate = null;
            ComicPlayer.Set(null);
            ComicPlayer.ClearGate();
            foreach (var panel in panels)
                panel.Unload();
            panels.Clear();
            Mouse.ReleaseControl(ref mouseControlTicket);
        }

        public override void Update()
        {
            base.Update();

            // Play the current panel
            if (!ComicPlayer.IsPlaying && !ScreenTransition.IsInTransition && ComicPlayer.CurrentPanel != null)
            {
                // A panel starts only when none is playing and no transition runs, so the first
                // panel waits for the fade from OnStart to finish.
                ComicPlayer.Play();
                var bigga = ComicPlayer.CurrentPanel;
                if (bigga.onPanelStart != null)
                    bigga.onPanelStart();
            }

            // Go forth until the end
            if (ComicPlayer.CurrentPanel != null && ComicPlayer.CurrentTime > ComicPlayer.CurrentPanel.duration)
            {
                if (panelIndex < panels.Count - 1)
                {
                    panelIndex++;
                    var foo = panels[panelIndex];
                    ComicPlayer.Set(foo);
                    ComicPlayer.Play();
                    if (foo != null && foo.onPanelStart != null)
                        foo.onPanelStart();
                }
                else
                {
                    // This branch runs every frame once the last panel's time is over; the
                    // transition starts only if none is already running.
                    if (ScreenTransition.IsInTransition == false)
                        ScreenTransition.DoStandardScriptTransition();
                    // The callback waits until the transition fully hides the screen, and hasEnded
                    // makes it fire once rather than on every later frame.
                    if (hasEnded == false && ScreenTransition.IsNotFullyObscured == false)
                    {

                        hasEnded = true;
                        if (onEndDelegate != null)
                            onEndDelegate();
                    }
                }
            }

            ComicPlayer.Update();
        }

        public override void Draw()
        {
            base.Draw();
            ComicPlayer.Draw();
            ScreenTransition.Draw();
        }

        /// <summary>
        /// States beneath are hidden from drawing but keep updating.
        /// </summary>
        public override bool ShouldAllowDrawBeneath
        {
            get { return false; }
        }
        public override bool ShouldAllowUpdateBeneath
        {
            get { return true; }
        }

    }
}
