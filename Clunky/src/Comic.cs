/*
 * Plays comic panels built from timed keyframes. ComicClip loads an image, an animation, or both
 * through the depots, and draws one blended Keyframe: it maps normalized source coordinates onto
 * the texture and picks the animation frame from the keyframe time. ComicAudioTrack walks its
 * audio keyframes against a playhead, firing play, stop and music commands as their times pass,
 * and blends volume, pitch and pan toward upcoming Adjust keys. SoundEffectSequence owns several
 * tracks, advances one shared playhead by the frame delta and keeps a cursor per track between
 * frames; it expects Load, then Start, then Update each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

namespace Clunky 
{
	public enum ComicAudioOperation
	{
		PlayOnce,
		PlayLoop,
		Stop,
		Adjust,
		PlayMusic,
		FadeOutMusic,
		StopMusicImmediately
	}

	public class ComicClip
	{
		public class Keyframe
		{
			/// <summary>
			/// Interpolates every field from a (ratio 0) to b (ratio 1) into the caller-supplied
			/// result; jumpIndex is not blended and keeps whatever result already held.
			/// </summary>
			public static void Blend (Keyframe a, Keyframe b, float ratio, Keyframe result)
			{
				result.sourceRect.corner0	= Vector2.Lerp (a.sourceRect.corner0,	b.sourceRect.corner0,	ratio);
				result.sourceRect.corner1	= Vector2.Lerp (a.sourceRect.corner1,	b.sourceRect.corner1,	ratio);
				result.destRect.corner0		= Vector2.Lerp (a.destRect.corner0,		b.destRect.corner0,		ratio);
				result.destRect.corner1		= Vector2.Lerp (a.destRect.corner1,		b.destRect.corner1,		ratio);
				result.localPivot			= Vector2.Lerp (a.localPivot,			b.localPivot,			ratio);
				result.scale				= Vector2.Lerp (a.scale,				b.scale,				ratio);
				result.color				= TheMath.ColorLerp (a.color,			b.color,				ratio);
				result.timeSeconds			= TheMath.Lerp (a.timeSeconds,			b.timeSeconds,			ratio);
				result.angleRadians			= TheMath.Lerp (a.angleRadians,			b.angleRadians,			ratio);
				result.depth				= TheMath.Lerp (a.depth,				b.depth,				ratio);
				result.animTime				= TheMath.Lerp (a.animTime,				b.animTime,				ratio);
			}

			/// <summary>
			/// Normalized 0 to 1 coordinates within the image texture; Draw scales them to the
			/// texture bounds.
			/// </summary>
			public FloatRectangle	sourceRect	= FloatRectangle.UnitSquare;
			/// <summary>
			/// Destination area; Draw rounds it to whole pixels before use.
			/// </summary>
			public FloatRectangle	destRect	= new FloatRectangle ();
			public Vector2			localPivot	= new Vector2 ();
			public Vector2			scale		= new Vector2 (1.0f);
			public Color			color		= Color.White;
			public float			timeSeconds;
			public float			angleRadians;
			public float			depth;
			public float			animTime;
			public int				jumpIndex	= -1;
		}

		public Keyframe[]	keyframes;
		public float		animPlayRate		= 1.0f;
		/// <summary>
		/// Offset applied across each animation loop, scaled by how far playback has got through
		/// the visible frames; see the drift step in Draw.
		/// </summary>
		public Vector2		animTimeScaledOffset = Vector2.Zero;
		/// <summary>
		/// When true, images stretch to destRect and animations are fitted so the union of all
		/// their frames fills it; when false, both keep their own scaled size anchored at
		/// destRect's top-left.
		/// </summary>
		public bool			resizeToDest		= true;

		public Image		image;
		public Animation	anim;

		public string		imageLocation;
		public string		animLocation;
		public bool			animPingPong;
		/// <summary>
		/// Idle time after each animation cycle, which Draw turns into blank frames that draw
		/// nothing.
		/// </summary>
		public float		secondsBetweenAnims;
		public float 		animTimeOffset;		// for synchronizing separate playbacks of the same animation
		public bool			useAnimTime;		// animTimeOffset and animTime/animPlayRate better be used in conjunction

		// shortcut function for creating simple image clips
		public ComicClip ()
		{
		}

		public ComicClip (string loc)
		{
			imageLocation = loc;
		}

		// shortcut function for creating simple animation clips
		public static ComicClip CreateAnim (string loc)
		{
			return new ComicClip { animLocation = loc };
		}

		/// <summary>
		/// Acquires the image and the animation only when not already held and a location is set,
		/// so a second Load does not acquire twice. A texture still pending load is loaded at once,
		/// so the next Draw has it.
		/// </summary>
		public void Load ()
		{
			if (image == null && imageLocation != null) {
				image = ImageDepot.AcquireImage (imageLocation);

				if (image != null && image.isPendingLoad) {
					ImageDepot.theDepot.ProcessDelayedLoad (image);
				}
			}

			if (anim == null && animLocation != null) {
				anim = AnimDepot.AcquireAnim (animLocation);

				if (anim != null && anim.sourceTexture != null && anim.sourceTexture.isPendingLoad) {
					ImageDepot.theDepot.ProcessDelayedLoad (anim.sourceTexture);
				}
			}
		}

		/// <summary>
		/// Releases whatever Load acquired through the matching depot; the locations are kept, so a
		/// later Load can acquire again.
		/// </summary>
		public void Unload ()
		{
			if (anim != null) {
				AnimDepot.ReleaseAnim (ref anim);
			}

			if (image != null) {
				ImageDepot.ReleaseImage (ref image);
			}
		}

		/// <summary>
		/// Draws one frame of the clip for the given blended keyframe. The image is drawn first,
		/// then the animation at a depth 0.001 greater. A clip with neither location set draws a
		/// plain colored rectangle instead, while a clip whose location is set but whose asset is
		/// missing draws nothing.
		/// </summary>
		public void Draw (Keyframe keyframe)
		{
			if (image != null || anim != null) {
				// note: I had debated rounding all positions to ints, but it makes scaled animations choppy.
				// so instead I decided to make sure all destination rectangles were ints here.

				IntRectangle intArea = IntRectangle.FromFloatRectangle (keyframe.destRect, FloatToIntConversion.Round);
				FloatRectangle destArea = intArea.ToFloatRectangle ();
				float depth = keyframe.depth;
		
				if (image != null) {
					// transform normalized source rect coords into texture-specific ones
					FloatRectangle rect = image.texture.Bounds;
					FloatRectangle sourceArea = keyframe.sourceRect;
					// Example: with texture bounds (0,0)-(256,128), a sourceRect of
					// (0.5,0)-(1,0.5) gives source pixels (128,0)-(256,64).
					sourceArea.corner0.X = sourceArea.corner0.X * (rect.corner1.X - rect.corner0.X) + rect.corner0.X;
					sourceArea.corner0.Y = sourceArea.corner0.Y * (rect.corner1.Y - rect.corner0.Y) + rect.corner0.Y;
					sourceArea.corner1.X = sourceArea.corner1.X * (rect.corner1.X - rect.corner0.X) + rect.corner0.X;
					sourceArea.corner1.Y = sourceArea.corner1.Y * (rect.corner1.Y - rect.corner0.Y) + rect.corner0.Y;

					if (!resizeToDest) {
						// resize destArea to match source, while maintaining upper-left anchoring
						destArea.corner1 = destArea.corner0 + new Vector2(sourceArea.Width * keyframe.scale.X, sourceArea.Height * keyframe.scale.Y);
					}

					// The rotated draw is used only when the angle is not effectively zero; the
					// animation draw below makes the same test.
					if (Math.Abs(keyframe.angleRadians) > float.Epsilon) {
						GUI.theSpriteBatch.DrawTexture2DRotated (image.texture, destArea, sourceArea, keyframe.color, depth, keyframe.localPivot, keyframe.angleRadians);
					} else {
						GUI.theSpriteBatch.DrawTexture2D (image.texture, destArea, sourceArea, keyframe.color, depth);
					}

					depth += 0.001f;
				}

				if (anim != null && anim.FrameCount > 0) {
					int totalFrames = anim.FrameCount;

					// scaled bounds will be used to figure out how big animations need to be to fit into the overall destrect
					Vector2 offset = new Vector2 (0, 0);
					Vector2 scale = keyframe.scale;
					FloatRectangle scaledBounds = new FloatRectangle ();

					// The union of every frame's bounds at this scale is the box the whole
					// animation is fitted into; without resizeToDest it stays empty and is not
					// read.
					if (resizeToDest) {
						scaledBounds = anim.GetDrawBounds (0, offset, scale);
						for (int i = 1; i < anim.FrameCount; i++) {
							scaledBounds.ExpandToContain (anim.GetDrawBounds (i, offset, scale));
						}
					}

					// Blank frames are rounded up: 0.25 s between anims at 10 frames per second
					// and rate 1 gives 2.5, so 3 blanks.
					int blanks = TheMath.FloatToInt(secondsBetweenAnims * anim.framesPerSec * animPlayRate, FloatToIntConversion.Ceil);
					float animTimeNow = (useAnimTime ? keyframe.animTime : keyframe.timeSeconds) + animTimeOffset;

					// determine which frame is playing, and where the loop begins
					int frameNow, loopingFrames;
					float duration;
					// Ping-pong plays forward and then back without repeating the end frames: 4
					// frames give the 6-step cycle 0,1,2,3,2,1, where step 4 maps to (4-2)-(4-4)=2
					// and step 5 maps to 1.
					if (animPingPong) {
						loopingFrames = 2 * totalFrames - 2;
						frameNow = TheMath.FloatToInt(animTimeNow * anim.framesPerSec * animPlayRate, FloatToIntConversion.Floor) % (loopingFrames + blanks);
						// The C# remainder keeps the sign of a negative time, so one cycle is
						// added to bring the index back into range.
						if (frameNow < 0) {
							frameNow += loopingFrames + blanks;
						}
						if (frameNow >= totalFrames) {
							frameNow = (totalFrames - 2) - (frameNow - totalFrames);
						}
						// duration is one full cycle in seconds, blanks included.
						duration = (loopingFrames + blanks) / (anim.framesPerSec * animPlayRate);
					} else {
						// Forward play runs through all frames and then the blanks: with 4 frames
						// and 2 blanks the cycle is 6 steps, and steps 4 and 5 fail the range
						// check below and draw nothing.
						loopingFrames = totalFrames;
						frameNow = TheMath.FloatToInt(animTimeNow * anim.framesPerSec * animPlayRate, FloatToIntConversion.Floor) % (loopingFrames + blanks);
						if (frameNow < 0) {
							frameNow += loopingFrames + blanks;
						}
						duration = (loopingFrames + blanks) / (anim.framesPerSec * animPlayRate);
					}

					if (frameNow >= 0 && frameNow < totalFrames) {
						// still relative to the editing bounding box
						FloatRectangle animArea = anim.GetDrawBounds (frameNow, offset, scale);

						// Each frame is expressed as a fraction of the union box and then mapped
						// onto destArea, so frames keep their placement relative to one another
						// while the whole animation fills the destination.
						if (resizeToDest) {
							// normalize based on scaled bounds
							float sourceWidth = scaledBounds.corner1.X - scaledBounds.corner0.X;
							float sourceHeight = scaledBounds.corner1.Y - scaledBounds.corner0.Y;
							animArea.corner0.X = (animArea.corner0.X - scaledBounds.corner0.X) / sourceWidth;
							animArea.corner1.X = (animArea.corner1.X - scaledBounds.corner0.X) / sourceWidth;
							animArea.corner0.Y = (animArea.corner0.Y - scaledBounds.corner0.Y) / sourceHeight;
							animArea.corner1.Y = (animArea.corner1.Y - scaledBounds.corner0.Y) / sourceHeight;

							// scale appropriately for actual destination size
							float destWidth = destArea.corner1.X - destArea.corner0.X;
							float destHeight = destArea.corner1.Y - destArea.corner0.Y;
							animArea.corner0.X = animArea.corner0.X * destWidth + destArea.corner0.X;
							animArea.corner1.X = animArea.corner1.X * destWidth + destArea.corner0.X;
							animArea.corner0.Y = animArea.corner0.Y * destHeight + destArea.corner0.Y;
							animArea.corner1.Y = animArea.corner1.Y * destHeight + destArea.corner0.Y;
						} else {
							// offset to global coords
							animArea.Offset(destArea.corner0);
						}

						// drift can be applied (which is in units of keyframe texture sizes per second)
						float animTimeToUse = animTimeNow / duration;
						animTimeToUse -= TheMath.FloatToInt (animTimeToUse, FloatToIntConversion.Floor);	// get 0-1 range
						// The cycle fraction is rescaled so it reaches 1 at the end of the visible
						// frames and holds at 1 through the blanks. Example: 4 frames and 2 blanks
						// at 10 fps give duration 0.6 s and loopDuration 0.4 s; 0.3 s into the
						// cycle is a fraction of 0.5, which scales to 0.75 of
						// animTimeScaledOffset.
						float loopDuration = totalFrames / (anim.framesPerSec * animPlayRate);
						animTimeToUse = TheMath.Limit (animTimeToUse * duration / loopDuration, 0, 1);
						animArea.Offset(animTimeToUse * animTimeScaledOffset);

						// The source rectangle is the frame's cropped area within the animation's
						// texture.
						IntRectangle animIntArea = anim.frameys[frameNow].croppedSourceArea;
						FloatRectangle animSourceArea = animIntArea.ToFloatRectangle ();

						// draw current keyframe from animation set
						if (Math.Abs(keyframe.angleRadians) > float.Epsilon) {
							GUI.theSpriteBatch.DrawTexture2DRotated (anim.sourceTexture.texture, animArea, animSourceArea, keyframe.color, depth, keyframe.localPivot, keyframe.angleRadians);
						} else {
							GUI.theSpriteBatch.DrawTexture2D (anim.sourceTexture.texture, animArea, animSourceArea, keyframe.color, depth);
						}
					}
				}
			} else if (imageLocation == null && animLocation == null) {
				// draw colored rectangle for area
				FloatRectangle intRect = IntRectangle.FromFloatRectangle (keyframe.destRect, FloatToIntConversion.Round).ToFloatRectangle();
				GUI.DrawRect(GUI.theSpriteBatch, intRect, keyframe.color, keyframe.depth);
			}
		}
	}

	/// <summary>
	/// Audio keyframe: a time, playback parameters, and the operation to perform once the playhead
	/// passes that time.
	/// </summary>
	public class ComicAudioKeyframe
	{
		/// <summary>
		/// Lerps time, volume, pitch and pan; op is taken from b rather than blended, and jumpIndex
		/// keeps whatever result already held.
		/// </summary>
		public static void Blend (ComicAudioKeyframe a, ComicAudioKeyframe b, float ratio, ComicAudioKeyframe result)
		{
			result.timeSeconds = TheMath.Lerp (a.timeSeconds, b.timeSeconds, ratio);
			result.volume = TheMath.Lerp (a.volume, b.volume, ratio);
			result.pitch = TheMath.Lerp (a.pitch, b.pitch, ratio);
			result.pan = TheMath.Lerp (a.pan, b.pan, ratio);
			result.op = b.op;
		}

		/// <summary>
		/// Copies every field except jumpIndex.
		/// </summary>
		public static void Set (ComicAudioKeyframe a, ComicAudioKeyframe result)
		{
			result.timeSeconds = a.timeSeconds;
			result.volume = a.volume;
			result.pitch = a.pitch;
			result.pan = a.pan;
			result.op = a.op;
		}

		public float timeSeconds;
		public float volume = 1.0f;
		public float pitch;
		public float pan;
		public ComicAudioOperation op;
		public int jumpIndex = -1;
	}

	/// <summary>
	/// Keys are examined in array order and the scan stops at the first key still in the future, so
	/// a key listed after a later-timed key waits until that key fires.
	/// </summary>
	public class ComicAudioTrack
	{
		public ComicAudioTrack (string location, params ComicAudioKeyframe[] k)
		{
			soundEffectLocation = location;
			keyframes = k;
		}

		public void Load ()
		{
			if (soundEffect == null && soundEffectLocation != null) {
				soundEffect = SoundEffectDepot.AcquireSound (soundEffectLocation);
			}
		}

		public void Unload ()
		{
			// The instance is stopped and released before the sound itself is released; with no
			// sound loaded, nothing is touched.
			if (soundEffect != null) {
				if (soundEffectInstance != null) {
					Sound.StopAndRelease (ref soundEffectInstance);
				}

				SoundEffectDepot.ReleaseSound (ref soundEffect);
			}
		}

		/// <summary>
		/// Advances this track to the playhead time. clipState holds the index of the next unfired
		/// key and a time offset built up by jumps; both are written back so the next call resumes
		/// where this one stopped. Every key at or before the current time fires in order: music
		/// commands act immediately, while among the play and stop keys only the last one passed in
		/// this call is applied.
		/// </summary>
		public void Update (float playheadTimeSeconds, ref ComicPlayer.ClipPlayState clipState)
		{
			int numKeyFrames = (keyframes != null ? keyframes.Length : 0);
			if (numKeyFrames <= 0) {
				return;
			}

			// A negative stored index is treated as 0.
			int keyIndex = Math.Max (0, clipState.keyframeIndex);				// look at next key
			float timeSeconds = playheadTimeSeconds + clipState.timeOffset;		// check timing offset from other clips

			// scan for operation commands that need to fire off around this time
			ComicAudioKeyframe opKeyframe = null;
			while (keyIndex < numKeyFrames) {
				ComicAudioKeyframe key = keyframes [keyIndex];

				if (timeSeconds < key.timeSeconds) {
					break;		// still in the future, no need to dig further into the list
				}

				switch (key.op) {
				case ComicAudioOperation.PlayOnce:
				case ComicAudioOperation.PlayLoop:
				case ComicAudioOperation.Stop:
					opKeyframe = key;
					break;
				case ComicAudioOperation.PlayMusic:
					Sound.PlayNextMusic (true);
					break;
				case ComicAudioOperation.FadeOutMusic:
					Sound.FadeOutAndStopMusic (2.0f);
					break;
				case ComicAudioOperation.StopMusicImmediately:
					Sound.StopMusicImmediately ();
					break;
				default:
					break;
				}

				// A jump rewinds or skips the timeline by shifting the time offset by the gap
				// between the two keys. Jumping from a key at 4 s back to one at 1 s subtracts 3 s, and
				// later keys are then compared against the shifted time. A jumpIndex at or past
				// the end just ends the scan.
				if (key.jumpIndex >= 0) {
					// perform jump
					keyIndex = TheMath.Limit (key.jumpIndex, 0, numKeyFrames);
					if (keyIndex < numKeyFrames) {
						ComicAudioKeyframe newKey = keyframes [keyIndex];
						float timeAdvance = newKey.timeSeconds - key.timeSeconds;
						clipState.timeOffset += timeAdvance;
						timeSeconds += timeAdvance;
					}
				} else {
					// straight advancement
					keyIndex++;
				}
			}
			clipState.keyframeIndex = keyIndex;

			// figure out blending state for adjustments
			ComicAudioKeyframe adjustBlend = null;
			// Blending applies only while the next unfired key is an Adjust, interpolating from
			// the previous key by how far the time lies between them. Example: previous key at 1 s
			// with volume 1, Adjust at 3 s with volume 0, time 2 s gives ratio 0.5 and volume 0.5.
			if (keyIndex > 0 && keyIndex < numKeyFrames) {
				ComicAudioKeyframe prevKey = keyframes [keyIndex - 1];
				ComicAudioKeyframe currKey = keyframes [keyIndex];
				if (currKey.op == ComicAudioOperation.Adjust) {
					float prevTime = prevKey.timeSeconds;
					float currTime = currKey.timeSeconds;
					float timeDelta = currTime - prevTime;

					if (timeDelta > float.Epsilon) {
						float blendRatio = TheMath.Limit ((timeSeconds - prevTime) / timeDelta, 0, 1);

						adjustBlend = new ComicAudioKeyframe ();
						ComicAudioKeyframe.Blend (prevKey, currKey, blendRatio, adjustBlend);
					} else {
						// Two keys at the same time leave no span to blend across, so the Adjust
						// key's values are used directly.
						adjustBlend = new ComicAudioKeyframe ();
						ComicAudioKeyframe.Set (currKey, adjustBlend);
					}
				}
			}

			// give command to the soundEffect + instance we're holding on to
			if (opKeyframe != null) {
				switch (opKeyframe.op) {
				case ComicAudioOperation.PlayOnce:
				case ComicAudioOperation.PlayLoop:
					Play (opKeyframe, adjustBlend);
					break;
				case ComicAudioOperation.Stop:
					Stop ();
					break;
				default:
					break;
				}
			} else if (adjustBlend != null) {
				Adjust (adjustBlend);
			}
		}

		/// <summary>
		/// Reuses the held instance only if it is stopped and has the same loop mode; any other
		/// held instance is stopped and released, and a new one is created from the sound effect. A
		/// sound that is playing is therefore restarted on a fresh instance rather than continued.
		/// Volume, pitch and pan come from the blend key when one is given, otherwise from the play
		/// key.
		/// </summary>
		public void Play (ComicAudioKeyframe playKeyframe, ComicAudioKeyframe blendKeyframe)
		{
			bool loop = playKeyframe.op == ComicAudioOperation.PlayLoop;

			// manage any current or new instance
			if (soundEffectInstance != null) {
				if (soundEffectInstance.State != SoundState.Stopped || soundEffectInstance.IsLooped != loop) {
					Sound.StopAndRelease (ref soundEffectInstance);
				}
			}
			if (soundEffectInstance != null) {
				ComicAudioKeyframe key = blendKeyframe != null ? blendKeyframe : playKeyframe;
				soundEffectInstance.Volume = key.volume;
				soundEffectInstance.Pitch = key.pitch;
				soundEffectInstance.Pan = key.pan;
				soundEffectInstance.Play ();
			} else if (soundEffect != null) {
				ComicAudioKeyframe key = blendKeyframe != null ? blendKeyframe : playKeyframe;
				soundEffectInstance = Sound.PlayAndKeepInstance (soundEffect, key.volume, key.pitch, key.pan, loop);
			}
		}

		/// <summary>
		/// Stops playback but keeps the instance, so a later Play can reuse it.
		/// </summary>
		public void Stop ()
		{
			if (soundEffectInstance != null && soundEffectInstance.State != SoundState.Stopped) {
				soundEffectInstance.Stop ();
			}
		}

		// this allows a sound to rewind back to the beginning for the next clip play
		public void StopAndReleaseInstance ()
		{
			if (soundEffectInstance != null) {
				Sound.StopAndRelease (ref soundEffectInstance);
			}
		}

		/// <summary>
		/// Changes volume, pitch and pan only on an instance that already exists; without one,
		/// nothing happens.
		/// </summary>
		public void Adjust (ComicAudioKeyframe blendKeyframe)
		{
			if (soundEffectInstance != null) {
				soundEffectInstance.Volume = blendKeyframe.volume;
				soundEffectInstance.Pitch = blendKeyframe.pitch;
				soundEffectInstance.Pan = blendKeyframe.pan;
			}
		}

		public string					soundEffectLocation;

		public SoundEffectContent		soundEffect;
		public ComicAudioKeyframe[]		keyframes;
		public SoundEffectInstance		soundEffectInstance;
	}

	/// <summary>
	/// Plays several audio tracks against one shared playhead that runs from 0 up to a fixed
	/// duration.
	/// </summary>
	public class SoundEffectSequence
	{
		public bool IsPlaying
		{
			get { 
				return isPlaying;
			}
		}

		public bool IsLoaded
		{
			get { 
				return isLoaded;
			}
		}

		public SoundEffectSequence (float aDuration, params ComicAudioTrack[] aTracks)
		{
			tracks = aTracks;
			// One play state per track, in the same order as the tracks.
			trackStates = new ComicPlayer.ClipPlayState[aTracks.Length];
			duration = aDuration;
		}

		public void Load ()
		{
			// isLoaded prevents loading the tracks twice; Unload clears it and also stops the
			// sequence.
			if (!isLoaded) {
				foreach (ComicAudioTrack track in tracks) {
					track.Load ();
				}
				isLoaded = true;
			}
		}

		public void Unload ()
		{
			isPlaying = false;
			if (isLoaded) {
				foreach (ComicAudioTrack track in tracks) {
					track.Unload ();
				}
				isLoaded = false;
			}
		}

		public void Start ()
		{
			// Rewinds to time 0 and resets every track state to its default, so each track starts
			// again from its first key.
			isPlaying = true;
			timeSeconds = 0.0f;
			Array.Clear (trackStates, 0, trackStates.Length);
		}

		public void Update ()
		{
			// Nothing advances until Start has been called. Time is clamped to duration, so the
			// final update runs exactly at duration; after it the sequence stops, and every track
			// releases its instance.
			if (isPlaying) {
				timeSeconds = TheMath.Limit (timeSeconds + Game.FrameDeltaTime, 0, duration);

				for (int i = 0; i < tracks.Length; ++i) {
					// The state is copied out, updated by ref, and stored back so the next frame
					// resumes from it.
					ComicPlayer.ClipPlayState trackState = trackStates [i];
					tracks [i].Update (timeSeconds, ref trackState);
					trackStates [i] = trackState;
				}

				isPlaying = timeSeconds < duration;

				if (!isPlaying) {
					foreach (ComicAudioTrack track in tracks) {
						track.StopAndReleaseInstance ();
					}
				}
			}
		}

		public ComicAudioTrack[]		tracks;

		private ComicPlayer.ClipPlayState[]	trackStates;
		private float						timeSeconds;
		private float						duration;
		private bool isPlaying;
		private bool isLoaded;
	}
}
