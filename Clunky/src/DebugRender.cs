#define QUICK_DEBUG_LINES

using System;
using Microsoft.Xna.Framework;

namespace Clunky
{
    /// <summary>
    /// Debug functions that can draw in the world while being fetched from any part of your game's code
    /// </summary>
    public static class DebugRender
    {
        /// <summary>
        /// Initialize the debug renderer
        /// </summary>
        public static void Init()
        {
            theCanvas = new PolygonCanvas();
            theCanvas.depthOffset = 1;
            theSpriteBatch = new SpriteBatch();
        }

        /// <summary>
        /// Colors used for helping debug in-game
        /// </summary>
        public static Color[] debugColors =
	    {
		    Color.Red,
		    Color.Green,
		    Color.Blue,
		    Color.Yellow,
		    Color.Cyan,
		    Color.Magenta,
		    new Color(0.5f, 0.0f, 0.0f),
		    new Color(0.0f, 0.5f, 0.0f),
		    new Color(0.0f, 0.0f, 0.5f),
		    new Color(0.5f, 0.5f, 0.0f),
		    new Color(0.0f, 0.5f, 0.5f),
		    new Color(0.5f, 0.0f, 0.5f),
		    new Color(0.5f, 0.5f, 1.0f),
		    new Color(1.0f, 0.5f, 0.5f),
		    new Color(0.5f, 1.0f, 0.5f),
		    new Color(0.3f, 0.6f, 0.0f),
		    new Color(0.6f, 0.3f, 0.0f),
		    new Color(0.0f, 0.3f, 0.6f),
		    new Color(0.0f, 0.6f, 0.3f),
		    new Color(0.3f, 0.0f, 0.6f),
		    new Color(0.6f, 0.0f, 0.3f),
		    new Color(0.3f, 0.6f, 1.0f),
		    new Color(0.6f, 0.3f, 1.0f),
		    new Color(1.0f, 0.3f, 0.6f),
		    new Color(1.0f, 0.6f, 0.3f),
		    new Color(0.3f, 1.0f, 0.6f),
		    new Color(0.6f, 1.0f, 0.3f),
	    };

        /// <summary>
        /// Accumulate calls to this canvas for the current debug frame
        /// </summary>
        public static PolygonCanvas theCanvas = null;

        private static float drawUnderMouseHeight = 0.0f;

        private static float drawTopLeftHeight = 0.0f;

        private static SpriteBatch theSpriteBatch = null;

        /// <summary>
        /// Begin accumulating debug draw commands to a new debug frame
        /// </summary>
        public static void BeginFrame()
        {
            drawUnderMouseHeight = 0.0f;
            drawTopLeftHeight = 0.0f;
            theSpriteBatch.Begin();
        }

        /// <summary>
        /// End accumulating debug draw commands for this debug frame, then draw
        /// </summary>
        public static void EndFrame()
        {
            if (printFromUpdate != "")
            {
                DrawTopLeft(printFromUpdate);
                printFromUpdate = "";
            }

            theCanvas.Draw(0);

            theSpriteBatch.End();
            theCanvas.allThePrettyGons.Clear();
        }

        #if QUICK_DEBUG_LINES
        /// <summary>
        /// Debug draw a cute little arrow
        /// </summary>
        public static void Arrow(Vector3 from, Vector3 to, Color color)
        {
            Vector2 from2d = Camera.WorldToPixel(from);
            Vector2 to2d = Camera.WorldToPixel(to);
            float drawDepth = Math.Max(Camera.WorldToDrawDepth(to), Camera.WorldToDrawDepth(from));

            Vector2 meToThem = to2d - from2d;
            float length = meToThem.Length();
            Vector2 meToThemSideways;
            Vector2 shortMeToThem;
            float ARROW_SIZE = 20.0f;
            if (length > 0.0f)
            {
                meToThemSideways = TheMath.Vector2Rotate90(meToThem) * (1.0f / length);
                shortMeToThem = meToThem * (ARROW_SIZE / length);
            }
            else
            {
                meToThemSideways = new Vector2(1.0f, 0.0f);
                shortMeToThem = new Vector2(0.0f, ARROW_SIZE);
            }

            PolygonFace bar = new PolygonFace();
            bar.vertices.Add(from2d + meToThemSideways);
            bar.vertices.Add(from2d - meToThemSideways);
            bar.vertices.Add(to2d - shortMeToThem - meToThemSideways);
            bar.vertices.Add(to2d - shortMeToThem + meToThemSideways);
            bar.depth = drawDepth;
            bar.color = color;

            PolygonFace tip = new PolygonFace();
            tip.vertices.Add(to2d);
            tip.vertices.Add(to2d - shortMeToThem + meToThemSideways * ARROW_SIZE * 0.5f);
            tip.vertices.Add(to2d - shortMeToThem - meToThemSideways * ARROW_SIZE * 0.5f);
            tip.depth = drawDepth;
            tip.color = color;

            theCanvas.Add(bar);
            theCanvas.Add(tip);
        }
        #endif

        /// <summary>
        /// Draw text at a location on the screen to help debug in-game
        /// </summary>
        public static void DrawText(string text, Vector2 screenPosition, Color color, float depth = 0.0f)
        {
            Color shadowColor = Color.Black;
            shadowColor.A = color.A;

            // round positions for the win!
            screenPosition.X = TheMath.FloatToInt(screenPosition.X, FloatToIntConversion.Round);
            screenPosition.Y = TheMath.FloatToInt(screenPosition.Y, FloatToIntConversion.Round);

            // subtract a smidge to make sure it draws over other text
            float depthAdjust = Math.Max(depth - 0.0001f, 0.0f);
            theSpriteBatch.DrawString(GUI.primaryFont, text, screenPosition, shadowColor, depthAdjust);
            theSpriteBatch.DrawString(GUI.primaryFont, text, screenPosition + new Vector2(1.0f, 1.0f), color, depthAdjust + 0.0001f);
        }

        /// <summary>
        /// Draw debug text at the position of the mouse
        /// </summary>
        public static void DrawUnderMouse(string text, Color color)
        {
            DrawText(text, Mouse.pos + new Vector2(20.0f, drawUnderMouseHeight), color);
            drawUnderMouseHeight += GUI.primaryFont.MeasureString(text).Y;
        }

        /// <summary>
        /// Draw debug text at the position of the mouse
        /// </summary>
        public static void DrawUnderMouse(string text)
        {
            DrawUnderMouse(text, Color.White);
        }

        /// <summary>
        /// Draw debug text at the top left corner of the screen (like console output)
        /// </summary>
        public static void DrawTopLeft(string text, Color color)
        {
            DrawText(text, new Vector2(20.0f, drawTopLeftHeight), color);
            drawTopLeftHeight += GUI.primaryFont.MeasureString(text).Y;
        }

        /// <summary>
        /// Draw debug text at the top left corner of the screen (like console output)
        /// </summary>
        public static void DrawTopLeft(string text)
        {
            DrawTopLeft(text, Color.White);
        }

        private static string printFromUpdate = "";

        /// <summary>
        /// Print from the Update call instead of the Draw call
        /// </summary>
        public static void PrintFromUpdate(string text)
        {
            printFromUpdate += text + "\n";
        }
    }
}
