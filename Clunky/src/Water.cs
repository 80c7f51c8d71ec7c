/*
 * Draws animated waves on top of water surfaces and provides the "Shore" custom draw mode. Init
 * loads the image that marks a tiled surface as water, fills a fixed pseudo-random palette and
 * registers ShoreDraw with MapDraw. RenderWaterPasses stores the projection, view direction and
 * shader in static fields and runs two passes; each pass lays a grid of cells over the viewport,
 * keeps the cells whose centres fall inside a visible water polygon, chooses a frame, jitter and
 * colour per cell from the palette and the game time, and writes textured quads into IsoRender's
 * shared vertex buffer. StartRenderWaterPass, AddWaterQuad and EndRenderWaterPass must be called
 * in that order, because they share the vertex and triangle counters.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XnaEffect = Microsoft.Xna.Framework.Graphics.Effect;
using XnaEffectPass = Microsoft.Xna.Framework.Graphics.EffectPass;
using XnaMatrix = Microsoft.Xna.Framework.Matrix;

namespace Clunky {
    public static class Water {
        /// <summary>
        /// When set, ShoreDraw outlines each shore piece before (green) and after (magenta) its
        /// animated resize.
        /// </summary>
        static bool DebugDrawShore = false;

        public static Animation waveAnim = null;
        public static Animation waveAnim2 = null;
        /// <summary>
        /// Tiled surfaces are treated as water only when their tile image is this exact object,
        /// compared by reference.
        /// </summary>
        public static Image waterImage = null;
        /// <summary>
        /// Fixed table of values in [0,1) indexed by hashed cell coordinates, giving each wave cell
        /// a stable random phase and offset.
        /// </summary>
        static float[] randomPalette = new float[32];

        public static void Init() {
            waterImage = ImageDepot.AcquireImage(Path.Combine("Image", "palace", "shoreWaveSolid"));

            // A constant seed makes the wave pattern identical on every run.
            System.Random rand = new System.Random(10);
            for (int i = 0; i < randomPalette.Length; ++i) {
                randomPalette[i] = (float)rand.NextDouble();
            }

            MapDraw.customDrawModes.Add(new ShoreDraw());
        }

        public static void Draw() { }

        /// <summary>
        /// Running counts of vertices and triangles written into IsoRender's buffers for the
        /// current pass; StartRenderWaterPass resets them and EndRenderWaterPass draws that many.
        /// </summary>
        static int numVerts = 0;
        static int numTriangles = 0;
        static Vector3 worldViewDirection = Vector3.Zero;
        static XnaMatrix screenToClipSpace = XnaMatrix.Identity;
        static Vector2 currentPassTextureDim = Vector2.Zero;

        /// <summary>
        /// Only set during RenderWaterPasses; StartRenderWaterPass reads it, so the passes must not
        /// run outside that call.
        /// </summary>
        static Shader currentPassShader = null;

        /// <summary>
        /// Pass 1 submits its draw call before pass 2 starts, so the lake waves are drawn after the
        /// wave sprites.
        /// </summary>
        public static void RenderWaterPasses(XnaMatrix screenToClip, Vector3 wvd, Shader shader)
        {
            screenToClipSpace = screenToClip;
            worldViewDirection = wvd;
            currentPassShader = shader;

            RenderWavePass1();
            RenderWavePass2();

            currentPassShader = null;
        }

        /// <summary>
        /// Binds the projection and the texture to the shader's current technique, applies its
        /// first pass and resets the counters; the texture's far corner is kept for converting
        /// pixel source rectangles to UVs.
        /// </summary>
        private static void StartRenderWaterPass(Texture2D texture) {
            XnaEffect xna = currentPassShader.XnaEffect;
            XnaEffectPass pass = xna.CurrentTechnique.Passes.First();
            xna.Parameters["WorldViewProj"].SetValue(screenToClipSpace);
            xna.Parameters["Texture"].SetValue(texture.XnaTexture2D);
            pass.Apply();
            numVerts = 0;
            numTriangles = 0;
            currentPassTextureDim = texture.Bounds.corner1;
        }

        /// <summary>
        /// Appends one quad on a +Z plane at height z, tinted by colorScale, and then overwrites
        /// the UVs of the last four vertices written, so it relies on AddQuad having appended
        /// exactly four corners in that order.
        /// </summary>
        private static void AddWaterQuad(FloatRectangle sourceRect, FloatRectangle destRect, Color colorScale, float z) {
            IsoRender.SpriteVertex sprite = default(IsoRender.SpriteVertex);
            // RGB are converted from 0..255 to 0..1 and multiplied by IsoRender's global colour
            // scale; alpha is only converted.
            sprite.redScale = ((float)colorScale.R) / 255.0f * IsoRender.globalColorScale.X;
            sprite.greenScale = ((float)colorScale.G) / 255.0f * IsoRender.globalColorScale.Y;
            sprite.blueScale = ((float)colorScale.B) / 255.0f * IsoRender.globalColorScale.Z;
            sprite.alphaScale = ((float)colorScale.A) / 255.0f;
            IsoRender.AddQuad(destRect, worldViewDirection, Vector3.UnitZ, z, sprite,
                0.0f, Vector2.Zero, ref numVerts, ref numTriangles);

            // Source pixels become normalised UVs; a source x span of 64..128 on a 256-wide
            // texture gives u0 = 0.25 and u1 = 0.5.
            float u0 = sourceRect.corner0.X / currentPassTextureDim.X;
            float v0 = sourceRect.corner0.Y / currentPassTextureDim.Y;
            float u1 = sourceRect.corner1.X / currentPassTextureDim.X;
            float v1 = sourceRect.corner1.Y / currentPassTextureDim.Y;
            IsoRender.vertices[numVerts - 4].uv.X = u0;
            IsoRender.vertices[numVerts - 4].uv.Y = v0;
            IsoRender.vertices[numVerts - 3].uv.X = u1;
            IsoRender.vertices[numVerts - 3].uv.Y = v0;
            IsoRender.vertices[numVerts - 2].uv.X = u1;
            IsoRender.vertices[numVerts - 2].uv.Y = v1;
            IsoRender.vertices[numVerts - 1].uv.X = u0;
            IsoRender.vertices[numVerts - 1].uv.Y = v1;
        }

        /// <summary>
        /// Submits everything added since StartRenderWaterPass in one indexed draw; a pass with no
        /// quads issues no call.
        /// </summary>
        private static void EndRenderWaterPass() {
            if (numTriangles > 0) {
                TheGraphics.XnaDeviceManager.GraphicsDevice.DrawUserIndexedPrimitives
                    (Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, IsoRender.vertices, 0, numVerts,
                    IsoRender.indices, 0, numTriangles);
            }
        }

        /// <summary>
        /// Wave sprites: the animation is loaded only while the map has a water surface and
        /// released otherwise; if loading fails the pass is skipped.
        /// </summary>
        private static void RenderWavePass1()
        {
            if (Map.theMap != null)
            {
                if (Map.theMap.layers.Exists(layer =>
                    layer.tiledSurfaces.Exists(surf => surf.tileImage == waterImage))) // contains water
                {
                    if (waveAnim == null)
                    {
                        waveAnim = AnimDepot.AcquireAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames"));
                        if (waveAnim == null)
                            return;
                    }
                }
                else
                {
                    if (waveAnim != null)
                        AnimDepot.ReleaseAnim(ref waveAnim);
                    return;
                }
            }
            else
            {
                if (waveAnim != null)
                    AnimDepot.ReleaseAnim(ref waveAnim);
                return;
            }

            IntRectangle viewBounds = TheGraphics.ViewportBounds;

            List<TiledSurface> surfaces = new List<TiledSurface>();
            Map.theMap.CollectVisibleTiledSurfaces(surfaces, viewBounds.ToFloatRectangle());
            // Only visible water surfaces matter; with none on screen no shader state is touched.
            surfaces.RemoveAll(surf => surf.tileImage != waterImage);
            if (surfaces.Count <= 0) { return; }

            StartRenderWaterPass(waveAnim.sourceTexture.texture);

            // Each polygon is triangulated once here so the per-cell point-in-polygon tests can
            // reuse the triangles.
            List<int>[] triangles = new List<int>[surfaces.Count];
            for (int i = 0; i < surfaces.Count; ++i)
            {
                List<int> tri = new List<int>();
                surfaces[i].viewPolygon.TriangulateByEars(tri);
                triangles[i] = tri;
            }

            // All waves are placed on the plane of the first water surface found, and the viewport
            // corners are projected onto that plane.
            float depth = surfaces.First().planeDist;

            Vector3 topLeftWorldLoc = Camera.PixelToWorld(viewBounds.corner0.ToVector2(), depth);
            Vector3 lowerRightWorldLoc = Camera.PixelToWorld(viewBounds.corner1.ToVector2(), depth);

            FloatRectangle waveBounds;
            waveBounds = new FloatRectangle(0, 0, 200, 100);
            const float waveMapScale = 1.0f;
            // A cell is twice the world size of a 200x100 unzoomed view area; the viewport's world
            // extent divided by the cell size gives the range of cell indices.
            Vector2 offset = Camera.ViewOffsetNoZoomToWorldXyOffset(waveBounds.corner1 * waveMapScale);
            Vector2 tiling = offset * 2;
            Vector2 start = new Vector2(topLeftWorldLoc.X / tiling.X, topLeftWorldLoc.Y / tiling.Y);
            Vector2 end = new Vector2(lowerRightWorldLoc.X / tiling.X, lowerRightWorldLoc.Y / tiling.Y);
            IntVector2 tStart = IntVector2.FromVector2(start, FloatToIntConversion.Floor);
            IntVector2 tEnd = IntVector2.FromVector2(end, FloatToIntConversion.Floor);
            // One extra cell on every side catches waves whose sprites extend onto the screen from
            // just outside; it also keeps tEnd - tStart at least 2, so the fade divisions below
            // never divide by zero.
            tStart.X--;
            tStart.Y--;
            tEnd.X++;
            tEnd.Y++;

            Vector3 planeNormal = Vector3.UnitZ;
            // Slightly above the water plane so the waves draw over it.
            float drawLevel = depth + 0.001f;

            float maxOffset = 0.5f;

            Vector3 worldLoc = new Vector3(0, 0, depth);

            Color color = Color.White;

            const float scaleFrames = 1.0f;
            // Each cycle lasts 1.2 times the animation plus 1; counterBump is the part of the
            // cycle left empty before a wave appears. With a duration of 2, animDur is 3.4 and
            // counterBump is about 0.294.
            float animDur = waveAnim.Duration * 1.2f + scaleFrames;
            float counterBump = scaleFrames / animDur;
            float animTime = (float)Game.CurrentTime / animDur;

            Vector3 screenLoc = new Vector3(0, 0, depth);
            Vector2 viewScale = new Vector2(waveMapScale * Camera.Zoom, waveMapScale * Camera.Zoom);
            Vector3 center = Vector3.FromXyAndZ(tiling * 0.5f, 0);

            int numSprites = 0;
            for (int y = tStart.Y; y <= tEnd.Y; ++y) {
                screenLoc.Y = ((float)y) * tiling.Y;

                // Row position across the grid, 0 on the first row and 1 on the last.
                float yFade = (float)(y - tStart.Y) / (float)(tEnd.Y - tStart.Y);

                for (int x = tStart.X; x <= tEnd.X; ++x) {
                    screenLoc.X = ((float)x) * tiling.X;
                    Vector2 centerPos2D = Camera.WorldOffsetToViewNoZoom(screenLoc + center);

                    bool drawIt = false;
                    // Tests the cell centre, in unzoomed view space, against every water polygon;
                    // one hit is enough.
                    for (int t = surfaces.Count - 1; t >= 0; --t) {
                        if(Intersect.PointPolygon(centerPos2D, surfaces[t].viewPolygon, triangles[t])) {
                            drawIt = true;
                            break;
                        }
                    }

                    if(drawIt) {
                        // Each cell starts at a different point of the cycle; chunk counts
                        // completed cycles and palVal keeps the fraction.
                        float palVal = randomPalette[System.Math.Abs(x * 321 + y * 123) % randomPalette.Length];
                        palVal += animTime;
                        int chunk = TheMath.FloatToInt(palVal, FloatToIntConversion.Floor);
                        palVal -= chunk;

                        if(palVal < counterBump) { continue; } // this animates while frame [0] is still on

                        // Stretches the rest of the cycle to 0..1; with counterBump 0.294, a
                        // fraction of 0.5 becomes about 0.29, which on 10 frames selects frame 2.
                        palVal = (palVal - counterBump) / (1 - counterBump);

                        float xFade = (float)(x - tStart.X) / (float)(tEnd.X - tStart.X);

                        // The jitter lookup includes chunk, so a wave moves to a new spot each
                        // cycle; values lie in [-0.5, 1.5) and, times maxOffset, shift by up to
                        // three quarters of a cell.
                        float palChunk = randomPalette[System.Math.Abs(chunk * 789 + x * 123 + y * 567) % randomPalette.Length] * 2 - 0.5f;
                        float palChunk2 = randomPalette[System.Math.Abs(chunk * 123 + x * 567 + y * 345) % randomPalette.Length] * 2 - 0.5f;
                        worldLoc.X = (x + palChunk * maxOffset) * tiling.X;
                        worldLoc.Y = (y + palChunk2 * maxOffset) * tiling.Y;

                        // Height grows with row and column by at most 0.0011 times 0.001, giving
                        // overlapping waves a fixed order.
                        float nudgeY = System.Math.Max(xFade * 0.1f + yFade, 0) * 0.001f;

                        // Clamping covers a fraction that rounds up to 1 and would otherwise index
                        // past the last frame.
                        int frame = TheMath.Limit(TheMath.FloatToInt(palVal * waveAnim.FrameCount, FloatToIntConversion.Floor),
                            0, waveAnim.FrameCount - 1);
                        Vector2 view2D = Camera.WorldToPixel(worldLoc);
                        FloatRectangle destRect = waveAnim.GetDrawBounds(frame, view2D, viewScale, false, false, false, false);
                        FloatRectangle sourceRect = waveAnim.frameys[frame].croppedSourceArea.ToFloatRectangle();

                        AddWaterQuad(sourceRect, destRect, color, drawLevel + nudgeY);

                        ++numSprites;
                        // Past IsoRender's sprite capacity the pass draws what it has and stops,
                        // so remaining cells get no wave this frame.
                        if (numSprites >= IsoRender.maxSprites) {
                            EndRenderWaterPass();
                            return;
                        }
                    }
                }
            }
            EndRenderWaterPass();
        }

        /// <summary>
        /// Lake waves: same cell scheme as pass 1 with a separate animation, but the grid slowly
        /// drifts in X and brightness depends on horizontal screen position.
        /// </summary>
        private static void RenderWavePass2()
        {
            if (Map.theMap != null)
            {
                if (Map.theMap.layers.Exists(layer =>
                    layer.tiledSurfaces.Exists(surf => surf.tileImage == waterImage))) // contains water
                {
                    if (waveAnim2 == null)
                    {
                        waveAnim2 = AnimDepot.AcquireAnim(Path.Combine("Wiggloni", "Image", "palace", "lakeWaves"));
                        if (waveAnim2 == null)
                            return;
                    }
                }
                else
                {
                    if (waveAnim2 != null)
                        AnimDepot.ReleaseAnim(ref waveAnim2);
                    return;
                }
            }
            else
            {
                if (waveAnim2 != null)
                    AnimDepot.ReleaseAnim(ref waveAnim2);
                return;
            }

            IntRectangle viewBounds = TheGraphics.ViewportBounds;

            List<TiledSurface> surfaces = new List<TiledSurface>();
            Map.theMap.CollectVisibleTiledSurfaces(surfaces, viewBounds.ToFloatRectangle());
            surfaces.RemoveAll(surf => surf.tileImage != waterImage);
            if (surfaces.Count <= 0) { return; }

            StartRenderWaterPass(waveAnim2.sourceTexture.texture);

            List<int>[] triangles = new List<int>[surfaces.Count];
            for (int i = 0; i < surfaces.Count; ++i)
            {
                List<int> tri = new List<int>();
                surfaces[i].viewPolygon.TriangulateByEars(tri);
                triangles[i] = tri;
            }

            float depth = surfaces.First().planeDist;

            Vector3 topLeftWorldLoc = Camera.PixelToWorld(viewBounds.corner0.ToVector2(), depth);
            Vector3 lowerRightWorldLoc = Camera.PixelToWorld(viewBounds.corner1.ToVector2(), depth);

            FloatRectangle waveBounds;
            // Cells are 0.75 times the world size of a 300x100 unzoomed view area, so these waves
            // overlap more than pass 1.
            waveBounds = new FloatRectangle(0, 0, 300, 100);
            const float waveMapScale = 1.0f;
            Vector2 offset = Camera.ViewOffsetNoZoomToWorldXyOffset(waveBounds.corner1 * waveMapScale);
            Vector2 tiling = offset * 0.75f;
            Vector2 start = new Vector2(topLeftWorldLoc.X / tiling.X, topLeftWorldLoc.Y / tiling.Y);
            Vector2 end = new Vector2(lowerRightWorldLoc.X / tiling.X, lowerRightWorldLoc.Y / tiling.Y);
            IntVector2 tStart = IntVector2.FromVector2(start, FloatToIntConversion.Floor);
            IntVector2 tEnd = IntVector2.FromVector2(end, FloatToIntConversion.Floor);
            tStart.X--;
            tStart.Y--;
            tEnd.X++;
            tEnd.Y++;

            Vector3 planeNormal = Vector3.UnitZ;
            // Half of pass 1's lift above the water plane.
            float drawLevel = depth + 0.0005f;

            float maxOffset = 0.1f;

            Vector3 worldLoc = new Vector3(0, 0, depth);

            // Both colours keep a third opacity; only the brightness changes, from grey at the
            // screen sides to white at the centre.
            Color colorMinShore = new Color(0.5f, 0.5f, 0.5f, 0.33f);
            Color colorMaxShore = new Color(1.0f, 1.0f, 1.0f, 0.33f);

            // A 1.5 times longer cycle with no empty part, so every matching cell always shows a
            // frame.
            float animDur = waveAnim2.Duration * 1.5f;
            float animTime = (float)Game.CurrentTime / animDur;

            Vector3 screenLoc = new Vector3(0, 0, depth);
            Vector2 viewScale = new Vector2(waveMapScale * Camera.Zoom, waveMapScale * Camera.Zoom);
            Vector3 center = Vector3.FromXyAndZ(tiling * 0.5f, 0);

            int numFrames = waveAnim2.FrameCount;
            // The grid drifts one cell in X every 1/0.33 cycles: wobbleFrames counts whole cells
            // moved and wobbleOffsetX is the fraction of the current cell.
            float adjustedAnimTime = animTime * 0.33f;

            int wobbleFrames = TheMath.FloatToInt(adjustedAnimTime, FloatToIntConversion.Floor);
            float wobbleOffsetX = (adjustedAnimTime - wobbleFrames);

            float viewableCenterX = TheGraphics.ViewportBounds.Width * 0.5f;

            int numSprites = 0;
            for (int y = tStart.Y; y <= tEnd.Y; ++y)
            {
                screenLoc.Y = ((float)y) * tiling.Y;

                float yFade = (float)(y - tStart.Y) / (float)(tEnd.Y - tStart.Y);

                for (int x = tStart.X; x <= tEnd.X; ++x)
                {
                    // Shifts the cell position by the fractional drift, which also moves the point
                    // tested against the water polygons.
                    screenLoc.X = ((float)x + wobbleOffsetX) * tiling.X;
                    Vector2 centerPos2D = Camera.WorldOffsetToViewNoZoom(screenLoc + center);

                    bool drawIt = false;
                    for (int t = surfaces.Count - 1; t >= 0; --t)
                    {
                        if (Intersect.PointPolygon(centerPos2D, surfaces[t].viewPolygon, triangles[t]))
                        {
                            drawIt = true;
                            break;
                        }
                    }

                    if (drawIt)
                    {
                        // Palette lookups use the drifted index, so when wobbleFrames grows by one
                        // each cell takes on its left neighbour's pattern at the same screen
                        // position and the motion stays continuous.
                        int wobbleX = x - wobbleFrames;

                        float palVal = randomPalette[System.Math.Abs(wobbleX * 321 + y * 123) % randomPalette.Length];
                        palVal += animTime;
                        int chunk = TheMath.FloatToInt(palVal, FloatToIntConversion.Floor);
                        palVal -= chunk;

                        // This jitter ignores chunk, so each wave keeps its offset for the whole
                        // cycle; with maxOffset 0.1 it stays within about 0.15 cell.
                        float palChunk = randomPalette[System.Math.Abs(wobbleX * 123 + y * 567) % randomPalette.Length] * 2 - 0.5f;
                        float palChunk2 = randomPalette[System.Math.Abs(wobbleX * 567 + y * 345) % randomPalette.Length] * 2 - 0.5f;
                        worldLoc.X = screenLoc.X + palChunk * maxOffset * tiling.X;
                        worldLoc.Y = screenLoc.Y + palChunk2 * maxOffset * tiling.Y;

                        float xFade = (float)(x - tStart.X) / (float)(tEnd.X - tStart.X);

                        float nudgeY = System.Math.Max(xFade * 0.1f + yFade, 0) * 0.0005f;

                        int frame = TheMath.Limit(TheMath.FloatToInt(palVal * numFrames, FloatToIntConversion.Floor),
                            0, numFrames - 1);
                        Vector2 view2D = Camera.WorldToPixel(worldLoc);
                        // Brightness falls off with distance from the viewport's horizontal
                        // centre: at half of the half-width, 1 - 0.5 = 0.5, squared to 0.25 and
                        // divided by 0.9 gives about 0.28; near the centre the result is capped at
                        // 1.
                        float fade = 1.0f - TheMath.Limit(System.Math.Abs(view2D.X - viewableCenterX) / viewableCenterX, 0, 1);
                        fade *= fade;
                        fade = System.Math.Min(fade / 0.9f, 1);
                        Color color = TheMath.ColorLerp(colorMinShore, colorMaxShore, fade);
                        FloatRectangle destRect = waveAnim2.GetDrawBounds(frame, view2D, viewScale,
                            false, false, false, false);

                        FloatRectangle sourceRect = waveAnim2.frameys[frame].croppedSourceArea.ToFloatRectangle();

                        // Twice the nudge at half the scale of pass 1 gives the same maximum of
                        // 0.0011 times 0.001.
                        AddWaterQuad(sourceRect, destRect, color, drawLevel + nudgeY * 2);

                        ++numSprites;
                        if (numSprites >= IsoRender.maxSprites)
                        {
                            EndRenderWaterPass();
                            return;
                        }
                    }
                }
            }
            EndRenderWaterPass();
        }

        /// <summary>
        /// Custom draw mode for shore pieces: stretches the part's first frame over its tile
        /// footprint and makes that rectangle pulse in size over time.
        /// </summary>
        public class ShoreDraw : MapDraw.ICustomDraw {
            public string Name { get { return "Shore"; } }
            public void Draw(Model.Part part, IntVector3 worldLocation, int frameIndex, Vector2 screenOrigin, Vector2 scale, float fade,
                Vector3 planeNormal, float planeDist, bool flipX, bool flipY, IsoRender.ShadowMode shadowMode) {

                double now = Game.CurrentTime;
                // The cosine runs from -1 to 1, so both offsets swing by up to 5 * 0.05 = 0.25
                // world units.
                float progress = (float)System.Math.Cos(now);

                const float shrinkMaxLoc = 5;
                const float shrinkMaxHeight = 5;
                float shrinkOffsetLocation = progress * shrinkMaxLoc * 0.05f;
                float shrinkOffsetHeight = progress * shrinkMaxHeight * 0.05f;

                Color color = new Color(1, 1, 1, fade);

                IntBox adjustedBounds = part.localTileBounds;
                adjustedBounds.Offset(worldLocation);

                // Divides the footprint's minimum X and Y by 5 and rounds, grouping pieces into
                // blocks about five tiles wide.
                int checkerX = TheMath.FloatToInt(adjustedBounds.MinX / (float)shrinkMaxLoc,
                    FloatToIntConversion.Round);
                int checkerY = TheMath.FloatToInt(adjustedBounds.MinY / (float)shrinkMaxLoc,
                    FloatToIntConversion.Round);

                // Even block indices give -1 and odd ones +1; MinX 12 gives 12/5 = 2.4, rounding
                // to 2, so -1. Neighbouring blocks therefore pulse in opposite directions.
                int checkerOffsetX = System.Math.Abs(checkerX % 2) * 2 - 1;
                int checkerOffsetY = System.Math.Abs(checkerY % 2) * 2 - 1;

                IntRectangle viewableTileBounds = adjustedBounds.ToXY();
                FloatRectangle viewableWorldBounds = viewableTileBounds.ToFloatRectangle();
                FloatRectangle viewableBounds = new FloatRectangle();

                if (DebugDrawShore)
                {
                    viewableBounds.corner0 = Camera.WorldToPixel(Vector3.FromXyAndZ(viewableWorldBounds.corner0, adjustedBounds.corner1.Z));
                    viewableBounds.corner1 = Camera.WorldToPixel(Vector3.FromXyAndZ(viewableWorldBounds.corner1, adjustedBounds.corner1.Z));

                    GUI.DrawRectOutline(GUI.theSpriteBatch, viewableBounds, 1.0f, Color.Green);
                }

                // Moving both corners inward by the same signed amount shrinks the rectangle about
                // its centre when the product is positive and grows it when negative.
                viewableWorldBounds.corner0.X += checkerOffsetX * shrinkOffsetLocation;
                viewableWorldBounds.corner0.Y += checkerOffsetY * shrinkOffsetHeight;
                viewableWorldBounds.corner1.X -= checkerOffsetX * shrinkOffsetLocation;
                viewableWorldBounds.corner1.Y -= checkerOffsetY * shrinkOffsetHeight;

                // Both corners are projected at the top Z of the footprint.
                viewableBounds.corner0 = Camera.WorldToPixel(Vector3.FromXyAndZ(viewableWorldBounds.corner0, adjustedBounds.corner1.Z));
                viewableBounds.corner1 = Camera.WorldToPixel(Vector3.FromXyAndZ(viewableWorldBounds.corner1, adjustedBounds.corner1.Z));

                if (DebugDrawShore)
                {
                    GUI.DrawRectOutline(GUI.theSpriteBatch, viewableBounds, 1.0f, Color.Magenta);
                }

                Texture2D waterTexture = part.defaultWiggle.sourceTexture.texture;
                // Always draws frame 0 of the part's animation, tinted white with the given fade,
                // on a +Z plane at the passed plane distance.
                IsoRender.DrawSprite(waterTexture, viewableBounds, part.defaultWiggle.frameys[0].croppedSourceArea.ToFloatRectangle(),
                    color, Vector3.UnitZ, planeDist, IsoRender.ShadowMode.Default);
            }
        }
    }
}
