/*
 * Queues fullscreen light and shadow quads during a frame and renders them together in Draw.
 * Requests go into a fixed 64-slot array filled by DrawSoftLightEffect; Init must run first, since
 * it allocates that array and loads both shaders. Draw sets a pixel-space orthographic projection,
 * then draws every SoftLight request with additive blending and every SoftShadow request with a
 * multiplying blend, each through DrawEffectPass, and empties the queue. Flush empties the queue
 * without drawing.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky {
    /// <summary>
    /// LightEffects provides a way to draw fullscreen lighting effects that differ from the standard white light.
    /// </summary>
    public static class LightEffects {
        /// <summary>
        /// When true, Draw discards queued requests instead of rendering them.
        /// </summary>
        public static bool disableLightEffects = false;

        public enum LightEffectShader {
            SoftLight,
            SoftShadow,
        }

        private struct LightDrawRequest {
            public Color color;
            public Vector2 screenPosition;
            public Vector2 screenRadiusXY;
            public LightEffects.LightEffectShader shaderType;
        }

        /// <summary>
        /// Capacity is fixed at 64 by Init; drawRequestCount is the number of filled slots from the
        /// front.
        /// </summary>
        private static LightDrawRequest[] drawRequests;
        private static int drawRequestCount = 0;

        private static Shader softLightShader;
        private static Shader softshadowShader;

        private static BlendState softShadowBlendState;

        /// <summary>
        /// Initialize LightEffects before first Draw().
        /// </summary>
        public static void Init() {
            drawRequests = new LightDrawRequest[64];

            softLightShader = AssetStorage.LoadShader("Shaders/HaloEffect");
            softshadowShader = AssetStorage.LoadShader("Shaders/SoftShadowEffect");

            // Source color times destination color plus destination times zero, so shadow quads
            // multiply what is already on screen by the shader's color output, darkening it.
            softShadowBlendState = new Microsoft.Xna.Framework.Graphics.BlendState();
            softShadowBlendState.ColorSourceBlend = Blend.DestinationColor;
            softShadowBlendState.ColorDestinationBlend = Blend.Zero;
        }

        public static void Draw() {
            // With nothing queued there is no state to reset, so the method returns before
            // touching the device.
            if (drawRequestCount == 0) return;

            // The count is still cleared so requests do not build up across frames while effects
            // are off.
            if (disableLightEffects) { drawRequestCount = 0; return; }

            Pro profile = Pro.Start("LightEffects.Draw");

            // Find depth of screen plane
            Vector3 screenNormal = Clunky.Camera.PixelToWorld(Vector2.Zero, 0) - Clunky.Camera.PixelToWorld(Vector2.Zero, 1);
            // screenNormal is the normalized difference between the world points that pixel (0,0)
            // maps to at depth arguments 0 and 1.
            screenNormal.Normalize();

            // The camera position projected onto screenNormal gives the depth of the screen plane
            // along that direction.
            float screenDistance = Vector3.Dot(Clunky.Camera.WorldPosition, screenNormal);

            float nearDistance = 1000; // close enough for light effects

            IntRectangle viewport = TheGraphics.ViewportBounds;
            // Left 0, right Width, bottom Height and top 0 make Y grow downward, so request
            // positions in screen pixels map straight to the viewport; the depth range is
            // screenDistance plus and minus nearDistance.
            Microsoft.Xna.Framework.Matrix projectionMatrix =
                Microsoft.Xna.Framework.Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0,
                                                                           screenDistance + nearDistance,
                                                                           screenDistance - nearDistance);

            // Set up shader projection matrices
            softLightShader.XnaEffect.Parameters["WorldViewProj"].SetValue(
                projectionMatrix);
            softshadowShader.XnaEffect.Parameters["WorldViewProj"].SetValue(
                projectionMatrix);

            // Prepare render
            TheGraphics.XnaDeviceManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            // Culling is off so quad winding does not matter, and depth testing is off so lights
            // are never hidden by scene depth.
            TheGraphics.XnaDeviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;

            // Create some quads.
            IsoRender.SpriteVertex[] vertices = new IsoRender.SpriteVertex[drawRequestCount * 4];
            // Sized for every request so either pass fits; both passes reuse the same arrays, each
            // overwriting from index 0.
            int[] indices = new int[drawRequestCount * 2 * 3]; // 2 triangles per quad, 3 indices per triangle

            // Do the soft lights first.
            TheGraphics.XnaDeviceManager.GraphicsDevice.BlendState = BlendState.Additive;

            // Lights are added before shadows, so the shadow pass then multiplies the lit result.
            DrawEffectPass(LightEffectShader.SoftLight, vertices, indices);

            // Do the soft shadows next.
            TheGraphics.XnaDeviceManager.GraphicsDevice.BlendState = softShadowBlendState;

            DrawEffectPass(LightEffectShader.SoftShadow, vertices, indices);

            drawRequestCount = 0;
            profile.Stop();
        }

        /// <summary>
        /// Packs only requests of shaderType into the front of the shared arrays and draws them
        /// with one indexed call; e.g. the second matching request writes indices 6 to 11 that
        /// point at vertices 4 to 7.
        /// </summary>
        private static void DrawEffectPass(LightEffectShader shaderType, IsoRender.SpriteVertex[] vertices, int[] indices) {
            // Prepare vertex offsets
            IsoRender.SpriteVertex v = new IsoRender.SpriteVertex();

            // Draw the lights from the draw requests.
            int softLightCount = 0;
            for (int i = 0; i < drawRequestCount; i++) {
                LightDrawRequest request = drawRequests[i];

                if (request.shaderType != shaderType) {
                    continue;
                }

                int vIndex = softLightCount * 6;
                int v2Index = softLightCount * 4;

                // Two triangles per quad: corners 0-1-2 and 0-2-3.
                indices[vIndex + 0] = v2Index + 0;
                indices[vIndex + 1] = v2Index + 1;
                indices[vIndex + 2] = v2Index + 2;
                indices[vIndex + 3] = v2Index + 0;
                indices[vIndex + 4] = v2Index + 2;
                indices[vIndex + 5] = v2Index + 3;

                // Color bytes become 0 to 1 scales, set once and shared by all four vertices of
                // the quad.
                v.redScale = request.color.R / 255.0f;
                v.greenScale = request.color.G / 255.0f;
                v.blueScale = request.color.B / 255.0f;
                v.alphaScale = request.color.A / 255.0f;

                // v is reused, so each following vertex only changes the fields that differ.
                // Corners go top-left, top-right, bottom-right, bottom-left, with uv from -0.5 to
                // 0.5 so the light's center has uv (0,0).
                v.position.X = request.screenPosition.X - request.screenRadiusXY.X;
                v.position.Y = request.screenPosition.Y - request.screenRadiusXY.Y;
                v.uv.X = -0.5f;
                v.uv.Y = -0.5f;
                vertices[v2Index] = v;

                v.position.X = request.screenPosition.X + request.screenRadiusXY.X;
                v.uv.X = 0.5f;
                vertices[v2Index + 1] = v;

                v.position.Y = request.screenPosition.Y + request.screenRadiusXY.Y;
                v.uv.Y = 0.5f;
                vertices[v2Index + 2] = v;

                v.position.X = request.screenPosition.X - request.screenRadiusXY.X;
                v.uv.X = -0.5f;
                vertices[v2Index + 3] = v;
                
                softLightCount++;
            }

            if (softLightCount > 0) {
                Microsoft.Xna.Framework.Graphics.Effect softLightEffect =
                    (shaderType == LightEffectShader.SoftLight ?
                     softLightShader :
                     softshadowShader).XnaEffect;
                // Only the first pass of the current technique is applied.
                Microsoft.Xna.Framework.Graphics.EffectPass pass = softLightEffect.CurrentTechnique.Passes.First();
                pass.Apply();
                // The primitive count is two triangles per packed quad.
                TheGraphics.XnaDeviceManager.GraphicsDevice.DrawUserIndexedPrimitives(
                    Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                    vertices, 0, softLightCount * 4,
                    indices, 0, softLightCount * 2);
            }
        }

        /// <summary>
        /// Queues a "half lambert" style point light with true 3D falloff. Light is only drawn within a rectangle for efficiency.
        /// </summary>
        /// <param name="color">Color and brightness of the light.</param>
        /// <param name="screenPosition">Screen position of the center of the light.</param>
        /// <param name="screenRadiusXY">X/Y size of the quad the light is drawn onto.</param>
        /// <param name="shader">Which shader to use.</param>
        public static void DrawSoftLightEffect(Color color, Vector2 screenPosition, Vector2 screenRadiusXY, LightEffectShader shader) {
            // Once all 64 slots are used, further requests are dropped without notice.
            if (drawRequestCount >= drawRequests.Length) return;

            LightDrawRequest request = new LightDrawRequest();
            request.color = color;
            request.screenPosition = screenPosition;
            request.screenRadiusXY = screenRadiusXY;
            request.shaderType = shader;
            drawRequests[drawRequestCount++] = request;
        }

        /// <summary>
        /// Discards queued requests without drawing them.
        /// </summary>
        public static void Flush() {
            drawRequestCount = 0;
        }
    }
}
