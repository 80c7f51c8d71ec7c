/*
 * A fight move that zeroes the fighter's velocity, returns it to the Ready pose and adds 2 stamina
 * in the pre-move phase, and does nothing post-move. One shared private UI hooks object supplies
 * its label, description and "+2" cost text, and choosing it issues a new StaggerMove order
 * through Fighty.GiveOrder.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace TheGame {
    public class StaggerMove : FightMove {
        public static StaggerMove inst = new StaggerMove();

        protected StaggerMove() {
        }

        public override string Name { get {
            return "Stagger";
        } }

		private class TheseUIHooks : UIHooks {
			public TheseUIHooks() {}
			public override FightMove.Code CodeValue { get { return Code.Stagger; } }
			public override string Label { get { return CodeValue.ToString(); } }
			public override string Description { get { return CodeValue.ToString() + " (+2 SP)\n\nStay at your position, recover your balance and 2 SP."; } }
			public override void OnChoose() {
				// Orders a fresh instance rather than the shared inst; the nested class can call
				// the protected constructor.
				Fighty.GiveOrder(new StaggerMove(), true);
			}
			public override string GetDisabledReason(Fighter f) {
				return null;
			}
			public override string SPCost { get { return "+2"; } }
		}
		private static TheseUIHooks theUI = new TheseUIHooks();
		public static UIHooks TheUIHooks { get { return theUI; } }

		public override UIHooks GetUIHooks() {
			return theUI;
		}

        public override void ApplyPreMove(Fighter.TurnState state, List<FightMove.AttackEffect> attacks, Fighty.TurnTransition turnTransition) {
            // Zeroing velocity keeps the fighter in place this turn.
            state.velocity = Clunky.IntVector2.Zero;
            Fighter.ChangePose(state, Fighter.Pose.Ready, turnTransition);
            // Reads GetStaminaChange, so this gain always matches its value of 2.
            Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, GetStaminaChange(), turnTransition);
        }
        public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition) {
        }
        public override int GetStaminaChange() {
            return 2;
        }
	}
}
