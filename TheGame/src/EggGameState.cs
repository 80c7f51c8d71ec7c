/*
 * Overlays the egg puzzle on the running game, letting the state beneath keep drawing and
 * updating, and turns mouse drags into dial movement on AugurEgg. Init creates one static
 * instance, Show pushes it, and Hide starts a fold-out after which Update stops the state. Each
 * frame Update ticks the dials, ends or starts a drag, feeds horizontal mouse motion into the held
 * dial, checks for a word after a release, and shows the matched text once every dial is settled.
 * A later click starts a new round. onCompleteSolution receives the matched word on close or on
 * that click, and OnStop clears it.
 */
using System;
using System.IO;
using Clunky;
using System.Linq;

namespace TheGame
{
	public class EggGameState : IGameState
	{
		/// <summary>
		/// This is the length, in seconds, of both the open and the close scaling, and the delay
		/// between Hide and StopState.
		/// </summary>
		static readonly float revealTime = 0.33f;

		public GUIElement guiRoot;

		public GUIImage eggImage;

		public GUIButton exitButt;

		double showItemTime;
		double hideItemTime;
		bool isClosing;

		/// <summary>
		/// A value of −1 means no ticket. AcquireControl and ReleaseControl update it through ref.
		/// </summary>
		int mouseControlTicket = -1;

		/// <summary>
		/// Set when a drag ends and cleared when a new one begins, so a word is never checked
		/// mid-drag.
		/// </summary>
		bool solutionCheckPending = false;

		/// <summary>
		/// The rectangles are in egg-texture pixels, one per dial from top to bottom. Only their
		/// vertical range matters, because Update widens each one to the full image.
		/// glyphTextHeights gives each dial's text line, measured from the image top.
		/// </summary>
		FloatRectangle[] glyphAreas;
		float[] glyphTextHeights;

		int dragGlyphIndex = -1;
		int mouseOverGlyphIndex = -1;

		float dragSlideAmount = 0;
		/// <summary>
		/// This is the smoothed drag speed, in dial units per second, that becomes the fling
		/// velocity on release.
		/// </summary>
		float dragSlideSpeed = 0;
		float dragTotalDist = 0;

		/// <summary>
		/// The gap between the click point and the dial, in dial units. It is fed into the dial
		/// over the first frames of a drag.
		/// </summary>
		float clickOffset = 0;

		/// <summary>
		/// Pixels per unit of offset. It converts mouse X into dial units and offset into a drawing
		/// shift.
		/// </summary>
		static readonly float dialSpan = 50;

		bool heldWhileMoving = false;

		bool isShowingSolution = false;
		/// <summary>
		/// One second after the text appears, during which CanHide refuses and the exit button
		/// stays hidden.
		/// </summary>
		float timeRemainingSpeaking = 0;

		public delegate void CompleteSolutionDelegate (string name);

		public CompleteSolutionDelegate onCompleteSolution;

		public static EggGameState inst = null;

		public static void Init ()
		{
			inst = new EggGameState ();
		}

		public static void Toggle ()
		{
			if (inst.IsOnStack)
				Hide ();
			else
				Show ();
		}

		public static void Show ()
		{
			Game.StartState (inst);
		}

		public static void Hide ()
		{
			// Hide is ignored while already closing or while CanHide refuses. If a word has
			// matched, the callback gets it now, at the start of the fold-out.
			if (inst.isClosing || !inst.CanHide ())
				return;

			Dialog.Clear ();

			inst.isClosing = true;
			inst.hideItemTime = Game.CurrentTime;

			Sound.Play (GarysPockets.revealSound, 1f, -0.5f);

			if (inst.onCompleteSolution != null && AugurEgg.HasSolution) {
				inst.onCompleteSolution (AugurEgg.solutionInput);
			}
		}

		public bool IsClosing {
			get {
				return isClosing;
			}
		}

		/// <summary>
		/// The GUI is built once here. The egg texture is acquired in OnStart and released in
		/// OnStop, so it is held only while the state runs.
		/// </summary>
		public EggGameState ()
		{
			this.guiRoot = new GUIElement ();

			eggImage = new GUIImage ();
			eggImage.centerX = true;
			eggImage.centerY = true;
			eggImage.doNotExceedFullScale = true;
			eggImage.resizeToFit = false;
			guiRoot.Adopt (eggImage);

			exitButt = new GUIButton ("Back", OnPressExit);
			exitButt.LocalBounds = new FloatRectangle (0.05f, 0.9f, 0.05f, 0.05f);
			exitButt.panelArt = null;
			exitButt.butt.Font = FightyUI.labelFont;
			exitButt.labelColor = new Color (0.9f, 1f, 0.9f);
			guiRoot.Adopt (exitButt);

			glyphAreas = new FloatRectangle[]{ 
				new FloatRectangle (new Vector2 (205, 83), new Vector2 (296, 154)), 
				new FloatRectangle (new Vector2 (180, 178), new Vector2 (312, 244)), 
				new FloatRectangle (new Vector2 (164, 264), new Vector2 (320, 330)), 
				new FloatRectangle (new Vector2 (164, 338), new Vector2 (318, 395)), 
				new FloatRectangle (new Vector2 (170, 412), new Vector2 (302, 462)), 
				new FloatRectangle (new Vector2 (190, 480), new Vector2 (286, 522)) 
			};

			glyphTextHeights = new float[]{ 
				125, 
				215, 
				299, 
				369, 
				439, 
				503, 
			};
		}

		public override bool ShouldAllowDrawBeneath {
			get {
				return true;
			}
		}

		public override bool ShouldAllowUpdateBeneath {
			get {
				return true;
			}
		}

		public override void OnStart ()
		{
			base.OnStart ();

			this.eggImage.image = ImageDepot.AcquireImage (Path.Combine ("Image", "market", "egg"));

			// The flag is saved and restored around ClearImmediate so that clearing old dialog
			// here does not change that setting afterwards.
			bool cache = Dialog.willFramedCamClearOnContinue;
			Dialog.willFramedCamClearOnContinue = false;
			Dialog.ClearImmediate ();
			Dialog.willFramedCamClearOnContinue = cache;

			Mouse.AcquireControl (ref mouseControlTicket);

			isClosing = false;
			GUI.root.Adopt (guiRoot);
			showItemTime = Game.CurrentTime;

			// Every opening starts a fresh round: the dials are blanked and then spun in
			// alternating directions.
			AugurEgg.Reset ();
			AugurEgg.SpinAll ();

			dragGlyphIndex = -1;
			mouseOverGlyphIndex = -1;

			exitButt.Show ();

			isShowingSolution = false;
			solutionCheckPending = false;

			clickOffset = 0;

			timeRemainingSpeaking = 0;

			dragSlideAmount = 0;
			dragTotalDist = 0;
			dragSlideSpeed = 0;

			Sound.Play (GarysPockets.revealSound, 1f, 0); 
		}

		public override void OnStop ()
		{
			AugurEgg.solutionScript = null;

			// Dialog is left in place while a script routine is running, so a started script keeps
			// its lines.
			if (Script.activeRoutineIter == null)
				Dialog.Clear ();

			if (this.eggImage.image != null)
				ImageDepot.ReleaseImage (ref this.eggImage.image);

			GUI.root.Disown (guiRoot);

			Mouse.ReleaseControl (ref mouseControlTicket);

			onCompleteSolution = null;

			base.OnStop ();
		}

		public override void Update ()
		{
			base.Update ();

			AugurEgg.Update ();

			// Input stops once a word matches, while closing, when the game loses focus, or when
			// another owner holds the mouse.
			bool hasControl = !isClosing && !AugurEgg.HasSolution && Game.HasFocus && Mouse.HasControl (mouseControlTicket);

			if (!Mouse.LBHeld () || !hasControl) {
				if (dragGlyphIndex != -1) {
					var gs = AugurEgg.glyphDisplay [dragGlyphIndex];
					gs.Release ();

					// Example: a release at 30 units/s gives Spin(3). Below 5 units/s this rounds
					// to 0, so the dial instead gets the rounded offset as velocity. An offset of
					// 0.6 gives one step; 0.3 gives none and eases back.
					float slideSign = dragSlideSpeed * 0.1f;
					int slide = TheMath.FloatToInt (slideSign, FloatToIntConversion.Round);

					if (slide != 0) {
						gs.Spin (slide);
					} else {
						gs.velocity = TheMath.FloatToInt (gs.offset, FloatToIntConversion.Round);
					}

					dragSlideAmount = 0;
					dragSlideSpeed = 0;
					dragTotalDist = 0;
					dragGlyphIndex = -1;

					solutionCheckPending = true;
				}
			}

			mouseOverGlyphIndex = -1;
			if (hasControl && dragGlyphIndex == -1) {
				var imgRect = eggImage.ComputeBounds ();
				var center = imgRect.Center;
				if (eggImage.image != null) {
					var rect = eggImage.image.texture.Bounds;
					// A rectangle the size of the texture's far corner is centred on the element,
					// giving the unscaled image. Each hit area is shifted by its top-left corner
					// and stretched to the image's full width. The first area containing the mouse
					// wins.
					imgRect.corner0 = center - 0.5f * rect.corner1;
					imgRect.corner1 = center + 0.5f * rect.corner1;

					for (int i = 0; i < glyphAreas.Length; i++) {
						var g = glyphAreas [i];
						g.Offset (imgRect.corner0);
						g.corner0.X = imgRect.corner0.X;
						g.corner1.X = imgRect.corner1.X;

						if (Intersect.PointRectangle (Mouse.pos, g)) {
							mouseOverGlyphIndex = i;
							break;
						}
					}
				}
			}

			if (hasControl && dragGlyphIndex == -1 && Mouse.LBP () && mouseOverGlyphIndex != -1) {
				dragGlyphIndex = mouseOverGlyphIndex;
				dragSlideAmount = 0;
				dragSlideSpeed = 0;
				mouseOverGlyphIndex = -1;

				var gs = AugurEgg.glyphDisplay [dragGlyphIndex];

				// heldWhileMoving records whether the dial was spinning when grabbed. BeginHold
				// then stops it.
				heldWhileMoving = gs.velocity != 0;

				gs.BeginHold ();

				var imgRect = eggImage.ComputeBounds ();
				var center = imgRect.Center;
				float cx = center.X;
				// Example: a click 25 px right of centre gives 0.5, and the value is kept within
				// ±0.9.
				this.clickOffset = TheMath.Limit ((Mouse.pos.X - cx) / dialSpan, -0.9f, 0.9f);

				// Fix up if the glyph is at all off
				if (Math.Abs (gs.offset) > float.Epsilon && clickOffset * -gs.offset < 0) {
					this.clickOffset = 0;
				} else {
					this.clickOffset -= gs.offset;
				}

				solutionCheckPending = false;
			}

			if (dragGlyphIndex != -1) {
				var gs = AugurEgg.glyphDisplay [dragGlyphIndex];
				var dt = Game.FrameDeltaTime;

				// Only horizontal motion moves the dial, with 50 px equal to one offset unit.
				float diff = Mouse.Delta.X / dialSpan;
				dragTotalDist += Math.Abs (diff);

				var clickLerpSpeed = dt * 5;

				// At most 5 units per second of clickOffset is moved into diff and removed from
				// clickOffset, so exactly the original amount is fed in. At dt 1/60, 0.5 is used
				// up in 6 frames.
				diff += Math.Sign (clickOffset) * Math.Min (clickLerpSpeed, Math.Abs (clickOffset));
				clickOffset = Math.Sign (clickOffset) * Math.Max (0, Math.Abs (clickOffset) - clickLerpSpeed);
				gs.Move (diff);

				dragSlideAmount += diff;

				if (dt > float.Epsilon) {
					var ds = diff / dt;
					var mag = Math.Abs (ds);

					// Near-zero or fast motion, above 5 units/s, replaces the speed outright.
					// Anything between is blended toward it with weight 10·dt, about 0.17 at 60
					// fps.
					if (mag <= float.Epsilon || mag > 5) {
						dragSlideSpeed = ds;
					} else {
						var speedAmount = TheMath.Limit (10 * dt, 0, 1);
						dragSlideSpeed = TheMath.Lerp (dragSlideSpeed, ds, speedAmount);
					}
				}
			}

			if (solutionCheckPending) {
				// The check stays pending each frame until every dial is almost at rest. On a
				// match, the solve sound plays and the exit button hides.
				solutionCheckPending = !AugurEgg.CheckForSolution ();

				if (!solutionCheckPending && AugurEgg.HasSolution) {
					Sound.Play (AugurEgg.solutionSound, 1f, 0);

					exitButt.Hide ();
				}
			}

			if (!isShowingSolution && AugurEgg.HasSolution) {
				// The text waits until every offset is also back at 0, even though the match
				// happened earlier, at almost-rest.
				if (AugurEgg.glyphDisplay.All (gs => gs.IsAtRest)) {
					Dialog.SayByName ("Augur Egg", AugurEgg.solutionResult, Color.Green);
					timeRemainingSpeaking = 1;
					isShowingSolution = true;

					// Any solution script?
					if (AugurEgg.solutionScript != null) {
						// Forcing continue arrow to cover up the Dialog.Clear ()
						Dialog.ShowContinue (null);
						Script.StartScript (AugurEgg.solutionScript);
					}
				}
			}

			if (timeRemainingSpeaking > float.Epsilon) {
				timeRemainingSpeaking = Math.Max (0, timeRemainingSpeaking - Game.FrameDeltaTime);

				// After the one-second countdown, the exit button returns only when there is no
				// script. With a script, both it and CanHide stay blocked.
				if (timeRemainingSpeaking <= float.Epsilon && AugurEgg.solutionScript == null) {
					exitButt.Show ();
				}
			} else {
				timeRemainingSpeaking = 0;

				if (isShowingSolution && AugurEgg.solutionScript == null) {
					// A click anywhere in the viewport resets the round and reports the word,
					// except on the exit button, over the pockets bar, or without mouse control.
					var clickClose = Mouse.LBP () && Mouse.HasControl (mouseControlTicket) && 
					                 !exitButt.IsMouseOver && !GarysPockets.isMouseOverBar &&
					                 Game.HasFocus && Intersect.PointRectangle (Mouse.Position, TheGraphics.ViewportBounds);

					if (clickClose) {
						// The word is captured before Reset, which would otherwise clear it before
						// the callback.
						var sol = AugurEgg.solutionInput;
						Dialog.Clear ();
						AugurEgg.Reset ();
						AugurEgg.SpinAll ();
						this.isShowingSolution = false;

						if (onCompleteSolution != null && sol != null) {
							onCompleteSolution (sol);
						}
					}
				}
			}

			var realTime = Game.CurrentTime;
			if (isClosing) {
				var diff = (float)(realTime - hideItemTime);
				if (diff > revealTime) {
					Game.StopState (this);
				}
			}

			// The scale rises from 0 to 1 over the open time and, when closing, is multiplied by a
			// factor falling from 1 to 0. Example: 0.165 s after Show gives 0.5. The 0.01 floor
			// keeps the image from reaching zero scale.
			var foldAmt = TheMath.Limit ((float)(realTime - showItemTime) / revealTime, 0, 1);

			if (isClosing) {
				foldAmt *= 1 - TheMath.Limit ((float)(realTime - hideItemTime) / revealTime, 0, 1);
			}

			foldAmt = TheMath.Limit (foldAmt, 0.01f, 1);

			eggImage.scaleX = foldAmt;
			eggImage.scaleY = foldAmt;
		}

		public override void Draw ()
		{
			base.Draw ();

			var realTime = Game.CurrentTime;
			var foldAmt = TheMath.Limit ((float)(realTime - showItemTime) / revealTime, 0, 1);
			if (isClosing) {
				foldAmt *= 1 - TheMath.Limit ((float)(realTime - hideItemTime) / revealTime, 0, 1);
			}

			var vp = TheGraphics.ViewportBounds.ToFloatRectangle ();
			// The backdrop's alpha follows the unfloored fold amount, so it fades fully in and
			// out.
			GUI.DrawRect (GUI.theSpriteBatch, vp, new Color (0.1f, 0.1f, 0.15f, 0.75f * foldAmt), 0.001f);

			// Have to recompute image bounds here due to drawing before children!	
			var imgRect = eggImage.ComputeBounds ();
			var center = imgRect.Center;

			if (eggImage.image != null) {
				var rect = eggImage.image.texture.Bounds;
				imgRect.corner0 = center - 0.5f * rect.corner1;
				imgRect.corner1 = center + 0.5f * rect.corner1;

				// This uses the scale set by the previous Update, so the shadows shrink along with
				// the egg.
				imgRect.ScaleFromCenter (eggImage.scaleX);

				// Calc shadow
				var shadowRect = imgRect;
				// The shadow is 75% of the image, narrowed to 40% of that width around the centre.
				// A 30 px square below it, also scaled, is drawn as a second shadow.
				shadowRect.ScaleFromCenter (0.75f);
				shadowRect.corner0.X = (shadowRect.corner0.X - center.X) * 0.4f + center.X;
				shadowRect.corner1.X = (shadowRect.corner1.X - center.X) * 0.4f + center.X;

				var shadow2 = new FloatRectangle (center.X - 15 * eggImage.scaleX, shadowRect.Bottom, 30 * eggImage.scaleX, 30 * eggImage.scaleY);

				// Some shadow behind
				var atrans = new Color (0, 0, 0);
				GUI.theSpriteBatch.DrawTexture2D (GUI.blankTexture, shadowRect, FloatRectangle.UnitSquare, atrans, 0.002f);
				GUI.theSpriteBatch.DrawTexture2D (GUI.blankTexture, shadow2, FloatRectangle.UnitSquare, atrans, 0.002f);
			}

			// Interactive letter glyphs on top of the egg
			if (eggImage.scaleX >= 1f) {
				var tc = AugurEgg.HasSolution ? new Color (1, 1, 1) : new Color (0.5f, 0.8f, 0.5f);
				var htc = new Color (0.99f, 1.0f, 0.99f);
				for (int i = 0; i < 6; i++) {
					var gs = AugurEgg.glyphDisplay [i];
					var txt = gs.Value;
					var offset = gs.offset;
					// Each letter sits 4 px right of centre plus offset·dialSpan, so an offset of
					// 1 draws it 50 px right. It is centred by half its measured size.
					GUI.theSpriteBatch.DrawString (FightyUI.labelFont, txt, new Vector2 (center.X + 4 + offset * dialSpan, imgRect.Top + glyphTextHeights [i]) - 0.5f * FightyUI.labelFont.MeasureString (txt), (i == mouseOverGlyphIndex || i == dragGlyphIndex) ? htc : tc, 0.003f); 
				}
			}
		}

		static void OnPressExit (ButtonInternal b)
		{
			EggGameState.Hide ();
		}

		public bool CanHide ()
		{
			// An unsolved puzzle can always be hidden. A solved one is blocked while the
			// one-second countdown runs or a script is pending.
			return !(AugurEgg.HasSolution && (timeRemainingSpeaking > 0 || AugurEgg.solutionScript != null));
		}

		/// <summary>
		/// Reset clears the solution and script, and the countdown is zeroed, so CanHide passes.
		/// Because HasSolution is now false, Hide fires no callback.
		/// </summary>
		public static void ForceHide ()
		{
			AugurEgg.Reset ();
			inst.timeRemainingSpeaking = 0;
			EggGameState.Hide ();
		}
	}
}
