using System;
using System.Collections.Generic;

namespace Clunky
{
    /// <summary>
    /// This is sort of like a LineBatch class but ours takes a slightly different approach.
    /// Instead, it stores a number of connected line segments ("sequences") and can then convert these
    /// into a set of polygons like LineMitre.
    /// 
    /// In the future, we might instead generate PolygonFaces directly by adding a verbose AddLine function
    /// to PolygonCanvas but maintaining this class for debugging purposes is easier.
    /// </summary>
    class RenderLineBatch
    {
        /// <summary>
        /// Represents a connected series of line segments (e.g. a polygon shape)
        /// </summary>
        public class Sequence
        {
            /// <summary>
            /// List of points where the sequence derives its line segments (2 vertices per line segment)
            /// The vertices are shared between consecutive line segments.
            /// These points must be interpreted in a line strip/line loop fashion.
            /// </summary>
            public List<Vector2> vertices = new List<Vector2>();

            /// <summary>
            /// Whether the last vertex connects back to the first.
            /// </summary>
            public bool isLoop;
            public float depth;
            /// <summary>
            /// Copied onto every PolygonFace made from this sequence.
            /// </summary>
            public byte group;

            /// <summary>
            /// Given vertex index, get the corners of the line segment that should represent the vertex,
            /// with extra points added for convex corners for vertices we are neighboring.
            /// In the future we might want this to return an arbitrary shape rather than limited to
            /// rectangles, but namely we will allow a larger poly result in "totally convex" cases
            /// where we cannot compute a good result0 or result1.
            /// 
            /// Also note this does not attempt to create more complicated corners but a later step
            /// could take the given vertices for stroke corners and create bevels (or whatever).
            /// </summary>
            public bool ComputeVertexCorners(int iVert, float halfLineWidth, bool isForEdgeEnd,
                out Vector2 result0, out Vector2 result1,
                out Vector2 convexResult, out bool hasConvexResult, out bool isConvexResultFor0)
            {
                // vertices per sequence are typically few so doing this is not expensive
                int prevVertIndex = -1;
                int nextVertIndex = -1;
                int vertCount = vertices.Count;

                hasConvexResult = false;
                isConvexResultFor0 = false;
                convexResult = Vector2.Zero;

                // In a loop every vertex has both neighbours, and index 0 and the last index wrap
                // to each other.
                if (isLoop)
                {
                    // Wraparound prev and next vertices because we are working with a loop
                    prevVertIndex = iVert - 1;
                    nextVertIndex = iVert + 1;

                    if (prevVertIndex < 0) prevVertIndex = vertCount - 1;
                    if (nextVertIndex > vertCount - 1) nextVertIndex = 0;
                }
                else
                {
                    // Only set prev and next when not near an edge
                    if (iVert > 0) prevVertIndex = iVert - 1;
                    // In an open strip the ends keep -1 for the missing neighbour, and the
                    // single-neighbour code below handles them.
                    if (iVert < vertices.Count - 1) nextVertIndex = iVert + 1;
                }

                Vector2 fallback = vertices[iVert];
                result0 = fallback;
                result1 = fallback;

                // Handling in between vertices
                if (nextVertIndex != -1 && prevVertIndex != -1)
                {
                    Vector2 prevVertex = vertices[prevVertIndex];
                    Vector2 v0 = fallback;
                    Vector2 nextVertex = vertices[nextVertIndex];

                    Vector2 s0 = v0 - prevVertex;
                    Vector2 s1 = nextVertex - v0;

                    // A zero-length segment cannot be normalized, so it falls through to the
                    // single-neighbour code.
                    if (s0.LengthSquared() > 0 && s1.LengthSquared() > 0)
                    {
                        Vector2 s0Perp = TheMath.Vector2Rotate90(s0);
                        s0Perp.Normalize();
                        Vector2 s1Perp = TheMath.Vector2Rotate90(s1);
                        s1Perp.Normalize();
                        
                        // Without the normalize the result range could be larger
                        // Could be positive (left) or negative (right) or exactly 90
                        float crossz = Vector2.Cross(s0Perp, s1Perp);
                        // The averaged normal points along the corner bisector, scaled to half the
                        // width, and is used as the extra outer point on a sharp corner.
                        Vector2 crossPerpAccurate =
                            Vector2.Lerp(s0Perp, s1Perp, 0.5f).GetNormalized() * halfLineWidth;

                        s0Perp *= halfLineWidth;
                        s1Perp *= halfLineWidth;
                       
                        // Lots of ways to construct a polygon mitre here
                        // result0/result1 ends up being the shared vertex of the coming-in and going-out segments
                        // reach prev, move with s0
                        LineSegment lag0 = new LineSegment(prevVertex - s0Perp, v0 - s0Perp);
                        // reach prev, move with s0
                        LineSegment lag1 = new LineSegment(prevVertex + s0Perp, v0 + s0Perp);
                        // reach v0, move with s1
                        LineSegment lag2 = new LineSegment(v0 - s1Perp, nextVertex - s1Perp);
                        // reach v0, move with s1
                        LineSegment lag3 = new LineSegment(v0 + s1Perp, nextVertex + s1Perp);

                        // Parallel offset lines have no intersection, so straight runs fall
                        // through to the simple perpendicular offset below.
                        bool should = Intersect.LineLine(lag0, lag2, ref result0) &&
                            Intersect.LineLine(lag1, lag3, ref result1);

                        if (should)
                        {
                            if (crossz > float.Epsilon)
                            {
                                // A mitre farther than sqrt(2) half-widths from the vertex (past a
                                // right-angle corner) is replaced by the plain offset of the
                                // incoming or outgoing segment plus a bisector point, so sharp
                                // angles do not make long spikes.
                                if (Vector2.DistanceSquared(result0, v0) > halfLineWidth * halfLineWidth * 2)
                                {
                                    // At a segment's far end the incoming segment's offset is
                                    // used, at its near end the outgoing one's, so each stroke
                                    // quad matches its own segment.
                                    result0 = isForEdgeEnd ? v0 - s0Perp : v0 - s1Perp;
                                    hasConvexResult = true;
                                    isConvexResultFor0 = true;
                                    convexResult = v0 - crossPerpAccurate;
                                }
                            }
                            else if (crossz < -float.Epsilon)
                            {
                                if (Vector2.DistanceSquared(result1, v0) > halfLineWidth * halfLineWidth * 2)
                                {
                                    result1 = isForEdgeEnd ? v0 + s0Perp : v0 + s1Perp;
                                    hasConvexResult = true;
                                    isConvexResultFor0 = false;
                                    convexResult = v0 + crossPerpAccurate;
                                }
                            }
                            // For degenerate case, tangent faces so exactly 90 degree angle,
                            // so keep mitre result as it is
                        
                            return true;
                        }
                    }
                }
                
                // fall-through
                // Up to 1 neighboring vertex degenerate
                Vector2 toNext;
                // Open ends and degenerate corners use the perpendicular of one neighbouring
                // segment, preferring the next one.
                if (nextVertIndex != -1)
                {
                    toNext = vertices[nextVertIndex] - fallback;
                    if (toNext.LengthSquared() > 0)
                    {
                        Vector2 toNextPerp = TheMath.Vector2Rotate90(toNext);
                        toNextPerp.Normalize();
                        toNextPerp *= halfLineWidth;
                        result0 = fallback - toNextPerp;
                        result1 = fallback + toNextPerp;
                    
                        return true;
                    }
                }

                Vector2 fromPrev;
                if (prevVertIndex != -1)
                {
                    fromPrev = fallback - vertices[prevVertIndex];
                    if (fromPrev.LengthSquared() > 0)
                    {
                        Vector2 fromPrevPerp = TheMath.Vector2Rotate90(fromPrev);
                        fromPrevPerp.Normalize();
                        fromPrevPerp *= halfLineWidth;
                        result0 = fallback - fromPrevPerp;
                        result1 = fallback + fromPrevPerp;

                        return true;
                    }
                }

                return false;
            }
        }
        
        /// <summary>
        /// Represents the stroke sequences that we want to eventually pass to the rendering system as polygons.
        /// The stroke sequences can form a path, loop, or etc.
        /// </summary>
        public List<Sequence> sequences = new List<Sequence>();

        /// <summary>
        /// Add a single line segment (an open sequence) to be rendered.
        /// </summary>
        public void AddLineSegment(LineSegment seg, float depth)
        {
            Sequence seq = new Sequence();
            seq.isLoop = false;
            seq.vertices.Add(seg.point0);
            seq.vertices.Add(seg.point1);
            seq.depth = depth;

            sequences.Add(seq);
        }

        /// <summary>
        /// Add a rectangle (a sequence with 4 segments) to be rendered.
        /// </summary>
        public void AddRectangle(FloatRectangle rect, float depth)
        {
            Sequence seq = new Sequence();
            seq.isLoop = true;
            seq.vertices.Add(rect.TopLeft);
            seq.vertices.Add(rect.TopRight);
            seq.vertices.Add(rect.BottomRight);
            seq.vertices.Add(rect.BottomLeft);
            seq.depth = depth;
            sequences.Add(seq);
        }
        
        /// <summary>
        /// Add a polygon (forming a sequence) to be rendered.
        /// </summary>
        public Sequence AddGon(Polygon gon, float depth)
        {
            Sequence seq = new Sequence();
            seq.isLoop = true;
            seq.vertices.AddRange(gon.vertices);
            seq.depth = depth;
            sequences.Add(seq);
            return seq;
        }
        
        /// <summary>
        /// The line width for rendering.
        /// </summary>
        public float lineWidth = 1;
        
        /// <summary>
        /// The color for rendering.
        /// </summary>
        public Color color = Color.Purple;
        
        /// <summary>
        /// Convert the stroke sequences in the LineBatch to a bunch of PolygonFaces (stroke polygons),
        /// so that the renderer can render them as a bunch of filled-in polygons once they are passed to it.
        /// </summary>
        public List<PolygonFace> MakeGons()
        {
            List<PolygonFace> result = new List<PolygonFace>();

            // Corners are offset half the width on each side, so the full stroke is lineWidth
            // wide.
            float halfStrokeWidth = lineWidth * 0.5f;
            
            // For each sequence
            foreach (Sequence seq in sequences)
            {
                int vertCount = seq.vertices.Count;
                for (int i = 0; i < vertCount; i++)
                {
                    // Only do the closing edge if we are a loop
                    if (!seq.isLoop && i >= vertCount - 1) continue;
                    
                    // Wraparound
                    int next = (i + 1) % vertCount;

                    Vector2 corner0Left;
                    Vector2 corner0Right;
                    Vector2 cornerPerp0;
                    bool hasPerp0;
                    bool hasPerp0For0;
                    Vector2 corner1Left;
                    Vector2 corner1Right;
                    Vector2 cornerPerp1;
                    bool hasPerp1;
                    bool hasPerp1For0;

                    // Each segment is built from its own start and end corners, so shared vertices
                    // are computed twice, once for each side of the join.
                    if (seq.ComputeVertexCorners(i, halfStrokeWidth, false, 
                        out corner0Left, out corner0Right, out cornerPerp0, out hasPerp0, out hasPerp0For0) &&
                        seq.ComputeVertexCorners(next, halfStrokeWidth, true,
                        out corner1Left, out corner1Right, out cornerPerp1, out hasPerp1, out hasPerp1For0))
                    {
                        PolygonFace poly = new PolygonFace();
                        // The corners go left, right, right, left so the polygon winds around the
                        // quad, with any bevel points placed between the corner pairs.
                        poly.vertices.Add(corner0Left);
                        if (hasPerp0) poly.vertices.Add(cornerPerp0);
                        poly.vertices.Add(corner0Right);
                        poly.vertices.Add(corner1Right);
                        if (hasPerp1) poly.vertices.Add(cornerPerp1);
                        poly.vertices.Add(corner1Left);

                        poly.color = color;
                        poly.depth = seq.depth;
                        poly.group = seq.group;
                        
                        result.Add(poly);
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Takes the resulting polygons of making the line batch to gons and adds them all to the canvas which
        /// the client can then queue to the polygon renderer to be drawn directly.
        /// </summary>
        public void DrawToCanvas(PolygonCanvas canvas)
        {
            List<PolygonFace> polys = MakeGons();

            foreach (PolygonFace poly in polys)
            {
                canvas.Add(poly);
            }
        }
        
        /// <summary>
        /// Goes from a pretty alleygon to a render line batch.
        /// </summary>
        public static RenderLineBatch FromPrettyAlleygon(PolygonFace gon, float lineWidth)
        {
            // The polygon becomes a closed loop stroke that keeps its colour, depth and group.
            RenderLineBatch thw = new RenderLineBatch();
            thw.color = gon.color;
            thw.lineWidth = lineWidth;
            Sequence seq = thw.AddGon(gon, gon.depth);
            seq.group = gon.group;
            return thw;
        }
    }
}
