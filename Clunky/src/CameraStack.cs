/*
 * Keeps one active camera plus a list of standby cameras, and forwards per-frame Update, Start and
 * Cut calls only to the active one. GotoCamera pushes the current camera onto the list and starts
 * the new one. RetireCamera drops a camera, and if it was active, restores and restarts the most
 * recently pushed one. Init must run first, since the list is null until then. ManualCam springs
 * its focus toward a keyboard-driven velocity, and DebugDraw outlines the follow camera's bounds.
 */
using System;
using Microsoft.Xna.Framework.Input;
using System.Linq;

namespace Clunky
{
	public static class CameraStack
	{
		public static ICamera Cam
		{
			get { return theActiveCam; }
		}

		public static void Init()
		{
			// Calling Init again discards all standby cameras but leaves the active camera in
			// place.
			previousCams = new System.Collections.Generic.List<ICamera>();
		}

		public static void Update()
		{
			// The active camera is null before the first GotoCamera and after the last camera is
			// retired.
			if (theActiveCam != null)
				theActiveCam.Update();
		}

		#region Camera Choice

		public static bool IsCameraStandingBy(ICamera cam)
		{
			return previousCams.Contains(cam);
		}

		public static void GotoCamera(ICamera cam)
		{
			if (cam == null)
				return;
			else if (theActiveCam != cam)
			{
				// Taking cam out of standby before pushing the old camera keeps it from being both
				// active and standing by.
				previousCams.Remove(cam);

				if (theActiveCam != null)
					previousCams.Add(theActiveCam);
				theActiveCam = cam;

				if (cam != null)
					cam.Start();
			}
		}

		public static void RetireCamera(ICamera cam)
		{
			if (cam == null)
				return;
			else if (theActiveCam == cam)
			{
				// Standby acts as a stack: after Goto A, B, C, the list is [A, B] with C active,
				// and retiring C makes B active with [A] left.
				if (previousCams.Count > 0)
				{
					theActiveCam = previousCams.Last();
					previousCams.RemoveAt(previousCams.Count - 1);
					theActiveCam.Start();
				}
				else
					theActiveCam = null;
			}
			else
				previousCams.Remove(cam);
		}

		public static void RestartActiveCamera()
		{
			if (theActiveCam != null)
				theActiveCam.Start();
		}

		public static void CutToActiveCamera()
		{
			if (theActiveCam != null)
				theActiveCam.Cut();
		}

		private static ICamera theActiveCam;
		private static System.Collections.Generic.List<ICamera> previousCams;

		#endregion

		public class ManualCam : ICamera
		{
			public Vector3 FocusPosition
			{
				get { return focusPosition; }
				set { focusPosition = value; }
			}

			public override void Update()
			{
				float dt = Game.FrameDeltaTime;

				Vector3 desiredFocusVelocity = Vector3.Zero;
				if (allowKeyboardMovement)
				{
					Vector2 keyStickMove = Vector2.Zero;
					KeyboardState kb = KeyboardState.GetCurrent();
					if (kb.IsKeyDown(Keys.Up) || kb.IsKeyDown(Keys.W))
						keyStickMove.Y -= 1.0f;
					if (kb.IsKeyDown(Keys.Down) || kb.IsKeyDown(Keys.S))
						keyStickMove.Y += 1.0f;
					if (kb.IsKeyDown(Keys.Left) || kb.IsKeyDown(Keys.A))
						keyStickMove.X -= 1.0f;
					if (kb.IsKeyDown(Keys.Right) || kb.IsKeyDown(Keys.D))
						keyStickMove.X += 1.0f;
					// Normalizing gives diagonal key presses the same speed as a single key.
					if (keyStickMove.LengthSquared() > 0)
						keyStickMove.Normalize();
					keyStickMove = Camera.ViewOffsetNoZoomToWorldXyOffset(keyStickMove);
					// The view-to-world conversion can change the length, so it is renormalized,
					// skipping near-zero vectors.
					if (keyStickMove.LengthSquared() > float.Epsilon)
						keyStickMove.Normalize();
					desiredFocusVelocity = Vector3.FromXyAndZ(keyStickMove * desiredMoveSpeed, 0);
				}

				// Spring
				float springFrac = Math.Min(dt * springK, 1);
				// With springK 10 and dt 0.016, velocity closes 16% of the gap each frame; the
				// clamp to 1 stops overshoot on long frames.
				focusVelocity += (desiredFocusVelocity - focusVelocity) * springFrac;
				// Zeroing Z keeps focus movement in the XY plane.
				focusVelocity.Z = 0;

				focusPosition += focusVelocity * dt;
				Camera.WorldPosition = focusPosition;
			}

			public Vector3 focusPosition = Vector3.Zero;
			public Vector3 focusVelocity = Vector3.Zero;
			public float springK = 10.0f;
			public float desiredMoveSpeed = 20;
			public bool allowKeyboardMovement = false;
		}

		#region Debug

		public static bool debugDrawCameraBounds = false;
		public static void DebugDraw()
		{
			if (!debugDrawCameraBounds)
				return;

			{
				FloatRectangle camViewBounds;
				
				// Screen space
				if (FollowPlayerCam.ComputeCameraViewBounds(out camViewBounds, false))
				{
					FloatRectangle camBoxAsScreen = Camera.LocalViewBoundsToScreen(camViewBounds, Vector3.Zero);
					camBoxAsScreen.FixOrder();
					// Widening to at least one pixel keeps a degenerate box visible.
					camBoxAsScreen.corner1.X = Math.Max(camBoxAsScreen.corner1.X, camBoxAsScreen.corner0.X + 1);
					camBoxAsScreen.corner1.Y = Math.Max(camBoxAsScreen.corner1.Y, camBoxAsScreen.corner0.Y + 1);
					GUI.DrawRectOutline(GUI.theSpriteBatch, camBoxAsScreen, 2, Color.Yellow);
				}
				
				// Expected world boundary
				FloatRectangle worldXyViewBounds;
				if (FollowPlayerCam.ComputeCameraWorldXYBounds(out worldXyViewBounds, false))
				{
					FloatRectangle worldBoxAsScreen = new FloatRectangle(
						Camera.WorldToPixel(Vector3.FromXyAndZ(worldXyViewBounds.corner0, 0)),
						Camera.WorldToPixel(Vector3.FromXyAndZ(worldXyViewBounds.corner1, 0)));
					worldBoxAsScreen.FixOrder();
					worldBoxAsScreen.corner1.X = Math.Max(worldBoxAsScreen.corner1.X, worldBoxAsScreen.corner0.X + 1);
					worldBoxAsScreen.corner1.Y = Math.Max(worldBoxAsScreen.corner1.Y, worldBoxAsScreen.corner0.Y + 1);
					GUI.DrawRectOutline(GUI.theSpriteBatch, worldBoxAsScreen, 2, Color.Red);
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// Start and Cut default to doing nothing; only Update must be provided.
	/// </summary>
	public abstract class ICamera
	{
		public virtual void Start() { }
		public virtual void Cut() { }
		public abstract void Update();
	}
}
