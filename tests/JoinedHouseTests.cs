using Clunky;
using TheGame;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Real-life scripts that nothing used to start, each through the event, clickable or talk
    /// that now reaches it. Maps are not in the source, so each test lays out a bare map with the
    /// spawns the scene reads and fires the entry as the map would.
    /// </summary>
    public class JoinedHouseTests
    {
        GameHost g = GameHost.Get();

        void PlayOn(string map, params string[] spawns)
        {
            EngineTests.CaptureErrors(() =>
            {
                g.Do(() =>
                {
                    foreach (IGameState s in Game.theFuckShitStack.ToArray())
                        if (s != PlayGameState.Instance)
                            Game.StopStateImmedate(s);
                    if (PlayGameState.Instance == null)
                        Game.StartStateImmediate(new PlayGameState());
                });
                g.Until(() => g.Top is PlayGameState);
            });
            g.Do(() =>
            {
                Script.StopScript();
                Map.SetEmptyMap();
                Map.theMap.fileLocation = map;
                MapLayer layer = Map.theMap.layers[0];
                foreach (string id in spawns)
                    layer.spawnPoints.Add(new SpawnPoint(id, layer, new Vector2(48, 48)));
                Map.RestartLevel();
            });
        }

        /// <summary>Fires a map event or clickable the way its trigger region would.</summary>
        void Fire(string eventId)
        {
            g.Do(() =>
            {
                TriggerRegion r = new TriggerRegion { gon = new Polygon(), triggerEvent = Map.eventDictionary.GetEvent(eventId) };
                r.triggerEvent.isEnabled = true;
                r.triggerEvent.fireDelegate(r, Player.ThePlayer);
            });
        }

        void Talk(string dude) { g.Do(() => AI.Get(dude).TryInteract(Player.ThePlayer)); }

        static string FirstChoice(GUIElement e)
        {
            if (e is GUIButton b && b.IsShown && b.Label != "" && b.Label != "Continue") return b.Label;
            foreach (GUIElement x in e.Babies)
                if (FirstChoice(x) is string c) return c;
            return null;
        }

        /// <summary>Continues each line and takes the first choice until the story reaches the step.</summary>
        void PlayUntil(Bravelix.StoryProgress step)
        {
            int waited = 0;
            g.Until(() =>
            {
                if (!Dialog.IsAnimatingBubbles && FirstChoice(GUI.root) is string c) { g.Press(c); waited = 0; }
                // A line that offers choices also waits; the choices get a moment to show first.
                waited = Dialog.IsWaitingForContinue ? waited + 1 : 0;
                if (waited > 30) Dialog.ChooseContinue();
                return Bravelix.progress == step;
            }, 30);
        }

        [Fact]
        public void HouseStartHandsOnToTheDayDispatcher()
        {
            PlayOn("house", "Bravelix", "Mom");
            g.Do(() => { Bravelix.progress = Bravelix.StoryProgress.TenthDayStarted; Player.ThePlayer.pendingInteractionLocation = null; });
            Fire("HouseStart");
            // Only HouseStartScript starts Day10StartScene, which sends him to work.
            PlayUntil(Bravelix.StoryProgress.DaveOutFrontDay10);
            Assert.False(g.Get(() => Player.IsMovementLocked()));
        }

        [Fact]
        public void YardStartOpensTheStepsWhereTheKingToyIsFound()
        {
            PlayOn("yard", "Bravelix");
            g.Do(() => { Bravelix.progress = Bravelix.StoryProgress.WokeFromNap; Map.eventDictionary.GetEvent("FrontSteps").isEnabled = false; });
            Fire("YardStart");
            Assert.True(g.Get(() => Map.eventDictionary.GetEvent("FrontSteps").isEnabled));
            g.Until(() => { if (Dialog.IsWaitingForContinue) Dialog.ChooseContinue(); return Script.activeRoutineIter == null; });

            Fire("FrontSteps");
            g.Until(() => ShowPocketItemState.inst.IsOnStack);
            g.Do(() => Game.StopStateImmedate(ShowPocketItemState.inst));
            PlayUntil(Bravelix.StoryProgress.FoundKingToy);
        }

        [Fact]
        public void JumbomartDayFourRunsFromTheEntryToTheJobBack()
        {
            PlayOn("jumbomart", "Bravelix", "Old Bravelix", "Wanda");
            g.Do(() => Bravelix.progress = Bravelix.StoryProgress.AtJumbomart1);
            Fire("JumboStart");
            PlayUntil(Bravelix.StoryProgress.MetOldBravelix);

            Talk("Wanda");
            PlayUntil(Bravelix.StoryProgress.GotFireOldBravelixMission);

            Talk("Old Bravelix");
            PlayUntil(Bravelix.StoryProgress.GotJobBack);
        }

        [Fact]
        public void TrinaOffersHerSamples()
        {
            PlayOn("jumbomart", "Bravelix", "Trina");
            g.Do(() => { Bravelix.progress = Bravelix.StoryProgress.ReturnedPotionMixerString; TheJumbomart.triedTrinasSamples = false; });
            Talk("Trina");
            g.Until(() => g.HasButton("Sea-Salt Cream Puffs"));
            g.Do(() => Script.StopScript());
        }
    }
}
