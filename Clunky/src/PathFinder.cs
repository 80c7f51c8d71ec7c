/*
 * Steers a Thing across the PathMesh of its map layer, keeping the last computed route in path.
 * FindNextWaypoint returns the next point to move toward: it reuses the stored route when the
 * destination is unchanged and the Thing lies on it, and otherwise calls FindPath, choosing
 * between two FindPath variants in slide mode by how far the normal route strays from the straight
 * line. FindInteractPosition plans a separate route to an object and picks a point along it at a
 * given distance from that object. Both pass the layer's obstacle polygons, and an off-screen
 * triangle map when pathOnScreen is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

using Microsoft.Xna.Framework;

namespace Clunky {
    public class PathFinder {
        public Thing mySelf;
        public PathMesh.Path path = new PathMesh.Path();
        /// <summary>
        /// When true, the layer's off-screen triangle map for its z is passed to FindPath.
        /// </summary>
        public bool pathOnScreen = false;

        public PathFinder(Thing self) {
            mySelf = self;
        }

        public PathMesh MyPathMesh {
            get {
                // Null when the Thing has no map layer; both finders then return early.
                if (mySelf.MapLayer == null) {
                    return null;
                } else {
                    return mySelf.MapLayer.pathMesh;
                }
            }
        }

        public Vector2 FindNextWaypoint(Vector2 start, Vector2 end, bool uniformDirection, bool slideOnly, out bool isFinalWaypoint) {
            isFinalWaypoint = true;

            PathMesh nav = MyPathMesh;

            // No mesh: the Thing stays where it is, and isFinalWaypoint remains true.
            if (nav == null) return start;

            // Reuse check: with more than two stored points and the same destination within
            // squared distance 0.001, segments are scanned from the end and the end point of the
            // first segment passing through start is returned. E.g. for A,B,C,D with start on B–C
            // this gives C (not final); on C–D it gives D (final).
            if (path.points.Count > 2) {
                // If destination near end of path, try backtracking on path
                if ((end - path.destination).LengthSquared() <= 0.001f) {
                    for (int i = path.points.Count - 1; i >= 1; i--) {
                        if (Vector2.DistanceSquared(start,
                                    TheMath.GetNearestPointOnSegment(start, path.points[i - 1],
                                                                     path.points[i])) < 0.001f) {
                            isFinalWaypoint = (i == path.points.Count - 1);
                            return path.points[i];
                        }
                    }
                }
            }

            // MapLayer is non-null here because nav came from it.
            bool[] offscreenMap = pathOnScreen ? nav.GetOffScreenTrianglesMap(mySelf.MapLayer.z) : null;
            List<Polygon> obstagons = mySelf.MapLayer != null ? mySelf.MapLayer.obstagons : null;

            if (slideOnly) {
                // Try finding normal path and sliding path, then choosing the slide path if it doesn't
                // deviate from the straight line too much
                PathMesh.Path slidePath = new PathMesh.Path(path);
                // slidePath was constructed from path before this call overwrites path.
                nav.FindPath(start, end, ref path, offscreenMap, obstagons, uniformDirection, false, true);

                // Compute the normal path's cross track error.
                Vector2 segment = end - start;
                float segmentLength = Vector2.Length(segment);

                // When start and end are within 0.001, no error is computed and the normal path is
                // kept.
                if (segmentLength > 0.001f)
                {
                    Vector2 segmentDirection = (segmentLength > float.Epsilon ? segment / segmentLength : Vector2.Zero);
                    float maxCTE = 0;
                    foreach (Vector2 p in path.points) {
                        // The projection is limited to 0..segmentLength, so the distance is to the
                        // segment, not the infinite line. E.g. start (0,0), end (10,0), point
                        // (5,6): closest (5,0), distance 6, CTE 0.6, above 0.5, so the slide path
                        // is used.
                        float d = Math.Max(0, Math.Min(Vector2.Dot(p - start, segmentDirection), segmentLength));
                        Vector2 closest = start + segmentDirection * d;
                        maxCTE = Math.Max(maxCTE, Vector2.Distance(closest, p));
                    }

                    float CTE = maxCTE / segmentLength;

                    // Choose the balance of CTE and waypoint cost;
                    float thresholdCTEError = 0.5f;
                    if (CTE > thresholdCTEError) {
                        nav.FindPath(start, end, ref slidePath, offscreenMap, obstagons, uniformDirection, true,
                                     true);
                        path.Copy(slidePath);
                    }
                }

            } else {
                nav.FindPath(start, end, ref path, offscreenMap, obstagons, uniformDirection, false, true);
            }

            // Returns the first point at least sqrt(0.001) from start; if every point is that
            // close, the last point is returned as final.
            if (path.points.Count > 0) {
                int i = 0;
                foreach (Vector2 p in path.points) {
                    if (Vector2.LengthSquared(p - start) >= 0.001f) {
                        isFinalWaypoint = (i == path.points.Count - 1);
                        return p;
                    }
                    ++i;
                }
                isFinalWaypoint = true;
                return path.points.Last();
            } else {
                return start;
            }
        }

        public bool FindInteractPosition(Vector2 start, Vector2 objectPos, float minDist, float preferredDist,
                                         out Vector2 result) {
            bool found = false;
            result = start;

            // A local path is used, so the route stored in the field is left untouched.
            PathMesh.Path path = new PathMesh.Path();
            PathMesh nav = MyPathMesh;

            if (nav == null) return false;

            bool[] offscreenMap = pathOnScreen ? nav.GetOffScreenTrianglesMap(mySelf.MapLayer.z) : null;
            List<Polygon> obstagons = mySelf.MapLayer != null ? mySelf.MapLayer.obstagons : null;

            nav.FindPath(start, objectPos, ref path, offscreenMap, obstagons, false, false, false);

            // Unreachable object: result is the furthest point reached, or start if the path is
            // empty.
            if (!path.reachedDestination) {
                if (path.points.Count > 0) {
                    result = path.points.Last();
                }
                return false;
            }

            // Walking back from the object, result is first set at the point where minDist is
            // reached and then replaced at preferredDist, stopping there. Each value is a linear
            // blend by distance; e.g. distances 1 (next) and 5 (current) with minDist 2 give
            // interp (2 - 1) / (5 - 1) = 0.25.
            for (int i = path.points.Count - 1; i >= 0; --i) {
                Vector2 pathPos = path.points[i];
                float pathDist = Vector2.Length(pathPos - objectPos);

                if (!found && pathDist >= minDist) {
                    if (i < path.points.Count - 1) {
                        // Interpolate between two points for minDist
                        Vector2 nextPos = path.points[i + 1];
                        float nextDist = Vector2.Length(nextPos - objectPos);
                        float interp = TheMath.Limit((minDist - nextDist) / (pathDist - nextDist), 0, 1);
                        result = (pathPos - nextPos) * interp + nextPos;
                    } else {
                        result = pathPos;
                    }

                    found = true;
                }

                if (pathDist >= preferredDist) {
                    if (i < path.points.Count - 1) {
                        // Interpolate between two points for preferredDist
                        Vector2 nextPos = path.points[i + 1];
                        float nextDist = Vector2.Length(nextPos - objectPos);
                        float interp = TheMath.Limit((preferredDist - nextDist) / (pathDist - nextDist), 0, 1);
                        result = (pathPos - nextPos) * interp + nextPos;
                    } else {
                        result = pathPos;
                    }

                    break;
                }
            }


            // If the loop breaks on preferredDist before any point reaches minDist, false is
            // returned even though result has been set.
            return found;
        }
    }
}
