/*
 * A scrolling pane whose LocalBounds move under a clip rectangle given in the parent's local
 * space. Its children are drawn scissored to that rectangle. Pressing on the pane or on any child
 * starts a drag, which Animate follows until the left button is released, and the mouse wheel
 * scrolls it vertically. After each move, ClampToClipBounds keeps the pane covering the clip area.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace Clunky
{
	public class GUIWindow : GUIElement
	{
		FloatRectangle localClipBounds = new FloatRectangle(new Vector2(0, 0), new Vector2(1, 1));
		public FloatRectangle LocalClipBounds
		{
			 get { return localClipBounds; }
			set { localClipBounds = value; }
		}

		protected override bool DetectMouseOverBabiesOutsideMyself()
		{
			return false;
		}

		protected override bool DetectMouseOver(bool isOverBounds)
		{
			// Only the visible clip rectangle counts as the hover area, not the whole pane.
			FloatRectangle screenBounds = Mama.ComputeBounds();
			FloatRectangle screenClipBounds = MamaToScreenBounds(LocalClipBounds, screenBounds);
			return Intersect.PointRectangle(Mouse.pos, screenClipBounds);
		}

		protected override void OnPressDownBaby(GUIElement baby)
		{
			StartScroll();
		}

		protected override void OnPressDown()
		{
			StartScroll();
		}

		protected override void OnWheelOver(float increment)
		{
			// Scrolls by 0.1 local units per wheel increment.
			LocalBounds = new FloatRectangle(LocalBounds.Left, LocalBounds.Top + increment * 0.1f, LocalBounds.Width, LocalBounds.Height);
			ClampToClipBounds();
		}

		Vector2 dragStartMouseScreenPos = Vector2.Zero;
		Vector2 dragStartPaneLocalPos = Vector2.Zero;
		bool isScrolling = false;

		void StartScroll()
		{
			isScrolling = true;
			// Start positions are recorded so that Animate applies the total mouse movement to the
			// pane's starting position instead of adding up per-frame deltas.
			dragStartMouseScreenPos = Mouse.Position.ToVector2();
			dragStartPaneLocalPos = LocalBounds.TopLeft;
		}

		void ClampToClipBounds()
		{
			Vector2 clampedPos;

			// Keeps the pane's edges outside the clip's edges; for example, a clip of 0..1 with a
			// pane height of 3 limits Top to [-2, 0]. Min runs last, so a pane smaller than the
			// clip is pinned to the clip's top-left.
			clampedPos = LocalBounds.TopLeft;
			clampedPos.X = Math.Max(clampedPos.X, localClipBounds.Right - LocalBounds.Width);
			clampedPos.Y = Math.Max(clampedPos.Y, localClipBounds.Bottom - LocalBounds.Height);
			clampedPos.X = Math.Min(clampedPos.X, localClipBounds.Left);
			clampedPos.Y = Math.Min(clampedPos.Y, localClipBounds.Top);

			LocalBounds = new FloatRectangle(clampedPos.X, clampedPos.Y, LocalBounds.Width, LocalBounds.Height);
		}

		public override void Animate()
		{
			if (Mouse.mouseState.LeftButton != ButtonState.Pressed)
			{
				isScrolling = false;
			}

			if (isScrolling)
			{
				FloatRectangle mamaBounds = Mama.ComputeBounds();
				// Both mouse positions go through the parent's screen-to-local mapping, so the
				// drag matches the pane's coordinate scale.
				Vector2 startMouseLocalPos = Mama.ScreenToLocal(dragStartMouseScreenPos, mamaBounds);
				Vector2 newMouseLocalPos = Mama.ScreenToLocal(Mouse.Position.ToVector2(), mamaBounds);
				Vector2 deltaPos = (newMouseLocalPos - startMouseLocalPos);
				Vector2 newLocalPos = dragStartPaneLocalPos + deltaPos;

				LocalBounds = new FloatRectangle(newLocalPos.X, newLocalPos.Y, LocalBounds.Width, LocalBounds.Height);
				ClampToClipBounds();
			}
		}

		public override void Draw()
		{
			if (IsShown)
			{
				FloatRectangle scissorBounds = MamaToScreenBounds(localClipBounds);

				GUI.BeginDrawToWindow();
				foreach (var baby in Babies)
				{
					baby.Draw();
				}
				GUI.EndDrawToWindow(scissorBounds, ComputeLayer());
			}
		}
	}
}
