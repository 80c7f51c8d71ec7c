/*
 * Represents a pocket item as a GUI image that adopts a button with no text or panel art. Each
 * icon registers itself with GarysPockets on construction. LoadToPocket and UnloadFromPocket
 * acquire or release its images and add or remove it from the pocket display, and
 * SetLoadedInPocket picks between them. A click toggles the icon's shown state, after first
 * closing other showing icons.
 */
using Clunky;
using Microsoft.Xna.Framework.Audio;

namespace TheGame {
	public class PocketIcon {
		public GUIButton button;
		public GUIImage image;
		public Clunky.Image altImage;
		public string imageLocation;
		public string altImageLocation;

		public PocketIcon(string loc, string altLoc = null) {
			imageLocation = loc;
			altImageLocation = altLoc;
			image = new GUIImage();
			image.resizeToFit = true;
			image.maintainAspectRatio = true;
			image.centerX = true;
			image.centerY = true;
			image.opacity = 0f;
			button = new GUIButton("", OnClick, null, null);
			button.panelArt = null;
			image.Adopt(button);

			GarysPockets.pocketIcons.Add(this);
		}

		public virtual void LoadToPocket() {
			// The null checks mean a repeated load acquires nothing new.
			if (image.image == null && imageLocation != null) {
				image.image = Clunky.ImageDepot.AcquireImage(imageLocation);
			}

			if (altImage == null && altImageLocation != null) {
				altImage = Clunky.ImageDepot.AcquireImage(altImageLocation);
			}

			GarysPockets.SetHasElement(image, true);
		}

		public virtual void UnloadFromPocket() {
			if (image.image != null) {
				Clunky.ImageDepot.ReleaseImage(ref image.image);
			}
			if (altImage != null) {
				Clunky.ImageDepot.ReleaseImage(ref altImage);
			}
			GarysPockets.SetHasElement(image, false);
		}

		public void SetLoadedInPocket(bool shouldBeLoaded) {
			if (shouldBeLoaded) {
				LoadToPocket();
			}
			else {
				UnloadFromPocket();
			}
		}

		public void OnClick(ButtonInternal b) {
			// Every other showing icon is asked to stop. If any of them can't, this click changes
			// nothing for this icon, though the stoppable ones are still closed.
			if (!GarysPockets.CanClickAnyIcons) return;

			bool canClick = true;
			foreach (var pocketIcon in GarysPockets.pocketIcons) {
				if (pocketIcon != this && pocketIcon.IsShowingState) {
					if (pocketIcon.CanStopState) {
						pocketIcon.StopState();
					}
					else {
						canClick = false;
					}
				}
			}

			if (canClick) {
				if (IsShowingState) {
					if (CanStopState) {
						StopState();
					}
				}
				else if (CanStartState) {
					StartState();
				}
			}
		}

		public virtual bool CanStartState => true;
		public virtual bool CanStopState => true;
		/// <summary>
		/// Whether this icon is showing is judged by whether ShowPocketItemState is showing this
		/// icon's image.
		/// </summary>
		public virtual bool IsShowingState => ShowPocketItemState.IsShowing(image.image);

		public virtual void StartState() {
			ShowPocketItemState.Show(image.image, image.ComputeBounds(), altImage);
		}

		public virtual void StopState() {
			ShowPocketItemState.inst.Hide();
		}
	}
}
