/*
 * A GUI element that, while shown, draws a panel with its art at its computed layer and bounds,
 * then hands off to the base draw; the art defaults to GUI.blurb1Art.
 */
namespace Clunky
{
    public class GUIPanel : GUIElement
    {
        public GUI.PanelArt panelArt;

        public GUIPanel()
        {
            panelArt = GUI.blurb1Art;
            IsSolid = true;
        }

        public override void Draw()
        {
            if (IsShown)
            {
                float drawLayer = ComputeLayer();
                FloatRectangle b = ComputeBounds();

                if (panelArt != null)
                {
                    GUI.DrawPanel(b,
                        panelArt,
                        Color.White,
                        drawLayer,
                        false,
                        false);
                }

                // Base drawing runs after the panel art and only inside the IsShown check, so
                // nothing is drawn for a hidden panel.
                base.Draw();
            }
        }
    }
}
