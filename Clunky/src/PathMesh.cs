/*
 * Builds a triangle navigation mesh for a walkable area and answers movement queries on it. MapIt
 * grows each obstacle polygon, subtracts the grown obstacles in turn from the boundary polygon
 * through SubtractAlleygons and its tracing helpers, triangulates the surviving polygons, welds
 * nearby vertices into verts and links triangles through BuildAdjacency. Probe,
 * SlideTowardDestination and FindPath read the shared verts, trigs and adjacency arrays. Probe
 * walks a segment across neighboring triangles, the slide repeats probes while clipping the push
 * against walls, and FindPath runs an A* search over triangles before string-pulling the result
 * with ComputeSmoothPath. A static SubtractAlleygonsAnimation, created by MapIt, records
 * subtraction steps for DebugDraw to replay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Clunky
{
	/// <summary>
	/// FindPath handles a missing mesh by checking trigs, but FindNearestTriangle, Probe and
	/// DebugDraw index trigs directly, so they need MapIt to have produced a mesh first.
	/// </summary>
	public class PathMesh
	{
		/// <summary>
		/// Welded vertex positions: MapIt merges polygon vertices closer than 0.05 into one entry,
		/// so neighboring polygons share indices along common edges.
		/// </summary>
		public Vector2[] verts;
		/// <summary>
		/// Three indices into verts per triangle, so triangle t uses trigs[3t] to trigs[3t+2]. Edge
		/// k of a triangle runs from its k-th index to its ((k+1) mod 3)-th index.
		/// </summary>
		public int[] trigs;
		/// <summary>
		/// Parallel to trigs: adjacency[3t+k] is the triangle sharing edge k of triangle t, or -1
		/// where no triangle lies across that edge. Probe and FindPath treat -1 as a wall.
		/// </summary>
		public int[] adjacency;
		/// <summary>
		/// Per triangle, the position of its source polygon in MapIt's polygon stack; DebugDraw
		/// uses it only to choose a color.
		/// </summary>
		public int[] triDebugInfo;
		/// <summary>
		/// Per-triangle off-screen flags from GetOffScreenTrianglesMap, reused within one frame.
		/// The frame field starts at -1 so the first call always computes them.
		/// </summary>
		private bool[] cachedOffScreenTriangleMap;
		private int cachedOffScreenTriangleMapFrame = -1;
		/// <summary>
		/// Set by BuildAdjacency to three triangle indices when an edge turns out to be already
		/// linked, meaning it is shared by more than two triangles; DebugDraw tints these.
		/// </summary>
		private int[] debugDrawHighlight;

		/// <summary>
		/// Copy of the bounds given to MapIt, read by SmoothPathOld to test boundary crossings.
		/// MapIt sets it to null when the bounds have fewer than three vertices.
		/// </summary>
		public Polygon boundaryPolygon;

		/// <summary>
		/// A stretch of the hole polygon's perimeter already walked by a trace, running from
		/// startRatio along edge iStartEdge forward in the hole's own vertex order to endRatio
		/// along edge iEndEdge. Each ratio is a fraction of its edge measured from that edge's
		/// first vertex (index iEdge).
		/// </summary>
		private class AlleygonPerimeterSegment
		{
			public float startRatio = 0.0f;
			public float endRatio = 1.0f;

			public int iStartEdge = -1;
			public int iEndEdge = -1;
		}

		/// <summary>
		/// Step-through recorder for polygon subtraction. The tracing code appends nodes while it
		/// runs, and Update's keys move a cursor through them so Draw can animate one segment at a
		/// time.
		/// </summary>
		public class SubtractAlleygonsAnimation
		{
			public class Node
			{
				public Vector2 point;
				public Color color;
				public string text;
				public bool isBreak;
			}
			/// <summary>
			/// Recorded points in trace order. A node flagged isBreak starts a new chain and gets
			/// no line from the node before it.
			/// </summary>
			public List<Node> nodes = new List<Node>();
			/// <summary>
			/// Index of the node whose incoming segment is being animated; Draw shows completed
			/// segments only up to this index.
			/// </summary>
			private int progress = 0;
			/// <summary>
			/// Game time of the last step, from which Draw derives how far the current segment has
			/// grown.
			/// </summary>
			private float nodeStartTime = 0.0f;

			/// <summary>
			/// Shared instance the tracing code writes to; while it is null no steps are recorded.
			/// MapIt replaces it on every call, discarding earlier recordings.
			/// </summary>
			public static SubtractAlleygonsAnimation inst = null;

			public void Continue(Vector2 p, Color c, string txt)
			{
				Node n = new Node();
				n.point = p;
				n.color = c;
				n.text = txt;
				n.isBreak = false;
				nodes.Add(n);
			}

			public void New(Vector2 p, Color c, string txt) //new discontinuous chain of nodes starting with this one
			{
				Node n = new Node();
				n.point = p;
				n.color = c;
				n.text = txt;
				n.isBreak = true;
				nodes.Add(n);
			}

			/// <summary>
			/// Draws at most the two completed segments before the cursor, plus the growing current
			/// one and the label of the node it starts from. The current segment grows over span
			/// seconds: 0.25 s after a step thisNodeRatio is 0.5, so the line reaches halfway from
			/// the previous node to node progress.
			/// </summary>
			public void Draw()
			{
				float span = 0.5f;
				float wallclockNow = (float)Game.CurrentTime;
				float thisNodeRatio = TheMath.Limit((wallclockNow - nodeStartTime) / span, 0.0f, 1.0f); //ratio of current segment being animated

				Node prevNode = nodes.FirstOrDefault();
				for (int i = 1; i < progress; i++)
				{
					Node n = nodes.ElementAt(i);
					// The i >= progress - 2 test keeps only the last two finished segments on
					// screen. Depth rises from 0.9 toward 1.0 as i approaches progress.
					if (!n.isBreak && i >= progress - 2)
						GUI.theCanvas.AddLine(Camera.WorldToPixel(Vector3.FromXyAndZ(prevNode.point, 0.0f)), Camera.WorldToPixel(Vector3.FromXyAndZ(n.point, 0.0f)), 0.9f + ((float)i / (float)progress) * 0.1f, prevNode.color, 2.0f);
					prevNode = n;
				}
				// Nothing is animated before the first step (progress 0), and nothing once
				// progress is past the last index.
				if (progress >= 1 && progress < nodes.Count)
				{
					Node n = nodes.ElementAt(progress);
					if (!n.isBreak)
					{
						Vector2 animatedEndPoint = (n.point - prevNode.point) * thisNodeRatio + prevNode.point;
						GUI.theCanvas.AddLine(Camera.WorldToPixel(Vector3.FromXyAndZ(prevNode.point, 0.0f)), Camera.WorldToPixel(Vector3.FromXyAndZ(animatedEndPoint, 0.0f)), 1.0f, prevNode.color, 2.0f);
					}

					GUI.DrawText(prevNode.text, Camera.WorldToPixel(Vector3.FromXyAndZ(prevNode.point, 0.0f)) + new Vector2(20.0f, 20.0f), prevNode.color, 1.0f);
				}
			}

			/// <summary>
			/// Keys are read only while the game window has focus: Space steps forward, Backspace
			/// steps back, Enter rewinds to the start.
			/// </summary>
			public void Update()
			{
				if (Game.HasFocus)
				{
					if (Keyboard.WasKeyPressedThisFrame(Keys.Space))
						Forward();
					if (Keyboard.WasKeyPressedThisFrame(Keys.Back))
						Backward();
					if (Keyboard.WasKeyPressedThisFrame(Keys.Enter))
						Restart();
				}
			}

			/// <summary>
			/// Each step restarts the grow timer so the new segment animates from zero length.
			/// Progress is capped at the last node index.
			/// </summary>
			public void Forward()
			{
				nodeStartTime = (float)Game.CurrentTime;
				progress = Math.Min(progress + 1, nodes.Count - 1);
			}

			/// <summary>
			/// Stepping back also restarts the grow timer, and progress never drops below zero.
			/// </summary>
			public void Backward()
			{
				nodeStartTime = (float)Game.CurrentTime;
				progress = Math.Max(progress - 1, 0);
			}

			public void Restart()
			{
				progress = 0;
				nodeStartTime = (float)Game.CurrentTime;
			}

		}

		/// <summary>
		/// Tests edge edgeA of a (from vertex edgeA to the next, wrapping) against edge edgeB of b
		/// and writes a touching point into intersectPoint. Edges with squared length at or below
		/// 0.0001 never hit. The checks run from most to least special: near-parallel edges first,
		/// then shared endpoints within 0.01, then an endpoint lying within about 0.007 of the
		/// other edge, and only then a proper segment crossing. preferredADirection matters only
		/// for overlapping collinear edges.
		/// </summary>
		private static bool TestEdgeIntersect(Polygon a, int edgeA, Polygon b, int edgeB, int preferredADirection, ref Vector2 intersectPoint)
		{
			Vector2 aEdgeStart = a.vertices[edgeA];
			Vector2 aEdgeEnd = a.vertices[(edgeA + 1) % a.vertices.Count];
			Vector2 bEdgeStart = b.vertices[edgeB];
			Vector2 bEdgeEnd = b.vertices[(edgeB + 1) % b.vertices.Count];

			Vector2 aEdge = aEdgeEnd - aEdgeStart;
			Vector2 bEdge = bEdgeEnd - bEdgeStart;
			float aEdgeLenSquared = Vector2.Dot(aEdge, aEdge);
			float bEdgeLenSquared = Vector2.Dot(bEdge, bEdge);
			int preferredDir = preferredADirection;

			if (aEdgeLenSquared <= 0.0001f || bEdgeLenSquared <= 0.0001f)
				return false;
			Vector2 aEdgeNormalized = Vector2.GetNormalized(aEdge);
			Vector2 bEdgeNormalized = Vector2.GetNormalized(bEdge);

			// Near-parallel means the sine of the angle between the unit directions is under 0.05,
			// about 2.9 degrees. Parallel edges that do not lie on one line return false without
			// trying the general test.
			if (Math.Abs(Vector2.Cross(aEdgeNormalized, bEdgeNormalized)) < 0.05f)
			{
				Vector2 bEdgeNormal = TheMath.Vector2Rotate90(aEdge);
				if (Math.Abs(Vector2.Dot(bEdgeNormal, aEdgeStart - bEdgeStart)) < 0.05f) //colinear edges
				{
					//next determine if they overlap.  if they do, restricte intersection point to shared overlap, on the preferred side.
					float projStart = Vector2.Dot(aEdgeNormalized, bEdgeStart - aEdgeStart);
					float projEnd = Vector2.Dot(aEdgeNormalized, bEdgeEnd - aEdgeStart);
					float aLen = Vector2.Dot(aEdgeNormalized, aEdge);

					// Sorting the two projections makes the overlap test independent of which way
					// b runs.
					if (projEnd < projStart)
					{
						float tmp = projEnd;
						projEnd = projStart;
						projStart = tmp;
					}

					// The overlap is [projStart, projEnd] intersected with [0, aLen] along a.
					// Example: a from (0,0) to (4,0) and b from (1,0) to (6,0) give projections 1
					// and 6 with aLen 4. A non-negative preference returns (4,0), the overlap end
					// farthest along a, and a negative one returns (1,0).
					if (projStart <= aLen && projEnd >= 0.0f)
					{
						//edges overlap by some amount.
						float result = preferredDir >= 0 ? Math.Min(projEnd, aLen) : Math.Max(projStart, 0.0f);
						intersectPoint = aEdgeStart + result * aEdgeNormalized;
						return true;
					}
				}

				return false;
			}

			LineSegment aSegment = new LineSegment(aEdgeStart, aEdgeEnd);
			LineSegment bSegment = new LineSegment(bEdgeStart, bEdgeEnd);

			// Shared endpoints are resolved before the general test so touching edges report the
			// exact vertex. A squared tolerance of 0.0001 is a distance of 0.01, and each of the
			// four cases returns a's vertex.
			if (Vector2.LengthSquared(aEdgeStart - bEdgeStart) < 0.0001f) //vertex-touching
			{
				intersectPoint = aEdgeStart;
				return true;
			}

			if (Vector2.LengthSquared(aEdgeStart - bEdgeEnd) < 0.0001f) //vertex-touching
			{
				intersectPoint = aEdgeStart;
				return true;
			}

			if (Vector2.LengthSquared(aEdgeEnd - bEdgeStart) < 0.0001f) //vertex-touching
			{
				intersectPoint = aEdgeEnd;
				return true;
			}

			if (Vector2.LengthSquared(aEdgeEnd - bEdgeEnd) < 0.0001f) //vertex-touching
			{
				intersectPoint = aEdgeEnd;
				return true;
			}

			// An endpoint lying on the other edge (squared distance under 0.00005, about 0.007)
			// counts as a T-shaped touch and returns that endpoint itself.
			if (Vector2.LengthSquared(TheMath.GetNearestPointOnSegment(aEdgeStart, bEdgeStart, bEdgeEnd) - aEdgeStart) < 0.00005f)
			{
				intersectPoint = aEdgeStart;
				return true;
			}
			if (Vector2.LengthSquared(TheMath.GetNearestPointOnSegment(aEdgeEnd, bEdgeStart, bEdgeEnd) - aEdgeEnd) < 0.00005f)
			{
				intersectPoint = aEdgeEnd;
				return true;
			}
			if (Vector2.LengthSquared(TheMath.GetNearestPointOnSegment(bEdgeStart, aEdgeStart, aEdgeEnd) - bEdgeStart) < 0.00005f)
			{
				intersectPoint = bEdgeStart;
				return true;
			}
			if (Vector2.LengthSquared(TheMath.GetNearestPointOnSegment(bEdgeEnd, aEdgeStart, aEdgeEnd) - bEdgeEnd) < 0.00005f)
			{
				intersectPoint = bEdgeEnd;
				return true;
			}

			// Only edges that are neither parallel nor touching at an endpoint reach the general
			// segment crossing.
			return Intersect.LineSegmentLineSegment(aSegment, bSegment, ref intersectPoint);
		}
		/// <summary>
		/// Tells whether a crossing at edgeRatio along hole edge edgeIdx falls on the recorded
		/// segment seg, walking the segment's edges forward from iStartEdge and wrapping at
		/// edgeCount. Interior edges accept any ratio; on the start and end edges the ratio must
		/// lie strictly inside. Example: with seg from edge 2 at 0.3 to edge 4 at 0.6 on six edges,
		/// edge 3 at any ratio is true, edge 2 at 0.5 is true, edge 2 at 0.1 is false, and edge 5
		/// is false.
		/// </summary>
		private static bool IsEnteringPerimeterSegment(int edgeIdx, float edgeRatio, int edgeDirection, AlleygonPerimeterSegment seg, int edgeCount) //edge includes a direction that matches the traversal of the gon being traced.  
		{
			int i = seg.iStartEdge;
			while (true)
			{
				if (edgeIdx == i)
				{
					bool isAfterStart = false;
					bool isBeforeEnd = false;
					// A crossing exactly at a segment endpoint counts only when it arrives in the
					// direction that runs into the segment: forward at the start, backward at the
					// end.
					if (i == seg.iStartEdge)
					{
						//check point within segment edge parametrization
						if (Math.Abs(edgeRatio - seg.startRatio) < 0.0001f)
							return edgeDirection > 0; //coming in at endpoint, valid only if edgedirection is positive.
						isAfterStart = edgeRatio > seg.startRatio;
					}
					else
						isAfterStart = true;

					if (i == seg.iEndEdge)
					{
						//check point within segment edge parametrization
						if (Math.Abs(edgeRatio - seg.endRatio) < 0.0001f)
							return edgeDirection < 0; //coming in at end, valid only if negative.
						isBeforeEnd = edgeRatio < seg.endRatio;
					}
					else
						isBeforeEnd = true;

					// When start and end are the same edge both range tests apply, so the ratio
					// must lie between startRatio and endRatio.
					if (isAfterStart)
						return isBeforeEnd;
					return false;
				}
				// The end edge stops the walk, so edges beyond it are never matched.
				if (i == seg.iEndEdge)
					break;
				i = (i + 1) % edgeCount;
			}
			return false;
		}
		/// <summary>
		/// Used when the hole may not cross the polygon. It searches every pair of startingGon
		/// vertex i and negativeGon vertex j for a cut segment from i to j that can bridge the
		/// outer boundary and the hole. Each edge pair also goes through TestEdgeIntersect, and the
		/// first touching pair sets intersectFound and aborts so the caller switches to tracing. A
		/// cut qualifies when it stays on the correct side of both corners and crosses no other
		/// edge; the shortest wins, and ties keep the earlier pair.
		/// </summary>
		private static bool FindPartitionToHole(Polygon startingGon, Polygon negativeGon, bool isWindingCounterClockwise, bool isNegativeGonWindingCounterClockwise, out int foundPartitionStartingGonIdx, out int foundPartitionNegativeGonIdx, out bool intersectFound)
		{
			foundPartitionStartingGonIdx = -1;
			foundPartitionNegativeGonIdx = -1;
			intersectFound = false;

			int startingGonNumVerts = startingGon.vertices.Count;
			int negativeGonNumVerts = negativeGon.vertices.Count;

			// Fewer than three vertices on either side returns false with intersectFound still
			// false.
			if (startingGonNumVerts < 3 || negativeGonNumVerts < 3)
				return false;

			LineSegment testEdge = new LineSegment();
			LineSegment negativeEdge = new LineSegment();
			LineSegment cutEdge = new LineSegment();
			LineSegment otherEdge = new LineSegment();
			Vector2 intersection = Vector2.Zero;
			bool validPartitionFound = false;
			for (int i = 0; i < startingGonNumVerts; i++)
			{
				testEdge.point0 = startingGon.vertices.ElementAt(i);
				testEdge.point1 = startingGon.vertices.ElementAt((i + 1) % startingGonNumVerts);
				// The corner at vertex i is measured from the direction toward the previous vertex
				// to the direction of edge i, then folded into [0, 2π) so it can be compared with
				// other angles regardless of sign.
				Vector2 priorEdgeNormalized = Vector2.GetNormalized(startingGon.vertices.ElementAt((i - 1 + startingGonNumVerts) % startingGonNumVerts) - testEdge.point0);
				float angleBetweenStartingGonEdges = TheMath.GetAngleBetweenNormalizedVector2(priorEdgeNormalized, Vector2.GetNormalized(testEdge.point1 - testEdge.point0));
				if (angleBetweenStartingGonEdges < 0.0f)
					angleBetweenStartingGonEdges += 2.0f * (float)Math.PI;
				for (int j = 0; j < negativeGonNumVerts; j++)
				{
					//try to find W
					negativeEdge.point0 = negativeGon.vertices.ElementAt(j);
					negativeEdge.point1 = negativeGon.vertices.ElementAt((j + 1) % negativeGonNumVerts);
					// The touch test runs before any cut filtering, so a touching edge pair is
					// found even when that pair has no valid cut.
					if (TestEdgeIntersect(startingGon, i, negativeGon, j, 0, ref intersection))
					{
						intersectFound = true;
						break;
					}
					//if test edge crosses negative polygon edges then consider it not valid.

					//make sure this candidate doesn't stick out on the wrong side of the negative edge

					//So this "sticking out" logic is basically trying to find cutting lines W and Y that stay on the outside
					//of the inner holes, so that we're cutting around them, rather than having a line that goes in and back out again.				
					cutEdge.point0 = testEdge.point0;
					cutEdge.point1 = negativeEdge.point0;
					float cutEdgeLen = Vector2.Length(cutEdge.point1 - cutEdge.point0);
					bool internal_passes = true;
					// A cut shorter than 0.0001 skips every check and is accepted, so coinciding
					// vertices give a zero-length bridge that wins the shortest-cut comparison.
					if (cutEdgeLen > 0.0001f)
					{
						Vector2 cutNormalized = (negativeEdge.point0 - testEdge.point0) / cutEdgeLen;
						// The cut direction is measured from the same reference edge as the
						// corner. Whether the cut must lie at or beyond the corner angle flips
						// with the winding, so one rule serves both orientations.
						float angleBetweenCutAndCurrentStartingEdge = TheMath.GetAngleBetweenNormalizedVector2(priorEdgeNormalized, cutNormalized);
						if (angleBetweenCutAndCurrentStartingEdge < 0.0f)
							angleBetweenCutAndCurrentStartingEdge += 2.0f * (float)Math.PI;
						//this is W.   we shouldn't stick out at the test edge.
						bool isXWithinCorner = angleBetweenCutAndCurrentStartingEdge >= angleBetweenStartingGonEdges;
						if (isWindingCounterClockwise)
							isXWithinCorner = !isXWithinCorner;
						if (!isXWithinCorner)
							continue;

						//this is Y.   we shouldn't stick out at the negative gon edge.
						Vector2 negativeGonPriorEdgeNormalized = Vector2.GetNormalized(negativeGon.vertices.ElementAt((j - 1 + negativeGonNumVerts) % negativeGonNumVerts) - negativeEdge.point0);
						float angleInNegativeGonJustPriorToEdge = TheMath.GetAngleBetweenNormalizedVector2(negativeGonPriorEdgeNormalized, Vector2.GetNormalized(negativeEdge.point1 - negativeEdge.point0));
						if (angleInNegativeGonJustPriorToEdge < 0.0f)
							angleInNegativeGonJustPriorToEdge += 2.0f * (float)Math.PI;
						float angleBetweenPriorEdgeInNegativeGonAndCutEdge = TheMath.GetAngleBetweenNormalizedVector2(negativeGonPriorEdgeNormalized, -cutNormalized);
						if (angleBetweenPriorEdgeInNegativeGonAndCutEdge < 0.0f)
							angleBetweenPriorEdgeInNegativeGonAndCutEdge += 2.0f * (float)Math.PI;
						bool isYStickingOut = angleBetweenPriorEdgeInNegativeGonAndCutEdge >= angleInNegativeGonJustPriorToEdge;
						if (isNegativeGonWindingCounterClockwise)
							isYStickingOut = !isYStickingOut;
						if (isYStickingOut)
							continue;

						//make sure this cut doesn't intersect any other startingGon edges
						for (int iTestEdge = 0; iTestEdge < startingGonNumVerts; iTestEdge++)
						{
							int iTestEdge_next = (iTestEdge + 1) % startingGonNumVerts;
							if (iTestEdge == i || iTestEdge_next == i)
								continue;

							otherEdge.point0 = startingGon.vertices.ElementAt(iTestEdge);
							otherEdge.point1 = startingGon.vertices.ElementAt(iTestEdge_next);
							if (Intersect.LineSegmentLineSegment(cutEdge, otherEdge, ref intersection))
							{
								internal_passes = false;
								break;
							}
						}

						//make sure this cut doesn't intersect any other hole polygon edges
						if (internal_passes)
						{
							// Likewise the hole's two edges at vertex j are skipped.
							for (int iiTestEdge = 0; iiTestEdge < negativeGonNumVerts; iiTestEdge++)
							{
								int iiTestEdge_next = (iiTestEdge + 1) % negativeGonNumVerts;
								if (iiTestEdge == j || iiTestEdge_next == j)
									continue;

								otherEdge.point0 = negativeGon.vertices.ElementAt(iiTestEdge);
								otherEdge.point1 = negativeGon.vertices.ElementAt(iiTestEdge_next);
								if (Intersect.LineSegmentLineSegment(cutEdge, otherEdge, ref intersection))
								{
									internal_passes = false;
									break;
								}
							}
						}
					}

					if (!internal_passes)
						continue;

					//this is a valid cutting edge.  Is it of any use?
					if (!validPartitionFound)
					{
						validPartitionFound = true;
						foundPartitionStartingGonIdx = i;
						foundPartitionNegativeGonIdx = j;
					}
					else
					{
						float distSquaredToOldPartition = Vector2.LengthSquared(startingGon.vertices.ElementAt(foundPartitionStartingGonIdx) - negativeGon.vertices.ElementAt(foundPartitionNegativeGonIdx));
						float distSquaredToNewPartition = Vector2.LengthSquared(cutEdge.point1 - cutEdge.point0);
						if (distSquaredToNewPartition < distSquaredToOldPartition)
						{
							foundPartitionStartingGonIdx = i;
							foundPartitionNegativeGonIdx = j;
						}
					}
				}

				if (intersectFound)
					break;
			}

			// A touching pair overrides any cut already found.
			if (intersectFound)
				return false;
			return validPartitionFound;
		}

		/// <summary>
		/// Removes negativeGon's area from startingGon and returns the resulting polygons. If
		/// either input has fewer than three vertices the list comes back empty, so the starting
		/// polygon is dropped as well. Winding is read once here, with a non-negative
		/// ComputeWindingOrder counting as counterclockwise, and passed down. Without edge contact
		/// the result is either one keyhole polygon joining boundary and hole along the found cut,
		/// or startingGon unchanged; with contact, tracing splits it.
		/// </summary>
		public static List<Polygon> SubtractAlleygons(Polygon startingGon, Polygon negativeGon)
		{
			List<Polygon> products = new List<Polygon>();
			int startingGonNumVerts = startingGon.vertices.Count;
			int negativeGonNumVerts = negativeGon.vertices.Count;

			if (startingGonNumVerts < 3 || negativeGonNumVerts < 3)
				return products;

			bool isWindingCounterClockwise = startingGon.ComputeWindingOrder() >= 0.0f;
			bool isNegativeGonWindingCounterClockwise = negativeGon.ComputeWindingOrder() >= 0.0f;

			int foundPartitionStartingGonIdx, foundPartitionNegativeGonIdx;
			bool intersectFound;
			bool computedPartitionToHole = FindPartitionToHole(startingGon, negativeGon, isWindingCounterClockwise, isNegativeGonWindingCounterClockwise, out foundPartitionStartingGonIdx, out foundPartitionNegativeGonIdx, out intersectFound);

			if (!intersectFound)
			{
				if (computedPartitionToHole)
				{
					// The keyhole polygon walks startingGon up to cut vertex P, goes around the
					// whole hole starting and ending at hole vertex H, then returns to P and
					// continues to the end, so P and H each appear twice. Example: 4 outer
					// vertices with P = 1 and 3 hole vertices with H = 2 give v0 v1 h2 h0 h1 h2 v1
					// v2 v3, nine vertices in all.
					Polygon gon = new Polygon();
					//Trace the positive part from startingGon[iPartN] to negativeGon[iPosX]
					gon.vertices.AddRange(startingGon.vertices.GetRange(0, foundPartitionStartingGonIdx + 1));
					//Then trace the negative part from negativeGon[iPosX] back to negativeGon[iPartN]
					List<Vector2> negativeRange = new List<Vector2>();
					negativeRange.AddRange(negativeGon.vertices.GetRange(foundPartitionNegativeGonIdx, negativeGonNumVerts - foundPartitionNegativeGonIdx));
					negativeRange.AddRange(negativeGon.vertices.GetRange(0, foundPartitionNegativeGonIdx + 1));
					// Reversing the hole loop when both windings agree makes the hole part run
					// opposite to the outer part, as a keyhole boundary requires.
					if (isNegativeGonWindingCounterClockwise == isWindingCounterClockwise)
						negativeRange.Reverse();
					gon.vertices.AddRange(negativeRange);

					// Then finish up by tracing from startingGon[iPos] back until we wrap around to the beginning.
					gon.vertices.AddRange(startingGon.vertices.GetRange(foundPartitionStartingGonIdx, startingGonNumVerts - foundPartitionStartingGonIdx));
					
					if (SubtractAlleygonsAnimation.inst != null)
					{
						SubtractAlleygonsAnimation.inst.New(gon.vertices.First(), Color.Magenta, "0. Cut to hole");

						for (int i = 1; i < gon.vertices.Count; i++)
							SubtractAlleygonsAnimation.inst.Continue(gon.vertices[i], Color.Magenta, "" + i);
					}

					products.Add(gon);
					return products;
				}
				else
				{
					// With no contact and no usable cut, the polygon is returned unchanged.
					products.Add(startingGon);
					return products;
				}
			}

			// tracedNegativeSegments is shared by every trace of this subtraction, so a fragment
			// traced later will not walk out along hole perimeter that an earlier trace already
			// used. Each stack entry pairs a polygon with the flag saying whether its trace lies
			// in the hole.
			List<AlleygonPerimeterSegment> tracedNegativeSegments = new List<AlleygonPerimeterSegment>();
			Stack<KeyValuePair<Polygon, bool>> gonsToProcess = new Stack<KeyValuePair<Polygon, bool>>();
			gonsToProcess.Push(new KeyValuePair<Polygon, bool>(startingGon, false));
			while (gonsToProcess.Count > 0)
			{
				KeyValuePair<Polygon, bool> pair = gonsToProcess.Pop();
				Polygon gon = pair.Key;
				bool isFirstVertInNegativeSpace = pair.Value;

				// The trace may push further fragments onto gonsToProcess and update the flag.
				// Traces flagged as in the hole are dropped; the rest are cleaned and kept when
				// three or more vertices survive.
				Polygon product = TraceAndDivideAlleygon(
					gon,
					negativeGon,
					isWindingCounterClockwise,
					isNegativeGonWindingCounterClockwise,
					ref isFirstVertInNegativeSpace,
					gonsToProcess,
					tracedNegativeSegments);

				if (isFirstVertInNegativeSpace)
					continue; //the thing we just traced is from a negative perimeter edge.  Don't add to the products result.

				RemoveDegenerateVertices(product);
				if (product.vertices.Count >= 3)
					products.Add(product);
			}

			return products;
		}

		/// <summary>
		/// Walks positiveGon's boundary from edge 0 and, on each edge, looks for the nearest
		/// crossing with the other polygon; at a crossing the walk switches polygons and continues
		/// from the crossing point. Stretches walked on the hole are copied into a fragment, which
		/// is closed with the skipped positive vertices on returning to positiveGon and then pushed
		/// for its own trace. The loop ends only when the positive walk advances back to edge 0.
		/// isFirstVertInNegativeSpace is set on the first entry into the hole and is left as passed
		/// if the walk never enters it.
		/// </summary>
		private static Polygon TraceAndDivideAlleygon(Polygon positiveGon, Polygon negativeGon, bool isWindingCounterClockwise, bool isNegativeGonWindingCounterClockwise, ref bool isFirstVertInNegativeSpace, Stack<KeyValuePair<Polygon, bool>> gonsToProcess, List<AlleygonPerimeterSegment> tracedNegativeSegments)
		{
			int positiveGonVertCount = positiveGon.vertices.Count;
			int negativeGonVertCount = negativeGon.vertices.Count;

			Polygon resultPositiveGon = new Polygon();
			Polygon fragmentPolyGon = null;
			// furthestBackIdxInFragment is the positive edge the walk left from, and
			// furthestForwardAlong is the hit ratio on it; both are used to close or abandon the
			// current fragment.
			int furthestBackIdxInFragment = -1;
			float furthestForwardAlong = 0.0f;
			int iFirstEdge = 0;
			// iEdgeAtEnd numbers the edge being walked in workingPoly's own order, even when it is
			// traversed backwards.
			int iEdgeAtEnd = iFirstEdge;
			// The edge just left, excluded as a crossing candidate right after switching polygons
			// so the walk cannot cross straight back over it.
			int iMostRecentCut = -1;
			bool inPositiveGon = true;
			// Fraction along the current edge, in travel direction, where the walk resumes after a
			// crossing; negative infinity means starting at the edge's first vertex.
			float partialOffset = float.NegativeInfinity;
			int iEdgeTraversalDirection = 1;
			Vector2 bestIsectPoint = Vector2.Zero;
			bool skipAddingNextVert = false;
			bool haveSetFirstPointIntoHoleFlag = false;
			// Counts hole edges walked since entering. Exceeding the hole's vertex count means the
			// walk went all the way around without leaving.
			int edgeOverlapDepthInNegativeGon = 0;

			AlleygonPerimeterSegment currentFragmentPerimeterSegment = null;

			LineSegment curEdge = new LineSegment();
			Vector2 isectPoint = Vector2.Zero;

			if (SubtractAlleygonsAnimation.inst != null)
				SubtractAlleygonsAnimation.inst.New(positiveGon.vertices.First(), Color.Green, isFirstVertInNegativeSpace ? "0. start in" : "0. start out");
			while (true)
			{
				Polygon workingPoly = inPositiveGon ? positiveGon : negativeGon;
				int workingPolyVertCount = workingPoly.vertices.Count;
				//point1 is the end of the edge, and it's wrapped (around for traversal in the negative direction).


				if (iEdgeTraversalDirection > 0)
				{
					curEdge.point0 = workingPoly.vertices.ElementAt(iEdgeAtEnd);
					curEdge.point1 = workingPoly.vertices.ElementAt((iEdgeAtEnd + 1) % workingPolyVertCount);
				}
				else
				{
					curEdge.point1 = workingPoly.vertices.ElementAt(iEdgeAtEnd);
					curEdge.point0 = workingPoly.vertices.ElementAt((iEdgeAtEnd + 1) % workingPolyVertCount);
				}


				// Example: edge (0,0) to (10,0) with partialOffset 0.3 starts the walk at (3,0).
				if (partialOffset > 0.0f)
					curEdge.point0 = curEdge.point0 + (curEdge.point1 - curEdge.point0) * partialOffset;

				// skipAddingNextVert suppresses one vertex after an abandoned detour and is
				// cleared on every pass.
				if (!skipAddingNextVert)
					resultPositiveGon.vertices.Add(curEdge.point0);
				skipAddingNextVert = false;

				// While on the hole every point also goes into the fragment, so the fragment and
				// the result share this stretch point for point.
				if (!inPositiveGon)
					fragmentPolyGon.vertices.Add(curEdge.point0);

				Polygon otherPoly = inPositiveGon ? negativeGon : positiveGon;
				int otherPolyVertCount = otherPoly.vertices.Count;

				int bestCandidateIdx = -1;
				float smallestIntersect = float.PositiveInfinity;

				for (int candidateIdx = 0; candidateIdx < otherPolyVertCount; candidateIdx++)
				{
					// Candidate indices refer to otherPoly, which after a switch is the polygon
					// just left, so comparing against iMostRecentCut excludes the very edge that
					// was crossed.
					if (candidateIdx == iMostRecentCut)
						continue;

					if (TestEdgeIntersect(workingPoly, iEdgeAtEnd, otherPoly, candidateIdx, iEdgeTraversalDirection, ref isectPoint))
					{
						// hitRatio is the crossing's place along the current, possibly shortened,
						// edge: 0 at point0 and 1 at point1. The smallest accepted value is the
						// first crossing met.
						float hitRatio = Vector2.Dot((isectPoint - curEdge.point0), curEdge.point1 - curEdge.point0) / Vector2.Dot(curEdge.point1 - curEdge.point0, curEdge.point1 - curEdge.point0);

						// After a crossing the walk starts on the crossing point itself, which
						// would be found again at a ratio near zero.
						if (partialOffset >= 0.0f && hitRatio <= 0.0001f)
						{
							//we are starting on an edge that hits the end of the last point again.  Not a good candidate.
							continue;
						}
						//vertex-overlaps are not favored, and they do not count as even lambda values at v0 or v1.


						LineSegment otherEdge = new LineSegment(otherPoly.vertices.ElementAt(candidateIdx), otherPoly.vertices.ElementAt((candidateIdx + 1) % otherPolyVertCount));
						//make sure edge is cutting in the right direction for fragment or negative trace.

						if (!inPositiveGon)
						{
							// Leaving the hole, only positive edges crossed with the matching turn
							// sign are accepted, so the walk re-enters positiveGon heading
							// consistently with its winding.
							bool isOtherEdgeClockwise = Vector2.Cross(curEdge.point1 - curEdge.point0, otherEdge.point1 - otherEdge.point0) >= 0.0f;
							if (isOtherEdgeClockwise == isWindingCounterClockwise)
								continue;
						}

						Vector2 curOtherEdge = otherEdge.point1 - otherEdge.point0;
						Vector2 curOtherEdgeBase = otherEdge.point0;
						int curOtherEdgeDirection = 1; //local traversal direction for potential fragment.
						// Entering the hole, the candidate edge is oriented the way the walk would
						// follow it, so the later angle and ratio tests use travel direction.
						if (inPositiveGon && GetDirectionToFollowNegativePolygon(curEdge, curOtherEdge, isWindingCounterClockwise) < 0)
						{
							curOtherEdge = -curOtherEdge;
							curOtherEdgeBase = otherEdge.point1;
							curOtherEdgeDirection = -1;
						}

						// A candidate running almost straight back (cosine below -0.95, about 162
						// degrees or more) is skipped.
						if (Vector2.Dot(Vector2.GetNormalized(curEdge.point1 - curEdge.point0), Vector2.GetNormalized(curOtherEdge)) < -0.95f)
							continue;

						// otherHitRatio is the crossing's place along the oriented candidate. At 1
						// or beyond it sits at the candidate's far end, where the next edge takes
						// over.
						float otherHitRatio = Vector2.Dot((isectPoint - curOtherEdgeBase), curOtherEdge) / Vector2.Dot(curOtherEdge, curOtherEdge);
						if (otherHitRatio >= 1.0f)
							continue;

						//Evaluate cut candidacy for negative gon perimeter.   Floating-point intersection noise suggests that candidates must have steadfastly increasing orientation against the seams in the traceable set.
						// As a pratical matter, we're trying to disqualify things that are 180 or more against the seam, but for floating point intersection it can happen.   The best we can do is disqualify things
						// that are really close to that.
						if (inPositiveGon)
						{
							Vector2 otherEdgeDir = Vector2.GetNormalized(curOtherEdge);
							Vector2 incomingDir = Vector2.GetNormalized(curEdge.point1 - curEdge.point0);
							Vector2 outgoingDir = incomingDir;
							// When the crossing is at the current edge's start (ratio effectively
							// zero), the corner is formed with the previous edge; at its end, with
							// the following edge. Otherwise incoming and outgoing are equal and
							// the corner is a straight line through the crossing.
							if (hitRatio <= 1.4e-44f)
							{
								Vector2 priorVert = workingPoly.vertices.ElementAt((iEdgeAtEnd - iEdgeTraversalDirection + workingPolyVertCount) % workingPolyVertCount);
								incomingDir = curEdge.point0 - priorVert;
								incomingDir.Normalize();
							}
							else if (hitRatio >= 1.0f)
							{
								Vector2 nextVert = workingPoly.vertices.ElementAt((iEdgeAtEnd + 2 * iEdgeTraversalDirection + workingPolyVertCount) % workingPolyVertCount);
								outgoingDir = nextVert - curEdge.point1;
								outgoingDir.Normalize();
							}

							// The candidate must leave the corner at an angle beyond the polygon's
							// own outgoing edge, both measured from the reversed incoming
							// direction and folded into [0, 2π). Candidates lying along the
							// incoming edge, or within 0.001 radians of the corner angle, are
							// rejected to absorb rounding.
							float cornerAngle = TheMath.GetAngleBetweenNormalizedVector2(-incomingDir, outgoingDir);
							if (cornerAngle < 0.0f)
								cornerAngle += 2.0f * (float)Math.PI;
							float cutAngle = TheMath.GetAngleBetweenNormalizedVector2(-incomingDir, otherEdgeDir);
							if (!(Math.Abs(cutAngle) > 0.001f))
								continue;
							if (cutAngle < 0.0f)
								cutAngle += 2.0f * (float)Math.PI;
							if (!(Math.Abs(cutAngle - cornerAngle) > 0.001f) || cutAngle < cornerAngle)
								continue;
						}

						bool isAlreadyTraversedPerimeterEdge = false;
						if (inPositiveGon)
						{
							foreach (AlleygonPerimeterSegment trace in tracedNegativeSegments)
							{
								//test if trace contains candidate starting point or ending point for otherEdge.
								float normalizedCheckRatio = curOtherEdgeDirection > 0 ? otherHitRatio : 1.0f - otherHitRatio;
								if (IsEnteringPerimeterSegment(candidateIdx, normalizedCheckRatio, curOtherEdgeDirection, trace, negativeGonVertCount))
								{
									//We are river-walking out of a perimeter segment that we've already processed!  Do not use this candidate
									isAlreadyTraversedPerimeterEdge = true;
									break;
								}
							}
						}

						if (isAlreadyTraversedPerimeterEdge)
							continue;


						// Candidates whose ratios differ by at most 0.001 count as the same
						// crossing, typically at a shared vertex. The newer one replaces the best
						// only if the turn from the best candidate's oriented edge to its own has
						// the sign given by the positive polygon's clockwise flag.
						if (Math.Abs(hitRatio - smallestIntersect) <= 0.001f)
						{
							//tiebreaker.   Cut to the most neighbor-vertex-like line.
							Vector2 ourNeighborEdge = otherPoly.vertices.ElementAt((bestCandidateIdx + 1) % otherPolyVertCount) - otherPoly.vertices.ElementAt(bestCandidateIdx);
							if (inPositiveGon && GetDirectionToFollowNegativePolygon(curEdge, ourNeighborEdge, isWindingCounterClockwise) < 0)
								ourNeighborEdge = -ourNeighborEdge;
							bool ourNeighborEdgeTurnsCCW = Vector2.Cross(ourNeighborEdge, curOtherEdge) > 0.0f;
							bool clockwiseTrue = !isWindingCounterClockwise;

							//if we come up to this vertex via the vertex's clockwise edge, then we want that to result in additions to processing when we cross
							//the case with the whole gon being a hole of another gon.  This is because when we discovered an  outer immediately cuttable hole, we want
							//to go with the clockwise edge of the cutting segment.  But that doesn't make sense when the clockwise edge is on the inside of the hole.
							//so we want to just use the clockwise edges where they're definitely outside the hole.
							if (ourNeighborEdgeTurnsCCW == clockwiseTrue)
							{
								smallestIntersect = hitRatio;
								bestCandidateIdx = candidateIdx;
								bestIsectPoint = isectPoint;
							}
						}
						else if (hitRatio < smallestIntersect)
						{
							smallestIntersect = hitRatio;
							bestCandidateIdx = candidateIdx;
							bestIsectPoint = isectPoint;
						}
					}
				}

				// A crossing was found: switch polygons and resume on the crossed edge.
				if (bestCandidateIdx != -1)
				{
					if (SubtractAlleygonsAnimation.inst != null)
						SubtractAlleygonsAnimation.inst.Continue(bestIsectPoint, inPositiveGon ? Color.Red : Color.Green, "" + resultPositiveGon.vertices.Count + ". switch to " + (inPositiveGon ? "-" : "+"));
					iMostRecentCut = iEdgeAtEnd;
					inPositiveGon = !inPositiveGon;
					// Entering the hole starts a fresh fragment and a perimeter segment that
					// begins at the crossing on hole edge bestCandidateIdx.
					if (!inPositiveGon)
					{
						//just switched to negative side..  trace from here out to the edge we stopped at aka the last point in positive space
						fragmentPolyGon = new Polygon();
						furthestBackIdxInFragment = iEdgeAtEnd;
						edgeOverlapDepthInNegativeGon = 0;
						furthestForwardAlong = smallestIntersect;
						currentFragmentPerimeterSegment = new AlleygonPerimeterSegment();
						currentFragmentPerimeterSegment.iStartEdge = bestCandidateIdx; //this is a perimeter segment of the negative gon trace.
						currentFragmentPerimeterSegment.startRatio = ComputeEdgeRatio(negativeGon, bestCandidateIdx, bestIsectPoint, 0.0f);
					}
					else
					{
						// Leaving the hole closes the fragment with the crossing point, then the
						// positive vertices from the re-entry edge's start walking backward,
						// stopping before the edge the walk left from. Example: leaving on edge 2
						// and re-entering on edge 5 appends vertices 5, 4 and 3 after the hole
						// stretch.
						fragmentPolyGon.vertices.Add(bestIsectPoint);
						//start at the last point we stopped on in negative space.
						int lastOneBehind = bestCandidateIdx;
						while (lastOneBehind != furthestBackIdxInFragment)
						{
							fragmentPolyGon.vertices.Add(positiveGon.vertices.ElementAt(lastOneBehind));
							lastOneBehind = (lastOneBehind - 1 + positiveGonVertCount) % positiveGonVertCount;
						}

						RemoveDegenerateVertices(fragmentPolyGon);
						if (fragmentPolyGon.vertices.Count >= 3)
						{
							// The fragment is given positiveGon's winding and queued with the
							// opposite in-hole flag from the current trace, so the caller treats
							// the two as lying on opposite sides of the hole boundary.
							if (TheMath.HaveDifferentSign(fragmentPolyGon.ComputeWindingOrder(), isWindingCounterClockwise ? 1.0f : -1.0f))
								fragmentPolyGon.vertices.Reverse();
							gonsToProcess.Push(new KeyValuePair<Polygon, bool>(fragmentPolyGon, !isFirstVertInNegativeSpace));
						}

						fragmentPolyGon = null;
						furthestBackIdxInFragment = -1;

						//add the fragment's segment that we just hit in a negative poly so that we can use it when we process the fragment.
						currentFragmentPerimeterSegment.iEndEdge = iEdgeAtEnd;
						currentFragmentPerimeterSegment.endRatio = ComputeEdgeRatio(negativeGon, iEdgeAtEnd, bestIsectPoint, 1.0f);
						if (iEdgeTraversalDirection < 0)
						{
							int swap = currentFragmentPerimeterSegment.iEndEdge;
							currentFragmentPerimeterSegment.iEndEdge = currentFragmentPerimeterSegment.iStartEdge;
							currentFragmentPerimeterSegment.iStartEdge = swap;

							float swap2 = currentFragmentPerimeterSegment.endRatio;
							currentFragmentPerimeterSegment.endRatio = currentFragmentPerimeterSegment.startRatio;
							currentFragmentPerimeterSegment.startRatio = swap2;
						}

						tracedNegativeSegments.Add(currentFragmentPerimeterSegment);
						currentFragmentPerimeterSegment = null;
					}

					iEdgeAtEnd = bestCandidateIdx;

					Vector2 edgeStart = otherPoly.vertices.ElementAt(bestCandidateIdx);
					Vector2 edgeEnd = otherPoly.vertices.ElementAt((bestCandidateIdx + 1) % otherPolyVertCount);
					//check winding direction of cut edge.
					if (inPositiveGon)
					{
						// On positiveGon the walk always goes forward; on the hole
						// GetDirectionToFollowNegativePolygon picks the direction from the
						// incoming edge.
						iEdgeTraversalDirection = 1;
					}
					else
						iEdgeTraversalDirection = GetDirectionToFollowNegativePolygon(curEdge, edgeEnd - edgeStart, isWindingCounterClockwise);


					// The first direction taken on the hole, compared with the hole's winding,
					// decides whether this trace counts as lying in the hole.
					if (!haveSetFirstPointIntoHoleFlag && !inPositiveGon)
					{
						isFirstVertInNegativeSpace = (iEdgeTraversalDirection > 0) != isNegativeGonWindingCounterClockwise;
						haveSetFirstPointIntoHoleFlag = true;
					}

					// partialOffset is measured from the end the walk starts at. Example: edge
					// (0,0) to (10,0) crossed at (3,0) gives 0.3 forward and 0.7 backward.
					// Near-zero-length edges start at their vertex instead.
					if (iEdgeTraversalDirection > 0)
					{
						Vector2 segment = edgeEnd - edgeStart;
						float squaredLength = Vector2.Dot(segment, segment);
						if (squaredLength >= 1.4e-43f)
							partialOffset = Vector2.Dot(bestIsectPoint - edgeStart, segment) / squaredLength;
						else
							partialOffset = float.NegativeInfinity;
					}
					else
					{
						Vector2 segment = edgeStart - edgeEnd;
						float squaredLength = Vector2.Dot(segment, segment);
						if (squaredLength >= 1.4e-43f)
							partialOffset = Vector2.Dot(bestIsectPoint - edgeEnd, segment) / squaredLength;
						else
							partialOffset = float.NegativeInfinity;
					}
				}
				else
				{
					// No crossing on this edge: move to the next edge in travel direction and
					// start at its vertex.
					iMostRecentCut = -1;
					partialOffset = float.NegativeInfinity;
					if (inPositiveGon)
					{
						iEdgeAtEnd = (iEdgeAtEnd + iEdgeTraversalDirection + workingPolyVertCount) % workingPolyVertCount;
						// Returning to the first edge closes the walk; this is the loop's only
						// exit.
						if (iEdgeAtEnd == iFirstEdge)
						{
							if (SubtractAlleygonsAnimation.inst != null)
								SubtractAlleygonsAnimation.inst.Continue(curEdge.point1, Color.Green, "done!");
							break;
						}
						else
						{
							if (SubtractAlleygonsAnimation.inst != null)
								SubtractAlleygonsAnimation.inst.Continue(curEdge.point1, Color.Green, "" + resultPositiveGon.vertices.Count);
						}
					}
					else
					{
						iEdgeAtEnd = (iEdgeAtEnd + iEdgeTraversalDirection + negativeGonVertCount) % negativeGonVertCount;
						edgeOverlapDepthInNegativeGon++;
						// A full lap around the hole without a usable exit abandons the detour.
						// The fragment's points are removed from the end of the result, which
						// works because both received the same points since entering. The walk
						// then returns to the positive edge it left and resumes 0.0001 past the
						// entry crossing without adding that restart point.
						if (edgeOverlapDepthInNegativeGon > negativeGonVertCount)
						{
							if (fragmentPolyGon.vertices.Count > 0)
							{
								resultPositiveGon.vertices.RemoveRange(resultPositiveGon.vertices.Count - fragmentPolyGon.vertices.Count, fragmentPolyGon.vertices.Count);
								fragmentPolyGon.vertices.Clear();
							}

							skipAddingNextVert = true;
							inPositiveGon = true;
							iEdgeTraversalDirection = 1;
							iEdgeAtEnd = furthestBackIdxInFragment;
							partialOffset = Math.Max(0.0f, furthestForwardAlong) + 0.0001f;
							if (SubtractAlleygonsAnimation.inst != null)
							{
								Vector2 newPos = positiveGon.vertices.ElementAt(iEdgeAtEnd);
								Vector2 anotherNewPos = positiveGon.vertices.ElementAt((iEdgeAtEnd + 1) % positiveGonVertCount);
								newPos = newPos + (anotherNewPos - newPos) * partialOffset;
								SubtractAlleygonsAnimation.inst.New(newPos, Color.Green, "" + resultPositiveGon.vertices.Count + ". abort dead end");
							}
							//reset and cancel fragment.
							continue;
						}
						if (SubtractAlleygonsAnimation.inst != null)
							SubtractAlleygonsAnimation.inst.Continue(curEdge.point1, Color.Red, "" + resultPositiveGon.vertices.Count);
					}
				}
			}

			return resultPositiveGon;
		}

		/// <summary>
		/// Projects edgePoint onto edge iEdge of gon in its stored direction and returns the
		/// fraction along it, snapping values within 0.0001 of either end to exactly 0 or 1 so the
		/// endpoint checks in IsEnteringPerimeterSegment can match. Example: edge (0,0) to (10,0)
		/// and point (9.9995,0) give 0.99995, returned as 1. Near-zero edges return defaultValue.
		/// </summary>
		private static float ComputeEdgeRatio(Polygon gon, int iEdge, Vector2 edgePoint, float defaultValue)
		{
			int vertCount = gon.vertices.Count;

			Vector2 startPoint = gon.vertices[iEdge];
			Vector2 edge = gon.vertices[(iEdge + 1) % vertCount] - startPoint;
			float lengthSq = Vector2.Dot(edge, edge);
			if (lengthSq > 1.4e-43f)
			{
				float ratio = Vector2.Dot(edgePoint - startPoint, edge) / lengthSq;
				if (ratio < 0.0001f)
					ratio = 0.0f;
				else if (ratio > 0.9999f)
					ratio = 1.0f;
				return ratio;
			}

			return defaultValue;
		}

		/// <summary>
		/// Returns +1 to follow the hole edge's stored direction or -1 to follow it backwards.
		/// Nearly parallel edges (sine of the angle at most 0.01) keep the direction that agrees
		/// with the incoming edge. Otherwise a non-negative cross product gives -1 for a
		/// counterclockwise positive polygon and +1 for a clockwise one, and a negative cross
		/// product gives the reverse.
		/// </summary>
		private static int GetDirectionToFollowNegativePolygon(LineSegment incomingTraceEdge, Vector2 negativeEdgeVec, bool isWindingCounterClockwise)
		{
			float angle = Vector2.Cross(Vector2.GetNormalized(incomingTraceEdge.point1 - incomingTraceEdge.point0), Vector2.GetNormalized(negativeEdgeVec));
			if (Math.Abs(angle) <= 0.01f)
				return Vector2.Dot(incomingTraceEdge.point1 - incomingTraceEdge.point0, negativeEdgeVec) >= 0.0f ? 1 : -1;

			bool a = Vector2.Cross(incomingTraceEdge.point1 - incomingTraceEdge.point0, negativeEdgeVec) >= 0;
			bool b = !isWindingCounterClockwise;

			return a != b ? -1 : 1;
		}

		/// <summary>
		/// Repeatedly removes the first vertex lying within 0.05 of the segment joining its
		/// neighbors, or whose neighbors point almost the same way from it (cosine above 0.99,
		/// under about 8 degrees), then rescans until no vertex qualifies. Example: (0,0),
		/// (5,0.01), (10,0) loses its middle vertex. A polygon that falls below three vertices ends
		/// up empty, so callers check the count.
		/// </summary>
		private static void RemoveDegenerateVertices(Polygon gon)
		{
			while (true)
			{
				int deadVertIdx = -1;
				for (int i = 0; i < gon.vertices.Count; i++)
				{
					Vector2 prevVert = gon.vertices[(i - 1 + gon.vertices.Count) % gon.vertices.Count];
					Vector2 thisVert = gon.vertices[i];
					Vector2 nextVert = gon.vertices[(i + 1) % gon.vertices.Count];

					if (Vector2.Length(TheMath.GetNearestPointOnSegment(thisVert, prevVert, nextVert) - thisVert) < 0.05f)
					{
						deadVertIdx = i;
						break;
					}

					if (Vector2.Dot(Vector2.GetNormalized(prevVert - thisVert), Vector2.GetNormalized(nextVert - thisVert)) > 0.99f)
					{
						deadVertIdx = i;
						break;
					}
				}

				if (deadVertIdx == -1)
					break;
				gon.vertices.RemoveAt(deadVertIdx);
			}
		}

		/// <summary>
		/// Rebuilds adjacency from trigs by comparing every triangle with every other, so the cost
		/// grows with the square of the triangle count. Edges match by vertex index in either
		/// order, never by position, which is why MapIt welds vertices first. Each link is written
		/// in both directions, and a master slot that is already filled is not searched again. The
		/// existing array is reused when its length already matches.
		/// </summary>
		private void BuildAdjacency()
		{
			if (adjacency == null || adjacency.Length != trigs.Length)
				adjacency = new int[trigs.Length];
			for (int i = 0; i < adjacency.Length; i++)
				adjacency[i] = -1;

			int verticesPerTriangle = 3;
			int triCount = trigs.Length / verticesPerTriangle;

			for (int iTriMaster = 0; iTriMaster < triCount; iTriMaster++)
			{
				int iVertM0 = trigs[iTriMaster * 3 + 0];
				int iVertM1 = trigs[iTriMaster * 3 + 1];
				int iVertM2 = trigs[iTriMaster * 3 + 2];
				for (int iTriSlave = 0; iTriSlave < triCount; iTriSlave++)
				{
					if (iTriSlave == iTriMaster)
						continue;

					int iVertS0 = trigs[iTriSlave * 3 + 0];
					int iVertS1 = trigs[iTriSlave * 3 + 1];
					int iVertS2 = trigs[iTriSlave * 3 + 2];

					// Slot 0 is master edge (M0, M1); GetAdjacentEdge reports which slave edge
					// carries the same two indices.
					if (adjacency[iTriMaster * 3] == -1)
					{
						int edge1 = GetAdjacentEdge(iVertS0, iVertS1, iVertS2, iVertM0, iVertM1);
						if (edge1 != -1)
						{
							int alreadyHasBackEdge = adjacency[iTriSlave * 3 + edge1];  // See if the slave triangle already has this edge.
							// Finding the slave slot already linked means the edge is shared by
							// more than two triangles. The three triangle indices are kept for
							// DebugDraw, and the slave's link is overwritten.
							if (alreadyHasBackEdge != -1)
								debugDrawHighlight = new int[] { iTriSlave, iTriMaster, alreadyHasBackEdge };
							adjacency[iTriMaster * 3] = iTriSlave;
							adjacency[iTriSlave * 3 + edge1] = iTriMaster;
						}
					}

					if (adjacency[iTriMaster * 3 + 1] == -1)
					{
						int edge2 = GetAdjacentEdge(iVertS0, iVertS1, iVertS2, iVertM1, iVertM2);
						if (edge2 != -1)
						{
							adjacency[iTriMaster * 3 + 1] = iTriSlave;
							adjacency[iTriSlave * 3 + edge2] = iTriMaster;
						}
					}

					if (adjacency[iTriMaster * 3 + 2] == -1)
					{
						int edge3 = GetAdjacentEdge(iVertS0, iVertS1, iVertS2, iVertM2, iVertM0);
						if (edge3 != -1)
						{
							adjacency[iTriMaster * 3 + 2] = iTriSlave;
							adjacency[iTriSlave * 3 + edge3] = iTriMaster;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns which edge of triangle (A, B, C) joins the two given indices in either order: 0
		/// for A-B, 1 for B-C, 2 for C-A, and -1 if none does. Example: A 4, B 7, C 9 with edge (9,
		/// 4) gives 2.
		/// </summary>
		private static int GetAdjacentEdge(int vertA, int vertB, int vertC, int edgeStart, int edgeEnd)
		{
			if (edgeStart == vertA && edgeEnd == vertB) return 0;
			if (edgeStart == vertB && edgeEnd == vertA) return 0;

			if (edgeStart == vertB && edgeEnd == vertC) return 1;
			if (edgeStart == vertC && edgeEnd == vertB) return 1;

			if (edgeStart == vertC && edgeEnd == vertA) return 2;
			if (edgeStart == vertA && edgeEnd == vertC) return 2;

			return -1;
		}

		/// <summary>
		/// Rebuilds the whole mesh. Every obstacle is grown by alleyDist, each grown obstacle is
		/// subtracted from all polygons produced so far, and the survivors are welded, triangulated
		/// and linked. A bounds polygon with fewer than three vertices clears the mesh instead.
		/// Each call starts a new subtraction recording.
		/// </summary>
		public void MapIt(List<Polygon> obstagons, Polygon bounds)
		{
			if (bounds.vertices.Count < 3)
			{
				boundaryPolygon = null;
				verts = null;
				trigs = null;
				adjacency = null;
				cachedOffScreenTriangleMap = null;
				return;
			}

			SubtractAlleygonsAnimation.inst = new SubtractAlleygonsAnimation();

			//Try out alleygons
			Stack<Polygon> polygons = new Stack<Polygon>();
			Polygon start = new Polygon();
			start.vertices.AddRange(bounds.vertices);
			polygons.Push(start);
			boundaryPolygon = new Polygon();
			boundaryPolygon.vertices.AddRange(bounds.vertices);
			List<Polygon> expandedObstagons = new List<Polygon>();
			// Each obstacle edge is offset by 0.1 to the side chosen by the obstacle's winding
			// sign, so both orientations shift the same way relative to their own edges.
			float alleyDist = 0.1f;

			foreach (Polygon obstagon in obstagons)
			{
				Polygon expanded = new Polygon(obstagon);
				int vertCount = expanded.vertices.Count;


				float wind = expanded.ComputeWindingOrder() >= 0.0f ? 1.0f : -1.0f;
				for (int iObVert = 0; iObVert < vertCount; iObVert++)
				{
					Vector2 obstagonVert = obstagon.vertices[iObVert];
					Vector2 obstagonNextVert = obstagon.vertices[(iObVert + 1) % vertCount];
					Vector2 obstagonPriorVert = obstagon.vertices[(iObVert - 1 + vertCount) % vertCount];

					// Each vertex moves to where its two neighboring edges meet after both are
					// offset. Example: at a square corner the vertex moves 0.1 along both axes,
					// about 0.141 diagonally, and sharper corners move farther. Offsets use the
					// original vertices, so each vertex is computed independently; when
					// Intersect.LineLine finds no meeting point the vertex stays put.
					Vector2 a = Vector2.GetNormalized(TheMath.Vector2Rotate90(obstagonVert - obstagonPriorVert)) * wind * alleyDist;
					Vector2 b = Vector2.GetNormalized(TheMath.Vector2Rotate90(obstagonNextVert - obstagonVert)) * wind * alleyDist;

					Vector2 t = obstagonVert;
					if (Intersect.LineLine(new LineSegment(obstagonPriorVert + a, obstagonVert + a), new LineSegment(obstagonVert + b, obstagonNextVert + b), ref t))
						obstagonVert = t;

					expanded.vertices[iObVert] = obstagonVert;
				}

				// Reversing obstacles with a positive original winding value gives the grown
				// obstacles a common orientation before subtraction.
				if (wind > 0.0f)
					expanded.vertices.Reverse();

				expandedObstagons.Add(expanded);
			}

			Stack<Polygon> remainingPolygons = new Stack<Polygon>();

			// After each obstacle the stacks swap, so the next obstacle is subtracted from this
			// round's products and the emptied stack collects the next round's.
			foreach (Polygon negativePoly in expandedObstagons)
			{
				while (polygons.Count > 0)
				{
					Polygon workingPoly = polygons.Pop();
					List<Polygon> products = SubtractAlleygons(workingPoly, negativePoly);
					foreach (Polygon p in products)
						remainingPolygons.Push(p);
				}

				Stack<Polygon> swap = polygons;
				polygons = remainingPolygons;
				remainingPolygons = swap;
			}

			List<Vector2> newVerts = new List<Vector2>();
			List<int> newTrigs = new List<int>();
			List<int> newTriDebugInfo = new List<int>();

			int gonIdx = 0;
			foreach (Polygon polygon in polygons)
			{
				int[] newVertIndices = new int[polygon.vertices.Count];
				for (int iPolyVert = 0; iPolyVert < newVertIndices.Length; iPolyVert++)
				{
					Vector2 vertPos = polygon.vertices[iPolyVert];
					// Welding: a vertex within 0.05 of one already stored reuses its index, found
					// by linear search, so shared polygon edges get matching indices and
					// BuildAdjacency can link triangles across polygons.
					int existing = newVerts.FindIndex(v => { return Vector2.Length(v- vertPos) < 0.05f; });
					if (existing >= 0)
						newVertIndices[iPolyVert] = existing;
					else
					{
						newVertIndices[iPolyVert] = newVerts.Count;
						newVerts.Add(vertPos);
					}
				}

				List<int> lastResult = new List<int>();
				// Ear triangulation returns indices into this polygon's vertex list, which
				// newVertIndices maps onto welded indices.
				polygon.TriangulateByEars(lastResult, 0, true);
				int trigCount = lastResult.Count / 3;
				for (int i = 0; i < trigCount; i++)
				{
					int newT0 = newVertIndices[lastResult[i * 3 + 0]];
					int newT1 = newVertIndices[lastResult[i * 3 + 1]];
					int newT2 = newVertIndices[lastResult[i * 3 + 2]];

					if (newT0 == newT1 || newT0 == newT2 || newT1 == newT2) //degenerate cases with duplicate index not good for adjacency calcs.
						continue;

					newTrigs.Add(newT0);
					newTrigs.Add(newT1);
					newTrigs.Add(newT2);

					// One debug entry per kept triangle keeps triDebugInfo aligned with trigs.
					newTriDebugInfo.Add(gonIdx);
				}
				gonIdx++;
			}

			verts = newVerts.ToArray();
			newVerts = null;
			trigs = newTrigs.ToArray();
			newTrigs = null;
			triDebugInfo = newTriDebugInfo.ToArray();
			newTriDebugInfo = null;
			// Adjacency is rebuilt last because it reads the new trigs.
			BuildAdjacency();

		}

		/// <summary>
		/// Replays the subtraction recording, then outlines each triangle projected at the given
		/// height, or only those listed in triFilter, skipping entries out of range. The face color
		/// is chosen in order of override: source-polygon color, then highlight, then off-screen
		/// tint, and finally hover, which also shows the triangle index under the mouse.
		/// </summary>
		public void DebugDraw(float height, int[] triFilter = null)
		{
			if (SubtractAlleygonsAnimation.inst != null)
				SubtractAlleygonsAnimation.inst.Draw();

			int triCount = trigs.Length / 3;
			Color selectionColor = new Color(0.0f, 1.0f, 1.0f, 0.25f);
			Color hoverColor = new Color(1.0f, 1.0f, 1.0f, 0.25f);
			Color wireColor = new Color(0.0f, 0.0f, 1.0f, 1.0f);
			Color offscreenTint = new Color(1.0f, 0.0f, 0.0f, 0.25f);

			bool[] offscreenTriangleMap = GetOffScreenTrianglesMap(height);

			int drawCount = triFilter != null ? triFilter.Length : triCount;
			for (int i = 0; i < drawCount; i++)
			{
				int iTri = triFilter != null ? triFilter[i] : i;
				if (iTri < 0 || iTri >= triCount)
					continue;

				Vector2 vert0 = Camera.WorldToPixel(Vector3.FromXyAndZ(verts.ElementAt(trigs.ElementAt(iTri * 3 + 0)), height));
				Vector2 vert1 = Camera.WorldToPixel(Vector3.FromXyAndZ(verts.ElementAt(trigs.ElementAt(iTri * 3 + 1)), height));
				Vector2 vert2 = Camera.WorldToPixel(Vector3.FromXyAndZ(verts.ElementAt(trigs.ElementAt(iTri * 3 + 2)), height));

				int debugNum = triDebugInfo[iTri];
				Color faceColor = DebugRender.debugColors[debugNum % DebugRender.debugColors.Length];
				faceColor.A = 64;

				if (debugDrawHighlight != null && debugDrawHighlight.Contains(iTri))
					faceColor = selectionColor;

				if (offscreenTriangleMap[iTri])
					faceColor = offscreenTint;

				if (Intersect.PointTriangle(Mouse.pos, vert0, vert1, vert2))
				{
					DebugRender.DrawUnderMouse("path mesh tri: " + iTri);
					faceColor = hoverColor;
				}

				PolygonFace face = new PolygonFace(new PolygonFace() { vertices = { vert0, vert1, vert2 }, color = faceColor, depth = 0.9999f });
				face.color = wireColor;
				face.depth = 1.0f;
				GUI.theCanvas.AddOutline(face, 1.0f);
			}
		}

		/// <summary>
		/// Clamps point into every triangle and keeps the closest result, so a point inside the
		/// mesh gets distance zero and comes back unchanged. Ties keep the lower triangle index.
		/// With no triangles it returns -1 and leaves nearestPoint equal to point. The search is
		/// linear in the triangle count.
		/// </summary>
		public int FindNearestTriangle(Vector2 point, out Vector2 nearestPoint)
		{
			int triCount = trigs.Length / 3;
			int nearestTriIdx = -1;
			nearestPoint = point;
			float nearestPointDistSquared = float.PositiveInfinity;
			for (int iTri = 0; iTri < triCount; iTri++)
			{
				Vector2 vert0 = verts[trigs[iTri * 3 + 0]];
				Vector2 vert1 = verts[trigs[iTri * 3 + 1]];
				Vector2 vert2 = verts[trigs[iTri * 3 + 2]];

				Vector2 thisNearestPoint = TheMath.ClampPointToTriangle(point, vert0, vert1, vert2);
				float distSquared = Vector2.LengthSquared(point - thisNearestPoint);
				if (distSquared < nearestPointDistSquared)
				{
					nearestPointDistSquared = distSquared;
					nearestTriIdx = iTri;
					nearestPoint = thisNearestPoint;
				}
			}
			return nearestTriIdx;
		}

		/// <summary>
		/// Convenience form that turns the hit ratio into a position along start to end and drops
		/// the edge normal. Example: start (0,0), end (10,0) and ratio 0.4 give (4,0).
		/// </summary>
		public int Probe(int startTriangle, Vector2 start, Vector2 end, out Vector2 hitPosition)
		{
			float dummy;
			Vector2 ihateyou;
			int result = Probe(startTriangle, start, end, out dummy, out ihateyou);
			hitPosition = start + (end - start) * dummy;
			return result;
		}

		/// <summary>
		/// Follows the segment from start to end, beginning in startTriangle and crossing shared
		/// edges, and returns the last triangle entered. In each triangle the exit is the edge the
		/// segment leaves through with the smallest parameter. If that parameter exceeds 1 the end
		/// lies in this triangle and the walk stops with ratio 1; otherwise it crosses to the
		/// neighbor, and a -1 neighbor stops it at that edge with its normal reported. Example: an
		/// exit at 0.4 through a wall edge returns hitRatio 0.4 and that triangle.
		/// </summary>
		public int Probe(int startTriangle, Vector2 start, Vector2 end, out float hitRatio, out Vector2 hitEdgeNormal)
		{
			int result = -1;

			int triangle = startTriangle;
			LineSegment ray = new LineSegment(start, end);
			LineSegment edge = new LineSegment();
			Vector2 rayNormalized = end - start;
			float finalRatio = 1.0f;
			Vector2 edgeNormal = Vector2.Zero;
			while (triangle != -1)
			{
				result = triangle;

				int edgeNumber = -1;
				float minLambda = float.PositiveInfinity;
				Vector2 v0 = verts[trigs[triangle * 3 + 0]];
				Vector2 v1 = verts[trigs[triangle * 3 + 1]];
				Vector2 v2 = verts[trigs[triangle * 3 + 2]];
				Vector2 center = (v0 + v1 + v2) / 3.0f;
				for (int iEdge = 0; iEdge < 3; iEdge++)
				{

					Vector2 edgeStart = verts[trigs[triangle * 3 + iEdge]];
					Vector2 edgeEnd = verts[trigs[triangle * 3 + ((iEdge + 1) % 3)]];
					edge.point0 = edgeStart;
					edge.point1 = edgeEnd;

					// After the flip below, the normal points from the edge toward the centroid,
					// so a negative dot with the segment direction marks an edge the segment
					// leaves through; this inward-facing normal is the one reported.
					Vector2 edgeNormalCandidate = TheMath.Vector2Rotate90(edgeEnd - edgeStart);
					//make sure it points away from the triangle.
					if (Vector2.Dot(center - edgeStart, edgeNormalCandidate) < 0.0f)
						edgeNormalCandidate = -edgeNormalCandidate;

					if (Vector2.Dot(rayNormalized, edgeNormalCandidate) < 0.0f) //only consider edges that we're headed towards.  negative means crossing from inside to outside.
					{
						float lambda = 0.0f;
						// The parameter runs along the segment, 0 at start and 1 at end; only the
						// smallest among leaving edges is the real exit.
						if (Intersect.LineLine(ray, edge, ref lambda))
						{
							if (lambda < minLambda)
							{
								minLambda = lambda;
								edgeNumber = iEdge;
								edgeNormal = edgeNormalCandidate;
							}
						}
					}
				}

				// No leaving edge, as with a zero-length segment, stops the walk in this triangle
				// with the ratio from the previous crossing, or 1 if there was none.
				if (edgeNumber != -1)
				{
					if (minLambda > 1.0f)
					{
						finalRatio = 1.0f;
						edgeNormal = Vector2.Zero;
						triangle = -1;
					}
					else
					{
						finalRatio = minLambda;
						// A wall edge yields -1 here, which ends the loop with this crossing's
						// ratio and normal.
						triangle = adjacency[triangle * 3 + edgeNumber];
					}
				}
				else
				{
					triangle = -1; //use this triangle and lambda
				}
			}

			// The ratio is clamped to [0, 1]. The normal is zero before normalizing when no wall
			// was hit.
			hitRatio = TheMath.Limit(finalRatio, 0.0f, 1.0f);
			hitEdgeNormal = edgeNormal;
			hitEdgeNormal.SafeNormalize(float.Epsilon);

			return result;
		}

		/// <summary>
		/// Moves from start toward end and, on hitting a wall, keeps the part of the push that runs
		/// along it. Each round probes the remaining push, stops just short of the hit, shrinks the
		/// push by the part used, and removes every component running against a hit normal or
		/// against the original direction. After the first real movement the leftover push is
		/// capped once at leeway. At most 16 probes run.
		/// </summary>
		public int SlideTowardDestination(int startTriangle, Vector2 start, Vector2 end, out Vector2 hit)
		{
			float leeway = 0.1f; //how far can you slide, even if the push against the wall is greater.
			int curTri = startTriangle;
			Vector2 incomingPush = end - start;
			Vector2 pos = start;
			float pushAmount = 1.0f; //percentage of travel for the original push.  if we meet a corner, we'll subtract off travel, leaving us with less travel. Then we'll recalculate.
			int miscount = 0;
			// A remaining push shorter than 1% of the full move ends the slide.
			float minSlideDist = (end - start).Length() * 0.01f;
			Vector2 pushDir = end - start;
			pushDir.SafeNormalize(float.Epsilon);
			// Holds every constraint direction met so far, beginning with the original push
			// direction so the slide can never move backwards.
			LinkedList<Vector2> incoming = new LinkedList<Vector2>();
			incoming.AddLast(pushDir);
			bool notFirst = false;
			while (pushAmount > float.Epsilon && miscount < 16)
			{
				//for getting close to underlying collidable objects we'd better not push exactly...  because the conversion from pixels
				//to our world measurements rely on a lot of floating-point operations, both with our assets and with the pixel-to-world conversions.

				curTri = Probe(curTri, pos, pos + incomingPush, out float hitRatio, out Vector2 hitEdgeNormal);
				// Stopping at 99% of the way to the hit keeps pos just short of the wall.
				Vector2 nextPos = pos + incomingPush * hitRatio * 0.99f;

				pos = nextPos;

				if (incomingPush.Length() < minSlideDist)
					break;

				//diminish amount to push.
				float distMoved = 1.0f - hitRatio;
				pushAmount *= distMoved;
				incomingPush *= distMoved;

				//resolve the hit normal with the accumulated push
				if (hitEdgeNormal.LengthSquared() > 0.5f)
				{
					incoming.AddFirst(hitEdgeNormal);
				}
				// Example: a push of (10,10) from (0,0) against a wall at x = 4 whose normal is
				// (-1,0) gives hitRatio 0.4, pos (3.96,3.96) and a push scaled to (6,6). Clipping
				// removes the x part, leaving (0,6), and the leeway cap then shortens it to
				// (0,0.1).
				foreach (Vector2 vec in incoming)
					incomingPush -= vec * Math.Min(Vector2.Dot(vec, incomingPush), 0);

				if (!notFirst)
				{
					// The cap applies once: on the first round that has moved more than
					// minSlideDist from start, or on any round after the first.
					if (miscount > 0 || (start - pos).Length() > minSlideDist)
					{
						notFirst = true;
						float pushLength = incomingPush.Length();
						if (pushLength > leeway)
							incomingPush *= leeway / pushLength;
					}
				}

				miscount++;
			}

			hit = pos;
			return curTri;
		}

		/// <summary>
		/// Straight-line distance, used as the search heuristic.
		/// </summary>
		private float EstimateRemainingPathDist(Vector2 pathPoint, Vector2 destination)
		{
			return Vector2.Length(destination - pathPoint);
		}
		/// <summary>
		/// Fills result with a path from start to destination, reusing what result already holds
		/// when neither end has changed. Both ends are clamped onto the mesh with
		/// FindNearestTriangle, and a destination far off the mesh is answered by sliding instead
		/// of searching. The search treats triangles as nodes, each entered at the point of the
		/// shared edge nearest the destination, then string-pulls the triangle corridor through
		/// ComputeSmoothPath. If the destination triangle is never reached, the path ends at the
		/// point of the closest triangle nearest the destination.
		/// </summary>
		public void FindPath(Vector2 start, Vector2 destination, ref PathMesh.Path result, bool[] isTriClosedMap = null, List<Polygon> obstagons = null, bool uniformDirection = false, bool slideOnly = false, bool allowSlide = true)
		{
			// A zero-length request yields an empty path marked as reached, with both triangle
			// indices reset to -1 so the next request recomputes.
			if (Vector2.LengthSquared(destination - start) <= float.Epsilon)
			{
				result.startingTri = -1;
				result.destinationTri = -1;
				result.start = start;
				result.destination = start;
				result.validDestination = start;
				result.points.Clear();
				result.tris.Clear();
				result.reachedDestination = true;
				return;
			}
			// Without a mesh the answer is a straight two-point line, not marked as reached.
			if (trigs == null)
			{
				result.start = start;
				result.destination = destination;
				result.validDestination = destination;
				result.points.Clear();
				result.points.Add(start);
				result.points.Add(destination);
				result.tris.Clear();
				result.reachedDestination = false;
				result.destinationTri = 0;
				result.startingTri = 0;
				return;
			}

			int triCount = trigs.Length / 3;

			// A start or destination that moved by any amount, an unknown triangle, or a previous
			// path that did not arrive forces recomputation; otherwise result is left untouched.
			bool startingTriNeedsUpdate = result.startingTri == -1 || Vector2.LengthSquared(result.start - start) > float.Epsilon;
			bool destTriNeedsUpdate = result.destinationTri == -1 || !result.reachedDestination || Vector2.LengthSquared(result.destination - destination) > float.Epsilon;

			if (!startingTriNeedsUpdate && !destTriNeedsUpdate)
				return; //no changes.

			Vector2 pathStart;
			int startTri = -1;
			if (!startingTriNeedsUpdate && result.points.Count > 0)
			{
				// With an unchanged start, the first point of the previous path, already clamped
				// onto the mesh, is reused.
				pathStart = result.points.First();
				startTri = result.startingTri;
			}
			else
			{
				startTri = FindNearestTriangle(start, out pathStart);
				result.startingTri = startTri;
				result.start = start;
			}

			Vector2 finalDestination;
			int finalDestinationTri = -1;
			if (!destTriNeedsUpdate)
			{
				finalDestination = result.validDestination;
				finalDestinationTri = result.destinationTri;
			}
			else
			{
				finalDestinationTri = FindNearestTriangle(destination, out finalDestination);

				if (allowSlide)
				{
					// A clamped destination 1 unit or more from the requested one (squared
					// distance at least 1) lies off the mesh. The path then becomes a straight
					// line to wherever a slide from the start stops, not marked as reached.
					// Example: a destination 3 units inside an obstacle ends at the slide's
					// stopping point.
					bool beenThereAlready = Vector2.DistanceSquared(finalDestination, destination) < 1.0f;

					if (!beenThereAlready)
						finalDestinationTri = SlideTowardDestination(startTri, pathStart, destination, out finalDestination);

					result.destinationTri = finalDestinationTri;
					result.validDestination = finalDestination;
					result.destination = destination;

					if (finalDestinationTri == -1 || !beenThereAlready)
					{
						result.points.Clear();
						result.points.Add(pathStart);
						result.points.Add(finalDestination);
						result.reachedDestination = false;
						result.tris.Clear();
						result.tris.Add(startTri);
						return;
					}
				}
				else
				{
					result.destinationTri = finalDestinationTri;
					result.validDestination = finalDestination;
					result.destination = destination;
				}
			}

			// slideOnly skips the search: the path is a straight slide, reported as reached when
			// it stops within about 0.03 of the valid destination (squared distance 0.001).
			if (slideOnly)
			{
				finalDestinationTri = SlideTowardDestination(startTri, pathStart, destination, out finalDestination);
				result.points.Clear();
				result.points.Add(pathStart);
				result.points.Add(finalDestination);
				result.reachedDestination = (finalDestination - result.validDestination).LengthSquared() <= 0.001f;
				result.tris.Clear();
				result.tris.Add(startTri);
				if (finalDestinationTri != startTri)
					result.tris.Add(finalDestinationTri);
				return;
			}

			// Triangles the caller marks closed start closed, so the search never enters them.
			bool[] isClosedMap = new bool[triCount];
			int i;
			for (i = 0; i < triCount; i++)
				isClosedMap[i] = false;

			if (isTriClosedMap != null)
			{
				int len = isTriClosedMap.Length;
				for (int j = 0; j < len; j++)
				{
					if (isTriClosedMap[j])
						isClosedMap[j] = true;
				}
			}

			Vector2 overallDirection = Vector2.GetNormalized(finalDestination - start);

			// Cost so far is the straight distance between successive entry points, and the
			// estimate adds the straight distance to the destination. The open list stays sorted
			// by that total through binary-search insertion, so First() is a node with the lowest
			// estimate.
			PathFindNode startNode = new PathFindNode(startTri, pathStart, null, 0.0f, EstimateRemainingPathDist(pathStart, finalDestination));
			List<PathFindNode> openSet = new List<PathFindNode>();
			openSet.Add(startNode);


			PathFindNode halts = null;
			PathFindNode closest = null;
			int maxPathFindingIterations = 10000;
			while (openSet.Count > 0)
			{
				PathFindNode current = openSet.First();
				openSet.Remove(current);

				// Tracks the node with the lowest remaining estimate, which is used as the end of the path
				// when the destination is never reached.
				if (closest == null || (closest.estimatedTotalPathThroughHere - closest.shortestKnownPathFromStartToHere) > (current.estimatedTotalPathThroughHere - current.shortestKnownPathFromStartToHere))
					closest = current;

				int iTriCur = current.triIdx;
				// Reaching the destination triangle records the best such node but does not stop
				// the search, which runs until the open list empties or 10000 iterations pass.
				if (iTriCur == finalDestinationTri) //then we're there.
				{
					if (halts == null || halts.estimatedTotalPathThroughHere > current.estimatedTotalPathThroughHere)
						halts = current;
				}

				// A triangle is closed once expanded, so it is never expanded again or re-added to
				// the open list.
				isClosedMap[iTriCur] = true;

				Vector2 curIncomingPosition = current.incomingPosition;

				for (int iEdge = 0; iEdge < 3; iEdge++)
				{
					int iAdjacentTri = adjacency[iTriCur * 3 + iEdge];
					if (iAdjacentTri == -1)
						continue;
					if (isClosedMap[iAdjacentTri])
						continue;

					Vector2 edgeStart = verts[trigs[iTriCur * 3 + iEdge]];
					Vector2 edgeEnd = verts[trigs[iTriCur * 3 + ((iEdge + 1) % 3)]];

					// The crossing point into the neighbor is the point of the shared edge nearest
					// the destination, not its midpoint.
					Vector2 nearestOnEdge = TheMath.GetNearestPointOnSegment(finalDestination, edgeStart, edgeEnd);
					Vector2 realExitVector = nearestOnEdge - curIncomingPosition;
					float exitVectorLength = realExitVector.Length();

					if (uniformDirection)
					{
						// uniformDirection drops any step whose direction has a negative dot with
						// the overall start-to-destination direction, so the path never moves
						// back.
						if (exitVectorLength > 0.0001f && Vector2.Dot(realExitVector / exitVectorLength, overallDirection) < 0.0f)
							continue;
					}

					float potential_shortestKnownPathFromStartToHere = current.shortestKnownPathFromStartToHere + exitVectorLength;
					float potential_estimatedTotalPathThroughHere = potential_shortestKnownPathFromStartToHere + EstimateRemainingPathDist(nearestOnEdge, finalDestination);

					int foundIdx = openSet.FindIndex(n => { return n.triIdx == iAdjacentTri; });
					// A shorter route to a triangle already waiting in the open list updates it in
					// place: the node is removed, rewired and reinserted at its new sorted
					// position.
					if (foundIdx >= 0)
					{
						PathFindNode existingNode = openSet.ElementAt(foundIdx);
						if (existingNode.shortestKnownPathFromStartToHere > potential_shortestKnownPathFromStartToHere)
						{
							openSet.RemoveAt(foundIdx);
							existingNode.cameFrom = current;
							existingNode.cameFromEdgeIdx = iEdge;
							existingNode.incomingPosition = nearestOnEdge;
							existingNode.shortestKnownPathFromStartToHere = potential_shortestKnownPathFromStartToHere;
							existingNode.estimatedTotalPathThroughHere = potential_estimatedTotalPathThroughHere;

							int findIdxAfterAdjustment = openSet.BinarySearch(existingNode, PathFindNodeComparer.inst);
							if (findIdxAfterAdjustment < 0)
							{
								//~index is first element larger than value.
								findIdxAfterAdjustment = ~findIdxAfterAdjustment;
							}

							openSet.Insert(findIdxAfterAdjustment, existingNode);
						}
					}
					else
					{
						PathFindNode n = new PathFindNode(iAdjacentTri, nearestOnEdge, current, potential_shortestKnownPathFromStartToHere, potential_estimatedTotalPathThroughHere);
						n.cameFromEdgeIdx = iEdge;

						int findIdxAfterAdjustment = openSet.BinarySearch(n, PathFindNodeComparer.inst);
						if (findIdxAfterAdjustment < 0)
						{
							//~index is first element larger than value.
							findIdxAfterAdjustment = ~findIdxAfterAdjustment;
						}

						openSet.Insert(findIdxAfterAdjustment, n);
					}
				}

				//just bail.
				if ((--maxPathFindingIterations)<= 0)
					break;
			}

			result.points.Clear();
			result.tris.Clear();
			result.reachedDestination = halts != null;

			Vector2 furthestReachablePosition = finalDestination;

			// Without arrival, the path ends at the point of the closest node's triangle nearest
			// the destination.
			if (!result.reachedDestination && closest != null)
			{
				//then it's not in that triangle, so we need to compute where it is, or find some other way to let us get a path through to the current destination as closely as possible
				//just choose the spot on triangle in that network that is the closest to the destination point.
				int iTriNegative1 = closest.triIdx * 3 + 0;
				Vector2 negativeHolePoly0 = verts[trigs[iTriNegative1]];
				Vector2 negativeHolePoly1 = verts[trigs[iTriNegative1 + 1]];
				Vector2 negativeHolePoly2 = verts[trigs[iTriNegative1 + 2]];

				furthestReachablePosition = TheMath.ClampPointToTriangle(finalDestination, negativeHolePoly0, negativeHolePoly1, negativeHolePoly2);
			}

			// Walking cameFrom links from the end builds the corridor backwards. For each triangle
			// the portal is the edge its successor entered through, and both portal lists start
			// with the end point as a zero-width portal.
			PathFindNode hint = result.reachedDestination ? halts : closest;
			if (hint != null)
			{
				List<Vector2> portalStart = new List<Vector2>();
				List<Vector2> portalEnd = new List<Vector2>();
				portalStart.Add(furthestReachablePosition);
				portalEnd.Add(furthestReachablePosition);
				PathFindNode node = hint;
				bool isPortalStartListOuter = true;
				int iLastEdge = -1;
				while (node != null)
				{
					int tri = node.triIdx;
					result.tris.Add(tri);

					if (iLastEdge != -1)
					{
						Vector2 v0 = verts[trigs[tri * 3 + iLastEdge]];
						Vector2 v1 = verts[trigs[tri * 3 + ((iLastEdge + 1) % 3)]];
						portalStart.Add(v0);
						portalEnd.Add(v1);

						// Once the third vertex of a portal's triangle falls on the negative side
						// of that portal, the two lists swap roles as funnel sides; the test is
						// not repeated after that.
						if (isPortalStartListOuter)
						{
							Vector2 v2 = verts[trigs[tri * 3 + ((iLastEdge + 2) % 3)]];
							float crossZ = Vector2.Cross(v1 - v0, v2 - v0);
							if (crossZ < 0.0f - float.Epsilon)
							{
								isPortalStartListOuter = false; //swap direction because projection points out of inner circle aka points the wrong way.
							}
						}
					}

					iLastEdge = node.cameFromEdgeIdx;
					node = node.cameFrom;
				}

				// Reversing puts triangles and portals in start-to-end order, leaving the
				// zero-width end portal last.
				result.tris.Reverse();
				portalStart.Reverse();
				portalEnd.Reverse();

				//determine winding order now that we've added the destination point as the target.  However, if we went against
				//the winding direction, we need to flip the lists.



				if (isPortalStartListOuter)
				{
					ComputeSmoothPath(result, pathStart, portalStart, portalEnd);
				}
				else
				{
					ComputeSmoothPath(result, pathStart, portalEnd, portalStart);
				}
			}
		}

		/// <summary>
		/// A search node for one triangle. cameFromEdgeIdx is the edge of the previous node's
		/// triangle that led here, -1 at the start, and incomingPosition is where the path enters
		/// on that edge. The two costs are the distance travelled so far and that distance plus the
		/// remaining estimate.
		/// </summary>
		private class PathFindNode
		{
			public int cameFromEdgeIdx = -1;
			public Vector2 incomingPosition;
			public int triIdx;
			public PathFindNode cameFrom;
			public float shortestKnownPathFromStartToHere;
			public float estimatedTotalPathThroughHere;

			public PathFindNode(int tri, Vector2 pos, PathFindNode cf, float startToHere, float startToEnd)
			{
				triIdx = tri;
				incomingPosition = pos;
				cameFrom = cf;
				shortestKnownPathFromStartToHere = startToHere;
				estimatedTotalPathThroughHere = startToEnd;
			}
		}

		private class PathFindNodeComparer : IComparer<PathFindNode>
		{
			public static PathFindNodeComparer inst = new PathFindNodeComparer();

			/// <summary>
			/// Orders nodes by estimated total. Equal totals compare as 0, so BinarySearch may land
			/// anywhere among equal nodes.
			/// </summary>
			public int Compare(PathFindNode a, PathFindNode b)
			{
				return Math.Sign(a.estimatedTotalPathThroughHere - b.estimatedTotalPathThroughHere);
			}
		}

		/// <summary>
		/// Cached search result that FindPath both reads and writes. Start, destination and the two
		/// triangle indices decide whether a new search is needed, and -1 in a triangle index
		/// forces one. validDestination is the clamped or slid end actually aimed for.
		/// </summary>
		public class Path
		{
			public bool reachedDestination = false;
			public Vector2 start = Vector2.Zero;
			public Vector2 destination = Vector2.Zero;
			public Vector2 validDestination = Vector2.Zero;
			public List<Vector2> points = new List<Vector2>();
			public List<int> tris = new List<int>();
			public int startingTri = -1;
			public int destinationTri = -1;

			public Path() { }
			public Path(PathMesh.Path rhs)
			{
				Copy(rhs);
			}

			/// <summary>
			/// Copies the lists element by element, so the copy does not share lists with rhs.
			/// </summary>
			public void Copy(PathMesh.Path rhs)
			{
				start = rhs.start;
				destination = rhs.destination;
				validDestination = rhs.validDestination;
				points.Clear();
				points.AddRange(rhs.points);
				tris.Clear();
				tris.AddRange(rhs.tris);
				startingTri = rhs.startingTri;
				destinationTri = rhs.destinationTri;
				reachedDestination = rhs.reachedDestination;
			}
		}

		//This should really be called "string pull"
		public void ComputeSmoothPath(Path result, Vector2 startingPoint, List<Vector2> portalEdgeStart, List<Vector2> portalEdgeEnd)
		{
			// Funnel string-pulling: starting with startingPoint as apex, the funnel is narrowed
			// by each next portal's start and end points. When narrowing one side makes it cross
			// the other, the other side's point becomes a new apex, is appended to the path, and
			// the scan restarts from the portal after it. Points are appended to result.points
			// without clearing it first.
			result.points.Add(startingPoint);

			int numEdges = portalEdgeEnd.Count;
			if (numEdges > 0)
			{
				Vector2 apex = startingPoint;
				int portalStartIdx = 0;
				int portalEndIdx = 0;
				Vector2 portalStart = Vector2.Zero;
				Vector2 portalEnd = Vector2.Zero;
				int i = 0;
				// Portals whose ends are collinear with the apex (cross product within 0.0001),
				// such as the zero-width end portal, cannot open a funnel and are skipped.
				while (i < numEdges)
				{
					portalStartIdx = i;
					portalEndIdx = i;
					portalStart = portalEdgeStart[portalStartIdx];
					portalEnd = portalEdgeEnd[portalEndIdx];
					float cross = TheMath.Vector2Cross(portalStart - apex, portalEnd - apex);
					i++;
					if (Math.Abs(cross) > 0.0001f)
						break;
				}

				while (i < numEdges)
				{
					Vector2 portalStart2 = portalEdgeStart[i];
					Vector2 portalEnd2 = portalEdgeEnd[i];
					bool isEndIdxCase = false;

					// A new start point is taken when it does not widen the funnel on the start
					// side. If the start side then crosses or touches the end side, the end point
					// is a corner the path must turn around.
					if (TheMath.Vector2Cross(portalStart - apex, portalStart2 - apex) >= 0.0f)
					{
						portalStart = portalStart2;
						portalStartIdx = i;
						if (TheMath.Vector2Cross(portalStart - apex, portalEnd - apex) <= 0.0f)
						{
							isEndIdxCase = true;
							apex = portalEnd;
							result.points.Add(apex);
							i = portalEndIdx + 1;
						}
					}

					if (!isEndIdxCase)
					{
						// The end side is tightened the same way with the opposite sign, and a
						// crossing makes the start point the corner.
						if (TheMath.Vector2Cross(portalEnd - apex, portalEnd2 - apex) <= 0.0f)
						{
							portalEnd = portalEnd2;
							portalEndIdx = i;
							if (TheMath.Vector2Cross(portalStart - apex, portalEnd - apex) <= 0.0f)
							{
								isEndIdxCase = true;
								apex = portalStart;
								result.points.Add(apex);
								i = portalStartIdx + 1;
							}
						}
					}

					// After a new apex the funnel restarts at the next portal. Past the last
					// portal, -1 marks that no final point remains to append.
					if (isEndIdxCase)
					{
						if (i < numEdges)
						{
							portalStartIdx = i;
							portalEndIdx = i;
							portalStart = portalEdgeStart[i];
							portalEnd = portalEdgeEnd[i];
							i++;
						}
						else
						{
							portalStartIdx = -1;
							portalEndIdx = -1;
                        }
                    }
					else
						i++;
				}

				// The final funnel's start point is the last path point; for the zero-width end
				// portal it is the destination itself.
				if (portalStartIdx != -1)
					result.points.Add(portalStart);
			}
		}

		/// <summary>
		/// Greedy line-of-sight shortening of a point list in place. From each point it tests later
		/// points, starting two ahead, and removes the points between it and the farthest one
		/// passed before the first failing test. A test fails when the physics probe from the
		/// current point is not clear or the straight line crosses a boundary edge extended by
		/// 0.001 at each end. Example: P0 seeing P2 and P3 but not P4 removes P1 and P2. It reads
		/// boundaryPolygon, so MapIt must have set it.
		/// </summary>
		public void SmoothPathOld(List<Vector2> points, List<Polygon> obstagons)
		{
			ABouncy pathFollower = new ABouncy();
			pathFollower.collideWithOtherBouncies = false;
			pathFollower.obstagons = obstagons;
			for (int i = 0; i + 2 < points.Count; i++)
			{
				pathFollower.position = points[i];
				// Starting at i + 1 means nothing is removed when even the point two ahead fails.
				int oneLastSeenClear = i + 1;
				int farthestReachableIndex;
				for (farthestReachableIndex = i + 2; farthestReachableIndex < points.Count; farthestReachableIndex++)
				{
					if (!Physics.IsProbeClear(pathFollower, points[farthestReachableIndex] - pathFollower.position))
						break;

					int bndyVertexCount = boundaryPolygon.vertices.Count;
					LineSegment line = new LineSegment(points[i], points[farthestReachableIndex]);
					Vector2 isect = Vector2.Zero;
					bool hitBoundarySignificantly = false;
					for (int j = 0; j < bndyVertexCount; j++)
					{
						Vector2 vert0 = boundaryPolygon.vertices[j];
						Vector2 vert1 = boundaryPolygon.vertices[(j + 1) % bndyVertexCount];

						Vector2 oneMM = Vector2.GetNormalized(vert1 - vert0) * 0.001f;
						if (Intersect.LineSegmentLineSegment(line, new LineSegment(vert0 - oneMM, vert1 + oneMM), ref isect))
						{
							hitBoundarySignificantly = true;
							break;
						}
					}

					if (hitBoundarySignificantly)
						break;

					oneLastSeenClear = farthestReachableIndex;
				}

				int rangeLength = oneLastSeenClear - (i + 1);
				if (rangeLength > 0)
				{
					points.RemoveRange(i + 1, rangeLength);
				}
			}
		}

		/// <summary>
		/// Flags each triangle whose screen-space bounding box, projected at the given height,
		/// misses the viewport expanded by 2. The result is cached by frame number only, so a later
		/// call in the same frame returns the flags from the first height requested. The array is
		/// reused across frames while the triangle count matches. It returns null before a mesh
		/// exists. A triangle flagged on-screen may still lie outside the view, since only its box
		/// is tested.
		/// </summary>
		public bool[] GetOffScreenTrianglesMap(float height)
		{
			if (verts == null)
				return null;

			if (cachedOffScreenTriangleMap != null && cachedOffScreenTriangleMapFrame == Game.frameCount)
				return cachedOffScreenTriangleMap;

			int triangleCount = trigs.Length / 3;

			if (cachedOffScreenTriangleMap == null || cachedOffScreenTriangleMap.Length != triangleCount)
				cachedOffScreenTriangleMap = new bool[triangleCount];

			FloatRectangle viewBounds = TheGraphics.ViewportBounds.ToFloatRectangle();
			viewBounds.ExpandBy(2.0f, true);
			FloatRectangle testRect = new FloatRectangle();
			for (int iTri = 0; iTri < triangleCount; iTri++)
			{
				Vector2 vert0 = Camera.WorldToPixel(Vector3.FromXyAndZ(verts[trigs[iTri * 3 + 0]], height));
				Vector2 vert1 = Camera.WorldToPixel(Vector3.FromXyAndZ(verts[trigs[iTri * 3 + 1]], height));
				Vector2 vert2 = Camera.WorldToPixel(Vector3.FromXyAndZ(verts[trigs[iTri * 3 + 2]], height));

				testRect.corner0 = vert0;
				testRect.corner1 = vert1;
				testRect.ExpandToContain(vert2);

				cachedOffScreenTriangleMap[iTri] = !Intersect.RectangleRectangle(viewBounds, testRect);
			}

			cachedOffScreenTriangleMapFrame = Game.frameCount;
			return cachedOffScreenTriangleMap;
		}
		
	}
}
