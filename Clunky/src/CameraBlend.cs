/*
 * Interpolates camera position and zoom from the camera's state at Start toward a destination. The
 * blend rate caps world and zoom travel per second within fixed time limits. Update advances the
 * blend each frame and returns the eased values, and Cut ends the blend at once.
 */
using System;

namespace Clunky {
	public class CameraBlend {
		public float startZoom = 1;
		public Vector3 startPosition = Vector3.Zero;
		public float blendT = 0;
		private float blendSpeed = 1;
		
		public static bool debugRenderCameraBlends = false;
		DebugGraph debugGraph = new DebugGraph(0, 1);

		public float maxCameraDistPerSecond = 7;
		public float maxZoomDistPerSecond = 0.25f;
		public float minSecondsToBlend = 0.5f;
		public float maxSecondsToBlend = 1.5f;

		public void Start(Vector3 destPos, float destZoom) {
			startZoom = Camera.Zoom;
			startPosition = Camera.WorldPosition;
			blendT = 0;

			float averageZoom = (startZoom + destZoom) * 0.5f;
			float minSpeed = 1 / maxSecondsToBlend;
			float maxSpeed = 1 / minSecondsToBlend;
			float worldDist = (startPosition - destPos).Length() * averageZoom;
			float distPerCorrectedDist = Math.Abs(startZoom - destZoom);
			// For example, 14 units at average zoom 1 give 7/14 = 0.5 per second, and a zero
			// distance falls back to the fastest rate.
			float blendSpeedForCameraDist = worldDist > float.Epsilon ? maxCameraDistPerSecond / worldDist : maxSpeed;
			float blendSpeedForZoom = distPerCorrectedDist > float.Epsilon ? maxZoomDistPerSecond / distPerCorrectedDist : maxSpeed;
			blendSpeed = Math.Min(blendSpeedForCameraDist, blendSpeedForZoom);
			// The slower of the two rates wins, then the clamp keeps it between 1/1.5 and 1/0.5
			// per second, so a blend lasts 0.5 to 1.5 seconds. In the example above, 0.5 becomes
			// about 0.667.
			blendSpeed = TheMath.Limit(blendSpeed, minSpeed, maxSpeed);
			debugGraph.Clear();
		}

		public void Update(Vector3 destPos, float destZoom, out Vector3 position, out float zoom) {
			if (blendT >= 1) {
				blendT = 1;
				zoom = destZoom;
				position = destPos;
				return;
			}
			blendT = TheMath.Limit(blendT + blendSpeed * Game.FrameDeltaTime, 0, 1);
			if (Script.isSkipping) {
				blendT = 1;
			}
			float blend = TheMath.SmoothQuadratic(blendT);
			zoom = TheMath.Lerp(startZoom, destZoom, blend);
			position = Vector3.Lerp(startPosition, destPos, blend);
			if (debugRenderCameraBlends) {
				float dp = destPos.X - startPosition.X;
				// Sampling is skipped when X barely changes, which avoids dividing by a near-zero
				// delta.
				if (Math.Abs(dp) > 0.01f) {
					debugGraph.Sample((Camera.WorldPosition.X - startPosition.X) / dp);
					debugGraph.Draw();
				}
			}
		}

		public void Cut() {
			blendT = 1;
		}
	}
}
