/*
 * Defines the grab fight move as a shared singleton and a nested hook object. The hooks supply the
 * menu label, description, cost and target rule, and when chosen they issue a fresh GrabMove order
 * and start the target tool. In the pre-move phase the move stops the fighter, spends stamina,
 * switches to the grabbing pose and queues an attack that deals no damage or push but is flagged
 * to try a grab. Step ends the move early once the fighter is holding; otherwise the base step
 * logic decides.
 */
using System.Collections.Generic;

using Clunky;

namespace TheGame
{
	public class GrabMove : FightMove
	{
		public static GrabMove inst = new GrabMove();
		private static TheseUIHooks theUI = new TheseUIHooks();
		public static FightMove.UIHooks TheUIHooks { get { return theUI; } }

		protected GrabMove() { }

		public override string Name { get { return "Grab"; } }

		public override FightMove.UIHooks GetUIHooks()
		{
			return theUI;
		}

		public override void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
		{
			// The grabber is halted for this turn, so the strike position below is worked out from
			// where it stands.
			state.velocity = IntVector2.Zero;
			Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, GetStaminaChange(), turnTransition);
			Fighter.ChangePose(state, Fighter.Pose.Grabbing, turnTransition);

			AttackEffect attack = new AttackEffect();
			attack.source = state.fighter;
			// The grab lands at the same spot a quick punch would, taken from the punch move's
			// helper.
			attack.position = QuickPunchMove.GetStrikePosition(state, turnTransition);
			attack.direction = state.facing;
			attack.push = 0;
			attack.damage = 0;
			attack.tryGrab = true;
			attacks.Add(attack);
		}

		public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
		{
		}

		public override StepResult Step(Fighter f, Fighty.TurnTransition turnTransition)
		{
			// Reaching the holding pose means the grab has taken hold, so the move reports
			// complete instead of running the base step.
			if (f.state.pose == Fighter.Pose.Holding)
			{
				return StepResult.Complete;
			}

			return base.Step(f, turnTransition);
		}

		public override int GetStaminaChange()
		{
			return -1;
		}

		private class TheseUIHooks : FightMove.UIHooks
		{
			public override Code CodeValue { get { return FightMove.Code.Grab; } }
			public TheseUIHooks() { }

			public override string Label
			{
				get
				{
					return "Grab";
				}
			}

			public override string Description
			{
				get
				{
					return "Grab (-1 SP)\n\nGrab enemy, preventing them from further action.";
				}
			}

			public override void OnChoose()
			{
				Fighty.GiveOrder(new GrabMove(), false);
				FightyUI.theTargetTool.Start(true);
			}

			public override string GetDisabledReason(Fighter f)
			{
				// The checks run in order and the first match wins; returning null at the end
				// means Grab is enabled.
				if (f.state.pose == Fighter.Pose.Staggering)
				{
					return WaitingOnStaggerMessage("Grab");
				}
				
				if (f.state.pose == Fighter.Pose.Held)
				{
					return "Cannot Grab while being held.";
				}

				if (f.state.move != null)
				{
					return WaitingOnMoveMessage("Grab", f.state.move, f.state);
				}

				// The threshold of 1 matches the -1 returned by GetStaminaChange and shown in
				// SPCost.
				if (f.state.stamina < 1)
				{
					return "Not enough SP.";
				}

				return null;
			}

			public override string SPCost { get { return "-1"; } }

			public override Fighter.TargetMode TargetMode { get { return Fighter.TargetMode.AdjacentEnemyOnly; } }
		}
	}
}
