/*
 * Every cutscene and the animated title backdrop are described as data here. ComicPanel clips get
 * timed keyframes: rectangle, tint, depth, rotation, scale and animation settings. Panels also get
 * audio tracks. The finished panels are kept in public static fields, or returned in the menu's
 * case. Init must run before any of those fields is read, because they stay null until then. Each
 * private InitX writes only its own field, so their order inside Init does not matter. Clips are
 * addressed by index, so each clip array and the index-based keyframe code below it must be
 * changed together. Most cutscenes hard-code a 1920x1080 canvas with a letterbox band from y=140
 * to y=940.
 */
using System;

using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Clunky;
using Color = Clunky.Color;
using Vector2 = Clunky.Vector2;
using SpriteFont = Clunky.SpriteFont;

namespace TheGame
{
    /// <summary>
    /// Builds the main menu and the comic panels used for the game's cutscenes.
    /// </summary>
    public static class BravelixMenus
    {
        /// <summary>
        /// Fills every static cutscene field once. LegendaryMenuGameState.Init runs first, then
        /// each panel builder. Calling Init again rebuilds all panels and replaces the stored
        /// references. Anything still holding an old panel keeps the old one.
        /// </summary>
        public static void Init()
        {
            LegendaryMenuGameState.Init();

            InitTreeViewPanel();

            InitTreeFall();

            InitDive();

            InitDragonIntro();

            InitTreasure();

            InitAbsorb();

            InitJudge();
        }

        /// <summary>
        /// Builds a new menu state on each call, including a fresh font load and a fresh background
        /// panel. Nothing is cached between calls. The backdrop timing is tied to the menu delays:
        /// the title and text finish fading in by 3.75 s, before the menu may appear.
        /// </summary>
        public static MainMenuGameState CreateMainMenu()
        {
            SpriteFont font = AssetStorage.LoadSpriteFont("Fonts/GPU14");
            MainMenuGameState menuGS = new MainMenuGameState(Color.White, Color.Magenta, font);
            // The menu is allowed to appear between 4.25 s and 5 s. That is after the last title
            // keyframe at 3.5 + 0.25 = 3.75 s, so the logo is complete when the menu shows.
            menuGS.showMenuMinDelay = 4.25f;
            menuGS.showMenuMaxDelay = 5f;
            menuGS.playGameState = new PlayGameState();
            // The nine clips have fixed roles by index. Indices 0-2 and 3-5 are two scrolling
            // strips of the same image, set up by SetupShzomScroll. Index 6 is the face, 7 the
            // title art and 8 the text art. Reordering this array means changing every index used
            // below.
            menuGS.bgPanel = new ComicPanel(new ComicClip[] {
                new ComicClip("Image/loadscreens/shzom"),
                new ComicClip("Image/loadscreens/shzom"),
                new ComicClip("Image/loadscreens/shzom"),
                new ComicClip("Image/loadscreens/shzom"),
                new ComicClip("Image/loadscreens/shzom"),
                new ComicClip("Image/loadscreens/shzom"),
                new ComicClip("Image/loadscreens/bravelixFace"),
                new ComicClip("Image/loadscreens/legendaryText"),
                new ComicClip("Image/loadscreens/bravelixText")
                });

            // First strip layer on clips 0-2: no x shift, half alpha, depth 0, and playRateScale
            // 2. That scale makes its looping stretch end at 10 / 2 = 5 s.
            SetupShzomScroll(menuGS.bgPanel, 0, 0, 0.5f, 0, 2);
            // Second strip layer on clips 3-5, shifted 500 px left so its seams do not line up
            // with the first layer's. It is fully opaque at depth 0.1 and loops until 10 s.
            SetupShzomScroll(menuGS.bgPanel, 3, -500, 1f, 0.1f, 1);

            // Pixel sizes of the three logo images. They are used only to centre the rectangles
            // below on the current viewport.
            FloatRectangle bravelixBase = new FloatRectangle(0, 0, 618, 523);
            FloatRectangle bravelixTitle = new FloatRectangle(0, 0, 861, 222);
            FloatRectangle bravelixTexture = new FloatRectangle(0, 0, 216, 100);

            // Uses the live viewport, so the layout follows the window size at the moment the menu
            // is created. A later resize does not move these rectangles.
            FloatRectangle screenRect = TheGraphics.ViewportBounds.ToFloatRectangle();

            // Centres the face on the screen. With a 1920x1080 viewport: x = 960 - 309 = 651, y =
            // 540 - 261.5 = 278.5.
            FloatRectangle bravelixRect = new FloatRectangle(
                screenRect.Width * 0.5f - bravelixBase.Width * 0.5f,
                screenRect.Height * 0.5f - bravelixBase.Height * 0.5f,
                bravelixBase.Width, bravelixBase.Height);

            // The text art is centred horizontally, and its top edge sits exactly on the vertical
            // centre line of the screen.
            FloatRectangle textureRect = new FloatRectangle(
                screenRect.Width * 0.5f - bravelixTexture.Width * 0.5f,
                screenRect.Height * 0.5f,
                bravelixTexture.Width, bravelixTexture.Height);

            // The title sits above the text art with a gap of 0.1 of its own height. For
            // 1920x1080: top = 540 - 222 * 1.1 = 295.8.
            FloatRectangle titleRect = new FloatRectangle(
                screenRect.Width * 0.5f - bravelixTitle.Width * 0.5f,
                textureRect.Top - bravelixTitle.Height * 1.1f,
                bravelixTitle.Width, bravelixTitle.Height);

            // One flash frame is 9/60 = 0.15 s. Later times are whole multiples of it, so the
            // sound and the face stay on the same beat.
            float flashFrameTime = 9f / 60f;
            float fadeInLength = 1f;
            float overshootTime = 0.25f;

            // 6 * 0.15 = 0.9 s. This is the same moment the face clip's first keyframe starts.
            menuGS.bgPanel.audioTracks.Add(new ComicAudioTrack(
                "eyesOpen1",
                new ComicAudioKeyframe { timeSeconds = 6f  * flashFrameTime }
                ));
            // 10 * 0.15 = 1.5 s, which equals growTime inside SetupShzomScroll. The sound
            // therefore starts as the strips reach full height.
            menuGS.bgPanel.audioTracks.Add(new ComicAudioTrack(
                "shzom1",
                new ComicAudioKeyframe{ timeSeconds = 10f * flashFrameTime }
                ));

            // The face goes from fully transparent at 0.9 s to white at fadeInLength = 1 s. Its
            // rectangle stays the same, so only the alpha changes. The fade-in takes 0.1 s.
            menuGS.bgPanel.clips[6].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{
                    timeSeconds = 6f * flashFrameTime,
                    destRect = bravelixRect,
                    color = new Color(0, 0, 0, 0),
                    depth = 0.2f
                },
                new ComicClip.Keyframe{
                    timeSeconds = fadeInLength,
                    destRect = bravelixRect,
                    color = Color.White,
                    depth = 0.2f
                }
            };

            // The title fades in from 3 s to 3.25 s (overshootTime). Its depth, 0.3, is larger
            // than the face's 0.2.
            menuGS.bgPanel.clips[7].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{
                    timeSeconds = 3f,
                    destRect = titleRect,
                    color = new Color(0, 0, 0, 0),
                    depth = 0.3f
                },
                new ComicClip.Keyframe{
                    timeSeconds = 3f + overshootTime,
                    destRect = titleRect,
                    color = Color.White,
                    depth = 0.3f
                }
            };

            // The text starts half a second after the title and uses the same 0.25 s fade. It ends
            // at 3.75 s.
            menuGS.bgPanel.clips[8].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{
                    timeSeconds = 3.5f,
                    destRect = textureRect,
                    color = new Color(0, 0, 0, 0),
                    depth = 0.3f
                },
                new ComicClip.Keyframe{
                    timeSeconds = 3.5f + overshootTime,
                    destRect = textureRect,
                    color = Color.White,
                    depth = 0.3f
                }
            };

            return menuGS;
        }

        /// <summary>
        /// Constructs the scrolling Shzom animations
        /// </summary>
        /// <param name="panel">Panel whose clips get the keyframes</param>
        /// <param name="startIndex">First clip index to set keyframes for</param>
        /// <param name="xOffset">X Pixel offset of bg animation</param>
        /// <param name="alpha">Transparency of the Shzom</param>
        /// <param name="depth">To send to back or bring to front</param>
        /// <param name="playRateScale">To play faster or slower than intended</param>
        private static void SetupShzomScroll(ComicPanel panel, int startIndex, float xOffset, float alpha, float depth, float playRateScale)
        {
            // The strip's vertical centre follows the live viewport, like the logo in
            // CreateMainMenu.
            FloatRectangle screenRect = TheGraphics.ViewportBounds.ToFloatRectangle();
            FloatRectangle shzomBase = new FloatRectangle(0, 0, 1424, 599);

            // One image width, 1424 px. The three copies are spaced by this amount, and each copy
            // travels exactly this far.
            Vector2 shzomRepeatOffset = new Vector2(shzomBase.Width, 0);

            // A zero-height rectangle on the screen's centre line. It is the strip's collapsed
            // shape at its first keyframe; from there it opens to full height by the next
            // keyframe.
            FloatRectangle shzom0 = new FloatRectangle(
                xOffset, screenRect.Height * 0.5f,
                shzomBase.Width, 0);
            // FloatRectangle is copied by assignment here. Offsetting shzom1 or shzom2 leaves
            // shzom0 unchanged, and every derived rectangle below relies on that.
            FloatRectangle shzom1 = shzom0;
            FloatRectangle shzom2 = shzom0;

            // Places the second and third copies one and two widths to the right. With xOffset 0
            // that is x = 1424 and x = 2848.
            shzom1.Offset(shzomRepeatOffset);
            shzom2.Offset(2 * shzomRepeatOffset);

            // Full-height rectangle, vertically centred. For a 1080-high viewport: y = 540 - 299.5
            // = 240.5.
            FloatRectangle shzom0_start = shzomBase;
            shzom0_start.Offset(xOffset, screenRect.Height * 0.5f - shzomBase.Height * 0.5f);

            FloatRectangle shzom1_start = shzom0_start;
            FloatRectangle shzom2_start = shzom0_start;

            shzom1_start.Offset(shzomRepeatOffset);
            shzom2_start.Offset(2 * shzomRepeatOffset);

            FloatRectangle shzom0_end = shzom0_start;
            FloatRectangle shzom1_end = shzom1_start;
            FloatRectangle shzom2_end = shzom2_start;

            // Each end rectangle is one width left of its start. A copy slides into the place of
            // its left neighbour, so the three together show the same layout at the start and the
            // end of a pass.
            shzom0_end.Offset(-shzomRepeatOffset);
            shzom1_end.Offset(-shzomRepeatOffset);
            shzom2_end.Offset(-shzomRepeatOffset);

            Color color = Color.White;
            Color flashColor = Color.Magenta;

            // Alpha goes from 0..1 to a byte. 0.5 becomes (byte)127.5 = 127 because the cast
            // truncates. 1 gives 255.
            color.A = (byte)(alpha * 255);
            flashColor.A = (byte)(alpha * 255);

            float growTime = 1.5f;
            float flashInTime = 2f;
            float flashTime = 3f;
            // The loop's end time shrinks as playRateScale grows. Scale 2 gives 5 s, so each pass
            // from 3 s takes 2 s. Scale 1 gives 10 s, so a pass takes 7 s.
            float shrinkTime = 10f / playRateScale;

            // Keyframe order for each copy: it grows in at 1.5 s and slides to the end position by
            // 2 s. It snaps back to the start at 2 s and slides again while shifting to the flash
            // tint by 3 s. It snaps back at 3 s and slides until shrinkTime. jumpIndex 4 names the
            // keyframe at 3 s, the start of that last slide.
            panel.clips[startIndex].keyframes = new ComicClip.Keyframe[]
            {
                new ComicClip.Keyframe
                {
                    timeSeconds = growTime,
                    destRect = shzom0,
                    color = color,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = flashInTime,
                    destRect = shzom0_end,
                    color = color,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = flashInTime,
                    destRect = shzom0_start,
                    color = color,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = flashTime,
                    destRect = shzom0_end,
                    color = flashColor,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = flashTime,
                    destRect = shzom0_start,
                    color = flashColor,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = shrinkTime,
                    destRect = shzom0_end,
                    color = flashColor,
                    depth = depth,
                    jumpIndex = 4
                }
            };

            // Same keyframe pattern as the first copy, but with the rectangles shifted one width
            // right.
            panel.clips[startIndex + 1].keyframes = new ComicClip.Keyframe[]
            {
                new ComicClip.Keyframe
                {
                    timeSeconds = growTime,
                    destRect = shzom1,
                    color = color,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = flashInTime,
                    destRect = shzom1_end,
                    color = color,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = flashInTime,
                    destRect = shzom1_start,
                    color = color,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = flashTime,
                    destRect = shzom1_end,
                    color = flashColor,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = flashTime,
                    destRect = shzom1_start,
                    color = flashColor,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = shrinkTime,
                    destRect = shzom1_end,
                    color = flashColor,
                    depth = depth,
                    jumpIndex = 4
                }
            };

            // Same pattern again, two widths right. A change to the timing or jumpIndex in one of
            // the three blocks has to be repeated in the other two, or the copies will drift
            // apart.
            panel.clips[startIndex + 2].keyframes = new ComicClip.Keyframe[]
            {
                new ComicClip.Keyframe
                {
                    timeSeconds = growTime,
                    destRect = shzom2,
                    color = color,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = flashInTime,
                    destRect = shzom2_end,
                    color = color,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = flashInTime,
                    destRect = shzom2_start,
                    color = color,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = flashTime,
                    destRect = shzom2_end,
                    color = flashColor,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = flashTime,
                    destRect = shzom2_start,
                    color = flashColor,
                    depth = depth
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = shrinkTime,
                    destRect = shzom2_end,
                    color = flashColor,
                    depth = depth,
                    jumpIndex = 4
                }
            };
        }

        /// <summary>
        /// Null until Init runs InitTreeViewPanel.
        /// </summary>
        public static ComicPanel treeViewPanel = null;

        /// <summary>
        /// Builds a lake view: two sky copies scroll sideways, a water image holds still, and eight
        /// wave animations sit at seeded random spots. A black band fills the area below the water.
        /// Birds and breeze sounds run on top.
        /// </summary>
        private static void InitTreeViewPanel()
        {
            // Layout by index: 0-1 are the sky pair, 2 is the water, 3-10 are the eight wave
            // animations, and 11 is the image-less black band. The wave loop writes clips 3
            // through 10 in order and the band is written to index 11, so waveCount must match the
            // number of wave clips.
            treeViewPanel = new ComicPanel(new ComicClip[] {
                new ComicClip("Image/loadscreens/forestSky"),
                new ComicClip("Image/loadscreens/forestSky"),
                new ComicClip("Image/loadscreens/treeView"),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                new ComicClip()
                }, 3f);

            FloatRectangle skyBase = new FloatRectangle(0, 0, 1920, 592);
            FloatRectangle watersurfaceBase = new FloatRectangle(0, 0, 1920, 786);

            FloatRectangle screenRect = TheGraphics.ViewportBounds.ToFloatRectangle();

            // Centres the sky horizontally. Its top is 400 px above the screen's vertical centre;
            // its height stays the image height of 592.
            FloatRectangle sky_base = skyBase;
            sky_base.CenterAtX(screenRect.Center.X);
            sky_base.corner0.Y = screenRect.Center.Y - 400f;
            sky_base.corner1.Y = sky_base.corner0.Y + skyBase.Height;

            // Copies of the sky placed one sky width to the left and to the right. The two sky
            // clips use them as their far positions.
            FloatRectangle sky_base_left = sky_base;
            sky_base_left.Offset(-skyBase.Width, 0);

            FloatRectangle sky_base_right = sky_base;
            sky_base_right.Offset(skyBase.Width, 0);

            // The water's bottom edge is 400 px below the screen centre. Its top is one image
            // height, 786, above that.
            FloatRectangle water_start = watersurfaceBase;
            water_start.CenterAtX(screenRect.Center.X);
            water_start.corner1.Y = screenRect.Center.Y + 400f;
            water_start.corner0.Y = water_start.corner1.Y - watersurfaceBase.Height;

            // Each sky pass lasts 300 s.
            float wipeTime = 300f;

            // Clip 0 slides from the centre position to one width left over 300 s. jumpIndex 0
            // points back to its first keyframe.
            treeViewPanel.clips[0].keyframes = new ComicClip.Keyframe[]
            {
                new ComicClip.Keyframe
                {
                    timeSeconds = 0f,
                    destRect = sky_base,
                    color = Color.White,
                    depth = 0.01f
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = wipeTime,
                    destRect = sky_base_left,
                    color = Color.White,
                    depth = 0.01f,
                    jumpIndex = 0
                }
            };

            // Clip 1 slides from one width right to the centre over the same 300 s. Because it
            // always sits one width to the right of clip 0, the pair leaves no gap while
            // scrolling.
            treeViewPanel.clips[1].keyframes = new ComicClip.Keyframe[]
            {
                new ComicClip.Keyframe
                {
                    timeSeconds = 0f,
                    destRect = sky_base_right,
                    color = Color.White,
                    depth = 0.01f
                },
                new ComicClip.Keyframe
                {
                    timeSeconds = wipeTime,
                    destRect = sky_base,
                    color = Color.White,
                    depth = 0.01f,
                    jumpIndex = 0
                }
            };

            treeViewPanel.clips[2].keyframes = new ComicClip.Keyframe[]
            {
                new ComicClip.Keyframe
                {
                    timeSeconds = 0f,
                    destRect = water_start,
                    color = Color.White,
                    depth = 0.02f
                }
            };

            // First wave clip. It is incremented once per wave, so after the loop it points at the
            // black band clip.
            int startClipIndex = 3;

            float depth = 0.03f;
            float depthIncrease = 0.01f;

            float wavesMinY = 840f;
            // Waves are placed only below y = 840. The area spans from there down to the water's
            // bottom edge, across the water's width.
            FloatRectangle bottomHalf = new FloatRectangle(0, wavesMinY, water_start.Width, water_start.Bottom - wavesMinY);

            int waveCount = 8;
            int frameCount = 6;

            // Fixed seed, so wave positions and start times are the same on every run. Adding,
            // removing or reordering NextDouble calls changes every value drawn after them.
            System.Random random = new System.Random(6);

            // Each of the six positions is held for 5/6 s, so a wave's full cycle is 6 * 5/6 = 5
            // s.
            float frameLength = 5f / 6f;
            int positionSplits = 2;
            for (int i = 0; i < waveCount; i++)
            {
                // Random offset from 0 up to just under 5/6 s. Both the keyframe times and the
                // animation offset use it, so the waves do not pulse together.
                float randStartTime = (float)random.NextDouble() * frameLength;

                // Two keyframes per position: one at the start of its slot and one at the end,
                // both with the same rectangle. The wave therefore holds still for the slot and
                // then moves to a new spot.
                treeViewPanel.clips[startClipIndex].keyframes = new ComicClip.Keyframe[frameCount * positionSplits];
                treeViewPanel.clips[startClipIndex].resizeToDest = false;
                treeViewPanel.clips[startClipIndex].animTimeOffset = -randStartTime;

                for (int frame = 0; frame < frameCount; frame++)
                {
                    float randPosX = (float)random.NextDouble();
                    float randPosY = (float)random.NextDouble();
                    FloatRectangle waveRect = new FloatRectangle(
                        TheMath.Lerp(bottomHalf.corner0.X, bottomHalf.corner1.X, randPosX),
                        TheMath.Lerp(bottomHalf.corner0.Y, bottomHalf.corner1.Y, randPosY),
                        100, 100);

                    // Lower waves come out bigger. randPosY 0, at the top of the area, gives scale
                    // 0.05. randPosY 1, at the bottom, gives 0.25. The same random value sets both
                    // height and size.
                    float waveSize = TheMath.Lerp(0.05f, 0.25f, randPosY);
                    Vector2 waveScale = new Vector2(waveSize, waveSize);
                    // Slot j covers j * 5/6 + offset to (j + 1) * 5/6 + offset. With offset 0.4
                    // and j = 2, that is 2.067 s to 2.9 s.
                    treeViewPanel.clips[startClipIndex].keyframes[frame * positionSplits + 0] = new ComicClip.Keyframe { timeSeconds = frame * frameLength + randStartTime, destRect = waveRect, depth = depth, scale = waveScale };
                    treeViewPanel.clips[startClipIndex].keyframes[frame * positionSplits + 1] = new ComicClip.Keyframe { timeSeconds = (frame + 1) * frameLength + randStartTime, destRect = waveRect, depth = depth, scale = waveScale };
                }
                // Only the last keyframe, index 11, carries jumpIndex 0, pointing back at the
                // wave's first position.
                treeViewPanel.clips[startClipIndex].keyframes[(frameCount - 1) * positionSplits + 1].jumpIndex = 0;

                depth += depthIncrease;
                startClipIndex++;
            }

            {
                // Covers the area from the water's bottom edge to the bottom of the viewport. Its
                // depth is the value left after the loop: 0.03 + 8 * 0.01 = 0.11.
                FloatRectangle blackSkyRect = new FloatRectangle(0, water_start.Bottom, screenRect.Width, screenRect.Height - water_start.Bottom);
                treeViewPanel.clips[startClipIndex].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = blackSkyRect, color = Color.Black, depth = depth } };

                // Birds start looping at 0.1 s. Breeze starts at 0.25 s at volume 0.1.
                treeViewPanel.audioTracks.Add(new ComicAudioTrack("birds1", new ComicAudioKeyframe { timeSeconds = 0.1f, op = ComicAudioOperation.PlayLoop }));
                treeViewPanel.audioTracks.Add(new ComicAudioTrack("breeze1", new ComicAudioKeyframe { timeSeconds = 0.25f, volume = 0.1f }));
            }
        }

        /// <summary>
        /// Twelve panels played as one sequence. Null until Init runs.
        /// </summary>
        public static ComicPanel[] treefall = null;

        /// <summary>
        /// Builds the twelve-panel fight sequence. All panels share one background clip, and the
        /// characters are placed on a common bottom line at y = 940.
        /// </summary>
        private static void InitTreeFall()
        {
            Color bgColor = new Color(0.7058824f, 0.28627452f, 0.28627452f);
            FloatRectangle bgRect = new FloatRectangle(0, 140, 1920, 800);

            // One ComicClip instance is put into every panel below. Changing its keyframes changes
            // the background of all twelve panels.
            ComicClip bgClip = new ComicClip();
            bgClip.keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { color = bgColor, destRect = bgRect } };

            // Clip slot 0 of every panel is the shared background, so each panel's own art starts
            // at clips[1]. Panels list up to three extra images; the last panel passes no second
            // argument.
            treefall = new ComicPanel[]{
                new ComicPanel(new ComicClip[] { bgClip, new ComicClip("Image/loadscreens/treefall00") }, 2f),

                new ComicPanel(new ComicClip[] { bgClip, new ComicClip("Image/loadscreens/treefall01"), new ComicClip("Image/loadscreens/treefall02") }, 1.5f),
                new ComicPanel(new ComicClip[] { bgClip, new ComicClip("Image/loadscreens/treefall03") }, 1.5f),
                new ComicPanel(new ComicClip[] { bgClip, new ComicClip("Image/loadscreens/treefall04") }, 2f),

                new ComicPanel(new ComicClip[] { bgClip, new ComicClip("Image/loadscreens/treefall05") }, 0.5f),
                new ComicPanel(new ComicClip[] { bgClip, new ComicClip("Image/loadscreens/treefall06") }, 0.25f),
                new ComicPanel(new ComicClip[] { bgClip, new ComicClip("Image/loadscreens/treefall07") }, 0.25f),
                new ComicPanel(new ComicClip[] { bgClip, new ComicClip("Image/loadscreens/treefall08"), new ComicClip("Image/loadscreens/treefall09") }, 0.75f),
                new ComicPanel(new ComicClip[] { bgClip, new ComicClip("Image/loadscreens/treefall10"), new ComicClip("Image/loadscreens/treefall09") }, 4f),
                new ComicPanel(new ComicClip[] { bgClip
                    , new ComicClip("Image/loadscreens/treefall11"), new ComicClip("Image/loadscreens/treefall11"), new ComicClip("Image/loadscreens/treefall12"), new ComicClip("Image/loadscreens/treefall09") }, 1f),
                new ComicPanel(new ComicClip[] { bgClip, new ComicClip("Image/loadscreens/treefall11"), new ComicClip("Image/loadscreens/treefall12"), new ComicClip("Image/loadscreens/treefall13") }, 2f),
                new ComicPanel(new ComicClip[] { bgClip, new ComicClip("Image/loadscreens/treefall11"), new ComicClip("Image/loadscreens/treefall12"), new ComicClip("Image/loadscreens/treefall14") })
            };

            FloatRectangle gemGirlBase = new FloatRectangle(0, 0, 372, 778);
            FloatRectangle sheldaBase = new FloatRectangle(0, 0, 438, 620);
            FloatRectangle sakuBase = new FloatRectangle(0, 0, 696, 724);
            FloatRectangle soulBase = new FloatRectangle(0, 0, 1188, 778);
            FloatRectangle ovhaGBase = new FloatRectangle(0, 0, 572, 782);
            FloatRectangle ovhaSkullBase = new FloatRectangle(0, 0, 567, 450);
            FloatRectangle ovhaScarfBase = new FloatRectangle(0, 0, 543, 478);
            FloatRectangle ovhaEyeBase = new FloatRectangle(0, 0, 563, 537);
            FloatRectangle ovhaClawBase = new FloatRectangle(0, 0, 543, 379);
            FloatRectangle ovhaClubBase = new FloatRectangle(0, 0, 487, 293);

            FloatRectangle bgBase = new FloatRectangle(0, 0, 1920, 800);
            FloatRectangle bgMasksBase = new FloatRectangle(0, 0, 44, 800);

            FloatRectangle judgeWorldBase = new FloatRectangle(0, 0, 1920, 606);
            FloatRectangle judgeFaceBase = new FloatRectangle(0, 0, 191, 306);
            FloatRectangle judgeReactBase = new FloatRectangle(0, 0, 200, 346);

            // Horizontal centre of the 1920-wide canvas. It is hard-coded here rather than read
            // from the viewport.
            float mid = 960f;

            // Common bottom line for the character art: the background band's bottom edge, 140 +
            // 800 = 940.
            float firstShowBottom = bgRect.Bottom;

            // Centred on x = 960 and standing on y = 940: x = 960 - 219 = 741, y = 940 - 620 =
            // 320.
            FloatRectangle shelda = sheldaBase; shelda.Offset(mid - shelda.Width / 2, firstShowBottom - sheldaBase.Height);
            treefall[0].clips[1].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = shelda, depth = 0.1f } };
            treefall[0].audioTracks.Add(new ComicAudioTrack(null, new ComicAudioKeyframe{op = ComicAudioOperation.PlayOnce, timeSeconds = 0f }));

            // Shares its left edge with the previous figure and stands on the same bottom line.
            FloatRectangle gemGirl = gemGirlBase; gemGirl.Offset(shelda.Left, firstShowBottom - gemGirlBase.Height);
            // x = 960 * 3 = 2880 is well past the right edge of the 1920 canvas. The clip that
            // uses it starts out of view.
            FloatRectangle sak = sakuBase; sak.Offset(mid * 3, firstShowBottom - sakuBase.Height);
            FloatRectangle ovhaG = sakuBase; ovhaG.Offset(gemGirl.Right, firstShowBottom - sakuBase.Height);

            treefall[1].clips[1].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = gemGirl, depth = 0.1f } };
            // Clip 2 jumps from x = 2880 at 1 s to the spot right of the previous figure at 1.5 s.
            // The leap and grab sounds below are at the same two times.
            treefall[1].clips[2].keyframes = new ComicClip.Keyframe[] {
                new ComicClip.Keyframe { timeSeconds = 1f, destRect = sak, depth = 0.1f },
                new ComicClip.Keyframe { timeSeconds = 1.5f, destRect = ovhaG, depth = 0.1f }
            };

            // Breath at 0 s, leap at 1 s, grab at 1.5 s, matching the clip keyframes above.
            treefall[1].audioTracks.Add(new ComicAudioTrack(System.IO.Path.Combine("fight", "breathe1"), new ComicAudioKeyframe { timeSeconds = 0f }));
            treefall[1].audioTracks.Add(new ComicAudioTrack(System.IO.Path.Combine("fight", "leap1"), new ComicAudioKeyframe { timeSeconds = 1f }));
            treefall[1].audioTracks.Add(new ComicAudioTrack(System.IO.Path.Combine("fight", "grab1"),  new ComicAudioKeyframe { timeSeconds = 1.5f }));

            FloatRectangle soul = soulBase; soul.Offset(gemGirl.Left - 30, firstShowBottom - soulBase.Height);
            treefall[2].clips[1].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = soul, depth = 0.1f } };

            // Centred on the bottom line, with copies 5 px to each side. The three keyframes go
            // left, right and left within 50 ms, and jumpIndex 0 refers back to the first. The
            // depth also changes between 0.05 and 0.15 along the way.
            FloatRectangle judgeFace = ovhaGBase; judgeFace.Offset(mid - ovhaGBase.Width / 2, firstShowBottom - ovhaGBase.Height);
            FloatRectangle judgeFaceLeft = judgeFace; FloatRectangle judgeFaceRight = judgeFace;
            judgeFaceLeft.Offset(-5, 0); judgeFaceRight.Offset(5, 0);
            treefall[3].clips[1].keyframes = new ComicClip.Keyframe[] {
                new ComicClip.Keyframe {
                    timeSeconds = 0f,
                    destRect = judgeFaceLeft,
                    depth = 0.05f
                },
                new ComicClip.Keyframe {
                    timeSeconds = 25f / 1000f,
                    destRect = judgeFaceRight,
                    depth = 0.1f
                },
                new ComicClip.Keyframe {
                    timeSeconds = 50f / 1000f,
                    destRect = judgeFaceLeft,
                    depth = 0.15f,
                    jumpIndex = 0
                }
            };
            // Starts the sound at 0 s and lowers it to half volume at 1.9 s.
            treefall[3].audioTracks.Add(new ComicAudioTrack("onijaHold1",
                new ComicAudioKeyframe { timeSeconds = 0f },
                new ComicAudioKeyframe { timeSeconds = 1.9f, volume = 0.5f, op = ComicAudioOperation.Adjust }
                ));

            // Horizontal centre at 0.66 of the canvas centre: x = 633.6 - 283.5 = 350.1.
            FloatRectangle winkali = ovhaSkullBase; winkali.Offset(mid * 0.66f - ovhaSkullBase.Width / 2, firstShowBottom - ovhaSkullBase.Height);
            treefall[4].clips[1].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = winkali, depth = 0.1f } };

            // Starts at half volume, which matches where the previous panel left it. It fades to 0
            // by 0.49 s and stops at 0.49 s, just under the 0.5 given to this panel's constructor.
            treefall[4].audioTracks.Add(new ComicAudioTrack("onijaHold1",
                new ComicAudioKeyframe { timeSeconds = 0f, volume = 0.5f },
                new ComicAudioKeyframe { timeSeconds = 0.49f, volume = 0f, op = ComicAudioOperation.Adjust },
                new ComicAudioKeyframe { timeSeconds = 0.49f, op = ComicAudioOperation.Stop }
                ));

            FloatRectangle ovhaScarf = ovhaScarfBase; ovhaScarf.Offset(winkali.Left, firstShowBottom - ovhaScarfBase.Height);
            treefall[5].clips[1].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = winkali, depth = 0.1f } };

            // The next two figures are placed relative to the same left edge, 10 px and 230 px to
            // its right.
            FloatRectangle ovhaEye = ovhaEyeBase; ovhaEye.Offset(winkali.Left + 10, firstShowBottom - ovhaEyeBase.Height);
            treefall[6].clips[1].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = ovhaEye, depth = 0.1f } };

            FloatRectangle ovhaClaw = ovhaClawBase; ovhaClaw.Offset(winkali.Left + 230, firstShowBottom - ovhaClawBase.Height);
            treefall[7].clips[1].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = ovhaClaw, depth = 0.1f } };

            // Starts at the claw's left edge, half a claw height above the claw's top. Its end
            // copy changes only x, to 1930, just past the right edge of the canvas. The club
            // travels across the screen in 0.5 s.
            FloatRectangle ovhaClub = ovhaClubBase; ovhaClub.Offset(ovhaClaw.Left, ovhaClaw.Top - ovhaClawBase.Height / 2);
            FloatRectangle ovhaClubEnd = ovhaClub; ovhaClubEnd.corner0.X = 1930; ovhaClubEnd.corner1.X = ovhaClubEnd.corner0.X + ovhaClubBase.Width;
            treefall[7].clips[2].keyframes = new ComicClip.Keyframe[] {
                new ComicClip.Keyframe { timeSeconds = 0f, destRect = ovhaClub, depth = 0.1f },
                new ComicClip.Keyframe { timeSeconds = 0.5f, destRect = ovhaClubEnd, depth = 0.1f }
            };

            // Leap and throw both fire at 0 s, together with the first club keyframe.
            treefall[7].audioTracks.Add(new ComicAudioTrack(
                System.IO.Path.Combine("fight", "leap1"),
                new ComicAudioKeyframe { timeSeconds = 0f }
                ));
            treefall[7].audioTracks.Add(new ComicAudioTrack(
                System.IO.Path.Combine("fight", "throw1"),
                new ComicAudioKeyframe { timeSeconds = 0f }
                ));
            // This track has no sound name. Its StopMusicImmediately keyframe silences the music when
            // this panel starts.
            treefall[7].audioTracks.Add(new ComicAudioTrack(
                null,//Stop music track
                new ComicAudioKeyframe { op = ComicAudioOperation.StopMusicImmediately, timeSeconds = 0f }
                ));
            
            // Song chosen for this panel. It is set after the stop-music track above.
            treefall[7].songName = System.IO.Path.Combine("alts", "track03_doItYou_2");

            // The full-width scene image, bottom-aligned to y = 940, so its top is 140.
            FloatRectangle bg = bgBase; bg.Offset(0, firstShowBottom - bgBase.Height);
            treefall[8].clips[1].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = bg, depth = 0.1f } };

            // Birds start looping at 0 s. Breeze starts at 0.1 s at volume 0.2.
            treefall[8].audioTracks.Add(
                new ComicAudioTrack("birds1", new ComicAudioKeyframe { timeSeconds = 0f, op = ComicAudioOperation.PlayLoop })
                );
            treefall[8].audioTracks.Add(
                new ComicAudioTrack("breeze1", new ComicAudioKeyframe { timeSeconds = 0.1f, volume = 0.2f })
                );

            // Scales the image to 1%: 487 * 0.01 = 4.87 by 2.93 px.
            float masksScale = 0.01f;

            // Scaling corner1 scales the size only because corner0 is still (0, 0) at this point.
            // The Offset must come after the scaling, as here. It places the tiny image at (958,
            // 464).
            FloatRectangle bgMasks_start = ovhaClubBase;
                bgMasks_start.corner1 = bgMasks_start.corner1 * masksScale;
                bgMasks_start.Offset(mid - 2f, bg.Top + 324f);

            // Each step adds to the last: (5,2), (4,5), (3,8), then (2,16). The end lies 14 px
            // right of and 31 px below the start.
            FloatRectangle bgMasks_start2 = bgMasks_start; bgMasks_start2.Offset(5, 2);

            FloatRectangle bgMasks_start3 = bgMasks_start2; bgMasks_start3.Offset(4, 5);

            FloatRectangle bgMasks_start4 = bgMasks_start3; bgMasks_start4.Offset(3, 8);

            FloatRectangle bgMasks_end = bgMasks_start4; bgMasks_end.Offset(2, 16);

            // The drift slows in x and speeds up in y. The rotation turns from 0 through π/4 to
            // π/2 by 1.8 s and then holds while the image keeps falling until 4 s.
            treefall[8].clips[2].keyframes = new ComicClip.Keyframe[5]{
                new ComicClip.Keyframe{ timeSeconds = 0.6f, destRect = bgMasks_start, depth = 0.2f, angleRadians = 0 },
                new ComicClip.Keyframe{ timeSeconds = 1.2f, destRect = bgMasks_start2, depth = 0.2f, angleRadians = MathHelper.PiOver4 },
                new ComicClip.Keyframe{ timeSeconds = 1.8f, destRect = bgMasks_start3, depth = 0.2f, angleRadians = MathHelper.PiOver2 },
                new ComicClip.Keyframe{ timeSeconds = 2.4f, destRect = bgMasks_start4, depth = 0.2f, angleRadians = MathHelper.PiOver2 },
                new ComicClip.Keyframe{ timeSeconds = 4f, destRect = bgMasks_end, depth = 0.2f, angleRadians = MathHelper.PiOver2 }
            };

            // A 44-px-wide strip at the band's top, plus copies exactly one band height above (y =
            // -660) and below (y = 940).
            FloatRectangle bgMasksBASE = bgMasksBase; bgMasksBASE.Offset(0, bg.Top);
            FloatRectangle bgMasksSky = bgMasksBASE; bgMasksSky.Offset(0, -bgRect.Height);
            FloatRectangle bgMasksGround = bgMasksBASE; bgMasksGround.Offset(0, bgRect.Height);
            // Clip 1 moves from the band to the copy above, and clip 2 from the copy below to the
            // band. Both take 0.25 s, and each ends with jumpIndex 0. The pair keeps one
            // continuous strip moving upward.
            treefall[9].clips[1].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = 0, destRect = bgMasksBASE, depth = 0.1f },
                new ComicClip.Keyframe{ timeSeconds = 0.25f, destRect = bgMasksSky, depth = 0.1f, jumpIndex = 0}
            };
            treefall[9].clips[2].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = 0, destRect = bgMasksGround, depth = 0.1f },
                new ComicClip.Keyframe{ timeSeconds = 0.25f, destRect = bgMasksBASE, depth = 0.1f, jumpIndex = 0}
            };

            // Vertically centred in the band: top = 540 - 303 = 237. The high copy is 1080 px
            // lower, at 1317, fully below the screen.
            FloatRectangle judgeWorld = judgeWorldBase; judgeWorld.Offset(0, bgRect.Center.Y - judgeWorldBase.Height / 2);
            FloatRectangle judgeWorldHigh = judgeWorld; judgeWorldHigh.Offset(0, 1080);
            // The image rises from 1317 to 237 between 0.75 s and 1 s.
            treefall[9].clips[3].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = 3f/4f, destRect = judgeWorldHigh, depth = 0.2f},
                new ComicClip.Keyframe{ timeSeconds = 1f, destRect = judgeWorld, depth = 0.2f} };//final position

            // The image at 90% of its size is 438.3 by 263.7. It is placed so that before rotation
            // its centre would sit 30 px above y = 540.
            FloatRectangle bgMasksReaction = ovhaClubBase; bgMasksReaction.corner1 = bgMasksReaction.corner1 * 0.9f;
            bgMasksReaction.Offset(mid - bgMasksReaction.Width / 2, 540f - bgMasksReaction.Height / 2 - 30f);

            //Important rotation stuff:
            Vector2 bgMasksScreenCenterPivot = ovhaClubBase.Center;
            // Offsets the rectangle by the scaled pivot, (243.5, 146.5) * 0.9 = (219.15, 131.85).
            // corner0 then lands on (960, 510). The keyframes rotate by π/2 about localPivot, the
            // unscaled image centre.
            bgMasksReaction.Offset(bgMasksScreenCenterPivot * 0.9f);

            // Only y changes, by 30 px, between 0 s and 1 s. The angle and pivot stay fixed.
            FloatRectangle bgMasksReactionRight = bgMasksReaction; bgMasksReactionRight.Offset(0, 30);
            treefall[9].clips[4].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = 0f, destRect = bgMasksReaction,
                    depth = 0.3f, angleRadians = MathHelper.PiOver2, localPivot = bgMasksScreenCenterPivot },
                new ComicClip.Keyframe{ timeSeconds = 1f, destRect = bgMasksReactionRight,
                    depth = 0.3f, angleRadians = MathHelper.PiOver2, localPivot = bgMasksScreenCenterPivot }
            };

            // Wind loops from silence, rises to 0.5 by 0.25 s and stops at 0.95 s. At 0.95 s the
            // block and slam sounds below take over.
            treefall[9].audioTracks.Add(new ComicAudioTrack(
                "wind1",
                new ComicAudioKeyframe { timeSeconds = 0f, op = ComicAudioOperation.PlayLoop, volume = 0f },
                new ComicAudioKeyframe { timeSeconds = 0.25f, op = ComicAudioOperation.Adjust, volume = 0.5f },
                new ComicAudioKeyframe { timeSeconds = 0.95f, op = ComicAudioOperation.Stop }
                ));
            treefall[9].audioTracks.Add(new ComicAudioTrack(
                System.IO.Path.Combine("fight", "block1"),
                new ComicAudioKeyframe { timeSeconds = 0.95f }
                ));
            treefall[9].audioTracks.Add(new ComicAudioTrack(
                System.IO.Path.Combine("fight", "slam1"),
                new ComicAudioKeyframe { timeSeconds = 0.95f, volume = 0.75f, pitch = -1f }
                ));

            // Reuses the rectangle of the image that slid in during the previous panel. The panel
            // starts where that one ended.
            FloatRectangle bgMask = judgeWorld;
            // Negative y moves up by 40 px. Down, hold, back takes 2 * 0.1 = 0.2 s.
            Vector2 bobDownAmount = new Vector2(0, -40);
            float halfBobTime = 0.1f;

            treefall[10].clips[1].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = bgMasksBASE, depth = 0.1f } };

            // The background and the fist take the same offset at the same times, so they move as
            // one.
            FloatRectangle bobDownBgMask = bgMask; bobDownBgMask.Offset(bobDownAmount);
            treefall[10].clips[2].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = 0, destRect = bgMask, depth = 0.2f },
                new ComicClip.Keyframe{ timeSeconds = halfBobTime, destRect = bobDownBgMask, depth = 0.2f },
                new ComicClip.Keyframe{ timeSeconds = halfBobTime * 2, destRect = bgMask, depth = 0.2f }
            };

            // Placed relative to the scene's top-left corner. With that corner at (0, 237) the
            // fist lands at (878, 569).
            FloatRectangle fist = judgeFaceBase; fist.Offset(bgMask.corner0 + new Vector2(878, 332));
            FloatRectangle fistBob = fist; fistBob.Offset(bobDownAmount);
            treefall[10].clips[3].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = 0, destRect = fist, depth = 0.3f },
                new ComicClip.Keyframe{ timeSeconds = halfBobTime, destRect = fistBob, depth = 0.3f },
                new ComicClip.Keyframe{ timeSeconds = halfBobTime * 2, destRect = fist, depth = 0.3f }
            };

            // The last panel holds the final, still positions of the previous panel. A smaller
            // image replaces the fist at an offset of (858, 214).
            treefall[11].clips[1].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = bgMasksBASE, depth = 0.1f } };

            treefall[11].clips[2].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = bgMask, depth = 0.2f } };

            FloatRectangle smallFist = judgeReactBase; smallFist.Offset(bgMask.corner0 + new Vector2(858, 214));
            treefall[11].clips[3].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = smallFist, depth = 0.3f } };

            treefall[11].audioTracks.Add(new ComicAudioTrack(
                System.IO.Path.Combine("fight", "breathe1"),
                new ComicAudioKeyframe { timeSeconds = 0.1f }
                ));
        }

        /// <summary>
        /// Null until Init runs InitDive.
        /// </summary>
        public static ComicPanel divePanel = null;

        /// <summary>
        /// Builds the underwater dive shot. The clips use rising depth values from a running
        /// counter. Two light rays alternate in brightness, three divers sink slowly while bubble
        /// animations trail above them, and black bars frame the letterbox band.
        /// </summary>
        private static void InitDive()
        {
            // Fixed clip roles by index: 0 backdrop, 1-2 light rays, 3 shine backing, 4 lake
            // waves, then diver and bubble pairs at 5-6, 7-8 and 9-10. Index 11 is a bar, 12-13
            // the top and bottom black bars. Every clips[n] assignment below depends on this
            // order.
            ComicClip[] clips = {
                new ComicClip(),//bgClip
                new ComicClip(Path.Combine("Image", "particles", "godRay")),
                new ComicClip(Path.Combine("Image", "particles", "godRay")),
                new ComicClip(Path.Combine("Image", "gui", "fade")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "lakeWaves")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "characters", "ipo", "dive")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "particles", "bubbles")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "characters", "agridge", "dive")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "particles", "bubbles")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "characters", "winkali", "dive")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "particles", "bubbles")),
                new ComicClip(Path.Combine("Image", "gui", "fade")),//Bg bars
                new ComicClip(),//Top black
                new ComicClip()//Bot black
            };

            divePanel = new ComicPanel(clips, 4f);

            // The letterbox band, y 140 to 940. Here it is named screenRect even though it is not
            // the full screen.
            FloatRectangle screenRect = new FloatRectangle(0, 140, 1920, 800);

            // Starts 240 px above the band, at y = -100. It is 0.66 of the canvas wide (1267.2)
            // and 320 tall. The second ray uses a FlipY copy of it.
            FloatRectangle godRayBase = new FloatRectangle(288, screenRect.Top + -240, 1920 * 0.66f, 80 * 4);
            // flashColor is the same tint as myColor, with alpha set to 25 of 255.
            Color myColor = new Color(0.5f, 0.5f, 0.9f); Color flashColor = myColor; flashColor.A = 25;
            FloatRectangle identityRect = godRayBase; identityRect.FlipY();

            FloatRectangle shineRay = new FloatRectangle(192, screenRect.Top + 40, 384, 40);

            float angle = MathHelper.PiOver4;
            float depth = 0.01f;
            // The counter starts at 0.01 and grows by 0.01 each time a clip takes its depth. The
            // backdrop gets 0.01 and the rays 0.02 and 0.03.
            float depthIncrease = depth;

            divePanel.clips[0].keyframes = new ComicClip.Keyframe[1]
                { new ComicClip.Keyframe { destRect = screenRect, color = new Color(0, 0, 0.1f), depth = depth } };
            depth += depthIncrease;
            float god1Depth = depth;
            depth += depthIncrease; float god2Depth = depth;
            depth += depthIncrease;

            // The two rays run the same 2 s cycle in opposite phase. When one is at full tint the
            // other is at the faint flash tint. Both end with jumpIndex 0.
            divePanel.clips[1].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = 0f, destRect = godRayBase, color = myColor, angleRadians = angle, depth = god1Depth },
                new ComicClip.Keyframe { timeSeconds = 1f, destRect = godRayBase, color = flashColor, angleRadians = angle, depth = god1Depth },
                new ComicClip.Keyframe { timeSeconds = 2f, destRect = godRayBase, color = myColor, angleRadians = angle, depth = god1Depth, jumpIndex = 0 }
            };
            divePanel.clips[2].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = 0f, destRect = identityRect, color = flashColor, angleRadians = angle, depth = god2Depth },
                new ComicClip.Keyframe { timeSeconds = 1f, destRect = identityRect, color = myColor, angleRadians = angle, depth = god2Depth },
                new ComicClip.Keyframe { timeSeconds = 2f, destRect = identityRect, color = flashColor, angleRadians = angle, depth = god2Depth, jumpIndex = 0 }
            };

            // x = 1920, y = 140. Width = shineRay.Bottom + half its height = 220 + 20 = 240.
            // Height = 1920. It is drawn rotated π/2.
            FloatRectangle highShineRaySkyRect = new FloatRectangle(1920, screenRect.Top, shineRay.Bottom + shineRay.Height * 0.5f, 1920);

            float highShine1Depth = depth; depth += depthIncrease;

            divePanel.clips[3].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { destRect = highShineRaySkyRect, color = new Color(0.1f, 0.1f, 0.2f), depth = highShine1Depth, angleRadians = MathHelper.PiOver2 }
            };

            Color transparentFlash = new Color(8, 8, 1f, 0.5f);
            Color transparentFlash2 = new Color(8, 8, 1f, 0.6f);

            float animShine0Depth = depth; depth += depthIncrease;

            // The lake waves play at half rate on the thin shine strip. Its alpha moves between
            // 0.5 and 0.6 over a 2 s cycle.
            divePanel.clips[4].animPlayRate = 0.5f;
            divePanel.clips[4].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = 0f, destRect = shineRay, color = transparentFlash, depth = animShine0Depth },
                new ComicClip.Keyframe { timeSeconds = 1f, destRect = shineRay, color = transparentFlash2, depth = animShine0Depth },
                new ComicClip.Keyframe { timeSeconds = 2f, destRect = shineRay, color = transparentFlash, depth = animShine0Depth, jumpIndex = 0 }
            };

            // Sinking durations are multiples of 30 s: 36 s, 45 s and 30 s for the three divers.
            float revealFloatTime = 30f;
            float bubbleSmoothness = 0.5f;//High is slower

            FloatRectangle bubbleBase = new FloatRectangle(0, 0, 68, 109);
            Color ipoBubbleColor = new Color(0.95f, 0.95f, 1f, 0.66f);
            Vector2 playerBubbleDrift = new Vector2(-10, -30);

            // The first diver starts at the shine strip's top-left plus (300, 100), which is (492,
            // 280). It sinks 400 px right and 800 px down.
            FloatRectangle blscBase = new FloatRectangle(0, 0, 194, 118);
            blscBase.Offset(shineRay.TopLeft + new Vector2(300, 100));
            FloatRectangle blsc_under = blscBase; blsc_under.Offset(400, 800);
            Vector2 otherBubbleDrift = new Vector2(0, -110);

            // Bubble start and end are the diver's start and end centres, lifted by the drift. The
            // bubbles follow the diver's path from just above it.
            FloatRectangle otherBubble1Start = bubbleBase; otherBubble1Start.Offset(blscBase.Center + otherBubbleDrift);
            FloatRectangle otherBubble1End = bubbleBase; otherBubble1End.Offset(blsc_under.Center + otherBubbleDrift);

            float otherBubble1Duration = revealFloatTime * 1.2f;

            // The diver animation plays at bubbleSmoothness rate in ping-pong mode. The sprite
            // keeps its own size, since resizeToDest is false.
            divePanel.clips[5].animPlayRate = bubbleSmoothness;
            divePanel.clips[5].animPingPong = true;
            divePanel.clips[5].resizeToDest = false;
            divePanel.clips[5].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = 0f, destRect = blscBase, depth = depth },
                new ComicClip.Keyframe { timeSeconds = otherBubble1Duration, destRect = blsc_under, depth = depth }
            };
            depth += depthIncrease;

            // The bubbles start their animation 1 s in, repeat with 1 s between runs, and use
            // playerBubbleDrift as animTimeScaledOffset. They keep the semi-transparent bubble
            // tint.
            divePanel.clips[6].animTimeOffset = 1f;
            divePanel.clips[6].secondsBetweenAnims = 1f;
            divePanel.clips[6].animPlayRate = bubbleSmoothness;
            divePanel.clips[6].resizeToDest = false;
            divePanel.clips[6].animTimeScaledOffset = playerBubbleDrift;
            divePanel.clips[6].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = 0f, destRect = otherBubble1Start, color = ipoBubbleColor, depth = depth },
                new ComicClip.Keyframe { timeSeconds = otherBubble1Duration, destRect = otherBubble1End, color = ipoBubbleColor, depth = depth }
            };
            depth += depthIncrease;

            // Second diver: a 148x106 image at (392, 330), sinking (450, 800) over 45 s. Its
            // bubble drift is reassigned to (30, -75) before the bubble rectangles are built.
            FloatRectangle easBase = new FloatRectangle(0, 0, 148, 106);
            easBase.Offset(shineRay.TopLeft + new Vector2(200, 150));
            FloatRectangle eas_under = easBase; eas_under.Offset(450, 800);
            otherBubbleDrift = new Vector2(30, -75);
            FloatRectangle otherBubble2Start = bubbleBase; otherBubble2Start.Offset(easBase.Center + otherBubbleDrift);
            FloatRectangle otherBubble2End = bubbleBase; otherBubble2End.Offset(eas_under.Center + otherBubbleDrift);

            float otherBubble2Duration = revealFloatTime * 1.5f;

            divePanel.clips[7].animPlayRate = bubbleSmoothness;
            divePanel.clips[7].animPingPong = true;
            divePanel.clips[7].resizeToDest = false;
            divePanel.clips[7].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = 0f, destRect = easBase, depth = depth },
                new ComicClip.Keyframe { timeSeconds = otherBubble2Duration, destRect = eas_under, depth = depth }
            };
            depth += depthIncrease;

            divePanel.clips[8].animTimeOffset = 0.3f;
            divePanel.clips[8].secondsBetweenAnims = 1f;
            divePanel.clips[8].animPlayRate = bubbleSmoothness;
            divePanel.clips[8].animTimeScaledOffset = playerBubbleDrift;
            divePanel.clips[8].resizeToDest = false;
            divePanel.clips[8].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = 0f, destRect = otherBubble2Start, color = ipoBubbleColor, depth = depth },
                new ComicClip.Keyframe { timeSeconds = otherBubble2Duration, destRect = otherBubble2End, color = ipoBubbleColor, depth = depth }
            };
            depth += depthIncrease;

            // Third diver: 140x166 at (642, 360), sinking (600, 800) over 30 s, with drift (-20,
            // -130). Its bubbles use 1.1 s between runs, the others 1 s.
            FloatRectangle wikaliBase = new FloatRectangle(0, 0, 140, 166);
            wikaliBase.Offset(shineRay.TopLeft + new Vector2(450, 180));
            FloatRectangle wikali_under = wikaliBase; wikali_under.Offset(600, 800);
            otherBubbleDrift = new Vector2(-20, -130);
            FloatRectangle otherBubble3Start = bubbleBase; otherBubble3Start.Offset(wikaliBase.Center + otherBubbleDrift);
            FloatRectangle otherBubble3End = bubbleBase; otherBubble3End.Offset(wikali_under.Center + otherBubbleDrift);

            float otherBubble3Duration = revealFloatTime;

            divePanel.clips[9].animPlayRate = bubbleSmoothness;
            divePanel.clips[9].animPingPong = true;
            divePanel.clips[9].resizeToDest = false;
            divePanel.clips[9].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = 0f, destRect = wikaliBase, depth = depth },
                new ComicClip.Keyframe { timeSeconds = otherBubble3Duration, destRect = wikali_under, depth = depth }
            };
            depth += depthIncrease;

            divePanel.clips[10].animTimeOffset = 1.5f;
            divePanel.clips[10].secondsBetweenAnims = 1f + 0.1f;
            divePanel.clips[10].animPlayRate = bubbleSmoothness;
            divePanel.clips[10].animTimeScaledOffset = playerBubbleDrift;
            divePanel.clips[10].resizeToDest = false;
            divePanel.clips[10].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = 0f, destRect = otherBubble3Start, color = ipoBubbleColor, depth = depth },
                new ComicClip.Keyframe { timeSeconds = otherBubble3Duration, destRect = otherBubble3End, color = ipoBubbleColor, depth = depth }
            };
            depth += depthIncrease;

            // Width 800 (the band height) and height 1920, placed at the band's bottom edge, drawn
            // black and rotated -π/2.
            FloatRectangle bgBarsBase = new FloatRectangle(0, screenRect.Bottom, screenRect.Height, 1920);
            float bgBars1Depth = depth; depth += depthIncrease;

            divePanel.clips[11].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { destRect = bgBarsBase, color = Color.Black, depth = bgBars1Depth, angleRadians = -MathHelper.PiOver2 }
            };

            // Black bars cover y 0..140 and 940..1080. Both use the counter's final depth value.
            FloatRectangle blackTop = new FloatRectangle(0, 0, 1920, screenRect.Top);
            divePanel.clips[12].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { destRect = blackTop, color = Color.Black, depth = depth }
            };

            FloatRectangle blackBot = new FloatRectangle(0, screenRect.Bottom, 1920, 1080 - screenRect.Bottom);
            divePanel.clips[13].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { destRect = blackBot, color = Color.Black, depth = depth }
            };

            // Dunk and drowned sounds at 0 s. The ambient loop starts silent at 0.5 s and rises to
            // full volume by 3.9 s.
            divePanel.audioTracks.Add(new ComicAudioTrack(
                "dunk1", new ComicAudioKeyframe { timeSeconds = 0f }
                ));
            divePanel.audioTracks.Add(new ComicAudioTrack(
                "drownedC1", new ComicAudioKeyframe { timeSeconds = 0f }
                ));
            divePanel.audioTracks.Add(new ComicAudioTrack(
                "ambientNether1",
                new ComicAudioKeyframe { timeSeconds = 0.5f, volume = 0, op = ComicAudioOperation.PlayLoop },
                new ComicAudioKeyframe { timeSeconds = 3.9f, volume = 1, op = ComicAudioOperation.Adjust }//Fade in
                ));
        }

        public static ComicPanel dragonIntroPanel = null;

        /// <summary>
        /// Builds the dragon intro: a drifting sky, tinted grass layers, eight grass waves, a
        /// walking party and three look-up animations, framed by black bars. clipIndex walks the
        /// clip array, so each block must run in array order.
        /// </summary>
        private static void InitDragonIntro()
        {
            // Twenty-two clips. The index walk reaches 22 only if each block below advances
            // clipIndex once per clip it uses. Changing the array means checking that count.
            ComicClip[] clips = new ComicClip[]{
                new ComicClip(),//Bg base
                new ComicClip(Path.Combine("Image", "loadscreens", "dragonIntroSky")),//Left piece
                new ComicClip(Path.Combine("Image", "loadscreens", "dragonIntroSky")),//Right piece
                new ComicClip(Path.Combine("Image", "loadscreens", "dragonIntroBg")),//Grass bg
                new ComicClip(Path.Combine("Image", "gui", "fade")),//Red filter

                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "palace", "wave10Frames")),

                new ComicClip(Path.Combine("Image", "loadscreens", "dragonIntroBg")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "loadscreens", "dragonIntroWalk1")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "loadscreens", "dragonIntroWalk2")),
                new ComicClip(Path.Combine("Image", "loadscreens", "dragonIntroFg")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "characters", "agridge", "lookUp")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "characters", "winkali", "lookUp")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "characters", "ipo", "lookUp")),

                new ComicClip(),//Bars top
                new ComicClip()//Bars bot
            };

            dragonIntroPanel = new ComicPanel(clips, 10f);

            FloatRectangle bgBase = new FloatRectangle(0, 140, 1920, 800);
            FloatRectangle grassBase = new FloatRectangle(0, 0, 1920, 633);
            FloatRectangle fgBase = new FloatRectangle(0, 0, 1332, 192);

            // The sky band starts at the top of the letterbox and is 398.09 tall, so its bottom is
            // at 538.09. The _L copy is 1920 to the right and the _R copy 1920 to the left.
            FloatRectangle skyBase = new FloatRectangle(0, bgBase.Top, 1920, 398.09f);
            FloatRectangle skyBase_L = skyBase; skyBase_L.Offset(1920, 0);
            FloatRectangle skyBase_R = skyBase; skyBase_R.Offset(-1920, 0);

            // The sky pair drifts one full width to the right over 300 s. clip 1 goes centre to
            // +1920 and clip 2 goes -1920 to centre, both ending with jumpIndex 0.
            float skySwitchTime = 300f;

            float depth = 0.01f;
            float depthIncrease = depth;
            int clipIndex = 0;

            //Bg
            dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { destRect = bgBase, color = new Color(1f, 0.9f, 0.9f), depth = depth } };
            depth += depthIncrease;
            clipIndex++;
            //Sky
            dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = 0, destRect = skyBase, depth = depth },
                new ComicClip.Keyframe { timeSeconds = skySwitchTime, destRect = skyBase_L, depth = depth, jumpIndex = 0 }
            };
            clipIndex++;
            dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = 0, destRect = skyBase_R, depth = depth },
                new ComicClip.Keyframe { timeSeconds = skySwitchTime, destRect = skyBase, depth = depth, jumpIndex = 0 }
            };
            depth += depthIncrease;
            clipIndex++;

            // The grass image's top is 30 px above the sky's bottom, at 508.09. It is flipped
            // vertically and tinted with 0.75 alpha.
            FloatRectangle grassRect_BASE = grassBase; grassRect_BASE.Offset(0, skyBase.Bottom - 30f);
            grassRect_BASE.FlipY();
            float grassDepth = depth; depth += depthIncrease;
            dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { destRect = grassRect_BASE, depth = grassDepth, color = new Color(0.6f, 0.6f, 0.7f, 0.75f) } };
            clipIndex++;

            // The band between the sky's bottom (538.09) and the letterbox bottom (940) is 401.91
            // high.
            FloatRectangle bgRect_BASE = new FloatRectangle(bgBase.Left, skyBase.Bottom, bgBase.Width, bgBase.Bottom - skyBase.Bottom);
            
            float bgDepth = depth; depth += depthIncrease;
            // Width and height are swapped (401.91 by 1920) and the rectangle is anchored at the
            // band's bottom-left, (0, 940). The -π/2 rotation works with the swap to fill the
            // band. This is the clip labelled as the red filter.
            FloatRectangle bgRect_Big = new FloatRectangle(0, 0, bgRect_BASE.Height, bgRect_BASE.Width);
            bgRect_Big.Offset(bgBase.BottomLeft);

            dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { destRect = bgRect_Big, angleRadians = -MathHelper.PiOver2, color = new Color(0.65f, 0.75f, 0.8f, 1f), depth = bgDepth } };
            clipIndex++;

            //Grass
            float grassSplit = skyBase.Bottom + 150;

            // Waves cover the left half only, 960 px wide. They start 150 px below the sky, at
            // 688.09, and run down to 940.
            FloatRectangle grassRect = new FloatRectangle(bgBase.Left, grassSplit, bgBase.Width * 0.5f, bgBase.Bottom - grassSplit);

            int grassWaveCount = 8;

            // Same seed as the lake view, so the random draws are the same sequence. Only the
            // rectangle and the size range differ, so the wave layout has the same relative
            // pattern.
            System.Random random = new System.Random(6);

            float frameLength = 5f / 6f;
            int frameCount = 6;
            int positionSplits = 2;
            for (int i = 0; i < grassWaveCount; i++)
            {
                float randStartTime = (float)random.NextDouble() * frameLength;

                dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[frameCount * positionSplits];
                dragonIntroPanel.clips[clipIndex].resizeToDest = false;
                dragonIntroPanel.clips[clipIndex].animTimeOffset = -randStartTime;

                for (int j = 0; j < frameCount; j++)
                {
                    float randPosX = (float)random.NextDouble();
                    float randPosY = (float)random.NextDouble();
                    FloatRectangle waveRect = new FloatRectangle(
                        TheMath.Lerp(grassRect.corner0.X, grassRect.corner1.X, randPosX),
                        TheMath.Lerp(grassRect.corner0.Y, grassRect.corner1.Y, randPosY),
                        100, 100);

                    // Larger scale range than the lake: 0.1 at the top of the area up to 0.5 at
                    // the bottom.
                    float waveSize = TheMath.Lerp(0.1f, 0.5f, randPosY);
                    Vector2 waveScale = new Vector2(waveSize, waveSize);
                    dragonIntroPanel.clips[clipIndex].keyframes[j * positionSplits + 0] = new ComicClip.Keyframe
                    {
                        timeSeconds = j * frameLength + randStartTime,
                        destRect = waveRect,
                        depth = depth,
                        scale = waveScale
                    };
                    dragonIntroPanel.clips[clipIndex].keyframes[j * positionSplits + 1] = new ComicClip.Keyframe
                    {
                        timeSeconds = (j + 1) * frameLength + randStartTime,
                        destRect = waveRect,
                        depth = depth,
                        scale = waveScale
                    };
                }
                dragonIntroPanel.clips[clipIndex].keyframes[(frameCount - 1) * positionSplits + 1].jumpIndex = 0;

                depth += depthIncrease;
                clipIndex++;
            }
            //Walkers
            {
                // The second copy of the background image, 1920x633, placed at y = 140 + 76 = 216.
                FloatRectangle farBgRect = grassBase; farBgRect.Offset(0, bgBase.Top + 76f);
                dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = farBgRect, depth = depth } };
                depth += depthIncrease;
                clipIndex++;

                // The walkers are 0.75 scale. walkScaleInverse (1 / 0.75) turns a desired 300 px
                // start into a 400 px offset.
                float walkScale = 0.75f;
                float walkScaleInverse = 1f / walkScale;
                Vector2 walkerScale = new Vector2(1f, 1f);
                int walkStepCount = 8;
                // Each walk step moves (-120, -6) * 0.75 = (-90, -4.5): left and slightly up.
                Vector2 walkStepOffset = new Vector2(-120f, -6f) * (walkScale * walkerScale.X);
                Vector2 walkAnchor = new Vector2(440f, 15f);
                float walkFeetY = walkAnchor.Y + 450.9f;
                // Scales the anchor about the feet line. With walkFeetY = 465.9: (15 - 465.9) *
                // 0.75 + 465.9 = 127.725.
                walkAnchor.Y = (walkAnchor.Y - walkFeetY) * walkScale * walkerScale.Y + walkFeetY;
                float walkStartX = 300f * walkScaleInverse / walkerScale.X;
                FloatRectangle walkRect = bgBase;
                // The start is pushed right and down by the whole walk, so the last step ends near
                // walkStartX. x: 400 + 90 * 8 = 1120. y: 127.725 + 4.5 * 8 * 0.5 = 145.725. Both
                // are added to bgBase's corner (0, 140).
                walkRect.Offset(walkStartX - walkStepOffset.X * walkStepCount, walkAnchor.Y - walkStepOffset.Y * walkStepCount * 0.5f);
                float stepDuration = 1.2f;
                Color hiddenColor = new Color(1f, 1f, 1f, 0f);

                // The postfix increments take two consecutive indices, 14 and 15, and leave
                // clipIndex at 16 for the foreground.
                int walk1Index = clipIndex++;
                int walk2Index = clipIndex++;

                dragonIntroPanel.clips[walk1Index].resizeToDest = false;
                dragonIntroPanel.clips[walk1Index].animPlayRate = 5f / 6f;
                // One step template. The first walk image shows from 0 to 1.2 s and is hidden
                // (alpha 0) from 1.2 to 2.4 s. Keyframes at the same time switch visibility at
                // that moment.
                dragonIntroPanel.clips[walk1Index].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { timeSeconds = 0f, destRect = walkRect, scale = walkerScale, depth = depth },
                    new ComicClip.Keyframe { timeSeconds = stepDuration, destRect = walkRect, scale = walkerScale, depth = depth },
                    new ComicClip.Keyframe { timeSeconds = stepDuration, destRect = walkRect, scale = walkerScale, color = hiddenColor, depth = depth },
                    new ComicClip.Keyframe { timeSeconds = 2f * stepDuration, destRect = walkRect, scale = walkerScale, color = hiddenColor, depth = depth }
                };
                dragonIntroPanel.clips[walk2Index].resizeToDest = false;
                dragonIntroPanel.clips[walk2Index].animPlayRate = 5f / 6f;
                // The mirror of the first template: hidden until 1.2 s, shown until 2.4 s, then
                // hidden. The two images take turns at each half-step.
                dragonIntroPanel.clips[walk2Index].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { timeSeconds = stepDuration, destRect = walkRect, scale = walkerScale, color = hiddenColor, depth = depth },
                    new ComicClip.Keyframe { timeSeconds = stepDuration, destRect = walkRect, scale = walkerScale, depth = depth },
                    new ComicClip.Keyframe { timeSeconds = 2f * stepDuration, destRect = walkRect, scale = walkerScale, depth = depth },
                    new ComicClip.Keyframe { timeSeconds = 2f * stepDuration, destRect = walkRect, scale = walkerScale, color = hiddenColor, depth = depth }
                };

                // Keeps the four-keyframe templates, then replaces each clip's array with room for
                // eight steps: 8 * 4 = 32 keyframes.
                ComicClip.Keyframe[] walk1Frames = dragonIntroPanel.clips[walk1Index].keyframes;
                ComicClip.Keyframe[] walk2Frames = dragonIntroPanel.clips[walk2Index].keyframes;
                dragonIntroPanel.clips[walk1Index].keyframes = new ComicClip.Keyframe[walkStepCount * walk1Frames.Length];
                dragonIntroPanel.clips[walk2Index].keyframes = new ComicClip.Keyframe[walkStepCount * walk2Frames.Length];

                for (int step = 0; step < walkStepCount; step++)
                {
                    // Step n moves the rectangle by n * (-90, -4.5) and shifts its times by n *
                    // 2.4 s. Step 7 starts at 16.8 s at x = 1120 - 630 = 490. Only the time and
                    // colour come from the template; rectangle, scale and depth are set fresh.
                    FloatRectangle stepRect = walkRect;
                    stepRect.Offset((float)step * walkStepOffset);
                    float stepTimeOffset = step * 2 * stepDuration;
                    int walk1Start = step * walk1Frames.Length;
                    int walk2Start = step * walk2Frames.Length;
                    for (int k = 0; k < walk1Frames.Length; k++)
                    {
                        ComicClip.Keyframe frame = walk1Frames[k];
                        dragonIntroPanel.clips[walk1Index].keyframes[k + walk1Start] = new ComicClip.Keyframe
                        {
                            timeSeconds = frame.timeSeconds + stepTimeOffset,
                            destRect = stepRect,
                            scale = walkerScale,
                            color = frame.color,
                            depth = depth
                        };
                    }
                    for (int k = 0; k < walk2Frames.Length; k++)
                    {
                        ComicClip.Keyframe frame = walk2Frames[k];
                        dragonIntroPanel.clips[walk2Index].keyframes[k + walk2Start] = new ComicClip.Keyframe
                        {
                            timeSeconds = frame.timeSeconds + stepTimeOffset,
                            destRect = stepRect,
                            scale = walkerScale,
                            color = frame.color,
                            depth = depth
                        };
                    }
                }

                ComicClip.Keyframe lastWalkFrame = dragonIntroPanel.clips[walk2Index].keyframes[walkStepCount * walk2Frames.Length - 1];
                lastWalkFrame.timeSeconds -= 0.05f;
                lastWalkFrame.color = Color.White;
                depth += depthIncrease;

                FloatRectangle fgRect = fgBase; fgRect.Offset(bgBase.Right - fgBase.Width, bgBase.Bottom - fgBase.Height);
                dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[] { new ComicClip.Keyframe { destRect = fgRect, depth = depth } };
                depth += depthIncrease;
                clipIndex++;

                // Agridge's look starts at 5 s at 5/6 rate. animTimeOffset -5 makes its animation
                // start together with its first keyframe. The length covers 0.5 units of
                // animation: 0.5 / (5/6) = 0.6 s.
                float agridgeLookRate = 5f / 6f;
                float agridgeLookStart = 5f;
                float agridgeLookLength = 0.5f / agridgeLookRate;
                FloatRectangle agridgeLookRect = new FloatRectangle(820, bgBase.Top + 650, 100, 100);
                dragonIntroPanel.clips[clipIndex].resizeToDest = false;
                dragonIntroPanel.clips[clipIndex].animPlayRate = agridgeLookRate;
                dragonIntroPanel.clips[clipIndex].animTimeOffset = -agridgeLookStart;
                // The second keyframe is at 5 + 0.6 - (1/120) / (5/6) = 5.59 s, which is 0.01 s
                // before the full length.
                dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { timeSeconds = agridgeLookStart, destRect = agridgeLookRect, depth = depth },
                    new ComicClip.Keyframe { timeSeconds = agridgeLookStart + agridgeLookLength - (1f / 120f) / agridgeLookRate, destRect = agridgeLookRect, depth = depth }
                };
                depth += depthIncrease;
                clipIndex++;

                // Winkali looks at 2 s for 1 / (5/6) = 1.2 s; its last keyframe is at 3.19 s.
                float winkaliLookRate = 5f / 6f;
                float winkaliLookStart = 2f;
                float winkaliLookLength = 1f / winkaliLookRate;
                FloatRectangle winkaliLookRect = new FloatRectangle(950, bgBase.Top + 600, 100, 100);
                dragonIntroPanel.clips[clipIndex].resizeToDest = false;
                dragonIntroPanel.clips[clipIndex].animPlayRate = winkaliLookRate;
                dragonIntroPanel.clips[clipIndex].animTimeOffset = -winkaliLookStart;
                dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { timeSeconds = winkaliLookStart, destRect = winkaliLookRect, depth = depth },
                    new ComicClip.Keyframe { timeSeconds = winkaliLookStart + winkaliLookLength - (1f / 120f) / winkaliLookRate, destRect = winkaliLookRect, depth = depth }
                };
                depth += depthIncrease;
                clipIndex++;

                // Ipo looks at 3.1 s for 1.2 s; its last keyframe is at 4.29 s. The three looks
                // come in the order Winkali, Ipo, Agridge.
                float ipoLookRate = 5f / 6f;
                float ipoLookStart = 3.1f;
                float ipoLookLength = 1f / ipoLookRate;
                FloatRectangle ipoLookRect = new FloatRectangle(850, bgBase.Top + 670, 100, 100);
                dragonIntroPanel.clips[clipIndex].resizeToDest = false;
                dragonIntroPanel.clips[clipIndex].animPlayRate = ipoLookRate;
                dragonIntroPanel.clips[clipIndex].animTimeOffset = -ipoLookStart;
                dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { timeSeconds = ipoLookStart, destRect = ipoLookRect, depth = depth },
                    new ComicClip.Keyframe { timeSeconds = ipoLookStart + ipoLookLength - (1f / 120f) / ipoLookRate, destRect = ipoLookRect, depth = depth }
                };
                depth += depthIncrease;
                clipIndex++;

                // Top bar from y 0 to 140, bottom bar from 940 to 1080, both black. These are the
                // last two clips, indices 20 and 21.
                dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{ new ComicClip.Keyframe{
                    destRect = new FloatRectangle(0, 0, 1920, bgBase.Top), depth = depth, color = Color.Black } };
                depth += depthIncrease;
                clipIndex++;
                dragonIntroPanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{ new ComicClip.Keyframe {
                    destRect = new FloatRectangle(0, bgBase.Bottom, 1920, 1080 - bgBase.Bottom), depth = depth, color = Color.Black } };

                depth += depthIncrease;
                clipIndex++;
                // Three ambient loops start at 0 s. The wind uses a lowered pitch and volume 0.02.
                dragonIntroPanel.audioTracks.Add(new ComicAudioTrack("waves1",
                    new ComicAudioKeyframe { timeSeconds = 0f, volume = 0.75f, op = ComicAudioOperation.PlayLoop }
                    ));
                dragonIntroPanel.audioTracks.Add(new ComicAudioTrack("birds1",
                    new ComicAudioKeyframe { timeSeconds = 0f, volume = 1f, op = ComicAudioOperation.PlayLoop }
                    ));
                dragonIntroPanel.audioTracks.Add(new ComicAudioTrack("wind1",
                    new ComicAudioKeyframe { timeSeconds = 0f, pitch = -1f, volume = 0.02f, op = ComicAudioOperation.PlayLoop }
                    ));

                int stepsPerWalk = 2;
                // Sixteen footsteps, one per half-step. Step n, foot f plays at n * 2.4 + f * 1.2,
                // so every 1.2 s from 0 to 18 s. Those are the same times the two walk images
                // swap.
                ComicAudioTrack stepTrack = new ComicAudioTrack("step1", new ComicAudioKeyframe[walkStepCount * stepsPerWalk]);
                for (int step = 0; step < walkStepCount; step++)
                {
                    float stepStart = step * 2 * stepDuration;
                    for (int foot = 0; foot < stepsPerWalk; foot++)
                    {
                        float footTime = stepStart + foot * stepDuration;
                        stepTrack.keyframes[step * stepsPerWalk + foot] = new ComicAudioKeyframe { timeSeconds = footTime, pitch = -1f, volume = 0.5f };
                    }
                }
                dragonIntroPanel.audioTracks.Add(stepTrack);
            }
        }

        /// <summary>
        /// Public, so other code can read when the chest fade starts. burstDuration below is this
        /// value plus 3.
        /// </summary>
        public static readonly float startBoxFadeTime = 6f;

        /// <summary>
        /// Null until Init runs InitTreasure.
        /// </summary>
        public static ComicPanel treasurePanel = null;

        /// <summary>
        /// Builds the chest scene on one timeline. The rising image approaches the chest, waits,
        /// climbs in 5/60 s jumps and slides away. At 6 s the chest halves and lid images start
        /// fading to the dark tint, which they reach at 9 s. Every right-side clip has a mirrored
        /// twin.
        /// </summary>
        private static void InitTreasure()
        {
            float chestDelay = 0.5f;
            float boxOpenDelay = 2f;
            // 79/120 = 0.658 s. cameraMoveIn = 2 - 0.658 = 1.342 s, so the approach ends just as
            // the opening animation needs to start to finish at 2 s.
            float boxOpenDuration = 79f / 120f;
            float cameraMoveIn = boxOpenDelay - boxOpenDuration;

            float fadeInTime = 3f;
            float faceTimeDuration = 89f / 120f;
            // 3 + 89/120 + 0.5 = 4.242 s. burstDuration = 6 + 3 = 9 s, and the panel gets 10.
            float reveal = fadeInTime + faceTimeDuration + 0.5f;
            float burstDuration = startBoxFadeTime + 3f;

            Color fadeColor = new Color(0,0,0.1f);

            // Pairs of clips by index: 0-1 chest base, 2 ticket, 3-4 top, 5-6 rising image, 7-8
            // bars. In each pair the second is mirrored with scale (-1, 1), so both halves share
            // the same rectangle or a flipped copy of it.
            treasurePanel = new ComicPanel(new ComicClip[] {
                new ComicClip(Path.Combine("Image", "loadscreens", "treasureBase")),
                new ComicClip(Path.Combine("Image", "loadscreens", "treasureBase")),
                new ComicClip(Path.Combine("Image", "loadscreens", "treasureTicket")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "loadscreens", "treasureTop")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "loadscreens", "treasureTop")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "loadscreens", "treasureHand")),
                ComicClip.CreateAnim(Path.Combine("Wiggloni", "Image", "loadscreens", "treasureHand")),
                new ComicClip(),//Top bg
                new ComicClip()//Bottom bg
                }, burstDuration + 1f
                );

            FloatRectangle screenRect = new FloatRectangle(0, 140, 1920, 800);


            // Each clip gets 0.01 more depth than the one before. The bars end at 0.08 and 0.09.
            float chestDepthStart = 0.01f;
            float chestDepth = chestDepthStart;

            int clipIndex = 0;

            float mid = screenRect.Center.X;

            // A 10x10 anchor at (960, 404). Only the position matters, because resizeToDest is
            // false.
            FloatRectangle chestRect = new FloatRectangle(mid, screenRect.Top + 264, 10, 10);

            treasurePanel.clips[clipIndex].resizeToDest = false;
            // Held untinted from 6 s, reaching fadeColor at 9 s. The mirrored twin below uses the
            // same times.
            treasurePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = startBoxFadeTime, destRect = chestRect, depth = chestDepth},
                new ComicClip.Keyframe{ timeSeconds = burstDuration, destRect = chestRect, depth = chestDepth, color = fadeColor }
            };
            chestDepth += chestDepthStart;
            clipIndex++;
            treasurePanel.clips[clipIndex].resizeToDest = false;
            treasurePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = startBoxFadeTime, destRect = chestRect, depth = chestDepth, scale = new Vector2(-1, 1) },
                new ComicClip.Keyframe{ timeSeconds = burstDuration, destRect = chestRect, depth = chestDepth, scale = new Vector2(-1, 1), color = fadeColor }
            };
            chestDepth += chestDepthStart;
            clipIndex++;

            // Ticket centred 100 px below the band's centre, at (960, 640). It has a single
            // keyframe and no fade.
            FloatRectangle ticketRect = new FloatRectangle(0, 0, 274, 174); ticketRect.CenterAtPoint(screenRect.Center + new Vector2(0, 100));
            treasurePanel.clips[clipIndex].resizeToDest = false;
            treasurePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe {  destRect = ticketRect, depth = chestDepth },
            };
            chestDepth += chestDepthStart;
            clipIndex++;

            FloatRectangle handRectDown = new FloatRectangle(mid, screenRect.Top, 10, 10);
            treasurePanel.clips[clipIndex].resizeToDest = false;
            // With useAnimTime set, each keyframe's animTime gives the animation position. Between
            // 3 s and 3.742 s it goes from 0 to faceTimeDuration, then holds while the tint fades
            // from 6 s to 9 s.
            treasurePanel.clips[clipIndex].useAnimTime = true;
            treasurePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = fadeInTime, animTime = 0, destRect = handRectDown, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + faceTimeDuration, animTime = faceTimeDuration, destRect = handRectDown, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = startBoxFadeTime, animTime = faceTimeDuration, destRect = handRectDown, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = burstDuration, animTime = faceTimeDuration, destRect = handRectDown, depth = chestDepth, color = fadeColor }
            };
            chestDepth += chestDepthStart;
            clipIndex++;
            treasurePanel.clips[clipIndex].resizeToDest = false;
            treasurePanel.clips[clipIndex].useAnimTime = true;
            treasurePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = fadeInTime, animTime = 0, destRect = handRectDown, depth = chestDepth, scale = new Vector2(-1, 1) },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + faceTimeDuration, animTime = faceTimeDuration, destRect = handRectDown, depth = chestDepth, scale = new Vector2(-1, 1) },
                new ComicClip.Keyframe { timeSeconds = startBoxFadeTime, animTime = faceTimeDuration, destRect = handRectDown, depth = chestDepth, scale = new Vector2(-1, 1) },
                new ComicClip.Keyframe { timeSeconds = burstDuration, animTime = faceTimeDuration, destRect = handRectDown, depth = chestDepth, scale = new Vector2(-1, 1), color = fadeColor }
            };
            chestDepth += chestDepthStart;
            clipIndex++;

            // Both values are used as x offsets. The start is 100 px right of centre at the band's
            // bottom (y = 940); every later position is 30 px right of centre.
            float xRadius = 100f; float yRadius = 30;
            // Heights above the band top: 457, 414, 370, 297, 238, 197, 118, 86 and 56 px. These
            // give the climb targets, at y 597 down to 196.
            FloatRectangle bubbleRectStart = new FloatRectangle(mid + xRadius, screenRect.Bottom, 10, 10);
            FloatRectangle bubbleRectDown = new FloatRectangle(mid + yRadius, screenRect.Top + 457, 10, 10);
            FloatRectangle bubbleRectDown2 = new FloatRectangle(mid + yRadius, screenRect.Top + 414, 10, 10);
            FloatRectangle bubbleRectDown3 = new FloatRectangle(mid + yRadius, screenRect.Top + 370, 10, 10);
            FloatRectangle bubbleRectDown4 = new FloatRectangle(mid + yRadius, screenRect.Top + 297, 10, 10);
            FloatRectangle bubbleRectDown5 = new FloatRectangle(mid + yRadius, screenRect.Top + 238, 10, 10);
            FloatRectangle bubbleRectDown6 = new FloatRectangle(mid + yRadius, screenRect.Top + 197, 10, 10);
            FloatRectangle bubbleRectDown7 = new FloatRectangle(mid + yRadius, screenRect.Top + 118, 10, 10);
            FloatRectangle bubbleRectDown8 = new FloatRectangle(mid + yRadius, screenRect.Top + 86, 10, 10);
            FloatRectangle bubbleRectDown9 = new FloatRectangle(mid + yRadius, screenRect.Top + 56, 10, 10);
            // After the climb it slides 50 px right and 10 px down. It then leaves 500 px right
            // and 100 px down from the last climb position.
            FloatRectangle bubbleRectFinal = bubbleRectDown9; bubbleRectFinal.Offset(50, 10);
            FloatRectangle bubbleRectFinalLeft = bubbleRectDown9; bubbleRectFinalLeft.Offset(500, 100);
            treasurePanel.clips[clipIndex].resizeToDest = false;
            treasurePanel.clips[clipIndex].useAnimTime = true;
            // Timeline: black at 0.5 s, to the first position by 1.342 s. The opening animation
            // runs to 2 s and holds until 3 s. From 3 s, pairs of keyframes at equal times jump
            // one position up every 5/60 s, reaching the ninth at 3.667 s. It holds to 4.242 s,
            // rewinds the animation while sliding until 4.9 s, and moves off, tinted black, by 5.9
            // s.
            treasurePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { timeSeconds = chestDelay, animTime = 0,
                    destRect = bubbleRectStart, color = Color.Black, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = cameraMoveIn, animTime = 0, destRect = bubbleRectDown, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = boxOpenDelay, animTime = boxOpenDuration, destRect = bubbleRectDown, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime, animTime = boxOpenDuration, destRect = bubbleRectDown, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f, animTime = boxOpenDuration, destRect = bubbleRectDown, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f, animTime = boxOpenDuration, destRect = bubbleRectDown2, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*2, animTime = boxOpenDuration, destRect = bubbleRectDown2, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*2, animTime = boxOpenDuration, destRect = bubbleRectDown3, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*3, animTime = boxOpenDuration, destRect = bubbleRectDown3, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*3, animTime = boxOpenDuration, destRect = bubbleRectDown4, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*4, animTime = boxOpenDuration, destRect = bubbleRectDown4, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*4, animTime = boxOpenDuration, destRect = bubbleRectDown5, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*5, animTime = boxOpenDuration, destRect = bubbleRectDown5, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*5, animTime = boxOpenDuration, destRect = bubbleRectDown6, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*6, animTime = boxOpenDuration, destRect = bubbleRectDown6, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*6, animTime = boxOpenDuration, destRect = bubbleRectDown7, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*7, animTime = boxOpenDuration, destRect = bubbleRectDown7, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*7, animTime = boxOpenDuration, destRect = bubbleRectDown8, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*8, animTime = boxOpenDuration, destRect = bubbleRectDown8, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = fadeInTime + 5f/60f*8, animTime = boxOpenDuration, destRect = bubbleRectDown9, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = reveal, animTime = boxOpenDuration, destRect = bubbleRectDown9, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = reveal + boxOpenDuration, animTime = 0, destRect = bubbleRectFinal, depth = chestDepth },
                new ComicClip.Keyframe { timeSeconds = reveal + boxOpenDuration + 1f, animTime = 0, destRect = bubbleRectFinalLeft, depth = chestDepth, color = Color.Black }
            };

            // Holds the array just assigned. The loop below only reads it, so the original
            // keyframes stay as they are.
            ComicClip.Keyframe[] keyframes = treasurePanel.clips[clipIndex].keyframes;

            chestDepth += chestDepthStart;
            clipIndex++;
            treasurePanel.clips[clipIndex].resizeToDest = false;
            treasurePanel.clips[clipIndex].useAnimTime = true;
            // Each mirrored keyframe flips its rectangle across x = 960 and keeps the same time,
            // animation time and colour. It takes the next depth and a horizontal flip. Any change
            // to the keyframes above carries over here.
            ComicClip.Keyframe[] keyframesFlipped = new ComicClip.Keyframe[keyframes.Length];
            for(int i = 0; i < keyframes.Length; i++)
            {
                ComicClip.Keyframe oldFrame = keyframes[i];
                FloatRectangle newRect = oldFrame.destRect;newRect.FlipXOverLine(mid);
                
                keyframesFlipped[i] = new ComicClip.Keyframe
                {
                    timeSeconds = oldFrame.timeSeconds,
                    animTime = oldFrame.animTime,
                    destRect = newRect,
                    depth = chestDepth,
                    color = oldFrame.color,
                    scale = new Vector2(-1, 1)
                };
            }
            treasurePanel.clips[clipIndex].keyframes = keyframesFlipped;
            chestDepth += chestDepthStart;
            clipIndex++;
            
            // Letterbox bars, 0..140 and 940..1080. They are the last two clips and take the
            // highest depths.
            treasurePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { destRect = new FloatRectangle(0, 0, 1920, screenRect.Top), color = Color.Black, depth = chestDepth }
            };
            chestDepth += chestDepthStart;
            clipIndex++;
            treasurePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { destRect = new FloatRectangle(0, screenRect.Bottom, 1920, 1080 - screenRect.Bottom), color = Color.Black, depth = chestDepth }
            };
            chestDepth += chestDepthStart;
            clipIndex++;

            // The lid sound at 3 s matches the start of the climbing jumps.
            treasurePanel.audioTracks.Add(new ComicAudioTrack(
                "chestOpen1",
                new ComicAudioKeyframe { timeSeconds = fadeInTime }
                )
                );
        }

        /// <summary>
        /// Eleven panels played as one sequence. Null until Init runs.
        /// </summary>
        public static ComicPanel[] absorbPanels = null;

        /// <summary>
        /// Builds the eleven-panel absorb sequence. Three shared clips give the background, the
        /// door strip and a black top edge. The first seven panels are still poses, then come a
        /// flash, the door break, a small pose, and a long final panel of spinning coloured lines.
        /// </summary>
        private static void InitAbsorb()
        {
            FloatRectangle screenRect = new FloatRectangle(0, 140, 1920, 800);

            // One instance shared by panels 0-6, like the treefall background. Its single green
            // keyframe fills the letterbox band.
            ComicClip bgClip = new ComicClip();
            bgClip.keyframes = new ComicClip.Keyframe[]{ new ComicClip.Keyframe{
                color = new Color(0.28627452f, 0.7058824f, 0.28627452f), destRect = screenRect, depth = 0.001f
            } };

            // Shared white strip from y 830 to 940. Every panel up to index 7 includes it.
            ComicClip doorsClip = new ComicClip();
            doorsClip.keyframes = new ComicClip.Keyframe[]{ new ComicClip.Keyframe{
                color = Color.White, destRect = new FloatRectangle(0,830,1920,110), depth = 0.002f
            } };

            // Shared black cover for y 0..140 at depth 0.49. Only panels 4 and 5 include it; its
            // keyframe is set here and never touched below.
            ComicClip doorsBlackEdge = new ComicClip();
            doorsBlackEdge.keyframes = new ComicClip.Keyframe[]{ new ComicClip.Keyframe{
                color = Color.Black, destRect = new FloatRectangle(0,0,1920,140), depth = 0.49f
            } };

            // Panels 0-6 use the same slots: 0 background, 1 doors, 2 and 3 the two figures, 4
            // spear, 5 tail or the black edge. The later panels drop the shared clips and shift
            // their indices, so each later block uses its own numbering.
            absorbPanels = new ComicPanel[] {
                new ComicPanel(new ComicClip[] {
                    bgClip, doorsClip,
                    new ComicClip("Image/loadscreens/absorbFrame01_wink"),
                    new ComicClip("Image/loadscreens/absorbFrame01_bow"),
                    new ComicClip("Image/loadscreens/absorbSpear"),
                    new ComicClip("Image/loadscreens/absorbTailDroop")
                }, 2f),
                new ComicPanel(new ComicClip[] {
                    bgClip, doorsClip,
                    new ComicClip("Image/loadscreens/absorbFrame02_wink"),
                    new ComicClip("Image/loadscreens/absorbFrame02_bow"),
                    new ComicClip("Image/loadscreens/absorbSpear"),
                    new ComicClip("Image/loadscreens/absorbTailDroop")
                }, 0.2f),
                new ComicPanel(new ComicClip[] {
                    bgClip, doorsClip,
                    new ComicClip("Image/loadscreens/absorbFrame03_wink"),
                    new ComicClip("Image/loadscreens/absorbFrame03_bow"),
                    new ComicClip("Image/loadscreens/absorbSpear"),
                    new ComicClip("Image/loadscreens/absorbTailDroop")
                }, 0.2f),
                new ComicPanel(new ComicClip[] {
                    bgClip, doorsClip,
                    new ComicClip("Image/loadscreens/absorbFrame04_wink"),
                    new ComicClip("Image/loadscreens/absorbFrame04_bow"),
                    new ComicClip("Image/loadscreens/absorbSpear"),
                    new ComicClip("Image/loadscreens/absorbTailDroop")
                }, 1.0f),
                new ComicPanel(new ComicClip[] {
                    bgClip, doorsClip,
                    new ComicClip("Image/loadscreens/absorbFrame05_wink"),
                    new ComicClip("Image/loadscreens/absorbFrame05_bow"),
                    new ComicClip("Image/loadscreens/absorbSpear"),
                    new ComicClip("Image/loadscreens/absorbTailDroop"),
                    doorsBlackEdge
                }, 0.2f),
                new ComicPanel(new ComicClip[] {
                    bgClip, doorsClip,
                    new ComicClip("Image/loadscreens/absorbFrame06_wink"),
                    new ComicClip("Image/loadscreens/absorbFrame06_bow"),
                    new ComicClip("Image/loadscreens/absorbSpear"),
                    doorsBlackEdge
                }, 0.2f),
                new ComicPanel(new ComicClip[] {
                    bgClip, doorsClip,
                    new ComicClip("Image/loadscreens/absorbFrame07_wink"),
                    new ComicClip("Image/loadscreens/absorbFrame07_bow"),
                    new ComicClip("Image/loadscreens/absorbSpear")
                }, 1.0f),
                new ComicPanel(new ComicClip[] {
                    doorsClip,
                    new ComicClip("Image/loadscreens/absorbFrame08_wink"),
                    new ComicClip("Image/loadscreens/absorbFrame08_bow"),
                    new ComicClip(),
                    new ComicClip("Image/loadscreens/absorbSpear"),
                    new ComicClip("Image/loadscreens/absorbTailStraight")
                }, 1.5f),
                new ComicPanel(new ComicClip[] {
                    new ComicClip(),
                    new ComicClip("Image/loadscreens/absorbFrame09_wink"),
                    new ComicClip("Image/loadscreens/absorbFrame01_bow"),
                    new ComicClip("Image/loadscreens/absorbSpear"),
                    new ComicClip("Image/loadscreens/absorbTailDroop"),
                    new ComicClip()
                }, 5.1f),
                new ComicPanel(new ComicClip[] {
                    new ComicClip("Image/loadscreens/absorbFrame10_wink"),
                    new ComicClip("Image/loadscreens/absorbSpear"),
                    new ComicClip("Image/loadscreens/absorbTailStraight")
                }, 0.2f),
                new ComicPanel(new ComicClip[] {
                    new ComicClip("Image/loadscreens/absorbFrame11_wink"),
                    new ComicClip("Image/loadscreens/absorbSpear"),
                    new ComicClip("Image/loadscreens/absorbTailFeather"),
                    new ComicClip("Image/loadscreens/absorbTailFeather"),
                    new ComicClip("Image/loadscreens/absorbTailFeather"),
                    new ComicClip("Image/loadscreens/absorbTailFeather"),
                    new ComicClip("Image/loadscreens/absorbTailFeather"),
                    new ComicClip("Image/loadscreens/absorbTailFeather"),
                    new ComicClip()
                }, 13f),
            };

            FloatRectangle spearBase = new FloatRectangle(0, 0, 1041, 64);
            FloatRectangle tailBase = new FloatRectangle(0, 0, 136, 158);
            FloatRectangle tailStraightBase = new FloatRectangle(0, 0, 270, 72);

            // Despite its name, this counts panels, not clips. It advances once per panel block in
            // array order.
            int clipIndex = 0;

            /////STANDING
            FloatRectangle wink01 = new FloatRectangle(0, 0, 297, 504); wink01.Offset(410, 342);
            // Panel 0 holds one standing pose. The spear and tail share the angle -0.306 rad.
            absorbPanels[clipIndex].clips[2].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.1f, destRect = wink01 }
            };

            FloatRectangle bow01 = new FloatRectangle(0, 0, 671, 444); bow01.Offset(1172, 400);
            absorbPanels[clipIndex].clips[3].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.2f, destRect = bow01 }
            };

            FloatRectangle spear01 = spearBase; spear01.Offset(98, 618);
            absorbPanels[clipIndex].clips[4].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.3f, destRect = spear01, angleRadians = -0.306f }
            };

            FloatRectangle tail01 = tailBase; tail01.Offset(-2, 669);
            absorbPanels[clipIndex].clips[5].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.4f, destRect = tail01, angleRadians = -0.306f }
            };

            clipIndex++;

            FloatRectangle wink02 = new FloatRectangle(0, 0, 347, 466); wink02.Offset(386, 380);
            absorbPanels[clipIndex].clips[2].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.1f, destRect = wink02 }
            };

            FloatRectangle bow02 = new FloatRectangle(0, 0, 710, 522); bow02.Offset(862, 328);
            absorbPanels[clipIndex].clips[3].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.2f, destRect = bow02 }
            };

            FloatRectangle spear02 = spearBase; spear02.Offset(118, 498);
            absorbPanels[clipIndex].clips[4].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.3f, destRect = spear02, angleRadians = -0.035f }
            };

            FloatRectangle tail02 = tailBase; tail02.Offset(10, 517);
            absorbPanels[clipIndex].clips[5].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.4f, destRect = tail02, angleRadians = 0f }
            };

            // Each pose panel gets its own sound at 0 s: breath, parry, grab, grab, then a leap on
            // panel 5.
            absorbPanels[clipIndex].audioTracks.Add(
                new ComicAudioTrack(
                    Path.Combine("fight", "breathe1"),
                    new ComicAudioKeyframe { timeSeconds = 0 }
                )
            );

            clipIndex++;

            FloatRectangle wink03 = new FloatRectangle(0, 0, 357, 468); wink03.Offset(366, 378);
            absorbPanels[clipIndex].clips[2].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.1f, destRect = wink03 }
            };

            FloatRectangle bow03 = new FloatRectangle(0, 0, 498, 512); bow03.Offset(828, 326);
            absorbPanels[clipIndex].clips[3].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.2f, destRect = bow03 }
            };

            FloatRectangle spear03 = spearBase; spear03.Offset(157, 455);
            absorbPanels[clipIndex].clips[4].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.3f, destRect = spear03, angleRadians = 0.034f }
            };

            FloatRectangle tail03 = tailBase; tail03.Offset(48, 506);
            absorbPanels[clipIndex].clips[5].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.4f, destRect = tail03, angleRadians = -0.261f }
            };
            absorbPanels[clipIndex].audioTracks.Add(
                new ComicAudioTrack(
                    Path.Combine("fight", "parry1"),
                    new ComicAudioKeyframe { timeSeconds = 0 }
                )
            );

            clipIndex++;

            FloatRectangle wink04 = new FloatRectangle(0, 0, 420, 486); wink04.Offset(338, 366);
            absorbPanels[clipIndex].clips[2].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.1f, destRect = wink04 }
            };

            FloatRectangle bow04 = new FloatRectangle(0, 0, 443, 434); bow04.Offset(884, 404);
            absorbPanels[clipIndex].clips[3].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.2f, destRect = bow04 }
            };

            FloatRectangle spear04 = spearBase; spear04.Offset(178, 427);
            absorbPanels[clipIndex].clips[4].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.3f, destRect = spear04, angleRadians = 0.058f }
            };

            FloatRectangle tail04 = tailBase; tail04.Offset(64, 464);
            absorbPanels[clipIndex].clips[5].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.4f, destRect = tail04, angleRadians = -0.122f }
            };

            absorbPanels[clipIndex].audioTracks.Add(
                new ComicAudioTrack(
                    Path.Combine("fight", "grab1"),
                    new ComicAudioKeyframe { timeSeconds = 0 }
                )
            );

            clipIndex++;

            {
                FloatRectangle wink05 = new FloatRectangle(0, 0, 397, 559);
                wink05.Offset(310, 298);
                absorbPanels[clipIndex].clips[2].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { depth = 0.1f, destRect = wink05 }
                };

                FloatRectangle bow05 = new FloatRectangle(0, 0, 434, 472);
                bow05.Offset(904, 374);
                absorbPanels[clipIndex].clips[3].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { depth = 0.2f, destRect = bow05 }
                };

                // The spear and tail jump high in this pose, to y 86 and 88, turned 0.455 and 0.17
                // rad.
                FloatRectangle spear05 = spearBase; spear05.Offset(339, 86);
                absorbPanels[clipIndex].clips[4].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { depth = 0.3f, destRect = spear05, angleRadians = 0.455f }
                };

                FloatRectangle tail05 = tailBase; tail05.Offset(225, 88);
                absorbPanels[clipIndex].clips[5].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { depth = 0.4f, destRect = tail05, angleRadians = 0.17f }
                };

                absorbPanels[clipIndex].audioTracks.Add(
                    new ComicAudioTrack(
                        Path.Combine("fight", "grab1"),
                        new ComicAudioKeyframe { timeSeconds = 0 }
                    )
                );

                clipIndex++;
            }

            // Panel 5 has no tail clip. Slot 5 is the shared black edge, so only slots 2-4 are
            // assigned.
            FloatRectangle wink06 = new FloatRectangle(0, 0, 449, 474); wink06.Offset(270, 372);
            absorbPanels[clipIndex].clips[2].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.1f, destRect = wink06 }
            };

            FloatRectangle bow06 = new FloatRectangle(0, 0, 440, 576); bow06.Offset(936, 272);
            absorbPanels[clipIndex].clips[3].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.2f, destRect = bow06 }
            };

            // Turned about 1.572 rad, close to a quarter turn, and placed mostly above the band at
            // y = -372.
            FloatRectangle spear06 = spearBase; spear06.Offset(1181, -372);
            absorbPanels[clipIndex].clips[4].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe { depth = 0.3f, destRect = spear06, angleRadians = 1.572f }
            };

            absorbPanels[clipIndex].audioTracks.Add(
                new ComicAudioTrack(
                    Path.Combine("fight", "leap1"),
                    new ComicAudioKeyframe { timeSeconds = 0 }
                )
            );

            clipIndex++;

            {
                FloatRectangle wink07 = new FloatRectangle(0, 0, 436, 506); wink07.Offset(278, 342);
                absorbPanels[clipIndex].clips[2].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { depth = 0.1f, destRect = wink07 }
                };

                FloatRectangle bow07 = new FloatRectangle(0, 0, 641, 537); bow07.Offset(962, 308);
                absorbPanels[clipIndex].clips[3].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { depth = 0.2f, destRect = bow07 }
                };

                // Placed at x = 2282, past the right edge, and turned π. The next panel starts its
                // spear at this same spot.
                FloatRectangle spear07 = spearBase; spear07.Offset(2282, 496);
                absorbPanels[clipIndex].clips[4].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { depth = 0.3f, destRect = spear07, angleRadians = -MathHelper.Pi }
                };

                clipIndex++;
            }

            /////FLASH
            {
                // The flash fires at 0.3 s and fades over 0.5 s. The spear, tail and slam sound
                // all hit at 0.3 s.
                float flashTime = 0.3f;
                float flashFadeTime = 0.5f;

                FloatRectangle wink08 = new FloatRectangle(0, 0, 327, 540); wink08.Offset(318, 322);
                absorbPanels[clipIndex].clips[1].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { depth = 0.1f, destRect = wink08 }
                };

                FloatRectangle bow08 = new FloatRectangle(0, 0, 783, 462); bow08.Offset(560, 386);
                absorbPanels[clipIndex].clips[2].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { depth = 0.2f, destRect = bow08 }
                };

                //Screen turns white then fades out
                absorbPanels[clipIndex].clips[3].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe{ timeSeconds = flashTime, destRect = screenRect, depth = 0.3f, color = Color.Black },
                    new ComicClip.Keyframe{ timeSeconds = flashTime, destRect = screenRect, depth = 0.3f, color = Color.White },
                    new ComicClip.Keyframe{ timeSeconds = flashTime + flashFadeTime, destRect = screenRect, depth = 0.3f, color = new Color(1f, 1f, 1f, 0f) }
                };

                // Both the spear and the tail move 1028 px left in 0.3 s (2282 to 1254, and 2251
                // to 1223), so they arrive together at the flash.
                FloatRectangle spear08Start = spearBase;
                FloatRectangle spear08End = spearBase;
                spear08Start.Offset(2282, 496);
                spear08End.Offset(1254, 496);

                absorbPanels[clipIndex].clips[4].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { timeSeconds = 0, destRect = spear08Start, angleRadians = -MathHelper.Pi, depth = 0.4f },
                    new ComicClip.Keyframe { timeSeconds = flashTime, destRect = spear08End, angleRadians = -MathHelper.Pi, depth = 0.4f }
                };

                FloatRectangle tail08Start = tailStraightBase;
                FloatRectangle tail08End = tailStraightBase;
                tail08Start.Offset(2251, 434);
                tail08End.Offset(1223, 434);

                absorbPanels[clipIndex].clips[5].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe { timeSeconds = 0, destRect = tail08Start, angleRadians = 0f, depth = 0.5f },
                    new ComicClip.Keyframe { timeSeconds = flashTime, destRect = tail08End, angleRadians = 0f, depth = 0.5f }
                };

                // Parry and slash play together at 0 s; the slam plays at the flash time.
                absorbPanels[clipIndex].audioTracks.Add(
                    new ComicAudioTrack(
                        System.IO.Path.Combine("fight", "parry1"),
                        new ComicAudioKeyframe { timeSeconds = 0 }
                    ));
                absorbPanels[clipIndex].audioTracks.Add(
                    new ComicAudioTrack(
                        System.IO.Path.Combine("fight", "slash1"),
                        new ComicAudioKeyframe { timeSeconds = 0 }
                    ));
                absorbPanels[clipIndex].audioTracks.Add(
                    new ComicAudioTrack(
                        System.IO.Path.Combine("fight", "slam1"),
                        new ComicAudioKeyframe { timeSeconds = flashTime }
                    ));

                clipIndex++;
            }

            /////BREAKDOOR
            float waitFromPlayStart = 2f;
            // The door break runs from 2 s to 5 s, and every keyframe pair in this panel uses
            // those two times.
            float breakDoorEnd = waitFromPlayStart + 3f;
            FloatRectangle onijaBase = new FloatRectangle(0, 890, 1920, 50);
            FloatRectangle onijaEnd = new FloatRectangle(0, 840, 1920, 100);

            // Slot 0 is an image-less clip here. Its bottom edge stays at 940 while it grows from
            // 50 to 100 px tall.
            absorbPanels[clipIndex].clips[0].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = waitFromPlayStart, destRect = onijaBase, depth = 0.05f }, 
                new ComicClip.Keyframe{ timeSeconds = breakDoorEnd, destRect = onijaEnd, depth = 0.05f }, 
            };

            FloatRectangle lilySmallBase = new FloatRectangle(0, 0, 241, 382);
            FloatRectangle lilySmallEnd = lilySmallBase;
            lilySmallBase.Offset(857, 530);
            // Shrinks to 75%, 180.75 by 286.5. The scaling comes before the Offset, while corner0
            // is still at the origin, so only the size changes.
            lilySmallEnd.corner1 = lilySmallEnd.corner1 * 0.75f; lilySmallEnd.Offset(888, 565);

            absorbPanels[clipIndex].clips[1].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = waitFromPlayStart, destRect = lilySmallBase, depth = 0.2f }, 
                new ComicClip.Keyframe{ timeSeconds = breakDoorEnd, destRect = lilySmallEnd, depth = 0.2f }, 
            };

            FloatRectangle agridgeSmallBase = new FloatRectangle(0, 0, 671, 444);
            FloatRectangle agridgeSmallEnd = agridgeSmallBase;
            // Starts at 0.66 scale (442.86 by 293.04) and ends at 0.495, which is 0.66 * 0.75. The
            // figure shrinks by the same 75% as the other figure.
            agridgeSmallBase.corner1 = agridgeSmallBase.corner1 * 0.66f; agridgeSmallBase.Offset(1363, 608);
            agridgeSmallEnd.corner1 = agridgeSmallEnd.corner1 * 0.495f; agridgeSmallEnd.Offset(1518, 626);

            absorbPanels[clipIndex].clips[2].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = waitFromPlayStart, destRect = agridgeSmallBase, depth = 0.1f }, 
                new ComicClip.Keyframe{ timeSeconds = breakDoorEnd, destRect = agridgeSmallEnd, depth = 0.1f }, 
            };

            FloatRectangle spearSmallBase = spearBase;
            FloatRectangle spearSmallEnd = spearBase;
            // The spear shrinks from 0.66 to 0.495 in the same way, holding the angle -3.54 rad.
            spearSmallBase.corner1 = spearSmallBase.corner1 * 0.66f; spearSmallBase.Offset(1543, 423);
            spearSmallEnd.corner1 = spearSmallEnd.corner1 * 0.495f; spearSmallEnd.Offset(1394, 487);

            absorbPanels[clipIndex].clips[3].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = waitFromPlayStart, destRect = spearSmallBase, angleRadians = -3.54f, depth = 0.3f }, 
                new ComicClip.Keyframe{ timeSeconds = breakDoorEnd, destRect = spearSmallEnd, angleRadians = -3.54f, depth = 0.3f }, 
            };

            FloatRectangle tailSmallBase = tailBase;
            FloatRectangle tailSmallEnd = tailBase;
            // Multiplying corner1 by a negative factor and negating X leaves a width of 0.66 * 136
            // = 89.76 and a negative Y extent, so the rectangle is mirrored vertically. The Y
            // offset adds Height to account for that flipped extent.
            tailSmallBase.corner1 = tailSmallBase.corner1 * -0.66f;
            tailSmallBase.corner1.X = -tailSmallBase.corner1.X;
            tailSmallBase.Offset(1620, 490 + tailSmallBase.Height);
            tailSmallEnd.corner1 = tailSmallEnd.corner1 * -0.495f;
            tailSmallEnd.corner1.X = -tailSmallEnd.corner1.X;
            tailSmallEnd.Offset(1454, 539 + tailSmallEnd.Height);
            absorbPanels[clipIndex].clips[4].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = waitFromPlayStart, destRect = tailSmallBase, depth = 0.3f, angleRadians = 3f }, 
                new ComicClip.Keyframe{ timeSeconds = breakDoorEnd, destRect = tailSmallEnd, depth = 0.3f, angleRadians = 3f }, 
            };

            // A black overlay over the band goes from alpha 0 to 1 across the same 2..5 s window,
            // at depth 0.15.
            absorbPanels[clipIndex].clips[5].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = waitFromPlayStart, destRect = screenRect, depth = 0.15f, color = new Color(0f, 0f, 0f, 0f) }, 
                new ComicClip.Keyframe{ timeSeconds = breakDoorEnd, destRect = screenRect, depth = 0.15f, color = new Color(0f, 0f, 0f, 1f) }, 
            };

            // Starts silent at lowered pitch and rises to full volume and pitch at 5 s. The Stop
            // at 5 s then ends it as the screen reaches black.
            absorbPanels[clipIndex].audioTracks.Add(new ComicAudioTrack(
                "onijaHold1",
                new ComicAudioKeyframe{ timeSeconds = waitFromPlayStart, volume = 0, pitch = -1f, op = ComicAudioOperation.PlayLoop },//Fade in
                new ComicAudioKeyframe{ timeSeconds = breakDoorEnd, volume = 1, pitch = 1f, op = ComicAudioOperation.Adjust },
                new ComicAudioKeyframe{ timeSeconds = breakDoorEnd, op = ComicAudioOperation.Stop }
                ));

            clipIndex++;

            {
                FloatRectangle wink10 = new FloatRectangle(0, 0, 207, 273); wink10.Offset(848, 553);
                absorbPanels[clipIndex].clips[0].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe{ destRect = wink10, depth = 0.1f }
                };
                // The spear and tail keep the 0.495 scale from the end of the previous panel.
                FloatRectangle spear10 = spearBase; spear10.corner1 = spear10.corner1 * 0.495f;
                spear10.Offset(1280, 327);

                absorbPanels[clipIndex].clips[1].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe{ destRect = spear10, depth = 0.2f, angleRadians = 2.411f }
                };

                FloatRectangle tail10 = tailStraightBase; tail10.corner1 = tail10.corner1 * 0.495f;
                tail10.Offset(1249, 314);
                absorbPanels[clipIndex].clips[2].keyframes = new ComicClip.Keyframe[]{
                    new ComicClip.Keyframe{ destRect = tail10, depth = 0.3f, angleRadians = -0.7f }
                };
                absorbPanels[clipIndex].audioTracks.Add(new ComicAudioTrack(
                    "onijaHold1",
                    new ComicAudioKeyframe { timeSeconds = 0 }));
                absorbPanels[clipIndex].audioTracks.Add(new ComicAudioTrack(
                    System.IO.Path.Combine("fight", "leap1"),
                    new ComicAudioKeyframe { timeSeconds = 0 }));

                clipIndex++;
            }

            /////LEGEND
            {
                // stepPitchLower is used as a time: each of the three steps lasts 1 s and holds
                // twelve evenly spaced keyframes.
                int stepCount = 3;
                int thumpCount = 12;
                float stepPitchLower = 1f;
                float pauseBeforeStep = 0.5f;
                float lingerDuration = 6.0f;
                // 3 * 1 + 0.5 + 6 + 0.5 = 10 s, which is when the legend image, the rising spear
                // and the white flash begin.
                float stepTotalDuration = stepCount * stepPitchLower + pauseBeforeStep + lingerDuration + pauseBeforeStep;
                float clipStartTime = 2f;

                FloatRectangle legendaryBase = new FloatRectangle(0, 0, 228, 222);
                legendaryBase.Offset(845, 600);
                FloatRectangle legendaryEnd = legendaryBase; legendaryEnd.Offset(0, -100);

                // The legend image holds the same rectangle from 10 s to 12 s.
                absorbPanels[clipIndex].clips[0].keyframes = new ComicClip.Keyframe[] {
                    new ComicClip.Keyframe {timeSeconds = stepTotalDuration, destRect = legendaryBase, depth = 0.1f },
                    new ComicClip.Keyframe {timeSeconds = stepTotalDuration + clipStartTime, destRect = legendaryBase, depth = 0.1f }
                    };

                FloatRectangle spearRise = spearBase;
                spearRise.corner1 = spearRise.corner1 * 0.495f;
                spearRise.Offset(975, 194);
                // The end copy has zero width (corner1.X equals corner0.X) and is moved so its top
                // is at y = 620. Turned π/2, it shrinks to nothing while moving down.
                FloatRectangle spearRiseEnd = spearRise;
                spearRiseEnd.corner1.X = spearRiseEnd.corner0.X;
                spearRiseEnd.Offset(0, 620f - spearRiseEnd.corner0.Y);

                absorbPanels[clipIndex].clips[1].keyframes = new ComicClip.Keyframe[] {
                    new ComicClip.Keyframe {timeSeconds = stepTotalDuration, destRect = spearRise, depth = 0.2f, angleRadians = MathHelper.PiOver2 },
                    new ComicClip.Keyframe {timeSeconds = stepTotalDuration + clipStartTime, destRect = spearRiseEnd, depth = 0.2f, angleRadians = MathHelper.PiOver2 }
                    };

                //Exclamations, words
                Color[] words_vals = new Color[]{
                    new Color(1f, 0f, 0f), new Color(1f, 1f, 0f), new Color(0f, 1f, 0f), new Color(0f, 1f, 1f), new Color(0f, 0f, 1f),new Color(1f, 0f, 1f)
                };
                // Six colours, one per feather clip at indices 2..7. The flash clip is at 2 + 6 =
                // 8, so the clip count must equal the colour count plus three.
                int indexCount = words_vals.Length;

                for (int i = 0; i < indexCount; i++)
                {
                    FloatRectangle squareBase = new FloatRectangle(0, 0, 175, 45);
                    squareBase.Offset(958, 198);
                    float spriteLength = (float)i / (float)indexCount;

                    // 12 * 3 = 36 keyframes for the steps, plus four for the settle, spin, drop
                    // and shrink.
                    absorbPanels[clipIndex].clips[2 + i].keyframes = new ComicClip.Keyframe[thumpCount * stepCount + 4];
                    ComicClip.Keyframe[] frames = absorbPanels[clipIndex].clips[2 + i].keyframes;
                    float keyframeTime = 0;
                    // Even-numbered lines start their wobble one way, odd ones the other, so
                    // neighbouring lines swing in opposite directions.
                    float direction = (i % 2 == 0 ? 1 : -1);

                    for (int step = 0; step < stepCount; step++)
                    {
                        // The fan widens each step: 0.25, 0.5, then 0.75 of π.
                        float spreadAmount = TheMath.Lerp(0.25f, 0.75f, (float)step / (float)(stepCount - 1));
                        for (int thump = 0; thump < thumpCount; thump ++)
                        {
                            float thumpAlternate = thump % 2;

                            // Length grows across all 36 keyframes: 0.9 for the first, 2 for the
                            // last. Only corner1 moves, so the line grows from corner0.
                            float spreadThumpUnit = TheMath.Lerp(0.9f, 2f, (float)(thump + step * thumpCount) / (float)(stepCount * thumpCount - 1));
                            FloatRectangle spreadSquare = squareBase;
                            spreadSquare.corner1 = spreadSquare.corner0 + (spreadSquare.corner1 - spreadSquare.corner0) * spreadThumpUnit;

                            // The colour goes from white toward the line's own colour by step / 3:
                            // 0, 1/3 and 2/3. The full colour appears only at the settle keyframe.
                            Color lineColor = TheMath.ColorLerp(Color.White, words_vals[i], (float)step / (float)stepCount);
                            frames[thump + step * thumpCount] = new ComicClip.Keyframe { timeSeconds = keyframeTime + (float)thump / (float)thumpCount * stepPitchLower,
                                destRect = spreadSquare, depth = 0.3f, localPivot = new Vector2(7, 18),
                                angleRadians = -MathHelper.PiOver2 + (spriteLength * 2 - 1 + 0.5f / indexCount) * (MathHelper.Pi * spreadAmount)
                                + (thumpAlternate * 2 - 1) * direction * (1f / indexCount) * 0.2f * (MathHelper.Pi * spreadAmount),
                                color = lineColor
                            };
                        }
                        // Moves on one step length, 1 s. After the loop it is 3 s.
                        keyframeTime += stepPitchLower;
                    }
                    ComicClip.Keyframe squareFrame = frames[stepCount * thumpCount - 1];
                    frames[stepCount * thumpCount] = new ComicClip.Keyframe
                    {
                        timeSeconds = keyframeTime + pauseBeforeStep,
                        destRect = squareFrame.destRect,
                        depth = 0.3f,
                        localPivot = new Vector2(7, 18),
                        angleRadians = -MathHelper.PiOver2 + (spriteLength * 2 - 1) * MathHelper.Pi,
                        color = words_vals[i]
                    };

                    FloatRectangle boxFinal = squareBase;//Size and Position
                        // At 9.5 s the line is back to its base size and has gone one full turn
                        // further back (minus 2π).
                        frames[stepCount * thumpCount + 1] = new ComicClip.Keyframe
                    {
                        timeSeconds = keyframeTime + pauseBeforeStep + lingerDuration,
                        destRect = boxFinal,
                        depth = 0.3f,
                        localPivot = new Vector2(7, 18),
                        angleRadians = -MathHelper.PiOver2 + (spriteLength * 2 - 1) * MathHelper.Pi - MathHelper.TwoPi,
                        color = words_vals[i]
                    };
                    // At 10 s every line reaches the same angle, -π/2 - 2π, so they all meet. No
                    // colour is set on this keyframe.
                    frames[stepCount * thumpCount + 2] = new ComicClip.Keyframe
                    {
                        timeSeconds = keyframeTime + pauseBeforeStep + lingerDuration + pauseBeforeStep,
                        destRect = boxFinal,
                        depth = 0.3f,
                        localPivot = new Vector2(7, 18),
                        angleRadians = -MathHelper.PiOver2 - MathHelper.TwoPi
                    };

                    // The final shape is moved so its top is at y = 640 and cut to 10% of its
                    // size, 17.5 by 4.5. It is reached at 12 s.
                    FloatRectangle dissapear = boxFinal;
                    dissapear.Offset(0, 640f - dissapear.corner0.Y);
                    dissapear.corner1 = dissapear.corner0 + (dissapear.corner1 - dissapear.corner0) * 0.1f;

                    frames[stepCount * thumpCount + 3] = new ComicClip.Keyframe
                    {
                        timeSeconds = keyframeTime + pauseBeforeStep + lingerDuration + pauseBeforeStep + clipStartTime,
                        destRect = dissapear,
                        depth = 0.3f,
                        localPivot = new Vector2(7, 18),
                        angleRadians = -MathHelper.PiOver2 - MathHelper.TwoPi
                    };
                }
                // Slot 8 is a white overlay at depth 0.49. It goes from transparent at 10 s to
                // 0.66 alpha at 12 s, then snaps to opaque at that same instant.
                ComicClip flashClip = absorbPanels[clipIndex].clips[2 + indexCount];
                    flashClip.keyframes = new ComicClip.Keyframe[]{
                        new ComicClip.Keyframe
                        {
                            timeSeconds = stepTotalDuration,
                            destRect = screenRect,
                            depth = 0.49f,
                            color = new Color(1f, 1f, 1f, 0f)
                        },
                        new ComicClip.Keyframe
                        {
                            timeSeconds = stepTotalDuration + clipStartTime,
                            destRect = screenRect,
                            depth = 0.49f,
                            color = new Color(1f, 1f, 1f, 0.66f)
                        },
                        new ComicClip.Keyframe
                        {
                            timeSeconds = stepTotalDuration + clipStartTime,
                            destRect = screenRect,
                            depth = 0.49f,
                            color = new Color(1f, 1f, 1f, 1f)
                        }
                        };

                    // The absorb sound at 0 s. The hold sound fades out by 3 s. eyesOpen plays at
                    // 12 s, with the full white.
                    absorbPanels[clipIndex].audioTracks.Add(
                        new ComicAudioTrack(
                            "absorb1",
                            new ComicAudioKeyframe
                            {
                                timeSeconds = 0f
                            }
                        )
                    );
                    absorbPanels[clipIndex].audioTracks.Add(
                        new ComicAudioTrack(
                            "onijaHold1",
                            new ComicAudioKeyframe { timeSeconds = 0f },
                            new ComicAudioKeyframe { timeSeconds = 3f, volume = 0f, op = ComicAudioOperation.Adjust }
                        )
                    );
                    absorbPanels[clipIndex].audioTracks.Add(
                        new ComicAudioTrack(
                            "eyesOpen1",
                            new ComicAudioKeyframe { timeSeconds = stepTotalDuration + clipStartTime }
                        )
                    );
            }
        }

        /// <summary>
        /// For the judgment scene
        /// </summary>
        public static readonly float judgeDescendEnd = 15f;
        /// <summary>
        /// C# runs static initializers in the order they appear. Each constant here reads ones
        /// declared above it: 15, 17, 18, 22, then 25. Moving a line above the one it reads would
        /// make it read 0.
        /// </summary>
        public static readonly float judgeOpenStart = judgeDescendEnd + 2f;
        public static readonly float judgeGlowPulseStart = judgeOpenStart + 1f;
        public static readonly float judgeRevealMomTime = judgeGlowPulseStart + 4f;
        /// <summary>
        /// One half of a glow pulse. A full pulse, there and back, is 2 s.
        /// </summary>
        public static readonly float judgePulseTime = 1f;
        /// <summary>
        /// 22 + 3 = 25 s. The panel is built with 26 s, one second after the bars start closing.
        /// </summary>
        public static readonly float judgeBlinkOutTime = judgeRevealMomTime + 3f;
        public static ComicPanel judgePanel = null;

        /// <summary>
        /// Builds the judgment scene. The door descends until 15 s, opens through three images at
        /// 17 s, glows from 18 s, reveals a figure at 22 s, and closes at 25 s with bars that meet
        /// in the middle. The panel starts a script when it begins.
        /// </summary>
        private static void InitJudge()
        {
            // 1/12 s, about 0.083 s, used for single-frame switches such as the half-open door and
            // the bars closing.
            float smallDuration = 1f / 12f;

            // Index roles: 0 sky, 1 flash, 2 glow behind the door, 3 the revealed figure, 4-6
            // closed, half-open and open door, 7 door glow, 8 small figure, 9-10 bars. Every
            // assignment below follows this order through clipIndex.
            judgePanel = new ComicPanel(new ComicClip[] {
                new ComicClip(Path.Combine("Image", "loadscreens", "nightSky")),
                new ComicClip(),
                new ComicClip(Path.Combine("Image", "loadscreens", "judgeScreen")),
                new ComicClip(Path.Combine("Image", "characters", "lily", "sitF")),
                new ComicClip(Path.Combine("Image", "loadscreens", "judgeClosed")),
                new ComicClip(Path.Combine("Image", "loadscreens", "judgeHalfOpen")),
                new ComicClip(Path.Combine("Image", "loadscreens", "judgeOpen")),
                new ComicClip(Path.Combine("Image", "loadscreens", "judgeGlow")),
                new ComicClip(Path.Combine("Image", "characters", "winkali", "standB")),
                new ComicClip(),//Closed top 
                new ComicClip()//Closed bot
                }, 26f);

            FloatRectangle skyBase = new FloatRectangle(0, 140, 1920, 800);

            float mid = skyBase.Center.X;

            float depth = 0.01f;
            float depthChange = depth;
            int clipIndex = 0;

            FloatRectangle doorClosedBase = new FloatRectangle(0, 0, 822, 800);
            FloatRectangle doorGlowBase = new FloatRectangle(0, 0, 700, 700);
            // The door is centred on x = 960 with its top on the band top: x = 549, y = 140.
            FloatRectangle doorClosedRect = doorClosedBase; doorClosedRect.Offset(mid - doorClosedBase.Width / 2, skyBase.Top);
            float endScale = 0.9f;
                // The start copy at 0.9 scale is 739.8 by 720. It is placed fully above the band:
                // y = 140 - 2 - 720 = -582.
                FloatRectangle doorClosedRect_low = doorClosedBase; doorClosedRect_low.corner1 = doorClosedRect_low.corner1 * endScale;
                doorClosedRect_low.Offset(mid - doorClosedRect_low.Width / 2, skyBase.Top - 2 - doorClosedRect_low.Height);
            // The glow square follows the door. At the start it is centred on the raised door and
            // scaled to 630. At the end it is 700 px, centred on the door's final centre.
            FloatRectangle doorGlowRect_low = doorGlowBase; doorGlowRect_low.CenterAtPoint(doorClosedRect_low.Center);
                doorGlowRect_low.ScaleFromCenter(endScale);
            FloatRectangle doorGlowRect_high = doorGlowBase; doorGlowRect_high.CenterAtPoint(doorClosedRect.Center);

            Color bgColor_dark = new Color(0.05f, 0, 0.05f); Color bgColor_bright = new Color(1, 0.75f, 1);

            judgePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ destRect = skyBase, depth = depth}
            };

            depth += depthChange;
            clipIndex++;

            // The bright tint at alpha (byte)127.5 = 127.
            Color titleColor = bgColor_bright; titleColor.A = (byte)(0.5f * 255);

            // A one-off flash: at 17.083 s it snaps from transparent to the bright tint, then
            // fades out by 17.333 s.
            judgePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart + smallDuration, destRect = skyBase, depth = depth, color = new Color(255,255,255,0) },
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart + smallDuration, destRect = skyBase, depth = depth, color = bgColor_bright },
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart + smallDuration + 0.25f, destRect = skyBase, depth = depth, color = new Color(255,255,255,0) }
            };

            depth += depthChange;
            clipIndex++;

            float descendStart = 0f;
            Color bluePurple = new Color(0.5f, 0.4f, 0.5f);

            // The glow descends with the door in the dark tint until 15 s and shifts to
            // blue-purple by 17 s. It then pulses up to bright at 18 s and back at 19 s. jumpIndex
            // 3 names the keyframe at 17 s, the start of the pulse.
            judgePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = descendStart, destRect = doorGlowRect_low, depth = depth, color = bgColor_dark },
                new ComicClip.Keyframe{ timeSeconds = judgeDescendEnd, destRect = doorGlowRect_high, depth = depth, color = bgColor_dark},
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart, destRect = doorGlowRect_high, depth = depth, color = bluePurple},
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart, destRect = doorGlowRect_high, depth = depth},
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart + judgePulseTime, destRect = doorGlowRect_high, depth = depth, color = bgColor_bright},
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart + judgePulseTime*2, destRect = doorGlowRect_high, depth = depth, jumpIndex = 3 }
            };

            depth += depthChange;
            clipIndex++;

            FloatRectangle wikaliBase = new FloatRectangle(0, 0, 192, 462);

            // Centred on the band: (960, 540), from 864 to 1056 across and 309 to 771 down.
            wikaliBase.CenterAtPoint(skyBase.Center);

            // A flat rectangle with the glow's width and zero height on the figure's centre line.
            // The figure opens from it.
            FloatRectangle wikaliRect_low = doorGlowRect_high; wikaliRect_low.corner0.Y = wikaliRect_low.corner1.Y = wikaliBase.Center.Y;

            FloatRectangle wikaliBase_high = wikaliBase; wikaliBase_high.ScaleFromCenter(0.98f);

            // At 21.917 s the flat rectangle snaps from invisible to green and opens to full size
            // by 22 s. It then pulses to 98% size with a pale green tint and back every 2 s.
            // jumpIndex 2 names the keyframe at 22 s.
            judgePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = judgeRevealMomTime - smallDuration, destRect = wikaliRect_low, depth = depth, color = new Color(0,0,0,0)},
                new ComicClip.Keyframe{ timeSeconds = judgeRevealMomTime - smallDuration, destRect = wikaliRect_low, depth = depth, color = new Color(0,255,0)},
                new ComicClip.Keyframe{ timeSeconds = judgeRevealMomTime, destRect = wikaliBase, depth = depth},
                new ComicClip.Keyframe{ timeSeconds = judgeRevealMomTime + judgePulseTime, destRect = wikaliBase_high, depth = depth, color = new Color(0.8f, 1f, 0.8f)},
                new ComicClip.Keyframe{ timeSeconds = judgeRevealMomTime + judgePulseTime*2, destRect = wikaliBase, depth = depth, jumpIndex = 2 }
            };

            depth += depthChange;
            clipIndex++;

            // The closed door descends in the dark tint from its raised position until 15 s, holds
            // until 17 s, then snaps to transparent.
            judgePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = 0f, destRect = doorClosedRect_low, depth = depth, color = bgColor_dark },
                new ComicClip.Keyframe{ timeSeconds = judgeDescendEnd, destRect = doorClosedRect, depth = depth},
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart, destRect = doorClosedRect, depth = depth},
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart, destRect = doorClosedRect, depth = depth, color = new Color(255,255,255,0)}
            };

            depth += depthChange;
            clipIndex++;

            // The half-open door is visible only from 17 s to 17.083 s.
            judgePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart, destRect = doorClosedRect, depth = depth, color = new Color(255,255,255,0)},
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart, destRect = doorClosedRect, depth = depth},
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart+smallDuration, destRect = doorClosedRect, depth = depth},
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart+smallDuration, destRect = doorClosedRect, depth = depth, color = new Color(255,255,255,0)}
            };

            depth += depthChange;
            clipIndex++;

            // The open door appears at 17.083 s and stays. It has no later keyframes.
            judgePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart+smallDuration, destRect = doorClosedRect, depth = depth, color = new Color(255,255,255,0)},
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart+smallDuration, destRect = doorClosedRect, depth = depth}
            };

            depth += depthChange;
            clipIndex++;

            // The glow fades in to the half-alpha tint by 17.167 s and holds until 18 s. It pulses
            // to full at 19 s and back at 20 s; jumpIndex 2 names the keyframe at 18 s.
            judgePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart+smallDuration, destRect = doorClosedRect, depth = depth, color = new Color(255,255,255,0)},
                new ComicClip.Keyframe{ timeSeconds = judgeOpenStart+smallDuration*2, destRect = doorClosedRect, depth = depth, color = titleColor},
                new ComicClip.Keyframe{ timeSeconds = judgeGlowPulseStart, destRect = doorClosedRect, depth = depth, color = titleColor},
                new ComicClip.Keyframe{ timeSeconds = judgeGlowPulseStart+judgePulseTime, destRect = doorClosedRect, depth = depth},
                new ComicClip.Keyframe{ timeSeconds = judgeGlowPulseStart+judgePulseTime*2, destRect = doorClosedRect, depth = depth, color = titleColor, jumpIndex = 2 }
            };

            depth += depthChange;
            clipIndex++;

            FloatRectangle bossGirlBase = new FloatRectangle(0, 0, 197, 530);
            // Quarter size, 49.25 by 132.5, scaled before the offset. It is centred on x = 960
            // with 10% of its height below the band's bottom: y = 940 - 119.25 = 820.75.
            bossGirlBase.corner1 = bossGirlBase.corner1 * 0.25f;
            bossGirlBase.Offset(mid - bossGirlBase.Width / 2,
                skyBase.Bottom - bossGirlBase.Height * 0.9f);
            judgePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = 0f, destRect = bossGirlBase, depth = depth, color = bgColor_dark }
            };

            depth += depthChange;
            clipIndex++;

            // The top bar grows from 0..140 (black) to 0..540 (white) in 1/12 s.
            judgePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = judgeBlinkOutTime, destRect = new FloatRectangle(0, 0, 1920, skyBase.Top), color = Color.Black, depth = depth},
                new ComicClip.Keyframe{ timeSeconds = judgeBlinkOutTime + smallDuration, destRect = new FloatRectangle(0, 0, 1920, skyBase.Center.Y), color = Color.White, depth = depth},
            };

            depth += depthChange;
            clipIndex++;

            // The bottom bar grows from 940..1080 to 540..1080 in the same 1/12 s. The two bars
            // meet at y = 540.
            judgePanel.clips[clipIndex].keyframes = new ComicClip.Keyframe[]{
                new ComicClip.Keyframe{ timeSeconds = judgeBlinkOutTime, destRect = new FloatRectangle(0, skyBase.Bottom, 1920, 1080-skyBase.Bottom), color = Color.Black, depth = depth},
                new ComicClip.Keyframe{ timeSeconds = judgeBlinkOutTime + smallDuration, destRect = new FloatRectangle(0, skyBase.Center.Y, 1920, 1080-skyBase.Center.Y), color = Color.White, depth = depth},
            };

            depth += depthChange;
            clipIndex++;

            // The song for this panel, given as a path under the alts folder.
            judgePanel.songName = System.IO.Path.Combine("alts", "track07_2");

            // Runs when the panel starts and hands control to the judge script.
            judgePanel.onPanelStart = () =>
            {
                Script.StartScript(ThePalaceLevel.TheJudgeAppears());
            };
        }
    }
}
