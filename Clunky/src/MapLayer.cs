/*
 * Holds one map layer's content lists, its bounds and a coarse visibility grid over its free
 * placements. RecomputeBounds derives tile, view and camera bounds from placements, tiled surfaces
 * and two optional ref points. ComputeVisMap then splits viewBounds into fixed-size view cells,
 * each holding one bit per free placement, and SetVisibleOnVisMap and SetHiddenOnVisMap set or
 * clear single bits. CollectVisibleModelPlacements reads that grid to accept placements in cells
 * wholly on screen and to run exact rectangle tests only for those in the screen's edge cells.
 * Without a grid it tests every placement. Its other members look up ref points, triggers and
 * links, and convert between world and table coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
    public class MapLayer
    {
        public string name = "Some Layer";
        public List<Model.Placement> freePlacements = new List<Clunky.Model.Placement>();
        public List<RefPoint> refPoints = new List<RefPoint>();
        public List<SpawnPoint> spawnPoints = new List<SpawnPoint>();
        public List<LightPoint> lightPoints = new List<LightPoint>();
        public List<TriggerRegion> triggers = new List<TriggerRegion>();
        public List<Polygon> obstagons = new List<Polygon>();
        public List<MapLink> links = new List<MapLink>();
        public List<TiledSurface> tiledSurfaces = new List<TiledSurface>();

        public IntRectangle tableWorldAreaXy; // where in world space this map chunk lives, for slicing between tables
        public int z; // the elevation of this map chunk
        public IntBox tileBounds; // the extent of the tiles (not including tileshots)
        public FloatRectangle viewBounds; // when looking down, the extent of the tiles (including tileshots)

        public FloatRectangle cameraBounds;
        public PathMesh pathMesh = new PathMesh();
        public Polygon pathBounds = new Polygon();
        public string visGroup = "";
        public MapContent parentMap = null;
        public float customZoom = -1.0f;

        public MapLayer()
        {
        }

        /// <summary>
        /// Picks the first name that no other layer of parentMap uses, trying "Some Layer", then
        /// "Some Layer 2", "Some Layer 3" and so on. The number 1 is never used because i is
        /// incremented before the first numbered try. Without a parent map the plain name is taken.
        /// </summary>
        public void FindDefaultName()
        {
            string nameAttempt = "Some Layer";
            if (parentMap != null)
            {
                int i = 1;
                // Excluding this layer keeps a layer already in the list from clashing with its
                // own current name.
                while (parentMap.layers.Exists(l => l != this && l.name == nameAttempt))
                {
                    i++;
                    nameAttempt = "Some Layer " + i;
                }
            }

            name = nameAttempt;
        }

        /// <summary>
        /// Appends to results, without clearing it, the placements whose tile bounds meet
        /// collectTileBounds. The layer's own tileBounds are checked first, so a disjoint layer
        /// returns without visiting any placement.
        /// </summary>
        public void CollectOverlapping(IntBox collectTileBounds, List<Model.Placement> results)
        {
            if (!Intersect.BoxBox(collectTileBounds, tileBounds))
                return;

            for (int p = 0; p < freePlacements.Count; p++)
            {
                Model.Placement placement = freePlacements[p];

                if (!Intersect.BoxBox(collectTileBounds, placement.TileBounds))
                    continue;

                results.Add(placement);
            }
        }

        /// <summary>
        /// Size of one vis map cell in un-zoomed view units. These fields are static, so every
        /// layer's grid uses the same cell size.
        /// </summary>
        static int visMapCellWidth = 400;
        static int visMapCellHeight = 300;
        /// <summary>
        /// Flat grid built by ComputeVisMap. Cell (x, y) owns visMapBytesPerCell bytes starting at
        /// ((y * visMapWidth) + x) * visMapBytesPerCell, and bit i &amp; 7 of byte i &gt;&gt; 3 is
        /// set when placement i's view bounds touch that cell. It stays null until ComputeVisMap
        /// runs.
        /// </summary>
        byte[] visMap;
        int visMapWidth;
        int visMapHeight;
        int visMapBytesPerCell;
        public static bool showVisMapStats = false;

        /// <summary>
        /// Appends on-screen placements to results and records their indices in visiblePlacements.
        /// With refreshVisible the index list restarts at zero. Otherwise new indices go after the
        /// existing numVisiblePlacements entries, and the array is grown to fit one more entry per
        /// placement.
        /// </summary>
        public void CollectVisibleModelPlacements(List<Model.Placement> results, FloatRectangle screenBounds, bool refreshVisible)
        {
            if (refreshVisible)
            {
                if (visiblePlacements == null || visiblePlacements.Length != freePlacements.Count)
                {
                    visiblePlacements = new int[freePlacements.Count];
                }

                numVisiblePlacements = 0;
            }
            else if (visiblePlacements == null || visiblePlacements.Length < numVisiblePlacements + freePlacements.Count)
            {
                // Sized for the existing entries plus one per placement, which is the most a
                // single call can add.
                Array.Resize(ref visiblePlacements, numVisiblePlacements + freePlacements.Count);
            }

            Vector3 winPosVec = Vector3.Zero;

            if (visMap != null)
            {
                int numCells = 0;
                int numTests = 0;

                byte[] allBits = new byte[visMapBytesPerCell]; // a union of all the bits
                byte[] partialBits = new byte[visMapBytesPerCell]; // a union of the bits in the edge cells

                // Maps the screen rectangle into vis map cell coordinates in four steps: centre it
                // on the viewport, undo the zoom, shift it by the camera's view position relative
                // to viewBounds.corner0, then divide by the cell size. This is the same space that
                // SetVisibleOnVisMap writes in.
                FloatRectangle screenBounds1 = screenBounds;
                screenBounds1.Offset(-TheGraphics.ViewportBounds.Center.ToVector2());
                screenBounds1.corner0 = screenBounds1.corner0 / Camera.Zoom;
                screenBounds1.corner1 = screenBounds1.corner1 / Camera.Zoom;
                Vector2 camVec = Camera.WorldOffsetToViewNoZoom(Camera.WorldPosition);
                screenBounds1.Offset(camVec - viewBounds.corner0);
                screenBounds1.corner0.X /= visMapCellWidth;
                screenBounds1.corner0.Y /= visMapCellHeight;
                screenBounds1.corner1.X /= visMapCellWidth;
                screenBounds1.corner1.Y /= visMapCellHeight;

                IntVector2 min = IntVector2.FromVector2(screenBounds1.corner0, FloatToIntConversion.Floor);
                IntVector2 max = IntVector2.FromVector2(screenBounds1.corner1, FloatToIntConversion.Floor);

                // Clamps the range to the grid. If the screen lies wholly off one side, min ends
                // above max on that axis and the loops below do nothing.
                min.X = Math.Max(min.X, 0);
                min.Y = Math.Max(min.Y, 0);
                max.X = Math.Min(max.X, visMapWidth - 1);
                max.Y = Math.Min(max.Y, visMapHeight - 1);

                // Left and right columns
                if (min.X <= max.X)
                {
                    // Edge cells may be only partly on screen, so their bits go into partialBits
                    // and those placements get an exact test later. When min.X equals max.X, both
                    // indices point at the same cell, which is harmless for an OR.
                    int topLeftByteIndex = ((min.Y * visMapWidth) + min.X) * visMapBytesPerCell;
                    int topRightByteIndex = ((min.Y * visMapWidth) + max.X) * visMapBytesPerCell;
                    int rowSkipBytes = visMapWidth * visMapBytesPerCell;
                    for (int y = min.Y; y <= max.Y; y++)
                    {
                        numCells += 2;
                        for (int b = 0; b < visMapBytesPerCell; b++)
                        {
                            byte bits = visMap[topLeftByteIndex + b];
                            bits |= visMap[topRightByteIndex + b];
                            partialBits[b] |= bits;
                        }
                        topLeftByteIndex += rowSkipBytes;
                        topRightByteIndex += rowSkipBytes;
                    }
                }

                // Top and bottom rows
                if (min.Y <= max.Y)
                {
                    // Starts one cell in from each end because the column pass already took the
                    // corner cells. Bytes are walked one after another because the cells of a row
                    // are contiguous.
                    int topByteIndex = ((min.Y * visMapWidth) + min.X + 1) * visMapBytesPerCell;
                    int bottomByteIndex = ((max.Y * visMapWidth) + min.X + 1) * visMapBytesPerCell;
                    for (int x = min.X + 1; x < max.X; x++)
                    {
                        numCells += 2;
                        for (int b = 0; b < visMapBytesPerCell; b++)
                        {
                            byte bits = visMap[topByteIndex];
                            bits |= visMap[bottomByteIndex];
                            partialBits[b] |= bits;
                            topByteIndex += 1;
                            bottomByteIndex += 1;
                        }
                    }
                }

                // Inner rect
                min.X += 1;
                // Every cell strictly inside the edge ring lies wholly on screen, so any placement
                // marked there is accepted without a test. When the range is only one or two cells
                // wide, the shrunk range is empty.
                min.Y += 1;
                max.X -= 1;
                max.Y -= 1;
                for (int y = min.Y; y <= max.Y; y++)
                {
                    int byteIndex = ((y * visMapWidth) + min.X) * visMapBytesPerCell;
                    for (int x = min.X; x <= max.X; x++)
                    {
                        numCells++;
                        for (int b = 0; b < visMapBytesPerCell; b++)
                        {
                            allBits[b] |= visMap[byteIndex];
                            byteIndex += 1;
                        }
                    }
                }

                // Decodes the unions byte by byte. objId is the placement index of bit 0 in byte
                // b, so bit i stands for placement objId + i.
                int objId = 0;
                for (int b = 0; b < visMapBytesPerCell; b++)
                {
                    byte allBitsVal = allBits[b];
                    byte partialBitsVal = partialBits[b];
                    if (allBitsVal != 0 || partialBitsVal != 0)
                    {
                        // Drops placements already accepted from the inner cells, so they are
                        // neither tested nor added twice.
                        partialBitsVal &= ((byte)~allBitsVal);
                        byte test = 1;
                        // Example: in byte 1, allBits 0x05 and partialBits 0x0C leave a partial
                        // value of 0x08 after masking. Placements 8 and 10 are added directly, and
                        // placement 11 is tested against screenBounds.
                        for (int i = 0; i < 8; i++)
                        {
                            if ((allBitsVal & test) != 0)
                            {
                                int index = objId + i;
                                Model.Placement placement = freePlacements[index];
                                results.Add(placement);
                                visiblePlacements[numVisiblePlacements++] = index;
                            }
                            else if ((partialBitsVal & test) != 0)
                            {
                                numTests++;
                                int index = objId + i;
                                Model.Placement placement = freePlacements[index];
                                // The exact test uses the original, untransformed screenBounds
                                // rather than the cell-space copy.
                                if (Intersect.RectangleRectangle(placement.GetScreenBounds(winPosVec), screenBounds))
                                {
                                    results.Add(placement);
                                    visiblePlacements[numVisiblePlacements++] = index;
                                }
                            }
                            test = (byte)(test << 1);
                        }
                    }

                    objId += 8;
                }

                // numCells counts cells read, and edge cells on a one-cell-wide span are counted
                // twice. numTests counts the exact rectangle tests.
                if (showVisMapStats)
                    DebugRender.DrawTopLeft(name + ": cells=" + numCells + ", tests=" + numTests + ", visible=" + numVisiblePlacements, Color.Yellow);
            }
            else
            {
                // NO VIS MAP! Venture an O(numPlacements) loop? :(
                for (int p = 0; p < freePlacements.Count; p++)
                {
                    // Without a grid, every placement gets the exact screen test.
                    // visiblePlacements was sized above to hold them all.
                    Model.Placement placement = freePlacements[p];

                    bool visible = Intersect.RectangleRectangle(placement.GetScreenBounds(winPosVec), screenBounds);
                    if (visible)
                    {
                        results.Add(placement);
                        visiblePlacements[numVisiblePlacements++] = p;
                    }
                }
            }
        }

        /// <summary>
        /// screenBounds is not used, so every tiled surface is appended.
        /// </summary>
        public void CollectVisibleTiledSurfaces(List<TiledSurface> results, FloatRectangle screenBounds)
        {
            results.AddRange(tiledSurfaces);
        }

        /// <summary>
        /// screenBounds is not used, so every light point is appended.
        /// </summary>
        public void CollectVisibleLights(List<LightPoint> results, FloatRectangle screenBounds)
        {
            results.AddRange(lightPoints);
        }

        /// <summary>
        /// Subtracts the table area's left and top edges. With Left 100 and Top 50, world (130, 70)
        /// becomes (30, 20). TableXyToWorldXy adds them back.
        /// </summary>
        public IntVector2 WorldToTableXy(IntVector2 worldXy)
        {
            return new IntVector2(worldXy.X - tableWorldAreaXy.Left, worldXy.Y - tableWorldAreaXy.Top);
        }

        public IntVector2 TableXyToWorldXy(IntVector2 tableXy)
        {
            return new IntVector2(tableXy.X + tableWorldAreaXy.Left, tableXy.Y + tableWorldAreaXy.Top);
        }

        /// <summary>
        /// Rebuilds tileBounds, viewBounds and cameraBounds from the current content. ComputeVisMap
        /// sizes and offsets its grid from viewBounds, so this has to run first after placements
        /// change.
        /// </summary>
        public void RecomputeBounds()
        {
            bool initialized = false;

            // tileBounds starts from the table area, so it always covers it. viewBounds is seeded
            // from the first placement instead of being widened from zero, which keeps the origin
            // out. With no placements, viewBounds stays zero.
            tileBounds = IntBox.FromXz(tableWorldAreaXy, 0, 0);
            viewBounds = FloatRectangle.Zero;
            cameraBounds = FloatRectangle.Zero;

            foreach (Model.Placement p in freePlacements)
            {
                IntBox tb = p.TileBounds;
                FloatRectangle vb = p.ViewBounds;
                if (!initialized)
                {
                    tileBounds.ExpandToContain(tb);
                    viewBounds = vb;
                    initialized = true;
                }
                else
                {
                    tileBounds.ExpandToContain(tb);
                    viewBounds.ExpandToContain(vb);
                }
            }

            {
                bool gotCamBounds = false;

                // When ref points with ids CamBounds0 and CamBounds1 both exist, their positions,
                // raised to this layer's z, are converted to view space and used as the camera
                // bounds, then passed through FixOrder. If only one of them exists, the fallback
                // below is used.
                RefPoint cb0 = refPoints.FirstOrDefault(rp => rp.id == "CamBounds0");
                if (cb0 != null)
                {
                    RefPoint cb1 = refPoints.FirstOrDefault(rp => rp.id == "CamBounds1");
                    if (cb1 != null)
                    {
                        cameraBounds.corner0 = Camera.WorldOffsetToViewNoZoom(Vector3.FromXyAndZ(cb0.position, z));
                        cameraBounds.corner1 = Camera.WorldOffsetToViewNoZoom(Vector3.FromXyAndZ(cb1.position, z));
                        cameraBounds.FixOrder();
                        gotCamBounds = true;
                    }
                }

                // The fallback takes the placement view bounds and widens them by the bounding
                // rectangle of each surface's viewPolygon. With no placements, the first surface
                // seeds the rectangle so the zero origin is not included. With neither placements
                // nor surfaces, cameraBounds stays zero.
                if (!gotCamBounds)
                {
                    if (freePlacements.Count > 0)
                    {
                        // Get outer bounds of model placements
                        cameraBounds = viewBounds;
                    }

                    if (tiledSurfaces.Count > 0)
                    {
                        // Get outer bounds of surfaces
                        if (freePlacements.Count <= 0)
                            cameraBounds = tiledSurfaces.First().viewPolygon.ComputeBoundingRectangle();

                        foreach (TiledSurface s in tiledSurfaces)
                        {
                            FloatRectangle surfViewBounds = s.viewPolygon.ComputeBoundingRectangle();
                            cameraBounds.ExpandToContain(surfViewBounds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks every trigger region to recompute its own bounds.
        /// </summary>
        public void RecomputeTriggerBounds()
        {
            foreach (TriggerRegion r in triggers)
                r.RecomputeBounds();
        }

        /// <summary>
        /// Returns a new list, in trigger order, of the regions that activate on player touch, have
        /// an enabled event and touch the point. The list is empty when none match.
        /// </summary>
        public List<TriggerRegion> TestTriggers(Vector2 point)
        {
            return new List<TriggerRegion>(triggers.Where(tr => tr.activateOnPlayerTouch && tr.triggerEvent.isEnabled && tr.IsTouching(point)));
        }

        /// <summary>
        /// Returns the first ref point with this id, or null when none has it.
        /// </summary>
        public RefPoint GetRefPoint(string id)
        {
            return refPoints.FirstOrDefault(rp => rp.id == id);
        }

        /// <summary>
        /// Returns the first link, in list order, whose polygon contains pos, or null when none
        /// does.
        /// </summary>
        public MapLink FindLink(Vector2 pos)
        {
            foreach (MapLink link in links)
            {
                if (link.IsOverlapping(pos))
                    return link;
            }

            return null;
        }

        /// <summary>
        /// Builds the grid from viewBounds. Example: a 1000 by 500 view area with 20 placements
        /// gets ceil(2.5) = 3 by ceil(1.67) = 2 cells of ceil(2.5) = 3 bytes each, 18 bytes in all.
        /// Each side is at least one cell, and with no placements each cell has zero bytes. Bit
        /// capacity covers only the placement count at the time of the call.
        /// </summary>
        public void ComputeVisMap()
        {
            visMapWidth = Math.Max(1, TheMath.FloatToInt(((float)viewBounds.Width / visMapCellWidth), FloatToIntConversion.Ceil));
            visMapHeight = Math.Max(1, TheMath.FloatToInt(((float)viewBounds.Height / visMapCellHeight), FloatToIntConversion.Ceil));

            int numPlacements = freePlacements.Count;
            visMapBytesPerCell = TheMath.FloatToInt((numPlacements / 8.0f), FloatToIntConversion.Ceil);
            visMap = new byte[visMapBytesPerCell * visMapWidth * visMapHeight];

            for (int p = 0; p < freePlacements.Count; p++)
            {
                SetVisibleOnVisMap(p);
            }
        }

        /// <summary>
        /// Indices into freePlacements filled by CollectVisibleModelPlacements. Only the first
        /// numVisiblePlacements entries are valid.
        /// </summary>
        public int[] visiblePlacements;
        public int numVisiblePlacements;

        /// <summary>
        /// Sets the placement's bit in every cell its view bounds touch, using the same offset and
        /// cell division as the screen lookup. Bounds outside the grid are clamped onto its border
        /// cells. Example: placement 11 uses byte 1 of each cell with mask 0x08. visMap must
        /// already exist.
        /// </summary>
        public void SetVisibleOnVisMap(int placementIndex)
        {
            Model.Placement placement = freePlacements[placementIndex];

            FloatRectangle pbounds = placement.ViewBounds;
            pbounds.Offset(-viewBounds.corner0);
            pbounds.corner0.X /= visMapCellWidth;
            pbounds.corner0.Y /= visMapCellHeight;
            pbounds.corner1.X /= visMapCellWidth;
            pbounds.corner1.Y /= visMapCellHeight;

            IntVector2 min = IntVector2.FromVector2(pbounds.corner0, FloatToIntConversion.Floor);
            IntVector2 max = IntVector2.FromVector2(pbounds.corner1, FloatToIntConversion.Floor);

            IntRectangle r = new IntRectangle(0, 0, visMapWidth - 1, visMapHeight - 1);
            min = r.GetClamped(min);
            max = r.GetClamped(max);

            int byteIndex = placementIndex >> 3;
            int bitPos = placementIndex & 7;
            byte bitMask = (byte)(1 << bitPos);

            for (int y = min.Y; y <= max.Y; y++)
            {
                // index starts at the placement's byte in the row's first covered cell and moves
                // one cell, visMapBytesPerCell bytes, per step.
                int index = ((min.X + (y * visMapWidth)) * visMapBytesPerCell) + byteIndex;
                for (int x = min.X; x <= max.X; x++)
                {
                    visMap[index] |= bitMask;
                    index += visMapBytesPerCell;
                }
            }
        }

        /// <summary>
        /// Clears the bits SetVisibleOnVisMap sets, using the inverted mask (placement 11 gives
        /// 0xF7). It works from the placement's current view bounds, so bits set under earlier
        /// bounds outside them remain.
        /// </summary>
        public void SetHiddenOnVisMap(int placementIndex)
        {
            Model.Placement placement = freePlacements[placementIndex];

            FloatRectangle pbounds = placement.ViewBounds;
            pbounds.Offset(-viewBounds.corner0);
            pbounds.corner0.X /= visMapCellWidth;
            pbounds.corner0.Y /= visMapCellHeight;
            pbounds.corner1.X /= visMapCellWidth;
            pbounds.corner1.Y /= visMapCellHeight;

            IntVector2 min = IntVector2.FromVector2(pbounds.corner0, FloatToIntConversion.Floor);
            IntVector2 max = IntVector2.FromVector2(pbounds.corner1, FloatToIntConversion.Floor);

            IntRectangle r = new IntRectangle(0, 0, visMapWidth - 1, visMapHeight - 1);
            min = r.GetClamped(min);
            max = r.GetClamped(max);

            int byteIndex = placementIndex >> 3;
            int bitPos = placementIndex & 7;
            byte bitMask = (byte)~(1 << bitPos);

            for (int y = min.Y; y <= max.Y; y++)
            {
                int index = ((min.X + (y * visMapWidth)) * visMapBytesPerCell) + byteIndex;
                for (int x = min.X; x <= max.X; x++)
                {
                    visMap[index] &= bitMask;
                    index += visMapBytesPerCell;
                }
            }
        }

        /// <summary>
        /// A layer is hidden only when vis groups are not forced on, it has a parent map, and its
        /// visGroup differs from the map's active one. A layer with no parent is never hidden.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return (!Map.forceAllVisGroups && parentMap != null && visGroup != parentMap.ActiveVisGroup);
            }
        }
    }
}
