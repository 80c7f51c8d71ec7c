/*
 * Registers the game's fight scenarios and player parties, and runs a fight as a Clunky game
 * state. Init builds one shared instance, every party and every scenario, and stores each scenario
 * in allScenarios at the index of its ScenarioCode. StartFight starts that instance, configures
 * Fighty and begins loading, and EndFight stops the instance again. OnStop advances the story and
 * routes to the current scenario's post-win comic and map. SaveOnFightWin records a win by code in
 * a save, and HandleLoadedPendingWinGame replays the same story advance and map change once that
 * save is loaded.
 */
using System;
using System.Collections.Generic;

using Clunky;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TheGame
{
    public class FightGameState : IGameState
    {
        #region Init

        /// <summary>
        /// Must run before any other static member here is used, since StartFight, EndFight and
        /// SaveOnFightWin read instance or allScenarios. It must also run after FighterContent's
        /// fighter fields are filled, because it reads those fields into the parties and enemy
        /// lists at call time.
        /// </summary>
        public static void Init()
        {
            instance = new FightGameState();

            // Sized from the enum's member count, 16 here, so every ScenarioCode cast to int is a
            // valid index. Slot 0 (None) is never assigned and stays null.
            allScenarios = new Fighty.Scenario[Enum.GetValues(typeof(ScenarioCode)).Length];

            #region Party setup

            // Each party lists its members in the order added. The PreGrab, PreMagic and super
            // variants differ only in which FighterContent fields they read.
            winkParty = new Fighty.Party();
            winkParty.members.Add(FighterContent.winkali);

            winkAgridgeParty = new Fighty.Party();
            winkAgridgeParty.members.Add(FighterContent.winkali);
            winkAgridgeParty.members.Add(FighterContent.agridge);

            winkPreGrabParty = new Fighty.Party();
            winkPreGrabParty.members.Add(FighterContent.winkaliPreGrab);

            winkIpoPreGrabParty = new Fighty.Party();
            winkIpoPreGrabParty.members.Add(FighterContent.winkaliPreGrab);
            winkIpoPreGrabParty.members.Add(FighterContent.ipoPreGrab);

            winkAgridgeIpoParty = new Fighty.Party();
            winkAgridgeIpoParty.members.Add(FighterContent.winkali);
            winkAgridgeIpoParty.members.Add(FighterContent.agridge);
            winkAgridgeIpoParty.members.Add(FighterContent.ipo);

            winkPreMagicParty = new Fighty.Party();
            winkPreMagicParty.members.Add(FighterContent.winkaliPreMagic);

            winkAgridgePreGrabParty = new Fighty.Party();
            winkAgridgePreGrabParty.members.Add(FighterContent.winkaliPreGrab);
            winkAgridgePreGrabParty.members.Add(FighterContent.agridge);

            winkAgridgeIpoPreGrabParty = new Fighty.Party();
            winkAgridgeIpoPreGrabParty.members.Add(FighterContent.winkaliPreGrab);
            winkAgridgeIpoPreGrabParty.members.Add(FighterContent.agridge);
            winkAgridgeIpoPreGrabParty.members.Add(FighterContent.ipoPreGrab);

            superWinkParty = new Fighty.Party();
            superWinkParty.members.Add(FighterContent.superWinkali);

            superWinkAgridgeIpoParty = new Fighty.Party();
            superWinkAgridgeIpoParty.members.Add(FighterContent.superWinkali);
            superWinkAgridgeIpoParty.members.Add(FighterContent.agridge);
            superWinkAgridgeIpoParty.members.Add(FighterContent.ipo);

            #endregion

            #region Sumo Rink arena test fight

            // Each scenario below follows one pattern: enemies in order, battle map, where to go
            // after a win, the story step granted, then storage at its code's index. Adding the
            // same FighterContent field twice gives two entries in the enemy list.
            firstScenario = new Fighty.Scenario();

            firstScenario.enemies.Add(FighterContent.yagoon);
            firstScenario.enemies.Add(FighterContent.yagoon);

            firstScenario.winStoryProgress = Winkali.StoryProgress.FinishedOnijaFight1;
            firstScenario.battleMap = "banquetBattle";
            // When postWinComic is set, OnStop and HandleLoadedPendingWinGame play it before
            // loading postWinMap. Scenarios that leave it unset load the map directly.
            firstScenario.postWinComic = BravelixMenus.treefall;
            firstScenario.postWinMap = "treeEntry";

            // The cast ties storage to the enum value: FirstFight is 1, so this lands in
            // allScenarios[1].
            allScenarios[(int)ScenarioCode.FirstFight] = firstScenario;

            #endregion

            #region Forest magic tutorial (test) fight

            magicScenario = new Fighty.Scenario();

            magicScenario.enemies.Add(FighterContent.aroon);
            magicScenario.enemies.Add(FighterContent.aroon);
            magicScenario.enemies.Add(FighterContent.omidan);
            magicScenario.enemies.Add(FighterContent.omidan);

            magicScenario.battleMap = "flowersBattle";
            magicScenario.postWinMap = "forest";
            magicScenario.winStoryProgress = Winkali.StoryProgress.FinishedMagicTutorial;

            allScenarios[(int)ScenarioCode.MagicFight] = magicScenario;

            #endregion

            #region Glug Fight 1

            glugFight1 = new Fighty.Scenario();

            glugFight1.enemies.Add(FighterContent.igaros);
            glugFight1.enemies.Add(FighterContent.gliovese);

            glugFight1.battleMap = "waterfallBattle";
            glugFight1.postWinMap = "forest";
            glugFight1.winStoryProgress = Winkali.StoryProgress.FinishedGlugFight1;

            allScenarios[(int)ScenarioCode.GlugFight1] = glugFight1;

            #endregion

            #region Tavros Fight

            tavrosFight = new Fighty.Scenario();

            tavrosFight.enemies.Add(FighterContent.tavros);
            tavrosFight.battleMap = "netherBattle1";
            tavrosFight.postWinMap = "netherwater";
            tavrosFight.winStoryProgress = Winkali.StoryProgress.FinishedTavrosFight;

            allScenarios[(int)ScenarioCode.TavrosFight] = tavrosFight;

            #endregion

            #region Jang La Fight

            janglaFight = new Fighty.Scenario();

            janglaFight.enemies.Add(FighterContent.jangla);
            janglaFight.battleMap = "sumoBattle";
            janglaFight.postWinMap = "market2";
            janglaFight.winStoryProgress = Winkali.StoryProgress.DefeatedJangLa;

            allScenarios[(int)ScenarioCode.JangLaFight] = janglaFight;

            #endregion

            #region Thieves fight

            thievesFight = new Fighty.Scenario();

            thievesFight.enemies.Add(FighterContent.zay);
            thievesFight.enemies.Add(FighterContent.turtleCrewman);
            thievesFight.enemies.Add(FighterContent.turtleCrewman);
            
            thievesFight.battleMap = "sumoBattle";
            thievesFight.postWinMap = "market2";
            thievesFight.winStoryProgress = Winkali.StoryProgress.DefeatedZay;

            allScenarios[(int)ScenarioCode.ThievesFight] = thievesFight;

            #endregion

            #region Wy-Yueen Trash Spirit fight

            summonerFight = new Fighty.Scenario();

            summonerFight.enemies.Add(FighterContent.wyyueen);
            summonerFight.enemies.Add(FighterContent.turtleSpirit);
            summonerFight.enemies.Add(FighterContent.turtleSpirit);
            summonerFight.enemies.Add(FighterContent.turtleSpirit);
            
            summonerFight.battleMap = "sumoBattle";
            summonerFight.postWinMap = "market2";
            summonerFight.winStoryProgress = Winkali.StoryProgress.DefeatedWyYueen;

            allScenarios[(int)ScenarioCode.SummonerFight] = summonerFight;

            #endregion

            #region Traitors fight

            mutinyFight = new Fighty.Scenario();

            mutinyFight.enemies.Add(FighterContent.renja);
            mutinyFight.enemies.Add(FighterContent.tooben);
            mutinyFight.enemies.Add(FighterContent.shinshow);
            
            mutinyFight.battleMap = "sumoBattle";
            mutinyFight.postWinMap = "market2";
            mutinyFight.winStoryProgress = Winkali.StoryProgress.DefeatedTraitors;

            allScenarios[(int)ScenarioCode.MutinyFight] = mutinyFight;

            #endregion

            #region Glug Fight 2

            glugFight2 = new Fighty.Scenario();

            glugFight2.enemies.Add(FighterContent.superIgaros);
            glugFight2.enemies.Add(FighterContent.superGliovese);

            glugFight2.battleMap = "netherBattle1";
            glugFight2.postWinMap = "netherwater";
            glugFight2.winStoryProgress = Winkali.StoryProgress.FinishedGlugFight2;

            allScenarios[(int)ScenarioCode.GlugFight2] = glugFight2;

            #endregion

            #region Scorcher Fight 1

            scorcherFight1 = new Fighty.Scenario();

            scorcherFight1.enemies.Add(FighterContent.osho);
            scorcherFight1.enemies.Add(FighterContent.osho);
            scorcherFight1.enemies.Add(FighterContent.osho);
            scorcherFight1.enemies.Add(FighterContent.osho);

            scorcherFight1.battleMap = "forestBattle";
            scorcherFight1.postWinMap = "forest";
            scorcherFight1.winStoryProgress = Winkali.StoryProgress.FinishedPrincessGuardFight1;

            // Stored under OshoFight even though the field is scorcherFight1, because lookups go
            // by code, not by field name.
            allScenarios[(int)ScenarioCode.OshoFight] = scorcherFight1;

            #endregion
            
            #region Bow Jooin fight

            bowJooinFight = new Fighty.Scenario();

            bowJooinFight.enemies.Add(FighterContent.bowjooin);
            bowJooinFight.enemies.Add(FighterContent.turtleCrewman);
            bowJooinFight.enemies.Add(FighterContent.turtleCrewman);
            bowJooinFight.enemies.Add(FighterContent.turtleCrewman);
            
            bowJooinFight.battleMap = "sumoBattle";
            bowJooinFight.postWinMap = "market2";
            bowJooinFight.winStoryProgress = Winkali.StoryProgress.DefeatedBowJooin;
            // winMotivation is set only on this, the Sintravos and the Onija scenarios. Every
            // other scenario keeps the Scenario type's default.
            bowJooinFight.winMotivation = 3;

            allScenarios[(int)ScenarioCode.BowJooinFight] = bowJooinFight;

            #endregion

            #region Sintravos fight

            sintravosFight = new Fighty.Scenario();
            
            sintravosFight.enemies.Add(FighterContent.sintravos);
            sintravosFight.battleMap = "netherBattle2";
            sintravosFight.postWinMap = "netherwater";
            sintravosFight.winStoryProgress = Winkali.StoryProgress.DefeatedSintravos;
            sintravosFight.winMotivation = 3;

            allScenarios[(int)ScenarioCode.SintravosFight] = sintravosFight;

            #endregion

            #region Mega Scorcher Fight 1

            megaScorcherFight1 = new Fighty.Scenario();

            megaScorcherFight1.enemies.Add(FighterContent.aji);
            megaScorcherFight1.enemies.Add(FighterContent.aji);
            megaScorcherFight1.enemies.Add(FighterContent.aji);

            megaScorcherFight1.battleMap = "forestBattle";
            megaScorcherFight1.postWinMap = "treeEntry";
            megaScorcherFight1.winStoryProgress = Winkali.StoryProgress.FinishedPrincessGuardFight2;

            // Stored under AjiFight, so the code and not the field name selects it.
            allScenarios[(int)ScenarioCode.AjiFight] = megaScorcherFight1;

            #endregion

            #region Lots a guys fight

            lotsaguysFight = new Fighty.Scenario();

            lotsaguysFight.enemies.Add(FighterContent.aroon2);
            lotsaguysFight.enemies.Add(FighterContent.aroon2);
            lotsaguysFight.enemies.Add(FighterContent.aroon2);
            lotsaguysFight.enemies.Add(FighterContent.aroon2);

            lotsaguysFight.battleMap = "palaceHallsBattle";
            lotsaguysFight.postWinMap = "palaceHalls";
            lotsaguysFight.winStoryProgress = Winkali.StoryProgress.DefeatedManyGuards;

            allScenarios[(int)ScenarioCode.LotsaGuysFight] = lotsaguysFight;

            #endregion

            #region Onija battle

            onijaFight = new Fighty.Scenario();

            onijaFight.enemies.Add(FighterContent.onija);

            // Only the Onija scenario sets randomLevelSeed and blockerImageLocation.
            onijaFight.randomLevelSeed = 3;

            // Path.Combine joins the parts with the platform's directory separator, for example
            // Image/palace/stumpSeat on Unix-like systems.
            onijaFight.blockerImageLocation = System.IO.Path.Combine("Image", "palace", "stumpSeat");

            onijaFight.winStoryProgress = Winkali.StoryProgress.DefeatedOnija;

                        // Unlike firstScenario, which assigns an existing value, this wraps the
                        // single judgePanel in a new one-element array.
                        onijaFight.postWinComic = new ComicPanel[] { 
				BravelixMenus.judgePanel 
			};


		    onijaFight.battleMap = "telescopeBattle";

            onijaFight.postWinMap = "house";
            onijaFight.winMotivation = 10;

            allScenarios[(int)ScenarioCode.OnijaFight] = onijaFight;
            
            #endregion
            
        }

        /// <summary>
        /// The integer value of each member is its index into allScenarios, and SaveOnFightWin
        /// stores these codes as the pending win. Inserting or reordering members therefore changes
        /// which scenario a given numeric code selects. None (0) selects no scenario.
        /// </summary>
        public enum ScenarioCode
        {
            None,
            FirstFight,
            MagicFight,
            GlugFight1,
            TavrosFight,
            JangLaFight,
            ThievesFight,
            SummonerFight,
            MutinyFight,
            GlugFight2,
            OshoFight,
            BowJooinFight,
            SintravosFight,
            AjiFight,
            LotsaGuysFight,
            OnijaFight,
        }

        /// <summary>
        /// Built by Init and otherwise untouched in this class. StartFight takes a party as a
        /// parameter rather than choosing one.
        /// </summary>
        public static Fighty.Party winkParty;
        public static Fighty.Party winkPreMagicParty;
        public static Fighty.Party winkAgridgeParty;
        public static Fighty.Party winkAgridgeIpoParty;
        public static Fighty.Party winkPreGrabParty;
        public static Fighty.Party winkAgridgePreGrabParty;
        public static Fighty.Party winkIpoPreGrabParty;
        public static Fighty.Party winkAgridgeIpoPreGrabParty;
        public static Fighty.Party superWinkParty;
        public static Fighty.Party superWinkAgridgeIpoParty;

        /// <summary>
        /// Named handles to the same objects that Init stores in allScenarios, so a scenario taken
        /// from either source is found by SaveOnFightWin.
        /// </summary>
        public static Fighty.Scenario firstScenario;
        public static Fighty.Scenario magicScenario;
        public static Fighty.Scenario glugFight1;
        public static Fighty.Scenario tavrosFight;
        public static Fighty.Scenario janglaFight;
        public static Fighty.Scenario thievesFight;
        public static Fighty.Scenario summonerFight;
        public static Fighty.Scenario mutinyFight;
        public static Fighty.Scenario glugFight2;
        public static Fighty.Scenario scorcherFight1;
        public static Fighty.Scenario bowJooinFight;
        public static Fighty.Scenario sintravosFight;
        public static Fighty.Scenario megaScorcherFight1;
        public static Fighty.Scenario lotsaguysFight;
        public static Fighty.Scenario onijaFight;

        /// <summary>
        /// Indexed by (int)ScenarioCode and filled by Init for every code except None.
        /// </summary>
        public static Fighty.Scenario[] allScenarios;
        #endregion

        #region Scenario management

        /// <summary>
        /// Order matters: this state is started first, then Fighty is configured with the scenario
        /// and party, content loading starts for both, and only then is a LoadFightGameState
        /// started.
        /// </summary>
        public static void StartFight(Fighty.Scenario scenario, Fighty.Party party)
        {
            Game.StartState(instance);

            Fighty.SetupFight(scenario, party);
            FighterContent.StartLoading(party, scenario);

            Game.StartState(new LoadFightGameState());
        }

        /// <summary>
        /// Ends the fight by stopping the shared instance that StartFight started.
        /// </summary>
        public static void EndFight()
        {
            Game.StopState(instance);
        }

        #endregion

        #region Singleton and initialization

        static FightGameState instance;
        public static FightGameState Instance
        {
            get { return instance; }
        }

        #endregion

        #region Game state specifics

        /// <summary>
        /// Starts at -1 and is passed by reference to World.Pause in OnStart and to World.Unpause
        /// in OnStop. The same variable therefore carries whatever World writes into it between
        /// those two calls.
        /// </summary>
        int worldPauseTicket = -1;

        #endregion

		#region Handling a saveDataQueued with an outstanding win game state
		/// <summary>
		/// Looks the scenario up in allScenarios, and its index becomes the pending win code saved
		/// with the game. Null returns at once, and a scenario not in the array gives index -1, so
		/// nothing is saved. Example: passing glugFight1 finds index 3, stores GlugFight1 and calls
		/// TheSave.SaveGame.
		/// </summary>
		public static void SaveOnFightWin(Fighty.Scenario scenario)
		{
			if (scenario == null)
			{
				return;
			}
			int scenarioCode = Array.IndexOf(allScenarios, scenario);
			if (scenarioCode >= 0)
			{
				ScenarioCode code = (ScenarioCode)scenarioCode;
				Winkali.pendingWinScenario = code;
				TheSave.SaveGame();
			}	
		}

		/// <summary>
		/// Replays a win recorded by SaveOnFightWin after a save is loaded. Returns true only when
		/// the pending code selects a scenario with a postWinMap, and in that case the map change,
		/// preceded by any comic, has been started. Otherwise returns false.
		/// </summary>
		public static bool HandleLoadedPendingWinGame()
		{
		    Fighty.Scenario scenario = null;
		    int winScenario = (int)Winkali.pendingWinScenario;
		    // The bounds check guards codes outside the array. None is 0, which is in range, but
		    // allScenarios[0] is null, so nothing happens for it.
		    if (winScenario >= 0 && winScenario < allScenarios.Length)
		    {
                scenario = allScenarios[winScenario];
		    }

			// Cleared before anything else whatever the code, so a pending win is acted on at most
			// once, even when the method goes on to return false.
			Winkali.pendingWinScenario = ScenarioCode.None;

			if (scenario != null)
			{
				// The story advances and the state is marked as changed since the save even when
				// postWinMap is null and the method returns false.
				Winkali.AdvanceStory(scenario.winStoryProgress);
				Bravelix.stateModifiedSinceSave = true;

				IEnumerable<ComicPanel> comic = scenario.postWinComic;

				var postFightMap = scenario.postWinMap;
				if (postFightMap != null)
				{

					if (comic != null)
					{
						// The map loads only when ComicGameState invokes this callback, which
						// first stops the comic state.
						ComicGameState.Play(comic, delegate
						{
							ComicGameState.Stop();
			                PlayGameState.Instance.LoadMap(postFightMap);
						});
					}
					else
					{
						PlayGameState.Instance.LoadMap(postFightMap);
					}
					return true;
				}
			}
			return false;
		}
		#endregion
		
        /// <summary>
        /// Clears dialog, enables Fighty and the world environment, then pauses the world and keeps
        /// the ticket so OnStop can release the same pause.
        /// </summary>
        public override void OnStart()
        {
            Dialog.Clear();
            Fighty.Enable();

            World.isEnvironmentEnabled = true;
            World.Pause(ref worldPauseTicket);
        }

        /// <summary>
        /// Fades the music out, applies the current scenario's win results, disables Fighty and
        /// starts the cut-in transition. It then unpauses the world and restores the default
        /// projection before any comic or map change begins.
        /// </summary>
        public override void OnStop()
        {
            Sound.IsMusicRepeating = false;
            Sound.FadeOutAndStopMusic(10);


            // winScenario is fixed at true, so the story advance and the comic depend only on
            // Fighty.currentScenario being non-null.
            var winScenario = true;
            
			if(winScenario && Fighty.currentScenario != null)
            {
                Winkali.AdvanceStory(Fighty.currentScenario.winStoryProgress);
            }

            IEnumerable<ComicPanel> comic = winScenario && Fighty.currentScenario != null ? Fighty.currentScenario.postWinComic : null;

            {
                // Read before Fighty.Disable runs, so the map used below is taken from the
                // scenario as it stood during the fight.
                var postFightMap = Fighty.currentScenario != null ? Fighty.currentScenario.postWinMap : null;

                Fighty.Disable();

                ScreenTransition.DoCutInFadeOutTransition();
                ScreenTransition.SignalGo();

                // Releases the pause taken in OnStart, using the same ticket.
                World.Unpause(ref worldPauseTicket);
                PlayGameState.SetDefaultProjection();

                // This is the same routing as in HandleLoadedPendingWinGame: with no postWinMap
                // there is no comic and no map change, even if a comic is set.
                if (postFightMap != null)
                {
                    if (comic != null)
                    {
                        ComicGameState.Play(comic, delegate
                        {
                            ComicGameState.Stop();
							PlayGameState.Instance.LoadMap(postFightMap);
						});
                    }
                    else
                    {
						PlayGameState.Instance.LoadMap(postFightMap);
                    }
                }
            }
        }
        

        /// <summary>
        /// Advances the camera stack, screen transition, world and fight each tick, in that order.
        /// </summary>
        public override void Update()
        {
            CameraStack.Update();
            ScreenTransition.Update();

            World.Update();

            Fighty.Update();

            // Because of the short-circuit &&, CheckForPause is called only while the window has
            // focus and this state is on top. Its own effects are what matter here.
            if (Game.HasFocus)
            {
                bool isTopState = IsTopState;
                if (isTopState && PauseGameState.CheckForPause()) isTopState = false;
            }
        }

        /// <summary>
        /// Begins the HUD batch, then the outline batch, then world drawing, and EndDraw closes
        /// them in reverse order. Either batch may be null and is then skipped.
        /// </summary>
        public override void BeginDraw()
        {
            if (FightyDraw.hudSpriteBatch != null)
                FightyDraw.hudSpriteBatch.Begin();
            if (FightyDraw.outlineSpriteBatch != null)
                FightyDraw.outlineSpriteBatch.Begin();
			World.BeginDraw();
        }

        public override void Draw()
        {
            World.Draw();

			Fighty.Draw();

            ScreenTransition.Draw();
		}

        public override void EndDraw()
        {
			World.EndDraw();
            if (FightyDraw.outlineSpriteBatch != null)
                FightyDraw.outlineSpriteBatch.End();
            if (FightyDraw.hudSpriteBatch != null)
            {
                // The depth buffer is cleared just before the HUD batch's End. A SpriteBatch begun
                // with default settings submits its sprites at End, so depth left by the world and
                // the outlines cannot hide the HUD.
                TheGraphics.ClearDepthBuffer();
                FightyDraw.hudSpriteBatch.End();
            }
			
        }




        /// <summary>
        /// Hides the fight UI before the base handler runs. OnResume instead runs the base handler
        /// first, then shows the UI again and re-enables the world environment.
        /// </summary>
        public override void OnSuspend()
        {
            FightyUI.HideAllUI();
            base.OnSuspend();
        }

        public override void OnResume()
        {
            base.OnResume();
            FightyUI.ShowAllUI();
            World.isEnvironmentEnabled = true;
        }
    }
}
