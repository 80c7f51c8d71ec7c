/*
 * Draws a pointer for a GUI element: a white triangle with a black outline that runs from the
 * element's top edge toward a world position converted to screen pixels. Draw passes the element's
 * bounds and layer, plus Mama's bounds or the whole viewport when Mama is null, and those outer
 * bounds set where the arrow's base sits and how wide it is.
 */
using System;

namespace Clunky {
    public class GUIArrow : GUIElement {
        public Vector3      aimPosition = Vector3.Zero;

        public static float GetArrowStartX ( Vector3 worldAimPosition, FloatRectangle arrowBounds, FloatRectangle blurbBounds ) {
            Vector2 worldAimPos = Camera.WorldToPixel(worldAimPosition);

            // The outer bounds are narrowed by half the arrow width and shrunk about their center
            // to 66%, and the base x is taken 66% of the way from their left edge to their right
            // edge.
            blurbBounds.ContractBy(arrowBounds.Width / 2, false);
            blurbBounds.ScaleFromCenter(0.66f);
            float xLerp = 0.66f;
            return TheMath.Lerp(blurbBounds.Left,blurbBounds.Right,xLerp);
        }
        public static void DrawArrow ( Vector3 worldAimPosition, FloatRectangle arrowBounds, FloatRectangle blurbBounds, float depth ) {
            float startX = GetArrowStartX(worldAimPosition, arrowBounds, blurbBounds);
            Vector2 worldAimPos = Camera.WorldToPixel(worldAimPosition);

            var fillFace = new PolygonFace();

            // The same narrowing is repeated here because the narrowed width caps the base size
            // below.
            blurbBounds.ContractBy(arrowBounds.Width / 2, false);
            blurbBounds.ScaleFromCenter(0.66f);

            #region Simple Arrow
            Vector2 arrowOrigin = new Vector2(startX, arrowBounds.Top);
            Vector2 arrowToAim = worldAimPos - arrowOrigin;
            // The tip stops 75% of the way to the aim point.
            arrowToAim *= 0.75f;
            worldAimPos = arrowOrigin + arrowToAim;

            float mySize = TheGraphics.ViewportBounds.Width*0.005f;
            // mySize is 0.5% of the viewport width, e.g. 9.6 pixels at 1920 wide, so the arrow is
            // drawn only when the tip's Y exceeds the origin's Y by more than 19.2.
            if ( worldAimPos.Y > arrowOrigin.Y+mySize*2) {
                float xSize = Math.Min(mySize, blurbBounds.Width*0.05f);
                Vector2 perp = new Vector2(xSize,0);
                fillFace.vertices.Add(arrowOrigin+perp);
                fillFace.vertices.Add(arrowOrigin-perp);
                fillFace.vertices.Add(worldAimPos);

                fillFace.color = Color.White;
                fillFace.depth = depth;
                fillFace.group = 1;

                GUI.theCanvas.Add(fillFace);

                PolygonFace fillOutline = new PolygonFace(fillFace);
                fillOutline.depth = 0;
                fillOutline.group = 0;
                fillOutline.color = Color.Black;
                GUI.theCanvas.AddOutline(fillOutline, 4f);
            }
            #endregion
        }

        public override void Draw () {
            if (IsShown) {
                var bounds = ComputeBounds();
                var mamaBounds = (Mama!=null) ? Mama.ComputeBounds() : TheGraphics.ViewportBounds.ToFloatRectangle();
                float depth = ComputeLayer();
                DrawArrow(aimPosition,bounds,mamaBounds,depth);

                base.Draw();
            }
        }
    }
}
