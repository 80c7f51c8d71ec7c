/*
 * Turns player input into a velocity with fast acceleration and a soft top speed, working in
 * unzoomed screen offsets and returning world XY plus the player's unchanged Z.
 */
using System;
using System.Linq;

namespace Clunky
{
	public class MeatboyPropulsion : Player.IPropulsion
	{
		float accelerationMagnitude = 400;
		float breakTime = 0.05f;
		float maxSpeed = 10;

		public virtual Vector3 ComputeVelocity(Player player)
		{
			float dt = Game.FrameDeltaTime;

			Vector2 pv = Camera.WorldOffsetToViewNoZoom(new Vector3(player.playerVelocity.X, player.playerVelocity.Y, 0));

			// to break
			Vector2 break_ = Vector2.Zero;
			// Brakes an axis when there is no input on it or the input opposes the motion. Because
			// the deceleration is -v/breakTime, a 0.0125 s frame removes a quarter of that axis's
			// speed.
			if (player.playerInput.X * pv.X <= 0)
				break_.X = -pv.X / breakTime;
			if (player.playerInput.Y * pv.Y <= 0)
				break_.Y = -pv.Y / breakTime;

			// to accelerate
			IntVector2 tileXAxis =  Camera.TileXAxisScreenNoZoom;
			// The acceleration on each screen axis scales with the largest tile-axis component on
			// that axis.
			Vector2 xyMag =  new Vector2(Math.Max(Math.Abs(tileXAxis.X), Math.Abs(Camera.TileYAxisScreenNoZoom.X)), Math.Max(Math.Abs(Camera.TileXAxisScreenNoZoom.Y), Math.Abs(Camera.TileYAxisScreenNoZoom.Y)))
				  			* accelerationMagnitude;
			Vector2 a     = new Vector2(xyMag.X * player.playerInput.X, xyMag.Y * player.playerInput.Y) + break_;

			// get new speed
			Vector2 nv = pv + a * dt;

			// limit speed
			Vector2 nvInWorldOffsets = Camera.ViewOffsetNoZoomToWorldXyOffset(nv);
			float nvInWorldOffsetsLength = nvInWorldOffsets.Length();
			// Limiting starts at 90% of maxSpeed. A speed of 9.5 gives a ratio of 0.5 and becomes
			// 9.75, while 12 gives a ratio of 1 and becomes 10.
			float ratio = TheMath.Limit((nvInWorldOffsetsLength - maxSpeed * 0.9f) / (maxSpeed * 0.1f), 0f, 1f);

			if (ratio > 0)
			{
				float limitedSpeed = TheMath.Lerp(nvInWorldOffsetsLength, maxSpeed, ratio);
				nvInWorldOffsets = Vector2.GetNormalized(nvInWorldOffsets) * limitedSpeed;
			}

			var ret = new Vector3(nvInWorldOffsets.X, nvInWorldOffsets.Y, player.playerVelocity.Z);
			return ret;
		}
	}
}
