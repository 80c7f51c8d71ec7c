/*
 * Keeps the camera on the player each frame, with mouse pan and zoom, a lagging soft follow, and
 * limits from the map layers' camera bounds. Start and Cut seed the blend or the camera from the
 * player's clamped position and zoom. Update reads input only while this camera is on top of
 * CameraStack, then works out the target zoom and bounds, adds the pan offset, clamps, applies the
 * soft follow, clamps again and passes the result through blend. The static bounds helpers merge
 * the layer rectangles and turn them into limits on where the camera centre may go.
 * worldPanOffsetXY and manualZoom hold the manual state between frames.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Clunky
{
    public class FollowPlayerCam : ICamera
    {
        public FollowPlayerCam() { }
        /// <summary>
        /// Farthest distance, per axis, that the soft follow lets the camera trail its target; a
        /// camera beyond this is pulled in to it within one frame.
        /// </summary>
        public float maxDist = 8;
        /// <summary>
        /// Distance per axis that the camera may trail its target without being pulled back;
        /// clamping to the bounds can use part of it up.
        /// </summary>
        public float softMaxDist = 1;
        public static readonly float defaultZoom = 1;

        public CameraBlend blend = new CameraBlend();
        /// <summary>
        /// World XY offset added to the player position while the right button pans; its length is
        /// capped in Update.
        /// </summary>
        private Vector2 worldPanOffsetXY = Vector2.Zero;
        /// <summary>
        /// Any value at or below float.Epsilon means no manual zoom, so -1 marks it as unset.
        /// </summary>
        private float manualZoom = -1;

        /// <summary>
        /// Starts the blend from the clamped player position at the player's zoom; with no player
        /// the blend is cut instead.
        /// </summary>
        public override void Start()
        {
            base.Start();

            Player player = Player.ThePlayer;
            if (player != null)
            {
                Vector3 playerPos = GetClampedPlayerPosition();
                blend.Start(playerPos, GetCurrentDesiredZoom(player));
            }
            else
                blend.Cut();
        }

        /// <summary>
        /// A layer's customZoom is used only if it is above float.Epsilon; zero or negative falls
        /// back to defaultZoom.
        /// </summary>
        public static float GetCurrentDesiredZoom(Player player)
        {
            if (player != null && player.MapLayer != null && player.MapLayer.customZoom > float.Epsilon)
                return player.MapLayer.customZoom;
            return defaultZoom;
        }

        /// <summary>
        /// Update calls this on every frame that has no input, so the guard makes sure the blend
        /// restarts only when there was a manual pan or zoom to undo.
        /// </summary>
        public void ClearManualPanZoom()
        {
            if ((worldPanOffsetXY.Length() > float.Epsilon) || (manualZoom > float.Epsilon))
            {
                worldPanOffsetXY = Vector2.Zero;
                manualZoom = -1;

                Player player = Player.ThePlayer;
                if (player != null)
                {
                    Vector3 playerPos = GetClampedPlayerPosition();
                    blend.Start(playerPos, GetCurrentDesiredZoom(player));
                }   
            }
        }

        public override void Update()
        {
            // Manual control needs mouse control, no movement lock, no pause, and this camera on
            // top of the stack; otherwise any pan and zoom are dropped.
            if (Player.HasMouseControl() && !Player.IsMovementLocked() && !World.IsPaused && CameraStack.Cam == this)
            {
                if (Mouse.HasDeltaScrollWheel)
                {
                    float desiredZoom = GetCurrentDesiredZoom(Player.ThePlayer);
                    // The zoom range is widened so it always takes in the desired zoom: a desired
                    // zoom of 2.5 gives [0.8, 2.5], and 1 gives [0.8, 2]. The first scroll steps
                    // from the desired zoom in steps of 0.1.
                    float minZoom = Math.Min(0.8f, desiredZoom);
                    float maxZoom = Math.Max(2.0f, desiredZoom);
                    if (manualZoom > float.Epsilon)
                        manualZoom = TheMath.Limit(manualZoom + Mouse.NormalizedDeltaScrollWheel * 0.1f, minZoom, maxZoom);
                    else
                        manualZoom = TheMath.Limit(desiredZoom + Mouse.NormalizedDeltaScrollWheel * 0.1f, minZoom, maxZoom);
                }

                if (Mouse.RBHeld())
                {
                    Vector2 offsetXY = Camera.PixelOffsetToWorldXyOffset(Mouse.Delta.ToVector2());
                    // Subtracting moves the target opposite to the mouse motion.
                    worldPanOffsetXY -= offsetXY;

                    // Limits the pan to a third of the viewport height, scaled by the desired zoom
                    // and not the manual one, then turned into world units along Y. A longer
                    // offset is scaled down to that length and keeps its direction.
                    float maxManualPanLength = TheGraphics.ViewportBounds.Height * 0.33f / GetCurrentDesiredZoom(Player.ThePlayer);
                    float maxManualPanWorldYOffset = Camera.ViewOffsetNoZoomToWorldXyOffset(new Vector2(0, maxManualPanLength)).Y;
                    float currManualPanLength = worldPanOffsetXY.Length();
                    if (currManualPanLength > maxManualPanWorldYOffset)
                        worldPanOffsetXY *= maxManualPanWorldYOffset / currManualPanLength;
                }
                else if (Mouse.LBP())
                {
                    ClearManualPanZoom();
                }
            }
            else
                ClearManualPanZoom();

            Player player = Player.ThePlayer;
            if (player != null)
            {
                // Zoom lerp factor for each frame; at 60 fps it is about 0.067, and it is clamped
                // to 1 on long frames.
                float blendT = TheMath.Limit(Game.FrameDeltaTime * 4, 0, 1);
                bool blendingCameraIsOff = (blend.blendT < 1);
                float desiredCamZoom = GetCurrentDesiredZoom(player);
                if (manualZoom > float.Epsilon)
                    desiredCamZoom = manualZoom;
                // While blend.blendT is below 1 the zoom jumps straight to the target and is not
                // lerped.
                float lerpedCamZoom = (blendingCameraIsOff) ? desiredCamZoom : TheMath.Lerp(Camera.Zoom, desiredCamZoom, blendT);

                FloatRectangle camWorldBounds;
                // The bounds depend on Camera.Zoom, because the viewport size is turned into world
                // units with zoom. So the target zoom is set only while the bounds are computed
                // and is then restored, leaving the real zoom to blend.
                float origCamZoom = Camera.Zoom;
                if (blendingCameraIsOff)
                    Camera.Zoom = desiredCamZoom;
                bool boundsEnabled = ComputeCameraWorldXYBounds(out camWorldBounds);
                Camera.Zoom = origCamZoom;

                Vector3 origWorldVec = player.Position;

                float worldPanOffsetLength = worldPanOffsetXY.Length();
                bool manualPan = worldPanOffsetLength > float.Epsilon;

                // During a manual pan, bounds narrower than 3 units on an axis are set to exactly
                // 3 units around their centre. A collapsed width of 0 becomes [cx-1.5, cx+1.5],
                // which leaves some room to pan.
                float minCamWH = 1.5f;
                if (manualPan)
                {
                    if (boundsEnabled)
                    {
                        if (camWorldBounds.Width <= 2 * minCamWH)
                        {
                            float cx = camWorldBounds.Center.X;
                            camWorldBounds.corner0.X = cx - minCamWH;
                            camWorldBounds.corner1.X = cx + minCamWH;
                        }
                        if (camWorldBounds.Height <= 2 * minCamWH)
                        {
                            float cy = camWorldBounds.Center.Y;
                            camWorldBounds.corner0.Y = cy - minCamWH;
                            camWorldBounds.corner1.Y = cy + minCamWH;
                        }
                    }
                }

                origWorldVec.X += worldPanOffsetXY.X;
                origWorldVec.Y += worldPanOffsetXY.Y;

                float remainingSoftMaxDistX = softMaxDist;
                float remainingSoftMaxDistY = softMaxDist;

                if (boundsEnabled)
                {
                    Vector3 beforeClampVec = origWorldVec;
                    // When panning, the part cut off by the clamp is added back into the offset so
                    // the offset cannot build up past the bounds. The soft allowance is also
                    // zeroed so the camera tracks the pan tightly.
                    origWorldVec = Vector3.FromXyAndZ(camWorldBounds.GetClamped(origWorldVec.GetXy()), origWorldVec.Z);
                    if (manualPan)
                    {
                        remainingSoftMaxDistX = 0;
                        remainingSoftMaxDistY = 0;
                        worldPanOffsetXY += (origWorldVec - beforeClampVec).GetXy();
                    }
                    else
                    {
                        // Otherwise, any distance the clamp moved the target uses up soft
                        // allowance on that axis: with softMaxDist 1 and a clamp of 0.4, 0.6 is
                        // left.
                        remainingSoftMaxDistX = Math.Max(0, remainingSoftMaxDistX - Math.Abs(beforeClampVec.X - origWorldVec.X));
                        remainingSoftMaxDistY = Math.Max(0, remainingSoftMaxDistY - Math.Abs(beforeClampVec.Y - origWorldVec.Y));
                    }
                }

                Vector3 cameraPos = Camera.WorldPosition;

                if (blendingCameraIsOff)
                    cameraPos = origWorldVec;
                else
                {
                    // The soft follow runs on X and Y separately; the camera does not move on an
                    // axis while it is within the remaining soft allowance.
                    Vector3 playerToCameraVec = Camera.WorldPosition - origWorldVec;
                    playerToCameraVec.Z = 0;

                    // Despite its name, this holds the absolute distance on one axis, not a
                    // squared one.
                    float distSqPlayerToCamera = Math.Abs(playerToCameraVec.X);
                    float extraPlayerCamDist = distSqPlayerToCamera - remainingSoftMaxDistX;
                    float softCamSpeed = 0.25f;
                    // Example on X with softMaxDist 1, maxDist 8, the camera 5 away and dt 1/60:
                    // extra is 4 and maxExtra is 7, so norm = 0.01 + 0.99 * 4/7 ≈ 0.576. The cut
                    // is 0.576 * (1/60) * 28 ≈ 0.269, which puts the camera 4.731 from the target
                    // on the same side.
                    if (extraPlayerCamDist > 0)
                    {
                        float maxExtraDist = maxDist - remainingSoftMaxDistX;
                        float softExtraDist = Math.Min(extraPlayerCamDist, maxExtraDist);
                        float normExtraDist = TheMath.Lerp(0.01f, 1f, softExtraDist / maxExtraDist);
                        softExtraDist -= (float)(normExtraDist * Game.FrameDeltaTime * (maxExtraDist / softCamSpeed));
                        softExtraDist = Math.Max(0, softExtraDist);
                        float softDist = remainingSoftMaxDistX + softExtraDist;
                        cameraPos.X = origWorldVec.X + playerToCameraVec.X * (softDist / distSqPlayerToCamera);
                    }

                    // Same pull as on X, using the Y allowance.
                    distSqPlayerToCamera = Math.Abs(playerToCameraVec.Y);
                    extraPlayerCamDist = distSqPlayerToCamera - remainingSoftMaxDistY;
                    if (extraPlayerCamDist > 0)
                    {
                        float maxExtraDist = maxDist - remainingSoftMaxDistY;
                        float softExtraDist = Math.Min(extraPlayerCamDist, maxExtraDist);
                        float normExtraDist = TheMath.Lerp(0.01f, 1f, softExtraDist / maxExtraDist);
                        softExtraDist -= (float)(normExtraDist * Game.FrameDeltaTime * (maxExtraDist / softCamSpeed));
                        softExtraDist = Math.Max(0, softExtraDist);
                        float softDist = remainingSoftMaxDistY + softExtraDist;
                        cameraPos.Y = origWorldVec.Y + playerToCameraVec.Y * (softDist / distSqPlayerToCamera);
                    }
                }

                // Clamps again, because the lagging camera position may lie outside the bounds; Z
                // is taken from the target.
                if (boundsEnabled)
                    cameraPos = Vector3.FromXyAndZ(camWorldBounds.GetClamped(cameraPos.GetXy()), origWorldVec.Z);

                Vector3 blendedCameraPos = cameraPos;
                float blendedCamZoom = lerpedCamZoom;
                // The final position and zoom written to Camera come from blend, not from the
                // values worked out above.
                blend.Update(cameraPos, lerpedCamZoom, out blendedCameraPos, out blendedCamZoom);
                Camera.WorldPosition = blendedCameraPos;
                Camera.Zoom = blendedCamZoom;
            }
        }

        /// <summary>
        /// Clamps the player's XY to bounds computed at zoom 1, putting Camera.Zoom back
        /// afterwards. With no player it returns the current camera position.
        /// </summary>
        Vector3 GetClampedPlayerPosition()
        {
            Player player = Player.ThePlayer;
            if (player != null)
            {
                FloatRectangle camWorldBounds;
                float origCamZoom = Camera.Zoom;
                Camera.Zoom = 1;
                bool boundsEnabled = ComputeCameraWorldXYBounds(out camWorldBounds);
                Camera.Zoom = origCamZoom;

                Vector3 origWorldVec = player.Position;
                if (boundsEnabled)
                    origWorldVec = Vector3.FromXyAndZ(camWorldBounds.GetClamped(origWorldVec.GetXy()), origWorldVec.Z);
                return origWorldVec;
            }
            return Camera.WorldPosition;
        }

        /// <summary>
        /// Cuts the blend and then places the camera at once at the player's zoom and clamped
        /// position. Zoom is set first, so it is in place before the position is worked out.
        /// </summary>
        public override void Cut()
        {
            base.Cut();
            blend.Cut();
            Camera.Zoom = GetCurrentDesiredZoom(Player.ThePlayer);
            Camera.WorldPosition = GetClampedPlayerPosition();
        }

        /// <summary>
        /// Merges the camera bounds of every visible layer except "Background", skipping any layer
        /// with either corner at zero. With flatten, each rectangle is shifted by the tile Z axis
        /// times -z. Returns false and leaves the result at FloatRectangle.Zero when there is no
        /// map or no layer qualifies.
        /// </summary>
        public static bool ComputeCameraViewBounds(out FloatRectangle cameraViewBounds, bool flatten = true)
        {
            cameraViewBounds = FloatRectangle.Zero;
            if (Map.theMap != null)
            {
                bool hasEdit = false;
                foreach (MapLayer layer in Map.theMap.layers)
                {
                    if (layer.name != "Background" && !layer.IsHidden && layer.cameraBounds.corner0 != Vector2.Zero && layer.cameraBounds.corner1 != Vector2.Zero)
                    {
                        FloatRectangle layerBounds = layer.cameraBounds;
                        if (flatten)
                            layerBounds.Offset(Camera.TileZAxisScreenNoZoom.ToVector2() * (-layer.z));
                        if (!hasEdit)
                        {
                            cameraViewBounds = layerBounds;
                            hasEdit = true;
                        }
                        else
                            cameraViewBounds.ExpandToContain(layerBounds);
                    }
                }
                // A merged size larger than the viewport on an axis gets 200 more view units on
                // each side of that axis.
                if (hasEdit) // make sure it's big enough that the camera doesn't show stuff outside it
                {
                    FloatRectangle viewportBounds = TheGraphics.ViewportBounds.ToFloatRectangle();
                    if (cameraViewBounds.Width > viewportBounds.Width)
                    {
                        cameraViewBounds.corner0.X -= 200;
                        cameraViewBounds.corner1.X += 200;
                    }
                    if (cameraViewBounds.Height > viewportBounds.Height)
                    {
                        cameraViewBounds.corner0.Y -= 200;
                        cameraViewBounds.corner1.Y += 200;
                    }
                }
                return hasEdit;
            }
            return false;
        }

        /// <summary>
        /// Turns the merged view bounds into world XY, then shrinks each axis by half the viewport
        /// in world units so the result limits the camera centre. If the viewport is as wide as the
        /// bounds or wider, that axis collapses to its centre line. Only the viewport conversion
        /// uses zoom, which is why callers set Camera.Zoom before calling.
        /// </summary>
        public static bool ComputeCameraWorldXYBounds(out FloatRectangle cameraWorldBoundsXY, bool flatten = true)
        {
            FloatRectangle cameraBounds;
            bool hasEdit = ComputeCameraViewBounds(out cameraBounds, flatten);
            if (hasEdit)
            {
                cameraWorldBoundsXY = cameraBounds;
                cameraWorldBoundsXY.corner0 = Camera.ViewOffsetNoZoomToWorldXyOffset(cameraWorldBoundsXY.corner0);
                cameraWorldBoundsXY.corner1 = Camera.ViewOffsetNoZoomToWorldXyOffset(cameraWorldBoundsXY.corner1);
                FloatRectangle viewportBounds = TheGraphics.ViewportBounds.ToFloatRectangle();
                Vector2 viewportWorldXyOffset = Camera.ViewOffsetToWorldXyOffset(viewportBounds.corner1 - viewportBounds.corner0);
                if (viewportWorldXyOffset.X >= cameraWorldBoundsXY.Width + float.Epsilon)
                {
                    cameraWorldBoundsXY.corner0.X = cameraWorldBoundsXY.corner1.X = cameraWorldBoundsXY.Center.X;
                }
                else
                {
                    cameraWorldBoundsXY.corner0.X += viewportWorldXyOffset.X * 0.5f;
                    cameraWorldBoundsXY.corner1.X -= viewportWorldXyOffset.X * 0.5f;
                }
                if (viewportWorldXyOffset.Y >= cameraWorldBoundsXY.Height + float.Epsilon)
                {
                    cameraWorldBoundsXY.corner0.Y = cameraWorldBoundsXY.corner1.Y = cameraWorldBoundsXY.Center.Y;
                }
                else
                {
                    cameraWorldBoundsXY.corner0.Y += viewportWorldXyOffset.Y * 0.5f;
                    cameraWorldBoundsXY.corner1.Y -= viewportWorldXyOffset.Y * 0.5f;
                }
                return true;
            }
            cameraWorldBoundsXY = FloatRectangle.Zero;
            return false;
        }
    }
}
