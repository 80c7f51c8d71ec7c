/*
 * Picker tool for choosing the direction the selected fighter faces. Start installs it as the
 * active picker and stops the preview. Each Draw recomputes selectedSixth from the hex under the
 * mouse among the six neighbours of the fighter's position. OnPressDown issues a facing order only
 * when the latest Draw found one. The position comes from the end-of-turn state when
 * holdAtTimerEnd is set, and from the current state otherwise.
 */
using System.Linq;
using Clunky;

namespace TheGame
{
	public class FacingTool : FightyUI.PickerTool
	{
        /// <summary>
        /// A value of -1 means no neighbour is under the mouse. Draw resets it every frame, so a
        /// press acts on the most recent frame.
        /// </summary>
        private int selectedSixth = -1;

		// This one wants choose at the end, or on immediate request
		public bool holdAtTimerEnd = true;

		public override string GetHeaderText()
		{
			return "Direction";
		}

		public override string GetDetailsText()
		{
			return "Choose direction to face.";
		}

		/// <summary>
		/// Cancelling leaves the fighter's existing move in place.
		/// </summary>
		public override bool ClearMoveOnCancel
		{
			get
			{
				return false;
			}
		}

		public override bool HoldTimerAtEnd
		{
			get
			{
				return holdAtTimerEnd;
			}
		}

		public void Start(bool holdAtEnd = true)
		{
			holdAtTimerEnd = holdAtEnd;
			selectedSixth = -1;
			FightyUI.theUI.picky = this;
			FightyUI.RearrangeCommandUI();
			Fighty.StopPreview();
		}

		public override void OnPressDown()
		{
			if (selectedSixth == -1)
			{
				return;
			}

			// With no fighter selected, the picker simply closes without giving an order.
			if (Fighty.selectedFighter == null)
			{
				FightyUI.theUI.picky = null;
				FightyUI.RearrangeCommandUI();
				return;
			}

			Fighty.GiveFacingOrder(selectedSixth);
			FightyUI.theUI.picky = null;
			FightyUI.RearrangeCommandUI();
		}

		public override void Draw()
		{
			selectedSixth = -1;

			if (Fighty.selectedFighter == null)
			{
				return;
			}

			IntVector2 position = holdAtTimerEnd ? Fighty.GetTurnTransition().finalStates.FirstOrDefault((Fighter.TurnState s) => s.fighter == Fighty.selectedFighter).position : Fighty.selectedFighter.state.position;
			position = Hexy.SnapToHexCenter(position);

			IntVector2 destination = FightyUI.GetMouseHex(0).GetXy();

			bool isMouseOverGrid = FightyUI.theUI.IsMouseOver && !FightyUI.theUI.IsMouseOverDescendant;

			float fullTime = (float)Game.CurrentTime;
			// Takes the fractional part of the time in seconds, clamped to 0..1 and remapped to
			// 0.25..1, so the highlight pulses once per second.
			float littleTime = TheMath.Limit(fullTime - TheMath.FloatToInt(fullTime), 0f, 1f);

			littleTime = TheMath.Lerp(0.25f, 1f, littleTime);

			// Alpha rises from 128 to 255 while littleTime is below 0.9, then falls to 0 over the
			// last 0.1. At 0.95, for example, alpha is Lerp(255, 0, 0.5) = 127.5, which casts to
			// 127.
			byte flicker = (littleTime < 0.9f) ? (byte)TheMath.Lerp(128f, 255f, littleTime / 0.9f) : (byte)TheMath.Lerp(255f, 0f, (littleTime - 0.9f) / 0.1f);

			for (int i = 0; i < 6; i++)
			{
				// For each direction, I guess...
				var tempDir = Hexy.GetIncrementFromSixth(i);
				var tempTarget = position + tempDir;

				Color theColor = Color.Black;

				// Highlight the nearest target basically
				if (isMouseOverGrid && tempTarget == destination)
				{
					// Only an exact match with a neighbouring hex selects a direction; a hex
					// farther away leaves selectedSixth at -1.
					selectedSixth = i;
					theColor = Color.White;
				}
				else
				{
					theColor.A = flicker;
				}

				Hexy.DrawToHUDFromCenter(Vector3.FromXyAndZ(tempTarget.ToVector2(), 0f), theColor, littleTime);
			}

			if (selectedSixth != -1)
			{
				var tempDir = Hexy.GetIncrementFromSixth(selectedSixth);
				FightyDraw.DrawMoveArrow(position, tempDir, Color.White,
					FightyDraw.dirArrowRImage, FightyDraw.dirArrowTRImage);
			}
		}
	}
}
