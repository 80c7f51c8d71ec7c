/*
 * Sweeps a moving circle through a byte grid, 1024 by 1024 by default, in which any nonzero cell
 * is solid, and reports how far along the step the circle first touches a cell face.
 * DetectCollision works in grid space by subtracting gridWorldOrigin. It scans the columns the
 * move crosses and then the rows, and the earliest column hit caps the row scan. When a list is
 * passed, it also records the empty cells swept before that hit, ordered by move fraction; Vision
 * reaches this list through Physics.Probe to mark visible cells. GetGridValue reads a cell by
 * world tile coordinates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky {
    public class ObstagridDetector : ABounceDetector {
        public byte[,]          grid = new byte [ 1024, 1024 ];
        public IntVector2       gridSize = new IntVector2(1024,1024);
        public IntVector2       gridWorldOrigin = new IntVector2(0,0);

        public Dictionary<byte, BouncyMaterial> gridValueToMaterial = new Dictionary<byte, BouncyMaterial>();

        public override float DetectCollision ( ABouncy bouncy, Vector2 stepDisplacement, ABouncening outputDetails, List<APassingThrough> passThroughList=null ) {

            float br = bouncy.radius;
            Vector2 startCenter = bouncy.position - gridWorldOrigin.ToVector2();
            Vector2 endCenter = bouncy.position + stepDisplacement - gridWorldOrigin.ToVector2();
            Vector2 Fes = endCenter - startCenter;
            float signEndStartDeltaX = Math.Sign(Fes.X);
            float signEndStartDeltaY = Math.Sign(Fes.Y);

            int startSquareX = (int)Math.Floor(startCenter.X);
            int startSquareY = (int)Math.Floor(startCenter.Y);
            int endSquareX;
            int endSquareY;

            // The end square is pushed one radius further along each moving axis so cells reached
            // by the circle's leading edge are scanned. For example, an end center x of 5.3 with
            // radius 0.5 moving right gives floor(5.8) = 5.
            endSquareX = (int)Math.Floor(endCenter.X+(signEndStartDeltaX)*br);
            endSquareY = (int)Math.Floor(endCenter.Y+(signEndStartDeltaY)*br);

            int signOfTotalDeltaX = Math.Sign(endSquareX - startSquareX);
            int signOfTotalDeltaY = Math.Sign(endSquareY - startSquareY);

            // For the default 1024 by 1024 grid this is ceil(1448.2) + 1 = 1450 cells, which
            // bounds the span scanned on each axis for very long steps.
            int searchLimit = (int)Math.Ceiling(Math.Sqrt(grid.GetLength(0)*grid.GetLength(0)+grid.GetLength(1)*grid.GetLength(1))) + 1;
            endSquareX = startSquareX + TheMath.Limit(endSquareX - startSquareX, -searchLimit, searchLimit);
            endSquareY = startSquareY + TheMath.Limit(endSquareY - startSquareY, -searchLimit, searchLimit);

            // One past the end square, because the loops test with !=. If an axis doesn't change
            // square, its sign is 0, last equals start, and that axis loop runs no iteration.
            int lastSquareX = endSquareX + signOfTotalDeltaX;
            int lastSquareY = endSquareY + signOfTotalDeltaY;

            // 2 means no hit yet. Ratios are fractions of the step: 0 at the start center and 1 at
            // the end center.
            float firstObstrctionRatio = 2;
            IntVector2 firstObstrctionGridPos = new IntVector2(0,0);

            #region Pass Through
            // The first pass-through entry is the bouncy's own floored tile at ratio 0. It faces
            // against the move, or along +X when the step is near zero length.
            if ( passThroughList != null ) {
                float moveLength = stepDisplacement.Length();
                var passedBy = new APassingThrough() {
                    position = IntVector2.FromVector2(bouncy.position, FloatToIntConversion.Floor).ToVector2(),
                    normal = (moveLength > float.Epsilon)
                        ? -(stepDisplacement * (1 / moveLength))
                        : new Vector2(1,0),
                    moveRatio = 0
                };
                passThroughList.Add(passedBy);
            }
            #endregion
            #region X Iterate
            for ( int x = startSquareX; x != lastSquareX; x += signOfTotalDeltaX ) {
                if ( x < 0 || x >= gridSize.X ) continue;
                // The near face of column x is its left edge when moving right or not at all, and
                // its right edge when moving left. Shifting it back by the radius gives the center
                // X at which the circle's edge touches that face.
                float xBound = signOfTotalDeltaX >= 0 ? x : x+1;
                float firstIterXBound = xBound - signOfTotalDeltaX * br;

                // Example: with start center x 2.3, radius 0.5 and a step of +3, column 3 gives
                // (2.5 - 2.3) / 3 ≈ 0.067. The start column 2 gives a negative ratio and is
                // skipped.
                float firstIterYRatio = (firstIterXBound - startCenter.X) / (endCenter.X-startCenter.X);
                if ( firstIterYRatio < 0 ) continue;
                // Columns are visited in move order, so once the ratio passes the best hit, no
                // later column can be hit earlier.
                if ( firstIterYRatio > firstObstrctionRatio || firstIterYRatio > 2 ) break;

                float yAtFirstIterXBound = firstIterYRatio*(endCenter.Y-startCenter.Y) + startCenter.Y;
                // These are the rows the circle overlaps at that moment, widened on each side.
                int startY = (int)Math.Floor(yAtFirstIterXBound - br - Physics.keepApartDist*0.9f); //Subtracting to account for floating point errors
                int endY = (int)Math.Floor(yAtFirstIterXBound + br + Physics.keepApartDist*0.9f);

                bool done = false;
                for ( int y = startY; y <= endY; y++ ) {
                    if ( y < 0 || y >= gridSize.Y ) continue;

                    var g = grid[x, y];
                    if ( g != 0 ) {
                        int xMinusSTX = x - signOfTotalDeltaX;
                        if ( xMinusSTX >= 0 && xMinusSTX < gridSize.X && grid[xMinusSTX, y] != 0 ) continue; //Don't "corner" into walls - we won't be able to escape

                        firstObstrctionRatio = firstIterYRatio;
                        firstObstrctionGridPos.X = x;
                        firstObstrctionGridPos.Y = y;
                        // The normal points against the move along X. The position lies on the
                        // cell face, in grid coordinates.
                        outputDetails.normal = new Vector2(-signOfTotalDeltaX, 0);
                        outputDetails.position = new Vector2(xBound, yAtFirstIterXBound);
                        done = true;
                        break;                        
                    } else if ( passThroughList != null ) {
                        var passedBy = new APassingThrough();
                        passedBy.position = gridWorldOrigin.ToVector2() + new Vector2(x, y);
                        passedBy.normal = new Vector2(-signOfTotalDeltaX, 0);
                        passedBy.moveRatio = firstIterYRatio;
                        passThroughList.Add(passedBy);
                    }
                }
                if ( done ) break;
            }
            #endregion
            #region Y Iterate
            for ( int y = startSquareY; y != lastSquareY; y += signOfTotalDeltaY ) {
                if ( y < 0 || y >= gridSize.Y ) continue;
                float yBound = signOfTotalDeltaY >= 0 ? y : y+1;
                float firstIterYBound = yBound - signOfTotalDeltaY * br;

                float firstIterRatio = (firstIterYBound - startCenter.Y) / (endCenter.Y - startCenter.Y);
                if ( firstIterRatio < 0 ) continue;
                // Uses >= so a row hit at the same ratio as a column hit doesn't replace it.
                if ( firstIterRatio >= firstObstrctionRatio || firstIterRatio > 2 ) break;

                float xAtFirstIterXBound = firstIterRatio * Fes.X + startCenter.X;
                int startX = (int)Math.Floor(xAtFirstIterXBound - br - Physics.keepApartDist * 0.9f); //Subtracting to account for floating point errors
                int endX = (int)Math.Floor(xAtFirstIterXBound + br + Physics.keepApartDist * 0.9f);

                bool done = false;
                for ( int x = startX; x <= endX; x++ ) {
                    if ( x < 0 || x >= gridSize.X ) continue;

                    var g = grid[x, y];
                    if ( g != 0 ) {
                        int yMinusSTY = y - signOfTotalDeltaY;
                        if ( yMinusSTY >= 0 && yMinusSTY < gridSize.Y && grid[x, yMinusSTY] != 0 ) continue; //Don't "corner" into walls - we won't be able to escape

                        firstObstrctionRatio = firstIterRatio;
                        firstObstrctionGridPos.X = x;
                        firstObstrctionGridPos.Y = y;
                        outputDetails.normal = new Vector2(0, -signOfTotalDeltaY);
                        outputDetails.position = new Vector2(xAtFirstIterXBound, yBound);
                        done = true;
                        break;
                    } else if ( passThroughList != null ) {
                        var passedBy = new APassingThrough();
                        passedBy.position = gridWorldOrigin.ToVector2() + new Vector2(x, y);
                        passedBy.normal = new Vector2(0, -signOfTotalDeltaY);
                        passedBy.moveRatio = firstIterRatio;
                        passThroughList.Add(passedBy);
                    }
                }
                if ( done ) break;
            }
            #endregion

            if ( passThroughList != null ) {
                passThroughList.Sort(( APassingThrough a, APassingThrough b ) => {
                    return a.moveRatio < b.moveRatio ? -1 : 1;
                });
                // Drops every entry at or after the hit. With no hit the cutoff is 2, so only
                // entries past twice the step are removed.
                int afterObstrctionPadding = passThroughList.FindIndex(a=>a.moveRatio >= firstObstrctionRatio-float.Epsilon);
                if ( afterObstrctionPadding != -1 ) {
                    passThroughList.RemoveRange(afterObstrctionPadding, passThroughList.Count-afterObstrctionPadding);
                }
            }

            if ( firstObstrctionRatio != 2 ) {
                outputDetails.impactVelocity = bouncy.velocity;
                float moveLength = stepDisplacement.Length();
                // The result is a distance along the step, not a ratio: ratio 0.4 on a step of
                // length 5 returns 2. It is capped at the step length.
                float limited = TheMath.Limit(firstObstrctionRatio * moveLength, -1, moveLength);
                return limited;
            }
            return -1;
        }

        /// <summary>
        /// Converts a world tile to grid indices. Outside the grid it returns false with value 0,
        /// so callers can tell an out-of-range tile from an empty cell.
        /// </summary>
        public bool GetGridValue(IntVector2 tileXy, out byte value) {
            IntVector2 pos = tileXy - gridWorldOrigin;
            if ( pos.X >= 0 && pos.X < gridSize.X && pos.Y >= 0 && pos.Y < gridSize.Y ) {
                value = grid[pos.X, pos.Y];
                return true;
            }
            value = 0;
            return false;
        }
    }
}
