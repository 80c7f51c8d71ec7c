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
                g.StopStates(PlayGameState.Instance);
                g.Do(() =>
                {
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
                GameHost.RestartMap();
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

        /// <summary>Continues each line and takes the first choice until the story reaches the step.</summary>
        void PlayUntil(Bravelix.StoryProgress step, float seconds = 90) { g.PlayUntil(() => Bravelix.progress == step, seconds); }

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
        public void MomsTalkOnDayThreeRunsThePodcastThroughMegansVisit()
        {
            // Neil's and Jude's spawn rules leave out day 3, so the band is spawned at a step
            // their rules hold before day 3 is set.
            g.Do(() => Bravelix.progress = Bravelix.StoryProgress.NeilPessimistic);
            PlayOn("house", "Bravelix", "Mom", "Neil", "Jude", "Megan");
            g.Do(() => { Bravelix.progress = Bravelix.StoryProgress.ThirdDayStarted; MomTemplate.isMomAsleep = false; Bravelix.meganAnswer1 = -1; });
            Talk("Mom");
            // Only the podcast, the band's visit and the basement scene after it carry day 3 to
            // the step that lets him play; Megan's question is asked in the basement scene alone.
            PlayUntil(Bravelix.StoryProgress.MeganVisited1, 120);
            Assert.Equal(0, g.Get(() => Bravelix.meganAnswer1));
        }

        [Fact]
        public void MomsTalkOnDayFourRidesWithDave()
        {
            PlayOn("house", "Bravelix", "Mom", "Dave");
            g.Do(() => { Bravelix.progress = Bravelix.StoryProgress.CalledDaveDay4; MomTemplate.isMomAsleep = false; PlayGameState.previousMap = null; });
            Talk("Mom");
            // The ride ends by leaving the house for Dave's car.
            EngineTests.CaptureErrors(() => g.PlayUntil(() => PlayGameState.previousMap == "house"));
        }

        [Fact]
        public void JumbomartTaskDaysRunFromTheirEntries()
        {
            // Day 5: the store's entry briefs him on Wayne, and Wayne's talk takes it from there.
            PlayOn("jumbomart", "Bravelix", "Wanda", "Wayne");
            g.Do(() => Bravelix.progress = Bravelix.StoryProgress.HadDaveMeganTalk);
            Fire("JumboStart");
            PlayUntil(Bravelix.StoryProgress.GotWayneTask);
            Talk("Wayne");
            PlayUntil(Bravelix.StoryProgress.FinishedWayneTask);

            // Day 7: the flyer starts the questioning, which ends with the answer to Wanda.
            PlayOn("jumbomart", "Bravelix", "Wanda", "Marcy", "Dean", "Trina");
            g.Do(() => Bravelix.progress = Bravelix.StoryProgress.GotUnionTask);
            Fire("ApproachFlyer");
            PlayUntil(Bravelix.StoryProgress.FinishedUnionTask, 90);

            // Day 10: the office holds HQ's interview.
            PlayOn("jumbomart", "Bravelix");
            g.Do(() => Bravelix.progress = Bravelix.StoryProgress.DaveOutFrontDay10);
            Fire("EnterOffice");
            PlayUntil(Bravelix.StoryProgress.WandaFired, 90);
        }

        [Fact]
        public void GoHomeWaitsUntilTheDaysTaskIsDone()
        {
            PlayOn("jumbomart", "Bravelix");
            g.Do(() => Bravelix.progress = Bravelix.StoryProgress.StartedWayneTask);
            Fire("JumboExit");
            g.Until(() => g.Shows("I really shouldn't leave."));
            // The refusal hands the exit back, so it can be used once the task is done.
            g.PlayUntil(() => Script.activeRoutineIter == null);
            Assert.True(g.Get(() => Map.eventDictionary.GetEvent("JumboExit").isEnabled));

            g.Do(() => Bravelix.progress = Bravelix.StoryProgress.FinishedWayneTask);
            Fire("JumboExit");
            g.Until(() => g.HasButton("Not yet."));
            g.Do(() => Script.StopScript());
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
