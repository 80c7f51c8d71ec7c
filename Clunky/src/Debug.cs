using System;

namespace Clunky
{
    /// <summary>
    /// Checks for script errors that the game cannot go on from.
    /// </summary>
    public static class Debug
    {
        /// <summary>
        /// Stops the game with the message when the condition is false.
        /// </summary>
        public static void AssertFatal(bool condition, string message)
        {
            if (!condition)
            {
                throw new Exception(message);
            }
        }
    }
}
