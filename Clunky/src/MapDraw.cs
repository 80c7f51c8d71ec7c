/*
 * Draws the visible part of a map and provides debug drawing of single tiles. Draw widens the
 * viewport rectangle, asks the map for the model placements, tiled surfaces and lights inside it,
 * and draws them in that order. Each model placement is walked recursively through its babies,
 * combining locations, alpha and shadow mode along the way. DrawPiece draws one animated part
 * either through a SpriteBatch or on a world depth plane, with optional custom drawing via
 * registered ICustomDraw objects, and then adds a sprite or circle shadow.
 */
using System.Collections.Generic;

namespace Clunky {
    public static class MapDraw {
        /// <summary>
        /// Lets a part replace the default in-world frame drawing; DrawPiece passes it the chosen
        /// frame, the zoomed screen origin and scale, the combined fade and the depth plane after
        /// the nudge has been added.
        /// </summary>
        public interface ICustomDraw
        {
            string Name { get; }
            void Draw(Model.Part part, IntVector3 worldLocation, int frameIndex, Vector2 screenOrigin, Vector2 scale, float fade,
                Vector3 planeNormal, float planeDist, bool flipX, bool flipY, IsoRender.ShadowMode shadowMode);
        }

        /// <summary>
        /// Registry of custom draw implementations; Water.Init adds a ShoreDraw here.
        /// </summary>
        public static List<ICustomDraw> customDrawModes = new List<ICustomDraw>();

        public static void Draw(MapContent map) {
            Pro proDraw = Pro.Start("MapDraw.Draw");

            FloatRectangle visible = TheGraphics.ViewportBounds.ToFloatRectangle();

            // Grows the rectangle by one tile's horizontal screen width at the current zoom so
            // that content overlapping the viewport edge is still collected.
            visible.ExpandBy(Camera.TileXAxisScreen.X * Camera.Zoom);

            List<Model.Placement> placements = new List<Model.Placement>();
            map.CollectVisibleModelPlacements(placements, visible, true);
            foreach (Model.Placement model in placements) {
                // A null batch sends every piece down the world depth plane path in DrawPiece,
                // starting at the world origin with full opacity.
                DrawModel(null, model, IntVector3.Zero, 1.0f);
            }

            List<TiledSurface> surfaces = new List<TiledSurface>();
            map.CollectVisibleTiledSurfaces(surfaces, visible);

            foreach (TiledSurface surf in surfaces) {
                surf.Draw();
            }

            List<LightPoint> lights = new List<LightPoint>();
            map.CollectVisibleLights(lights, visible);

            foreach (LightPoint light in lights) {
                light.Draw();
            }

            proDraw.Stop();
        }

        /// <summary>
        /// World units added to a piece's depth plane for each step of its depthNudge; a nudge of 3
        /// moves the plane by 0.0003.
        /// </summary>
        public static readonly float depthPerNudge = 0.0001f;
        /// <summary>
        /// Recursive: a placement's location and alpha are relative to its parent, so the world
        /// location is summed and the fade multiplied down the tree; fade 0.5 with placement alpha
        /// 0.8 gives 0.4 for this piece and for every baby below it.
        /// </summary>
        public static void DrawModel(SpriteBatch batch, Model.Placement placement, IntVector3 parentWorldLocation, float fade,
            IsoRender.ShadowMode shadowMode = IsoRender.ShadowMode.Default) {

            Pro proModel = Pro.Start("MapDraw.DrawModel");
            Model.Part piece = placement.mySelf.myPiece;
            IntVector3 worldLocation = parentWorldLocation + placement.location;
            float alpha = fade * placement.alpha;
            // Default means inherit: the placement's own mode is used, and the resolved mode is
            // handed to the babies, so a child's setting only takes effect while the inherited
            // mode is still Default.
            if (shadowMode == IsoRender.ShadowMode.Default) { shadowMode = placement.shadowMode; }

            if (piece != null) {
                DrawPiece(batch, piece, worldLocation, alpha, shadowMode);
            }

            foreach (Model.BabyPlacement baby in placement.mySelf.myBabies) {
                DrawModel(batch, baby.info, worldLocation, alpha, shadowMode);
            }

            proModel.Stop();
        }

        /// <summary>
        /// Does nothing if the part has no default animation or if its first frame has zero width;
        /// in those cases the shadow is also skipped.
        /// </summary>
        public static void DrawPiece(SpriteBatch batch, Model.Part piece, IntVector3 worldLocation, float fade,
            IsoRender.ShadowMode shadowMode = IsoRender.ShadowMode.Default) {
            Animation wiggle = piece.defaultWiggle;
            if (wiggle != null) {
                IntBox bounds = piece.localTileBounds;
                bounds.Offset(worldLocation);

                float depth = Camera.WorldToDrawDepth(bounds.CenterFloatVector);

                Vector2 effectiveViewCenter = Camera.WorldToPixel(worldLocation.ToVector3());
                // The part's view bounds are in unzoomed pixels relative to its world location, so
                // the top-left corner is scaled by zoom before being added to the projected
                // location.
                Vector2 localViewOrigin = piece.DefaultLocalViewBounds.corner0 * Camera.Zoom + effectiveViewCenter;

                float frameWidth = wiggle.frameys[0].croppedSourceArea.Width;
                if (frameWidth > float.Epsilon) {
                    float bonusScale = Camera.Zoom * piece.viewScale;
                    Vector2 pixelSize = new Vector2(bonusScale, bonusScale);
                    // Pieces with several frames start at a random offset seeded from their world
                    // tile, so neighbours animate out of step while each piece keeps the same
                    // phase; at X=2, Y=3, unflipped, the seed is 2*7+3*11 = 47, and a flipped copy
                    // adds 177.
                    int frame = wiggle.FrameCount > 1 ? ((int)(Game.CurrentTime * wiggle.framesPerSec) +
                        new System.Random(worldLocation.X * 7 + worldLocation.Y * 11 + (piece.flipX ? 177 : 0)).Next(wiggle.FrameCount)) %
                        wiggle.FrameCount : 0;

                    // With a batch the frame is drawn as a plain sprite at the bounds' draw depth;
                    // custom draw and depth planes only apply to the batch-less path.
                    if (batch != null) {
                        wiggle.DrawFrame(batch, frame, localViewOrigin, depth, pixelSize, Color.White, fade, piece.flipX, piece.flipY);
                    } else {
                        Vector3 planeNormal;
                        float planeDist;

                        // Front pieces lie on a plane facing +Y at the far Y edge of their bounds;
                        // any other depthPlane value uses a +Z plane at the top of the bounds.
                        if (piece.depthPlane == Model.DepthPlane.Front) {
                            planeNormal = Vector3.UnitY;
                            planeDist = bounds.corner1.Y;
                        } else { // piece.depthPlane == Model.DepthPlane.Vertical
                            planeNormal = Vector3.UnitZ;
                            planeDist = bounds.corner1.Z;
                        }

                        planeDist += piece.depthNudge * depthPerNudge;
                        if (piece.customDraw != null) {
                            piece.customDraw.Draw(piece, worldLocation, frame, localViewOrigin, pixelSize, fade,
                                planeNormal, planeDist, piece.flipX, piece.flipY, shadowMode);
                        } else {
                            wiggle.DrawFrameInWorld(frame, localViewOrigin, pixelSize, Color.White, fade, planeNormal, planeDist,
                                piece.flipX, piece.flipY, true, shadowMode);
                        }
                    }

                    // The shadow sprite uses frame 0, positioned like the part and shifted by the
                    // zoomed local shadow position.
                    if (piece.shadowAnim != null) {
                        FloatRectangle viewShadowBounds;
                        viewShadowBounds = piece.shadowAnim.GetDrawBounds(0, localViewOrigin,
                            new Vector2(Camera.Zoom, Camera.Zoom), true, false, false, false);

                        Vector2 shadowDisplace = piece.localShadowPosition.ToVector2() * Camera.Zoom;
                        viewShadowBounds.corner0 = viewShadowBounds.corner0 + shadowDisplace;
                        viewShadowBounds.corner1 = viewShadowBounds.corner1 + shadowDisplace;

                        // Flipping is done by swapping the rectangle's corners, which mirrors the
                        // shadow image when it is drawn.
                        if (piece.flipX) {
                            float x = viewShadowBounds.corner0.X;
                            viewShadowBounds.corner0.X = viewShadowBounds.corner1.X;
                            viewShadowBounds.corner1.X = x;
                        }
                        if (piece.flipY) {
                            float y = viewShadowBounds.corner0.Y;
                            viewShadowBounds.corner0.Y = viewShadowBounds.corner1.Y;
                            viewShadowBounds.corner1.Y = y;
                        }

                        IsoRender.DrawShadow(piece.shadowAnim.sourceTexture.texture, viewShadowBounds,
                            piece.shadowAnim.frameys[0].croppedSourceArea.ToFloatRectangle(), bounds, piece.depthNudge);
                    } else if(piece.shadowPrimDimension1 > 0) {
                        Vector2 shadowDisplace = piece.localShadowPosition.ToVector2() * Camera.Zoom;
                        IsoRender.DrawShadowCircle(effectiveViewCenter + shadowDisplace,
                            piece.shadowPrimDimension1 * Camera.Zoom,
                            bounds, piece.depthNudge);
                    }
                }
            }
        }
        
        public static void DebugDrawFlatTile(IntVector3 tileLoc, Color color) {
            DebugDrawFlatTile(tileLoc.ToVector3(), color, GUI.theCanvas);
        }

        /// <summary>
        /// Projects the four floor corners of the unit tile in winding order; depth comes from the
        /// floor centre. With no canvas given, the face goes to DebugRender's canvas.
        /// </summary>
        public static void DebugDrawFlatTile(Vector3 tileLoc, Color color, PolygonCanvas canvas = null) {
            Vector3 tileCenter = tileLoc + new Vector3(0.5f, 0.5f, 0);
            float celDepth = Camera.WorldToDrawDepth(tileCenter);

            PolygonFace face = new PolygonFace();
            face.vertices.Add(Camera.WorldToPixel(tileLoc + new Vector3(0, 0, 0)));
            face.vertices.Add(Camera.WorldToPixel(tileLoc + new Vector3(1, 0, 0)));
            face.vertices.Add(Camera.WorldToPixel(tileLoc + new Vector3(1, 1, 0)));
            face.vertices.Add(Camera.WorldToPixel(tileLoc + new Vector3(0, 1, 0)));
            face.depth = celDepth;
            face.color = color;
            (canvas ?? DebugRender.theCanvas).Add(face);
        }
        /// <summary>
        /// Builds three faces of the unit cube (the x=0 side, the y=1 side and the top), all
        /// sharing the depth of the cube centre, and adds them to the GUI canvas.
        /// </summary>
        public static void DebugDrawCubeTile(IntVector3 tileLoc, Color color) {
            Vector3 tileCenter = tileLoc.ToVector3() + new Vector3(0.5f, 0.5f, 0.5f);
            float celDepth = Camera.WorldToDrawDepth(tileCenter);

            PolygonFace backRight = new PolygonFace();
            backRight.vertices.Add(Camera.TileToPixel(tileLoc + new IntVector3(0, 0, 0)));
            backRight.vertices.Add(Camera.TileToPixel(tileLoc + new IntVector3(0, 0, 1)));
            backRight.vertices.Add(Camera.TileToPixel(tileLoc + new IntVector3(0, 1, 1)));
            backRight.vertices.Add(Camera.TileToPixel(tileLoc + new IntVector3(0, 1, 0)));
            backRight.depth = celDepth;
            // The x=0 side is darkened to 75% and the top is darkened then brightened by 0.3 per
            // channel, so the three faces read as differently lit.
            backRight.color = TheMath.Vector3ToColor(TheMath.ColorToVector3(color) * 0.75f);

            PolygonFace backLeft = new PolygonFace();
            backLeft.vertices.Add(Camera.TileToPixel(tileLoc + new IntVector3(0, 1, 0)));
            backLeft.vertices.Add(Camera.TileToPixel(tileLoc + new IntVector3(0, 1, 1)));
            backLeft.vertices.Add(Camera.TileToPixel(tileLoc + new IntVector3(1, 1, 1)));
            backLeft.vertices.Add(Camera.TileToPixel(tileLoc + new IntVector3(1, 1, 0)));
            backLeft.depth = celDepth;
            backLeft.color = color;

            PolygonFace topFace = new PolygonFace();
            topFace.vertices.Add(Camera.TileToPixel(tileLoc + new IntVector3(0, 0, 1)));
            topFace.vertices.Add(Camera.TileToPixel(tileLoc + new IntVector3(1, 0, 1)));
            topFace.vertices.Add(Camera.TileToPixel(tileLoc + new IntVector3(1, 1, 1)));
            topFace.vertices.Add(Camera.TileToPixel(tileLoc + new IntVector3(0, 1, 1)));
            topFace.depth = celDepth;
            topFace.color = TheMath.Vector3ToColor(TheMath.ColorToVector3(color) * 0.75f + new Vector3(1, 1, 1) * 0.3f);

            GUI.theCanvas.Add(backRight);
            GUI.theCanvas.Add(backLeft);
            GUI.theCanvas.Add(topFace);
        }

    }
}
