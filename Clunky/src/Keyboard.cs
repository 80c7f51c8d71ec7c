using Microsoft.Xna.Framework.Input;

namespace Clunky
{
    /// <summary>
    /// Keyboard input helper
    /// </summary>
    public static class Keyboard
    {
        /// <summary>
        /// current keyboard state
        /// </summary>
        public static KeyboardState kbState;
        /// <summary>
        /// keyboard state last frame
        /// </summary>
        public static KeyboardState previousState;

        /// <summary>
        /// Init the keyboard helper, must be called after InitClunky
        /// </summary>
        public static void Init()
        {
            // Both states start from the same poll, so a key held at startup does not count as
            // pressed on the first frame.
            kbState = KeyboardState.GetCurrent();
            previousState = KeyboardState.GetCurrent();
        }

        /// <summary>
        /// Must be called every frame to function properly
        /// </summary>
        public static void Update()
        {
            // Update must run exactly once per frame: calling it twice makes previous equal
            // current, and every pressed or released check then returns false.
            previousState = kbState;
            kbState = KeyboardState.GetCurrent();
        }

        /// <summary>
        /// Check if a key was pressed this frame
        /// </summary>
        public static bool WasKeyPressedThisFrame( Keys k )
        {
            // True only on the first frame the key is down, so holding a key does not repeat it.
            return kbState.IsKeyDown( k ) && !previousState.IsKeyDown( k );
        }

        /// <summary>
        /// Check if a key was released this frame
        /// </summary>
        public static bool WasKeyReleasedThisFrame( Keys k )
        {
            return !kbState.IsKeyDown( k ) && previousState.IsKeyDown( k );
        }

        /// <summary>
        /// Check if player is holding the left or right shift key
        /// </summary>
        public static bool IsHoldingShift
        {
            get { return kbState.IsKeyDown( Keys.LeftShift ) || kbState.IsKeyDown( Keys.RightShift ); }
        }

        /// <summary>
        /// Check if player is holding the left or right alt key
        /// </summary>
        public static bool IsHoldingAlt
        {
            get { return kbState.IsKeyDown( Keys.LeftAlt ) || kbState.IsKeyDown( Keys.RightAlt ); }
        }
    }
}
