/*
 * Plays back one comic panel at a time from static state. Set picks the panel, unloads the
 * previous one and resets play state; Load must then load it, and Play starts the clock. Update
 * advances a playhead by playRate times the frame time, honours an optional gate that stops or
 * loops playback, and drives the audio tracks. Each clip and audio track has a ClipPlayState, held
 * in arrays parallel to the panel's lists, with a keyframe index and a time offset built up from
 * jump keyframes. Seek rebuilds those states for any time, while Draw advances them frame by frame
 * as it picks and blends keyframes.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
  public static class ComicPlayer
  {
    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Properties

    public static bool IsPlaying
    {
      get { return isPlaying; }
    }

    public static ComicPanel CurrentPanel
    {
      get { return currentPanel; }
    }

    public static float CurrentTime
    {
      get { return playheadTimeSeconds; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // State members

    private static ComicPanel currentPanel = null;
    private static float playheadTimeSeconds = 0;
    private static float playRate = 1f;
    private static bool isPlaying = false;

    private static float gateTime = -1; // if >= 0, never plays past this time
    private static float gateLoopTime = -1; // if gateTime >= 0, when reaching the gateTime, jump to this time

    /// <summary>
    /// keyframeIndex is where the keyframe search resumes; timeOffset is added to the playhead to
    /// get the clip's own time, and becomes negative as backward jumps are taken.
    /// </summary>
    public struct ClipPlayState
    {
      public int keyframeIndex;
      public float timeOffset;
    }

    public class PanelPlayState
    {
      /// <summary>
      /// Indexed like panel.clips and panel.audioTracks respectively; both stay null until a
      /// non-null panel is given.
      /// </summary>
      public ClipPlayState[]
        clipPlayStates,
        audioTrackPlayStates;

      public PanelPlayState()
      {
      }

      public PanelPlayState(ComicPanel panel)
      {
        if(panel != null) {
          clipPlayStates = new ClipPlayState[panel.clips.Count];
          audioTrackPlayStates = new ClipPlayState[panel.audioTracks.Count];
        }
        else {
          clipPlayStates = null;
          audioTrackPlayStates = null;
        }
      }

      public void Set(ComicPanel panel)
      {
        if(panel != null) {

          // Arrays are reused and zeroed when the count matches, otherwise reallocated; either way
          // every entry starts at keyframe 0 with no offset.
          if(clipPlayStates != null && panel.clips.Count == clipPlayStates.Length) {
            Array.Clear(clipPlayStates, 0, clipPlayStates.Length);
          }
          else {
            clipPlayStates = new ClipPlayState[panel.clips.Count];
          }

          if(audioTrackPlayStates != null && panel.audioTracks.Count == audioTrackPlayStates.Length) {
            Array.Clear(audioTrackPlayStates, 0, audioTrackPlayStates.Length);
          }
          else {
            audioTrackPlayStates = new ClipPlayState[panel.audioTracks.Count];
          }
        }
        else {
          clipPlayStates = null;
          audioTrackPlayStates = null;
        }
      }

      public void ResetToStart()
      {
        if(clipPlayStates != null) {
          Array.Clear(clipPlayStates, 0, clipPlayStates.Length);
        }
        if(audioTrackPlayStates != null) {
          Array.Clear(audioTrackPlayStates, 0, audioTrackPlayStates.Length);
        }
      }
    }

    /// <summary>
    /// Starts with null arrays, so Set must run before Seek, Draw or UpdateAudio index into it.
    /// </summary>
    public static PanelPlayState currentPanelState = new PanelPlayState();

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // METHODS

    public static void Set(ComicPanel panel)
    {
      // The old panel is unloaded only when the panel changes, and the new one is not loaded here;
      // playback always stops and rewinds, even for the same panel.
      if(panel != currentPanel) {
        if(currentPanel != null) {
          currentPanel.Unload();
        }
        currentPanel = panel;
        currentPanelState.Set(panel);
      }

      ResetToStart();
    }

    public static void SetGate(float time)
    {
      gateTime = time;
      gateLoopTime = -1;
    }

    public static void SetLoopGate(float time, float loopBackTime)
    {
      gateTime = time;
      gateLoopTime = loopBackTime;
    }

    public static void ClearGate()
    {
      gateTime = -1;
      gateLoopTime = -1;
    }

    public static void Load()
    {
      if(currentPanel != null) {
        currentPanel.Load();
      }
    }

    public static void Unload()
    {
      if(currentPanel != null) {
        currentPanel.Unload();
        // The play states keep their sizes; a later Set with a non-null panel replaces them, since
        // currentPanel is now null.
        currentPanel = null;
      }
    }

    public static void Update()
    {
      // While the pause state is on the stack, the playhead does not move and audio is not
      // updated.
      if(PauseGameState.IsEnabled) { return; }

      if(currentPanel != null && currentPanel.isLoaded) {
        if(isPlaying && Math.Abs(playRate) > float.Epsilon) {
          playheadTimeSeconds += (float)(playRate * Game.Clock.DeltaTime.TotalSeconds);

          if(gateTime >= 0) {
            // With a gate, the playhead never passes it. For example, SetLoopGate(5, 2) and a step
            // from 4.98 to 5.013 clamp to 5, pass the test below and seek back to 2. A loop target
            // at or after the gate is ignored, so playback holds at the gate.
            playheadTimeSeconds = Math.Min(gateTime, playheadTimeSeconds);
            if(playheadTimeSeconds >= gateTime - float.Epsilon && gateLoopTime >= 0 && gateLoopTime < gateTime) {
              Seek(gateLoopTime);
            }
          }

          UpdateAudio();
        }
      }
    }

    public static void Seek(float time)
    {
      playheadTimeSeconds = time;
      if(currentPanel != null && currentPanel.isLoaded) {
        // Set the play state for each clip to what it should be at the given time.
        for(int i = 0; i < currentPanelState.clipPlayStates.Length; i++) {
          ComicClip clip = currentPanel.clips[i];
          ClipPlayState cs = currentPanelState.clipPlayStates[i];
          float searchTime = playheadTimeSeconds;

          cs.keyframeIndex = 0;
          cs.timeOffset = 0;

          float prevTime = 0;
          int prevIndex = -1;
          ComicClip.Keyframe currentKeyframe;
          int nkeyframes = clip.keyframes != null ? clip.keyframes.Length : 0;
          // Walks the keys as playback would, with key times kept non-decreasing by Math.Max
          // against the previous key. A jump key sends j to its target (the loop's j++ lands on
          // jumpIndex) and shifts both the search time and the offset by target time minus jump
          // time. If no key reaches the time, the index stays 0.
          for(int j = 0; j < nkeyframes; j++) {
            currentKeyframe = clip.keyframes[j];
            float keyTime = Math.Max(prevTime, currentKeyframe.timeSeconds);
            if(keyTime >= searchTime) {
              // Picks the last key at or before the time: with keys at 0, 1 and 3, time 2 stops at
              // the key at 3 and picks the one at 1, while time 3 picks the key at 3 itself.
              cs.keyframeIndex = (keyTime > searchTime && prevIndex >= 0) ? prevIndex : j;
              break;
            }
            prevTime = keyTime;
            prevIndex = j;
            if(currentKeyframe.jumpIndex >= 0) {
              j = currentKeyframe.jumpIndex - 1;
              float delta = clip.keyframes[currentKeyframe.jumpIndex].timeSeconds
                - currentKeyframe.timeSeconds;
              cs.timeOffset += delta;
              searchTime += delta;
            }
          }

          // ClipPlayState is a struct, so the edited copy must be written back.
          currentPanelState.clipPlayStates[i] = cs;
        }

        // Set the play state for each *audio* track to what it should be at the given time.
        for(int i = 0; i < currentPanelState.audioTrackPlayStates.Length; i++) {
          ComicAudioTrack track = currentPanel.audioTracks[i];
          ClipPlayState cs = currentPanelState.audioTrackPlayStates[i];
          float searchTime = playheadTimeSeconds;

          cs.keyframeIndex = 0;
          cs.timeOffset = 0;

          float prevTime = 0;
          ComicAudioKeyframe currentKeyframe;
          int nkeyframes = track.keyframes != null ? track.keyframes.Length : 0;
          for(int j = 0; j < nkeyframes; j++) {
            currentKeyframe = track.keyframes[j];
            float keyTime = Math.Max(prevTime, currentKeyframe.timeSeconds);
            if(keyTime >= searchTime) {
              // Unlike clips, audio takes the first key at or after the time, not the one before
              // it.
              cs.keyframeIndex = j;
              break;
            }
            prevTime = keyTime;
            if(currentKeyframe.jumpIndex >= 0) {
              j = currentKeyframe.jumpIndex - 1;
              float delta = track.keyframes[currentKeyframe.jumpIndex].timeSeconds
                - currentKeyframe.timeSeconds;
              cs.timeOffset += delta;
              searchTime += delta;
            }
          }

          currentPanelState.audioTrackPlayStates[i] = cs;
        }
      }
    }

    private static void UpdateAudio()
    {
      // Play sounds associated with audio tracks...

      ComicAudioKeyframe outKey = new ComicAudioKeyframe();
      for(int i = 0; i < currentPanelState.audioTrackPlayStates.Length; i++) {
        ComicAudioTrack track = currentPanel.audioTracks[i];
        ClipPlayState cs = currentPanelState.audioTrackPlayStates[i];

        track.Update(playheadTimeSeconds, ref cs);

        // track.Update may change cs through ref, and the copy is stored back for the next frame.
        currentPanelState.audioTrackPlayStates[i] = cs;
      }
    }

    public static void Draw()
    {
      if(currentPanel != null && currentPanel.isLoaded) {

        ComicClip.Keyframe outKey = new ComicClip.Keyframe();
        for(int c = 0; c < currentPanelState.clipPlayStates.Length; c++) {
          ComicClip clip = currentPanel.clips[c];

          int nkeyframes = (clip.keyframes != null ? clip.keyframes.Length : 0);
          int keyIndex = 0;
          if(nkeyframes > 0) {
            // Seek current frame and next frame.
            ClipPlayState cs = currentPanelState.clipPlayStates[c];
            keyIndex = cs.keyframeIndex;
            keyIndex = TheMath.Limit(keyIndex, 0, nkeyframes - 1);
            ComicClip.Keyframe currentKeyframe = clip.keyframes[keyIndex];
            bool blendExists = false;

            // Clip-local time is the playhead plus the offset from jumps already taken; the stored
            // index above is first clamped into the key range.
            float adjPlayTime = playheadTimeSeconds + cs.timeOffset;

            int nextKeyIndex = keyIndex + 1;

            // Reverse playback searches backward only when the current key lies after the local
            // time; the loop can exit at -1, which Math.Max returns to key 0.
            if(playRate < 0) {
              // Load the current and next keyframes that straddle the time we're playing at.
              if(currentKeyframe.timeSeconds > adjPlayTime) {
                // move back to the keyframe just before the playhead.
                keyIndex -= 1;
                for(; keyIndex >= 0; keyIndex--) {
                  currentKeyframe = clip.keyframes[keyIndex];
                  if(currentKeyframe.timeSeconds <= adjPlayTime) {
                    break;
                  }
                }
                keyIndex = Math.Max(0, keyIndex);

                nextKeyIndex = keyIndex + 1;
              }
            }
            else {
              // Moves forward past every key whose time is at or before the local time. A jump key
              // rewinds keyIndex to its target and shifts the local time through the offset by
              // target time minus jump time, so the keys in between play again.
              while(nextKeyIndex < nkeyframes) {
                // Check for "jump" icon usage. Jump by searching backwards for the "jump to" icon
                // and rewinding the time to where it was last seen at. This is useful if you
                // want to repeat a sequence over and over to form a loop.
                ComicClip.Keyframe nextKeyframe2 = clip.keyframes[nextKeyIndex];

                if(nextKeyframe2.timeSeconds > adjPlayTime) {
                  break;
                }

                if(nextKeyframe2.jumpIndex >= 0) {
                  // Set the time offset so that the time of the jump key points back to
                  // the key it jumps to, so the sequence in between plays again.
                  keyIndex = Math.Min(nextKeyframe2.jumpIndex, nkeyframes-1);
                  currentKeyframe = clip.keyframes[keyIndex];
                  nextKeyIndex = keyIndex + 1;

                  float timeDelta = (currentKeyframe.timeSeconds - nextKeyframe2.timeSeconds);
                  cs.timeOffset += timeDelta;
                  adjPlayTime += timeDelta;
                }
                else {
                  nextKeyIndex++;
                }
              }

              // The last key passed becomes current; if none was passed, this is the stored key.
              keyIndex = nextKeyIndex - 1;
              currentKeyframe = clip.keyframes[keyIndex];
            }

            if(nextKeyIndex < nkeyframes) {
              ComicClip.Keyframe nextKeyframe = clip.keyframes[nextKeyIndex];
              float a = currentKeyframe.timeSeconds;
              float b = nextKeyframe.timeSeconds;
              float span = b - a;
              if(span > float.Epsilon) {
                // The blend weight is the fraction of the way between the two keys, e.g. keys at 1
                // and 3 with local time 2 give 0.5. Keys with no positive gap draw the current key
                // unblended.
                float blendParam = TheMath.Limit((adjPlayTime - a) / span, 0, 1);
                ComicClip.Keyframe.Blend(currentKeyframe, nextKeyframe, blendParam, outKey);
                blendExists = true;
              }
            }

            // Writing the index and offset back lets the next frame resume here and keeps the jump
            // offsets taken while drawing.
            cs.keyframeIndex = keyIndex;
            currentPanelState.clipPlayStates[c] = cs;

            if(blendExists) {
              clip.Draw(outKey);
            }
            else {
              clip.Draw(currentKeyframe);
            }
          }
          else {
            // empty clip
            ComicClip.Keyframe blackKey = new ComicClip.Keyframe();
            blackKey.destRect = TheGraphics.ViewportBounds.ToFloatRectangle();
            clip.Draw(blackKey);
          }

        }
      }
    }

    public static void Play()
    {
      // Ignored without a loaded panel; Set leaves playback stopped, so Play is needed after it.
      if(!isPlaying && currentPanel != null && currentPanel.isLoaded) {
        isPlaying = true;
      }
    }

    public static void ResetToStart()
    {
      // Stops playback and zeroes the playhead and every play state; gates are left unchanged.
      isPlaying = false;
      playheadTimeSeconds = 0;
      currentPanelState.ResetToStart();
    }
  }
}
