/*
 * Stores a renderable object as a tree. Each Model may hold one sprite Part and a list of child
 * placements (BabyPlacement) at integer tile offsets. RecomputeBounds walks that tree to cache the
 * union of tile and view bounds, and AdoptBaby and DisownBaby mark the cache stale through
 * needsRecompute. A Placement pairs a Model with a location and answers hit tests: a cheap
 * view-rectangle reject, then a per-pixel alpha test of the piece's first frame, recursing into
 * children with the point shifted into each parent's view space. Depth picking casts a camera ray
 * against one face of each piece's tile box and keeps the nearest hit, while the shadow test and
 * debug drawing work from world positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
    public class Model : Content
    {
        /// <summary>
        /// Selects which face of the piece's tile box GetPieceDepthAtScreenPosition intersects: Top
        /// uses the box's MaxZ along the Z axis, and Front uses MaxY along the Y axis.
        /// </summary>
        public enum DepthPlane
        {
            Front,
            Top,
        }
        public class Part
        {
            public Animation defaultWiggle;
            public IntBox localTileBounds = IntBox.Zero;
            /// <summary>
            /// Built from the bounds of frame 0 at the origin, scaled by viewScale, then mirrored
            /// about the view-space projection of the tile box centre for each flip flag, then
            /// shifted by viewNudge; Zero when there is no animation.
            /// </summary>
            public FloatRectangle DefaultLocalViewBounds
            {
                get
                {
                    if (defaultWiggle != null)
                    {
                        FloatRectangle ret = defaultWiggle.GetDrawBounds(0, Vector2.Zero, new Vector2(viewScale, viewScale), false, false, false, false);
                        if (flipX || flipY)
                        {
                            // in theory there may be a z element to the bounding box's center
                            // but teh camera is more or less aligned with the ground
                            // So seeing if the axis in that direction is negative is excessive
                            Vector3 center = localTileBounds.CenterFloatVector;
                            Vector2 viewAxis = Camera.WorldOffsetToViewNoZoom(center);
                            if(flipX)
                            {
                                // Reflects each corner about the axis, for example axis X 10 with
                                // corners 4 and 12 gives 16 and 8.
                                ret.corner0.X = viewAxis.X - (ret.corner0.X - viewAxis.X);
                                ret.corner1.X = viewAxis.X - (ret.corner1.X - viewAxis.X);
                            }
                            if (flipY)
                            {
                                ret.corner0.Y = viewAxis.Y - (ret.corner0.Y - viewAxis.Y);
                                ret.corner1.Y = viewAxis.Y - (ret.corner1.Y - viewAxis.Y);
                            }
                            // Mirroring swaps which corner holds the smaller value (8 now sits in
                            // corner1 in the example above), so the order must be restored before
                            // any corner-based use.
                            ret.FixOrder();

                        }
                        // The nudge is added after flipping, so it shifts the sprite the same way
                        // whether or not it is mirrored.
                        ret.corner0.X += viewNudge.X;
                        ret.corner0.Y += viewNudge.Y;
                        ret.corner1.X += viewNudge.X;
                        ret.corner1.Y += viewNudge.Y;
                        return ret;
                    }
                    return FloatRectangle.Zero;
                }
            }
            public IntVector2 viewNudge = IntVector2.Zero;
            /// <summary>
            /// Multiplies frame pixels into view units here; DetectOverlappingPiece_ModelViewSpace
            /// divides by it to go back, so it must not be zero.
            /// </summary>
            public float viewScale = 0.5f;
            /// <summary>
            /// Raises the picking plane by depthNudge * 0.0001 world units (3 gives 0.0003), which
            /// breaks ties between pieces that share a face without visibly moving them.
            /// </summary>
            public int depthNudge = 0;
            public bool flipX;
            public bool flipY;
            public DepthPlane depthPlane = Model.DepthPlane.Top;

            public Polygon obstagon;
            public IntVector2 localShadowPosition = IntVector2.Zero;

            public Animation shadowAnim;
            public int shadowPrimDimension1;
            public MapDraw.ICustomDraw customDraw;
        }
        /// <summary>
        /// Value type: assigning a Placement copies its location and fields but shares the
        /// referenced Model.
        /// </summary>
        public struct Placement
        {
            /// <summary>
            /// Starts fully opaque (alpha 1) with obscureMeter 0 and the default shadow mode.
            /// </summary>
            public Placement(Model model, IntVector3 aLocation)
            {
                mySelf = model;
                location = aLocation;
                alpha = 1;
                obscureMeter = 0;
                shadowMode = IsoRender.ShadowMode.Default;
            }
            public IntVector3 location;
            public Model mySelf;
            public float obscureMeter;
            public float alpha;
            public IsoRender.ShadowMode shadowMode;
            /// <summary>
            /// Reads the model's cached localViewBounds without checking needsRecompute, so it
            /// reflects the last RecomputeBounds call.
            /// </summary>
            public FloatRectangle ViewBounds
            {
                get
                {
                    FloatRectangle ret = mySelf.localViewBounds;
                    Vector2 offset = Camera.TileOffsetToViewNoZoom(location).ToVector2();;
                    ret.Offset(offset);
                    return ret;
                }
            }
            public IntBox TileBounds
            {
                get
                {
                    IntBox ret = mySelf.localTileBounds;
                    ret.Offset(location);
                    return ret;
                }
            }
            /// <summary>
            /// Has a null model, so reading ViewBounds, TileBounds or running any hit test on it
            /// dereferences null; callers must replace or check it first.
            /// </summary>
            public static Placement Invalid { get { return new Placement(null, IntVector3.Zero); } }

            public FloatRectangle GetScreenBounds(Vector3 parentPosition)
            {
                return mySelf.GetScreenBounds(parentPosition + location.ToVector3());
            }

            /// <summary>
            /// Converts a screen pixel to unzoomed view space relative to the world origin: with
            /// zoom 2, origin (100,50) and pixel (140,70), the point becomes (20,10).
            /// </summary>
            public bool DetectOverlapping(Vector2 screenPosition)
            {
                Vector2 parentPosition_parentViewSpace = (screenPosition - Camera.WorldOriginScreenPosition) / Camera.Zoom;
                return DetectOverlapping_ParentViewSpace(parentPosition_parentViewSpace);
            }
            /// <summary>
            /// Rejects on the cached rectangle first, then subtracts this placement's view offset
            /// so the piece and each child see the point in this model's space; nested children
            /// therefore accumulate their parents' offsets.
            /// </summary>
            public bool DetectOverlapping_ParentViewSpace(Vector2 position_parentViewSpace)
            {
                FloatRectangle vb = ViewBounds;
                if (!Intersect.PointRectangle(position_parentViewSpace, vb))
                    return false;

                // x + y are "screen viewspace
                // z is "up", to get real position add to y and move the point up by z of this offset
                Vector2 offset = Camera.TileOffsetToViewNoZoom(location).ToVector2();
                Vector2 position_modelViewSpace = position_parentViewSpace - offset;
                if(DetectOverlappingPiece_ModelViewSpace(position_modelViewSpace))
                    return true;

                foreach (BabyPlacement baby in mySelf.myBabies)
                {
                    if(baby.info.DetectOverlapping_ParentViewSpace(position_modelViewSpace))
                        return true;
                }
                return false;
            }
            /// <summary>
            /// Maps the point onto a pixel of the piece's first frame by undoing, in order, the
            /// part flip, viewScale, the frame flip and the crop offset, then asks the texture
            /// whether that pixel passes the 0.25 test.
            /// </summary>
            public bool DetectOverlappingPiece_ModelViewSpace(Vector2 position_modelViewSpace)
            {
                if (mySelf.myPiece == null)
                    return false;

                IntBox myBounds = mySelf.myPiece.localTileBounds;
                myBounds.Offset(location);

                Animation wiggler = mySelf.myPiece.defaultWiggle;
                if (wiggler == null)
                    return false;

                // ignore wiggle
                Vector2 tryToBeMappingToModelLocalPosition = position_modelViewSpace;

                // only frame 0
                Animation.Frame frame = wiggler.frameys[0];
                bool flip_x = mySelf.myPiece.flipX;
                bool flip_y = mySelf.myPiece.flipY;
                if (flip_x || flip_y)
                {
                    // in theory there may be a z element to the bounding box's center
                    // but teh camera is more or less aligned with the ground
                    // So seeing if the axis in that direction is negative is excessive
                    Vector2 viewAxis = Camera.WorldOffsetToViewNoZoom(mySelf.myPiece.localTileBounds.CenterFloatVector);
                    if (flip_x)
                    {
                        // Same reflection about the tile-box centre used by
                        // DefaultLocalViewBounds, so a mirrored sprite is sampled where it
                        // appears.
                        tryToBeMappingToModelLocalPosition.X = viewAxis.X - (tryToBeMappingToModelLocalPosition.X - viewAxis.X);
                    }
                    if (flip_y)
                    {
                        tryToBeMappingToModelLocalPosition.Y = viewAxis.Y - (tryToBeMappingToModelLocalPosition.Y - viewAxis.Y);
                    }
                }
                // Back to frame pixels: with viewScale 0.5, view point (6,4) becomes (12,8).
                tryToBeMappingToModelLocalPosition = tryToBeMappingToModelLocalPosition / mySelf.myPiece.viewScale;

                if (frame.flipX)
                {
                    // Mirrors within the span from the frame's top-left to the far edge of its
                    // cropped area, i.e. X becomes offset X + crop width - X.
                    tryToBeMappingToModelLocalPosition.X = (frame.topLeftToCroppedTopLeft.X + frame.croppedSourceArea.Width - tryToBeMappingToModelLocalPosition.X);
                }
                if (frame.flipY)
                {
                    tryToBeMappingToModelLocalPosition.Y = (frame.topLeftToCroppedTopLeft.Y + frame.croppedSourceArea.Height - tryToBeMappingToModelLocalPosition.Y);
                }

                // Rounds to the nearest pixel and removes the crop offset: (12,8) with offset
                // (2,3) gives (10,5), kept only if 10 is below the crop width and 5 below its
                // height.
                IntVector2 tryToBeMappingToVisibleArea = IntVector2.FromVector2(tryToBeMappingToModelLocalPosition, FloatToIntConversion.Round) - frame.topLeftToCroppedTopLeft;
                IntRectangle visibleArea = frame.croppedSourceArea;
                if (tryToBeMappingToVisibleArea.X >= 0 && tryToBeMappingToVisibleArea.Y >= 0
                    && tryToBeMappingToVisibleArea.X < visibleArea.Width && tryToBeMappingToVisibleArea.Y < visibleArea.Height)
                {
                    // Cropped-area coordinates plus the crop rectangle's top-left give the pixel
                    // position within the whole source texture.
                    IntVector2 textureSpace = (tryToBeMappingToVisibleArea) + frame.croppedSourceArea.TopLeft;
                    return wiggler.sourceTexture.TestAtPoint(textureSpace, 0.25f);
                }
                return false;
            }
            /// <summary>
            /// Returns the nearest ray distance over this piece and every descendant; children
            /// receive parent position plus this location, and PositiveInfinity means nothing was
            /// hit.
            /// </summary>
            public float GetDepthAtScreenPosition(Vector2 screenPos, IntVector3 parentPosition_worldSpace)
            {
                float ret = GetPieceDepthAtScreenPosition(screenPos, parentPosition_worldSpace);
                IntVector3 position_worldSpace = parentPosition_worldSpace + location;
                foreach (BabyPlacement baby in mySelf.myBabies)
                {
                    ret = Math.Min(ret, baby.info.GetDepthAtScreenPosition(screenPos, position_worldSpace));
                }
                return ret;
            }
            /// <summary>
            /// The ray direction is the normalized difference between the world points at depth 0
            /// and depth 1 under screen pixel (0,0), and the ray starts at the queried pixel at
            /// depth 0.
            /// </summary>
            public float GetPieceDepthAtScreenPosition(Vector2 screenPos, IntVector3 parentPosition_worldSpace) // the start and forward are interior to model but for some reason it works better
            {
                if (mySelf.myPiece == null)
                    return float.PositiveInfinity;
                Vector3 p1 = Camera.PixelToWorld(Vector2.Zero, 0);
                Vector3 forward = p1 - Camera.PixelToWorld(Vector2.Zero, 1);
                forward.Normalize();
                // heh, order is a mess!

                IntBox myBounds = mySelf.myPiece.localTileBounds;
                // Places the piece's tile box in world space using both this placement's location
                // and the accumulated parent position.
                myBounds.Offset(location + parentPosition_worldSpace);
                Vector3 plane = mySelf.myPiece.depthPlane == Model.DepthPlane.Top ? Vector3.UnitZ : Vector3.UnitY;
                float planePos = mySelf.myPiece.depthPlane == Model.DepthPlane.Top ? myBounds.MaxZ : myBounds.MaxY;
                planePos += mySelf.myPiece.depthNudge * 0.0001f;
                Vector3 start = Camera.PixelToWorld(screenPos, 0);
                float distance;
                // Returns the intersection distance along the ray; a miss from LinePlane3D yields
                // PositiveInfinity so Math.Min in the caller ignores this piece.
                if (Intersect.LinePlane3D(start, forward, plane, planePos, out distance))
                {
                    return distance;
                }
                return float.PositiveInfinity;
            }
        }
        /// <summary>
        /// Reference wrapper around a Placement so a child can record and change its parent;
        /// passing mamaModel registers it through AdoptBaby, which also sets myMama.
        /// </summary>
        public class BabyPlacement
        {
            public Model myMama;
            /// <summary>
            /// Replaced in the constructor; the Invalid default only covers the window before that
            /// assignment.
            /// </summary>
            public Model.Placement info = Model.Placement.Invalid;

            public BabyPlacement(Model model, IntVector3 aLocation, Model mamaModel = null)
            {
                info = new Model.Placement(model, aLocation);
                if(mamaModel != null)
                    mamaModel.AdoptBaby(this);
            }
        }
        public List<BabyPlacement> myBabies = new List<BabyPlacement>();
        /// <summary>
        /// Defaults to a unit box and a flat tile's view bounds until RecomputeBounds replaces
        /// both.
        /// </summary>
        public IntBox localTileBounds = new IntBox(new IntVector3(0, 0, 0), new IntVector3(1, 1, 1));
        public FloatRectangle localViewBounds = Camera.GetFlatTileLocalViewBounds();
        public Part myPiece;
        public bool autoHideIfObscuringPlayer = false;
        /// <summary>
        /// Starts true and is set by AdoptBaby and DisownBaby; RecomputeBounds is what clears it.
        /// </summary>
        public bool needsRecompute = true;

        /// <summary>
        /// Does nothing unless this model is the baby's recorded parent, so a call on the wrong
        /// model leaves both lists untouched.
        /// </summary>
        public void DisownBaby(BabyPlacement baby)
        {
            if (baby.myMama == this)
            {
                myBabies.Remove(baby);
                baby.myMama = null;
                needsRecompute = true;
            }
        }

        /// <summary>
        /// Detaches the baby from any previous parent first, so it appears in one list only;
        /// adopting into its current parent removes and re-appends it, moving it to the end.
        /// </summary>
        public void AdoptBaby(BabyPlacement newBaby)
        {
            if (newBaby.myMama != null)
            {
                newBaby.myMama.DisownBaby(newBaby);
            }
            myBabies.Add(newBaby);
            newBaby.myMama = this;
            needsRecompute = true;
        }

        /// <summary>
        /// Resets to zero, seeds from the piece (plus its shadow) or else from the first child,
        /// then unions every child after recursively recomputing it; the whole subtree is refreshed
        /// on each call.
        /// </summary>
        public void RecomputeBounds()
        {
            localTileBounds = IntBox.Zero;
            localViewBounds = FloatRectangle.Zero;
            if (myPiece != null)
            {
                localTileBounds = myPiece.localTileBounds;
                localViewBounds = myPiece.DefaultLocalViewBounds;

                if (myPiece.shadowAnim != null)
                {
                    // Shadow bounds sit at localShadowPosition at scale 1, unlike the piece, which
                    // uses viewScale.
                    FloatRectangle shadowbounds = myPiece.shadowAnim.GetDrawBounds(0, myPiece.localShadowPosition.ToVector2(), new Vector2(1, 1), false, false, false, false);
                    localViewBounds.ExpandToContain(shadowbounds);
                }
            }
            else if (myBabies.Count > 0)
            {
                // Seeding from a real child keeps the union from being anchored to the zero
                // rectangle at the origin when there is no piece; this child is recomputed again
                // in the loop below.
                BabyPlacement mainbaby = myBabies.First();
                mainbaby.info.mySelf.RecomputeBounds();
                localTileBounds = mainbaby.info.TileBounds;
                localViewBounds = mainbaby.info.ViewBounds;
            }

            foreach (BabyPlacement baby in myBabies)
            {
                baby.info.mySelf.RecomputeBounds();
                localTileBounds.ExpandToContain(baby.info.TileBounds);
                localViewBounds.ExpandToContain(baby.info.ViewBounds);
            }
            needsRecompute = false;
        }

        /// <summary>
        /// Zooms the cached view bounds, then translates them to the world position's pixel: bounds
        /// (-10,-20)-(10,0) at zoom 2 with the position at pixel (300,200) give
        /// (280,160)-(320,200).
        /// </summary>
        public FloatRectangle GetScreenBounds(Vector3 worldPosition)
        {
            // after this is zoomed
            FloatRectangle scale0 = localViewBounds;
            scale0.corner0 = scale0.corner0 * Camera.Zoom;
            scale0.corner1 = scale0.corner1 * Camera.Zoom;

            // this corresponds with the origin of the 2d matrix, so before zooming
            Vector2 screenPosition = Camera.WorldToPixel(worldPosition);
            scale0.Offset(screenPosition);
            return scale0;
        }

        /// <summary>
        /// Projects all eight corners, adds the twelve edges 2.5 wide at depth + 0.01, then a fill
        /// at alpha 64 at the given depth built from the four MinZ corners.
        /// </summary>
        public static void DrawBoundingBox(Box box, Color color, float depth)
        {
            float width = 2.5f;

            float depth1 = depth;
            float depth2 = depth + .01f;

            Vector2 aa = Camera.WorldToPixel(new Vector3(box.MinX, box.MinY, box.MinZ));
            Vector2 ab = Camera.WorldToPixel(new Vector3(box.MinX, box.MaxY, box.MinZ));
            Vector2 ba = Camera.WorldToPixel(new Vector3(box.MaxX, box.MaxY, box.MinZ));
            Vector2 bb = Camera.WorldToPixel(new Vector3(box.MaxX, box.MinY, box.MinZ));

            Vector2 aa2 = Camera.WorldToPixel(new Vector3(box.MinX, box.MinY, box.MaxZ));
            Vector2 ab2 = Camera.WorldToPixel(new Vector3(box.MinX, box.MaxY, box.MaxZ));
            Vector2 ba2 = Camera.WorldToPixel(new Vector3(box.MaxX, box.MaxY, box.MaxZ));
            Vector2 bb2 = Camera.WorldToPixel(new Vector3(box.MaxX, box.MinY, box.MaxZ));

            GUI.theCanvas.AddLine(aa, ab, depth2, color, width);
            GUI.theCanvas.AddLine(ab, ba, depth2, color, width);
            GUI.theCanvas.AddLine(ba, bb, depth2, color, width);
            GUI.theCanvas.AddLine(bb, aa, depth2, color, width);

            GUI.theCanvas.AddLine(aa2, ab2, depth2, color, width);
            GUI.theCanvas.AddLine(ab2, ba2, depth2, color, width);
            GUI.theCanvas.AddLine(ba2, bb2, depth2, color, width);
            GUI.theCanvas.AddLine(bb2, aa2, depth2, color, width);

            GUI.theCanvas.AddLine(aa, aa2, depth2, color, width);
            GUI.theCanvas.AddLine(ab, ab2, depth2, color, width);
            GUI.theCanvas.AddLine(ba, ba2, depth2, color, width);
            GUI.theCanvas.AddLine(bb, bb2, depth2, color, width);

            // from top, cw
            PolygonFace polyPlease = new PolygonFace();
            polyPlease.vertices.Add(aa);
            polyPlease.vertices.Add(ab);
            polyPlease.vertices.Add(ba);
            polyPlease.vertices.Add(bb);
            polyPlease.depth = depth1;
            polyPlease.color = color;
            polyPlease.color.A = 64;
            GUI.theCanvas.Add(polyPlease);
        }

        /// <summary>
        /// Shifts the cached tile bounds to the given world position before drawing them.
        /// </summary>
        public void DebugDrawBounds(Vector3 worldPosition, Color color, float depth)
        {
            Box bounds = localTileBounds.ToFloatBox();
            bounds.Offset(worldPosition);

            DrawBoundingBox(bounds, color, depth);
        }

        /// <summary>
        /// Requires myPiece. Maps the four view corners to world XY, takes their bounding
        /// rectangle, shrinks it by the smaller of 0.1 and a third of its smaller side, and then
        /// floors and ceils it into a flat integer box with Z 0 to 0.
        /// </summary>
        public void ResizeWorldBoundsToFitXY()
        {
            FloatRectangle viewsize = myPiece.DefaultLocalViewBounds;
            Vector2 aworld = Camera.ViewOffsetNoZoomToWorldXyOffset(viewsize.TopLeft);
            FloatRectangle worldsize = new FloatRectangle(aworld, aworld);
            worldsize.ExpandToContain(Camera.ViewOffsetNoZoomToWorldXyOffset(viewsize.TopRight));
            worldsize.ExpandToContain(Camera.ViewOffsetNoZoomToWorldXyOffset(viewsize.BottomRight));
            worldsize.ExpandToContain(Camera.ViewOffsetNoZoomToWorldXyOffset(viewsize.BottomLeft));
            worldsize.ContractBy(Math.Min(0.1f, Math.Min(worldsize.Width * .33f, worldsize.Height * .33f)), true); // don't want egdes necessarily touching
            IntBox newbounds = new IntBox(IntVector3.FromXyAndZ(IntVector2.FromVector2(worldsize.TopLeft, FloatToIntConversion.Floor), 0),
                IntVector3.FromXyAndZ(IntVector2.FromVector2(worldsize.BottomRight, FloatToIntConversion.Ceil), 0));
            myPiece.localTileBounds = newbounds;
            // The piece's new tile box feeds localTileBounds, so the cache is rebuilt at once.
            RecomputeBounds();
        }

        /// <summary>
        /// Builds the shadow's on-screen rectangle at the current zoom, offset by
        /// localShadowPosition, then tests the alpha of the shadow texture around where the point
        /// projects; children are tried with their locations added.
        /// </summary>
        public bool DetectOverlappingShadow(Vector3 point, Vector3 worldPosition)
        {
            if (myPiece != null && myPiece.shadowAnim != null)
            {
                Vector2 screenPosition = Camera.WorldToPixel(worldPosition) ;
                Vector2 drawPos = myPiece.DefaultLocalViewBounds.corner0 * Camera.Zoom + screenPosition ;
                FloatRectangle button = myPiece.shadowAnim.GetDrawBounds(0, drawPos, new Vector2(Camera.Zoom, Camera.Zoom), true, false, false, false);

                Vector2 shadowdrawShift = myPiece.localShadowPosition.ToVector2() * Camera.Zoom;
                button.corner0 = button.corner0 + shadowdrawShift;
                button.corner1 = button.corner1 + shadowdrawShift;
                // Swapping corners makes the normalized mapping below run backwards along that
                // axis, which mirrors the sample.
                if (myPiece.flipX)
                {
                    float swap = button.corner0.X;
                    button.corner0.X = button.corner1.X;
                    button.corner1.X = swap;
                }
                if (myPiece.flipY)
                {
                    float swap = button.corner0.Y;
                    button.corner0.Y = button.corner1.Y;
                    button.corner1.Y = swap;
                }
                if (button.Area < .0001f)
                    return false;
                    
                Vector2 linemap = Camera.WorldToPixel(point);
                Vector2 tryToBeMappingToModelLocalPosition = linemap - button.corner0;
                // Normalizes into the rectangle: with corner0 (100,50), corner1 (140,90) and the
                // point at pixel (110,60), the result is (0.25,0.25); with X swapped it is
                // (110-140)/(100-140) = 0.75.
                tryToBeMappingToModelLocalPosition.X = tryToBeMappingToModelLocalPosition.X / (button.corner1.X - button.corner0.X);
                tryToBeMappingToModelLocalPosition.Y = tryToBeMappingToModelLocalPosition.Y / (button.corner1.Y - button.corner0.Y);
                IntRectangle visibleArea = myPiece.shadowAnim.frameys[0].croppedSourceArea;
                // Scales the fraction to cropped-area pixels, so 0.25 of a 32-pixel-wide area is
                // 8, before adding the area's top-left.
                tryToBeMappingToModelLocalPosition.X = tryToBeMappingToModelLocalPosition.X * (visibleArea.corner1.X - visibleArea.corner0.X);
                tryToBeMappingToModelLocalPosition.Y = tryToBeMappingToModelLocalPosition.Y * (visibleArea.corner1.Y - visibleArea.corner0.Y);

                IntVector2 sourcePosition = IntVector2.FromVector2(tryToBeMappingToModelLocalPosition, FloatToIntConversion.Round) + visibleArea.TopLeft;

                // Samples a small block around the pixel, clipped to both the frame's crop and the
                // texture bounds, so lookups near edges stay in range.
                IntRectangle testarea = new IntRectangle(sourcePosition - new IntVector2(1, 1), sourcePosition + new IntVector2(1, 1));
                testarea.ContractToFitInside(visibleArea);
                testarea.ContractToFitInside(IntRectangle.FromFloatRectangle(myPiece.shadowAnim.sourceTexture.texture.Bounds, FloatToIntConversion.Round));
                int testcount = testarea.Area;
                if (testcount > 0)
                {
                    // A hit is any of the four buffer entries with alpha above 64.
                    Color[] data = new Color[4];
                    myPiece.shadowAnim.sourceTexture.texture.XnaTexture2D.GetData<Color>(0, testarea.ToXnaRectangle(), data, 0, testcount);
                    for (int i = 0; i < 4; i++)
                    {
                        if (data[i].A > 64)
                        {
                            return true;
                        }
                    }
                }
            }
            foreach (BabyPlacement baby in myBabies)
            {
                if (baby.info.mySelf.DetectOverlappingShadow(point, worldPosition + baby.info.location.ToVector3()))
                    return true;
            }
            return false;
        }
    }
}
