/*
 * Works out which tiles around a bouncy are visible inside a field-of-view cone by casting short
 * probes through Physics.Probe and marking the empty cells each probe passes. visionMap is a
 * square grid centered on the bouncy's tile, with VisionRange as its half size. Look clears it and
 * runs RadialLook, which starts at the cone's left edge and walks the cells nearest an ellipse of
 * that range until fovRadians is covered. SquareLook instead casts to the border of the map's
 * square. DebugDraw shows the marked cells and the cone's two edges.
 */
using System;
using System.Collections.Generic;

namespace Clunky {
    public class Vision {
        /// <summary>
        /// About 60 degrees; the cone spans half of it on each side of lookRadians.
        /// </summary>
        public float        fovRadians      = 1.0471976f;
        public float        lookRadians     = 0f;

        public IntVector2           visionCenter    = IntVector2.Zero;
        /// <summary>
        /// Half the map size, rounded down: the 9 by 9 map gives 4 by 4, which puts the viewer's
        /// tile at map index (4,4).
        /// </summary>
        public IntVector2           VisionRange  { get { return new IntVector2(visionMap.GetLength(0)/2, visionMap.GetLength(1)/2); } }
        public bool[,]              visionMap       = new bool[9, 9];

        public void Look ( ABouncy bouncy ) {
            RadialLook(bouncy);
        }
        /// <summary>
        /// Finds where a ray at this angle meets the border of the ±VisionRange square by
        /// intersecting both edge lines and keeping the one with less overshoot. With range 4 and
        /// slope 0.5, the vertical edge gives (4,2) and the horizontal edge gives (8,4), so (4,2)
        /// is returned.
        /// </summary>
        private Vector2 GetSquareVisionExtent ( float angle ) {
            Vector2 vec = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            float slope = vec.Y / vec.X;
            IntVector2 vr = VisionRange;
            int vy = Math.Sign(vec.Y) * vr.Y;
            int vx = Math.Sign(vec.X) * vr.X;
            float virtualX = vy / slope;
            float virtualY = vx * slope;
            float xError = Math.Abs(virtualX) - vr.X;
            float yError = Math.Abs(virtualY) - vr.Y;
            if ( yError < xError ) {
                return new Vector2(vx, virtualY);
            } else {
                return new Vector2(virtualX, vy);
            }
        }

        protected void Reset () {
            for ( int y = 0; y < visionMap.GetLength(1); y++ ) {
                for ( int x = 0; x < visionMap.GetLength(0); x++ ) {
                    visionMap[x, y] = false;
                }
            }
        }
        protected void TraceProbe ( ABouncy probeBouncy, Vector2 probeVec, IntVector2 visionRange, IntRectangle visionMapBounds ) {
            ABouncening detail;
            List<APassingThrough> passed = new List<APassingThrough>();
            // ObstagridDetector fills this list with the cells passed before its first obstruction
            // and trims the rest, so its blocking cells aren't marked.
            Physics.Probe(probeBouncy, probeVec, passed, out detail);
            foreach ( var pass in passed ) {
                IntVector2 worldPos = IntVector2.FromVector2(pass.position, FloatToIntConversion.Round);
                // Converts a world tile to a map index: with center (10,10) and range (4,4), tile
                // (12,9) becomes (6,3).
                IntVector2 mapPos = worldPos - visionCenter + visionRange;
                if ( Intersect.PointRectangle(mapPos, visionMapBounds) ) {
                    visionMap[mapPos.X, mapPos.Y] = true;
                }
            }
        }
        protected void SquareLook ( ABouncy bouncy ) {
            Reset();

            IntVector2 vr = VisionRange;
            float fovLeft = lookRadians - fovRadians/2;
            float fovRight = lookRadians + fovRadians/2;
            Vector2 visionVecLeft = GetSquareVisionExtent(fovLeft);
            Vector2 visionVecRight = GetSquareVisionExtent(fovRight);

            // This is the side of the square the left edge ends on; a full X means a vertical
            // side. The perpendicular of that side is the direction the walk moves along it.
            IntVector2 startDir = Math.Abs(visionVecLeft.X) == vr.X ? new IntVector2(Math.Sign(visionVecLeft.X), 0) : new IntVector2(0, Math.Sign(visionVecLeft.Y));
            IntVector2 endDir = Math.Abs(visionVecRight.X) == vr.X ? new IntVector2(Math.Sign(visionVecRight.X),0) : new IntVector2(0, Math.Sign(visionVecRight.Y));
            IntVector2 iVecP90DirEnd = TheMath.IntVector2Rotate90(endDir);
            IntVector2 iVecP90DirStart = TheMath.IntVector2Rotate90(startDir);

            IntVector2 probeStart = IntVector2.FromVector2(visionVecLeft, FloatToIntConversion.Floor);
            visionCenter = IntVector2.FromVector2(bouncy.position, FloatToIntConversion.Floor);
            ABouncy probeBouncy = bouncy;
            // Probes leave from the center of the viewer's tile with radius 0.01.
            probeBouncy.position = visionCenter.ToVector2() + new Vector2(0.5f, 0.5f);
            probeBouncy.radius = 0.01f;
            IntRectangle visionMapBounds = new IntRectangle(IntVector2.Zero, new IntVector2(visionMap.GetLength(0)-1,visionMap.GetLength(1)-1));

            int count = 0;
            bool doneFound = false;
            for ( int i = 0; i < 4; i++ ) {
                int loopBreakValue = Math.Abs(IntVector2.Dot(iVecP90DirStart, vr));
                // When the current side is also the right edge's side, the walk stops at the right
                // edge's floored point and ends after this side.
                if ( IntVector2.Dot(iVecP90DirStart, iVecP90DirEnd) == 1 ) {
                    IntVector2 vrFloor = IntVector2.FromVector2(visionVecRight, FloatToIntConversion.Floor);
                    loopBreakValue = IntVector2.Dot(iVecP90DirStart, vrFloor);
                    doneFound = true;
                }
                while ( IntVector2.Dot(probeStart,iVecP90DirStart) <= loopBreakValue ) {
                    TraceProbe(probeBouncy, probeStart.ToVector2(), vr, visionMapBounds);
                    count++;
                    probeStart += iVecP90DirStart;
                }
                if ( doneFound ) break;
                // Steps back onto the corner before turning to the next side.
                probeStart -= iVecP90DirStart;
                iVecP90DirStart = TheMath.IntVector2Rotate90(iVecP90DirStart);
            }
        }
        /// <summary>
        /// Measures distance from the ellipse with radii visionRange, which is 0 on the ellipse.
        /// With range (4,4), (4,1) gives |1 - 1.0625| = 0.0625 and (3,3) gives 0.125.
        /// </summary>
        protected float ComputeRadialError ( IntVector2 edgePos, IntVector2 visionRange ) {
            return Math.Abs(1 - ((float)(edgePos.X * edgePos.X) / (visionRange.X*visionRange.X) + (float)(edgePos.Y * edgePos.Y) / (visionRange.Y * visionRange.Y)));
        }
        protected void RadialLook ( ABouncy bouncy ) {
            Reset();
            IntVector2 vr = VisionRange;

            float fovLeft = lookRadians - fovRadians/2;
            float fovRight = lookRadians + fovRadians/2;
            // Places the cone's left edge on the ellipse of radii VisionRange, then rounds it to a
            // cell to start the walk.
            Vector2 visionVecLeft = new Vector2((float)(vr.X * Math.Cos(fovLeft)), (float)(vr.Y * Math.Sin(fovLeft)));
            IntVector2 iVecVisionVecLeft = IntVector2.FromVector2(visionVecLeft, FloatToIntConversion.Round);
            Vector2 vecP90Left = TheMath.Vector2Rotate90(visionVecLeft);
            IntVector2 dirEnd = new IntVector2(Math.Sign(vecP90Left.X), Math.Sign(vecP90Left.Y));
            // On an axis one component is zero; point it into the quadrant ahead so the walk is diagonal.
            if ( dirEnd.X == 0 ) dirEnd.X = -Math.Sign(visionVecLeft.X);
            if ( dirEnd.Y == 0 ) dirEnd.Y = -Math.Sign(visionVecLeft.Y);
            IntVector2 casterStart = IntVector2.Zero;
            // This is the axis point where the walk along dirEnd starts: with range (4,4), dirEnd
            // (1,1) gives (0,-4) and (-1,1) gives (4,0).
            casterStart.Y = (-dirEnd.X - dirEnd.Y) / 2;
            casterStart.X = -casterStart.Y - dirEnd.X;
            casterStart.X *= vr.X;
            casterStart.Y *= vr.Y;

            int count = 0;
            IntVector2 a = IntVector2.Zero;
            IntVector2 b = IntVector2.Zero;
            IntVector2 candidate = IntVector2.Zero;
            float fovCovered = 0f;
            float lastAngle = (float)Math.Atan2(iVecVisionVecLeft.Y, iVecVisionVecLeft.X);

            IntVector2 probeStart = iVecVisionVecLeft;
            visionCenter = IntVector2.FromVector2(bouncy.position, FloatToIntConversion.Floor);
            ABouncy probeBouncy = bouncy;
            // Probes leave from the center of the viewer's tile with radius 0.01.
            probeBouncy.position = visionCenter.ToVector2() + new Vector2(0.5f, 0.5f);
            probeBouncy.radius = 0.01f;
            IntRectangle visionMapBounds = new IntRectangle(IntVector2.Zero, new IntVector2(visionMap.GetLength(0) - 1, visionMap.GetLength(1) - 1));

            // Covers four quadrants plus one more, so a cone that starts partway through a
            // quadrant can wrap back into it.
            for ( int j = 0; j < 5; j++ ) {

                // The dot with dirEnd grows by 2 per diagonal step and 1 per single-axis step.
                // Reaching vr.X + vr.Y means the next axis point, e.g. going from (0,-4) to (4,0)
                // for dirEnd (1,1).
                while ( IntVector2.Dot(probeStart-casterStart, dirEnd) < vr.X + vr.Y ) {
                    TraceProbe(probeBouncy, probeStart.ToVector2(), vr, visionMapBounds);
                    count++;
                    float currentAngle = (float)Math.Atan2(probeStart.Y, probeStart.X);
                    // Tracks the angle swept from the left edge; the walk returns as soon as more
                    // than fovRadians has been covered.
                    fovCovered += Math.Abs(TheMath.RadianDiff(lastAngle, currentAngle));
                    if ( fovCovered > fovRadians ) {
                        return;
                    }
                    lastAngle = currentAngle;

                    candidate = probeStart + dirEnd;
                    a.X = probeStart.X;
                    a.Y = candidate.Y;
                    b.X = candidate.X;
                    b.Y = probeStart.Y;

                    float errorA = ComputeRadialError(a, vr);
                    float errorB = ComputeRadialError(b, vr);
                    float errorC = ComputeRadialError(candidate, vr);

                    // Moves to whichever of the vertical step a, horizontal step b or diagonal
                    // candidate lies nearest the ellipse; ties go to b over a, and to the
                    // candidate over either. From (0,-4) with dirEnd (1,1), b = (1,-4) scores
                    // 0.0625 and wins over the candidate's 0.375 and a's 0.4375.
                    if ( errorA < errorB ) {
                        if ( errorA < errorC ) {
                            probeStart = a;
                        } else {
                            probeStart = candidate;
                        }
                    } else {
                        if ( errorB < errorC ) {
                            probeStart = b;
                        } else {
                            probeStart = candidate;
                        }
                    }
                }

                // Clamps to the map range before dirEnd and casterStart turn to the next quadrant.
                probeStart.X = TheMath.Limit(probeStart.X, -vr.X, vr.X);
                probeStart.Y = TheMath.Limit(probeStart.Y, -vr.Y, vr.Y);
                dirEnd = TheMath.IntVector2Rotate90(dirEnd);
                casterStart = TheMath.IntVector2Rotate90(casterStart);
            }
        }

        #region Debug Stuff
        public void DebugDraw () {
            IntVector2 vr = VisionRange;
            Vector3 cp = new Vector3(visionCenter.X,visionCenter.Y,0);
            int ht = TheMath.FloatToInt(cp.Z, FloatToIntConversion.Round);
            // cp.Z is 0, so wc is the world tile of map index (0,0) at height 0.
            IntVector3 wc = IntVector3.FromXyAndZ(visionCenter, ht) - IntVector3.FromXyAndZ(vr, 0);

            for ( int y = 0; y < visionMap.GetLength(1); y++ ) {
                for ( int x = 0; x < visionMap.GetLength(0); x++ ) {
                    if ( visionMap[x, y] ) {
                        MapDraw.DebugDrawFlatTile((wc + new IntVector3(x, y, 0)).ToVector3(), Color.Cyan, GUI.theCanvas);
                    }
                }
            }

            // The two cone edges are scaled by VisionRange and drawn as arrows from the center of
            // the viewer's tile.
            Vector3 lookDir = new Vector3(vr.X * (float)Math.Cos(lookRadians-fovRadians/2), vr.Y * (float)Math.Sin(lookRadians-fovRadians/2), 0);
            Vector3 lookDir2 = new Vector3(vr.X * (float)Math.Cos(lookRadians + fovRadians / 2), vr.Y * (float)Math.Sin(lookRadians+fovRadians/2), 0);
            DebugRender.Arrow(cp + new Vector3(0.5f,0.5f,0), cp + new Vector3(0.5f, 0.5f, 0) + lookDir,Color.Blue);
            DebugRender.Arrow(cp + new Vector3(0.5f, 0.5f, 0), cp + new Vector3(0.5f, 0.5f, 0) + lookDir2, Color.Blue);
        }
        #endregion
    }
}
