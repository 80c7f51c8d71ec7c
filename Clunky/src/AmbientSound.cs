/*
 * Plays one ambient sound for a map, either as a continuous loop or as one-shots spaced by random
 * delays, and recomputes its volume every frame. Load and Unload acquire and release the shared
 * sound data through SoundEffectDepot, while Start and Stop only flip isStarted. Update does the
 * actual work: it blends a random volume variance, applies master volume, a start/stop fade,
 * dialog ducking and distance to matching map reference points, then creates the instance when
 * first needed and triggers playback. ComputeNextPitch walks the pitches array with state the
 * caller keeps, so one-shots vary in pitch without repeating the previous choice.
 */
using Microsoft.Xna.Framework.Audio;
using System;
using System.Linq;

namespace Clunky
{
    public class AmbientSound
    {
        public string mapName;
        public string soundEffectLocation;
        /// <summary>
        /// Set by Load; Update passes it to Sound.CreateInstance the first time the sound is
        /// started.
        /// </summary>
        public SoundEffectContent soundEffect;
        public SoundEffectInstance instance;
        public bool loop;
        public float volume = 1.0f;
        public float fadeInTime = 0.5f;
        public float fadeOutTime = 0.5f;
        public float[] pitches;
        public float minTimeBetween = 1.0f;
        public float maxTimeBetween = 10.0f;
        public float maxVolumeVariance = 0.66f;
        /// <summary>
        /// Random volume offsets as fractions of volume, picked by TheMath.Lerp between
        /// -maxVolumeVariance and maxVolumeVariance. Loops blend from last to next using
        /// volumeVarianceBlendT, while one-shots use lastVolumeVariance for each play.
        /// </summary>
        public float lastVolumeVariance;
        public float nextVolumeVariance;
        public float volumeVarianceBlendT;
        /// <summary>
        /// Fade factor between 0 and 1 that Update raises while started and lowers while stopped;
        /// it multiplies the final volume.
        /// </summary>
        public float startStopFade;
        public bool isStarted;
        public float timeUntilNextPlay;
        /// <summary>
        /// Pitch walk state passed by ref to ComputeNextPitch and kept per sound, so successive
        /// one-shots continue the same walk.
        /// </summary>
        public int nextPitchIndex;
        public int pitchDirection = 1;
        public int pitchOffset;
        public string pointSourcePrefix;
        public bool duckDuringDialog;
        /// <summary>
        /// Full volume within the near radius of a matching reference point, silence at or beyond
        /// the far radius.
        /// </summary>
        public float pointSourceNearRadius = 5.0f;
        public float pointSourceFarRadius = 10.0f;
        public ShouldLoadDelegate shouldLoadDelegate;
        public delegate bool ShouldLoadDelegate(string map);

        public AmbientSound(string map, string loc, float vol = 1.0f, bool shouldLoop = false, float[] pitchArray = null, ShouldLoadDelegate shouldLoad = null)
        {
            mapName = map;
            soundEffectLocation = loc;
            volume = vol;
            loop = shouldLoop;
            pitches = pitchArray;
            shouldLoadDelegate = shouldLoad;
        }
        /// <summary>
        /// Acquires only once: a second Load while soundEffect is set does nothing, so each Load
        /// pairs with at most one ReleaseSound in Unload.
        /// </summary>
        public void Load()
        {
            if (soundEffectLocation != null && soundEffect == null)
            {
                soundEffect = SoundEffectDepot.AcquireSound(soundEffectLocation);
            }
        }
        public void Unload()
        {
            if (instance != null)
            {
                Sound.StopAndRelease(ref instance);
            }
            if (soundEffect != null)
            {
                SoundEffectDepot.ReleaseSound(ref soundEffect);
            }
            // Resetting the fade makes the next Start fade in from silence instead of resuming at
            // the old level.
            startStopFade = 0;
        }
        /// <summary>
        /// Only the first Start after a Stop has any effect. A one-shot waits a random delay,
        /// chosen between minTimeBetween and maxTimeBetween, before its first play; loops get no
        /// delay.
        /// </summary>
        public void Start()
        {
            if (!isStarted)
            {
                isStarted = true;
                if (!loop)
                {
                    timeUntilNextPlay = TheMath.Lerp(minTimeBetween, maxTimeBetween, (float)AmbientPlayer.rand.NextDouble());
                }
            }
        }
        /// <summary>
        /// Calls StopWithOutro on a playing or paused instance; the volume fade-out itself
        /// continues in Update, which lowers startStopFade while isStarted is false.
        /// </summary>
        public void Stop()
        {
            if (isStarted)
            {
                isStarted = false;
                if (instance != null && instance.State != SoundState.Stopped)
                {
                    instance.StopWithOutro();
                }
            }
        }
        public void Update(float masterAmbientVolume, float duckDialogVolumeScale)
        {
            float volumeVariance = 0;
            if (maxVolumeVariance > float.Epsilon)
            {
                // For loops, blend T advances by FrameDeltaTime/Duration, so one full blend spans
                // one playthrough of the sound. On the frame it reaches 1, the exact target is
                // used before a new target is rolled.
                if (loop && isStarted)
                {
                    float duration = soundEffect != null ? soundEffect.Duration : 0;
                    if (duration > float.Epsilon)
                    {
                        volumeVarianceBlendT = Math.Min(volumeVarianceBlendT + Game.FrameDeltaTime / duration, 1.0f);
                        volumeVariance = TheMath.Lerp(lastVolumeVariance, nextVolumeVariance, volumeVarianceBlendT);
                        if (volumeVarianceBlendT >= 1.0f)
                        {
                            volumeVarianceBlendT = 0;
                            lastVolumeVariance = nextVolumeVariance;
                            nextVolumeVariance = TheMath.Lerp(-maxVolumeVariance, maxVolumeVariance, (float)AmbientPlayer.rand.NextDouble());
                        }
                    }
                }
                else
                {
                    // Stopped loops and one-shots hold lastVolumeVariance, which the one-shot
                    // branch below shifts on each play.
                    volumeVariance = lastVolumeVariance;
                }
            }

            // Variance scales the base volume and the result is clamped before master volume is
            // applied; for example, volume 0.8 with variance 0.5 gives 1.2, which is clamped to
            // 1.0.
            float newVolume = TheMath.Limit(volume * (1 + volumeVariance), 0.0f, 1.0f) * masterAmbientVolume;
            if (isStarted)
            {
                // With fadeInTime 0.5 at 60 frames per second, each frame adds 1/30, so full
                // volume takes 30 frames. A zero time snaps the fade instead of dividing by it.
                if (fadeInTime > float.Epsilon)
                {
                    startStopFade = Math.Min(startStopFade + Game.FrameDeltaTime / fadeInTime, 1.0f);
                }
                else
                {
                    startStopFade = 1;
                }
            }
            else
            {
                if (fadeOutTime > float.Epsilon)
                {
                    startStopFade = Math.Max(0, startStopFade - Game.FrameDeltaTime / fadeOutTime);
                }
                else
                {
                    startStopFade = 0;
                }
            }
            newVolume *= startStopFade;

            if (duckDuringDialog)
            {
                newVolume *= duckDialogVolumeScale;
            }

            // The reference-point scan is skipped once the volume is already zero.
            if (newVolume > float.Epsilon)
            {
                float pointSourceMulitpler = 1;
                if (pointSourcePrefix != null && pointSourcePrefix != "")
                {
                    if (Map.theMap == null)
                    {
                        pointSourceMulitpler = 0;
                    }
                    else
                    {
                        // Attenuation is linear in squared distance. With radii 5 and 10 the range
                        // is 100-25=75, and a point 7 units from the camera gives (49-25)/75=0.32,
                        // so the multiplier is 0.68. A far radius not above the near one silences
                        // the sound.
                        float nearRadiusSq = pointSourceNearRadius * pointSourceNearRadius;
                        float farRadiusSq = pointSourceFarRadius * pointSourceFarRadius;
                        float interpRange = farRadiusSq - nearRadiusSq;
                        if (interpRange > float.Epsilon)
                        {
                            Vector2 cameraPos = Camera.WorldPosition.GetXy();
                            // Starting at the far radius squared means that, with no matching
                            // point on a visible layer, the multiplier comes out 0.
                            float distSq = farRadiusSq;
                            foreach (var layer in Map.theMap.layers)
                            {
                                if (!layer.IsHidden)
                                {
									foreach (RefPoint refpoint in layer.refPoints)
									{
										if (refpoint.id.StartsWith(pointSourcePrefix))
										{
											distSq = Math.Min(distSq, Vector2.DistanceSquared(refpoint.position, cameraPos));
										}
									}
                                }
                            }
                            pointSourceMulitpler = 1 - TheMath.Limit((distSq - nearRadiusSq) / interpRange, 0, 1);
                        }
                        else
                        {
                            pointSourceMulitpler = 0;
                        }
                    }
                }
                newVolume *= pointSourceMulitpler;
            }

            // The instance is created on the first Update after Start, not in Load.
            if (instance == null && isStarted)
            {
                instance = Sound.CreateInstance(soundEffect, newVolume, 0, 0, loop);
            }
            if (instance == null)
            {
                return;
            }
            // Volume is set every frame, even while stopped, so the fade-out reaches the instance.
            instance.Volume = newVolume;
            // A stopped looping instance restarts at once. A one-shot counts its delay down only
            // while stopped, so the gap runs from the end of the previous play.
            if (isStarted && instance.State == SoundState.Stopped)
            {
                if (loop)
                {
                    instance.Play();
                }
                else
                {
                    timeUntilNextPlay = Math.Max(0, timeUntilNextPlay - Game.FrameDeltaTime);
                    if (timeUntilNextPlay <= 0)
                    {
                        float randomPitch = 0;
                        if (pitches != null && pitches.Length > 0)
                        {
                            randomPitch = ComputeNextPitch(pitches, ref nextPitchIndex, ref pitchDirection, ref pitchOffset);
                            // Clamped to -1..1, the range SoundEffectInstance.Pitch accepts.
                            randomPitch = TheMath.Limit(randomPitch, -1.0f, +1.0f);
                        }
                        instance.Pitch = randomPitch;
                        instance.Play();
                        // Each play rolls the next delay and shifts the volume variance, so the
                        // next one-shot plays at a new level.
                        timeUntilNextPlay = TheMath.Lerp(minTimeBetween, maxTimeBetween, (float)AmbientPlayer.rand.NextDouble());
                        lastVolumeVariance = nextVolumeVariance;
                        nextVolumeVariance = TheMath.Lerp(-maxVolumeVariance, maxVolumeVariance, (float)AmbientPlayer.rand.NextDouble());
                    }
                }
            }
        }
        /// <summary>
        /// pitchIndex walks one step per call in pitchDirection, clamped to the array. The returned
        /// index is pitchIndex+pitchOffset, where the offset is chosen at random: to any index (1
        /// in 3), to one within two below to one above (1 in 3), or none. Direction reverses at
        /// either end, or at random 1 time in 4. If the result equals the last returned index, it
        /// moves one step (up from 0, otherwise down) and pitchOffset is rewritten to match.
        /// </summary>
        public static float ComputeNextPitch(float[] pitches, ref int pitchIndex, ref int pitchDirection, ref int pitchOffset)
        {
            int len = pitches.Length;
            if (len == 1)
            {
                return pitches[0];
            }

            // The index returned by the previous call, recovered from the stored offset.
            int oldi = TheMath.Limit(pitchIndex + pitchOffset, 0, len - 1);
            pitchIndex = TheMath.Limit(pitchIndex + pitchDirection, 0, len - 1);

            int roll = AmbientPlayer.rand.Next(3);
            switch (roll)
            {
                case 0:
                    pitchOffset = AmbientPlayer.rand.Next(0, len) - pitchIndex;
                    break;
                case 1:
                    // The upper bound is exclusive: for pitchIndex 2 with four pitches, indices
                    // 0..3 are drawn, giving offsets -2..1.
                    pitchOffset = AmbientPlayer.rand.Next(Math.Max(pitchIndex - 2, 0), Math.Min(pitchIndex + 2, len)) - pitchIndex;
                    break;
                default:
                    pitchOffset = 0;
                    break;
            }
            if ((pitchDirection > 0 && pitchIndex == len - 1)
                || (pitchDirection < 0 && pitchIndex == 0)
                || (AmbientPlayer.rand.Next(4) == 0))
            {
                pitchDirection = -pitchDirection;
            }
            int newi = TheMath.Limit(pitchIndex + pitchOffset, 0, len - 1);
            // Example: with four pitches, last index 1, new pitchIndex 2 and offset -1, newi is 1
            // = oldi, so newi becomes 0 and pitchOffset becomes -2.
            if (newi == oldi)
            {
                newi += (newi == 0) ? 1 : -1;
                pitchOffset = newi - pitchIndex;
            }
            return pitches[newi];
        }
    }
}
