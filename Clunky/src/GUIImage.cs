using System;
namespace Clunky
{
    /// <summary>
    /// A GUI element that draws an image.
    /// </summary>
    public class GUIImage : GUIElement
    {
        /// <summary>
        /// The opacity of the element.
        /// </summary>
        public float opacity = 1f;

        /// <summary>
        /// Horizontal scale of the drawn image.
        /// </summary>
        public float scaleX = 1f;

        /// <summary>
        /// Vertical scale of the drawn image.
        /// </summary>
        public float scaleY = 1f;

        /// <summary>
        /// The image to draw.
		/// </summary>
        public Image image;

        /// <summary>
        /// Resize the image so it fits the transform (not aspect preserved).
        /// </summary>
        public bool resizeToFit = false;

        /// <summary>
        /// Resize to fit while preserving aspect ratio.
        /// </summary>
        public bool maintainAspectRatio = false;

        /// <summary>
        /// Do not ever exceed the full scale of the image (if upscaling ever occurs).
        /// </summary>
        public bool doNotExceedFullScale;

        /// <summary>
        /// The image will be repeated (tiled) in the horizontal direction to appear.
        /// </summary>
        public bool repeatX;

        /// <summary>
        /// The image will be repeated (tiled) in the vertical direction to appear.
        /// </summary>
        public bool repeatY;

        /// <summary>
        /// Flips the image along the horizontal axis.
        /// </summary>
        public bool flipX;

        /// <summary>
        /// Flips the image along the vertical axis.
        /// </summary>
        public bool flipY;

        /// <summary>
        /// A horizontal shift amount for the image.
        /// </summary>
        public float shiftX = 0f;

        /// <summary>
        /// A vertical shift amount for the image.
        /// </summary>
        public float shiftY = 0f;

        /// <summary>
        /// Clamp the image horizontally for the purpose of drawing. For example, if the image would have extended past
        /// the destination rect for GUIImage, its texture coordinates will be adjusted to be cut off at maximum so that
        /// it doesn't extend past the destination.
        /// </summary>
        public bool clampX;

        /// <summary>
        /// Clamp the image veritcally for the purpose of drawing. For example, if the image would have extended past
        /// the destination rect for GUIImage, its texture coordinates will be adjusted to be cut off at maximum so that
        /// it doesn't extend past the destination.
        /// </summary>
        public bool clampY;

		/// <summary>
		/// Horizontally centers the image.
		/// </summary>
        public bool centerX;

        /// <summary>
        /// Vertically centers the image.
        /// </summary>
        public bool centerY;

        /// <summary>
        /// Tint color for the drawn image. Default is White.
        /// </summary>
        public Color tint = Color.White;
        
        /// <summary>
        /// Whether to hide the image while not affecting the rest of the element's draw-ness. Useful for avoiding
        /// to manually construct empty sub-elements.
        /// </summary>
        public bool hideImage;

        /// <summary>
        /// Override to draw the image if applicable.
        /// </summary>
        public override void Draw()
        {
            // The base element is drawn even when the image is hidden, so child content still
            // appears with hideImage set.
            base.Draw();

            if (!IsShown || hideImage) return;

            // An image whose art did not load draws as blank.
            if (image != null && image.texture != null)
            {
                Color cData = tint;
                // Opacity is clamped to [0, 1] before scaling to a byte, so 0.5 gives alpha 127
                // and values outside the range cannot wrap the byte.
                cData.A = (byte) (255 * TheMath.Limit(opacity, 0f, 1f));
                FloatRectangle rect = ComputeBounds();
                FloatRectangle subrect = image.texture.Bounds;
                float layer = ComputeLayer();

                if (!resizeToFit)
                {
                    // No resizing, just draw using a scaled down subresc of the image, using texture coords

                    // Compute the final visible size - the user-scaled size
                    float finalW = subrect.Width * scaleX;
                    float finalH = subrect.Height * scaleY;

                    // Don't draw if we are unable to compute a valid size (at least not in either direction since that
                    // part will cause an infinite loop since we will never be able to increment it past the total
                    // desired space ourselves (repeating operations would not go anywhere since we always use a scroll
                    // amount of 0, or maybe once limited it would attempt to always create copies at the same offset).
                    if (finalW < float.Epsilon || finalH < float.Epsilon)
                    {
                        // A zero or negative scale gives a zero tile size, and the tile count
                        // below divides by it, so nothing is drawn instead.
                        return;
                    }
                    
                    // Compute offset amounts as a fraction with sign preserved, We want to scroll up/down/left/right for
                    // negative/positive and don't want to exceed +/-1 in the fractional part (whole number part gets
                    // truncated by flooring below).
                    float shiftXFrac = System.Math.Sign(shiftX) *
                        TheMath.Limit(System.Math.Abs(shiftX) - TheMath.FloatToInt(System.Math.Abs(shiftX), 
                            FloatToIntConversion.Floor), 0, 1);
                    // Only the fractional part of the shift is used, keeping its sign: a shift of
                    // -2.25 gives -0.25, and tiles move by a quarter of their size.
                    float shiftYFrac = System.Math.Sign(shiftY) *
                        TheMath.Limit(System.Math.Abs(shiftY) - TheMath.FloatToInt(System.Math.Abs(shiftY), 
                            FloatToIntConversion.Floor), 0, 1);
                    
                    // Similar pattern here to the sprite animator, we iterate vertically first then horizontally, for
                    // as many times as the number of tiles required to cover the transform
                    int horizCount = repeatX ? TheMath.FloatToInt(rect.Width / finalW, FloatToIntConversion.Ceil) : 1;
                    // With repeat off there is exactly one tile. With it on, a 100-wide rect and
                    // 30-wide tiles give ceil(3.33) = 4 tiles, and the last one overhangs unless
                    // clamped.
                    int vertCount = repeatY ? TheMath.FloatToInt(rect.Height / finalH, FloatToIntConversion.Ceil) : 1;
                    // The climber starts as the whole rect and is overwritten per row and per
                    // column, so only its edges for the current tile matter.
                    FloatRectangle climber = rect;
                    for (int v = 0; v < vertCount; v++)
                    {
                        // Vertical subrect size is constant and doesn't depend on climber size
                        if (centerY && !repeatY)
                        {
                            // Centring applies only without repeat; a repeated row always starts
                            // at the top edge of the rect.
                            climber.corner0.Y = rect.Center.Y - finalH * 0.5f;
                            climber.corner1.Y = climber.corner0.Y + finalH;
                        }
                        else
                        {
                            climber.corner0.Y = rect.corner0.Y + finalH * v;
                            climber.corner1.Y = rect.corner0.Y + finalH * (v + 1);
                        }
                        // The shift is applied after positioning, so a shifted first tile can
                        // start before the rect; clampY is what cuts that part off.
                        climber.corner0.Y += finalH * shiftYFrac;
                        climber.corner1.Y += finalH * shiftYFrac;
                        // Pixel-align edges
                        climber.corner0.Y = TheMath.FloatToInt(climber.corner0.Y, FloatToIntConversion.Floor);
                        // Flooring both edges keeps tiles on whole pixels, so neighbouring tiles
                        // share an edge with no seam or overlap.
                        climber.corner1.Y = TheMath.FloatToInt(climber.corner1.Y, FloatToIntConversion.Floor);
                    
                        // Texture coordinates restart from the full image for every row, so
                        // clipping in one row does not carry into the next.
                        FloatRectangle texClimber = subrect;
                    
                        // Should we clamp vertically?
                        if (clampY)
                        {
                            // Pre-clamp to record how much will be clipped
                            float preCornerY0 = climber.corner0.Y;
                            float preCornerY1 = climber.corner1.Y;
                    
                            // Both edges are clipped to the rect, and the bottom is then kept no
                            // lower than the top so the height never goes negative.
                            climber.corner0.Y = System.Math.Max(climber.corner0.Y, rect.corner0.Y);
                            climber.corner1.Y = System.Math.Min(climber.corner1.Y, rect.corner1.Y);
                            // Corrects something that would be weird even with the corrections explained below
                            climber.corner1.Y = System.Math.Max(climber.corner0.Y, climber.corner1.Y);
                    
                            // Adjust the texture coordinates ("texClimber") accordingly -- Step 1 - Intersection
                            // corners 0 and 1 are effectively shifted (corner 0 becomes 0 and corner 1 becomes 1 - so
                            // basically there is no amount left), we can calculate the adjustment from the amounts that
                            // corner 0/1 of the destination rectangle were shifted by before clamping them.
                            // Convert to a fraction by dividing by the full scale (so always 1/1)
                            // Y is added rather than subtracted due to the screen coordinate system being inverted
                            // relative to what we want for textures here
                            texClimber.corner0.Y += (climber.corner0.Y - preCornerY0) / scaleY;
                            // The clip distance in screen pixels is divided by the scale to get
                            // texture pixels. With scaleY 2, cutting 10 screen pixels from the top
                            // moves the texture top down 5.
                            texClimber.corner1.Y += (climber.corner1.Y - preCornerY1) / scaleY;
                            // I'm sure there is a more efficient way to do this sort of thing. I'd say the most
                            // elegant, performance-preserving and non-tangle-necessitating solution would be to factor
                            // out the intersection with the destination bounds as a separate function, so it can be
                            // done one time and then used for the texture coordinate adjustment separately from the
                            // textured rectangle.
                        }
                    
                        // Should we flip Y? NOTE: Must have already clamped in order for this to come out visually.
                        if (flipY)
                        {
                            // The flip is done after clamping, because the clamp math assumes
                            // corner0 is above corner1.
                            climber.FlipY();
                        }
                        
                        // Horizontal repetitions
                        for (int h = 0; h < horizCount; h++)
                        {
                            // These X values are replaced by the branch below; the branch decides
                            // the final X edges.
                            climber.corner0.X = rect.corner0.X + finalW * h;
                            climber.corner1.X = rect.corner0.X + finalW * (h + 1);
                            if (centerX && !repeatX)
                            {
                                climber.corner0.X = rect.Center.X - finalW * 0.5f;
                                climber.corner1.X = climber.corner0.X + finalW;
                            }
                            else
                            {
                                climber.corner0.X = rect.corner0.X + finalW * h;
                                climber.corner1.X = rect.corner0.X + finalW * (h + 1);
                            }
                            climber.corner0.X += finalW * shiftXFrac;
                            climber.corner1.X += finalW * shiftXFrac;
                            // Pixel-align edges
                            climber.corner0.X = TheMath.FloatToInt(climber.corner0.X, FloatToIntConversion.Floor);
                            climber.corner1.X = TheMath.FloatToInt(climber.corner1.X, FloatToIntConversion.Floor);

                            // Each tile starts from the row's texture coordinates
                            FloatRectangle tileTex = texClimber;
                    
                            // Should we clamp horizontally?
                            if (clampX)
                            {
                                // Pre-clamp to record how much will be clipped
                                float preCornerX0 = climber.corner0.X;
                                float preCornerX1 = climber.corner1.X;
                    
                                // The same clamp as the vertical case: clip to the rect, then keep
                                // the right edge no left of the left edge.
                                climber.corner0.X = System.Math.Max(climber.corner0.X, rect.corner0.X);
                                climber.corner1.X = System.Math.Min(climber.corner1.X, rect.corner1.X);
                                // Corrects something that would be weird even with the corrections explained below
                                climber.corner1.X = System.Math.Max(climber.corner0.X, climber.corner1.X);
                    
                                // Adjust the texture coordinates ("texClimber") accordingly -- Step 1 - Intersection
                                // corners 0 and 1 are effectively shifted (corner 0 becomes 0 and corner 1 becomes 1 -
                                // so basically there is no amount left), we can calculate the adjustment from the 
                                // amounts that corner 0/1 of the destination rectangle were shifted by before clamping
                                // them.
                                // Convert to a fraction by dividing by the full scale (so always 1/1)
                                tileTex.corner0.X += (climber.corner0.X - preCornerX0) / scaleX;
                                // The clip distance is converted to texture pixels by dividing by
                                // scaleX, in the same way as the vertical case.
                                tileTex.corner1.X += (climber.corner1.X - preCornerX1) / scaleX;
                                // I'm sure there is a more efficient way to do this sort of thing. I'd say the most
                                // elegant, performance- preserving and non-tangle-necessitating solution would be to
                                // factor out the intersection with the destination bounds as a separate function, so
                                // it can be done one time and then used for the texture coordinate adjustment
                                // separately from the textured rectangle.
                            }
                    
                            // Should we flip X? NOTE: Must have already clamped in order for this to come out visually.
                            if (flipX) 
                            {
                                // The X flip also comes after the horizontal clamp, so the clamp
                                // sees the corners in normal order.
                                climber.FlipX();
                            }

                            GUI.theSpriteBatch.DrawTexture2D(image.texture, climber, tileTex, cData, layer);
                        }
                    }
                }
                else
                {
                    // Resize to fit
                    // Required since resizing plus adjustible size obfuscates texture slicing
                    rect.ScaleFromCenter(new Vector2(scaleX, scaleY));
                    // With resizing, scale is applied around the rect's centre instead of to the
                    // tile size, and the whole image is stretched with no tiling or clamping.
                    if (flipX && !maintainAspectRatio) rect.FlipX();
                    if (flipY && !maintainAspectRatio) rect.FlipY();

                    if (!maintainAspectRatio)
                    {
                        GUI.theSpriteBatch.DrawTexture2D(image.texture, rect, subrect, cData, layer);
                    }
                    else
                    {
                        // This skips images with a zero area, which would make the aspect ratio
                        // below divide by zero.
                        if (image.texture.Bounds.Width * image.texture.Bounds.Height > float.Epsilon)
                        {
                            // The aspect is height over width, so a 200x100 image gives 0.5.
                            float imageAspect = image.texture.Bounds.Height / (float)image.texture.Bounds.Width;
                            float estimateH = rect.Width * imageAspect;
                            FloatRectangle subRectHow = rect;
                            // Fit by width first. If the matching height overflows the rect, fit
                            // by height instead. A 300x300 rect with aspect 0.5 gives 300x150.
                            if (estimateH <= rect.Height)
                            {
                                subRectHow = new FloatRectangle(0, 0, rect.Width, estimateH);
                            }
                            else
                            {
                                float estimateW = rect.Height / imageAspect;
                                subRectHow = new FloatRectangle(0, 0, estimateW, rect.Height);
                            }

                            if (doNotExceedFullScale)
                            {
                                // The ratio is taken along the longer side of the image. Above 1
                                // it means upscaling, so the image is drawn at its own size
                                // instead.
                                float aspect = subrect.Width > subrect.Height ?
                                    subRectHow.Width / subrect.Width :
                                    subRectHow.Height / subrect.Height;
                                if (aspect > 1)
                                {
                                    subRectHow = subrect;
                                }
                            }

                            // The fitted rect is built at the origin, so it is either centred in
                            // the rect or moved to the rect's left or top edge.
                            if (centerX)
                            {
                                subRectHow.CenterAtX(rect.Center.X);
                            }
                            else
                            {
                                subRectHow.Offset(rect.Left, 0);
                            }

                            if (centerY)
                            {
                                subRectHow.CenterAtY(rect.Center.Y);
                            }
                            else
                            {
                                subRectHow.Offset(0, rect.Top);
                            }
                            
                            if (flipX) subRectHow.FlipX();
                            if (flipY) subRectHow.FlipY();
                            GUI.theSpriteBatch.DrawTexture2D(image.texture, subRectHow, subrect, cData, layer);
                        }
                    }
                }
            }
        }
    }
}
