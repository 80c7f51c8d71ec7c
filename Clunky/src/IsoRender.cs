using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
    /// <summary>
    /// An isometric engine for Clunk.
    /// </summary>
    public static class IsoRender
    {
        //---------------------------------------------------------------------------
        // Public Members
        //---------------------------------------------------------------------------

        public enum ShadowMode
        {
            Default,
            FullyShaded,
            FullyLit,
            SemiTranslucent,
        }

        /// <summary>
        /// Intensity applied to colors when rendering entities in this render pipeline.
        /// </summary>
        public static Vector3 globalColorScale = new Vector3(1, 1, 1);

        /// <summary>
        /// The default shader.
        /// </summary>
        public static Shader defaultShader = null;

        /// <summary>
        /// The shadow shader.
        /// </summary>
        public static Shader shadowShader = null;

        /// <summary>
        /// The shader that renders sprite edges.
        /// </summary>
        public static Shader edgeShader = null;

        /// <summary>
        /// A shader that combines the default, shadow, and edge shaders all into one pass.
        /// </summary>
        public static Shader fullShader = null;

        /// <summary>
        /// A shader that combines shadowed and unshadowed sprites in one pass.
        /// </summary>
        public static Shader blendShader = null;

        /// <summary>
        /// A shader applying a shatter effect.
        /// </summary>
        public static Shader shatterShader = null;

        /// <summary>
        /// A request for drawing a sprite.
        /// </summary>
        private static SpriteDrawRequest[] sprites = null;

        /// <summary>
        /// A shadow for drawing.
        /// </summary>
        private static ShadowDrawRequest[] shadows = null;

        /// <summary>
        /// A polygon for drawing.
        /// </summary>
        private static PolyDrawRequest[] polys = null;

        /// <summary>
        /// Screen-space vertices used by the current frame's polygon draw requests.
        /// </summary>
        private static Vector2[] polyVerts = null;

        /// <summary>
        /// Color modulation values used by the current frame's polygon draw requests.
        /// </summary>
        private static Color[] polyColors = null;

        /// <summary>
        /// Vertices in a format that the graphics device can render.
        /// </summary>
        public static SpriteVertex[] vertices = null;

        /// <summary>
        /// Vertex indices in a format that the graphics device can render.
        /// </summary>
        public static short[] indices = null;

        /// <summary>
        /// Number of sprites currently queued up for drawing.
        /// </summary>
        private static int numSprites = 0;

        /// <summary>
        /// Number of sprites that were not drawn this frame because the buffer was full.
        /// </summary>
        private static int numSpritesIgnored = 0;

        /// <summary>
        /// Max Number of sprites that were ever not drawn by any given this frame because the buffer was full.
        /// </summary>
        private static int maxNumSpritesIgnored = 0;

        /// <summary>
        /// Max number of polygons ever ignored in one frame because the polygon buffers were full.
        /// </summary>
        private static int maxNumPolysIgnored = 0;

        /// <summary>
        /// Number of shadows currently queued up for drawing.
        /// </summary>
        private static int numShadows = 0;

        /// <summary>
        /// Number of polygons currently queued up for drawing.
        /// </summary>
        private static int numPolys = 0;

        /// <summary>
        /// Number of polygons not drawn this frame because a polygon buffer was full.
        /// </summary>
        private static int numPolysIgnored = 0;

        /// <summary>
        /// Total number of polygon vertices queued for the current frame.
        /// </summary>
        private static int numTotalPolyVerts = 0;

        /// <summary>
        /// Total number of polygon color values queued for the current frame.
        /// </summary>
        private static int numTotalPolyColors = 0;

        /// <summary>
        /// Flag that determines whether we're currently in the middle of rendering a frame.
        /// </summary>
        private static bool isDrawing = false;

        /// <summary>
        /// Sprites to draw with the shatter effect.
        /// </summary>
        private static SpriteDrawRequest[] shatterSprites = null;

        /// <summary>
        /// Number of shatter sprites currently queued for drawing.
        /// </summary>
        private static int numShatterSprites = 0;

        /// <summary>
        /// Shatter x/y offsets occur this many times per second.
        /// </summary>
        public static float shatterTimesPerSecond = 6;

        /// <summary>
        /// Maximum number of sprites supported per frame. (If exceeded, excess sprites will be ignored.)
        /// </summary>
        public static readonly int maxSprites = 512;

        /// <summary>
        /// When true, everything is drawn with the shatter effect.
        /// </summary>
        public static bool shatterEverything = false;

        /// <summary>
        /// Intensity of lighting that illuminates shadows.
        /// </summary>
        public static readonly float shadowLightIntensity = 0.75f;

        /// <summary>
        /// Additional pixel offset applied to the top-left / bottom right of the camera.
        /// </summary>
        public static FloatRectangle cameraOffset = new FloatRectangle(Vector2.Zero, Vector2.Zero);

        //---------------------------------------------------------------------------
        // Public Methods
        //---------------------------------------------------------------------------

        /// <summary>
        /// Initializes the IsoRender pipeline.
        /// </summary>
        public static void Init()
        {
            defaultShader = AssetStorage.LoadShader("Shaders/IsoSpriteEffect");
            shadowShader = AssetStorage.LoadShader("Shaders/IsoShadowEffect");
            edgeShader = AssetStorage.LoadShader("Shaders/IsoEdgeEffect");
            fullShader = AssetStorage.LoadShader("Shaders/IsoFullEffect");
            blendShader = AssetStorage.LoadShader("Shaders/IsoBlendEffect");
            shatterShader = AssetStorage.LoadShader("Shaders/ShatterEffect");

            // Initialize vertex and index buffers
            sprites = new SpriteDrawRequest[maxSprites];
            shadows = new ShadowDrawRequest[maxSprites];
            vertices = new SpriteVertex[maxSprites * 4];
			indices = new short[maxSprites * 6];
            shatterSprites = new SpriteDrawRequest[4];
            polys = new PolyDrawRequest[64];
            polyVerts = new Vector2[256];
            polyColors = new Color[256];

            // Each sprite slot i owns vertices 4i..4i+3 and indices 6i..6i+5, forming the
            // triangles (0,1,2) and (0,2,3). Because the table is shared by every quad pass, the
            // vertex order written in AddQuad must keep matching it. With maxSprites = 512 the
            // largest index is 2047, which fits in a short.
            for (int i = maxSprites - 1; i >= 0; --i)
            {
                indices[(i * 6) + 0] = (short)((i * 4) + 0);
                indices[(i * 6) + 1] = (short)((i * 4) + 1);
                indices[(i * 6) + 2] = (short)((i * 4) + 2);
                indices[(i * 6) + 3] = (short)((i * 4) + 0);
                indices[(i * 6) + 4] = (short)((i * 4) + 2);
                indices[(i * 6) + 5] = (short)((i * 4) + 3);
            }
        }

        /// <summary>
        /// Clears out all vertex buffers.
        /// </summary>
        public static void BeginDraw()
        {
            // Must be called before queueing each frame. It resets every per-frame counter,
            // including the ignored counts that EndDraw folds into the maxima.
            isDrawing = true;
            numSprites = 0;
            numSpritesIgnored = 0;
            numShadows = 0;
            numPolys = 0;
            numPolysIgnored = 0;
            numTotalPolyVerts = 0;
            numTotalPolyColors = 0;
            numShatterSprites = 0;
        }

        /// <summary>
        /// Queues up a sprite for rendering.
        /// </summary>
        /// <param name="texture">Texture containing the sprite.</param>
        /// <param name="screenBounds">Onscreen rectangle where the sprite will be drawn.</param>
        /// <param name="sourceBounds">Rectangle within the texture to draw.</param>
        /// <param name="tint">Color to multiply the sprite by when rendering it.</param>
        /// <param name="planeNormal">Normal of an imaginary plane the sprite lies on.</param>
        /// <param name="planeDist">Distance along the imaginaryUnitY plane the sprite lies on.</param>
        public static void DrawSprite(Texture2D texture, FloatRectangle screenBounds, FloatRectangle sourceBounds,
                                      Color tint, Vector3 planeNormal, float planeDist, ShadowMode shadowMode = ShadowMode.Default)
        {
            // Null textures are dropped here without being counted. The other queue methods read
            // texture.XnaTexture2D without a check.
            if (texture == null)
            { return; }

            if (numSprites < sprites.Length)
            {
                sprites[numSprites] = new SpriteDrawRequest
                {
                    sourceRect = sourceBounds,
                    destRect = screenBounds,
                    colorScale = tint,
                    planeNormal = planeNormal,
                    planeDist = planeDist,
                    rotateRadians = 0,
                    xnaTexture = texture.XnaTexture2D,
                    shadowMode = shadowMode
                };

                ++numSprites;
            }
            else
            {
                // Overflow requests are dropped. EndDraw keeps the largest per-frame count in
                // maxNumSpritesIgnored.
                ++numSpritesIgnored;
            }
        }

        /// <summary>
        /// Queues up a sprite for rendering.
        /// </summary>
        /// <param name="texture">Texture containing the sprite.</param>
        /// <param name="screenBounds">Onscreen rectangle where the sprite will be drawn.</param>
        /// <param name="sourceBounds">Rectangle within the texture to draw.</param>
        /// <param name="tint">Color to multiply the sprite by when rendering it.</param>
        /// <param name="planeNormal">Normal of an imaginary plane the sprite lies on.</param>
        /// <param name="planeDist">Distance along the imaginary UnitY plane the sprite lies on.</param>
        /// <param name="rotateRadians">Clockwise radians to rotate by.</param>
        public static void DrawRotatedSprite(Texture2D texture, FloatRectangle screenBounds, FloatRectangle sourceBounds,
                                             Color tint, Vector3 planeNormal, float planeDist,
                                             Vector2 rotateOrigin, float rotateRadians, ShadowMode shadowMode = ShadowMode.Default)
        {
            if (numSprites < sprites.Length)
            {
                sprites[numSprites] = new SpriteDrawRequest
                {
                    sourceRect = sourceBounds,
                    destRect = screenBounds,
                    colorScale = tint,
                    planeNormal = planeNormal,
                    planeDist = planeDist,
                    rotateRadians = rotateRadians,
                    rotateOrigin = rotateOrigin,
                    xnaTexture = texture.XnaTexture2D,
                    shadowMode = shadowMode
                };

                ++numSprites;
            }
            else
            {
                ++numSpritesIgnored;
            }
        }

        /// <summary>
        /// Queues up a shadow for rendering.
        /// </summary>
        /// <param name="texture">Texture containing the shadow.</param>
        /// <param name="screenBounds">Onscreen rectangle where the shadow will be drawn.</param>
        /// <param name="sourceBounds">Rectangle within the texture to draw.</param>
        /// <param name="worldBounds">Entity's world bounding box (used to determine depth for culling fragments).</param>
        /// <param name="depthNudge">Nudges the shadow forward in the depth buffer to sort it in front of coincident same-size entities.</param>
        public static void DrawShadow(Texture2D texture, FloatRectangle screenBounds, FloatRectangle sourceBounds, IntBox worldBounds, int depthNudge)
        {
            // Shadows over capacity are dropped silently and are not counted.
            if (numShadows < shadows.Length)
            {
                shadows[numShadows] = new ShadowDrawRequest
                {
                    sourceRect = sourceBounds,
                    destRect = screenBounds,
                    maxY = worldBounds.MaxY + (depthNudge - 2) * 0.0001f,
                    maxZ = worldBounds.MaxZ + (depthNudge - 2) * 0.0001f,
                    xnaTexture = texture.XnaTexture2D,
                };

                ++numShadows;
            }
        }

		/// <summary>
		/// Queues up a circle shadow for rendering.
		/// </summary>
		/// <param name="screenCenter">Screen-space center position.</param>
		/// <param name="screenRadius">Screen-space radius.</param>
		/// <param name="worldBounds">Entity's world bounding box (used to determine depth for culling fragments).</param>
		public static void DrawShadowCircle(Vector2 screenCenter, float screenRadius, IntBox worldBounds, int depthNudge)
		{
			if (numShadows < shadows.Length)
			{
				var request = new ShadowDrawRequest
				{
					maxY = worldBounds.MaxY + (depthNudge - 2) * 0.0001f,
					maxZ = worldBounds.MaxZ + (depthNudge - 2) * 0.0001f,
					xnaTexture = null,
				};

				// The ellipse bounds are twice as wide as they are tall. For center (100, 50) with
				// radius 10, the rect spans x 90..110 and y 45..55.
				request.destRect.corner0.X = screenCenter.X - screenRadius;
				request.destRect.corner0.Y = screenCenter.Y - screenRadius * 0.5f;
				request.destRect.corner1.X = screenCenter.X + screenRadius;
				request.destRect.corner1.Y = screenCenter.Y + screenRadius * 0.5f;

				shadows[numShadows] = request;

				++numShadows;
			}
		}

        /// <summary>
        /// Queues up a circle shadow for rendering.
        /// </summary>
        /// <param name="screenCenter">Screen-space center position.</param>
        /// <param name="screenRadius">Screen-space radius.</param>
        /// <param name="yPlane">Y plane the shadow lies on.</param>
        /// <param name="zPlane">Z plane the shadow lies on.</param>
        public static void DrawShadowCircle(Vector2 screenCenter, float screenRadius, float yPlane, float zPlane)
        {
            if (numShadows < shadows.Length)
            {
                var request = new ShadowDrawRequest
                {
					maxY = yPlane,
					maxZ = zPlane,
					xnaTexture = null,
                };

                request.destRect.corner0.X = screenCenter.X - screenRadius;
                request.destRect.corner0.Y = screenCenter.Y - screenRadius * 0.5f;
                request.destRect.corner1.X = screenCenter.X + screenRadius;
                request.destRect.corner1.Y = screenCenter.Y + screenRadius * 0.5f;

                shadows[numShadows] = request;

                ++numShadows;
            }
        }

        /// <summary>
        /// Queues up a polygon that samples its texture using world-space tile coordinates.
        /// </summary>
        /// <param name="texture">Texture containing the tiled data.</param>
        /// <param name="screenPoly">Screen-space polygon vertices.</param>
        /// <param name="tint">Polygon color modulation.</param>
        /// <param name="planeNormal">Plane normal used to reconstruct depth.</param>
        /// <param name="planeDist">Signed plane distance for world reconstruction.</param>
        /// <param name="tileScale">World units per source-pixel tile scale factor.</param>
        /// <param name="tileScreenOffset">Screen-space offset for non-repeating tiled passes.</param>
        public static void DrawTiledPolygon(Texture2D texture, Polygon screenPoly, Color tint,
                                            Vector3 planeNormal, float planeDist,
                                            float tileScale, Vector2 tileScreenOffset)
        {
            int vertexCount = screenPoly.vertices.Count;

            if (vertexCount < 3)
            { return; }

            // A polygon is accepted only if its request, all of its vertices and one color slot
            // fit. Otherwise nothing is stored and the request is counted as ignored.
            if (numPolys < polys.Length && (numTotalPolyVerts + vertexCount) < polyVerts.Length &&
                (numTotalPolyColors + 1) < polyColors.Length)
            {
                polys[numPolys] = new PolyDrawRequest
                {
                    planeNormal = planeNormal,
                    planeDist = planeDist,
                    xnaTexture = texture.XnaTexture2D,
                    scale = tileScale,
                    screenOrigin = screenPoly.ComputeBoundingRectangle().corner0 + tileScreenOffset,
                    vertexStart = numTotalPolyVerts,
                    vertexCount = vertexCount,
                    colorStart = numTotalPolyColors,
                    colorCount = 1,
                };

                var vertInsert = numTotalPolyVerts;

                foreach (var vert in screenPoly.vertices)
                {
                    polyVerts[vertInsert++] = vert;
                }

                numTotalPolyVerts = vertInsert;

                polyColors[numTotalPolyColors++] = tint;
                ++numPolys;
            }
            else
            {
                ++numPolysIgnored;
            }
        }

        /// <summary>
        /// Queues up a polygon that samples its texture using world-space tile coordinates and per-vertex color modulation.
        /// </summary>
        /// <param name="texture">Texture containing the tiled data.</param>
        /// <param name="screenPoly">Screen-space polygon vertices.</param>
        /// <param name="vertexTints">Per-vertex color modulation values.</param>
        /// <param name="planeNormal">Plane normal used to reconstruct depth.</param>
        /// <param name="planeDist">Signed plane distance for world reconstruction.</param>
        /// <param name="tileScale">World units per source-pixel tile scale factor.</param>
        /// <param name="tileScreenOffset">Screen-space offset for non-repeating tiled passes.</param>
        public static void DrawTiledColorizedPolygon(Texture2D texture, Polygon screenPoly, Color[] vertexTints,
                                                     Vector3 planeNormal, float planeDist,
                                                     float tileScale, Vector2 tileScreenOffset)
        {
            int vertexCount = screenPoly.vertices.Count;

            if (vertexCount < 3)
            { return; }

            // Extra tints beyond the vertex count are discarded. If fewer tints are given, the
            // remaining vertices reuse the last one when drawn.
            int colorCount = Math.Min(vertexTints.Length, vertexCount);

            if (numPolys < polys.Length && (numTotalPolyVerts + vertexCount) < polyVerts.Length &&
                (numTotalPolyColors + colorCount) < polyColors.Length)
            {
                polys[numPolys] = new PolyDrawRequest
                {
                    planeNormal = planeNormal,
                    planeDist = planeDist,
                    xnaTexture = texture.XnaTexture2D,
                    scale = tileScale,
                    screenOrigin = screenPoly.ComputeBoundingRectangle().corner0 + tileScreenOffset,
                    vertexStart = numTotalPolyVerts,
                    vertexCount = vertexCount,
                    colorStart = numTotalPolyColors,
                    colorCount = colorCount,
                };

                var vertInsert = numTotalPolyVerts;

                foreach (var vert in screenPoly.vertices)
                {
                    polyVerts[vertInsert++] = vert;
                }

                numTotalPolyVerts = vertInsert;

                vertInsert = numTotalPolyColors;

                for (int i = 0; i < colorCount; ++i)
                {
                    polyColors[vertInsert++] = vertexTints[i];
                }

                numTotalPolyColors = vertInsert;
                ++numPolys;
            }
            else
            {
                ++numPolysIgnored;
            }
        }

        /// <summary>
        /// Queues up a sprite for rendering with the shatter effect.
        /// </summary>
        /// <param name="texture">Texture containing the sprite.</param>
        /// <param name="screenBounds">Onscreen rectangle where the sprite will be drawn.</param>
        /// <param name="sourceBounds">Rectangle within the texture to draw.</param>
        /// <param name="tint">Color to multiply the sprite by when rendering it.</param>
        /// <param name="planeNormal">Normal of an imaginary plane the sprite lies on.</param>
        /// <param name="planeDist">Distance along the imaginary unitY plane the sprite lies on.</param>
        public static void DrawShatterSprite(Texture2D texture, FloatRectangle screenBounds, FloatRectangle sourceBounds,
                                      Color tint, Vector3 planeNormal, float planeDist, ShadowMode shadowMode = ShadowMode.Default)
        {
            // Only four shatter sprites fit per frame. Extra requests are dropped without being
            // counted.
            if (numShatterSprites < shatterSprites.Length)
            {
                shatterSprites[numShatterSprites] = new SpriteDrawRequest
                {
                    sourceRect = sourceBounds,
                    destRect = screenBounds,
                    colorScale = tint,
                    planeNormal = planeNormal,
                    planeDist = planeDist,
                    rotateRadians = 0,
                    xnaTexture = texture.XnaTexture2D,
                    shadowMode = ShadowMode.Default
                };

                ++numShatterSprites;
            }
        }

        /// <summary>
        /// Renders all queued sprites.
        /// </summary>
        public static void EndDraw()
        {
            var pro = Pro.Start("IsoRender.EndDraw");

            isDrawing = false;
            // Keeps the peak overflow seen in any single frame. The per-frame counts are reset by
            // BeginDraw.
            maxNumSpritesIgnored = numSpritesIgnored > maxNumSpritesIgnored ? numSpritesIgnored : maxNumSpritesIgnored;
            maxNumPolysIgnored = numPolysIgnored > maxNumPolysIgnored ? numPolysIgnored : maxNumPolysIgnored;

            // With nothing queued, only the reset happens. Shadows queued alone are discarded
            // without being drawn, because their count is not part of this test.
            if (numSprites <= 0 && numPolys <= 0 && numShatterSprites <= 0)
            {
                ClearBuffers();
                return;
            }

            // Drop queued draws if the game is exiting.
            if (Game.isExiting)
            { ClearBuffers(); }

            // The world point at depth 0 minus the point at depth 1 for the same pixel gives the
            // unit direction along which depth is measured. Every depth computation in this frame
            // uses it.
            Vector3 worldViewDirection
                = Camera.PixelToWorld(Vector2.Zero, 0) - Camera.PixelToWorld(Vector2.Zero, 1.0f);
            worldViewDirection.Normalize();
            float depthCameraOffset = Vector3.Dot(Camera.WorldPosition, worldViewDirection);

            float viewDepth = 1000.0f;
            var viewport = TheGraphics.ViewportBounds;

            // Near and far are placed at depthCameraOffset ± viewDepth (1000 units), so depths are
            // measured along the view axis relative to the camera's own position on that axis. The
            // cameraOffset corners widen or narrow the mapped screen rectangle.
            Microsoft.Xna.Framework.Matrix screenToClipSpace
                = Microsoft.Xna.Framework.Matrix.CreateOrthographicOffCenter(cameraOffset.corner0.X, 
                                                     viewport.Width + cameraOffset.corner1.X, 
                                                     viewport.Height + cameraOffset.corner1.Y, 
                                                     cameraOffset.corner0.Y, 
                                                     depthCameraOffset + viewDepth, 
                                                     depthCameraOffset - viewDepth);

            // Compute the depth of each sprite based on the center position and the view angle.
            // (We'll spend a bit of time pre-sorting the sprites using this to have a little less 
            // work to do during sorting the per-fragment depths.)
            var spriteCenterDepth = new float[numSprites];

            for (int i = numSprites - 1; i >= 0 ; --i)
            {
                SpriteDrawRequest sprite = sprites[i];

                Vector3 world = Camera.PixelToWorld(sprite.destRect.Center, 0);
                float distance = 0;
                Intersect.LinePlane3D(world, worldViewDirection, sprite.planeNormal, sprite.planeDist, out distance);
                // The ray distance to the sprite plane plus the projection of the start point
                // gives the plane hit's position along the view direction. This is comparable to
                // depthCameraOffset and to the other sprites.
                spriteCenterDepth[i] = distance + Vector3.Dot(world, worldViewDirection);
            }

            // Sort sprites by depth.
            var sortedSpriteIndices = new int[numSprites];

            for (int i = numSprites - 1; i >= 0 ; --i)
            { sortedSpriteIndices[i] = i; }

            // OrderBy is stable, and Reverse puts the largest center depth first. Sprites with
            // equal depth therefore end up in reverse queue order. This is only a coarse
            // pre-order; per-pixel depth still decides final visibility.
            sortedSpriteIndices
                = sortedSpriteIndices.OrderBy(i => spriteCenterDepth[i]).Reverse().ToArray();

            // Clear the screen
            TheGraphics.XnaDeviceManager.GraphicsDevice.Clear(
                ClearOptions.Target | ClearOptions.DepthBuffer,
                Clunky.Color.Black.ToXnaColor(),
                depthCameraOffset + viewDepth, 0);

            // Apply shatter effect if active.
            float roundedTime;
            if (shatterEverything)
            {
                // Truncating to an int makes Time step shatterTimesPerSecond times per second
                // instead of animating continuously. At 6 per second, a current time of 2.49 gives
                // 14.94, which becomes 14.
                roundedTime = (int)(Game.CurrentTime * shatterTimesPerSecond);
                shatterShader.XnaEffect.Parameters["Time"].SetValue(roundedTime);
            }

            TheGraphics.XnaDeviceManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            TheGraphics.XnaDeviceManager.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            TheGraphics.XnaDeviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            // Draw polygons first so sprite passes can sort and cull against their per-pixel depths.
            TheGraphics.XnaDeviceManager.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            DrawPolygonPass(screenToClipSpace, worldViewDirection, 1.0f,
                            shatterEverything ? shatterShader.XnaEffect : defaultShader.XnaEffect);
            TheGraphics.XnaDeviceManager.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;

            // Draw water.
            Water.RenderWaterPasses(screenToClipSpace, worldViewDirection, fullShader);

            // Draw regular sprites that take lighting into account
            DrawSpritePass(screenToClipSpace, worldViewDirection, sprites, sortedSpriteIndices, 1.0f,
                           shatterEverything ? shatterShader.XnaEffect : defaultShader.XnaEffect);

            // Stencil setup so shadows mark the stencil buffer wherever they pass the depth test
            TheGraphics.XnaDeviceManager.GraphicsDevice.BlendState = new BlendState {ColorWriteChannels = ColorWriteChannels.None};
            TheGraphics.XnaDeviceManager.GraphicsDevice.DepthStencilState = new DepthStencilState
            {
                StencilEnable = true,
                StencilFunction = CompareFunction.Always,
                StencilPass = StencilOperation.Replace,
                ReferenceStencil = 1,
                DepthBufferEnable = true,
                DepthBufferWriteEnable = false,
                StencilDepthBufferFail = StencilOperation.Keep
            };

            // Render shadows
            DrawShadowPass(screenToClipSpace, worldViewDirection);

            // Darken the areas marked as shadowed in the stencil buffer.
            TheGraphics.XnaDeviceManager.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            // Draws only where stencil equals 1, meaning shadowed pixels, and never changes the
            // stencil. Depth testing is off so the full-screen quad covers every marked pixel.
            TheGraphics.XnaDeviceManager.GraphicsDevice.DepthStencilState = new DepthStencilState
            {
                StencilEnable = true,
                StencilWriteMask = 0,
                StencilFunction = CompareFunction.Equal,
                StencilPass = StencilOperation.Keep,
                ReferenceStencil = 1,
                DepthBufferEnable = false,
                DepthBufferWriteEnable = false,
            };

            TheGraphics.XnaDeviceManager.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            // A dark blue overlay with alpha 1 - shadowLightIntensity, which is 0.25 at the
            // default 0.75. It darkens shadowed areas by about that fraction under
            // non-premultiplied blending.
            DrawFullScreenQuad(screenToClipSpace, IsoRender.blendShader,
                               new Color(0.0f, 0.0f, 0.1f, 1.0f - shadowLightIntensity));
            TheGraphics.XnaDeviceManager.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;

            // Draw regular sprites that do not shadow
            TheGraphics.XnaDeviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            // Sprites that ignore shadows are drawn after the darkening, so the overlay never
            // touches them. A negative scale selects FullyShaded (dimmed by shadowLightIntensity)
            // and FullyLit.
            DrawSpritePass(screenToClipSpace, worldViewDirection, sprites, sortedSpriteIndices, -1.0f,
                           fullShader.XnaEffect);

            // Handle sprites that should use the shatter effect
            if (numShatterSprites > 0)
            {
                var sortedShatterSpriteIndices = new int[numShatterSprites];
                for (int i = 0; i < numShatterSprites; ++i)
                { sortedShatterSpriteIndices[i] = i; }

                // Render shatter sprites with the shatter shader
                roundedTime = (int)(Game.CurrentTime * shatterTimesPerSecond);
                shatterShader.XnaEffect.Parameters["Time"].SetValue(roundedTime);

                DrawSpritePass(screenToClipSpace, worldViewDirection, shatterSprites,
                               sortedShatterSpriteIndices, 1.0f, shatterShader.XnaEffect);
            }

            // "Nudge" depth only and draw edges. This keeps edges from killing depth, which cuts outlines.
            TheGraphics.XnaDeviceManager.GraphicsDevice.DepthStencilState = new DepthStencilState
            {
                StencilEnable = false,
                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = false
            };

            // With a scale of 1.0, only ShadowMode.Default sprites receive edges.
            IsoRender.DrawSpritePass(screenToClipSpace, worldViewDirection, sprites, sortedSpriteIndices, 1.0f,
                                     edgeShader.XnaEffect);

            TheGraphics.XnaDeviceManager.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            // The blend pass draws only SemiTranslucent sprites, which every earlier sprite pass
            // skipped.
            IsoRender.DrawSpritePass(screenToClipSpace, worldViewDirection, sprites, sortedSpriteIndices, 1.0f,
                                     blendShader.XnaEffect);

            ClearBuffers();
            pro.Stop();
        }

        /// <summary>
        /// Nulling the texture references keeps the fixed-size request arrays from holding textures
        /// across frames. numPolysIgnored and numTotalPolyColors are not reset here; BeginDraw
        /// resets them.
        /// </summary>
        private static void ClearBuffers()
        {
            for (int i = numSprites - 1; i >= 0; --i)
            {
                sprites[i].xnaTexture = null;
            }

            for (int i = numShadows - 1; i >= 0; --i)
            {
                shadows[i].xnaTexture = null;
            }

            for (int i = numPolys - 1; i >= 0; --i)
            {
                polys[i].xnaTexture = null;
            }

            for (int i = numShatterSprites - 1; i >= 0; --i)
            {
                shatterSprites[i].xnaTexture = null;
            }

            numSprites = 0;
            numSpritesIgnored = 0;
            numShadows = 0;
            numPolys = 0;
            numTotalPolyVerts = 0;
            numShatterSprites = 0;
        }

        /// <summary>
        /// Appends one quad at vertices[numVerts] without checking capacity. Callers must keep
        /// numVerts + 4 within the vertices array, which holds maxSprites * 4 vertices, and a flush
        /// must occur before that limit. The numbered vertices are left for the caller to fill with
        /// uv coordinates.
        /// </summary>
        public static void AddQuad(FloatRectangle screenRect, Vector3 worldViewDirection, 
                                   Vector3 planeNormal, float planeDist, SpriteVertex vert, 
                                   float rotateRadians, Vector2 rotateOrigin, ref int numVerts, 
                                   ref int numTriangles)
        {
            Vector2 tl = screenRect.corner0;
            Vector2 br = screenRect.corner1;
            Vector2 tr = new Vector2(br.X, tl.Y);
            Vector2 bl = new Vector2(tl.X, br.Y);

            // Rotate vertices if necessary
            if (rotateRadians != 0)
            {
                // xAxis and yAxis are the rotated basis vectors. Each corner is expressed relative
                // to rotateOrigin, rebuilt on that basis, and shifted back, so the quad turns
                // about rotateOrigin rather than about the screen origin.
                var xAxis = new Vector2((float)Math.Cos(rotateRadians), (float)Math.Sin(rotateRadians));
                var yAxis = TheMath.Vector2Rotate90(xAxis);

                tl -= rotateOrigin;
                tr -= rotateOrigin;
                bl -= rotateOrigin;
                br -= rotateOrigin;

                tl = rotateOrigin + xAxis*tl.X + yAxis*tl.Y;
                tr = rotateOrigin + xAxis*tr.X + yAxis*tr.Y;
                bl = rotateOrigin + xAxis*bl.X + yAxis*bl.Y;
                br = rotateOrigin + xAxis*br.X + yAxis*br.Y;
            }

            // Compute depth
            float dotProductSign = Vector3.Dot(worldViewDirection, planeNormal);
            float topLeftDepth = 0.0f;
            float topRightDepth = 0.0f;
            float bottomRightDepth = 0.0f;
            float bottomLeftDepth = 0.0f;

            // When the view direction is parallel to the plane there is no intersection, so all
            // four corners keep depth 0 rather than dividing by zero.
            if (Math.Abs(dotProductSign) > float.Epsilon)
            {
                var world = Camera.PixelToWorld(tl, 0);
                // Casts the pixel's depth-0 world point along the view direction onto the plane
                // n·p = planeDist. The ray parameter (planeDist - p·n) / (v·n) becomes the vertex
                // Z, so depth varies across the quad for sloped planes.
                topLeftDepth = (planeDist - Vector3.Dot(world, planeNormal)) / dotProductSign;
                world = Camera.PixelToWorld(tr, 0);
                topRightDepth = (planeDist - Vector3.Dot(world, planeNormal)) / dotProductSign;
                world = Camera.PixelToWorld(br, 0);
                bottomRightDepth = (planeDist - Vector3.Dot(world, planeNormal)) / dotProductSign;
                world = Camera.PixelToWorld(bl, 0);
                bottomLeftDepth = (planeDist - Vector3.Dot(world, planeNormal)) / dotProductSign;
            }

            // The corners are written as tl, tr, br, bl so that the shared index pattern
            // (0,1,2)(0,2,3) built in Init forms two triangles covering the quad.
            vert.position.X = tl.X;
            vert.position.Y = tl.Y;
            vert.position.Z = topLeftDepth;
            vertices[numVerts++] = vert;

            vert.position.X = tr.X;
            vert.position.Y = tr.Y;
            vert.position.Z = topRightDepth;
            vertices[numVerts++] = vert;

            vert.position.X = br.X;
            vert.position.Y = br.Y;
            vert.position.Z = bottomRightDepth;
            vertices[numVerts++] = vert;

            vert.position.X = bl.X;
            vert.position.Y = bl.Y;
            vert.position.Z = bottomLeftDepth;
            vertices[numVerts++] = vert;

            numTriangles += 2;
        }

        /// <summary>
        /// passLightScale selects which sprites are drawn. A value of 0 or more draws only
        /// ShadowMode.Default, tinted by that scale. A negative value draws only FullyShaded and
        /// FullyLit sprites. The blend shader draws only SemiTranslucent sprites. The same sorted
        /// index list is reused by every pass.
        /// </summary>
        private static void DrawSpritePass(Microsoft.Xna.Framework.Matrix screenToClipSpace, Vector3 worldViewDirection, 
                                           SpriteDrawRequest[] requests, int[] sortedSpriteIndices, 
                                           float passLightScale, Effect effect)
        {
            var effectPass = effect.CurrentTechnique.Passes.First();
            effect.Parameters["WorldViewProj"].SetValue(screenToClipSpace);

            Microsoft.Xna.Framework.Graphics.Texture2D curTexture = null;
            float texWidth = 1.0f;
            float texHeight = 1.0f;

            int numVerts = 0;
            int numTriangles = 0;
            SpriteVertex vert = new SpriteVertex();
            bool needsFlush = false;
            // A negative scale is a selector, not a brightness. It chooses the shadow-immune
            // sprite modes and assigns their gray value.
            bool skipShadowPredicate = passLightScale >= 0.0f;
            bool useBlendShader = effect == blendShader.XnaEffect;

            foreach (var i in sortedSpriteIndices)
            {
                var sprite = requests[i];
                float gray = 1.0f;

                // Blend pass always uses the fully shaded version of the scene.
                if (useBlendShader)
                {
                    if (sprite.shadowMode != ShadowMode.SemiTranslucent)
                    { continue; }
                }
                else if(skipShadowPredicate)
                {
                    if (sprite.shadowMode != ShadowMode.Default)
                    { continue; }

                    gray = passLightScale;
                }
                else
                {
                    if(sprite.shadowMode == ShadowMode.Default ||
                       sprite.shadowMode == ShadowMode.SemiTranslucent)
                    { continue; }

                    gray = sprite.shadowMode == ShadowMode.FullyLit ? 1.0f : shadowLightIntensity;
                }

                // Consecutive sprites that share a texture are batched into one draw. Since the
                // order follows depth, textures that alternate across the sorted list cause a
                // flush at each change.
                if (sprite.xnaTexture != curTexture)
                {
                    if (needsFlush)
                    {
                        TheGraphics.XnaDeviceManager.GraphicsDevice.DrawUserIndexedPrimitives(
                            PrimitiveType.TriangleList, vertices, 0, numVerts, IsoRender.indices, 0, numTriangles);

                        numVerts = 0;
                        numTriangles = 0;
                        needsFlush = false;
                    }

                    curTexture = sprite.xnaTexture;

                    // Sprites without a texture use a 1x1 divisor, so their source rectangle is
                    // taken directly as 0..1 uv coordinates.
                    if (curTexture != null)
                    {
                        texWidth = curTexture.Width;
                        texHeight = curTexture.Height;
                    }
                    else
                    {
                        texWidth = 1.0f;
                        texHeight = 1.0f;
                    }

                    effect.Parameters["Texture"].SetValue(curTexture);
                    effectPass.Apply();
                }

                // The light scale and globalColorScale darken only RGB. Alpha comes from the tint
                // alone, so coverage is unchanged in shaded passes.
                vert.redScale = ((sprite.colorScale.R / 255.0f) * gray) * IsoRender.globalColorScale.X;
                vert.greenScale = ((sprite.colorScale.G / 255.0f) * gray) * IsoRender.globalColorScale.Y;
                vert.blueScale = ((sprite.colorScale.B / 255.0f) * gray) * IsoRender.globalColorScale.Z;
                vert.alphaScale = sprite.colorScale.A / 255.0f;

                AddQuad(sprite.destRect, worldViewDirection, sprite.planeNormal, sprite.planeDist, vert,
                        sprite.rotateRadians, sprite.rotateOrigin, ref numVerts, ref numTriangles);

                float u0 = sprite.sourceRect.corner0.X / texWidth;
                float v0 = sprite.sourceRect.corner0.Y / texHeight;
                float u1 = sprite.sourceRect.corner1.X / texWidth;
                float v1 = sprite.sourceRect.corner1.Y / texHeight;

                vertices[numVerts - 4].uv.X = u0;
                vertices[numVerts - 4].uv.Y = v0;
                vertices[numVerts - 3].uv.X = u1;
                vertices[numVerts - 3].uv.Y = v0;
                vertices[numVerts - 2].uv.X = u1;
                vertices[numVerts - 2].uv.Y = v1;
                vertices[numVerts - 1].uv.X = u0;
                vertices[numVerts - 1].uv.Y = v1;

                needsFlush = true;
            }

            if (needsFlush)
            {
                TheGraphics.XnaDeviceManager.GraphicsDevice.DrawUserIndexedPrimitives(
                    PrimitiveType.TriangleList, vertices, 0, numVerts, IsoRender.indices, 0, numTriangles);
            }
        }

        private static void DrawPolygonPass(Microsoft.Xna.Framework.Matrix screenToClipSpace, Vector3 worldViewDirection,
                                            float lightScale, Effect effect)
        {
            var effectPass = effect.CurrentTechnique.Passes.First();
            effect.Parameters["WorldViewProj"].SetValue(screenToClipSpace);

            Microsoft.Xna.Framework.Graphics.Texture2D curTexture = null;
            int numVerts = 0;
            SpriteVertex vert = new SpriteVertex();
            bool needsFlush = false;
            float texWidth = 1.0f;
            float texHeight = 1.0f;
            var triangleIndices = new List<int>();

            // Polygons are drawn in queue order, not by depth. A batch flushes only when the
            // texture changes, so submitting polygons grouped by texture means fewer draw calls.
            for (int p = 0; p < numPolys; ++p)
            {
                var poly = polys[p];

                if (poly.xnaTexture != curTexture)
                {
                    if (needsFlush)
                    {
                        TheGraphics.XnaDeviceManager.GraphicsDevice.DrawUserIndexedPrimitives(
                            PrimitiveType.TriangleList, vertices, 0, numVerts,
                            triangleIndices.ToArray(), 0, triangleIndices.Count / 3);

                        numVerts = 0;
                        triangleIndices.Clear();
                        needsFlush = false;
                    }

                    curTexture = poly.xnaTexture;

                    if (curTexture != null)
                    {
                        texWidth = curTexture.Width;
                        texHeight = curTexture.Height;
                    }
                    else
                    {
                        texWidth = 1.0f;
                        texHeight = 1.0f;
                    }

                    effect.Parameters["Texture"].SetValue(curTexture);
                    effectPass.Apply();
                }

                var planeNormal = poly.planeNormal;
                float dotProductSign = Vector3.Dot(worldViewDirection, planeNormal);

                // Guards against division by zero for planes parallel to the view. The small
                // substitute value gives large but finite depths.
                if (Math.Abs(dotProductSign) < float.Epsilon)
                { dotProductSign = 0.001f; }

                int vertexCount = poly.vertexCount;
                int vertexStart = poly.vertexStart;
                var screenOrigin = poly.screenOrigin;
                float scale = poly.scale;
                int colorCount = poly.colorCount;
                int colorStart = poly.colorStart;

                // Resets to untinted values for every polygon so that a tint from the previous
                // polygon never carries over.
                vert.redScale = lightScale * IsoRender.globalColorScale.X;
                vert.greenScale = lightScale * IsoRender.globalColorScale.Y;
                vert.blueScale = lightScale * IsoRender.globalColorScale.Z;
                vert.alphaScale = 1.0f;

                for (int i = 0; i < vertexCount; ++i)
                {
                    var vertex = polyVerts[vertexStart + i];
                    vert.position.X = vertex.X;
                    vert.position.Y = vertex.Y;

                    var world = Camera.PixelToWorld(vertex, 0);
                    vert.position.Z = (poly.planeDist - Vector3.Dot(world, planeNormal)) / dotProductSign;

                    // The texture repeats every scale * texWidth screen pixels from screenOrigin.
                    // With scale 2 and a 64-pixel-wide texture, one repeat spans 128 pixels. This
                    // relies on the LinearWrap sampler that EndDraw sets before this pass.
                    vert.uv.X = (vertex.X - screenOrigin.X) / (scale * texWidth);
                    vert.uv.Y = (vertex.Y - screenOrigin.Y) / (scale * texHeight);

                    // vert is reused across iterations. Vertices past colorCount therefore keep
                    // the previous vertex's tint, or the untinted light scale set above when
                    // colorCount is 0.
                    if (i < colorCount)
                    {
                        var tint = polyColors[colorStart + i];
                        vert.redScale = (tint.R / 255.0f) * lightScale * IsoRender.globalColorScale.X;
                        vert.greenScale = (tint.G / 255.0f) * lightScale * IsoRender.globalColorScale.Y;
                        vert.blueScale = (tint.B / 255.0f) * lightScale * IsoRender.globalColorScale.Z;
                        vert.alphaScale = tint.A / 255.0f;
                    }

                    vertices[numVerts++] = vert;
                }

                int triangleCount = vertexCount - 2;
                int firstVertex = numVerts - vertexCount;

                // Fan triangulation from the first vertex. A polygon with n vertices yields n - 2
                // triangles, so 5 vertices give (0,1,2), (0,2,3) and (0,3,4). The result is only
                // correct for convex polygons listed in order around their edge.
                for (int i = 0; i < triangleCount; ++i)
                {
                    triangleIndices.Add(firstVertex);
                    triangleIndices.Add(firstVertex + i + 1);
                    triangleIndices.Add(firstVertex + i + 2);
                }

                needsFlush = true;
            }

            if (needsFlush)
            {
                TheGraphics.XnaDeviceManager.GraphicsDevice.DrawUserIndexedPrimitives(
                    PrimitiveType.TriangleList, vertices, 0, numVerts,
                    triangleIndices.ToArray(), 0, triangleIndices.Count / 3);
            }
        }

        private static void DrawShadowPass(Microsoft.Xna.Framework.Matrix screenToClipSpace, Vector3 worldViewDirection)
        {
            Effect effect = shadowShader.XnaEffect;
            var effectPass = effect.CurrentTechnique.Passes.First();
            effect.Parameters["WorldViewProj"].SetValue(screenToClipSpace);

            IEnumerable<IGrouping<Microsoft.Xna.Framework.Graphics.Texture2D, short>> shadowsByTexture = null;

            {
                // Shadow indices are stored as shorts, which is sufficient because numShadows
                // never exceeds maxSprites (512).
                var indexList = new short[numShadows];

                for (short i = (short)(numShadows - 1); i >= 0; --i)
                { indexList[i] = i; }

                // Group by texture to minimize texture changes.
                shadowsByTexture = indexList.GroupBy(
                    i => shadows[i].xnaTexture);
            }

            Microsoft.Xna.Framework.Graphics.Texture2D curTexture = null;

            int numVerts = 0;
            int numTriangles = 0;
            SpriteVertex vert = new SpriteVertex();

            float texWidth = 1.0f;
            float texHeight = 1.0f;

            foreach (var byTextureGroup in shadowsByTexture)
            {
                curTexture = byTextureGroup.Key;

                if (curTexture != null)
                {
                    texWidth = curTexture.Width;
                    texHeight = curTexture.Height;

                    effect.Parameters["Texture"].SetValue(curTexture);
                    effectPass.Apply();

                    foreach (var i in byTextureGroup)
                    {
                        var shadow = shadows[i];

                        // Each shadow may add two quads; draw what is queued before the shared
                        // vertex and index arrays would run out.
                        if (numVerts + 8 > vertices.Length)
                        {
                            TheGraphics.XnaDeviceManager.GraphicsDevice.DrawUserIndexedPrimitives(
                                PrimitiveType.TriangleList, vertices, 0, numVerts, IsoRender.indices, 0, numTriangles);

                            numVerts = 0;
                            numTriangles = 0;
                        }

                        // The screen row where the ground plane y = maxY meets the vertical plane
                        // z = maxZ. Only the Y of the projected point is used, so the world X of 0
                        // makes no difference.
                        float horizonPixel = Camera.WorldToPixel(new Vector3(0, shadow.maxY, shadow.maxZ)).Y;
                        // This is the fraction of the shadow's height that lies above the horizon.
                        // For example, if destRect runs from y 100 to 140 and the horizon is at
                        // 120, then t = 0.5, so vSplit lands halfway between v0 and v1. The value
                        // can fall outside 0..1 when the horizon is off the rect, which is why
                        // vSplit is clamped with Math.Min and Math.Max below.
                        float t = (horizonPixel - shadow.destRect.corner0.Y) / shadow.destRect.Height;

                        float u0 = shadow.sourceRect.corner0.X / texWidth;
                        float u1 = shadow.sourceRect.corner1.X / texWidth;
                        float v0 = shadow.sourceRect.corner0.Y / texHeight;
                        float v1 = shadow.sourceRect.corner1.Y / texHeight;
                        float vSplit = v0 + (v1 - v0) * t;

                        // Draw back half
                        if (shadow.destRect.corner0.Y < horizonPixel)
                        {
                            FloatRectangle backRect = shadow.destRect;
                            if (horizonPixel < backRect.corner1.Y)
                            { backRect.corner1.Y = horizonPixel; }

                            // The part of a shadow above the horizon row lies on the vertical
                            // plane z = maxZ, so it is given the UnitZ normal. The part below the
                            // horizon lies on the ground plane y = maxY. Splitting the quad this
                            // way lets each half take its depth from the surface it actually falls
                            // on.
                            AddQuad(backRect, worldViewDirection, Vector3.UnitZ, shadow.maxZ, vert, 0,
                                    backRect.corner0, ref numVerts, ref numTriangles);

                            float udc0 = u0;
                            float udc3 = u1;
                            float vdc0 = v0;
                            float vdc3 = Math.Min(vSplit, v1);

                            vertices[numVerts - 4].uv.X = udc0;
                            vertices[numVerts - 4].uv.Y = vdc0;
                            vertices[numVerts - 3].uv.X = udc3;
                            vertices[numVerts - 3].uv.Y = vdc0;
                            vertices[numVerts - 2].uv.X = udc3;
                            vertices[numVerts - 2].uv.Y = vdc3;
                            vertices[numVerts - 1].uv.X = udc0;
                            vertices[numVerts - 1].uv.Y = vdc3;
                        }

                        // Draw front half
                        if (shadow.destRect.corner1.Y > horizonPixel)
                        {
                            FloatRectangle frontRect = shadow.destRect;
                            if (frontRect.corner0.Y < horizonPixel)
                            { frontRect.corner0.Y = horizonPixel; }

                            AddQuad(frontRect, worldViewDirection, Vector3.UnitY, shadow.maxY, vert, 0,
                                    frontRect.corner0, ref numVerts, ref numTriangles);

                            float udc0 = u0;
                            float udc3 = u1;
                            float vdc0 = Math.Max(v0, vSplit);
                            float vdc3 = v1;

                            vertices[numVerts - 4].uv.X = udc0;
                            vertices[numVerts - 4].uv.Y = vdc0;
                            vertices[numVerts - 3].uv.X = udc3;
                            vertices[numVerts - 3].uv.Y = vdc0;
                            vertices[numVerts - 2].uv.X = udc3;
                            vertices[numVerts - 2].uv.Y = vdc3;
                            vertices[numVerts - 1].uv.X = udc0;
                            vertices[numVerts - 1].uv.Y = vdc3;
                        }
                    }

                    // Draws what is left of the texture group.
                    TheGraphics.XnaDeviceManager.GraphicsDevice.DrawUserIndexedPrimitives(
                        PrimitiveType.TriangleList, vertices, 0, numVerts, IsoRender.indices, 0, numTriangles);
                }
                else
                {
                    // A null texture marks a circle shadow. It is drawn as a flat ellipse with the
                    // blank texture, because the shadow pass only marks the stencil.
                    effect.Parameters["Texture"].SetValue(GUI.blankTexture.XnaTexture2D);
                    effectPass.Apply();

                    vert.uv = Vector2.Zero;
                    vert.redScale = 1.0f;
                    vert.greenScale = 1.0f;
                    vert.blueScale = 1.0f;
                    vert.alphaScale = 1.0f;

                    short[] triangleIndices = new short[16 * 3];

                    foreach (var i in byTextureGroup)
                    {
                        var shadow = shadows[i];

                        const int numSamples = 16;

                        float predicate = worldViewDirection.Y;

                        Clunky.Vector2 center = shadow.destRect.Center;
                        float halfwidth = shadow.destRect.Width * 0.5f;
                        float halfheight = shadow.destRect.Height * 0.5f;

                        Clunky.Vector2 pt = center + new Clunky.Vector2(halfwidth, 0.0f);
                        Clunky.Vector3 w = Camera.PixelToWorld(pt, 0.0f);
                        // Depth is taken against the ground plane y = maxY, dividing by the Y
                        // component of the view direction. Circle shadows therefore always lie
                        // flat.
                        float depth = (shadow.maxY - w.Y) / predicate;
                        vert.position = Vector3.FromXyAndZ(pt, depth);
                        vertices[0] = vert;
                        float stepSize = (float)((2.0f * Math.PI) / numSamples);
                        triangleIndices[0] = 0;
                        triangleIndices[1] = 1;
                        triangleIndices[2] = 2;

                        // Sample 0 was placed at angle 0 above. Samples 1..15 complete the
                        // ellipse, and each triangle fans from sample 0. Each circle overwrites
                        // the start of the shared vertex array and is drawn immediately.
                        for (int j = 1; j < numSamples; ++j)
                        {
                            float a = j * stepSize;

                            // Half-width and half-height come from destRect. The rectangle
                            // DrawShadowCircle builds is half as tall as it is wide, so the
                            // ellipse is squashed 2:1.
                            pt = center + new Clunky.Vector2((float)Math.Cos(a) * halfwidth,
                                                             (float)Math.Sin(a) * halfheight);
                            w = Camera.PixelToWorld(pt, 0.0f);
                            depth = (shadow.maxY - w.Y) / predicate;
                            vert.position = Vector3.FromXyAndZ(pt, depth);
                            vertices[j] = vert;

                            triangleIndices[j * 3] = 0;
                            triangleIndices[j * 3 + 1] = (short)j;
                            triangleIndices[j * 3 + 2] = (short)(j + 1);
                        }

                        TheGraphics.XnaDeviceManager.GraphicsDevice.DrawUserIndexedPrimitives(
                            PrimitiveType.TriangleList, vertices, 0, numSamples, triangleIndices, 0, numSamples - 1);
                    }
                }

                // Each group starts filling the shared vertex array from zero again, after its own
                // draw.
                numVerts = 0;
                numTriangles = 0;
            }
        }

        private static void DrawFullScreenQuad(Microsoft.Xna.Framework.Matrix screenToClipSpace, Shader shader, Clunky.Color color)
        {
            Effect effect = shader.XnaEffect;
            var effectPass = effect.CurrentTechnique.Passes.First();
            effect.Parameters["WorldViewProj"].SetValue(screenToClipSpace);

            SpriteVertex vert = new SpriteVertex();
            vert.redScale = color.R / 255f;
            vert.greenScale = color.G / 255f;
            vert.blueScale = color.B / 255f;
            vert.alphaScale = color.A / 255f;
            vert.uv.X = 0.0f;
            vert.uv.Y = 0.0f;

            FloatRectangle rect = TheGraphics.ViewportBounds.ToFloatRectangle();
            // Expanded by a pixel so that rounding at the viewport edges leaves no unmarked
            // border. Z is irrelevant because depth testing is off for this draw.
            rect.ExpandBy(1.0f, true);

            vert.position = Vector3.FromXyAndZ(rect.TopLeft, 0);
            vertices[0] = vert;

            vert.position = Vector3.FromXyAndZ(rect.TopRight, 0);
            vertices[1] = vert;

            vert.position = Vector3.FromXyAndZ(rect.BottomRight, 0);
            vertices[2] = vert;

            vert.position = Vector3.FromXyAndZ(rect.BottomLeft, 0);
            vertices[3] = vert;

            int[] indices = {0, 1, 2, 0, 2, 3};

            effect.Parameters["Texture"].SetValue(GUI.blankTexture.XnaTexture2D);
            effectPass.Apply();

            TheGraphics.XnaDeviceManager.GraphicsDevice.DrawUserIndexedPrimitives(
                PrimitiveType.TriangleList, vertices, 0, 4, indices, 0, 2);
        }

        /// <summary>
        /// Resets the queue counts only. Texture references, ignored counters, color slots and
        /// shatter sprites are left in place.
        /// </summary>
        public static void Flush()
        {
            numSprites = 0;
            numShadows = 0;
            numPolys = 0;
            numTotalPolyVerts = 0;
        }

        //---------------------------------------------------------------------------
        // Types
        //---------------------------------------------------------------------------
        /// <summary>
        /// A vertex for rendering a sprite.
        /// </summary>
        public struct SpriteVertex : IVertexType
        {
            public float redScale;
            public float greenScale;
            public float blueScale;
            public float alphaScale;
            public Vector3 position;
            public Vector2 uv;

            VertexDeclaration IVertexType.VertexDeclaration
            { get { return VertexDeclaration; } }

            /// <summary>
            /// The field order above must match these byte offsets. The color is four floats (16
            /// bytes), position starts at 16, and uv starts at 28, so each vertex is 36 bytes.
            /// Reordering the fields without updating the offsets scrambles every attribute the
            /// shaders read.
            /// </summary>
            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
                new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(28, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));
        }

        /// <summary>
        /// vertexStart/vertexCount and colorStart/colorCount index ranges in polyVerts and
        /// polyColors. Those ranges stay valid only until the per-frame counts reset.
        /// </summary>
        private struct PolyDrawRequest
        {
            public Vector3 planeNormal;
            public Vector2 screenOrigin;
            public float planeDist;
            public float scale;
            public int vertexStart;
            public int vertexCount;
            public int colorStart;
            public int colorCount;
            public Microsoft.Xna.Framework.Graphics.Texture2D xnaTexture;
        }

        /// <summary>
        /// maxY and maxZ are the planes a shadow falls on: the ground at y = maxY and the vertical
        /// face at z = maxZ. A null texture marks a circle shadow.
        /// </summary>
        private struct ShadowDrawRequest
        {
            public FloatRectangle sourceRect;
            public FloatRectangle destRect;
            public float maxY;
            public float maxZ;
            public Microsoft.Xna.Framework.Graphics.Texture2D xnaTexture;
        }

        private struct SpriteDrawRequest
        {
            public FloatRectangle sourceRect;
            public FloatRectangle destRect;
            public Color colorScale;
            public Vector3 planeNormal;
            public Vector2 rotateOrigin;
            public float planeDist;
            public float rotateRadians;
            public Microsoft.Xna.Framework.Graphics.Texture2D xnaTexture;
            public ShadowMode shadowMode;
        }
    }
}
