/*
 * Defines a fight move that replaces the fighter's velocity with a single hex step in a chosen
 * direction. In the pre-move phase it moves the fighter fast and charges stamina according to
 * whether the velocity actually changed. The nested hooks supply the menu label, cost text and the
 * reasons the move can't be chosen, and choosing it starts the step tool. The move stores only a
 * velocity delta. Write encodes that delta as one byte relative to the fighter's current velocity
 * and Read decodes it the same way, so both must see the same state.velocity.
 */
using System.Collections.Generic;
using Clunky;

namespace TheGame
{
	/// <summary>
	/// A move that gives you the "move" velocity instantly, dodging strikes and magics.
	/// </summary>
	public class DashMove : FightMove
	{
		private class TheseUIHooks : UIHooks
		{
			public override Code CodeValue
			{
				get { return Code.Dash; }
			}

			public TheseUIHooks()
			{

			}

			public override string Label
			{
				get
				{
					return "Dash";
				}
			}

			public override string Description
			{
				get
				{
					return "Dash (-2 SP)\n\nMove two spaces in any direction, dodge strikes and magics.";
				}
			}

			public override void OnChoose()
			{
				FightyUI.theStepTool.Start(true);
			}

			/// <summary>
			/// The checks run in this order, so a staggering fighter gets the stagger message even
			/// when it is also short of stamina. Null means the move is allowed, and the threshold
			/// of 2 matches the larger of the two possible costs.
			/// </summary>
			public override string GetDisabledReason(Fighter f)
			{
				if (f.state.pose == Fighter.Pose.Staggering)
				{
					return WaitingOnStaggerMessage(Label);
				}
				if (f.state.pose == Fighter.Pose.Held)
				{
					return "Cannot " + Label + " while being held.";
				}
				if (f.state.move != null)
				{
					return WaitingOnMoveMessage(Label, f.state.move, f.state);
				}
				if (f.state.stamina < 2)
				{
					return "Not enough SP.";
				}
				return null;
			}

			public override string SPCost
			{
				get
				{
					return "-2";
				}
			}
		}

		public IntVector2 velChange = IntVector2.Zero;
		public DashMove()
		{
		}

		public DashMove(Fighter f, int directionSixth)
		{
			// Stores the difference rather than the target. With velocity (1,0) and a sixth whose
			// increment is (0,1), velChange is (-1,1), so adding it later lands exactly on the
			// increment.
			velChange = Hexy.GetIncrementFromSixth(directionSixth) - f.state.velocity;
		}

		public override string Name
		{
			get
			{
				return "Dash";
			}
		}

		private static TheseUIHooks theUI = new TheseUIHooks();
		public static UIHooks TheUIHooks
		{
			get
			{
				return theUI;
			}
		}

		public override UIHooks GetUIHooks()
		{
			return theUI;
		}

		public override void ApplyPreMoveFast(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
		{
			// Adding the stored delta sets the velocity to the chosen increment before the fast
			// move runs, which holds only while velocity matches the value the delta was computed
			// from.
			state.velocity += velChange;
			Fighter.TryMoveFast(state, turnTransition);
			// Every time time it costs a stamina point must be accounted for!
			Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, GetStaminaChange(), turnTransition);
		}

		public override void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
		{
			Fighter.ChangePose(state, Fighter.Pose.Ready, turnTransition);
		}

		/// <summary>
		/// A zero change, such as dashing the way the fighter already moves, costs 1 SP; any other
		/// change costs 2.
		/// </summary>
		public static int GetStaminaChangeForVelocityChange(IntVector2 change)
		{
			if (change == IntVector2.Zero)
			{
				return -1;
			}
			return -2;
		}

		public static bool HasStaminaForMove(Fighter f, int sixth)
		{
			var increment = Hexy.GetIncrementFromSixth(sixth);
			// Predicts the cost before the move exists. With stamina 1 and a new direction, 1 - 2
			// = -1, so the result is false.
			return f.state.stamina + GetStaminaChangeForVelocityChange(increment - f.state.velocity) >= 0;
		}

		public override int GetStaminaChange()
		{
			return GetStaminaChangeForVelocityChange(velChange);
		}

		public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
		{
		}

		public override void Read(Fighter f, System.IO.BinaryReader readey)
		{
			byte newByte = readey.ReadByte();
			// Byte 0 means the dash ends at zero velocity; any other byte is the sixth plus one.
			if (newByte == 0)
			{
				velChange = -f.state.velocity;
			}
			else
			{
				int direction = newByte - 1;
				var dir = Hexy.GetIncrementFromSixth(direction);
				velChange = dir - f.state.velocity;
			}
		}

		public override void Write(Fighter f, System.IO.BinaryWriter writey)
		{
			byte newByte = 0;
			// A delta equal to the negated velocity yields zero velocity and is written as 0.
			// Otherwise the sixth is stored plus one, which keeps 0 free for that case.
			if (velChange != -f.state.velocity)
			{
				newByte = (byte)(1 + Hexy.GetSixthFromVector2((velChange + f.state.velocity).ToVector2()));
			}
			writey.Write(newByte);
		}
	}
}
