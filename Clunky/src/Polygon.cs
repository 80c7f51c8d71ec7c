using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
    /// <summary>
    /// A polygon is an ordered ring of vertices, and the last vertex connects back to the first.
    /// Most helpers below expect at least three vertices, and some also expect a particular
    /// winding.
    /// </summary>
    public class Polygon
    {
        public List<Vector2> vertices = new List<Vector2>();

        public Polygon()
        {
        }

        /// <summary>
        /// Vector2 is a struct, so the vertices are copied. Changing this copy never moves the
        /// other polygon's points.
        /// </summary>
        public Polygon(Polygon other)
        {
            vertices.AddRange(other.vertices);
        }

        /// <summary>
        /// Cuts the polygon at the first vertex that is a local extremum in Y. The cut goes to the
        /// closest vertex in Y on the far side, and each piece is then split further by
        /// BreakIntoMonotonic.
        /// </summary>
        public List<Polygon> BreakIntoMonotonic3()
        {
            List<Polygon> pieces = new List<Polygon>();
            int n = vertices.Count;

            int topMostConvex = -1;
            int bottomMostConvex = -1;

            // Find a convex vertex that can be cut with an horizontal line
            for (int i = 0; i < n; ++i)
            {
                Vector2 cur = vertices.ElementAt(i);
                Vector2 prev = vertices.ElementAt((i + n - 1) % n);
                Vector2 next = vertices.ElementAt((i + 1) % n);

                // The signs of these two Y deltas classify the vertex. If they agree, or either is
                // zero, both neighbours sit on the same side vertically, so the vertex is a local
                // extremum.
                float vecPrev = prev.Y - cur.Y;
                float vecNext = next.Y - cur.Y;

                // NOTE: does not handle the case where both vecPrev and vecNext are 0
                if (vecPrev * vecNext >= 0.0f)
                {   // Local extremum, find a vertex to cut to.
                    // When both neighbours lie at or above the vertex in Y, the cut looks for a
                    // target with Y at or below it. Among those it picks the highest one.
                    if (vecPrev + vecNext >= 0.0f)
                    {   // The convex vertex is a local minimum, so the cut goes upwards.
                        float highestY = 0.0f;

                        for (int j = 0; j < n; ++j)
                        {
                            // C# % keeps the sign of the dividend, so relIndex can be negative.
                            // Abs(relIndex) > 1 skips the vertex itself and its immediate index
                            // neighbours, because a cut to an adjacent vertex would just be an
                            // existing edge.
                            int relIndex = (j - i) % n;

                            if (Math.Abs(relIndex) > 1)
                            {
                                Vector2 to = vertices.ElementAt(j);
                                if (to.Y <= cur.Y)
                                {
                                    if (topMostConvex == -1 || to.Y > highestY)
                                    {   // Found a vertex that is lower than us.
                                        topMostConvex = j;
                                        highestY = to.Y;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {   // The convex vertex is a local maximum, so the cut goes downwards.
                        float lowestY = 0.0f;

                        for (int j = 0; j < n; ++j)
                        {
                            int relIndex = (j - i) % n;

                            if (Math.Abs(relIndex) > 1)
                            {
                                Vector2 to = vertices.ElementAt(j);
                                if (to.Y >= cur.Y)
                                {
                                    // This reuses topMostConvex as the target slot in both
                                    // branches. It must still be -1 when the scan for this vertex
                                    // starts for the first-found test to work.
                                    if (topMostConvex == -1 || to.Y < lowestY)
                                    {   // Found a vertex that is higher than us.
                                        topMostConvex = j;
                                        lowestY = to.Y;
                                    }
                                }
                            }
                        }
                    }

                    // The search stops at the first extremum that has a usable target. The current
                    // vertex becomes the other end of the cut.
                    if (topMostConvex != -1)
                    {
                        bottomMostConvex = i;
                        break;  // I made it!!!!
                    }
                }
            }

            // We actually made a cut ?!
            if (topMostConvex != -1)
            {
                // The range arithmetic below requires topMostConvex < bottomMostConvex, so the two
                // ends are ordered here.
                if (bottomMostConvex < topMostConvex)
                {
                    int swap = topMostConvex;
                    topMostConvex = bottomMostConvex;
                    bottomMostConvex = swap;
                }

                // Break the polygon
                int size0 = (topMostConvex + 1) + (vertices.Count - bottomMostConvex);
                int size1 = (bottomMostConvex - topMostConvex) + 1;

                // Send the cutting start point to every side.
                if (size0 >= 3)
                {
                    Polygon toRecurse = new Polygon();

                    toRecurse.vertices.AddRange(vertices.GetRange(0, topMostConvex + 1));
                    toRecurse.vertices.AddRange(vertices.GetRange(bottomMostConvex, vertices.Count - bottomMostConvex));
                    pieces.AddRange(toRecurse.BreakIntoMonotonic());
                }

                if (size1 >= 3)
                {
                    Polygon toRecurse = new Polygon();

                    toRecurse.vertices.AddRange(vertices.GetRange(topMostConvex, bottomMostConvex - topMostConvex + 1));
                    pieces.AddRange(toRecurse.BreakIntoMonotonic());
                }
            }
            else
            {   // We're done
                // When no cut exists, the polygon itself is returned, not a copy.
                pieces.Add(this);
            }


            return pieces;
        }

        /// <summary>
        /// Uses the diagonals from FindPartitions to split the vertex index ring repeatedly. Each
        /// region that no remaining diagonal can split becomes one output polygon.
        /// </summary>
        public List<Polygon> BreakIntoMonotonic()
        {
            int n = vertices.Count;

            List<BreakIntoMonotoneUtil.Partition> partitions = BreakIntoMonotoneUtil.FindPartitions(vertices);

            // Need to save the index of my partitions.
            List<List<int>> indexVerts = new List<List<int>>();

            // Divide them into sub-regions.
            // The region can't be divided by a monotonic partition if it starts and ends 
            //   with the same vertex.
            Stack<List<int>> toPartition = new Stack<List<int>>();
            List<int> initial = new List<int>();
            for (int i = 0; i < n; ++i)
            {
                initial.Add(i);
            }

            toPartition.Push(initial);

            // Divide the given list into two regions.
            while (toPartition.Count > 0)
            {
                List<int> polygon = toPartition.Pop();
                bool divided = false;

                // Find a partition that split the current region into two parts
                foreach (BreakIntoMonotoneUtil.Partition partition in partitions)
                {
                    // A diagonal can split a region only if both of its endpoints are still in
                    // that region's index list.
                    int j = polygon.IndexOf(partition.start);
                    int k = polygon.IndexOf(partition.end);

                    if (j >= 0 && k >= 0)
                    {   // Can split!

                        // If k == j + 1, we can't divide the region, otherwise we'll have a loop
                        List<int> newRegion = new List<int>();
                        int min = 0, max = 0; // [inclusive, inclusive]
                        // The endpoints must be at least two positions apart. Otherwise the
                        // diagonal coincides with an edge of the region and would produce a
                        // two-vertex sliver.
                        if (k > j + 1)
                        {
                            min = j; max = k;
                        }
                        else if (j > k + 1)
                        {
                            min = k; max = j;
                        }
                        else
                        {   // We found a loop !!! Can't split with this partition, since a tiny region would result.
                            // The partition is skipped for this region and the remaining ones are still tried.
                            continue;  // Next partition
                        }

                        // Partition [min, max]
                        newRegion.AddRange(polygon.GetRange(min, max - min + 1));
                        polygon.RemoveRange(min + 1, max - min - 1);

                        // Both halves go back on the stack, because either one may still contain
                        // further diagonals.
                        toPartition.Push(polygon);
                        toPartition.Push(newRegion);

                        // Remove this partition from our set
                        partitions.Remove(partition);

                        divided = true;
                        break;
                    }
                }

                if (!divided)
                {
                    indexVerts.Add(polygon);
                }
            }


            {   // and output a polygon for each of them
                List<Polygon> ret = new List<Polygon>();
                foreach (List<int> curIndices in indexVerts)
                {
                    Polygon poly = new Polygon();
                    // The index lists refer to this polygon's vertices, so each region is mapped
                    // back to positions here.
                    poly.vertices.AddRange(curIndices.Select(i => vertices.ElementAt(i)));
                    ret.Add(poly);
                }

                return ret;
            }
        }

        /// <summary>
        /// Helpers for a sweep that visits vertices in increasing Y. The sweep classifies each
        /// vertex and records diagonals that split the polygon into monotone parts.
        /// </summary>
        public static class BreakIntoMonotoneUtil
        {
            public enum VertType
            {
                Start, End, Split, Merge, Regular, Flat,
            }

            public struct Partition
            {
                public int start, end;

                public Partition(int s, int e) { start = s; end = e; }
            };

            // Edge vert stuff
            public static bool isEdgeForward(Vector2 edgeVec)
            {
                // "Forward" means the edge goes toward larger Y. Ties on Y are broken by larger X,
                // so every non-zero edge has exactly one forward direction.
                return (edgeVec.Y > 0 || (edgeVec.Y == 0 && edgeVec.X > 0));
            }

            public static bool areAdjoinedEdgesClockwise(Vector2 edgeVec0, Vector2 edgeVec1)
            {
                // A zero cross product, meaning collinear edges, counts as clockwise.
                return (Vector2.Cross(edgeVec0, edgeVec1) <= 0.0f);
            }

            public static VertType GetVertType(int i, List<Vector2> verts)
            {
                int vertCount = verts.Count;
                Vector2 vert = verts.ElementAt(i);
                Vector2 prev = verts.ElementAt((i - 1 + vertCount) % vertCount);
                Vector2 next = verts.ElementAt((i + 1) % vertCount);

                return GetVertType(vert, prev, next);
            }

            /// <summary>
            /// Classification depends on which way the incoming and outgoing edges point along the
            /// sweep, and on whether the turn is clockwise.
            /// </summary>
            public static VertType GetVertType(Vector2 vert, Vector2 prev, Vector2 next)
            {
                // Don't worry, this is only a quick check
                if (prev.Y == vert.Y && next.Y == vert.Y) { return VertType.Flat; }


                Vector2 prevVec = vert - prev;
                Vector2 nextVec = next - vert;

                if (isEdgeForward(prevVec))
                {
                    if (isEdgeForward(nextVec))
                    {
                        return VertType.Regular;
                    }
                    else if (!areAdjoinedEdgesClockwise(prevVec, nextVec))
                    {
                        return VertType.Merge;
                    }
                    else
                    {
                        return VertType.End;
                    }
                }
                else
                {
                    if (isEdgeForward(nextVec))
                    {
                        if (!areAdjoinedEdgesClockwise(prevVec, nextVec))
                        {
                            return VertType.Split;
                        }
                        else
                        {
                            return VertType.Start;
                        }
                    }
                    else
                    {
                        return VertType.Regular;
                    }
                }
            }


            // Partition finding sorting
            private class ForwardComparer : IComparer<int>
            {
                public List<Vector2> verts;

                public ForwardComparer(List<Vector2> v) { verts = v; }

                /// <summary>
                /// Never returns 0. Index a sorts before b when the vector from a to b is forward.
                /// For example, a = (0,0) and b = (0,1) gives -1.
                /// </summary>
                public int Compare(int a, int b)
                {
                    if (isEdgeForward(verts.ElementAt(b) - verts.ElementAt(a)))
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }

            /// <summary>
            /// Orders active sweep edges, each keyed by its start vertex index, from right to left.
            /// Adjacent entries in the sorted list are then horizontal neighbours of one another.
            /// </summary>
            private class RightwardComparer : IComparer<KeyValuePair<int, int>>
            {
                public List<Vector2> verts;

                public RightwardComparer(List<Vector2> v) { verts = v; }

                public int Compare(KeyValuePair<int, int> aPair, KeyValuePair<int, int> bPair)
                {
                    int aFirst = aPair.Key;
                    int bFirst = bPair.Key;


                    // Equal keys return 1 so the comparer always gives some answer.
                    if (aFirst == bFirst)
                    {   // Not legit, so return a result
                        return 1;
                    }


                    Vector2 aVert0 = verts.ElementAt(aFirst);
                    Vector2 bVert0 = verts.ElementAt(bFirst);

                    int aSecond = NextIndex(aFirst, verts.Count);
                    int bSecond = NextIndex(bFirst, verts.Count);

                    Vector2 aVert1 = verts.ElementAt(aSecond);
                    Vector2 bVert1 = verts.ElementAt(bSecond);

                    // When the two edges share a vertex, only one edge and the other edge's start
                    // point are compared. This avoids comparing at the shared point, where the
                    // edges have equal X.
                    if (aFirst == bSecond)
                    {   // Treat b as an edge and a as a vert
                        if (IsEdgeRightwardOfVertex(aVert0, aVert1, bVert0))
                        {   // If it's on the right, then aFirst "contains bFirst"
                            return -1;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else if (bFirst == aSecond)
                    {   // Treat a as an edge and b as a vert
                        if (IsEdgeRightwardOfVertex(bVert0, bVert1, aVert0))
                        {   // If it's on right, then bFirst "contains aFirst"
                            return 1;
                        }
                        else
                        {
                            return -1;
                        }
                    }

                    // Check if i need to sort comparing x values of the edges themselves,
                    // which should only be done if they're vert aligned.
                    if (aVert0.Y == aVert1.Y)
                    {
                        if (bVert0.Y == bVert1.Y)
                        {
                            if (Math.Max(aVert0.X, aVert1.X) < Math.Max(bVert0.X, bVert1.X))
                            {   // a is toward the left of b
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                        else
                        {   // If b intersects the edge of a, then it's toward the left, otherwise left.
                            if (IsEdgeRightwardOfVertex(bVert0, bVert1, aVert0))
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    }


                    // If the edges A-B-C-D are side by side perhaps
                    bool aContainsb = IsEdgeRightwardOfVertex(aVert0, aVert1, bVert0);
                    bool aContainsd = IsEdgeRightwardOfVertex(aVert0, aVert1, bVert1);

                    if (aContainsb == aContainsd)
                    {   // If both containments are positive, then a contains b and d, so it's closer to the right (-1)
                        if (aContainsb)
                        {
                            return -1;
                        }
                        else
                        {
                            return 1;
                        }
                    }

                    // Check if i need to compare the vert to the x-axis-aligned edge
                    if (bVert0.Y == bVert1.Y)
                    {
                        if (IsEdgeRightwardOfVertex(aVert0, aVert1, bVert0))
                        {
                            return -1;
                        }
                        else
                        {
                            return 1;
                        }
                    }

                    if (IsEdgeRightwardOfVertex(bVert0, bVert1, aVert0))
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }

                // NOTE: Should get the lower value for edge0 and edge1, so that way the end Y values don't intervene
                // with the results.
                public bool IsEdgeRightwardOfVertex(Vector2 edgeVert0, Vector2 edgeVert1, Vector2 vert)
                {
                    float edgeX;
                    if (edgeVert0.Y == edgeVert1.Y)
                    {   // Edge is a vert that is parallel to the x-axis.
                        // A horizontal edge would divide by zero below, so its leftmost X stands
                        // in for it.
                        edgeX = Math.Min(edgeVert0.X, edgeVert1.X);
                    }
                    else
                    {
                        // Since edge0 and edge1 should never have the same Y value,
                        // this will find the point X intersecting the vert's Y coordinate along
                        // the line segment.
                        float t = (vert.Y - edgeVert0.Y) / (edgeVert1.Y - edgeVert0.Y);

                        // Clamp t to the range [0,1]
                        if (t < 0.0f) { t = 0.0f; }
                        else if (t > 1.0f) { t = 1.0f; }

                        edgeX = (edgeVert1.X - edgeVert0.X) * t + edgeVert0.X;
                    }

                    return (edgeX > vert.X);
                }
            }

            /// <summary>
            /// Each candidate pair is (index of an active edge's start vertex, last vertex that
            /// edge should connect to). When a later vertex has to link back to a merge vertex,
            /// that second index is used as the diagonal end.
            /// </summary>
            public static List<Partition> FindPartitions(List<Vector2> verts)
            {
                List<Partition> partitions = new List<Partition>();

                int vertCount = verts.Count;

                // Sort the vertices in a forward order for easier processing.
                List<int> forwardOrder = GetForwardOrder(verts);
                List<KeyValuePair<int, int>> partitionCandidates = new List<KeyValuePair<int, int>>();

                foreach (int curIdx in forwardOrder)
                {
                    int prevIdx = PreviousIndex(curIdx, vertCount);
                    int nextIdx = NextIndex(curIdx, vertCount);

                    Vector2 vert = verts.ElementAt(curIdx);
                    Vector2 prev = verts.ElementAt(prevIdx);
                    Vector2 next = verts.ElementAt(nextIdx);

                    VertType vertType = GetVertType(vert, prev, next);
                    switch (vertType)
                    {
                        case VertType.Start:
                            partitionCandidates.Add(new KeyValuePair<int, int>(curIdx, curIdx));
                            break;

                        case VertType.Regular:
                            if (IsInteriorOnRight(vert, prev, next))
                            {   // Create a partition to my left with no effort.
                                TryAddPartitionToMergeVertex(curIdx, prevIdx, verts, partitionCandidates, partitions);

                                // Connect curIdx to itself in place of prev.
                                partitionCandidates.Add(new KeyValuePair<int, int>(curIdx, curIdx));
                            }
                            else
                            {   // Find a legit leftwards partition.
                                TryAddPartitionToNearestLeftCandidate(curIdx, verts, partitionCandidates, partitions, true);
                            }
                            break;

                        case VertType.Split:
                            TryAddPartitionToNearestLeftCandidate(curIdx, verts, partitionCandidates, partitions, false);

                            // Connect curIdx to itself in place of prev.
                            partitionCandidates.Add(new KeyValuePair<int, int>(curIdx, curIdx));
                            break;

                        case VertType.Merge:
                            // Create a partition to my left with no effort.
                            TryAddPartitionToMergeVertex(curIdx, prevIdx, verts, partitionCandidates, partitions);

                            TryAddPartitionToNearestLeftCandidate(curIdx, verts, partitionCandidates, partitions, true);
                            break;

                        case VertType.Flat:
                            // We've reached the end of a vertical edge. Remove it.
                            int index = partitionCandidates.FindIndex(pair => pair.Key == prevIdx);
                            if (index >= 0)
                            {
                                partitionCandidates.RemoveAt(index);
                            }

                            // Connect curIdx to itself in place of prev.
                            partitionCandidates.Add(new KeyValuePair<int, int>(curIdx, curIdx));
                            break;

                        case VertType.End:
                            TryAddPartitionToMergeVertex(curIdx, prevIdx, verts, partitionCandidates, partitions);
                            break;
                    }
                }

                return partitions;
            }

            /// <summary>
            /// Decides which side the interior lies on for a Regular vertex, based on whether the
            /// sweep meets the previous vertex before or after this one.
            /// </summary>
            public static Boolean IsInteriorOnRight(Vector2 vert, Vector2 prev, Vector2 next)
            {
                if (prev.Y > vert.Y)
                {
                    return true;
                }

                if (prev.Y == vert.Y && vert.Y > next.Y)
                {
                    return true;
                }

                return false;
            }

            // Sorted in order increasing 
            public static List<int> GetForwardOrder(List<Vector2> verts)
            {
                List<int> forwardOrder = new List<int>();

                for (int i = 0; i < verts.Count; ++i) { forwardOrder.Add(i); }

                forwardOrder.Sort(new ForwardComparer(verts));

                return forwardOrder;
            }

            public static int PreviousIndex(int i, int vertCount)
            {
                return (i - 1 + vertCount) % vertCount;
            }

            public static int NextIndex(int i, int vertCount)
            {
                return (i + 1) % vertCount;
            }

            private static void TryAddPartitionToMergeVertex(int vertIdx, int mergeVertIdx, List<Vector2> verts,
                                                            List<KeyValuePair<int, int>> partitionCandidates, List<Partition> partitions)
            {
                // Finds the candidate for the edge that ends at this vertex. If that candidate's
                // helper is a merge vertex, a diagonal from this vertex to it is added. The
                // candidate is then removed.
                int prevIndex = partitionCandidates.FindIndex(delegate(KeyValuePair<int, int> pair)
                                             {
                                                 return (pair.Key == mergeVertIdx);
                                             });

                if (prevIndex >= 0)
                {
                    KeyValuePair<int, int> prevPair = partitionCandidates.ElementAt(prevIndex);

                    // If my leftward is a merge vert, make a partition to my left with no effort.
                    // I don't need to add myself to the partitionCandidates because I'm not an
                    //  end-split partition end.
                    if (Polygon.BreakIntoMonotoneUtil.GetVertType(prevPair.Value, verts) == Polygon.BreakIntoMonotoneUtil.VertType.Merge)
                    {
                        partitions.Add(new Polygon.BreakIntoMonotoneUtil.Partition(vertIdx, prevPair.Value));
                    }

                    partitionCandidates.RemoveAt(prevIndex);
                }
            }

            private static void TryAddPartitionToNearestLeftCandidate(int vertIdx, List<Vector2> verts, List<KeyValuePair<int, int>> partitionCandidates,
                                                                       List<Partition> partitions, bool onlyIfMerge)
            {
                // Treat myself as a new candidate and find a partition candidate in order left of me.
                KeyValuePair<int, int> myself = new KeyValuePair<int, int>(vertIdx, vertIdx);
                partitionCandidates.Add(myself);
                partitionCandidates.Sort(new RightwardComparer(verts));

                int myIndex = partitionCandidates.IndexOf(myself);
                partitionCandidates.RemoveAt(myIndex);

                if (myIndex > 0)
                {
                    int candidateIndex = myIndex - 1;
                    KeyValuePair<int, int> candidate = partitionCandidates.ElementAt(candidateIndex);

                    // Instant partition if I am a merge vertex or I'm a split vertex with guaranteed partition.
                    // Need to branch from the verts end, but not the pair start like we did for the
                    // merge step.
                    if (!onlyIfMerge || GetVertType(candidate.Value, verts) == VertType.Merge)
                    {
                        partitions.Add(new Polygon.BreakIntoMonotoneUtil.Partition(vertIdx, candidate.Value));
                    }

                    // Replace the candidate pair's end with us.
                    partitionCandidates.RemoveAt(candidateIndex);
                    // The left edge stays active, and this vertex becomes its new helper.
                    partitionCandidates.Add(new KeyValuePair<int, int>(candidate.Key, vertIdx));
                }
            }
        }

        /// <summary>
        /// Sorts indices by descending X. Equal X values compare equal, so their order is not
        /// fixed.
        /// </summary>
        public class XSortVector2Comparer : IComparer<int>
        {
            public List<Vector2> verts;

            public int Compare(int a, int b)
            {
                float xA = verts.ElementAt(a).X;
                float xB = verts.ElementAt(b).X;

                if (xA < xB)
                {
                    return 1;
                }
                else if (xA > xB)
                {
                    return -1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Sweeps in X instead of Y. At the first vertex that is an X extremum, the chain between
        /// it and its neighbour in X order is cut off, and then the scan repeats on what remains.
        /// </summary>
        public List<Polygon> BreakIntoMonotonic2()
        {
            List<Polygon> monotonicPieces = new List<Polygon>();
            if (vertices.Count < 3)
            {   // This shouldn't happen ever
                monotonicPieces.Add(this);
                return monotonicPieces;
            }

            List<Vector2> pVerts = new List<Vector2>(vertices);

            // Sort them by their X value
            XSortVector2Comparer com = new XSortVector2Comparer();

            List<int> indices = new List<int>();

            // Be optimistic
            bool done = false;
            while (!done)
            {
                int n = pVerts.Count;
                bool madeCut = false;

                // Populate indices with the sorted indices.
                indices.Clear();
                for (int i = 0; i < n; ++i) { indices.Add(i); }

                com.verts = pVerts;
                indices.Sort(com);

                for (int i = 0; i < indices.Count; ++i)
                {
                    int curIndex = indices.ElementAt(i);
                    Vector2 cur = pVerts.ElementAt(curIndex);
                    Vector2 prev = pVerts.ElementAt((curIndex - 1 + n) % n);
                    Vector2 next = pVerts.ElementAt((curIndex + 1) % n);

                    int first = Math.Sign(cur.X - prev.X);
                    int second = Math.Sign(cur.X - next.X);

                    // Both neighbours lie on the same side in X, so this vertex is a local X
                    // extremum. A product of zero, meaning a vertical edge, does not count.
                    if (first * second > 0)
                    {   // Same sign

                        int partner = -1;

                        // Channel positive means "look to the right". Negative means, "look to the left".
                        if (first + second > 0.0f)
                        {   // Look to the right
                            if (i > 0)
                            {
                                partner = indices.ElementAt(i - 1);
                            }
                        }
                        else
                        {   // Look to the left
                            if (i < indices.Count - 1)
                            {
                                partner = indices.ElementAt(i + 1);
                            }
                        }

                        if (partner != -1)
                        {
                            List<int> remove = new List<int>();

                            Polygon toAdd = new Polygon();
                            // The endpoints are ordered so the walk from partner forward wraps
                            // around the end of the ring back to firstIndex.
                            int firstIndex = curIndex;
                            if (firstIndex > partner)
                            {   // Swap
                                int swap = partner;
                                partner = firstIndex;
                                firstIndex = swap;
                            }

                            toAdd.vertices.Add(pVerts.ElementAt(partner));
                            int at = (partner + 1) % n;
                            // Every vertex strictly between the two ends goes into the cut piece
                            // and is removed from pVerts. The two ends stay in both.
                            while (at != firstIndex)
                            {
                                toAdd.vertices.Add(pVerts.ElementAt(at));

                                remove.Add(at);
                                at = (at + 1) % n;
                            }
                            toAdd.vertices.Add(pVerts.ElementAt(at));

                            monotonicPieces.Add(toAdd);

                            remove.Sort();
                            // Remove the removable vertices.
                            for (int j = remove.Count - 1; j >= 0; --j)
                            {
                                // Removes everything that isn't the current or the partner index.
                                pVerts.RemoveAt(remove.ElementAt(j));
                            }

                            madeCut = true;
                            break;
                        }
                    }
                }

                // The loop ends only after a full pass that makes no cut.
                done = !madeCut;
            }

            // The leftover ring is emitted only if it still has area.
            if (pVerts.Count >= 3)
            {
                Polygon toAdd = new Polygon();
                toAdd.vertices.AddRange(pVerts);
                monotonicPieces.Add(toAdd);
            }

            return monotonicPieces;
        }

        /// <summary>
        /// Precondition: i &gt;= 2. Returns the first index from i onward where the fan from vertex
        /// 0 stops being convex. That happens when the new vertex turns against the previous edge,
        /// or falls outside the wedge at vertex 0. Returns -1 if no such index exists.
        /// </summary>
        private static int FindFirstVertexBreakingConvex(List<Vector2> verts, int i)
        {
            // Offset the first vertex to the origin
            Vector2 initial = verts.ElementAt(0);
            Vector2 initialToOne = verts.ElementAt(1) - initial;

            Vector2 prev = verts.ElementAt(i - 1);
            Vector2 prevToCurrent = prev - verts.ElementAt(i - 2);

            for (; i < verts.Count; ++i)
            {
                Vector2 cur = verts.ElementAt(i);
                Vector2 curPrevDelta = cur - prev;
                Vector2 curInitialDelta = initial - cur;

                if (Vector2.Cross(curInitialDelta, initialToOne) < 0.0f ||
                    Vector2.Cross(curPrevDelta, curInitialDelta) < 0.0f ||
                    Vector2.Cross(prevToCurrent, curPrevDelta) < 0.0f)
                {
                    return i;
                }

                prev = cur;
                prevToCurrent = curPrevDelta;
            }

            return -1;
        }

        /// <summary>
        /// Precondition: startIndex &gt;= 1. Walks backward from startIndex using the mirrored
        /// tests, and returns the first vertex that breaks convexity when seen from startIndex.
        /// </summary>
        private static int ReverseFindFirstVertexBreakingConvex(List<Vector2> verts, int startIndex)
        {
            Vector2 max = verts.ElementAt(startIndex);
            Vector2 maxRight = verts.ElementAt(startIndex - 1);

            Vector2 rightToMax = maxRight - max;
            Vector2 prevRightToMax = rightToMax;

            for (int i = startIndex - 2; i >= 0; --i)
            {
                Vector2 left = verts.ElementAt(i);
                Vector2 leftToMaxRight = left - maxRight;
                Vector2 maxToLeft = max - left;

                if (Vector2.Cross(maxToLeft, rightToMax) > 0.0f ||
                    Vector2.Cross(leftToMaxRight, maxToLeft) > 0.0f ||
                    Vector2.Cross(prevRightToMax, leftToMaxRight) > 0.0f)
                {
                    return i;
                }

                maxRight = left;
                prevRightToMax = leftToMaxRight;
            }

            return -1;
        }

        // NOTE: Assumes clockwise winding.
        public List<Polygon> BreakIntoConvex3()
        {
            List<Polygon> convexPieces = new List<Polygon>();
            if (vertices.Count < 3)
            {   // This shouldn't happen ever
                convexPieces.Add(this);
                return convexPieces;
            }

            List<Vector2> pVerts = new List<Vector2>(vertices);
            int startIndex = 2;

            while (true)
            {
                // Each pass cuts off the convex run ending at the breaking vertex. It keeps the
                // run's first and last vertices so the remainder still joins up.
                int firstCutCandidateIdx = FindFirstVertexBreakingConvex(pVerts, startIndex);

                if (firstCutCandidateIdx == -1)
                {   // We're finished.
                    break;
                }

                // Find the vertex that breaks the ensuing monotonicity
                int secondCutFirstInstance = ReverseFindFirstVertexBreakingConvex(pVerts, firstCutCandidateIdx);

                // Create a new monotonic segment
                int msBegin = secondCutFirstInstance + 1;
                int msEnd = firstCutCandidateIdx;
                int msSize = msEnd - msBegin + 1;
                if (msSize >= 3)        // Ignore degenerate polygons
                {
                    Polygon poly = new Polygon();
                    poly.vertices.AddRange(pVerts.GetRange(msBegin, msSize));
                    convexPieces.Add(poly);
                }

                // We can't just remove firstCutCandidateIdx because it's part of the non-monotonic
                // remains, so we can't destroy it.
                int erBegin = msBegin + 1;
                int erEnd = firstCutCandidateIdx - 1;
                int erSize = erEnd - erBegin + 1;
                if (erSize > 0)
                {
                    pVerts.RemoveRange(erBegin, erSize);
                }


                // Scanning restarts just past the kept run start, but never before index 2, because
                // the vertices before it have already been checked.
                startIndex = Math.Max(msBegin + 1, 2);
            }

            Polygon toAdd = new Polygon();
            toAdd.vertices.AddRange(pVerts);
            // The remainder is always emitted, even if it has fewer than three vertices.
            convexPieces.Add(toAdd);

            return convexPieces;
        }

        public List<Polygon> BreakIntoConvex2()
        {
            List<Polygon> convexPolys = new List<Polygon>();

            Polygon toBreak = new Polygon();
            toBreak.vertices.AddRange(vertices);

            while (true)
            {
                int breakpoint = -1;
                float lastCross = 0.0f;
                bool initialSet = false;

                // Looks for the first sign change in turn direction along the chain. A straight
                // segment, with a cross product of zero, also counts as a break.
                for (int i = 2; i < toBreak.vertices.Count; ++i)
                {
                    float cross = TheMath.Vector2Cross(toBreak.vertices[i] - toBreak.vertices[i - 1], toBreak.vertices[i - 1] - toBreak.vertices[i - 2]);

                    if (!initialSet)
                    {
                        lastCross = cross;
                        initialSet = true;
                    }
                    else
                    {
                        if (cross * lastCross <= 0.0f)
                        {
                            breakpoint = i;
                            break;
                        }
                    }

                    lastCross = cross;
                }

                if (breakpoint == -1)
                    break;

                Polygon newPoly = new Polygon();
                for (int i = 0; i < breakpoint; ++i)
                {
                    newPoly.vertices.Add(toBreak.vertices[i]);
                }

                convexPolys.Add(newPoly);

                // Keeps vertex 0 and vertex breakpoint-1 and drops those between them. For
                // example, with breakpoint = 5, the piece is 0..4 and the remaining ring becomes
                // 0,4,5,...
                toBreak.vertices.RemoveRange(1, breakpoint - 2);
            }

            if (toBreak.vertices.Count >= 3)
            {
                convexPolys.Add(toBreak);
            }

            return convexPolys;
        }

        public FloatRectangle ComputeBoundingRectangle()
        {
            // An empty polygon returns a default rectangle rather than throwing.
            if (vertices.Count == 0)
                return new FloatRectangle();

            FloatRectangle myBounding = FloatRectangle.FromPoint(vertices[0]);

            for (int i = 1; i < vertices.Count; ++i)
            {
                myBounding.ExpandToContain(vertices[i]);
            }

            return myBounding;
        }

        public Vector2 ComputeCentroid()
        {
            // Simple approximation: average of the vertices.
            Vector2 result = Vector2.Zero;
            foreach (Vector2 vert in vertices)
            {
                result += vert;
            }

            result *= (1.0f / vertices.Count);

            return result;
        }

        /// <summary>
        /// Throws on an empty list because Last() is called. The magnitude is twice the area. For
        /// example, (0,0),(1,0),(1,1),(0,1) gives -2.
        /// </summary>
        public float ComputeWindingOrder()
        {
            // Should be negative if CW, positive if CCW.
            // Use the shoelace formula.
            float result = 0.0f;

            Vector2 last = vertices.Last();
            for (int i = 0; i < vertices.Count; ++i)
            {
                Vector2 cur = vertices.ElementAt(i);
                result += (cur.X - last.X) * (cur.Y + last.Y);
                last = cur;
            }

            return result;
        }

        public void ScaleAroundPoint(Vector2 scaleOrigin, float scale)
        {
            for (int i = 0; i < vertices.Count; ++i)
            {
                // For example, scaling point (3,1) around (1,1) by 2 gives (5,1).
                vertices[i] = (vertices[i] - scaleOrigin) * scale + scaleOrigin;
            }
        }

        // Smashes this polygon into triangles, storing them into the given index array.
        public void TriangulateByEars(List<int> triangleIndices, int startIndex = 0, bool avoidSkinny = false)
        {
            LineSegment firstCheckSegment = new LineSegment();
            LineSegment secondCheckSegment = new LineSegment();

            List<int> availableIndices = new List<int>();
            int vertCount = vertices.Count;
            for (int i = 0; i < vertCount; ++i)
            {
                availableIndices.Add(i);
            }

            Vector2 intersectionPoint = new Vector2();

            // The winding is computed once. Its sign decides which turn direction counts as convex
            // for every candidate ear.
            float windingOrder = ComputeWindingOrder();
            while (availableIndices.Count >= 3)
            {
                bool foundEar = false;

                float worstMaxMinRatio = float.PositiveInfinity;
                int worstIndex = -1;
                int worstStart = 0, worstEnd = 0, worstMid = 0;

                // vertCount shrinks as ears are removed, so i ranges over positions in
                // availableIndices and not over original vertex indices.
                for (int i = 0; i < vertCount; ++i)
                {
                    int indI = availableIndices.ElementAt(i);
                    Vector2 cur = vertices.ElementAt(indI);

                    int prevIndex = (i - 1 + vertCount) % vertCount;
                    int nextIndex = (i + 1) % vertCount;

                    int indPrev = availableIndices.ElementAt(prevIndex);
                    int indNext = availableIndices.ElementAt(nextIndex);

                    firstCheckSegment.point0 = vertices.ElementAt(indPrev);
                    firstCheckSegment.point1 = vertices.ElementAt(indNext);

                    // A reflex vertex can never be an ear. Only corners that turn the same way as
                    // the polygon's winding are tested further.
                    if (!TheMath.HaveDifferentSign(Vector2.Cross(cur - (firstCheckSegment.point0), firstCheckSegment.point1 - cur), -windingOrder))
                    {   // Perspective is CCW-inside
                        // Make sure that the triangle created by cur, firstCheckSegment
                        // in-contains the vertex in the previous-previous index.
                        int prevPrevIndex = (prevIndex - 1 + vertCount) % vertCount;
                        Vector2 prevPrev = vertices.ElementAt(availableIndices.ElementAt(prevPrevIndex));
                        if (TheMath.IsVectorBetweeen(prevPrev - firstCheckSegment.point0, firstCheckSegment.point1 - firstCheckSegment.point0, cur - firstCheckSegment.point0))
                        {
                            continue;   // Not an ear because the triangle containes the previous-previous vertex.
                        }

                        // Make sure that the triangle created by cur, firstChecksegment
                        // in-contains the vertex in the next-next index.
                        int nextNextIndex = (nextIndex + 1) % vertCount;
                        Vector2 nextNext = vertices.ElementAt(availableIndices.ElementAt(nextNextIndex));
                        if (TheMath.IsVectorBetweeen(nextNext - firstCheckSegment.point1, firstCheckSegment.point0 - firstCheckSegment.point1, cur - firstCheckSegment.point1))
                        {
                            continue;   // Not an ear because the triangle unfoered the next-next vertex.
                        }

                        // Make sure that no segment between the cout that will be obtained 
                        // and another vertex intersects them.
                        bool failedNoIsectCheck = false;
                        for (int segStart = 0; segStart < vertCount; ++segStart)
                        {
                            if (segStart == i || segStart == prevIndex || segStart == nextIndex)
                            {   // Don't check any segment that contains any of the vertices of the triangle we will make, because 
                                // those intersections are fine.
                                continue;
                            }

                            int segEnd = (segStart + 1) % vertCount;
                            if (segEnd == i || segEnd == prevIndex || segEnd == nextIndex)
                            {   // Don't check any segment that containse any of the vertices of the triangle we will make, because
                                // those intersections are fine.
                                continue;
                            }

                            secondCheckSegment.point0 = vertices.ElementAt(availableIndices.ElementAt(segStart));
                            secondCheckSegment.point1 = vertices.ElementAt(availableIndices.ElementAt(segEnd));

                            if (Intersect.LineSegmentLineSegment(firstCheckSegment, secondCheckSegment, ref intersectionPoint))
                            {   // Found an intersection.

                                // Only fail if we're not just hitting corners together.
                                Vector2 delta = firstCheckSegment.point1 - firstCheckSegment.point0;
                                // threshold is the intersection's position along the chord from 0
                                // to 1. Hits within 0.0001 of either end are treated as touching
                                // at shared corners and are allowed.
                                float threshold = Vector2.Dot(intersectionPoint - firstCheckSegment.point0, delta) / Vector2.Dot(delta, delta);
                                if (threshold >= 0.0001f && threshold < 0.9999f)
                                {
                                    failedNoIsectCheck = true;
                                    break;
                                }
                            }
                        }


                        if (!failedNoIsectCheck)
                        {

                            foundEar = true;

                            // Remove this vertex and add the triangle to the tris. 
                            if (avoidSkinny)
                            {
                                float edgeStartDist = Vector2.DistanceSquared(cur, firstCheckSegment.point0);
                                float edgeEndDist = Vector2.DistanceSquared(cur, firstCheckSegment.point1);
                                float chordDist = Vector2.DistanceSquared(firstCheckSegment.point0, firstCheckSegment.point1);
                                float maxTriangleSide = Math.Min(Math.Min(edgeStartDist, edgeEndDist), chordDist);
                                float minTriangleSide = Math.Max(Math.Max(edgeStartDist, edgeEndDist), chordDist);

                                // This is the ratio of the largest to the smallest squared side.
                                // For sides squared 1, 1 and 2, the ratio is 2. A degenerate
                                // triangle gets infinity, so the smallest ratio wins.
                                float curMaxMinRatio = maxTriangleSide > float.Epsilon ? minTriangleSide / maxTriangleSide : float.PositiveInfinity;
                                if (curMaxMinRatio < worstMaxMinRatio || worstIndex == -1)
                                {
                                    worstMaxMinRatio = curMaxMinRatio;
                                    worstIndex = i;

                                    worstStart = startIndex + indI;
                                    worstEnd = startIndex + indNext;
                                    worstMid = startIndex + indPrev;
                                }
                            }
                            else
                            {
                                // Without avoidSkinny, the first valid ear found is clipped
                                // immediately.
                                worstIndex = i;

                                worstStart = startIndex + indI;
                                worstEnd = startIndex + indNext;
                                worstMid = startIndex + indPrev;

                                break;
                            }
                        }
                    }
                }

                if (worstIndex != -1)
                {
                    triangleIndices.Add(worstStart);
                    triangleIndices.Add(worstEnd);
                    triangleIndices.Add(worstMid);

                    // Only the ear tip is removed. Its neighbours remain and now share the chord
                    // as an edge.
                    availableIndices.RemoveAt(worstIndex);
                    --vertCount;
                }

                // Exit because we got stuck in a local minima and it's not simple.
                if (!foundEar)
                {
                    return;
                }
            }
        }
    }
}
