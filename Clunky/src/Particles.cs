using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	//	Useful for info
	//	http://www.koonsolo.com/news/dewitters-gdc-particle-system-talk/

	public static class Particles
	{
		private static Random rand = new Random();

		public struct Body
		{
			public Vector3 position;
			public Vector3 velocity;
			public Vector3 accel;
			public float rotation;
			public float rotationalVelocity;
			public float animPhase;
			public float scale;
			public bool flipX;
			public bool flipY;
		}

		public class Cloud
		{
			private Body[] bodies;
			private Vector3 velocity = Vector3.Zero;
			private Box bounds;

			public Animation anim;
			public bool followCamera = true;//	Wraps around the actual screen bounds and not the artificial ones set by object creation (probably).
			private float turbulence;
			private float maxSpin;
			private float secondsElapsed;

			private FloatRectangle animBounds = new FloatRectangle();
			private Vector2 animFrame0Centroid = Vector2.Zero;

			public Cloud( Animation a, Box b, int count, Vector3 vel, float turb, float spin, float minScale )
			{
				bodies = new Body[ count ];
				bounds = b;
				anim = a;
				velocity = vel;
				turbulence = turb;
				maxSpin = spin;

				float twoPi = 2.0f * (float)Math.PI;
				// Starting spread is a tenth of the per-frame turbulence used in Update.
				float maxAccelMod = velocity.Length() * turbulence * 0.1f;
				float maxRotAccelMod = maxSpin * turbulence * 0.1f;
				for ( int i = bodies.Length - 1; i >= 0; i-- )
				{
					var body = new Body();
					body.animPhase = Particles.RandomFloat0To1();//	This will make an inhomogeneous mix of frames at once... but is probably best for randomized clouds.
					// Scale is uniform in [minScale, 1).
					body.scale = minScale + ( 1.0f - minScale ) * Particles.RandomFloat0To1();
					body.rotation = ( spin != 0.0f ) ? Particles.RandomFloat0To1() * twoPi : 0.0f;
					body.position = Particles.RandomPointInBox( b );
					body.velocity = vel + Particles.RandomUnitVector3() * Particles.RandomFloat0To1() * maxAccelMod;
					body.rotationalVelocity = maxRotAccelMod * ( Particles.RandomFloat0To1() * 2.0f - 1.0f );
					body.flipX = ( Particles.rand.Next( 2 ) > 0 );
					body.flipY = ( Particles.rand.Next( 2 ) > 0 );
					bodies[ i ] = body;
				}

				//	Find the screen-space "overall bounds" per frame of this animation, for wrapping purposes:
				if ( anim != null && anim.frameys.Count > 0 )
				{
					Animation.Frame frame = anim.frameys[ 0 ];
					int height = frame.croppedSourceArea.Height;
					int width = frame.croppedSourceArea.Width;
					int area = height * width;

					//	Calculate frame0's center of mass so we can flip elegantly later
					Color[] pixels = new Color[ area ];
					anim.sourceTexture.texture.XnaTexture2D.GetData( 0, frame.croppedSourceArea.ToXnaRectangle(), pixels, 0, area );
					int pixelCount = 0;
					int sumY = 0;
					int sumX = 0;
					for ( int y = 0; y < height; y++ )
					{
						for ( int x = 0; x < width; x++ )
						{
							// Only pixels with alpha above 128 count toward the centroid.
							if ( pixels[ x + y * width ].A > 128 )//	Note: alpha values between 128? whatever. We'll err on the side of assuming pixel is part of the cloud.
							{
								sumY += y;
								sumX += x;
								pixelCount++;
							}
						}
					}
					pixels = null;//	free memory
					// With no opaque pixels the centroid stays at zero.
					if ( pixelCount > 0 )
					{
						animFrame0Centroid.X = (float)sumX / (float)pixelCount;
						animFrame0Centroid.Y = (float)sumY / (float)pixelCount;
					}

					//	Calculate bounds
					animBounds = frame.croppedSourceArea.ToFloatRectangle();
					// Bounds are expressed relative to the animation's local origin so all frames
					// share one space.
					animBounds.Offset( ( frame.topLeftToCroppedTopLeft - anim.topLeftToLocalOrigin - frame.croppedSourceArea.TopLeft ).ToVector2() );
					for ( int n = 1; n < anim.frameys.Count; n++ )
					{
						frame = anim.frameys[ n ];
						var frameBounds = frame.croppedSourceArea;
						frameBounds.Offset( frame.topLeftToCroppedTopLeft - anim.topLeftToLocalOrigin - frame.croppedSourceArea.TopLeft );
						animBounds.ExpandToContain( frameBounds.ToFloatRectangle() );
					}
				}
			}
			public void Update( float dt )
			{
				if ( followCamera )
				{
					float zEnter = bounds.MinZ;
					float zLeave = bounds.MaxZ;
					bounds.corner0 = Camera.PixelToWorld( TheGraphics.ViewportBounds.corner0.ToVector2(), zEnter );
					bounds.corner1 = Camera.PixelToWorld( TheGraphics.ViewportBounds.corner1.ToVector2(), zLeave );
					// The camera box is widened by a quarter of its span on each side in X and Y,
					// so clouds wrap out of sight instead of popping at the screen edge.
					Vector3 padDist = ( bounds.corner1 - bounds.corner0 ) * 0.25f;
					padDist.Z = 0.0f;
					bounds.corner0 -= padDist;
					bounds.corner1 += padDist;
				}

				float oldSec = secondsElapsed;
				secondsElapsed += dt;
				// dt * 0.5 is the blend rate: at 60 fps each frame keeps about 99.2% of the old
				// spin and acceleration.
				float velMod = dt * 0.5f;
				float velMod2 = 1.0f - velMod;
				float maxAccelMod = velocity.Length() * turbulence;
				float maxRotAccelMod = maxSpin * turbulence;
				float boxSpanX = bounds.SpanX;
				float boxSpanY = bounds.SpanY;
				float boxSpanZ = bounds.SpanZ;

				// Frame bounds in pixels converted to a Z distance; used below to keep the whole
				// cloud inside the Z limits.
				float minZHackX = animBounds.corner0.Y / Camera.TileZAxisScreen.Y * 0.5f;
				float minZHackY = animBounds.corner1.Y / Camera.TileZAxisScreen.Y * 0.5f;

				int animFrameCount = anim.FrameCount;
				float currentFrameFloat = secondsElapsed * anim.framesPerSec;
				float oldFrameFloat = oldSec * anim.framesPerSec;
				int frame0Width = anim.frameys[ 0 ].croppedSourceArea.Width;
				int frame0Height = anim.frameys[ 0 ].croppedSourceArea.Height;

				for ( int i = bodies.Length - 1; i >= 0; i-- )
				{
					Body body = bodies[ i ];
					body.rotationalVelocity = velMod2 * body.rotationalVelocity + velMod * maxRotAccelMod * ( Particles.RandomFloat0To1() * 2.0f - 1.0f );
					body.accel = velMod2 * body.accel + velMod * ( velocity + Particles.RandomUnitVector3() * Particles.RandomFloat0To1() * maxAccelMod );
					body.velocity = body.velocity * ( 1.0f - dt ) + body.accel * dt;
					body.position = body.position + body.velocity * dt;
					// Rotation is set from this frame's spin only, not accumulated.
					body.rotation = body.rotationalVelocity * dt;

					// animPhase offsets each body's start by a fraction of the loop; e.g. phase
					// 0.5 with 8 frames starts 4 frames in.
					int frameIndex = (int)( currentFrameFloat + body.animPhase * animFrameCount ) % animFrameCount;
					int oldFrameIndex = (int)( oldFrameFloat + body.animPhase * animFrameCount ) % animFrameCount;

					//	Add increment "flipflops" when there's an animation phase loop (a lot for smoother turbulence):
					if ( frameIndex == 0 && oldFrameIndex != frameIndex )
					{
						switch ( Particles.rand.Next( 3 ) ) // nothing, flipX, flipY
						{
							case 0:
								break;
							case 1:
								body.flipX = !body.flipX;
								int centerX = (int)animFrame0Centroid.X;
								int numerator = frame0Width - centerX;
								// Shifts the body by half the change of centroid distance from the
								// frame centre, scaled to screen pixels, so the flipped cloud
								// stays over the same spot.
								int newCenterDist = body.flipX ? numerator - centerX : centerX - numerator;
								float pixelsExpectedOffset = newCenterDist * 0.5f * body.scale;
								float offsetDist = pixelsExpectedOffset / Camera.TileXAxisScreenNoZoom.X;
								body.position.X -= offsetDist;
								break;
							case 2:
								body.flipY = !body.flipY;
								// Reuses the X locals for the Y axis.
								centerX = (int)animFrame0Centroid.Y;
								numerator = frame0Height - centerX;
								newCenterDist = body.flipY ? numerator - centerX : centerX - numerator;
								pixelsExpectedOffset = newCenterDist * 0.5f * body.scale;
								offsetDist = pixelsExpectedOffset / Camera.TileYAxisScreenNoZoom.Y;
								body.position.Y -= offsetDist;
								break;
						}
					}

					//	boxwrap X
					if ( body.position.X < bounds.corner0.X )
					{
						// Adds whole spans plus 0.999 of one; e.g. 2.5 spans below the box moves
						// up 2.999 spans, landing just inside the far side.
						body.position.X += ( (int)( ( bounds.corner0.X - body.position.X ) / boxSpanX ) + 0.999f ) * boxSpanX;
					}
					else
						if ( body.position.X > bounds.corner1.X )
						{
							body.position.X -= ( (int)( ( body.position.X - bounds.corner1.X ) / boxSpanX ) + 0.999f ) * boxSpanX;
						}

					//	boxwrap Y
					if ( body.position.Y < bounds.corner0.Y )
					{
						body.position.Y += ( (int)( ( bounds.corner0.Y - body.position.Y ) / boxSpanY ) + 0.999f ) * boxSpanY;
					}
					else
						if ( body.position.Y > bounds.corner1.Y )
						{
							body.position.Y -= ( (int)( ( body.position.Y - bounds.corner1.Y ) / boxSpanY ) + 0.999f ) * boxSpanY;
						}

					//	softwall Z
					//	Please note that this hack does not handle all cases
					//	but every possible solution I came up with would do an inordinate amount of math
					//	so just know there are still edge cases this can't handle well (for slope-adjacent clouds)
					//	(The reason for this is we only know the transparency of the image in source-space, and there is no accurate mapping to what the
					//	bounds are in a slopey world-space while rendered. Sad!)
					float hackX = minZHackX * body.scale;//	These ones help us avoid "half a cloud" when we hit the invisible wall.
					float hackY = minZHackY * body.scale;

					//	Might also want an alpha fade-out... but the way most clouds are drawn means that wouldn't work well.
					if ( body.position.Z + hackY < bounds.corner0.Z )
					{
						body.position.Z = bounds.corner0.Z - hackY;
					}
					else if ( body.position.Z + hackX > bounds.corner1.Z )
					{
						body.position.Z = bounds.corner1.Z - hackX;
					}

					bodies[ i ] = body;
				}
			}

			public void Draw()
			{
				int animFrameCount = anim.FrameCount;
				float fractionalFrame = secondsElapsed * anim.framesPerSec;
				var colorWhite = Color.White;
				var drawAtWorldPos = Vector2.Zero;
				var scaleVector = Vector2.Zero;
				var normalLerpVector = Vector3.UnitY;
				foreach ( Particles.Body body in bodies )
				{
					// Must use the same frame formula as Update so the flip check matches the
					// drawn frame.
					int frameIndex = (int)( fractionalFrame + body.animPhase * animFrameCount ) % animFrameCount;
					Vector2 screenPos = Camera.WorldToPixel( body.position );
					// Truncated to whole pixels so sprites do not shimmer between pixel positions.
					drawAtWorldPos.X = (int)screenPos.X;
					drawAtWorldPos.Y = (int)screenPos.Y;
					scaleVector.X = ( body.scale * Camera.Zoom * 0.5f );
					scaleVector.Y = scaleVector.X;

					anim.DrawFrameInWorld( frameIndex, drawAtWorldPos, scaleVector, colorWhite, 1.0f, normalLerpVector, body.position.Y, body.flipX, body.flipY, true, IsoRender.ShadowMode.Default );
				}
			}
		}

		public static void Init()
		{
			clouds = new List<Cloud>();
		}

		public static void Update()
		{
			float dt = Game.FrameDeltaTime;

			foreach ( Cloud cloud in clouds )
			{
				cloud.Update( dt );
			}
		}

		public static void Draw()
		{
			foreach ( Cloud cloud in clouds )
			{
				cloud.Draw();
			}
		}

		public static float RandomFloat0To1()
		{
			//	It's inclusive of 0 but not 1
			return (float)rand.NextDouble();
		}

		public static Vector3 RandomUnitVector3()
		{
			Vector3 vec = new Vector3( RandomFloat0To1() * 2.0f - 1.0f, RandomFloat0To1() * 2.0f - 1.0f, RandomFloat0To1() * 2.0f - 1.0f );
			float mag = vec.Length();
			if ( mag > 0.0001f )
			{
				return vec / mag;
			}
			else
				return Vector3.UnitX;
		}

		public static Vector3 RandomPointInBox( Box b )
		{
			return new Vector3( RandomFloat0To1() * b.SpanX, RandomFloat0To1() * b.SpanY, RandomFloat0To1() * b.SpanZ )
				+ b.corner0;
		}

		public static List<Cloud> clouds = null;

		public static void Clear()
		{
			foreach ( Cloud cloud in clouds )
			{
				// Releases each cloud's animation before the list is emptied.
				AnimDepot.ReleaseAnim( ref cloud.anim );
			}
			clouds.Clear();
		}
	}
}
