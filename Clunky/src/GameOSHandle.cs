/*
 * Wraps an XNA Game so engine code can exit, show or hide and move the mouse cursor, move the
 * window, read the client area and subscribe to window events without naming XNA types. Most
 * members forward straight to the wrapped game, while window placement and mouse-down go through
 * the Windows Forms control that owns the game window's handle.
 */
using System;
using XnaGame = Microsoft.Xna.Framework.Game;
using XnaMouse = Microsoft.Xna.Framework.Input.Mouse;

namespace Clunky
{
    public class GameOSHandle
    {
        XnaGame xnaGame;
        public XnaGame XnaGame { get { return xnaGame; } }

        public GameOSHandle(XnaGame x)
        {
            xnaGame = x;
        }

        public void Exit()
        {
            xnaGame.Exit();
        }

        public void HideCursor()
        {
            xnaGame.IsMouseVisible = false;
        }

        public void ShowCursor()
        {
            xnaGame.IsMouseVisible = true;
        }

        public void SetCursorPosition(int x, int y)
        {
            XnaMouse.SetPosition(x, y);
        }

        public IntRectangle WindowInnerBounds
        {
            get
            {
                return IntRectangle.FromXnaRectangle(xnaGame.Window.ClientBounds);
            }
        }

        /// <summary>
        /// Activated, Deactivated and Exiting add and remove handlers directly on the wrapped
        /// game's events, so this wrapper keeps no handler list of its own.
        /// </summary>
        public event EventHandler<EventArgs> Activated
        {
            add
            {
                xnaGame.Activated += value;
            }
            remove
            {
                xnaGame.Activated -= value;
            }
        }

        public event EventHandler<EventArgs> Deactivated
        {
            add
            {
                xnaGame.Deactivated += value;
            }
            remove
            {
                xnaGame.Deactivated -= value;
            }
        }

        public event EventHandler<EventArgs> Exiting
        {
            add
            {
                xnaGame.Exiting += value;
            }
            remove
            {
                xnaGame.Exiting -= value;
            }
        }

        /// <summary>
        /// If no Windows Forms control is found for the window handle, the call does nothing and
        /// the window stays where it is.
        /// </summary>
        public void SetWindowPosition(IntVector2 pos)
        {
            System.Windows.Forms.Control c = System.Windows.Forms.Control.FromHandle(xnaGame.Window.Handle);
            if (c != null)
            {
                c.Location = new System.Drawing.Point(pos.X, pos.Y);
            }
        }

        /// <summary>
        /// Each add or remove looks up the control again from the window handle; when none is
        /// found, the handler is not attached and will never fire.
        /// </summary>
        public event System.Windows.Forms.MouseEventHandler MouseDown
        {
            add
            {
                System.Windows.Forms.Control c = System.Windows.Forms.Control.FromHandle(xnaGame.Window.Handle);
                if (c != null)
                {
                    c.MouseDown += value;
                }
            }
            remove
            {
                System.Windows.Forms.Control c = System.Windows.Forms.Control.FromHandle(xnaGame.Window.Handle);
                if (c != null)
                {
                    c.MouseDown -= value;
                }
            }
        }
    }
}
