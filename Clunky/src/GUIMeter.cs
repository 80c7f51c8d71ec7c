/*
 * Shows an integer count out of a maximum as a row of overlapping tick images that the user sets
 * by clicking and dragging. A press inside the row starts a drag, and Animate keeps updating the
 * count from the mouse each frame while the left button stays held. A release, or a press
 * elsewhere, ends the drag. OnPressDown, Draw and SetCountByMouse each rebuild the same geometry:
 * the tick size is the texture size times tickScale, and the step between ticks is that width
 * times (1 - overlapRatio). onCountChange fires only for mouse-driven changes, not from the Count
 * or Max setters.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Clunky
{
    public class GUIMeter : GUIElement
    {
        public delegate void CountChangeDelegate(int newCount, int oldCount, GUIMeter meter);

        private int max = 6;
        public int Max
        {
            get 
            {
                return max;
            }

            set
            {
                // Shrinking the maximum also pulls count down, so count never exceeds max.
                max = Math.Max(0, value);
                count = Math.Min(count, max);
            }
        }

        private int count;
        public int Count 
        {
            get
            {
                return count;
            }
            set
            {
                count = TheMath.Limit(value, 0, max);
            }
        }

        public bool isDragging;

        public float tickScale = 1.0f;

        public Image tickImage;

        public Color tickFullTint0 = Color.Cyan;

        public Color tickFullTint1 = Color.Magenta;

        public Color tickEmptyTint = new Color(0.0f, 0.2f, 0.2f);

        public float overlapRatio = 0.6f;

        public CountChangeDelegate onCountChange;

        public GUIMeter(int maxNumTicks, int numFullTicks, CountChangeDelegate onChange)
        {
            // Max is set before Count so the count is clamped against the new maximum rather than
            // the default 6.
            Max = maxNumTicks;
            Count = numFullTicks;

            onCountChange = onChange;

            tickImage = GUI.defaultTickImage;

            IsSolid = true;
        }

        protected override void OnPressDown()
        {
            if ((tickImage == null) || (max <= 0))
            {
                return;
            }

            FloatRectangle bounds = ComputeBounds();

            FloatRectangle sourceRect = tickImage.texture.Bounds;
            FloatRectangle tickRect = sourceRect;
            tickRect.corner1 = tickRect.corner1 * tickScale;
                           
            float widthWhenOverlapped = tickRect.Width * (1.0f - overlapRatio);
            FloatRectangle sizeRect = bounds;
            // The hit area spans max steps. A 20-pixel tick at tickScale 1 with overlap 0.6 steps
            // 8 pixels, so 6 ticks cover 48 pixels before the area is grown by half a step.
            sizeRect.corner1 = sizeRect.corner0 + new Vector2(widthWhenOverlapped * max, tickRect.Height);
            sizeRect.ExpandBy(widthWhenOverlapped * 0.5f, true);
            
            if (Intersect.PointRectangle(Mouse.pos, sizeRect))
            {
                GUI.PlayMousePressSound();
                isDragging = true;
                SetCountByMouse();
            }
        }

        protected override void OnPressRelease()
        {
            isDragging = false;
        }

        protected override void OnPressElsewhere()
        {
            isDragging = false;
        }

        public override void Animate()
        {
            base.Animate();

            // if inside, not paused, not cancelling
            if (isDragging)
            {
                // Dragging stops once the meter is hidden or disabled, the game loses focus or the
                // button is let go, even if this element never gets a release event.
                if (IsShown && IsEnabled && Game.HasFocus && Mouse.LBHeld())
                {
                    if (SetCountByMouse())
                    {
                        GUI.PlayMouseOverSound();
                    }
                }
                else
                {
                    // we're not there any more (even if we are still held down and not clicked on any other GUI element)
                    isDragging = false;
                }
            }
        }

        public override void Draw()
        {
            if ((tickImage == null) || (max <= 0))
            {
                return;
            }

            FloatRectangle bounds = ComputeBounds();

            FloatRectangle sourceRect = tickImage.texture.Bounds;

            FloatRectangle tickRect = sourceRect;
            tickRect.corner1 = tickRect.corner1 * tickScale;
            tickRect.Offset(bounds.corner0);

            float layer = ComputeLayer();
            float layerDelta = 0.00001f;

            // Draws the empty ticks from the rightmost down to index count, then the full ticks
            // down to 0. The layer rises by a tiny amount per tick so overlapping ticks get
            // distinct layers, and the leftmost tick gets the highest value.
            int n = (max - 1);
            float widthWhenOverlapped = tickRect.Width * (1.0f - overlapRatio);
            for (; n >= count; n--)
            {
                FloatRectangle thisTickRect = tickRect;
                thisTickRect.Offset(n * widthWhenOverlapped, 0.0f);
                GUI.theSpriteBatch.DrawTexture2D(tickImage.texture, thisTickRect, sourceRect, tickEmptyTint, layer);
                layer += layerDelta;
            }

            for (; n >= 0; n--)
            {
                FloatRectangle thisTickRect = tickRect;
                thisTickRect.Offset(n * widthWhenOverlapped, 0.0f);
                // The tint fraction is n/max, so with max 6 the full ticks use 0, 1/6 and so on,
                // and never reach tickFullTint1 exactly.
                Color thisColor = TheMath.ColorLerp(tickFullTint0, tickFullTint1, ((float)n) / ((float)max));
                GUI.theSpriteBatch.DrawTexture2D(tickImage.texture, thisTickRect, sourceRect, thisColor, layer);
                layer += layerDelta;
            }
        }

        /// <summary>
        /// If the mouse's x-coordinate has moved over a tick, update the count of this meter
        /// and fire off the onCountChange delegate
        /// 
        /// returns true if the count actually changed
        /// </summary>
        private bool SetCountByMouse()
        {
            if ((tickImage == null) || (max <= 0))
            {
                return false;
            }

            FloatRectangle bounds = ComputeBounds();

            FloatRectangle sourceRect = tickImage.texture.Bounds;
            FloatRectangle tickRect = sourceRect;
            tickRect.corner1 = tickRect.corner1 * tickScale;
            float widthWhenOverlapped = tickRect.Width * (1.0f - overlapRatio);

            // Counts whole steps from the left edge to the mouse: with an 8-pixel step, 20 pixels
            // gives 2. A mouse left of the meter gives 0, and far to the right it caps at max.
            int newCount = TheMath.Limit(TheMath.FloatToInt((Mouse.pos.X - bounds.corner0.X) / widthWhenOverlapped, FloatToIntConversion.Floor), 
                                         0, max);
            if (newCount != count)
            {
                int oldCount = count;
                count = newCount;
                if (onCountChange != null)
                {
                    // Receives the new and old counts after count has already been updated.
                    onCountChange(newCount, oldCount, this);
                }
                return true;
            }

            return false;
        }
    }
}
