/*
 * Turns flat 3D polygon faces into flat-shaded triangle lists. Each face's vertices are appended
 * once with one normal and one color, and its triangle indices are offset to point into the shared
 * vertex list. CollectRenderData runs the ear-clipping path on every face in gons. A second
 * routine triangulates monotone pieces by walking their two chains.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Clunky {
	public class Polygon3Batch {
		public List<PolygonFace3> gons = new List<PolygonFace3>();
		public float alpha = 1;//This only changes when the level is loaded, not the camera, so this is ok.

		public static void TriangulateMonotonically(PolygonFace3 gon, List<ColoredVertex3> vertices, List<int> triangleIndices) {
			if (gon.VertexCount < 3) {
				return;
			}
			//Add the newly-computed monotoned polygons. The BreakIntoMonotonic routine is smart enough to fail and return one polygon equal to the original, if the original was invalid. Maybe a surface wasn't flat, or contained repeats of the same point.
			ColoredVertex3 vertex = new ColoredVertex3();
			vertex.normal = gon.ComputeNormal();
			vertex.color = TheMath.ColorToVector3(gon.color);
			List<Polygon3> monotoned = gon.BreakIntoMonotonic();
			foreach (Polygon3 p in monotoned) {

				int n = p.alleygon.vertices.Count;
				if (n >= 3) {
					// offset is where this piece's vertices start, so local index i is stored as
					// offset + i.
					int offset = vertices.Count;
					for (int i = 0; i < n; i++) {
						vertex.position = p.GetVertex3(i);
						vertices.Add(vertex);
					}
					// vi gives the order in which vertices are visited. vStart begins both the
					// left chain, walked by decreasing index, and the right chain, walked by
					// increasing index.
					List<int> vi = Polygon.BreakIntoMonotoneUtil.GetForwardOrder(p.alleygon.vertices);

					int vStart = vi.First();
					int vEnd = vi.Last();
					int left = vStart;
					int right = vStart;
					int forL = left;
					int forR = right;
					int pastVertices = 0;
					foreach (int vOld in vi) {
						if (vOld == vStart) {
							continue;
						}
						bool addedLeftV = false;
						int lDelta = 1;
						// Steps outward from the current chain ends, testing the left side first
						// at each distance, until vOld is found. This sets which chain vOld joins
						// and which side fills first.
						while (true) {
							int lNew = (left - lDelta + n) % n;
							if (lNew == vOld) {
								left = lNew;
								addedLeftV = true;
								break;
							}
							int rNew = (right + lDelta) % n;
							if (rNew == vOld) {
								right = rNew;
								break; 
							}
							lDelta++;
						}
						bool finishedL = false;
						bool finishedR = false;
						bool switchedSide = addedLeftV;
						// Sides alternate. A side marks itself finished, and any vertex it adds
						// reopens the other side, so the loop ends only after a pass on each side
						// adds nothing.
						while (!finishedL || !finishedR) {
							int farremote;
							int farthing;
							int newthing;
							int hingeForStep;
							if (switchedSide) {
								farremote = forR;
								farthing = forL;
								newthing = left;
								hingeForStep = -1;
							}
							else {
								farremote = forL;
								farthing = forR;
								newthing = right;
								hingeForStep = 1;
							}
							//We know firstV-----left and firstV-----right have no internal segments.
							bool addedVertex = false;
							if (farthing != newthing) {
								Vector2 a = p.alleygon.vertices.ElementAt(farremote);
								Vector2 b = p.alleygon.vertices.ElementAt(farthing);
								int lastExist = farthing;
								// hinge is the next vertex along the chain being filled: one step
								// back on the left, one step forward on the right, wrapped modulo
								// n.
								int hinge = (farthing + hingeForStep + n) % n;
								while (true) {
									Vector2 c = p.alleygon.vertices.ElementAt(hinge);
									float z = Vector2.Cross(b - a, c - a);
									if (switchedSide ? z > 0 : z < 0) {
										break;//Find the kink in the polygon, which is the convex corner.
									}
									// The triangle joins the opposite chain's end, the previous
									// vertex and the hinge. It is skipped when the first two
									// coincide, since that would be degenerate.
									if (farremote != lastExist) {
										triangleIndices.Add(offset + farremote);
										triangleIndices.Add(offset + lastExist);
										triangleIndices.Add(offset + hinge);
										pastVertices++;
									}
									if (switchedSide) {
										forL = hinge;
									}
									else {
										forR = hinge;
									}
									addedVertex = true;
									if (hinge == newthing) {
										break;
									}
									lastExist = hinge;
									b = c;
									hinge = (hinge + hingeForStep + n) % n;
								}
							}
							if (switchedSide) {
								finishedL = true;
							}
							else {
								finishedR = true;
							}
							if (addedVertex) {
								if (switchedSide) {
									finishedR = false;
								}
								else {
									finishedL = false;
								}
							}
							switchedSide = !switchedSide;
						}
					}
				}
			}
		}

		public static void TriangulateByEars(PolygonFace3 gon, List<ColoredVertex3> vertices, List<int> triangleIndices) {
			int n = gon.VertexCount;
			if (n < 3) {
				return;
			}
			ColoredVertex3 vertex = new ColoredVertex3();
			vertex.normal = gon.ComputeNormal();
			vertex.color = TheMath.ColorToVector3(gon.color);
			int offset = vertices.Count;
			for (int i = 0; i < n; i++) {
				vertex.position = gon.GetVertex3(i);
				vertices.Add(vertex);
			}
			// The alleygon indices are local, so offset is passed to shift them onto the vertices
			// just appended.
			gon.alleygon.TriangulateByEars(triangleIndices, offset, false);
		}

		/// <summary>
		/// Appends to the caller's lists without clearing them.
		/// </summary>
		public void CollectRenderData(List<ColoredVertex3> vertices, List<int> triangleIndices) {
			foreach (PolygonFace3 gon in this.gons) {
				TriangulateByEars(gon, vertices, triangleIndices);
			}
		}
	}
}
