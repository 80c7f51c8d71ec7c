/*
 * Keeps a registry of ambient sounds, loads the ones tied to a map into an active list, and each
 * frame fades a master volume toward a scripted target before passing it to every active sound.
 * Init must run first, because it creates both lists and the lock that later calls use. The script
 * commands only set desiredVolume; CutTo also snaps the current volume. Loading and the
 * loading-time update share one lock, so that update skips a frame rather than touch the active
 * list while a load is running.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

namespace Clunky {
	public static class AmbientPlayer {
		public static Random rand = new Random();

		public static List<AmbientSound> allSounds = null;
		public static List<AmbientSound> activeSounds = null;
		public static void Init() {
			loadLock = new Object();
			allSounds = new List<AmbientSound>();
			activeSounds = new List<AmbientSound>();
		}
		/// <summary>
		/// Sounds stay registered in allSounds, so a later LoadSoundsForMap can load them again.
		/// </summary>
		public static void UnloadAll() {
			foreach (AmbientSound s in activeSounds) {
				s.Unload();
			}
			activeSounds.Clear();
		}
		
		public static void StopAll() {
			FadeDown();
			if (activeSounds != null) {
				foreach (AmbientSound s in activeSounds) {
					s.Stop();
				}
			}
		}
		public static void StartAll() {
			FadeUp();
			if (activeSounds != null) {
				foreach (AmbientSound s in activeSounds) {
					s.Start();
				}
			}
		}
		
		public static readonly float[] majorNotes = new float[] { 0, 2.0f / 12, 4.0f / 12, 5.0f / 12, 7.0f / 12, 9.0f / 12 };
		
		public static float volume = 0;//The current master volume.
		public static float desiredVolume = 1;//The volume that has been scripted.
		
		/// <summary>
		/// This is the number of seconds for a full 0-to-1 fade. Update steps by FrameDeltaTime /
		/// fadeDuration, so at 0.5 one frame at 60 fps moves about 0.033.
		/// </summary>
		public static float fadeDuration = 0.5f;
		
		public static float duckDialogVolumeScale = 1;

		public static void FadeTo(float target) {//scriptcommand
			desiredVolume = target;
		}
		public static void CutTo(float target) {//scriptcommand
			desiredVolume = target;
			volume = target;
		}
		public static void FadeDown() {//scriptcommand
			desiredVolume = 0;
		}
		public static void FadeUp() {//scriptcommand
			desiredVolume = 1;
		}

		static private Object loadLock = null;
		/// <summary>
		/// Activates only sounds whose mapName equals mapLocation, that are not already active, and
		/// whose optional delegate approves. A null mapLocation loads nothing, and sounds from
		/// other maps stay active until UnloadAll.
		/// </summary>
		public static void LoadSoundsForMap(string mapLocation) {
			if (allSounds == null) {
				return;
			}
			Monitor.Enter(loadLock);
			try {
				if (mapLocation != null) {
					foreach (AmbientSound sound in allSounds) {
						if (sound.mapName == mapLocation && !activeSounds.Contains(sound)) {
							if (sound.shouldLoadDelegate == null || sound.shouldLoadDelegate(mapLocation)) {
								sound.Load();
								activeSounds.Add(sound);
							}
						}
					}
				}
			}
			finally {
				Monitor.Exit(loadLock);
			}
		}

		public static void UpdateSafelyWhileLoading() {
			if (allSounds == null) {
				return;
			}
			// TryEnter returns at once when a load holds the lock, so this frame's update is
			// skipped instead of waiting.
			bool gotLock = Monitor.TryEnter(loadLock);
			try {
				if (gotLock && ScreenTransition.IsNotFullyObscured) {
					Update();
				}
			}
			finally {
				if (gotLock) {
					Monitor.Exit(loadLock);
				}
			}
		}
		
		public static void Update() {
			if (allSounds == null) {
				return;
			}
			float volumeTarget;
			if (Sound.IsMusicStopped || Map.IsLoaded("jumbomart")) {
				volumeTarget = desiredVolume;
			}
			else {			
				volumeTarget = 0;//Mute in main menu.
			}
			volumeTarget = TheMath.Limit(volumeTarget, 0, 1);
			// Within epsilon the value snaps to the target; otherwise it steps toward it, and the
			// Limit bounds keep it from overshooting.
			if (Math.Abs(volume - volumeTarget) < float.Epsilon) {
				volume = volumeTarget;
			}
			else if (volume > volumeTarget) {
				volume = TheMath.Limit(volume - Game.FrameDeltaTime / fadeDuration, volumeTarget, 1);
			}
			else {
				volume = TheMath.Limit(volume + Game.FrameDeltaTime / fadeDuration, 0, volumeTarget);
			}
			// Ambience is ducked to half while cinematic bars show, but not while paused, and the
			// duck fades at the same rate as the volume.
			float duckDialogTarget = Dialog.showCinematicBars && !PauseGameState.IsEnabled ? 0.5f : 1;
			if (Math.Abs(duckDialogVolumeScale - duckDialogTarget) < float.Epsilon) {
				duckDialogVolumeScale = duckDialogTarget;
			}
			else if (duckDialogVolumeScale > duckDialogTarget) {
				duckDialogVolumeScale = TheMath.Limit(duckDialogVolumeScale - Game.FrameDeltaTime / fadeDuration, duckDialogTarget, 1);
			}
			else {
				duckDialogVolumeScale = TheMath.Limit(duckDialogVolumeScale + Game.FrameDeltaTime / fadeDuration, 0, duckDialogTarget);
			}
			// Pausing silences the output without resetting volume, so the fade resumes where it
			// left off.
			float fullVolume = PauseGameState.IsEnabled ? 0 : volume;
			foreach (AmbientSound s in activeSounds) {
				s.Update(fullVolume, duckDialogVolumeScale);
			}
		}
	}
}
