/*
 * Moves a body toward one waypoint each frame, tracks which map layer or layer link it stands on,
 * and picks directional animations for its body state. Move sets an ABouncy's velocity, position
 * and height, and may switch the caller's layer through the ref argument. UpdateAnimation then
 * reads the hasWaypoint and secondsAtRest values that Move leaves behind to choose between moving,
 * stopping, sitting and standing. SetWaypoint and ClearWaypoint start and end travel, and they
 * also arm or disarm the one-time facing update.
 */
using System;
using Microsoft.Xna.Framework;
using System.Linq;

namespace Clunky
{
	/// <summary>
	/// This class contains only locomotion info and code, separate from culpable and collide-able Dudes.
	/// </summary>
	public class Locomotion
	{
		/// <summary>
		/// No Z here.
		/// </summary>
		public Vector2 nextWaypoint = Vector2.Zero;

		/// <summary>
		/// In the final paragraph of PrimroseRedux (and possibly elsewhere), things go kinda foobar if
		/// we interpolate in faceDirection from walking (high moveSpeed) across a level link to other
		/// stuff. By only re-interpolating faceDirection when explicit goto commands are issued for
		/// certain matchups, we can prevent this instantaneous overshoot movement.
		/// </summary>
		public bool facingChangePending = false;

		#region animation

		public enum AnimDirection
		{
			Right,
			Front,
			Left,
			Back,
			FrontRight,
			FrontLeft,
			BackLeft,
			BackRight
		};

		public enum BodyAction
		{
			Moving,
			Stopping,
			Standing,
			Sitting
		}

		public struct DirectionalAnim
		{
			public string							animFileLocation;
			public Animation						anim;
			public AnimDirection					direction;
			public bool 							flipX;
			public AnimPlayer.SoundKeyframe[] 		soundKeyframes;

			/// <summary>
			/// With acquire false, anim stays null and only the file location is kept, so the
			/// animation has to be loaded later; soundKeyframes always starts null.
			/// </summary>
			public DirectionalAnim(string fileLocation, AnimDirection dir, bool fx = false, bool acquire = false)
			{
				animFileLocation = fileLocation;
				anim 			= acquire ? AnimDepot.AcquireAnim(fileLocation) : null;
				direction 		= dir;
				flipX 			= fx;
				soundKeyframes 	= null;
			}
		}

		public		BodyAction				bodyAction =					BodyAction.Standing;
		public		DirectionalAnim[] 		moveAnims;
		public		DirectionalAnim[] 		standAnims;
		public		DirectionalAnim[] 		stopAnims;
		public		DirectionalAnim[] 		sitAnims;

		public static DirectionalAnim		GetDirectionalAnim(DirectionalAnim[] animSet, AnimDirection dir)
		{
			// If no entry has the direction, a default struct with a null anim is returned instead
			// of failing.
			int i =	animSet.FirstIndexOf(a => (a.direction == dir));
			if (i >= 0)
				return animSet[i];
			return new DirectionalAnim();
		}

		public static DirectionalAnim		GetClosestDirectionalAnim(DirectionalAnim[] animSet, float directionRadians)
		{
			// Picks the entry whose angle has the smallest absolute RadianDiff to the requested
			// angle.
			return animSet.FindMin(a => Math.Abs(TheMath.RadianDiff(AnimDirectionToRadians(a.direction), directionRadians)));
		}

		public static DirectionalAnim		GetClosestDirectionalAnim(DirectionalAnim[] animSet, Vector2 dir)
		{
			return GetClosestDirectionalAnim(animSet, (float)Math.Atan2(dir.Y, dir.X));
		}

		public static DirectionalAnim		GetClosestDirectionalAnim(DirectionalAnim[] animSet, AnimDirection dir)
		{
			return GetClosestDirectionalAnim(animSet, AnimDirectionToRadians(dir));
		}

		public static AnimDirection			GetClosestAnimDirection(float radians) { return ((AnimDirection[])Enum.GetValues(typeof(AnimDirection))).FindMin(dir => Math.Abs(TheMath.RadianDiff(AnimDirectionToRadians(dir), radians))); }
		public static AnimDirection			GetClosestAnimDirection(Vector2 dir)   { return GetClosestAnimDirection((float)Math.Atan2(dir.Y, dir.X)); }

		/// <summary>
		/// Moving, Stopping and Sitting fall back to standAnims when their own set is null, and
		/// then to sitAnims, so the result can still be null.
		/// </summary>
		public DirectionalAnim[]			GetAnimSet(BodyAction ba)
		{
			switch(ba)
			{
			case BodyAction.Moving:		if (moveAnims != null)		return moveAnims;	break;
			case BodyAction.Stopping:	if (stopAnims != null)		return stopAnims;	break;
			case BodyAction.Sitting:	if (sitAnims  != null) 		return sitAnims;	break;
			}
			if (standAnims != null)		return standAnims;
			return sitAnims;
		}

		#endregion

		#region positioning

		public bool			hasWaypoint = 			false;
		public bool			isWaypointFinal =		true;

		/// <summary>
		/// Distance per second, because Move multiplies it by the frame time.
		/// </summary>
		public float		moveSpeed =				3.96f;
		public MapLink		layerLink;

		/// <summary>
		/// Grows by the frame time while the velocity is near zero; UpdateAnimation leaves Moving
		/// once this reaches 0.25 s.
		/// </summary>
		public float		secondsAtRest =			0.0f;

		public void			SetWaypoint(Vector2 p, bool isFinal)
		{
			facingChangePending = true;
			hasWaypoint = true;
			nextWaypoint = p;
			isWaypointFinal = isFinal;
		}

		public void			ClearWaypoint()
		{
			hasWaypoint = false;
			facingChangePending = false;
		}

		public void			Move(ABouncy bouncy, ref MapLayer layer, ref Vector2 faceDirection, bool isFlying = false)
		{
			float secondsElapsed = Game.FrameDeltaTime;

			// Also guards the division by secondsElapsed further down.
			if (Math.Abs(secondsElapsed) <= 0)
				return;

			Vector2 	mv = Vector2.Zero;
			float		mvLen = 0;

			if (hasWaypoint)
			{
				mv = nextWaypoint - bouncy.position;
				mvLen = mv.Length();

				// Facing turns toward the waypoint once per SetWaypoint, and only when the target
				// is more than 0.1 away and either more than 1 away or final. This keeps short
				// intermediate hops from snapping the facing.
				if (facingChangePending)
					if (mvLen > 0.1f)
						if (mvLen > 1 || isWaypointFinal)
						{
							faceDirection = mv / mvLen;
							facingChangePending = false;
						}

				if (mvLen > 0.001f)
					 mv /= mvLen;
				else mv =  Vector2.Zero;
			}

			// Keeps the body from passing the waypoint: with moveSpeed 3.96 and a 0.1 s frame the
			// step would be 0.396, so for a waypoint 0.2 away the velocity becomes 0.2 / 0.1 = 2
			// instead of 3.96. With no waypoint, mvLen is 0 and the velocity is zero.
			if (moveSpeed * secondsElapsed > mvLen)
				 bouncy.velocity = mv * mvLen / secondsElapsed;
			else bouncy.velocity = mv * moveSpeed;

			if (bouncy.velocity.LengthSquared() > 0.001f)
				secondsAtRest = 0;
			else secondsAtRest += secondsElapsed;

			bouncy.position += mv * Math.Min(mvLen, moveSpeed * secondsElapsed);

			// helps move along badly tuned slooooww moving dudes
			if (Vector2.LengthSquared(bouncy.position - nextWaypoint) < 0.01f)
				hasWaypoint = false;

			if (!isFlying)
			if (layer != null)
			{
				float 					ratio;
				// The link is looked up after the position update, so the layer and height follow
				// where the body ends up this frame.
				MapLink 				pending = layer.FindLink(bouncy.position);

				if (layerLink != null)
				{
					ratio = layerLink.ComputeRatio(bouncy.position);

					if (pending == null)
					{
						// On leaving a link, the body lands on whichever end it is closer to: a
						// ratio under 0.5 picks layer0, otherwise layer1.
						MapLayer next = (ratio < 0.5f) ? layerLink.layer0 : layerLink.layer1;
						if (next != null && next != layer)
							layer = next;
					}
				}
				else if (pending != null)
				{
					ratio = pending.ComputeRatio(bouncy.position);
				} else ratio = 0;
				layerLink = pending;

				if (layerLink != null && layerLink.layer0 != null && layerLink.layer1 != null)
				{
					// Height blends between the two layers' z values, clamped so positions past a
					// link end take that end's height.
					ratio = TheMath.Limit(ratio, 0, 1);
					bouncy.height = TheMath.Lerp(layerLink.layer0.z, layerLink.layer1.z, ratio);
				} else bouncy.height = layer.z;
			} else
			{
				layerLink = null;
				// Flying bodies, and bodies with no layer, drop any link and sit at height zero.
				bouncy.height = 0;
			}
		}

		#endregion

		/// <summary>
		/// Front and Back are a quarter turn from Right, but FrontRight is a third of pi, not a
		/// quarter. For example, AnimDirectionToVector(Front) gives about (0, 1).
		/// </summary>
		public static float AnimDirectionToRadians(AnimDirection dir)
		{
			switch (dir)
			{
			case AnimDirection.Right: 		return 0;
			case AnimDirection.Front: 		return MathHelper.PiOver2;
			case AnimDirection.Left: 		return MathHelper.Pi;
			case AnimDirection.Back: 		return MathHelper.PiOver2 * 3;
			case AnimDirection.FrontRight: 	return MathHelper.Pi / 3;
			case AnimDirection.FrontLeft: 	return MathHelper.Pi * 2 / 3;
			case AnimDirection.BackLeft: 	return MathHelper.Pi * 4 / 3;
			case AnimDirection.BackRight: 	return MathHelper.Pi * 5 / 3;
			}
			return 0;
		}

		public static Vector2 AnimDirectionToVector(AnimDirection dir)
		{
			float angle = AnimDirectionToRadians(dir);
			return new Vector2((float) Math.Cos(angle), (float) Math.Sin(angle));
		}

		public void UpdateAnimation(Dude dude)
		{
			// keep track of previous body action
			BodyAction oldBodyAction = bodyAction;

			// desire moving animation
			if (hasWaypoint && secondsAtRest < 0.25f)
			{
				// Moving holds only while a waypoint exists and the body has not been stuck at
				// rest for 0.25 s or more.
				bodyAction = BodyAction.Moving;
			}

			// desire stopping animation
			else if (bodyAction == BodyAction.Moving && stopAnims != null)
				bodyAction = BodyAction.Stopping;

			// finished with stop animation?
			else if (bodyAction == BodyAction.Stopping)
			{
				// Stopping ends once the current animation is not one of the stop set or has
				// reached its last frame.
				bool stillStopping = ((stopAnims != null) && (stopAnims.FirstIndexOf(a => a.anim == dude.Wiggly.currentAnimation) >= 0))
							  	&& 	 (dude.Wiggly.CurrentAnimationFrameIndex < dude.Wiggly.currentAnimation.FrameCount - 1);

				if (!stillStopping)
					bodyAction = BodyAction.Standing;
			}

			// desire sitting animation?
			else if (dude.isSitting)
				bodyAction = BodyAction.Sitting;

			// revert to standing animation
			else bodyAction = BodyAction.Standing;

			var animSet = GetAnimSet(bodyAction);

			if (animSet == null) return;

			var animLoop = LoopMode.Loop;

			var bestAnim = GetClosestDirectionalAnim(animSet, dude.FaceDirection);

			// Stop animations play once; every other set loops.
			if (bestAnim.anim != null && animSet == stopAnims)
				animLoop = LoopMode.NoLoop;

			if (dude.Wiggly.currentAnimation != bestAnim.anim || dude.Wiggly.flipX != bestAnim.flipX)
			{
				// start animation's first sound event now
				if (stopAnims == null && animSet == standAnims && dude.Wiggly.soundKeyframes != null)
				{
					// Plays the last sound keyframe of the animation still on Wiggly, before
					// PlayNow replaces it. This only happens when switching into the standing set
					// and no stop set exists.
					var 		kf = dude.Wiggly.soundKeyframes.Last();
					Sound.Play(kf.sound, kf.volume, kf.pitch, 0);
				}

				int   	prevIndex = 0;

				// While still moving, the frame index carries over, so a change of direction
				// mid-walk keeps the stride phase.
				if (bodyAction == oldBodyAction && oldBodyAction == BodyAction.Moving)
					prevIndex = dude.Wiggly.CurrentAnimationFrameIndex;

				dude.Wiggly.PlayNow(bestAnim.anim, animLoop, bestAnim.soundKeyframes);
				if (prevIndex > 0)
					dude.Wiggly.CurrentAnimationFrameIndex = prevIndex;
				dude.Wiggly.flipX = bestAnim.flipX;
			}
			else dude.Wiggly.currentAnimationLooping = (animLoop == LoopMode.Loop);

			// Runs on every call, so no queued animation can follow the one chosen here.
			dude.Wiggly.ClearNextAnimation();
		}
	}
}
