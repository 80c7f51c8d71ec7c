/*
 * Holds stacks of render modes and cameras, and draws meshes with the top entry of each.
 * ActiveMode and ActiveCamera read the most recently pushed entry, or null when the stack is
 * empty. DrawMesh takes its effect, device states and matrices from these, draws the mesh's
 * untextured and textured triangles in each effect pass, and then restores the effect's alpha.
 * VomitSoup turns a polygon batch into a mesh and draws it at the origin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Clunky
{
    public static class Render3D
    {
        private static Stack<Camera3> cameraStack = new Stack<Camera3>();
        private static Stack<RenderMode3> renderModeStack = new Stack<RenderMode3>();

        public static void PushMode(RenderMode3 mode)
        {
            renderModeStack.Push(mode);
        }

        public static void PopMode()
        {
            // Popping an empty stack throws InvalidOperationException, so pushes and pops must
            // pair up.
            renderModeStack.Pop();
        }

        public static void ClearAllModes()
        {
            renderModeStack.Clear();
        }

        public static RenderMode3 ActiveMode
        {
            get { return renderModeStack.FirstOrDefault(); }
        }

        public static RasterizerState ActiveRasterizerState
        {
            get {
                // Walks from the top of the stack down and returns the first mode that sets a
                // rasterizer state. With A (state X) pushed and then B (null) pushed, this returns
                // X. It returns null when no mode sets one.
                for (int i = 0; i < renderModeStack.Count; i++)
                {
                    RasterizerState state = renderModeStack.ElementAt(i).rasterizerState;
                    if (state != null)
                        return state;
                }
                return null;
            }
        }

        #region Camera stack
        public static void PushCamera(Camera3 cam)
        {
            cameraStack.Push(cam);
        }

        public static void PopCamera()
        {
            cameraStack.Pop();
        }

        public static void ClearAllCameras()
        {
            cameraStack.Clear();
        }

        public static Camera3 ActiveCamera
        {
            get { return cameraStack.FirstOrDefault(); }
        }
        #endregion

        public static void VomitSoup(Polygon3Batch soup)
        {
            var foo = new RenderMesh3();
            // The batch data is collected before the count check, but the mesh is drawn only when
            // the batch has polygons.
            soup.CollectRenderData(foo.untexturedVertices, foo.untexturedIndices);
            if (soup.gons.Count > 0)
            {
                foo.alpha = soup.alpha;
                DrawMesh(foo, Location3.Origin);
            }
        }
        
        public static void DrawMesh(RenderMesh3 mesh, Location3 loc)
        {
            var mode = ActiveMode;
            // With no mode or no effect, nothing is drawn.
            if (null == mode || null == mode.effect)
                return;

            var state = ActiveRasterizerState;
	        // Sampler, rasterizer and depth-stencil states are changed only when some mode
	        // supplies a rasterizer state; otherwise the device keeps its current states. Sampler
	        // 0 mirrors textures in U and V.
	        if (state != null)
            {
                var sampler = new SamplerState();
                sampler.AddressU = TextureAddressMode.Mirror;
                sampler.AddressV = TextureAddressMode.Mirror;
                TheGraphics.XnaDeviceManager.GraphicsDevice.SamplerStates[0] = sampler;
                TheGraphics.XnaDeviceManager.GraphicsDevice.RasterizerState = state;
                TheGraphics.XnaDeviceManager.GraphicsDevice.DepthStencilState = mode.depthStencilState;
            }

	        if (mode.projectionMode == RenderMode3.ProjectionMode.Camera)
	        {
		        mode.effect.Projection = ActiveCameraProjectionMatrix;
		        mode.effect.View = ActiveCameraViewMatrix;
		        mode.effect.World = loc.Matrix;
	        }
	        else if (mode.projectionMode == RenderMode3.ProjectionMode.ScreenSpace)
	        {
		        mode.effect.View = Matrix.Identity;
		        mode.effect.World = Matrix.Identity;
		        var bounds = TheGraphics.ViewportBounds;
		        // Top is 0 and bottom is the viewport height, so one unit maps to one pixel with y
		        // growing downward. Only z between -2 and 2 is kept.
		        mode.effect.Projection = Matrix.CreateOrthographicOffCenter(0, bounds.Width, bounds.Height, 0, -2f, 2f);
	        }

            // Apply effect sugar
	        float originalAlpha = mode.effect.Alpha;
	        // The mesh alpha scales the effect's own alpha for this draw: with an effect alpha of
	        // 0.8 and a mesh alpha of 0.5, this draw uses 0.4. The original value is put back
	        // after the passes.
	        mode.effect.Alpha = originalAlpha * mesh.alpha;

	        foreach (var pass in mode.effect.CurrentTechnique.Passes) {
		        pass.Apply();

                // The triangle count is the index count divided by 3, so 6 indices draw 2
                // triangles; lists with fewer than 3 indices are skipped.
                if (mesh.untexturedIndices.Count >= 3)
                    TheGraphics.XnaDeviceManager.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, mesh.untexturedVertices.ToArray(), 0, mesh.untexturedVertices.Count, mesh.untexturedIndices.ToArray(), 0, mesh.untexturedIndices.Count / 3);

                if (mesh.texturedIndices.Count >= 3)
                    TheGraphics.XnaDeviceManager.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, mesh.texturedVertices.ToArray(), 0, mesh.texturedVertices.Count, mesh.texturedIndices.ToArray(), 0, mesh.texturedIndices.Count / 3);
	        }

	        // Reset effect sugar
	        mode.effect.Alpha = originalAlpha;
        }

        public static Matrix ActiveCameraProjectionMatrix
        {
            get {
                Camera3 cam = ActiveCamera;
                if (null == cam)
                    return Matrix.Identity;
                // Uses the viewport's width-to-height ratio as the aspect, which is about 1.78 at
                // 1280 by 720. The field of view is converted from degrees to radians.
                return Matrix.CreatePerspectiveFieldOfView(TheMath.DegreesToRadians(cam.fovDegrees), (float)TheGraphics.ViewportBounds.Width / (float)TheGraphics.ViewportBounds.Height,
                        cam.nearClipDist, cam.farClipDist);
            }
        }

        public static Matrix ActiveCameraViewMatrix
        {
            get {
                Camera3 cam = ActiveCamera;
                if (null == cam)
                    return Matrix.Identity;
		        var camPos = cam.location.Position;
		        // Looks from the camera position toward the point one Forward step ahead, using
		        // the camera's Up vector.
		        return Matrix.CreateLookAt(camPos.ToXnaVector3(), (cam.location.Position + cam.location.Forward).ToXnaVector3(), cam.location.Up.ToXnaVector3());
            }
        }

    }
}
