using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Linq;
namespace Clunky
{
    public static class Mouse
    {
        /// <summary>
        /// The most recently acquired ticket that is still held owns the mouse. Releasing a ticket
        /// passes control back to the one below it.
        /// </summary>
        public static List<int> ticketStack = new List<int>();
        private static int ticketCounter = 0;

        public static Vector2 pos;
        public static MouseState mouseState;
        public static MouseState previousState;
        private static bool gotLeftMouseDownEvent = false;

        /// <summary>
        /// Tickets start at 1, and -1 means none is held.
        /// </summary>
        public static void AcquireControl(ref int ticket)
        {
            // Don't acquire multiple tickets.
            ReleaseControl(ref ticket);

            ticket = ++ticketCounter;
            ticketStack.Add(ticket);
        }

        public static void ReleaseControl(ref int ticket)
        {
            if (ticket != -1) {
                int curTicket = ticket;
                // Removes the ticket wherever it is in the stack, not only from the top.
                ticketStack.RemoveAll((int id) => { return id == curTicket; });
                ticket = -1;
            }
        }

        public static bool HasControl(int ticket)
        {
            return ticketStack.Count > 0 && ticketStack.Last() == ticket;
        }

        public static void Init()
        {
            previousState = MouseState.GetCurrent();
            mouseState = MouseState.GetCurrent();
        }

        /// <summary>
        /// Reads the device directly, so it can differ from the mouseState sampled in Update during
        /// the same frame.
        /// </summary>
        public static IntVector2 Position
        {
            get {
                MouseState mState = MouseState.GetCurrent();
                return new IntVector2(mState.X, mState.Y);
            }
        }

        public static IntVector2 Delta
        {
            get { return new IntVector2(mouseState.X - previousState.X, mouseState.Y - previousState.Y); }
        }

        public static bool HasDeltaScrollWheel
        {
            get { return mouseState.ScrollWheelValue != previousState.ScrollWheelValue; }
        }

        /// <summary>
        /// Standard wheel notch deltas is 120 units per actual wheel notch.
        /// The value returned by this property is just that divided by 120.
        /// </summary>
        public static float NormalizedDeltaScrollWheel
        {
            // One notch is 120 units, so a delta of 240 gives 2.0 and a notch backwards gives
            // -1.0.
            get { return (mouseState.ScrollWheelValue - previousState.ScrollWheelValue) / 120.0f; }
        }

        public static void Update()
        {
            // previousState must be saved before sampling, or Delta and the press/release edges
            // would always be zero.
            previousState = mouseState;
            mouseState = MouseState.GetCurrent();
            pos.X = mouseState.X;
            pos.Y = mouseState.Y;
        }
        public static void UpdateEndOfFrame() {
            // Winform event handling is not synced with your main logic frame. Need to reset this value at the
            // end of an update.
            gotLeftMouseDownEvent = false;
        }

        // Returns whether or not the left mouse button is down.
        public static bool LBP()
        {
            // The form's mouse-down event also counts, so a click that starts and ends between two
            // samples is not lost.
            return mouseState.LeftButton == ButtonState.Pressed && previousState.LeftButton == ButtonState.Released || gotLeftMouseDownEvent;
        }

        // Returns whether or not the left mouse button is released.
        public static bool LBR()
        {
            return mouseState.LeftButton == ButtonState.Released && previousState.LeftButton == ButtonState.Pressed;
        }

        // Returns whether or not the right mouse button is down.
        public static bool RBP()
        {
            return mouseState.RightButton == ButtonState.Pressed && previousState.RightButton == ButtonState.Released;
        }

        // Returns whether or not the right mouse button is released.
        public static bool RBR()
        {
            return mouseState.RightButton == ButtonState.Released && previousState.RightButton == ButtonState.Pressed;
        }

        public static bool LBHeld()
        {
            return mouseState.LeftButton == ButtonState.Pressed || gotLeftMouseDownEvent;
        }

        public static bool RBHeld()
        {
            return mouseState.RightButton == ButtonState.Pressed;
        }

        public static void OnLeftMouseDownEvent()
        {
            gotLeftMouseDownEvent = true;
        }
    }
}
