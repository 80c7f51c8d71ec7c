/*
 * Picker tool for choosing a leap destination within three steps of the selected fighter. Draw
 * tints the hex under the mouse yellow when it can be chosen and red when DetectEnvironment
 * reports something there. Out-of-range hexes are drawn black with an "Out of range" label.
 * OnPressDown repeats these checks, and only for a valid hex gives a LeapMove order and closes the
 * picker; otherwise the picker stays open.
 */
using Clunky;

namespace TheGame
{
	public class LeapTool : FightyUI.PickerTool
	{
		public override string GetHeaderText()
		{
			return "Leap";
		}

		public override string GetDetailsText()
		{
			return "Choose destination";
		}

		public void Start()
		{
			FightyUI.theUI.picky = this;
			FightyUI.RearrangeCommandUI();
			Fighty.StopPreview();
		}

		public override void OnPressDown()
		{
			if (Fighty.selectedFighter == null)
			{
				FightyUI.theUI.picky = null;
				FightyUI.RearrangeCommandUI();
				return;
			}

			var theXY = FightyUI.GetMouseHex(0).GetXy();
			// Uses the same range and environment tests as Draw, so the colour preview matches
			// whether a click is accepted.
			if (Hexy.IsWithinSteps(theXY, Fighty.selectedFighter.state.position, 3))
			{
				if (!Fighty.theField.DetectEnvironment(theXY))
				{
					var theMove = new LeapMove(Fighty.selectedFighter, theXY);
					Fighty.GiveOrder(theMove, true);
					FightyUI.theUI.picky = null;
				}
			}

			// Runs whether or not an order was given.
			FightyUI.RearrangeCommandUI();
		}

		public override void Draw()
		{
			if (FightyUI.theUI.IsMouseOver && !FightyUI.theUI.IsMouseOverDescendant
				&& Fighty.selectedFighter != null)
			{
				float fullTime = (float)Game.CurrentTime;
				// Fractional seconds remapped to 0.25..1, giving the same once-per-second pulse
				// used by the other picker tools.
				float littleTime = TheMath.Limit(fullTime - TheMath.FloatToInt(fullTime), 0f, 1f);
				littleTime = TheMath.Lerp(0.25f, 1f, littleTime);

				IntVector2 theXY;
				Color theColor;

				IntVector3 xyz = FightyUI.GetMouseHex(0);
				theXY = xyz.GetXy();
				theColor = new Color(0.66f, 0.66f, 0f);

				if (Hexy.IsWithinSteps(theXY, Fighty.selectedFighter.state.position, 3))
				{
					// Something or someone, obviously
					if (Fighty.theField.DetectEnvironment(theXY))
					{
						theColor = Color.Red;
					}
				}
				else
				{
					theColor = Color.Black;
					GUI.DrawText("Out of range", Camera.WorldToPixel(IntVector3.FromXyAndZ(theXY, 0).ToVector3()), Color.White, FightyUI.detailsFont);
				}
				Hexy.DrawToHUDFromCenter(Vector3.FromXyAndZ(theXY.ToVector2(), 0f), theColor, littleTime);
			}
		}
	}
}
