/*
 * Plots a value over time as an outline on the debug canvas. Sample appends one point per call and
 * stamps it with a running time built from frame delta times. Draw maps the newest timeSpan
 * seconds into drawRect, which is given as fractions of the viewport, and adds the resulting
 * polygon to DebugRender.theCanvas, so it appears only when that canvas is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Clunky
{
    public class DebugGraph
    {
        /// <summary>
        /// Fractions of the viewport, not pixels; Draw turns each corner into pixels by lerping
        /// across the viewport bounds.
        /// </summary>
        public FloatRectangle drawRect = new FloatRectangle(0.25f, 0.25f, 0.25f, 0.25f);

        public float minY;
        public float maxY;

        public float timeSpan = 3.0f;

        public Color color = Color.Green;

        private List<Vector2> samples = new List<Vector2>();

        public DebugGraph(Color c, float _minY = 0.0f, float _maxY=1.0f)
        {
            color = c;
            minY = _minY;
            maxY = _maxY;
        }

        public DebugGraph(float _minY = 0.0f, float _maxY = 1.0f)
        {
            minY = _minY;
            maxY = _maxY;
        }

        public void Sample(float value)
        {
            float lastX = 0.0f;
            if (samples.Count > 0)
            {
                lastX = samples.Last().X;
            }
            // X is cumulative time: the first sample sits at one frame delta and each later one
            // adds another. Clear is the only thing that removes samples.
            samples.Add(new Vector2(lastX + Game.FrameDeltaTime, value));
        }

        public void Clear()
        {
            samples.Clear();
        }

        public void Draw()
        {
            if (samples.Count < 2)
            {
                return;
            }

            // compute time min and max
            float timeMax = samples.Last().X;
            float timeMin = samples.First().X; 
            // Shows only the newest timeSpan seconds: with last X 10 and span 3, timeMin is 7, and
            // a sample at 8.5 lands halfway across.
            timeMin = Math.Max(timeMin, timeMax - timeSpan);

            PolygonFace face = new PolygonFace();
            face.color = color;

            FloatRectangle viewBounds = TheGraphics.ViewportBounds.ToFloatRectangle();
            FloatRectangle thisRect = drawRect;
            thisRect.corner0.X = TheMath.Lerp(viewBounds.Left, viewBounds.Right, thisRect.corner0.X);
            thisRect.corner1.X = TheMath.Lerp(viewBounds.Left, viewBounds.Right, thisRect.corner1.X);
            thisRect.corner0.Y = TheMath.Lerp(viewBounds.Top, viewBounds.Bottom, thisRect.corner0.Y);
            thisRect.corner1.Y = TheMath.Lerp(viewBounds.Top, viewBounds.Bottom, thisRect.corner1.Y);

            // initial position to the left, zero-height
            float ratioX = TheMath.Limit((samples.Last().X - timeMin) / timeSpan, 0.0f, 1.0f);
            // Height of zero, clamped into minY..maxY, as a ratio; with a range of -1..1 the
            // baseline sits halfway up.
            float ratioY = (TheMath.Limit(0.0f, minY, maxY) - minY) / (maxY - minY);
            Vector2 drawPos = new Vector2(TheMath.Lerp(thisRect.Left, thisRect.Right, ratioX), TheMath.Lerp(thisRect.Bottom, thisRect.Top, ratioY));
            Vector2 lastDrawPos = drawPos;
            face.vertices.Add(drawPos);

            // Walks from newest to oldest. Samples older than timeMin clamp to the left edge, and
            // a vertex is kept only when it is more than half a pixel from the last kept one,
            // which collapses those clamped points.
            for(int n = (samples.Count - 1); n >= 0; n--)
            {
                Vector2 sample = samples[n];

                ratioX = TheMath.Limit((sample.X - timeMin) / timeSpan, 0.0f, 1.0f);
                ratioY = (sample.Y - minY) / (maxY - minY);
                drawPos.X = TheMath.Lerp(thisRect.Left, thisRect.Right, ratioX);
                drawPos.Y = TheMath.Lerp(thisRect.Bottom, thisRect.Top, ratioY);

                if ((lastDrawPos - drawPos).Length() > 0.5f)
                {
                    face.vertices.Add(drawPos);
                    lastDrawPos = drawPos;
                }
            }

            // finally, back to zero-height
            ratioY = (TheMath.Limit(0.0f, minY, maxY) - minY) / (maxY - minY);
            drawPos.X = thisRect.Left;
            drawPos.Y = TheMath.Lerp(thisRect.Bottom, thisRect.Top, ratioY);
            face.vertices.Add(drawPos);

            DebugRender.theCanvas.AddOutline(face, 0.5f);
        }
    }
}
