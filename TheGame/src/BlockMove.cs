/*
 * Defines the Block fight move as one shared instance plus a private hooks object that gives the
 * UI its label, description, cost, adjacent-enemy targeting and the reason it is unavailable.
 * Choosing it in the UI orders a fresh BlockMove as a partial order and opens the target picker,
 * with cancel clearing the move. When applied, the fighter's velocity is zeroed and it takes the
 * Blocking pose; it costs no stamina and does nothing after the move.
 */
using System.Collections.Generic;
using System.Linq;
using Clunky;
using static TheGame.FightMagic;

namespace TheGame {
	public class BlockMove : FightMove {
		public static BlockMove inst = new BlockMove();
		private static TheseUIHooks theUI = new TheseUIHooks();

		private class TheseUIHooks : UIHooks {
			public override FightMove.Code CodeValue { get { return FightMove.Code.Block; } }
			public override string Label { get { return "Block"; } }
			public override string Description { get { return "Block (-0 SP)\n\nBlocking a strike reduces SP instead of HP.\nBlocked strikes can only stagger if SP depletes."; } }
			public override void OnChoose() {
				Fighty.GiveOrder( new BlockMove(), isEntireOrder: false );
				FightyUI.theTargetTool.Start( true );
			}
			/// <summary>
			/// Checks run in this order, so a staggering or held fighter gets that message before
			/// any stance or pending-move message; returning null means Block is allowed.
			/// </summary>
			public override string GetDisabledReason( Fighter f ) {
				if( f.state.pose == Fighter.Pose.Staggering ) {
					return FightMove.WaitingOnStaggerMessage( "Block" );
				}
				if( f.state.pose == Fighter.Pose.Held ) {
					return "Cannot Block while being held.";
				}
				// Fighters on team 0 and the one named Sintravos may block from any pose. All
				// others can block only from Ready, Blocking or Parrying.
				if( f.team != 0 && f.name != "Sintravos" ) {
					switch( f.state.pose ) {
						case Fighter.Pose.Ready:
						case Fighter.Pose.Blocking:
						case Fighter.Pose.Parrying:
							break;
						default:
							return "This fighter cannot Block from this stance.";
					}
				}
				if( f.state.move != null ) {
					return FightMove.WaitingOnMoveMessage( "Block", f.state.move, f.state );
				}
				return null;
			}
			public override Fighter.TargetMode TargetMode { get { return Fighter.TargetMode.AdjacentEnemyOnly; } }
			public override string SPCost { get { return "-0"; } }
		}
		protected BlockMove() {
		}

		public override string Name { get { return "Block"; } }

		public static UIHooks TheUIHooks { get { return theUI; } }
		public override UIHooks GetUIHooks() { return theUI; }

		public override void ApplyPreMove( Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition ) {
			// Zeroing velocity drops any movement the state carried before the pose change.
			state.velocity = IntVector2.Zero;
			Fighter.ChangePose( state, Fighter.Pose.Blocking, turnTransition );
		}

		public override void ApplyPostMove( Fighter.TurnState state, Fighty.TurnTransition turnTransition ) {
		}

		public override int GetStaminaChange() { return 0; }
	}
}
