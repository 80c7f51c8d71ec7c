/*
 * Builds a triangle mesh in two parts, coloured vertices and textured vertices, each with its own
 * index list. Every add call appends fresh vertices carrying one flat face normal, plus indices
 * pointing at them, so no vertex is shared between calls. ApplyScale and ApplyColor then edit the
 * stored vertices in place.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	public class RenderMesh3
	{
		public List<ColoredVertex3> untexturedVertices = new List<ColoredVertex3>();
		public List<TexturedVertex3> texturedVertices = new List<TexturedVertex3>();
		public List<int> untexturedIndices = new List<int>();
		public List<int> texturedIndices = new List<int>();
		public float alpha = 1;

		public RenderMesh3 Clone()
		{
			RenderMesh3 mesh = new RenderMesh3();
			// The clone gets its own lists, so adding to either mesh leaves the other's lists
			// alone.
			mesh.untexturedVertices.AddRange(untexturedVertices);
			mesh.texturedVertices.AddRange(texturedVertices);
			mesh.untexturedIndices.AddRange(untexturedIndices);
			mesh.texturedIndices.AddRange(texturedIndices);

			mesh.alpha = alpha;

			return mesh;
		}

		public void AddTexturedTri(Vector3 a, Vector3 b, Vector3 c, Vector2 uvA, Vector2 uvB, Vector2 uvC)
		{
			// The normal comes from (b - a) x (c - a), so its direction follows the winding order
			// of a, b, c.
			Vector3 normal = Vector3.GetNormalized(Vector3.Cross(b - a, c - a));

			TexturedVertex3 vert = new TexturedVertex3();
			vert.normal = normal;

			// New vertices start at the current count: a list of 6 vertices gives indices 6, 7, 8.
			int idx = texturedVertices.Count;
			vert.position = a;
			vert.uv = uvA;
			texturedVertices.Add(vert);
			texturedIndices.Add(idx++);

			vert.position = b;
			vert.uv = uvB;
			texturedVertices.Add(vert);
			texturedIndices.Add(idx++);

			vert.position = c;
			vert.uv = uvC;
			texturedVertices.Add(vert);
			texturedIndices.Add(idx++);
		}
		public void AddTexturedQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector2 uvA, Vector2 uvB, Vector2 uvC, Vector2 uvD)
		{
			// The quad is treated as planar, since its one normal comes from a, b and c only.
			Vector3 normal = Vector3.GetNormalized(Vector3.Cross(b - a, c - a));

			TexturedVertex3 vert = new TexturedVertex3();
			vert.normal = normal;

			int i0 = texturedVertices.Count;
			int i1 = i0 + 1;
			int i2 = i0 + 2;
			int i3 = i0 + 3;

			vert.position = a;
			vert.uv = uvA;
			texturedVertices.Add(vert);

			vert.position = b;
			vert.uv = uvB;
			texturedVertices.Add(vert);

			vert.position = c;
			vert.uv = uvC;
			texturedVertices.Add(vert);

			vert.position = d;
			vert.uv = uvD;
			texturedVertices.Add(vert);

			// Split into triangles a-b-c and a-c-d; with 6 vertices already present the indices
			// are 6, 7, 8, 6, 8, 9.
			texturedIndices.Add(i0);
			texturedIndices.Add(i1);
			texturedIndices.Add(i2);
			texturedIndices.Add(i0);
			texturedIndices.Add(i2);
			texturedIndices.Add(i3);
		}
		public void AddUntexturedTri(Vector3 a, Vector3 b, Vector3 c, Color color)
		{
			Vector3 normal = Vector3.GetNormalized(Vector3.Cross(b - a, c - a));

			ColoredVertex3 vert = new ColoredVertex3();
			vert.color = TheMath.ColorToVector3(color);
			vert.normal = normal;

			int idx = untexturedVertices.Count;
			vert.position = a;
			untexturedVertices.Add(vert);
			untexturedIndices.Add(idx++);

			vert.position = b;
			untexturedVertices.Add(vert);
			untexturedIndices.Add(idx++);

			vert.position = c;
			untexturedVertices.Add(vert);
			untexturedIndices.Add(idx++);
		}
		public void AddUntexturedQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color color)
		{
			Vector3 normal = Vector3.GetNormalized(Vector3.Cross(b - a, c - a));

			ColoredVertex3 vert = new ColoredVertex3();
			vert.color = TheMath.ColorToVector3(color);
			vert.normal = normal;

			int i0 = untexturedVertices.Count;
			int i1 = i0 + 1;
			int i2 = i0 + 2;
			int i3 = i0 + 3;

			vert.position = a;
			untexturedVertices.Add(vert);

			vert.position = b;
			untexturedVertices.Add(vert);

			vert.position = c;
			untexturedVertices.Add(vert);

			vert.position = d;
			untexturedVertices.Add(vert);

			untexturedIndices.Add(i0);
			untexturedIndices.Add(i1);
			untexturedIndices.Add(i2);
			untexturedIndices.Add(i0);
			untexturedIndices.Add(i2);
			untexturedIndices.Add(i3);
		}

		public void ApplyScale(float s)
		{
			// Edited through an array, whose elements can be changed in place by ref, which a List
			// indexer does not allow for struct elements; the list is then refilled in the same
			// order.
			ColoredVertex3[] cverts = untexturedVertices.ToArray();
			for( int i = 0; i < untexturedVertices.Count; ++i )
			{
				ref ColoredVertex3 vert = ref cverts[i];
				// Scales about the origin: a factor of 2 turns (1, 3, 0) into (2, 6, 0).
				vert.position *= s;
			}

			untexturedVertices.Clear();
			untexturedVertices.AddRange(cverts);

			TexturedVertex3[] tverts = texturedVertices.ToArray();
			for( int i = 0; i < texturedVertices.Count; ++i )
			{
				ref TexturedVertex3 vert = ref tverts[i];
				vert.position *= s;
			}

			texturedVertices.Clear();
			texturedVertices.AddRange(tverts);
		}

		public void ApplyColor(Color color)
		{
			// Only coloured vertices are changed; textured vertices have no colour here.
			Vector3 color3 = TheMath.ColorToVector3(color);
			ColoredVertex3[] verts = untexturedVertices.ToArray();
			for( int i = 0; i < untexturedVertices.Count; ++i )
			{
				verts[i].color = color3;
			}

			untexturedVertices.Clear();
			untexturedVertices.AddRange(verts);
		}
	}
}
