/*
 * Main play state. OnStart registers itself as the static instance and loads dialog fonts. It then
 * initializes the world, players, AI, dialog and the other game subsystems, and hooks the options
 * apply callback. Finally it restores a save or, if there is none or the load reports an error,
 * loads the first map. Each frame, Update advances the players, cuts the follow camera on certain
 * layer changes, updates the other systems and checks for pause. Map enter and exit hooks toggle
 * the pockets, choose the dialog fonts, load or unload the garden and stop overlay states. LoadMap
 * prepares the loading visuals, requests the map and pushes the loading state.
 */
using System.IO;

using Clunky;

namespace TheGame
{
	public class PlayGameState : IGameState
	{
		public FollowPlayerCam gameCam;
		/// <summary>
		/// A single loading state is reused by every LoadMap call and started immediately after the
		/// map request.
		/// </summary>
		public LoadingGameState mapLoadingState = new LoadingGameState();
		private bool allowEditor;

		public static PlayGameState Instance { get { return instance; } }
		private static PlayGameState instance = null;

		/// <summary>
		/// bigFontMode picks between the small and big font in both SetRealWorldDialogFont and
		/// SetFantasyDialogFont.
		/// </summary>
		public static bool bigFontMode = false;		public static SpriteFont speakFont = null; // this is the default that the dialog system uses
		public static SpriteFont bigSpeakFont = null;

		private static string firstMap = "house";

		/// <summary>
		/// Set only when LoadMap moves to a map with a different name, and written into crash
		/// dumps.
		/// </summary>
		public static string previousMap = null;

		public bool popAll = false; // the next LoadMap first stops every state above this one
		public System.Collections.Generic.List<string> statusToAdd = new System.Collections.Generic.List<string>();

		public PlayGameState()
			: base()
		{

		}
		public static void SetDefaultProjection()
		{
			// Also called from OnResume, so the projection is restored whenever play resumes.
			Camera.SetProjection(new IntVector2(100, 0), 0.01f, new IntVector2(0, 50), 0.1f, new IntVector2(0, -100), 10f);
		}

		#region IGameState members 

		public override void OnStart()
		{
			instance = this;

			speakFont = AssetStorage.LoadSpriteFont("Fonts/GPU14");
			bigSpeakFont = AssetStorage.LoadSpriteFont("Fonts/GPU24");

			AmbientPlayer.Init();
			World.Init();
			
			Player.InitSinglePlayer();
			AI.Init();
			Dialog.Init();
			ScreenTransition.Init();
			SetDefaultProjection(); // after init is called b/c it will blow out DepthBuffers.  doesn't actually have to be here -- could be anywhere before drawing
			this.gameCam = new FollowPlayerCam();

			CameraStack.GotoCamera(gameCam);
			TheGaryverse.Init();
			Fighty.Init();
			TheGarden.Init();

			BravelixMenus.Init();

			FightGameState.Init();
			GardenGameState.Init();
			BravelixSave.Init();
			GarysPhoneState.Init();
			LyreGameState.Init();
			GarysPockets.Init();
			AugurEgg.Init();
			TheTelescope.Init();
			FingerGameState.Init();

			AsyncLoad.loadMusicDelegate = () => TheGaryverse.LoadMusic();

			// Copied directly at start without a dialog refresh; later option changes go through
			// SetBigFontMode in the apply callback.
			bigFontMode = OptionsMenuGameState.bigTextMode;
			OptionsMenuGameState.Instance.applyDelegate = () => 
				{
					SetBigFontMode(OptionsMenuGameState.bigTextMode);
				};

			// A successful LoadGame makes no LoadMap call here. Only a non-null error message
			// shows the popup and falls back to the first map.
			if (TheSave.CheckHasSave())
			{
				string errorMessage = TheSave.LoadGame();
				if (errorMessage != null)
				{
					Popup.OhShit(errorMessage);
					LoadMap(firstMap);					
				}
			}
			else
			{
				LoadMap(firstMap);
			}

			World.isEnvironmentEnabled = true;
		}

		public override void OnStop()
		{
			CameraStack.RetireCamera(gameCam);
			instance = null;
		}

		public override void OnStartMap()
		{
			IsoRender.globalColorScale = new Vector3(1.0f, 1.0f, 1.0f);

			Dialog.FillCinematicBarsImmediately();

			// Pockets stay enabled only with a loaded map and no fight state on the stack.
			// Otherwise they are disabled and emptied.
			if (Map.theMap != null && !FightGameState.Instance.IsOnStack)
			{
				GarysPockets.Enable();
			}
			else
			{
				GarysPockets.Disable();
				GarysPockets.Clear();
			}

			if (Map.theMap != null && Bravelix.IsMapRealLife(Map.theMap.fileLocation))
			{
				SetRealWorldDialogFont();
			}
			else
			{
				SetFantasyDialogFont();
			}

			if (Map.IsLoaded("yard"))
			{
				TheGarden.Load();
			}

			AmbientPlayer.StartAll();
		}

		public static void SetRealWorldDialogFont()
		{
			// Both small and big slots are filled for the chosen world, so SetBigFontMode can
			// later swap fonts without knowing which world is active.
			Dialog.speakerFont = bigFontMode ? bigSpeakFont : speakFont;
			Dialog.smallSpeakerFont = speakFont;
			Dialog.bigSpeakerFont = bigSpeakFont;
		}

		public static void SetFantasyDialogFont()
		{
			Dialog.speakerFont = bigFontMode ? FightyUI.bigDetailsFont : FightyUI.detailsFont;
			Dialog.smallSpeakerFont = FightyUI.detailsFont;
			Dialog.bigSpeakerFont = FightyUI.bigDetailsFont;
		}

		// this function will refresh dialog as appropriate
		public static void SetBigFontMode(bool b)
		{
			// Does nothing when the value is unchanged. For example, passing true while already in
			// big mode skips the dialog refresh.
			if (b != bigFontMode)
			{
				bigFontMode = b;
				Dialog.speakerFont = bigFontMode ? Dialog.bigSpeakerFont : Dialog.smallSpeakerFont;
				Dialog.RefreshSpeakerFontChange();
			}
		}

		public override void OnStopMap()
		{
			Player player = Player.ThePlayer;
			if (player != null && player.templateID == "Winkali" && !TheSave.IsLoadedPendingStart) // this means we're transitioning from palace to forest, but not as a result of "paused pending start" which would include going fromm palace to main menu to forest
			{
				Winkali.StoreState(player);
			}

			FullScreenEffects.StopPulseImmediately();
			IsoRender.globalColorScale = new Vector3(1.0f, 1.0f, 1.0f);
			
			Game.StopState(GardenGameState.Instance);
			Game.StopState(EggGameState.inst);
			Game.StopState(ShowPocketItemState.inst);
			Game.StopState(LyreGameState.Inst);
			Game.StopState(TelescopeGameState.inst);
			Game.StopState(FingerGameState.inst);

			if (Map.IsLoaded("yard"))
			{
				TheGarden.Unload();
			}

			// pockets thing - reset it when leaving house but not when entering palace
			if (AsyncLoad.MapLoadRequest != null && !Bravelix.IsMapRealLife(AsyncLoad.MapLoadRequest))
			{
				GarysPockets.Disable();
				GarysPockets.Clear();
			}

		}

		public override void OnSuspend()
		{
			// While suspended, NPC animations are paused and player animations are resumed.
			foreach (Dude nonPlayer in AI.nonPlayerDudes)
			{
				if (nonPlayer.Wiggly != null)
				{
					nonPlayer.Wiggly.Pause();
				}
			}

			foreach (Player player in Player.theCouch)
			{
				if (player != null && player.Wiggly != null)
				{
					player.Wiggly.Resume();
				}
			}

		}

		public override void OnResume()
		{
			SetDefaultProjection();
			World.isEnvironmentEnabled = true;
		}

		#endregion // IGameState implementation

		public override void Update()
		{
			// The player's layer is sampled before and after UpdatePlayers; it is null when there
			// is no player or it isn't spawned.
			MapLayer beforeMapLayer = Player.ThePlayer != null && Player.ThePlayer.IsSpawned ? Player.ThePlayer.MapLayer : null;
			Player.UpdatePlayers();

			MapLayer currentMapLayer = Player.ThePlayer != null && Player.ThePlayer.IsSpawned ? Player.ThePlayer.MapLayer : null;
			if (currentMapLayer != beforeMapLayer)
			{
				// The camera cuts only when the old layer was null or hidden. Spawning in (null to
				// a layer) cuts, but walking between two visible layers does not.
				if (beforeMapLayer == null || beforeMapLayer.IsHidden)
				{
					this.gameCam.Cut();

				}
			}				

			AI.Update();
			Global.Update();
			Script.Update();
			Dialog.Update();
			World.Update();
			ScreenTransition.Update();
			AmbientPlayer.Update();
			GarysPockets.Update();
			CustomMapRendering.Update();
			FullScreenEffects.Update();

			PauseGameState.CheckForPause();
		}

		public override void BeginDraw()
		{
			World.BeginDraw();
		}

		public override void Draw()
		{
			World.Draw();
			Player.DrawPlayers();
			AI.Draw();

			if (Map.IsLoaded("yard"))
			{
				TheGarden.DrawMini(new Vector3(7.5f, 22f, 0f));
			}
			Dialog.Draw();

			Dialog.DrawCinematicBars();

			ScreenTransition.Draw();
		}

		public override void EndDraw()
		{
			World.EndDraw();
		}

		#region Loading Screen

		public static ComicPanel GetLoadingScreenPanel(string mapName)
		{
			// These five maps share the tree-view panel; any other name gets no loading panel.
			if (mapName == "banquet"
				|| mapName == "treeEntry"
				|| mapName == "forest"
				|| mapName == "palaceHalls"
				|| mapName == "telescope")
			{
				return BravelixMenus.treeViewPanel;
			}
			else
			{
				return null;
			}
		}

		public void LoadMap(string mapName)
		{
			if (Map.theMap != null && Map.theMap.fileLocation != mapName)
			{
				previousMap = Map.theMap.fileLocation;
			}

			// The flag is sticky: once true it stays true. The very first load, with no map yet,
			// leaves it unchanged.
			Bravelix.stateModifiedSinceSave = Bravelix.stateModifiedSinceSave || Map.theMap != null;

			if (ComicPlayer.CurrentPanel == null) // if it's null, then this is the first load, so setup the comic stuff. if not null then this is a mid-game screen transition event so don't bother updating comic panels, let the current play
			{
				ComicPanel loadingScreenPanel = GetLoadingScreenPanel(mapName);
				if (loadingScreenPanel != null)
				{
					ComicPanel currentPanel = Map.theMap != null ? GetLoadingScreenPanel(Map.theMap.fileLocation) : null;
					// If the map being left already uses the same panel, it isn't set again.
					// Forest to banquet, for instance, keeps the running panel.
					if (loadingScreenPanel != currentPanel)
					{
						ComicPlayer.Set(loadingScreenPanel);
					}
				}
			}

			// load the loading widget
			if (Bravelix.IsMapRealLife(mapName))
			{
				// Real-life maps show a walking animation on the loading widget; other maps show a
				// jogging one, both facing front-right.
				AsyncLoad.loadWidgetAnimName = Locomotion.GetDirectionalAnim(BravelixTemplate.walkAnims, Locomotion.AnimDirection.FrontRight).animFileLocation;
			}
			else
			{
				AsyncLoad.loadWidgetAnimName = Locomotion.GetDirectionalAnim(WinkaliTemplate.jogAnims, Locomotion.AnimDirection.FrontRight).animFileLocation;
			}
			
			if (popAll)
			{
				// popAll is cleared first so it only affects one load. The loop walks a copy of
				// the stack and stops on reaching this state.
				popAll = false;
				foreach (IGameState state in Game.theFuckShitStack.ToArray())
				{
					if (state == this) break;
					Game.StopState(state);
				}
			}

			// The map request is made before the loading state starts, so the loading state has a
			// pending request to work on.
			AsyncLoad.RequestMap(mapName);
			Game.StartStateImmediate(mapLoadingState);

		}
		#endregion // Loading Screen

		public override void WriteCrashInfo(StreamWriter dumpFile)
		{
			// Crash dumps get fixed labels plus progress values and the current and previous map
			// names, using "none" when either is null.
			dumpFile.WriteLine("Demo Mode: No");
			dumpFile.WriteLine("Bravelix progress: " + Bravelix.progress);
			dumpFile.WriteLine("Winkali progress: " + Winkali.progress);
			if (Map.theMap != null)
				dumpFile.WriteLine("map: " + Map.theMap.fileLocation);
			else
				dumpFile.WriteLine("map: none");

			if (previousMap != null)
				dumpFile.WriteLine("previous map: " + previousMap);
			else
				dumpFile.WriteLine("previous map: none");
		}
	}
}
