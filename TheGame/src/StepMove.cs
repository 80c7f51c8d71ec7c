/*
 * Defines the one-hex step as a fight move. A step stores the change that turns the fighter's
 * current velocity into the increment for one of six hex directions. ApplyPreMove applies that
 * change along with a stamina cost, and the step serializes itself as one byte relative to the
 * fighter's velocity. The nested UI hooks describe the command and give the reasons it is
 * unavailable.
 */
using System.Collections.Generic;
using System.IO;

using Clunky;
using Microsoft.Xna.Framework;

namespace TheGame
{
	public class StepMove : FightMove
	{
		public IntVector2 velChange = IntVector2.Zero;

		public override string Name { get { return "Move"; } }

		static TheseUIHooks theUI = new TheseUIHooks();
		private class TheseUIHooks : UIHooks
		{
			public override Code CodeValue { get { return Code.Step; } }

			public override string Label { get { return "Move"; } }
			public override string Description { get { return "Move (-1 SP)\n\nMove one space in any direction."; } }
			public override void OnChoose()
			{
				FightyUI.theStepTool.Start(false, false);
			}

			public override string GetDisabledReason(Fighter f)
			{
				if (f.state.pose == Fighter.Pose.Staggering)
					return WaitingOnStaggerMessage("Move");
				// A pending move blocks stepping unless the fighter is in one of these five poses.
				if (f.state.move != null
					&& f.state.pose != Fighter.Pose.Parrying
					&& f.state.pose != Fighter.Pose.WindingUp
					&& f.state.pose != Fighter.Pose.StrongPunching
					&& f.state.pose != Fighter.Pose.Sweeping
					&& f.state.pose != Fighter.Pose.Jabbing)
					return WaitingOnMoveMessage("Move", f.state.move, f.state);
				if (f.state.stamina < 1)
					return "Not enough SP.";
				return null;
			}
			public override string SPCost { get { return "-1"; } }
		}

		public override UIHooks GetUIHooks() { return theUI; }

		public static UIHooks TheUIHooks { get { return theUI; } }

		public StepMove() { }
		/// <summary>
		/// Example: if the velocity already equals the increment for directionSixth, velChange is
		/// zero and GetStaminaChange returns 0.
		/// </summary>
		public StepMove(Fighter f, int directionSixth)
		{
			velChange = Hexy.GetIncrementFromSixth(directionSixth) - f.state.velocity;
		}

		public override void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
		{
			// After this line the velocity equals the chosen direction's increment, because
			// velChange was computed against the velocity at construction or Read.
			state.velocity += velChange;
			if (state.pose != Fighter.Pose.Held && state.pose != Fighter.Pose.Holding)
				Fighter.ChangePose(state, Fighter.Pose.Ready, turnTransition);
			Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, GetStaminaChange(), turnTransition);
		}

		/// <summary>
		/// Any nonzero change costs 1 SP whatever its size, while keeping the current velocity is
		/// free.
		/// </summary>
		public static int GetStaminaChangeForVelocityChange(IntVector2 change)
		{
			if (change == IntVector2.Zero)
				return 0;
			return -1;
		}

		public static bool HasStaminaForMove(Fighter f, int sixth)
		{
			IntVector2 inc = Hexy.GetIncrementFromSixth(sixth);
			// Example: stamina 0 with a needed change gives -1 and returns false, while stamina 0
			// with no change gives 0 and returns true.
			return f.state.stamina + GetStaminaChangeForVelocityChange(inc - f.state.velocity) >= 0;
		}

		public override int GetStaminaChange()
		{
			return GetStaminaChangeForVelocityChange(velChange);
		}

		public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
		{
		}

		public override void Read(Fighter f, BinaryReader readey)
		{
			// Byte 0 means stop: velChange cancels the current velocity. Any other byte is 1 plus
			// the direction's sixth, so byte 3 selects sixth 2. The fighter's velocity must be the
			// same as it was at Write, because both sides are relative to it.
			int sixthIndex = readey.ReadByte();
			if (sixthIndex == 0)
			{
				// no move
				velChange = -f.state.velocity;
				return;
			}
			sixthIndex -= 1;
			velChange = Hexy.GetIncrementFromSixth(sixthIndex) - f.state.velocity;
		}

		public override void Write(Fighter f, BinaryWriter writey)
		{
			int sixthIndex = 0;
			// A zero resulting velocity writes 0. Otherwise the sixth of the resulting velocity is
			// written, shifted up by one.
			if (velChange != -f.state.velocity)
			{
				sixthIndex = 1 + Hexy.GetSixthFromVector2((velChange + f.state.velocity).ToVector2());
			}
			writey.Write((byte)sixthIndex);
		}
	}
}
