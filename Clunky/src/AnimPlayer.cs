/*
 * Plays sprite animations by advancing an elapsed-seconds clock, turning it into a frame index,
 * firing sound keyframes when the frame changes, and switching to a queued animation when a
 * non-looping one runs out. MakeEmWiggle advances every player in the static theWigglies list by
 * the game's frame delta time, calling DoThatSexyWiggle on each. That method promotes
 * nextAnimation when nothing is current and calls CompleteCurrentAnimation once elapsed time
 * passes the duration. PlayNow replaces the current animation at once and clears the queue, while
 * PlayNext queues one to follow. The draw methods and GetDrawBounds read
 * CurrentAnimationFrameIndex, so they show whatever frame the last advance left.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	public enum LoopMode
	{
		Loop,
		NoLoop
	}

	public class AnimPlayer
	{
		/// <summary>
		/// MakeEmWiggle advances only the players held in this shared list.
		/// </summary>
		public static List<AnimPlayer> theWigglies = new List<AnimPlayer>();

		public Animation currentAnimation;
		public Animation nextAnimation;
		public bool currentAnimationLooping;
		public bool nextAnimationLooping;
		public float animationSpeedScale = 1f;
		public float drawScale = 1f;
		public float drawDepth;
		public bool flipX;
		public bool flipY;

		public bool isPaused = false;

		public struct SoundKeyframe
		{
			public SoundEffectContent sound;
			public string soundLocation;
			public float volume;
			public float pitch;
			public int frameIndex;

			public SoundKeyframe(int i, string loc, float aVolume = 1f, float aPitch = 0f)
			{
				frameIndex = i;
				soundLocation = loc;
				volume = aVolume;
				pitch = aPitch;
				sound = null;
			}
		}
		public SoundKeyframe[] soundKeyframes;
		/// <summary>
		/// Starts at -1 so that frame 0 counts as a new frame after PlayNow, and its sound
		/// keyframes fire on the first advance.
		/// </summary>
		public int lastFrameIndex = -1;

		public float animationSecondsElapsed;

		public static void MakeEmWiggle()
		{
			var dt = Game.FrameDeltaTime;
			foreach (var wiggly in theWigglies)
			{
				wiggly.DoThatSexyWiggle(dt);
			}
		}

		public void Pause()
		{
			isPaused = true;
		}

		public void Resume()
		{
			isPaused = false;
		}

		public void PlayNow(Animation wigglyDance, LoopMode loopMode, SoundKeyframe[] keyframes = null)
		{
			if (wigglyDance != null)
			{
				lastFrameIndex = -1;
				currentAnimation = wigglyDance;
				currentAnimationLooping = loopMode == 	LoopMode.Loop;
				animationSecondsElapsed = 0;
				soundKeyframes = keyframes;
				ClearNextAnimation();
			}
		}

		public void PlayNext(Animation wigglyDance, LoopMode loopMode)
		{
			if (currentAnimation == null)
			{
				PlayNow(wigglyDance, loopMode, null);
				return;
			}

			nextAnimation = wigglyDance;
			nextAnimationLooping = loopMode == LoopMode.Loop;
		}

		public void ClearNextAnimation()
		{
			nextAnimation = null;
			nextAnimationLooping = false;
		}

		public int CurrentAnimationFrameIndex
		{
			get
			{
				if(currentAnimation != null)
				{
					// Example: 0.25 s at 12 fps gives floor(3.0) = frame 3; the clamp keeps time
					// slightly past the duration on the last frame.
					var i = (int) Math.Floor(animationSecondsElapsed * currentAnimation.framesPerSec);
					return TheMath.Limit(i, 0, currentAnimation.FrameCount - 1);
				}
				return 0;
			}

			set
			{
				if (currentAnimation != null)
				{
					// Puts the clock at the start of that frame, e.g. frame 3 at 12 fps gives 0.25
					// s.
					animationSecondsElapsed = (float)value / currentAnimation.framesPerSec;
				}
			}
		}

		public void CompleteCurrentAnimation()
		{
			var dur = currentAnimation.Duration;
			if(currentAnimationLooping)
			{
				// Wraps by whole durations: 2.3 s into a 1 s loop subtracts 2 s, leaving 0.3 s. A
				// non-looping animation with a queued successor carries its overshoot into the new
				// one and drops the old sound keyframes.
				var l = (int) Math.Floor(animationSecondsElapsed / dur);
				animationSecondsElapsed -= dur * l;
			}
			else if (nextAnimation != null)
			{
				animationSecondsElapsed -= dur;
				currentAnimation = nextAnimation;
				soundKeyframes = null;
				currentAnimationLooping = nextAnimationLooping;
			}

			// Runs in every branch, so an animation queued behind a looping one is discarded once
			// the loop wraps.
			ClearNextAnimation();

			if(currentAnimation != null)
			{
				var d = currentAnimation.Duration;
				// Keeps a finished one-shot on its last frame, and stops carried-over time from
				// exceeding the new animation's length.
				animationSecondsElapsed = TheMath.Limit(animationSecondsElapsed, 0, d);
			}
		}

		public void DoThatSexyWiggle(float frameTimeSeconds)
		{
			if (isPaused)
				return;
			if (currentAnimation == null)
			{
				currentAnimation = nextAnimation;
				soundKeyframes = null;
				currentAnimationLooping = nextAnimationLooping;
				animationSecondsElapsed = 0;
				ClearNextAnimation();
			}
			if (currentAnimation != null)
			{
				var speedScaled = frameTimeSeconds * animationSpeedScale;
				animationSecondsElapsed += speedScaled;

				var curFrameIndex = CurrentAnimationFrameIndex;

				if (soundKeyframes != null)
				{
					// Sounds fire only on the tick where the frame index changes, so a frame that
					// spans several ticks plays its sound once.
					if (curFrameIndex != lastFrameIndex)
					{
						foreach (var keyframe in soundKeyframes)
						{
							if (keyframe.frameIndex == curFrameIndex)
							{
								Sound.Play(keyframe.sound, keyframe.volume, keyframe.pitch);
							}
						}
					}
				}
				lastFrameIndex = curFrameIndex;

				if (animationSecondsElapsed > currentAnimation.Duration)
				{
					CompleteCurrentAnimation();
				}
			}
		}

		public void Draw(SpriteBatch batch, Vector2 screenPosition, float fade = 1f)
		{
			if(currentAnimation != null)
			{
				currentAnimation.DrawFrame(batch, CurrentAnimationFrameIndex, screenPosition, drawDepth, new Vector2(drawScale, drawScale), Color.White, fade, flipX, flipY, false);
			}
		}

		public void DrawInWorld(Vector2 screenPosition, Vector3 planeNormal, float planeDist, IsoRender.ShadowMode shadowMode = IsoRender.ShadowMode.Default, float fade = 1)
		{
			currentAnimation.DrawFrameInWorld(CurrentAnimationFrameIndex, screenPosition, new Vector2(drawScale), Color.White, fade, planeNormal, planeDist, flipX, flipY, false, shadowMode);
		}

		public void DrawInWorldShattered(Vector2 screenPosition, Vector3 planeNormal, float planeDist, IsoRender.ShadowMode shadowMode = IsoRender.ShadowMode.Default, float fade = 1)
		{
			currentAnimation.DrawFrameInWorldShattered(CurrentAnimationFrameIndex, screenPosition, new Vector2(drawScale), Color.White, fade, planeNormal, planeDist, flipX, flipY, false, shadowMode);
		}

		public FloatRectangle GetDrawBounds(Vector2 screenPosition, float scale)
		{
			if (currentAnimation != null)
			{
				return currentAnimation.GetDrawBounds(CurrentAnimationFrameIndex, screenPosition, new Vector2(scale, scale), true, flipX, flipY, false);
			}
			return new FloatRectangle(screenPosition, screenPosition);
		}

		public bool IsAnimating
		{
			get
			{
				// True while something is queued, while the current animation loops, or while a
				// one-shot still has time left.
				return (nextAnimation != null) ||
					(currentAnimation != null &&
					 (currentAnimationLooping || animationSecondsElapsed < currentAnimation.Duration));
			}
		}
	}
}
