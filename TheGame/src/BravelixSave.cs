/*
 * Maps the game's static story state to and from a save record made of named child saver-loaders.
 * Init installs an instance as TheSave's handler and hooks the save, load and pre-save callbacks.
 * Disassemble copies static fields from Bravelix, Winkali, TheJumbomart and TheMarketLevel into
 * the children. Assemble copies them back and resets or normalizes the stored spawn data.
 * OnGameLoaded then uses the loaded map name and pending win scenario to decide which map to
 * enter. Every field goes both ways except currentMap, which only OnGameLoaded reads back.
 */
using System;
using System.Linq;

using Clunky;

namespace TheGame
{
	// The aim of this class is to handle changes to save file format
	public class BravelixSave : SaverLoader
	{
		/// <summary>
		/// Saved map file location. Assemble never copies it back; OnGameLoaded reads it to choose
		/// the map to load.
		/// </summary>
		private StringSaverLoader currentMap;
		private EnumSaverLoader<Bravelix.StoryProgress> bravelixProgress;
		private IntSaverLoader motivation;
		private BoolSaverLoader bedOnTime;
		private IntSaverLoader meganAnswer;
		private IntSaverLoader meganOpinion;
		private IntSaverLoader meganSupport;
		private BoolSaverLoader convincedIsaac;
		private IntSaverLoader daveAnswer;
		private BoolSaverLoader marcyFired;
		private BoolSaverLoader deanFired;
		private BoolSaverLoader trinaFired;
		private IntSaverLoader interviewResult;
		private BoolSaverLoader triedSample;
		private BoolSaverLoader metMarketAven;
		private BoolSaverLoader marketApology1;
		private BoolSaverLoader marketApology2;
		private StringSaverLoader winkMap;
		private EnumSaverLoader<Winkali.StoryProgress> winkProgress;
		/// <summary>
		/// Vector2 values are written as strings and parsed back with Vector2.TryParse.
		/// </summary>
		private DataAsStringSaverLoader<Vector2> winkPos;
		private DataAsStringSaverLoader<Vector2> winkFace;
		private StringSaverLoader winkLayer;
		private BoolSaverLoader hasWinkPos;
		private EnumSaverLoader<FightGameState.ScenarioCode> pendingWin;
		private ListSaverLoader<FlowerSaveInfo> flowers;

		public static void Init()
		{
			TheSave.saverLoader = new BravelixSave();
			TheSave.onSaveDelegate = OnGameSaved;
			TheSave.onLoadDelegate = OnGameLoaded;
			Player.preSaveDelegate = OnPreSaveUponRegainControlAfterScene;
		}

		public static void OnGameSaved()
		{
			System.Console.Out.WriteLine("Game saved");
			// Clears the dirty flag, so OnPreSaveUponRegainControlAfterScene returns false until
			// story state changes again.
			Bravelix.stateModifiedSinceSave = false;
		}

		public static void OnGameLoaded()
		{
			Bravelix.stateModifiedSinceSave = false;
			// A pending fight win takes priority: if FightGameState handles it, no map is loaded
			// here.
			if (Winkali.pendingWinScenario != FightGameState.ScenarioCode.None)
			{
				if (FightGameState.HandleLoadedPendingWinGame()) {
					return;
				}
			}
			// Reads the map name from the currentMap child of the handler that Init installed.
			string currentMapName = (TheSave.saverLoader as BravelixSave).currentMap.data;
			// When the saved map is the one already open, the level is only restarted rather than
			// reloaded.
			if (Map.theMap != null && currentMapName == Map.theMap.fileLocation)
			{
				Map.RestartLevel();
				return;
			}
			else
			{
				// Battle maps are never loaded from a save; any saved name containing "Battle"
				// sends the player to "house" instead.
				if (currentMapName.Contains("Battle"))
				{
					PlayGameState.Instance.LoadMap("house");
					return;
				}
				PlayGameState.Instance.LoadMap(currentMapName);
			}
		}

		public static bool OnPreSaveUponRegainControlAfterScene()
		{
			// Asks for a save only when state changed since the last save and a non-battle map is
			// open. The pending win scenario is set to None first, so the saved value is None.
			if (Bravelix.stateModifiedSinceSave && Map.theMap != null && !Map.theMap.fileLocation.Contains("Battle")) {
				Winkali.pendingWinScenario = FightGameState.ScenarioCode.None;
				return true;
			}
			return false;
		}

		public override object GetLoadedData()
		{
			return null;
		}

		public override void SetDataToSave(object data)
		{
		}

		public BravelixSave()
			: base("bravelixSave")
		{
			// Each child's string key names its value in the save, so renaming a key changes where
			// that value is read from.
			currentMap = new StringSaverLoader("currentMap");
			bravelixProgress = new EnumSaverLoader<Bravelix.StoryProgress>("bravelixProgress");
			motivation = new IntSaverLoader("motivation");
			bedOnTime = new BoolSaverLoader("bedOnTime");
			meganAnswer = new IntSaverLoader("meganAnswer");
			meganOpinion = new IntSaverLoader("meganOpinion");
			meganSupport = new IntSaverLoader("meganSupport");
			convincedIsaac = new BoolSaverLoader("convincedIsaac");
			daveAnswer = new IntSaverLoader("daveAnswer");
			marcyFired = new BoolSaverLoader("marcyFired");
			deanFired = new BoolSaverLoader("deanFired");
			trinaFired = new BoolSaverLoader("trinaFired");
			interviewResult = new IntSaverLoader("interviewResult");
			triedSample = new BoolSaverLoader("triedSample");
			metMarketAven = new BoolSaverLoader("metMarketAven");
			marketApology1 = new BoolSaverLoader("marketApology1");
			marketApology2 = new BoolSaverLoader("marketApology2");
			winkMap = new StringSaverLoader("winkMap");
			winkProgress = new EnumSaverLoader<Winkali.StoryProgress>("winkProgress");
			winkPos = new DataAsStringSaverLoader<Vector2>("winkPos", Vector2.TryParse);
			winkFace = new DataAsStringSaverLoader<Vector2>("winkFace", Vector2.TryParse);
			winkLayer = new StringSaverLoader("winkLayer");
			hasWinkPos = new BoolSaverLoader("hasWinkPos");
			pendingWin = new EnumSaverLoader<FightGameState.ScenarioCode>("pendingWin");
			flowers = new ListSaverLoader<FlowerSaveInfo>("flowers", new FlowerSaverLoader());
			// Every field above is added as a child here, in declaration order.
			this.children.Add(currentMap);
			this.children.Add(bravelixProgress);
			this.children.Add(motivation);
			this.children.Add(bedOnTime);
			this.children.Add(meganAnswer);
			this.children.Add(meganOpinion);
			this.children.Add(meganSupport);
			this.children.Add(convincedIsaac);
			this.children.Add(daveAnswer);
			this.children.Add(marcyFired);
			this.children.Add(deanFired);
			this.children.Add(trinaFired);
			this.children.Add(interviewResult);
			this.children.Add(triedSample);
			this.children.Add(metMarketAven);
			this.children.Add(marketApology1);
			this.children.Add(marketApology2);
			this.children.Add(winkMap);
			this.children.Add(winkProgress);
			this.children.Add(winkPos);
			this.children.Add(winkFace);
			this.children.Add(winkLayer);
			this.children.Add(hasWinkPos);
			this.children.Add(pendingWin);
			this.children.Add(flowers);

			// These four children are marked not required, unlike all the others.
			this.winkMap.isRequired = false;
			this.winkLayer.isRequired = false;
			this.pendingWin.isRequired = false;
			this.flowers.isRequired = false;
		}

		protected override void Disassemble()
		{
			// When the player is a spawned Winkali, its live state is stored into the Winkali
			// statics first, so the copies below hold current values.
			Player player = Player.ThePlayer;

			if (player != null && player.IsSpawned && player.templateID == "Winkali")
			{
				Winkali.StoreState(player);
			}

			// Map.theMap is dereferenced without a null check, so a map must be loaded when this
			// runs.
			currentMap.data = Map.theMap.fileLocation;
			bravelixProgress.data = Bravelix.progress;
			motivation.data = Bravelix.motivation;
			bedOnTime.data = Bravelix.wentToBedOnTime;
			meganAnswer.data = Bravelix.meganAnswer1;
			meganOpinion.data = Bravelix.meganOpinionOfBravelix;
			meganSupport.data = Bravelix.supportedMegansChoice;
			convincedIsaac.data = Bravelix.convincedIsaacNotToHide;
			daveAnswer.data = Bravelix.daveAnswer1;
			marcyFired.data = Bravelix.marcyFired;
			deanFired.data = Bravelix.deanFired;
			trinaFired.data = Bravelix.trinaFired;
			interviewResult.data = Bravelix.interviewResult;

			triedSample.data = TheJumbomart.triedTrinasSamples;

			metMarketAven.data = TheMarketLevel.introducedToAven;
			marketApology1.data = TheMarketLevel.zayMerch1Apologized;
			marketApology2.data = TheMarketLevel.zayMerch2Apologized;

			winkProgress.data = Winkali.progress;
			winkMap.data = Winkali.currentMap;
			winkPos.data = Winkali.spawnPosition;
			winkFace.data = Winkali.spawnFacing;
			winkLayer.data = Winkali.spawnLayer;
			hasWinkPos.data = Winkali.hasSpawnPosition;
			pendingWin.data = Winkali.pendingWinScenario;
			// Flower data is gathered from the current game state into the list child.
			flowers.SetDataToSave(FlowerSaverLoader.GetFlowerSaveInfoForSave());
		}

		protected override string Assemble()
		{
			// Restores each saved value except currentMap, using the same field pairing as
			// Disassemble.
			Bravelix.progress = bravelixProgress.data;
			Bravelix.motivation = motivation.data;
			Bravelix.wentToBedOnTime = bedOnTime.data;
			Bravelix.meganAnswer1 = meganAnswer.data;
			Bravelix.meganOpinionOfBravelix = meganOpinion.data;
			Bravelix.supportedMegansChoice = meganSupport.data;
			Bravelix.convincedIsaacNotToHide = convincedIsaac.data;
			Bravelix.daveAnswer1 = daveAnswer.data;
			Bravelix.marcyFired = marcyFired.data;
			Bravelix.deanFired = deanFired.data;
			Bravelix.trinaFired = trinaFired.data;
			Bravelix.interviewResult = interviewResult.data;
			TheJumbomart.triedTrinasSamples = triedSample.data;
			TheMarketLevel.introducedToAven = metMarketAven.data;
			TheMarketLevel.zayMerch1Apologized = marketApology1.data;
			TheMarketLevel.zayMerch2Apologized = marketApology2.data;
			Winkali.progress = winkProgress.data;
			Winkali.currentMap = winkMap.data;
			Winkali.spawnPosition = winkPos.data;
			Winkali.spawnFacing = winkFace.data;
			Winkali.spawnLayer = winkLayer.data;
			Winkali.hasSpawnPosition = hasWinkPos.data;
			Winkali.pendingWinScenario = pendingWin.data;

			// The saved spawn position is used only when hasWinkPos is set, and then its facing
			// goes through SafeNormalize with UnitY as the fallback. Otherwise position, facing
			// and layer reset to zero, UnitY and null.
			if (Winkali.hasSpawnPosition)
			{
				Winkali.spawnFacing.SafeNormalize(0.1f, Vector2.UnitY);
			}
			else
			{
				Winkali.spawnPosition = Vector2.Zero;
				Winkali.spawnFacing = Vector2.UnitY;
				Winkali.spawnLayer = null;
			}

			// The string returned by the flower loader becomes Assemble's result.
			return FlowerSaverLoader.ApplyLoadedFlowerSaveInfo(flowers.members);
		}
	}
}
