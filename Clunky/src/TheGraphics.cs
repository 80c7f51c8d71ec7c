/*
 * Owns the single XNA graphics device manager and offers static calls for window mode, clearing,
 * render targets and the viewport. Init must run with the game handle first, because every other
 * member reads the static manager; only IsFullScreen and SetFullScreen check it for null. Drawing
 * uses a virtual viewport fixed at 1920 pixels wide with height scaled to the window's aspect
 * ratio, and the conversion helpers map between that space and real window pixels. An override
 * rectangle, when set, replaces the virtual viewport.
 */
using XnaGraphicsDeviceManager = Microsoft.Xna.Framework.GraphicsDeviceManager;
using XnaPreparingDeviceSettingsEventArgs = Microsoft.Xna.Framework.PreparingDeviceSettingsEventArgs;
using XnaPresentationParameters = Microsoft.Xna.Framework.Graphics.PresentationParameters;
using XnaSamplerState = Microsoft.Xna.Framework.Graphics.SamplerState;
using XnaRenderTargetUsage = Microsoft.Xna.Framework.Graphics.RenderTargetUsage;
using XnaClearOptions = Microsoft.Xna.Framework.Graphics.ClearOptions;
using XnaColor = Microsoft.Xna.Framework.Color;
using XnaVector2 = Microsoft.Xna.Framework.Vector2;
using XnaVector4 = Microsoft.Xna.Framework.Vector4;

namespace Clunky
{
    /// <summary>
    /// A set of static functions that handle direct interaction with graphics.
    /// </summary>
    public static class TheGraphics
    {
        /// <summary>
        /// Establishes default settings for the game's graphics.
        /// </summary>
        /// <param name="displayWidth">The default width of the window.</param>
        /// <param name="displayHeight">The default height of the window.</param>
        public static void Init(GameOSHandle game, int displayWidth, int displayHeight, bool fullScreen)
        {
            
            deviceManager = new XnaGraphicsDeviceManager(game.XnaGame)
            {
                PreferredDepthStencilFormat = Microsoft.Xna.Framework.Graphics.DepthFormat.Depth24Stencil8,
                SynchronizeWithVerticalRetrace = true,
                // Off: OpenGL without a multisampled visual (Mesa's software renderer under Xvfb)
                // cannot create the device with it.
                PreferMultiSampling = false,
                PreferredBackBufferWidth = displayWidth,
                PreferredBackBufferHeight = displayHeight,
                IsFullScreen = fullScreen
            };
            // The handler runs whenever device settings are prepared, so later ApplyChanges calls
            // also get the preserve-contents setting.
            deviceManager.PreparingDeviceSettings += OnPrepareDeviceSettings;
        }

        private static XnaGraphicsDeviceManager deviceManager;

        private static void OnPrepareDeviceSettings(object sender, XnaPreparingDeviceSettingsEventArgs e)
        {
            XnaPresentationParameters pp = e.GraphicsDeviceInformation.PresentationParameters;
            // PreserveContents keeps a render target's pixels when it is set again, instead of
            // letting the device discard them on switching.
            pp.RenderTargetUsage = XnaRenderTargetUsage.PreserveContents; 
        }

        /// <summary>
        /// Set the resolution for the window.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            deviceManager.PreferredBackBufferWidth = width;
            deviceManager.PreferredBackBufferHeight = height;
            deviceManager.IsFullScreen = fullscreen;
            // Preferences take effect only on ApplyChanges; in windowed mode the window is then
            // moved to the screen's top-left corner if a game instance exists.
            deviceManager.ApplyChanges();
            if (!fullscreen && Game.gameInstance != null)
            {
                Game.gameInstance.SetWindowPosition(IntVector2.Zero);
            }
        }

        /// <summary>
        /// Returns true iff the game's full screen state is full screen.
        /// </summary>
        public static bool IsFullScreen
        {
            get
            {
                if (deviceManager != null)
                {
                    return deviceManager.IsFullScreen;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Sets the game's window mode.
        /// </summary>
        public static void SetFullScreen(bool isFullScreen)
        {
            // Skips the device reset when the mode is unchanged; unlike SetResolution, the window
            // is moved to the origin after a switch in either direction.
            if (deviceManager != null && isFullScreen != deviceManager.IsFullScreen)
            {
                deviceManager.IsFullScreen = isFullScreen;
                deviceManager.ApplyChanges();
                if (Game.gameInstance != null)
                {
                    Game.gameInstance.SetWindowPosition(IntVector2.Zero);
                }
            }
        }

        /// <summary>
        /// Clears the current render target to black.
        /// </summary>
        public static void ClearScreen()
        {
            deviceManager.GraphicsDevice.Clear(new XnaColor(0,0,0,1));
        }

        public static void ClearDepthBuffer()
        {
            // Only the depth buffer is cleared; color and stencil are left as they are because
            // only the DepthBuffer option is passed.
            deviceManager.GraphicsDevice.Clear(XnaClearOptions.DepthBuffer, XnaVector4.Zero, float.PositiveInfinity, 0);
        }

        public static void SetRenderTarget(RenderTarget2D t)
        {
            // Passing null makes the back buffer the target again.
            deviceManager.GraphicsDevice.SetRenderTarget(t != null ? t.XnaTarget : null);
        }

        /// <summary>
        /// While the flag is set, ViewportBounds returns this rectangle unchanged and skips the
        /// 1920-wide scaling.
        /// </summary>
        static IntRectangle overrideViewportBounds = new IntRectangle(0, 0, 0, 0);
        static bool hasOverrideViewportBounds = false;
        public static void SetOverrideViewportBounds(IntRectangle r)
        {
            overrideViewportBounds = r;
            hasOverrideViewportBounds = true;
        }
        public static void ClearOverrideViewportBounds()
        {
            // Only the flag is cleared; the stored rectangle stays but is ignored.
            hasOverrideViewportBounds = false;
        }
        /// <summary>
        /// Virtual width of the drawing space; e.g. a 1280×720 window maps to 1920×1080.
        /// </summary>
        static int forcedViewportWidth = 1920;


        /// <summary>
        /// Returns a rectangle representing the bounds in pixels of the viewport we're drawing to.
        /// </summary>
        public static IntRectangle ViewportBounds
        {
            get
            {
                if (hasOverrideViewportBounds)
                {
                    return overrideViewportBounds;
                }
                else
                {
                    IntRectangle bounds = TrueViewportBounds;
                    if (bounds.Width != forcedViewportWidth)
                    {
                        // Height keeps the window's aspect ratio: a 1280×720 viewport gives
                        // round(1920 × 720 / 1280) = 1080. Only corner1 moves, so the origin is
                        // unchanged.
                        int hei = TheMath.FloatToInt((float)(forcedViewportWidth * bounds.Height) / (float)(bounds.Width), FloatToIntConversion.Round);

                        bounds.corner1.X = forcedViewportWidth + bounds.corner0.X;
                        bounds.corner1.Y = hei + bounds.corner0.Y;
                    }
                    return bounds;
                }
            }
        }

        /// <summary>
        /// Returns a rectangle representing the bounds in pixels of the viewport we're drawing to,
        /// with the true width of the window.
        /// </summary>
        public static IntRectangle TrueViewportBounds
        {
            get
            {
                return IntRectangle.FromXnaRectangle(deviceManager.GraphicsDevice.Viewport.Bounds);
            }
        }

        /// <summary>
        /// Gets the ratio of PixelWidth/TruePixelWidth
        /// </summary>
        public static float PixelPerTruePixel
        {
            get
            {
                // E.g. a 1280-wide viewport gives 1920 / 1280 = 1.5 virtual pixels per window
                // pixel; TruePixelPerPixel is the reciprocal, about 0.667.
                return (float)forcedViewportWidth / (float)deviceManager.GraphicsDevice.Viewport.Bounds.Width;
            }
        }

        public static float TruePixelPerPixel
        {
            get
            {
                return (float)deviceManager.GraphicsDevice.Viewport.Bounds.Width / (float)forcedViewportWidth;
            }
        }

        public static Vector2 ScreenPositionToTrueScreenPosition(Vector2 position)
        {
            IntRectangle viewportBounds = TrueViewportBounds;
            // Equal widths return the position untouched; otherwise e.g. virtual (960,540) maps to
            // (640,360) in a 1280-wide window.
            if (viewportBounds.Width == forcedViewportWidth)
                return position;

            // Both axes use the width ratio, which fits because ViewportBounds derives the virtual
            // height from that same ratio.
            float factor = (float)(viewportBounds.Width) / (float)(forcedViewportWidth);
            return position * factor;
        }

        public static Vector2 TrueScreenPositionToScreenPosition(Vector2 position)
        {
            IntRectangle viewportBounds = TrueViewportBounds;
            if (viewportBounds.Width == forcedViewportWidth)
                return position;

            // The reverse mapping: window point (640,360) at width 1280 becomes virtual (960,540).
            float factor = (float)(forcedViewportWidth) / (float)(viewportBounds.Width);
            return position * factor; ;
        }

        /// <summary>
        /// Gets the XNA GraphicsDeviceManager.
        /// </summary>
        public static XnaGraphicsDeviceManager XnaDeviceManager
        {
            get
            {
                return deviceManager;
            }
        }
    }
}
