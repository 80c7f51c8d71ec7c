/*
 * Collects flat polygon faces, filled or turned into line outlines, and renders the faces of one
 * layer group in batches that share an alpha value. Faces stay in allThePrettyGons after Draw, so
 * the canvas can be drawn once per group or drawn again.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Clunky
{
	public class PolygonCanvas
	{
		/// <summary>
		/// Added to each face's depth to give its z when drawn.
		/// </summary>
		public int depthOffset = 0;
		public List<PolygonFace> allThePrettyGons = new List<PolygonFace>();
		public RenderMode3 renderMode = RenderMode3.ScreenSpaceMode;

		public void Add(PolygonFace gon)
		{
			allThePrettyGons.Add(gon);
		}

		public void AddOutline(PolygonFace gon, float lineWidth)
		{
			RenderLineBatch lines = RenderLineBatch.FromPrettyAlleygon(gon, lineWidth);
			lines.DrawToCanvas(this);
		}

		public void AddLine(Vector2 a, Vector2 b, float depth, Color color, float lineWidth)
		{
			RenderLineBatch lineRender = new RenderLineBatch();
			lineRender.lineWidth = lineWidth;
			lineRender.color = color;
			lineRender.AddLineSegment(new LineSegment(a, b), depth);
			lineRender.DrawToCanvas(this);
		}

		public void AddSolidRect(FloatRectangle rect, float depth, Color color, int layerGroup = 0)
		{
			// Fully transparent rectangles add nothing.
			if (color.A > 0)
			{
				PolygonFace gon = new PolygonFace();
				gon.vertices.Add(rect.TopLeft);
				gon.vertices.Add(rect.TopRight);
				gon.vertices.Add(rect.BottomRight);
				gon.vertices.Add(rect.BottomLeft);
				// Draw matches this byte against its group argument.
				gon.group = (byte)layerGroup;
				gon.depth = depth;
				gon.color = color;

				Add(gon);
			}
		}

		public void AddRectOutline(FloatRectangle rect, float depth, Color color, float outlineWidth, int layerGroup = 0)
		{
			if (color.A > 0)
			{
				PolygonFace gon = new PolygonFace();
				gon.vertices.Add(rect.TopLeft);
				gon.vertices.Add(rect.TopRight);
				gon.vertices.Add(rect.BottomRight);
				gon.vertices.Add(rect.BottomLeft);
				gon.group = (byte)layerGroup;
				gon.depth = depth;
				gon.color = color;

				AddOutline(gon, outlineWidth);
			}
		}

		public void AddSolidOutlinedRect(FloatRectangle rect, float depth, Color color, Color outlineColor, float outlineWidth, int layerGroup = 0)
		{
			PolygonFace gon = new PolygonFace();
			gon.vertices.Add(rect.TopLeft);
			gon.vertices.Add(rect.TopRight);
			gon.vertices.Add(rect.BottomRight);
			gon.vertices.Add(rect.BottomLeft);
			gon.group = (byte)layerGroup;

			// The outline is built from the face first, 0.001 deeper than the fill and in the
			// outline colour; the fill values are set on the same face afterwards. Outlines
			// thinner than 1 are skipped.
			if (outlineColor.A > 0 && outlineWidth >= 1)
			{
				gon.depth = depth + 0.001f;
				gon.color = outlineColor;
				AddOutline(gon, outlineWidth);
			}

			if (color.A > 0)
			{
				gon.depth = depth;
				gon.color = color;
				Add(gon);
			}
		}

		public void Draw(int group = 0)
		{
			List<PolygonFace> theGonsRemain = new List<PolygonFace>();
			List<PolygonFace> theGonsToRender = new List<PolygonFace>();
			theGonsRemain.AddRange(allThePrettyGons);

			Render3D.PushMode(renderMode);

			// Each pass takes the alpha of the first remaining face, batches every face of the
			// requested group with that alpha, and keeps the rest of that group for the next pass;
			// faces of other groups drop out. Alphas 255, 128, 255 give one batch of two faces,
			// then one of one.
			while (theGonsRemain.Count > 0)
			{
				byte alpha = theGonsRemain.First().color.A;
				Polygon3Batch RenderPrettyGon = new Polygon3Batch();
				// The batch alpha runs from 0 to 1, so 128 gives about 0.5.
				RenderPrettyGon.alpha = (float)alpha / 255f;
				
				foreach (PolygonFace gon in theGonsRemain)
				{
					if (group == (int)gon.group)
					{
						if (gon.color.A == alpha)
						{
							PolygonFace3 oneSmallGon = new PolygonFace3();
							oneSmallGon.alleygon = gon;
							oneSmallGon.color = gon.color;
							oneSmallGon.location.Position += new Vector3(0, 0, gon.depth + depthOffset);
							RenderPrettyGon.gons.Add(oneSmallGon);
						}
						else
						{
							theGonsToRender.Add(gon);
						}
					}
				}

				// The lists are swapped so the leftover faces become the next pass's input without
				// a new allocation.
				List<PolygonFace> theTempGons = theGonsRemain;
				theGonsRemain = theGonsToRender;
				theGonsToRender = theTempGons;

				theGonsToRender.Clear();

				// A pass can come out empty when the first face belongs to another group.
				if (RenderPrettyGon.gons.Count > 0)
				{
					Render3D.VomitSoup(RenderPrettyGon);
				}
			}

			Render3D.PopMode();
		}
	}
}
