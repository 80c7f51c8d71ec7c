/*
 * Draws a polygon filled with a repeated tile texture. Its vertices are projected through the
 * current camera into screen space before being handed to IsoRender.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Clunky
{
    public class TiledSurface
    {
        public enum FaceDirection
        {
            Z,
            Y
        }

        public Image tileImage;
        public float tileScale = .5f;
        public TiledSurface.FaceDirection faceDirection;
        public float planeDist;

        public Polygon viewPolygon = new Polygon();

        public Vector2 tileOffset = Vector2.Zero;

        public Color[] vertexColors;

        public void Draw()
        {
            // Nothing is drawn without a tile image, or with fewer than three vertices, which
            // cannot enclose an area.
            if (this.tileImage == null || this.viewPolygon.vertices.Count < 3)
                return;
            Polygon viewShape = new Polygon(this.viewPolygon);
            Vector2 cameraViewPos = Camera.WorldOffsetToViewNoZoom(Camera.WorldPosition);
            float camZoom = Camera.Zoom;
            Vector2 center = TheGraphics.ViewportBounds.Center.ToVector2();
            for (int i = viewShape.vertices.Count-1; i >= 0; --i)
            {
                // The camera-relative offset is scaled by zoom and moved to the viewport centre.
                // Vertex (110,50) with camera view position (100,50), zoom 2 and centre (640,360)
                // gives (660,360).
                Vector2 p = (viewShape.vertices[i] - cameraViewPos) * camZoom + center;
                viewShape.vertices[i] = p;
            }


            Vector3 normal = (this.faceDirection == FaceDirection.Z) ? Vector3.UnitZ : Vector3.UnitY;

            // Tile scale and offset are scaled by zoom, like the vertices, so the tiles stay fixed
            // to the surface. Without vertexColors the fill is tinted white.
            if (vertexColors != null)
                IsoRender.DrawTiledColorizedPolygon(this.tileImage.texture, viewShape, vertexColors, normal, this.planeDist, this.tileScale * Camera.Zoom, this.tileOffset * Camera.Zoom);
            else
                IsoRender.DrawTiledPolygon(this.tileImage.texture, viewShape, Color.White, normal, this.planeDist, this.tileScale * Camera.Zoom, this.tileOffset * Camera.Zoom);
        }
    }
}
