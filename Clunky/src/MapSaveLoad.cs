/*
 * Converts a map and everything on it to and from an XML file through a tree of saver-loader
 * objects, each owning one tag name and a list of child saver-loaders. On save, each composite
 * node calls Disassemble to copy fields of its `data` into its children, then writes the children
 * in list order inside its own tag. On load, each node clears itself and its children, dispatches
 * every child tag in the file to the child with the matching tag name, checks repeats and required
 * children, and then calls Assemble to build `data` from the children, returning an error string
 * or null. Map links resolve layer names against the layer list the root has already loaded, so
 * layers must appear before links in the file, which is the order Save writes them.
 * MapSaveLoad.Save and MapSaveLoad.Load are the entry points and pass the "emap" extension, the
 * "Map" directory and the "map" root tag to the static SaverLoader helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;

// this file includes all the details that are used to save and load my data using English XML
// the SaverLoader object is designed so that even once any of the data structure itself changes, the save and load methods can remain the same
namespace Clunky
{
    /// <summary>
    /// Public entry points for map files; all node classes below are private and are only reached
    /// through Save and Load.
    /// </summary>
    public static class MapSaveLoad
    {
        /// <summary>
        /// Root node: the null tag name means it writes and reads its children directly in the
        /// current block, which is the root tag opened by the file helper, instead of wrapping them
        /// in a tag of its own.
        /// </summary>
        private class MapSaverLoader : DataSaverLoader<MapContent>
        {
            /// <summary>
            /// Public so the link loader can look up already-loaded layers by name through its
            /// parent reference.
            /// </summary>
            public ListSaverLoader<MapLayer> layerListSL = new ListSaverLoader<MapLayer>("layers", new LayerSaverLoader());
            public ListSaverLoader<MapLink> linkListSL;
            public StringSaverLoader startEventSL = new StringSaverLoader("startEvent");

            public MapSaverLoader() : base(null)
            {
                // Created here rather than in a field initializer because the link loader needs
                // `this`, which a C# field initializer cannot reference.
                linkListSL = new ListSaverLoader<MapLink>("links", new MapLinkSaverLoader(this));
                // Only the layer list is required; a map file with no links or no start event
                // still loads.
                linkListSL.isRequired = false;
                startEventSL.isRequired = false;

                // Child order is save order: layers are written before links, so on load the layer
                // list is filled before any link is assembled.
                children.Add(layerListSL);
                children.Add(linkListSL);
                children.Add(startEventSL);
            }

            protected override void Disassemble()
            {
                layerListSL.members = data.layers;
                linkListSL.members = data.links;
                // With no start event, startEventSL.data is left as it was; Save builds a fresh
                // root for every call, so no value from an earlier map carries over.
                if (data.onStartEvent != null)
                {
                    startEventSL.data = data.onStartEvent.eventId;
                }
            }

            protected override string Assemble()
            {
                // Runs only after every child has loaded without error, so each layer has already
                // been through its own Assemble.
                data = new MapContent();
                data.layers = layerListSL.members;
                // When the links tag is absent the list is null, and MapContent keeps whatever
                // links value its constructor gave it.
                if (linkListSL.members != null)
                {
                    data.links = linkListSL.members;
                }
                // Back-pointers are set before RecomputeBounds and the path mesh step, which both
                // run on fully attached layers.
                foreach (MapLayer layer in data.layers)
                {
                    layer.parentMap = data;
                }
                data.RecomputeBounds();
                foreach(MapLayer layer in data.layers)
                {
                    // Builds each layer's path mesh from its obstacle polygons and path bounds;
                    // layer assembly has already ensured pathBounds has at least three vertices.
                    layer.pathMesh.MapIt(layer.obstagons, layer.pathBounds);
                }
                // rebuild acquired stuff like events and templates
                if (startEventSL.data != null)
                {
                    // Looks up the event id in the global event dictionary; unlike trigger events,
                    // a failed lookup here is not turned into a load error.
                    data.onStartEvent = Map.eventDictionary.GetEvent(startEventSL.data);
                }
                // Only templates whose ShouldSpawn is true acquire their assets; the others are
                // left as loaded.
                foreach(SpawnTemplate t in data.AllUsedTemplates)
                {
                    if (t.ShouldSpawn)
                    {
                        t.AcquireAssets();
                    }
                }
                // Null tells SaverLoader.Load that assembly succeeded.
                return null;
            }
        }

        /// <summary>
        /// Only the name and area tags are required for a layer; every list, the z value, the vis
        /// group, the path bounds and the zoom may be absent.
        /// </summary>
        private class LayerSaverLoader : DataSaverLoader<MapLayer>
        {
            private StringSaverLoader nameSL = new StringSaverLoader("name");
            private StringSaverLoader visGroupSL = new StringSaverLoader("vis");
            private DataAsStringSaverLoader<int> zSL = new DataAsStringSaverLoader<int>("z", IntSaverLoader.TryParse);
            private DataAsStringSaverLoader<IntRectangle> areaSL = new DataAsStringSaverLoader<IntRectangle>("area", IntRectangle.TryParse);
            private ListSaverLoader<Model.Placement> freePlacementsSL = new ListSaverLoader<Model.Placement>("freePlacements", new PlacementSaverLoader());
            
            private ListSaverLoader<RefPoint> refPointsSL = new ListSaverLoader<RefPoint>("refPoints", new RefPointSaverLoader());
            private ListSaverLoader<SpawnPoint> spawnPointsSL = new ListSaverLoader<SpawnPoint>("spawnPoints", new SpawnPointSaverLoader());
            private ListSaverLoader<LightPoint> lightPointsSL = new ListSaverLoader<LightPoint>("lightPoints", new LightPointSaverLoader());
            private ListSaverLoader<TriggerRegion> triggersSL = new ListSaverLoader<TriggerRegion>("triggers", new TriggerSaverLoader());
            private ListSaverLoader<Polygon> obstagonSL = new ListSaverLoader<Polygon>("obstagons", new PolygonSaverLoader());
            private ListSaverLoader<TiledSurface> surfacesSL = new ListSaverLoader<TiledSurface>("surfaces", new TiledSurfaceSaverLoader());
            
            private PolygonSaverLoader pathBoundsSL = new PolygonSaverLoader("pathBounds");
            private DataAsStringSaverLoader<float> zoomSL = new DataAsStringSaverLoader<float>("zoom", FloatSaverLoader.TryParse);

            public LayerSaverLoader() : base("layer")
            {
                children.Add(nameSL);
                children.Add(visGroupSL);
                visGroupSL.isRequired = false;
                children.Add(zSL);
                zSL.isRequired = false;
                children.Add(areaSL);
                children.Add(freePlacementsSL);
                freePlacementsSL.isRequired = false;
                children.Add(refPointsSL);
                refPointsSL.isRequired = false;
                children.Add(spawnPointsSL);
                spawnPointsSL.isRequired = false;
                children.Add(lightPointsSL);
                lightPointsSL.isRequired = false;
                children.Add(triggersSL);
                triggersSL.isRequired = false;
                children.Add(obstagonSL);
                obstagonSL.isRequired = false;
                children.Add(surfacesSL);
                surfacesSL.isRequired = false;
                children.Add(pathBoundsSL);
                pathBoundsSL.isRequired = false;
                children.Add(zoomSL);
                zoomSL.isRequired = false;
            }

            protected override void Disassemble()
            {
                // Copies each field into its child node; lists are handed over as they are, so the
                // children write the layer's own list objects.
                nameSL.data = data.name;
                visGroupSL.data = data.visGroup;
                zSL.data = data.z;
                areaSL.data = data.tableWorldAreaXy;
                freePlacementsSL.members = data.freePlacements;
                refPointsSL.members = data.refPoints;
                spawnPointsSL.members = data.spawnPoints;
                lightPointsSL.members = data.lightPoints;
                triggersSL.members = data.triggers;
                obstagonSL.members = data.obstagons;
                surfacesSL.members = data.tiledSurfaces;
                pathBoundsSL.SetDataToSave(data.pathBounds);
                zoomSL.data = data.customZoom;
            }

            protected override string Assemble()
            {
                data = new MapLayer();
                data.name = nameSL.data;
                // A missing vis tag leaves the layer's default vis group in place instead of
                // writing null over it.
                if (visGroupSL.data != null)
                {
                    data.visGroup = visGroupSL.data;
                }
                data.z = zSL.data;
                data.tableWorldAreaXy = areaSL.data;
                // Each optional list keeps MapLayer's default when its tag is absent, so the
                // foreach loops below always have a list to walk if the constructor provides one.
                if (freePlacementsSL.members != null)
                {
                    data.freePlacements = freePlacementsSL.members;
                }
                if (refPointsSL.members != null)
                {
                    data.refPoints = refPointsSL.members;
                }
                if (spawnPointsSL.members != null)
                {
                    data.spawnPoints = spawnPointsSL.members;
                }
                if (lightPointsSL.members != null)
                {
                    data.lightPoints = lightPointsSL.members;
                }
                if (triggersSL.members != null)
                {
                    data.triggers = triggersSL.members;
                }
                if (obstagonSL.members != null)
                {
                    data.obstagons = obstagonSL.members;
                }
                if (surfacesSL.members != null)
                {
                    data.tiledSurfaces = surfacesSL.members;
                }
                // The path bounds polygon is fetched through the untyped GetLoadedData accessor
                // and cast back to Polygon.
                data.pathBounds = pathBoundsSL.GetLoadedData() as Polygon;
                // Fewer than three vertices cannot enclose an area, so the list is replaced with a
                // 10 by 10 square at (0,0), (0,10), (10,10), (10,0) before the path mesh is built
                // from it.
                if (data.pathBounds.vertices.Count < 3)
                {
                    // don't leave with a bogus path bounds value, make something up
                    data.pathBounds.vertices.Clear();
                    data.pathBounds.vertices.Add(new Vector2(0, 0));
                    data.pathBounds.vertices.Add(new Vector2(0, 10));
                    data.pathBounds.vertices.Add(new Vector2(10, 10));
                    data.pathBounds.vertices.Add(new Vector2(10, 0));
                }
                // A positive zoom is clamped to 0.1 through 10, so 25 becomes 10 and 0.05 becomes
                // 0.1. Zero or a negative value is stored as -1.0, a value that no clamped zoom
                // can take.
                if (zoomSL.data > float.Epsilon)
                {
                    data.customZoom = TheMath.Limit(zoomSL.data, 0.1f, 10.0f);
                }
                else
                {
                    data.customZoom = -1.0f;
                }

                // rebuild acquired stuff like links and backpointers
                foreach (RefPoint p in data.refPoints)
                {
                    p.mapLayer = data;
                }
                foreach (SpawnPoint p in data.spawnPoints)
                {
                    p.mapLayer = data;
                }
                foreach (LightPoint p in data.lightPoints)
                {
                    p.mapLayer = data;
                }
                // These recomputations run last, after every list and back-pointer on the layer is
                // in place.
                data.RecomputeTriggerBounds();
                data.RecomputeBounds();
                data.ComputeVisMap();
                return null;
            }
        }

        /// <summary>
        /// Saves a model placement as the model's file location plus an integer 3D location, with
        /// an optional shadow mode parsed through Enum.TryParse.
        /// </summary>
        private class PlacementSaverLoader : DataSaverLoader<Model.Placement>
        {
            private StringSaverLoader modelSL = new StringSaverLoader("model");
            private DataAsStringSaverLoader<IntVector3> locationSL = new DataAsStringSaverLoader<IntVector3>("location", IntVector3.TryParse);
            private DataAsStringSaverLoader<IsoRender.ShadowMode> shadowModeSL = new DataAsStringSaverLoader<IsoRender.ShadowMode>("shadowMode", System.Enum.TryParse);

            public PlacementSaverLoader() : base("placement")
            {
                children.Add(modelSL);
                children.Add(locationSL);
                children.Add(shadowModeSL);
                shadowModeSL.isRequired = false;
            }

            protected override void Disassemble()
            {
                // The model is identified only by the file location of the placement's model, so
                // reloading depends on that path still resolving.
                modelSL.data = data.mySelf.fileLocation;
                locationSL.data = data.location;
                shadowModeSL.data = data.shadowMode;
            }

            protected override string Assemble()
            {
                // Assembly fails with an error message, not an exception, when the model depot
                // cannot supply the model; SaverLoader.Load hands the message to loady.Error.
                Model model = ModelDepot.AcquireModel(modelSL.data);
                if (model == null)
                {
                    return "Referenced model file not found: " + modelSL.data;
                }
                data = new Model.Placement(model, locationSL.data);
                data.shadowMode = shadowModeSL.data;
                return null;
            }
        }

        /// <summary>
        /// Fields are protected so the spawn-point and light-point loaders reuse the same child
        /// nodes and the shared AssembleMembers step.
        /// </summary>
        private class RefPointSaverLoader : DataSaverLoader<RefPoint>
        {
            protected StringSaverLoader idSL = new StringSaverLoader("id");
            protected DataAsStringSaverLoader<Vector2> positionSL = new DataAsStringSaverLoader<Vector2>("position", Vector2.TryParse);
            protected DataAsStringSaverLoader<Vector2> facingSL = new DataAsStringSaverLoader<Vector2>("facing", Vector2.TryParse);
            protected StringSaverLoader tagSL = new StringSaverLoader("tag");
            protected FloatSaverLoader customPlaneSL = new FloatSaverLoader("customPlane");
            protected BoolSaverLoader hasCustomPlaneSL = new BoolSaverLoader("hasCustomPlane");

            public RefPointSaverLoader() : base("refPoint")
            {
                children.Add(idSL);
                children.Add(positionSL);
                children.Add(facingSL);
                children.Add(tagSL);
                children.Add(customPlaneSL);
                children.Add(hasCustomPlaneSL);
                tagSL.isRequired = false;
                customPlaneSL.isRequired = false;
                hasCustomPlaneSL.isRequired = false;
            }

            protected override void Disassemble()
            {
                idSL.data = data.id;
                positionSL.data = data.position;
                facingSL.data = data.facing;
                // The tag is trimmed on save, and null or all-whitespace becomes an empty string,
                // so "  door " is written as "door".
                tagSL.data = (data.tag != null && data.tag.Trim() != "") ? data.tag.Trim() : "";
                customPlaneSL.data = data.customPlane;
                hasCustomPlaneSL.data = data.hasCustomPlane;
            }

            protected override string Assemble()
            {
                // The layer argument is null here; layer assembly sets mapLayer once the owning
                // layer exists.
                data = new RefPoint(idSL.data, null, positionSL.data);
                AssembleMembers();
                return null;
            }

            /// <summary>
            /// Shared by all three point loaders and called after `data` has been assigned, since
            /// it writes into the object `data` refers to.
            /// </summary>
            protected void AssembleMembers()
            {
                data.facing = facingSL.data;
                // A missing tag loads as an empty string rather than null.
                data.tag = (tagSL.data != null) ? tagSL.data.Trim() : "";
                data.customPlane = customPlaneSL.data;
                data.hasCustomPlane = hasCustomPlaneSL.data;
            }
        }

        /// <summary>
        /// Uses the same child nodes and the inherited Disassemble and AssembleMembers; only the
        /// tag name and the constructed type differ.
        /// </summary>
        private class SpawnPointSaverLoader : RefPointSaverLoader
        {
            public SpawnPointSaverLoader() : base()
            {
                // The base constructor set "refPoint"; replacing it means spawn points are written
                // under, and matched against, the spawnPoint tag.
                tagName = "spawnPoint";
            }

            protected override string Assemble()
            {
                data = new SpawnPoint(idSL.data, null, positionSL.data);
                AssembleMembers();
                return null;
            }
        }

        /// <summary>
        /// Adds scale, radius, shader type and four color channels to the reference-point children,
        /// under the lightPoint tag.
        /// </summary>
        private class LightPointSaverLoader : RefPointSaverLoader
        {
            protected DataAsStringSaverLoader<Vector2> scaleSL = new DataAsStringSaverLoader<Vector2>("scale", Vector2.TryParse);
            protected DataAsStringSaverLoader<float> radiusSL = new DataAsStringSaverLoader<float>("radius", FloatSaverLoader.TryParse);
            protected DataAsStringSaverLoader<LightEffects.LightEffectShader> shaderTypeSL = new DataAsStringSaverLoader<LightEffects.LightEffectShader>("shaderType", System.Enum.TryParse);
            protected DataAsStringSaverLoader<byte> colorRedSL = new DataAsStringSaverLoader<byte>("colorRed", System.Byte.TryParse);
            protected DataAsStringSaverLoader<byte> colorGreenSL = new DataAsStringSaverLoader<byte>("colorGreen", System.Byte.TryParse);
            protected DataAsStringSaverLoader<byte> colorBlueSL = new DataAsStringSaverLoader<byte>("colorBlue", System.Byte.TryParse);
            protected DataAsStringSaverLoader<byte> colorAlphaSL = new DataAsStringSaverLoader<byte>("colorAlpha", System.Byte.TryParse);

            public LightPointSaverLoader() : base()
            {
                tagName = "lightPoint";
                children.Add(scaleSL);
                children.Add(radiusSL);
                children.Add(shaderTypeSL);
                children.Add(colorRedSL);
                children.Add(colorGreenSL);
                children.Add(colorBlueSL);
                children.Add(colorAlphaSL);
            }

            protected override void Disassemble()
            {
                base.Disassemble();
                // The cast is needed because the inherited `data` field is typed as RefPoint.
                LightPoint lp = (LightPoint)data;
                scaleSL.data = lp.scale;
                radiusSL.data = lp.radius;
                shaderTypeSL.data = lp.shaderType;
                // The color is split into four byte tags, each parsed with Byte.TryParse, which
                // rejects text such as "300" that lies outside 0 to 255.
                colorRedSL.data = lp.color.R;
                colorGreenSL.data = lp.color.G;
                colorBlueSL.data = lp.color.B;
                colorAlphaSL.data = lp.color.A;
            }

            protected override string Assemble()
            {
                // The light point is filled in through the local variable before being stored in
                // `data`, and AssembleMembers then sets the inherited fields on the same object.
                LightPoint lp = new LightPoint(idSL.data, null, positionSL.data);
                lp.scale = scaleSL.data;
                lp.radius = radiusSL.data;
                lp.shaderType = shaderTypeSL.data;
                lp.color.R = colorRedSL.data;
                lp.color.G = colorGreenSL.data;
                lp.color.B = colorBlueSL.data;
                lp.color.A = colorAlphaSL.data;
                data = lp;
                AssembleMembers();
                return null;
            }
        }

        /// <summary>
        /// A trigger is saved as an event id plus a polygons list that always holds exactly one
        /// polygon.
        /// </summary>
        private class TriggerSaverLoader : DataSaverLoader<TriggerRegion>
        {
            private StringSaverLoader eventSL = new StringSaverLoader("event");
            private ListSaverLoader<Polygon> polygonsSL = new ListSaverLoader<Polygon>("polygons", new PolygonSaverLoader());

            public TriggerSaverLoader() : base("trigger")
            {
                children.Add(eventSL);
                children.Add(polygonsSL);
            }

            protected override void Disassemble()
            {
                // No trigger event is saved as an empty string, which Assemble reads back as
                // having no event.
                eventSL.data = (data.triggerEvent != null) ? (data.triggerEvent.eventId) : "";
                // The single region polygon is wrapped in a one-element list so the list loader
                // can write it.
                polygonsSL.members = new List<Polygon>() { data.gon };
            }

            protected override string Assemble()
            {
                // Exactly one polygon is accepted; zero or two polygons make the load fail with
                // this message.
                if (polygonsSL.members.Count != 1)
                {
                    return "Map trigger region does not provide a single polygon";
                }
                data = new TriggerRegion();
                data.gon = polygonsSL.members.First();
                // An empty or whitespace event id means the trigger has no event; any other id
                // must resolve in the event dictionary or the load fails.
                if (!string.IsNullOrWhiteSpace(eventSL.data))
                {
                    data.triggerEvent = Map.eventDictionary.GetEvent(eventSL.data);
                    if (data.triggerEvent == null)
                    {
                        return "Map references missing trigger event " + eventSL.data;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A tiled surface stores its view polygon, image path, face direction, plane distance,
        /// tile scale and an optional list of per-vertex colors.
        /// </summary>
        private class TiledSurfaceSaverLoader : DataSaverLoader<TiledSurface>
        {
            private PolygonSaverLoader polygonSL = new PolygonSaverLoader("poly");
            private StringSaverLoader imageSL = new StringSaverLoader("img");
            private EnumSaverLoader<TiledSurface.FaceDirection> dirSL = new EnumSaverLoader<TiledSurface.FaceDirection>("dir");
            // a float can be saved directly
            private FloatSaverLoader planeDistSL = new FloatSaverLoader("dist");
            // a float can be saved directly
            private FloatSaverLoader scaleSL = new FloatSaverLoader("scale");

            /// <summary>
            /// Each vertex color is saved as its own color tag and parsed back with Color.TryParse.
            /// </summary>
            private ListSaverLoader<Color> vertexColorSL = new ListSaverLoader<Color>("vertexColors", new DataAsStringSaverLoader<Color>("color", Color.TryParse));

            public TiledSurfaceSaverLoader() : base("surface")
            {
                children.Add(polygonSL);
                children.Add(imageSL);
                children.Add(dirSL);
                children.Add(planeDistSL);
                children.Add(scaleSL);
                children.Add(vertexColorSL);
                vertexColorSL.isRequired = false;
            }

            protected override void Disassemble()
            {
                polygonSL.SetDataToSave(data.viewPolygon);
                // A surface without an image is saved with an empty path, which Assemble turns
                // back into no image.
                imageSL.data = (data.tileImage != null) ? (data.tileImage.fileLocation) : "";
                dirSL.data = data.faceDirection;
                planeDistSL.data = data.planeDist;
                scaleSL.data = data.tileScale;
                if (data.vertexColors != null)
                {
                    // The color array is copied into a new list because the list node holds a
                    // List, not an array.
                    vertexColorSL.members = new List<Color>();
                    vertexColorSL.members.AddRange(data.vertexColors);
                }
                else
                {
                    vertexColorSL.members = null;
                }
            }

            protected override string Assemble()
            {
                data = new TiledSurface();
                data.viewPolygon = polygonSL.GetLoadedData() as Polygon;
                string imgFilePath = "";
                // The path is trimmed before the empty check, so an image tag holding only spaces
                // loads as no image.
                if (imageSL.data != null)
                {
                    imgFilePath = imageSL.data.Trim();
                }
                if (imgFilePath != "")
                {
                    data.tileImage = ImageDepot.AcquireImage(imgFilePath);
                }
                data.faceDirection = dirSL.data;
                data.planeDist = planeDistSL.data;
                data.tileScale = scaleSL.data;
                // An empty color list is treated like a missing one and leaves vertexColors unset
                // instead of storing a zero-length array.
                if (vertexColorSL.members != null && vertexColorSL.members.Count > 0)
                {
                    data.vertexColors = vertexColorSL.members.ToArray();
                }
                return null;
            }
        }

        /// <summary>
        /// A link joins up to two layers of the same map, named by layer name, with a four-vertex
        /// polygon.
        /// </summary>
        private class MapLinkSaverLoader : DataSaverLoader<MapLink>
        {
            /// <summary>
            /// The parent root node, used to search the layers already loaded for this map.
            /// </summary>
            private MapSaverLoader mapSL;
            
            private StringSaverLoader layer0SL = new StringSaverLoader("layer0");
            private StringSaverLoader layer1SL = new StringSaverLoader("layer1");
            private PolygonSaverLoader polySL = new PolygonSaverLoader();

            public MapLinkSaverLoader(MapSaverLoader parent) : base("link")
            {
                mapSL = parent;
                children.Add(layer0SL);
                children.Add(layer1SL);
                children.Add(polySL);
            }

            protected override void Disassemble()
            {
                // A missing layer is written as "None", and on load "None" or a blank name leaves
                // that side of the link null.
                layer0SL.data = (data.layer0 != null) ? data.layer0.name : "None";
                layer1SL.data = (data.layer1 != null) ? data.layer1.name : "None";
                polySL.SetDataToSave(data.polygon);
            }

            protected override string Assemble()
            {
                string errorReported = null;
                data = new MapLink();
                if (!string.IsNullOrWhiteSpace(layer0SL.data) && layer0SL.data != "None")
                {
                    // Looks up the first loaded layer with this name, so with duplicate names the
                    // earliest layer in the file wins.
                    data.layer0 = mapSL.layerListSL.members.FirstOrDefault(l => (l.name == layer0SL.data));
                    if (data.layer0 == null)
                    {
                        errorReported = "Map file contains a <link> that references a nonexistent Map Layer name for <layer0>: " + layer0SL.data;
                    }
                    else
                    {
                        // The link is also added to the layer's own links list, so each layer
                        // knows the links that touch it.
                        data.layer0.links.Add(data);
                    }
                }
                if (!string.IsNullOrWhiteSpace(layer1SL.data) && layer1SL.data != "None")
                {
                    data.layer1 = mapSL.layerListSL.members.FirstOrDefault(l => (l.name == layer1SL.data));
                    if (data.layer1 == null)
                    {
                        errorReported = "Map file contains a <link> that references a nonexistent Map Layer name for <layer1>: " + layer1SL.data;
                    }
                    else
                    {
                        data.layer1.links.Add(data);
                    }
                }
                // Each later failure overwrites errorReported, so only the last problem found is
                // returned. A layer that resolved keeps the link in its list even when assembly
                // then fails.
                data.polygon = polySL.GetLoadedData() as Polygon;
                if (data.polygon == null)
                {
                    errorReported = "Map file contains a <link> with an invalid <polygon>";
                }
                else if (data.polygon.vertices.Count != 4)
                {
                    errorReported = "Map file contains a <link> with a <polygon> that has " + data.polygon.vertices.Count + " vertices instead of the required 4.";
                }

                return errorReported;
            }
        }

        /// <summary>
        /// Writes the map to its stored fileLocation, with the "emap" extension, the "Map" content
        /// directory and "map" as the root tag.
        /// </summary>
        public static void Save(MapContent map)
        {
            SaverLoader.Save(new MapSaverLoader() { data = map }, map.fileLocation, "emap", "Map", "map");
        }

        /// <summary>
        /// Returns null when loading fails before the root's Assemble runs, since a fresh root node
        /// starts with null data.
        /// </summary>
        public static MapContent Load(string fileLocation)
        {
            MapSaverLoader ml = new MapSaverLoader();
            SaverLoader.Load(ml, fileLocation, "emap", "Map", "map");
            if (ml.data != null)
            {
                // The stored location drops the extension, so "maps/cave.emap" becomes
                // "maps/cave", the form Save passes back to the file helper along with "emap".
                string ext = Path.GetExtension(fileLocation);
                if (!string.IsNullOrEmpty(ext))
                {
                    ml.data.fileLocation = fileLocation.Substring(0, fileLocation.Length - ext.Length);
                }
                else
                {
                    ml.data.fileLocation = fileLocation;
                }
            }
            return ml.data;
        }
    }

    /// <summary>
    /// Base of the saver-loader tree: a node either saves its value as the text of one tag or saves
    /// a list of child nodes, and on load it rebuilds its data from what it read.
    /// </summary>
    public abstract class SaverLoader
    {
        /// <summary>
        /// A null tag name means the node reads and writes straight into its parent's current block
        /// instead of opening a tag of its own.
        /// </summary>
        public string tagName;
        public List<SaverLoader> children = new List<SaverLoader>();
        // client can acquire the constructed data after Loading completes using this getter method
        public abstract object GetLoadedData();
        // client can set data to save using this setter method
        public abstract void SetDataToSave(object data);

        /// <summary>
        /// Static entry for saving: it checks the name, opens the file helper, saves the root node
        /// and shows any error in a popup, returning false when something failed.
        /// </summary>
        public static bool Save(SaverLoader saver, string filePath, string fileExtension, string contentRelativeDirectory, string rootTagName)
        {
            // check if legal filename
            string fileName;
            if (!FileSystem.ValidateName(filePath, out fileName))
            {
                Popup.OhShit("Cannot save file with invalid file location: " + filePath);
                return false;
            }
            XmlFiley xf = new XmlFiley(rootTagName, fileExtension, contentRelativeDirectory);
            bool result = false;
            if (xf.BeginSave(fileName))
            {
                saver.Save(xf.Savey);
                xf.EndSave();
                result = true;
            }
            // The save error is checked even after a successful BeginSave, so a failure reported
            // during writing or EndSave still makes the call return false.
            if (xf.LastSaveError != "")
            {
                Popup.OhShit(xf.LastSaveError);
                return false;
            }
            return result;
        }

        /// <summary>
        /// Static entry for loading: errors raised anywhere in the tree through loady.Error end up
        /// in LastLoadError, which makes this return false after showing a popup.
        /// </summary>
        public static bool Load(SaverLoader loader, string filePath, string fileExtension, string contentRelativeDirectory, string rootTagName)
        {
            XmlFiley xf = new XmlFiley(rootTagName, fileExtension, contentRelativeDirectory);
            bool result = false;
            if (xf.BeginLoad(filePath))
            {
                loader.Load(xf.Loady);
                xf.EndLoad();
                result = true;
            }
            if (xf.LastLoadError != "")
            {
                Popup.OhShit(xf.LastLoadError);
                return false;
            }
            return result;
        }

        protected SaverLoader(string tagBlockName) { tagName = tagBlockName; }

        // override to designate whether an error arises if the tag does not appear in the file
        protected virtual bool IsRequired { get { return true; } }
        // override to designate whether it's okay for the same tag to appear multiple times
        protected virtual bool CanRepeat { get { return false; } }

        // override to designate whether to use children to save and load, or a string
        protected virtual bool SaveLoadAsString { get { return false; } }
        // override to return string data for save
        protected virtual string SaveAsString() { return null; }
        // override to accept string data on load
        protected virtual XmlLoady.Result LoadFromString(string s) { return XmlLoady.Result.ShitsBroke; }

        // override to populate <data> object from children on load
        protected virtual string Assemble() { return null; }
        // override to populate children from <data> object on save
        protected virtual void Disassemble() { }

        /// <summary>
        /// A node saves in one of three ways: as string data, as its children, or, if it has
        /// neither and is required, by throwing.
        /// </summary>
        public virtual void Save(XmlSavey savey)
        {
            bool hasTag = (tagName != null);
            if (SaveLoadAsString)
            {
                string stringData = SaveAsString();
                if (stringData != null)
                {
                    // Without a tag name the text goes into the current block, so the value
                    // becomes the contents of the parent's tag.
                    XmlSavey.TagBlock block = (hasTag) ? savey.WriteBeginTag(tagName) : savey.CurrentTagBlock;
                    savey.WriteText(block, stringData);
                    if (hasTag)
                    {
                        savey.WriteEndTag(block);
                    }
                }
                else if (IsRequired)
                {
                    // An optional string node that produces null writes nothing at all, so its tag
                    // is simply absent from the file.
                    throw new Exception("SaverLoader SaveAsString must produce a value if IsRequired is true");
                }
            }
            else if (children.Count > 0)
            {
                // Disassemble runs only on the child path and before any child saves, so every
                // child already holds its value when it is written.
                Disassemble();
                XmlSavey.TagBlock block = (hasTag) ? savey.WriteBeginTag(tagName) : savey.CurrentTagBlock;
                foreach (SaverLoader child in children)
                {
                    child.Save(savey);
                }
                if (hasTag)
                {
                    savey.WriteEndTag(block);
                }
            }
            else if (IsRequired)
            {
                throw new Exception("SaverLoader must have children if SaveLoadAsString is false and IsRequired is true");
            }
        }

        public virtual void Clear() { }

        /// <summary>
        /// Expects loady to be positioned on this node's tag block. Once any error has been
        /// recorded, every later Load in the tree returns at once.
        /// </summary>
        public virtual void Load(XmlLoady loady)
        {
            if (loady.HasFoundError())
            {
                return;
            }
            // clear out all loaded data to make room for fresh data
            Clear();
            foreach (SaverLoader child in children)
            {
                child.Clear();
            }

            if (SaveLoadAsString)
            {
                // with <data> as string, children must not exist, so try to load just the contents of this tag
                string stringData;
                if (loady.ReadTagContents(loady.CurrentTagBlock, out stringData) == XmlLoady.Result.ShitsOK)
                {
                    if (LoadFromString(stringData) != XmlLoady.Result.ShitsOK)
                    {
                        loady.Error("Failed to parse contents of tag <" + tagName + ">, child of " + GetParentTagName(loady) + " where contents = \n" + stringData);
                        return;
                    }
                }
                else
                {
                    loady.Error("Failed to read contents of tag <" + tagName + ">, child of " + GetParentTagName(loady) + " as string");
                    return;
                }
            }
            else
            {
                // each index flag is true if the child at that index has loaded a tag of the appropriate name at least once
                bool[] foundChildTags = new bool[children.Count];
                // Walks the child tag blocks in file order and sends each one to the first child
                // whose tag name matches; tags with no matching child are errors.
                foreach (XmlLoady.TagBlock childBlock in loady)
                {
                    int childIndex = children.FindIndex(c => c.tagName == childBlock.name);
                    if (childIndex >= 0)
                    {
                        SaverLoader child = children.ElementAt(childIndex);
                        // A second tag with the same name is an error unless that child allows
                        // repeats; for example, two name tags under one layer fail here.
                        if (foundChildTags[childIndex] && child.CanRepeat == false)
                        {
                            loady.Error("Found repeat of tag <" + childBlock.name + "> as child of " + GetParentTagName(loady));
                        }
                        else
                        {
                            foundChildTags[childIndex] = true;
                            child.Load(loady);
                        }
                    }
                    else
                    {
                        loady.Error("Found unexpected tag <" + childBlock.name + "> as child of " + GetParentTagName(loady));
                    }
                }
                // Only the first missing required child is reported, and only when no earlier
                // error has occurred.
                if (loady.HasFoundError() == false)
                {
                    for (int i = 0; i < foundChildTags.Length; ++i)
                    {
                        if (foundChildTags[i] == false && children.ElementAt(i).IsRequired)
                        {
                            loady.Error("Block <" + loady.CurrentTagBlock.name + "> is missing required child <" + children.ElementAt(i).tagName + ">");
                            break;
                        }
                    }
                }
                // Assemble runs only after a clean read of every child, and any non-null string it
                // returns becomes the load error.
                if (loady.HasFoundError() == false)
                {
                    string e = Assemble();
                    if (e != null)
                    {
                        loady.Error(e);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the parent tag for error messages, or "file root" when the current block has no
        /// parent.
        /// </summary>
        public static string GetParentTagName(XmlLoady loady)
        {
            if (loady.CurrentParentTagBlock != null)
            {
                return "<" + loady.CurrentParentTagBlock.name + ">";
            }
            else
            {
                return "file root";
            }
        }
    }

    /// <summary>
    /// Adds a typed data slot and a per-instance required flag to the base node, so callers can
    /// mark individual child nodes optional.
    /// </summary>
    public abstract class DataSaverLoader<T> : SaverLoader
    {
        public T data;
        public bool isRequired = true;

        public override object GetLoadedData() { return data; }
        /// <summary>
        /// The cast throws if the object is not a T, and unboxing null throws when T is a value
        /// type.
        /// </summary>
        public override void SetDataToSave(object d) { data = (T)d; }

        public DataSaverLoader(string name) : base(name) { }
        protected override bool IsRequired { get { return isRequired; } }
        // by default erases the loaded data to make room for fresh data before loading
        public override void Clear()
        {
            data = default(T);
        }
    }
}
