/*
 * Runs a hex-grid flower garden as one static module that holds all garden state in static fields.
 * Init builds the fixed flower list and configures the camera blend, and it must run before Load,
 * which walks that list to acquire per-flower assets along with the shared textures and sounds;
 * Unload releases them in reverse. Entering the garden state queues a camera cut, and each Update
 * then advances flower timers, blends the camera, fades the info overlay and drives the watering
 * can. Draw renders the background, grid and flowers, and uses pending/committed field pairs so
 * that mouse-over and fade-to-reveal results found during one draw are committed at its end. The
 * give, reset and day-tick calls set Bravelix.stateModifiedSinceSave.
 */
using Clunky;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TheGame
{
    public static class TheGarden
    {
        /// <summary>
        /// Manual camera pushed onto CameraStack when the garden state starts and retired when it
        /// stops; UpdateCamera writes its focus position every frame while the garden is the top
        /// state.
        /// </summary>
        public static CameraStack.ManualCam gardenCam = null;
        /// <summary>
        /// Smooths moves of gardenCam between targets; Init caps how fast it may move and zoom and
        /// how long one blend lasts.
        /// </summary>
        public static CameraBlend gardenCamBlend = null;
        /// <summary>
        /// Set when the garden state starts so the next UpdateCamera snaps straight to its target
        /// instead of blending from the previous camera; UpdateCamera clears it.
        /// </summary>
        public static bool pendingCameraCut = false;
        /// <summary>
        /// Last target handed to gardenCamBlend; UpdateCamera restarts the blend only when a newly
        /// computed target differs from this one or from blendDestZoom.
        /// </summary>
        public static Clunky.Vector3 blendDestFocus = Clunky.Vector3.Zero;
        public static float blendDestZoom = 1f;

        /// <summary>
        /// Null until Init runs. Every gameplay, draw and lookup method walks this list, so Init
        /// must come first.
        /// </summary>
        public static List<GardenFlower> allFlowers = null;

        /// <summary>
        /// Changed through SelectFlower, which skips repeat selections, and cleared whenever the
        /// garden state starts.
        /// </summary>
        public static GardenFlower selectedFlower = null;
        /// <summary>
        /// Committed hover result that drawing and watering read; only EndTestMouseOverFlower and
        /// ClearMouseOverFlower write it.
        /// </summary>
        public static GardenFlower mouseOverFlower = null;
        /// <summary>
        /// Hover candidate gathered during Draw: BeginTestMouseOver clears it, Draw may fill it
        /// from the hovered hex, and EndTestMouseOverFlower copies it into mouseOverFlower.
        /// </summary>
        public static GardenFlower pendingMouseOverFlower = null;
        /// <summary>
        /// Depth of the current hover candidate. TestMouseOverFlower accepts only a strictly
        /// greater depth, and it resets to 0 each frame, so any positive depth can win.
        /// </summary>
        public static float pendingMouseOverObjectDepth = 0f;

        /// <summary>
        /// Seconds for both the planting throw and the pull-up throw; PlantFlower and PullUp load
        /// it into the flower's timers, and DrawFlower divides by it to get animation progress.
        /// </summary>
        public static readonly float throwDuration = 0.5f;
        /// <summary>
        /// Seconds for the shake after watering; UpdateWateringCan also uses it as the time the can
        /// takes to move across half of its progress range.
        /// </summary>
        public static readonly float shakeDuration = 0.5f;
        /// <summary>
        /// Zoom for the debug bounds outline only; UpdateCamera picks its own values, 1.25 for the
        /// whole garden and 2 for a selected flower.
        /// </summary>
        public static readonly float defaultZoom = 1.5f;

        /// <summary>
        /// Info overlay opacity from 0 to 1. Update moves it toward 1 while the Info page is open
        /// and toward 0 otherwise, taking half a second end to end.
        /// </summary>
        public static float infoFade = 0f;

        #region Drawing

        // Textures
        public static Image grassTexture = null;
        public static Image grassTopTexture = null;
        public static Image soilTopTexture = null;
        public static Image brickTexture = null;
        public static Image sidingTexture = null;
        public static Image edgeFrontTexture = null;
        public static Image edgeSideTexture = null;
        public static Image waterCanTexture = null;
        public static SoundEffectContent digSound = null;
        public static SoundEffectContent wateringSound = null;
        /// <summary>
        /// Kept instance of the watering sound; UpdateWateringCan creates it when pouring starts
        /// and adjusts its volume, and it is stopped when the can goes idle or the garden state
        /// stops.
        /// </summary>
        public static SoundEffectInstance wateringSoundInstance = null;
        /// <summary>
        /// Watering can progress: WaterFlower sets it to 1, holding the mouse eases it to 0.5,
        /// releasing drains it to 0, and 0 means the can is hidden and idle.
        /// </summary>
        public static float waterCanProgressRemaining = 0f;
        /// <summary>
        /// World XY of the can; WaterFlower starts it at the watered flower, and it then follows
        /// the mouse while the button is held.
        /// </summary>
        public static Vector2 waterCanWorldPosition = Vector2.Zero;

        /// <summary>
        /// Committed fade-to-reveal values; EndSetFadeToReveal copies them from the pending fields
        /// below at the end of each Draw.
        /// </summary>
        public static FloatRectangle fadeToRevealRect = FloatRectangle.Zero;
        public static float fadeToRevealDepth = 0f;
        public static GardenFlower fadeToRevealFlower = null;
        /// <summary>
        /// Pending fade-to-reveal values; BeginSetFadeToReveal clears them, SetFadeToReveal
        /// overwrites them, so the last call in a frame wins.
        /// </summary>
        public static FloatRectangle pendingFadeToRevealRect = FloatRectangle.Zero;
        public static float pendingFadeToRevealDepth = 0f;
        public static GardenFlower pendingFadeToRevealFlower = null;

        /// <summary>
        /// Sampled from the real-life clock each time the garden state starts, and used to tint
        /// flowers, tiles and the can with TheGaryverse.nightColorScale.
        /// </summary>
        public static bool isNight = false;

        #endregion

        public static bool mustPlantBeforeExiting = false;

        public static void Init()
        {
            // Eighteen flowers in six groups of three, one per species. Each special is looked up
            // by name with First, which throws if FightMagic.allSpecials has no entry of that
            // name, so that list must be filled before Init runs.
            allFlowers = new List<GardenFlower>
            {
                // The Agridge Family
                new GardenFlower(GardenFlower.Species.Lily,
                    "Agridge", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Nurture")),
                new GardenFlower(GardenFlower.Species.Elderflower,
                    "Agridge", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Grace")),
                new GardenFlower(GardenFlower.Species.MorningGlory,
                    "Agridge", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Pride")),

                // The Ipo Family
                new GardenFlower(GardenFlower.Species.Daisy,
                    "Ipo", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Poise")),
                new GardenFlower(GardenFlower.Species.Marigold,
                    "Ipo", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Force")),
                new GardenFlower(GardenFlower.Species.Sunflower,
                    "Ipo", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Unbind")),

                // The Winkali Family
                new GardenFlower(GardenFlower.Species.Pansy,
                    "Winkali", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Calm")),
                new GardenFlower(GardenFlower.Species.Lavender,
                    "Winkali", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Rally All")),
                new GardenFlower(GardenFlower.Species.PassionFlower,
                    "Winkali", new LeapMove()),

                // Resistant Flowers
                new GardenFlower(GardenFlower.Species.Rose,
                    "Agridge", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Fury")),
                new GardenFlower(GardenFlower.Species.Cactus,
                    "Agridge", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Prickle")),
                new GardenFlower(GardenFlower.Species.Firethorn,
                    "Agridge", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Firethorns")),

                // Defeating Flowers
                new GardenFlower(GardenFlower.Species.VenusFlytrap,
                    "Winkali", GrabMove.inst),
                new GardenFlower(GardenFlower.Species.SeaHolly,
                    "Ipo", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Frail")),
                new GardenFlower(GardenFlower.Species.Sundew,
                    "Ipo", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Snare")),

                // Evasive Flowers
                new GardenFlower(GardenFlower.Species.Snapdragon,
                    "Winkali", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Tense")),
                new GardenFlower(GardenFlower.Species.Succulent,
                    "Winkali", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Sap")),
                new GardenFlower(GardenFlower.Species.Orchid,
                    "Winkali", FightMagic.allSpecials.First<SpecialMove>(s => s.Name == "Constrict")),
            };

            // The blend may move the focus at most two hex widths and the zoom at most 2 units per
            // second, and each blend takes between 0.4 and 0.5 seconds.
            gardenCam = new CameraStack.ManualCam();
            gardenCamBlend = new Clunky.CameraBlend();
            gardenCamBlend.maxCameraDistPerSecond = Hexy.hexWidthTiles * 2f;
			gardenCamBlend.maxZoomDistPerSecond = 2f;
			gardenCamBlend.minSecondsToBlend = 0.4f;
			gardenCamBlend.maxSecondsToBlend = 0.5f;

            // The UI and flower-state modules are initialised after the flower list and camera
            // already exist.
            GardenUI.Init();
            ShowFlowerState.Init();
        }

		/// <summary>
		/// Returns the first flower of the given species, or null when none matches. Init adds each
		/// species once, so there is at most one match.
		/// </summary>
		public static GardenFlower GetFlower(GardenFlower.Species species)
		{
			return allFlowers.FirstOrDefault(f => f.species == species);
        }

		/// <summary>
		/// Counts any status ordered after Unaquired as owned, including Dead and any status past
		/// it.
		/// </summary>
		public static bool HasFlower(GardenFlower.Species species)
		{
			GardenFlower flower = GetFlower(species);
			return flower != null && flower.status > GardenFlower.Status.Unaquired;
		}

		/// <summary>
		/// Gives a flower at a status and returns whether anything changed. Giving Unaquired or an
		/// unknown species is refused.
		/// </summary>
		public static bool GiveFlower(GardenFlower.Species species, GardenFlower.Status status)
        {
            if (status == GardenFlower.Status.Unaquired)
            {
                return false;
            }

            GardenFlower flower = GetFlower(species);
            if (flower == null)
			{
				return false;
			}

			// A repeat give is refused only when the flower already has this status or a later
			// one, below Dead. Statuses at or past Dead are overwritten, so a flower in
			// one of those states can be given again and restarts unplanted with full health and
			// no water.
			if (flower.status >= status && flower.status < GardenFlower.Status.Dead)
            {
				return false;
			}

			// An accepted give returns the flower to the inventory: not buried, at position zero,
			// full health and no water, whatever its previous planting.
			flower.status = status;
			flower.isBuried = false;
			flower.position = IntVector2.Zero;
			flower.health = flower.MaxHealth;
			flower.water = 0;
            Bravelix.stateModifiedSinceSave = true;
            return true;
        }

		/// <summary>
		/// Turns owned-but-lost flowers back into seeds without touching any flower in the garden;
		/// positions are not reset here.
		/// </summary>
		public static void GiveAllSeeds()
		{
			foreach (GardenFlower flower in allFlowers)
			{
				// Flowers that are unacquired, or whose status is past Dead, are reset to
				// Seed. Flowers anywhere from Seed through Dead keep their status and
				// position, so planted flowers are not dug up.
				if (flower.status < GardenFlower.Status.Seed ||
					flower.status > GardenFlower.Status.Dead)
				{
					flower.status = GardenFlower.Status.Seed;
					flower.isBuried = false;
                }
			}

            Bravelix.stateModifiedSinceSave = true;
		}

        /// <summary>
        /// First makes every flower an unplanted Bloom at full health, then places them one by one
        /// on random free hexes.
        /// </summary>
        public static void GiveAllBlooms()
        {
            foreach (GardenFlower flower in allFlowers)
            {
                flower.status = GardenFlower.Status.Bloom;
                flower.health = flower.MaxHealth;
                flower.isBuried = false;
            }

            IntVector2 freePosition;
            // Each placement is marked buried before the next search, so later flowers avoid it.
            // The grid has 6 by 3 = 18 cells, the same as the flower count Init builds, and the
            // loop stops at the first failed search, leaving the rest unplanted.
            foreach (GardenFlower flower in allFlowers)
            {
                if (!ChooseRandomValidPosition(out freePosition))
                {
                    break;
                }

                flower.position = freePosition;
                flower.isBuried = true;
            }

            Bravelix.stateModifiedSinceSave = true;
        }

        /// <summary>
        /// Returns every flower to the never-acquired state with zero health and water and no
        /// position. Load and Unload skip Unaquired flowers.
        /// </summary>
        public static void RemoveAll()
		{
            foreach (GardenFlower f in allFlowers)
			{
                f.status = GardenFlower.Status.Unaquired;
                f.isBuried = false;
				f.health = 0;
				f.water = 0;
                f.position = IntVector2.Zero;
			}

            Bravelix.stateModifiedSinceSave = true;
		}

		/// <summary>
		/// Plants a flower on a random free hex without a throw animation and always returns true.
		/// A flower already from Sprout through Dead is left as it is.
		/// </summary>
		public static bool SproutMagically(GardenFlower flower, bool isBloomed = false)
		{
			if (flower.status >= GardenFlower.Status.Sprout &&
				flower.status <= GardenFlower.Status.Dead)
			{
				// Flower was already planted, can't plant it
				return true;
			}

			flower.status = isBloomed ? GardenFlower.Status.Bloom : GardenFlower.Status.Sprout;
			flower.health = flower.MaxHealth;
			flower.water = 0;
			flower.isBuried = false;

			// If no free hex exists the flower keeps its new status but stays unplanted, with
			// isBuried false.
			IntVector2 freePosition;
			if (ChooseRandomValidPosition(out freePosition))
			{
				flower.position = freePosition;
				flower.isBuried = true;
			}

            Bravelix.stateModifiedSinceSave = true;
			return true;
		}

		/// <summary>
		/// Picks a random unoccupied hex centre and returns true, or returns false with the centre
		/// of cell (0,0) when every cell is taken or the grid is empty; callers must check the
		/// result before using validPos.
		/// </summary>
		public static bool ChooseRandomValidPosition(out IntVector2 validPos)
		{
			IntRectangle gardenBounds = GetHexMapWorldBounds();
			IntRectangle hexMapBounds = GetHexMapBounds();
			int width = hexMapBounds.Width;
			int height = hexMapBounds.Height;

			// First find all the spaces that are already occupied
			bool[,] occupied = new bool[width, height];
			foreach (GardenFlower flower in allFlowers)
			{
				if (!flower.IsPlanted)
				{
					continue;
				}

				// Planted flowers are converted to grid cells, and cells outside the grid range
				// are left out of the occupancy map rather than causing an index error.
				IntVector2 hexMapCoords = Hexy.GetHexMapCoords(flower.position, gardenBounds);
				if (hexMapCoords.X >= 0 && hexMapCoords.X < width &&
					hexMapCoords.Y >= 0 && hexMapCoords.Y < height)
				{
					occupied[hexMapCoords.X, hexMapCoords.Y] = true;
				}
			}

			// Setup the searching order, shuffled as it is walked
			int totalSpaces = width * height;
			// Cell index i stands for column i % width and row i / width.
			int[] searchOrder = new int[totalSpaces];
			for (int i = 0; i < totalSpaces; ++i)
			{
				searchOrder[i] = i;
			}

			Random rand = new Random();
			IntVector2 pos = IntVector2.Zero;
			// Lazy Fisher–Yates shuffle: each step swaps a random not-yet-tried index into slot i
			// and tests it at once, so cells are tried in random order without repeats and the
			// search stops at the first free one. With width 6, index 14 decodes to column 2, row
			// 2.
			for (int i = 0; i < totalSpaces; ++i)
			{
				// Random.Next excludes its upper bound, so j falls in [i, totalSpaces) and
				// already-tried slots are never picked again.
				int j = rand.Next(i, totalSpaces);
				int temp = searchOrder[j];
				searchOrder[j] = searchOrder[i];
				searchOrder[i] = temp;

				int itemIndex = searchOrder[i];

				pos.X = itemIndex % width;
				pos.Y = itemIndex / width;

				if (!occupied[pos.X, pos.Y])
				{
					validPos = Hexy.HexMapCoordsToHexCenter(pos);
					return true;
				}
			}

			validPos = Hexy.HexMapCoordsToHexCenter(IntVector2.Zero);
			return false;
		}

		/// <summary>
		/// Acquires the shared garden textures and sounds and then loads every acquired flower, so
		/// Init must have run first.
		/// </summary>
		public static void Load()
        {
            // pull from image and sound depots
            grassTexture = ImageDepot.AcquireImage(Path.Combine("Image", "house", "grass"));
            grassTopTexture = ImageDepot.AcquireImage(Path.Combine("Image", "house", "grassTop"));
            soilTopTexture = ImageDepot.AcquireImage(Path.Combine("Image", "garden", "soilTop"));
            brickTexture = ImageDepot.AcquireImage(Path.Combine("Image", "garden", "foundationBrick"));
            sidingTexture = ImageDepot.AcquireImage(Path.Combine("Image", "garden", "siding"));
            edgeFrontTexture = ImageDepot.AcquireImage(Path.Combine("Image", "garden", "edgeTile"));
            edgeSideTexture = ImageDepot.AcquireImage(Path.Combine("Image", "garden", "edgeTileVert"));
            waterCanTexture = ImageDepot.AcquireImage(Path.Combine("Image", "garden", "wateringCan"));
            // The frame background is chosen from the real-life clock when assets load, not when
            // the state starts.
            GardenUI.frameBg.image = ImageDepot.AcquireImage(Path.Combine("Image", "garden", TheGaryverse.IsNightInRealLife() ? "flowerFrameNight" : "flowerFrameDay"));

            wateringSound = SoundEffectDepot.AcquireSound("watering1");
            digSound = SoundEffectDepot.AcquireSound("dig1");

            foreach (GardenFlower flower in allFlowers)
			{
                if (flower.status == GardenFlower.Status.Unaquired)
                {
                    continue;
                }

                flower.Load();
            }

			// The watering can button shows the can texture while the garden assets are loaded;
			// Unload puts GardenUI.waterIcon back.
			GardenUI.waterCanIcon.image = waterCanTexture;
        }

        /// <summary>
        /// Null checks let Unload run when an asset never loaded or was already released; the depot
        /// call takes the field by ref.
        /// </summary>
        private static void Release(ref Image img)
        {
            if (img != null)
            {
                ImageDepot.ReleaseImage(ref img);
            }
        }

        private static void Release(ref SoundEffectContent sfx)
        {
            if (sfx != null)
            {
                SoundEffectDepot.ReleaseSound(ref sfx);
            }
        }

        /// <summary>
        /// Unloads flowers in reverse list order and releases the images in reverse of the order
        /// Load acquired them, skipping Unaquired flowers just as Load does.
        /// </summary>
        public static void Unload()
        {
            List<GardenFlower> unloadFlowers = new List<GardenFlower>(allFlowers);
            unloadFlowers.Reverse();
            foreach (GardenFlower flower in unloadFlowers)
            {
                if (flower.status == GardenFlower.Status.Unaquired)
                {
                    continue;
                }

                flower.Unload();
            }
            
            Release(ref wateringSound);
            Release(ref digSound);
            Release(ref GardenUI.frameBg.image);
            Release(ref waterCanTexture);
            Release(ref edgeSideTexture);
            Release(ref edgeFrontTexture);
            Release(ref sidingTexture);
            Release(ref brickTexture);
            Release(ref soilTopTexture);
            Release(ref grassTopTexture);
            Release(ref grassTexture);

            // The can texture has just been released, so the icon falls back to
            // GardenUI.waterIcon.
            GardenUI.waterCanIcon.image = GardenUI.waterIcon;
        }

        /// <summary>
        /// Prepares the garden when its game state begins: it samples day or night, clears dialog
        /// and selection, sets the camera projection, pushes gardenCam and shows the UI.
        /// </summary>
        public static void OnStartGardenGameState()
        {
			isNight = TheGaryverse.IsNightInRealLife();

            Dialog.ClearImmediate();
            Clunky.Camera.SetProjection(new IntVector2(16, 0), 1f, new IntVector2(0, 8), 1f, new IntVector2(0, -16), 4f);
            selectedFlower = null;
            CameraStack.GotoCamera(gardenCam);
            // Without this the first UpdateCamera would blend from wherever the previous camera
            // was looking.
            pendingCameraCut = true;
            GardenUI.EnableUI();
        }

        /// <summary>
        /// Stops the watering sound so it cannot keep playing outside the garden, hides the UI,
        /// retires gardenCam and cuts to whichever camera is then active, and clears hover state.
        /// </summary>
        public static void OnStopGardenGameState()
        {
            Sound.StopAndRelease(ref wateringSoundInstance);
            GardenUI.DisableUI();
            CameraStack.RetireCamera(gardenCam);
            CameraStack.CutToActiveCamera();
            ClearMouseOverFlower();
        }


        #region Update/Draw

        /// <summary>
        /// Timers first, then the camera (which may follow a selected flower), then the UI, the
        /// info fade and the can. At 60 fps the fade moves about 0.033 per frame, so 0 to 1 takes
        /// 30 frames.
        /// </summary>
        public static void Update()
        {
            UpdateFlowerAnimations();
            UpdateCamera();
            GardenUI.Update();
            
            int infoFadeSignum = GardenUI.commandPage == GardenUI.CommandPage.Info ? 1 : -1;
            float secondsToFade = 0.5f;
			infoFade = TheMath.Limit(infoFade + infoFadeSignum * Game.FrameDeltaTime / secondsToFade, 0f, 1f);

			UpdateWateringCan();
        }

        /// <summary>
        /// Draw order runs background, grid, tile highlights, flowers, info overlay, then the can;
        /// the mouse-over and fade-to-reveal collection passes are opened before the flowers and
        /// committed after the overlay.
        /// </summary>
        public static void Draw()
        {
            DrawBackground();
            DrawHexGrid();
            GardenUI.DrawTileHighlights();

            BeginSetFadeToReveal();

            BeginTestMouseOver();
            // While the info overlay is fully opaque the garden flowers are neither drawn nor
            // hit-tested.
            if (infoFade < 1f)
            {
                foreach (GardenFlower flower in allFlowers)
                {
                    // Flowers being pulled up are no longer planted, but they keep drawing until
                    // their pull-up timer ends so the throw back to the inventory is visible.
                    if (flower.IsPlanted || flower.IsPullingUp)
                    {
                        DrawFlower(flower);
                    }
                }

                // When drawing produced no hover candidate and the mouse is not over the UI, the
                // flower planted on the hex under the mouse is used instead.
                if (pendingMouseOverFlower == null && !GardenUI.theUI.IsMouseOverDescendant)
                {
                    IntVector2 mouseOverHexPos = FightyUI.GetMouseHex(0).GetXy();
                    foreach (GardenFlower f in allFlowers)
                    {
                        if (f.IsPlanted && f.position == mouseOverHexPos)
                        {
                            pendingMouseOverFlower = f;
                            break;
                        }
                    }
                }
            }

            if (infoFade > float.Epsilon)
            {
                // Covers the whole viewport with a dark green tint whose alpha is infoFade, then
                // draws the selected flower on top through the GUI batch while the Info page is
                // open.
                GUI.DrawRect(World.spriteBatch, TheGraphics.ViewportBounds.ToFloatRectangle(),
                    new Color(0f, 0.05f, 0f, infoFade), 0.99f);

                if (selectedFlower != null && GardenUI.commandPage == GardenUI.CommandPage.Info)
                {
                    DrawFlower(selectedFlower, true);
                }
            }

            EndTestMouseOverFlower();

            EndSetFadeToReveal();

            DrawWateringCan();
		}

		/// <summary>
		/// Draws planted, non-seed flowers as a small copy of the garden placed at
		/// gardenWorldPosition: hex positions are scaled by 0.04 and sprites by Camera.Zoom times
		/// 0.2. Flowers without a current image are skipped.
		/// </summary>
		public static void DrawMini(Vector3 gardenWorldPosition)
		{
			float miniZoom = 0.2f;
			float unitSize = 0.04f;

			foreach (GardenFlower flower in allFlowers)
			{
				if (!flower.IsPlanted || flower.status == GardenFlower.Status.Seed)
				{
					continue;
                }

				Image img = flower.CurrentImage;
				if (img == null)
				{
					continue;
				}

				FloatRectangle bounds = img.texture.Bounds;
				FloatRectangle destBounds = bounds;
				destBounds.corner1 *= Camera.Zoom * miniZoom;
				float height = destBounds.Height;
				Vector3 worldPos = gardenWorldPosition + Vector3.FromXyAndZ(flower.position.ToVector2() * unitSize, 0f);
				Vector2 screenPos = Camera.WorldToPixel(worldPos);
				destBounds.CenterAtPoint(screenPos);
				// Sprouts stand with their bottom edge on the hex point; other stages are lowered
				// by half a scaled hex height before the top is placed one sprite height above.
				if (flower.status == GardenFlower.Status.Sprout)
				{
					destBounds.corner1.Y = screenPos.Y;
					destBounds.corner0.Y = destBounds.corner1.Y - height;
				}
				else
				{
					destBounds.corner1.Y = screenPos.Y
						+ Camera.WorldOffsetToViewNoZoom(new Vector3(0f, Hexy.hexHeightTiles * 0.5f * unitSize, 0f)).Y
							* (0.5f * Camera.Zoom);

					destBounds.corner0.Y = destBounds.corner1.Y - height;								
				}

				// Give a depth just slightly closer to the front for flowers closer to front of the garden
				float depthInc = 0.001f * (flower.position.X / Hexy.hexWidthTiles);

				IsoRender.DrawSprite(img.texture, destBounds, bounds, Color.White, Vector3.UnitY,
					worldPos.Y + 0.5f + depthInc, IsoRender.ShadowMode.FullyLit);
			}
		}

		/// <summary>
		/// Draws one flower either in the garden or, with forInfoDisplay, enlarged on the info
		/// overlay. It handles hover and selection hexes, size and anchoring by status, the
		/// planting and pull-up throw, dimming and night tint, and the watering shake.
		/// </summary>
		private static void DrawFlower(GardenFlower flower, bool forInfoDisplay = false)
		{
            Vector3 worldPos = Vector3.FromXyAndZ(flower.position.ToVector2(), 0f);
			Vector2 screenPos = Camera.WorldToPixel(worldPos);

            bool debugDrawOutline = false;
            Color outlineColor = Color.White;
			// Outlines appear only on the Watering page, in blue for the hovered flower, and on
			// the pull-up confirmation page, in red for the selected flower.
			switch (GardenUI.commandPage)
			{
				case GardenUI.CommandPage.Watering:
                    debugDrawOutline = (flower == mouseOverFlower);
                    outlineColor = new Color(0.5f, 0.5f, 1f);
					break;
				case GardenUI.CommandPage.ConfirmPullUp:
					debugDrawOutline = flower == selectedFlower;
					outlineColor = Color.Red;
					break;
				default:				
					break;
			}

			if (!forInfoDisplay)
			{
				// A hovered flower gets a HUD hex on the Main and Watering pages; a selected
				// flower that is not hovered gets a hex drawn in the world.
				if (flower == mouseOverFlower &&
                    (GardenUI.commandPage == GardenUI.CommandPage.Main || GardenUI.commandPage == GardenUI.CommandPage.Watering))
				{
					Hexy.DrawToHUDFromCenter(Vector3.FromXyAndZ(flower.position.ToVector2(), 0f), outlineColor, 0.9f);
				}
				else if (flower == selectedFlower)
				{
					Hexy.DrawInWorldFromCenter(Vector3.FromXyAndZ(flower.position.ToVector2(), 0f), outlineColor, 0.75f);
				}
			}

			Image img = flower.CurrentImage;
			if (img == null)
			{
				return;
			}

			FloatRectangle bounds = img.texture.Bounds;
            FloatRectangle destBounds = bounds;
            float depth = 0f;

			// Flowers in the garden are sized to fit their hex: seeds at 0.2 of texture size and
			// others at 0.5, scaled by camera zoom.
			if (flower.IsPlanted || flower.IsPullingUp)
			{
                // Fit flower key art inside the planted hex
                bool isSeed = (flower.status == GardenFlower.Status.Seed);
				float inflate = isSeed ? 0.2f : 0.5f;
                // A seed whose image path ends in "1" is drawn at half that size again, 0.1 of
                // texture size.
                if (isSeed && flower.seedImage != null && flower.seedImage.fileLocation.EndsWith("1"))
				{
					// Little smaller art
					inflate *= 0.5f;
				}

				destBounds.corner1 *= Camera.Zoom * inflate;
				float height = destBounds.Height;
				destBounds.CenterAtPoint(screenPos);
                if (!isSeed)
                {
					if (flower.status == GardenFlower.Status.Sprout)
					{
						destBounds.corner1.Y = screenPos.Y;
						destBounds.corner0.Y = destBounds.corner1.Y - height;
					}
					else
					{
						destBounds.corner1.Y = screenPos.Y
							+ Camera.WorldOffsetToViewNoZoom(new Vector3(0f, (float)(Hexy.hexHeightTiles / 2), 0f)).Y
								*(0.5f*Camera.Zoom);

						destBounds.corner0.Y = destBounds.corner1.Y - height;
					}
                }

                // Sorting depth is taken four units above the hex so the flower draws over the
                // ground at its spot.
                depth = Camera.WorldToDrawDepth(worldPos + new Vector3(0f, 0f, 4f));

                // There are a couple animations to play. Planting or pulling up
                bool doThrowAnimation = false;
				float lerp = 0f;
                Vector2 throwStartPosition = Vector2.Zero;
				// Planting progress runs from 0 to 1 as the timer drains, flying from the
				// inventory button to the hex. For pull-up the progress runs from 1 down to 0, so
				// the same arc plays in reverse toward the inventory icon, or toward the screen
				// origin for weeds.
				if (flower.IsPlanting)
				{
					lerp = 1f - TheMath.Limit(flower.plantingTimeRemaining / throwDuration, 0f, 1f);
					doThrowAnimation = true;
                    throwStartPosition = flower.plantingStartPosition;
				}
				else if (flower.IsPullingUp)
				{
					lerp = TheMath.Limit(flower.pullupTimeRemaining / throwDuration, 0f, 1f);
					throwStartPosition = flower.IsWeed ? Vector2.Zero : flower.inventoryButtonIcon.ComputeBounds().Center;
					doThrowAnimation = true;
                }

				// x runs from -1 to 1 and the lift (1 - x*x) times a third of the viewport height
				// makes a parabola that peaks at progress 0.5; at progress 0.25 the lift is 0.75
				// of the peak. The sprite grows from 0.1 to full size, and its depth moves from 1
				// to its resting depth.
				if (doThrowAnimation)
				{
					Vector2 lerpPos = Vector2.Lerp(throwStartPosition, screenPos, lerp);
					float howHigh = TheGraphics.ViewportBounds.Height * 0.33f;
					float x = 2f * lerp - 1f;
					lerpPos.Y -= (1f - x * x) * howHigh;
					destBounds.Offset(lerpPos - screenPos);
					float topOn = TheMath.Lerp(0.1f, 1f, lerp);
					destBounds.ScaleFromCenter(topOn);

                    depth = TheMath.Lerp(1f, depth, lerp);
                }
            }
			else
			{
                // Ensures there is no bounce when un-hiding a seed
                destBounds.corner1 *= 2f;
                FloatRectangle focusRect = GardenUI.GetFocusArea();
                focusRect.corner1.Y = focusRect.corner0.Y + focusRect.Height * 0.75f;
                destBounds.CenterAtPoint(focusRect.Center);
			}

			// Info display depth
			float customOrderInLayer = -1f;

			float lightness = 1f;
            float desaturation = 1f;
			// In the garden, the selected flower is forced to depth 0.99; when a planted flower is
			// selected every other flower is dimmed to half, and unselected seeds are half
			// lightness.
			if (!forInfoDisplay)
			{
				if (flower == selectedFlower)
				{
					customOrderInLayer = 0.99f;
				}
				else if (flower != selectedFlower && selectedFlower != null && selectedFlower.IsPlanted)
				{
					desaturation = 0.5f;
					lightness = 0.5f;
				}
				else if (flower.status == GardenFlower.Status.Seed)
				{
					lightness = 0.5f;
				}
			}
			else
			{
				// On the info overlay the flower's lightness follows infoFade, so it fades in
				// together with the overlay.
				lightness = infoFade;
			}

			Vector3 lightColorScale = isNight && !forInfoDisplay ? TheGaryverse.nightColorScale : new Vector3(1f, 1f, 1f);
			// The night tint scales the RGB channels, and lightness is passed as the fourth Color
			// component.
			Color color = new Color(desaturation * lightColorScale.X, desaturation * lightColorScale.Y,
				desaturation * lightColorScale.Z, lightness);

			SpriteBatch spriteBatch = forInfoDisplay ? GUI.theSpriteBatch : World.spriteBatch;
			// Info display draws at depth 0 on the GUI batch; a positive customOrderInLayer
			// overrides the depth only outside info display, since it stays -1 there.
			depth = forInfoDisplay ? 0f : depth;
			if (customOrderInLayer > 0f)
			{
				depth = customOrderInLayer;
			}


			// Shake: the pivot sits at three-quarters of the texture height. Progress falls from 1
			// to 0, and sin(progress * 4π) gives two full swings whose angle, at most 0.025π
			// radians, shrinks with progress.
			if (flower.IsShaking)
			{
				// Center is at foot
				Vector2 pivot = new Vector2(bounds.Width / 2f, bounds.Height * 0.75f);

				float lerp = flower.shakeTimeRemaining / shakeDuration;
				int nrShakes = 2;

                float sin = (float)Math.Sin(lerp * (2 * nrShakes) * Math.PI);
				float rotation = flower.shakeDirection * 0.025f * (float)Math.PI * sin * lerp;
				
				// The destination is shifted by the pivot scaled from texture size to draw size
				// before the rotated draw.
				Vector2 offset = pivot;
				offset.X *= destBounds.Width / bounds.Width;
				offset.Y *= destBounds.Height / bounds.Height;

				FloatRectangle outBounds = destBounds;
				outBounds.Offset(offset);

				spriteBatch.DrawTexture2DRotated(img.texture, outBounds, bounds,
					color, depth, pivot, rotation);
			}
			else
			{
				spriteBatch.DrawTexture2D(img.texture, destBounds, bounds, color, depth);

				// Outlines are only drawn for a flower that is not shaking.
				if (debugDrawOutline)
				{
					FightyDraw.outlineSpriteBatch.DrawTexture2D(img.texture, destBounds, bounds, outlineColor, depth);
				}
			}
		}

		/// <summary>
		/// Drops both the committed and the pending hover flower, so nothing counts as hovered
		/// until the next draw finds a candidate.
		/// </summary>
		public static void ClearMouseOverFlower()
		{
			mouseOverFlower = null;
			pendingMouseOverFlower = null;
		}

        /// <summary>
        /// Opens the hover collection for this frame; with depth back at 0, any test at a positive
        /// depth can win.
        /// </summary>
        private static void BeginTestMouseOver()
        {
            pendingMouseOverFlower = null;
            pendingMouseOverObjectDepth = 0f;
        }

		/// <summary>
		/// Commits the frame's hover candidate only when the garden UI is attached, shown and
		/// enabled, the mouse is not over any of its controls and the Info page is closed; in every
		/// other case nothing is hovered.
		/// </summary>
		public static void EndTestMouseOverFlower()
		{
			if (GardenUI.theUI.Mama != null && GardenUI.theUI.IsShown && GardenUI.theUI.IsEnabled &&
				!GardenUI.theUI.IsMouseOverDescendant && GardenUI.commandPage != GardenUI.CommandPage.Info)
			{
				mouseOverFlower = pendingMouseOverFlower;
			}
			else
			{
				mouseOverFlower = null;
			}
		}

		#endregion

		#region Camera

		/// <summary>
		/// Runs only while the garden state is on top of the state stack. It picks a target focus
		/// and zoom, then either snaps to it or blends toward it.
		/// </summary>
		private static void UpdateCamera()
		{
			if (GardenGameState.Instance == null || !GardenGameState.Instance.IsTopState)
			{
				return;
			}

			CameraStack.ManualCam cam = gardenCam;

			Vector2 focusPos = cam.focusPosition.GetXy();
			float zoom = 1.25f;
			FloatRectangle focusArea;
			FloatRectangle gardenBounds;
			// A selected flower that is planted and has finished its planting throw is framed at
			// zoom 2; otherwise the whole garden is framed at zoom 1.25.
			if (selectedFlower != null && selectedFlower.IsPlanted && !selectedFlower.IsPlanting)
			{
				Vector2 flowerFocus = selectedFlower.position.ToVector2();
				focusPos = flowerFocus;
				zoom = 2f;
				var bounds = ComputeCameraBounds(zoom, out focusArea, out gardenBounds);
				if (GardenUI.commandPage != GardenUI.CommandPage.Info)
				{
					// For default zoom always look at whole garden horizontally
					float atY = focusPos.Y;
					// Restoring Y after clamping means only horizontal movement is limited to the
					// camera bounds; the Info page skips the clamp so the flower itself is
					// centred.
					focusPos = bounds.GetClamped(focusPos);
					focusPos.Y = atY;
				}
			}
			else
			{
				// In main camera mode, look at the whole garden
				var bounds = ComputeCameraBounds(zoom, out focusArea, out gardenBounds);
				focusPos = gardenBounds.Center;
			}

			// Shift the focus so the view is centered within the focus area
			Vector2 indentation = focusArea.Center - TheGraphics.ViewportBounds.Center.ToVector2();
			Vector2 indentationOff = indentation / zoom;
			Vector2 indentWorldOff = Camera.ViewOffsetNoZoomToWorldXyOffset(indentationOff);
			focusPos -= indentWorldOff;

			Vector3 dest = Vector3.FromXyAndZ(focusPos, 2.5f);
			if (pendingCameraCut)
			{
				pendingCameraCut = false;
				CameraStack.CutToActiveCamera();
				Camera.Zoom = zoom;
				cam.FocusPosition = dest;
				blendDestZoom = zoom;
				blendDestFocus = dest;
				gardenCamBlend.Cut();
				return;
			}
			else if (Math.Abs(zoom - blendDestZoom) > 1.4e-43f ||
					Vector3.Distance(blendDestFocus, dest) > 1.4e-43f)
			{
				blendDestZoom = zoom;
				blendDestFocus = dest;
				gardenCamBlend.Start(blendDestFocus, blendDestZoom);
			}

			Vector3 anEndFocus = default(Vector3);
			float secZoom = 0f;
			// The blend returns this frame's focus and zoom, which are written to the camera.
			gardenCamBlend.Update(blendDestFocus, blendDestZoom, out anEndFocus, out secZoom);
			Camera.Zoom = secZoom;
			cam.FocusPosition = anEndFocus;
        }

        /// <summary>
        /// Returns the rectangle of world focus positions allowed at the given zoom, and outputs
        /// the screen focus area and the garden's world bounds. The garden bounds, extended half a
        /// hex to the left, have unitsUp subtracted from corner0 and added to corner1; any axis
        /// where the corners cross collapses to the garden's middle.
        /// </summary>
        public static FloatRectangle ComputeCameraBounds(float zoom, out FloatRectangle focusArea, out FloatRectangle gardenBounds)
        {
            // Dynamic focus area is a resizable rect that dictates where the flowers end up
            focusArea = GardenUI.GetFocusArea();

            // Indent by 2% of the width
            focusArea.ContractBy(focusArea.Width * 0.02f, true);

            // Convert this rectangle into world space, centered at the focus on screen
            Vector2 unitsUp = Camera.ViewOffsetNoZoomToWorldXyOffset((focusArea.corner0 - focusArea.Center) / zoom);

            // To figure out bounds, compute the garden world bounds
            gardenBounds = GetHexMapWorldBounds().ToFloatRectangle();
            gardenBounds.corner0.X -= Hexy.hexWidthTiles / 2;

            // Offset the focus bounds by how far up it is when SCALED to the garden unit
            FloatRectangle worldFocusArea = gardenBounds;
            Vector2 mid = worldFocusArea.Center;
            worldFocusArea.corner0 -= unitsUp;
            worldFocusArea.corner1 += unitsUp;

            if (worldFocusArea.corner0.X > worldFocusArea.corner1.X)
            {
                worldFocusArea.corner0.X = worldFocusArea.corner1.X = mid.X;
            }
            if (worldFocusArea.corner0.Y > worldFocusArea.corner1.Y)
            {
                worldFocusArea.corner0.Y = worldFocusArea.corner1.Y = mid.Y;
            }

            return worldFocusArea;
		}

		/// <summary>
		/// Debug view: the allowed focus rectangle at defaultZoom in red, kept at least 2 pixels
		/// wide so a collapsed axis stays visible, the garden bounds in magenta and the screen
		/// focus area in blue.
		/// </summary>
		public static void DebugDrawCameraBounds()
		{
            FloatRectangle focusArea, gardenBounds;
			FloatRectangle bounds = ComputeCameraBounds(defaultZoom, out focusArea, out gardenBounds);

			FloatRectangle pixelBound = new FloatRectangle(
				Camera.WorldToPixel(Vector3.FromXyAndZ(bounds.corner0, 0f)),
				Camera.WorldToPixel(Vector3.FromXyAndZ(bounds.corner1, 0f)));

			pixelBound.corner1.X = Math.Max(pixelBound.corner0.X + 2f, pixelBound.corner1.X);

			GUI.DrawRectOutline(GUI.theSpriteBatch, pixelBound, 1f, Color.Red, 1f);

            FloatRectangle pixelGarden = new FloatRectangle(
                Camera.WorldToPixel(Vector3.FromXyAndZ(gardenBounds.corner0, 0f)),
                Camera.WorldToPixel(Vector3.FromXyAndZ(gardenBounds.corner1, 0f)));

            GUI.DrawRectOutline(GUI.theSpriteBatch, pixelGarden, 1f, Color.Magenta, 1f);

			GUI.DrawRectOutline(GUI.theSpriteBatch, focusArea, 1f, Color.Blue, 1f);
		}

		#endregion

		/// <summary>
		/// Selecting the already selected flower, including null twice, does nothing, so the sound
		/// is not replayed. Passing null deselects and still plays the sound.
		/// </summary>
		public static void SelectFlower(GardenFlower f)
		{
			if (f == selectedFlower)
				return;

			Sound.Play(Player.pressToInteractSound, 0.75f, 0f, 0f);
			selectedFlower = f;
			GardenUI.RefreshSelectedFlowerUI();
		}

		#region Helpers

		/// <summary>
		/// The garden spans from the world origin to 6 hex widths across and 3 hex row heights
		/// down.
		/// </summary>
		public static IntRectangle GetHexMapWorldBounds()
		{
			IntVector2 corner0 = new IntVector2(
				 0,
				 0);

			IntVector2 corner1 = new IntVector2(
				6 * Hexy.hexWidthTiles,
				3 * Hexy.hexRowHeightTiles);

			return new IntRectangle(corner0, corner1);
		}

		/// <summary>
		/// Converts the world bounds to grid cells by dividing by hex width and row height; the
		/// world bounds start at the origin, so this gives a 6 by 3 grid at cell (0,0). Max keeps
		/// width and height from going negative.
		/// </summary>
		public static IntRectangle GetHexMapBounds()
		{
			IntRectangle worldBounds = GetHexMapWorldBounds();

			// Figure out the number of tiles
			int offX = worldBounds.corner0.X / Hexy.hexWidthTiles;
			int offY = worldBounds.corner0.Y / Hexy.hexRowHeightTiles;
			int upperX = worldBounds.corner1.X / Hexy.hexWidthTiles;
			int upperY = worldBounds.corner1.Y / Hexy.hexRowHeightTiles;

			return new IntRectangle(offX, offY, Math.Max(0, upperX - offX), Math.Max(0, upperY - offY));
		}

		/// <summary>
		/// Draws a faint outline at every grid cell. A hex centre sits half a hex width and half a
		/// hex height into its cell, and odd rows are shifted half a hex width left, so in row 1
		/// the first centre falls at X = 0.
		/// </summary>
		private static void DrawHexGrid()
        {
			IntRectangle bounds = GetHexMapBounds();
            Color color = new Color(0f, 0f, 0f, 0.5f);

            IntVector3 centerOff = new IntVector3(Hexy.hexWidthTiles / 2, Hexy.hexHeightTiles / 2, 0);
            IntVector3 startCenter = new IntVector3(
				bounds.corner0.X * Hexy.hexWidthTiles, 
				bounds.corner0.Y * Hexy.hexRowHeightTiles, 0) + centerOff;

			int numRows = bounds.Height;
			for (int row = 0; row < numRows; ++row)
			{
				int absRow = bounds.corner0.Y + row;
				bool odd = (absRow % 2) != 0;

				IntVector3 rowPos = startCenter + new IntVector3(odd ? -Hexy.hexWidthTiles / 2 : 0, 
					absRow * Hexy.hexRowHeightTiles, 0);

				int numCols = bounds.Width;
				for (int col = 0; col < numCols; ++col)
				{
					Hexy.DrawInWorldFromCenter(rowPos.ToVector3(), color, 1f);
					rowPos.X += Hexy.hexWidthTiles;
				}
            }
        }

        /// <summary>
        /// Floors a world position divided by hex width and row height to get its cell; a position
        /// just left of the origin floors to -1 and is out of bounds.
        /// </summary>
        public static bool IsInBounds(IntVector2 hexPos)
        {
			IntVector2 hexMapCoords =
				new IntVector2(TheMath.FloatToInt((float)hexPos.X / (float)Hexy.hexWidthTiles, FloatToIntConversion.Floor), TheMath.FloatToInt((float)hexPos.Y / (float)Hexy.hexRowHeightTiles, FloatToIntConversion.Floor));

            // Shift over
            IntRectangle mapBounds = GetHexMapBounds();
            hexMapCoords -= mapBounds.corner0;
            return AreCoordinatesInBounds(hexMapCoords, mapBounds.Width, mapBounds.Height);
        }

        public static bool AreCoordinatesInBounds(IntVector2 hexCoords, int width, int height)
        {
            return (hexCoords.X >= 0 && hexCoords.X < width && hexCoords.Y >= 0 && hexCoords.Y < height);
        }

        /// <summary>
        /// A flower may be planted only if it exists, is owned, is not dead and is not already in
        /// the garden.
        /// </summary>
        public static bool CanPlant(GardenFlower flower)
        {
            return flower != null && !flower.IsPlanted && !flower.IsDead && flower.status != GardenFlower.Status.Unaquired;
        }

        /// <summary>
        /// Positions are compared exactly, so callers must pass the same hex centre coordinates
        /// that are stored on planted flowers.
        /// </summary>
        public static bool CanPlantAt(IntVector2 hexCenterPos)
        {
			return IsInBounds(hexCenterPos) && allFlowers.Find(
				f => f.IsPlanted && f.position == hexCenterPos) == null;
        }

        /// <summary>
        /// Plants the flower on the hex and returns false if either rule in CanPlant or CanPlantAt
        /// fails.
        /// </summary>
        public static bool PlantFlower(GardenFlower flower, IntVector2 hexCenterPos)
        {
			if (!CanPlant(flower) || !CanPlantAt(hexCenterPos))
			{
				return false;
			}

			flower.position = hexCenterPos;
			flower.water = 0;
			// The throw animation runs only when the inventory button is attached to a parent;
			// otherwise the flower appears on its hex at once.
			if (flower.inventoryButton.Mama != null)
            {
                flower.plantingStartPosition = flower.inventoryButton.ComputeBounds().Center;
                flower.plantingTimeRemaining = throwDuration;
            }

			// Any pull-up still running is cancelled. Health is refilled only for seeds, so a
			// replanted sprout or bloom keeps its health.
			flower.pullupTimeRemaining = 0f;
            flower.isBuried = true;
            if (flower.status == GardenFlower.Status.Seed)
            {
                flower.health = flower.MaxHealth;
            }

            return true;
        }

		/// <summary>
		/// Builds a width by height grid of cells holding a planted flower, in the grid's cell
		/// coordinates, leaving out flowers that fall outside it.
		/// </summary>
		public static bool[,] GetOccupiedMap()
		{
			IntRectangle gardenBounds = GetHexMapBounds();
			bool[,] result = new bool[gardenBounds.Width, gardenBounds.Height];

			foreach (GardenFlower flower in allFlowers)
			{
				if (!flower.IsPlanted)
				{
					continue;
				}

				IntVector2 mapCoords = Hexy.GetHexMapCoords(flower.position, gardenBounds);
				if (AreCoordinatesInBounds(mapCoords, result.GetLength(0), result.GetLength(1)))
				{
					result[mapCoords.X, mapCoords.Y] = true;
				}
			}

			return result;
		}

		/// <summary>
		/// True only when this draw is deeper than the current candidate, the window has focus, the
		/// mouse is not over the garden UI, and the mouse lies inside both the viewport and the
		/// drawn bounds.
		/// </summary>
		public static bool TestMouseOverFlower(FloatRectangle drawBounds, float depth)
		{
			return depth > pendingMouseOverObjectDepth &&
				Game.HasFocus &&
				!GardenUI.theUI.IsMouseOverDescendant &&
				Intersect.PointRectangle(Mouse.Position, TheGraphics.ViewportBounds) &&
				Intersect.PointRectangle(Mouse.pos, drawBounds);
		}

		#endregion

		#region Gameplay

		/// <summary>
		/// Counts down each flower's planting, pull-up and shake timers, stopping at zero.
		/// </summary>
		private static void UpdateFlowerAnimations()
		{
			float dt = Game.FrameDeltaTime;
			foreach (GardenFlower flower in allFlowers)
			{
				if (flower.plantingTimeRemaining > 0f)
				{
					flower.plantingTimeRemaining = Math.Max(0f, flower.plantingTimeRemaining - dt);
					// The dig sound plays on the frame the planting throw lands.
					if (flower.plantingTimeRemaining <= 0f)
					{
						Sound.Play(digSound, 1f, 0f, 0f);
					}
				}

				// The state before and after the countdown is compared, so the inventory button
				// reappears once, on the frame the pull-up throw finishes.
				bool wasPullingUp = flower.IsPullingUp;
				flower.pullupTimeRemaining = Math.Max(0f, flower.pullupTimeRemaining - dt);
				if (wasPullingUp && !flower.IsPullingUp)
				{
					flower.inventoryButton.Show();
				}

				flower.shakeTimeRemaining = Math.Max(0f, flower.shakeTimeRemaining - dt);
			}
		}

        /// <summary>
        /// Tops up a planted flower's water to its maximum, starts a shake, starts the watering can
        /// if it is idle, and refreshes the selection UI. Null or unplanted flowers are ignored.
        /// </summary>
        public static void WaterFlower(GardenFlower flower)
		{
			if (flower == null || !flower.IsPlanted)
			{
				return;
			}

			if (flower.water < flower.MaxWater)
			{
				flower.water = flower.MaxWater;
			}

			// Only living stages, from Sprout up to but not including Dead, shake. A flower
			// that is already shaking is not restarted.
			if (!flower.IsShaking && flower.status >= GardenFlower.Status.Sprout && 
                flower.status < GardenFlower.Status.Dead)
		    {
				// 50/50 chance the flower shakes non/clockwise
				Random rand = new Random();
				// Even draws shake one way and odd draws the other; the sign scales the rotation
				// in DrawFlower.
				flower.shakeDirection = ((rand.Next() % 2) == 0) ? 1 : -1;

				flower.shakeTimeRemaining = shakeDuration;
			}

			// A can that is already pouring keeps its progress, so watering several flowers in one
			// drag does not restart it.
			if (waterCanProgressRemaining <= float.Epsilon)
            {
				waterCanProgressRemaining = 1f;
				waterCanWorldPosition = flower.position.ToVector2();
			}

			GardenUI.RefreshSelectedFlowerUI();
		}

		/// <summary>
		/// Starts pulling up a planted flower: it is unburied at once, its planting throw is
		/// cancelled, and the pull-up timer and dig sound begin. Unplanted or null flowers are
		/// ignored.
		/// </summary>
		public static void PullUp(GardenFlower flower)
        {
            if (flower == null)
			{
				return;
			}

            if (flower.IsPlanted)
            {
				flower.isBuried = false;
				flower.plantingTimeRemaining = 0f;
				flower.pullupTimeRemaining = throwDuration;
				Sound.Play(digSound, 1f, 0f, 0f);

				if (!flower.IsWeed)
				{
					// For non-weeds the icon's local bounds are squashed to the band from -1 to 0
					// and the inventory button is hidden until UpdateFlowerAnimations shows it
					// again when the throw ends.
					FloatRectangle bounds = flower.inventoryButtonIcon.LocalBounds;
					bounds.corner0.Y = -1f;
					bounds.corner1.Y = 0f;
					flower.inventoryButtonIcon.LocalBounds = bounds;
					flower.inventoryButton.Hide();

					GardenUI.RefreshInventoryList();
				}

				// Deselect it if it was selected
				if (flower == selectedFlower)
                {
                    // A selected weed is deselected, since it does not return to the inventory; a
                    // selected regular flower stays selected and its panel is refreshed.
                    if (flower.IsWeed)
                    {
						SelectFlower(null);
                    }
                    else
                    {
						GardenUI.RefreshSelectedFlowerUI();
					}
				}
			}
        }

        /// <summary>
        /// Advances the day for every flower and discards the summary flags.
        /// </summary>
        public static void TickDayComplete()
        {
            bool anyDied, anyBloomed, anySprouted, anyNeedWater, anyWaiting, anyHappy;
            TickDayComplete(out anyDied, out anyBloomed, out anySprouted,
                out anyNeedWater, out anyWaiting, out anyHappy);
        }

        /// <summary>
        /// Every flower, weeds included, gets its daily tick; weeds are then left out of the
        /// summary flags.
        /// </summary>
        public static void TickDayComplete(out bool anyDied, out bool anyBloomed, out bool anySprouted,
            out bool anyNeedWater, out bool anyWaiting, out bool anyHappy)
        {
            anyDied = false;
            anyBloomed = false;
            anySprouted = false;
            anyNeedWater = false;
            anyWaiting = false;
            anyHappy = false;

			foreach (GardenFlower flower in allFlowers)
            {
				bool died, bloomed, sprouted, needsWater;
				flower.TickDayComplete(out died, out bloomed, out sprouted, out needsWater);

				if (flower.IsWeed)
				{
					// Don't include these
					continue;
				}

                anyDied |= died;
                anyBloomed |= bloomed;
                anySprouted |= sprouted;
                anyNeedWater |= needsWater;
                // Waiting means owned, not in the garden and not dead, the same rule GetUnplanted
                // counts; happy means currently at Bloom.
                anyWaiting |= (!flower.IsPlanted && flower.status != GardenFlower.Status.Unaquired &&
                    flower.status != GardenFlower.Status.Dead);
                anyHappy |= (flower.status == GardenFlower.Status.Bloom);
            }

            Bravelix.stateModifiedSinceSave = true;
        }

        /// <summary>
        /// Counts owned flowers that are neither in the garden nor dead, weeds included.
        /// </summary>
        public static int GetUnplanted()
        {
            return allFlowers.Where(f => !f.IsPlanted && f.status != GardenFlower.Status.Unaquired &&
                f.status != GardenFlower.Status.Dead).Count();
		}

		/// <summary>
		/// Counts planted, living flowers whose water is below their maximum.
		/// </summary>
		public static int GetUnwatered()
        {
            return allFlowers.Where(f => f.IsPlanted && f.water < f.MaxWater && !f.IsDead).Count();
		}

		#endregion

		/// <summary>
		/// Paints the backdrop as layered tile maps: bricks, siding above them, grass-top and
		/// grass, then the garden's soil strip, side edges and front edge. Each layer gets a larger
		/// depth constant from 0.001 to 0.007, and the front edge gets a computed depth. The outer
		/// layers cover the garden bounds grown by their larger dimension.
		/// </summary>
		public static void DrawBackground()
		{
			float unitGardenZoom = 0.5f;
			FloatRectangle unitGardenBounds = GetHexMapWorldBounds().ToFloatRectangle();
			unitGardenBounds.corner0.X -= Hexy.hexWidthTiles / 2;

			FloatRectangle potentialBounds = unitGardenBounds;
			potentialBounds.ExpandBy(Math.Max(potentialBounds.Width, potentialBounds.Height), true);

			// BRICK DRAW
			float brickZoom = 0.75f;
			Vector2 fullBrickDimensionsPixel = brickTexture.texture.Bounds.corner1 * brickZoom;
			Vector2 brickDimensionsWorld = Camera.ViewOffsetNoZoomToWorldXyOffset(fullBrickDimensionsPixel);

			FloatRectangle definedBrickRect = potentialBounds;
			// The brick band runs from -2 to +1 brick heights, so three rows each one brick high.
			definedBrickRect.corner0.Y = -2f*brickDimensionsWorld.Y;
			definedBrickRect.corner1.Y = brickDimensionsWorld.Y;
			for (int row = 0; row < 3; ++row)
			{
				FloatRectangle rowBounds = definedBrickRect;
				rowBounds.corner0.Y += row * brickDimensionsWorld.Y;
				rowBounds.corner1.Y = rowBounds.corner0.Y + brickDimensionsWorld.Y;

				// Staggers brick rows by fractions of a brick width: row 0 shifts by +0.125, row 1
				// by -0.25 and row 2 by -0.375.
				rowBounds.Offset((row % 4) * brickDimensionsWorld.X * -0.25f +
                    (((row % 2) == 0) ? brickDimensionsWorld.X * 0.125f : 0f), 0f);

				DrawTileMap(brickTexture, Vector3.FromXyAndZ(rowBounds.corner0, 0f),
					rowBounds.corner1 - rowBounds.corner0, brickZoom, 0.001f, 0f, 0f, 0f);
			}

			// SIDING DRAW
			float sidingZoom = 0.5f;
			FloatRectangle definedSidingRect = potentialBounds;

			Vector2 sidingTileDimsWorld = Camera.ViewOffsetNoZoomToWorldXyOffset(
				sidingTexture.texture.Bounds.corner1 * sidingZoom);

			// Siding ends a quarter brick height past the brick band's Top, and its height is
			// rounded to whole tile rows; for example 5.4 tile heights becomes 5 rows. The bottom
			// is then extended by half a tile, and rows overlap by 0.2 with a small depth step per
			// row.
			definedSidingRect.corner1.Y = definedBrickRect.Top + brickDimensionsWorld.Y * 0.25f;
			int numSidingRows = TheMath.FloatToInt(definedSidingRect.Height / sidingTileDimsWorld.Y, FloatToIntConversion.Round);
			definedSidingRect.corner0.Y = definedSidingRect.corner1.Y - (sidingTileDimsWorld.Y * numSidingRows);
			definedSidingRect.corner1.Y += sidingTileDimsWorld.Y * 0.5f;
			DrawTileMap(sidingTexture, Vector3.FromXyAndZ(definedSidingRect.corner0, 0f),
				definedSidingRect.corner1 - definedSidingRect.corner0, sidingZoom, 0.002f, 0f, 0.2f, -0.00001f);


			// GRASSTOP DRAW
			float grassTopZoom = 0.75f;
			Vector2 grassTopDimsWorld = Camera.ViewOffsetNoZoomToWorldXyOffset(
				grassTopTexture.texture.Bounds.corner1*grassTopZoom);

			FloatRectangle definedGrassTop = potentialBounds;
			// Grass-top fills one tile height starting at Y 0, and plain grass fills from there to
			// the bottom of the expanded area.
			definedGrassTop.corner0.Y = 0f;
			definedGrassTop.corner1.Y = grassTopDimsWorld.Y;
			DrawTileMap(grassTopTexture, Vector3.FromXyAndZ(definedGrassTop.corner0, 0f),
				definedGrassTop.corner1 - definedGrassTop.corner0, grassTopZoom, 0.003f, 0f, 0f, 0f);

			// GRASS DRAW
			FloatRectangle definedGrass = potentialBounds;
			definedGrass.corner0.Y = definedGrassTop.corner1.Y;
			DrawTileMap(grassTexture, Vector3.FromXyAndZ(definedGrass.corner0, 0f),
				definedGrass.corner1 - definedGrass.corner0, grassTopZoom, 0.004f, 0f, 0f, 0f);

			// SOILTOP DRAW
			Vector2 soilTopDimsWorld = Camera.ViewOffsetNoZoomToWorldXyOffset(soilTopTexture.texture.Bounds.corner1*unitGardenZoom);
			// The soil strip covers only the garden's own bounds and is one soil tile high.
			FloatRectangle definedSoilTop = unitGardenBounds;
			definedSoilTop.corner1.Y = definedSoilTop.corner0.Y + soilTopDimsWorld.Y;
			DrawTileMap(soilTopTexture, Vector3.FromXyAndZ(definedSoilTop.corner0, 0f),
				definedSoilTop.corner1 - definedSoilTop.corner0, unitGardenZoom, 0.005f);


			// EDGE DRAW
			Vector2 edgeTileDimsWorld = Camera.ViewOffsetNoZoomToWorldXyOffset(
                edgeSideTexture.texture.Bounds.corner1*unitGardenZoom);

			// Side edges start a tenth of a tile above the soil and sit a tenth of a tile outside
			// the left side and 0.9 of a tile in from the right side, with rows overlapping by a
			// third.
			FloatRectangle definedEdge = definedSoilTop;
			definedEdge.corner0.Y -= edgeTileDimsWorld.Y*0.1f;
			definedEdge.corner0.X = definedSoilTop.Left - edgeTileDimsWorld.X * 0.1f;
			definedEdge.corner1.X = definedEdge.corner0.X + edgeTileDimsWorld.X;
			DrawTileMap(edgeSideTexture, Vector3.FromXyAndZ(definedEdge.corner0, 0f),
				definedEdge.corner1 - definedEdge.corner0, unitGardenZoom, 0.007f, 0f, 0.33f, 0.0001f);

			definedEdge.corner0.X = definedSoilTop.Right - edgeTileDimsWorld.X * 0.9f;
			definedEdge.corner1.X = definedEdge.corner0.X + edgeTileDimsWorld.X;
			DrawTileMap(edgeSideTexture, Vector3.FromXyAndZ(definedEdge.corner0, 0f),
				definedEdge.corner1 - definedEdge.corner0, unitGardenZoom, 0.007f, 0f, 0.33f, 0.0001f);

			// FRONTEDGE DRAW
			Vector2 edgeFrontTileDimsWorld = Camera.ViewOffsetNoZoomToWorldXyOffset(
				edgeFrontTexture.texture.Bounds.corner1*unitGardenZoom);

			FloatRectangle definedFront = unitGardenBounds;
			// The front edge is centred on the soil strip's Bottom, widened past both sides, and
			// its depth comes from its far corner one unit above the ground so it draws over the
			// flowers in front.
			definedFront.corner0.Y = definedSoilTop.Bottom - edgeFrontTileDimsWorld.Y*0.5f;
			definedFront.corner1.Y = definedFront.corner0.Y + edgeFrontTileDimsWorld.Y;
			definedFront.corner0.X -= edgeTileDimsWorld.X * 0.25f;
			definedFront.corner1.X += edgeTileDimsWorld.X * 0.25f + edgeFrontTileDimsWorld.X*0.5f;

			float overlapZ = 1f;
			float depth = Camera.WorldToDrawDepth(Vector3.FromXyAndZ(definedFront.corner1, overlapZ));

			DrawTileMap(edgeFrontTexture, Vector3.FromXyAndZ(definedFront.corner0, 0f),
				definedFront.corner1 - definedFront.corner0, unitGardenZoom, depth, 0.03f, 0f, 0.0001f);
		}

		/// <summary>
		/// Covers a world rectangle with a repeated tile. The tile count per axis is the rectangle
		/// size over the tile size reduced by the overlap fraction, rounded; for example a width of
		/// 10 with tile width 2 gives 5 tiles, or 10 / 1.6 = 6.25 rounded to 6 with 0.2 overlap.
		/// </summary>
		public static void DrawTileMap(Image tileTexture, Vector3 topLeftWorld, Vector2 worldDimXY, float scale, float depth,
			float overlapX = 0f, float overlapY = 0f, float overlapDepthInc = 0f)
		{
			FloatRectangle texBounds = tileTexture.texture.Bounds;
			Vector2 texDimsPixel = texBounds.corner1*scale;
			Vector2 texDimsPixelZoomed = texDimsPixel * Camera.Zoom;

			// Compute tiles in viewspace
			Vector2 texDims = Camera.ViewOffsetNoZoomToWorldXyOffset(texDimsPixel);

			Color color = isNight ? TheMath.Vector3ToColor(TheGaryverse.nightColorScale) : Color.White;

			int numTilesHorz = TheMath.FloatToInt(worldDimXY.X/((1f-overlapX)*texDims.X), FloatToIntConversion.Round);
			int numTilesVert = TheMath.FloatToInt(worldDimXY.Y/((1f-overlapY)*texDims.Y), FloatToIntConversion.Round);

			Vector2 worldDimsViewZoomed = Camera.WorldOffsetToViewNoZoom(Vector3.FromXyAndZ(worldDimXY, 0f)) * Camera.Zoom;
			Vector2 pixelTopLeft = Camera.WorldToPixel(topLeftWorld);
			Vector2 curV = pixelTopLeft;
			float right = pixelTopLeft.X + worldDimsViewZoomed.X;
			float bottom = pixelTopLeft.Y + worldDimsViewZoomed.Y;

            bool hasOverlapX = overlapX > float.Epsilon;
			for (int y = 0; y < numTilesVert; ++y)
			{
				for (int x = 0; x < numTilesHorz; ++x)
				{
					// The left and top edges are floored to whole pixels, so neighbouring tiles
					// meet without a sub-pixel seam.
					FloatRectangle thisDraw = new FloatRectangle(IntVector2.FromVector2(curV, FloatToIntConversion.Floor).ToVector2(), curV + texDimsPixelZoomed);
					FloatRectangle thisTex = texBounds;

					bool skip = false;
					// A tile crossing the right or bottom edge is cropped by shrinking the source
					// rectangle in proportion; with 16 of 64 pixels left, the source width is
					// scaled by 0.25. When that axis overlaps, the cropped tile is skipped
					// instead.
					if (thisDraw.corner1.X > right)
					{
						thisTex.corner1.X *= (right - thisDraw.corner0.X) / (thisDraw.Width);
						thisDraw.corner1.X = right;
						skip |= hasOverlapX; // Don't draw up/down without a full pass
					}

					if (thisDraw.corner1.Y > bottom)
					{
						thisTex.corner1.Y *= (bottom - thisDraw.corner0.Y) / (thisDraw.Height);
						thisDraw.corner1.Y = bottom;

						// Don't draw left/right without a full pass
						// Since this is the farthest down it loops this effectively skips drawing the incomplete bottom row
						skip = skip || (overlapY > float.Epsilon);
					}

					if (!skip)
					{
						World.spriteBatch.DrawTexture2D(tileTexture.texture, thisDraw, thisTex, color, depth);
					}

					// Update depth
					if (hasOverlapX)
					{
						depth += overlapDepthInc;
					}

					curV.X += texDimsPixelZoomed.X * (1f - overlapX);
				}

				curV.Y += texDimsPixelZoomed.Y * (1f - overlapY);
				curV.X = pixelTopLeft.X;
				if (overlapY > float.Epsilon)
				{
					// Since loop starts at 0, will have overlapped the first row by this point
					depth += overlapDepthInc;
				}
			}
		}

		/// <summary>
		/// Runs the can's progress and sound. While the mouse is held the can follows it and
		/// progress eases to 0.5, the pouring pose, moving 1/0.5 per second; at 60 fps it goes from
		/// 1 to 0.5 in 15 frames. When released, progress drains to 0 at the same rate.
		/// </summary>
		private static void UpdateWateringCan()
        {
            float secondsToUse = shakeDuration;
            if (waterCanProgressRemaining > 0f)
			{
                float lerpInc = Game.FrameDeltaTime / secondsToUse;
                
                if (Mouse.LBHeld())
				{
                    Vector2 worldUnitPos = Camera.PixelToWorld(Mouse.pos, 0f).GetXy();
                    // Keeps the can at least half a hex height past the garden's Top edge.
                    worldUnitPos.Y = Math.Max(worldUnitPos.Y, GetHexMapWorldBounds().Top + Hexy.hexHeightTiles / 2);

					waterCanWorldPosition = worldUnitPos;
					if (waterCanProgressRemaining < 0.5f)
					{
                        waterCanProgressRemaining = Math.Min(0.5f, waterCanProgressRemaining + lerpInc);
                    }
					else
					{
						waterCanProgressRemaining = Math.Max(0.5f, waterCanProgressRemaining - lerpInc);
                    }

                    // A flower that is still shaking is skipped, so holding the can over it does
                    // not restart its shake every frame.
                    if (mouseOverFlower != null && !mouseOverFlower.IsShaking)
                    {
						WaterFlower(mouseOverFlower);
                    }

                }
				else
				{
					waterCanProgressRemaining = Math.Max(0f, waterCanProgressRemaining - Game.FrameDeltaTime / secondsToUse);
				}


                // Watering sound is loudest mid-pour
				float lerp = 1f - TheMath.Limit(Math.Abs(0.5f - waterCanProgressRemaining) / 0.5f, 0f, 1f);

                // The sound instance is created on the first active frame and only its volume
                // changes after that; it is stopped once progress reaches 0.
                if (wateringSoundInstance == null)
                {
					wateringSoundInstance = Sound.PlayAndKeepInstance(wateringSound, lerp, 0f, 0f, true);
				}
				else
				{
					wateringSoundInstance.Volume = lerp;
				}
			}
			else if (wateringSoundInstance != null)
			{
				Sound.StopAndRelease(ref wateringSoundInstance);
            }
		}

		/// <summary>
		/// Draws the can only while active, five units above the ground, at half texture size times
		/// camera zoom and at depth 0.95.
		/// </summary>
		private static void DrawWateringCan()
        {
			if (waterCanProgressRemaining > 0f)
			{
                float startRotation = -0.25f * (float)Math.PI;
                float oscillate = -0.1f * (float)Math.PI;

                // The tilt starts at -π/4 and swings by -0.1π times sin(progress·π), reaching
                // -0.35π at progress 0.5.
                float rotation = startRotation + oscillate * (float)Math.Sin(waterCanProgressRemaining*Math.PI);

				Vector3 canWorldPos = Vector3.FromXyAndZ(waterCanWorldPosition, 5f);
				float zoom = 0.5f;

				FloatRectangle canTex = waterCanTexture.texture.Bounds;

                FloatRectangle screenBounds = canTex;
                screenBounds.corner1 *= zoom*Camera.Zoom;

				Vector2 screenPos = Camera.WorldToPixel(canWorldPos);
				// The can's bottom-left corner sits at the projected point; it is then shifted by
				// the pivot scaled to draw size for the rotated draw.
				screenBounds.Offset(screenPos + new Vector2(0f, -screenBounds.Height));

                // Fades in while progress drops from 1 to 0.8 and out below 0.2; at progress 0.9
                // the alpha is 0.5.
                float alpha = 1f;
                if (waterCanProgressRemaining > 0.8f)
                {
					alpha = (1f - waterCanProgressRemaining) / 0.2f;
                }
                else if (waterCanProgressRemaining < 0.2f)
                {
                    alpha = (waterCanProgressRemaining) / 0.2f;
                }

				Vector3 lightColorScale = isNight ? TheGaryverse.nightColorScale : new Vector3(1f, 1f, 1f);
				Color col = new Color(
					lightColorScale.X, lightColorScale.Y,
					lightColorScale.Z, alpha);

				float atDepth = 0.95f;
				Vector2 pivot = canTex.Center;
				screenBounds.Offset(pivot*(zoom * Camera.Zoom));
				World.spriteBatch.DrawTexture2DRotated(waterCanTexture.texture, screenBounds,
					canTex, col, atDepth, pivot, rotation);
			}
		}

		#region Fade to reveal

		/// <summary>
		/// Opens a fade-to-reveal pass for this Draw by clearing the pending rectangle, depth and
		/// flower.
		/// </summary>
		public static void BeginSetFadeToReveal()
		{
			pendingFadeToRevealRect = FloatRectangle.Zero;
            pendingFadeToRevealDepth = 0f;
			pendingFadeToRevealFlower = null;
        }

        /// <summary>
        /// Commits the values from the last SetFadeToReveal call of this pass, or the cleared
        /// values if there was none, and clears the pending set again.
        /// </summary>
        public static void EndSetFadeToReveal()
		{
            fadeToRevealRect = pendingFadeToRevealRect;
            fadeToRevealDepth = pendingFadeToRevealDepth;
            fadeToRevealFlower = pendingFadeToRevealFlower;

            pendingFadeToRevealRect = FloatRectangle.Zero;
            pendingFadeToRevealDepth = 0f;
			pendingFadeToRevealFlower = null;
			pendingFadeToRevealFlower= null;
        }

        /// <summary>
        /// Records a reveal request for this pass; a later call in the same pass replaces it,
        /// without any depth comparison.
        /// </summary>
        public static void SetFadeToReveal(GardenFlower flower, FloatRectangle screenRect, float depth)
		{
			pendingFadeToRevealRect = screenRect;
			pendingFadeToRevealDepth = depth;
			pendingFadeToRevealFlower = flower;
		}

		#endregion
	}
}
