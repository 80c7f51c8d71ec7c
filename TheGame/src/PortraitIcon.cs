/*
 * Pocket icon showing a half-scale, centered portrait with a shadowed caption attached as a child;
 * pressing it starts exiting the lyre state and runs the portrait click script instead of showing
 * a state of its own.
 */
using System.IO;
using Clunky;
namespace TheGame {
	public class PortraitIcon : PocketIcon {
		public GUIText motivationText;
		public PortraitIcon() : base(Path.Combine("Image", "gui", "bravelixIcon" ), null ) {
			image.resizeToFit = false;
			image.centerX = image.centerY = true;
			image.scaleX = image.scaleY = 0.5f;
			this.motivationText = new GUIText("");
			this.motivationText.hasBackground = false;
			this.motivationText.hasShadow = true;
			this.motivationText.panelArt = null;
			this.motivationText.wordWrap = false;
			this.motivationText.alignX = GUIText.AlignX.Center;
			this.motivationText.alignY = GUIText.AlignY.Bottom;
			this.motivationText.IsSolid = false;
			this.motivationText.LocalBounds = new FloatRectangle( 0, -1, 1, 1 );
			this.motivationText.color = new Color(0.9f, 0.7f, 0.9f);
			// Text and shadow start fully transparent and the text empty, so nothing shows until
			// their alpha is raised.
			this.motivationText.color.A = 0;
			this.motivationText.shadowColor = Color.Black;
			this.motivationText.shadowColor.A = 0;
			this.motivationText.font = FightyUI.bigDetailsFont;
			image.Adopt( this.motivationText );
		}
		public override void StartState() {
			LyreGameState.Inst.StartExiting();
			Script.StartScript( GarysPockets.ClickPortraitScript() );
		}
		public override void StopState() {
		}
		/// <summary>
		/// Always false, so the icon never reports a state as shown; StopState has nothing to undo.
		/// </summary>
		public override bool IsShowingState {
			get { return false; }
		}
	}
}
