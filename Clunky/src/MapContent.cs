/*
 * Holds a map's layers, links and start event, and answers spatial and visibility queries by
 * passing them on to each layer. CollectOverlapping first tests against the cached union of layer
 * tile bounds, so RecomputeBounds must run after the layers change. The visibility collectors
 * append into caller-supplied lists and wrap their work in Pro.Start and Stop calls.
 */
using System;
using System.Collections.Generic;

namespace Clunky
{
    public class MapContent : Content
    {
        public List<MapLayer> layers = new List<MapLayer>();
        public List<MapLink> links = new List<MapLink>(); // link an object on this map to a position on another map
        public TriggerEvent onStartEvent;

        private IntBox tileBounds = IntBox.Zero; 
        public IntBox TileBounds { get { return tileBounds; } }

        private FloatRectangle viewBounds = FloatRectangle.Zero;

        // this lets the map tell players etc. that certain model placements should get drawn over them
        public List<Model.Placement> obscuringPlacements = new List<Model.Placement>();

        /// <summary>
        /// When the query box misses the map's cached tile bounds, every layer is skipped at once;
        /// results are appended, never cleared.
        /// </summary>
        public void CollectOverlapping(IntBox collectBounds, List<Model.Placement> results)
        {
            if (!Intersect.BoxBox(collectBounds, tileBounds))
                return;
            
            foreach (var layer in layers)
                layer.CollectOverlapping(collectBounds, results);
        }

        /// <summary>
        /// Empty when there is no player or the player has no map layer.
        /// </summary>
        public string ActiveVisGroup
        {
            get
            {
                string vg = "";
                if (Player.ThePlayer != null)
                {
                    if (Player.ThePlayer.MapLayer != null)
                        vg = Player.ThePlayer.MapLayer.visGroup;
                }
                return vg;
            }
        }

        public void CollectVisibleModelPlacements(List<Model.Placement> results, FloatRectangle screenBounds, bool refreshVisible)
        {
            var pro = Pro.Start("MapContent.CollectVisibleModelPlacements");
            foreach (var layer in layers)
            {
                // Background and hidden layers contribute nothing; when refreshVisible is set,
                // their visible counts are reset to zero so counts from earlier calls don't
                // linger.
                if (layer.name != "Background" && !layer.IsHidden)
                    layer.CollectVisibleModelPlacements(results, screenBounds, refreshVisible);
                else if (refreshVisible)
                    layer.numVisiblePlacements = 0;
            }
            pro.Stop();
        }
        
        public void CollectVisibleTiledSurfaces(List<TiledSurface> results, FloatRectangle screenBounds)
        {
            var pro = Pro.Start("MapContent.CollectVisibleTiledSurfaces");
            foreach (var layer in layers)
                if (!layer.IsHidden)
                    layer.CollectVisibleTiledSurfaces(results, screenBounds);
            pro.Stop();
        }

        public void CollectVisibleLights(List<LightPoint> results, FloatRectangle screenBounds)
        {
            var pro = Pro.Start("MapContent.CollectVisibleLights");
            foreach (var layer in layers)
                if (!layer.IsHidden)
                    layer.CollectVisibleLights(results, screenBounds);
            pro.Stop();
        }

        public void RecomputeBounds()
        {
            // Despite its name, first becomes true once the first layer is seen: that layer's
            // bounds are copied and later ones are expanded into them. e.g. tile x spans 0..10 and
            // 5..20 give 0..20. With no layers, both bounds stay Zero.
            bool first = false;
            viewBounds = FloatRectangle.Zero;
            tileBounds = IntBox.Zero;
            foreach (var layer in layers)
            {
                layer.RecomputeBounds();
                if (!first)
                {
                    tileBounds = layer.tileBounds;
                    viewBounds = layer.viewBounds;
                    first = true;
                }
                else
                {
                    tileBounds.ExpandToContain(layer.tileBounds);
                    viewBounds.ExpandToContain(layer.viewBounds);
                }
            }
        }

        public IEnumerable<SpawnTemplate> AllUsedTemplates
        {
            get
            {
                // A new list is built on each access, holding each template once and skipping
                // spawn points whose id has no template.
                var ret = new List<SpawnTemplate>();
                foreach (var layer in layers)
                    foreach (var sp in layer.spawnPoints)
                    {
                        var t = Map.spawnFactory.GetTemplate(sp.id);
                        if (t != null && !ret.Contains(t))
                            ret.Add(t);
                    }
                return ret;
            }
        }
    }
}
