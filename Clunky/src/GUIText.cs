/*
 * Draws a text block with an optional header line inside the element's bounds, optionally over a
 * background panel and with a one pixel outline shadow. The constructor takes the margin from the
 * blurb panel art, and ResizeToText measures the text and rewrites LocalBounds to fit it. Draw
 * shrinks the bounds by the margin, or to the area the panel actually drew, reserves a line for
 * the header, then aligns and draws the text.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	public class GUIText : GUIElement
	{
		public enum AlignX { Left, Center, Right };
		public enum AlignY { Top, Center, Bottom};

		#region Member Variables
		public string text = "";
		public string headerText = null;
		public SpriteFont font = null;
		public bool wordWrap = false;

		public Color color = Color.Black;
		public Color headerColor = GUI.defaultHeaderColor;
		public Color bgColor = new Color(0, 0, 0, 0);
		public Color borderColor = new Color(0, 0, 0, 0);
		public float borderWidth = 1.0f;
		/// <summary>
		/// Space kept between the bounds and the text on every side; the constructor replaces this
		/// default.
		/// </summary>
		public float marginWidth = 20.0f;

		public bool hasBackground = true;
		public bool hasShadow = false;
		public Color shadowColor = Color.Black;

		public AlignX alignX = AlignX.Left;
		public AlignY alignY = AlignY.Top;

		public GUI.PanelArt panelArt = null;
		#endregion // Member Variables

		#region Initialization
		public GUIText(string blurbText)
		{
			text = blurbText;
			IsSolid = true;

			// Center bounds are defined by the area the text can render in; corners extend beyond by the specified margin.
			// Image bounds start at 0 and extend to the absolute size of the image, however it was set.
			// Therefore, we want the text to render in the area that's extended beyond the center.
			// This all works out well since we define our art assuming margins = (imageRect - blurbRect) / 2.
			// This approach makes the blurb border width trivially configurable in the art.
			FloatRectangle centerBounds = GUI.blurb1Art.centerBounds;
			FloatRectangle imageBounds = GUI.blurb1Art.image.texture.Bounds;
			// The margin is the larger of the art's top and bottom margins: centre bounds from y
			// 12 to 48 in a 64 high image give max(12, 16) = 16.
			marginWidth = centerBounds.corner0.Y; // Top
			marginWidth = Math.Max(marginWidth, imageBounds.corner1.Y - centerBounds.corner1.Y); // Bottom
		}
		#endregion

		public void ResizeToText(bool changeWidth = true, bool changeHeight = true)
		{
			// This will result in any managing layout logic getting triggered twice.
			FloatRectangle bounds = ComputeBounds();
			SpriteFont drawFont = font != null ? font : GUI.primaryFont;

			Vector2 textHeight = Vector2.Zero;
			if (wordWrap)
			{
				// Wraps to the current width minus both margins, so the measured height fits the
				// present width.
				string wrappedText = GUI.WrapText(drawFont, text, bounds.Width - 2 * marginWidth);
				textHeight = drawFont.MeasureString(wrappedText);
			}
			else
			{
				textHeight = drawFont.MeasureString(text);
				// Remove the padding the font adds beyond its line spacing.
				Vector2 singleLineEstimate = drawFont.MeasureString("Z");
				// Example: if "Z" measures 30 high and LineSpacing is 26, 4 is taken off, so text
				// measuring 56 becomes 52; the result is kept at least 1.
				int howMuchNewlineIsPadded = (int)singleLineEstimate.Y - drawFont.XnaSpriteFont.LineSpacing;
				howMuchNewlineIsPadded = Math.Max(howMuchNewlineIsPadded, 0);
				textHeight.Y = Math.Max(textHeight.Y - howMuchNewlineIsPadded, 1);
			}

			if (headerText != null && headerText != "")
			{
				// A header adds one line of height, and the block is at least as wide as the
				// header.
				textHeight.Y += drawFont.XnaSpriteFont.LineSpacing;
				textHeight.X = Math.Max(textHeight.X, drawFont.MeasureString(headerText).X);
			}

			// The top edge stays put; the height becomes the text plus a margin above and below.
			if (changeHeight) { bounds.corner1.Y = bounds.corner0.Y + textHeight.Y + 2 * marginWidth; }

			if (changeWidth)
			{
				// Despite its name this is the horizontal centre, which the new width is kept
				// around: centre 200, text 100 wide and margin 20 give 130 to 270.
				float halfWidth = (bounds.corner0.X + bounds.corner1.X) * .5f;
				bounds.corner0.X = halfWidth - textHeight.X * .5f - marginWidth;
				bounds.corner1.X = halfWidth + textHeight.X * .5f + marginWidth;
			}

			// ComputeBounds is in screen space while LocalBounds is relative to the parent, so
			// both corners are converted back when there is a parent.
			if (Mama != null)
			{
				bounds.corner0 = Mama.ScreenToLocal(bounds.corner0);
				bounds.corner1 = Mama.ScreenToLocal(bounds.corner1);
			}
			LocalBounds = bounds;
		}

		public override void Draw()
		{
			if (IsShown)
			{
				float layer = ComputeLayer();
				FloatRectangle requestedBounds = ComputeBounds();
				FloatRectangle bounds = requestedBounds;
				if (hasBackground)
				{
					GUI.PanelArt useArt = (panelArt != null) ? panelArt : GUI.blurb1Art;
					// DrawPanel returns the area the art really covered, which can differ from the
					// area asked for.
					FloatRectangle imageBounds = GUI.DrawPanel(requestedBounds, useArt, Color.White, layer);

					// Check for a mismatch between requested dimensions and used dimensions
					bounds.corner0.X = Math.Max(imageBounds.Left, bounds.Left + marginWidth);
					bounds.corner1.X = Math.Min(imageBounds.Right, bounds.Right - marginWidth);
					// The text area is the margin-shrunk request clipped to the drawn image; if it
					// ends up inverted it collapses to a zero width line at the image centre.
					if (bounds.corner1.X < bounds.corner0.X) { bounds.corner0.X = bounds.corner1.X = imageBounds.Center.X; }

					bounds.corner0.Y = Math.Max(imageBounds.Top, bounds.Top + marginWidth);
					bounds.corner1.Y = Math.Min(imageBounds.Bottom, bounds.Bottom - marginWidth);
					if (bounds.corner1.Y < bounds.corner0.Y) { bounds.corner0.Y = bounds.corner1.Y = imageBounds.Center.Y; }
				}
				else
				{
					// Just apply the bounds as margins
					if (bounds.Width > marginWidth * 2)
					{
						// Margins are applied per axis only when that axis is wider than two
						// margins, so a small box keeps its full size there instead of turning
						// inside out.
						bounds.corner0.X += marginWidth;
						bounds.corner1.X -= marginWidth;
					}
					if (bounds.Height > marginWidth * 2)
					{
						bounds.corner0.Y += marginWidth;
						bounds.corner1.Y -= marginWidth;
					}
				}

				bool hasHeader = headerText != "" && headerText != null;
				SpriteFont drawFont = (font != null) ? font : GUI.primaryFont;

				if (hasHeader)
				{
					// The header's line comes off the top of the text area; the bottom is pushed
					// down if the area was shorter than a line.
					bounds.corner0.Y += drawFont.XnaSpriteFont.LineSpacing;
					if (bounds.corner1.Y < bounds.corner0.Y) { bounds.corner1.Y = bounds.corner0.Y; }
				}

				Vector2 baseLocation = bounds.TopLeft;
				string drawString = wordWrap ? GUI.WrapText(drawFont, text, bounds.Width) : text;
				Vector2 measuredString = drawFont.MeasureString(drawString);

				switch (alignX)
				{
					case AlignX.Center:
						baseLocation.X = bounds.Center.X - measuredString.X / 2; break;
					case AlignX.Right:
						baseLocation.X = bounds.Right - measuredString.X; break;
					case AlignX.Left:
					default:
						break;
				}

				switch (alignY)
				{
					case AlignY.Center:
						baseLocation.Y = bounds.Center.Y - measuredString.Y / 2; break;
					case AlignY.Bottom:
						baseLocation.Y = bounds.Bottom - measuredString.Y; break;
					case AlignY.Top:
					default:
						break;
				}
				// Positions are truncated to whole pixels.
				baseLocation.X = (int)baseLocation.X;
				baseLocation.Y = (int)baseLocation.Y;

				float shadowOffset = .0001f;
				// With a background the text sits 0.0001 of the way toward 1.0 from the panel
				// layer and the shadow halfway between; without one the text uses the element's
				// layer and the shadow sits 0.0001 below it.
				float textLayer = hasBackground ? TheMath.Lerp(layer, 1.0f, shadowOffset) : layer;
				float shadowLayer = hasBackground ? TheMath.Lerp(layer, textLayer, .5f) : layer - shadowOffset;
				Vector2 shadowX = new Vector2(1, 0);
				Vector2 shadowY = new Vector2(0, 1);

				if (hasHeader)
				{
					Vector2 headerLocation = baseLocation + new Vector2(0, -drawFont.XnaSpriteFont.LineSpacing);
					// The header starts one line above the text and follows its alignment, but
					// moves to the left edge if it would run past the right edge.
					if (headerLocation.X + drawFont.MeasureString(headerText).X > bounds.Right) { headerLocation.X = bounds.Left; }
					if (hasShadow)
					{
						GUI.theSpriteBatch.DrawString(
							drawFont, headerText, headerLocation + shadowX, shadowColor, shadowLayer);
						GUI.theSpriteBatch.DrawString(
							drawFont, headerText, headerLocation - shadowX, shadowColor, shadowLayer);
						GUI.theSpriteBatch.DrawString(
							drawFont, headerText, headerLocation + shadowY, shadowColor, shadowLayer);
						GUI.theSpriteBatch.DrawString(
							drawFont, headerText, headerLocation - shadowY, shadowColor, shadowLayer);
					}
					GUI.theSpriteBatch.DrawString(
						drawFont, headerText, headerLocation,
						headerColor, textLayer);
				}

				if (hasShadow)
				{
					// Just offset each character by 1 in 4 directions for an outline effect
					GUI.theSpriteBatch.DrawString(
						drawFont, drawString, baseLocation + shadowX, shadowColor, shadowLayer);
					GUI.theSpriteBatch.DrawString(
						drawFont, drawString, baseLocation - shadowX, shadowColor, shadowLayer);
					GUI.theSpriteBatch.DrawString(
						drawFont, drawString, baseLocation + shadowY, shadowColor, shadowLayer);
					GUI.theSpriteBatch.DrawString(
						drawFont, drawString, baseLocation - shadowY, shadowColor, shadowLayer);
				}

				GUI.theSpriteBatch.DrawString(
					drawFont, drawString, baseLocation,
					color, textLayer);

				// Call into the base implementation to keep looping through children
				base.Draw();
			}
		}
	}
}
