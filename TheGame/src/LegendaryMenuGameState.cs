/*
 * Title-screen game state: a singleton created by Init that plays a timed comic-panel intro with
 * sounds and then shows a "New Game" button. The constructor lays out the button and all keyframes
 * up front. OnStart hands the panel to ComicPlayer and adds the button immediately only when there
 * is no delay; otherwise Update adds it once comic time passes showMenuDelay. Choosing the button
 * stops this state, whose OnStop detaches the panel and the button, and then runs the game.
 */
using Clunky;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace TheGame
{
	public class LegendaryMenuGameState : IGameState
	{
		/// <summary>
		/// Set only by Init, so Instance is null before Init runs.
		/// </summary>
		private static LegendaryMenuGameState inst;
		public static LegendaryMenuGameState Instance { get { return inst; } }

		public static void Init()
		{
			inst = new LegendaryMenuGameState();
		}

		public ComicPanel bgPanel;
		public GUIButton startButton;

		/// <summary>
		/// Seconds of comic time before the button appears; 3.5 is also the time of the last audio
		/// keyframe.
		/// </summary>
		public float showMenuDelay = 3.5f;

		public LegendaryMenuGameState()
		{
			// Buttons at the bottom
			float margin = 0.25f;
			// The button art's height as a fraction of the viewport height, passed as the
			// rectangle's last size argument, so the button keeps the art's pixel height at any
			// viewport size.
			float width = GUI.button1Art.image.texture.Bounds.Height / (float)TheGraphics.ViewportBounds.Height;
			float yPos = 0.75f;

			startButton = new GUIButton("New Game", OnChooseStartGame);
			// Centred horizontally: the left edge is 0.5 - 0.125 = 0.375 and the width is 0.25, so
			// the button spans 0.375 to 0.625.
			startButton.LocalBounds = new FloatRectangle(0.5f - margin * 0.5f, yPos, margin, width);
			startButton.panelArt = null;
			startButton.highlightLabelColor = new Color(1f, 0.66f, 1f, 1f);
			startButton.butt.Font = FightyUI.detailsFont;

			// Add comic panel animation

			bgPanel = new ComicPanel(new ComicClip[]
			{
				new ComicClip("Image/loadscreens/spearParty"),
				new ComicClip("Image/loadscreens/spear"),
				new ComicClip("Image/loadscreens/spearText")

			});

			// Base sizes at the origin for the three clips, positioned below. moneyRect is used
			// for clip 0, partyRect for clip 1 and textRect for clip 2.
			FloatRectangle moneyRect = new FloatRectangle(0f, 0f, 897, 536);
			FloatRectangle partyRect = new FloatRectangle(0f, 0f, 1753, 422);
			FloatRectangle textRect = new FloatRectangle(0f, 0f, 1235, 215);

			FloatRectangle overSpace = TheGraphics.ViewportBounds.ToFloatRectangle();

			FloatRectangle moneyKey1 = moneyRect;
			// The bottom edge sits at 55% of the viewport height and the top is the bottom minus
			// the height, so clip 0 rests above that line. The clip 1 rectangle starts at 50%,
			// overlapping it by 5% of the viewport.
			moneyKey1.CenterAtX(overSpace.Center.X); moneyKey1.corner1.Y = TheMath.Lerp(overSpace.corner0.Y, overSpace.corner1.Y, 0.55f); moneyKey1.corner0.Y = moneyKey1.corner1.Y - moneyRect.Height;

			FloatRectangle partyKey1 = partyRect;
			partyKey1.CenterAtX(overSpace.Center.X); partyKey1.corner0.Y = TheMath.Lerp(overSpace.corner0.Y, overSpace.corner1.Y, 0.50f); partyKey1.corner1.Y = partyKey1.corner0.Y + partyRect.Height;

			FloatRectangle partyKey0 = partyKey1;
			// Starts one viewport width to the left, so clip 1 slides in from off-screen between
			// 1.9 s and 2.25 s.
			partyKey0.Offset(-overSpace.Width, 0f);

			FloatRectangle textKey1 = textRect;
			textKey1.CenterAtX(overSpace.Center.X); textKey1.corner0.Y = TheMath.Lerp(overSpace.corner0.Y, overSpace.corner1.Y, 0.52f); textKey1.corner1.Y = textKey1.corner0.Y + textRect.Height;

			FloatRectangle textKeyAnticipate = textKey1;
			// Enlarged 1.25 times about its centre. The text shows at this size at 2.30 s, then
			// shrinks back to normal by 2.55 s.
			textKeyAnticipate.ScaleFromCenter(1.25f);

			// Clip 0 fades from transparent at 0.1 s to opaque at 2 s. Depths rise from clip to
			// clip: 0.01, 0.02, 0.03.
			bgPanel.clips[0].keyframes = new ComicClip.Keyframe[]
			{
				new ComicClip.Keyframe { timeSeconds = 0.1f, destRect = moneyKey1, color = new Color(1f, 1f, 1f, 0f), depth = 0.01f },
				new ComicClip.Keyframe { timeSeconds = 2f, destRect = moneyKey1, color = Color.White, depth = 0.01f },
			};

			bgPanel.clips[1].keyframes = new ComicClip.Keyframe[]
			{
				new ComicClip.Keyframe { timeSeconds = 1.9f, destRect = partyKey0, color = Color.White, depth = 0.02f },
				new ComicClip.Keyframe { timeSeconds = 2.25f, destRect = partyKey1, color = Color.White, depth = 0.02f },
			};

			bgPanel.clips[2].keyframes = new ComicClip.Keyframe[]
			{
				new ComicClip.Keyframe { timeSeconds = 2.25f, destRect = textKey1, color = new Color(1f, 0f, 0f, 0f), depth = 0.03f },
				new ComicClip.Keyframe { timeSeconds = 2.30f, destRect = textKeyAnticipate, color = new Color(0f, 0f, 0f, 1f), depth = 0.03f },
				new ComicClip.Keyframe { timeSeconds = 2.55f, destRect = textKey1, color = Color.White, depth = 0.03f },
			};

			// The sound times line up with the visuals: music at 0.1 s, sounds at 2 s, 2.2 s and
			// 2.25 s as the slide lands and the text appears, and a last cue at 3.5 s, matching
			// showMenuDelay.
			bgPanel.audioTracks.Add(new ComicAudioTrack("legend1", new ComicAudioKeyframe[]
			{
				new ComicAudioKeyframe { timeSeconds = 0.1f },
			}));

			bgPanel.audioTracks.Add(new ComicAudioTrack(Path.Combine("fight", "parry1"), new ComicAudioKeyframe[]
			{
				new ComicAudioKeyframe { timeSeconds = 2f },
			}));

			bgPanel.audioTracks.Add(new ComicAudioTrack(Path.Combine("fight", "slash1"), new ComicAudioKeyframe[]
			{
				new ComicAudioKeyframe { timeSeconds = 2.2f },
			}));

			bgPanel.audioTracks.Add(new ComicAudioTrack(Path.Combine("fight", "slam1"), new ComicAudioKeyframe[]
			{
				new ComicAudioKeyframe { timeSeconds = 2.25f, pitch = 1f, },
			}));

			bgPanel.audioTracks.Add(new ComicAudioTrack("eyesOpen1", new ComicAudioKeyframe[]
			{
				new ComicAudioKeyframe { timeSeconds = 3.5f, pitch = -0.25f }
			}));
		}

		private void OnChooseStartGame(ButtonInternal b)
		{
			// StopState invokes OnStop, which removes the button and clears the player before the
			// game starts.
			Game.StopState(this); // Runs OnStop!!!
			GarysDesktop.RunGame();
		}

		public override void OnStart()
		{
			// Comparing against Epsilon makes a zero or negative delay show the button at once.
			if (showMenuDelay <= float.Epsilon) // No delay
			{
				GUI.root.Adopt(startButton);
			}

			ComicPlayer.Set(bgPanel);
			ComicPlayer.Load();
			ComicPlayer.Play();
		}

		public override void OnStop()
		{
			// Clears the player only if it still shows this panel, so a panel set by someone else
			// is left alone.
			if (ComicPlayer.CurrentPanel == bgPanel)
			{
				ComicPlayer.Set(null);
			}

			GUI.root.Disown(startButton);
		}

		public override void Update()
		{
			base.Update();

			// Update the background/cutscene
			ComicPlayer.Update();
			// Check to keep menu button out
			if (startButton.Mama == null && ComicPlayer.CurrentTime > showMenuDelay)
			{
				GUI.root.Adopt(startButton);
			}
		}

		public override void Draw()
		{
			// Fills the whole viewport with white behind the comic.
			GUI.DrawRect(GUI.theSpriteBatch, TheGraphics.ViewportBounds.ToFloatRectangle(), Color.White, 0f);

			base.Update();

			ComicPlayer.Draw();
		}
	}
}
