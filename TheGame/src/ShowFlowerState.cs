/*
 * Shows a full-screen overlay for one garden flower: its current-stage and bloom images, the icon
 * of its move and its description. These fade in over revealTime and fade out after a click.
 * MagicSprout and GiveSeed change the garden, queue a dialog line and call Show, which fills the
 * widgets through SetFlower and pushes the shared instance. Init must run first, because inst
 * starts null. OnStart attaches the widgets to the GUI root, zeroes their opacity, takes mouse
 * control and plays a sound. Update drives the fade and the dismissing click, and OnStop detaches
 * the widgets and releases the images and mouse.
 */
using Clunky;
using Color = Clunky.Color;

namespace TheGame
{
	public class ShowFlowerState : IGameState
	{
		public static ShowFlowerState inst = null;
		/// <summary>
		/// One duration serves for the fade-in, the fade-out and the minimum wait before a click
		/// can dismiss.
		/// </summary>
		private static readonly float revealTime = 0.5f;
		private static readonly FloatRectangle defaultBloomBounds = new FloatRectangle(0f, 0f, 1f, 1f);
		/// <summary>
		/// Local bounds covering the lower 0.4 of the parent, starting at y 0.6.
		/// </summary>
		private static readonly FloatRectangle defaultSproutBounds = new FloatRectangle(0f, 0.6f, 1f, 0.4f);

		public GardenFlower currentFlower = null;
		public GUIImage bloomImage, sproutImage;
		public GUIImage moveIconImage;
		public GUIText descriptionText;

		private bool hasTickedOnce = false;
		private double showItemTime = 0.0;
		private double hideItemTime = 0.0;
		private bool isClosing = false;

		public static void Init()
		{
			inst = new ShowFlowerState();
		}

		public ShowFlowerState()
		{
			bloomImage = new GUIImage();
			bloomImage.LocalBounds = defaultBloomBounds;
			bloomImage.resizeToFit = true;
			bloomImage.maintainAspectRatio = true;
			bloomImage.centerX = true;
			bloomImage.centerY = true;
			bloomImage.doNotExceedFullScale = true;
			bloomImage.localLayer = 0.1f;
			bloomImage.tint = Color.Black;

			sproutImage = new GUIImage();
			sproutImage.LocalBounds = defaultSproutBounds;
			sproutImage.resizeToFit = true;
			sproutImage.maintainAspectRatio = true;
			sproutImage.centerX = true;
			sproutImage.centerY = false;
			sproutImage.doNotExceedFullScale = true;
			sproutImage.localLayer = 0.2f;

			float iconWidthPct = 0.05f;
			float vPad = 0.03f;

			moveIconImage = new GUIImage();
			// The icon sits at x 0.33, width 0.05, pushed down by vPad to y 0.73 with height 0.22.
			// The text starts at x 0.38 with width 0.28, so the two sit side by side.
			moveIconImage.LocalBounds = new FloatRectangle(0.33f, 0.7f + vPad, iconWidthPct, 0.25f - vPad);
			moveIconImage.centerX = true;
			moveIconImage.centerY = false;
			moveIconImage.localLayer = 0.3f;
			moveIconImage.maintainAspectRatio = true;
			moveIconImage.resizeToFit = true;
			moveIconImage.doNotExceedFullScale = true;

			descriptionText = new GUIText("");
			descriptionText.alignX = GUIText.AlignX.Left;
			descriptionText.alignY = GUIText.AlignY.Top;
			descriptionText.localLayer = 0.4f;
			descriptionText.LocalBounds = new FloatRectangle(0.33f + iconWidthPct, 0.7f, 0.33f - iconWidthPct, 0.25f);
			descriptionText.hasBackground = false;
			descriptionText.color = Color.White;
		}

		public void SetFlower(GardenFlower flower)
		{
			currentFlower = flower;

			LoadImage(sproutImage, GardenFlower.GetImageLocation(flower.species, flower.status));
			LoadImage(bloomImage, GardenFlower.GetImageLocation(flower.species, GardenFlower.Status.Bloom));

			descriptionText.text = GardenUI.GetFullDescriptionForFlower(flower);

			// A flower with no move clears the icon rather than keeping the previous flower's.
			FightMove.UIHooks moveUI = currentFlower != null && currentFlower.move != null ? currentFlower.move.GetUIHooks() : null;
			moveIconImage.image = moveUI != null ? FightyUI.GetIconForMove(moveUI) : null;

			// A sprout keeps the lower, top-aligned bounds. Any other status uses the full bounds,
			// centered like the bloom image.
			if (flower.status == GardenFlower.Status.Sprout)
			{
				sproutImage.LocalBounds = defaultSproutBounds;
				sproutImage.centerY = false;
			}
			else
			{
				sproutImage.LocalBounds = defaultBloomBounds;
				sproutImage.centerY = true;
			}
		}

		private static void LoadImage(GUIImage image, string loc)
		{
			// The image is acquired, stored into the widget through SetImageRef, then the local
			// acquire is released. A null location clears the widget image, which is how OnStop
			// frees both images.
			Image img = loc != null ? ImageDepot.AcquireImage(loc) : null;
			ImageDepot.SetImageRef(ref image.image, img);
			if (img != null)
			{
				ImageDepot.ReleaseImage(ref img);
			}
		}

		public static void Show(GardenFlower flower)
		{
			inst.SetFlower(flower);
			Game.StartState(inst);
		}

		/// <summary>
		/// Growing or bloomed flowers are left untouched and no overlay is shown; a flower not yet
		/// owned, still a seed or dead sprouts.
		/// </summary>
		public static void MagicSprout(GardenFlower.Species species, bool fullBloomed = false)
		{
			GardenFlower flower = TheGarden.GetFlower(species);
			if (flower == null)
				return;
			if (flower.status > GardenFlower.Status.Seed && flower.status != GardenFlower.Status.Dead)
				return;

			// The dialog line and the overlay appear only if the garden reports that the sprouting
			// succeeded.
			if (TheGarden.SproutMagically(flower, fullBloomed))
			{
				if (!fullBloomed)
				{
					Dialog.SayAndContinue(null, "A thirsty " + flower.FlowerName + " emerges in the Sacred Garden.");
				}
				else
				{
					Dialog.SayAndContinue(null, "The Great Spirit of the " + flower.FlowerName + "\nbolts forth and blooms in the Sacred Garden!");
				}

				Show(flower);
			}
		}

		/// <summary>
		/// Same rule as MagicSprout, so a flower already growing is never reset to a seed.
		/// </summary>
		public static void GiveSeed(GardenFlower.Species species)
		{
			GardenFlower flower = TheGarden.GetFlower(species);
			if (flower == null)
				return;
			if (flower.status > GardenFlower.Status.Seed && flower.status != GardenFlower.Status.Dead)
				return;

			if (TheGarden.GiveFlower(species, GardenFlower.Status.Seed))
			{
				Dialog.SayAndContinue(null, "You got the " + flower.FlowerName + " seed.");

				Show(flower);
			}

		}

		public void Hide()
		{
			// Only the first call records the hide time, so repeated calls don't restart the
			// fade-out.
			if (!isClosing)
			{
				hideItemTime = Game.CurrentTime;
				isClosing = true;
			}
		}

		/// <summary>
		/// Starts at -1 and is passed by reference to the mouse acquire and release calls.
		/// </summary>
		private int mouseControlTicket = -1;

		#region Tree Stuff - util

		private static void SetParent(GUIElement baby, GUIElement mama)
		{
			// Returns early when already parented to mama. Otherwise the element is disowned by
			// its old parent before being adopted, and a null mama just detaches it.
			if (baby.Mama == mama)
				return;

			if (baby.Mama != null)
			{
				baby.Mama.Disown(baby);
			}

			if (mama != null)
			{
				mama.Adopt(baby);
			}
		}
		#endregion // Tree Stuff - util

		#region IGameState impl
		public override bool ShouldAllowDrawBeneath
		{
			get
			{
				// The play state beneath keeps drawing and updating while the overlay is up.
				return true;
			}
		}

		public override bool ShouldAllowUpdateBeneath
		{
			get
			{
				return true;
			}
		}

		public override void OnStart()
		{
			base.OnStart();

			SetParent(bloomImage, GUI.root);
			SetParent(sproutImage, GUI.root);
			SetParent(moveIconImage, GUI.root);
			SetParent(descriptionText, GUI.root);
			bloomImage.opacity = 0.0f;
			sproutImage.opacity = 0.0f;
			moveIconImage.opacity = 0.0f;
			// All widgets start fully transparent, so nothing shows at full opacity before the
			// first Update computes the fade.
			descriptionText.color.A = 0;
			Mouse.AcquireControl(ref mouseControlTicket);
			hasTickedOnce = false;
			isClosing = false;
			showItemTime = Game.CurrentTime;

			Sound.PlaySequence(TheGaryverse.gainedSomethingSequence);
		}

		public override void OnStop()
		{
			SetParent(descriptionText, null);
			SetParent(moveIconImage, null);
			SetParent(sproutImage, null);
			SetParent(bloomImage, null);

			LoadImage(sproutImage, null);
			LoadImage(bloomImage, null);
			Mouse.ReleaseControl(ref mouseControlTicket);
		}

		public override void Update()
		{
			base.Update();
			double currentTime = Game.CurrentTime;
			if (hasTickedOnce && !isClosing)
			{
				// - the mouse must be controlled by this state, and this state must be topmost
				// - clicks over the GUI are left to the GUI
				// - we wait till we've ticked once before looking for clicks, to make sure items are appearing & drawing nice
				if (Mouse.LBP() && Game.HasFocus
					&& Intersect.PointRectangle(Mouse.Position, TheGraphics.ViewportBounds)
					&& Mouse.HasControl(mouseControlTicket) && IsTopState
					&& !GUI.root.IsMouseOverDescendant
					&& currentTime > (showItemTime + revealTime))
				{
					this.Hide();
				}
			}
			
			// Worked example with revealTime 0.5: 0.25 after showing, fade is 0.5. If Hide ran 0.1
			// earlier, fade becomes 0.5 × (1 − 0.2) = 0.4, and the text alpha is (byte)(255 × 0.4)
			// = 102.
			float fade = TheMath.Limit((float)(currentTime - showItemTime) / revealTime, 0f, 1f);

			if (isClosing)
			{
				fade = fade * (1.0f - TheMath.Limit((float)(currentTime - hideItemTime) / revealTime, 0f, 1f));
			}

			bloomImage.opacity = fade;
			sproutImage.opacity = fade;
			moveIconImage.opacity = fade;
			descriptionText.color.A = (byte)(255f * fade);

			if (isClosing)
			{
				float close = (float)(currentTime - hideItemTime);
				// Once more than revealTime has passed since Hide, the fade has reached 0 and the
				// state removes itself.
				if (close > revealTime)
				{
					Game.StopState(this);
				}
			}

			// Set after the first pass, so clicks are only read from the next frame on.
			hasTickedOnce = true;
		}


		public override void Draw()
		{
			base.Draw();
			double currentTime = Game.CurrentTime;
			// Draw repeats the fade calculation from Update so the dark backdrop, at most 0.95
			// alpha, fades in step with the widgets.
			float fade = TheMath.Limit((float)(currentTime - showItemTime) / revealTime, 0f, 1f);

			if (isClosing)
			{
				fade = fade * (1.0f - TheMath.Limit((float)(currentTime - hideItemTime) / revealTime, 0f, 1f));
			}

			GUI.DrawRect(GUI.theSpriteBatch, TheGraphics.ViewportBounds.ToFloatRectangle(), new Color(0.1f, 0.1f, 0.1f, 0.95f * fade), 0.001f);
		}

		#endregion // IGameState impl
	}
}
