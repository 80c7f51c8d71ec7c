/*
 * Adapts the list saver/loader to Polygon: each vertex is stored as a vertex tag parsed with
 * Vector2.TryParse, under the polygon tag unless another name is given.
 */
using System.Collections.Generic;

namespace Clunky
{
    public class PolygonSaverLoader : ListSaverLoader<Vector2>
    {
        public PolygonSaverLoader() : base("polygon", new DataAsStringSaverLoader<Vector2>("vertex", Vector2.TryParse))
        {
        }

        public PolygonSaverLoader(string tagName) : base(tagName, new DataAsStringSaverLoader<Vector2>("vertex", Vector2.TryParse))
        {
        }

        public override void SetDataToSave(object data)
        {
            // The cast throws on anything but a Polygon; the base keeps this vertex list itself,
            // not a copy.
            var polygon = (Polygon)data;
            base.SetDataToSave(polygon.vertices);
        }

        public override object GetLoadedData()
        {
            // Always returns a new Polygon; when nothing was loaded, it keeps its own initial
            // vertices.
            var loadedVertices = (List<Vector2>)base.GetLoadedData();
            Polygon polygon = new Polygon();
            if (loadedVertices != null)
                polygon.vertices = loadedVertices;
            return polygon;
        }


    }
}
