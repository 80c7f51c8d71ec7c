/*
 * Checks fights end to end through the shared GameHost g: each test starts play from the title,
 * opens a fight with FightGameState.StartFight as a script would, then either plays whole turns
 * through PlayTurn or changes turn states directly inside one g.Do on the game thread. Because
 * every test uses the same running game and its static state, each one leaves play on top again,
 * through EndFight or its own stop, and resets the pending win it set. States turns fighter states
 * into strings, so snapshots taken before and after rewind or retry compare with Assert.Equal.
 */
using System;
using System.Linq;
using Clunky;
using TheGame;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Fights, started through FightGameState.StartFight from play as the scripts start them, and
    /// played through the fight's own turn rules.
    /// </summary>
    public class FightTests
    {
        /// <summary>
        /// GameHost.Get makes a new host only when none exists or the game has exited, so every
        /// test here drives the same game.
        /// </summary>
        GameHost g = GameHost.Get();

        /// <summary>Starts the fight as a script does and waits until its loading state is gone.</summary>
        void StartFight(Fighty.Scenario scenario, Fighty.Party party)
        {
            // The error output captured during the start is not examined here.
            EngineTests.CaptureErrors(() =>
            {
                g.Do(() => FightGameState.StartFight(scenario, party));
                g.Until(() => g.Top == FightGameState.Instance);
            });
        }

        /// <summary>Ends the fight as its stop does and waits until play is back on top.</summary>
        void EndFight()
        {
            EngineTests.CaptureErrors(() =>
            {
                g.Do(FightGameState.EndFight);
                // The stop can pass through a loading state, so the wait needs both the fight gone
                // from the stack and no loading state on top before it looks for a comic.
                g.Until(() => !FightGameState.Instance.IsOnStack && !(g.Top is LoadingGameState));
                // A fight's stop can queue its comic; stopping that comic lets play come back on
                // top.
                if (g.Top is ComicGameState)
                    g.Do(ComicGameState.Stop);
                g.Until(() => g.Top is PlayGameState);
            });
        }

        /// <summary>Orders every fighter that needs one, then ends the turn as the button does.</summary>
        void PlayTurn(Func<Fighter, FightMove> choose)
        {
            // Orders are given only once no interrupt is pending.
            g.Until(() => !Fighty.HasInterrupt);
            // The count is read before the commit, so the wait below knows the turn really ran.
            int turn = g.Get(() => Fighty.numTurns);
            g.Do(() =>
            {
                // ToArray takes the fighters needing orders before any order is given, so the loop
                // does not enumerate the field while orders are changing it.
                foreach (Fighter f in Fighty.theField.fighters.Where(f => f.needsPlayerOrder).ToArray())
                {
                    Fighty.SelectFighter(f);
                    // A chooser that returns null makes that fighter rest.
                    Fighty.GiveOrder(choose(f) ?? FightMove.RestMove.inst);
                }
                FightyUI.OnClickCommitTurn(null);
            });
            // Until fails the test after 60 seconds if the turn never completes.
            g.Until(() => Fighty.numTurns > turn);
        }

        /// <summary>What a turn changes in each fighter: hp, stamina, place and pose.</summary>
        static string[] States(System.Collections.Generic.IEnumerable<Fighter.TurnState> states)
        {
            // Example: a state with hp 5 and stamina 3 becomes "5 3 " followed by its position and
            // pose, so whole fields compare as string arrays.
            return states.Select(s => s.hp + " " + s.stamina + " " + s.position + " " + s.pose).ToArray();
        }

        string[] Fighters()
        {
            return g.Get(() => States(Fighty.theField.fighters.Select(f => f.state)));
        }

        [Fact]
        public void WinningAFightSavesThePendingWinAndContinuingAdvancesTheStory()
        {
            g.Play();
            // Progress is set before the fight so the test can show that winning leaves it
            // unchanged and that Continue is what advances it.
            g.Do(() => Winkali.progress = Winkali.StoryProgress.MetSintravos);
            StartFight(FightGameState.tavrosFight, FightGameState.winkIpoPreGrabParty);
            // The battle map's content is absent, so the engine's empty map stands in under its
            // name: the win saves the map it was won on.
            g.Do(() =>
            {
                Map.SetEmptyMap();
                Map.theMap.fileLocation = FightGameState.tavrosFight.battleMap;
                // The flag is reset in the finally below even if a turn times out, so later tests
                // get normal enemy brains.
                FighterAI.braindeadEnemies = true;
            });
            try
            {
                // Up to 20 turns, with every ordered fighter using QuickStrikeBrain's choice.
                for (int i = 0; i < 20 && !g.Get(() => Fighty.isMatchOver); i++)
                    PlayTurn(f => new FighterAI.QuickStrikeBrain().ChooseMove(f));
            }
            finally { g.Do(() => FighterAI.braindeadEnemies = false); }

            // The win is recorded as pending and a save exists, while progress still stands at
            // MetSintravos.
            Assert.True(g.Get(() => Fighty.isMatchOver && !Fighty.isDefeated));
            Assert.Equal(FightGameState.ScenarioCode.TavrosFight, g.Get(() => Winkali.pendingWinScenario));
            Assert.True(g.Get(() => TheSave.CheckHasSave()));
            Assert.Equal(Winkali.StoryProgress.MetSintravos, g.Get(() => Winkali.progress));

            g.Press("OK");
            g.Press("Stop");
            string errors = EngineTests.CaptureErrors(() =>
            {
                // Continuing loads that save; its error output is kept so the battle map's name
                // can be checked in it.
                g.Press("Continue Game");
                g.Until(() => g.Top is PlayGameState);
            });
            Assert.False(g.Get(() => FightGameState.Instance.IsOnStack));
            Assert.Equal(Winkali.StoryProgress.FinishedTavrosFight, g.Get(() => Winkali.progress));
            // The continue names the fight's battle map in its error output.
            Assert.Contains("Map/netherwater.emap", errors);
            // The next autosave would clear the pending win; later tests start from none.
            g.Do(() => Winkali.pendingWinScenario = FightGameState.ScenarioCode.None);
        }

        [Fact]
        public void LosingAFightEndsItInDefeatAndRewindAndRetryRestoreItsStart()
        {
            g.Play();
            // No leftover pending win may be around before this fight.
            g.Do(() => Winkali.pendingWinScenario = FightGameState.ScenarioCode.None);
            StartFight(FightGameState.tavrosFight, FightGameState.winkIpoPreGrabParty);
            string[] start = Fighters();

            // Resting every turn for up to 30 turns lets the enemies win.
            for (int i = 0; i < 30 && !g.Get(() => Fighty.isMatchOver); i++)
                PlayTurn(f => FightMove.RestMove.inst);
            Assert.True(g.Get(() => Fighty.isMatchOver && Fighty.isDefeated));
            Assert.Equal(FightGameState.ScenarioCode.None, g.Get(() => Winkali.pendingWinScenario));
            Assert.NotEqual(start, Fighters());
            g.Press("OK");
            g.Press("Stop");

            // Rewinding one turn puts every fighter back to that turn's start and reopens the match.
            string[] before = g.Get(() => States(Fighty.turnHistory.Peek().initialStates));
            int turns = g.Get(() => Fighty.numTurns);
            g.Press("Rewind");
            g.Press("OK");
            // Rewind takes numTurns down by exactly one and clears the match-over flag.
            Assert.Equal(turns - 1, g.Get(() => Fighty.numTurns));
            Assert.False(g.Get(() => Fighty.isMatchOver));
            Assert.Equal(before, Fighters());

            // With rest again, the one replayed turn ends in defeat as before.
            PlayTurn(f => FightMove.RestMove.inst);
            Assert.True(g.Get(() => Fighty.isMatchOver && Fighty.isDefeated));
            g.Press("OK");
            g.Press("Stop");
            g.Press("Retry Fight");
            Assert.False(g.Get(() => Fighty.isMatchOver));
            // The sum is 0 only when the turn count and the history are both back at zero after
            // the retry.
            Assert.Equal(0, g.Get(() => Fighty.numTurns + Fighty.turnHistory.Count));
            Assert.Equal(start, Fighters());
            // This fight ends without the comic check EndFight makes; the wait is only for play to
            // return.
            EngineTests.CaptureErrors(() => { g.Do(FightGameState.EndFight); g.Until(() => g.Top is PlayGameState); });
        }

        /// <summary>Puts the catalogue's named aura, cast by source, on target as a landing magic does.</summary>
        static FightMagic.EffectInstance Cast(string name, Fighter.TurnState source, Fighter.TurnState target, Fighty.TurnTransition t)
        {
            // The catalogue's trigger is cloned before sourceFighter is set on it, so the shared
            // entry is not changed.
            FightMagic.Trigger trig = FightMagic.allSpecials.First(s => s.masterTrigger.Name == name).masterTrigger.Clone();
            trig.sourceFighter = source.fighter;
            var triggered = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Fighter.TurnState, FightMagic.EffectInstance>>();
            FightMagic.ApplyTriggerEffectToFighter(trig, target, t, triggered);
            // Single fails the test unless applying the trigger produced exactly one effect
            // instance.
            return triggered.Single().Value;
        }

        [Fact]
        public void RedirectsTakeOnlyTheirOwnMeterTransfersStopAtTheFloorAndOneAttackerIsParried()
        {
            g.Play();
            StartFight(FightGameState.bowJooinFight, FightGameState.superWinkAgridgeIpoParty);
            g.Do(() =>
            {
                Fighty.TurnTransition t = Fighty.GetTurnTransition();
                // Wink is the first final state; the enemy is the first state whose fighter is not
                // on team 0.
                Fighter.TurnState wink = t.finalStates[0], enemy = t.finalStates.First(s => s.fighter.team != 0);

                // Mettle moves HP changes to SP and leaves SP changes as they come.
                Cast("Mettle", wink, wink, t);
                // Trace: hp 5, stamina 5; a hp change of -2 lands on stamina, giving "5 3"; a
                // stamina change of -1 then gives stamina 2.
                wink.hp = 5; wink.stamina = 5;
                Fighter.ChangeMeter(wink, Fighter.StateMeter.Hp, -2, t);
                Assert.Equal("5 3", wink.hp + " " + wink.stamina);
                Fighter.ChangeMeter(wink, Fighter.StateMeter.Stamina, -1, t);
                Assert.Equal(2, wink.stamina);

                // Adversity moves SP changes to HP and leaves HP changes as they come.
                Cast("Adversity", wink, enemy, t);
                enemy.hp = 5; enemy.stamina = 5;
                // Trace: hp 5, stamina 5; a hp change of -1 stays on hp, giving "4 5".
                Fighter.ChangeMeter(enemy, Fighter.StateMeter.Hp, -1, t);
                Assert.Equal("4 5", enemy.hp + " " + enemy.stamina);

                // Siphon takes up to its amount: a target already at the HP floor of 1 gives none.
                enemy.hp = 1;
                int winkHp = wink.hp;
                FightMagic.EffectInstance siphon = Cast("Siphon", wink, enemy, t);
                // The effect runs as it does before a fast move, with no move passed.
                siphon.effect.ApplyPreFastMove(siphon, enemy, null, t);
                Assert.Equal(1, enemy.hp);
                Assert.Equal(winkHp, wink.hp);
            });
            g.Do(() =>
            {
                // One opponent next to Bow-Jooin that can punch him: he parries.
                Fighter bowJooin = Fighty.theField.fighters.First(f => f.brain is FighterAI.BowJooinBrain);
                Fighter wink = Fighty.theField.fighters[0];
                // Wink moves to the first of Bow-Jooin's six neighbouring hexes that has no
                // fighter on it.
                wink.state.position = Enumerable.Range(0, 6).Select(i => bowJooin.state.position + Hexy.GetIncrementFromSixth(i))
                    .First(p => Fighty.theField.GetFighterAt(p) == null);
                // Exactly one fighter can punch him, which is the case in which his brain chooses
                // the parry.
                Assert.Equal(1, FighterAI.HowManyCanPunchMe(bowJooin));
                Assert.Same(ParryMove.inst, bowJooin.brain.ChooseMove(bowJooin));
            });
            EndFight();
        }

        [Fact]
        public void EveryScenarioStartsAsItsScriptStartsIt()
        {
            g.Play();
            // Each scenario is paired with the party that its script starts it with.
            var fights = new[]
            {
                Tuple.Create(FightGameState.firstScenario, FightGameState.winkPreMagicParty),
                Tuple.Create(FightGameState.magicScenario, FightGameState.winkAgridgePreGrabParty),
                Tuple.Create(FightGameState.glugFight1, FightGameState.winkAgridgeIpoPreGrabParty),
                Tuple.Create(FightGameState.tavrosFight, FightGameState.winkIpoPreGrabParty),
                Tuple.Create(FightGameState.janglaFight, FightGameState.winkPreGrabParty),
                Tuple.Create(FightGameState.thievesFight, FightGameState.winkAgridgeIpoParty),
                Tuple.Create(FightGameState.summonerFight, FightGameState.winkAgridgeIpoParty),
                Tuple.Create(FightGameState.mutinyFight, FightGameState.winkAgridgeIpoParty),
                Tuple.Create(FightGameState.glugFight2, FightGameState.winkAgridgeIpoParty),
                Tuple.Create(FightGameState.scorcherFight1, FightGameState.winkAgridgeParty),
                Tuple.Create(FightGameState.bowJooinFight, FightGameState.superWinkAgridgeIpoParty),
                Tuple.Create(FightGameState.sintravosFight, FightGameState.superWinkParty),
                Tuple.Create(FightGameState.megaScorcherFight1, FightGameState.superWinkAgridgeIpoParty),
                Tuple.Create(FightGameState.lotsaguysFight, FightGameState.superWinkParty),
                Tuple.Create(FightGameState.onijaFight, FightGameState.superWinkParty),
            };
            foreach (var fight in fights)
            {
                StartFight(fight.Item1, fight.Item2);
                g.Do(() =>
                {
                    var fighters = Fighty.theField.fighters;
                    Assert.Same(fight.Item1, Fighty.currentScenario);
                    // The field holds exactly the party members plus the scenario's enemies.
                    Assert.Equal(fight.Item2.members.Count + fight.Item1.enemies.Count, fighters.Count);
                    // Only the party's fighters are on team 0 and wait for player orders.
                    Assert.Equal(fight.Item2.members.Count, fighters.Count(f => f.team == 0 && f.needsPlayerOrder));
                    // Every fighter starts at full, nonzero HP and on its own initial position.
                    Assert.All(fighters, f => Assert.True(f.state.hp > 0 && f.state.hp == f.stats.maxHp && f.state.position == f.initialPosition));
                    // No two fighters share a starting hex.
                    Assert.Equal(fighters.Count, fighters.Select(f => f.state.position).Distinct().Count());
                });
                EndFight();
            }
        }
    }
}
