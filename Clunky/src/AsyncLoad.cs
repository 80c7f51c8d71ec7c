/*
 * Runs level loading on a background thread while the main thread keeps drawing a loading screen
 * and a progress log. Callers queue work with RequestMap, RequestUnloadMap and the two public
 * delegates, then call Start. Start takes the current map out of play on the main thread and
 * launches ThreadFunc. The loader thread fills mapGettingLoaded, unloads mapGettingUnloaded and
 * writes progress into a mutex-guarded ring log. The main thread must poll Update, which notices
 * the finished thread and installs the new map, then call DoPendingMapStart, which runs
 * Map.SetupForStart; Shutdown sets a flag that ThreadFunc checks between stages and waits for the
 * thread.
 */
using System;
using System.Threading; // Used for async loading
using Microsoft.Xna.Framework;

namespace Clunky
{
	public static class AsyncLoad
	{
		#region types
		/// <summary>
		/// Fixed ring of 32 slots of 512 chars held in one array; firstLine is the slot of the
		/// oldest line and numLines counts the slots in use. Every member takes the mutex, because
		/// the loader thread writes while the main thread reads.
		/// </summary>
		private class ThreadSafeLog
		{
			private Mutex mutex = new Mutex();
			private volatile int firstLine = 0;
			private volatile int numLines = 0;
			private readonly int lineLength = 512;
			private readonly int maxLines = 32;

			private volatile char[] buffer = null;

			public ThreadSafeLog()
			{
				buffer = new char[lineLength * maxLines];
			}

			/// <summary>
			/// Adds a line of text to the end of the log.
			/// </summary>
			public void Write(String value)
			{
				mutex.WaitOne();
				// Slot after the newest line, wrapping: firstLine 30 with 5 lines gives slot
				// (30+5)%32 = 3, so the chars start at 3*512 = 1536. When the log is full this is
				// the oldest slot, which gets overwritten.
				int writeIndex = ((firstLine + numLines) % maxLines) * lineLength;
				// Lines are cut to 511 chars so the '\0' terminator always fits inside the slot.
				int currentLineLength = Math.Min(value.Length, lineLength - 1);
				Array.Copy(value.ToCharArray(), 0, buffer, writeIndex, currentLineLength);
				buffer[writeIndex + currentLineLength] = '\0';

				if (numLines < maxLines)
				{
					numLines++;	//move the last line down
				}
				else
				{
					// Full log: the oldest line was just overwritten, so the start moves one slot
					// on while the count stays at 32.
					firstLine = (firstLine + 1) % maxLines;	//move the first line down
				}
				mutex.ReleaseMutex();
			}

			/// <summary>
			/// Removes all lines from the log.
			/// </summary>
			public void Clear()
			{
				mutex.WaitOne();
				// firstLine is kept; the next Write simply starts at that slot.
				numLines = 0;
				mutex.ReleaseMutex();
			}

			/// <summary>
			/// Returns the log as a new line separated string, oldest first.
			/// </summary>
			public String Read()
			{
				String result = "";

				mutex.WaitOne();
				int start = firstLine;
				// The used slots may wrap past the end of the array, so they are read in two runs:
				// firstLine 30 with 5 lines reads slots 30 and 31, then 0, 1 and 2.
				int preBreakEnd = Math.Min(maxLines, start + numLines);
				int preBreakRunCount = preBreakEnd - start;
				int postBreakRunCount = numLines - preBreakRunCount;

				for (int r = start; r < preBreakEnd; r++)
				{
					int readIndex = r * lineLength;
					int currentLineLength = 0;
					// Each slot's text ends at its '\0'; the bound stops the scan at the slot
					// edge.
					while (currentLineLength < lineLength && buffer[readIndex + currentLineLength] != '\0')
					{
						currentLineLength++;
					}
					result += new string(buffer, readIndex, currentLineLength) + "\n";
				}

				for (int r = 0; r < postBreakRunCount; r++)
				{
					int readIndex = r * lineLength;
					int currentLineLength = 0;
					while (currentLineLength < lineLength && buffer[readIndex + currentLineLength] != '\0')
					{
						currentLineLength++;
					}
					result += new string(buffer, readIndex, currentLineLength) + "\n";
				}
				mutex.ReleaseMutex();

				return result;
			}

			public void Display()
			{
				DebugRender.DrawTopLeft(Read(), new Color(1, 1, 1, 0.5f));
			}
		}
		#endregion // types

		#region delegates
		public delegate void DoThreadsafeLoadDelegate();
		#endregion // delegates

		#region member variables
		/// <summary>
		/// Map path to load on the next Start; null means no new map. Start clears it when it names
		/// the map already loaded, and thread completion clears it.
		/// </summary>
		static string mapLoadRequest = null;
		/// <summary>
		/// Run first on the loader thread and cleared when the thread completes, so it has to be
		/// set again before every Start that needs it.
		/// </summary>
		public static DoThreadsafeLoadDelegate loadDelegate = null;
		/// <summary>
		/// Run last on the loader thread; unlike loadDelegate it is not cleared on completion.
		/// </summary>
		public static DoThreadsafeLoadDelegate loadMusicDelegate = null;
		/// <summary>
		/// Non-null from Start until Update sees the thread finished; IsLoading and DisplayLog key
		/// off it.
		/// </summary>
		static Thread thread = null;
		static ThreadSafeLog loadingLog = new ThreadSafeLog();
		/// <summary>
		/// Written by Start and by the loader thread, and read on the main thread only once the
		/// thread has ended and Update runs the completion.
		/// </summary>
		static MapContent mapGettingUnloaded = null;
		static MapContent mapGettingLoaded = null;
		static bool requestUnload = false;
		static bool mapStartPending = false;
		public static Animation loadWidgetAnim = null;
		public static string loadWidgetAnimName = null;

		/// <summary>
		/// Set by Shutdown and polled by ThreadFunc between stages; nothing in this class sets it
		/// back to false.
		/// </summary>
		static bool isShuttingDown = false;
		#endregion // member variables

		#region public API
		public static string MapLoadRequest { get { return mapLoadRequest; } }

		/// <summary>
		/// Request a new map load on start
		/// </summary>
		public static void RequestMap(string fileLocation)
		{
			mapLoadRequest = fileLocation;
		}

		/// <summary>
		/// Request to fully remove any map from the game
		/// </summary>
		public static void RequestUnloadMap()
		{
			requestUnload = true;
		}

		/// <summary>
		/// Start an async load accordingly to the above loading requests
		/// </summary>
		public static void Start()
		{
			if (Game.isExiting || Game.pendingExit) { return; }

			// Drops a start left over from an earlier load that DoPendingMapStart has not yet run.
			mapStartPending = false;

			mapGettingLoaded = null;
			mapGettingUnloaded = null;

			// A request for the map already loaded is dropped, so that map is not unloaded and
			// reloaded; the thread still runs the delegates, image loads and audio.
			if (Map.theMap != null && mapLoadRequest == Map.theMap.fileLocation)
			{
				mapLoadRequest = null;
			}

			if (mapLoadRequest != null || requestUnload)
			{
				// The old map leaves play on the main thread before the thread starts, so only the
				// loader thread touches it while it is unloaded.
				mapGettingUnloaded = Map.theMap;
				Map.SetMap(null);
				Map.CleanupForStop();
			}

			loadingLog.Clear();
			AmbientPlayer.UnloadAll();

			thread = new Thread(ThreadFunc);
			thread.Start();
		}

		public static void Update()
		{
			// Completion is only noticed here, so Update must be called every frame; the new map
			// is then installed on the main thread rather than the loader thread.
			if (thread != null && !thread.IsAlive)
			{
				OnLoadingThreadCompleted();
			}
		}

		public static void DisplayLog()
		{
			if (thread != null) { loadingLog.Display(); }
		}

		/// <summary>
		/// Resets the requests for the next Start and hands any loaded map to Map.SetMap;
		/// Map.SetupForStart is left to DoPendingMapStart.
		/// </summary>
		private static void OnLoadingThreadCompleted()
		{
			thread = null;
			mapLoadRequest = null;
			loadDelegate = null;
			requestUnload = false;

			if (mapGettingLoaded != null)
			{
				Map.SetMap(mapGettingLoaded);
				mapStartPending = true;
			}
			mapGettingLoaded = null;
			mapGettingUnloaded = null;

			loadingLog.Clear();
		}

		public static void UnloadLoadingScreen()
		{
			// Cleared first, so the next load does not build a widget animation.
			loadWidgetAnimName = null;

			// GC.Collect only runs when a comic panel or a widget animation was actually released.
			if (ComicPlayer.CurrentPanel != null || loadWidgetAnim != null)
			{
				if (ComicPlayer.CurrentPanel != null) { ComicPlayer.Unload(); }
				if (loadWidgetAnim != null) { AnimDepot.ReleaseAnim(ref loadWidgetAnim); }
				GC.Collect();
			}
		}

		static public void DoPendingMapStart()
		{
			if (mapStartPending)
			{
				Map.SetupForStart();
				mapStartPending = false;
			}
		}

		public static bool IsLoading { get { return thread != null; } }

		public static bool IsShuttingDown { get { return isShuttingDown; } }
		public static void Shutdown()
		{
			if(thread != null)
			{
				isShuttingDown = true;
				// Waits at most 30 seconds; ThreadFunc checks the flag only between stages, so a
				// stage already running, such as the map load, finishes first.
				thread.Join(TimeSpan.FromSeconds(30));
			}
		}
		#endregion

		#region private logic
		static void ThreadFunc()
		{
			// Image loads requested while the map loads are queued instead of done at once, then
			// loaded together by ProcessDelayedLoads, which writes each step to the log.
			ImageDepot.theDepot.isDelayingLoad = true;

			if (loadDelegate != null)
			{
				loadingLog.Write("Loading user content");
				loadDelegate();
			}

			Map.PrepareSpawnTemplatesForUnload(mapGettingUnloaded);
			if (mapLoadRequest != null)
			{
				loadingLog.Write("Loading " + mapLoadRequest);

				// A map counts as 3D when the new path or the old one contains "Battle"; the names
				// of the models loaded before the map load are kept so their bounds are recomputed
				// afterwards.
				bool is3DMap = mapLoadRequest.Contains("Battle") ||
					(mapGettingUnloaded != null && mapGettingUnloaded.fileLocation.Contains("Battle"));

				string[] modelsToRecompute = (is3DMap) ? ModelDepot.theDepot.GetLoadedList() : null;

				mapGettingLoaded = MapSaveLoad.Load(mapLoadRequest);

				if (is3DMap)
				{
					foreach (string modelName in modelsToRecompute)
					{
						// Each acquire is paired with a Release, and a name that no longer yields
						// a model is skipped.
						Model model = ModelDepot.AcquireModel(modelName);
						if (model != null)
						{
							model.RecomputeBounds();
							ModelDepot.Release(ref model);
						}
					}
				}
			}
			
			// Checkpoints like this end the thread early once Shutdown has been called; whatever
			// stage ran before a check has already run to its end.
			if (isShuttingDown) { return; }

			if (mapGettingUnloaded != null)
			{
				loadingLog.Write("Unloading " + mapGettingUnloaded.fileLocation);

				Map.FinalizeSpawnTemplatesForUnload(mapGettingUnloaded);
				Map.Unload(mapGettingUnloaded);

				mapGettingUnloaded = null;
			}

			loadingLog.Write("Garbage Collecting...");

			GC.Collect();

			loadingLog.Write("Loading the loading screen...");

			if (ComicPlayer.CurrentPanel != null)
			{
				// Delaying is switched off around the comic load so its images load at once for
				// the loading screen, then switched back on for the map's queued images.
				ImageDepot.theDepot.isDelayingLoad = false;
				ComicPlayer.Load();
				ImageDepot.theDepot.isDelayingLoad = true;
			}
			else if (loadWidgetAnimName != null)
			{
				Animation anim = AnimDepot.AcquireAnim(loadWidgetAnimName);
				if (anim != null && anim.sourceTexture != null)
				{
					// Only the widget's texture is loaded ahead of the queue; loadWidgetAnim is
					// set even when the acquire returned null.
					ImageDepot.theDepot.ProcessDelayedLoad(anim.sourceTexture);
				}
				loadWidgetAnim = anim;
			}

			if (isShuttingDown) { return; }

			ImageDepot.theDepot.ProcessDelayedLoads((string str) => { loadingLog.Write(str); });
			ImageDepot.theDepot.isDelayingLoad = false;

			if (isShuttingDown) { return; }

			loadingLog.Write("Loading ambient audio");

			// mapLoadRequest is still null here on an unload-only run and is passed on as is.
			AmbientPlayer.LoadSoundsForMap(mapLoadRequest);

			if (isShuttingDown) { return; }

			if (loadMusicDelegate != null)
			{
				loadingLog.Write("Loading music");
				loadMusicDelegate();
			}

			loadingLog.Write("Load complete: " + mapLoadRequest);
		}
		#endregion // private logic
	}
}
