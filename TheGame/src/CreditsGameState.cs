/*
 * Runs the credits screen as a game state drawn over whatever runs beneath it, in two modes chosen
 * by isEndOfGame. In the regular mode the credits fade in over revealTime, and a left click after
 * that fade calls Hide, which fades them out and stops the state. In end-of-game mode Update first
 * steps through the static character list, one entry per showCharacterDuration, and Draw shows
 * each entry's real-world and in-game names with sprites. After the last entry showTime is reset,
 * so the ordinary credits fade in. Init must run first, because it creates both the singleton and
 * that list.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using System.IO;
using System.Diagnostics.CodeAnalysis;

using Color = Clunky.Color;
using RenderTarget2D = Clunky.RenderTarget2D;
using Image = Clunky.Image;
using Animation = Clunky.Animation;
using Texture2D = Clunky.Texture2D;
using Sound = Clunky.Sound;
using SpriteFont = Clunky.SpriteFont;
using SpriteBatch = Clunky.SpriteBatch;
using Map = Clunky.Map;
using Script = Clunky.Script;
using Song = Clunky.Song;
using ImageDepot = Clunky.ImageDepot;
using Game = Clunky.Game;
using GUI = Clunky.GUI;
using AI = Clunky.AI;

using Keyboard = Clunky.Keyboard;
using Mouse = Clunky.Mouse;

using TheMath = Clunky.TheMath;
using TheGraphics = Clunky.TheGraphics;
using Intersect = Clunky.Intersect;

using IntVector2 = Clunky.IntVector2;
using IntRectangle = Clunky.IntRectangle;

using Vector2 = Clunky.Vector2;
using Vector3 = Clunky.Vector3;
using FloatRectangle = Clunky.FloatRectangle;

using IGameState = Clunky.IGameState;
using AnimDepot = Clunky.AnimDepot;
using Background = Clunky.Background;
using Thing = Clunky.Thing;
using Dude = Clunky.Dude;

namespace TheGame
{
	public class CreditsGameState : Clunky.IGameState
	{
		/// <summary>
		/// Show starts this instance, so Init must have run before Show is called.
		/// </summary>
		public static CreditsGameState inst = null;

		// Static list of character credits to show one-by-one at end of game
		private static List<CharacterEntry> characters = null;

		// Duration each character is displayed
		private static readonly float showCharacterDuration = 8.0f;

		// Character cycling
		private int showCharacterIndex = -1;
		/// <summary>
		/// Fraction from 0 to 1 of the current entry's display time; Update adds FrameDeltaTime /
		/// showCharacterDuration each frame and DrawCharactersScreen feeds it to the slide.
		/// </summary>
		private float showCharacterProgress = 0.0f;

		/// <summary>
		/// Mouse-control ticket, -1 until OnStart acquires it; Update accepts a click only while
		/// Mouse.HasControl confirms this ticket, and OnStop hands it back.
		/// </summary>
		private int mouseControlTicket = -1;

		/// <summary>
		/// One credit pairing a real-world name with an in-game name; the names also serve as keys
		/// for AI.Get, so an entry whose name matches a Dude gets that Dude's color, display name
		/// and fallback sprite.
		/// </summary>
		private class CharacterEntry
		{
			public string irlName;
			public string fantasyName;
			public string irlAnimLocation;  // e.g. "bravelix/standFAnim"
			public string fantasyAnimLocation; // e.g. "winkali/standFAnim"

			// Loaded animations (may be null if only name used)
			public Animation irlAnim = null;
			public Animation fantasyAnim = null;

			/// <summary>
			/// Animation locations are optional; with none given OnStart loads nothing for the
			/// entry and DrawCharacter falls back to the matching Dude's own animations, or draws
			/// only the name.
			/// </summary>
			public CharacterEntry(string irl, string fantasy, string irlAnimLoc = null, string fantasyAnimLoc = null)
			{
				irlName = irl;
				fantasyName = fantasy;
				irlAnimLocation = irlAnimLoc;
				fantasyAnimLocation = fantasyAnimLoc;
			}
		}

		public CreditsGameState()
		{
		}

		/// <summary>
		/// Creates the singleton and the static character list that the other members read; list
		/// order is display order.
		/// </summary>
		public static void Init()
		{
			inst = new CreditsGameState();

			// A place to list the Dudes for the credits so that I can use them not only as Things and AI, but also that I can actually look them up in the credits and use their proper color as the lil icon or color trim or something
			characters = new List<CharacterEntry>
			{
				new CharacterEntry("Bravelix", "Winkali", 
					Path.Combine("bravelix", "standFAnim"),
					Path.Combine("winkali", "standFAnim")),
				new CharacterEntry("Mom", "Agridge"),
				new CharacterEntry("Megan", "Ipo"),
				new CharacterEntry("Bravelix's feelings for Megan", "The Princess"),
				new CharacterEntry("Wanda", "Bow-Jooin"),
				new CharacterEntry("Isaac", "Onija"),
				new CharacterEntry("Dave", "Sintravos"),
				new CharacterEntry("Dave's depression", "Hermitis"),
				new CharacterEntry("Dad", "The King"),
				new CharacterEntry("Neil", "Glug 1"),
				new CharacterEntry("Jude", "Glug 2"),
				new CharacterEntry("Gabby", "Kamal"),
				new CharacterEntry("Avi", "Labalaba"),
				new CharacterEntry("That guy you might have flipped off", "Tavros"),
				new CharacterEntry("Old Bravelix", "Jang-La"),
				new CharacterEntry("Wayne", "Zay"),
				new CharacterEntry("Diane", "Wy-Yueen"),
				new CharacterEntry("Trina", "Shinshow"),
				new CharacterEntry("Dean", "Tooben-tee"),
				new CharacterEntry("Marcy", "Renja"),
				new CharacterEntry("Serious Man 1", "Palace Guard 1"),
				new CharacterEntry("Serious Man 2", "Palace Guard 2"),
				new CharacterEntry("Sam (that's me)", "Lloyd")
			};
		}

		/// <summary>
		/// Only starts the state; which mode it shows depends on isEndOfGame as set beforehand.
		/// </summary>
		public static void Show()
		{
			Game.StartState(inst);
		}

		public void Hide()
		{
			// The guard keeps hideTime from the first call, so repeated clicks or calls during the
			// fade-out do not restart it.
			if (!this.isClosing)
			{
				this.hideTime = Game.CurrentTime;
				this.isClosing = true;
			}
		}

		/// <summary>
		/// True while end-of-game mode still has entries left; once Update moves the index to
		/// characters.Count it turns false and Draw switches to the normal credits.
		/// </summary>
		public bool IsShowingCharacters => this.isEndOfGame && this.showCharacterIndex < CreditsGameState.characters.Count;

		/// <summary>
		/// Length of both the fade-in after showTime and the fade-out after hideTime, in
		/// Game.CurrentTime units; clicks are also ignored until it has passed after showTime.
		/// </summary>
		private static readonly float revealTime = 0.5f;

		private Image myCreditImg;
		private Image sickCreditImg;
		private double showTime;
		private double hideTime;
		private bool isClosing = false;
		/// <summary>
		/// Chooses the mode; set it before the state starts, because OnStart loads character
		/// animations only when it is already true.
		/// </summary>
		public bool isEndOfGame = false;

		/// <summary>
		/// Both overrides let the states underneath keep drawing and updating; the translucent
		/// black rectangle in DrawCreditsScreen only dims them.
		/// </summary>
		public override bool ShouldAllowDrawBeneath => true;
		public override bool ShouldAllowUpdateBeneath => true;

		public override void OnStart()
		{
			base.OnStart();
			// Acquires mouse control under mouseControlTicket, which Update requires before a
			// click can close the screen.
			Mouse.AcquireControl(ref mouseControlTicket);
			this.isClosing = false;
			// Resetting the clock here restarts the fade-in and the click delay each time the
			// state is shown.
			this.showTime = Game.CurrentTime;
			// Acquired only when the field is null, so an image still held from an earlier start
			// is not acquired twice.
			if (this.myCreditImg == null)
			{
				this.myCreditImg = ImageDepot.AcquireImage(Path.Combine("Image", "gui", "mySignature"));
			}
			if (this.sickCreditImg == null)
			{
				this.sickCreditImg = ImageDepot.AcquireImage(Path.Combine("Image", "gui", "caldarex"));
			}
			// Load all character animations if end-of-game credits
			if (this.isEndOfGame)
			{
				// An entry is loaded only when it has a location and no animation yet, so starting
				// twice does not acquire the same animation again.
				foreach (CharacterEntry entry in CreditsGameState.characters)
				{
					if (entry.irlAnimLocation != null && entry.irlAnim == null)
					{
						entry.irlAnim = AnimDepot.AcquireAnim(entry.irlAnimLocation);
					}
					if (entry.fantasyAnimLocation != null && entry.fantasyAnim == null)
					{
						entry.fantasyAnim = AnimDepot.AcquireAnim(entry.fantasyAnimLocation);
					}
				}
			}

			// Reset cycling when screen opens
			this.showCharacterIndex = 0;
			// Without this reset, a second showing would begin with the index already at the end
			// and go straight to the normal credits.
			this.showCharacterProgress = 0f;
		}

		public override void OnStop()
		{
			if (this.myCreditImg != null)
			{
				// Passed by ref so the depot can update the field; OnStart acquires again only
				// fields that are null.
				ImageDepot.ReleaseImage(ref this.myCreditImg);
			}
			if (this.sickCreditImg != null)
			{
				ImageDepot.ReleaseImage(ref this.sickCreditImg);
			}
			// Hands back the ticket taken in OnStart.
			Mouse.ReleaseControl(ref mouseControlTicket);

			// Release animations
			foreach (CharacterEntry entry in CreditsGameState.characters)
			{
				// Every entry is checked whatever the mode, and only the animations actually held
				// are released.
				if (entry.irlAnim != null)
				{
					AnimDepot.ReleaseAnim(ref entry.irlAnim);
				}
				if (entry.fantasyAnim != null)
				{
					AnimDepot.ReleaseAnim(ref entry.fantasyAnim);
				}
			}
		}

		public override void Update()
		{
			base.Update();

			// Read once so every check in this frame compares against the same time.
			double currentTime = Game.CurrentTime;

			// Mouse interaction: only allow clicks to close after intro reveal (regular mode only)
			if (!this.isEndOfGame && !this.isClosing &&
				currentTime > this.showTime + CreditsGameState.revealTime &&
				Mouse.LBP() &&
				Game.HasFocus &&
				Intersect.PointRectangle(Mouse.Position, TheGraphics.ViewportBounds) &&
				Mouse.HasControl(this.mouseControlTicket) &&
				this.IsTopState &&
				!GUI.root.IsMouseOverDescendant)
			{
				// Every condition must hold: regular mode, not already closing, past the reveal
				// delay, Mouse.LBP true, window focused, pointer inside the viewport, this state
				// holding mouse control and on top, and no GUI element under the pointer. In
				// end-of-game mode Update never calls Hide.
				this.Hide();
			}

			if (this.isClosing)
			{
				// Time since Hide; once it passes revealTime the fade-out drawn by
				// DrawCreditsScreen has reached zero and the state is stopped.
				float sessionTime = (float)(currentTime - this.hideTime);
				if (sessionTime > CreditsGameState.revealTime)
				{
					Game.StopState(this);
				}
			}

			// Update character cycling for end-of-game credits
			if (this.isEndOfGame && this.IsTopState &&
				currentTime > this.showTime + CreditsGameState.revealTime &&
				this.showCharacterIndex < CreditsGameState.characters.Count)
			{
				// Advances by FrameDeltaTime / showCharacterDuration, clamped to 1; with a
				// duration of 8.0 and a frame delta of 0.02 that is 0.0025 per frame, so one entry
				// lasts 400 frames and the 23 entries take 184 units of frame time.
				this.showCharacterProgress = Clunky.TheMath.Limit(this.showCharacterProgress + (Game.FrameDeltaTime / CreditsGameState.showCharacterDuration), 0f, 1f);
				if (this.showCharacterProgress >= 1f)
				{
					// Advance to next character
					this.showCharacterProgress = 0f;
					// The index only grows while it is below the entry count, so it stops at
					// characters.Count.
					this.showCharacterIndex++;
					// After the last entry showTime is reset, so the normal credits fade in from
					// zero opacity instead of appearing at once.
					if (this.showCharacterIndex >= CreditsGameState.characters.Count)
					{
						// All characters shown; switch to the normal credits
						this.showTime = Game.CurrentTime; // re-enter normal credit display
					}
				}
			}
		}

		public override void Draw()
		{
			base.Draw();

			// The index check keeps DrawCharactersScreen from reading past the end of the list
			// once every entry has been shown.
			if (this.isEndOfGame && this.showCharacterIndex < CreditsGameState.characters.Count)
			{
				this.DrawCharactersScreen();
				return;
			}

			this.DrawCreditsScreen();
		}

		public void DrawCreditsScreen()
		{
			// Draws only when this state or the FingerGameState singleton is on top, so the
			// credits stay visible under that one state but not under any other.
			if (!this.IsTopState && !FingerGameState.inst.IsTopState)
			{
				return;
			}

			double currentTime = Game.CurrentTime;
			// Fade-in factor: 0.25 after showTime gives 0.5, and anything past revealTime gives 1.
			float opacity = TheMath.Limit((float)(currentTime - this.showTime) / CreditsGameState.revealTime, 0f, 1f);
			float fadeOut;
			if (this.isClosing)
			{
				// The fade-out factor multiplies in: 0.1 after hideTime gives 0.8, and it reaches
				// 0 at revealTime, when Update stops the state.
				fadeOut = 1f - TheMath.Limit((float)(currentTime - this.hideTime) / CreditsGameState.revealTime, 0f, 1f);
				opacity = opacity * fadeOut;
			}
			FloatRectangle area = TheGraphics.ViewportBounds.ToFloatRectangle();
			float baseDepth = 0.9f;
			// Black backdrop at 85% of the current opacity at depth 0.9; every text and image
			// below is drawn at a depth 0.01 higher.
			GUI.DrawRect(GUI.theSpriteBatch, area, new Color(0f, 0f, 0f, 0.85f * opacity), baseDepth);
			// Layout uses fractions of the viewport: the title sits at 25% of the height, the two
			// image columns at 33% and 66% of the width on the 45% line.
			float y1 = TheMath.Lerp(area.corner0.Y, area.corner1.Y, 0.45f);
			Vector2 titlePosition = new Vector2(area.Center.X, TheMath.Lerp(area.corner0.Y, area.corner1.Y, 0.25f));
			Vector2 leftBox = new Vector2(TheMath.Lerp(area.corner0.X, area.corner1.X, 0.33f), y1);
			Vector2 rightBox = new Vector2(TheMath.Lerp(area.corner0.X, area.corner1.X, 0.66f), y1);
			string title = "Legendary Bravelix";
			string createdBy = "Created by";
			string signature = "@alnera";
			string musicby = "Music by";
			string sickUrl = "caldarex.example";
			SpriteFont primaryLarge = GUI.primaryFont;
			SpriteFont titleFont = GUI.bigFont;
			Vector2 createdBySize = primaryLarge.MeasureString(createdBy);
			Vector2 musicbySize = primaryLarge.MeasureString(musicby);
			Vector2 signatureSize = primaryLarge.MeasureString(signature);
			Vector2 sickUrlSize = primaryLarge.MeasureString(sickUrl);
			Color textColor = new Color(1f, 1f, 1f, opacity);
			{
				Vector2 titleSize = titleFont.MeasureString(title);
				GUI.DrawText(title, titlePosition + new Vector2(-titleSize.X * 0.5f, -titleSize.Y * 0.5f), textColor, titleFont, baseDepth + 0.01f);
			}
			{
				// Both images are required; if either is null, both images and their four captions
				// are skipped.
				if (this.myCreditImg != null && this.sickCreditImg != null)
				{
					FloatRectangle myRect = this.myCreditImg.texture.Bounds;
					FloatRectangle destination1 = myRect;
					destination1.CenterAtPoint(leftBox);
					FloatRectangle sickRect = this.sickCreditImg.texture.Bounds;
					FloatRectangle destination2 = sickRect;
					destination2.CenterAtPoint(rightBox);
					// Captions use the higher top and the lower bottom of the two images, so both
					// columns share one caption line above and one below even when the images
					// differ in height.
					float y2 = Math.Min(destination1.Top, destination2.Top);
					float y3 = Math.Max(destination1.Bottom, destination2.Bottom);
					GUI.theSpriteBatch.DrawTexture2D(this.myCreditImg.texture, destination1, myRect, textColor, baseDepth + 0.01f);
					GUI.theSpriteBatch.DrawTexture2D(this.sickCreditImg.texture, destination2, sickRect, textColor, baseDepth + 0.01f);
					GUI.DrawText(createdBy, new Vector2(destination1.Center.X - createdBySize.X * 0.5f, y2 - createdBySize.Y), textColor, primaryLarge, baseDepth + 0.01f);
					GUI.DrawText(musicby, new Vector2(destination2.Center.X - musicbySize.X * 0.5f, y2 - musicbySize.Y), textColor, primaryLarge, baseDepth + 0.01f);
					GUI.DrawText(signature, new Vector2(destination1.Center.X - signatureSize.X * 0.5f, y3), textColor, primaryLarge, baseDepth + 0.01f);
					GUI.DrawText(sickUrl, new Vector2(destination2.Center.X - sickUrlSize.X * 0.5f, y3), textColor, primaryLarge, baseDepth + 0.01f);
				}
			}
			string specialThanks = "Special Thanks";
			Vector2 stSize = primaryLarge.MeasureString(specialThanks);
			// The header sits five line heights above the 66% line; each name column then steps
			// down by the header's height per name.
			Vector2 specialThanksPos = new Vector2(area.Center.X, TheMath.Lerp(area.corner0.Y, area.corner1.Y, 0.66f) - stSize.Y * 5f);
			GUI.DrawText(specialThanks, specialThanksPos + new Vector2(-stSize.X * 0.5f, 0f), textColor, primaryLarge, baseDepth + 0.01f);
			string[] checkPeople = new string[]
			{
				"Anna Porter",
				"Helen Porter",
				"Tom Porter",
				"Ben Carver",
				"Mark Holloway",
				"Luke Whitfield",
				"Ivan Doyle",
				"Ravi Mehta",
				"Brian Cole",
				"Simon Park",
				"Owen Grant",
				"Nico Static"
			};
			string[] checkPeople2 = new string[]
			{
				"Laura Finch",
				"Adam Kessler",
				"Pavel Orlov",
				"Robert \"Robbie\" Ranieri",
				"Kevin Tran",
				"Gregory Stein",
				"Victor Hale",
				"Nora Quinn",
				"Jason Reed",
				"Julien d'Arcy",
				"Peet's Coffee",
				"The Regulars"
			};
			// The two name columns sit 6% of the viewport width left and right of centre and start
			// 1.1 header heights below the header; each name is centred on its column.
			Vector2 listPos = specialThanksPos + new Vector2(-area.Width * 0.06f, stSize.Y * 1.1f);
			foreach (string personThanked in checkPeople)
			{
				Vector2 size = primaryLarge.MeasureString(personThanked);
				GUI.DrawText(personThanked, listPos + new Vector2(-size.X * 0.5f, 0f), textColor, primaryLarge, baseDepth + 0.01f);
				listPos.Y += stSize.Y;
			}
			listPos = specialThanksPos + new Vector2(area.Width * 0.06f, stSize.Y * 1.1f);
			foreach (string personThanked in checkPeople2)
			{
				Vector2 size = primaryLarge.MeasureString(personThanked);
				GUI.DrawText(personThanked, listPos + new Vector2(-size.X * 0.5f, 0f), textColor, primaryLarge, baseDepth + 0.01f);
				listPos.Y += stSize.Y;
			}
			{
				string miscCredits = "See game-site.example/sounds.html for the credits of many sound effects from freesound.org.";
				{
					Vector2 size = primaryLarge.MeasureString(miscCredits);
					// Centred horizontally and drawn at 90% of the viewport height.
					GUI.DrawText(miscCredits, new Vector2(area.Center.X - size.X * 0.5f, area.Height * 0.9f), textColor, primaryLarge, baseDepth + 0.01f);
				}
			}
		}

		public void DrawCharactersScreen()
		{
			// Same visibility and fade rules as DrawCreditsScreen, so the character screen fades
			// in and out the same way.
			if (!this.IsTopState && !FingerGameState.inst.IsTopState)
			{
				return;
			}

			double currentTime = Game.CurrentTime;
			float opacity = TheMath.Limit((float)(currentTime - this.showTime) / CreditsGameState.revealTime, 0f, 1f);
			float fadeOut;
			if (this.isClosing)
			{
				fadeOut = 1f - TheMath.Limit((float)(currentTime - this.hideTime) / CreditsGameState.revealTime, 0f, 1f);
				opacity = opacity * fadeOut;
			}

			FloatRectangle area = TheGraphics.ViewportBounds.ToFloatRectangle();
			// No backdrop is drawn on this screen, so the sprites and names appear directly over
			// the states beneath.
			float baseDepth = 0.91f;

			// Positions: left column = irl (Bravelix), right column = fantasy (Winkali)
			Vector2 leftPos = new Vector2(TheMath.Lerp(area.Left, area.Right, 0.33f), TheMath.Lerp(area.Top, area.Bottom, 0.5f));
			Vector2 rightPos = new Vector2(TheMath.Lerp(area.Left, area.Right, 0.66f), TheMath.Lerp(area.Top, area.Bottom, 0.5f));

			// Slide-in/out: each character enters from below and exits at top using the same scroll helper
			float testOpacity = 1f;
			float outMargin = area.Height * 0.25f;
			// The left column uses the entry's progress and the right column the mirrored 1 -
			// progress; both calls write testOpacity, so the right column's value is the fade
			// applied to both characters.
			leftPos.Y = FightyUI.TurnStartMessage.GetScrollValue(leftPos.Y, this.showCharacterProgress, 1f, outMargin, out testOpacity);
			rightPos.Y = FightyUI.TurnStartMessage.GetScrollValue(rightPos.Y, 1f - this.showCharacterProgress, 1f, outMargin, out testOpacity);

			// Draw calls this only while the index is below the count, and OnStart has set it to
			// at least 0.
			CharacterEntry ent = CreditsGameState.characters[this.showCharacterIndex];
			Dude irlAI = AI.Get(ent.irlName);
			Dude fantasyAI = AI.Get(ent.fantasyName);
			// Trim color comes from the real-world Dude if AI.Get finds one, else from the in-game
			// Dude, else white; after the special case it is mixed halfway to white, so pure red
			// (1, 0, 0) becomes (1, 0.5, 0.5).
			Color personTrim = (irlAI != null) ? irlAI.color : ((fantasyAI != null) ? fantasyAI.color : Color.White);
			// Special case: color Bravelix as magenta
			if (ent.irlName == "Bravelix")
			{
				personTrim = Color.Magenta;
			}
			// Whiten the color for credit display (so the name reads clearly)
			personTrim = TheMath.ColorLerp(personTrim, Color.White, 0.5f);

			// Draw left character (irl Bravelix)
			DrawCharacter(ent.irlName, irlAI, ent.irlAnim, leftPos, personTrim, baseDepth, testOpacity, PlayGameState.bigSpeakFont, false);

			// Draw right character (fantasy winkali)
			DrawCharacter(ent.fantasyName, fantasyAI, ent.fantasyAnim, rightPos, personTrim, baseDepth + 0.01f, testOpacity, FightyUI.bigDetailsFont, false);
		}

		/// <summary>
		/// Draws one sprite centred on screenPosition with its name below it, or above it when
		/// textTop, using a single fade for both; with no sprite the name is placed relative to
		/// screenPosition itself.
		/// </summary>
		private static void DrawCharacter(string title, Dude dude, Animation anim, Vector2 screenPosition, Color color, float depth, float fade, SpriteFont font, bool textTop)
		{
			// Compute sensible defaults
			Vector2 scale = new Vector2(1f, 1f);
			Color faceColor = Color.White;

			// Compute fallback anim and flipping if none provided
			bool flipAnimation = false;
			// The fallback runs only when no animation was loaded and the Dude has locomotion: it
			// takes the Moving set, else the template's first directional set, and picks the anim
			// closest to angle π/2.
			if (anim == null && dude != null && dude.myWalky != null)
			{
				var animSetForward = dude.myWalky.GetAnimSet(Clunky.Locomotion.BodyAction.Moving);
				if (animSetForward == null && dude.spawnTemplate != null)
				{
					animSetForward = dude.spawnTemplate.directionalAnimSets.FirstOrDefault();
				}
				if (animSetForward != null)
				{
					var dirAnim = Clunky.Locomotion.GetClosestDirectionalAnim(animSetForward, (float)(Math.PI / 2));
					if (dirAnim.anim != null)
					{
						anim = dirAnim.anim;
						flipAnimation = dirAnim.flipX;
						// If direction points upward (away from camera), try standing set for a front-facing anim
						var animDir = Clunky.Locomotion.AnimDirectionToVector(dirAnim.direction);
						// If that anim points upward (negative Y), a Standing anim replaces it,
						// but only when its own direction is not upward, so one upward sprite is
						// never swapped for another.
						if (animDir.Y < -0.1f)
						{
							var standingSetCommon = dude.myWalky.GetAnimSet(Clunky.Locomotion.BodyAction.Standing);
							if (standingSetCommon != null && standingSetCommon != animSetForward)
							{
								var dirAnim2 = Clunky.Locomotion.GetClosestDirectionalAnim(standingSetCommon, (float)(Math.PI / 2));
								if (dirAnim2.anim != null)
								{
									var animDir2 = Clunky.Locomotion.AnimDirectionToVector(dirAnim2.direction);
									if (animDir2.Y >= -float.Epsilon)
									{
										anim = dirAnim2.anim;
										flipAnimation = dirAnim2.flipX;
									}
								}
							}
						}
					}
				}
				// Last resort is the template's first acquired animation; this sits inside the
				// locomotion branch, so a Dude without myWalky gets no fallback sprite.
				if (anim == null && dude.spawnTemplate != null)
				{
					anim = dude.spawnTemplate.animAcquisitions.FirstOrDefault();
				}
			}

			// Zero-size bounds at the position let the name be placed even when no sprite is
			// drawn.
			FloatRectangle characterBounds = new FloatRectangle(screenPosition, screenPosition);
			if (anim != null)
			{
				bool hackFlip = false;
				// Directional Dudes take the frame for facing (0, 1); if GetDirectionalFrameIndex
				// reports a flip, it toggles any flip already chosen above.
				int directionalFrameIndex = dude != null && dude.isAnimDirectional ? Thing.GetDirectionalFrameIndex(new Vector2(0f, 1f), anim, out hackFlip) : 0;
				if (hackFlip)
				{
					flipAnimation = !flipAnimation;
				}
				if (anim.sourceTexture != null)
				{
					characterBounds = anim.GetDrawBounds(directionalFrameIndex, screenPosition, scale, true, flipAnimation, false, true);
					characterBounds.CenterAtPoint(screenPosition);
					// Make sure sprite fits in screen
					var areaHeight = TheGraphics.ViewportBounds.Height;
					var limitHeight = areaHeight * 0.75f; // max 75% of screen height
					// Tall sprites shrink about their centre to at most 75% of the viewport
					// height: a 900-high sprite in a 720 viewport has a limit of 540 and a scale
					// of 0.6.
					if (characterBounds.Height > limitHeight)
					{
						float fitScale = limitHeight / characterBounds.Height;
						characterBounds.ScaleFromCenter(fitScale);
					}

					// Apply alpha/opacity so the anim fades with the credits text
					Color drawColor = faceColor;
					// Only alpha is scaled: with fade 0.5 and alpha 255, the byte cast truncates
					// 127.5 to 127.
					drawColor.A = (byte)((float)drawColor.A * fade);
					IntRectangle source = anim.frameys.ElementAt(directionalFrameIndex).croppedSourceArea;
					FloatRectangle sourceRect = source.ToFloatRectangle();
					GUI.theSpriteBatch.DrawTexture2D(anim.sourceTexture.texture, characterBounds, sourceRect, drawColor, depth);
				}
			}

			// The name's alpha comes from fade alone and replaces the trim color's own alpha.
			color.A = (byte)((float)byte.MaxValue * fade);
			// A Dude found by AI.Get supplies its own name; otherwise the entry's name string is
			// shown.
			string displayName = dude != null ? dude.name : title;
			var size = font.MeasureString(displayName);
			// The name is centred on screenPosition.X and placed 10 units below the sprite bounds,
			// or 10 above them when textTop.
			Vector2 drawPosition = new Vector2(screenPosition.X - size.X * 0.5f, textTop ? (characterBounds.Top - 10f - size.Y) : (characterBounds.Bottom + 10f));
			GUI.theSpriteBatch.DrawString(font, displayName, drawPosition, color, depth + 0.01f);
		}
	}
}
