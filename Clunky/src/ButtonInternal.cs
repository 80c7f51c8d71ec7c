/*
 * Draws a clickable labelled rectangle. DrawButt fills and outlines buttRect in a GUI colour
 * picked from the disabled and highlighted flags, then draws the label at the position from
 * GetTextPosition. The font must be set through LoadFont or Font before drawing or measuring,
 * since both read it. Trigger invokes every handler added through ClickedEvent and passes the
 * button to each one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	public class ButtonInternal 
	{
		public delegate void OnClickDelegate(ButtonInternal clickedButt);
		/// <summary>
		/// Backing delegate for ClickedEvent; it stays null until a handler is added.
		/// </summary>
		private OnClickDelegate bn;
		public event OnClickDelegate ClickedEvent
		{
			add { bn += value; }
			remove { bn -= value; }
		}

		public delegate void HighlightDelegate(ButtonInternal clickedButt);
		public FloatRectangle buttRect = FloatRectangle.UnitSquare;
		public string label = "";
		public string customFontName = "";
		public bool isHighlighted = false;
		public bool isDisabled = false;
		private SpriteFont THISMUTHAFUCKA;
		public Color fontColor = Color.White;
		public enum TextAlign { TopLeft, Center }
		public TextAlign textAlign = TextAlign.Center;
		public float layer = 0.5f;
		public float borderPixels = 2;
		public float margin = 0.15f;
		public Vector2 textOffset = Vector2.Zero;
		public object context; // for storing any additional data you want associated with this button without making a subclass. 

		//to make a button
		public ButtonInternal(int startX, int startY, int sizeX, int sizeY, string buttonText)
		{
			buttRect = new FloatRectangle(startX, startY, sizeX, sizeY);
			label = buttonText;
		}
		//for custom fonts!
		public ButtonInternal(int startX, int startY, int sizeX, int sizeY, string buttonText, string thisFont, Color aColor)
		{
			buttRect = new FloatRectangle(startX, startY, sizeX, sizeY);
			label = buttonText;
			// The name gets the "Fonts/" prefix for asset loading; LoadFont treats an empty name
			// as a request for the primary GUI font.
			customFontName = "Fonts/" + thisFont;
			fontColor = aColor;
		}

		//pretty picture
		public void DrawButt()
		{
			Color c;
			// Disabled takes precedence over highlighted.
			if (isDisabled)
				c = GUI.defaultDisabledButtonColor;
			else if (isHighlighted)
				c = GUI.defaultHighlightedButtonColor;
			else
				c = GUI.defaultButtonColor;

			GUI.DrawRectAndOutline(
				GUI.theSpriteBatch,//SpriteBatch sb
				buttRect,//float x, float y, float width, float height, 
				1,//float outlinePixels, 
				c,//Color rectColor, 
				Color.White,//Color outlineColor, 
				layer);

			//draw the text a bit behind the button
			float textLayer = TheMath.Lerp(layer, 1f, 0.1f); 

			// The text layer lies 10% of the way from layer toward 1, so 0.5 becomes 0.55.
			GUI.theSpriteBatch.DrawString(
				Font, label, //message
				GetTextPosition().ToVector2(), fontColor, textLayer);

		}

		public IntVector2 GetTextPosition()
		{
			var length = Font.MeasureString(label);
			switch (textAlign)
			{
				case TextAlign.Center:
					// Centres the text by subtracting half its measured size from the rectangle
					// centre, then rounds to whole pixels.
					return IntVector2.FromVector2(buttRect.Center - 0.5f * length + textOffset, FloatToIntConversion.Round);
				case TextAlign.TopLeft:
					// The inset is margin times the button size: a 200×40 button with margin 0.15
					// is inset by (30, 6).
					return IntVector2.FromVector2(buttRect.TopLeft + new Vector2(buttRect.Width, buttRect.Height) * margin + textOffset, FloatToIntConversion.Round);
			}
			// Reached only for a TextAlign value outside the two handled cases.
			return IntVector2.Zero;
		}

		public void LoadFont()
		{
			if (customFontName != "")
			{
				THISMUTHAFUCKA = AssetStorage.LoadSpriteFont(customFontName);
			}
			else
			{
				THISMUTHAFUCKA = GUI.primaryFont;
			}
		}

		public SpriteFont Font
		{
			get { return this.THISMUTHAFUCKA; }
			set { this.THISMUTHAFUCKA = value; }
		}

		public FloatRectangle Dimensions
		{
			get { return this.buttRect; }
			set { this.buttRect = value; }
		}

		public void Trigger()
		{
			// The null check matters because invoking a delegate with no handlers throws.
			if (bn != null)
			{
				bn(this);
			}
		}
	}
}
