using System;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;
using System.IO;

namespace Clunky
{
    /// <summary>
    /// Library for playing sound and music.
    /// </summary>
    public static class Sound
    {
        /// <summary>
        /// Internal function to init sound system.
        /// </summary>
        public static void Init()
        {
            instancesPendingRelease = new List<SoundEffectInstance>();
            activeSequences = new List<SoundEffectSequence>();

            InitSynthesizer();
        }

        /// <summary>
        /// Internal function to shutdown sound system.
        /// </summary>
        public static void Shutdown()
        {
            ShutdownSynthesizer();
        }

        /// <summary>
        /// Internal function to update the library.
        /// </summary>
        public static void Update()
        {
            UpdateMusic();
            UpdateActiveSequences();

            // A released instance loses 1/0.5 of full volume per second, so it goes from full
            // volume to silent in half a second.
            float releaseStep = Game.FrameDeltaTime / 0.5f;
            List<SoundEffectInstance> keepInstancesPendingRelease = new List<SoundEffectInstance>();
            foreach (var instance in instancesPendingRelease)
            {
                // Instances that have stopped are disposed and their content reference is
                // released. Others stay in the list until their volume reaches zero.
                if (instance.State != SoundState.Stopped)
                {
                    instance.Volume = System.Math.Max(0, instance.Volume - releaseStep);
                    
                    if (instance.Volume <= float.Epsilon)
                    {
                        instance.Stop();
                    }
                    else
                    {
                        instance.StopWithOutro();
                    }
                    keepInstancesPendingRelease.Add(instance);
                }
                else
                {
                    instance.Dispose();
                    if (instance.contentRef != null)
                    {
                        SoundEffectDepot.ReleaseSound(ref instance.contentRef);
                    }
                }
            }
            instancesPendingRelease.Clear();
            instancesPendingRelease.AddRange(keepInstancesPendingRelease);
            keepInstancesPendingRelease = null;

            UpdateSynthesizer();
        }

        /// <summary>
        /// Plays the specified sound immediately.
        /// The sound instance plays and then terminates and becomes invalid.
        /// Optionally pass in a volume, pitch, and pan setting.
        /// </summary>
        public static void Play(SoundEffectContent sound, float volume = 1, float pitch = 0, float pan = 0)
        {
            // Sounds are dropped while a script is skipping. Volume is clamped to [0, 1], and
            // pitch and pan to [-1, 1].
            if (sound != null && sound.soundEffect != null && sound.soundEffect.XnaSoundEffect != null
                && !Script.isSkipping)
            {
                sound.soundEffect.XnaSoundEffect.Play(
                    TheMath.Limit(volume, 0, 1),
                    TheMath.Limit(pitch, -1, 1),
                    TheMath.Limit(pan, -1, 1));
            }
        }

        /// <summary>
        /// Creates an instance of a specified sound.
        /// Returns a persistent instance that can be played at a later point.
        /// Optionally pass in a volume, pitch, and pan setting.
        /// </summary>
        public static SoundEffectInstance CreateInstance(SoundEffectContent sound, float volume = 1, float pitch = 0, 
            float pan = 0, bool loop = false)
        {
            // Unlike Play, this does not clamp its values and ignores script skipping.
            if (sound != null && sound.soundEffect != null && sound.soundEffect.XnaSoundEffect != null)
            {
                var inst = SoundEffectInstance.FromXnaInstance(sound.soundEffect.XnaSoundEffect.CreateInstance());
                // The instance holds a depot reference to the sound content. The reference is
                // released when the instance is disposed through StopAndRelease or Update.
                SoundEffectDepot.theDepot.SetRef(ref inst.contentRef, sound);
                inst.Volume = volume;
                inst.Pitch = pitch;
                inst.Pan = pan;
                inst.IsLooped = loop;
                return inst;
            }
            return null;
        }

        /// <summary>
        /// Creates an instance of a specified sound and plays it.
        /// Returns a persistent instance that can be played at a later point.
        /// Optionally pass in a volume, pitch, and pan setting.
        /// </summary>
        public static SoundEffectInstance PlayAndKeepInstance(SoundEffectContent sound, float volume = 1,
            float pitch = 0, float pan = 0, bool loop = false)
        {
            SoundEffectInstance inst = CreateInstance(sound, volume, pitch, pan, loop);
            if (inst != null)
            {
                inst.Play();
                return inst;
            }
            return null;
        }

        /// <summary>
        /// Stops and releases a sound instance.
        /// Sets the instance to null after queuing the fade-out of the sound.
        /// </summary>
        public static void StopAndRelease(ref SoundEffectInstance inst)
        {
            if (inst != null)
            {
                // A stopped instance is freed at once; a playing one fades out through Update. The
                // caller's reference is cleared either way.
                if (inst.State == SoundState.Stopped)
                {
                    inst.Dispose();
                    if (inst.contentRef != null)
                    {
                        SoundEffectDepot.ReleaseSound(ref inst.contentRef);
                    }
                }
                else
                {
                    inst.StopWithOutro();
                    instancesPendingRelease.Add(inst);
                }
                inst = null;
            }
        }

        /// <summary>
        /// Play a sound effect sequence.
        /// </summary>
        public static void PlaySequence(SoundEffectSequence seq)
        {
            // A sequence already in the active list is not started again.
            if (seq != null && !activeSequences.Contains(seq)) // don't start re-start an active seq
            {
                seq.Start();
                activeSequences.Add(seq);
            }
        }

        /// <summary>
        /// Sequences that are no longer playing after their update are dropped from the active
        /// list.
        /// </summary>
        private static void UpdateActiveSequences()
        {
            List<SoundEffectSequence> stillActive = new List<SoundEffectSequence>();
            foreach (var seq in activeSequences)
            {
                seq.Update();
                if (seq.IsPlaying)
                {
                    stillActive.Add(seq);
                }
            }

            activeSequences.Clear();
            activeSequences.AddRange(stillActive);
        }


        /// <summary>
        /// Sets a song in path content that can then be played.
        /// The songName should be a path string relative to the content manager's root
        /// ex. "MusicMy/Song01" (without a ".mp3" or ".wav" extension on the end).
        /// </summary>
        public static void LoadNextMusic(string songName)
        {
            // Asking again for the same pending song does nothing, so the loaded content is kept.
            if (songName == nextSongLocation)
            {
                // A change isn't being made here.
                return;
            }

            // Unload any previously loaded still-pending song (this will not unload currentSong if it were currently
            // the previously next song as well.
            if (nextSong != null)
            {
                UnloadNextMusic();
                
                // Collect memory
                System.GC.Collect();
            }

            // It's possible that the current song is the next song; if so, use the current song rather than unloading
            // it
            if (songName == currentSongLocation)
            {
                nextSong = currentSong;
            }
            else
            {
                // Load the next song, which is different from the current song.
                nextSong = AssetStorage.LoadSong(Path.Combine("Music", songName));
            }

            // Cache path for next song
            nextSongLocation = songName;

            // Ensure we are starting fresh to play the next song on next PlayMusic
            readyToPlayNextSong = false;
            // Loading only queues the song; PlayNextMusic has to be called again before it plays.
            wantsToRepeatNextSong = false;
        }

        /// <summary>
        /// Unloads the currently queued-up song from LoadNextMusic().
        /// </summary>
        public static void UnloadNextMusic()
        {
            if (nextSong != null)
            {
                // Never unload the song directly if it is playing music right now
                if (nextSong != currentSong)
                {
                    // This will clean up the XNA Song
                    // It will also clean up the custom content manager for Song
                    AssetStorage.UnloadSong(nextSong);
                }

                nextSong = null;
                nextSongLocation = null;
            }

            // Ensure we are starting fresh
            readyToPlayNextSong = false;
            wantsToRepeatNextSong = false;
        }

        /// <summary>
        /// Play music that was queued to be fetched by LoadNextMusic().
        /// The current song fades out first; once it has stopped, UpdateMusic() starts the next song,
        /// optionally fading it in.
        /// </summary>
        public static void PlayNextMusic(bool repeat = true, float fadeIn = 0f)
        {
            // Nothing happens if no song was loaded first.
            if (nextSong != null)
            {
                readyToPlayNextSong = true;
                wantsToRepeatNextSong = repeat;
                // Consumed by UpdateMusic() when the next song starts.
                nextSongFadeInDuration = fadeIn;

                // Fade out whatever music is playing now; the next song starts once it has stopped.
                FadeOutAndStopMusic(2f);
            }
        }

        /// <summary>
        /// Pauses music. Use ResumeMusic() to resume.
        /// Set "isByPauseState" to true if the engine's pausing mechanism is requesting the
        /// pausing to take place. By default it is false when called by scripts and such.
        /// </summary>
        public static void PauseMusic(bool isByPauseState = false)
        {
            // Pause has two separate sources, the engine pause state and scripts. MediaPlayer is
            // paused only on the first of them, and resumes only when both are cleared.
            bool wasPaused = isMusicPausedByPauseState || isMusicPausedByScript;

            if (isByPauseState)
            {
                isMusicPausedByPauseState = true;
            }
            else
            {
                isMusicPausedByScript = true;
            }

            if (!wasPaused)
            {
                Microsoft.Xna.Framework.Media.MediaPlayer.Pause();
            }
        }

        /// <summary>
        /// Resumes music.
        /// Set "isByPauseState" to true if the engine's pausing mechanism is requesting the
        /// resuming to take place. By default it is false when called by scripts and such.
        /// </summary>
        public static void ResumeMusic(bool isByPauseState = false)
        {
            bool wasPaused = isMusicPausedByPauseState || isMusicPausedByScript;
            if (isByPauseState)
            {
                isMusicPausedByPauseState = false;
            }
            else
            {
                isMusicPausedByScript = false;
            }
            bool isPaused = isMusicPausedByPauseState || isMusicPausedByScript;

            if (!isPaused)
            {
                // Music is not resumed if it was never paused or if there is no current song.
                if (wasPaused && !IsMusicStopped)
                {
                    Microsoft.Xna.Framework.Media.MediaPlayer.Resume();
                }
            }
        }

        /// <summary>
        /// Stops currently playing music with a fade-out effect.
        /// By default, will fade out music over 2 seconds.
        /// </summary>
        public static void FadeOutAndStopMusic(float duration = 2f)
        {
            if (!readyToStopCurrentSong)
            {
                // A second request while already fading keeps the current progress and can only
                // shorten the duration.
                readyToStopCurrentSong  = true;
                musicFadeOutProgress = 0f;
                musicFadeOutDuration = duration;
            }
            else
            {
                musicFadeOutDuration = System.Math.Min(duration, musicFadeOutDuration);
            }
            // Repeat is turned off so the song cannot restart partway through its fade.
            IsMusicRepeating = false;
        }

        /// <summary>
        /// Internal method that updates the library with respect to ongoing music transitions.
        /// </summary>
        public static void UpdateMusic()
        {
            // If MediaPlayer has stopped playing our song (e.g. it stops when the song is over), call StopMusicImmediately to reflect that.
            bool mediaPlayerIsActuallyStopped = Microsoft.Xna.Framework.Media.MediaPlayer.State == Microsoft.Xna.Framework.Media.MediaState.Stopped;
            // Without this, a song that ended on its own would still count as current, and the
            // next song would never start.
            if (mediaPlayerIsActuallyStopped && currentSongLocation != null)
            {
                StopMusicImmediately();
            }


            // Reduce current song's volume to zero while fading away
            if (readyToStopCurrentSong)
            {
                // The fade progress does not advance while the music is paused, so paused music
                // never fades out.
                if (mediaPlayerIsActuallyStopped || musicFadeOutDuration <= float.Epsilon)
                {
                    // If song stopped on its own, there is no fade-out progress
                    // If duration is too small to matter, there is no fade-out progress.
                    musicFadeOutProgress = 1;
                }
                else if (!IsMusicPaused)
                {
                    // Fade out only happen while not paused and only when song is still playing.
                    musicFadeOutProgress = TheMath.Limit(
                        musicFadeOutProgress + Game.FrameDeltaTime / musicFadeOutDuration, 0, 1);
                }

                // If we hit volume zero, the song has faded out, and thus we should stop it.
                if (musicFadeOutProgress >= 1)
                {
                    StopMusicImmediately();
                }
            }

            // Pause the music while the game is paused during a comic scene
            if (ComicGameState.Instance != null && ComicGameState.Instance.IsOnStack && PauseGameState.IsEnabled)
            {
                PauseMusic(true);
            }
            else
            {
                ResumeMusic(true);
            }

            // If ready to play the next song and the player is ready to stop the current song, play the next song
            if (readyToPlayNextSong && nextSong != null && currentSong == null)
            {
                currentSong = nextSong;
                currentSongLocation = nextSongLocation;
                readyToPlayNextSong = false;
                readyToStopCurrentSong = false;

                // Fade it in so it doesn't sound as awful
                musicFadeInDuration = nextSongFadeInDuration;
                // A fade-in of zero starts at full volume, so the step below never divides by a
                // zero duration in a way that matters.
                musicFadeInProgress = musicFadeInDuration > float.Epsilon ? 0 : 1;
                Microsoft.Xna.Framework.Media.MediaPlayer.Volume = GetCurrentMusicVolume();

                Microsoft.Xna.Framework.Media.MediaPlayer.Play(currentSong.XnaSong);
                Microsoft.Xna.Framework.Media.MediaPlayer.IsRepeating = wantsToRepeatNextSong;

                nextSong = null;
                nextSongLocation = null;
                wantsToRepeatNextSong = false;
            }

            // Fade in if playing - that is, component scales up to 1
            if (!IsMusicStopped)
            {
                if (!IsMusicPaused)
                {
                    musicFadeInProgress = TheMath.Limit(
                        musicFadeInProgress + Game.FrameDeltaTime / musicFadeInDuration, 0f, 1f);
                }
                Microsoft.Xna.Framework.Media.MediaPlayer.Volume = GetCurrentMusicVolume();
            }
        }

        /// <summary>
        /// Get whether music is stopped.
        /// </summary>
        public static bool IsMusicStopped
        {
            get
            {
                return currentSong == null;
            }
        }

        /// <summary>
        /// Get whether music is paused.
        /// </summary>
        public static bool IsMusicPaused
        {
            get
            {
                return Microsoft.Xna.Framework.Media.MediaPlayer.State == Microsoft.Xna.Framework.Media.MediaState.Paused;
            }
        }

        /// <summary>
        /// Gets or sets whether the media player repeats the current song.
        /// </summary>
        public static bool IsMusicRepeating
        {
            get
            {
                return Microsoft.Xna.Framework.Media.MediaPlayer.IsRepeating;
            }
            set
            {
                Microsoft.Xna.Framework.Media.MediaPlayer.IsRepeating = value;
            }
        }

        /// <summary>
        /// Stops any music playing, immediately.
        /// </summary>
        public static void StopMusicImmediately()
        {
            // Repeat is cleared before Stop so the player cannot restart the song.
            IsMusicRepeating = false; // May have previously switched from true before reaching here

            Microsoft.Xna.Framework.Media.MediaPlayer.Stop();

            if (currentSong != null)
            {
                // Avoid unloading song if it is also the next song (mostly a base case impl detail)
                if (currentSong != nextSong)
                {
                    AssetStorage.UnloadSong(currentSong);
                }
            }
            currentSong = null;
            currentSongLocation = null;
            
            readyToStopCurrentSong = false;
        }

        static Song currentSong = null;
        static Song nextSong = null;

        // Remembers these external client-given paths:
        static string nextSongLocation = null;
        static string currentSongLocation = null;

        /// <summary>
        /// Music volume is always scaled down by this factor, so a MusicVolume of 1 plays at 0.3 in
        /// MediaPlayer.
        /// </summary>
        static readonly float musicVolumeScale = 0.3f;

        // Current music/sound volume of the game (range: [0, 1])
        static float musicVolume = 0.5f;

        // Internal state
        static bool readyToPlayNextSong = false;
        static bool wantsToRepeatNextSong = false;
        static float nextSongFadeInDuration = 0f;
        static bool readyToStopCurrentSong = false;
        
        // Goes from 0 to 1 while the current song fades out
        static float musicFadeOutProgress = 0f;
        // Duration of the fade-out in seconds
        static float musicFadeOutDuration = 4f;
        
        // Goes from 0 to 1 while the current song fades in
        static float musicFadeInProgress = 0f;
        // Duration of the fade-in in seconds
        static float musicFadeInDuration = 0f;
  
        /// <summary>
        /// Gets the volume of the music that should be playing based on current internal state.
        /// </summary>
        /// <returns>The current music volume.</returns>
        public static float GetCurrentMusicVolume()
        {
            float fadeOutVolume = 1.0f;
            if (readyToStopCurrentSong)
            {
                // The fade-out is squared. At half progress the volume is 0.25, not 0.5.
                fadeOutVolume = 1 - musicFadeOutProgress;
                // Improve perceived quality of drop-off
                fadeOutVolume *= fadeOutVolume;
            }
            float fadeInVolume = musicFadeInDuration > float.Epsilon ? musicFadeInProgress : 1;
            // At 0.5 fade-in, no fade-out and the default volume: 1 * 0.5 * 0.5 * 0.3 = 0.075.
            return fadeOutVolume * fadeInVolume * musicVolume * musicVolumeScale;
        }

        /// <summary>
        /// Gets or sets the music volume. Range of [0, 1].
        /// </summary>
        public static float MusicVolume
        {
            get
            {
                return musicVolume;
            }
            set
            {
                // The new volume is applied at once, not left until the next UpdateMusic.
                musicVolume = TheMath.Limit(value, 0f, 1f);
                Microsoft.Xna.Framework.Media.MediaPlayer.Volume = GetCurrentMusicVolume();
            }
        }

        /// <summary>
        /// Gets or sets the sound effects volume. Range of [0, 1].
        /// </summary>
        public static float SoundEffectsVolume
        {
            get
            {
                return SoundEffect.MasterVolume;
            }
            set
            {
                SoundEffect.MasterVolume = value;
            }
        }

        /// <summary>
        /// These lists are null until Init runs, so Update, StopAndRelease and PlaySequence must
        /// not be called before it.
        /// </summary>
        public static List<SoundEffectInstance> instancesPendingRelease = null;
        public static List<SoundEffectSequence> activeSequences = null;

        static bool isMusicPausedByScript = false;
        static bool isMusicPausedByPauseState = false;

        public static void InitSynthesizer() { }
        public static void ShutdownSynthesizer() { }
        public static void UpdateSynthesizer() { }
    }
}
