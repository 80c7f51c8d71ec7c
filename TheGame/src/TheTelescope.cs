/*
 * Runs a panoramic telescope view: day or night landscape images scrolled and scaled under a
 * circular black frame, panned by holding the left mouse button and zoomed in fixed steps with the
 * wheel. Update integrates pan velocity with acceleration, a speed cap and friction, eases zoom
 * toward the chosen step, and clamps the view center so the frame stays inside the scene. Once a
 * set point of interest comes within the frame, input locks, the exit button hides, and the view
 * glides to that point at the largest zoom. TelescopeGameState calls Load, OnStart, Update/Draw,
 * OnStop and Unload, and Init must run first to build the exit button.
 */
using Clunky;
using System;
using System.IO;
using System.Linq;

namespace TheGame
{
    public static class TheTelescope
    {
        private static Image nearLayerDay, midLayerDay, farLayerDay;
        private static Image nearLayerNight, midLayerNight, farLayerNight;
        private static Image skyFadeDay, skyNight, frameTL;

        /// <summary>
        /// Scene-space extent of the panorama. The pan starts at its center, (1536, 768).
        /// </summary>
        private static readonly FloatRectangle sceneBounds = new FloatRectangle(0, 0, 3072, 1536);
        private static Vector2 panPosition = new Vector2(1536, 768);
        private static Vector2 panVelocity = Vector2.Zero;
        /// <summary>
        /// panAccel scales how hard the mouse offset pushes the view, panMaxSpeed caps the
        /// velocity, and panFriction is the speed lost per second when nothing is driving the pan.
        /// </summary>
        private static float panAccel = 10000, panMaxSpeed = 500, panFriction = 1000;

        /// <summary>
        /// zoom is the current scale and is eased each frame toward zoomValues[destZoomIndex].
        /// OnStart does not reset the index, so a new session opens at the step last chosen.
        /// </summary>
        private static float zoom = 1;
        private static int destZoomIndex = 0;
        private static readonly float[] zoomValues = new float[]
            { 0.65f, 0.75f, 0.85f, 0.95f, 1, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f };

        /// <summary>
        /// Set by the Done button. It blocks input, and once the transition covers the screen,
        /// Update stops the state.
        /// </summary>
        private static bool isExiting = false;
        private static bool isPanning = false;

        private static Vector2 pointOfInterest = Vector2.Zero;
        /// <summary>
        /// hasPointOfInterest means a target is pending; foundPointOfInterest means it came into
        /// view and the automatic glide has taken over.
        /// </summary>
        private static bool hasPointOfInterest = false;
        private static bool foundPointOfInterest = false;
        /// <summary>
        /// Distance in scene units at which the glide counts as arrived.
        /// </summary>
        private static readonly float pointOfInterestGoalRadius = 1;

        private static GUIButton exitButt = null;

        /// <summary>
        /// Builds the Done button once. OnStart adopts it into the GUI root each session, and
        /// OnStop detaches it.
        /// </summary>
        public static void Init()
        {
            TelescopeGameState.Init();
            exitButt = new GUIButton("Done", OnClickExit);
            exitButt.panelArt = null;
            exitButt.labelColor = new Color(0.66f, 0.66f, 0.66f);
            exitButt.highlightLabelColor = Color.White;
            exitButt.butt.Font = PlayGameState.speakFont;
            exitButt.LocalBounds = new FloatRectangle(0.9f, 0.9f, 0.05f, 0.025f);
        }

        /// <summary>
        /// Only one image set is loaded, day or night, plus the frame. The other set stays null,
        /// which is how Draw decides what to render.
        /// </summary>
        public static void Load()
        {
            frameTL = ImageDepot.AcquireImage(Path.Combine("Image", "telescope", "circularFrameTL"));

            if (!TheGaryverse.IsNightInRealLife())
            {
                nearLayerDay = ImageDepot.AcquireImage(Path.Combine("Image", "telescope", "panoramaNear"));
                midLayerDay = ImageDepot.AcquireImage(Path.Combine("Image", "telescope", "panoramaCemetery"));
                farLayerDay = ImageDepot.AcquireImage(Path.Combine("Image", "telescope", "panoramaFar"));
                skyFadeDay = ImageDepot.AcquireImage(Path.Combine("Image", "telescope", "panoramaDaySky"));
            }
            else
            {
                nearLayerNight = ImageDepot.AcquireImage(Path.Combine("Image", "telescope", "panoramaNearNight"));
                midLayerNight = ImageDepot.AcquireImage(Path.Combine("Image", "telescope", "panoramaCemeteryNight"));
                farLayerNight = ImageDepot.AcquireImage(Path.Combine("Image", "telescope", "panoramaFarNight"));
                skyNight = ImageDepot.AcquireImage(Path.Combine("Image", "telescope", "panoramaNightSky"));
            }
        }

        /// <summary>
        /// Releases all nine slots; Release skips the null ones left over from the set that was not
        /// loaded.
        /// </summary>
        public static void Unload()
        {
            Release(ref skyFadeDay);
            Release(ref farLayerDay);
            Release(ref midLayerDay);
            Release(ref nearLayerDay);
            Release(ref skyNight);
            Release(ref farLayerNight);
            Release(ref midLayerNight);
            Release(ref nearLayerNight);
            Release(ref frameTL);
        }

        /// <summary>
        /// Zoom snaps to the selected step instead of easing, and any leftover motion or point of
        /// interest is cleared.
        /// </summary>
        public static void OnStart()
        {
            GUI.root.Adopt(exitButt);
            isExiting = false;
            zoom = zoomValues[destZoomIndex];
            panVelocity = Vector2.Zero;
            isPanning = false;

            ClearPointOfInterest();
        }

        public static void OnStop()
        {
            if (exitButt.Mama != null)
            {
                exitButt.Mama.Disown(exitButt);
            }
        }

        public static void Update()
        {
            float dt = Game.FrameDeltaTime;

            Vector2 center = TheGraphics.ViewportBounds.Center.ToVector2();
            // Frame radius in screen pixels, 95% of half the smaller viewport side. A 1280×720
            // viewport gives a center of (640, 360) and a radius of 342.
            float radius = Math.Min(center.X, center.Y) * 0.95f;

            if (hasPointOfInterest && !foundPointOfInterest)
            {
                // The scene offset is scaled by zoom into screen pixels, and the point counts as
                // found inside 90% of the radius. At zoom 1 with radius 342, that is within 307.8
                // units.
                Vector2 delta = (pointOfInterest - panPosition) * zoom;
                if (delta.Length() < radius * 0.9f)
                {
                    foundPointOfInterest = true;
                    // Targets the last step, 1.5, so the view zooms in while it glides.
                    destZoomIndex = zoomValues.Length - 1;

                    exitButt.Hide();
                }
            }

            bool panMeaningful = false;

            // Manual input is read only when focused, on top, not exiting, not over a GUI element,
            // and not gliding. Any other case drops the drag.
            if (Game.HasFocus && TelescopeGameState.inst.IsTopState && !isExiting 
                && !GUI.root.IsMouseOverDescendant && !foundPointOfInterest)
            {
                // A drag latches on when Mouse.LBP() is true and stays on while Mouse.LBHeld()
                // holds. Releasing the button clears it.
                isPanning = isPanning || Mouse.LBP();

                if (Mouse.LBHeld())
                {
                    if (isPanning)
                    {
                        // The push grows with the mouse's distance from center, reaching about 1
                        // at the frame edge. With radius 342, a mouse 171 px right of center adds
                        // 0.5 × 10000 × dt to the X velocity.
                        Vector2 panAdd = (Mouse.pos - center) / radius;
                        panVelocity += panAdd * (panAccel * dt);

                        panMeaningful = true;
                    }
                }
                else
                {
                    isPanning = false;
                }

                int wheelDelta = Mouse.mouseState.ScrollWheelValue - Mouse.previousState.ScrollWheelValue;
                if (wheelDelta != 0)
                {
                    // One wheel notch is 120 units. Deltas under a quarter notch (below 30) are
                    // ignored.
                    float numClicks = wheelDelta / 120f;
                    if (Math.Abs(numClicks) > 0.25f)
                    {
                        // Finds the step nearest the current, possibly mid-ease, zoom and then
                        // moves one step from it. For zoom 1.04, the scan stops at index 5 (1.1);
                        // 1.0 is closer, so from becomes 4, and wheel-down gives index 3 (0.95).
                        int from = 0;
                        while (from < zoomValues.Length - 1 && zoomValues[from] < zoom)
                        {
                            ++from;
                        }
                        if (from > 0 && Math.Abs(zoomValues[from] - zoom) > Math.Abs(zoomValues[from - 1] - zoom))
                        {
                            --from;
                        }
                        if (wheelDelta > 0)
                        {
                            destZoomIndex = from + 1;
                        }
                        else
                        {
                            destZoomIndex = from - 1;
                        }
                        // Keeps the index inside the array at both ends.
                        destZoomIndex = TheMath.Limit(destZoomIndex, 0, zoomValues.Length - 1);
                    }
                }
            }
            else
            {
                isPanning = false;
            }

            // Add velocity towards point of interest
            if (foundPointOfInterest)
            {
                Vector2 deltaVectorToGoal = pointOfInterest - panPosition;
                float distToGoal = deltaVectorToGoal.Length();
                if (distToGoal > pointOfInterestGoalRadius)
                {
                    panMeaningful = true;

                    Vector2 goalMotionValue = deltaVectorToGoal / radius;

                    // Add some acceleration towards the point of interest, with component removed
                    // that is parallel to the line to the point of interest
                    Vector2 dirToGoal = deltaVectorToGoal / distToGoal;
                    // The velocity component along the goal line is kept, the sideways part is
                    // discarded, and an acceleration proportional to the remaining distance over
                    // the radius is added.
                    Vector2 stopComponent = dirToGoal * Vector2.Dot(dirToGoal, panVelocity);
                    panVelocity = stopComponent + goalMotionValue * (panAccel * dt);
                }
                else
                {
                    // Within the goal radius, the view stops dead.
                    panVelocity = Vector2.Zero;
                }
            }

            // Update zoom
            {
                float zoomDestination = zoomValues[destZoomIndex];
                // Zoom moves 0.5 per second, so going from 0.65 to 1.5 takes 1.7 seconds.
                float zoomSpeed = 0.5f;
                if (zoomDestination > zoom)
                {
                    zoom = Math.Min(zoom + zoomSpeed * dt, zoomDestination);
                }
                else if (zoomDestination < zoom)
                {
                    zoom = Math.Max(zoom - zoomSpeed * dt, zoomDestination);
                }
            }

            // Apply velocity damping
            float speed = panVelocity.Length();
            // Rescales the velocity to the cap while keeping its direction.
            if (speed > panMaxSpeed) 
            {
                panVelocity = panVelocity * (panMaxSpeed / speed); 
                speed = panMaxSpeed; 
            }
            // Friction applies only on frames with no drag and no glide. From full speed (500) it
            // stops the view in 0.5 seconds.
            if (!panMeaningful)
            {
                if (speed > float.Epsilon)
                {
                    float newSpeed = Math.Max(0, speed - panFriction * dt);
                    panVelocity = panVelocity * (newSpeed / speed);
                    speed = newSpeed;
                }
                else
                {
                    speed = 0;
                    panVelocity = Vector2.Zero;
                }
            }

            // Update pan position
            Vector2 displacement = panVelocity * (dt / zoom);
            if(foundPointOfInterest)
            {
                Vector2 deltaVectorToGoal = pointOfInterest - panPosition;
                float distToGoal = deltaVectorToGoal.Length();
                if (distToGoal > pointOfInterestGoalRadius)
                {
                    Vector2 vectorToDestDir = deltaVectorToGoal / distToGoal;
                    float distDotDir = Vector2.Dot(vectorToDestDir, displacement);
                    // If this frame's step along the goal direction would pass the goal, the view
                    // lands exactly on it and stops, so it cannot overshoot and oscillate.
                    if (distDotDir > distToGoal)
                    {
                        displacement = deltaVectorToGoal;
                        panVelocity = Vector2.Zero;
                    }
                }
            }
            panPosition += displacement;

            // Clamp position within some bounds
            FloatRectangle boundsForCenter = sceneBounds;
            // Keeps the center radius/zoom scene units inside each edge, so the frame shows only
            // the scene. With radius 342 and zoom 0.65, that is about 526, giving X from 526 to
            // 2546 and Y from 526 to 1010.
            float radiusRelVStatic = radius / zoom;
            boundsForCenter.corner0.X += radiusRelVStatic;
            boundsForCenter.corner1.X -= radiusRelVStatic;
            boundsForCenter.corner0.Y += radiusRelVStatic;
            boundsForCenter.corner1.Y -= radiusRelVStatic;
            // If the frame is wider than the scene on an axis, the center is pinned to the scene's
            // middle on that axis.
            if (boundsForCenter.corner1.X < boundsForCenter.corner0.X)
            {
                boundsForCenter.corner1.X = boundsForCenter.corner0.X = sceneBounds.Center.X;
            }
            if (boundsForCenter.corner1.Y < boundsForCenter.corner0.Y)
            {
                boundsForCenter.corner1.Y = boundsForCenter.corner0.Y = sceneBounds.Center.Y;
            }
            panPosition = boundsForCenter.GetClamped(panPosition);

            // Stopping waits until the transition fully hides the screen.
            if (isExiting && !ScreenTransition.IsNotFullyObscured)
            {
                TelescopeGameState.Stop();
            }
        }

        /// <summary>
        /// Draws whichever set Load brought in. The sky is stretched horizontally to the full scene
        /// width. Layer depths run from 0.1 to 0.4, and the frame and borders use 1.
        /// </summary>
        public static void Draw()
        {
            if (farLayerDay != null)
            {
                FloatRectangle fullBounds = skyFadeDay.texture.Bounds;
                fullBounds.corner1.X = sceneBounds.Right;
                DrawLayer(skyFadeDay, fullBounds, 0.1f);

                DrawLandscape(farLayerDay, midLayerDay, nearLayerDay);
            }
            else if (farLayerNight != null)
            {
                FloatRectangle fullBounds = skyNight.texture.Bounds;
                fullBounds.corner1.X = sceneBounds.Right;
                DrawLayer(skyNight, fullBounds, 0.1f);

                DrawLandscape(farLayerNight, midLayerNight, nearLayerNight);
            }

            FloatRectangle texBoundsTL = frameTL.texture.Bounds;

            FloatRectangle boundsTL = texBoundsTL;
            // Moves the top-left quarter so its bottom-right corner sits at the origin. The other
            // three quarters come from negating corner0 on X, Y or both, and all four are then
            // centered on the screen.
            boundsTL.Offset(-boundsTL.corner1);

            FloatRectangle boundsTR = boundsTL;
            boundsTR.corner0.X = -boundsTR.corner0.X;

            FloatRectangle boundsBL = boundsTL;
            boundsBL.corner0.Y = -boundsBL.corner0.Y;

            FloatRectangle boundsBR = boundsTR;
            boundsBR.corner0.Y = -boundsBR.corner0.Y;

            FloatRectangle screenBounds = TheGraphics.ViewportBounds.ToFloatRectangle();

            Vector2 center = screenBounds.Center;
            boundsTL.Offset(center);
            boundsTR.Offset(center);
            boundsBL.Offset(center);
            boundsBR.Offset(center);
            // The frame texture is drawn tinted black.
            Color colorizer = Color.Black;
            float depth = 1;
            World.spriteBatch.DrawTexture2D(frameTL.texture, boundsTL,
                texBoundsTL, colorizer, depth);
            World.spriteBatch.DrawTexture2D(frameTL.texture, boundsTR,
                texBoundsTL, colorizer, depth);
            World.spriteBatch.DrawTexture2D(frameTL.texture, boundsBL,
                texBoundsTL, colorizer, depth);
            World.spriteBatch.DrawTexture2D(frameTL.texture, boundsBR,
                texBoundsTL, colorizer, depth);

            // Black bars cover the top, bottom, left and right areas outside the frame, each
            // overlapping it by a pixel or two so no seam shows.
            FloatRectangle edgeTexRect = GUI.blankTexture.Bounds;
            World.spriteBatch.DrawTexture2D(GUI.blankTexture, new FloatRectangle(0, 0, screenBounds.Width, boundsTL.Top + 1),
                edgeTexRect, colorizer, depth);
            World.spriteBatch.DrawTexture2D(GUI.blankTexture, new FloatRectangle(0, boundsBL.Bottom - 1, screenBounds.Width, screenBounds.Width - boundsBL.Bottom + 2),
                edgeTexRect, colorizer, depth);
            World.spriteBatch.DrawTexture2D(GUI.blankTexture, new FloatRectangle(0, 0, boundsTL.Left + 1, screenBounds.Height),
                edgeTexRect, colorizer, depth);
            World.spriteBatch.DrawTexture2D(GUI.blankTexture, new FloatRectangle(boundsBR.Right - 1, 0, screenBounds.Width - boundsBR.Right + 2, screenBounds.Height),
                edgeTexRect, colorizer, depth);
        }

        /// <summary>
        /// The far layer is placed 760 units down from the scene top. The mid layer sits on the
        /// scene bottom, and the near layer sits in the scene's bottom-right corner.
        /// </summary>
        private static void DrawLandscape(Image far, Image mid, Image near)
        {
            FloatRectangle boundsFar = far.texture.Bounds;
            boundsFar.Offset(0, 760);
            DrawLayer(far, boundsFar, 0.2f);

            FloatRectangle boundsMid = mid.texture.Bounds;
            boundsMid.corner0.Y = sceneBounds.Bottom - boundsMid.Height;
            boundsMid.corner1.Y = sceneBounds.Bottom;
            DrawLayer(mid, boundsMid, 0.3f);

            FloatRectangle boundsNear = near.texture.Bounds;
            boundsNear.corner0.Y = sceneBounds.Bottom - boundsNear.Height;
            boundsNear.corner1.Y = sceneBounds.Bottom;
            boundsNear.corner0.X = sceneBounds.Right - boundsNear.Width;
            boundsNear.corner1.X = sceneBounds.Right;
            DrawLayer(near, boundsNear, 0.4f);
        }

        /// <summary>
        /// Maps scene space to the screen by subtracting the pan, scaling by zoom and adding the
        /// viewport center. With pan (1536, 768) and zoom 1.5, a scene point at (1636, 768) lands
        /// 150 px right of center.
        /// </summary>
        private static void DrawLayer(Image image, FloatRectangle boundsNoZoom, float depth)
        {
            FloatRectangle rect = boundsNoZoom;
            rect.Offset(-panPosition);
            rect.corner0 = rect.corner0 * zoom;
            rect.corner1 = rect.corner1 * zoom;
            rect.Offset(TheGraphics.ViewportBounds.Center.ToVector2());
            World.spriteBatch.DrawTexture2D(image.texture, rect,
                image.texture.Bounds, Color.White, depth);
        }

        private static void Release(ref Image img)
        {
            if (img != null)
            {
                ImageDepot.ReleaseImage(ref img);
            }
        }

        /// <summary>
        /// Ignored while already exiting or gliding. Update stops the state once the transition
        /// covers the screen.
        /// </summary>
        private static void OnClickExit(ButtonInternal butt)
        {
            if(!isExiting && !foundPointOfInterest)
            {
                ScreenTransition.DoStandardScriptTransition();
                isExiting = true;
            }
        }

        public static void SetPanZoomToDefaults()
        {
            // destZoomIndex is left unchanged, and Update eases zoom back toward that step.
            // OnStart also reassigns zoom from it.
            zoom = 1;
            panPosition = sceneBounds.Center;
        }

        /// <summary>
        /// Arms a new search; Update marks it found once the point enters the frame.
        /// </summary>
        public static void SetPointOfInterest(Vector2 pos)
        {
            pointOfInterest = pos;
            hasPointOfInterest = true;
            foundPointOfInterest = false;
        }
        
        public static void ClearPointOfInterest()
        {
            pointOfInterest = Vector2.Zero;
            hasPointOfInterest = false;
            foundPointOfInterest = false;

            // Brings back the Done button that was hidden when a point was found.
            exitButt.Show();
        }

        public static bool FoundPointOfInterest { get { return foundPointOfInterest; } }
    }
}
