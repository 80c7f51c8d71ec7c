using System;
using XnaTimeSpan = System.TimeSpan;
using XnaGameTime = Microsoft.Xna.Framework.GameTime;

namespace Clunky
{
    /// <summary>
    /// A wrapper for the XNA GameTime class.
    /// </summary>
    public class GameClock
    {
        /// <summary>
        /// Instances come only from FromXnaGameTime, so the wrapped time is always set.
        /// </summary>
        private GameClock() { }

        private XnaGameTime xnaTime;

        /// <summary>
        /// A wrapper for the XNA ElapsedGameTime property.
        /// </summary>
        public XnaTimeSpan DeltaTime
        {
            get { return xnaTime.ElapsedGameTime; }
        }

        /// <summary>
        /// A wrapper for the XNA TotalGameTime property.
        /// </summary>
        public XnaTimeSpan TotalTime
        {
            get { return xnaTime.TotalGameTime; }
        }

        /// <summary>
        /// A casting function to wrap a XNA GameTime object.
        /// </summary>
        public static GameClock FromXnaGameTime(XnaGameTime gt)
        {
            // The wrapper keeps a reference to the XNA time object and does not take a snapshot,
            // so it reflects later changes XNA makes to that object.
            return new GameClock() { xnaTime = gt};
        }
    }
}
