/*
 * A fight-UI picker that lets the player choose a one-hex move, a dash or a wind-up for the
 * selected fighter. Start sets the mode and installs this tool as the active picker. Each Draw
 * pass highlights the reachable hexes and records which one is under the mouse. OnPressDown turns
 * that recorded choice into a move order, so a press acts on the hex hovered during the last Draw.
 */
using System.Linq;
using Clunky;
using ClunkyColor = Clunky.Color;

namespace TheGame
{
	public class StepTool : FightyUI.PickerTool // Non-static in case in future we allow more than one dash at once
	{
		public bool dashMode = false;
		public bool windUpMode = false;
		/// <summary>
		/// -1 means nothing is hovered, 0 to 5 are hex directions, and 6 is the fighter's own hex
		/// in wind-up mode.
		/// </summary>
		private int selectedSixth = -1;

		public override string GetHeaderText()
		{
			if (!dashMode)
			{
				return "Move";
			}

			return "Dash";
		}

		public override string GetDetailsText()
		{
			return "Choose destination";
		}

		public void Start(bool isDash = false, bool isWindUp = false)
		{
			dashMode = isDash;
			windUpMode = isWindUp;
			selectedSixth = -1;
			FightyUI.theUI.picky = this;
			FightyUI.RearrangeCommandUI();
			Fighty.StopPreview();
		}

		public override void OnPressDown()
		{
			if (selectedSixth == -1) return;

			if (Fighty.selectedFighter == null)
			{
				FightyUI.theUI.picky = null;
				FightyUI.RearrangeCommandUI();
				GUI.PlayMousePressDeactiveSound();
				return;
			}

			// Choice 6 maps to a zero increment, meaning the fighter stays on its current hex.
			IntVector2 increment = (this.selectedSixth < 6) ? Hexy.GetIncrementFromSixth(this.selectedSixth) : IntVector2.Zero;
			FightMove theMove = null;
			// Dash is checked before wind-up, so dashMode wins if both flags are set. The velocity
			// change is the target increment minus the current velocity; for example, velocity
			// (1,0) with increment (1,0) gives zero change.
			if (dashMode)
			{
				theMove = new DashMove() { velChange = (increment - Fighty.selectedFighter.state.velocity) };

			}
			else if (windUpMode)
			{
				theMove = new WindUpMove() { velChange = (increment - Fighty.selectedFighter.state.velocity) };
			} else
			{
				theMove = new StepMove() { velChange = (increment - Fighty.selectedFighter.state.velocity) };
			}

			int spChange = theMove.GetStaminaChange();
			// The order is issued only if the move gains stamina or the fighter can afford its
			// cost. Otherwise the picker stays open for another choice.
			if (spChange >= 0 || Fighty.selectedFighter.state.stamina + spChange >= 0)
			{
				Fighty.GiveOrder(theMove, true);
				FightyUI.theUI.picky = null;
			}

			FightyUI.RearrangeCommandUI();
			GUI.PlayMousePressSound();
		}

		public override void Draw()
		{
			// Reset every frame so a stale hover is not used once the mouse leaves all highlights.
			selectedSixth = -1;

			if (Fighty.selectedFighter == null)
			{
				return;
			}

			IntVector2 xy = Hexy.SnapToHexCenter(Fighty.selectedFighter.state.position);
			IntVector2 mousedHexXy = FightyUI.GetMouseHex(0).GetXy();
			int maxDist = dashMode ? 2 : 1;
			bool showMouse = FightyUI.theUI.IsMouseOver && !FightyUI.theUI.IsMouseOverDescendant;
			float fTime = (float)Game.CurrentTime;
			// The fractional part of the time, mapped into 0.25..1, gives a repeating pulse; for
			// example, time 3.4 gives 0.4, which maps to 0.55.
			float scaleRatio = TheMath.Limit(fTime - TheMath.FloatToInt(fTime), 0f, 1f);
			scaleRatio = TheMath.Lerp(0.25f, 1f, scaleRatio);

			IntVector2 forceMoveOnTile = IntVector2.Zero;
			bool forceTile = false;
			// While a tutorial message forces a choice, only its tile can be highlighted or
			// selected.
			if (FightTutor.currentMessage != null && FightTutor.currentMessage.forcePickyChoice)
			{
				forceMoveOnTile = FightTutor.currentMessage.PickyTilePosition;
				forceTile = true;
			}

			for (int sixth = 0; sixth < 6; sixth++)
			{
				// Find furthest open tile (under combined conditions)
				IntVector2 increment = Hexy.GetIncrementFromSixth(sixth);
				IntVector2 greatestDist = xy;
				// Steps up to maxDist hexes and stops before the first hex that DetectEnvironment
				// reports. For example, a dash whose second hex is reported highlights only the
				// first hex.
				for (int t = 0; t < maxDist; t++)
				{
					if (Fighty.theField.DetectEnvironment(greatestDist + increment))
					{
						break;
					}
					else
					{
						greatestDist += increment;
					}
				}

				// Render tile
				if (greatestDist != xy)
				{
					// Directions with no possible step were skipped just above; this check also
					// drops tiles other than the one a tutorial forces.
					if (!forceTile || greatestDist == forceMoveOnTile)
					{
						bool isMouseOver = showMouse && greatestDist == mousedHexXy;
						DrawHexTileHighlight(greatestDist, increment, scaleRatio, isMouseOver);
						if (isMouseOver)
						{
							selectedSixth = sixth;
						}
					}
				}
			}

			if (selectedSixth != -1)
			{
				if (dashMode)
				{
					// The arrow uses a single-hex increment even when the highlighted dash tile is
					// two hexes away.
					FightyDraw.DrawMoveArrow(xy, Hexy.GetIncrementFromSixth(selectedSixth), ClunkyColor.White, FightyDraw.dashArrowRImage, FightyDraw.dashArrowTRImage, 0);
				}
				else
				{
					FightyDraw.DrawMoveArrow(xy, Hexy.GetIncrementFromSixth(selectedSixth), ClunkyColor.White, FightyDraw.moveArrowRImage, FightyDraw.moveArrowTRImage, 0);
				}
			}

			// Wind-up also offers the fighter's own hex as choice 6. Because this runs after the
			// arrow step, no arrow is drawn for that choice.
			if (windUpMode)
			{
				IntVector2 greatestDist = xy;

				// Render tile
				if (!forceTile || greatestDist == forceMoveOnTile)
				{
					bool isMouseOver = showMouse && greatestDist == mousedHexXy;
					DrawHexTileHighlight(greatestDist, IntVector2.Zero, scaleRatio, isMouseOver);
					if (isMouseOver)
					{
						selectedSixth = 6;
					}
				}
			}
		}

		private void DrawHexTileHighlight(IntVector2 hexPos, IntVector2 increment, float scaleRatio, bool isMouseOver)
		{
			ClunkyColor tCol = ClunkyColor.White;
			if (isMouseOver)
			{
				// A hovered tile is green when the move gains stamina or costs nothing, and yellow
				// when it costs stamina. Computing the cost also draws its label.
				int dSp = DrawDeltaSP(hexPos, increment);
				tCol = dSp >= 0 ? new ClunkyColor(0f, 0.66f, 0f) : new ClunkyColor(0.66f, 0.66f, 0f);
			}
			else
			{
				// Unhovered tiles brighten from alpha 128 to 255 up to ratio 0.9, then fade to 0.
				// For example, ratio 0.95 is halfway through the fade, giving about 127.
				byte a = (scaleRatio < 0.9f) ? (byte)TheMath.Lerp(128f, 255f, scaleRatio / 0.9f) : (byte)TheMath.Lerp(255f, 0f, (scaleRatio - 0.9f) / 0.1f);
				tCol.A = a;
			}

			Hexy.DrawToHUDFromCenter(Vector3.FromXyAndZ(hexPos.ToVector2(), 0f), tCol, scaleRatio);
		}

		private int DrawDeltaSP(IntVector2 hexPos, IntVector2 increment)
		{
			// Dash currently stolen from old code; I haven't found a good organized example of a dash anywhere...
			int dSp = 0;
			if (dashMode)
			{
				dSp = new DashMove { velChange = increment - Fighty.selectedFighter.state.velocity }.GetStaminaChange();
			}
			else if (windUpMode)
			{
				// Wind-up always shows a cost of -1.
				dSp = -1;
			}
			else
			{
				dSp = new StepMove { velChange = increment - Fighty.selectedFighter.state.velocity }.GetStaminaChange();
			}

			// Positive values get a plus sign and zero shows as "-0"; for example, 2 gives "+2"
			// and -3 gives "-3".
			string dTex = dSp > 0 ? ("+" + dSp) : (dSp == 0 ? "-0" : (dSp + ""));
			// Measured before the bonus line is appended, so the icon is placed by the width of
			// the number alone.
			Vector2 len = FightyUI.detailsFont.MeasureString(dTex);
			// The momentum note appears for a dash gaining exactly 1 or a step costing exactly 0,
			// and never for wind-up.
			bool rBonus = !windUpMode && ((dashMode && dSp == 1) || (!dashMode && dSp == 0));
			if (rBonus)
			{
				dTex = dTex + "\n(momentum bonus)";
			}

			ClunkyColor col = dSp < 0 ? new ClunkyColor(0.66f, 0.66f, 0f) : new ClunkyColor(0f, 0.66f, 0f);
			Vector2 smallArrPos = Camera.WorldToPixel(IntVector3.FromXyAndZ(hexPos, 0).ToVector3());
			FloatRectangle iconUV = FightyUI.spIcon.texture.Bounds;
			FloatRectangle iconBox = iconUV;
			// The icon sits 2 pixels to the right of the number text, with its bottom 1 pixel
			// above a point 22 pixels below the label origin.
			iconBox.Offset(smallArrPos + new Vector2(len.X + 2f, 22f - iconBox.Height - 1f));
			GUI.theSpriteBatch.DrawTexture2D(FightyUI.spIcon.texture, iconBox, iconUV, ClunkyColor.White, 0f);
			GUI.DrawText(dTex, smallArrPos, ClunkyColor.White, FightyUI.detailsFont, 0.001f);
			return dSp;
		}
	}
}
