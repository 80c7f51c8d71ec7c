/*
 * Draws a clickable GUI panel with a text label by wrapping a ButtonInternal, which holds the
 * label, font, bounds, highlight and disabled flags and fires the click. GUIElement input
 * callbacks set those flags and play sounds, and Draw copies the element's computed layer and
 * bounds into the ButtonInternal every frame. Releasing a press on the button or on any child
 * triggers it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	public class GUIButton : GUIElement
	{
		#region Member Variables
		public ButtonInternal butt;
		public GUI.PanelArt panelArt;

		public string Label { get { return butt.label; } set { butt.label = value; } }
		public Color labelColor = Color.Black;
		public Color highlightLabelColor = Color.White;
		/// <summary>
		/// The label colour is picked by GetCurrentLabelColor: disabled first, then highlighted,
		/// then normal.
		/// </summary>
		public Color disabledLabelColor = Color.Black;

		public bool playPressSound = true;
		#endregion // Member Variables

		#region Initialization
		public GUIButton(string text, ButtonInternal.OnClickDelegate onClick, object buttContext = null, SpriteFont font = null)
		{
			panelArt = GUI.button1Art;

			butt = new ButtonInternal(0, 0, 100, 50, text);
			butt.ClickedEvent += onClick;
			if (font != null)
			{
				butt.Font = font;
			}
			else
			{
				butt.LoadFont();
			}
			Vector2 labelSize = butt.Font.MeasureString(text);
			// The button starts sized to its label plus padding, so a label measuring 80 by 24
			// gives 100 by 34; Draw later replaces these bounds with ComputeBounds.
			butt.Dimensions = new FloatRectangle(0, 0, (int)labelSize.X + 20, (int)labelSize.Y + 10);

			IsSolid = true;
			Context = buttContext;
		}
		#endregion // Initialization

		#region Property Overrides
		public override object Context
		{
			get { return butt.context; }
			set
			{
				base.Context = value; // Until we decide we want Mama and local Context to be different, they will remain synonymous
				butt.context = value;
			}
		}
		#endregion // Property Overrides

		#region Runtime Logic
		public override void Draw()
		{
			if (IsShown)
			{
				// Layer and bounds are pushed into butt every frame before drawing, so
				// GetTextPosition works from the current layout.
				butt.layer = ComputeLayer();
				butt.Dimensions = ComputeBounds();

				if (panelArt != null)
				{
					// Grey when disabled, light blue when highlighted, otherwise untinted.
					Color bgColor = butt.isDisabled ? new Color(.5f, .5f, .5f) : (butt.isHighlighted ? new Color(.7f, .7f, 1.0f) : Color.White);
					GUI.DrawPanel(butt.Dimensions, panelArt, bgColor, butt.layer);
				}

				// The label layer sits 10% of the way from the panel's layer toward 1.0; layer 0.5
				// gives 0.55.
				float labelLayer = TheMath.Lerp(butt.layer, 1.0f, .1f);
				if (butt.label != null)
				{
					GUI.theSpriteBatch.DrawString(butt.Font, butt.label, butt.GetTextPosition().ToVector2(), GetCurrentLabelColor(), labelLayer);
				}

				// Call into the base implementation to keep looping through children
				base.Draw();
			}
		}
		#endregion // Runtime Logic

		#region Interactable Overrides
		protected override void OnMouseOver()
		{
			butt.isHighlighted = true;
			GUI.PlayMouseOverSound();
		}
		protected override void OnMouseAway()
		{
			butt.isHighlighted = false;
			GUI.PlayMouseAwaySound();
		}
		protected override void OnPressDown()
		{
			butt.isHighlighted = true;
			if (playPressSound) { GUI.PlayMousePressSound(); }
		}
		protected override void OnPressDownWhileDisabled()
		{
			GUI.PlayMousePressDeactiveSound();
		}
		/// <summary>
		/// Presses and releases on child elements count as presses and releases of the button
		/// itself.
		/// </summary>
		protected override void OnPressDownBaby(GUIElement baby)
		{
			OnPressDown();
		}

		protected override void OnPressRelease()
		{
			butt.Trigger();
		}

		protected override void OnPressReleaseBaby(GUIElement baby)
		{
			OnPressRelease();
		}

		protected override void OnEnabled()
		{
			butt.isDisabled = false;
		}
		protected override void OnDisabled()
		{
			butt.isDisabled = true;
		}

		public Color GetCurrentLabelColor()
		{
			return butt.isDisabled ? disabledLabelColor : (butt.isHighlighted ? highlightLabelColor : labelColor);
		}
		#endregion // Interactable Overrides
	}
}
