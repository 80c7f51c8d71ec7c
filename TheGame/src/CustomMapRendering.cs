/*
 * Animates ordinary map parts at draw time with custom draw modes: swaying, bobbing, drifting
 * mist, scrolling textures and shaking, all computed from the game clock and the part's world
 * location. Init registers one instance of each mode with Clunky.MapDraw, which then calls a
 * mode's Draw with the part, frame and screen placement. Update must run once per frame to advance
 * the shared pavementScrollTime. Both the pavement scroll and the cart shake read that time, so
 * pavementScrollRate speeds them up or slows them down together. The two seesaw modes share
 * GetSeesawAngleRadians, so both halves tilt in step.
 */
using System;
using Clunky;
using static Clunky.Model;

namespace TheGame {
	public static class CustomMapRendering {

		/// <summary>
		/// Registers one instance of each of the ten modes. No mode keeps per-part state, so one
		/// instance serves every part that uses it.
		/// </summary>
		public static void Init() {
			Clunky.MapDraw.customDrawModes.Add(new SwingingObjectDraw());
			Clunky.MapDraw.customDrawModes.Add(new SwingingLanternDraw());
			Clunky.MapDraw.customDrawModes.Add(new DinoNeckDraw());
			Clunky.MapDraw.customDrawModes.Add(new DinoTailDraw());
			Clunky.MapDraw.customDrawModes.Add(new MistDraw());
			Clunky.MapDraw.customDrawModes.Add(new SkyScrollDraw());
			Clunky.MapDraw.customDrawModes.Add(new PavementScrollDraw());
			Clunky.MapDraw.customDrawModes.Add(new CartShakeDraw());
			Clunky.MapDraw.customDrawModes.Add(new SeesawDrawR());
			Clunky.MapDraw.customDrawModes.Add(new SeesawDrawL());
		}

		/// <summary>
		/// Scroll time advances by frame seconds times pavementScrollRate. A rate of 2 doubles both
		/// scroll and shake speed, and a rate of 0 freezes both.
		/// </summary>
		public static void Update() {
			pavementScrollTime += Clunky.Game.Clock.DeltaTime.TotalSeconds * pavementScrollRate;

			// This just keeps the number from being too big - we don't wanna lose float accuracy
			if (pavementScrollTime > 10000d) {
				// The check is on scaled time, so at rate 1 the wrap happens after 10000 seconds.
				pavementScrollTime = 0d;
			}
		}

		/// <summary>
		/// Seconds multiplied by the rate. PavementScrollDraw uses it for the texture phase and
		/// CartShakeDraw for the shake phase.
		/// </summary>
		public static double pavementScrollTime = 0d;
		/// <summary>
		/// Public multiplier on pavement time. CartShakeDraw also squares it for shake strength, so
		/// 1 gives 0.25 and 2 gives 1.
		/// </summary>
		public static double pavementScrollRate = 1d;

		public class SwingingObjectDraw : Clunky.MapDraw.ICustomDraw {
			public string Name { get { return "Swinging Object"; } }

			/// <summary>
			/// Rotates the frame about the horizontal middle of the bounds' corner0 Y edge, so the
			/// part swings from that edge.
			/// </summary>
			public void Draw(Model.Part part, IntVector3 worldLocation, int frameIndex, Vector2 screenOrigin, Vector2 scale, float fade, Vector3 planeNormal, float planeDist, bool flipX, bool flipY, IsoRender.ShadowMode shadowMode) {
				var bounds = part.defaultWiggle.GetDrawBounds(frameIndex, screenOrigin, scale, false, false, false, false);
				var pivot = new Vector2((bounds.corner0.X + bounds.corner1.X) * 0.5f, bounds.corner0.Y);

				// Summing the world coordinates gives each placement its own phase, so neighbours
				// don't swing in unison. Adjacent cells differ by one radian.
				var offset = worldLocation.X + worldLocation.Y + worldLocation.Z;
				// Cos in [-1, 1] is scaled by 0.02π and shifted by -0.01π. This gives an angle
				// from -0.03π (cos -1) to 0.01π (cos 1), so the swing leans further one way. The
				// factor 4 on time gives a period of about 1.57 seconds.
				var angle = (float)(Math.Cos(Game.CurrentTime * 4d + offset) * Math.PI * 0.02 - Math.PI*0.01);
			
				part.defaultWiggle.DrawFrameInWorldRotated(frameIndex, screenOrigin, scale, Color.White, fade, planeNormal, planeDist, pivot, angle, flipX, flipY, shadowMode);
			}
		}

		public class SwingingLanternDraw : Clunky.MapDraw.ICustomDraw {
			public string Name { get { return "Swinging Lantern"; } }

			/// <summary>
			/// Draws the same swing as SwingingObjectDraw, then adds a glow on the swinging body.
			/// </summary>
			public void Draw(Model.Part part, IntVector3 worldLocation, int frameIndex, Vector2 screenOrigin, Vector2 scale, float fade, Vector3 planeNormal, float planeDist, bool flipX, bool flipY, IsoRender.ShadowMode shadowMode) {
				var bounds = part.defaultWiggle.GetDrawBounds(frameIndex, screenOrigin, scale, false, false, false, false);
				var pivot = new Vector2((bounds.corner0.X + bounds.corner1.X) * 0.5f, bounds.corner0.Y);

				var offset = worldLocation.X + worldLocation.Y + worldLocation.Z;
				var angle = (float)(Math.Cos(Game.CurrentTime * 4d + offset) * Math.PI * 0.02 - Math.PI*0.01);
			
				part.defaultWiggle.DrawFrameInWorldRotated(frameIndex, screenOrigin, scale, Color.White, fade, planeNormal, planeDist, pivot, angle, flipX, flipY, shadowMode);

				// The glow point starts at the bounds' centre X and 60% of the way from corner0.Y
				// to corner1.Y. It is then rotated by the same angle about the same pivot, so it
				// follows the lantern.
				Vector2 pos = bounds.Center;
				pos.Y = TheMath.Lerp(bounds.corner0.Y, bounds.corner1.Y, 0.6f);
				pos = TheMath.Vector2RotateAroundPivot(pos, angle, pivot);

				Color c = new Color(1f, 0.3f, 1f, 0.25f);
				// The base size of 150 is scaled by camera zoom, so the glow keeps its size
				// relative to the map when zooming.
				LightEffects.DrawSoftLightEffect(c, pos, 150f*new Vector2(Camera.Zoom, Camera.Zoom), LightEffects.LightEffectShader.SoftLight);
			}
		}

		public class DinoNeckDraw : Clunky.MapDraw.ICustomDraw {
			public string Name { get { return "DinoNeck"; } }

			public void Draw(Model.Part part, IntVector3 worldLocation, int frameIndex, Vector2 screenOrigin, Vector2 scale, float fade, Vector3 planeNormal, float planeDist, bool flipX, bool flipY, IsoRender.ShadowMode shadowMode) {
				var bounds = part.defaultWiggle.GetDrawBounds(frameIndex, screenOrigin, scale, false, false, false, false);
				
				// The pivot is given as fractions of the frame bounds, so it stays on the same
				// spot of the sprite at any scale. Lerp maps a fraction of 0.5 to the midpoint
				// between the corners.
				Vector2 pivot = new Vector2(0.6293706f, 0.69721115f);
				pivot.X = TheMath.Lerp(bounds.corner0.X, bounds.corner1.X, pivot.X);
				pivot.Y = TheMath.Lerp(bounds.corner0.Y, bounds.corner1.Y, pivot.Y);
				// The angle swings ±0.02π with a period of 2π seconds. There is no world-location
				// phase, so every neck sways in step.
				var angle = (float)(Math.Cos(Game.CurrentTime) * Math.PI * 0.02);
				part.defaultWiggle.DrawFrameInWorldRotated(frameIndex, screenOrigin, scale, Color.White, fade, planeNormal, planeDist, pivot, angle, flipX, flipY, shadowMode);
			}
		}

		public class DinoTailDraw : Clunky.MapDraw.ICustomDraw {
			public string Name { get { return "DinoTail"; } }

			public void Draw(Model.Part part, IntVector3 worldLocation, int frameIndex, Vector2 screenOrigin, Vector2 scale, float fade, Vector3 planeNormal, float planeDist, bool flipX, bool flipY, IsoRender.ShadowMode shadowMode) {
				var bounds = part.defaultWiggle.GetDrawBounds(frameIndex, screenOrigin, scale, false, false, false, false);
				// Uses the same fractional pivot and motion as DinoNeckDraw, with its own pivot
				// fractions.
				Vector2 pivot = new Vector2(0.41158536f, 0.64171124f);
				pivot.X = TheMath.Lerp(bounds.corner0.X, bounds.corner1.X, pivot.X);
				pivot.Y = TheMath.Lerp(bounds.corner0.Y, bounds.corner1.Y, pivot.Y);
				var angle = (float)(Math.Cos(Game.CurrentTime) * Math.PI * 0.02);
				part.defaultWiggle.DrawFrameInWorldRotated(frameIndex, screenOrigin, scale, Color.White, fade, planeNormal, planeDist, pivot, angle, flipX, flipY, shadowMode);
			}
		}

		public class MistDraw : Clunky.MapDraw.ICustomDraw {
			public string Name { get { return "Mist"; } }

			/// <summary>
			/// Per-layer flips and base drift directions, indexed by the loop counter 0 to 3. All
			/// three arrays need at least four entries.
			/// </summary>
			bool[] flipXes = new bool[] {false,false,true,true};
			bool[] flipYes = new bool[] {true,false,true,false};

			Vector2[] offsets = new Vector2[] {
				new Vector2(1, 1),
				new Vector2(-8, 9),
				new Vector2(-10, -11),
				new Vector2(9, -9),
			};

			public void Draw(Model.Part part, IntVector3 worldLocation, int frameIndex, Vector2 screenOrigin, Vector2 scale, float fade, Vector3 planeNormal, float planeDist, bool flipX, bool flipY, IsoRender.ShadowMode shadowMode) {
				var bounds = part.defaultWiggle.GetDrawBounds(frameIndex, screenOrigin, scale, false, false, false, false);
				Vector2 pivot = bounds.Center;

				// Seeding with worldLocation.X replays the same random sequence on every frame.
				// Each mist's phases, spin rates and frame shifts therefore stay fixed over time.
				// Mists that share an X share these values too.
				var random = new Random(worldLocation.X);
				// One spin rate per layer, in [-1, 1) radians per second.
				var rands = new float[] {
					(float)random.NextDouble()*2f - 1f,
					(float)random.NextDouble()*2f - 1f,
					(float)random.NextDouble()*2f - 1f,
					(float)random.NextDouble()*2f - 1f,
				};

				float t = (float)Game.CurrentTime;
				float cycleLength = 6f;

				int numFrames = part.defaultWiggle.FrameCount;
				float frameSize = 1f / numFrames;

				Color c = Color.White;

				// Layer 0 stays at full opacity and scale as a base, while layers 1 to 3 fade in
				// and out as they drift.
				for (int i = 0; i < 4; i++) {
					// Each layer runs a 6-second cycle shifted by a random phase. Subtracting the
					// floor keeps only the fraction, so 7.4 becomes 0.4.
					float time = (t / cycleLength + (float)random.NextDouble());
					time = time - TheMath.FloatToInt(time, FloatToIntConversion.Floor);

					// sin(time·π) is 0 at both ends of the cycle and 1 halfway, so a layer
					// vanishes just as its drift resets.
					float opacity = i == 0 ? 1 : (float)Math.Sin(time * Math.PI);
					// Drift grows linearly over the cycle up to 5 times offsets[i], scaled by
					// camera zoom. The whole pattern turns slowly at 0.1 radians per second.
					Vector2 offset = offsets[i] * Camera.Zoom * time * 5f;
					offset = TheMath.Vector2Rotate(offset, t*0.1f);
					Vector2 pivot2 = pivot + offset;

					float angle = t * rands[i];

					// Non-base layers grow from 0.75 to 1.25 over a cycle.
					float scale2 = i == 0 ? 1f : 0.75f + time*time*0.5f;

					// f is the frame slot the cycle time falls in, clamped to the last frame, and
					// fade2 is the progress through that slot. With 4 frames and time 0.3, f is 1
					// and fade2 is (0.3 - 0.25) / 0.25 = 0.2.
					int f = TheMath.Limit(TheMath.FloatToInt(time * part.defaultWiggle.FrameCount, FloatToIntConversion.Floor), 0, part.defaultWiggle.FrameCount-1);
					float fade2 = (time - f*frameSize) / frameSize;
					// A per-layer random shift keeps the layers from showing the same frame at
					// once, and the modulo keeps f in range.
					f = (f + random.Next(numFrames)) % numFrames;
					// The two draws cross-fade from frame f to the next frame with weights 1 -
					// fade2 and fade2, so the animation blends smoothly rather than stepping.
					part.defaultWiggle.DrawFrameInWorldRotated(f, screenOrigin+offset, scale*scale2, c, fade*opacity*(1-fade2), planeNormal, planeDist, pivot2, angle, flipXes[i], flipYes[i], shadowMode);
					part.defaultWiggle.DrawFrameInWorldRotated((f+1) % numFrames, screenOrigin+offset, scale*scale2, c, fade*opacity*fade2, planeNormal, planeDist, pivot2, angle, flipXes[i], flipYes[i], shadowMode);
				}
			}
		}

		public class SkyScrollDraw : Clunky.MapDraw.ICustomDraw {
			public string Name { get { return "SkyScroll"; } }

			public void Draw(Model.Part part, IntVector3 worldLocation, int frameIndex, Vector2 screenOrigin, Vector2 scale, float fade, Vector3 planeNormal, float planeDist, bool flipX, bool flipY, IsoRender.ShadowMode shadowMode) {
				// Scrolls the first frame's texture region horizontally and wraps it by drawing
				// two pieces side by side. frameIndex and fade are not used.
				var texture = part.defaultWiggle.sourceTexture.texture;

				var sourceArea = part.defaultWiggle.frameys[0].croppedSourceArea;
				FloatRectangle source = sourceArea.ToFloatRectangle();
				FloatRectangle texBounds = texture.Bounds;

				// One full scroll takes 600 seconds of game time.
				double loopTime = 600;

				// Negative time makes frac run downward, and subtracting the floor wraps it into
				// [0, 1). At t = 150 it is -0.25, which becomes 0.75.
				float frac = (float)(-Game.CurrentTime/loopTime);
				frac -= TheMath.FloatToInt(frac, FloatToIntConversion.Floor);
				frac = TheMath.Limit(frac, 0, 1);
				float texX = frac * texBounds.Width;

				// First rip off the left part
				FloatRectangle r = source;
				// r takes the last texX pixels of the texture and is drawn at the left of the
				// screen bounds. With texX at 0.75 of width W, it spans 0.25W to W.
				r.corner0.X = texBounds.Width - texX;
				r.corner1.X = texBounds.Width;

				// Then rip off the right part
				FloatRectangle r2 = source;
				r2.corner0.X = 0;
				// r2 starts at texture x 0 and narrows as texX grows, filling what r leaves. With
				// texX at 0.75W and a source as wide as the texture, it spans 0 to 0.25W.
				r2.corner1.X = Math.Min(source.Width - texX, source.Width);

				FloatRectangle sourceBounds = part.defaultWiggle.GetDrawBounds(0, screenOrigin, scale, false, false, false, false);

				FloatRectangle sourceBounds2 = sourceBounds;
				// The left screen piece is sized by r's share of the source width. If it overruns
				// the bounds, it is clamped to the right edge and r's end is scaled by the same
				// ratio.
				sourceBounds2.corner1.X = sourceBounds2.corner0.X + sourceBounds.Width * (r.Width / source.Width);
				if (sourceBounds2.corner1.X > sourceBounds.corner1.X) {
					float scale2 = sourceBounds.corner1.X / sourceBounds2.corner1.X;
					sourceBounds2.corner1.X = sourceBounds.corner1.X;
					r.corner1.X *= scale2;
				}

				FloatRectangle sourceBounds3 = sourceBounds;
				sourceBounds3.corner0.X = sourceBounds2.corner1.X;
				IsoRender.DrawSprite(texture, sourceBounds2, r, Color.White, planeNormal, planeDist, shadowMode);
				// The second piece is skipped once texX reaches the source width.
				if (texX < source.Width) {
					IsoRender.DrawSprite(texture, sourceBounds3, r2, Color.White, planeNormal, planeDist, shadowMode);
				}
			}
		}

		public class PavementScrollDraw : Clunky.MapDraw.ICustomDraw {
			public string Name { get { return "PavementScroll"; } }

			/// <summary>
			/// Texture pixels scrolled per unit of pavementScrollTime.
			/// </summary>
			public static readonly float scrollSpeedPixelsPerSecond = 30f*80f;

			public void Draw(Model.Part part, IntVector3 worldLocation, int frameIndex, Vector2 screenOrigin, Vector2 scale, float fade, Vector3 planeNormal, float planeDist, bool flipX, bool flipY, IsoRender.ShadowMode shadowMode) {
				var texture = part.defaultWiggle.sourceTexture.texture;

				var sourceArea = part.defaultWiggle.frameys[0].croppedSourceArea;
				FloatRectangle source = sourceArea.ToFloatRectangle();
				FloatRectangle texBounds = texture.Bounds;

				// frac becomes loops per unit of scroll time, so an 800-pixel-tall texture loops 3
				// times per unit. The sign and floor subtraction then wrap it into [0, 1).
				float frac = scrollSpeedPixelsPerSecond / texBounds.Height;
				frac = (float)(-pavementScrollTime*frac);
				frac -= TheMath.FloatToInt(frac, FloatToIntConversion.Floor);
				frac = TheMath.Limit(frac, 0, 1);

				// Snapping to multiples of 1/30 moves the pavement in 30 discrete steps per loop.
				// For example, 0.51 becomes 15/30 = 0.5.
				frac = ((float)TheMath.FloatToInt(frac*30f, FloatToIntConversion.Floor))/30f;

				float texY = frac * texBounds.Height;

				// First rip off the bottom part
				FloatRectangle r = source;
				// This is the same two-piece wrap as SkyScrollDraw, but on the Y axis. r takes the
				// bottom texY rows and is drawn at the top of the bounds, and r2 takes rows from 0
				// and is drawn beneath it.
				r.corner0.Y = texBounds.Height - texY;
				r.corner1.Y = texBounds.Height;

				// Then rip off the top part
				FloatRectangle r2 = source;
				r2.corner0.Y = 0;
				r2.corner1.Y = Math.Min(source.Height - texY, source.Height);

				FloatRectangle sourceBounds = part.defaultWiggle.GetDrawBounds(0, screenOrigin, scale, false, false, false, false);

				FloatRectangle sourceBounds2 = sourceBounds;
				// The screen split point follows r's share of the source height.
				sourceBounds2.corner1.Y = sourceBounds2.corner0.Y + sourceBounds.Height * (r.Height / source.Height);

				FloatRectangle sourceBounds3 = sourceBounds;
				sourceBounds3.corner0.Y = sourceBounds2.corner1.Y;

				// Fade is applied as alpha, and both pieces are always drawn.
				Color color = new Color(1f, 1f, 1f, fade);
				IsoRender.DrawSprite(texture, sourceBounds2, r, color, planeNormal, planeDist, shadowMode);
				IsoRender.DrawSprite(texture, sourceBounds3, r2, color, planeNormal, planeDist, shadowMode);
			}
		}

		public class CartShakeDraw : Clunky.MapDraw.ICustomDraw {
			public string Name { get { return "Cart Shake"; } }

			public void Draw(Model.Part part, IntVector3 worldLocation, int frameIndex, Vector2 screenOrigin, Vector2 scale, float fade, Vector3 planeNormal, float planeDist, bool flipX, bool flipY, IsoRender.ShadowMode shadowMode) {
				// Shake strength is a quarter of the squared scroll rate, so rate 1 gives 0.25 and
				// rate 2 gives 1.
				double shakeLevel = pavementScrollRate*pavementScrollRate*0.25d;
				// The offset reaches up to 4·shakeLevel horizontally and 2·shakeLevel vertically.
				// Each axis uses a different fast frequency on scroll time, so the jitter looks
				// irregular and stops when scrolling stops.
				Vector2 offset = new Vector2((float)(4d*shakeLevel*Math.Cos(pavementScrollTime*700d)), (float)(2d*shakeLevel*Math.Sin(pavementScrollTime*300d)));
				// The part is drawn with ShadowMode.FullyLit regardless of the shadowMode passed
				// in.
				part.defaultWiggle.DrawFrameInWorld(frameIndex, screenOrigin + offset, scale, Color.White, fade, planeNormal, planeDist, flipX, flipY, true, IsoRender.ShadowMode.FullyLit);
			}
		}

		/// <summary>
		/// Maximum tilt either way, in radians.
		/// </summary>
		public static readonly double seesawMaxRadians = Math.PI*0.02;
		/// <summary>
		/// 0.2 cycles per second gives a 5-second tilt period.
		/// </summary>
		public static readonly double seesawCyclesPerSecond = 0.2;

		/// <summary>
		/// Takes a = |cos| and maps it to 1 - (1 - a)², then restores the sign. The curve is steep
		/// near 0 and flat near 1, so the seesaw passes level quickly and lingers near its ends. A
		/// cos of 0.5 gives 0.75 of the maximum, and a cos of 0 gives 0.
		/// </summary>
		public static float GetSeesawAngleRadians() {
			double angleProgress = Math.Cos(Game.CurrentTime * 2 * Math.PI * seesawCyclesPerSecond);
			int dir = Math.Sign(angleProgress);
			angleProgress = Math.Abs(angleProgress);
			angleProgress = 1d - angleProgress;
			angleProgress = 1d - angleProgress*angleProgress;
			angleProgress *= dir;
			return (float)(seesawMaxRadians*angleProgress);
		}

		class SeesawDrawR : Clunky.MapDraw.ICustomDraw {
			public string Name { get { return "Seesaw R"; } }
			public void Draw(Model.Part part, IntVector3 worldLocation, int frameIndex, Vector2 screenOrigin, Vector2 scale, float fade, Vector3 planeNormal, float planeDist, bool flipX, bool flipY, IsoRender.ShadowMode shadowMode) {
				var bounds = part.defaultWiggle.GetDrawBounds(frameIndex, screenOrigin, scale, true, flipX, flipY, true);
				// Pivots on the left edge of the flipped bounds, 66% of the way from corner0.Y to
				// corner1.Y.
				var pivotPoint = new Vector2(bounds.Left, TheMath.Lerp(bounds.corner0.Y, bounds.corner1.Y, 0.66f));
				part.defaultWiggle.DrawFrameInWorldRotated(frameIndex, screenOrigin, scale, Color.White, fade, planeNormal, planeDist, pivotPoint, GetSeesawAngleRadians(), flipX, flipY, shadowMode);
			}
		}

		class SeesawDrawL : Clunky.MapDraw.ICustomDraw {
			public string Name { get { return "Seesaw L"; } }
			public void Draw(Model.Part part, IntVector3 worldLocation, int frameIndex, Vector2 screenOrigin, Vector2 scale, float fade, Vector3 planeNormal, float planeDist, bool flipX, bool flipY, IsoRender.ShadowMode shadowMode) {
				var bounds = part.defaultWiggle.GetDrawBounds(frameIndex, screenOrigin, scale, true, flipX, flipY, true);
				// Pivots on the right edge at the same height and uses the same shared angle as
				// SeesawDrawR.
				var pivotPoint = new Vector2(bounds.Right, TheMath.Lerp(bounds.corner0.Y, bounds.corner1.Y, 0.66f));
				part.defaultWiggle.DrawFrameInWorldRotated(frameIndex, screenOrigin, scale, Color.White, fade, planeNormal, planeDist, pivotPoint, GetSeesawAngleRadians(), flipX, flipY, shadowMode);
			}
		}
	}
}
