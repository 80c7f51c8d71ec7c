using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	/// <summary>
	/// Static owner of the one loaded map and the systems tied to it. Init must run before any
	/// other member, since the template and event dictionaries stay null until then.
	/// </summary>
	public static class Map
	{
		public static MapContent theMap = null;

		public static SpawnFactory spawnFactory = null;
		public static TriggerEventDictionary eventDictionary = null;

		public static bool forceAllVisGroups = false;

		// Placements that are faded or still fading are added to this list so they can be
		// alpha-checked every update. We want to avoid checking all placements always.
		private class MapLayerPlacementsList
		{
			public int layerIndex;
			public List<int> placementIndices = new List<int>();
		}
		private static List<MapLayerPlacementsList> obscuredPlacements = new List<MapLayerPlacementsList>();

		public static void Init()
		{
			spawnFactory = new SpawnFactory();
			eventDictionary = new TriggerEventDictionary();
			// Each clickable definition holds an event of the dictionary it was defined with, so
			// the definitions start over with it.
			ClickableThingDefinition.factory.Clear();
		}

		// Execute end-of-game, reset to start state.
		public static void CleanupForStop()
		{
			// Game states are told first, while the Things and the map are still intact.
			foreach (IGameState state in Game.theFuckShitStack) state.OnStopMap();

			// Set all Things' MapLayer references to null in prep for despawning them.
			foreach (var thing in World.Everything) thing.MapLayer = null;

			World.FlushDrawRequests();
			Particles.Clear();

			Dialog.willFramedCamClearOnContinue = true;
			Dialog.Clear();
			Script.StopScript();
			Script.UnlockPlayerMovement();
			AI.UnloadAllNonPlayerDudes();
			World.UnloadAllInanimateThings();
			Player.Despawn();
			// The obscured list holds placement indices into the old layers, so it must be emptied
			// before any layer contents change.
			ClearAlphas();
			AmbientPlayer.StopAll();
		}

		// Set up for start of game.
		public static void SetupForStart()
		{
			// Every event goes back to its start-of-game enabled state, so a restart undoes script
			// changes.
			foreach (TriggerEvent evt in eventDictionary.dictionary.Values)
				evt.isEnabled = evt.isEnabledOnStart;

			if (theMap != null)
			{
				// Reinitialize each layer.
				foreach (MapLayer layer in theMap.layers)
				{
					// Bounds and the vis map are rebuilt before anything spawns, so spawned Things
					// see current layer data.
					layer.RecomputeBounds();
					layer.RecomputeTriggerBounds();
					layer.ComputeVisMap();
				}

				// Create models, particle sources, lights, etc, from spawn templates.
				foreach (MapLayer layer in theMap.layers)
				{
					foreach (SpawnPoint point in layer.spawnPoints)
					{
						// Spawn points whose id has no template are skipped silently, as are
						// templates whose ShouldSpawn is false.
						SpawnTemplate template = spawnFactory.GetTemplate(point.id);
						if (template != null && template.ShouldSpawn)
						{
							Thing spawnedThing = template.Spawn(point);
							if (spawnedThing != null) spawnedThing.spawnTemplate = template;
						}
					}
				}

				// For all trigger regions linked to a clickable thing definition, spawn a
				// clickable thing for each region. The thing must know which trigger region
				// it is coupled to.
				foreach (MapLayer layer in theMap.layers)
				{
					foreach (TriggerRegion region in layer.triggers)
					{
						if (region.triggerEvent != null)
						{
							ClickableThingDefinition clickableThingDef = null;
							if (ClickableThingDefinition.factory.TryGetValue(region.triggerEvent.eventId, out clickableThingDef) &&
								clickableThingDef != null)
							{
								// The region now fires only through its clickable Thing, not when
								// the player walks in.
								region.activateOnPlayerTouch = false;
								clickableThingDef.SpawnThing(region, layer);
							}
						}
					}
				}
			}

			// The camera is reset after spawning so it can follow the freshly spawned player.
			CameraStack.RestartActiveCamera();
			CameraStack.CutToActiveCamera();
			foreach (IGameState state in Game.theFuckShitStack) state.OnStartMap();

			// The start event fires last, with a null region and the player as the triggerer, once
			// states and camera are ready.
			if (theMap != null && theMap.onStartEvent != null)
				theMap.onStartEvent.fireDelegate(null, Player.ThePlayer);
		}

		public static void RestartLevel()
		{
			CleanupForStop();
			SetupForStart();
		}

		/// <summary>
		/// Create and start an empty map with just a base layer.
		/// </summary>
		public static void SetEmptyMap()
		{
			MapContent map = new MapContent();
			map.fileLocation = "empty";
			// Create a simple empty map with just the base layer. This
			// empty map is for demonstration / recovery / prototype reasons.
			int size = 96;
			MapLayer layer = new MapLayer();
			// The table area is inclusive, so indices 0..95 cover a 96-cell square, while the path
			// bounds run from 0 to 96.
			layer.tableWorldAreaXy = new IntRectangle( new IntVector2(0,0), new IntVector2(size-1,size-1) );
			layer.pathBounds.vertices.Add(new Vector2(0,0));
			layer.pathBounds.vertices.Add(new Vector2(size,0));
			layer.pathBounds.vertices.Add(new Vector2(size,size));
			layer.pathBounds.vertices.Add(new Vector2(0,size));
			// The path mesh has to be built from the obstacles and bounds after the bounds polygon
			// is complete.
			layer.pathMesh.MapIt( layer.obstagons, layer.pathBounds );
			layer.parentMap = map;
			map.layers.Add( layer );
			SetMap( map );
			RestartLevel();
		}
		
		/// <summary>
		/// This only swaps the reference. Callers must restart the level to spawn anything.
		/// </summary>
		public static void SetMap(MapContent map)
		{
			theMap = map;
		}

		/// <summary>
		/// Unloading empties map.layers, so the map cannot be drawn or restarted afterwards without
		/// reloading.
		/// </summary>
		public static void Unload(MapContent map, bool unloadTemplateAssets = true)
		{
			// Unload the map's layer contents.
			foreach (MapLayer layer in map.layers)
			{
				// Unload attached models.
				foreach (Model.Placement placement in layer.freePlacements)
				{
					Model model = placement.mySelf;
					ModelDepot.Release(ref model);
				}
				layer.freePlacements.Clear();
				
				// Unload tilesets.
				foreach (TiledSurface tiles in layer.tiledSurfaces)
				{
					ImageDepot.ReleaseImage(ref tiles.tileImage);
				}
				layer.tiledSurfaces.Clear();
			}
			
			if (unloadTemplateAssets)
			{
				foreach (SpawnTemplate template in map.AllUsedTemplates)
				{
					template.ReleaseAssets();
					template.EnsureAllAssetsReleased();
				}
			}
			
			map.layers.Clear();
		}
		
		public static void PrepareSpawnTemplatesForUnload(MapContent mapGettingUnloaded)
		{
			// Release all the assets for the map currently being unloaded.
			if (mapGettingUnloaded != null)
			{
				foreach (SpawnTemplate template in mapGettingUnloaded.AllUsedTemplates)
				{
					// Templates that returned a valid model/effect object for a spawned Thing
					// cannot be released until that object has been destroyed.
					template.DelayAssetRelease();
					template.ReleaseAssets();
					template.EnsureAllAssetsReleased();
				}
			}
		}
		
		public static void FinalizeSpawnTemplatesForUnload(MapContent mapGettingUnloaded)
		{
			if (mapGettingUnloaded != null)
			{
				foreach (SpawnTemplate template in mapGettingUnloaded.AllUsedTemplates)
				{
					// Finally release all the map assets that were delayed earlier.
					template.ProcessDelayedAssetRelease();
				}
			}
		}
		
		public static void Load(string mapName)
		{
			// Load the new map.
			MapContent map = MapSaveLoad.Load(mapName);
			if (map != null)
			{
				// Release all the active templates.
				PrepareSpawnTemplatesForUnload(theMap);
				
				// Despawn the current map's Things before their delayed assets are released.
				CleanupForStop();
				
				if (theMap != null)
				{
					// Finally release all the map assets that were delayed earlier.
					FinalizeSpawnTemplatesForUnload(theMap);
					
					// Unload the layer contents, keeping the template assets.
					Unload(theMap, false);
				}
				
				SetMap(map);
				GC.Collect(); // Unload stray stuff.
				SetupForStart();
			}
		}
		
		public static bool IsLoaded(string location)
		{
			return theMap != null && theMap.fileLocation == location;
		}

		public static void Save()
		{
			if (theMap != null) MapSaveLoad.Save(theMap);
		}

		public static void Draw()
		{
			if (theMap != null) MapDraw.Draw(theMap);
		}

		public static void ClearAlphas()
		{
			obscuredPlacements.Clear();
		}

		public static void UpdateAlphas()
		{
			if (theMap == null) return;
			Player player = Player.ThePlayer;
			if (player == null) return;
			// Fades placements that sit in front of the player toward a minimum alpha, then back
			// to 1 once they stop covering the player.
			Pro profiler = Pro.Start("Map.UpdateAlphas");

			// If the player is inside the bounds of a placement,
			// cause the placement to have alpha < 1.
			
			// fadeRate = duration of a fade (seconds)
			// obscuredAlpha = time a placement keeps fading after it stopped obscuring
			
			// Find the point on the screen plane where the player is moving through an object.
			float fadeRate = 0.25f;
			// Also used as the obscure-meter timeout in seconds: a placement keeps fading for 0.5
			// s after it stops covering the player.
			float obscuredAlpha = 0.5f;
			
			// The point taken is 2 units above the player's feet.
			Vector2 screenPlanePlayerPos = Camera.WorldToPixel(player.Position + new Vector3(0,0,2f));
			
			// Iterate over all placements and compare the placement's depth at the player's
			// screen position with the player's depth.
			
			float playerDepth = 0;
			
			// The player's depth is where the view ray through the player's screen position
			// meets the player's draw plane.
			Vector3 playerN = Camera.PixelToWorld(Vector2.Zero, 0);
			// This is the camera view direction: the difference between the depth-0 and depth-1
			// unprojections of one pixel.
			Vector3 playerND = playerN - Camera.PixelToWorld(Vector2.Zero, 1);
			playerND.Normalize();
			
			Vector3 playerP0 = Camera.PixelToWorld(screenPlanePlayerPos, 0);
			
			// The player's depth is the distance along the view ray to the horizontal plane at the
			// player's draw-plane Y.
			Intersect.LinePlane3D(playerP0, playerND, Vector3.UnitY, player.GetDrawPlaneY(), out playerDepth);
			
			float dt = Game.FrameDeltaTime;
			float minAlpha = 0.1f;
			// This is the alpha step per frame. With dt = 1/60, the step is 0.9 * (0.0167 / 0.25)
			// = 0.06, so a full fade takes 15 frames.
			float obscuredAlphaDeltaT = (1f - minAlpha) * (dt / fadeRate);
			
			int layerIndex = 0;
			foreach (MapLayer layer in theMap.layers)
			{
				// Layers are matched by their position in theMap.layers, so reordering layers
				// would mismatch the saved lists.
				MapLayerPlacementsList curObscuredPlacements = obscuredPlacements.FirstOrDefault(l => l.layerIndex == layerIndex);
				// If nonnull, this is a list of all the placements on the current layer that need
				// an alpha check during this update.
				
				List<int> localObscuredPlacements = null;
				
				// Only process alpha checks for currently-visible placements.
				for (int viPlacement = 0; viPlacement < layer.numVisiblePlacements; ++viPlacement)
				{
					int placementIndex = layer.visiblePlacements[viPlacement];
					
					// Visible indices can point past a shrunken placement list, so those are
					// skipped.
					if (placementIndex >= layer.freePlacements.Count)
						continue;
					
					Model.Placement placement = layer.freePlacements[placementIndex];
					if ( placement.mySelf.autoHideIfObscuringPlayer == false) continue;
					
					// Recalculate the alpha of this placement.
					float alpha = placement.alpha;
					bool shouldSeeThrough = false;
					
					#region Whole-silhouette overlap approach
					
					// Whole-silhouette overlap.
					// Perfect for platformers and tree-laden indie RPGs.
					if (placement.DetectOverlapping(screenPlanePlayerPos))
					{
						// Determine the Z of the placement at the target's X,Y.
						float placementDepth = placement.GetDepthAtScreenPosition(screenPlanePlayerPos, IntVector3.Zero);
						
						// A smaller depth means closer to the camera, so the placement is in front
						// of the player.
						shouldSeeThrough = placementDepth < playerDepth;
					}
					
					#endregion
					
					// If we should see through, move the alpha to its target. Otherwise, (this
					// model is kinda obscuring), add it to another list that specifies models
					// that need rechecking next frame.
					float believableObstructionTimeout = obscuredAlpha;
					float placementObscureMeter = placement.obscureMeter;
					
					if (shouldSeeThrough)
					{
						placementObscureMeter = believableObstructionTimeout;
						alpha -= obscuredAlphaDeltaT;
						if (alpha < minAlpha)
							alpha = minAlpha;
					}
					else
					{
						// After covering stops, the meter counts down. The placement keeps fading
						// until the meter passes zero, and only then fades back in.
						placementObscureMeter -= dt;
						if (placementObscureMeter < 0)
						{
							placementObscureMeter = 0;
							
							alpha += obscuredAlphaDeltaT;
							
							if (alpha > 1)
								alpha = 1;
						}
						else
						{
							alpha -= obscuredAlphaDeltaT;
							if (alpha < minAlpha)
								alpha = minAlpha;
						}
					}
					
					// Modified alpha value? Modified memory!
					if (alpha != placement.alpha || placementObscureMeter != placement.obscureMeter)
					{
						placement.alpha = alpha;
						placement.obscureMeter = placementObscureMeter;
						// Placement is written back into the list, which a value type requires.
						// The write happens only when something changed.
						layer.freePlacements[placementIndex] = placement;
					}
					
					if (alpha < 1 || placementObscureMeter > 0)
					{
						if (localObscuredPlacements == null)
							localObscuredPlacements = new List<int>();
						
						localObscuredPlacements.Add(placementIndex);
						
						// Removing the index from the old list marks it as seen this frame, so the
						// reset loop below skips it.
						if (curObscuredPlacements != null)
							curObscuredPlacements.placementIndices.Remove(placementIndex);
					}
				}
				
				// Any indices left in curObscuredPlacements are reset because they weren't
				// checked during the visible placements loop above.
				if (curObscuredPlacements != null)
				{
					// Indices tracked last frame but not visible now snap straight back to fully
					// opaque.
					foreach (int index in curObscuredPlacements.placementIndices)
					{
						Model.Placement placement = layer.freePlacements[index];
						placement.alpha = 1;
						placement.obscureMeter = 0;
						layer.freePlacements[index] = placement;
					}
					
					// Clear the list of obscured placements in curObscuredPlacements.
					curObscuredPlacements.placementIndices.Clear();
				}
				
				// Add any indices to the obscuredPlacements list that were added to
				// localObscuredPlacements.
				if (localObscuredPlacements != null)
				{
					if (curObscuredPlacements == null)
					{
						curObscuredPlacements = new MapLayerPlacementsList();
						curObscuredPlacements.layerIndex = layerIndex;
						obscuredPlacements.Add(curObscuredPlacements);
					}
					
					curObscuredPlacements.placementIndices.AddRange(localObscuredPlacements);
				}
				
				++layerIndex;
			}
			
			profiler.Stop();
		}
		
		public static RefPoint GetRefPoint(string layerName, string refPointID)
		{
			if (theMap != null)
			{
				if (layerName == null)
				{
					// Search all layers.
					foreach (MapLayer mapLayer in theMap.layers)
					{
						RefPoint rp = mapLayer.refPoints.FirstOrDefault(r => r.id == refPointID);
						if (rp != null) return rp;
					}
				}
				else
				{
					MapLayer mapLayer = theMap.layers.FirstOrDefault(l => l.name == layerName);
					if (mapLayer != null)
						return mapLayer.refPoints.FirstOrDefault(rp => rp.id == refPointID);
				}
			}
			
			return null;
		}
		
		public static SpawnPoint GetSpawnPoint(string layerName, string spawnPointID)
		{
			if (theMap != null)
			{
				if (layerName == null)
				{
					// Search all layers.
					foreach (MapLayer mapLayer in theMap.layers)
					{
						SpawnPoint sp = mapLayer.spawnPoints.FirstOrDefault(r => r.id == spawnPointID);
						if (sp != null) return sp;
					}
				}
				else
				{
					MapLayer mapLayer = theMap.layers.FirstOrDefault(l => l.name == layerName);
					if (mapLayer != null)
						return mapLayer.spawnPoints.FirstOrDefault(rp => rp.id == spawnPointID);
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// The spawned thing with the given template ID (for a clickable thing, its clickable ID),
		/// or null.
		/// </summary>
		public static Thing GetThing(string templateID)
		{
			return World.Everything.FirstOrDefault(t => t.templateID == templateID);
		}
		
		public static Model.Placement GetModelPlacement(string layerName, string modelNameSubstring)
		{
			// Throws on a null substring, and on a null map.
			string placementNameSubstringToLower = modelNameSubstring.ToLower();
			
			if (layerName == null)
			{
				foreach (MapLayer mapLayer in theMap.layers)
				{
					// The match is a case-insensitive substring of the model's file location, and
					// the first match in layer order wins.
					int placementIndex = mapLayer.freePlacements.FindIndex(place => place.mySelf.fileLocation.ToLower().Contains(placementNameSubstringToLower));
					if (placementIndex >= 0)
						return mapLayer.freePlacements[placementIndex];
				}
			}
			else
			{
				string layerNameToLower = layerName.ToLower();
				MapLayer mapLayer = theMap.layers.FirstOrDefault(l => l.name.ToLower() == layerNameToLower);
				if (mapLayer != null)
				{
					return mapLayer.freePlacements.FirstOrDefault(place => place.mySelf.fileLocation.ToLower().Contains(placementNameSubstringToLower));
				}
			}
			
			// A miss returns the default placement value, so callers cannot tell a miss from an
			// empty placement.
			return default(Model.Placement);
		}

		public static void SetPlacementVisible(string layerName, string modelNameSubstring, bool isVisible)
		{
			string placementNameSubstringToLower = modelNameSubstring.ToLower();
			
			if (layerName == null)
			{
				foreach (MapLayer mapLayer in theMap.layers)
				{
					int placementIndex = mapLayer.freePlacements.FindIndex(place => place.mySelf.fileLocation.ToLower().Contains(placementNameSubstringToLower));
					if (placementIndex >= 0)
					{
						if (isVisible)
							mapLayer.SetVisibleOnVisMap(placementIndex);
						else
							mapLayer.SetHiddenOnVisMap(placementIndex);
						
						// With no layer name, only the first matching placement in any layer
						// changes.
						break;
					}
				}
			}
			else
			{
				string layerNameToLower = layerName.ToLower();
				MapLayer mapLayer = theMap.layers.FirstOrDefault(l => l.name.ToLower() == layerNameToLower);
				if (mapLayer != null)
				{
					int placementIndex = mapLayer.freePlacements.FindIndex(place => place.mySelf.fileLocation.ToLower().Contains(placementNameSubstringToLower));
					if (placementIndex >= 0)
					{
						if (isVisible)
							mapLayer.SetVisibleOnVisMap(placementIndex);
						else
							mapLayer.SetHiddenOnVisMap(placementIndex);
					}
				}
			}
		}

		public static void SetPlacementAlpha(string layerName, string modelNameSubstring, float alpha)
		{
			// Need to find the model first.
			int placementIndex = -1;
			MapLayer mapLayerFound = null;
			
			string placementNameSubstringToLower = modelNameSubstring.ToLower();
			
			if (layerName == null)
			{
				foreach (MapLayer mapLayer in theMap.layers)
				{
					int placementIdx = mapLayer.freePlacements.FindIndex(place => place.mySelf.fileLocation.ToLower().Contains(placementNameSubstringToLower));
					if (placementIdx >= 0)
					{
						placementIndex = placementIdx;
						mapLayerFound = mapLayer;
						break;
					}
				}
			}
			else
			{
				string layerNameToLower = layerName.ToLower();
				MapLayer mapLayer = theMap.layers.FirstOrDefault(l => l.name.ToLower() == layerNameToLower);
				if (mapLayer != null)
				{
					int placementIdx = mapLayer.freePlacements.FindIndex(place => place.mySelf.fileLocation.ToLower().Contains(placementNameSubstringToLower));
					if (placementIdx >= 0)
					{
						placementIndex = placementIdx;
						mapLayerFound = mapLayer;
					}
				}
			}
			
			// Set the model's alpha.
			if (placementIndex != -1)
			{
				MapLayer mapLayer = mapLayerFound;
				Model.Placement placement = mapLayer.freePlacements[placementIndex];
				placement.alpha = alpha;
				// Setting alpha by hand turns off auto-hiding, so UpdateAlphas will not overwrite
				// the value.
				if (placement.mySelf != null)
					placement.mySelf.autoHideIfObscuringPlayer = false;
				
				mapLayer.freePlacements[placementIndex] = placement;
			}
		}

		/// <summary>
		/// Every trigger region, on any layer, whose event has the given id.
		/// </summary>
		public static List<TriggerRegion> GetTriggerList(string eventID)
		{
			List<TriggerRegion> regions = new List<TriggerRegion>();
			if (theMap != null)
			{
				foreach (MapLayer mapLayer in theMap.layers)
					regions.AddRange(mapLayer.triggers.Where(tr => tr.triggerEvent != null && tr.triggerEvent.eventId == eventID));
			}
			return regions;
		}

		public static void SetEnableEvent(string eventID, bool isEnabled)
		{
			TriggerEvent theEvent = eventDictionary.GetEvent(eventID);
			if (theEvent != null)
				theEvent.isEnabled = isEnabled;
		}
	}
}
