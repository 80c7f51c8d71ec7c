/*
 * Holds a sprite animation as a list of cropped rectangles on one source image and draws a chosen
 * frame, either in the world through IsoRender or on screen through a SpriteBatch. Each draw
 * method first turns the frame index, screen position and scale into a destination rectangle with
 * GetDrawBounds. It then scales the tint's alpha by fade and passes the frame's cropped source
 * rectangle to the renderer. Flips are expressed by negating a rectangle's size or swapping its
 * corners, combining each frame's own flip flags with the caller's. AreFramesInAGrid and
 * RatioToFrame read the frame list without drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Clunky
{
    public class Animation : Content
    {
        /// <summary>
        /// Image that every frame is cropped from; while it is null, every draw method returns
        /// without drawing.
        /// </summary>
        public Image sourceTexture;

        /// <summary>
        /// One frame: the part of the source texture it shows, where that crop sits relative to the
        /// uncropped frame's top left, and whether the frame itself is mirrored.
        /// </summary>
        public struct Frame
        {
            public IntRectangle croppedSourceArea;
            /// <summary>
            /// Added to the frame position before topLeftToLocalOrigin is subtracted in
            /// GetDrawBounds, so a crop that trimmed empty pixels still lands where the full frame
            /// would have.
            /// </summary>
            public IntVector2 topLeftToCroppedTopLeft; // offset
            /// <summary>
            /// Combined with the caller's flip as an exclusive or in GetDrawBounds, so a frame
            /// stored flipped and also drawn flipped ends up unmirrored.
            /// </summary>
            public bool flipX;
            public bool flipY;
        }

        public float Duration
        {
            get
            {
                // Seconds, as frame count over rate: 24 frames at the default 12 per second give
                // 2.0. The int count is promoted to float, so the division is not truncated.
                return (frameys.Count / framesPerSec);
            }
        }

        public int FrameCount
        {
            get
            {
                return frameys.Count;
            }
        }

        public string sourceTextureLocation = "";

        public float framesPerSec = 12.0f;

        public List<Frame> frameys = new List<Frame>();

        /// <summary>
        /// Pixel offset from the uncropped frame's top left to the point that screenPosition marks.
        /// GetDrawBounds subtracts it so that point lands on the screen position, and flips mirror
        /// around it.
        /// </summary>
        public IntVector2 topLeftToLocalOrigin = IntVector2.Zero; // for figuring out offset and flip

        public void DrawFrameInWorld(int frameIndex,  Vector2 screenPosition, Vector2 scale, Color tint, float fade, Vector3 planeNormal, float planeDist, bool flipX = false, bool flipY = false, bool flipOverCenter = false, IsoRender.ShadowMode shadowMode = IsoRender.ShadowMode.Default)
        {
            // A missing texture or an out-of-range index draws nothing instead of throwing.
            if (sourceTexture == null || frameIndex < 0 || frameIndex >= frameys.Count)
            {
                return;
            }

            FloatRectangle drawBounds = GetDrawBounds(frameIndex, screenPosition, scale, true, flipX, flipY, flipOverCenter);
            
            Color color = tint; // white by default
            // Only alpha is scaled and RGB keep the tint as given; for example A 255 with fade 0.5
            // becomes 127, because the cast truncates 127.5.
            color.A = (byte)(color.A * fade);

            FloatRectangle sourceBounds = frameys.ElementAt<Frame>(frameIndex).croppedSourceArea.ToFloatRectangle();

            IsoRender.DrawSprite(sourceTexture.texture, drawBounds, sourceBounds, color, planeNormal, planeDist, shadowMode);
        }

        public void DrawFrameInWorldRotated(int frameIndex, Vector2 screenPosition, Vector2 scale, Color tint, float fade, Vector3 planeNormal, float planeDist, Vector2 screenPivot, float rotateRadians, bool flipX = false, bool flipY = false, IsoRender.ShadowMode shadowMode = IsoRender.ShadowMode.Default)
        {
            if (sourceTexture == null)
            {
                return;
            }

            // The frame's own flags are still applied here (applyFlip with no extra flips),
            // mirroring around the origin. The caller's flips below only swap corners, which
            // matches flipOverCenter in GetDrawBounds.
            FloatRectangle drawBounds = GetDrawBounds(frameIndex, screenPosition, scale, true);
            // swap for flip
            if (flipX)
            {
                float temp = drawBounds.corner0.X;
                drawBounds.corner0.X = drawBounds.corner1.X;
                drawBounds.corner1.X = temp;
            }

            if (flipY)
            {
                float temp = drawBounds.corner0.Y;
                drawBounds.corner0.Y = drawBounds.corner1.Y;
                drawBounds.corner1.Y = temp;
            }

            Color color = tint; // white by default
            color.A = (byte)(color.A * fade);

            FloatRectangle sourceBounds = frameys.ElementAt<Frame>(frameIndex).croppedSourceArea.ToFloatRectangle();

            IsoRender.DrawRotatedSprite(sourceTexture.texture, drawBounds, sourceBounds, color, planeNormal, planeDist, screenPivot, rotateRadians, shadowMode);
        }

        public void DrawFrameInWorldShattered(int frameIndex, Vector2 screenPosition, Vector2 scale, Color tint, float fade, Vector3 planeNormal, float planeDist, bool flipX = false, bool flipY = false, bool flipOverCenter = false, IsoRender.ShadowMode shadowMode = IsoRender.ShadowMode.Default)
        {
            if (sourceTexture == null || frameIndex < 0 || frameIndex >= frameys.Count)
            {
                return;
            }

            FloatRectangle drawBounds = GetDrawBounds(frameIndex, screenPosition, scale, true, flipX, flipY, flipOverCenter);

            Color color = tint; // white by default
            color.A = (byte)(color.A * fade);

            FloatRectangle sourceBounds = frameys.ElementAt<Frame>(frameIndex).croppedSourceArea.ToFloatRectangle();

            IsoRender.DrawShatterSprite(sourceTexture.texture, drawBounds, sourceBounds, color, planeNormal, planeDist, shadowMode);
        }

        public void DrawFrame(SpriteBatch batch, int frameIndex, Vector2 screenPosition, float drawDepth, Vector2 scale, Color tint, float fade, bool flipX = false, bool flipY = false, bool flipOverCenter = false)
        {
            if (sourceTexture == null)
            {
                return;
            }

            FloatRectangle drawBounds = GetDrawBounds(frameIndex, screenPosition, scale, true, flipX, flipY, flipOverCenter);
            Color color = tint; // white by default
            color.A = (byte)(color.A * fade);

            FloatRectangle sourceBounds;
            sourceBounds = frameys.ElementAt<Frame>(frameIndex).croppedSourceArea.ToFloatRectangle();

            batch.DrawTexture2D(sourceTexture.texture, drawBounds, sourceBounds, color, drawDepth);
        }

        public void DrawFrameRotated(SpriteBatch batch, int frameIndex, Vector2 screenPosition, float drawDepth, Vector2 scale, Color tint, float fade, Vector2 screenPivot, float rotateRadians, bool flipX = false, bool flipY = false, bool flipOverCenter=false)
        {
            if (sourceTexture == null)
            {
                return;
            }

            FloatRectangle drawBounds = GetDrawBounds(frameIndex, screenPosition, scale, true, flipX, flipY, flipOverCenter);
           
            Color color = tint; // white by default
            color.A = (byte)(color.A * fade);

            // Pivot measured from corner0 in screen pixels; corner0 (100,50) and pivot (110,70)
            // give (10,20).
            Vector2 screenDist = screenPivot - drawBounds.corner0; // relative to top left

            // need to 'undo' the scale applied to drawBounds, since the pivot point is expected as a pixel coordinate within the texture
            Vector2 cheat = screenDist;
            // With scale 2 the example becomes (5,10) source pixels. A scale near zero yields 0
            // instead of dividing by it.
            cheat.X = ( System.Math.Abs(scale.X) > float.Epsilon ) ? (cheat.X / scale.X) : (0.0f);
            cheat.Y = ( System.Math.Abs(scale.Y) > float.Epsilon ) ? (cheat.Y / scale.Y) : (0.0f);

            // Moves the rectangle by the same distance, so corner0 now sits on the pivot, (110,70)
            // in the example.
            drawBounds.Offset(screenDist);

            FloatRectangle sourceBounds;
            sourceBounds = frameys.ElementAt<Frame>(frameIndex).croppedSourceArea.ToFloatRectangle();

            batch.DrawTexture2DRotated(sourceTexture.texture, drawBounds, sourceBounds, color, drawDepth, cheat, rotateRadians);
        }

        /// <summary>
        /// Builds the screen rectangle for a frame: corner0 is screenPosition plus the scaled crop
        /// offset, and corner1 adds the scaled crop size. With applyFlip, an axis is mirrored when
        /// the frame's flag differs from the extra flag. Without flipOverCenter, offset and size
        /// are negated so the image mirrors around the local origin; with it, the corners swap in
        /// place.
        /// </summary>
        public FloatRectangle GetDrawBounds(int frameIndex, Vector2 screenPosition, Vector2 scale, bool applyFlip = false, bool extraFlipX = false, bool extraFlipY = false, bool flipOverCenter = false)
        {
            Frame frame = frameys.ElementAt<Frame>(frameIndex);

            // for offset
            Vector2 drawOffset = (frame.topLeftToCroppedTopLeft - topLeftToLocalOrigin).ToVector2();
            // Example: crop offset (3,5), origin (8,16) and scale 2 give (-10,-22). Floor rounds
            // toward negative infinity, so -7.5 becomes -8, keeping positions on whole pixels.
            drawOffset.X = (float)(TheMath.FloatToInt(drawOffset.X * scale.X, FloatToIntConversion.Floor));
            drawOffset.Y = (float)(TheMath.FloatToInt(drawOffset.Y * scale.Y, FloatToIntConversion.Floor));

            Vector2 drawDimension = new Vector2(frame.croppedSourceArea.Width * scale.X, frame.croppedSourceArea.Height * scale.Y);

            if (applyFlip && !flipOverCenter)
            {
                if (frame.flipX != extraFlipX)
                {
                    drawOffset.X = -drawOffset.X;
                    // With the numbers above and a 10-pixel-wide crop, a flipped X puts corner0.X
                    // at +10 and corner1.X at -10 from the screen position, so corner0 lies to the
                    // right.
                    drawDimension.X = -drawDimension.X;
                }

                if (frame.flipY != extraFlipY)
                {
                    drawOffset.Y = -drawOffset.Y;
                    drawDimension.Y = -drawDimension.Y;
                }
            }

            FloatRectangle drawBounds = new FloatRectangle();
            drawBounds.corner0 = screenPosition + drawOffset;
            drawBounds.corner1 = drawBounds.corner0 + drawDimension;

            // Same area as unflipped, with only the corners exchanged, so the mirror happens
            // inside the rectangle rather than around the origin.
            if ( applyFlip && flipOverCenter )
            {
                if (frame.flipX != extraFlipX)
                {
                    float temp = drawBounds.corner0.X;
                    drawBounds.corner0.X = drawBounds.corner1.X;
                    drawBounds.corner1.X = temp;
                }

                if (frame.flipY != extraFlipY)
                {
                    float temp = drawBounds.corner0.Y;
                    drawBounds.corner0.Y = drawBounds.corner1.Y;
                    drawBounds.corner1.Y = temp;
                }
            }

            return drawBounds;
        }

        /// <summary>
        /// Checks that the frames, in order, fill the texture row by row in cells the size of frame
        /// 0, starting at the top left; frames may stop partway through the grid. A 64x32 texture
        /// with 16x16 frames has 4 columns and 2 rows, so 5 frames at x 0,16,32,48 on row 0 and
        /// then x 0 on row 1 pass. Any mismatch, no texture, no frames or more frames than cells
        /// gives false.
        /// </summary>
        public bool AreFramesInAGrid()
        {
            if (sourceTexture != null && FrameCount > 0)
            {
                int frameWidth = frameys[0].croppedSourceArea.Width;
                int sourceWidth = TheMath.FloatToInt(sourceTexture.texture.Bounds.Width, FloatToIntConversion.Floor);
                // A leftover strip narrower than a frame is ignored; a 70-pixel width with
                // 16-pixel frames gives 4 columns.
                int horFrames = sourceWidth / frameWidth; // truncation!!
                int frameHeight = frameys[0].croppedSourceArea.Height;
                int sourceHeight = TheMath.FloatToInt(sourceTexture.texture.Bounds.Height, FloatToIntConversion.Floor);
                int vertFrames = sourceHeight / frameHeight; // truncation!!

                if (horFrames > 0 && vertFrames > 0)
                {
                    int frameIndex = 0;
                    for (int yy = 0; yy < vertFrames; yy++)
                    {
                        for (int xx = 0; xx < horFrames; xx++)
                        {
                            IntRectangle rect = frameys[frameIndex].croppedSourceArea;
                            if (rect.Left != (xx * frameWidth))
                            {
                                return false;
                            }
                            if (rect.Width != frameWidth)
                            {
                                return false;
                            }
                            if (rect.Top != (yy * frameHeight))
                            {
                                return false;
                            }
                            if (rect.Height != frameHeight)
                            {
                                return false;
                            }
                            frameIndex++;

                            // Success comes as soon as every frame has matched. Running out of
                            // cells first falls through to the false at the end.
                            if (frameIndex >= FrameCount)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps 0..1 progress to a frame by flooring t times the count and clamping. With 8 frames,
        /// t 0.5 gives 4 and t 1.0 gives 8, which is clamped to 7, so the last frame holds at the
        /// end.
        /// </summary>
        public int RatioToFrame(float t)
        {
            return TheMath.Limit(TheMath.FloatToInt(FrameCount * t, FloatToIntConversion.Floor), 0, FrameCount - 1);
        }
    }
}
