using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Clunky {
    /// <summary>
    /// A BounceDetector can detect a collision if a ABounceBall moves a given displacement on a given map layer.
    /// </summary>
    public abstract class ABounceDetector {
        /// <summary>
        /// Given a ABounceBall and a displacement, writes collision details into a ABouncening if a collision is detected.
        /// </summary>
        /// <param name="bouncy">The Bouncy to test, who might have a radius, configuration,
        /// and map layer.</param>
        /// <param name="stepDisplacement">The displacement to test.</param>
        /// <param name="outputDetails">If there's a collision, bounce details (position, normal, etc) are returned here.
        /// Writing to this value may cause existing values to be overwriten.</param>
        /// <param name="passThroughList">A list of APassingThrough objects to notify about things this ABouncy passes through.</param>
        /// <returns>Length of the displacement, where 0 is the position of the ABouncy and 1 is the final position after
        /// the displacement. If no bounce was found, returns negative (value will be -max length).</returns>
        public abstract float DetectCollision(
            ABouncy bouncy,
            Vector2 stepDisplacement,
            ABouncening outputDetails,
            List<APassingThrough> passThroughList = null);
    }
}
