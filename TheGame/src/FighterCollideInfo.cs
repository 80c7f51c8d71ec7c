using Clunky;

namespace TheGame
{
    /// <summary>
    /// Start and end position and velocity of one fighter for one collision.
    /// </summary>
    public struct FighterCollideInfo
    {
        /// <summary>
        /// The fighters affected
        /// </summary>
        public Fighter fighter;

        // where this fighter is initially
        public IntVector2 posInitial;

        // where this fighter will be finally
        public IntVector2 posFinal;

        // velocity initial
        public IntVector2 velInitial;

        // velocity final
        public IntVector2 velFinal;
    }
}
