/*
 * Runs the pocket bar, which is a right-to-left GUI list of item icons near the lower-right,
 * together with a status panel and an invisible solid element that blocks mouse input behind the
 * bar. Init must run first because it builds every element that the other methods use. Enable
 * attaches the bar to GUI.root and acquires the reveal sound; Disable detaches the bar, clears
 * icon opacity and releases the sound. RefreshContents decides from story progress which icons
 * belong in the pocket and resizes the blocker. Update runs each frame: it fades icons in while
 * the mouse is over the bar or a forced-show timer runs, fades them out otherwise, and enlarges a
 * hovered icon.
 */
using Clunky;
using System;
using System.Collections.Generic;
using System.Linq;
using System.CodeDom.Compiler;
using System.IO;

namespace TheGame
{
	public static class GarysPockets
	{
		public static void Init()
		{
			pocketIcons = new List<PocketIcon>();

			guiList = new GUIList();
			guiList.align = GUIList.LayoutAlign.RightToLeft;
			guiList.LocalBounds = new FloatRectangle(0.9f, 0.9f, 0.05f, 0.05f);
			guiList.fitInside = false;
			guiList.firstIsContainer = false;
			guiList.localLayer = 0.2f;
			// The bar starts hidden; only Update shows it.
			guiList.Hide();

			pocketIcons = new List<PocketIcon>();

			portraitIcon = new PortraitIcon();

			songKeyIcon = new PocketIcon(Path.Combine("Image", "house", "songKey"), null);
			augurEggIcon = new AugurEggIcon();
			// The king toy has a second image path, while the song key passes null.
			kingToyIcon = new PocketIcon(Path.Combine("Image", "house", "kingToy"), Path.Combine("Image", "house", "kingToyBottom"));

			statusPanel = new GUIPanel();
			statusPanel.LocalBounds = new FloatRectangle(0.4f, 0.6f, 0.2f, 0.15f);
			statusPanel.localLayer = 0.6f;
			statusPanel.panelArt = FightyUI.parchmentPanel;

			GUIText statusHeaderText = new GUIText("Status");
			statusHeaderText.panelArt = null;
			statusHeaderText.hasBackground = false;
			statusHeaderText.localLayer = 0.01f;
			statusHeaderText.color = new Color(0f, 0f, 0f, 0.5f);
			statusHeaderText.LocalBounds = new FloatRectangle(0.15f, 0.15f, 0.7f, 0.7f);
			statusHeaderText.marginWidth = 0f;
			statusHeaderText.alignX = GUIText.AlignX.Left;
			statusHeaderText.alignY = GUIText.AlignY.Top;
			statusHeaderText.font = FightyUI.labelFont;
			statusPanel.Adopt(statusHeaderText);

			statusList = new GUIList();
			statusList.LocalBounds = new FloatRectangle(0.1f, 0.35f, 0.8f, 0.12f);
			statusList.align = GUIList.LayoutAlign.TopToBottom;
			statusList.firstIsContainer = false;
			statusList.fitInside = false;
			statusPanel.Adopt(statusList);

			statusTextMotivation = new GUIText("");
			statusTextMotivation.hasBackground = false;
			statusTextTimeCrystals = new GUIText("");
			statusTextTimeCrystals.hasBackground = false;
			statusTextDays = new GUIText("");
			statusTextDays.hasBackground = false;

			mouseBlocker = new GUIElement();
			mouseBlocker.IsSolid = true;
			mouseBlocker.localLayer = 0f;
			// The blocker begins at 0.89 down the screen and extends past the right edge;
			// RefreshMouseBlocker recomputes its left edge.
			mouseBlocker.LocalBounds = new FloatRectangle(0f, 0.89f, 1.1f, 0.21f);

			ShowPocketItemState.Init();

			// The portrait goes into the pocket at startup, and Clear never removes it.
			portraitIcon.LoadToPocket();
		}

		public static bool CanClickAnyIcons
		{
			get
			{
				// Icons are clickable only while no script routine is active.
				return Script.activeRoutineIter == null;
			}
		}

		public static void Enable()
		{
			// This guard stops repeated Enable calls from adopting the bar twice.
			if (guiList.Mama == null)
			{
				GUI.root.Adopt(guiList);
			}
			if (revealSound == null)
			{
				revealSound = SoundEffectDepot.AcquireSound(Path.Combine("fight", "parry1"));
			}
			RefreshContents();
			forceShowTimeRemaining = 0f;
			portraitIcon.motivationText.text = Bravelix.motivation.ToString();
			portraitIcon.motivationText.Show();
		}

		public static void Disable()
		{
			HideStatusPanel();
			if (guiList.Mama != null)
			{
				GUI.root.Disown(guiList);
				if (mouseBlocker.Mama != null)
				{
					GUI.root.Disown(mouseBlocker);
				}
				guiList.Hide();
				// Opacity is reset to 0 so the next reveal fades in from fully transparent.
				foreach (GUIElement element in guiList.Babies)
				{
					GUIImage image = element as GUIImage;
					if (image != null)
					{
						image.opacity = 0f;
					}
				}
			}
			if (revealSound != null)
			{
				SoundEffectDepot.ReleaseSound(ref revealSound);
			}
		}

		public static void RefreshContents()
		{
			// The song key is present from GotSongKey up to, but not including,
			// JumboRealLifeIntro; the king toy follows the same pattern with its own bounds.
			songKeyIcon.SetLoadedInPocket(Bravelix.progress >= Bravelix.StoryProgress.GotSongKey && Winkali.progress < Winkali.StoryProgress.JumboRealLifeIntro);
			// The augur egg shows only when a map is loaded, that map is not real life, and
			// progress has reached GotAugerEgg.
			augurEggIcon.SetLoadedInPocket(Map.theMap != null && !Bravelix.IsMapRealLife(Map.theMap.fileLocation) && Winkali.progress >= Winkali.StoryProgress.GotAugerEgg);
			kingToyIcon.SetLoadedInPocket(Bravelix.progress >= Bravelix.StoryProgress.FoundKingToy && Winkali.progress < Winkali.StoryProgress.RevealedKing);
			RefreshMouseBlocker();
			// AugurEgg stays loaded while its icon is in the bar or while the market2 map is
			// loaded.
			if (augurEggIcon.image.Mama != null || Map.IsLoaded("market2"))
			{
				AugurEgg.Load();
			}
			else
			{
				AugurEgg.Unload();
			}
		}

		public static void RefreshMouseBlocker()
		{
			if (guiList.Mama != null && guiList.BabyCount > 0)
			{
				if (mouseBlocker.Mama == null)
				{
					// Detaching and re-adopting the bar places it after the blocker among the
					// root's children.
					GUI.root.Disown(guiList);
					GUI.root.Adopt(mouseBlocker);
					GUI.root.Adopt(guiList);
				}
				float width = TheGraphics.ViewportBounds.Width;
				float x = width;
				foreach (GUIElement element in guiList.Babies)
				{
					// The blocker's left edge is the leftmost icon edge minus 50, capped at the
					// viewport width. For example, with a width of 1280 and icon lefts of 1100 and
					// 1180, x is 1050 and corner0.X is about 0.82.
					x = Math.Min(x, element.ComputeBounds().Left - 50f);
				}
				FloatRectangle bounds = mouseBlocker.LocalBounds;
				bounds.corner0.X = x / width;
				mouseBlocker.LocalBounds = bounds;
			}
			else if (mouseBlocker.Mama != null)
			{
				GUI.root.Disown(mouseBlocker);
			}
		}

		public static void Clear()
		{
			HideStatusPanel();
			foreach (PocketIcon item in pocketIcons)
			{
				// The portrait is skipped, so Clear removes only item icons.
				if (item != portraitIcon)
				{
					item.UnloadFromPocket();
				}
			}
			if (mouseBlocker.Mama != null)
			{
				GUI.root.Disown(mouseBlocker);
			}
		}

		public static void Update()
		{
			if (Script.activeRoutineIter == null)
			{
				// The status panel lasts only while a script is active and is hidden on the first
				// frame with none.
				HideStatusPanel();
			}
			if (portraitIcon.motivationText.IsShown)
			{
				// The text's alpha tracks the portrait's opacity: an opacity of 0.5 gives an alpha
				// of 127.
				portraitIcon.motivationText.color.A =
				portraitIcon.motivationText.shadowColor.A =
					(byte)((portraitIcon.image.opacity) * 255f);
				portraitIcon.motivationText.text = Bravelix.motivation.ToString();
			}
			if (guiList.Mama == null)
			{
				// While the bar is detached, the hover state and the timer are zeroed.
				isMouseOverBar = false;
				forceShowTimeRemaining = 0f;
				return;
			}
			FloatRectangle bounds = guiList.ComputeBounds();
			FloatRectangle viewportBounds = TheGraphics.ViewportBounds.ToFloatRectangle();
			viewportBounds.ExpandBy(2f, true);
			float top = bounds.Top;
			if (isMouseOverBar)
			{
				// Once the mouse is over the bar, the hover threshold moves up 10, so small
				// movements at the edge don't toggle the bar.
				top -= 10f;
			}
			// Hovering counts only with game focus, at least one icon, the mouse in the expanded
			// viewport, no script running, no dialog showing and no movement input held.
			bool hasFocus = Game.HasFocus && guiList.BabyCount > 0 && Intersect.PointRectangle(Mouse.pos, viewportBounds)
				&& Script.activeRoutineIter == null && !Dialog.IsShowingAnything && (Player.ThePlayer == null || !Player.ThePlayer.isMoveInputPressed);
			isMouseOverBar = hasFocus
				&& (Mouse.pos.Y >= top);
			forceShowTimeRemaining = Math.Max(0f, forceShowTimeRemaining - Game.FrameDeltaTime);
			if (isMouseOverBar || forceShowTimeRemaining > float.Epsilon)
			{
				guiList.Show();
				// With revealTime 0.33 and a frame delta of 1/60, each frame adds about 0.05, so a
				// full fade takes about 20 frames.
				float deltaOpacity = Game.FrameDeltaTime / revealTime;
				foreach (GUIElement element in guiList.Babies)
				{
					GUIImage image = element as GUIImage;
					if (image != null)
					{
						image.opacity = (image.opacity + deltaOpacity).Limit(0f, 1f);
					}
				}
			}
			else if (guiList.IsShown)
			{
				float deltaOpacity = Game.FrameDeltaTime / revealTime;
				bool hadFullOpacity = false;
				foreach (GUIElement element in guiList.Babies)
				{
					GUIImage image = element as GUIImage;
					if (image != null)
					{
						image.opacity = (image.opacity - deltaOpacity).Limit(0f, 1f);
						// hadFullOpacity ends up true if any image is still above 0, so the bar
						// hides only once every image has reached 0.
						hadFullOpacity = hadFullOpacity || image.opacity > 0f;
					}
				}
				if (!hadFullOpacity)
				{
					guiList.Hide();
				}
			}
			if (hasFocus && guiList.IsShown)
			{
				float scale = 1.1f;
				foreach (GUIElement element in guiList.Babies)
				{
					GUIImage image = element as GUIImage;
					if (image != null)
					{
						GUIButton button = image.Babies.FirstOrDefault() as GUIButton;
						// The portrait's base scale is 0.5, so when hovered it becomes 0.55 while
						// other icons become 1.1.
						float innerScale = (image == portraitIcon.image ? 0.5f : 1f);
						// Hover is tested on the image's first child, and only when that child is
						// a GUIButton.
						if (button != null && button.IsMouseOver)
						{
							image.scaleX = image.scaleY = scale * innerScale;
						}
						else
						{
							image.scaleX = image.scaleY = innerScale;
						}
					}
				}
			}
		}

		public static void SetHasElement(GUIElement element, bool value)
		{
			if (value)
			{
				// Adoption happens only for an unparented element, which starts at opacity 0 so
				// that Update fades it in.
				if (element.Mama == null)
				{
					GUIImage image = element as GUIImage;
					if (image != null)
					{
						image.opacity = 0f;
					}
					guiList.Adopt(element);
				}
			}
			else
			{
				guiList.Disown(element);
				GUIImage image = element as GUIImage;
				// Removing an element also releases its image through ImageDepot.
				if (image != null && image.image != null)
				{
					ImageDepot.ReleaseImage(ref image.image);
				}
			}
		}

		public static bool IsShowingPocketItem
		{
			get
			{
				return ShowPocketItemState.inst.IsOnStack || EggGameState.inst.IsOnStack;
			}
		}

		public static void ShowStatusPanel()
		{
			Player player = Player.ThePlayer;
			// The panel is only shown for the Bravelix player, and only once per showing.
			if (statusPanel.Mama == null && player != null && player.IsSpawned && player.name == "Bravelix")
			{
				// The list is emptied and then refilled in a fixed order: motivation, time
				// crystals, days.
				statusList.ForceDisownAll();
				statusTextMotivation.text = Bravelix.motivation + " Motivation";
				statusList.Adopt(statusTextMotivation);
				statusList.Adopt(statusTextTimeCrystals);
				int daysRemaining = 0;
				int currentIndex = 0;
				BravelixDay today = Bravelix.GetCurrentDay();
				if (today != null)
				{
					// When today is null or not found in the array, the index falls back to 0.
					// With 10 days and today at index 3, daysRemaining is 10 - 3 - 1 = 6.
					currentIndex = Math.Max(Array.IndexOf(Bravelix.days, today), 0);
				}
				int lastIndex = Bravelix.days.Length;
				daysRemaining = lastIndex - currentIndex - 1;
				statusTextDays.text = daysRemaining + " days until the world ends";
				statusList.Adopt(statusTextDays);
				GUI.root.Adopt(statusPanel);
			}
		}

		public static void HideStatusPanel()
		{
			if (statusPanel.Mama != null)
			{
				GUI.root.Disown(statusPanel);
			}
		}

		public static GUIList guiList = null;
		public static GUIElement mouseBlocker = null;
		public static PortraitIcon portraitIcon = null;
		public static PocketIcon songKeyIcon = null;
		public static AugurEggIcon augurEggIcon = null;
		public static PocketIcon kingToyIcon = null;
		public static bool isMouseOverBar = false;
		public static readonly float revealTime = 0.33f;
		public static float forceShowTimeRemaining = 0f;
		public static GUIPanel statusPanel = null;
		public static GUIList statusList = null;
		public static GUIText statusTextMotivation = null;
		public static GUIText statusTextTimeCrystals = null;
		public static GUIText statusTextDays = null;
		public static SoundEffectContent revealSound = null;
		public static List<PocketIcon> pocketIcons = null;

		/// <summary>
		/// A coroutine: it yields 0 each frame until the dialog is continued, with SetupScene and
		/// CleanupScene around it.
		/// </summary>
		public static IEnumerable<int> ClickPortraitScript()
		{
			Player player = Player.ThePlayer;
			if (player != null)
			{
				Script.SetupScene();
				if (player.name == "Bravelix")
				{
					string hintText = BravelixTemplate.GetHint();
					if (hintText != null)
					{
						Dialog.SayAndContinue(player, "What was I doing again? Oh yeah...\n" + hintText);
					}
					else
					{
						Dialog.SayAndContinue(player, "What should I do right now? ...I'm not sure.");
					}
					while (Dialog.IsWaitingForContinue)
					{
						yield return 0;
					}
				}
				else
				{
					// Records whether the real-world font was already active, so the fantasy font
					// is restored afterwards only if it was not.
					bool wasRealWorldFont = Dialog.smallSpeakerFont == PlayGameState.speakFont;
					PlayGameState.SetRealWorldDialogFont();
					string hintText = BravelixTemplate.GetGameHint();
					if (hintText != null)
					{
						Dialog.SayByNameAndContinue("Bravelix", "What am I supposed to be doing in this game?\n" + hintText, Color.Magenta);
					}
					else
					{
						Dialog.SayByNameAndContinue("Bravelix", "What am I supposed to be doing in this game?\nI got no idea.\n" + hintText, Color.Magenta);
					}
					while (Dialog.IsWaitingForContinue)
					{
						yield return 0;
					}
					if (!wasRealWorldFont)
					{
						PlayGameState.SetFantasyDialogFont();
					}
				}
				Script.CleanupScene();
			}
		}

		public static void ForceShow(float duration)
		{
			// ForceShow only lengthens the timer: with 0.5 remaining, ForceShow(0.2) leaves it at
			// 0.5.
			forceShowTimeRemaining = Math.Max(forceShowTimeRemaining, duration);
		}
	}
}
