using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Clunky;

namespace TheGame {
    public static partial class FightMagic {
		/// <summary>
		/// Drop is 0, the default for an unset ShootCode.
		/// </summary>
		public enum ShootCode {
			Drop = 0, // remove target fighter champ from arena
			OneShot, // dude will only shoot off one shot in his life
			ThreeShot, // 3 balls available, can shoot every other turn
			SixShot, // 6 balls available, can shoot every other turn
			TargetFighter, // will automatically shoot at a random target fighter every other turn
			TargetAllFighters, // will cycle through targeting each live fighter every turn
			ManualPosition,
		}
        public enum BallBounceCode {
            Through = 0, // zips through heroes
            Die, // Dies on contact
            /// <summary>
            /// Since HP is spent per bounce, HP above 1 makes the ball outlast N bounces.
            /// </summary>
            Bounce // Passes through heroes and bounces off map edges; HP applies on each of the 
			       // N bounces, so if hp is >1, it lasts >N bounces. Bounces off peers by normal
                   // board movement rules: board[target] != null means hit a peer and bounce back.
        }
		public enum BallMotionCode {
			Static = 0,
			Linear, 
		}
		public enum MagicAnimSet {
			None = 0,
			Fireball,
			Shockwave,
			/// <summary>
			/// The order of values matters only if they are stored or compared numerically.
			/// Appending new values keeps the existing numbers the same.
			/// </summary>
			Scorch, // NOTE: Without z fighting the shockwave, the edge scorch draws underneath it
					// and it just looks weird. There should probably be something attached to fighters
					// instead of a standard trigger.
			HeatRay,
			Chariot,
			Whirlpool,
		}
		/// <summary>
		/// Up and Down pairs sit next to each other. Effect classes pick the tag from the sign of
		/// their change.
		/// </summary>
		public enum EffectTag {
			None = 0,
			SpUp,
			SpDown,
			HpUp,
			HpDown,
			MoveUp,
			MoveDown,
		}
    }
}
