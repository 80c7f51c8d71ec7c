/*
 * A camera that fits a set of things inside a screen-space frame. Recompute turns their positions
 * and unzoomed draw bounds into a target focus, zoom and view bounds through ComputeFramedCamera.
 * Update feeds that target to a CameraBlend every frame and writes the blended result into the
 * global Camera. Start begins the blend and Cut skips it. Calling Recompute again retargets the
 * camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Clunky
{
	public class FramedCam : ICamera
	{
		public FloatRectangle frame = new FloatRectangle();
		public Vector2 focusPos = Vector2.Zero;
		public float zoom = 1;
		public float minZoom = 0.5f;
		public float maxZoom = 1.25f;

		CameraBlend blend = new CameraBlend();
		public FloatRectangle targetViewBounds = new FloatRectangle();

		public FramedCam(FloatRectangle screenSpaceFrame, IEnumerable<Thing> things)
		{
			this.frame = screenSpaceFrame;
			Recompute(things);
		}

		/// <summary>
		/// Positions come from thingPositions rather than from the things themselves, and the two
		/// lists are paired by index. Only the things' draw bounds are read.
		/// </summary>
		public FramedCam(FloatRectangle screenSpaceFrame, List<Thing> things, List<Vector3> thingPositions)
		{
			this.frame = screenSpaceFrame;
			Recompute(things, thingPositions);
		}

		public override void Start()
		{
			base.Start();

			blend.Start(Vector3.FromXyAndZ(focusPos, 0), zoom);
		}

		public override void Update()
		{
			Vector3 pos = Vector3.FromXyAndZ(focusPos, 0);
			float z = zoom;
			Vector3 reportPos = pos;
			blend.Update(pos, zoom, out reportPos, out z);
			Camera.Zoom = z;
			Camera.WorldPosition = reportPos;
		}

		public override void Cut()
		{
			base.Cut();

			blend.Cut();
			Camera.Zoom = zoom;
			Camera.WorldPosition = Vector3.FromXyAndZ(focusPos, 0);
		}

		public void Recompute(IEnumerable<Thing> things)
		{
			ComputeFramedCamera(frame,
				new List<Vector3>(things.Select((Thing th) => { return th.Position; })),
				new List<FloatRectangle>(things.Select((Thing th) => { return th.GetLocalDrawBoundsNoZoom(); })),
				minZoom, maxZoom, out focusPos, out zoom, out targetViewBounds);
		}

		public void Recompute(List<Thing> things, List<Vector3> thingPositions)
		{
			ComputeFramedCamera(frame,
				thingPositions,
				new List<FloatRectangle>(things.Select((Thing th) => { return th.GetLocalDrawBoundsNoZoom(); })),
				minZoom, maxZoom, out focusPos, out zoom, out targetViewBounds);
		}

		public bool IsBlendDone()
		{
			return (blend.blendT >= 1);
		}

		public FloatRectangle CurrentTargetScreenBounds
		{
			// Projects the target bounds through the global Camera as it is at the moment of the
			// call.
			get { return Camera.LocalViewBoundsToScreen(targetViewBounds, Vector3.Zero); }
		}
		public FloatRectangle FinalTargetScreenBounds
		{
			get
			{
				// Gives where the target bounds land once the blend is done. They are scaled by
				// the final zoom and shifted so that focusPos, projected along the tile axes, sits
				// at the viewport centre.
				FloatRectangle bounds = new FloatRectangle(targetViewBounds.corner0 * zoom, targetViewBounds.corner1 * zoom);

				Vector2 xAxis, yAxis;
				xAxis = Camera.TileXAxisScreenNoZoom.ToVector2() * zoom;
				yAxis = Camera.TileYAxisScreenNoZoom.ToVector2() * zoom;
				Vector2 focusOffset, targetOffset, offsetToTarget;

				focusOffset = xAxis * focusPos.X + yAxis * focusPos.Y;
				targetOffset = TheGraphics.ViewportBounds.Center.ToVector2();
				offsetToTarget = targetOffset - focusOffset;
				bounds.Offset(offsetToTarget);

				return bounds;
			}
		}

		public static bool ComputeFramedCamera(FloatRectangle frame,
			List<Vector3> objectPositions, List<FloatRectangle> objectViewBoundsNoZoom, float zoomMin, float zoomMax,
			out Vector2 focusPos, out float zoom, out FloatRectangle viewBounds)
		{
			// Pairs beyond the shorter list are ignored. With no pairs, the outputs are zero
			// bounds, zero focus and zoom 1, and the method returns false.
			int numObjects = Math.Min(objectPositions.Count, objectViewBoundsNoZoom.Count);

			if (numObjects <= 0) { viewBounds = FloatRectangle.Zero; focusPos = Vector2.Zero; zoom = 1; return false; }

			//Compute view offsets.
			Vector2 start = Camera.WorldOffsetToViewNoZoom(objectPositions.First()) + objectViewBoundsNoZoom.First().corner0;
			// Seeded from the first object's corner so that the union does not also take in the
			// origin.
			viewBounds = new FloatRectangle(start, start);

			for (int i = 0; i < numObjects; i++)
			{
				FloatRectangle objectViewBounds = objectViewBoundsNoZoom[i];
				objectViewBounds.Offset(Camera.WorldOffsetToViewNoZoom(objectPositions[i]));
				viewBounds.ExpandToContain(objectViewBounds);
			}

			//Compute zoom.
			float viewBoundsExpandedWidth = viewBounds.Width + frame.Width * 0.1f;
			float viewBoundsExpandedHeight = viewBounds.Height + frame.Height * 0.1f;
			float zoomX = (viewBoundsExpandedWidth > 0.001f) ? frame.Width / viewBoundsExpandedWidth : zoomMax;
			float zoomY = (viewBoundsExpandedHeight > 0.001f) ? frame.Height / viewBoundsExpandedHeight : zoomMax;
			float rawZoom = Math.Min(zoomX, zoomY);
			zoom = TheMath.Limit(rawZoom, zoomMin, zoomMax);

			//Compute focus.
			Vector2 viewBoundsOffsetFromTarget = (frame.Center - TheGraphics.ViewportBounds.Center.ToVector2()) / zoom;
			focusPos = Camera.ViewOffsetNoZoomToWorldXyOffset(viewBounds.Center - viewBoundsOffsetFromTarget);

			//Clamp the camera to the allowed level bounds.
			//Hack: Temporarily set the camera zoom so we can reuse code.  Need to do this because the FollowPlayerCam
			//	assumes that the camera is in the position it's checking.
			FloatRectangle levelBounds;
			// The old zoom is restored right after the check, so the call leaves the live camera's
			// zoom unchanged.
			float prevZoom = Camera.Zoom;
			Camera.Zoom = zoom;
			{
				bool allowClamping = FollowPlayerCam.ComputeCameraWorldXYBounds(out levelBounds, false);
				if (allowClamping)
					focusPos = levelBounds.GetClamped(focusPos);
			}
			Camera.Zoom = prevZoom;

			return true;
		}

		public void DebugDraw()
		{
			// Magenta shows the frame, white the current target bounds, and cyan the final target
			// bounds.
			GUI.DrawRectOutline(GUI.theSpriteBatch, frame, 3, Color.Magenta, 0.999f);
			GUI.DrawRectOutline(GUI.theSpriteBatch, CurrentTargetScreenBounds, 1, Color.White, 1);
			GUI.DrawRectOutline(GUI.theSpriteBatch, FinalTargetScreenBounds, 1, Color.Cyan, 1);
		}
	}
}
