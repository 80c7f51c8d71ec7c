/*
 * Draws a chariot that seats up to two characters at fixed offsets and renders its body in two
 * layers around them. OnSpawn starts it fully faded, and Draw renders nothing until fade rises
 * above zero. PlaceOccupant moves a character to its seat and lifts its draw plane so it falls
 * between the chariot's back layer and its front layer.
 */
using Clunky;
using ClunkyColor = Clunky.Color;

namespace TheGame
{
	public class Chariot : Thing
	{
		public static readonly float yPlaneIncrement = 0.01f;
		public static readonly float maxOccupants = 2f;

		public Chariot(ChariotTemplate templ)
		{
			this.spawnTemplate = templ;
			this.name = this.spawnTemplate.name;
		}

		public override void OnSpawn(SpawnPoint spawnPoint)
		{
			base.OnSpawn(spawnPoint);
			this.CutToFadeValue(0);
		}

		public Vector3 GetOccupantOffset(int index)
		{
			switch (index)
			{
				case 0:
					return new Vector3(-0.75f, 0, 3f);
				case 1:
					return new Vector3(1f, 0, 3f);
				default:
					// Indices other than 0 and 1 put the character at the chariot's own position.
					return Vector3.Zero;
			}
		}

		public void PlaceOccupant(int index, Dude dude)
		{
			Vector3 tPos = Position + GetOccupantOffset(index);
			dude.Position = tPos;
			// Seat 0 draws at +0.01 and seat 1 at +0.02 above the chariot's plane, both below the
			// front layer at +0.03.
			dude.SetCustomDrawPlane(GetDrawPlaneY() + ((index + 1) * yPlaneIncrement), false);
			dude.isSitting = true;
			dude.isFlying = true;
			dude.FaceDirection = FaceDirection;
			dude.ClearDestination();;
		}

		public override void Draw()
		{
			base.Draw();

			if (fade > float.Epsilon)
			{
				Locomotion.DirectionalAnim layer0Stuff = Locomotion.GetClosestDirectionalAnim(ChariotTemplate.layer0PartialSet, FaceDirection);
				Locomotion.DirectionalAnim layer1Stuff = Locomotion.GetClosestDirectionalAnim(ChariotTemplate.layer1PartialSet, FaceDirection);

				Vector2 drawPos = Camera.WorldToPixel(this.Position);
				float scaleMod = (0.5f) * Camera.Zoom;
				Vector2 scale = new Vector2(scaleMod, scaleMod);

				ClunkyColor tint = ClunkyColor.White;
				Vector3 axis = Vector3.UnitY;
				float basePlaneY = GetDrawPlaneY();

				// Nothing is drawn unless both layers have an animation for the current facing.
				if (layer0Stuff.anim != null && layer1Stuff.anim != null)
				{
					layer0Stuff.anim.DrawFrameInWorld(0, drawPos, scale, tint, fade, axis,
						basePlaneY, layer0Stuff.flipX, false, false);

					// The front layer sits (2 + 1) × 0.01 = 0.03 above the base plane, higher than
					// either seated character.
					layer1Stuff.anim.DrawFrameInWorld(0, drawPos, scale, tint, fade, axis,
						basePlaneY + ((maxOccupants+1) * yPlaneIncrement), layer1Stuff.flipX, false, false);
				}
			}
		}
	}
}
